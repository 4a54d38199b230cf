using UnityEngine;

/// <summary>
/// One of the two reactor crosswind lanes on the Reactor Landing. Like FactorySideWindZone, each
/// cycle opens with a blinking warning while the fan spools up, then a gust pushes runners inside
/// the trigger along the configured direction, then the lane is calm. The two lanes are built with
/// phases 0 and 2.6, half of the 5.2 s cycle, so their gusts alternate.
/// </summary>
[DisallowMultipleComponent]
public sealed class FactoryReactorFanZone : MonoBehaviour
{
    [SerializeField] private Vector3 direction = Vector3.right;
    [SerializeField] private float strength = 5.2f;
    [SerializeField] private float cycleDuration = 5.2f;
    [SerializeField] private float warningDuration = 0.7f;
    [SerializeField] private float gustDuration = 1.3f;
    /// <summary>
    /// The first part of each gust hits as a blast; afterwards the push is steady.
    /// </summary>
    [SerializeField] private float blastDuration = 0.25f;
    [SerializeField] private float phaseOffset;
    [SerializeField] private Color accent = Color.cyan;
    [SerializeField] private Material signalMaterial;
    [SerializeField] private Transform rotor;
    private float rotorSpeed;
    private float rotorDirection = 1f;

    public Transform Rotor { get { return rotor; } }

    public void Configure(Vector3 worldPush, float phase, Transform insideFan, Material signal)
    {
        worldPush.y = 0f;
        // Only the direction is taken; a near-vertical or zero input falls back to +X.
        direction = worldPush.sqrMagnitude > 0.001f ? worldPush.normalized : Vector3.right;
        phaseOffset = phase;
        rotor = insideFan;
        signalMaterial = signal;
        // The lane's own field colour is the resting accent of its lights.
        if (signalMaterial) accent = signalMaterial.color;
        // The rotor spins opposite ways for wind blowing towards +X or -X.
        rotorDirection = direction.x >= 0f ? 1f : -1f;
        UpdateSignal();
    }

    private void Update()
    {
        UpdateRotor();
        UpdateSignal();
    }

    private void OnTriggerStay(Collider other)
    {
        float clock = Time.time;
        if (!IsGusting(clock)) return;
        Player player = other.GetComponent<Player>();
        if (!player) player = other.GetComponentInParent<Player>();
        if (!player) return;
        player.ApplyWindVelocity(direction * strength);
        // Runners caught at the front of the gust are thrown once; the burst's own cooldown keeps
        // it to one per gust.
        float time = Mathf.Repeat(clock + phaseOffset, cycleDuration);
        if (time < warningDuration + blastDuration) player.ApplyWindBurst(direction, 7.5f, 3.2f);
    }

    private bool IsGusting(float clock)
    {
        float time = Mathf.Repeat(clock + phaseOffset, cycleDuration);
        return time >= warningDuration && time < warningDuration + gustDuration;
    }

    private void UpdateRotor()
    {
        if (!rotor) return;
        float time = Mathf.Repeat(Time.time + phaseOffset, cycleDuration);
        // The reactor idles slowly between gusts, so its fan is always seen turning.
        float target = 60f;
        if (time < warningDuration)
        {
            // Spool up as a warning cue, staying below the full gust speed.
            target = Mathf.Lerp(60f, 1450f * 0.46f, time / Mathf.Max(0.01f, warningDuration));
        }
        else if (time < warningDuration + gustDuration)
        {
            target = 1450f;
        }
        // The fan slows faster than it spools up.
        float responseRate = target > rotorSpeed ? 1250f : 1550f;
        rotorSpeed = Mathf.MoveTowards(rotorSpeed, target, responseRate * Time.deltaTime);
        if (rotorSpeed > 0.01f) rotor.Rotate(0f, 0f, rotorDirection * rotorSpeed * Time.deltaTime, Space.Self);
    }

    private void UpdateSignal()
    {
        if (!signalMaterial) return;
        float t = Mathf.Repeat(Time.time + phaseOffset, cycleDuration);
        Color warning = new Color(1f, 0.62f, 0.05f, 0.9f);
        Color signal = accent;
        if (t < warningDuration)
        {
            // Blink during the warning phase.
            float blink = 0.45f + 0.55f * Mathf.Abs(Mathf.Sin(t * Mathf.PI * 6f));
            signal = Color.Lerp(accent, warning, blink);
        }
        else if (t < warningDuration + gustDuration)
        {
            // The gust shows as a bright, pulsing field in the lane's own colour.
            Color gust = new Color(accent.r, accent.g, accent.b, 0.85f);
            float pulse = 0.10f + 0.15f * Mathf.Abs(Mathf.Sin(t * Mathf.PI * 8f));
            signal = Color.Lerp(gust, Color.white, pulse);
        }
        signalMaterial.color = signal;
    }

    private void OnDestroy()
    {
        // The signal material is destroyed with the zone, so it must not be a shared asset.
        if (signalMaterial) Destroy(signalMaterial);
    }
}
