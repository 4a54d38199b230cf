/*
 * Drives one automated racer. On each thinking tick it picks a lane target on the rider's current
 * route node and steers toward it. It decides whether to jump, wait or run under at lifting decks
 * and jump takeoffs, hops or swerves around nearby sweepers, and sidesteps when stuck, then passes
 * the move to Player.SetAIMove. Configure seeds a private random stream and derives the bot's
 * traits from it and its skill, and ResetBrain clears per-race decision state after it. Between
 * ticks the last move is repeated without a jump, and waiting time and decision counts build up as
 * statistics.
 */
using System;
using UnityEngine;

namespace Eltavan.OverUnder
{
    /// <summary>
    /// Order -50 runs this Update before default-order scripts but after the course, which uses
    /// -200.
    /// </summary>
    [DefaultExecutionOrder(-50)]
    public sealed class OverUnderBot : MonoBehaviour
    {
        public OverUnderRider rider;
        public int Skill { get; private set; }
        public float WaitingSeconds { get; private set; }
        public float LongestWait { get; private set; }
        public int Decisions { get; private set; }
        /// <summary>
        /// Every trait roll and per-tick jitter comes from this stream, so one seed gives the same
        /// sequence of draws.
        /// </summary>
        private System.Random random;
        /// <summary>
        /// -1 means no lane is chosen, which forces ChooseLane on the next thinking tick.
        /// </summary>
        private int lane = -1;
        private int lastNode = -1;
        /// <summary>
        /// Time.time before which no new jump is issued.
        /// </summary>
        private float jumpReady;
        /// <summary>
        /// Seconds spent barely moving while not deliberately waiting.
        /// </summary>
        private float blockedTime;
        private float nextThink;
        /// <summary>
        /// Time.time when a jump window was first seen open, or -1 when none is open.
        /// </summary>
        private float openSince = -1;
        /// <summary>
        /// Length of the current unbroken wait, which feeds LongestWait.
        /// </summary>
        private float waitRun;
        private float reaction, takeoff, preference, timingError;
        private Vector3 previous, chosenMove;
        /// <summary>
        /// Uniform value between a and b, lerped by NextDouble, so random must already exist.
        /// </summary>
        private float Range(float a, float b) { return Mathf.Lerp(a, b, (float)random.NextDouble()); }

        /// <summary>
        /// Needs rider assigned because it sets rider.speed. The order of Range calls fixes which
        /// draw goes to which trait. Lower skill is slower to react and less precise: skill 0 adds
        /// 0.14 s of reaction, and its timing error spans ±0.105 s where skill 2 spans ±0.035 s.
        /// </summary>
        public void Configure(int seed, int skill)
        {
            random = new System.Random(seed);
            Skill = Mathf.Clamp(skill, 0, 2);
            rider.speed = Range(6.85f, 7.4f);
            reaction = Range(0.12f, 0.24f) + (2 - Skill) * 0.07f;
            takeoff = Range(1.0f, 1.25f);
            preference = Range(-1, 1);
            timingError = Range(-0.035f, 0.035f) * (3 - Skill);
        }

        public void ResetBrain()
        {
            // Falls back to seed 17 when Configure has not run. Setting previous to the current
            // position stops a teleport from counting as movement in blocked detection.
            if (random == null) random = new System.Random(17);
            lane = lastNode = -1;
            jumpReady = blockedTime = waitRun = 0;
            openSince = -1;
            nextThink = 0;
            previous = transform.position;
            chosenMove = Vector3.zero;
        }

        /// <summary>
        /// Returns the lane with the lowest cost. Cost is lateral distance plus 0-0.65 jitter plus
        /// a preference bias (with preference 1, lane 0 gets -0.35 and lane 2 gets +0.35). Each
        /// unfinished teammate within 2 m of the target in x and 9 m of the bot in z adds 0.55,
        /// unless the rider is in support mode. Ties keep the earlier lane, and an empty target
        /// list returns 0.
        /// </summary>
        private int ChooseLane(OverUnderCourse.RouteNode node, Vector3 pos)
        {
            float best = float.MaxValue;
            int index = 0;
            for (int i = 0; i < node.targets.Length; i++)
            {
                float cost = Mathf.Abs(node.targets[i].position.x - pos.x) + Range(0, 0.65f)
                    + preference * (i - 1) * 0.35f;
                if (!rider.support)
                    foreach (OverUnderRider mate in rider.course.runners)
                        if (mate != rider && !mate.finished
                            && Mathf.Abs(mate.transform.position.x - node.targets[i].position.x) < 2.0f
                            && Mathf.Abs(mate.transform.position.z - pos.z) < 9) cost += 0.55f;
                if (cost < best) { best = cost; index = i; }
            }
            return index;
        }

