using UnityEngine;

/// <summary>
/// One row of the Pipework Factory punch gauntlet. A fist rests at the housing side of the deck,
/// warns, strikes across the full deck width, holds and retracts, on a cycle offset by the row's
/// phase. The fist is moved through its kinematic Rigidbody, the telescopic shaft stretches from
/// the collar to the back of the fist, and the row's hazard material shows each stage.
/// </summary>
[DisallowMultipleComponent]
public sealed class FactoryPunchGate : MonoBehaviour
{
    /// <summary>
    /// The fist fits inside the 1.7 × 1.7 pressure collar it comes out of; at row height 1.35 it
    /// spans 0.6 to 2.1 above the deck, so a standing or jumping runner cannot pass under or over.
    /// </summary>
    public static readonly Vector3 HeadSize = new Vector3(1.3f, 1.5f, 1.5f);

    // One strike cycle, in seconds from the start of the clear window:
    // rest, warning (fist still home, lights blinking), strike, hold, retract.
    // The lane is clear from 0 until StrikeAt, 1.5 s, which fits a rookie's crossing window
    // (4.1 m / 5.9 m/s + 0.3 s margin ≈ 1.0 s) with about half a second to spare. The cycle is
    // longer than the largest row phase (1.95 s), so the four phase offsets stay distinct.
    private const float CycleSeconds = 2.6f;
    private const float WarningSeconds = 0.55f;
    private const float StrikeSeconds = 0.3f;
    private const float HoldSeconds = 0.2f;
    private const float RetractSeconds = 0.6f;
    private const float StrikeAt = CycleSeconds - RetractSeconds - HoldSeconds - StrikeSeconds;
    private const float WarningAt = StrikeAt - WarningSeconds;
    private const float HoldAt = StrikeAt + StrikeSeconds;
    private const float RetractAt = HoldAt + HoldSeconds;
    // The collar's front face sits 0.245 beyond the fist's travel limit (deck edge + 1.45 housing
    // offset - 1.43 collar offset - half its 0.35 thickness, with the limit 0.4 inside the edge).
    private const float ShaftRootOutside = 0.245f;
    private const float ShaftMinLength = 0.05f;
    private const float PunchSpeed = 15f;
    private const float PunchLift = 4.2f;

    [SerializeField] private float strikeDirection = 1f;
    [SerializeField] private float travelLimit = 8.6f;
    [SerializeField] private float phaseOffset;
    [SerializeField] private Transform head;
    [SerializeField] private Transform shaft;
    [SerializeField] private BoxCollider headCollider;
    [SerializeField] private Material hazardMaterial;
    [SerializeField] private Vector3 headRestLocal;
    [SerializeField] private float shaftThickness = 0.34f;
    [SerializeField] private bool configured;
    private Rigidbody body;
    private float lastExtension;

    public Collider HeadCollider { get { return headCollider; } }

    public void Configure(int row, float direction, float deckHalfX, float phaseSeconds,
        Transform fist, Transform telescopicShaft, Material hazard)
    {
        // The row number is not needed by the motion: phaseSeconds already sets the row's timing.
        // Only the sign matters: +1 strikes toward the row's +X, -1 toward -X.
        strikeDirection = direction >= 0f ? 1f : -1f;
        // The travel limit never falls inside the fist itself, so a narrow deck still has a stroke.
        travelLimit = Mathf.Max(HeadSize.x * 0.5f + 0.05f, deckHalfX);
        phaseOffset = phaseSeconds;
        head = fist;
        shaft = telescopicShaft;
        hazardMaterial = hazard;
        headCollider = head ? head.GetComponent<BoxCollider>() : null;
        body = head ? head.GetComponent<Rigidbody>() : null;
        // The fist keeps the height and depth it was built at; only its X is driven.
        headRestLocal = head ? head.localPosition : Vector3.up * 1.35f;
        if (shaft)
        {
            shaftThickness = shaft.localScale.x;
            // The shaft is stretched by scale every step, so it stays visual: only the fist, moved
            // through its body, touches runners. A solid shaft would grow through runners the
            // fist has just punched.
            Collider shaftCollider = shaft.GetComponent<Collider>();
            if (shaftCollider) shaftCollider.enabled = false;
        }
        configured = true;
        // The pose is applied at once, so the fist never shows its build pose in mid-deck.
        float extension = Extension(Time.fixedTime);
        lastExtension = extension;
        Apply(extension, true);
        UpdateSignal(Time.time);
    }

