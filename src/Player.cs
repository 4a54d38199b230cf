/*
 * Moves one racer, either a human or a bot, through a CharacterController that Awake adds. Update
 * reads input: human input is turned relative to the camera, while bots and external motion use
 * aiMove. The conveyor-edge release and the vent transfer each take over the whole frame. In any
 * other frame, Update first carries the runner on moving supports, then works out grounding, jumps
 * and dives, adds up every horizontal velocity source, and calls cc.Move once. After the move it
 * resolves tidal tile touches, captures supports again for the next frame, and drives the animator
 * and footsteps. Each support is captured as a local anchor after one move and turned back into
 * world space before the next move, so the gap between the two is how far the support moved the
 * runner.
 */
using UnityEngine;
using Eltavan.BalanceBay;
using Eltavan.JungleRoll;
using Eltavan.TidalTrail;

public class Player : MonoBehaviour
{
    /// <summary>
    /// A non-null course turns on every balance-platform path; ConfigureBalanceBay(null) turns them
    /// off.
    /// </summary>
    [SerializeField, HideInInspector] private BalanceBayCourse balanceContactCourse;
    [SerializeField, HideInInspector] private BalanceBayPlatform balanceSupport;
    /// <summary>
    /// balanceAnchor is the contact point in the deck's local space. balancePreviousAnchor is the
    /// world position of that point when it was captured, so transforming the anchor again later
    /// shows how far the deck has moved it.
    /// </summary>
    private Vector3 balanceAnchor, balancePreviousAnchor;
    private bool balanceCarriedGrounded;
    /// <summary>
    /// Keeps the runner grounded while a platform carries it, even when the carry move has just
    /// lifted the controller off its contact. The grounded flag is sampled before that carry move.
    /// </summary>
    private bool BalanceBayGrounded => balanceContactCourse != null && balanceCarriedGrounded && velocity.y <= 0f;
    /// <summary>
    /// Only a runner that is physically on ground, falling or still, and not in a vent flight
    /// passes this check.
    /// </summary>
    public bool BalanceBayCanLoad => cc != null && cc.enabled && cc.isGrounded && velocity.y <= 0f && !ventTransfer;
    public BalanceBayPlatform BalanceSupport => balanceSupport;

    public void ConfigureBalanceBay(BalanceBayCourse course)
    {
        // The support is reset along with the course, so a platform from an earlier course is
        // never carried into the new one.
        balanceContactCourse = course; ResetBalanceBaySupport();
    }

    private void ResetBalanceBaySupport()
    {
        balanceSupport = null; balanceCarriedGrounded = false; balanceAnchor = balancePreviousAnchor = Vector3.zero;
    }

    /// <summary>
    /// Runs before the main move and uses the anchor captured after the previous frame's move. The
    /// displacement is the deck's current transform of that anchor minus the world point it had
    /// when captured.
    /// </summary>
    private void ApplyBalanceBaySupport()
    {
        balanceCarriedGrounded = false;
        // The carried-grounded flag was cleared first, so any early return here also removes the
        // platform's claim to ground.
        if (balanceContactCourse == null || balanceSupport == null || cc == null || !cc.enabled || velocity.y > 0f || Time.deltaTime <= 0f) return;
        Vector3 delta = balanceSupport.deck.TransformPoint(balanceAnchor) - balancePreviousAnchor;
        // A squared length of 4 means 2 units. A larger jump, such as after a respawn or a
        // platform reset, drops the support instead of dragging the runner along. For example, a
        // deck step of 0.3 units gives 0.09 and is carried.
        if (delta.sqrMagnitude < 4f)
        {
            balanceCarriedGrounded = cc.isGrounded;
            // Displacements shorter than 0.0001 units are skipped, so a still deck does not call
            // Move.
            if (delta.sqrMagnitude > 0.00000001f) cc.Move(delta);
        }
        else ResetBalanceBaySupport();
    }

    /// <summary>
    /// Returns zero unless the runner is standing on a captured platform and can move. Otherwise
    /// the platform turns the course's edge-slide speed into a velocity that Update adds to the
    /// horizontal sum.
    /// </summary>
    private Vector3 BalanceBaySlideVelocity()
    {
        if (balanceContactCourse == null || balanceSupport == null || !IsGrounded || !movementEnabled) return Vector3.zero;
        return balanceSupport.Slide(BalanceBayPlatform.Finite(balanceContactCourse.settings.edgeSlideSpeed, 1.6f, 0f, 4f));
    }

