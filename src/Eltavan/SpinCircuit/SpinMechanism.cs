/*
 * Drives one moving course piece from a clock and a pattern. Disc and Sweeper pieces spin, a
 * Shuttle slides side to side, and a Belt scrolls its chevron markings. It also reports the motion
 * riders need: the surface velocity at a point, the belt flow, and whether a sweeper will hit a
 * body at a given time. Rate scales every motion by pattern.
 */
using UnityEngine;

namespace Eltavan.SpinCircuit
{
    public sealed class SpinMechanism : MonoBehaviour
    {
        public enum Kind { Disc, Shuttle, Sweeper, Belt }
        public Kind kind;
        public Transform moving;
        public Collider[] surfaces;
        public Transform[] chevrons;
        public Vector3 rest;
        public float phase;
        public float degreesPerSecond = 32, amplitude = 1.45f, period = 5.4f;
        public float beltSpeed = 2.8f, beltLength = 36, radius = 7.2f, markingSpeed = 2.5f;
        [Tooltip("Intentional fake direction cue; only changes the markings, never the physical flow.")]
        public bool misleadingBelt;
        public bool IsSupport { get { return kind != Kind.Sweeper; } }

        /// <summary>
        /// Pattern 0 gives 1, pattern 1 gives 1.12, and any other value gives 0.92.
        /// </summary>
        public float Rate(int pattern) { return pattern == 1 ? 1.12f : pattern == 0 ? 1f : 0.92f; }
        public Vector3 PositionAt(float clock, int pattern)
        {
            // For example, with period 5.4, rate 1 and phase 0, clock 1.35 is a quarter cycle, so
            // the offset is 1.45.
            float offset = kind == Kind.Shuttle ? Mathf.Sin(clock * Rate(pattern) * Mathf.PI * 2 / period + phase) * amplitude : 0;
            return transform.TransformPoint(rest + Vector3.right * offset);
        }
        public Quaternion RotationAt(float clock, int pattern) { return transform.rotation * Quaternion.Euler(0, clock * degreesPerSecond * Rate(pattern) + phase, 0); }
        public void Pose(float clock, int pattern)
        {
            if (!moving) return;
            if (kind == Kind.Disc || kind == Kind.Sweeper) moving.rotation = RotationAt(clock, pattern);
            if (kind == Kind.Shuttle) moving.position = PositionAt(clock, pattern);
            if (kind == Kind.Belt && chevrons != null) for (int i = 0; i < chevrons.Length; i++)
                chevrons[i].localPosition = new Vector3(0, 0.515f, Mathf.Repeat(i * 4 + clock * (misleadingBelt ? markingSpeed : beltSpeed) * Rate(pattern), beltLength) - beltLength * 0.5f);
        }
        public Vector3 Flow(int pattern) { return transform.forward * beltSpeed * Rate(pattern); }
        public Vector3 SurfaceVelocity(Vector3 point, float clock, int pattern)
        {
            if (kind == Kind.Belt) return Flow(pattern);
            // A disc point moves with angular velocity times its offset from the centre. The
            // degrees are converted to radians first.
            if (kind == Kind.Disc) return Vector3.Cross(Vector3.up * degreesPerSecond * Rate(pattern) * Mathf.Deg2Rad, point - transform.position);
            // Shuttles use a 0.02-second finite difference. A Sweeper's PositionAt has no offset,
            // so it returns zero here.
            return (PositionAt(clock + 0.02f, pattern) - PositionAt(clock, pattern)) / 0.02f;
        }
        public bool WillHit(CharacterController body, Vector3 position, float clock, int pattern)
        {
            if (kind != Kind.Sweeper) return false;
            // This is the rotation from the sweeper's current pose to its pose at clock. Each
            // surface is swung about the pivot by it before the penetration test.
            Quaternion rotationDelta = RotationAt(clock, pattern) * Quaternion.Inverse(moving.rotation);
            foreach (var piece in surfaces)
            {
                Vector3 futureCenter = moving.position + rotationDelta * (piece.transform.position - moving.position);
                if (Physics.ComputePenetration(body, position, Quaternion.identity, piece, futureCenter, rotationDelta * piece.transform.rotation, out _, out _))
                    return true;
            }
            return false;
        }
        private void OnDrawGizmosSelected() { Gizmos.color = Color.cyan; Gizmos.DrawWireSphere(transform.position, 0.8f); }
    }
}
