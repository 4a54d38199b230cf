/*
 * Runs launch pads on one shared rotation, plus a turbine that reacts to them. Every pad reads
 * absolute Time.time, so all pads agree on which lane is recharging. A pad launches a racer found
 * in its contact cylinder through the Player's LaunchByVent, and records the launch only if the
 * racer then reports a vent transfer. A pad cannot launch until Configure gives it a landing
 * target. The turbine polls each pad's LastLaunchAt every frame to speed its rotor up after a
 * launch and ease it back afterwards.
 */
using UnityEngine;

/// <summary>A rapid pad that throws a racer over one full lane to the
/// next pad landing. Its colliders use the authored visible meshes.</summary>
[DisallowMultipleComponent]
public sealed class FactoryLaunchPad : MonoBehaviour
{
    public const float RechargeSeconds = 1.8f;
    /// <summary>
    /// Three lanes take turns recharging, 1.8 s each, in a 5.4 s cycle.
    /// </summary>
    public const float CycleSeconds = RechargeSeconds * 3f;
    public const float ClosingWarningSeconds = 0.4f;
    public const float ContactRadius = 1.25f;
    public const float FlightSeconds = 1.3f;
    public const float ArcHeight = 4.6f;

    [SerializeField] private int laneIndex;
    [SerializeField] private Transform landingTarget;
    [SerializeField] private Material signal;
    [SerializeField] private float approachStartZ;

    public int LaneIndex => laneIndex;
    public Transform LandingTarget => landingTarget;
    public Material StatusMaterial => signal;
    public float ApproachStartZ => approachStartZ;
    public int LaunchCount { get; private set; }
    public float LastLaunchAt { get; private set; } = -100f;

    public static int RechargingLane(float clock)
    {
        // For example, clock 7.0 folds to 1.6 and gives lane 0, while clock 9.0 folds to 3.6 and
        // gives lane 2.
        return Mathf.FloorToInt(Mathf.Repeat(clock, CycleSeconds) / RechargeSeconds);
    }

    public bool IsReady(float clock)
    {
        return RechargingLane(clock) != laneIndex;
    }

    public bool IsClosingSoon(float clock)
    {
        // True only in the last 0.4 s before this pad's own recharge turn.
        return IsReady(clock) && !IsReady(clock + ClosingWarningSeconds);
    }

    public bool Ready => IsReady(Time.time);

    void OnEnable()
    {
        // Includes inactive children. Any collider lacking a mesh or an enabled renderer is
        // switched off, and the rest become solid colliders matching what is drawn.
        MeshCollider[] colliders = GetComponentsInChildren<MeshCollider>(true);
        foreach (MeshCollider collider in colliders)
        {
            MeshFilter filter = collider.GetComponent<MeshFilter>();
            MeshRenderer visual = collider.GetComponent<MeshRenderer>();
            if (!filter || !filter.sharedMesh || !visual || !visual.enabled)
            {
                collider.enabled = false;
                continue;
            }
            collider.isTrigger = false;
            collider.convex = false;
            collider.sharedMesh = filter.sharedMesh;
            collider.enabled = true;
        }
    }

    public void Configure(int lane, Transform destination, Material statusMaterial, float approachZ)
    {
        // Clamping keeps every pad inside the rotation, so each pad is out of service for 1.8 s of
        // every 5.4 s.
        laneIndex = Mathf.Clamp(lane, 0, 2);
        landingTarget = destination;
        signal = statusMaterial;
        approachStartZ = approachZ;
    }

    public Vector3 DestinationFor(Player racer)
    {
        CharacterController controller = racer ? racer.GetComponent<CharacterController>() : null;
        // Measures from the racer's origin down to the capsule bottom, in world scale. For
        // example, height 2 with centre y 1 gives 0, so the origin lands 0.06 m above the target;
        // without a controller, 1 m is assumed.
        float clearance = controller ? (controller.height * 0.5f - controller.center.y) * Mathf.Abs(racer.transform.lossyScale.y) : 1f;
        return landingTarget.position + Vector3.up * (clearance + 0.06f);
    }

