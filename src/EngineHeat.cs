using UnityEngine;

namespace AirFight
{
    /// Two-lump thermal model of the engine:
    ///   oil    - lubrication/cooling oil. Load heats it, boost raises it, and
    ///            battle damage leaks it away.
    ///   engine - block + coolant. Load heats it, and damage raises its temperature.
    /// Each temperature relaxes towards a steady-state value, with different time constants
    /// for warming and cooling.
    [System.Serializable]
    public class EngineHeat
    {
        public float oilC = AmbientC;
        public float engC = AmbientC;

        public const float AmbientC  = 18f;
        // warning bands
        public const float OilWarnC = 100f,   OilHotC = 118f;
        public const float EngWarnC = 105f,   EngHotC = 125f;
        public const float OilMaxC  = 155f,   EngMaxC  = 150f;

        public void Reset() { oilC = AmbientC; engC = AmbientC; }

        //  load     0-1        power draw
        //  flow     0-1        airflow/cooling fraction (speed)
        //  boost    true|false
        //  leaking  true|false  oil system damaged
        //  engineDamage 0-1    accumulated damage
        public void Step(float load, float flow, bool boost, bool leaking, float engineDamage, float dt)
        {
            // A zero or negative step leaves both temperatures unchanged.
            if (dt <= 0f) return;
            load = Mathf.Clamp01(load);
            flow = Mathf.Clamp01(flow);
            engineDamage = Mathf.Clamp01(engineDamage);
            float bo = boost ? 1f : 0f;
            float lk = leaking ? 1f : 0f;

            // Steady state each temperature wants to sit at: base + a*load - b*flow + boost + leak + dmg
            float oilW = 43f  + 70f * load - 20f * flow + 12f * bo + 30f * lk + 25f * engineDamage;
            // Full load, no airflow, nothing else: oil 113, engine 123. Idle at full flow: oil 23,
            // engine 24.
            float engW = 48f  + 75f * load - 24f * flow + 16f * bo + 14f * lk + 35f * engineDamage;

            // Asymmetric inertia: warming is quicker than cooling.
            oilC = Approach(oilC, oilW, dt, oilW > oilC ? 18f : 34f);
            // A smaller tau is faster. Oil uses 18 warming and 34 cooling, the engine 11 and 26,
            // in dt's units.
            engC = Approach(engC, engW, dt, engW > engC ? 11f  : 26f);
        }

        static float Approach(float now, float target, float dt, float tau)
        {
            // This exponential step does not depend on frame rate. With dt 1 and tau 18 it closes
            // about 5.4% of the gap. The floor on tau avoids dividing by zero.
            return Mathf.Lerp(now, target, 1f - Mathf.Exp(-dt / Mathf.Max(tau, 0.01f)));
        }

        // readout colours
        public static float Fill(float c, float maxC) { return Mathf.Clamp01((c - 20f) / Mathf.Max(maxC - 20f, 1f)); }
        public static Color Colour(float c, float warn, float hot)
        {
            // Hot is tested first, so readings past both thresholds show critical. warn must stay
            // below hot.
            if (c >= hot)  return new Color(1.00f, 0.32f, 0.28f, 1f);   // critical
            if (c >= warn) return new Color(1.00f, 0.72f, 0.24f, 1f);   // warning
            return                 new Color(0.62f, 0.94f, 1.00f, 0.95f); // nominal
        }
    }
}
