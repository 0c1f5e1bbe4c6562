namespace AirFight
{
    /// Local-space measurements of one airframe (x right, y up, z forward), which the hit
    /// zones, module boxes, exhaust and shock rings are laid out from.
    public struct AirframeDims
    {
        public bool valid;                  // false until measured; DamageSystem then uses P40
        public float noseZ, tailZ;
        public float yMin, yMax;
        public float spanX;                 // x of the wing tip
        public float wingStartX;            // wing roots begin outboard of this
        public float wingBreakX;            // root/tip join
        public float flapZ;                 // flaps lie aft of this
        public float tailZBreak;            // the tail lies aft of this
        public float finHalfX;              // the fin is inside this, the tailplane outside
        public float engineZ0, engineZ1, engineHalfX, engineYMax;
        public float cockpitZ0, cockpitZ1, cockpitYMin, cockpitHalfX;
        public float pilotHalfX, pilotY0, pilotY1, pilotZ0, pilotZ1;

        /// The P-40, read off DamageSystem's P-40 module boxes.
        public static readonly AirframeDims P40 = new AirframeDims
        {
            valid = true,
            noseZ = 4.07f, tailZ = -4.175f,
            yMin = -1.35f, yMax = 1.145f,
            spanX = 5.725f,
            wingStartX = 2.165f,
            wingBreakX = DamageSystem.WingTipX,
            flapZ = DamageSystem.FlapZ,
            tailZBreak = -3.1f,
            finHalfX = 0.475f,
            engineZ0 = 2.57f, engineZ1 = 4.07f, engineHalfX = 1.125f, engineYMax = 0.35f,
            cockpitZ0 = 1.3f, cockpitZ1 = 2.6f, cockpitYMin = 0.355f, cockpitHalfX = 0.625f,
            // the seat, inside the cockpit box
            pilotHalfX = 0.3f, pilotY0 = 0.15f, pilotY1 = 0.95f, pilotZ0 = 1.5f, pilotZ1 = 2.2f
        };
    }
}
