namespace AirFight
{
    /// Every damage module an aircraft can have. Wing sections come in left and right sets.
    public enum PartType
    {
        Fuselage,
        Cockpit,
        Pilot,
        Engine,
        Hydraulics,
        Radar,
        Fuel,
        TailV,
        TailH,
        WingRootL,
        FlapL,
        WingTipL,
        WingRootR,
        FlapR,
        WingTipR
    }
}
