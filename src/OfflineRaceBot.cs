/*
 * Drives an offline opponent by writing a movement vector and a jump flag to its Player through
 * SetAIMove on every frame. Update sends a zero move until the race has started and the runner may
 * move. Next, three course-4 set pieces (launch pad, punch gates, drawbridge) get first claim on
 * control, and the first one that returns true ends the frame. Otherwise the bot probes ahead for
 * obstacles and missing floor, picks a target lane on a timer or when a hazard or fixed route
 * region calls for it, steers toward that lane's x and decides on jumps. ConfigureSkill's tier
 * tunes look-ahead, decision timing, reaction odds and steering gain, and Initialize or
 * RebindAfterScriptReload must run before Update.
 */
using UnityEngine;

public sealed class OfflineRaceBot : MonoBehaviour
{
    /// <summary>
    /// Lane centres as world x positions; lane picks elsewhere index this array by segment or bot
    /// index modulo its length.
    /// </summary>
    private static readonly float[] Lanes = { -2.8f, 0f, 2.8f };

    /// <summary>
    /// Zero-based; staggers timers, offsets lane rotations and picks each bot's slot in the fixed
    /// route helpers through BotIndex % 3 or % 2.
    /// </summary>
    [SerializeField] private int botIndex;
    private Player racer;
    private TumbleRush game;
    private OfflineBotSkill skill;
    private float startLane;
    private float targetLane;
    private float nextLaneDecision;
    private float nextJumpAllowed;
    /// <summary>
    /// Start time and z of the current progress window that SampleStuck compares against.
    /// </summary>
    private float progressSampleAt;
    private float sampledZ;
    private float lookAhead;
    private float decisionInterval;
    private float reactionChance;
    private float lateralStrength;
    /// <summary>
    /// A cached perception roll redrawn at a skill-dependent period, so what the bot notices stays
    /// steady briefly instead of changing every frame.
    /// </summary>
    private float nextReactionDecision;
    private float hesitationUntil;
    private bool willReact;
    private FactoryLaunchPad factoryLaunchPad;
    private FactoryPunchGate[] factoryPunchGates;
    /// <summary>
    /// The gate the bot has committed to run through; while set and the bot is near staging, it
    /// keeps driving forward without rechecking timing.
    /// </summary>
    private FactoryPunchGate committedPunchGate;
    private bool committedDrawbridge;

    public int BotIndex => botIndex;
    public OfflineBotSkill Skill => skill;

    /// <summary>
    /// The race reference is not set here; Start or Update finds it. ConfigureSkill runs before
    /// ResetBrain because ResetBrain reads skill to seed willReact.
    /// </summary>
    public void Initialize(Player owner, int index, float lane, OfflineBotSkill initialSkill)
    {
        racer = owner;
        botIndex = index;
        startLane = lane;
        ConfigureSkill(initialSkill);
        ResetBrain(lane);
    }

    /// <summary>
    /// Takes the race explicitly and reapplies the stored skill so the derived tuning fields and
    /// the racer's label are rebuilt.
    /// </summary>
    public void RebindAfterScriptReload(Player owner, TumbleRush race, int index, float lane)
    {
        racer = owner;
        game = race;
        botIndex = index;
        startLane = lane;
        ConfigureSkill(skill);
        ResetBrain(lane);
    }

    /// <summary>
    /// Each tier sets four tuning values and relabels the racer; any value other than Rookie or
    /// Regular gets the Expert numbers. The second ConfigureBot argument per tier matches the speed
    /// used in the gauntlet and drawbridge timing below.
    /// </summary>
    public void ConfigureSkill(OfflineBotSkill value)
    {
        skill = value;
        switch (skill)
        {
            case OfflineBotSkill.Rookie:
                lookAhead = 0.85f;
                decisionInterval = 1.65f;
                reactionChance = 0.38f;
                lateralStrength = 0.52f;
                racer?.ConfigureBot(BotLabel("race.bot.rookie"), 5.9f);
                break;
            case OfflineBotSkill.Regular:
                lookAhead = 1.75f;
                decisionInterval = 0.92f;
                reactionChance = 0.78f;
                lateralStrength = 0.72f;
                racer?.ConfigureBot(BotLabel("race.bot.regular"), 7f);
                break;
            default:
                lookAhead = 3.05f;
                decisionInterval = 0.32f;
                reactionChance = 1f;
                lateralStrength = 0.92f;
                racer?.ConfigureBot(BotLabel("race.bot.expert"), 8f);
                break;
        }
    }