    /// <summary>
    /// Called after the main move. The support is cleared before the test, so a failed support
    /// query leaves the runner on no platform.
    /// </summary>
    private void CaptureBalanceBaySupport()
    {
        balanceCarriedGrounded = false;
        if (balanceContactCourse == null) return;
        balanceSupport = null;
        RaycastHit hit;
        if (!balanceContactCourse.TrySupport(this, out hit)) return;
        BalanceBayPlatform platform = hit.collider.GetComponentInParent<BalanceBayPlatform>();
        // Only the platform's own solid collider counts. A hit on any other collider under the
        // same platform is ignored.
        if (platform == null || hit.collider != platform.solid) return;
        balanceSupport = platform; balanceAnchor = platform.deck.InverseTransformPoint(hit.point);
        balancePreviousAnchor = hit.point;
    }
    /// <summary>
    /// diveLaunchSpeed is the horizontal speed when a dive starts. diveRecoverySeconds is how long
    /// the slowdown and the pose blend-out last after landing.
    /// </summary>
    [SerializeField, Min(0f)] private float diveLaunchSpeed = 12.4f;
    [SerializeField, Min(0.1f)] private float diveRecoverySeconds = 0.32f;
    /// <summary>
    /// A value of -1 means the dive has not landed yet. Any other value is the Time.time of the
    /// landing.
    /// </summary>
    private float diveLanded = -1f;
    /// <summary>
    /// Only StartJump arms a dive. diveUsed then blocks a second dive, and another buffered jump,
    /// until the runner lands while not diving.
    /// </summary>
    private bool diveArmed, diveUsed, diving;
    private float diveStarted;
    private Vector3 diveDirection;
    public bool IsDiving => diving;
    public bool IsDiveRecovering => diveLanded >= 0f;
    /// <summary>
    /// The weight rises over the first 0.13 s of flight and falls over the recovery time after
    /// landing. For example, 0.065 s after the start it is SmoothStep at 0.5, which gives 0.5; 0.16
    /// s into a 0.32 s recovery it is 1 minus 0.5, which also gives 0.5.
    /// </summary>
    public float DivePoseWeight { get { if (!diving) return 0f; if (diveLanded < 0f) return Mathf.SmoothStep(0f, 1f, (Time.time - diveStarted) / .13f); return 1f - Mathf.SmoothStep(0f, 1f, (Time.time - diveLanded) / diveRecoverySeconds); } }
    /// <summary>
    /// Returns true only for an armed, unused dive while the runner is airborne or rising and
    /// nothing else owns its motion. Update then skips buffering the same press as a jump.
    /// </summary>
    public bool TryStartDive(Vector3 heading)
    {
        if (!diveArmed || diveUsed || diving || Time.timeScale <= 0f || !movementEnabled || qualifiedPlace > 0 || ventTransfer || conveyorEdgeRelease || TidalTrailDropping || Time.time < inputSuppressedUntil || (IsGrounded && velocity.y <= 0f)) return false;
        // The heading is flattened. If it is shorter than 0.1 in length, the runner's current
        // facing is used instead.
        heading.y = 0f; diveDirection = heading.sqrMagnitude > .01f ? heading.normalized : transform.forward;
        diving = diveUsed = true; diveArmed = false; diveStarted = Time.time; diveLanded = -1f;
        // Clearing the jump buffer and the AI request stops this press from firing a jump on
        // landing. Capping the upward speed at 2.2 flattens the arc.
        jumpBufferedUntil = -1f; aiJumpRequested = false; velocity.y = Mathf.Min(velocity.y, 2.2f);
        transform.forward = diveDirection; ClearIdleTriggers();
        if (animator != null && animator.layerCount > 1) animator.Play("Upper Empty", 1, 0f);
        return true;
    }
    private void ArmDive() { diveArmed = true; diveUsed = false; }
    private void ResetDive() { diving = diveArmed = diveUsed = false; diveLanded = -1f; if (visualMotion != null) visualMotion.ResetDivePose(); }
    /// <summary>
    /// Update calls this both before and after the move. A tidal drop, a conveyor release or a
    /// qualified place cancels the dive outright. Any grounded, non-rising frame disarms it. A
    /// landed dive first stamps its landing time and clears the jump buffer, then ends once the
    /// recovery time has passed.
    /// </summary>
    private void UpdateDiveState(bool grounded)
    {
        if (TidalTrailDropping || conveyorEdgeRelease || qualifiedPlace > 0) { ResetDive(); return; }
        if (!grounded || velocity.y > 0f) return;
        diveArmed = false;
        if (!diving) { diveUsed = false; return; }
        if (diveLanded < 0f) { diveLanded = Time.time; jumpBufferedUntil = -1f; }
        if (Time.time - diveLanded >= diveRecoverySeconds) ResetDive();
    }
    /// <summary>
    /// While diving, this replaces the input velocity instead of adding to it. In flight the speed
    /// eases from diveLaunchSpeed to 8 over 0.65 s; after landing it eases from 4 to 0 over the
    /// recovery time. For example, 0.325 s into the flight it is Lerp(12.4, 8, 0.5) = 10.2.
    /// </summary>
    private Vector3 DiveLocomotion(Vector3 horizontalVelocity)
    {
        if (!diving) return horizontalVelocity; if (!movementEnabled) return Vector3.zero;
        float speed = diveLanded < 0f ? Mathf.Lerp(diveLaunchSpeed, 8f, Mathf.Clamp01((Time.time - diveStarted) / .65f))
            : Mathf.Lerp(4f, 0f, Mathf.Clamp01((Time.time - diveLanded) / diveRecoverySeconds));
        return diveDirection * speed * JungleMoveMultiplier;
    }
    /// <summary>
    /// These fields mirror the balance-platform fields for rollers. The anchor is kept in the
    /// drum's local space, and junglePrevious holds its world point at capture.
    /// </summary>
    [SerializeField, HideInInspector] private JungleRollCourse jungleCourse;
    [SerializeField, HideInInspector] private JungleRollRoller jungleSupport;
    /// <summary>
    /// jungleCrowdVelocity is a push that other players write into this player. It is capped at 1.1
    /// and fades in JungleCrowdDrift.
    /// </summary>
    private Vector3 jungleAnchor, junglePrevious, jungleCrowdVelocity;
    private Vector3 jungleNormal = Vector3.up;
    /// <summary>
    /// jungleMudTakeoff is set from the mud flag on each successful support hit and is not cleared
    /// when support is lost. It stays true through the air after leaving mud, until a later hit on
    /// ground that is not mud. jungleSeparating marks an ongoing separation move.
    /// </summary>
    private bool jungleCarried, jungleMud, jungleMudTakeoff, jungleSeparating;
    internal CharacterController JungleBody => cc;
    public JungleRollRoller JungleSupport => jungleSupport;
    public bool JungleInMud => jungleMud;
    public bool JungleRollCanLoad => cc != null && cc.enabled && cc.isGrounded && velocity.y <= 0f && !ventTransfer;
    private bool JungleRollGrounded => jungleCourse != null && jungleCarried && velocity.y <= 0f;
    public bool JungleMudTakeoff => jungleCourse != null && jungleMudTakeoff;
    /// <summary>
    /// Grounded in mud uses the mud speed multiplier. In the air after a mud takeoff it uses the
    /// airborne mud multiplier. Every other case, and any player without a roll course, uses 1.
    /// </summary>
    private float JungleMoveMultiplier => jungleCourse == null ? 1f : (jungleMud && IsGrounded
        ? JungleRollSettings.Finite(jungleCourse.settings.mudSpeedMultiplier, 0.23f, 0.12f, 1f)
        : jungleMudTakeoff ? JungleRollSettings.Finite(jungleCourse.settings.mudAirSpeedMultiplier, 0.42f, 0.15f, 1f) : 1f);
    /// <summary>
    /// Applies only while in mud. It scales the jump speed of 9 in StartJump; a multiplier of 0.78,
    /// for example, gives 7.02.
    /// </summary>
    private float JungleJumpMultiplier => jungleCourse != null && jungleMud ? JungleRollSettings.Finite(jungleCourse.settings.mudJumpMultiplier, 0.78f, 0.45f, 1f) : 1f;

    public void ConfigureJungleRoll(JungleRollCourse course)
    { jungleCourse = course; ResetJungleRollSupport(); }

    private void ResetJungleRollSupport()
    {
        jungleSupport = null; jungleCarried = jungleMud = jungleMudTakeoff = false; jungleNormal = Vector3.up;
        jungleAnchor = junglePrevious = jungleCrowdVelocity = Vector3.zero;
    }

    /// <summary>
    /// The push fades toward zero at 2.5 units per second, so a full 1.1 push is gone in 0.44 s.
    /// When body blocking is prevented or movement is off, it returns zero and leaves the stored
    /// push as it is.
    /// </summary>
    private Vector3 JungleCrowdDrift()
    {
        if (jungleCourse == null || jungleCourse.settings.preventBodyBlocking || !movementEnabled) return Vector3.zero;
        jungleCrowdVelocity = Vector3.MoveTowards(jungleCrowdVelocity, Vector3.zero, 2.5f * Time.deltaTime);
        return jungleCrowdVelocity;
    }

    /// <summary>
    /// Moves this body by an outside displacement. When grounded, it adds 0.04 units downward to
    /// keep ground contact. The flag set around the move stops the hits it causes from pushing
    /// other players, and a support capture afterwards refreshes the roller anchor for the new
    /// position.
    /// </summary>
    internal void SeparateJungleBody(Vector3 displacement)
    {
        if (jungleCourse == null || cc == null || !cc.enabled || !movementEnabled || Time.deltaTime <= 0f) return;
        bool grounded = IsGrounded && velocity.y <= 0f;
        jungleSeparating = true;
        try { cc.Move(displacement + (grounded ? Vector3.down * .04f : Vector3.zero)); }
        finally { jungleSeparating = false; }
        CaptureJungleRollSupport();
    }

