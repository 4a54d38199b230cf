/*
 * Moves a ball along a local polyline on a repeating cycle. At maps clock + phase + pattern*0.83
 * into a period: the ball travels for travelTime, then rests until the next launch. FrostCourse
 * calls Pose each tick to store the previous and current positions, show the ball only while
 * active and pulse the warning in the last 0.9s of the cycle. Hits then tests riders against the
 * segment swept between those two positions, so Pose must come first.
 */
using UnityEngine;

namespace Eltavan.FrostPeaks
{
    public sealed class FrostSnowball : MonoBehaviour
    {
        public Transform ball, warning;
        public Vector3[] path;
        public float phase, radius = 1.35f, period = 6f, travelTime = 4f, impactSpeed = 14f, impactLift = 3.4f;
        public bool additionalShot; public Transform launcher;
        public Vector3 Previous { get; private set; }
        public Vector3 Position { get; private set; }
        public bool Active { get; private set; }
        public Vector3 TravelDirection => Position - Previous;

        public Vector3 At(float clock, int pattern, out bool active)
        {
            float cycle = Mathf.Repeat(clock + phase + pattern * .83f, period);
            active = cycle < travelTime;
            // Needs at least two path points. With 4 points, travelTime 4 and cycle 2, x = 1.5,
            // giving the midpoint of path[1] and path[2]. Idle time clamps x to the final point.
            float x = Mathf.Clamp01(cycle / travelTime) * (path.Length - 1);
            int i = Mathf.Min(path.Length - 2, (int)x);
            return transform.TransformPoint(Vector3.Lerp(path[i], path[i + 1], x - i));
        }
        public void Pose(float clock, int pattern)
        {
            Vector3 point = At(clock, pattern, out bool active);
            // The sweep starts only from a position that was already active, so a fresh launch
            // does not sweep in from the resting end.
            Previous = Active && active ? Position : point;
            Position = point;
            Active = active;
            ball.gameObject.SetActive(active);
            ball.position = point; ball.localRotation = Quaternion.Euler(clock * 240f, clock * 31f, 0f);
            if (warning != null)
            {
                float cycle = Mathf.Repeat(clock + phase + pattern * .83f, period);
                warning.localScale = Vector3.one * ((cycle > period - .9f ? 1f + Mathf.Sin(clock * 25f) * .22f : .8f) * .26f);
            }
        }
        /// Operation order matters: this is the swept motion reported for the
        /// frame that just rendered, against the rider's new synchronous pose.
        public bool Hits(Vector3 center, float extra)
        {
            if (!Active) return false;
            Vector3 motion = Position - Previous;
            // Finds the closest point on the Previous→Position segment; a stationary ball uses
            // Previous.
            float t = motion.sqrMagnitude < .0001f ? 0f : Mathf.Clamp01(Vector3.Dot(center - Previous, motion) / motion.sqrMagnitude);
            return (center - Vector3.Lerp(Previous, Position, t)).sqrMagnitude < (radius + extra) * (radius + extra);
        }
    }
}