    /// <summary>
    /// Shows the index one-based and zero-padded, so BotIndex 2 gives the "race.bot" text, a space,
    /// "03", a newline, then the tier text.
    /// </summary>
    private string BotLabel(string skillKey)
        => L10n.T("race.bot") + " " + (BotIndex + 1).ToString("00") + "\n" + L10n.T(skillKey);

    /// <summary>
    /// Fallback lookups; the Player component is fetched only when Initialize has not supplied one.
    /// </summary>
    private void Start()
    {
        game = Object.FindFirstObjectByType<TumbleRush>();
        if (!racer)
            racer = GetComponent<Player>();
    }

    public void ResetBrain(float lane)
    {
        startLane = lane;
        targetLane = lane;
        // Example: bot 3 makes its first lane decision 0.30 + 0.24 = 0.54 s after reset, so bots
        // do not switch lanes in lockstep.
        nextLaneDecision = Time.time + 0.30f + BotIndex * 0.08f;
        nextJumpAllowed = Time.time + 0.20f;
        progressSampleAt = Time.time;
        sampledZ = transform.position.z;
        nextReactionDecision = Time.time;
        hesitationUntil = 0f;
        // Expert perceives hazards at once; other tiers wait for the first roll, which comes on
        // the next Update because nextReactionDecision is now.
        willReact = skill == OfflineBotSkill.Expert;
        transform.forward = Vector3.forward;
        racer?.SetAIMove(Vector3.zero, false);
    }

    private void Update()
    {
        if (!racer)
            return;
        if (!game)
            game = Object.FindFirstObjectByType<TumbleRush>();
        // Sending a zero move keeps the runner from carrying its last command while waiting,
        // frozen or finished.
        if (!game || !game.RaceStarted || game.HasFinished(racer) || !racer.MovementEnabled)
        {
            racer.SetAIMove(Vector3.zero, false);
            return;
        }
        // Set-piece drivers fully own the input inside their zones, so they must run before the
        // general lane logic.
        if (TryDriveFactoryLaunchLane())
            return;
        if (TryDriveFactoryPunchGauntlet())
            return;
        if (TryDriveFactoryDrawbridge())
            return;

        bool obstacleAhead = ObstacleAhead(lookAhead);
        bool gapAhead = GapAhead(lookAhead);
        bool skySprintSplit = IsSkySprintSplitRoute();
        bool pipeFactoryVent = IsPipeFactoryVentRoute();
        // Decide again when the timer expires, or at once: Expert on any obstacle, Regular and
        // Expert on gaps, and on every frame inside the two fixed route regions.
        if (Time.time >= nextLaneDecision || (obstacleAhead && skill == OfflineBotSkill.Expert) || (gapAhead && skill != OfflineBotSkill.Rookie) || skySprintSplit || pipeFactoryVent)
        {
            ChooseLane(obstacleAhead, gapAhead);
            // Example: a Regular bot 4 waits 0.92 + 0.14 = 1.06 s before its next timed decision.
            nextLaneDecision = Time.time + decisionInterval + BotIndex * 0.035f;
        }
        // Same course-0 z window that ChooseLane routes to NeonVentEntryLane; it also widens the
        // boundary push below.
        bool starterVentLead = game.courseIndex == 0 && transform.position.z >= 52f && transform.position.z < 85f;
        // Called every frame, but it reports at most once per 0.68 s window.
        bool stuck = SampleStuck();
        if (stuck)
        {
            if (starterVentLead)
                targetLane = NeonVentEntryLane();
            else if (skySprintSplit)
                targetLane = SkySprintSafeLane();
            else if (pipeFactoryVent)
                targetLane = PipeFactoryVentLane();
            else if (skill == OfflineBotSkill.Rookie)
            {
                // A stuck Rookie picks a random lane, nearly stops (forward 0.15) for a short
                // moment and delays its next decision.
                targetLane = Lanes[Random.Range(0, Lanes.Length)];
                hesitationUntil = Time.time + Random.Range(0.22f, 0.48f);
                nextLaneDecision = Time.time + 0.65f;
            }
            else
            {
                // Probes at least 2 units ahead, so Regular's 1.75 look-ahead becomes 2 here.
                targetLane = SafestLane(Mathf.Max(2f, lookAhead));
                nextLaneDecision = Time.time + 0.28f;
            }
        }
        float boundaryPush = starterVentLead ? 13.25f : 4.15f;
        // Example: lateralStrength 0.72, target 2.8, x 0 gives 2.016, clamped to 0.96. Beyond
        // ±4.15 (±13.25 in the vent lead region), a full push inward overrides this.
        float lateral = Mathf.Clamp((targetLane - transform.position.x) * lateralStrength, -0.96f, 0.96f);
        if (transform.position.x < -boundaryPush)
            lateral = 1f;
        else if (transform.position.x > boundaryPush)
            lateral = -1f;

        if (Time.time >= nextReactionDecision)
        {
            // A chance of 1 reacts without drawing a random value.
            willReact = reactionChance >= 1f || Random.value <= reactionChance;
            nextReactionDecision = Time.time + (skill == OfflineBotSkill.Rookie ? 0.48f : skill == OfflineBotSkill.Regular ? 0.30f : 0.10f);
        }

        bool perceived = willReact;
        // Needs the cooldown and ground contact. Being stuck always qualifies, and an obstacle
        // triggers a jump only when the bot is within 0.55 of its target lane, since changing
        // lanes has not cleared it.
        bool jump = Time.time >= nextJumpAllowed
            && racer.IsGrounded
            && (stuck || (perceived && gapAhead) || (perceived && obstacleAhead && Mathf.Abs(targetLane - transform.position.x) < 0.55f));
        if (jump)
            nextJumpAllowed = Time.time + (skill == OfflineBotSkill.Expert ? 0.52f : 0.66f);

        bool hesitating = Time.time < hesitationUntil;
        // A Rookie that misses an obstacle it faces slows to 0.82 instead of full speed.
        float forward = hesitating ? 0.15f : obstacleAhead && !perceived && skill == OfflineBotSkill.Rookie ? 0.82f : 1f;
        // Keeps diagonal input at unit length; (0.96, 0, 1) has magnitude about 1.39 and is scaled
        // down to 1.
        racer.SetAIMove(Vector3.ClampMagnitude(new Vector3(lateral, 0f, forward), 1f), jump);
    }

