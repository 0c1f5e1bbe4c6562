namespace AirFight
{
    /// Multipliers the flight model applies for the current damage (1 = undamaged).
    public struct DamageModifiers
    {
        public float controlAuthorityMul;
        public float thrustMul;
        public float pitchAuthorityMul;
        public float yawAuthorityMul;
        public float rollAuthorityMul;
        public float leftWingLiftMul;
        public float rightWingLiftMul;
        public bool pilotLocked;
    }
}
