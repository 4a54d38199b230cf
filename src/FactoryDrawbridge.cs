/*
 * Drives a timed lift bridge from one clock. The static phase functions turn elapsed seconds into
 * a cycle phase, a leaf angle and a crossing verdict, so callers can ask about any moment and not
 * just the present. Build assembles the whole piece from a loaded kit, fills the private fields,
 * binds the kinematic body and snaps the pose and lights once. After that, each physics step moves
 * the leaf body to the current angle, and each frame recolors the shared signal material and
 * switches which bulbs show it. Other code finds the bridge through Active and queries CanCarry,
 * CanCross or TryGetSteepContact against the live leaf.
 */
using UnityEngine;

/// <summary>Timed final bridge. The supplied mechanism rotates about its edge; the leaf
/// body is kinematic and its convex mesh collider changes with each rigid move.</summary>
[DisallowMultipleComponent]
public sealed class FactoryDrawbridge : MonoBehaviour
{
    /// <summary>
    /// One cycle runs down, warning, raising, raised and lowering in that order, and every phase
    /// test below compares against sums of these spans.
    /// </summary>
    public const float DownSeconds = 2.6f, WarningSeconds = 0.8f, RaiseSeconds = 0.8f;
    public const float RaisedSeconds = 1.65f, LowerSeconds = 0.85f;
    /// <summary>
    /// RaiseAt is 2.6 + 0.8 = 3.4 s into a cycle and LowerAt is 3.4 + 0.8 + 1.65 = 5.85 s.
    /// </summary>
    public const float RaiseAt = DownSeconds + WarningSeconds;
    public const float LowerAt = RaiseAt + RaiseSeconds + RaisedSeconds;
    public const float Width = 6.8f, Length = 7f, MaximumAngle = 82f, WalkableAngle = 38f;
    /// <summary>
    /// 2.6 + 0.8 + 0.8 + 1.65 + 0.85 gives 6.7 s per cycle.
    /// </summary>
    public const float CycleSeconds = DownSeconds + WarningSeconds + RaiseSeconds + RaisedSeconds + LowerSeconds;

    [SerializeField] private Transform leaf;
    [SerializeField] private MeshCollider deckCollider;
    [SerializeField] private Rigidbody body;
    [SerializeField] private Material signal;
    [SerializeField] private Material darkBulb;
    [SerializeField] private Material[] ownedMaterials;
    [SerializeField] private Renderer[] bulbs;
    /// <summary>
    /// Build sets this to Time.time, so a new bridge starts at phase 0 with the leaf down.
    /// </summary>
    [SerializeField] private float clockOrigin;
    /// <summary>
    /// Only Bind sets this, and the per-step and per-frame work does nothing until both the body
    /// and the deck collider exist.
    /// </summary>
    private bool ready;

    /// <summary>
    /// Holds whichever bridge was enabled last; a disabled bridge clears it only if it still holds
    /// it.
    /// </summary>
    public static FactoryDrawbridge Active { get; private set; }
    public Transform Leaf => leaf;
    public MeshCollider DeckCollider => deckCollider;
    /// <summary>
    /// Staging sits 1.05 m before the hinge line and the exit 0.65 m past the far end of the 7 m
    /// leaf, both along world z from the root's position.
    /// </summary>
    public float StagingZ => transform.position.z - 1.05f;
    public float ExitZ => transform.position.z + Length + 0.65f;
    public float Angle => AngleAt(Clock);
    /// <summary>
    /// True while the leaf is under 38°, which covers the whole down and warning spans and the
    /// shallow ends of raising and lowering.
    /// </summary>
    public bool CanCarry { get { return ready && Angle < WalkableAngle; } }