    /// <summary>
    /// Finds once and caches the pad whose LaneIndex equals BotIndex % 3. It steers only between
    /// ApproachStartZ and 0.35 before the landing z, and holds still during a vent transfer.
    /// </summary>
    private bool TryDriveFactoryLaunchLane()
    {
        if (!game || game.courseIndex != 4)
            return false;
        if (!factoryLaunchPad)
        {
            foreach (FactoryLaunchPad pad in Object.FindObjectsByType<FactoryLaunchPad>(FindObjectsSortMode.None))
            {
                if (pad.LaneIndex == BotIndex % 3)
                {
                    factoryLaunchPad = pad;
                    break;
                }
            }
        }
        if (!factoryLaunchPad || !factoryLaunchPad.isActiveAndEnabled || !factoryLaunchPad.LandingTarget)
            return false;
        float z = transform.position.z;
        if (z < factoryLaunchPad.ApproachStartZ || z >= factoryLaunchPad.LandingTarget.position.z - 0.35f)
            return false;
        if (racer.InVentTransfer)
        {
            racer.SetAIMove(Vector3.zero, false);
            return true;
        }
        Vector3 toPad = factoryLaunchPad.transform.position - transform.position;
        toPad.y = 0f;
        // 0.0324 is 0.18 squared, so the bot stops once within 0.18 units of the pad centre.
        if (toPad.sqrMagnitude < 0.0324f)
            racer.SetAIMove(Vector3.zero, false);
        else
            racer.SetAIMove(Vector3.ClampMagnitude(toPad * 1.1f, 1f), false);
        return true;
    }

