/*
 * Runs a snowball obstacle race. FrostCourse holds the route, checkpoints, finish and snowballs.
 * It registers riders as FrostRacer components seeded from a shared race seed, ticks the race
 * clock, poses the snowballs and reports hits, and in LateUpdate pushes overlapping riders apart.
 * Each FrostRacer turns camera input, test input or its own Decide output into momentum, tracks
 * its checkpoint, and calls back into the course to respawn below the water line or to finish,
 * where it is parked on a seat grid by place. The course's execution order of -200 (racers use
 * -50) means snowballs are posed and hit-tested before racers move each frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Eltavan.FrostPeaks
{
    /// Descida complexa carregada de um prefab: arestas de caminhos paralelos e
    /// projéteis podem ser ligadas no Inspector sem escrever um caminho por evento.
    [DefaultExecutionOrder(-200)]
    public class FrostCourse : MonoBehaviour
    {
        public const string Resource = "FrostPeaks/FrostCourse";
        /// <summary>
        /// Ordered waypoints for bots. FrostRacer.node indexes into it, and Respawn rewinds node to
        /// one past the last entry whose checkpoint is below the racer's.
        /// </summary>
        public Node[] route;
        public Transform[] checkpoints;
        /// <summary>
        /// Kept parallel to checkpoints. A racer reaches checkpoint n by standing above floor n's
        /// bounds, and the last floor also receives the finish seats in FinishPose.
        /// </summary>
        public Collider[] checkpointFloors;
        public FrostSnowball[] snowballs;
        public Transform finish;
        public Transform spawn;
        /// <summary>
        /// Cycled 0→1→2→0 by ResetRound. Each step shifts every snowball's timing by 0.83 seconds.
        /// </summary>
        [Range(0, 2)] public int pattern;
        [Range(0, 19)] public int botCount = 19;
        public bool automateHuman;
        /// <summary>
        /// Zero means seed from Environment.TickCount. Any other value makes every rider's random
        /// setup repeat across rounds.
        /// </summary>
        public int replaySeed;
        [HideInInspector] public int artRevision;
        public float waterY = -7f;
        public GameLanguage language = GameLanguage.System;
        [SerializeField] TumbleRush owner;
        /// <summary>
        /// Pause flag used only when there is no owner, as read by Paused.
        /// </summary>
        protected bool previewPaused;
        /// <summary>
        /// Human is index 0. LateUpdate's 20×20 masks table limits pairwise separation to 20
        /// racers.
        /// </summary>
        public readonly List<FrostRacer> racers = new List<FrostRacer>(20);
        /// <summary>
        /// Holds each pair's ignore-collision flag from before LateUpdate's separation, so it can
        /// be restored afterwards.
        /// </summary>
        readonly bool[,] masks = new bool[20, 20];

        /// <summary>
        /// A System setting follows the global L10n.Active language; any explicit setting overrides
        /// it.
        /// </summary>
        public GameLanguage Language => language == GameLanguage.System ? L10n.Active : language;
        /// <summary>
        /// After RebindRiders sorts by slot, this is the lowest-slot racer.
        /// </summary>
        public FrostRacer Human => racers.Count == 0 ? null : racers[0];
        public TumbleRush Owner => owner;
        public bool Paused => owner ? owner.FrostPeaksPaused : previewPaused;
        /// <summary>
        /// Without an owner this is false, so racers stand still and LateUpdate does nothing unless
        /// a subclass overrides it.
        /// </summary>
        public virtual bool Ready => owner != null && owner.RaceStarted && !owner.FrostPeaksRoundOver;
        public float Clock { get; protected set; }
        /// <summary>
        /// Highest place parked so far. Without an owner, Finish uses Finished + 1 as the next
        /// place.
        /// </summary>
        public int Finished { get; protected set; }
        public int RaceSeed { get; private set; }

        [System.Serializable]
        public sealed class Node
        {
            public string name;
            public int checkpoint;
            public Transform[] targets;
            public float tolerance = 4f;
        }

        /// <summary>
        /// Binds the course to a game and clears any local-test settings before starting the round.
        /// Riders should be registered afterwards so their seeds use this round's RaceSeed.
        /// </summary>
        public void Initialize(TumbleRush game)
        {
            owner = game;
            automateHuman = false;
            language = GameLanguage.System;
            PrepareRound();
        }
        /// <summary>
        /// Resets clock and finish count, picks the round seed and poses every snowball at clock 0
        /// for the current pattern.
        /// </summary>
        void PrepareRound()
        {
            Clock = 0f; Finished = 0;
            RaceSeed = replaySeed == 0 ? System.Environment.TickCount : replaySeed;
            foreach (FrostSnowball s in snowballs) s.Pose(0f, pattern);
        }
        /// <summary>
        /// Reuses or adds the rider's FrostRacer and wires in the course, player and
        /// CharacterController. The controller must exist, since it is modified right away. The
        /// seed is RaceSeed + slot*193, so slot 3 gets RaceSeed + 579 and the same seed always
        /// gives the same skill, lane and pace. Contains keeps a re-registered rider from being
        /// listed twice.
        /// </summary>
        public FrostRacer RegisterRider(Player p, int slot, bool automated)
        {
            FrostRacer r = p.GetComponent<FrostRacer>(); if (!r) r = p.gameObject.AddComponent<FrostRacer>();
            r.course = this; r.player = p; r.body = p.GetComponent<CharacterController>();
            r.body.skinWidth = 0.045f; r.body.stepOffset = 0.12f;
            r.slot = slot; r.automated = automated;
            r.Configure(RaceSeed + slot * 193);
            if (!racers.Contains(r)) racers.Add(r);
            return r;
        }
        /// <summary>
        /// Advances the pattern and reseeds. It then clears every racer's progress counters and
        /// finish flag and reconfigures each with the same seed formula as RegisterRider, so a
        /// fixed replaySeed reproduces setups.
        /// </summary>
        public void ResetRound()
        {
            pattern = (pattern + 1) % 3;
            PrepareRound();
            foreach (FrostRacer r in racers)
            { r.node = r.checkpoint = r.falls = r.hits = r.jumps = 0; r.finished = false; r.overrideInput = false; r.ResetAfterFall(); r.Configure(RaceSeed + r.slot * 193); }
        }
        /// <summary>
        /// Rebuilds the racer list from players that already carry a FrostRacer, keeping their slot
        /// and automated flag. Players without one are skipped. Players with a QualifiedPlace are
        /// re-parked there; finished is cleared first because ParkRacer refuses finished racers.
        /// Since Finished restarts at 0, it ends at the highest re-parked place.
        /// </summary>
        public void RebindRiders(System.Collections.Generic.IEnumerable<Player> players)
        {
            racers.Clear(); Finished = 0;
            foreach (Player p in players)
            {
                var r = p.GetComponent<FrostRacer>();
                if (r == null) continue;
                RegisterRider(p, r.slot, r.automated);
                if (p.QualifiedPlace > 0) { r.finished = false; ParkRacer(r, p.QualifiedPlace); }
            }
            racers.Sort((a, b) => a.slot.CompareTo(b.slot));
        }
        /// <summary>
        /// Grid in the local space of spawn (checkpoint 0) or checkpoints[cp]. slot % 5 gives
        /// lateral offsets 0, -1, 1, -2, 2 (×3.3) and slot / 5 steps back 1.65 per rank. For
        /// example, slot 7 gives x 3.3, z -1.65.
        /// </summary>
        public Vector3 Spawn(int slot, int cp)
        {
            int row = slot % 5;
            int lateral = row == 0 ? 0 : row % 2 == 1 ? -(row + 1) / 2 : row / 2;
            return (cp == 0 ? spawn : checkpoints[cp]).TransformPoint(new Vector3(lateral * 3.3f, 1.08f, -(slot / 5) * 1.65f));
        }
        /// <summary>
        /// Finished or null racers are ignored. Up to 20 grid slots are tried, starting at the
        /// racer's own slot, and the first spot at least 1.2 from every other racer wins. If all
        /// are taken, the racer's own slot is used.
        /// </summary>
        public void Respawn(FrostRacer r)
        {
            if (r == null || r.finished) return;
            int replacementSlot = r.slot;
            for (int step = 0; step < 20; step++)
            {
                Vector3 candidate = Spawn((r.slot + step) % 20, r.checkpoint);
                bool occupied = false;
                foreach (FrostRacer other in racers)
                    if (other != r && Vector3.Distance(candidate, other.transform.position) < 1.2f)
                    { occupied = true; break; }
                if (!occupied) { replacementSlot = (r.slot + step) % 20; break; }
            }
            r.player.Teleport(Spawn(replacementSlot, r.checkpoint)); r.ResetAfterFall();
            // node becomes one past the last route index whose checkpoint is below the racer's.
            // With route checkpoints [0,0,1,1,2] and checkpoint 1, node is 2.
            r.node = 0; for (int i = 0; i < route.Length; i++) if (route[i].checkpoint < r.checkpoint) r.node = i + 1;
        }
        /// <summary>
        /// Places 1–20 map to a world-aligned grid ahead of finish using the same lateral pattern
        /// as Spawn. Rows are 3.3 + row*2.3 forward. For example, place 7 gives x -3.3, z +5.6. A
        /// ray from 5 above, 9 long, must hit the last checkpoint floor, otherwise there is no seat
        /// and parking fails.
        /// </summary>
        public bool FinishPose(int place, out Vector3 point)
        {
            point = default;
            if (place < 1 || place > 20) return false;
            int row = (place - 1) % 5;
            int lateral = row == 0 ? 0 : row % 2 == 1 ? -(row + 1) / 2 : row / 2;
            Vector3 spot = finish.position + Vector3.right * lateral * 3.3f + Vector3.forward * (3.3f + ((place - 1) / 5) * 2.3f);
            // Projeta o assento na rampa após centralizar o corpo na largura da faixa.
            if (!checkpointFloors[checkpointFloors.Length - 1].Raycast(new Ray(spot + Vector3.up * 5f, Vector3.down), out RaycastHit surface, 9f)) return false;
            // Lifted by the same 1.08 height used for spawn points.
            point = surface.point + Vector3.up * 1.08f;
            return true;
        }
        /// <summary>
        /// With an owner, the owner decides the outcome and this course does not park the racer
        /// itself. Without one, racers take consecutive places.
        /// </summary>
        public virtual void Finish(FrostRacer r)
        {
            if (r == null || r.finished) return;
            if (owner != null) { owner.RacerFinished(r.player); return; }
            ParkRacer(r, Finished + 1);
        }
        /// <summary>
        /// Fails for null, already finished, or no valid seat. Max keeps Finished at the highest
        /// place even when places arrive out of order.
        /// </summary>
        public bool ParkRacer(FrostRacer r, int place)
        {
            if (r == null || r.finished || !FinishPose(place, out Vector3 seat)) return false;
            r.Park(seat, place); Finished = Mathf.Max(Finished, place); return true;
        }
        /// <summary>
        /// Every snowball is posed before its hit test, so Hits sweeps this tick's motion.
        /// Unfinished racers are tested with 0.6 extra radius, and repeat hits are throttled by
        /// FrostRacer.Impact.
        /// </summary>
        protected void TickCourse(float deltaTime)
        {
            Clock += deltaTime;
            foreach (FrostSnowball s in snowballs)
            {
                s.Pose(Clock, pattern);
                foreach (FrostRacer r in racers) if (!r.finished && s.Hits(r.transform.position, 0.6f)) r.Impact(s);
            }
        }

        protected virtual void Update()
        {
            // Also stops ticking once every racer is parked; with no racers at all, 0 >= 0 stops
            // it too.
            if (owner == null || Paused || !Ready || Finished >= racers.Count) return;
            TickCourse(Time.deltaTime);
        }

        /// <summary>
        /// A cheap overlap scan runs first, so collision flags are only touched when riders
        /// actually intersect.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (Paused || !Ready) return;
            bool touching = false;
            for (int a = 0; a < racers.Count; a++)
                for (int b = a + 1; b < racers.Count; b++)
                    if (Overlap(racers[a], racers[b], out _, out _)) touching = true;
            if (!touching) return;
            // All pairs ignore each other while being separated, so one controller's Move is not
            // blocked by the other. finally restores the saved flags even if a Move throws.
            try
            {
                for (int a = 0; a < racers.Count; a++)
                    for (int b = a + 1; b < racers.Count; b++)
                    {
                        masks[a, b] = Physics.GetIgnoreCollision(racers[a].body, racers[b].body);
                        Physics.IgnoreCollision(racers[a].body, racers[b].body);
                    }
                // Passes múltiplos mantêm vários ombro a ombro. Quem já terminou
                // não se move; contra ele o outro recebe a correção dobrada.
                for (int pass = 0; pass < 3; pass++)
                    for (int a = 0; a < racers.Count; a++)
                        for (int b = a + 1; b < racers.Count; b++)
                            if (Overlap(racers[a], racers[b], out Vector3 normal, out float depth))
                            {
                                FrostRacer first = racers[a], second = racers[b];
                                // Each side moves min(0.18, 0.51*depth). A 0.2 overlap moves each
                                // rider 0.102, clearing it in one pass. A 0.5 overlap is capped at
                                // 0.18 each, so it needs more passes or frames.
                                Vector3 move = normal * Mathf.Min(0.18f, depth * 0.51f);
                                if (first.finished) second.body.Move(move * 2f);
                                else if (second.finished) first.body.Move(-move * 2f);
                                else { first.body.Move(-move); second.body.Move(move); }
                            }
            }
            finally
            {
                for (int a = 0; a < racers.Count; a++)
                    for (int b = a + 1; b < racers.Count; b++)
                        Physics.IgnoreCollision(racers[a].body, racers[b].body, masks[a, b]);
            }
        }
        /// <summary>
        /// Horizontal circle test with a 1.08 combined reach. Pairs more than 1.6 apart vertically,
        /// or both finished, never overlap. Depth is 1.08 minus the horizontal distance, so riders
        /// 0.8 apart have depth 0.28. normal points from a to b, with Vector3.right as the fallback
        /// when they coincide.
        /// </summary>
        static bool Overlap(FrostRacer a, FrostRacer b, out Vector3 normal, out float depth)
        {
            normal = b.transform.position - a.transform.position; depth = 0f;
            if ((a.finished && b.finished) || Mathf.Abs(normal.y) > 1.6f) return false;
            normal.y = 0f; float distance = normal.magnitude; depth = 1.08f - distance;
            if (depth < .01f) return false;
            normal = distance > .01f ? normal / distance : Vector3.right; return true;
        }
    }

    /// <summary>
    /// Per-rider controller: picks input, integrates momentum over the surface under the rider,
    /// advances checkpoints, and reports falls and the finish back to FrostCourse.
    /// </summary>
    [DefaultExecutionOrder(-50)]
    public sealed class FrostRacer : MonoBehaviour
    {
        public FrostCourse course;
        public Player player;
        public CharacterController body;
        /// <summary>
        /// skill is 0–2 and lane 0–1, both drawn in Configure. node indexes course.route and
        /// checkpoint indexes course.checkpoints.
        /// </summary>
        public int slot, node, checkpoint, falls, hits, jumps, skill, lane;
        public bool automated, finished;
        public float pace = 8f;
        public Vector3 momentum;
        public float longestStall;
        public bool overrideInput;
        public Vector3 testInput;
        /// <summary>
        /// think, jumpReady, hitReady and recoverUntil are Time.time deadlines. progress is the
        /// best z reached, and stall accumulates time without beating it.
        /// </summary>
        float think, jumpReady, hitReady, stall, progress, steerBias, recoverUntil;
        Vector3 choice, parked;
        System.Random random;
        /// <summary>
        /// RaycastNonAlloc fills at most these 16 entries; further hits are dropped.
        /// </summary>
        readonly RaycastHit[] probe = new RaycastHit[16];

        /// <summary>
        /// Draws happen in a fixed order from the seed: skill, lane, pace (7.2–7.8), then steerBias
        /// (±0.625). Changing the order changes every seeded bot. Progress restarts at the current
        /// z, and bots are named with a two-digit slot, so slot 4 becomes "04".
        /// </summary>
        public void Configure(int seed)
        {
            random = new System.Random(seed);
            skill = random.Next(3); lane = random.Next(2);
            pace = 7.2f + (float)random.NextDouble() * .6f;
            steerBias = ((float)random.NextDouble() - .5f) * 1.25f;
            progress = transform.position.z; think = jumpReady = hitReady = stall = longestStall = 0f; momentum = Vector3.zero;
            if (automated) player.ConfigureBot(L10n.T("race.bot") + " " + slot.ToString("00"), 13f);
            else player.ConfigureHuman(course.Owner ? LocalPlayerProfile.DisplayName : "TESTE LOCAL");
            player.ConfigureExternalMotion(13f);
        }
        /// <summary>
        /// Keeps the nearest hit below within range whose normal.y exceeds 0.65 and that is not
        /// part of a Player. Triggers are ignored, and it returns false when nothing qualifies.
        /// </summary>
        public bool Ground(Vector3 at, out RaycastHit ground, float range = 1.5f)
        {
            ground = default; float nearest = float.MaxValue;
            int hitCount = Physics.RaycastNonAlloc(at, Vector3.down, probe, range, ~0, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < hitCount; i++)
                if (probe[i].normal.y > .65f && !probe[i].collider.GetComponentInParent<Player>() && probe[i].distance < nearest) { ground = probe[i]; nearest = ground.distance; }
            return nearest < float.MaxValue;
        }
        /// <summary>
        /// Clears motion and the bot's cached choice, blocks jumping for 0.2 seconds and ends any
        /// hit recovery.
        /// </summary>
        public void ResetAfterFall()
        {
            momentum = Vector3.zero; progress = transform.position.z; stall = 0f; think = 0f; choice = Vector3.zero;
            jumpReady = Time.time + .2f; recoverUntil = 0f;
        }

        /// <summary>
        /// Moves current toward input×pace at acceleration (or braking when input is near zero),
        /// adds slope*dt and caps the result at 12.5. For example, from zero with input (1,0,0),
        /// pace 8, accel 40 and dt 0.02, the result is (0.8,0,0).
        /// </summary>
        public static Vector3 Integrate(Vector3 current, Vector3 input, float pace,
            float acceleration, float braking, Vector3 slope, float dt)
        {
            Vector3 target = Vector3.ClampMagnitude(input, 1f) * pace;
            float rate = input.sqrMagnitude > .001f ? acceleration : braking;
            return Vector3.ClampMagnitude(Vector3.MoveTowards(current, target, rate * dt) + slope * dt, 12.5f);
        }

        /// <summary>
        /// Input priority is overrideInput's testInput, then camera-relative player input, then the
        /// bot's cached Decide result, refreshed only when think expires.
        /// </summary>
        void Update()
        {
            if (course == null || course.Paused || finished) return;
            player.SetMovementEnabled(course.Ready);
            if (!course.Ready) { momentum = Vector3.zero; player.SetAIMove(Vector3.zero, false); return; }
            // Grounded needs near-zero vertical speed and walkable ground within 1.5 below.
            bool grounded = player.VerticalSpeed <= .2f
                && Ground(transform.position, out _);
            bool jump = false;
            Vector3 moveInput;
            if (overrideInput) moveInput = testInput;
            else if (!automated)
            {
                Vector2 axis = GameInput.MoveAxis;
                Vector3 f = Camera.main.transform.forward, r = Camera.main.transform.right;
                f.y = r.y = 0f;
                moveInput = f.normalized * axis.y + r.normalized * axis.x;
                jump = GameInput.ConsumeJumpPressed();
            }
            else
            {
                if (Time.time >= think)
                {
                    // Difficulty is imperfect action under pressure, not a privileged controller.
                    think = Time.time + .085f + (2 - skill) * .035f;
                    choice = Decide(grounded, out jump);
                }
                moveInput = choice;
            }
            FrostSurface surface = null;
            RaycastHit surfaceHit = default;
            // Only ice surfaces change acceleration and braking; other ground uses 40 and 35.
            if (grounded && Ground(transform.position, out surfaceHit)) surface = surfaceHit.collider.GetComponent<FrostSurface>();
            float rate = surface != null && surface.ice ? surface.acceleration : 40f;
            float braking = surface != null && surface.ice ? surface.braking : 35f;
            Vector3 slope = Vector3.zero;
            if (surface != null && surface.ice)
            {
                // Gravity's down-slope component, flattened to the horizontal plane.
                slope = Vector3.ProjectOnPlane(Vector3.down * surface.slopeForce, surfaceHit.normal);
                slope.y = 0f;
            }
            if (!grounded) { rate = 9f; braking = 2f; } // air control only
            // During the 0.55s after a hit, input and jumps are suppressed and braking is soft, so
            // the knockback decays slowly. Stall tracking also restarts.
            if (Time.time < recoverUntil) { moveInput = Vector3.zero; jump = false; braking = 7f; progress = transform.position.z; stall = 0f; }
            // Bots use their seeded pace; players and test input always use 8.
            momentum = Integrate(momentum, moveInput, automated ? pace : 8f, rate, braking, slope, Time.deltaTime);
            // A player's jump press first tries a dive; if the dive starts, no jump is sent.
            if (jump && !automated && player.TryStartDive(moveInput)) jump = false;
            // Jumps need the ground and a 0.7s gap since the last one.
            if (jump && grounded && Time.time >= jumpReady) { jumpReady = Time.time + .7f; jumps++; }
            else jump = false;
            // Scaled by the same 13 passed to ConfigureExternalMotion, so the 12.5 cap sends about
            // 0.96.
            player.SetAIMove(momentum / 13f, jump);
        }

        /// <summary>
        /// Follows the route node for the bot's lane, adds lateral steering, dodges predicted
        /// snowball contacts, checks for gaps ahead and forces jumps or detours when progress
        /// stalls. It may change node, progress, stall and longestStall.
        /// </summary>
        Vector3 Decide(bool grounded, out bool jump)
        {
            jump = false;
            Vector3 p = transform.position;
            int index = Mathf.Clamp(node, 0, course.route.Length - 1);
            var segment = course.route[index];
            Transform aim = segment.targets[lane % segment.targets.Length];
            Vector3 target = aim.position;
            // If a fall made the waypoint stale, step back to an earlier
            // route point that still belongs to the current checkpoint.
            while (index > 0 && target.z - p.z > 8f && course.route[index - 1].checkpoint >= checkpoint)
            {
                index--; node = index;
                segment = course.route[index];
                aim = segment.targets[lane % segment.targets.Length];
                target = aim.position;
            }
            // Advances at most one node per decision: the rider must be grounded, within 0.85 of
            // the target's z, and either inside the lateral tolerance or 2.5 past it.
            if (grounded && p.z >= target.z - .85f &&
                (Mathf.Abs(p.x - target.x) < segment.tolerance || p.z > target.z + 2.5f) && index < course.route.Length - 1)
            { node++; segment = course.route[node]; target = segment.targets[lane % segment.targets.Length].position; }

            Vector3 desired = target - p; desired.y = 0f;
            Vector3 dir = desired.normalized;
            // Pulls toward the target x plus steerBias and damps sideways momentum. With target x
            // 2, rider x 0 and bias 0.5, 0.7 is added to dir.x before clamping.
            Vector3 lateral = Vector3.right * (target.x + steerBias - p.x);
            dir = Vector3.ClampMagnitude(dir + lateral * .28f - Vector3.right * (momentum.x * .24f), 1f);

            // Reaction rather than prescience: skill changes lookahead and jump timing.
            foreach (FrostSnowball s in course.snowballs)
            {
                // Two samples 0.12s apart estimate the ball's velocity. Inactive balls and balls
                // more than 3 away vertically are ignored.
                Vector3 ballPoint = s.At(course.Clock, course.pattern, out bool active);
                Vector3 future = s.At(course.Clock + .12f, course.pattern, out bool active2);
                if (!active || !active2 || Mathf.Abs(ballPoint.y - p.y) > 3f) continue;
                Vector3 ballVelocity = (future - ballPoint) / .12f;
                Vector3 relative = ballPoint - p, closing = ballVelocity - momentum;
                relative.y = closing.y = 0f;
                // Time of closest approach, clamped to the next second. With relative (0,0,10) and
                // closing (0,0,-20), t = 0.5 and the gap reaches zero.
                float time = closing.sqrMagnitude > .01f ? Mathf.Clamp(-Vector3.Dot(relative, closing) / closing.sqrMagnitude, 0f, 1f) : 0f;
                Vector3 futureGap = relative + closing * time;
                if (futureGap.magnitude < s.radius + 1.15f && relative.magnitude < 17f)
                {
                    // Choose the lane at the closest approach, not the instantaneous
                    // ball position that the character is still passing.
                    float currentSide = p.x + momentum.x * time - (ballPoint.x + ballVelocity.x * time);
                    float avoidanceSide = currentSide >= 0f ? 1f : -1f;
                    // Guarantee adjacent far-away samples choose the same lane,
                    // including exact midline ties.
                    Vector3 avoidancePoint = p + Vector3.right * avoidanceSide * 2.6f;
                    // Small balls arriving within 0.55s are jumped. Otherwise the bot sidesteps
                    // 2.6 toward the chosen side if ground exists there, and backs off at 0.45
                    // speed if not.
                    if (grounded && s.radius < 1.25f && time < .55f) jump = true;
                    else if (Ground(avoidancePoint, out _, 2f))
                        // If a catapult ball appears late, finish the lateral
                        // choice instead of curving away and stalling beside it.
                        dir = Vector3.ClampMagnitude(dir * .35f + Vector3.right * avoidanceSide * 1.35f, 1f);
                    else dir = -dir * .45f;
                }
            }
            // Lookahead runs from 1.4 to 2.05. For example, speed 8 at skill 2 gives 8*0.085 +
            // 0.85 = 1.53.
            float lookAhead = Mathf.Clamp(momentum.magnitude * (.085f + (2 - skill) * .035f) + .85f, 1.4f, 2.05f);
            if (grounded && !Ground(p + dir.normalized * lookAhead, out _, 1.8f) && desired.magnitude > 1.5f)
            {
                // A waypoint may be on another platform or across open air.
                // Never dive toward it blindly: a higher surface within reach
                // proves the local route, otherwise aim straight at the waypoint.
                bool higherSupport = false;
                // Probes 2.4 to 5.0 ahead in 0.5 steps, casting from 2 up over 6 down. Only
                // landing within 2.5 below the rider counts.
                for (float look = 2.4f; look < 5.5f && !higherSupport; look += .5f)
                    if (Ground(p + dir.normalized * look + Vector3.up * 2f, out RaycastHit higher, 6f) && higher.point.y > p.y - 2.5f) higherSupport = true;
                if (higherSupport) jump = true;
                else dir = Vector3.ClampMagnitude(target - p - new Vector3(momentum.x,0,momentum.z) * .5f, 1f);
            }
            // Decide runs once per think interval, so adding that interval makes stall roughly the
            // seconds spent without gaining 0.3 in z.
            if (p.z > progress + .3f) { progress = p.z; stall = 0f; } else stall += .085f + (2 - skill) * .035f;
            longestStall = Mathf.Max(longestStall, stall);
            // After 1.5 stalled seconds the bot jumps straight at the waypoint. After 4.5 seconds
            // it also veers to the side opposite its lane.
            if (stall > 1.5f && grounded) { jump = true; dir = desired.normalized; }
            if (stall > 4.5f && grounded) dir = Vector3.ClampMagnitude(desired.normalized + Vector3.right * (lane == 0 ? .7f : -.7f), 1f);
            return dir;
        }

        /// <summary>
        /// Ignored while finished or within 1.05s of the last accepted hit. The push follows the
        /// ball's horizontal travel (or points away from it if the ball is still), bent sideways by
        /// the rider's offset over the radius. A rider 0.7 right of a 1.35 ball gets side 0.52.
        /// State changes only if the player accepts the impact.
        /// </summary>
        public void Impact(FrostSnowball ball)
        {
            if (finished || Time.time < hitReady) return;
            Vector3 travel = ball.TravelDirection; travel.y = 0f;
            if (travel.sqrMagnitude < .01f) travel = transform.position - ball.Position;
            travel.y = 0f; travel.Normalize();
            float side = Mathf.Clamp((transform.position.x - ball.Position.x) / Mathf.Max(.4f, ball.radius), -1f, 1f);
            travel = (travel + Vector3.right * side * .65f).normalized;
            if (player.ApplyPunchImpact(travel, ball.impactSpeed, ball.impactLift))
            { hits++; hitReady = Time.time + 1.05f; recoverUntil = Time.time + .55f; momentum = travel * 6f; choice = Vector3.zero; }
        }

        /// <summary>
        /// Marks the racer finished, records its place and seats it facing yaw 180. The resulting
        /// position is kept so LateUpdate can hold it there.
        /// </summary>
        public void Park(Vector3 point, int place)
        {
            finished = true; momentum = Vector3.zero; player.SetQualifiedPlace(place);
            player.ParkOnPodium(point, Quaternion.Euler(0, 180, 0));
            parked = transform.position; player.Celebrate();
        }

        void LateUpdate()
        {
            if (course == null || course.Paused) return;
            // Finished racers are re-pinned whenever they drift more than 0.05 from their seat.
            if (finished) { if (Vector3.Distance(transform.position, parked) > .05f) player.ParkOnPodium(parked, Quaternion.Euler(0,180,0)); return; }
            if (player.animator != null) player.animator.SetFloat("Speed", Mathf.Clamp01(momentum.magnitude / 8f));
            int next = checkpoint + 1;
            if (next < course.checkpoints.Length)
            {
                Bounds b = course.checkpointFloors[next].bounds;
                Vector3 p = transform.position;
                // Only the next checkpoint can be taken. The rider must be inside the floor's x
                // bounds by 0.6 and z bounds by 0.25, and between 0.6 and 3.8 above its top.
                if (p.x > b.min.x + .6f && p.x < b.max.x - .6f && p.z > b.min.z + .25f && p.z < b.max.z - .25f && p.y > b.max.y + .6f && p.y < b.max.y + 3.8f) checkpoint = next;
            }
            // The fall line is 1 above waterY, so the default -7 respawns below -6.
            if (transform.position.y < course.waterY + 1f) { falls++; course.Respawn(this); }
            // The finish counts only from the last checkpoint, once z passes the finish transform.
            if (checkpoint == course.checkpoints.Length - 1 && transform.position.z > course.finish.position.z) course.Finish(this);
        }
    }
}