    /// <summary>
    /// True when the row stays clear for the whole window from clock to clock + seconds: the fist
    /// is home (resting or only warning) until the window ends.
    /// </summary>
    public bool CanCross(float clock, float seconds)
    {
        if (!configured) return true;
        seconds = Mathf.Max(0f, seconds);
        return CycleTime(clock) + seconds <= StrikeAt;
    }

    /// <summary>
    /// Punches the racer when the fist is striking or held out; a fist at home or retracting only
    /// blocks. Called from the racer's own controller contact with HeadCollider.
    /// </summary>
    public bool TryHit(Player racer)
    {
        if (!configured || !racer || !IsStriking(Time.time)) return false;
        return racer.ApplyPunchImpact(StrikeWorldDirection(), PunchSpeed, PunchLift);
    }

    public bool IsAnimatedTransform(Transform candidate)
    {
        if (!candidate) return false;
        return (head && candidate.IsChildOf(head)) || (shaft && candidate.IsChildOf(shaft));
    }

    private void OnEnable()
    {
        body = head ? head.GetComponent<Rigidbody>() : null;
    }

    private void FixedUpdate()
    {
        if (!configured || !head) return;
        float extension = Extension(Time.fixedTime);
        // A fist driving forward also punches runners standing in its path, since a still runner
        // never moves into it to report the contact itself.
        if (extension > lastExtension) HitRunnersInSweep(lastExtension, extension);
        lastExtension = extension;
        Apply(extension, false);
    }

    private void Update()
    {
        if (!configured) return;
        UpdateSignal(Time.time);
    }

    private float CycleTime(float clock)
    {
        return Mathf.Repeat(clock + phaseOffset, CycleSeconds);
    }

    /// <summary>
    /// 0 is home at the housing side, 1 is fully struck across the deck.
    /// </summary>
    private float Extension(float clock)
    {
        float t = CycleTime(clock);
        if (t < StrikeAt) return 0f;
        if (t < HoldAt)
        {
            // The strike runs at one steady speed, 15.9 m in 0.3 s on the 18 m deck (under 0.9 m a
            // step), so a runner in its path is driven ahead of the fist and never passed through.
            return (t - StrikeAt) / StrikeSeconds;
        }
        if (t < RetractAt) return 1f;
        return 1f - Mathf.SmoothStep(0f, 1f, (t - RetractAt) / RetractSeconds);
    }

    private bool IsStriking(float clock)
    {
        float t = CycleTime(clock);
        return t >= StrikeAt && t < RetractAt;
    }

    private float HeadLocalX(float extension)
    {
        // The fist's faces stay within the travel limit on both sides of the deck.
        float reach = travelLimit - HeadSize.x * 0.5f;
        return Mathf.Lerp(-reach, reach, extension) * strikeDirection;
    }

    private Vector3 StrikeWorldDirection()
    {
        Vector3 world = transform.TransformDirection(Vector3.right * strikeDirection);
        world.y = 0f;
        return world.sqrMagnitude > 0.001f ? world.normalized : Vector3.right * strikeDirection;
    }

    private void Apply(float extension, bool immediate)
    {
        Vector3 local = headRestLocal;
        local.x = HeadLocalX(extension);
        Transform parent = head.parent;
        if (!immediate && body && body.isKinematic)
            body.MovePosition(parent ? parent.TransformPoint(local) : local);
        else head.localPosition = local;
        UpdateShaft(local);
    }