    /// <summary>Returns the climbable surface when a racer's capsule touches its living
    /// orientable leaf collider. A near-flat contact remains ordinary ledge movement.</summary>
    public bool TryGetSteepContact(CharacterController controller, out Vector3 outward)
    {
        outward = Vector3.zero;
        if (!ready || !controller || !controller.enabled || !deckCollider.enabled || !NearDeck(controller.transform.position)) return false;
        Vector3 normal = leaf.up;
        // leaf.up is the deck normal, and a dot above cos 38° (about 0.79) means the slope is
        // under 38°, so the contact is left to ordinary movement.
        if (Vector3.Dot(normal, Vector3.up) > Mathf.Cos(WalkableAngle * Mathf.Deg2Rad)) return false;
        Vector3 lossy = controller.transform.lossyScale;
        // Gives the capsule size in world units: the radius grows with the larger horizontal
        // scale, and halfInnerHeight is the distance from the centre to each end sphere's centre,
        // which is zero for a capsule that is all sphere.
        float radius = controller.radius * Mathf.Max(Mathf.Abs(lossy.x), Mathf.Abs(lossy.z));
        float halfInnerHeight = Mathf.Max(0f, controller.height * Mathf.Abs(lossy.y) * 0.5f - radius);
        Vector3 center = controller.transform.TransformPoint(controller.center);
        float probeRadius = radius + controller.skinWidth + 0.12f;
        bool touching = false;
        // Samples the lower sphere centre, the middle and the upper sphere centre, and stops at
        // the first one within reach of the deck. ClosestPoint returns the probe itself when it
        // lies inside the convex collider, which gives a distance of zero.
        for (int i = -1; i <= 1 && !touching; i++)
        {
            Vector3 probe = center + Vector3.up * (halfInnerHeight * i);
            touching = (probe - deckCollider.ClosestPoint(probe)).sqrMagnitude <= probeRadius * probeRadius;
        }
        if (!touching) return false;
        // The deck's top face sits at leaf-local y 0 and its bottom at -0.36, so -0.18 is its
        // mid-plane: a racer above it is pushed along the normal and one below it against the
        // normal.
        outward = leaf.InverseTransformPoint(center).y >= -0.18f ? normal : -normal;
        outward.y = 0f;
        outward.Normalize();
        // Only the horizontal push is kept; if flattening leaves nothing, Normalize yields zero
        // and the method reports no contact.
        return outward.sqrMagnitude > 0.5f;
    }
    public float Clock => Time.time - clockOrigin;

    public static float PhaseAt(float clock)
    {
        // Mathf.Repeat also folds negative clocks into [0, 6.7); for example, -1 becomes 5.7.
        return Mathf.Repeat(clock, CycleSeconds);
    }

    public static float AngleAt(float clock)
    {
        float phase = PhaseAt(clock);
        if (phase < DownSeconds) return 0f;
        float rise = DownSeconds + WarningSeconds + RaiseSeconds;
        // During the warning span the SmoothStep argument is negative and clamps to 0, so the leaf
        // stays flat until 3.4 s. At phase 3.8 the argument is 0.5, giving 82 × 0.5 = 41°.
        if (phase < rise) return MaximumAngle * Mathf.SmoothStep(0f, 1f, (phase - DownSeconds - WarningSeconds) / RaiseSeconds);
        if (phase < rise + RaisedSeconds) return MaximumAngle;
        // Mirrors the rise: at phase 6.275 the argument is (6.275 - 5.85) / 0.85 = 0.5, again 41°,
        // and the angle reaches 0° as the cycle wraps.
        return MaximumAngle * (1f - Mathf.SmoothStep(0f, 1f, (phase - rise - RaisedSeconds) / LowerSeconds));
    }

    /// <summary>Whether a crossing of the given length can finish before the leaf starts to rise.</summary>
    public bool CanCross(float seconds)
    {
        return CanCrossAt(Clock, seconds);
    }

    public static bool CanCrossAt(float clock, float seconds)
    {
        float phase = PhaseAt(clock);
        // Requires the leaf to be down and the crossing to end at least 0.25 s before raising
        // starts at 3.4 s. For example, phase 1.0 with a 2 s crossing leaves 2.4 ≥ 2.25, so it is
        // true, while any phase in the warning span gives false.
        return phase < DownSeconds && DownSeconds + WarningSeconds - phase >= seconds + 0.25f;
    }

    public bool IsLeafTransform(Transform item)
    {
        // Matches the leaf or anything under it, such as the deck part that carries the collider.
        return item && leaf && (item == leaf || item.IsChildOf(leaf));
    }

    public bool NearDeck(Vector3 world)
    {
        Vector3 local = transform.InverseTransformPoint(world);
        // The test uses the root's frame, so the box is the lowered deck's footprint plus 0.7 m on
        // every side: |x| < 4.1 and z between -0.7 and 7.7.
        return Mathf.Abs(local.x) < Width * 0.5f + 0.7f && local.z > -0.7f && local.z < Length + 0.7f;
    }