        /// <summary>
        /// Simulates a jump arc of height 9t - 12t² above pos.y - 1, which peaks at t=0.375 at
        /// +1.69. It first checks the crossing of the deck's front edge, where the arc must stay
        /// 0.12 above the deck surface at the predicted clock or the jump fails. It then looks,
        /// before reaching 0.65 short of the far edge or 1.4 s, for a moment when the arc comes
        /// down to within 0.10 of the surface, which is a landing. If the front edge is more than
        /// 0.69 s away, it returns false at once.
        /// </summary>
        public bool JumpWindow(OverUnderMechanism deck, Vector3 pos, float clock, int pattern)
        {
            Bounds bounds = deck.surfaces[0].bounds;
            float minTime = Mathf.Max(0.07f, (bounds.min.z - pos.z - rider.body.radius * 0.6f) / rider.speed);
            float maxTime = Mathf.Max(minTime + 0.05f, (bounds.min.z + 0.6f - pos.z) / rider.speed);
            if (maxTime > 0.69f) return false;
            float height = pos.y - 1;
            for (float t = minTime; t <= maxTime + 0.06f; t += 0.04f)
                if (height + 9 * t - 12 * t * t < deck.SurfaceY(clock + t + timingError, pattern) + 0.12f) return false;
            float arrive = (bounds.max.z - 0.65f - pos.z) / rider.speed;
            for (float t = maxTime; t < Mathf.Min(1.4f, arrive); t += 0.04f)
                if (height + 9 * t - 12 * t * t <= deck.SurfaceY(clock + t + timingError, pattern) + 0.10f) return true;
            return false;
        }