    /// <summary>
    /// Runs for each controller hit during this player's move and pushes the player that was hit,
    /// never this one. The push needs the same course and movement toward the other player, with a
    /// dot product of at least 0.15 against the flat direction to them.
    /// </summary>
    private void ApplyJungleBodyContact(ControllerColliderHit hit)
    {
        if (jungleCourse == null || jungleSeparating || jungleCourse.settings.preventBodyBlocking || !movementEnabled || Time.deltaTime <= 0f) return;
        Player other = hit.collider.GetComponent<Player>();
        if (other == null || other == this || other.jungleCourse != jungleCourse || !other.movementEnabled) return;
        Vector3 direction = other.transform.position - transform.position; direction.y = 0f;
        Vector3 moveDirection = hit.moveDirection; moveDirection.y = 0f;
        if (direction.sqrMagnitude < .01f || Vector3.Dot(moveDirection, direction.normalized) < .15f) return;
        // Each hit adds 8 × min(deltaTime, 0.04). At 0.016 s that is 0.128; a 0.1 s frame is
        // limited to 0.32. The total is capped at 1.1.
        other.jungleCrowdVelocity = Vector3.ClampMagnitude(other.jungleCrowdVelocity + direction.normalized * (8f * Mathf.Min(Time.deltaTime, .04f)), 1.1f);
    }

    /// <summary>
    /// Works like the balance-platform carry but also needs movement enabled. It allows up to 1
    /// unit per frame, because the squared limit is 1, and drops the support beyond that.
    /// </summary>
    private void ApplyJungleRollSupport()
    {
        jungleCarried = false;
        if (jungleCourse == null || jungleSupport == null || cc == null || !cc.enabled || velocity.y > 0f ||
            Time.deltaTime <= 0f || !movementEnabled) return;
        Vector3 displacement = jungleSupport.drum.TransformPoint(jungleAnchor) - junglePrevious;
        if (displacement.sqrMagnitude < 1f)
        {
            jungleCarried = cc.isGrounded;
            if (displacement.sqrMagnitude > .00000001f) cc.Move(displacement);
        }
        else ResetJungleRollSupport();
    }

    /// <summary>
    /// Slides down slopes taken from the captured roller normal. The slope factor is 0 at or below
    /// 12 degrees and 1 at or above 45 degrees. For example, 28.5 degrees gives 0.5 times the
    /// edge-slide value.
    /// </summary>
    private Vector3 JungleSlideVelocity()
    {
        if (jungleCourse == null || jungleSupport == null || !IsGrounded || !movementEnabled) return Vector3.zero;
        // On a flat normal the projection is zero, so the normalized direction is zero and there
        // is no slide.
        Vector3 downhill = Vector3.ProjectOnPlane(Vector3.down, jungleNormal); downhill.y = 0f;
        float steepness = Mathf.InverseLerp(12f, 45f, Vector3.Angle(jungleNormal, Vector3.up));
        return downhill.normalized * steepness * JungleRollSettings.Finite(jungleCourse.settings.edgeSlide, 1.6f, 0f, 4f);
    }

    /// <summary>
    /// The mud flag comes from a ground component on the hit collider itself. It is updated even
    /// when the ground is not a roller, while the roller anchor is stored only for a roller's own
    /// surface collider.
    /// </summary>
    private void CaptureJungleRollSupport()
    {
        jungleCarried = false;
        if (jungleCourse == null) return;
        jungleSupport = null; jungleMud = false;
        RaycastHit hit;
        if (!jungleCourse.TrySupport(this, out hit)) return;
        JungleRollGround ground = hit.collider.GetComponent<JungleRollGround>();
        jungleMud = ground != null && ground.mud; jungleMudTakeoff = jungleMud;
        JungleRollRoller roller = hit.collider.GetComponentInParent<JungleRollRoller>();
        if (roller == null || hit.collider != roller.surface) return;
        jungleSupport = roller;
        jungleAnchor = roller.drum.InverseTransformPoint(hit.point);
        junglePrevious = hit.point;
        jungleNormal = hit.normal;
    }
    /// <summary>
    /// tidalDropAnchor is the world point the runner is steered toward during a drop. The drop
    /// lasts until tidalDropUntil, and steering lasts until tidalGripUntil. A value of -1 means not
    /// active.
    /// </summary>
    [SerializeField, HideInInspector] private Vector3 tidalDropAnchor;
    [SerializeField, HideInInspector] private TidalTrailCourse tidalContactCourse;
    [SerializeField, HideInInspector] private float tidalDropUntil = -1f;
    [SerializeField, HideInInspector] private float tidalGripUntil = -1f;
    /// <summary>
    /// Holds the tile whose top contact during this frame's move was horizontally nearest the
    /// capsule centre. tidalContactDistance is that squared distance.
    /// </summary>
    private TidalTrailTile pendingTidalTile;
    private float tidalContactDistance;

    /// <summary>
    /// Set by CaptureDrawbridgeSupport after a move and used once and cleared by
    /// ApplyDrawbridgeSupport, so the bridge carry must be captured again every frame.
    /// </summary>
    private FactoryDrawbridge bridgeSupport;
    private Vector3 bridgeLocalAnchor;
    /// <summary>
    /// True while pressed against a steep face of the bridge with no fixed ground below. It makes
    /// IsGrounded false.
    /// </summary>
    private bool bridgeWallUngrounded;
    private CharacterController cc;
    private Collider activeObstacle;
    /// <summary>
    /// Update reads only velocity.y for gravity and jumps. knockback fades at 28 per second, while
    /// surface and wind velocities last only until their timestamps.
    /// </summary>
    private Vector3 velocity, knockback, aiMove, ventStart, ventDestination, surfaceVelocity, windVelocity, conveyorReleaseVelocity;
    public float finishTime;
    public Animator animator;
    public RunnerVisualMotion visualMotion;
    private bool wasGrounded, aiJumpRequested, ventTransfer, conveyorEdgeRelease;
    private float airTime, idleTimer, nextIdleGesture, obstacleHitReady;
    private float ventStartedAt, ventDuration, ventArcHeight, windBurstReady, conveyorReleaseStartedAt;
    private ConveyorBeltVisual releasingConveyor;
    /// <summary>
    /// Zero means not qualified. Any positive place blocks dives and punch impacts and cancels a
    /// dive in progress.
    /// </summary>
    [SerializeField] private int qualifiedPlace;
    private RunnerFootsteps footstepFeedback;
    private bool externalMotion;
    private bool playerControlled = true;
    private bool movementEnabled = true;
    private float moveSpeed = 8f;
    /// <summary>
    /// Each of these timestamps uses -1 to mean expired.
    /// </summary>
    private float inputSuppressedUntil = -1f;
    private float jumpBufferedUntil = -1f;
    private float surfaceVelocityUntil = -1f;
    private float windVelocityUntil = -1f;
    private int lastIdleGesture = -1;
    public string RacerName { get; private set; } = "PLAYER";

