/*
 * Runs one course round for all registered runners. Initialize applies the authored layout and
 * calls ResetRound, which derives the round seed, rotates route styles across the boards and
 * clears checkpoint progress and bot state. LateUpdate advances collapsing tiles, raises each
 * runner's checkpoint from the ground beneath it and ends the round at the time limit. TouchTile
 * advances a touched tile and drops runners when it collapses. TidalTrailFinish finishes only
 * runners whose checkpoint is the last one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Eltavan.TidalTrail {
    /// <summary>
    /// Owns the course rules: board routes per round, checkpoint progress,
    /// tile collapse and the round time limit.
    /// </summary>
    public sealed class TidalTrailCourse : MonoBehaviour {
        public const string Resource = "TidalTrail/TidalTrailCourse";
        public TidalTrailSettings settings;
        public TidalTrailBoard[] boards;
        public TidalTrailCheckpoint[] checkpoints;
        public Transform spawnGrid;
        public Transform finishApproach;
        [field: SerializeField] public TumbleRush Owner { get; private set; }
        public IReadOnlyList<Player> Runners { get { return runners; } }
        [field: SerializeField] public int ActiveSeed { get; private set; }
        [field: SerializeField] public int RevealCount { get; private set; }
        [field: SerializeField] public int FallCount { get; private set; }

        [SerializeField, HideInInspector] private List<Player> runners = new List<Player>();
        /// <summary>
        /// Parallel to runners: entry i is the highest checkpoint index runner i has stood on, and
        /// Register appends to both lists together.
        /// </summary>
        [SerializeField, HideInInspector] private List<int> reached = new List<int>();
        [SerializeField, HideInInspector] private List<TidalTrailTile> animated = new List<TidalTrailTile>();
        [SerializeField, HideInInspector] private int roundNumber;
        [SerializeField, HideInInspector] private int styleOffset = -1;

        /// <summary>
        /// Static, so the last style carries across course instances within one play session;
        /// ResetSessionHistory clears it at subsystem registration.
        /// </summary>
        private static int lastSessionStyle = -1;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetSessionHistory() { lastSessionStyle = -1; }

        public void Initialize(TumbleRush owner) {
            Owner = owner;
            TidalTrailLayout layout = Resources.Load<TidalTrailLayout>("TidalTrail/TidalTrailLayout");
            layout?.Apply(transform);
            ResetRound();
        }

        public void Register(Player runner) {
            if (!runner || runners.Contains(runner)) return;
            runner.ConfigureTidalTrailContact(this);
            if (settings.preventBodyBlocking) {
                CharacterController own = runner.GetComponent<CharacterController>();
                // Each new runner ignores collisions with every runner already registered, so once
                // all are registered every pair ignores each other.
                foreach (var existing in runners) Physics.IgnoreCollision(
                    own, existing.GetComponent<CharacterController>(), true);
            }
            runners.Add(runner);
            reached.Add(0);
        }

        public int CheckpointOf(Player runner) {
            int slot = runners.IndexOf(runner);
            return slot < 0 || slot >= reached.Count ? 0 : reached[slot];
        }

        public Vector3 Spawn(int slot) {
            slot = (slot + 2) % 20;
            // Slots shift by 2 and wrap onto a grid 5 wide and 4 deep. Slot 0 lands in the centre
            // of the front row, slot 3 at x = -7.2, z = -3.25, and slot 18 takes grid position 0.
            return spawnGrid.TransformPoint(new Vector3((slot % 5 - 2) * 3.6f, 1.55f, -(slot / 5) * 3.25f));
        }

        public Vector3 RespawnPoint(Player runner) {
            int earned = CheckpointOf(runner);
            int slot = Mathf.Max(0, runners.IndexOf(runner));
            if (earned == 0) return Spawn(slot);
            return checkpoints[Mathf.Clamp(earned, 0, checkpoints.Length - 1)].respawn.TransformPoint(
                new Vector3((slot % 5 - 2) * 2.4f, 1.55f, -(slot / 5) * 0.8f));
        }

        public Vector3 WaitingSpot(int place) {
            // Place is 1-based; places above 20 all share the last spot behind the final
            // checkpoint.
            int slot = Mathf.Clamp(place - 1, 0, 19);
            Transform goal = checkpoints[checkpoints.Length - 1].transform;
            return goal.TransformPoint(new Vector3((slot % 5 - 2) * 3f, 1.55f, 2.3f + (slot / 5) * 1.7f));
        }

        public void ResetRound() {
            // Multiplication binds before ^, so the tick count is mixed with roundNumber * 7919
            // and each restart gets a new seed. Without newRouteOnRestart, roundMix is 0 and
            // ActiveSeed equals settings.seed, giving the same routes every round.
            int roundMix = settings.newRouteOnRestart ? unchecked((int)DateTime.UtcNow.Ticks ^ roundNumber++ * 7919) : 0;
            ActiveSeed = unchecked(settings.seed ^ roundMix);
            RevealCount = 0;
            FallCount = 0;
            animated.Clear();
            System.Random sequence = new System.Random(ActiveSeed);
            int previous = styleOffset >= 0 ? styleOffset : lastSessionStyle;
            // Next(1, 3) returns 1 or 2, so a known previous offset always moves to a different
            // style: previous 2 plus 2 gives 4 % 3 = 1.
            styleOffset = settings.newRouteOnRestart && previous >= 0
                ? (previous + sequence.Next(1, 3)) % TidalTrailBoard.StyleCount
                : sequence.Next(TidalTrailBoard.StyleCount);
            lastSessionStyle = styleOffset;
            for (int i = 0; i < boards.Length; i++) {
                int style = (styleOffset + i) % TidalTrailBoard.StyleCount;
                boards[i].ResetBoard(ActiveSeed + i * 997, (TidalTrailBoard.RouteStyle)style, settings.newRouteOnRestart);
            }
            for (int i = 0; i < runners.Count; i++) if (runners[i]) { reached[i] = 0; runners[i].GetComponent<TidalTrailBrain>()?.ResetBrain(); }
        }

        private void LateUpdate() {
            if (!Owner) Owner = FindFirstObjectByType<TumbleRush>();
            if (!Owner || !Owner.RaceStarted || Time.timeScale <= 0f) return;
            float now = Time.time;
            // Iterating backwards keeps RemoveAt from skipping entries; a tile leaves the list
            // when it is destroyed or when Tick returns false.
            for (int i = animated.Count - 1; i >= 0; i--)
                if (!animated[i] || !animated[i].Tick(now, settings.FallSeconds)) animated.RemoveAt(i);
            foreach (Player runner in runners) {
                if (!runner || !runner.MovementEnabled || Owner.HasFinished(runner)) continue;
                // Only non-trigger ground within 1.18 units below, with normal.y of at least 0.7
                // (roughly 46 degrees or flatter), can award a checkpoint, and progress only
                // rises.
                if (!Physics.Raycast(runner.transform.position, Vector3.down, out RaycastHit hit, 1.18f, ~0, QueryTriggerInteraction.Ignore) || hit.normal.y < 0.7f) continue;
                var checkpoint = hit.collider.GetComponentInParent<TidalTrailCheckpoint>();
                if (checkpoint && checkpoint.index > CheckpointOf(runner)) reached[runners.IndexOf(runner)] = checkpoint.index;
            }
            if (Owner.Elapsed >= settings.TimeLimit) Owner.EndTidalTrailRound();
        }

        public void TouchTile(Player runner, TidalTrailTile tile) {
            if (!Owner || !Owner.RaceStarted || Time.timeScale <= 0f || !runner.MovementEnabled || Owner.HasFinished(runner)) return;
            // A true result from Step counts as a reveal, and a tile that is collapsed right after
            // stepping is queued for animation and counted as a fall.
            if (tile.Step(Time.time)) {
                RevealCount++;
                if (tile.IsCollapsed) { animated.Add(tile); FallCount++; }
            }
            // Touching a tile that is already collapsed also drops the runner, along with every
            // other active runner standing on it.
            if (!tile.IsCollapsed) return;
            runner.BeginTidalTrailDrop(tile, settings.DropSpeed);
            foreach (Player other in runners) {
                if (!other || other == runner || !other.MovementEnabled || Owner.HasFinished(other)) continue;
                if (other.IsStandingOnTidalTile(tile)) other.BeginTidalTrailDrop(tile, settings.DropSpeed);
            }
        }
    }

    /// <summary>Finish volume that only counts runners who have reached the final checkpoint.</summary>
    [RequireComponent(typeof(BoxCollider))]
    public sealed class TidalTrailFinish : MonoBehaviour {
        private void OnTriggerEnter(Collider other) { TryQualify(other); }
        private void OnTriggerStay(Collider other) { TryQualify(other); }
        private void TryQualify(Collider other) {
            Player runner = other.GetComponent<Player>();
            var course = GetComponentInParent<TidalTrailCourse>();
            // OnTriggerStay repeats the check, so a runner already inside the volume qualifies
            // once its checkpoint becomes the last index.
            if (runner && course && course.Owner && course.CheckpointOf(runner) == course.checkpoints.Length - 1)
                course.Owner.RacerFinished(runner);
        }
    }
}