    void OnEnable()
    {
        Active = this;
        // When Build adds the component, this runs before the leaf is assigned and skips the bind;
        // Build then binds and poses explicitly.
        if (leaf) { Bind(); ApplyPose(false); }
    }

    void OnDisable()
    {
        if (Active == this) Active = null;
    }

    void Bind()
    {
        // Falls back to a Rigidbody on the leaf itself, which is where Build puts it.
        if (!body) body = leaf.GetComponent<Rigidbody>();
        ready = body && deckCollider;
    }

    void FixedUpdate()
    {
        // Skipped while paused; otherwise each physics step pushes the body to the pose for the
        // current clock.
        if (ready && Time.timeScale > 0f) ApplyPose(true);
    }

    void Update()
    {
        if (ready) UpdateSignal();
    }

    void ApplyPose(bool physics)
    {
        if (!leaf) return;
        // The leaf pivots at the root origin about its local x axis, and the negative angle lifts
        // the far (+z) end.
        Quaternion rotation = transform.rotation * Quaternion.Euler(-Angle, 0f, 0f);
        if (physics && body)
        {
            // Kinematic moves let the physics engine carry touching bodies along with the leaf
            // during the step.
            body.MovePosition(transform.position);
            body.MoveRotation(rotation);
        }
        else
        {
            // This teleport path serves setup and re-enable. The body is overwritten too, so the
            // next physics step does not start from a stale pose.
            leaf.SetPositionAndRotation(transform.position, rotation);
            if (body) { body.position = leaf.position; body.rotation = rotation; }
        }
    }

    void UpdateSignal()
    {
        float phase = PhaseAt(Clock);
        // State 0 (green) is for the down span, 1 (amber) for the warning span, and 2 (red) for
        // the rest of the cycle, including lowering.
        int state = phase < DownSeconds ? 0 : phase < DownSeconds + WarningSeconds ? 1 : 2;
        Color color = state == 0 ? new Color(0.13f, 1f, 0.57f) : state == 1 ? new Color(1f, 0.69f, 0.08f) : new Color(1f, 0.13f, 0.2f);
        if (signal) signal.color = color;
        if (bulbs == null) return;
        for (int i = 0; i < bulbs.Length; i++)
        {
            // Bulb i is lit when i % 3 equals the state, which matches the stacking Build gives
            // each side: the bottom bulb is for 0, the middle for 1 and the top for 2.
            if (bulbs[i]) bulbs[i].sharedMaterial = state == i % 3 ? signal : DarkBulb;
        }
    }

    Material DarkBulb => darkBulb;

    void OnDestroy()
    {
        // Frees only the materials Build created; floorMaterial and the kit's materials are not
        // listed.
        if (ownedMaterials == null) return;
        foreach (Material material in ownedMaterials)
        {
            if (material) Object.Destroy(material);
        }
    }