    /// <summary>
    /// Movement is turned off first so the next Update adds no input. SyncTransforms lets the
    /// controller see the teleported position before a 0.16 unit downward move settles the runner
    /// onto the podium.
    /// </summary>
    public void ParkOnPodium(Vector3 position, Quaternion rotation)
    {
        SetMovementEnabled(false);
        SetAIMove(Vector3.zero, false);
        aiJumpRequested = false;
        transform.rotation = rotation;
        Teleport(position);
        Physics.SyncTransforms();
        cc.Move(Vector3.down * .16f);
        velocity = Vector3.zero;
        wasGrounded = IsGrounded;
        airTime = 0f;
        if (animator != null) { animator.SetFloat("Speed", 0f); animator.SetBool("Grounded", IsGrounded); animator.SetFloat("VerticalSpeed", 0f); }
    }
    public float VerticalSpeed => velocity.y;
    public void RejectSideSupport()
    {
        // Forces a fall of at least 3.8 downward and removes every kind of support or jump that
        // could hold the runner up.
        velocity.y = Mathf.Min(velocity.y, -3.8f);
        jumpBufferedUntil = -1f;
        aiJumpRequested = false;
        wasGrounded = false;
        bridgeSupport = null;
        surfaceVelocityUntil = -1f;
    }
    public bool TidalTrailDropping => Time.time < tidalDropUntil;

    public void ConfigureTidalTrailContact(TidalTrailCourse course)
    {
        tidalContactCourse = course;
    }

    /// <summary>
    /// Called for each hit during the move. Only upward-facing surfaces (normal.y of at least 0.7)
    /// count, and only while falling or still. Among several tile hits, the one nearest the capsule
    /// centre horizontally wins.
    /// </summary>
    private void QueueTidalTrailContact(ControllerColliderHit hit)
    {
        if (tidalContactCourse == null || !movementEnabled || Time.timeScale <= 0f || velocity.y > 0f ||
            hit.normal.y < .7f) return;
        TidalTrailTile tile = hit.collider.GetComponentInParent<TidalTrailTile>();
        if (tile == null) return;
        Vector3 offset = hit.point - transform.TransformPoint(cc.center); offset.y = 0f;
        if (pendingTidalTile != null && offset.sqrMagnitude >= tidalContactDistance) return;
        pendingTidalTile = tile; tidalContactDistance = offset.sqrMagnitude;
    }

    private void ResolveTidalTrailContact()
    {
        // The pending tile is cleared before TouchTile is called, so each move reports at most one
        // tile.
        TidalTrailTile tile = pendingTidalTile; pendingTidalTile = null;
        if (tile != null && tidalContactCourse != null) tidalContactCourse.TouchTile(this, tile);
    }

    /// <summary>
    /// A drop in progress cancels jump input every frame. Otherwise a ray from the capsule centre
    /// reaches just past the feet and touches the tile below. With height 2, scale 1 and skinWidth
    /// 0.08, the ray length is 1.115.
    /// </summary>
    private void ProbeTidalTrailSupport()
    {
        if (TidalTrailDropping) { jumpBufferedUntil = -1f; aiJumpRequested = false; return; }
        if (tidalContactCourse == null || !movementEnabled || !cc.isGrounded || velocity.y > 0f) return;
        float distance = cc.height * Mathf.Abs(transform.lossyScale.y) * .5f + cc.skinWidth + .035f;
        RaycastHit hit;
        if (Physics.Raycast(transform.TransformPoint(cc.center), Vector3.down, out hit, distance, ~0,
                QueryTriggerInteraction.Ignore) && hit.normal.y > .7f)
        {
            TidalTrailTile tile = hit.collider.GetComponentInParent<TidalTrailTile>();
            if (tile != null) tidalContactCourse.TouchTile(this, tile);
        }
    }

    /// <summary>
    /// Puts the feet point into the tile's local space and checks it against the solid mesh's
    /// bounds: within 0.24 of the top and inside the X and Z range. Without a MeshCollider and mesh
    /// it returns false.
    /// </summary>
    public bool IsStandingOnTidalTile(TidalTrailTile tile)
    {
        if (cc == null || !cc.enabled || velocity.y > 0f || TidalTrailDropping) return false;
        Vector3 feet = transform.TransformPoint(cc.center) - Vector3.up * cc.height * Mathf.Abs(transform.lossyScale.y) * .5f;
        Vector3 local = tile.transform.InverseTransformPoint(feet);
        MeshCollider collider = tile.solid as MeshCollider;
        if (collider == null || collider.sharedMesh == null) return false;
        Bounds bounds = collider.sharedMesh.bounds;
        return Mathf.Abs(local.y - bounds.max.y) < .24f && local.x >= bounds.min.x && local.x <= bounds.max.x &&
            local.z >= bounds.min.z && local.z <= bounds.max.z;
    }

    /// <summary>
    /// Ignored while a drop is already running. It starts a 0.45 s drop with 0.22 s of steering and
    /// aims at a point inside the tile. Any existing upward speed is replaced by at least
    /// downwardSpeed going down.
    /// </summary>
    public void BeginTidalTrailDrop(TidalTrailTile tile, float downwardSpeed)
    {
        if (TidalTrailDropping || !movementEnabled || tile == null) return;
        tidalDropUntil = Time.time + .45f;
        tidalGripUntil = Time.time + .22f;
        jumpBufferedUntil = -1f;
        aiJumpRequested = false;
        velocity.y = Mathf.Min(velocity.y, -downwardSpeed);
        wasGrounded = false;
        bridgeSupport = null;
        surfaceVelocityUntil = -1f;
        Vector3 local = tile.transform.InverseTransformPoint(transform.position);
        MeshCollider collider = tile.solid as MeshCollider;
        // The fixed bounds are used when the tile's solid is not a MeshCollider with a mesh.
        Bounds bounds = collider != null && collider.sharedMesh != null ? collider.sharedMesh.bounds
            : new Bounds(Vector3.zero, new Vector3(3.4f, .5f, 3.4f));
        // The world margin of radius, skin and 0.12 is turned into local units. With radius 0.55
        // and skin 0.08 it is 0.75; at a tile scale of 2 that becomes 0.375, so 1.7 extents leave
        // 1.325.
        float marginX = (cc.radius + cc.skinWidth + .12f) / Mathf.Max(.1f, Mathf.Abs(tile.transform.lossyScale.x));
        float marginZ = (cc.radius + cc.skinWidth + .12f) / Mathf.Max(.1f, Mathf.Abs(tile.transform.lossyScale.z));
        float safeX = Mathf.Max(0f, bounds.extents.x - marginX), safeZ = Mathf.Max(0f, bounds.extents.z - marginZ);
        local.x = Mathf.Clamp(local.x, bounds.center.x - safeX, bounds.center.x + safeX);
        local.z = Mathf.Clamp(local.z, bounds.center.z - safeZ, bounds.center.z + safeZ);
        tidalDropAnchor = tile.transform.TransformPoint(local);
        ClearIdleTriggers();
    }

    /// <summary>
    /// During the grip window this replaces the horizontal velocity with one that would reach the
    /// anchor in one frame, capped at 10. For example, 0.05 units away in a 0.02 s frame gives 2.5.
    /// </summary>
    private Vector3 TidalTrailDropSteering(Vector3 horizontalVelocity)
    {
        if (Time.time >= tidalGripUntil) return horizontalVelocity;
        Vector3 toAnchor = tidalDropAnchor - transform.position; toAnchor.y = 0f;
        return Vector3.ClampMagnitude(toAnchor / Mathf.Max(.001f, Time.deltaTime), 10f);
    }