    /// <summary>
    /// Active for z 193 to 217 on course 4. The gates are fetched and sorted by ascending z, so the
    /// first match below is the nearest one still ahead. An empty result is searched again on later
    /// frames.
    /// </summary>
    private bool TryDriveFactoryPunchGauntlet()
    {
        if (!game || game.courseIndex != 4)
            return false;
        float z = transform.position.z;
        if (z < 193f || z > 217f)
            return false;
        if (factoryPunchGates == null || factoryPunchGates.Length == 0)
        {
            factoryPunchGates = Object.FindObjectsByType<FactoryPunchGate>(FindObjectsSortMode.None);
            System.Array.Sort(factoryPunchGates, (a, b) => a.transform.position.z.CompareTo(b.transform.position.z));
        }
        if (factoryPunchGates.Length == 0)
            return false;

        FactoryPunchGate gate = null;
        foreach (FactoryPunchGate candidate in factoryPunchGates)
        {
            // A gate stays current until the bot is 2.05 past it.
            if (candidate && candidate.isActiveAndEnabled && z < candidate.transform.position.z + 2.05f)
            {
                gate = candidate;
                break;
            }
        }
        if (!gate)
        {
            committedPunchGate = null;
            return false;
        }

        // The staging point is 2.05 before the gate, and the aim x is the bot's lane offset
        // relative to the gate's own x.
        float stagingZ = gate.transform.position.z - 2.05f;
        float aimX = gate.transform.position.x + Lanes[BotIndex % 3];
        float lateral = Mathf.Clamp((aimX - transform.position.x) * 1.5f, -1f, 1f);
        // Once committed, keep going unless the bot has fallen back more than 0.6 before staging.
        if (committedPunchGate == gate && z >= stagingZ - 0.6f)
        {
            racer.SetAIMove(new Vector3(lateral, 0f, 1f), false);
            return true;
        }
        committedPunchGate = null;
        if (z < stagingZ - 0.07f)
        {
            // Forward input eases in; 0.3 units short of staging gives 0.6.
            racer.SetAIMove(new Vector3(lateral, 0f, Mathf.Clamp((stagingZ - z) * 2f, 0f, 1f)), false);
            return true;
        }
        float speed = skill == OfflineBotSkill.Rookie ? 5.9f : skill == OfflineBotSkill.Regular ? 7f : 8f;
        // Example: a Regular bot at staging has 4.1 units to clear at 7, about 0.59 s, plus a 0.2
        // margin, so a 0.79 s window goes to CanCross.
        float crossTime = (gate.transform.position.z + 2.05f - z) / speed;
        float margin = skill == OfflineBotSkill.Rookie ? 0.3f : skill == OfflineBotSkill.Regular ? 0.2f : 0.12f;
        // Commit only when aligned within 0.3; otherwise sidestep with zero forward and wait.
        if (Mathf.Abs(aimX - transform.position.x) < 0.3f && gate.CanCross(Time.time, Mathf.Max(0.1f, crossTime) + margin))
        {
            committedPunchGate = gate;
            racer.SetAIMove(Vector3.forward, false);
        }
        else
            racer.SetAIMove(new Vector3(lateral, 0f, 0f), false);
        return true;
    }

    /// <summary>
    /// Active from StagingZ − 5 up to ExitZ, and leaving that range clears the commitment. BotIndex
    /// % 3 − 1 gives −1, 0 or 1, so the aim offsets are −2.1, 0 and 2.1.
    /// </summary>
    private bool TryDriveFactoryDrawbridge()
    {
        FactoryDrawbridge bridge = FactoryDrawbridge.Active;
        if (!game || game.courseIndex != 4 || !bridge || !bridge.isActiveAndEnabled)
            return false;
        float z = transform.position.z;
        if (z < bridge.StagingZ - 5f || z >= bridge.ExitZ)
        {
            committedDrawbridge = false;
            return false;
        }
        float aimX = bridge.transform.position.x + (BotIndex % 3 - 1) * 2.1f;
        float lateral = Mathf.Clamp((aimX - transform.position.x) * 1.8f, -1f, 1f);
        if (committedDrawbridge && z >= bridge.StagingZ - 0.5f)
        {
            racer.SetAIMove(new Vector3(lateral, 0f, 1f), false);
            return true;
        }
        committedDrawbridge = false;
        if (z < bridge.StagingZ - 0.08f)
        {
            racer.SetAIMove(new Vector3(lateral, 0f, Mathf.Clamp((bridge.StagingZ - z) * 2f, 0f, 1f)), false);
            return true;
        }
        float speed = skill == OfflineBotSkill.Rookie ? 5.9f : skill == OfflineBotSkill.Regular ? 7f : 8f;
        float margin = skill == OfflineBotSkill.Rookie ? 0.3f : skill == OfflineBotSkill.Regular ? 0.2f : 0.12f;
        // Needs tighter alignment (0.22) than the gates. Example: an Expert 6 units from the exit
        // asks for 6 / 8 + 0.12 = 0.87 s.
        if (Mathf.Abs(aimX - transform.position.x) < 0.22f && bridge.CanCross((bridge.ExitZ - z) / speed + margin))
        {
            committedDrawbridge = true;
            racer.SetAIMove(Vector3.forward, false);
        }
        else
            racer.SetAIMove(new Vector3(lateral, 0f, 0f), false);
        return true;
    }

