/*
 * Holds inspector-tunable course settings. Its accessors clamp each value and fall back to the
 * default when it is NaN or infinite, since Range only limits the inspector field.
 */
using UnityEngine;
namespace Eltavan.TidalTrail {
    [CreateAssetMenu(menuName="Eltavan/Tidal Trail/Settings", fileName="TidalTrailSettings")] public sealed class TidalTrailSettings : ScriptableObject {
        [Header("Offline playtest — not a certified online player limit")]
        [Range(1,20)] public int participants = 20;
        [Range(1,20)] public int qualifyingPlaces = 12;
        [Range(30,600)] public float timeLimit = 180;
        [Header("False tiles")]
        [Tooltip("False tiles always lose collision immediately. This is the runner's initial downward speed.")]
        [Range(6,14)] public float dropSpeed = 9;
        [Range(0.3f,2)] public float fallSeconds = .8f;
        [Header("Route generation")] public bool newRouteOnRestart = true;
        public int seed = 160926;
        [Tooltip("Disables physical body blocking only in this course. Obstacles and floor collision remain enabled.")]
        public bool preventBodyBlocking = true;
        [Header("Local bots only — human speed is unchanged")]
        [Tooltip("0.8 is 20% slower than the original Tidal Trail bots. Takes effect when reopening the course.")][Range(.5f,1f)] public float botSpeedMultiplier=.8f;
        /// <summary>
        /// Bots cycle through four base speeds by index (6, 6.35, 6.7 and 7.05), scaled by the
        /// multiplier. Negative indices also wrap: index -1 uses 7.05, and index 5 at .8 gives
        /// 5.08.
        /// </summary>
        public float BotSpeed(int index) { float m=float.IsNaN(botSpeedMultiplier)||float.IsInfinity(botSpeedMultiplier)?.8f:Mathf.Clamp(botSpeedMultiplier,.5f,1); return (6+((index%4+4)%4)*.35f)*m; }
        public int PlayerCount => Mathf.Clamp(participants, 1, 20);
        /// <summary>
        /// The quota never exceeds the clamped participant count.
        /// </summary>
        public int Quota => Mathf.Clamp(qualifyingPlaces, 1, PlayerCount);
        /// <summary>
        /// For example, a stored 900 reads as 600.
        /// </summary>
        public float TimeLimit => float.IsNaN(timeLimit) || float.IsInfinity(timeLimit) ? 180 : Mathf.Clamp(timeLimit, 30, 600);
        public float DropSpeed => float.IsNaN(dropSpeed) || float.IsInfinity(dropSpeed) ? 9 : Mathf.Clamp(dropSpeed, 6, 14);
        public float FallSeconds => float.IsNaN(fallSeconds) || float.IsInfinity(fallSeconds) ? .8f : Mathf.Clamp(fallSeconds, .3f, 2);
    }
}