        private void Update()
        {
            OverUnderCourse course = rider.course;
            Player player = rider.player;
            // Does nothing when there is no course, the rider is human-controlled, finished or
            // paused, or movement is disabled.
            if (!course || !rider.automated || rider.finished || course.Paused || !player.MovementEnabled) return;
            if (rider.ReleasingEdge)
            {
                player.SetAIMove(Vector3.zero, false);
                return;
            }

            // Between thinks, the last move repeats and jump is never sent.
            if (Time.time < nextThink) { player.SetAIMove(chosenMove, false); return; }
            // Thinking runs every 0.07-0.11 s, plus 0.025 s per skill step below 2. The same
            // period is also used as elapsed time for the wait and blocked counters.
            float period = Range(0.070f, 0.110f) + (2 - Skill) * 0.025f; nextThink = Time.time + period;
            Decisions++;
            int routeIndex = Mathf.Clamp(rider.routeIndex, 0, course.route.Length - 1);
            var node = course.route[routeIndex];
            var position = transform.position;
            // Re-chooses the lane on a new node or an invalid lane, and drops any half-timed jump
            // window.
            if (routeIndex != lastNode || lane < 0 || lane >= node.targets.Length)
            {
                lane = ChooseLane(node, position);
                lastNode = routeIndex;
                openSince = -1;
            }
            Vector3 goal = node.targets[lane].position;
            // On the last node the goal is pushed at least 2 m past the finish so the bot runs
            // through it.
            if (routeIndex == course.route.Length - 1) goal.z = Mathf.Max(goal.z, course.finish.position.z + 2);
            float deckAhead = goal.z - position.z;
            // hit is only filled when grounded is true, so every later use of hit.collider is
            // guarded by grounded.
            RaycastHit hit = default; bool grounded = player.IsGrounded && rider.TryGround(out hit);
            OverUnderMechanism upcoming = node.gates != null && lane < node.gates.Length ? node.gates[lane] : null;
            // Moves to the next node once the bot is grounded within 0.70 m of the goal's z and at
            // least 0.65 m above it, then stops for this tick.
            if (routeIndex < course.route.Length - 1 && deckAhead < 0.70f
                && position.y >= goal.y + 0.65f && grounded)
            {
                rider.routeIndex = Mathf.Min(routeIndex + 1, course.route.Length - 1);
                lane = -1; chosenMove = Vector3.zero; player.SetAIMove(Vector3.zero, false); return;
            }
            Vector3 move = goal - position;
            move.y = 0;
            bool jump = false;
            bool wait = false;
            bool passing = false;

            if (upcoming != null && upcoming.motion == OverUnderMechanism.Motion.LiftDeck)
            {
                // More than 3.2 m before a lift deck in its local frame, the bot aims for a
                // staging point 2.8 m in front of it.
                Vector3 local = upcoming.transform.InverseTransformPoint(position);
                if (local.z < -3.2f)
                {
                    goal = upcoming.transform.TransformPoint(new Vector3(0, 0, -2.8f));
                    move = goal - position; move.y = 0;
                }
                float distance = -local.z;
                if (distance > -0.65f && distance < 3.3f)
                {
                    // Clock time the bot will reach the deck, shifted by its timing error.
                    float arrive = course.Clock + Mathf.Max(0, distance) / rider.speed + timingError;
                    // Running under needs clearance from 0.12 s before arrival to 0.22 s after.
                    // The bot jumps when the top is clear at 0.55-2.5 m, waits only when neither
                    // way is clear within 2.3 m, and otherwise keeps running under.
                    bool underFirst = upcoming.UnderClear(arrive - 0.12f, course.pattern)
                        && upcoming.UnderClear(arrive + 0.22f, course.pattern);
                    bool topFirst = upcoming.JumpClear(arrive, course.pattern);
                    jump = topFirst && distance < 2.5f && distance > 0.55f;
                    wait = !underFirst && !topFirst && distance < 2.3f;
                }
            }
            if (node.jump && grounded)
            {
                // The bot is at the takeoff when the far z edge of the ground it stands on is
                // within takeoff + 0.15 m.
                bool atTakeoff = hit.collider.bounds.max.z - position.z < takeoff + 0.15f;
                if (atTakeoff && deckAhead > 1.6f)
                {
                    // When more than 1.7 m off in x, it only slides sideways and restarts window
                    // timing.
                    if (Mathf.Abs(goal.x - position.x) > 1.7f) { move = new Vector3(goal.x - position.x, 0, 0); openSince = -1; }
                    else
                    {
                        // Lift decks use the simulated arc, and other targets count as reachable
                        // when less than 1.25 m above pos.y - 1.
                        bool windowOpen = upcoming != null && upcoming.motion == OverUnderMechanism.Motion.LiftDeck
                            ? JumpWindow(upcoming, position, course.Clock, course.pattern)
                            : goal.y - (position.y - 1) < 1.25f;
                        if (windowOpen)
                        {
                            // The window must stay open for the reaction time before the jump
                            // fires, and the bot waits meanwhile.
                            if (openSince < 0) openSince = Time.time;
                            jump = Time.time - openSince >= reaction;
                            wait = !jump;
                        }
                        else { openSince = -1; wait = true; }
                        // Marks a hold at the edge so jumps requested later by sweepers or by
                        // being stuck are cancelled.
                        passing = wait;
                    }
                }
            }
            foreach (var sweeper in course.sweepers)
            {
                Vector3 offset = position - sweeper.transform.position; offset.y = 0;
                // Skips sweepers more than about 12.4 m away horizontally or 13 m away in z.
                if (offset.sqrMagnitude > 155 || Mathf.Abs(position.z - sweeper.transform.position.z) > 13) continue;
                // The probe looks 1.8 m ahead, plus 0.12 m per skill level, and a predicted touch
                // triggers a jump.
                Vector3 probe = position + move.normalized * (1.8f + Skill * 0.12f);
                if (sweeper.Touches(rider.body, probe)) jump = true;
                // Near a sweeper and close to x=0, a sideways push of 9 outweighs the forward move
                // before clamping.
                if (Mathf.Abs(position.z - sweeper.transform.position.z) < 6 && Mathf.Abs(position.x) < 2.4f)
                    move.x += (preference < 0 ? -1 : 1) * 9;
            }
            if (wait) { move = Vector3.zero; WaitingSeconds += period; waitRun += period; LongestWait = Mathf.Max(LongestWait, waitRun); }
            else waitRun = 0;
            // Counts as blocked when it moved less than about 0.07 m since the last think without
            // meaning to wait.
            if ((position - previous).sqrMagnitude < 0.005f && !wait) blockedTime += period;
            else blockedTime = 0;
            previous = position;
            // After 1 s stuck on the ground it sidesteps toward its preferred side, switching
            // sides if that would come within 0.75 m of the ground's edge. After 2.1 s on a node
            // without a takeoff it forces a jump and resets to 0.7, so the next forced jump needs
            // 1.4 s more.
            if (blockedTime > 1.0f && grounded)
            {
                var bounds = hit.collider.bounds;
                float side = preference < 0 ? -1 : 1;
                if (position.x + side * 0.9f < bounds.min.x + 0.75f || position.x + side * 0.9f > bounds.max.x - 0.75f) side = -side;
                move.x += side * 2.0f;
                if (blockedTime > 2.1f && !node.jump) { jump = true; blockedTime = 0.7f; }
            }

            if (passing) jump = false;
            // A 0.76 s cooldown and being grounded gate every jump, and openSince resets so the
            // next window is timed again.
            if (grounded && Time.time > jumpReady && jump)
            {
                rider.jumps++;
                jumpReady = Time.time + 0.76f;
                openSince = -1;
            }
            else jump = false;
            // Clamps to length 1, so a sweeper swerve such as (9,0,3) becomes mostly sideways.
            chosenMove = Vector3.ClampMagnitude(move, 1);
            player.SetAIMove(chosenMove, jump);
        }
    }
}
