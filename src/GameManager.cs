using UnityEngine;

namespace AirFight
{
    /// Match state: the player, the score and the hit feedback the HUD reads.
    public class GameManager : MonoBehaviour
    {
        public static GameManager I;

        /// Grades of a player's hit, weakest first.
        public enum HitKind
        {
            Hit,
            Heavy,
            Fatal,
            Kill
        }

        public Aircraft player;
        public int playerTeam;
        public int playerScore;
        public float hitMarkerTime;     // seconds the hit marker still shows
        public HitKind? lastHit;        // grade of the player's latest hit; null before the first

        void Awake() { I = this; }

        void Update() { hitMarkerTime = Mathf.Max(0f, hitMarkerTime - Time.deltaTime); }

        public void ReportHit(HitKind kind) { lastHit = kind; }
    }
}
