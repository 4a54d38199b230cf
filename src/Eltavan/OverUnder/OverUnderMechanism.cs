/*
 * Drives the moving pieces of an over-and-under course and one rider's contact with them.
 * OverUnderMechanism turns a clock and pattern into a height or spin, poses its moving part and
 * piston rods, and answers clearance and contact questions. OverUnderRider reads course.mechanisms
 * to stop colliding with lift-deck surfaces it is beside or under in the air, carries a grounded
 * rider along with the deck found under it, and tracks checkpoint floors, falls, side hits and the
 * finish. Its LateUpdate runs at execution order 100, after default scripts, and rebuilds the deck
 * support each frame for Carry to use.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Eltavan.OverUnder
{
    /// <summary>Solid traffic: rising pistons, centered sweeper and lift deck.</summary>
    public sealed class OverUnderMechanism : MonoBehaviour
    {
        public enum Motion { LiftBar, LiftDeck, Sweeper }
        public Motion motion;
        public Transform moving;
        public Collider[] surfaces;
        public Transform[] pistonRods;
        public Transform landing;
        /// <summary>
        /// low and high bound the height from Value; period is at least 1.4 in use, and phase
        /// shifts the cycle by a fraction.
        /// </summary>
        public float low = .9f, high = 3.9f, period = 4.6f, phase;
        public float width = 7.3f, depth = 6.5f, deckThickness = .65f;
        public float angularSpeed = 48f;
        public bool stagedLift;
        public Vector3 rest;

        public Vector3 PreviousPosition { get; private set; }

        /// <summary>
        /// Cycle fraction f is clock × speed / period + phase + .29 × pattern, with speed 1, 1.13
        /// or .9 by pattern; by default a cosine ease gives low at whole cycles and high at half.
        /// Example: low .9, high 3.9, f .25 gives .5 → 2.4.
        /// </summary>
        public float Value(float clock, int pattern)
        {
            var speed = pattern == 0 ? 1f : pattern == 1 ? 1.13f : .9f;
            var f = (clock * speed / Mathf.Max(1.4f, period) + phase + pattern * .29f);
            if (motion == Motion.LiftDeck && stagedLift)
            {
                f = Mathf.Repeat(f, 1f);
                // Staged decks stay low for the first .22 of the cycle, rise until .49, hold high
                // until .69, then lower until the cycle ends.
                var staged = f < .22f ? 0f : f < .49f ? Mathf.SmoothStep(0, 1, (f - .22f) / .27f)
                    : f < .69f ? 1 : Mathf.SmoothStep(1, 0, (f - .69f) / .31f);
                return Mathf.Lerp(low, high, staged);
            }
            return Mathf.Lerp(low, high, .5f - .5f * Mathf.Cos(f * Mathf.PI * 2f));
        }

        /// <summary>
        /// Stores the previous position before moving; sweepers spin about y at angularSpeed scaled
        /// by pattern and mirrored for pattern 2, other kinds rise from rest by Value.
        /// </summary>
        public void Pose(float clock, int pattern)
        {
            if (!moving) return;
            PreviousPosition = moving.position;
            if (motion == Motion.Sweeper)
            {
                var side = pattern == 2 ? -1 : 1;
                var pitch = 0f;
                var spin = clock * angularSpeed * (pattern == 2 ? .92f : pattern == 1 ? 1.12f : 1f);
                moving.localRotation = Quaternion.Euler(pitch, (spin * side) + phase * 360f * side, 0);
            }
            else moving.localPosition = rest + Vector3.up * Value(clock, pattern);
            if (pistonRods != null)
            {
                foreach (var rod in pistonRods)
                    if (rod)
                    {
                        // Rod length follows the moving part's local height plus 3.2, never below
                        // .1.
                        var h = Mathf.Max(.1f, moving.localPosition.y + 3.2f);
                        rod.localScale = new Vector3(1, 1, h);
                    }
            }
        }

        /// <summary>
        /// Deck top in world height: the mechanism's y plus rest.y, Value and deckThickness.
        /// </summary>
        public float SurfaceY(float clock, int pattern)
            => transform.position.y + rest.y + Value(clock, pattern) + deckThickness;

        /// <summary>
        /// Example: Value 2.6 gives 2.24 above 2.22, so passing under is clear; Value .9 gives 1.26
        /// below 1.34, so JumpClear holds. Both are false for anything but lift bars.
        /// </summary>
        public bool UnderClear(float clock, int pattern)
            => motion == Motion.LiftBar && Value(clock, pattern) - .36f > 2.22f;

        public bool JumpClear(float clock, int pattern)
            => motion == Motion.LiftBar && Value(clock, pattern) + .36f < 1.34f;

        /// <summary>
        /// Tests the body placed at position with no rotation against each enabled surface at its
        /// current pose.
        /// </summary>
        public bool Touches(CharacterController body, Vector3 position)
        {
            foreach (var c in surfaces)
                if (c && c.enabled && Physics.ComputePenetration(body, position, Quaternion.identity,
                        c, c.transform.position, c.transform.rotation, out _, out _))
                    return true;
            return false;
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color(.1f, .9f, .8f, .7f);
            Gizmos.DrawWireSphere(transform.position, 1f);
            if (landing) Gizmos.DrawLine(transform.position, landing.position);
        }
    }

    /// <summary>Rider state on the course: deck carrying, edge drops, checkpoints, hits and finish.</summary>
    [DefaultExecutionOrder(100)]
    public sealed class OverUnderRider : MonoBehaviour
    {
        public Player player;
        public CharacterController body;
        public OverUnderCourse course;
        /// <summary>
        /// checkpoint is the index of the last checkpoint floor reached; the rest count falls,
        /// hits, jumps and edge releases.
        /// </summary>
        public int slot, checkpoint, routeIndex, falls, hits, jumps, edgeReleases;
        public float speed = 7.4f;
        public bool finished, automated;
        public OverUnderMechanism support;
        public Vector3 anchor, previousSupport;
        float hitReady;
        /// <summary>
        /// Lift deck colliders this body currently ignores; ReleasingEdge is true while any remain.
        /// </summary>
        readonly List<Collider> released = new List<Collider>();
        Transform finishFloor;
        Vector3 finishLocalPosition;
        Quaternion finishLocalRotation;

        /// <summary>
        /// Clears released contacts first so collisions are restored, then stores the pose relative
        /// to the floor for KeepFinishPose.
        /// </summary>
        public void ParkFinish(Transform floor, Vector3 position, Quaternion rotation)
        {
            ClearReleasedContacts();
            player.ParkOnPodium(position, rotation);
            finishFloor = floor;
            finishLocalPosition = floor.InverseTransformPoint(transform.position);
            finishLocalRotation = Quaternion.Inverse(floor.rotation) * transform.rotation;
        }

        /// <summary>Keeps a finisher parked on its podium floor while that floor moves.</summary>
        void KeepFinishPose()
        {
            if (!finishFloor) return;
            var target = finishFloor.TransformPoint(finishLocalPosition);
            var rotation = finishFloor.rotation * finishLocalRotation;
            // Re-parks only if movement came back on or the pose drifted more than .05 or .5
            // degrees.
            if (player.MovementEnabled || (transform.position - target).sqrMagnitude > .0025f
                || Quaternion.Angle(transform.rotation, rotation) > .5f)
                player.ParkOnPodium(target, rotation);
        }

        /// <summary>True while deck surfaces are ignored so the rider can drop past their edge.</summary>
        public bool ReleasingEdge => released.Count > 0;

        /// <summary>Clears progress, counters and finish state for a new round.</summary>
        public void ResetRaceState()
        {
            ClearReleasedContacts();
            finishFloor = null;
            finished = false;
            checkpoint = routeIndex = falls = hits = jumps = edgeReleases = 0;
            hitReady = 0f;
        }

        /// <summary>Floor test below the rider; ignores triggers, steep hits and other players.</summary>
        public bool TryGround(out RaycastHit hit)
            => Physics.Raycast(transform.position, Vector3.down, out hit, 1.24f, ~0, QueryTriggerInteraction.Ignore)
                && hit.normal.y > .7f && !hit.collider.GetComponentInParent<Player>();

        /// <summary>Restores collision with decks the rider has left, and ignores lift deck surfaces
        /// the airborne rider would otherwise catch from below or at the side.</summary>
        public void PrepareContact()
        {
            // Restores collision with released colliders once the rider is more than .15 below
            // them or more than .8 outside them horizontally; destroyed colliders are simply
            // dropped.
            if (!body.enabled || finished) return;
            var p = transform.position;
            var feet = p.y - body.height * .5f;
            for (var i = released.Count - 1; i >= 0; i--)
            {
                var c = released[i];
                if (!c)
                {
                    released.RemoveAt(i);
                    continue;
                }
                var bounds = c.bounds;
                if (p.y + body.height * .5f < bounds.min.y - .15f || p.x < bounds.min.x - .8f
                    || p.x > bounds.max.x + .8f || p.z < bounds.min.z - .8f || p.z > bounds.max.z + .8f)
                {
                    Physics.IgnoreCollision(body, c, false);
                    released.RemoveAt(i);
                }
            }
            // A rising or grounded rider keeps its current deck contacts.
            if (player.VerticalSpeed > 0f || TryGround(out _)) return;

            for (int i = 0; i < course.mechanisms.Length; i++)
            {
                var m = course.mechanisms[i];
                if (m.motion != OverUnderMechanism.Motion.LiftDeck) continue;
                foreach (var surface in m.surfaces)
                {
                    var b = surface.bounds;
                    // A lift-deck surface is released when the feet are more than .08 below its
                    // top, the rider's centre plus 1 reaches its bottom, and the rider is within
                    // .6 of it horizontally.
                    if (feet >= b.max.y - .08f || p.y + 1f < b.min.y
                        || p.x < b.min.x - .6f || p.x > b.max.x + .6f || p.z < b.min.z - .6f || p.z > b.max.z + .6f
                        || released.Contains(surface)) continue;
                    Physics.IgnoreCollision(body, surface, true);
                    released.Add(surface);
                    edgeReleases++;
                }
            }
            if (ReleasingEdge)
            {
                support = null;
                player.RejectSideSupport();
                // Any release drops the support, rejects side support and moves the body .035
                // down.
                body.Move(Vector3.down * .035f);
            }
        }

        public void ClearReleasedContacts()
        {
            foreach (var c in released)
                if (c && body) Physics.IgnoreCollision(body, c, false);
            released.Clear();
            support = null;
        }

        /// <summary>
        /// Restores ignored collisions so none stay switched off after the component is disabled.
        /// </summary>
        void OnDisable() => ClearReleasedContacts();

        /// <summary>Moves grounded riders with a deck only while that rider keeps footing.</summary>
        public void Carry()
        {
            // Carrying stops while releasing an edge, airborne, disabled or frozen.
            if (!support || ReleasingEdge || !body.enabled || !player.IsGrounded || !player.MovementEnabled) return;
            // A positive animator vertical speed drops the support.
            if (player.animator && player.animator.GetFloat("VerticalSpeed") > 0f) { support = null; return; }
            var point = support.moving.TransformPoint(anchor);
            var delta = point - previousSupport;
            // A support point that moved more than about 1.18 since the last call drops the
            // support instead of carrying.
            if (delta.sqrMagnitude > 1.4f) { support = null; return; }
            // The deck's own surfaces are disabled so following the deck does not collide with them.
            foreach (var surface in support.surfaces) surface.enabled = false;
            // Deck surfaces are switched off during the follow move and back on in finally; after
            // SyncTransforms, the .055 drop presses the body back onto the re-enabled deck.
            try { body.Move(delta + Vector3.down * .025f); }
            finally { foreach (var surface in support.surfaces) surface.enabled = true; }
            Physics.SyncTransforms();
            body.Move(Vector3.down * .055f);
            previousSupport = point;
        }

        void LateUpdate()
        {
            if (!course || course.Paused) return;
            if (finished)
            {
                KeepFinishPose();
                return;
            }
            // Support is rebuilt each frame: anchor keeps the hit in the deck's local frame and
            // previousSupport the current point, so Carry moves by the deck's motion since then.
            support = null;
            if (!ReleasingEdge && player.IsGrounded && TryGround(out var hit))
            {
                var m = hit.collider.GetComponentInParent<OverUnderMechanism>();
                if (m && m.motion == OverUnderMechanism.Motion.LiftDeck)
                {
                    support = m;
                    anchor = m.moving.InverseTransformPoint(hit.point);
                    previousSupport = hit.point;
                }
                // The loop runs at most once and only checks the next floor, so floors cannot be
                // skipped.
                for (int c = checkpoint + 1; c < course.checkpointFloors.Length && c == checkpoint + 1; c++)
                    if (hit.collider == course.checkpointFloors[c]) { checkpoint = c; break; }
            }
            // Dropping below waterY + .5 counts a fall and respawns through the course.
            if (transform.position.y < course.waterY + .5f)
            {
                falls++;
                course.Respawn(this);
            }
            var next = checkpoint + 1;
            if (next < course.checkpointFloors.Length)
            {
                // Being inside the next floor's footprint and just above it also reaches that checkpoint.
                var bounds = course.checkpointFloors[next].bounds;
                var pos = transform.position;
                // The footprint is shrunk by .7 on each side and the height must be .5 to 3.1
                // above the floor top.
                if (pos.x > bounds.min.x + .7f && pos.x < bounds.max.x - .7f && pos.z > bounds.min.z + .7f && pos.z < bounds.max.z - .7f
                    && pos.y > bounds.max.y + .5f && pos.y < bounds.max.y + 3.1f)
                    checkpoint = next;
            }
            // Finishing needs the last checkpoint and a position past the finish z.
            if (checkpoint == course.checkpointFloors.Length - 1 && transform.position.z > course.finish.position.z)
                course.Finish(this);
        }

        /// <summary>
        /// Only steep contacts (normal y at most .55) with surfaces listed on a non-deck mechanism
        /// count; the push is the flattened normal, or the mechanism's back if flat, and only an
        /// accepted impact is counted and starts the .85 s cooldown.
        /// </summary>
        void OnControllerColliderHit(ControllerColliderHit hit)
        {
            if (!course || course.Paused || Time.time < hitReady || finished) return;
            var m = hit.collider.GetComponentInParent<OverUnderMechanism>();
            if (!m || m.motion == OverUnderMechanism.Motion.LiftDeck || hit.normal.y > .55f) return;
            if (System.Array.IndexOf(m.surfaces, hit.collider) < 0) return;
            var push = hit.normal;
            push.y = 0;
            if (push.sqrMagnitude < .01f) push = -m.transform.forward;
            if (player.ApplyPunchImpact(push, 5.5f, 1.3f))
            {
                hits++;
                hitReady = Time.time + .85f;
            }
        }
    }
}
