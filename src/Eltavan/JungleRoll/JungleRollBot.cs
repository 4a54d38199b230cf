/*
 * Drives one AI runner through the jungle course each frame by turning the course's route steps
 * into a move direction and a jump flag for its Player. Update asks the course which checkpoint
 * the runner has reached and moves a step index through course.route. It then crosses a chosen
 * log, passes an obstacle gate, heads for a plain target, or, at checkpoints 1 and 4, wades a mud
 * route. Most branches end in Move or RequestJump, which apply crowd steering, the no-backward
 * rule in mud and the jump tests before calling SetAIMove. Until a course and runner are set, by
 * Initialize or serialization, Update only sends a zero move; ResetBrain clears decision state
 * between rounds.
 */
using UnityEngine;

namespace Eltavan.JungleRoll
{
    public sealed class JungleRollAssembly : MonoBehaviour
    {
        public string stableId;
    }

    public sealed class JungleRollBot : MonoBehaviour
    {
        [SerializeField] JungleRollCourse course;
        [SerializeField] Player runner;
        /// <summary>
        /// Slot number of the bot; it selects the speed from settings and seeds every per-bot
        /// spread (log choice bias, log side, gate and target lanes, sweeper sampling, mud decision
        /// timing, stuck-recovery direction).
        /// </summary>
        public int index;
        /// <summary>
        /// checkpoint caches the last reached index so Update can spot a change; -1 differs from
        /// any reached value, so the first Update re-syncs step.
        /// </summary>
        [SerializeField] int checkpoint = -1, step;
        /// <summary>
        /// Log picked for the current log step; null makes the next Update choose again.
        /// </summary>
        [SerializeField] JungleRollRoller chosen;
        /// <summary>
        /// crossing latches true once the runner stands on the chosen log; mudExiting stays true
        /// after an exit jump so the bot keeps heading for the exit.
        /// </summary>
        bool crossing, mudExiting;
        /// <summary>
        /// Stone the bot has committed to jump from in the mud route; null while not committed.
        /// </summary>
        Transform launchStone;
        /// <summary>
        /// Mud route in use for the current checkpoint; while it is set, Move removes any backward
        /// component along its forward axis.
        /// </summary>
        JungleRollMudRoute activeMud;
        CharacterController capsule;
        /// <summary>
        /// jumpReady is the time before which no new jump is requested; side is the lateral offset
        /// used on a log; desiredMudX is the lane picked in route-local x.
        /// </summary>
        float jumpReady, side, nextDecision, desiredMudX;
        /// <summary>
        /// Best route-local z reached in mud and when it last grew by more than .35; 2.2 s without
        /// such growth triggers stuck recovery.
        /// </summary>
        float progressZ, progressAt;

        /// <summary>
        /// Counters: jumps triggered by sweeper prediction, stuck replans in mud, and commands that
        /// still point backward along a mud route.
        /// </summary>
        public int HazardJumps { get; private set; }
        public int MudReplans { get; private set; }
        public int BackwardMudCommands { get; private set; }
        /// <summary>
        /// Last horizontal command handed to the runner, magnitude at most 1.
        /// </summary>
        public Vector3 RequestedMove { get; private set; }

        public void Initialize(JungleRollCourse owner, Player racer, int slot)
        {
            course = owner;
            runner = racer;
            index = slot;
            Rebind();
            ResetBrain();
        }

        public void Rebind()
        {
            if (runner && course)
            {
                // The name shows the slot counted from one, padded to two digits: index 0 gives
                // "BOT 01", index 11 gives "BOT 12".
                runner.ConfigureBot("BOT " + (index + 1).ToString("00"), course.settings.BotSpeed(index));
                // Capsule used for obstacle contact predictions and for its height in the
                // raised-floor jump test.
                capsule = runner.GetComponent<CharacterController>();
            }
        }

