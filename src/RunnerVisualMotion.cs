using UnityEngine;

// Keeps the cosmetic child in lockstep with the Player's capsule. Every write
// here belongs strictly to the cosmetic child.
public class RunnerVisualMotion : MonoBehaviour
{
    public bool calibrateRenderedSoles;

    private RunnerDivePose divePose;
    private RunnerSoleSampler soleSampler;
    private Transform root;
    private Transform leftFoot;
    private Transform rightFoot;
    private Player player;
    private Renderer[] renderers;
    private Animator animator;
    private Vector3 baseScale;
    private float landing;
    private float rootToVisualY;
    private float boundsCenterOffsetY;
    private float soleBelowFoot;
    private float visibleHalfHeight;
    public float soleContactOffset = 0.024f;

    public void ResetDivePose()
    {
        if (divePose) divePose.Restore();
    }

    public void Initialize(Transform characterRoot, Player owner)
    {
        root = characterRoot;
        player = owner;
        renderers = GetComponentsInChildren<Renderer>();
        animator = GetComponentInChildren<Animator>();
        baseScale = transform.localScale;
        // Captured once at setup; the grounded branch of LateUpdate later overwrites it with the
        // corrected offset.
        rootToVisualY = transform.position.y - root.position.y;
        if (animator)
        {
            // Rebind and a tiny update put the skeleton in a posed state so foot bones have valid
            // positions before measuring.
            animator.Rebind();
            animator.Update(0.001f);
            leftFoot = animator.GetBoneTransform(HumanBodyBones.LeftFoot);
            rightFoot = animator.GetBoneTransform(HumanBodyBones.RightFoot);
        }

        if (renderers.Length > 0)
        {
            Bounds bounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++) bounds.Encapsulate(renderers[i].bounds);
            visibleHalfHeight = bounds.extents.y;
            boundsCenterOffsetY = bounds.center.y - root.position.y;
            if (leftFoot && rightFoot)
            {
                if (calibrateRenderedSoles)
                {
                    soleSampler = new RunnerSoleSampler(
                        GetComponentsInChildren<SkinnedMeshRenderer>(), leftFoot, rightFoot);
                }
                // Rendered sole sampling is preferred when it succeeds; otherwise the lowest point
                // of the combined render bounds is used.
                float reference = soleSampler != null && soleSampler.TryGetHeight(out float sampledHeight)
                    ? sampledHeight
                    : bounds.min.y;
                // Clamped to at least 0.01 so the derived sole never sits above the foot bone.
                soleBelowFoot = Mathf.Max(
                    0.01f,
                    Mathf.Min(leftFoot.position.y, rightFoot.position.y) - reference);
            }
        }

        // Expanded local bounds and offscreen updates prevent Unity from
        // culling the rigged mesh if a pose swings far away.
        SkinnedMeshRenderer[] meshes = GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (SkinnedMeshRenderer mesh in meshes)
        {
            mesh.updateWhenOffscreen = true;
            Bounds expanded = mesh.localBounds;
            // Each axis grows by twice its size plus 0.5, e.g. a 1 m extent becomes 3.5 m.
            expanded.Expand(expanded.size * 2f + Vector3.one * 0.5f);
            mesh.localBounds = expanded;
        }
        divePose = gameObject.AddComponent<RunnerDivePose>();
        divePose.Initialize(owner, animator);
    }

    public void PlayLanding()
    {
        landing = 0.22f;
    }

    private void LateUpdate()
    {
        // Skipped while paused so squash timing and ground snapping do not advance or jitter on
        // zero-length frames.
        if (!root || !player || Time.timeScale <= 0f || Time.deltaTime <= 0f) return;

        // Squash and stretch are separate from Player's logical velocity, so
        // a brief landing pose cannot influence collisions or movement.
        if (landing > 0f)
        {
            landing = Mathf.Max(0f, landing - Time.deltaTime);
            // Landing runs 0.22 s; the sine goes 0 to 1 to 0, peaking at 13% vertical squash and
            // 7% widening halfway.
            float wave = Mathf.Sin((1f - landing / 0.22f) * Mathf.PI);
            transform.localScale = new Vector3(
                baseScale.x * (1f + wave * 0.07f),
                baseScale.y * (1f - wave * 0.13f),
                baseScale.z * (1f + wave * 0.07f));
        }
        else
        {
            transform.localScale = Vector3.Lerp(transform.localScale, baseScale, Time.deltaTime * 15f);
        }

        // Keep the capsule and visual in stable lockstep.
        transform.SetPositionAndRotation(
            new Vector3(root.position.x, root.position.y + rootToVisualY, root.position.z),
            root.rotation);

        if (renderers.Length > 0)
        {
            // Make the visible figure share the logical capsule's lower edge.
            // Bounds are recalculated from the current skinned mesh pose.
            Bounds bounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++) bounds.Encapsulate(renderers[i].bounds);

            if (player.IsGrounded)
            {
                // Measure the nearest lower surface below this character's own
                // foot, ignoring any player colliders.
                float supportY = float.NegativeInfinity;
                // Rays start 0.45 above the root and reach 3 down, so surfaces between 0.45 above
                // and 2.55 below the root are considered.
                foreach (RaycastHit hit in Physics.RaycastAll(
                    root.position + Vector3.up * 0.45f, Vector3.down, 3f, ~0,
                    QueryTriggerInteraction.Ignore))
                {
                    // Hits more than 0.2 above the root are rejected so overhead geometry is not
                    // taken as support.
                    if (hit.collider.GetComponentInParent<Player>() == null
                        && hit.point.y <= root.position.y + 0.2f)
                    {
                        supportY = Mathf.Max(supportY, hit.point.y);
                    }
                }
                // With no support found, assume ground one unit below the root.
                if (float.IsNegativeInfinity(supportY))
                    supportY = root.position.y - 1f;

                float currentSoleY = leftFoot && rightFoot
                    // Use the Animator's foot-bone pose when both feet are known,
                    // otherwise fall back to the render bounds.
                    ? Mathf.Min(leftFoot.position.y, rightFoot.position.y) - soleBelowFoot
                    : bounds.center.y - visibleHalfHeight;
                if (soleSampler != null && soleSampler.TryGetHeight(out float renderedSoleY))
                    currentSoleY = renderedSoleY;
                // Reserve a small allowance for feet that spend much of the
                // stride closer to the floor than the calibration stance.
                float groundCorrection = supportY - soleContactOffset - currentSoleY;
                // Shifts the visual so the current sole lands soleContactOffset below the support
                // surface.
                transform.position += Vector3.up * groundCorrection;

                // Record the grounded correction as persistent offset state.
                rootToVisualY = transform.position.y - root.position.y;
                // Stored so the airborne branch holds the same bounds-centre height relative to
                // the capsule after leaving the ground.
                boundsCenterOffsetY = bounds.center.y + groundCorrection - root.position.y;
            }
            else
            {
                // While airborne, keep only the measured bounds centre offset
                // relative to the capsule.
                float targetOffset = root.position.y
                                   + boundsCenterOffsetY
                                   - bounds.center.y;
                // Guards against non-finite bounds producing a bad position.
                if (!float.IsNaN(targetOffset) && !float.IsInfinity(targetOffset))
                    transform.position += Vector3.up * targetOffset;
            }
        }

        // The dive pose is applied last so it sees the final grounded or airborne placement.
        if (divePose) divePose.Apply();
    }
}
