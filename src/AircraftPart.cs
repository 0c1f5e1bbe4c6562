/*
 * Keeps one part's running damage and flags. ApplyDamage moves state to Damaged, then to Destroyed
 * once damage reaches def.integrity, while a separated part keeps PartState.Separated.
 */
namespace AirFight
{
    /// Live health record of one module.
    public class AircraftPart
    {
        public PartDef def;
        public float damage;
        public PartState state;
        public int hits;
        public bool onFire;
        public float fireTimer;
        public bool extinguished;
        public bool leaking;
        public bool separated;
        public bool visualGone;
        public float fuelRemaining;

        public PartType type { get { return def.type; } }

        /// Damage over integrity, 0..1.
        public float Ratio { get { return UnityEngine.Mathf.Clamp01(damage / def.integrity); } }

        public void ApplyDamage(float amount)
        {
            // Damage still accumulates after separation. With integrity 40, a hit of 30 gives
            // Damaged, and a further 10 reaches 40 and gives Destroyed.
            damage += amount;
            // A separated part stays separated whatever else strikes it.
            if (state == PartState.Separated) return;
            if (damage >= def.integrity) state = PartState.Destroyed;
            else if (damage > 0f) state = PartState.Damaged;
        }

        public void RegisterHit() { hits++; }

        public void Separate()
        {
            separated = true;
            state = PartState.Separated;
        }
    }
}