    private void UpdateShaft(Vector3 headLocal)
    {
        if (!shaft) return;
        // The shaft runs from the collar face to the back of the fist, in the fist's parent space.
        float root = -strikeDirection * (travelLimit + ShaftRootOutside);
        float back = headLocal.x - strikeDirection * HeadSize.x * 0.5f;
        float length = Mathf.Max(ShaftMinLength, Mathf.Abs(back - root));
        Transform parent = head.parent;
        Vector3 centre = new Vector3((root + back) * 0.5f, headLocal.y, headLocal.z);
        shaft.position = parent ? parent.TransformPoint(centre) : centre;
        // The cylinder lies along X (built turned 90° about Z); its mesh height is stretched to the
        // gap, whatever the primitive's native height is.
        shaft.localScale = new Vector3(shaftThickness, length / ShaftMeshHeight(), shaftThickness);
    }

    private float ShaftMeshHeight()
    {
        MeshFilter filter = shaft.GetComponent<MeshFilter>();
        float height = filter && filter.sharedMesh ? filter.sharedMesh.bounds.size.y : 2f;
        return height > 0.0001f ? height : 2f;
    }

    private void HitRunnersInSweep(float fromExtension, float toExtension)
    {
        Transform parent = head.parent ? head.parent : transform;
        float fromX = HeadLocalX(fromExtension);
        float toX = HeadLocalX(toExtension);
        // The swept box covers the fist from where it was to where it is going this step.
        Vector3 sweptCentre = new Vector3((fromX + toX) * 0.5f, headRestLocal.y, headRestLocal.z);
        Vector3 sweptHalf = new Vector3(Mathf.Abs(toX - fromX) * 0.5f + HeadSize.x * 0.5f,
            HeadSize.y * 0.5f, HeadSize.z * 0.5f);
        Vector3 worldCentre = parent.TransformPoint(sweptCentre);
        float searchRadius = sweptHalf.magnitude + 1.5f;
        Collider[] nearby = Physics.OverlapSphere(worldCentre, searchRadius, ~0, QueryTriggerInteraction.Ignore);
        foreach (Collider candidate in nearby)
        {
            if (!candidate || candidate == headCollider) continue;
            Player racer = candidate.GetComponentInParent<Player>();
            if (!racer) continue;
            CharacterController controller = racer.GetComponent<CharacterController>();
            float radius = controller ? controller.radius : 0.55f;
            float halfHeight = controller ? controller.height * 0.5f : 1f;
            Vector3 centre = controller
                ? racer.transform.TransformPoint(controller.center)
                : racer.transform.position;
            Vector3 local = parent.InverseTransformPoint(centre) - sweptCentre;
            // Capsule against the swept box, each axis widened by the capsule's extent.
            if (Mathf.Abs(local.x) > sweptHalf.x + radius) continue;
            if (Mathf.Abs(local.z) > sweptHalf.z + radius) continue;
            if (Mathf.Abs(local.y) > sweptHalf.y + halfHeight) continue;
            racer.ApplyPunchImpact(StrikeWorldDirection(), PunchSpeed, PunchLift);
        }
    }

    private void UpdateSignal(float clock)
    {
        if (!hazardMaterial) return;
        float t = CycleTime(clock);
        Color safe = new Color(0.13f, 1f, 0.63f, 0.86f);
        Color warning = new Color(1f, 0.78f, 0.08f, 0.92f);
        Color strike = new Color(1f, 0.06f, 0.04f, 0.95f);
        Color signal = safe;
        if (t >= WarningAt && t < StrikeAt)
        {
            // Blink faster as the strike nears.
            float blink = Mathf.Abs(Mathf.Sin((t - WarningAt) * Mathf.PI * (5f + 5f * (t - WarningAt) / WarningSeconds)));
            signal = Color.Lerp(Color.Lerp(safe, warning, 0.55f), warning, blink);
        }
        else if (t >= StrikeAt && t < RetractAt) signal = strike;
        else if (t >= RetractAt)
        {
            // The lights fade back to safe as the fist comes home.
            signal = Color.Lerp(strike, safe, (t - RetractAt) / RetractSeconds);
        }
        hazardMaterial.color = signal;
    }

    private void OnDestroy()
    {
        // The hazard material is made for this row alone, so it goes with the row.
        if (hazardMaterial) Destroy(hazardMaterial);
    }
}
