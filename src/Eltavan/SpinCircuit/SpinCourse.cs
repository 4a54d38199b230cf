/*
 * Runs one round of an obstacle race. It poses the course's moving mechanisms from a shared clock,
 * registers each racer as a SpinRider with a seeded SpinBot, and handles respawning, finishing and
 * podium parking. Each frame, Update calls TickCourse, which poses the mechanisms, lets every
 * rider drop or pick up platform contacts and then be carried, and syncs physics transforms
 * between these steps. LateUpdate then pushes apart racers whose capsules overlap. Riders call
 * back into Respawn and Finish from their own LateUpdate. PrepareRound, reached through Initialize
 * or ResetRound, resets Clock, Finished and RaceSeed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Eltavan.SpinCircuit
{
    /// <summary>
    /// The negative order makes Update and LateUpdate run before scripts at the default order and
    /// before SpinRider at 100.
    /// </summary>
    [DefaultExecutionOrder(-200)]
    public class SpinCourse : MonoBehaviour
    {
        public const string Resource = "SpinCircuit/SpinCourse";
        public SpinMechanism[] mechanisms;
        public SpinMechanism[] sweepers;
        /// <summary>
        /// Respawn compares checkpoint with the rider's checkpoint to choose the node index the
        /// rider resumes from.
        /// </summary>
        [System.Serializable] public sealed class RouteNode { public string name; public int checkpoint; public bool chooseLane; public Transform[] targets; }
        public RouteNode[] route;
        public Collider[] checkpointFloors;
        public Transform[] checkpoints;
        public Transform finish, spawnGrid;
        [Range(0, 19)] public int botCount = 19;
        /// <summary>
        /// Selects the speed factor in SpinMechanism.Rate. ResetRound cycles it through 0, 1 and 2.
        /// </summary>
        [Range(0, 2)] public int pattern;
        public float waterY = -4.5f;
        public bool automateHuman;
        public int replaySeed;
        public GameLanguage signLanguageOverride = GameLanguage.System;
        /// <summary>
        /// The System value means "follow L10n.Active"; any other value pins the signs to that
        /// language.
        /// </summary>
        public GameLanguage SignLanguage { get { return signLanguageOverride != GameLanguage.System ? signLanguageOverride : L10n.Active; } }
        [SerializeField] private TumbleRush owner;
        protected bool previewPaused;

        /// <summary>
        /// The rider in index 0 counts as the human. RebindRiders sorts by slot, so after a rebind
        /// this is the lowest slot.
        /// </summary>
        public SpinRider Human { get { return runners.Count > 0 ? runners[0] : null; } }
        public float Clock { get; protected set; }
        /// <summary>
        /// With no owner, only the local previewPaused flag decides.
        /// </summary>
        public bool Paused { get { return !owner ? previewPaused : owner.SpinCircuitPaused; } }
        public int Finished { get; protected set; }
        public TumbleRush Owner { get { return owner; } }
        public virtual bool Ready { get { return owner && owner.RaceStarted && !owner.SpinCircuitRoundOver; } }

        public readonly List<SpinRider> runners = new List<SpinRider>(20);
        /// <summary>
        /// Holds each rider pair's ignore-collision flag during LateUpdate so it can be restored.
        /// It is sized for twenty runners.
        /// </summary>
        private readonly bool[,] masks = new bool[20, 20];
        public int RaceSeed { get; private set; }

        public void Initialize(TumbleRush game)
        {
            owner = game; automateHuman = false; signLanguageOverride = GameLanguage.System; PrepareRound();
        }

        private void PrepareRound()
        {
            // A replaySeed of zero takes the seed from the tick count, so each round differs; any
            // other value repeats the same bot seeds.
            Clock = 0; Finished = 0; RaceSeed = replaySeed == 0 ? System.Environment.TickCount : replaySeed;
            foreach (var mechanism in mechanisms) mechanism.Pose(0, pattern);
            // Posing at clock 0 and then syncing makes the colliders match the reset poses before
            // any query runs.
            Physics.SyncTransforms();
        }

        public SpinRider RegisterRider(Player p, int slot, bool automated)
        {
            // Existing components are reused, so registering the same player again only rewrites
            // their fields.
            var rider = p.GetComponent<SpinRider>(); if (!rider) rider = p.gameObject.AddComponent<SpinRider>();
            rider.course = this; rider.player = p; rider.body = p.GetComponent<CharacterController>();
            rider.body.skinWidth = 0.045f; rider.body.stepOffset = 0.12f;
            rider.slot = slot; rider.automated = automated;
            var bot = p.GetComponent<SpinBot>(); if (!bot) bot = p.gameObject.AddComponent<SpinBot>();
            // Each slot gets its own bot seed. For example, RaceSeed 1000 and slot 3 give 1573.
            bot.rider = rider; bot.Configure(RaceSeed + slot * 191);
            if (automated) p.ConfigureBot(L10n.T("race.bot") + " " + slot.ToString("00"), rider.speed);
            // The rider is added only once. Repeated registration keeps its place in the list.
            if (!runners.Contains(rider)) runners.Add(rider);
            return rider;
        }

        public void ResetRound()
        {
            pattern = (pattern + 1) % 3;
            PrepareRound();
            foreach (var runner in runners)
            {
                runner.ResetRaceState();
                runner.GetComponent<SpinBot>().Configure(RaceSeed + runner.slot * 191);
                if (runner.automated) runner.player.ConfigureBot(L10n.T("race.bot") + " " + runner.slot.ToString("00"), runner.speed);
            }
        }

        public void RebindRiders(IEnumerable<Player> players)
        {
            // Only players that already carry a SpinRider are re-registered; the rest are skipped.
            runners.Clear(); Finished = 0;
            foreach (var player in players)
            {
                var rider = player.GetComponent<SpinRider>();
                if (rider)
                {
                    RegisterRider(player, rider.slot, rider.automated);
                    // Players who already hold a place go straight to their podium spot. finished
                    // is cleared first because ParkRacer refuses riders already marked finished.
                    if (player.QualifiedPlace > 0) { rider.finished = false; ParkRacer(rider, player.QualifiedPlace); }
                }
            }
            runners.Sort((a, b) => a.slot.CompareTo(b.slot));
        }

        public Vector3 Spawn(int slot, int cp)
        {
            // Slots fill five across, centre first, then alternating left and right. For example,
            // slot 7 gives row 2, lane 1, x 3.7, and the second rank back at z -1.7.
            int row = slot % 5;
            int lane = row == 0 ? 0 : row % 2 == 1 ? -(row + 1) / 2 : row / 2;
            return (cp == 0 ? spawnGrid : checkpoints[cp]).TransformPoint(new Vector3(lane * 3.7f, 1.08f, -slot / 5 * 1.7f));
        }

        public void Respawn(SpinRider rider)
        {
            if (!rider || rider.finished) return;
            rider.ClearContacts();
            // The clamp keeps a stale or out-of-range checkpoint from indexing past the checkpoint
            // array.
            int cp = Mathf.Clamp(rider.checkpoint, 0, checkpoints.Length - 1);
            int spawnSlot = rider.slot;
            // Tries up to twenty grid slots, starting at the rider's own, for one at least 1.3
            // units from every other racer. If none is clear, spawnSlot keeps the rider's own slot and
            // racers may overlap.
            for (int offset = 0; offset < 20; offset++)
            {
                Vector3 pose = Spawn((spawnSlot + offset) % 20, cp);
                bool clear = true;
                foreach (var other in runners) if (other != rider && Vector3.Distance(other.transform.position, pose) < 1.3f) { clear = false; break; }
                if (clear) { spawnSlot = (spawnSlot + offset) % 20; break; }
            }
            // The splash is placed where the rider crossed the water plane, before the teleport
            // moves them.
            WaterImpactFx.Create(new Vector3(rider.transform.position.x, waterY, rider.transform.position.z));
            rider.player.Teleport(Spawn(spawnSlot, cp));
            rider.node = 0;
            // This leaves node one past the last route entry whose checkpoint lies before cp, so
            // the bot resumes from the nodes ahead.
            for (int i = 0; i < route.Length; i++) if (route[i].checkpoint < cp) rider.node = i + 1;
            // Adding falls times 13 gives the bot a new seed after every fall.
            rider.GetComponent<SpinBot>().Configure(RaceSeed + rider.slot * 191 + rider.falls * 13);
            if (rider.automated) rider.player.ConfigureBot(L10n.T("race.bot") + " " + rider.slot.ToString("00"), rider.speed);
        }

        public bool FinishPose(int place, out Vector3 position)
        {
            position = default;
            if (place < 1 || place > 20) return false;
            // Only the last checkpoint floor is raycast, so a podium spot must lie above it.
            var floor = checkpointFloors[checkpointFloors.Length - 1];
            int index = place - 1, lane = index % 5;
            int offset = lane == 0 ? 0 : lane % 2 == 1 ? -(lane + 1) / 2 : lane / 2;
            // The lane pattern matches Spawn. For example, place 7 gives index 6, offset -1 (3.7
            // to the left) and 3.5 + 2.3 = 5.8 ahead of finish.
            Vector3 spot = finish.position + finish.right * (offset * 3.7f) + finish.forward * (3.5f + index / 5 * 2.3f);
            // The ray starts 4 units above and reaches 8 down. A miss or a slope with normal.y
            // under 0.9 rejects the place.
            if (!floor.Raycast(new Ray(spot + Vector3.up * 4, Vector3.down), out RaycastHit ground, 8) || ground.normal.y < 0.9f)
                return false;
            position = ground.point + Vector3.up * 1.08f;
            return true;
        }

        public virtual void Finish(SpinRider rider)
        {
            if (!rider || rider.finished) return;
            // With an owner, the owner decides the place. Without one, racers are parked in
            // arrival order.
            if (owner) { owner.RacerFinished(rider.player); return; }
            ParkRacer(rider, Finished + 1);
        }

        public bool ParkRacer(SpinRider rider, int place)
        {
            if (!rider || rider.finished || !FinishPose(place, out Vector3 pose)) return false;
            // Max keeps the count at the highest place parked, even when places arrive out of
            // order from RebindRiders.
            Finished = Mathf.Max(Finished, place);
            // Parked racers face opposite to finish.forward.
            rider.Park(pose, Quaternion.LookRotation(-finish.forward), place);
            return true;
        }

        protected void TickCourse(float deltaTime)
        {
            Clock += deltaTime;
            // Mechanisms are posed before any contact work, so riders react to this frame's poses.
            foreach (var mechanism in mechanisms) mechanism.Pose(Clock, pattern);
            Physics.SyncTransforms();
            // All riders update their ignored surfaces before any rider is carried, so no carry
            // uses stale contacts.
            foreach (var runner in runners) runner.PrepareContact();
            foreach (var runner in runners) runner.Carry();
            // The second sync publishes the carried controller positions to later physics queries.
            Physics.SyncTransforms();
        }

        protected virtual void Update()
        {
            // Ticking needs an owner whose race has started and whose round is not over.
            if (!owner || Paused || !Ready) return;
            TickCourse(Time.deltaTime);
        }

        private static bool Overlap(SpinRider a, SpinRider b, out Vector3 normal, out float depth)
        {
            normal = b.transform.position - a.transform.position; depth = 0;
            // Pairs where both racers are finished, or whose heights differ by more than 1.65,
            // never count as overlapping.
            if ((a.finished && b.finished) || Mathf.Abs(normal.y) > 1.65f) return false;
            normal.y = 0;
            // Depth is 1.08 minus the horizontal distance. For example, racers 0.6 apart overlap
            // by 0.48.
            float horizontal = normal.magnitude; depth = 1.08f - horizontal;
            if (depth <= 0.01f) return false;
            // Racers at nearly the same point get Vector3.right as the push direction.
            normal = horizontal > 0.01f ? normal / horizontal : Vector3.right;
            return true;
        }

        protected virtual void LateUpdate()
        {
            if (Paused || !Ready) return;
            bool crowded = false;
            // The first scan only detects crowding; the costly separation below runs only when
            // some pair overlaps.
            for (int i = 0; i < runners.Count; i++)
                for (int j = i + 1; j < runners.Count; j++)
                    if (Overlap(runners[i], runners[j], out _, out _)) crowded = true;
            if (!crowded) return;
            try
            {
                for (int i = 0; i < runners.Count; i++) for (int j = i + 1; j < runners.Count; j++)
                {
                    // Each pair's current ignore flag is saved before collision is switched off.
                    // This lets the controllers move through each other while separating, and the
                    // finally block restores the flags.
                    masks[i, j] = Physics.GetIgnoreCollision(runners[i].body, runners[j].body);
                    Physics.IgnoreCollision(runners[i].body, runners[j].body, true);
                }
                // Four passes resolve chains of overlaps that a single pass would leave.
                for (int pass = 0; pass < 4; pass++)
                    for (int i = 0; i < runners.Count; i++) for (int j = i + 1; j < runners.Count; j++)
                    {
                        if (!Overlap(runners[i], runners[j], out Vector3 normal, out float depth)) continue;
                        var a = runners[i]; var b = runners[j];
                        // Each push is half the depth (times 0.52), capped at 0.2. For example, a
                        // depth of 0.48 gives 0.2496, capped to 0.2 per racer.
                        Vector3 gentle = normal * Mathf.Min(0.2f, depth * 0.52f);
                        // A finished racer stays put, and the other racer takes the whole double
                        // push.
                        if (a.finished)
                            b.body.Move(gentle * 2f);
                        else if (b.finished)
                            a.body.Move(-gentle * 2f);
                        else
                        {
                            a.body.Move(-gentle); b.body.Move(gentle);
                        }
                    }
                // Racers that are falling or still, with ground within 1.3, are pressed down
                // slightly so the sideways pushes do not leave them hovering.
                foreach (var runner in runners)
                    if (!runner.finished && runner.player.VerticalSpeed <= 0 && runner.Ground(runner.transform.position, out _, 1.3f))
                        runner.body.Move(Vector3.down * 0.055f);
            }
            finally
            {
                // Restoring runs even if a Move throws, so the ignore flags never stay switched
                // on.
                for (int i = 0; i < runners.Count; i++) for (int j = i + 1; j < runners.Count; j++)
                    Physics.IgnoreCollision(runners[i].body, runners[j].body, masks[i, j]);
            }
        }
    }
}