        /// <summary>
        /// Setting checkpoint to -1 makes the next Update rebuild step, timers and the mud state,
        /// so those need no clearing here.
        /// </summary>
        public void ResetBrain()
        {
            checkpoint = -1;
            chosen = null;
            crossing = false;
            jumpReady = 0f;
            activeMud = null;
            launchStone = null;
            RequestedMove = Vector3.zero;
            runner?.SetAIMove(Vector3.zero, false);
        }

        void Update()
        {
            // Outside a running round, or once the runner cannot move or has finished, a zero move
            // is sent instead of leaving the last command in place.
            if (!course || !runner || !course.Owner || !course.Owner.RaceStarted || !course.RoundActive
                || !runner.MovementEnabled || course.Owner.HasFinished(runner))
            { runner?.SetAIMove(Vector3.zero, false); return; }

            int reached = course.CheckpointOf(runner);
            if (checkpoint != reached)
            {
                // A new checkpoint drops all per-section state; progressZ at negative infinity
                // makes the first mud sample count as progress.
                checkpoint = reached; step = 0; chosen = null; crossing = false;
                mudExiting = false; launchStone = null; activeMud = null;
                nextDecision = 0f; progressZ = float.NegativeInfinity; progressAt = Time.time;
                while (step < course.route.Length && course.route[step].checkpoint < reached) step++;
                // The loop above moves step to the first route step whose checkpoint is not below
                // the reached one; that step is also skipped when its target sits under a
                // JungleRollCheckpoint.
                if (step < course.route.Length && course.route[step].target
                    && course.route[step].target.GetComponentInParent<JungleRollCheckpoint>()) step++;
            }
            // The two mud sections are crossed along their own routes.
            if (reached == 1 || reached == 4)
            {
                // Mud routing needs exactly two routes, index 0 for checkpoint 1 and index 1 for
                // checkpoint 4; otherwise the regular route steps are used.
                if (course.mudRoutes != null && course.mudRoutes.Length == 2)
                {
                    MoveThroughMud(course.mudRoutes[reached == 1 ? 0 : 1]);
                    return;
                }
            }
            // After the last route step the bot heads for the finish approach with jumps allowed.
            if (step >= course.route.Length) { Move(course.finishApproach.position, true); return; }

            var s = course.route[step];
            if (s.logs != null && s.logs.Length > 0)
            {
                if (!chosen)
                {
                    int best = 0;
                    float cost = float.MaxValue;
                    for (int i = 0; i < s.logs.Length; i++)
                    {
                        // Score is lateral distance plus a per-bot bias of 0, 1.2 or 2.4, and the
                        // lowest score wins. Example: bot at x 0, logs at x -2 and 3, index 1,
                        // step 0: log 0 scores 2 + 1.2 = 3.2, log 1 scores 3 + 2.4 = 5.4.
                        float value = Mathf.Abs(transform.position.x - s.logs[i].transform.position.x) + ((index + step + i) % 3) * 1.2f;
                        foreach (var rival in course.Runners)
                        {
                            if (!rival || rival == runner) continue;
                            var local = s.logs[i].transform.InverseTransformPoint(rival.transform.position);
                            // A rival adds .65 when, in the log's local frame, it lies within the
                            // radius sideways and within half the length plus 5 along it.
                            if (Mathf.Abs(local.x) < s.logs[i].radius && Mathf.Abs(local.z) < s.logs[i].length * .5f + 5f)
                                value += .65f;
                        }
                        if (value < cost) { cost = value; best = i; }
                    }
                    chosen = s.logs[best];
                    crossing = false;
                    // Alternate offsets so bots do not stack on one line.
                    side = (index % 2 == 0 ? -1f : 1f) * .7f;
                }
                // crossing never turns false again until this log step ends or the checkpoint
                // changes.
                if (runner.JungleSupport == chosen) crossing = true;
                // While crossing, a wait point returned by the log takes priority, and the bot
                // moves to it with jumps disabled.
                if (crossing && chosen.TryWaitPoint(transform.position, out var wait, side)) { Move(wait, false); return; }
                Vector3 approach = chosen.RoutePoint(crossing, side);
                // The point from RoutePoint depends on crossing; once crossing and within 1 of it,
                // the step advances and the next log step chooses afresh.
                if (crossing && Distance(approach) < 1f) { step++; chosen = null; return; }
                Move(approach, true);
            }
            else if (s.gate)
            {
                // Spreads bots over four lanes 3.1 apart: index % 4 of 0 to 3 gives offsets -4.65,
                // -1.55, 1.55, 4.65.
                float offset = (index % 4 - 1.5f) * 3.1f;
                var goal = s.gate.ExitPoint(offset);
                Move(goal, true);
                var local = s.gate.transform.InverseTransformPoint(transform.position);
                // At rotating beams a grounded bot within 2.3 of the gate's local z centre
                // overrides Move's command with a jump toward the exit, at most once every .9 s.
                if (s.gate.kind == JungleRollObstacle.Mechanism.RotatingBeams && runner.IsGrounded
                    && Mathf.Abs(local.z) < 2.3f && Time.time >= jumpReady)
                { runner.SetAIMove((goal - transform.position).normalized, true); jumpReady = Time.time + .9f; }
                if (Distance(goal) < 1.1f) step++;
            }
            else if (s.target)
            {
                // index % 5 - 2 spreads bots over five lanes half a laneWidth apart: with
                // laneWidth 1.4 the offsets are -1.4, -.7, 0, .7 and 1.4 along the target's right
                // axis.
                var target = s.target.position + s.target.right * ((index % 5 - 2) * s.laneWidth * .5f);
                Move(target, true);
                if (Distance(target) < 1.15f) { step++; chosen = null; }
            }
        }

