/*
 * Forwards enter and stay trigger contacts to the owning AirVent, finding the Player on the
 * collider or any parent so child colliders also launch.
 */
using UnityEngine;

public sealed class AirVentTrigger : MonoBehaviour
{
    public AirVent owner;

    private void OnTriggerEnter(Collider other) { TryLaunch(other); }
    private void OnTriggerStay(Collider other) { TryLaunch(other); }
    private void TryLaunch(Collider other)
    {
        if (!owner) return;
        Player racer = other.GetComponent<Player>(); if (!racer) racer = other.GetComponentInParent<Player>();
        if (racer) owner.TryLaunch(racer);
    }
}
