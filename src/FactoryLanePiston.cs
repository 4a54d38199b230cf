/*
 * Drives one lane piston between its raised pose and a pose retractDepth below it, tracked as
 * extension from 0 (retracted, lane open) to 1 (raised, blocking). The raised pose is captured
 * from the current local position the first time the piston is configured or enabled. SetRaised
 * chooses the target, and once PrepareForCoordinatedGate has run, FixedUpdate moves extension
 * toward it at a rate set by the rise or fall time. Apply turns extension into a world position.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class FactoryLanePiston : MonoBehaviour
{
    [SerializeField] private int laneIndex;
    [SerializeField] private float riseTime = 0.14f;
    [SerializeField] private float fallTime = 0.12f;
    [SerializeField] private float retractDepth = 1.75f;
    [SerializeField] private float extension;
    [SerializeField] private Vector3 raisedLocalPosition;
    [SerializeField] private bool configured;
    [SerializeField] private bool coordinated;
    [SerializeField] private bool targetRaised;
    private Rigidbody body;

    public int LaneIndex { get { return laneIndex; } }
    /// <summary>
    /// Between the 0.01 and 0.99 thresholds the piston is neither fully open nor fully raised, and
    /// it counts as blocking above 0.2.
    /// </summary>
    public bool IsBlocking { get { return extension > 0.2f; } }
    public bool IsFullyOpen { get { return extension <= 0.01f; } }
    public bool IsFullyRaised { get { return extension >= 0.99f; } }

    public void Configure(int index)
    {
        laneIndex = index;
        raisedLocalPosition = transform.localPosition;
        configured = true;
        PrepareForCoordinatedGate();
        Apply();
    }

    public void PrepareForCoordinatedGate()
    {
        body = GetComponent<Rigidbody>();
        if (!configured)
        {
            raisedLocalPosition = transform.localPosition;
            configured = true;
        }
        // A coordinated gate always uses the standard rise and fall times and
        // continues from the piston's current extension.
        riseTime = 0.14f;
        fallTime = 0.12f;
        float fromRaised = Mathf.Max(0f, raisedLocalPosition.y - transform.localPosition.y);
        // Derives extension from the actual pose; a piston 0.875 m below raised with depth 1.75
        // gives 1 - 0.5 = 0.5.
        extension = 1f - Mathf.Clamp01(fromRaised / Mathf.Max(0.01f, retractDepth));
        coordinated = true;
    }

    public void SetRaised(bool value, bool immediate = false)
    {
        targetRaised = value;
        // A non-immediate call only records the target, and motion happens in FixedUpdate once
        // coordinated is set.
        if (!immediate) return;
        extension = value ? 1f : 0f;
        Apply();
    }

    private void OnEnable()
    {
        body = GetComponent<Rigidbody>();
        if (!configured)
        {
            raisedLocalPosition = transform.localPosition;
            configured = true;
        }
    }

    private void FixedUpdate()
    {
        if (!coordinated) return;
        float duration = targetRaised ? riseTime : fallTime;
        // Step is dt / duration, so full travel takes about 0.14 s up or 0.12 s down; at dt 0.02 a
        // rise moves about 0.143 per step, or seven steps.
        extension = Mathf.MoveTowards(
            extension, targetRaised ? 1f : 0f, Time.fixedDeltaTime / Mathf.Max(0.01f, duration));
        Apply();
    }

    private void Apply()
    {
        // Extension 1 gives the raised pose and 0 gives a pose retractDepth lower.
        Vector3 local = raisedLocalPosition + Vector3.down * (retractDepth * (1f - extension));
        // The pose is in parent space and is converted to world for MovePosition; with no parent,
        // local already equals world.
        Vector3 world = transform.parent
            ? transform.parent.TransformPoint(local)
            : local;
        if (body && body.isKinematic) body.MovePosition(world);
        else transform.position = world;
    }
}