        /// <summary>
        /// Works in the route's local frame. Each frame the first matching case wins: head for the
        /// exit after an exit jump, finish a committed stone launch, commit to stone 4 on the bot's
        /// side, line up on that stone, jump out past ExitZ, or wade forward along a lane chosen
        /// now and then.
        /// </summary>
        void MoveThroughMud(JungleRollMudRoute route)
        {
            activeMud = route;
            var local = route.transform.InverseTransformPoint(transform.position);
            // Needs at least five stones in route.left; stone 4's z anchors the commit and
            // approach zones below.
            float startZ = route.left[4].localPosition.z;
            if (local.z > progressZ + .35f) { progressZ = local.z; progressAt = Time.time; }
            // If the runner is back in mud more than 1 before startZ after an exit jump, the exit
            // state is dropped so the approach can run again.
            if (mudExiting && local.z < startZ - 1f && runner.JungleInMud) { mudExiting = false; launchStone = null; }

            if (mudExiting)
            {
                Move(route.exit.position + route.transform.right * Mathf.Clamp(local.x, -7f, 7f), true);
                return;
            }
            if (launchStone)
            {
                // The commitment ends once the runner is in mud or more than 1.7 past the stone
                // along z.
                if (runner.JungleInMud || local.z > launchStone.localPosition.z + 1.7f)
                {
                    launchStone = null;
                }
                else
                {
                    Vector3 origin = route.LaunchPoint(launchStone), originLocal = route.transform.InverseTransformPoint(origin);
                    // The launch point is never placed behind the runner along z, so the bot does
                    // not walk backward to reach it.
                    originLocal.z = Mathf.Max(local.z, originLocal.z);
                    origin = route.transform.TransformPoint(originLocal);
                    Move(origin, false);
                    bool ready = Distance(origin) < .22f && runner.IsGrounded && !runner.JungleInMud;
                    // The jump aims at the exit shifted by the bot's current lateral offset;
                    // RequestJump runs after Move, so its command is the one the runner gets last.
                    if (ready) { RequestJump((route.exit.position + route.transform.right * local.x - transform.position).normalized, false); mudExiting = true; }
                    return;
                }
            }

            var commitStone = route.Stone(4, local.x < 0 ? -1 : 1);
            // Commit zone: z from .9 before to 1.2 after startZ, within .65 sideways of the stone,
            // grounded and out of the mud.
            if (local.z > startZ - .9f && local.z < startZ + 1.2f && Mathf.Abs(local.x - commitStone.localPosition.x) < .65f
                && runner.IsGrounded && !runner.JungleInMud)
            {
                launchStone = commitStone;
                Move(route.LaunchPoint(launchStone), false);
                return;
            }
            if (local.z > startZ - 5.2f && local.z < startZ - .2f)
            {
                var target = commitStone.localPosition;
                // While approaching, the target z is at least .6 ahead of the runner, so the bot
                // keeps moving forward as it lines up.
                target.z = Mathf.Max(local.z + .6f, target.z);
                Move(route.transform.TransformPoint(target), true);
                return;
            }
            if (local.z >= route.ExitZ - .08f)
            {
                Vector3 direction = (route.exit.position + route.transform.right * Mathf.Clamp(local.x, -7f, 7f)
                    - transform.position); direction.y = 0;
                // A goal 4 away gives full magnitude in Move, since 4 × 1.7 clamps to 1.
                Move(transform.position + direction.normalized * 4f, false);
                if (runner.IsGrounded && Time.time >= jumpReady) { RequestJump(direction.normalized, false); mudExiting = true; }
                return;
            }

            if (Time.time >= nextDecision)
            {
                desiredMudX = ChooseMudLane(route, local);
                // Lanes are re-chosen every .32 s plus .025 per index % 4, so .32 to .395 s
                // depending on the bot.
                nextDecision = Time.time + .32f + (index % 4) * .025f;
                // With no z gain above .35 for 2.2 s, the bot steps 1.8 sideways, clamped to ±8.3,
                // keeps that lane .65 s and restarts the progress timer.
                if (Time.time - progressAt > 2.2f)
                {
                    // Stuck recovery: step sideways into another lane.
                    desiredMudX = Mathf.Clamp(local.x + ((index % 2 == 0) ? -1f : 1f) * 1.8f, -8.3f, 8.3f);
                    nextDecision = Time.time + .65f;
                    progressAt = Time.time;
                    MudReplans++;
                }
            }
            // Aims 4 ahead, never more than .1 past ExitZ; a runner more than 1 before EntryZ aims
            // at EntryZ + 3 instead.
            float goalZ = Mathf.Min(local.z + 4f, route.ExitZ + .1f);
            if (local.z < route.EntryZ - 1f) goalZ = route.EntryZ + 3f;
            Move(route.transform.TransformPoint(new Vector3(desiredMudX, .5f, goalZ)), true);
        }

