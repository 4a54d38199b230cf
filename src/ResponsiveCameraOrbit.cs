using UnityEngine;

/// <summary>Stateful orbit pose; the assigned rotation and radius are kept exactly,
/// while the translation may lag behind the player for a smoother follow.</summary>
public struct ResponsiveCameraOrbit
{
    private Vector3 followedFocus;
    private bool initialized;

    public void Reset() { initialized = false; }

    public Pose Step(Vector3 focus, float yaw, float pitch, float distance, float deltaTime)
    {
        if (!initialized) { followedFocus = focus; initialized = true; }
        else followedFocus = Vector3.Lerp(followedFocus, focus, 1f - Mathf.Exp(-20f * Mathf.Max(0f, deltaTime)));
        Quaternion rotation = Quaternion.Euler(pitch, yaw, 0f);
        // Rotation and distance apply unsmoothed, so only the focus point lags.
        return new Pose(followedFocus - rotation * Vector3.forward * distance, rotation);
    }
}
