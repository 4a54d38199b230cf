/*
 * Drives moving obstacles of three kinds: a pair of swinging pendulums, a pusher that extends and
 * retracts on a timed cycle, and a rotating sweeper. Every pose is a pure function of the owner's
 * race clock, so the same formulas animate the movers, predict safe crossing windows for
 * `CanCross`, and test future contact in `WouldTouchAt`. While the round is active, each physics
 * step sweeps each collider from its current pose to its next pose against nearby runners before
 * moving it, and knocks back any runner it overlaps. `Bind` attaches the course and resets the
 * pose; without a course, the clock reads 0 and hits are not checked.
 */
namespace Eltavan.BalanceBay
{
    using UnityEngine;

    public sealed class BalanceBayHazard : MonoBehaviour
    {
        public enum Mechanism { Pendulum, Pusher, Sweeper }
        public Mechanism kind;
        public Transform[] movers;
        public Rigidbody[] bodies;
        public Collider[] shapes;
        public Renderer[] signals;
        public Transform shaft;
        /// <summary>
        /// `period` is in seconds and `amplitude` is in degrees of pendulum swing. `travel` is half
        /// the pusher's stroke, and `phase` shifts this hazard's clock.
        /// </summary>
        public float period = 4.2f, amplitude = 50f, armLength = 4.7f, travel = 11.3f, phase;
        public float direction = 1f, laneHalfWidth = 8f, stagingDistance = 3.6f, exitDistance = 3.6f;
        public float impactSpeed = 12f, upwardImpact = 2.3f;
        public bool allowJump;
        [SerializeField] private int hitCount;
        private BalanceBayCourse course;
        private MaterialPropertyBlock signalBlock;
        public int HitCount => hitCount;
        /// <summary>
        /// This reads 0 until a course with an owner is bound, which leaves the hazard in its rest
        /// pose.
        /// </summary>
        public float Clock => !course || !course.Owner ? 0 : course.Owner.Elapsed;
        public bool Active => course && course.Owner && course.Owner.RaceStarted && course.RoundActive && Time.timeScale > 0;
        public void Bind(BalanceBayCourse owner) { course = owner; ResetPose(); }