    public static FactoryDrawbridge Build(Transform parent, Bounds floor, float finishZ, Material floorMaterial)
    {
        // Returns null when the kit prefab or either named mesh is missing, and nothing is created
        // in that case.
        GameObject kit = Resources.Load<GameObject>("ObstacleCourseKit/Phase5/Drawbridge_Obstacle");
        if (!kit) return null;
        MeshFilter deck = null, rig = null;
        foreach (MeshFilter filter in kit.GetComponentsInChildren<MeshFilter>(true))
        {
            if (filter.name == "Cube.009") deck = filter; else if (filter.name == "Cube.010") rig = filter;
        }
        if (!deck || !rig) return null;

        Transform root = new GameObject("Factory Final Drawbridge").transform;
        root.SetParent(parent);
        // Places the hinge on the floor's top surface, centred across it, 8 m before finishZ.
        root.position = new Vector3(floor.center.x, floor.max.y, finishZ - 8f);
        float deckStart = floor.min.z - root.position.z;
        float exitStart = Length - 0.15f;
        // The waiting deck runs from the floor's near end to 0.15 m past the hinge, with its top
        // at y 0; for example, deckStart -20 gives a 20.15 m block centred at z -9.925. The exit
        // deck likewise starts 0.15 m before the leaf's end, so both decks overlap the leaf
        // slightly.
        Block(root, "Bridge Waiting Deck", new Vector3(0, -0.5f, (deckStart + 0.15f) * 0.5f), new Vector3(floor.size.x, 1, 0.15f - deckStart), floorMaterial);
        Block(root, "Bridge Exit Deck", new Vector3(0, -0.5f, (exitStart + floor.max.z - root.position.z) * 0.5f), new Vector3(floor.size.x, 1, floor.max.z - root.position.z - exitStart), floorMaterial);

        Transform leaf = new GameObject("Lifting Leaf").transform;
        leaf.SetParent(root, false);
        Transform deckPart = MeshPart(leaf, "Demo Orange Bridge Deck", deck);
        Bounds deckBounds = deck.sharedMesh.bounds;
        deckPart.localRotation = Quaternion.Euler(0, 90, 0);
        // Turns the kit mesh so its x extent lies along the bridge, then stretches it to 7 m long,
        // 0.36 m thick and 6.8 m wide.
        deckPart.localScale = new Vector3(Length / deckBounds.size.x, 0.36f / deckBounds.size.y, Width / deckBounds.size.z);
        // Subtracting the rotated, scaled bounds centre puts the deck's centre at leaf-local (0,
        // -0.18, 3.5), so it spans z 0 to 7 with its top at y 0.
        deckPart.localPosition = new Vector3(0, -0.18f, 3.5f) - deckPart.localRotation * Vector3.Scale(deckBounds.center, deckPart.localScale);
        MeshCollider collider = deckPart.gameObject.AddComponent<MeshCollider>();
        collider.sharedMesh = deck.sharedMesh;
        // The collider must be convex for ClosestPoint in TryGetSteepContact.
        collider.convex = true;
        Rigidbody body = leaf.gameObject.AddComponent<Rigidbody>();
        // Only ApplyPose moves the leaf; forces and gravity do not act on it.
        body.isKinematic = true;
        body.useGravity = false;
        body.interpolation = RigidbodyInterpolation.None;
        body.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;

        Transform frame = MeshPart(root, "Demo Pink Hinge Frame", rig);
        Bounds rigBounds = rig.sharedMesh.bounds;
        frame.localRotation = Quaternion.Euler(0, 90, 0);
        frame.localScale = new Vector3(0.256f, 0.35f / rigBounds.size.y, 0.44f);
        // Puts the top of the frame mesh at 0.035 m above the root.
        frame.localPosition = new Vector3(0, 0.035f - rigBounds.max.y * frame.localScale.y, -5.715278f * frame.localScale.x);
        MeshCollider platform = frame.gameObject.AddComponent<MeshCollider>();
        platform.sharedMesh = rig.sharedMesh;
        // The frame has no Rigidbody, so its concave collider stays static while the leaf swings.
        platform.convex = false;

        Material pink = Solid(new Color(1, 0.15f, 0.55f)), dark = Solid(new Color(0.07f, 0.09f, 0.19f)), bearing = Solid(new Color(0.69f, 0.8f, 0.84f));
        // Finds the floor width left on each side of the leaf. For example, a 12 m floor leaves
        // 2.6 m, so each rail is centred at ±4.7 and fills 3.4 to 6.0.
        float side = (floor.size.x - Width) * 0.5f;
        for (int direction = -1; direction <= 1; direction += 2)
        {
            Block(root, "Waiting Edge Rail " + direction, new Vector3(direction * (Width * 0.5f + side * 0.5f), 0.5f, -0.12f), new Vector3(side, 1, 0.24f), pink);
            GameObject pivot = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            pivot.name = "Hinge Bearing " + direction;
            pivot.transform.SetParent(root, false);
            pivot.transform.localPosition = new Vector3(direction * (Width * 0.5f + 0.3f), -0.06f, 0.06f);
            // Turns the cylinder so its axis runs along x, the hinge axis.
            pivot.transform.localRotation = Quaternion.Euler(0, 0, 90);
            pivot.transform.localScale = new Vector3(0.7f, 0.4f, 0.7f);
            pivot.GetComponent<Renderer>().sharedMaterial = bearing;
            Block(root, "Signal Post " + direction, new Vector3(direction * (Width * 0.5f + 0.7f), 0.85f, -1.9f), new Vector3(0.3f, 1.7f, 0.3f), dark);
            Block(root, "Signal Housing " + direction, new Vector3(direction * (Width * 0.5f + 0.7f), 1.76f, -1.9f), new Vector3(0.62f, 1.43f, 0.35f), dark);
        }

        FactoryDrawbridge bridge = root.gameObject.AddComponent<FactoryDrawbridge>();
        bridge.leaf = leaf;
        bridge.body = body;
        bridge.deckCollider = collider;
        bridge.clockOrigin = Time.time;
        // The bulbs, crossing lines and arrows all share this one unlit material, so the color set
        // in UpdateSignal recolors them together.
        bridge.signal = Solid(new Color(0.13f, 1f, 0.57f), true);
        bridge.darkBulb = Solid(new Color(0.07f, 0.12f, 0.14f));
        // Lists everything OnDestroy must free.
        bridge.ownedMaterials = new[] { pink, dark, bearing, bridge.signal, bridge.darkBulb };
        bridge.bulbs = new Renderer[6];
        for (int i = 0; i < 6; i++)
        {
            int direction = i < 3 ? -1 : 1, state = i % 3;
            GameObject bulb = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            bulb.name = "Bridge Signal " + i;
            bulb.transform.SetParent(root, false);
            bulb.transform.localPosition = new Vector3(direction * (Width * 0.5f + 0.7f), 1.34f + state * 0.43f, -2.13f);
            bulb.transform.localScale = Vector3.one * 0.34f;
            // Bulbs, signal lines and arrows have their primitive colliders disabled, so they are
            // purely visual.
            bulb.GetComponent<Collider>().enabled = false;
            bridge.bulbs[i] = bulb.GetComponent<Renderer>();
        }
        for (int lane = -1; lane <= 1; lane++)
        {
            float x = lane * 2.1f;
            Block(root, "Crossing Signal Line " + lane, new Vector3(x, 0.024f, -1.04f), new Vector3(1.65f, 0.018f, 0.12f), bridge.signal).GetComponent<Collider>().enabled = false;
            for (int sign = -1; sign <= 1; sign += 2)
            {
                GameObject arrow = Block(root, "Crossing Arrow " + lane + " " + sign, new Vector3(x + sign * 0.16f, 0.024f, -1.5f), new Vector3(0.12f, 0.018f, 0.48f), bridge.signal);
                arrow.transform.localRotation = Quaternion.Euler(0, sign * -42f, 0);
                arrow.GetComponent<Collider>().enabled = false;
            }
        }
        // These calls are needed because OnEnable ran before the fields were set; afterwards the
        // bridge is ready and its pose and lights match phase 0.
        bridge.Bind();
        bridge.ApplyPose(false);
        bridge.UpdateSignal();
        return bridge;
    }