    private void ResetTidalTrailDrop()
    {
        tidalDropUntil = tidalGripUntil = -1f; pendingTidalTile = null; aiJumpRequested = false;
    }

    /// <summary>
    /// Any one of the three ground sources counts, but bridge-wall contact without fixed ground and
    /// a tidal drop both override them.
    /// </summary>
    public bool IsGrounded
    {
        get
        {
            if (cc == null) return false;
            bool physicalGround = (cc.isGrounded || BalanceBayGrounded || JungleRollGrounded) && !bridgeWallUngrounded;
            return physicalGround && !TidalTrailDropping;
        }
    }

    public bool IsBot => !playerControlled;
    public bool MovementEnabled => movementEnabled;
    public bool InVentTransfer => ventTransfer;
    public int QualifiedPlace => qualifiedPlace;

    private void Awake()
    {
        // The controller is created here at height 2 and radius 0.55, so every other method
        // expects cc to exist after Awake.
        cc = gameObject.AddComponent<CharacterController>(); cc.height = 2f; cc.radius = .55f;
        ScheduleIdleGesture();
        footstepFeedback = gameObject.AddComponent<RunnerFootsteps>();
    }

    /// <summary>
    /// The controller is enabled again and the release state cleared, because a conveyor edge
    /// release turns the controller off while it runs.
    /// </summary>
    private void OnEnable()
    {
        if (cc == null) cc = GetComponent<CharacterController>();
        if (cc != null && !cc.enabled) cc.enabled = true;
        conveyorEdgeRelease = false; releasingConveyor = null;
        if (animator == null) animator = GetComponentInChildren<Animator>(true);
        if (visualMotion == null) visualMotion = GetComponentInChildren<RunnerVisualMotion>(true);
    }

    private void OnDisable()
    {
        ResetDive();
        if (cc != null && !cc.enabled) cc.enabled = true;
        conveyorEdgeRelease = false; releasingConveyor = null;
    }

    /// <summary>
    /// The external-motion flag keeps Update out of the keyboard branch, so such a player is moved
    /// only through SetAIMove.
    /// </summary>
    public void ConfigureExternalMotion(float speed)
    { externalMotion = true; moveSpeed = speed; }

    public void ConfigureHuman(string racerName)
    { externalMotion = false; playerControlled = true; moveSpeed = 8f; RacerName = racerName; }

    public void ConfigureBot(string racerName, float speed)
    { externalMotion = false; playerControlled = false; moveSpeed = speed; RacerName = racerName; }

    /// <summary>
    /// Any requested place below 1 becomes 1, so a qualified player always has a positive place.
    /// </summary>
    public void SetQualifiedPlace(int place)
    { ResetDive(); qualifiedPlace = Mathf.Max(1, place); }

    public void ClearQualification()
    { qualifiedPlace = 0; }

    public void SetMovementEnabled(bool enabled)
    {
        movementEnabled = enabled;
        // Turning movement off also drops any buffered or requested jump, so it cannot fire when
        // movement returns.
        if (!enabled) { aiJumpRequested = false; jumpBufferedUntil = -1f; }
    }

    public void SetAIMove(Vector3 move, bool jump)
    {
        // The move is capped at length 1. A jump request stays latched until Update uses it, and
        // passing false does not cancel one.
        aiMove = Vector3.ClampMagnitude(move, 1f);
        if (jump) aiJumpRequested = true;
    }

    public void ApplySurfaceVelocity(Vector3 value)
    {
        value.y = 0f;
        if (!movementEnabled || ventTransfer) return;
        // Each call keeps the value for 0.08 s. Within that time a weaker value is ignored and a
        // stronger or equal one replaces it. Update uses it only while grounded.
        if (Time.time > surfaceVelocityUntil || value.sqrMagnitude >= surfaceVelocity.sqrMagnitude) surfaceVelocity = value;
        surfaceVelocityUntil = Time.time + .08f;
    }

    public void ApplyWindVelocity(Vector3 value)
    {
        value.y = 0f; if (!movementEnabled || ventTransfer) return;
        // The most recent wind value wins and lasts 0.1 s after each call.
        windVelocity = value; windVelocityUntil = Time.time + .1f;
    }

    public void ApplyWindBurst(Vector3 direction, float burstSpeed, float upwardSpeed)
    {
        direction.y = 0f;
        if (!movementEnabled || ventTransfer || direction.sqrMagnitude < .001f || Time.time < windBurstReady) return;
        // There is a 1.4 s cooldown. The burst goes into knockback, which fades at 28 per second;
        // a 14 unit burst is gone in 0.5 s.
        windBurstReady = Time.time + 1.4f; ResetDive();
        knockback = direction.normalized * Mathf.Max(0f, burstSpeed);
        velocity.y = Mathf.Max(velocity.y, Mathf.Max(0f, upwardSpeed));
        ClearIdleTriggers();
    }

    /// <summary>
    /// Returns false when the impact is ignored. Speed is limited to 0–18 and lift to 0–5, the next
    /// punch is blocked for 0.7 s, and input is suppressed for 0.28 s.
    /// </summary>
    public bool ApplyPunchImpact(Vector3 direction, float speed, float upwardSpeed)
    {
        direction.y = 0f;
        if (!movementEnabled || ventTransfer || qualifiedPlace > 0 || direction.sqrMagnitude < .001f ||
            Time.time < obstacleHitReady) return false;
        obstacleHitReady = Time.time + .7f;
        ResetDive();
        knockback = direction.normalized * Mathf.Clamp(speed, 0f, 18f);
        inputSuppressedUntil = Time.time + .28f;
        velocity.y = Mathf.Max(velocity.y, Mathf.Clamp(upwardSpeed, 0f, 5f));
        // Clearing activeObstacle lets the next hazard hit register at once.
        activeObstacle = null;
        ClearIdleTriggers();
        return true;
    }

    private static readonly string[] IdleTriggers = { "IdleLook", "IdleBored", "Wave" };

    private void ScheduleIdleGesture()
    { nextIdleGesture = Random.Range(5.5f, 9f); }

    private void ClearIdleTriggers()
    {
        if (animator == null) return;
        foreach (string trigger in IdleTriggers) animator.ResetTrigger(trigger);
        animator.ResetTrigger("Dance");
    }

    private void PlayIdleGesture()
    {
        int index = Random.Range(0, IdleTriggers.Length);
        // If the random pick repeats the last gesture, the next one is used instead, so the same
        // gesture never plays twice in a row.
        if (index == lastIdleGesture) index = (index + 1) % IdleTriggers.Length;
        lastIdleGesture = index;
        animator.SetTrigger(IdleTriggers[index]);
        idleTimer = 0f;
        ScheduleIdleGesture();
    }