    public bool CanContact(Player racer)
    {
        // Rejecting a racer already in a vent transfer stops repeated stay events from relaunching
        // it mid-flight.
        if (!racer || !landingTarget || !racer.MovementEnabled || racer.InVentTransfer || racer.QualifiedPlace > 0) return false;
        Vector3 local = transform.InverseTransformPoint(racer.transform.position);
        // Checks an upright cylinder in pad space: horizontal distance up to 1.25 and height from
        // 0.75 to 2.8 above the pad origin.
        return local.x * local.x + local.z * local.z <= ContactRadius * ContactRadius && local.y >= 0.75f && local.y <= 2.8f;
    }

    public bool TryLaunch(Player racer)
    {
        if (Time.timeScale <= 0f || !Ready || !CanContact(racer)) return false;
        racer.LaunchByVent(DestinationFor(racer), FlightSeconds, ArcHeight);
        // A launch counts only if the racer actually entered the transfer; otherwise nothing is
        // recorded.
        if (!racer.InVentTransfer) return false;
        LaunchCount++;
        LastLaunchAt = Time.time;
        return true;
    }

    void OnTriggerEnter(Collider other)
    {
        TryContact(other);
    }

    void OnTriggerStay(Collider other)
    {
        // Stay events let a racer waiting on a recharging pad launch as soon as the pad becomes
        // ready.
        TryContact(other);
    }

    void TryContact(Collider other)
    {
        Player racer = other.GetComponentInParent<Player>();
        if (racer) TryLaunch(racer);
    }

    void Update()
    {
        if (!signal) return;
        // The signal is orange with alpha pulsing from 0.45 to 0.75 while recharging, flickers
        // quickly from 0.62 to 0.97 during the closing warning, and is steady green otherwise.
        if (!Ready) signal.color = new Color(1f, 0.48f, 0.045f, 0.6f + 0.15f * Mathf.Sin(Time.time * 7f));
        else if (IsClosingSoon(Time.time)) signal.color = new Color(1f, 0.97f, 0.82f, 0.62f + 0.35f * Mathf.Abs(Mathf.Sin(Time.time * 17f)));
        else signal.color = new Color(0.12f, 1f, 0.65f, 0.95f);
    }

    void OnDestroy()
    {
        // Destroys the status material passed to Configure along with the pad.
        if (signal) Object.Destroy(signal);
    }
}

/// <summary>Overhead blade whose surge follows whether a pad launched recently.</summary>
[DisallowMultipleComponent]
public sealed class FactoryLaunchTurbine : MonoBehaviour
{
    [SerializeField] private Transform rotor;
    [SerializeField] private FactoryLaunchPad[] pads;
    /// <summary>
    /// Holds the rotation captured by Configure; the spin is applied on top of it.
    /// </summary>
    [SerializeField] private Quaternion rest = Quaternion.identity;
    private float angle;
    private float speed;

    public Transform Rotor => rotor;

    public void Configure(Transform blades, FactoryLaunchPad[] launchPads)
    {
        rotor = blades;
        rest = rotor ? rotor.localRotation : Quaternion.identity;
        pads = launchPads;
    }

    void Update()
    {
        bool surge = false;
        if (pads != null)
        {
            foreach (FactoryLaunchPad pad in pads)
            {
                // A launch within the last 0.75 s triggers a surge; LastLaunchAt starts at -100,
                // so there is none at first.
                if (pad && Time.time - pad.LastLaunchAt < 0.75f) { surge = true; break; }
            }
        }
        // Eases at 1800°/s² toward 1050°/s during a surge or 430°/s otherwise, so going from 430
        // to 1050 takes about 0.34 s.
        speed = Mathf.MoveTowards(speed, surge ? 1050f : 430f, 1800f * Time.deltaTime);
        // Wrapping at 360 keeps the angle from growing without bound.
        angle = Mathf.Repeat(angle + speed * Time.deltaTime, 360f);
        if (rotor) rotor.localRotation = rest * Quaternion.AngleAxis(angle, Vector3.forward);
    }
}
