using System.Collections.Generic;
using UnityEngine;

namespace AirFight
{
    /// The procedural part catalog DamageSystem.Init reads. Build one for each aircraft: Init's
    /// PlaceInternal writes a jet's internals into the defs.
    public class PartCatalog
    {
        public readonly List<PartDef> parts = new List<PartDef>();

        /// The P-40: one engine and every part with an authored box. The external sections sit at
        /// DamageSystem's P-40 module boxes; the wing roots hold the wing tanks. No radar.
        public static PartCatalog P40()
        {
            var c = new PartCatalog();
            c.Add(PartType.Fuselage, new Vector3(0f, -0.1f, 0f), new Vector3(1.2f, 1.6f, 8.2f), 120f, 3f, true);
            c.Add(PartType.Cockpit, new Vector3(0f, 0.68f, 1.95f), new Vector3(1.25f, 0.65f, 1.3f), 60f, 8f, true);
            c.Add(PartType.Engine, new Vector3(0f, -0.5f, 3.32f), new Vector3(2.25f, 1.7f, 1.5f), 80f, 6f, false);
            c.Add(PartType.TailV, new Vector3(0f, 0.72f, -3.65f), new Vector3(0.95f, 0.85f, 1.05f), 40f, 2f, true);
            c.Add(PartType.TailH, new Vector3(0f, -0.05f, -3.62f), new Vector3(3.95f, 0.78f, 1.05f), 45f, 2f, true);
            // the seat of AirframeDims.P40, with the hydraulics under it and the fuselage tank behind
            c.Add(PartType.Pilot, new Vector3(0f, 0.55f, 1.85f), new Vector3(0.6f, 0.8f, 0.7f), 30f, 10f, false);
            c.Add(PartType.Hydraulics, new Vector3(0f, -0.55f, 1.8f), new Vector3(0.5f, 0.35f, 0.6f), 30f, 0f, false);
            c.Tank(new Vector3(0f, 0.1f, 0.8f), new Vector3(0.8f, 0.6f, 0.8f), 60f);
            for (int side = 0; side < 2; side++)
            {
                float s = side == 0 ? -1f : 1f;
                var root = c.Wing(side, 0, new Vector3(s * 2.75f, -0.38f, 2.15f), new Vector3(1.17f, 0.95f, 1.41f), 70f);
                root.isFuel = true;
                root.fuelUnits = 120f;
                c.Wing(side, 1, new Vector3(s * 2.75f, -0.38f, 0.9f), new Vector3(1.17f, 0.95f, 1.1f), 30f);
                c.Wing(side, 2, new Vector3(s * 4.53f, -0.38f, 1.72f), new Vector3(2.39f, 0.95f, 2.26f), 45f);
            }
            return c;
        }

        /// A jet of the given engine count. Engines sit side by side in the dims' engine bay; the
        /// pilot, hydraulics, radar and two tanks have no size, so Init's PlaceInternal re-homes
        /// them along the hull. The external sections take their boxes from the dims.
        public static PartCatalog Jet(int engines, AirframeDims d)
        {
            var c = new PartCatalog();
            var none = Vector3.zero;
            c.Add(PartType.Fuselage, none, none, 140f, 3f, true);
            c.Add(PartType.Cockpit, none, none, 60f, 8f, true);
            c.Add(PartType.TailV, none, none, 45f, 2f, true);
            c.Add(PartType.TailH, none, none, 50f, 2f, true);
            float w = 2f * d.engineHalfX / Mathf.Max(1, engines);
            for (int i = 0; i < engines; i++)
                c.Add(PartType.Engine,
                      new Vector3(-d.engineHalfX + w * (i + 0.5f), (d.yMin + d.engineYMax) * 0.5f, (d.engineZ0 + d.engineZ1) * 0.5f),
                      new Vector3(w, d.engineYMax - d.yMin, d.engineZ1 - d.engineZ0), 70f, 4f, false);
            c.Add(PartType.Pilot, none, none, 30f, 10f, false);
            c.Add(PartType.Hydraulics, none, none, 30f, 0f, false);
            c.Add(PartType.Radar, none, none, 25f, 0f, false);
            c.Tank(none, none, 400f);
            c.Tank(none, none, 400f);
            for (int side = 0; side < 2; side++)
            {
                c.Wing(side, 0, none, none, 80f);
                c.Wing(side, 1, none, none, 30f);
                c.Wing(side, 2, none, none, 50f);
            }
            return c;
        }

        PartDef Add(PartType t, Vector3 center, Vector3 size, float integrity, float armorMm, bool external)
        {
            var d = new PartDef
            {
                type = t, localCenter = center, localSize = size,
                integrity = integrity, armorMm = armorMm, isExternal = external
            };
            parts.Add(d);
            return d;
        }

        void Tank(Vector3 center, Vector3 size, float units)
        {
            var d = Add(PartType.Fuel, center, size, 40f, 4f, false);
            d.isFuel = true;
            d.fuelUnits = units;
        }

        // Section 0 root, 1 flap, 2 tip. Root and tip carry the spar; lift shares sum to 1 a wing.
        static readonly PartType[,] Sections =
        {
            { PartType.WingRootL, PartType.FlapL, PartType.WingTipL },
            { PartType.WingRootR, PartType.FlapR, PartType.WingTipR }
        };
        static readonly float[] LiftShare = { 0.5f, 0.2f, 0.3f };
        static readonly float[] SparThreshold = { 0.8f, 0f, 0.75f };

        PartDef Wing(int side, int section, Vector3 center, Vector3 size, float integrity)
        {
            var d = Add(Sections[side, section], center, size, integrity, 2f, true);
            d.isWingSection = true;
            d.isFlap = section == 1;
            d.liftShare = LiftShare[section];
            d.isStructuralSpar = section != 1;
            d.sparThreshold = SparThreshold[section];
            return d;
        }
    }
}