    private void Update()
    {
        // For a human player, R asks the TumbleRush object to respawn this runner.
        if (playerControlled && Input.GetKeyDown(KeyCode.R))
        {
            var game = FindFirstObjectByType<TumbleRush>();
            if (game != null) game.Respawn(this);
        }

        Vector3 dir = Vector3.zero;
        bool jump = false;
        // While input is suppressed after a hit, dir stays zero and no jump is read, but knockback
        // still moves the runner.
        bool inputAccepted = Time.time >= inputSuppressedUntil;

        if (movementEnabled && inputAccepted && playerControlled && !externalMotion)
        {
            // The jump press is consumed only on this branch, so a press made while input is
            // suppressed or movement is off is never read.
            jump = GameInput.ConsumeJumpPressed();
            Vector2 axis = GameInput.MoveAxis;
            Vector3 raw = new Vector3(axis.x, 0, axis.y);
            Camera cam = Camera.main;
            if (cam != null)
            {
                // Input is flattened into the camera's ground plane, so forward means away from
                // the camera whatever its pitch.
                Vector3 forward = cam.transform.forward; forward.y = 0; forward.Normalize();
                Vector3 right = cam.transform.right; right.y = 0; right.Normalize();
                dir = forward * raw.z + right * raw.x;
            }
            else dir = raw;
        }
        else if (movementEnabled && inputAccepted)
        {
            dir = aiMove;
            if (aiJumpRequested)
            {
                // A bot's jump request becomes the same 0.18 s buffer that a human's jump press
                // uses later in Update.
                jumpBufferedUntil = Time.time + .18f;
                aiJumpRequested = false;
            }
        }

        // Both modes own the transform for their whole duration and set their own animator values,
        // so the return skips the rest of Update.
        if (conveyorEdgeRelease)
        {
            UpdateConveyorEdgeRelease();
            return;
        }
        if (ventTransfer)
        {
            UpdateVentTransfer();
            return;
        }

        // Support carries run before the input move, using anchors captured after the previous
        // move.
        ProbeTidalTrailSupport();
        ApplyBalanceBaySupport();
        ApplyJungleRollSupport();
        ApplyDrawbridgeSupport();
        if (dir.sqrMagnitude > .1f && !IsDiving)
            transform.forward = Vector3.Slerp(transform.forward, dir, 0.2f);

        FactoryDrawbridge bridge = FactoryDrawbridge.Active;
        Vector3 bridgeWallNormal = Vector3.zero;
        // The steep-contact check is made before moving, so the velocity can be stopped from
        // pushing into the bridge face.
        bool bridgeWallContact = bridge != null && bridge.TryGetSteepContact(cc, out bridgeWallNormal);
        bridgeWallUngrounded = bridgeWallContact && !HasFixedGroundBelow(bridge);

        bool grounded = IsGrounded;
        UpdateDiveState(grounded);
        // A press that starts a dive is not buffered. A press that cannot start a dive buffers a
        // jump for 0.18 s, unless the runner is diving or has already dived during this airtime.
        if (jump && !TryStartDive(dir) && !IsDiving && !diveUsed) jumpBufferedUntil = Time.time + .18f;
        if (grounded)
        {
            // Holding the runner at -2 on ground keeps the controller in contact. Gravity is still
            // subtracted below, so at 0.02 s per frame the move uses -2.48.
            velocity.y = -2f;
            if (Time.time <= jumpBufferedUntil && !IsDiving)
            {
                jumpBufferedUntil = -1f;
                StartJump();
            }
        }
        velocity.y -= 24f * Time.deltaTime;

        // Surface velocity applies only to a grounded runner, so leaving a belt stops its pull at
        // once.
        Vector3 externalVelocity = grounded && Time.time <= surfaceVelocityUntil ? surfaceVelocity : Vector3.zero;
        Vector3 windMotion = Time.time <= windVelocityUntil ? windVelocity : Vector3.zero;
        Vector3 horizontalVelocity = DiveLocomotion(dir * (moveSpeed * JungleMoveMultiplier)) + knockback +
            externalVelocity + windMotion + BalanceBaySlideVelocity() + JungleSlideVelocity() + JungleCrowdDrift();
        // The drop steering replaces every other horizontal source while it lasts.
        if (TidalTrailDropping) horizontalVelocity = TidalTrailDropSteering(horizontalVelocity);
        if (bridgeWallContact)
        {
            // The part of the velocity pointing into the face is removed. Without fixed ground,
            // the runner is also pushed out at 3.5 and made to fall at no less than 3.5.
            float inward = Vector3.Dot(horizontalVelocity, bridgeWallNormal);
            if (inward < 0f) horizontalVelocity -= bridgeWallNormal * inward;
            if (bridgeWallUngrounded)
            {
                horizontalVelocity += bridgeWallNormal * 3.5f;
                if (velocity.y <= 0f) velocity.y = Mathf.Min(velocity.y, -3.5f);
            }
        }
        float previousStepOffset = cc.stepOffset;
        bool surfaceRecovery = bridgeWallContact || TidalTrailDropping;
        // A step offset of zero stops the controller from stepping up onto the bridge face or a
        // dropping tile's edge. The finally block restores it even if Move throws.
        if (surfaceRecovery) cc.stepOffset = 0f;
        Vector3 before = transform.position;
        try
        {
            // Gravity lives only in velocity.y, and horizontalVelocity is horizontal world velocity in units
            // per second. Both are scaled by deltaTime once, here, so every source added to horizontalVelocity
            // must be a velocity, never a per-frame offset.
            cc.Move((horizontalVelocity + Vector3.up * velocity.y) * Time.deltaTime);
        }
        finally { if (surfaceRecovery) cc.stepOffset = previousStepOffset; }
        ResolveTidalTrailContact();
        // The wall state is checked again from the new position, because IsGrounded reads it for
        // the rest of this frame.
        bridgeWallUngrounded = bridge != null && bridge.TryGetSteepContact(cc, out bridgeWallNormal) && !HasFixedGroundBelow(bridge);
        // Every support is captured after the move, so next frame's apply step measures only how
        // far the support moved.
        CaptureDrawbridgeSupport();
        CaptureBalanceBaySupport();
        CaptureJungleRollSupport();
        knockback = Vector3.MoveTowards(knockback, Vector3.zero, 28f * Time.deltaTime);
        if (activeObstacle != null)
        {
            Vector3 away = transform.position - activeObstacle.ClosestPoint(transform.position);
            away.y = 0f;
            // The obstacle is forgotten once the runner is more than radius + 0.35 away
            // horizontally (0.9 at radius 0.55), which lets the same collider hit again.
            if (away.sqrMagnitude > (cc.radius + .35f) * (cc.radius + .35f)) activeObstacle = null;
        }

        bool groundedNow = IsGrounded;
        float previousAirTime = airTime;
        airTime = groundedNow ? 0f : airTime + Time.deltaTime;
        UpdateDiveState(groundedNow);
        if (footstepFeedback == null) footstepFeedback = GetComponent<RunnerFootsteps>();
        if (footstepFeedback != null)
            footstepFeedback.RecordMotion(dir, transform.position - before, groundedNow && velocity.y <= 0f && inputAccepted && !IsDiving);

        if (animator != null)
        {
            animator.SetFloat("Speed", dir.magnitude, .1f, Time.deltaTime);
            animator.SetBool("Grounded", groundedNow);
            animator.SetFloat("VerticalSpeed", velocity.y);
            AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
            // After Celebrate has played 98% with movement off, the runner returns to Idle instead
            // of holding the last frame.
            if (!movementEnabled && !animator.IsInTransition(0) && state.IsName("Celebrate") && state.normalizedTime >= .98f)
            {
                animator.CrossFade("Idle", .14f, 0, 0f);
                if (animator.layerCount > 1) animator.Play("Upper Empty", 1, 0f);
                idleTimer = 0f; ScheduleIdleGesture();
            }
            // A landing plays only after more than 0.16 s in the air, so small bumps do not
            // trigger it.
            if (groundedNow && !wasGrounded && previousAirTime > .16f && !IsDiving && visualMotion != null) visualMotion.PlayLanding();
            if (dir.sqrMagnitude > .01f) ClearIdleTriggers();
            bool upperIdle = animator.layerCount < 2 ||
                (!animator.IsInTransition(1) && animator.GetCurrentAnimatorStateInfo(1).IsName("Upper Empty"));
            // Idle gestures and the dance play only when the runner stands still in Idle with the
            // upper layer empty. Any other state resets the idle timer.
            if (groundedNow && dir.sqrMagnitude < .01f && !animator.IsInTransition(0) &&
                animator.GetCurrentAnimatorStateInfo(0).IsName("Idle") && upperIdle)
            {
                idleTimer += Time.deltaTime;
                if (playerControlled && Input.GetKeyDown(KeyCode.G))
                {
                    ClearIdleTriggers();
                    if (animator.layerCount > 1) animator.Play("Upper Empty", 1, 0f);
                    animator.SetTrigger("Dance"); idleTimer = 0f; ScheduleIdleGesture();
                }
                else if (idleTimer >= nextIdleGesture) PlayIdleGesture();
            }
            else idleTimer = 0f;
        }
        wasGrounded = groundedNow;

        // Falling below -12 asks the TumbleRush object for a respawn.
        if (transform.position.y < -12f)
        {
            var game = FindFirstObjectByType<TumbleRush>();
            if (game != null) game.Respawn(this);
        }
    }

