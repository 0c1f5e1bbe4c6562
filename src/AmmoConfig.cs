namespace AirFight
{
    /// One round's effect on what it strikes.
    [System.Serializable]
    public class AmmoConfig
    {
        public float penetrationMm;
        public float tntEquivalent;   // explosive filler; above 0.4 the round also blasts
        public int fragmentCount;     // fragments sent on into the internals after a penetration
        public bool incendiary;
    }
}
