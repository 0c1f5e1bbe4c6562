namespace AirFight
{
    public static class BattleRules
    {
        /// Realistic damage raises fire chances and locks a dead pilot's controls.
        public static bool RealisticDamage(DamageMode mode) { return mode == DamageMode.Realistic; }
    }
}