        /// <summary>
        /// Scores five candidate x values (current, -1.5, +1.5, -3, +3, each clamped to ±8.3) at a
        /// point 2 ahead and returns the cheapest; strict comparison keeps the earlier candidate on
        /// ties. Example: at x 0 with nothing nearby, staying costs 0 while ±1.5 costs .27 + .0375
        /// = .3075.
        /// </summary>
        float ChooseMudLane(JungleRollMudRoute route, Vector3 local)
        {
            float bestX = Mathf.Clamp(local.x, -8.3f, 8.3f), bestCost = float.MaxValue;
            for (int l = 0; l < 5; l++)
            {
                float x = Mathf.Clamp(local.x + (l == 0 ? 0 : l == 1 ? -1.5f : l == 2 ? 1.5f : l == 3 ? -3 : 3), -8.3f, 8.3f);
                var point = route.transform.TransformPoint(new Vector3(x, local.y, local.z + 2f));
                // Base cost: .18 per unit of lateral change plus .025 per unit from the route
                // centre line.
                float cost = Mathf.Abs(x - local.x) * .18f + Mathf.Abs(x) * .025f;
                foreach (var rival in course.Runners)
                {
                    if (!rival || rival == runner || Mathf.Abs(rival.transform.position.y - point.y) > 2f) continue;
                    float distance = Vector3.Distance(rival.transform.position, point);
                    // Rivals within 2.2 of the sample point and 2 vertically add up to 3.96,
                    // rising as they get closer.
                    if (distance < 2.2f) cost += (2.2f - distance) * 1.8f;
                }
                foreach (var obstacle in course.obstacles)
                {
                    // Only obstacles near the sampled point are tested.
                    if (Mathf.Abs(obstacle.transform.InverseTransformPoint(point).z) > 12f) continue;
                    // Obstacle poses are tested .28 s ahead; hanging logs add 3 and other
                    // obstacles 1.1.
                    if (obstacle.WouldTouchAt(capsule, point, obstacle.Clock + .28f))
                        cost += obstacle.kind == JungleRollObstacle.Mechanism.HangingLogs ? 3f : 1.1f;
                }
                // Each stone .5 to 4 ahead and within .8 sideways lowers the cost by .18, drawing
                // the bot toward stones.
                foreach (var stone in route.left)
                    if (stone.localPosition.z > local.z + .5f && stone.localPosition.z < local.z + 4f && Mathf.Abs(x - stone.localPosition.x) < .8f)
                        cost -= .18f;
                foreach (var stone in route.right)
                    if (stone.localPosition.z > local.z + .5f && stone.localPosition.z < local.z + 4f && Mathf.Abs(x - stone.localPosition.x) < .8f)
                        cost -= .18f;
                if (cost < bestCost) { bestCost = cost; bestX = x; }
            }
            return bestX;
        }