    /// <summary>
    /// Example: a grounded Rookie that gains less than 0.10 in z over a 0.68 s window counts as
    /// stuck, and an airborne bot never does. Each evaluation starts a new window.
    /// </summary>
    private bool SampleStuck()
    {
        if (Time.time - progressSampleAt < 0.68f)
            return false;
        bool stationary = racer.IsGrounded && transform.position.z - sampledZ < (skill == OfflineBotSkill.Rookie ? 0.10f : 0.22f);
        sampledZ = transform.position.z;
        progressSampleAt = Time.time;
        return stationary;
    }

    /// <summary>
    /// Fixed route regions win first, then per-course rules: near the end, aim for the centre;
    /// before z 8, hold the start lane; Expert takes the safest lane; Regular reacts or rotates
    /// lanes; Rookie sometimes picks a random lane and otherwise keeps its target.
    /// </summary>
    private void ChooseLane(bool seesObstacle, bool gapAhead)
    {
        float z = transform.position.z;
        if (game && game.courseIndex == 0 && z >= 52f && z < 85f)
        {
            targetLane = NeonVentEntryLane();
            return;
        }
        if (IsSkySprintSplitRoute())
        {
            targetLane = SkySprintSafeLane();
            return;
        }
        if (IsPipeFactoryVentRoute())
        {
            targetLane = PipeFactoryVentLane();
            return;
        }
        if (game && game.courseIndex == 4)
        {
            if (z >= 218f)
                targetLane = 0f;
            else if (z < 8f)
                targetLane = startLane;
            else if (skill == OfflineBotSkill.Expert)
                targetLane = SafestLane(lookAhead);
            else
            {
                // 13-unit segments from z 8; at z 34 the segment is 2, so a Regular bot 1 targets
                // Lanes[0] = −2.8.
                int segment = Mathf.Max(0, Mathf.FloorToInt((z - 8f) / 13f));
                if (skill == OfflineBotSkill.Regular && (gapAhead || (seesObstacle && Random.value <= reactionChance)))
                    targetLane = SafestLane(lookAhead);
                else if (skill == OfflineBotSkill.Regular)
                    targetLane = Lanes[(segment + BotIndex) % Lanes.Length];
                else if (Random.value < 0.34f)
                    targetLane = Lanes[(segment + BotIndex + Random.Range(0, Lanes.Length)) % Lanes.Length];
            }
            return;
        }
        if (z >= 88f)
            targetLane = 0f;
        else if (z < 8f)
            targetLane = startLane;
        else if (skill == OfflineBotSkill.Expert)
            targetLane = SafestLane(lookAhead);
        else
        {
            // 11-unit segments shifted by 4; at z 29 the segment is 3, so a Regular bot 2 gets (3
            // + 4) % 3 = 1, the centre lane.
            int segment = Mathf.Max(0, Mathf.FloorToInt((z + 4f) / 11f));
            if (skill == OfflineBotSkill.Regular && (gapAhead || (seesObstacle && Random.value <= reactionChance)))
                targetLane = SafestLane(lookAhead);
            else if (skill == OfflineBotSkill.Regular)
                targetLane = Lanes[(segment + BotIndex * 2) % Lanes.Length];
            else if (Random.value < 0.42f)
                targetLane = Lanes[(segment + BotIndex + Random.Range(0, Lanes.Length)) % Lanes.Length];
        }
    }

    private bool IsSkySprintSplitRoute()
        => game && game.courseIndex == 1 && transform.position.z >= 49f && transform.position.z < 84f;