        /// <summary>
        /// The cycle length never drops below 2.8 seconds, so the 2.2-second pusher timeline below
        /// always fits inside one cycle.
        /// </summary>
        public float Cycle(float clock) => Mathf.Repeat(clock + phase, Mathf.Max(2.8f, period));
        /// <summary>
        /// Pusher timeline in cycle seconds: retracted until 0.5, extending until 1.05, held out
        /// until 1.5, retracting until 2.2, then retracted for the rest of the cycle. For example,
        /// t=0.775 gives SmoothStep(0.5), which is 0.5.
        /// </summary>
        public float Extension(float clock)
        {
            float t = Cycle(clock);
            if (t < .5f) return 0;
            if (t < 1.05f) return Mathf.SmoothStep(0, 1, (t - .5f) / .55f);
            if (t < 1.5f) return 1;
            if (t < 2.2f) return 1 - Mathf.SmoothStep(0, 1, (t - 1.5f) / .7f);
            return 0;
        }
        public Quaternion RotationAt(float clock, int part)
        {
            // The two pendulum parts are offset by half a turn, so they always swing in opposite
            // directions.
            if (kind == Mechanism.Pendulum) return Quaternion.Euler(0, 0, Mathf.Sin((clock + phase) / period * Mathf.PI * 2 + part * Mathf.PI) * amplitude);
            // The sweeper turns through a full 360 degrees once per period.
            if (kind == Mechanism.Sweeper) return Quaternion.Euler(0, (clock + phase) * 360 / period, 0);
            return Quaternion.identity;
        }
        public Vector3 PositionAt(float clock, int part)
        {
            // Pendulum pivots are fixed. Only their rotation moves the arms.
            if (kind == Mechanism.Pendulum) return new Vector3(part == 0 ? -4.2f : 4.2f, 6.9f, part == 0 ? -1.55f : 1.55f);
            if (kind == Mechanism.Sweeper) return new Vector3(direction * 4.4f, 1.15f, 0);
            // The pusher head travels from -direction*travel to +direction*travel as the extension
            // goes from 0 to 1.
            return new Vector3(Mathf.Lerp(-direction * travel, direction * travel, Extension(clock)), 1.9f, 0);
        }
        public Vector3 StagingPoint(float lane) => transform.TransformPoint(new Vector3(Mathf.Clamp(lane, -laneHalfWidth, laneHalfWidth), .5f, -stagingDistance));
        public Vector3 ExitPoint(float lane) => transform.TransformPoint(new Vector3(Mathf.Clamp(lane, -laneHalfWidth, laneHalfWidth), .5f, exitDistance));
        public bool CanCross(float lane, float clock, float duration)
        {
            // A pusher is crossable only if the remaining retracted time exceeds the crossing time
            // plus 0.12. With period 4.2 and c=3.0, the window is 4.2-3.0+0.5=1.7, so a 1.5-second
            // crossing passes (1.7>1.62).
            if (kind == Mechanism.Pusher) { float c = Cycle(clock); return (c < .5f ? .5f - c : c >= 2.2f ? period - c + .5f : 0) > duration + .12f; }
            // Other kinds are sampled every 0.1 seconds across the crossing. Any blocked sample
            // rejects the whole crossing.
            for (float t = 0; t <= duration; t += .1f)
            {
                if (kind == Mechanism.Pendulum) for (int i = 0; i < 2; i++)
                {
                    var armEnd = PositionAt(clock + t, i) + RotationAt(clock + t, i) * new Vector3(0, -armLength, 0);
                    // A lane is blocked when the arm tip is within 2.05 sideways and lower than y
                    // 4.35. A 4.7-unit arm on a 6.9-high pivot reaches down to 2.2.
                    if (Mathf.Abs(lane - armEnd.x) < 2.05f && armEnd.y - 1.65f < 2.7f) return false;
                }
                else
                {
                    float radians = (clock + t + phase) * 360 / period * Mathf.Deg2Rad;
                    // The sweeper blocks lanes within 6.7 of its offset hub while the sine of its
                    // angle is below 0.5, which means within 30 degrees of 0 or 180 degrees.
                    if (Mathf.Abs(lane - direction * 4.4f) < 6.7f && Mathf.Abs(Mathf.Sin(radians)) < .5f) return false;
                }
            }
            return true;
        }
        public void ResetPose() { hitCount = 0; ApplyPose(0, false, false); }
        /// <summary>
        /// Each collider's offset from its mover is carried into the predicted pose, so the test
        /// matches where `ApplyPose` would place that collider at the given clock.
        /// </summary>
        public bool WouldTouchAt(CharacterController runner, float clock)
        {
            for (int i = 0; i < movers.Length; i++)
            {
                var shape = shapes[i]; var mover = movers[i];
                var rotation = transform.rotation * RotationAt(clock, i);
                var position = transform.TransformPoint(PositionAt(clock, i)) + rotation * Vector3.Scale(mover.InverseTransformPoint(shape.transform.position), mover.lossyScale);
                var pose = rotation * Quaternion.Inverse(mover.rotation) * shape.transform.rotation;
                if (Physics.ComputePenetration(shape, position, pose, runner, runner.transform.position, runner.transform.rotation, out _, out _)) return true;
            }
            return false;
        }
        private void FixedUpdate() { if (Active) ApplyPose(Clock, true, true); }
        /// <summary>
        /// Hits are swept before the move, so the collider's current transform serves as the
        /// sweep's start pose. A mover with a rigidbody in physics mode moves through
        /// `MovePosition`/`MoveRotation`. Otherwise its transform is set directly.
        /// </summary>
        private void ApplyPose(float clock, bool physics, bool hits)
        {
            if (movers == null) return;
            for (int i = 0; i < movers.Length; i++)
            {
                var mover = movers[i]; if (!mover) continue;
                var position = transform.TransformPoint(PositionAt(clock, i));
                var rotation = transform.rotation * RotationAt(clock, i);
                if (hits && shapes != null && i < shapes.Length) SweepShape(shapes[i], mover, position, rotation);
                if (physics && bodies != null && i < bodies.Length && bodies[i]) { bodies[i].MovePosition(position); bodies[i].MoveRotation(rotation); }
                else mover.SetPositionAndRotation(position, rotation);
            }
            if (shaft && kind == Mechanism.Pusher)
            {
                // The shaft spans from a fixed rear point just behind the stroke start to 0.6
                // short of the pusher head, so it stretches as the head extends.
                float from = -direction * (travel + .65f), to = PositionAt(clock, 0).x - direction * .6f;
                shaft.localPosition = new Vector3((from + to) * .5f, 1.9f, 0);
                shaft.localScale = new Vector3(Mathf.Max(.1f, Mathf.Abs(to - from)), 1, 1);
            }
            if (signals != null && signals.Length > 0)
            {
                signalBlock ??= new MaterialPropertyBlock();
                float t = Cycle(clock);
                // Signal colour follows the cycle: amber before extension, red while the pusher
                // extends, holds and retracts (until 2.2), and green for the retracted remainder.
                signalBlock.SetColor("_Color", t < .5f ? new Color(1, .72f, .08f) : t < 2.2f ? new Color(1, .1f, .27f) : new Color(.12f, 1, .59f));
                foreach (var signal in signals) if (signal) signal.SetPropertyBlock(signalBlock);
            }
        }
        /// <summary>
        /// This buffer is reused by every sweep to avoid allocating per runner.
        /// </summary>
        private readonly Vector3[] testCapsulePoints = new Vector3[3];
        private void SweepShape(Collider shape, Transform pivot, Vector3 next, Quaternion rotation)
        {
            if (!shape || !course) return;
            var local = pivot.InverseTransformPoint(shape.transform.position); var localPose = Quaternion.Inverse(pivot.rotation) * shape.transform.rotation;
            var start = shape.transform.position; var end = next + rotation * Vector3.Scale(local, pivot.lossyScale); var finalPose = rotation * localPose;
            // The step count comes from linear travel plus rotation converted to arc length (a
            // 6-unit lever for the sweeper, 1.65 otherwise), at one step per 0.25 units, clamped
            // to 1..12. For example, 0.3 units of travel with no rotation gives ceil(1.2)=2 steps.
            int steps = Mathf.Clamp(Mathf.CeilToInt((Vector3.Distance(start, end) + Quaternion.Angle(shape.transform.rotation, finalPose) * Mathf.Deg2Rad * (kind == Mechanism.Sweeper ? 6 : 1.65f)) / .25f), 1, 12);
            for (int r = 0; r < course.Runners.Count; r++)
            {
                var runner = course.Runners[r]; if (!runner || !runner.MovementEnabled || course.Owner.HasFinished(runner)) continue;
                var planar = transform.InverseTransformPoint(runner.transform.position);
                // A cheap local-space box rejects runners far from the hazard before any
                // penetration test.
                if (Mathf.Abs(planar.z) > (kind == Mechanism.Sweeper ? 8 : 4) || Mathf.Abs(planar.x) > 14) continue;
                var controller = runner.GetComponent<CharacterController>(); if (!controller || !controller.enabled) continue;
                bool hit = false;
                // Samples run from s=0 to s=steps inclusive, so both the start pose and the end
                // pose are tested.
                for (int s = 0; s <= steps && !hit; s++) { float t = (float)s / steps; hit = Physics.ComputePenetration(shape, Vector3.Lerp(start,end,t), Quaternion.Slerp(shape.transform.rotation,finalPose,t), controller, controller.transform.position, controller.transform.rotation, out _, out _); }
                if (!hit)
                {
                    testCapsulePoints[0] = runner.transform.position; testCapsulePoints[1] = runner.transform.position + Vector3.up * .4f; testCapsulePoints[2] = runner.transform.position - Vector3.up * .4f;
                    // As a fallback, three points along the runner's vertical count as a hit if
                    // they lie within 0.61 of the collider's surface. A point inside the collider
                    // gives zero distance.
                    for (int i = 0; i < testCapsulePoints.Length; i++) { var move = shape.ClosestPoint(testCapsulePoints[i]) - testCapsulePoints[i]; if (move.sqrMagnitude < .61f * .61f) { hit = true; break; } }
                }
                if (hit)
                {
                    var incoming = end - start; incoming.y = 0;
                    // Knockback is mostly along the hazard's back axis, blended with the
                    // collider's horizontal motion. When the collider barely moved, it falls back
                    // to sideways along `direction`.
                    var knock = -transform.forward * .85f + (incoming.sqrMagnitude > .001f ? incoming.normalized : transform.right * direction) * .45f;
                    // Hits are counted only when the runner accepts the impact.
                    if (runner.ApplyPunchImpact(knock, impactSpeed, upwardImpact)) hitCount++;
                }
            }
        }
    }
}