    /// <summary>
    /// Moves the runner by the leaf's movement of the pivot point captured last frame. Moves of 1.5
    /// units or more are skipped. The support is always cleared afterwards.
    /// </summary>
    private void ApplyDrawbridgeSupport()
    {
        if (bridgeSupport != null && bridgeSupport.isActiveAndEnabled && bridgeSupport.CanCarry && velocity.y <= 0f &&
            Time.deltaTime > 0f)
        {
            Vector3 displacement = bridgeSupport.Leaf.TransformPoint(bridgeLocalAnchor) - transform.position;
            if (displacement.sqrMagnitude < 2.25f) cc.Move(displacement);
        }
        bridgeSupport = null;
    }

    /// <summary>
    /// Fixed ground is any collider other than the bridge deck with an upward-facing hit, found
    /// within half the scaled height plus skin plus 0.1 below the capsule centre.
    /// </summary>
    private bool HasFixedGroundBelow(FactoryDrawbridge bridge)
    {
        Vector3 origin = transform.TransformPoint(cc.center);
        float distance = cc.height * Mathf.Abs(transform.lossyScale.y) * .5f + cc.skinWidth + .1f;
        RaycastHit below;
        return Physics.Raycast(origin, Vector3.down, out below, distance, ~0, QueryTriggerInteraction.Ignore) &&
            below.collider != bridge.DeckCollider && below.normal.y > .7f;
    }

    /// <summary>
    /// A bridge support is captured only from the active bridge while it can carry, the runner is
    /// grounded and falling or still, near the deck, and a ray from the pivot hits the deck
    /// collider.
    /// </summary>
    private void CaptureDrawbridgeSupport()
    {
        FactoryDrawbridge bridge = FactoryDrawbridge.Active;
        if (bridge == null || !bridge.CanCarry || !cc.isGrounded || velocity.y > 0f || !bridge.NearDeck(transform.position)) return;
        RaycastHit hit;
        if (!Physics.Raycast(transform.position, Vector3.down, out hit, cc.height * .5f + .22f, ~0, QueryTriggerInteraction.Ignore) ||
            hit.collider != bridge.DeckCollider) return;
        bridgeSupport = bridge;
        bridgeLocalAnchor = bridge.Leaf.InverseTransformPoint(transform.position);
    }

    private void StartJump()
    {
        // Arming on every jump is what makes a mid-air dive possible after this jump.
        ArmDive();
        velocity.y = 9f * JungleJumpMultiplier; RunnerJumpAudio.Play(this);
        ClearIdleTriggers();
        if (animator != null && animator.layerCount > 1) animator.Play("Upper Empty", 1, 0f);
    }

    /// <summary>
    /// The flight lasts at least 0.35 s and rises at least 0.6. It clears every other motion source
    /// so nothing adds to the scripted path.
    /// </summary>
    public void LaunchByVent(Vector3 destination, float duration, float arcHeight)
    {
        if (!movementEnabled || ventTransfer) return;
        ResetDive(); ventTransfer = true;
        ventStart = transform.position; ventDestination = destination; ventStartedAt = Time.time;
        ventDuration = Mathf.Max(.35f, duration); ventArcHeight = Mathf.Max(.6f, arcHeight);
        velocity = Vector3.zero; knockback = Vector3.zero; surfaceVelocity = Vector3.zero; surfaceVelocityUntil = -1f;
        windVelocity = Vector3.zero; windVelocityUntil = -1f;
        activeObstacle = null; jumpBufferedUntil = -1f; ClearIdleTriggers();
        if (animator != null && animator.layerCount > 1) animator.Play("Upper Empty", 1, 0f);
    }

    private void UpdateVentTransfer()
    {
        // The position is a straight lerp plus a sine arc, so at t = 0.5 the lift equals
        // ventArcHeight.
        float t = Mathf.Clamp01((Time.time - ventStartedAt) / ventDuration);
        Vector3 horizontal = Vector3.Lerp(ventStart, ventDestination, t);
        float lift = Mathf.Sin(t * Mathf.PI) * ventArcHeight;
        Vector3 next = horizontal + Vector3.up * lift;
        Vector3 travel = ventDestination - ventStart; travel.y = 0f;
        if (travel.sqrMagnitude > .01f)
            transform.forward = Vector3.Slerp(transform.forward, travel.normalized, .24f);
        cc.Move(next - transform.position);
        airTime += Time.deltaTime;
        wasGrounded = false;
        // This is the time derivative of that path: the average vertical speed plus the arc term.
        // At t = 0.5 the cosine is zero and only the straight-line part is left.
        float verticalVelocity = (ventDestination.y - ventStart.y) / ventDuration +
            Mathf.Cos(t * Mathf.PI) * Mathf.PI * ventArcHeight / ventDuration;
        if (animator != null)
        {
            animator.SetFloat("Speed", .55f, .08f, Time.deltaTime);
            animator.SetBool("Grounded", false);
            animator.SetFloat("VerticalSpeed", verticalVelocity);
        }
        if (t < 1f) return;

        // The controller is turned off around the direct position write, as Teleport does, so the
        // final snap to the destination is a placement rather than a swept move.
        cc.enabled = false;
        transform.position = ventDestination;
        cc.enabled = true;
        ventTransfer = false;
        velocity.y = -2f;
        knockback = Vector3.zero;
    }

    public void Celebrate()
    {
        if (animator != null)
        {
            ClearIdleTriggers();
            if (animator.layerCount > 1) animator.Play("Upper Empty", 1, 0f);
            // Resetting before setting keeps repeated calls from stacking queued triggers.
            animator.ResetTrigger("Celebrate"); animator.SetTrigger("Celebrate");
        }
    }

