/*
 * Tilts a humanoid's upper arms and upper legs outward after the Animator has posed them each
 * frame. LateUpdate finds an Animator among the children and skips frames where scaled time is
 * stopped, then ApplyToFreshPose looks up the bone transforms for the current avatar and rotates
 * each limb. The tilt is multiplied onto the current pose, so calling it twice on one pose doubles
 * it.
 */
using UnityEngine;

[DisallowMultipleComponent]
[DefaultExecutionOrder(-20)]
public sealed class TinyDoctorMotionClearance : MonoBehaviour
{
    /// <summary>
    /// Degrees each upper arm turns away from the chest; RotateOutward skips values under 0.0001.
    /// </summary>
    [SerializeField, Range(0f, 25f)] public float armOutwardDegrees = 16f;
    [SerializeField, Range(0f, 15f)] public float legOutwardDegrees = 2f;

    private Animator cachedAnimator;
    private Avatar cachedAvatar;
    private Transform chest;
    private Transform hips;
    private Transform leftUpperArm;
    private Transform rightUpperArm;
    private Transform leftUpperLeg;
    private Transform rightUpperLeg;

    /// <summary>
    /// Clearing the caches makes the next frame find the Animator and bones again.
    /// </summary>
    private void OnEnable()
    {
        cachedAnimator = null;
        cachedAvatar = null;
    }

    private void LateUpdate()
    {
        if (!cachedAnimator)
            cachedAnimator = GetComponentInChildren<Animator>(true);
        // A zero scaled delta means paused time, so the pose may not be refreshed and the tilt
        // would stack.
        if (cachedAnimator && cachedAnimator.updateMode != AnimatorUpdateMode.UnscaledTime
            && Time.deltaTime <= 0f)
            return;
        ApplyToFreshPose();
    }

    public void ApplyToFreshPose()
    {
        if (!isActiveAndEnabled || !TryCacheBones()) return;
        RotateOutward(leftUpperArm, chest, armOutwardDegrees, -1f);
        RotateOutward(rightUpperArm, chest, armOutwardDegrees, 1f);
        RotateOutward(leftUpperLeg, hips, legOutwardDegrees, -1f);
        RotateOutward(rightUpperLeg, hips, legOutwardDegrees, 1f);
    }

    private bool TryCacheBones()
    {
        if (!cachedAnimator) cachedAnimator = GetComponentInChildren<Animator>(true);
        if (!cachedAnimator || !cachedAnimator.isActiveAndEnabled || !cachedAnimator.isInitialized)
            return false;
        Avatar avatar = cachedAnimator.avatar;
        if (!avatar || !avatar.isValid || !avatar.isHuman) return false;
        // The same avatar with live hips reuses the cached bones.
        if (cachedAvatar == avatar && hips) return true;

        cachedAvatar = avatar;
        hips = cachedAnimator.GetBoneTransform(HumanBodyBones.Hips);
        chest = cachedAnimator.GetBoneTransform(HumanBodyBones.Chest);
        if (!chest) chest = cachedAnimator.GetBoneTransform(HumanBodyBones.Spine);
        leftUpperArm = cachedAnimator.GetBoneTransform(HumanBodyBones.LeftUpperArm);
        rightUpperArm = cachedAnimator.GetBoneTransform(HumanBodyBones.RightUpperArm);
        leftUpperLeg = cachedAnimator.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
        rightUpperLeg = cachedAnimator.GetBoneTransform(HumanBodyBones.RightUpperLeg);
        // Only hips are required; RotateOutward skips any missing limb or reference.
        return hips;
    }

    private static void RotateOutward(Transform bone, Transform reference,
        float degrees, float fallbackSide)
    {
        if (!bone || !reference || Mathf.Abs(degrees) < 0.0001f) return;
        // The sign of the offset along reference.right picks the side: a left arm at -0.2 gives
        // -1, so it turns -16 degrees; a zero offset uses fallbackSide.
        float side = Vector3.Dot(bone.position - reference.position, reference.right);
        side = Mathf.Abs(side) > 0.00001f ? Mathf.Sign(side) : fallbackSide;
        // Multiplying on the left turns the bone in world space around the reference's forward
        // axis.
        bone.rotation = Quaternion.AngleAxis(side * degrees, reference.forward)
            * bone.rotation;
    }
}
