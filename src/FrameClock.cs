using UnityEngine;

namespace AirFight
{
    /// Render-frame stopwatch: records the realtime at the start of each frame's game code.
    /// Runs before other scripts.
    [DefaultExecutionOrder(-30000)]
    public class FrameClock : MonoBehaviour
    {
        public static FrameClock I;
        public static float Start;   // realtime at the beginning of this frame's game code
        /// <summary>
        /// Awake also sets Start, so it holds a value before the first Update.
        /// </summary>
        void Awake()  { I = this; Start = Time.realtimeSinceStartup; }
        void Update() { Start = Time.realtimeSinceStartup; }
    }
}
