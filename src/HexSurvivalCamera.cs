/*
 * Third-person orbit camera that follows a target in the hex arena. In LateUpdate it reads look
 * input and then places itself. With input on, the pose comes from ResponsiveCameraOrbit. With
 * input off, the orbit helper is reset and the camera eases toward a fixed orbit point and looks
 * at the target. After each placement, the arena's camera visibility is updated from the target's
 * position.
 */
using UnityEngine;

public sealed class HexSurvivalCamera : MonoBehaviour
{
    [SerializeField] private Transform target;
    [SerializeField] private HexTileArena arena;
    [SerializeField] private float yaw;
    [SerializeField] private float pitch = 37f;
    [SerializeField] private float distance = 9f;
    [SerializeField] private bool inputEnabled;
    [SerializeField, Range(0.25f, 3f)] private float mouseSensitivity = 1f;
    [SerializeField, Range(0.25f, 3f)] private float touchSensitivity = 1f;
    private ResponsiveCameraOrbit responsiveOrbit;

    public Transform Target => target;

    public void Configure(HexTileArena owner, Transform subject)
    {
        arena = owner;
        SetTarget(subject, true);
    }

    public void SetInput(bool value)
    {
        inputEnabled = value;
        // The cursor is locked only with mouse input, since touch needs a free pointer. It is
        // hidden whenever input is on.
        Cursor.lockState = value && !GameInput.TouchMode ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !value;
    }

    public void SetTarget(Transform subject, bool snap = false)
    {
        target = subject;
        if (!subject) return;
        // Snapping restores the default angles and distance, then places the camera with blend 1,
        // so it jumps there in one step.
        if (snap) { yaw = 0f; pitch = 37f; distance = 9f; responsiveOrbit.Reset(); Place(1f); }
    }

    private void ReadLookInput()
    {
        if (!inputEnabled) return;
        if (GameInput.TouchMode)
        {
            Vector2 look = CameraLookResponse.TouchDegrees(GameInput.ConsumeLookDelta(), Screen.width, Screen.height, touchSensitivity);
            yaw += look.x;
            pitch -= look.y;
        }
        else if (Cursor.lockState == CursorLockMode.Locked)
        {
            Vector2 look = CameraLookResponse.MouseDegrees(new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y")), mouseSensitivity);
            yaw += look.x;
            pitch -= look.y;
            // Scroll zoom is read only on the mouse path and is held between 6 and 13 m.
            distance = Mathf.Clamp(distance - Input.mouseScrollDelta.y * 0.7f, 6f, 13f);
        }
        // The pitch limit applies to both touch and mouse input.
        pitch = Mathf.Clamp(pitch, 24f, 60f);
    }

    /// <summary>
    /// Blend of 1 - e^(-8·dt) keeps easing the same at any frame rate. At 60 fps it moves about
    /// 12.5% of the way each frame.
    /// </summary>
    private void LateUpdate() { ReadLookInput(); Place(1f - Mathf.Exp(-8f * Time.deltaTime)); }

    private void Place(float blend)
    {
        if (!target) return;
        Vector3 focus = target.position + Vector3.up * 0.45f;
        if (inputEnabled)
        {
            Pose pose = responsiveOrbit.Step(focus, yaw, pitch, distance, Time.deltaTime);
            transform.SetPositionAndRotation(pose.position, pose.rotation);
        }
        else
        {
            responsiveOrbit.Reset();
            // The wanted position is backed off from the focus along the rotated forward vector by
            // distance.
            Vector3 wanted = focus - Quaternion.Euler(pitch, yaw, 0f) * Vector3.forward * distance;
            transform.position = Vector3.Lerp(transform.position, wanted, blend);
            // The rotation is taken from the eased position, so the camera keeps facing the target
            // while it catches up.
            transform.rotation = Quaternion.LookRotation(focus - transform.position);
        }
        if (arena) arena.UpdateCameraVisibility(target.position);
    }
}
