/*
 * Turns mouse deltas and touch drags into rotation degrees, with sensitivity clamped to 0.25–3.
 */
using UnityEngine;

/// <summary>Pure input-to-rotation conversion for camera aiming.</summary>
public static class CameraLookResponse
{
    public static Vector2 MouseDegrees(Vector2 delta, float sensitivity = 1f)
    { return new Vector2(delta.x * 4f, delta.y * 3f) * Mathf.Clamp(sensitivity, 0.25f, 3f); }

    public static Vector2 TouchDegrees(Vector2 pixels, int width, int height, float sensitivity = 1f)
    {
        // Dividing by the shorter screen side makes a drag across that side turn about 300 degrees
        // horizontally at sensitivity 1, at any resolution.
        float normalization = Mathf.Clamp(sensitivity, 0.25f, 3f) / Mathf.Max(1, Mathf.Min(width, height));
        return new Vector2(pixels.x * 300f, pixels.y * 180f) * normalization;
    }
}
