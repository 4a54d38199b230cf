/*
 * Hands a Player to LaunchByVent with this vent's destination, flight time and arc height, after
 * checking that the player can move and is not already in a vent transfer.
 */
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public sealed class AirVent : MonoBehaviour
{
    private Vector3 destination;
    private float travelTime = .85f;
    private float arcHeight = 2.6f;
    private readonly Dictionary<int, float> nextActivation = new Dictionary<int, float>();

    public void Configure(Vector3 target, float duration, float height)
    {
        destination = target;
        travelTime = Mathf.Max(0.35f, duration);
        arcHeight = Mathf.Max(0.6f, height);
    }

    public bool TryLaunch(Player racer)
    {
        if (!racer || !racer.MovementEnabled || racer.InVentTransfer) return false;
        int id = racer.GetInstanceID();
        float blockedUntil;
        if (nextActivation.TryGetValue(id, out blockedUntil) && Time.time < blockedUntil) return false;
        // Blocks the same racer for 0.32 s, keyed by instance ID, so repeated trigger calls within
        // that window return false.
        nextActivation[id] = Time.time + 0.32f;
        racer.LaunchByVent(destination, travelTime, arcHeight);
        return true;
    }
}
