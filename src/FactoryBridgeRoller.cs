/*
 * Moves a roller back and forth along world Z between two bounds at a set speed, and turns a
 * visual rotor by the angle a wheel of rollerRadius would roll over that distance. Configure sets
 * the range, speed, phase and tier, resets the rotor pose and places the roller at once. After
 * that, FixedUpdate recomputes the position from the fixed clock on each physics step. X and Y are
 * taken from the position captured at Configure or OnEnable and stay fixed, and a kinematic
 * Rigidbody is moved through physics instead of the transform.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class FactoryBridgeRoller : MonoBehaviour
{
    [SerializeField] private Transform rotor;
    [SerializeField] private Quaternion restRotation = Quaternion.identity;
    [SerializeField] private float travelSpeed = 2.4f;
    [SerializeField] private float travelStartZ = 106.05f;
    [SerializeField] private float travelEndZ = 127.95f;
    [SerializeField] private float travelPhase;
    [SerializeField] private float rollerRadius = 0.56f;
    [SerializeField] private float angle;
    [SerializeField] private float lastZ;
    [SerializeField] private int speedTier;
    [SerializeField] private int configurationVersion;
    private Rigidbody body;
    private Vector3 lanePosition;
    private bool hasLastPosition;

    public bool ReadyForRace
    {
        get
        {
            // True only once Configure has stamped version 3, the rotor has exactly this name, a
            // CapsuleCollider is present and the range has positive length.
            return configurationVersion >= 3 && rotor && rotor.name == "Authored Bridge Roller Rotor"
                && GetComponent<CapsuleCollider>() && travelEndZ > travelStartZ;
        }
    }

    public void Configure(Transform visualRotor, float metresPerSecond, float phase, float startZ, float endZ, int tier)
    {
        rotor = visualRotor;
        travelSpeed = Mathf.Max(0.1f, metresPerSecond);
        // Phase wraps into [0, 2), which is one full out-and-back cycle in ApplyTravel.
        travelPhase = Mathf.Repeat(phase, 2f);
        // Swapped bounds are reordered so that start is never above end.
        travelStartZ = Mathf.Min(startZ, endZ);
        travelEndZ = Mathf.Max(startZ, endZ);
        speedTier = Mathf.Clamp(tier, 0, 2); // slow, medium, fast
        configurationVersion = 3;
        rollerRadius = 0.56f;
        body = GetComponent<Rigidbody>();
        lanePosition = transform.position;
        // Cleared so the next ApplyTravel only records lastZ, and the jump to the configured
        // position adds no spin.
        hasLastPosition = false;
        if (rotor)
        {
            rotor.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            rotor.localScale = Vector3.one;
            restRotation = Quaternion.identity;
        }
        ApplyTravel(Time.fixedTime, true);
    }

    private void OnEnable()
    {
        body = GetComponent<Rigidbody>();
        lanePosition = transform.position;
        hasLastPosition = false;
    }

    private void FixedUpdate()
    {
        // Does nothing until Configure has run and a rotor exists.
        if (configurationVersion < 3 || !rotor) return;
        ApplyTravel(Time.fixedTime, false);
    }

    private void ApplyTravel(float clock, bool immediate)
    {
        // The travel length, floored at 0.01 to avoid dividing by zero.
        float travelLength = Mathf.Max(0.01f, travelEndZ - travelStartZ);
        // Cycle runs from 0 to 2 per round trip; with the default 21.9 m range at 2.4 m/s, one leg
        // takes about 9.1 s and a round trip about 18.25 s.
        float cycle = Mathf.Repeat(clock * travelSpeed / travelLength + travelPhase, 2f);
        // Triangle wave: cycle 0 gives 0, 1 gives 1 and 2 gives 0 again, so 1.5 gives 0.5, the
        // midpoint on the way back.
        float distance = 1f - Mathf.Abs(cycle - 1f);
        Vector3 next = new Vector3(lanePosition.x, lanePosition.y, Mathf.Lerp(travelStartZ, travelEndZ, distance));
        if (hasLastPosition)
        {
            float displacement = next.z - lastZ;
            // Roll angle is distance over radius, in degrees; 0.1 m with radius 0.56 turns about
            // 10.2 degrees, and moving toward +Z lowers the angle.
            angle = Mathf.Repeat(
                angle - displacement / Mathf.Max(0.05f, rollerRadius) * Mathf.Rad2Deg, 360f);
        }
        else hasLastPosition = true;
        lastZ = next.z;
        if (body && body.isKinematic)
        {
            // The immediate path sets the body position directly instead of interpolating through
            // MovePosition.
            if (immediate) body.position = next;
            else body.MovePosition(next);
        }
        else transform.position = next;
        if (rotor) rotor.localRotation = restRotation * Quaternion.AngleAxis(angle, Vector3.right);
    }
}
