/*
 * Tracks one racer on the course. It finds the ground under them, records the moving platform they
 * stand on and carries them with it. Falling riders stop colliding with disc and shuttle surfaces
 * they are level with. The class also advances checkpoints, detects falls and the finish, and
 * applies sweeper knockback. SpinCourse drives PrepareContact then Carry each tick; the rider's
 * own LateUpdate refreshes support and progress after that. ExpandHorizontal widens bounds only on
 * the x and z axes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Eltavan.SpinCircuit
{
    [DefaultExecutionOrder(100)]
    public sealed class SpinRider : MonoBehaviour
    {
        public SpinCourse course;
        public Player player;
        public CharacterController body;
        public int slot, checkpoint, node, falls, hits, jumps;
        public bool automated, finished;
        public float speed = 7.4f;
        public SpinMechanism support;
        private readonly List<Collider> ignored = new List<Collider>();
        /// <summary>
        /// The buffer holds up to twelve hits, and more are dropped by RaycastNonAlloc.
        /// </summary>
        private readonly RaycastHit[] probe = new RaycastHit[12];
        private Vector3 anchor, previousPoint, parked;
        private Quaternion parkedRotation;
        private float hitReady;
        private SpinMechanism lastBelt;
        private float beltLeaseRelease;

        public bool Ground(Vector3 at, out RaycastHit ground, float range = 1.3f)
        {
            ground = default;
            float shortest = float.MaxValue;
            int count = Physics.RaycastNonAlloc(at, Vector3.down, probe, range, ~0, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                // Steep faces with normal.y of 0.65 or less, and any collider belonging to a
                // player, are not ground. The nearest remaining hit wins.
                if (probe[i].normal.y <= 0.65f || probe[i].collider.GetComponentInParent<Player>()) continue;
                if (probe[i].distance >= shortest) continue;
                ground = probe[i]; shortest = ground.distance;
            }
            return shortest < float.MaxValue;
        }

        public void PrepareContact()
        {
            if (finished || !body.enabled) return;
            for (int i = ignored.Count - 1; i >= 0; i--)
            {
                var surface = ignored[i];
                if (!surface) { ignored.RemoveAt(i); continue; }
                var bounds = surface.bounds;
                var p = transform.position;
                // A surface stays ignored while the rider is still inside its footprint widened by
                // 0.8 and has not dropped more than about 1.15 below it. Otherwise collision is
                // restored.
                if (p.y + 1 >= bounds.min.y - 0.15f && bounds.ExpandHorizontal(0.8f).Contains(new Vector3(p.x, bounds.center.y, p.z))) continue;
                Physics.IgnoreCollision(body, surface, false);
                ignored.RemoveAt(i);
            }
            // Rising or grounded riders add no new ignored surfaces.
            if (player.VerticalSpeed > 0 || Ground(transform.position, out _)) return;
            foreach (var mechanism in course.mechanisms)
            {
                if (mechanism.kind != SpinMechanism.Kind.Disc && mechanism.kind != SpinMechanism.Kind.Shuttle) continue;
                foreach (var surface in mechanism.surfaces)
                {
                    var bounds = surface.bounds; var p = transform.position;
                    // Only surfaces overlapping the rider's height band of plus or minus 1 count,
                    // and the surface top must not lie more than 0.08 above p.y minus 1.
                    if (p.y - 1f > bounds.max.y - 0.08f || p.y + 1f < bounds.min.y) continue;
                    if (!bounds.ExpandHorizontal(0.55f).Contains(new Vector3(p.x, bounds.center.y, p.z)) || ignored.Contains(surface)) continue;
                    Physics.IgnoreCollision(body, surface, true); ignored.Add(surface);
                }
            }
            // Ignoring any surface clears support and side support, and a small downward nudge
            // starts the drop past the piece.
            if (ignored.Count > 0) { support = null; player.RejectSideSupport(); body.Move(Vector3.down * 0.025f); }
        }

        public void Carry()
        {
            if (!support || !body.enabled || !player.MovementEnabled || player.VerticalSpeed > 0 || ignored.Count > 0) return;
            if (support.kind == SpinMechanism.Kind.Belt)
            {
                // A belt pushes only once the rider has stood on it for 0.1 seconds. Switching
                // belts restarts this wait.
                if (lastBelt != support) { lastBelt = support; beltLeaseRelease = Time.time + 0.1f; }
                if (Time.time >= beltLeaseRelease) player.ApplySurfaceVelocity(support.Flow(course.pattern));
                return;
            }
            Vector3 point = support.moving.TransformPoint(anchor);
            Vector3 delta = point - previousPoint;
            // A jump of more than 1.2 in the anchored point, such as after a teleport, ends the
            // carry instead of dragging the rider.
            if (delta.magnitude > 1.2f) { support = null; return; }
            // The support colliders are off during the move, so the controller does not collide
            // with the piece carrying it. The finally block turns them back on even if Move
            // throws.
            foreach (var surface in support.surfaces) surface.enabled = false;
            try { body.Move(delta + Vector3.down * 0.015f); }
            finally { foreach (var surface in support.surfaces) surface.enabled = true; }
            Physics.SyncTransforms();
            // After syncing, a further 0.05 drop keeps the controller touching the moved surface.
            body.Move(Vector3.down * 0.05f);
            previousPoint = point;
        }

        public void ClearContacts()
        {
            foreach (var surface in ignored) if (surface && body) Physics.IgnoreCollision(body, surface, false);
            ignored.Clear(); support = null; lastBelt = null; beltLeaseRelease = 0;
        }

        public void ResetRaceState()
        {
            ClearContacts(); finished = false; checkpoint = node = falls = hits = jumps = 0; hitReady = 0;
        }

        public void Park(Vector3 position, Quaternion rotation, int place)
        {
            finished = true; ClearContacts(); player.SetQualifiedPlace(place);
            player.ParkOnPodium(position, rotation);
            parked = transform.position; parkedRotation = rotation; player.Celebrate();
        }

        private void OnDisable() { ClearContacts(); }

        private void LateUpdate()
        {
            if (!course || course.Paused) return;
            if (finished)
            {
                // Finished riders are snapped back to the podium whenever they drift more than
                // 0.05.
                if (Vector3.Distance(transform.position, parked) > 0.05f) player.ParkOnPodium(parked, parkedRotation);
                return;
            }
            support = null;
            if (ignored.Count == 0 && player.VerticalSpeed <= 0 && Ground(transform.position, out RaycastHit hit))
            {
                var mechanism = hit.collider.GetComponentInParent<SpinMechanism>();
                if (mechanism && mechanism.IsSupport)
                {
                    // The contact is stored in the piece's local space, so Carry can follow it as
                    // the piece turns or slides.
                    support = mechanism; anchor = mechanism.moving.InverseTransformPoint(hit.point); previousPoint = hit.point;
                }
            }
            int next = checkpoint + 1;
            if (next < course.checkpointFloors.Length)
            {
                var bounds = course.checkpointFloors[next].bounds; Vector3 p = transform.position;
                // Only the next checkpoint can be reached. The rider must be inside its floor,
                // inset 0.6 on x and 0.5 on z, and between 0.6 and 3.1 above its top.
                if (p.x > bounds.min.x + 0.6f && p.x < bounds.max.x - 0.6f && p.z > bounds.min.z + 0.5f && p.z < bounds.max.z - 0.5f && p.y > bounds.max.y + 0.6f && p.y < bounds.max.y + 3.1f)
                    checkpoint = next;
            }
            if (transform.position.y < course.waterY + 0.5f) { falls++; course.Respawn(this); }
            // Finishing needs the last checkpoint and a position past finish on world z.
            if (checkpoint == course.checkpointFloors.Length - 1 && transform.position.z > course.finish.position.z) course.Finish(this);
        }

        private void OnControllerColliderHit(ControllerColliderHit hit)
        {
            if (!course || course.Paused || finished || Time.time < hitReady) return;
            var mechanism = hit.collider.GetComponentInParent<SpinMechanism>();
            // Only colliders listed in a sweeper's surfaces cause knockback.
            if (!mechanism || mechanism.kind != SpinMechanism.Kind.Sweeper || System.Array.IndexOf(mechanism.surfaces, hit.collider) < 0) return;
            Vector3 direction = hit.normal; direction.y = 0;
            // On a nearly vertical normal the push runs sideways, along the spin, around the
            // sweeper's centre.
            if (direction.sqrMagnitude < 0.01f) direction = Vector3.Cross(Vector3.up, transform.position - mechanism.transform.position);
            // The 0.85-second cooldown starts only when the impact is accepted.
            if (player.ApplyPunchImpact(direction, 6.2f, 1.1f)) { hits++; hitReady = Time.time + 0.85f; }
        }
    }

    internal static class SpinBounds
    {
        /// <summary>
        /// Bounds.Expand adds to the total size, so doubling v grows each side by v. The bounds are
        /// a struct, so the caller's copy is untouched.
        /// </summary>
        public static Bounds ExpandHorizontal(this Bounds b, float v) { b.Expand(new Vector3(v * 2, 0, v * 2)); return b; }
    }
}
