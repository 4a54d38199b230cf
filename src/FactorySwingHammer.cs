/*
 * Each physics step sets the rotation to the base orientation followed by a swing about the local
 * forward axis; Configure applies the pose at once.
 */
using UnityEngine;

/// <summary>
/// Horizontal sine sweep. A kinematic Rigidbody is rotated through MoveRotation;
/// otherwise the transform is rotated directly.
/// </summary>
public sealed class FactorySwingHammer : MonoBehaviour {
    [SerializeField] private float swingAngle = 82f;
    [SerializeField] private float angularFrequency = 1.72f;
    [SerializeField] private Vector3 baseEuler;
    [SerializeField] private float phase;
    private Rigidbody body;

    public void Configure(Vector3 euler, float angle, float frequency, float phaseOffset) {
        baseEuler = euler;
        swingAngle = angle;
        angularFrequency = frequency;
        phase = phaseOffset;
        body = GetComponent<Rigidbody>();
        Apply(Time.fixedTime);
    }

    private void OnEnable() { body = GetComponent<Rigidbody>(); }
    private void FixedUpdate() { Apply(Time.fixedTime); }

    private void Apply(float clock) {
        Quaternion target = Quaternion.Euler(baseEuler) *
            Quaternion.AngleAxis(Mathf.Sin(clock * angularFrequency + phase) * swingAngle, Vector3.forward);
        if (body && body.isKinematic) body.MoveRotation(target);
        else transform.rotation = target;
    }
}
