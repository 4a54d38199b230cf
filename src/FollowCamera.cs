/*
 * Third-person orbit camera around a focus point 1.4 m above the target. Mouse or touch look
 * changes yaw and pitch, with pitch clamped to 8 to 62 degrees, and the mouse wheel zooms between
 * 6 and 16 m. In active gameplay the pose comes from ResponsiveCameraOrbit, while the finish-wait
 * and spectator views ease toward the orbit point and look at the focus. The Set methods switch
 * views and reset yaw, pitch and distance.
 */
using UnityEngine;

public class FollowCamera : MonoBehaviour
{
    [SerializeField, Range(0.25f, 3f)]
    private float mouseSensitivity = 1f;
    [SerializeField, Range(0.25f, 3f)]
    private float touchSensitivity = 1f;

    public Transform target;
    private float yaw;
    private float pitch = 22f;
    private float distance = 11f;
    private bool gameplayInput = true;
    private bool spectatorMode;
    private ResponsiveCameraOrbit responsiveOrbit;

    private void Start()
    {
        yaw = transform.eulerAngles.y;
        // Yaw starts from the camera's current heading, and gameplay input starts enabled.
        SetGameplayInput(true);
    }

    // Menus and forced finish waits return the mouse immediately.
    public void SetGameplayInput(bool enabled)
    {
        gameplayInput = enabled;
        if (GameInput.TouchMode)
        {
            // Touch mode never locks the cursor and keeps it hidden.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = false;
        }
        else
        {
            // Gameplay locks and hides the cursor; otherwise it is free and visible.
            Cursor.lockState = enabled ? CursorLockMode.Locked : CursorLockMode.None;
            Cursor.visible = !enabled;
        }
    }

    // Re-enables look input and resets the orbit, but preserves sensitivity
    // and mouse/touch mode.
    public void SetRaceStartView(Transform raceTarget = null)
    {
        if (raceTarget) target = raceTarget;
        spectatorMode = false;
        yaw = 0f;
        pitch = 22f;
        distance = 11f;
        responsiveOrbit.Reset();
        SetGameplayInput(true);
    }

    // Keep the local runner readable while waiting for finish results.
    public void SetFinishWaitingView(Transform finishTarget = null)
    {
        if (finishTarget) target = finishTarget;
        spectatorMode = false;
        yaw = 0f;
        pitch = 20f;
        distance = 9.5f;
        // Turning gameplay input off stops look reading, so this view keeps its fixed angles.
        SetGameplayInput(false);
    }

    // Follows another runner's Transform with a spectator orbit.
    public void SetSpectatorTarget(Transform racer)
    {
        if (!racer) return;
        target = racer;
        spectatorMode = true;
        yaw = 0f;
        pitch = 18f;
        distance = 10.5f;
        SetGameplayInput(false);
    }

    private void ReadLookInput()
    {
        // With gameplay input off, even zoom is ignored.
        if (!gameplayInput) return;
        if (GameInput.TouchMode)
        {
            Vector2 delta = CameraLookResponse.TouchDegrees(GameInput.ConsumeLookDelta(),
                Screen.width, Screen.height, touchSensitivity);
            yaw += delta.x;
            pitch -= delta.y;
            pitch = Mathf.Clamp(pitch, 8f, 62f);
            // The early return also skips the wheel zoom below, so touch mode never zooms.
            return;
        }
        else if (Cursor.lockState == CursorLockMode.Locked)
        {
            // Each wheel notch of 1 changes distance by 0.8 m, so 11 m becomes 10.2 m.
            Vector2 delta = CameraLookResponse.MouseDegrees(
                new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y")),
                mouseSensitivity);
            yaw += delta.x;
            pitch -= delta.y;
            pitch = Mathf.Clamp(pitch, 8f, 62f);
        }
        // Zoom is kept out of the look response so wheel notches are never
        // scaled by look sensitivity.
        distance = Mathf.Clamp(distance - Input.mouseScrollDelta.y * 0.8f, 6f, 16f);
    }

    private void LateUpdate()
    {
        if (!target) return;
        ReadLookInput();

        Vector3 focus = target.position + Vector3.up * 1.4f;
        // The responsive orbit is used only in active, non-spectator play.
        if (gameplayInput && !spectatorMode)
        {
            Pose orbit = responsiveOrbit.Step(focus, yaw, pitch, distance, Time.deltaTime);
            transform.SetPositionAndRotation(orbit.position, orbit.rotation);
            return;
        }
        // Outside gameplay the orbit is reset each frame before the eased path below runs.
        responsiveOrbit.Reset();
        Quaternion rotation = Quaternion.Euler(pitch, yaw, 0f);
        // With pitch 0, yaw 0 and distance 11, the camera sits 11 m behind the focus along -Z.
        Vector3 desired = focus - rotation * Vector3.forward * distance;
        float positionResponsiveness = spectatorMode ? 5.2f : 10f;
        // The lerp factor is dt times the rate; at 60 fps that is about 0.167 per frame normally
        // and about 0.087 when spectating.
        transform.position = Vector3.Lerp(transform.position, desired, Time.deltaTime * positionResponsiveness);
        // The camera aims from its eased position, not the desired one, so it always faces the
        // focus.
        transform.rotation = Quaternion.LookRotation(focus - transform.position, Vector3.up);
    }
}
