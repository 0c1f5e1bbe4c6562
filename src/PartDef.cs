using UnityEngine;

namespace AirFight
{
    /// Authored description of one module. A class, since DamageSystem.PlaceInternal re-homes
    /// a jet's internals by writing into it.
    public class PartDef
    {
        public PartType type;
        public Vector3 localCenter;
        public Vector3 localSize;     // zero on a jet's internals until PlaceInternal sizes them
        public float integrity;
        public float armorMm;
        public bool isExternal;       // surface parts: fragments and blast pass them by
        public bool isFuel;
        public float fuelUnits;
        public bool isWingSection;
        public bool isFlap;
        public float liftShare;       // share of its wing's lift; a wing's sections sum to 1
        public bool isStructuralSpar;
        public float sparThreshold;   // damage ratio at which the spar gives way
    }
}
