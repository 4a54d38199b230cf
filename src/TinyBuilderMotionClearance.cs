/*
 * Rotates a humanoid's upper arms and upper legs outward each frame, with wider defaults of 12
 * degrees for arms and 3 for legs. LateUpdate locates the child Animator and skips frames frozen
 * in scaled time. ApplyToFreshPose then checks the bone cache and rotates each limb away from the
 * chest or hips centre. The rotation is multiplied onto the animated rotation, so it acts as a
 * per-frame offset on a pose the Animator has rewritten.
 */
using UnityEngine;

/// <summary>
/// Adds a tiny humanoid clearance at late update time, after every arm/body
/// retargeting write. Locomotson's avatar still owns the legible gait; this
/// prevents a very brief overlap if a third-party clip still has a torso spike.
/// </summary>
[DisallowMultipleComponent]
[DefaultExecutionOrder(-20)]
public sealed class TinyBuilderMotionClearance : MonoBehaviour
{
    [Range(0f, 15f)] public float armOutwardDegrees = 12f;
    [Range(0f, 15f)] public float legOutwardDegrees = 3f;
    private Animator cachedAnimator;
    private Avatar cachedAvatar;
    private Transform chest, hips, leftUpperArm, rightUpperArm, leftUpperLeg, rightUpperLeg;

    /// <summary>
    /// Nulling the cached avatar makes the next TryCacheBones rebind all six bones.
    /// </summary>
    private void OnEnable() { cachedAnimator = null; cachedAvatar = null; }

    private void LateUpdate()
    {
        if (!cachedAnimator) cachedAnimator = GetComponentInChildren<Animator>(true);
        // When scaled time is stopped and the Animator is on scaled time, the whole offset is
        // skipped for that frame.
        if (cachedAnimator && cachedAnimator.updateMode != AnimatorUpdateMode.UnscaledTime
            && Time.deltaTime <= 0f) return;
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
        if (!cachedAnimator) cachedAnimator =
            GetComponentInChildren<Animator>(true);
        if (!cachedAnimator || !cachedAnimator.isActiveAndEnabled ||
            !cachedAnimator.isInitialized) return false;
        Avatar avatar = cachedAnimator.avatar;
        if (!avatar || !avatar.isValid || !avatar.isHuman) return false;
        // The cache hit needs the same avatar plus a live hips transform; any change triggers a
        // full re-read.
        if (cachedAvatar == avatar && hips) return true;
        cachedAvatar = avatar;
        hips = cachedAnimator.GetBoneTransform(HumanBodyBones.Hips);
        chest = cachedAnimator.GetBoneTransform(HumanBodyBones.Chest);
        // Spine substitutes for a missing Chest mapping as the arm reference.
        if (!chest) chest = cachedAnimator.GetBoneTransform(HumanBodyBones.Spine);
        leftUpperArm = cachedAnimator.GetBoneTransform(HumanBodyBones.LeftUpperArm);
        rightUpperArm = cachedAnimator.GetBoneTransform(HumanBodyBones.RightUpperArm);
        leftUpperLeg = cachedAnimator.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
        rightUpperLeg = cachedAnimator.GetBoneTransform(HumanBodyBones.RightUpperLeg);
        // Only hips are required; missing limb or chest bones are skipped inside RotateOutward.
        return hips;
    }

    private static void RotateOutward(Transform bone, Transform reference,
        float degrees, float fallbackSide)
    {
        // A null bone or reference, or an angle under 0.0001 degrees, leaves the pose untouched.
        if (!bone || !reference || Mathf.Abs(degrees) < 0.0001f) return;
        float side = Vector3.Dot(bone.position - reference.position,
            reference.right);
        // The side is judged in the reference's own right axis, with -1 for left and +1 for right
        // used only when the bone is centred.
        float outward = Mathf.Abs(side) > 0.00001f ?
            Mathf.Sign(side) : fallbackSide;
        bone.rotation = Quaternion.AngleAxis(
            outward * degrees, reference.forward) * bone.rotation;
    }
}