    static Transform MeshPart(Transform parent, string name, MeshFilter source)
    {
        Transform part = new GameObject(name).transform;
        part.SetParent(parent, false);
        // Shares the kit's mesh and material array rather than creating new ones.
        part.gameObject.AddComponent<MeshFilter>().sharedMesh = source.sharedMesh;
        part.gameObject.AddComponent<MeshRenderer>().sharedMaterials = source.GetComponent<MeshRenderer>().sharedMaterials;
        return part;
    }

    static GameObject Block(Transform parent, string name, Vector3 position, Vector3 size, Material material)
    {
        // The primitive cube is 1 m per side with a BoxCollider, so localScale is the block's
        // size. The block stays solid unless the caller disables the collider.
        GameObject block = GameObject.CreatePrimitive(PrimitiveType.Cube);
        block.name = name;
        block.transform.SetParent(parent, false);
        block.transform.localPosition = position;
        block.transform.localScale = size;
        block.GetComponent<Renderer>().sharedMaterial = material;
        return block;
    }

    static Material Solid(Color color, bool unlit = false)
    {
        // Uses Sprites/Default for unlit signals and Standard otherwise; gloss is set only when
        // the shader has that property.
        Material material = new Material(Shader.Find(unlit ? "Sprites/Default" : "Standard"));
        material.color = color;
        if (material.HasProperty("_Glossiness")) material.SetFloat("_Glossiness", 0.28f);
        return material;
    }
}
