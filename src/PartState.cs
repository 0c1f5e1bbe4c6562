namespace AirFight
{
    /// Worsening order: DamageSystem compares states by it.
    public enum PartState
    {
        Intact,
        Damaged,
        Destroyed,
        Separated
    }
}
