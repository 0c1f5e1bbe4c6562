using UnityEngine;

namespace AirFight
{
    /// One aircraft in the match. Its Start is the spawn: it builds the damage model from the
    /// part catalog for its kind, then attaches a jet's exhaust and shock rings.
    public class Aircraft : MonoBehaviour
    {
        // Airflow cools the engine fully from this speed up.
        const float FullFlowKmh = 600f;

        public FlightCore core = new FlightCore();
        public DamageSystem damageSystem;
        public DamageMode damageMode;
        public AirframeDims dims;           // left invalid for the P-40: DamageSystem then uses AirframeDims.P40
        public int engineCount = 1;
        public int team;
        public bool alive = true;
        public bool afterburner;
        public string killCause;
        public int killedByTeam = -1;       // -1 until killed, and for a structural death
        public EngineHeat heat = new EngineHeat();

        /// World velocity in m/s; the flight code sets it.
        public Vector3 Velocity { get; set; }
        public float SpeedKmh { get { return Velocity.magnitude * 3.6f; } }

        void Start()
        {
            damageSystem = new DamageSystem();
            damageSystem.Init(this, core.isJet ? PartCatalog.Jet(engineCount, dims) : PartCatalog.P40(), damageMode);
            JetExhaust.Attach(this);
            MachRings.Attach(this);
        }

        void Update()
        {
            if (!alive) return;
            float dt = Time.deltaTime;
            damageSystem.Tick(dt);
            float engineDamage = damageSystem.EngineDamage01;
            heat.Step(core.throttle, SpeedKmh / FullFlowKmh, afterburner, engineDamage > 0f, engineDamage, dt);
        }

        /// Ends the aircraft once; later calls do nothing. A structural death also explodes.
        public void Kill(int byTeam, bool structural)
        {
            if (!alive) return;
            alive = false;
            killedByTeam = byTeam;
            if (structural) Fx.Explosion(transform.position, 4f);
        }

        /// Death by the airframe itself: no killing team, and an earlier kill cause stands.
        public void KillStructural(string cause)
        {
            if (!alive) return;
            if (string.IsNullOrEmpty(killCause)) killCause = cause;
            Kill(-1, true);
        }
    }
}