    /// <summary>
    /// A bot more than 1.25 from centre keeps its side; near the centre, even-indexed bots go left
    /// and odd ones go right.
    /// </summary>
    private float SkySprintSafeLane()
    {
        if (transform.position.x <= -1.25f)
            return -3f;   // already on the left side
        if (transform.position.x >= 1.25f)
            return 2.8f;  // already on the right side
        return BotIndex % 2 == 0 ? -3f : 2.8f;
    }

    private bool IsPipeFactoryVentRoute()
        => game && game.courseIndex == 4 && transform.position.z >= 149f && transform.position.z < 181f;

    private float PipeFactoryVentLane()
    {
        switch (BotIndex % 3)
        {
            case 0: return -2.8f;
            case 1: return 0f;
            default: return 2.8f;
        }
    }

    /// <summary>
    /// These targets lie outside the Lanes span, which is why the boundary push widens in this
    /// region.
    /// </summary>
    private float NeonVentEntryLane()
    {
        switch (BotIndex % 3)
        {
            case 0: return -8.82f;
            case 1: return -2.6f;
            default: return 4.27f;
        }
    }

    /// <summary>
    /// Scores each lane by 0.16 per unit of sideways travel, plus per probe 3.8 when no floor lies
    /// within 3.2 below, 0.8 per other runner's collider and 5.2 per obstacle collider. Strict &lt;
    /// makes ties keep the earlier lane.
    /// </summary>
    private float SafestLane(float distance)
    {
        float best = targetLane;
        float bestRisk = float.PositiveInfinity;
        for (int i = 0; i < Lanes.Length; i++)
        {
            float lane = Lanes[i];
            float risk = Mathf.Abs(lane - transform.position.x) * 0.16f;
            // Probes start 0.75 ahead in 0.7 steps; a distance of 3.05 gives probes at 0.75, 1.45,
            // 2.15 and 2.85.
            for (float step = 0.75f; step <= distance + 0.1f; step += 0.7f)
            {
                Vector3 point = new Vector3(lane, transform.position.y + 0.35f, transform.position.z + step);
                if (!Physics.Raycast(point, Vector3.down, 3.2f, ~0, QueryTriggerInteraction.Ignore))
                    risk += 3.8f;
                Collider[] hits = Physics.OverlapSphere(point, 0.58f, ~0, QueryTriggerInteraction.Ignore);
                for (int h = 0; h < hits.Length; h++)
                {
                    Player other = hits[h].GetComponentInParent<Player>();
                    if (other && other != racer)
                        risk += 0.8f;
                    else if (IsObstacle(hits[h]))
                        risk += 5.2f;
                }
            }
            if (risk < bestRisk)
            {
                bestRisk = risk;
                best = lane;
            }
        }
        return best;
    }

    /// <summary>
    /// A single downward ray at the look-ahead distance along world forward; a gap means nothing is
    /// hit within 3.25.
    /// </summary>
    private bool GapAhead(float distance)
        => !Physics.Raycast(
        transform.position + Vector3.up * 0.42f + Vector3.forward * distance,
        Vector3.down, 3.25f, ~0, QueryTriggerInteraction.Ignore);

    /// <summary>
    /// Only the first collider the sweep hits is judged.
    /// </summary>
    private bool ObstacleAhead(float distance)
    {
        // Sweep a sphere so thin obstacles between probe points are not missed.
        if (Physics.SphereCast(
            transform.position + Vector3.up * 0.12f, 0.36f, Vector3.forward,
            out RaycastHit hit, distance, ~0, QueryTriggerInteraction.Ignore))
        {
            // Ignore other runners — otherwise two bots seeing each other
            // both conclude "obstacle".
            Player other = hit.collider.GetComponentInParent<Player>();
            if (other)
                return false;
            return IsObstacle(hit.collider);
        }
        return false;
    }

    /// <summary>
    /// Any listed component up the parent chain counts; a piston counts only while IsBlocking.
    /// </summary>
    private static bool IsObstacle(Collider collider)
    {
        if (!collider)
            return false;
        FactoryLanePiston piston = collider.GetComponentInParent<FactoryLanePiston>();
        return collider.GetComponentInParent<Spinner>()
            || collider.GetComponentInParent<Mover>()
            || collider.GetComponentInParent<FactorySwingHammer>()
            || collider.GetComponentInParent<FactoryCrossSpinner>()
            || collider.GetComponentInParent<FactoryBridgeRoller>()
            || (piston && piston.IsBlocking);
    }
}
