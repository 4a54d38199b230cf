/*
 * Plays idle gestures on a lobby character's Animator at random intervals and pins the transform
 * to its stored local pose. Initialize sets neutral grounded parameters, stores the pose and
 * schedules the first gesture 0.8 s later. Update and LateUpdate do nothing without an animator.
 */
using UnityEngine;

public class LobbyCharacterMotion : MonoBehaviour
{
    private static readonly string[] Gestures = { "IdleLook", "IdleBored", "Wave" };

    private Animator animator;
    private float nextGesture;
    private int gestureCount;
    private int lastGesture = -1;
    private Vector3 anchoredLocalPosition;
    private Quaternion anchoredLocalRotation;

    public void Initialize(Animator target)
    {
        animator = target;
        if (!animator) return;

        animator.applyRootMotion = false;
        // Unscaled time keeps the animation and gesture timer running when timeScale is 0.
        animator.updateMode = AnimatorUpdateMode.UnscaledTime;
        animator.SetFloat("Speed", 0f);
        animator.SetBool("Grounded", true);
        animator.SetFloat("VerticalSpeed", 0f);
        anchoredLocalPosition = transform.localPosition;
        anchoredLocalRotation = transform.localRotation;
        nextGesture = Time.unscaledTime + 0.8f;
    }

    private void Update()
    {
        if (!animator || Time.unscaledTime < nextGesture) return;

        // Clears any pending triggers so only the new gesture fires.
        foreach (string gesture in Gestures) animator.ResetTrigger(gesture);
        animator.ResetTrigger("Dance");

        // The first gesture is always Wave at index 2, and later ones are random.
        int selected = gestureCount == 0 ? 2 : Random.Range(0, Gestures.Length);
        // A repeat moves to the next index; picking 2 again after 2 gives 0.
        if (selected == lastGesture) selected = (selected + 1) % Gestures.Length;
        lastGesture = selected;
        animator.SetTrigger(Gestures[selected]);
        gestureCount++;
        nextGesture = Time.unscaledTime + Random.Range(6.5f, 9.5f);
    }

    // Keep this purely cosmetic body anchored to the local pose Initialize stored,
    // independent of any competing motion.
    private void LateUpdate()
    {
        if (!animator) return;
        // Overwrites any motion from this frame with the stored pose.
        transform.localPosition = anchoredLocalPosition;
        transform.localRotation = anchoredLocalRotation;
    }
}