        // Samples a few moments ahead along the movement to see whether a nearby rotating beam will reach the bot.
        bool SweeperApproaching(Vector3 movement)
        {
            // BotSpeed for the slot, scaled by mudSpeedMultiplier in mud; times t it gives how far
            // along movement each sample lies.
            float distance = course.settings.BotSpeed(index) * (runner.JungleInMud ? course.settings.mudSpeedMultiplier : 1f);
            foreach (var obstacle in course.obstacles)
            {
                if (obstacle.kind != JungleRollObstacle.Mechanism.RotatingBeams || !obstacle.isActiveAndEnabled) continue;
                var local = obstacle.transform.InverseTransformPoint(transform.position);
                // Only beams within 11 in local z and 13 in local x of the bot are sampled.
                if (Mathf.Abs(local.z) > 11f || Mathf.Abs(local.x) > 13f) continue;
                for (int i = 0; i < 3; i++)
                {
                    // Look-ahead times are .22, .255 and .29 s, each shifted by up to .016 by
                    // index % 3; the beam is posed at Clock + t.
                    float t = .22f + i * .035f + (index % 3) * .008f;
                    if (obstacle.WouldTouchAt(capsule, transform.position + movement * distance * t, obstacle.Clock + t))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each rival at a similar height, between .05 and 2 ahead and within 1.25 sideways, adds a
        /// push away from its side, scaled by 1 - ahead / 2 and .8; a rival within .1 of the line
        /// is passed on a side set by index parity. Example: a rival 1 ahead and .5 to the right
        /// adds -.4, steering left.
        /// </summary>
        Vector3 AvoidCrowd(Vector3 direction)
        {
            Vector3 lateral = Vector3.Cross(Vector3.up, direction);
            float steer = 0f;
            foreach (var rival in course.Runners)
            {
                if (!rival || rival == runner || Mathf.Abs(rival.transform.position.y - transform.position.y) > 1.8f) continue;
                Vector3 offset = rival.transform.position - transform.position;
                offset.y = 0;
                float ahead = Vector3.Dot(offset, direction), lane = Vector3.Dot(offset, lateral);
                if (ahead > .05f && ahead < 2f && Mathf.Abs(lane) < 1.25f)
                    steer += (Mathf.Abs(lane) > .1f ? -Mathf.Sign(lane) : (index % 2 == 0 ? -1f : 1f)) * (1 - ahead / 2f) * .8f;
            }
            Vector3 result = (direction + lateral * Mathf.Clamp(steer, -.9f, .9f)).normalized;
            // While crossing a log, a bot more than .95 off the log's centre line is bent back
            // toward it by .55 of the log's right axis.
            if (chosen && crossing)
            {
                float logLateral = chosen.transform.InverseTransformPoint(transform.position).x;
                if (Mathf.Abs(logLateral) > .95f)
                    result = (result - chosen.transform.right * Mathf.Sign(logLateral) * .55f).normalized;
            }
            return result;
        }

        /// <summary>
        /// Flattens the direction, caps it at length 1 and starts a .7 s jump cooldown; only calls
        /// with hazard set count toward HazardJumps.
        /// </summary>
        void RequestJump(Vector3 direction, bool hazard)
        {
            direction.y = 0;
            RequestedMove = Vector3.ClampMagnitude(direction, 1);
            runner.SetAIMove(RequestedMove, true);
            jumpReady = Time.time + .7f;
            if (hazard) HazardJumps++;
        }

        void Move(Vector3 goal, bool allowJump)
        {
            Vector3 offset = goal - transform.position; offset.y = 0;
            // Goals within about .17 horizontally give a zero direction, which also skips crowd
            // steering and the jump tests.
            Vector3 direction = offset.sqrMagnitude > .03f ? offset.normalized : Vector3.zero;
            if (direction.sqrMagnitude > .1f) direction = AvoidCrowd(direction);
            // In mud, never steer backwards along the route.
            if (activeMud)
            {
                float forward = Vector3.Dot(direction, activeMud.transform.forward);
                // Removes the backward part along the mud route's forward axis; a direction
                // pointing straight back becomes zero.
                if (forward < 0f) direction = (direction - activeMud.transform.forward * forward).normalized;
            }

            bool jump = false;
            // Jump tests run only when jumps are allowed, the runner is grounded, the cooldown has
            // passed and there is a direction.
            if (allowJump && runner.IsGrounded && Time.time >= jumpReady && direction.sqrMagnitude > .1f)
            {
                bool sweepSoon = SweeperApproaching(direction);
                bool floorAhead = Physics.Raycast(transform.position + direction * (runner.JungleInMud ? .12f : 1.5f), Vector3.down,
                    out var lowerFloor, 2.6f, ~0, QueryTriggerInteraction.Ignore);
                // A jump is asked for when no floor is found ahead within 2.6 down, or the floor
                // found lies more than 1.75 below the runner's position.
                bool asksClearance = !floorAhead || lowerFloor.point.y < transform.position.y - 1.75f;
                // Jump onto a raised checkpoint floor ahead.
                bool upperNotch = floorAhead
                    && lowerFloor.collider.GetComponentInParent<JungleRollCheckpoint>()
                    && lowerFloor.point.y > transform.position.y - capsule.height * .5f + .22f;
                // Wall test: a .22 sphere cast 1.8 ahead, .8 in mud; players, notches, obstacles
                // and surfaces with normal y of .65 or more do not count.
                bool hit = Physics.SphereCast(transform.position - Vector3.up * .15f, .22f, direction, out var ahead,
                    runner.JungleInMud ? .8f : 1.8f, ~0, QueryTriggerInteraction.Ignore)
                    && !ahead.collider.GetComponent<Player>()
                    && !ahead.collider.GetComponentInParent<JungleRollNotch>()
                    && !ahead.collider.GetComponentInParent<JungleRollObstacle>()
                    && ahead.normal.y < .65f;
                jump = sweepSoon || asksClearance || upperNotch || hit;
                if (jump)
                {
                    jumpReady = Time.time + .7f;
                    if (sweepSoon) HazardJumps++;
                }
            }
            // Speed scales with distance and is full from about .59 away: a goal .3 away gives
            // .51.
            RequestedMove = direction * Mathf.Clamp01(offset.magnitude * 1.7f);
            if (activeMud && Vector3.Dot(RequestedMove, activeMud.transform.forward) < -.12f) BackwardMudCommands++;
            runner.SetAIMove(RequestedMove, jump);
        }

        /// <summary>
        /// Horizontal distance only; the goal's height is replaced with the bot's own.
        /// </summary>
        float Distance(Vector3 goal) { goal.y = transform.position.y; return Vector3.Distance(transform.position, goal); }
    }
}
