/*
 * A trigger volume that pushes players sideways in timed gusts, and drives a fan rotor and a
 * signal material color to warn of them. Each cycle of cycleDuration seconds, shifted by
 * phaseOffset, opens with a warning window, then a gust window, then rest. A gust tier from 0 to 2
 * changes from cycle to cycle and scales the push strength, fan speed and signal color. Configure
 * flattens the direction to horizontal and picks the rotor spin sign from it.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class FactorySideWindZone : MonoBehaviour
{
    [SerializeField] private Vector3 direction = Vector3.right;
    [SerializeField] private float strength = 4.8f;
    [SerializeField] private float cycleDuration = 4.6f;
    [SerializeField] private float warningDuration = 0.65f;
    [SerializeField] private float gustDuration = 1.05f;
    [SerializeField] private float phaseOffset;
    [SerializeField] private Color accent = Color.cyan;
    [SerializeField] private Material signalMaterial;
    [SerializeField] private Transform fanRotor;
    private float rotorSpeed;

    public bool HasAnimatedFan { get { return fanRotor != null; } }

    public void Configure(
        Vector3 worldDirection, float windStrength, float phase,
        Material signal, Color signalAccent, Transform rotor)
    {
        worldDirection.y = 0f;
        // A vertical or near-zero direction falls back to +X.
        direction = worldDirection.sqrMagnitude > 0.001f
            ? worldDirection.normalized
            : Vector3.right;
        strength = Mathf.Max(0f, windStrength);
        phaseOffset = phase;
        signalMaterial = signal;
        accent = signalAccent;
        fanRotor = rotor;
        // The fan turns one way for a positive X component and the other way for a negative one.
        rotorDirection = direction.x >= 0f ? 1f : -1f;
        UpdateSignal();
    }

    private void Update()
    {
        UpdateFanRotor();
        UpdateSignal();
    }

    private void OnTriggerStay(Collider other)
    {
        // Push any player inside the volume while a gust is active.
        float clock = Time.time;
        if (!IsGusting(clock)) return;
        Player player = other.GetComponent<Player>();
        // The collider may sit on a child of the Player.
        if (!player) player = other.GetComponentInParent<Player>();
        if (!player) return;
        int tier = GustTier(clock);
        // With strength 4.8, tiers 0, 1 and 2 push at 4.8, 8.4 and 12.48.
        float wind = tier == 2 ? strength * 2.6f
            : (tier == 1 ? strength * 1.75f : strength);
        player.ApplyWindVelocity(direction * wind);
        if (tier == 2) player.ApplyWindBurst(direction, 8.5f, 3.8f);
    }

    private bool IsGusting(float clock)
    {
        float time = Mathf.Repeat(clock + phaseOffset, cycleDuration);
        // With the defaults, the gust runs from 0.65 s to 1.7 s into each 4.6 s cycle.
        return time >= warningDuration && time < warningDuration + gustDuration;
    }

    private void UpdateFanRotor()
    {
        if (!fanRotor) return;
        float time = Mathf.Repeat(Time.time + phaseOffset, cycleDuration);
        int tier = GustTier(Time.time);
        float fullSpeed = tier == 2 ? 1650f : (tier == 1 ? 1280f : 920f);
        float target = 0f;
        // Outside the warning and gust windows the target stays 0, so the fan winds down during
        // rest.
        if (time < warningDuration)
        {
            // Spool up as a warning cue, staying below the full gust speed.
            target = Mathf.Lerp(70f, fullSpeed * 0.46f, time / Mathf.Max(0.01f, warningDuration));
        }
        else if (time < warningDuration + gustDuration)
        {
            target = fullSpeed;
        }
        // The fan slows down faster than it speeds up.
        float responseRate = target > rotorSpeed ? 1250f : 1550f;
        rotorSpeed = Mathf.MoveTowards(rotorSpeed, target, responseRate * Time.deltaTime);
        if (rotorSpeed > 0.01f) fanRotor.Rotate(0f, 0f, rotorDirection * rotorSpeed * Time.deltaTime, Space.Self);
    }

    private int GustTier(float clock)
    {
        // Each cycle index adds 2 modulo 3, giving tiers 0, 2, 1, 0 and so on; an offset above a
        // quarter cycle shifts the sequence back by one.
        int raw = (Mathf.FloorToInt((clock + phaseOffset) / cycleDuration) * 2
            + (phaseOffset > cycleDuration * 0.25f ? -1 : 0)) % 3;
        // C# remainder keeps a negative sign, so -1 from the shift wraps to 2.
        return raw >= 0 ? raw : raw + 3;
    }

    private int DisplayTier(float clock)
    {
        float t = Mathf.Repeat(clock + phaseOffset, cycleDuration);
        int gusting = GustTier(clock);
        // Show only the next gust to avoid a three-color ceiling strobe.
        bool afterGust = t >= warningDuration + gustDuration;
        // After the gust, (tier + 2) % 3 equals the tier of the next cycle, so the light already
        // shows the coming gust.
        return afterGust ? (gusting + 2) % 3 : gusting;
    }

    private static Color TierColor(int tier)
    {
        // One signal color per gust intensity tier.
        if (tier == 1) return new Color(1f, 0.035f, 0.55f, 0.90f);
        if (tier == 2) return new Color(1f, 0.025f, 0.025f, 0.95f);
        return new Color(0.95f, 0.98f, 1f, 0.88f);
    }

    private void UpdateSignal()
    {
        if (!signalMaterial) return;
        float t = Mathf.Repeat(Time.time + phaseOffset, cycleDuration);
        // The rest color is a dark translucent blue tinted 12% toward the accent.
        Color rest = Color.Lerp(new Color(0.035f, 0.045f, 0.09f, 0.42f), accent, 0.12f);
        Color warning = TierColor(DisplayTier(Time.time));
        Color signal = Color.Lerp(rest, warning, 0.38f);
        if (t < warningDuration)
        {
            // Blink during the warning phase.
            float blink = 0.45f + 0.55f * Mathf.Abs(Mathf.Sin(t * Mathf.PI * 6f));
            // The absolute sine at 6π per second peaks six times a second, so blink swings between
            // 0.45 and 1.
            signal = Color.Lerp(signal, warning, blink);
        }
        else if (t < warningDuration + gustDuration)
        {
            float pulse = 0.10f + 0.12f * Mathf.Abs(Mathf.Sin(t * Mathf.PI * 8f));
            // During the gust the tier color is mixed with 10% to 22% white.
            signal = Color.Lerp(warning, Color.white, pulse);
        }
        signalMaterial.color = signal;
    }

    private void OnDestroy()
    {
        // The material given to Configure is destroyed together with this component.
        if (signalMaterial) Destroy(signalMaterial);
    }
    /// <summary>
    /// Stays +1 until Configure sets it from the direction.
    /// </summary>
    private float rotorDirection = 1f;
}
