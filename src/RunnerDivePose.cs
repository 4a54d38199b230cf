/*
 * Bends a humanoid runner's limbs into the dive pose and rotates the visual transform about the
 * runner's root, then undoes both. Apply saves the bones' local rotations and the visual's local
 * position and rotation before it changes them, and marks the pose applied; Restore writes those
 * values back once and clears the mark. Update restores on each frame while time runs, so one
 * frame's pose is not stacked on the next. Initialize must run first, and without a humanoid
 * animator only the tumble applies.
 */
using UnityEngine;

/// <summary>
/// Layered dive pose. Arm and leg segments are aimed at fixed directions
/// relative to the runner, and the visual is tumbled forward around the
/// runner's root by the dive weight.
/// </summary>
public sealed class RunnerDivePose : MonoBehaviour
{
    /// <summary>
    /// Order matters: Aim calls pair indices as parent then child within each limb's triple.
    /// </summary>
    private static readonly HumanBodyBones[] Rig =
    {
        HumanBodyBones.LeftUpperArm, HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand,
        HumanBodyBones.RightUpperArm, HumanBodyBones.RightLowerArm, HumanBodyBones.RightHand,
        HumanBodyBones.LeftUpperLeg, HumanBodyBones.LeftLowerLeg, HumanBodyBones.LeftFoot,
        HumanBodyBones.RightUpperLeg, HumanBodyBones.RightLowerLeg, HumanBodyBones.RightFoot
    };

    private Transform root;
    private Player player;
    private Transform[] bones;
    private Quaternion[] saved;
    private Vector3 visualPosition;
    private Quaternion visualRotation;
    private bool applied;

    /// <summary>
    /// Bones stay null for a missing or non-humanoid animator, and Aim and the restore loop then
    /// skip them; unmapped bones come back null and are skipped too.
    /// </summary>
    public void Initialize(Player owner, Animator animator)
    {
        player = owner;
        root = owner.transform;
        if (!animator || !animator.isHuman)
            return;
        bones = new Transform[Rig.Length];
        saved = new Quaternion[Rig.Length];
        for (int i = 0; i < bones.Length; i++)
            bones[i] = animator.GetBoneTransform(Rig[i]);
    }

    private void Update()
    {
        // While time is frozen the applied pose is kept as it is.
        if (Time.timeScale > 0f)
            Restore();
    }

    private void OnDisable() => Restore();

    /// <summary>
    /// The applied flag makes repeated calls harmless and keeps unsaved values from being written
    /// before any Apply.
    /// </summary>
    public void Restore()
    {
        if (!applied)
            return;
        if (bones != null)
            for (int i = 0; i < bones.Length; i++)
                if (bones[i])
                    bones[i].localRotation = saved[i];
        transform.localPosition = visualPosition;
        transform.localRotation = visualRotation;
        applied = false;
    }

    /// <summary>
    /// Rotates the parent bone so the parent-to-child vector points along localDirection in the
    /// root's space, blended by weight. Near-zero segments are skipped because their direction is
    /// undefined.
    /// </summary>
    private void Aim(int parent, int child, Vector3 localDirection, float weight)
    {
        if (bones == null || !bones[parent] || !bones[child])
            return;
        Vector3 current = bones[child].position - bones[parent].position;
        if (current.sqrMagnitude < 1e-5f)
            return;
        Quaternion target = Quaternion.FromToRotation(current, root.TransformDirection(localDirection)) * bones[parent].rotation;
        bones[parent].rotation = Quaternion.Slerp(bones[parent].rotation, target, weight);
    }

    public void Apply()
    {
        // Everything is saved before any change, so Restore returns the pose exactly.
        if (!player || !player.IsDiving)
            return;
        float w = player.DivePoseWeight;

        visualPosition = transform.localPosition;
        visualRotation = transform.localRotation;
        if (bones != null)
            for (int i = 0; i < bones.Length; i++)
                if (bones[i])
                    saved[i] = bones[i].localRotation;
        applied = true;
        const float legFold = 1f, scissor = 0.12f;
        Aim(0, 1, new Vector3(-0.38f, 0.88f, 0.22f), w);            // L upper arm
        Aim(1, 2, new Vector3(-0.12f, 0.94f, 0.32f), w);            // L lower arm / hand
        Aim(3, 4, new Vector3(0.38f, 0.88f, 0.22f), w);             // R upper arm
        Aim(4, 5, new Vector3(0.12f, 0.94f, 0.32f), w);             // R lower arm / hand
        Aim(6, 7, new Vector3(-scissor, -legFold, 0.04f), w);       // L upper leg
        Aim(7, 8, new Vector3(0f, -legFold, -0.22f), w);            // L shin / foot
        Aim(9, 10, new Vector3(scissor, -legFold, 0.04f), w);       // R upper leg
        Aim(10, 11, new Vector3(0f, -legFold, -0.22f), w);          // R shin / foot

        // Example: weight 0.5 gives 41° about the root's right axis. Position and rotation both
        // pivot around the root rather than the visual's own origin.
        float tuck = 82f * w;
        Quaternion roll = Quaternion.AngleAxis(tuck, root.right);
        Vector3 pivotOrigin = root.position;
        transform.SetPositionAndRotation(pivotOrigin + roll * (transform.position - pivotOrigin), roll * transform.rotation);
        // While recovering, the visual also drops 0.34 × weight, for example 0.17 at half weight.
        if (player.IsDiveRecovering)
            transform.position += Vector3.down * (0.34f * w);
    }
}
