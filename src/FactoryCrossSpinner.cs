using UnityEngine;

[DisallowMultipleComponent]
public sealed class FactoryCrossSpinner : MonoBehaviour
{
    public float speed = 88f;
    private Rigidbody body;

    private void OnEnable()
    {
        // A kinematic body is rotated through the physics engine so it can
        // carry runners; otherwise the transform is rotated directly.
        body = GetComponent<Rigidbody>();
    }

    private void FixedUpdate()
    {
        // Rotation is read from the body when present so it advances from the physics state.
        Quaternion next = (body ? body.rotation : transform.rotation)
            * Quaternion.AngleAxis(speed * Time.fixedDeltaTime, Vector3.up);
        // MoveRotation on a kinematic body lets touching runners be carried by the spinning arms.
        if (body && body.isKinematic) body.MoveRotation(next);
        else transform.rotation = next;
    }
}
