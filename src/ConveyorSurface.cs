/*
 * Pushes a Player standing in the trigger by a fixed horizontal world velocity through
 * ApplySurfaceVelocity on each physics step.
 */
using UnityEngine;

public sealed class ConveyorSurface : MonoBehaviour
{
    private Vector3 worldVelocity = Vector3.back * 2.8f;

    public void Configure(Vector3 worldDirection, float speed)
    {
        worldDirection.y = 0;
        // A near-zero direction falls back to backward, and a negative speed becomes zero.
        worldVelocity = (worldDirection.sqrMagnitude > .001f ? worldDirection.normalized : Vector3.back) * Mathf.Max(0f, speed);
    }

    private void OnTriggerStay(Collider other)
    {
        Player racer = other.GetComponent<Player>();
        if (!racer) racer = other.GetComponentInParent<Player>();
        if (racer) racer.ApplySurfaceVelocity(worldVelocity);
    }
}
