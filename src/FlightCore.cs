namespace AirFight
{
    /// Flight state the damage, exhaust and heat scripts read.
    [System.Serializable]
    public class FlightCore
    {
        public bool isJet;
        public bool deltaWing;
        public float throttle;          // 0..1
        public float boostFuel = 1f;    // 0..1 afterburner/boost reserve, full at first
    }
}