    public void Teleport(Vector3 position)
    {
        // All per-course support, dive, drop, bridge and conveyor state is reset first, so nothing
        // from the old position carries the runner after it moves.
        ResetDive(); ResetTidalTrailDrop(); ResetBalanceBaySupport(); ResetJungleRollSupport(); bridgeSupport = null; bridgeWallUngrounded = false;
        conveyorEdgeRelease = false; releasingConveyor = null;
        if (!cc.enabled) cc.enabled = true;

        cc.enabled = false;
        transform.position = position;
        velocity = Vector3.zero; knockback = Vector3.zero;
        surfaceVelocity = Vector3.zero; surfaceVelocityUntil = -1f;
        windVelocity = Vector3.zero; windVelocityUntil = -1f; windBurstReady = 0f;
        activeObstacle = null; obstacleHitReady = 0f; inputSuppressedUntil = -1f; jumpBufferedUntil = -1f;
        ventTransfer = false;
        cc.enabled = true;
        airTime = 0f; idleTimer = 0f; ScheduleIdleGesture();
        if (animator != null)
        {
            ClearIdleTriggers();
            animator.ResetTrigger("Celebrate"); animator.Play("Idle", 0, 0f);
            if (animator.layerCount > 1) animator.Play("Upper Empty", 1, 0f);
            // Updating the animator by zero time shows the Idle pose at once instead of on the
            // next frame.
            animator.Update(0f);
        }
    }

    private void BeginConveyorEdgeRelease(ConveyorBeltVisual belt, Vector3 attemptedMove)
    {
        if (conveyorEdgeRelease || belt == null) return;
        ResetDive();
        conveyorEdgeRelease = true;
        releasingConveyor = belt;
        conveyorReleaseStartedAt = Time.time;
        Vector3 outward = belt.LateralReleaseDirection(attemptedMove, transform.position);
        // The sideways release speed is at least 6.5 or 0.9 × moveSpeed, whichever is greater; at
        // moveSpeed 8 that is 7.2. The vertical part starts at a fall of at least 2.8.
        conveyorReleaseVelocity = outward * Mathf.Max(6.5f, moveSpeed * .9f);
        conveyorReleaseVelocity.y = Mathf.Min(velocity.y, -2.8f);
        velocity.y = conveyorReleaseVelocity.y;
        knockback = Vector3.zero;
        surfaceVelocity = Vector3.zero; surfaceVelocityUntil = -1f;
    }

    private void UpdateConveyorEdgeRelease()
    {
        // The belt has a raised rail; disabling the character collider for this brief
        // transit carries the runner over the visible collar without redirecting that
        // frame's wall normal into forward motion.
        if (cc.enabled) cc.enabled = false;
        // The runner falls under the same gravity of 24 used in Update and moves by writing the
        // transform directly, because the controller is off.
        conveyorReleaseVelocity.y -= 24f * Time.deltaTime;
        transform.position += conveyorReleaseVelocity * Time.deltaTime;
        airTime += Time.deltaTime;
        wasGrounded = false;
        if (animator != null)
        {
            animator.SetFloat("Speed", .45f, .08f, Time.deltaTime);
            animator.SetBool("Grounded", false);
            animator.SetFloat("VerticalSpeed", conveyorReleaseVelocity.y);
        }

        // The release ends once the runner is clear of the belt edge, or after 0.42 s in any case.
        // Its velocity is then handed back to Update.
        bool clearedRail = releasingConveyor == null ||
            releasingConveyor.IsClearOfLateralEdge(transform.position, cc.radius);
        if (!clearedRail && Time.time - conveyorReleaseStartedAt < .42f) return;

        cc.enabled = true;
        conveyorEdgeRelease = false; releasingConveyor = null;
        velocity = conveyorReleaseVelocity;
        if (transform.position.y < -12f)
        {
            var game = FindFirstObjectByType<TumbleRush>();
            if (game != null) game.Respawn(this);
        }
    }

    /// <summary>
    /// Runs during cc.Move for each contact. Crowd pushes and tidal queuing always run. A
    /// punch-gate head, a vent launch or a conveyor release each end the handling before any hazard
    /// check.
    /// </summary>
    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        ApplyJungleBodyContact(hit);
        QueueTidalTrailContact(hit);

        FactoryPunchGate punchGate = hit.collider.GetComponentInParent<FactoryPunchGate>();
        if (punchGate != null && hit.collider == punchGate.HeadCollider)
        {
            punchGate.TryHit(this);
            return;
        }

        AirVent vent = hit.collider.GetComponentInParent<AirVent>();
        if (vent != null && vent.TryLaunch(this)) return;

        ConveyorCollisionSurface conveyorSurface = hit.collider.GetComponent<ConveyorCollisionSurface>();
        ConveyorBeltVisual conveyor = conveyorSurface != null ? conveyorSurface.Owner
            : hit.collider.GetComponentInParent<ConveyorBeltVisual>();
        if (conveyor != null && conveyor.ShouldReleaseLaterally(transform.position, hit.moveDirection,
            cc.radius + cc.skinWidth))
        {
            BeginConveyorEdgeRelease(conveyor, hit.moveDirection);
            return;
        }

        FactoryLanePiston piston = hit.collider.GetComponentInParent<FactoryLanePiston>();
        bool pistonHazard = piston != null && piston.IsBlocking;
        // A piston counts as a hazard only while IsBlocking is true.
        bool hazard = hit.collider.GetComponentInParent<Spinner>() != null || hit.collider.GetComponentInParent<Mover>() != null ||
                      hit.collider.GetComponentInParent<FactorySwingHammer>() != null ||
                      hit.collider.GetComponentInParent<FactoryCrossSpinner>() != null ||
                      hit.collider.GetComponentInParent<FactoryBridgeRoller>() != null || pistonHazard;
        // The collider already being handled, or a hit within 0.24 s of the last one, is ignored.
        if (!hazard || hit.collider == activeObstacle || Time.time < obstacleHitReady) return;
        ResetDive();
        activeObstacle = hit.collider;
        obstacleHitReady = Time.time + .24f;
        if (pistonHazard)
        {
            // A piston pushes back along its parent's negative forward axis, or along negative
            // world forward when it has no parent.
            Vector3 pushDir = piston.transform.parent != null ? -piston.transform.parent.forward : -Vector3.forward;
            pushDir.y = 0f;
            knockback = pushDir.normalized * 9.5f;
            inputSuppressedUntil = Time.time + 0.22f;
            velocity.y = Mathf.Max(velocity.y, 3.2f);
            return;
        }
        // Use the contact normal when available so steep disc faces still slide the runner off.
        Vector3 push = hit.normal; push.y = 0f;
        // When the normal is vertical, the push points away from the collider's bounds centre. If
        // that is also too short, the runner is pushed backward from its own facing.
        if (push.sqrMagnitude < .01f) { push = transform.position - hit.collider.bounds.center; push.y = 0f; }
        if (push.sqrMagnitude < .01f) push = -transform.forward;
        knockback = push.normalized * 11f;
        velocity.y = Mathf.Max(velocity.y, 4.5f);
    }
}
