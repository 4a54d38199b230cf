/*
 * Builds the factory course (course index 4) and retrofits an already built factory scene in
 * place, so authored transforms stay where they are. Each Ensure, Remove and Upgrade method
 * returns early unless the course is 4 and worldRoot exists; most also skip tutorial mode. Each
 * one looks up named objects directly under worldRoot, then disables or destroys legacy pieces and
 * adds replacement subtrees. Disabled objects and new subtrees are reported to layoutRecorder when
 * it is present. Boolean fields keep several of these retrofits to one attempt per instance.
 * BuildCourse dispatches to the per-course builders, and the last members expose checkpoint,
 * race-start, finish and respawn access.
 */
using UnityEngine;

public partial class TumbleRush : MonoBehaviour
{
    /// <summary>
    /// Replaces the Final Assembly B platform with a generated drawbridge sized to that platform's
    /// world bounds. It then hides the demo leaf, the platform and any spinner and hub pair
    /// standing at the bridge's near edge.
    /// </summary>
    private void EnsureFactoryFinalDrawbridge()
    {
        // Transform.Find without a slash searches only direct children, so an existing "Factory
        // Final Drawbridge" child directly under worldRoot makes repeated calls do nothing.
        if (tutorialMode || courseIndex != 4 || !worldRoot
            || worldRoot.Find("Factory Final Drawbridge")) return;
        Transform assemblyB = worldRoot.Find("Final Assembly B");
        if (!assemblyB) return;
        MeshFilter sourceFilter = assemblyB.GetComponent<MeshFilter>();
        Renderer structureRenderer = assemblyB.GetComponent<Renderer>();
        if (!sourceFilter || !sourceFilter.sharedMesh || !structureRenderer) return;

        // The mesh bounds are local. Transforming only min and max would give a wrong box once
        // assemblyB is rotated or negatively scaled, so all eight corners are transformed and
        // encapsulated.
        Bounds localBounds = sourceFilter.sharedMesh.bounds;
        // The box is seeded with zero size at a real corner rather than with a default Bounds,
        // which would wrongly pull the world origin into the box.
        Bounds worldBounds = new Bounds(assemblyB.TransformPoint(localBounds.min), Vector3.zero);
        for (int i = 0; i < 8; i++)
        {
            // The bits of i pick each axis from min or max. For example, i = 5 (binary 101) gives
            // (max.x, min.y, max.z), so i from 0 to 7 covers every corner once.
            Vector3 corner = new Vector3(
                (i & 1) == 0 ? localBounds.min.x : localBounds.max.x,
                (i & 2) == 0 ? localBounds.min.y : localBounds.max.y,
                (i & 4) == 0 ? localBounds.min.z : localBounds.max.z);
            worldBounds.Encapsulate(assemblyB.TransformPoint(corner));
        }

        // If the build returns null, the method stops here, before anything is disabled, so the
        // course keeps its old platform.
        FactoryDrawbridge bridge = FactoryDrawbridge.Build(
            worldRoot, worldBounds, finishGateZ, structureRenderer.sharedMaterial);
        if (!bridge) return;

        // Remove only the original demonstration leaf from the live/practice
        // scene. No surviving authored transform is rebuilt or respaced.
        Transform demoLeaf = worldRoot.Find("Final Drawbridge - Demo Kit");
        // The leaf is deactivated rather than destroyed, and only its active state is recorded, so
        // its transform data stays untouched.
        if (demoLeaf)
        {
            demoLeaf.gameObject.SetActive(false);
            if (layoutRecorder != null) layoutRecorder.RecordActiveStateOnly(demoLeaf);
        }

        assemblyB.gameObject.SetActive(false);
        if (layoutRecorder != null) layoutRecorder.RecordActiveStateOnly(assemblyB);
        // Inactive spinners are included. Only spinners parented directly to worldRoot whose world
        // z lies in [min.z, min.z + 3] are hidden, so with min.z = 217 the window is 217 to 220.
        foreach (Spinner spinner in worldRoot.GetComponentsInChildren<Spinner>(true))
        {
            if (spinner.transform.parent != worldRoot) continue;
            float z = spinner.transform.position.z;
            if (z < worldBounds.min.z || z > worldBounds.min.z + 3f) continue;
            spinner.gameObject.SetActive(false);
            if (layoutRecorder != null)
                layoutRecorder.RecordActiveStateOnly(spinner.transform);
            // The hub test compares world x and z with a 0.05 tolerance and ignores y, so a hub
            // stacked at the same ground position as the spinner is caught.
            foreach (Transform child in worldRoot)
            {
                // Legacy spinners used a same-position hub; standalone hubs stay.
                if (child.name != "Hub"
                    || Mathf.Abs(child.position.z - spinner.transform.position.z) >= 0.05f
                    || Mathf.Abs(child.position.x - spinner.transform.position.x) >= 0.05f)
                    continue;
                child.gameObject.SetActive(false);
                if (layoutRecorder != null) layoutRecorder.RecordActiveStateOnly(child);
            }
        }
        // The whole bridge subtree is registered once, after all the disabling, so the recorder
        // sees the finished hierarchy.
        if (layoutRecorder != null) layoutRecorder.TrackAdditionalSubtree(bridge.transform);
        Debug.Log("Final drawbridge: aligned demo leaf, real water gap, traffic signals and a safe waiting deck. Other course transforms preserved.");
    }
    /// <summary>
    /// Adds four alternating punch rows across Final Assembly A, built from meshes in the
    /// Punch_Obstacle resource prefab, and hides the two demo punch kits.
    /// </summary>
    private void EnsureFactoryPunchGauntlet()
    {
        // A direct child named "Factory Punch Gauntlet" already present makes the call do nothing,
        // since that is the root created below.
        if (tutorialMode || courseIndex != 4 || !worldRoot
            || worldRoot.Find("Factory Punch Gauntlet")) return;
        Transform assemblyA = worldRoot.Find("Final Assembly A");
        GameObject prefab = Resources.Load<GameObject>(
            "ObstacleCourseKit/Phase5/Punch_Obstacle");
        // All prerequisites are checked before any object is created, so a failure leaves no
        // half-built gauntlet. ground is the renderer bounds of assembly A in world space.
        if (!assemblyA || !prefab
            || !TryGetRendererBounds(assemblyA.gameObject, out Bounds ground)) return;

        Transform gauntlet = new GameObject("Factory Punch Gauntlet").transform;
        gauntlet.SetParent(worldRoot, false);
        // The root sits on the top surface of the platform at its centre, and every row also uses
        // ground.max.y as its deck height.
        gauntlet.position = new Vector3(ground.center.x, ground.max.y, ground.center.z);
        // These are per-row phase offsets, passed unchanged into each gate's Configure.
        float[] phases = { 0f, 1.15f, 0.45f, 1.95f };
        for (int i = 0; i < 4; i++)
        {
            // Even rows get +1 and odd rows −1, so strike directions alternate row by row.
            float direction = i % 2 == 0 ? 1f : -1f;
            Transform row = new GameObject("Punch Row " + (i + 1).ToString("00")).transform;
            row.SetParent(gauntlet, false);
            // Rows are spaced evenly from min.z + 3 to max.z − 4.1. For a platform spanning z 197
            // to 217, i / 3 gives rows at 200, 204.3, 208.6 and 212.9.
            row.position = new Vector3(ground.center.x, ground.max.y,
                Mathf.Lerp(ground.min.z + 3f, ground.max.z - 4.1f, i / 3f));
            // This half-width, inset 0.4 from the platform edge, is handed to the gate.
            float deckHalfX = ground.extents.x - 0.4f;
            // The housing sits 1.45 past the deck edge on the side opposite direction. With
            // extents.x = 9 and direction = +1, startX is −10.45.
            float startX = -direction * (ground.extents.x + 1.45f);
            float housingZ = 0f;
            Vector3 housingSize = new Vector3(2.6f, 2.8f, 2.8f);

            // A centre height of 1.4 is half of the 2.8 housing height, so the housing's base sits
            // on the row's deck level. The collider below uses the same size as the visual.
            Transform housing = FactoryPunchPiece(prefab, "Cube", row,
                "Fixed Housing", new Vector3(startX, 1.4f, housingZ),
                housingSize, direction);
            housing.gameObject.AddComponent<BoxCollider>().size = housingSize;

            // The collar sits 1.43 from the housing centre toward the deck, just inside the
            // housing's inner face, which lies 1.3 away at half of its 2.6 width.
            FactoryPunchPiece(prefab, "Cube.001", row,
                "Pressure Collar",
                new Vector3(startX + direction * 1.43f, 1.35f, housingZ),
                new Vector3(0.35f, 1.7f, 1.7f), direction);

            // Box takes world coordinates, so the row's position is added here, and SetParent
            // keeps that world pose. Its collider is then disabled, making the mount visual only.
            GameObject edgeMount = Box("Piston Edge Mount",
                row.position + new Vector3(startX + direction * 0.3f, -0.22f, housingZ),
                new Vector3(3.1f, 0.44f, 3.1f), Dark);
            edgeMount.transform.SetParent(row, true);
            edgeMount.GetComponent<Collider>().enabled = false;

            // The fist starts at the row centre, 1.35 up. The gate receives this transform and
            // owns its motion afterwards.
            Transform head = FactoryPunchPiece(prefab, "Cube.002", row,
                "Moving Fist", Vector3.up * 1.35f, FactoryPunchGate.HeadSize, direction);
            BoxCollider headCollider = head.gameObject.AddComponent<BoxCollider>();
            headCollider.size = FactoryPunchGate.HeadSize;
            // A kinematic, gravity-free body means physics never moves the fist. Speculative
            // continuous detection is the continuous mode Unity allows for kinematic bodies.
            Rigidbody headBody = head.gameObject.AddComponent<Rigidbody>();
            headBody.isKinematic = true;
            headBody.useGravity = false;
            headBody.interpolation = RigidbodyInterpolation.None;
            headBody.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;

            // The cylinder's default long axis is y. A 90° roll about z lays it along x, the
            // strike axis, and it is handed to the gate with the head.
            Transform shaft = Cylinder("Telescopic Shaft", row.position,
                new Vector3(0.34f, 0.2f, 0.34f), new Color(0.65f, 0.72f, 0.8f)).transform;
            shaft.SetParent(row, true);
            shaft.localRotation = Quaternion.Euler(0f, 0f, 90f);

            // One material instance is shared by both stripes, all three arrows and the gate, so a
            // change made to it through the gate shows on all of them.
            Material hazard = WindMat(new Color(0.13f, 1f, 0.63f, 0.86f));
            // side takes only −1 and 1, giving two lines at z ±1.49 that span the platform width
            // minus 0.2. Their colliders are disabled so they never block players.
            for (int side = -1; side <= 1; side += 2)
            {
                GameObject stripe = Box("Punch Warning Line",
                    row.position + new Vector3(0f, 0.018f, side * 1.49f),
                    new Vector3(ground.size.x - 0.2f, 0.018f, 0.13f),
                    Color.white);
                stripe.transform.SetParent(row, true);
                stripe.GetComponent<Renderer>().sharedMaterial = hazard;
                stripe.GetComponent<Collider>().enabled = false;
            }
            // Three arrows at local x −4, 0 and 4 along the row.
            for (int arrow = 0; arrow < 3; arrow++)
            {
                FactoryWindArrow(row, "Strike Direction " + arrow,
                    new Vector3(-4f + 4f * arrow, 0.035f, 0f), direction, hazard);
            }

            FactoryPunchGate gate = row.gameObject.AddComponent<FactoryPunchGate>();
            gate.Configure(i, direction, deckHalfX, phases[i], head, shaft, hazard);
        }

        // The old demo punches are deactivated, not destroyed, with only their active state
        // recorded. Missing ones are skipped.
        foreach (string sourceName in new[] { "Assembly Punch A - Demo Kit", "Assembly Punch B - Demo Kit" })
        {
            Transform old = worldRoot.Find(sourceName);
            if (!old) continue;
            old.gameObject.SetActive(false);
            if (layoutRecorder != null) layoutRecorder.RecordActiveStateOnly(old);
        }
        if (layoutRecorder != null) layoutRecorder.TrackAdditionalSubtree(gauntlet);
        Debug.Log("Final assembly upgraded: four alternating full-width punches, fixed housings, warning lights and timed crossing windows. Other authored transforms preserved.");
    }

    /// <summary>
    /// Creates an empty root under parent at the local position centre, then adds a child that
    /// shows the named prefab mesh, scaled so its bounds match size exactly and centred on the
    /// root.
    /// </summary>
    private Transform FactoryPunchPiece(GameObject prefab, string sourceName,
        Transform parent, string name, Vector3 centre, Vector3 size,
        float direction)
    {
        MeshFilter source = null;
        // The first MeshFilter named sourceName in the prefab is used, inactive ones included.
        foreach (MeshFilter filter in prefab.GetComponentsInChildren<MeshFilter>(true))
        {
            if (filter.name != sourceName) continue;
            source = filter;
            break;
        }
        Transform root = new GameObject(name).transform;
        root.SetParent(parent, false);
        root.localPosition = centre;
        // When the mesh is missing, an error is logged and the empty root is still returned, so
        // callers that add colliders to it keep working.
        if (!source || !source.sharedMesh)
        {
            Debug.LogError("Punch mesh missing: " + sourceName);
            return root;
        }
        GameObject child = new GameObject("Demo Kit Mesh");
        child.transform.SetParent(root, false);
        Mesh mesh = source.sharedMesh;
        Vector3 sourceSize = mesh.bounds.size;
        // Each axis is fitted on its own, so proportions may change. A source size of (2, 4, 1)
        // with a target of (2.6, 2.8, 2.8) gives a scale of (1.3, 0.7, 2.8).
        Vector3 scale = new Vector3(size.x / sourceSize.x, size.y / sourceSize.y,
            size.z / sourceSize.z);
        child.transform.localScale = scale;
        // Face the traffic direction and centre the scaled mesh bounds on root.
        child.transform.localRotation = Quaternion.Euler(
            0f, direction > 0f ? 180f : 0f, 0f);
        // The bounds centre is scaled, then rotated, then negated, so after the child's own scale
        // and rotation the mesh's bounds centre lands exactly on the root origin.
        child.transform.localPosition = -(child.transform.localRotation
            * Vector3.Scale(mesh.bounds.center, scale));
        child.AddComponent<MeshFilter>().sharedMesh = mesh;
        // The materials are read from a MeshRenderer on the source mesh's object; the mesh itself
        // is shared, not copied.
        child.AddComponent<MeshRenderer>().sharedMaterials = source.GetComponent<MeshRenderer>().sharedMaterials;
        return root;
    }

    /// <summary>
    /// Builds the factory course from scratch using world positions along +z. The retrofit methods
    /// below repeat several of these positions and names, so edits here need matching edits there.
    /// </summary>
    private void BuildPipeworkFactory()
    {
        // The lane x values and roller z values are the same ones used by
        // UpgradeLegacyFactoryBridgeRollers.
        float[] lanes = { -3.2f, 0f, 3.2f };
        float[] rollerZs = { 113.3f, 116.4f, 119.5f };
        Color[] tones = { Pink, Yellow, Cyan };
        Box("Factory Start", new Vector3(0, 0, 0), new Vector3(18, 1, 16), Purple);
        Box("Loading Conveyor A", new Vector3(0, 0, 18), new Vector3(18, 1, 20), Cyan);
        Box("Loading Conveyor B", new Vector3(0, 0, 38), new Vector3(18, 1, 20), Yellow);
        Box("Press Hall", new Vector3(0, 0, 59), new Vector3(18, 1, 20), Pink);
        Box("Press Hall Exit", new Vector3(0, 0, 78), new Vector3(18, 1, 16), Purple);
        Box("Roller Intake", new Vector3(0, 0, 96), new Vector3(18, 1, 18), Cyan);
        GameObject beltA = RecoveredPart("Conveyor_Belt_Obstacle", "Conveyor Belt A", new Vector3(0, 0.52f, 17), new Vector3(15, 1.25f, 15), Vector3.zero, false);
        GameObject beltB = RecoveredPart("Conveyor_Belt_Obstacle", "Conveyor Belt B", new Vector3(0, 0.52f, 38), new Vector3(15, 1.25f, 15), Vector3.zero, false);
        SetRecoveredMeshScale(beltA, "Conveyor_Belt_Obstacle", new Vector3(1.3911f, 1f, 1.4893f));
        SetRecoveredMeshScale(beltB, "Conveyor_Belt_Obstacle", new Vector3(1.4144f, 1f, 1f));
        ConfigureConveyor(beltA, "Conveyor Belt A", Vector3.back, 2.8f, new Vector2(-0.58f, 0f));
        ConfigureConveyor(beltB, "Conveyor Belt B", Vector3.back, 2.8f, new Vector2(-0.58f, 0f));
        // Press Hall uses two alternating swing hammers.
        MovingBar(new Vector3(-3.4f, 1.45f, 30), 6.2f, 5.40f, 1.28f, Pink, 0f);
        // These hammer positions, rotations and phases are duplicated in
        // UpgradeLegacyFactoryHammers. The right hammer is turned 180° and offset by π.
        FactoryHammer("Factory Hammer Left", new Vector3(-2.6f, 0.5f, 57f), Vector3.zero, 0f);
        FactoryHammer("Factory Hammer Right", new Vector3(2.6f, 0.5f, 65f), new Vector3(0f, 180f, 0f), Mathf.PI);
        // The same centre (z = 78), speed and size arguments are used by
        // UpgradeLegacyFactoryCrossSpinner, which also clears old spinners and hubs within 1.5 of
        // this centre.
        FactoryCrossSpinner(new Vector3(0, 0, 78), 88f, 15.8f);
        FactoryWindCorridor();
        // z = 103.4 is also the fallback position in UpgradeLegacyFactoryLanePistons.
        FactoryLanePistonGate(new Vector3(0, 0, 103.4f));
        for (int i = 0; i < 3; i++)
        {
            float x = lanes[i];
            // Three separate 2.75-wide deck strips, one per lane, instead of one full-width floor.
            Box("Pipe Bridge Lane " + (i + 1).ToString("00"), new Vector3(x, 0f, 117f), new Vector3(2.75f, 1f, 24f), tones[i]);
            // One bridge roller per lane, staggered along the bridge.
            FactoryBridgeRoller(i, new Vector3(x, 1.06f, rollerZs[i]));
        }
        Box("Reactor Landing", new Vector3(0, 0, 139), new Vector3(18, 1, 20), Purple);
        Box("Vent Chamber", new Vector3(0, 0, 157), new Vector3(18, 1, 16), Cyan);
        Box("Vent Landing", new Vector3(0, 0, 187), new Vector3(18, 1, 20), Yellow);
        for (int i = 0; i < 3; i++)
        {
            float x = lanes[i];
            RecoveredPart("Jump_Pad_Obstacle", "Demo Jump Pad " + (i + 1).ToString("00"), new Vector3(x, 0.52f, 158.5f), new Vector3(2.5f, 0.45f, 2.5f), Vector3.zero, false);
            // Each lane gets a jump pad and a vent running from z 162 to 179 at that lane's x.
            AirVent("FACTORY VENT " + (i + 1).ToString("00"), new Vector3(x, 0.4f, 162f), new Vector3(x, 1.55f, 179f), 1.18f, 4.9f);
        }
        RecoveredPart("Fan_Obstacle", "Vent Turbine L", new Vector3(-7.1f, 0.5f, 157), new Vector3(3.3f, 4.7f, 3.3f), new Vector3(0, 90f, 0), false);
        RecoveredPart("Fan_Obstacle", "Vent Turbine R", new Vector3(7.1f, 0.5f, 157), new Vector3(3.3f, 4.7f, 3.3f), new Vector3(0, -90f, 0), false);
        // EnsureFactoryPunchGauntlet and EnsureFactoryFinalDrawbridge find these two platforms by
        // these exact names.
        Box("Final Assembly A", new Vector3(0, 0, 207), new Vector3(18, 1, 20), Pink);
        Box("Final Assembly B", new Vector3(0, 0, 224), new Vector3(16, 1, 14), Purple);
        // The two punches sit on opposite sides with opposite yaw. The second uses a slightly
        // higher speed and a phase of π, so they do not move in step.
        GameObject punchA = RecoveredPart("Punch_Obstacle", "Assembly Punch A", new Vector3(-5.2f, 0.5f, 203f), new Vector3(4.4f, 3.2f, 3.8f), new Vector3(0f, 90f, 0f), true);
        if (punchA)
        {
            Mover mover = punchA.AddComponent<Mover>();
            mover.axis = Vector3.right;
            mover.distance = 5.1f;
            mover.speed = 1.5f;
        }
        GameObject punchB = RecoveredPart("Punch_Obstacle", "Assembly Punch B", new Vector3(5.2f, 0.5f, 212f), new Vector3(4.4f, 3.2f, 3.8f), new Vector3(0f, -90f, 0f), true);
        if (punchB)
        {
            Mover mover = punchB.AddComponent<Mover>();
            mover.axis = Vector3.right;
            mover.distance = 5.1f;
            mover.speed = 1.72f;
            mover.phase = Mathf.PI;
        }
        RecoveredPart("Drawbridge_Obstacle", "Final Drawbridge", new Vector3(0, 0.52f, 223), new Vector3(14.5f, 2.1f, 12.5f), Vector3.zero, false);
        Spinner(new Vector3(0, 1, 218), -126f, 8.2f);
        // The finish arena is built with a width of 15 at z = 229.
        BuildFinishArena(15f, 229f, Cyan);
        // A single wide water plane at y = −5 spans the whole course length under the platforms.
        AddWater(new Vector3(0, -5, 112), new Vector3(220, 1, 300), new Color(0.035f, 0.55f, 0.82f));
    }
    /// <summary>
    /// Destroys the tagged decorative arches that are direct children of worldRoot, once per
    /// instance.
    /// </summary>
    private void RemoveLegacyFactoryArches()
    {
        // Destroy only the tagged old decorative arches; every surviving
        // route/item object remains untouched.
        if (factoryArchesCleaned || courseIndex != 4 || !worldRoot) return;
        // The flag is set before the search, so a call that finds nothing still prevents any later
        // attempt. Destroy is deferred to the end of the frame.
        factoryArchesCleaned = true;
        string[] legacy = { "Factory Entry Arch", "Press Hall Arch",
            "Roller Hall Arch", "Reactor Arch", "Exhaust Arch" };
        int removed = 0;
        foreach (string stem in legacy)
        {
            Transform t = worldRoot.Find(stem + " - Demo Kit");
            if (!t) continue;
            Destroy(t.gameObject);
            removed++;
        }
        if (removed > 0)
            Debug.Log("Removed " + removed +
                " obsolete decorative arches without rebuilding the course.");
    }
    /// <summary>
    /// Destroys the listed legacy pipe roots found directly under worldRoot, once per instance,
    /// with the flag set before the search.
    /// </summary>
    private void RemoveLegacyFactoryPipes()
    {
        // Remove only these tagged legacy pipe roots; no existing
        // checkpoint/obstacle is rebuilt.
        if (factoryPipesCleaned || courseIndex != 4 || !worldRoot) return;
        factoryPipesCleaned = true;
        string[] legacy = { "Supply Pipe L", "Supply Pipe R",
            "Exhaust Pipe L", "Exhaust Pipe R",
            "Overhead Pipe 01", "Overhead Pipe 02", "Overhead Pipe 03" };
        int removed = 0;
        foreach (string name in legacy)
        {
            Transform t = worldRoot.Find(name);
            if (!t) continue;
            Destroy(t.gameObject);
            removed++;
        }
        if (removed > 0)
            Debug.Log("Removed " + removed +
                " obsolete long decorative pipes without rebuilding the course.");
    }
    /// <summary>
    /// Destroys every "MovingBar" at any depth under worldRoot, inactive ones included, whose world
    /// z lies between 34 and 48. Bars elsewhere, for example one at z = 30, are left alone.
    /// </summary>
    private void RemoveLegacyFactoryPurpleConveyorBar()
    {
        // Delete just the obsolete bar; gameplay/scenery remain untouched.
        if (factoryPurpleConveyorBarCleaned || courseIndex != 4 || !worldRoot) return;
        factoryPurpleConveyorBarCleaned = true;
        int removed = 0;
        // The array is a snapshot, and Destroy is deferred, so destroying during the loop does not
        // disturb the iteration.
        foreach (Transform t in worldRoot.GetComponentsInChildren<Transform>(true))
        {
            if (t == worldRoot || t.name != "MovingBar") continue;
            if (t.position.z < 34f || t.position.z > 48f) continue;
            Destroy(t.gameObject);
            removed++;
        }
        if (removed > 0)
            Debug.Log("Removed the obsolete purple moving bar from Conveyor Belt B without rebuilding the course.");
    }
    /// <summary>
    /// Destroys the press hammers and makes sure both swing hammers exist and are configured with
    /// the same rotation and phase that BuildPipeworkFactory uses.
    /// </summary>
    private void UpgradeLegacyFactoryHammers()
    {
        // Idempotently replace the two former press hammers without
        // shifting any surviving route, pit, checkpoint or end-zone transform.
        if (tutorialMode || courseIndex != 4 || !worldRoot) return;
        Transform oldLeft = worldRoot.Find("Factory Hammer Left - Demo Kit");
        Transform oldRight = worldRoot.Find("Factory Hammer Right - Demo Kit");
        bool alreadyUpgraded = oldLeft && oldRight
            && oldLeft.GetComponent<FactorySwingHammer>()
            && oldRight.GetComponent<FactorySwingHammer>();
        // The method skips only when the flag is set and both hammers already carry
        // FactorySwingHammer. If a hammer loses that component, a later call reconfigures it.
        if (factoryHammersUpgraded && alreadyUpgraded) return;
        factoryHammersUpgraded = true;
        int changed = 0;
        foreach (string name in new[] { "Press Hammer A - Demo Kit", "Press Hammer B - Demo Kit" })
        {
            Transform old = worldRoot.Find(name);
            if (!old) continue;
            Destroy(old.gameObject);
            changed++;
        }
        // A missing hammer is built fresh and counted. An existing one is reconfigured in place,
        // which is not counted, so the log appears only when something was removed or created.
        if (!oldLeft)
        {
            FactoryHammer("Factory Hammer Left", new Vector3(-2.6f, 0.5f, 57f), Vector3.zero, 0f);
            changed++;
        }
        else ConfigureFactoryHammer(oldLeft.gameObject, Vector3.zero, 0f);
        if (!oldRight)
        {
            FactoryHammer("Factory Hammer Right", new Vector3(2.6f, 0.5f, 65f), new Vector3(0f, 180f, 0f), Mathf.PI);
            changed++;
        }
        else ConfigureFactoryHammer(oldRight.gameObject, new Vector3(0f, 180f, 0f), Mathf.PI);
        if (changed > 0)
            Debug.Log("Upgraded the press hall to two enlarged, alternating swing hammers without rebuilding the course.");
    }
    /// <summary>
    /// Replaces the old single-blade spinner near z = 78 with the cross spinner, unless a complete
    /// cross spinner with both arms is already there.
    /// </summary>
    private void UpgradeLegacyFactoryCrossSpinner()
    {
        // Idempotently retrofit the post-vent exit spinner. Existing
        // checkpoints, pits, hubs, end zones and the other spinner remain.
        if (tutorialMode || courseIndex != 4 || !worldRoot) return;
        Transform old = worldRoot.Find("Factory Cross Spinner");
        bool alreadyUpgraded = old && old.GetComponent<FactoryCrossSpinner>()
            && old.Find("Factory Cross Spinner Arm A")
            && old.Find("Factory Cross Spinner Arm B");
        // A complete spinner sets the flag even on a first call. Otherwise only one replacement is
        // tried per instance.
        if (alreadyUpgraded) { factoryCrossSpinnerUpgraded = true; return; }
        if (factoryCrossSpinnerUpgraded) return;
        factoryCrossSpinnerUpgraded = true;
        // Remove only the old single-blade spinner and its logical hub; never
        // shift adjacent checkpoints, cards, pits, finish, or item objects.
        int removed = 0;
        // Only direct children of worldRoot named "Spinner" or "Hub" within 1.5 of x = 0 and z =
        // 78 are destroyed, which leaves spinners and hubs elsewhere in place.
        foreach (Transform t in worldRoot.GetComponentsInChildren<Transform>(true))
        {
            if (t == worldRoot || t.parent != worldRoot) continue;
            bool spinner = t.name == "Spinner";
            bool hub = t.name == "Hub";
            if (!spinner && !hub) continue;
            if (Mathf.Abs(t.position.x) > 1.5f
                || Mathf.Abs(t.position.z - 78f) > 1.5f) continue;
            Destroy(t.gameObject);
            removed++;
        }
        if (old) Destroy(old.gameObject);
        FactoryCrossSpinner(new Vector3(0f, 0f, 78f), 88f, 15.8f);
        Debug.Log("Replaced the undersized centre spinner with a low, full-width cross turnstile without rebuilding the course (" + removed + " legacy parts removed).");
    }
    /// <summary>
    /// Takes one of three paths: return if a ready three-piston gate exists; coordinate three
    /// existing pistons with a controller; or, once per instance, destroy the drum and old group
    /// and build a new gate.
    /// </summary>
    private void UpgradeLegacyFactoryLanePistons()
    {
        // Idempotently replace the rotary drum with three lane-aligned
        // pistons. Untouched route, checkpoints, pits, spinner, and finish
        // transforms remain intact.
        if (tutorialMode || courseIndex != 4 || !worldRoot) return;
        Transform oldGroup = worldRoot.Find("Factory Lane Piston Gate");
        FactoryLanePiston[] oldPistons = oldGroup
            ? oldGroup.GetComponentsInChildren<FactoryLanePiston>(true)
            : null;
        FactoryLanePistonGateController oldController = oldGroup
            ? oldGroup.GetComponent<FactoryLanePistonGateController>()
            : null;
        // Both checks on oldController use Unity's overloaded null test, so a destroyed controller
        // counts as missing.
        if (oldPistons != null && oldPistons.Length == 3
            && oldController != null && oldController.ReadyForRace)
        {
            factoryLanePistonsUpgraded = true; return;
        }

        // Existing three-piston roots are kept and coordinated by a gate
        // controller instead of being rebuilt.
        if (oldGroup && oldPistons != null && oldPistons.Length == 3)
        {
            foreach (FactoryLanePiston legacy in oldPistons)
                legacy.PrepareForCoordinatedGate();
            if (!oldController)
                oldController = oldGroup.gameObject
                    .AddComponent<FactoryLanePistonGateController>();
            oldController.Configure(oldPistons);
            factoryLanePistonsUpgraded = true;
            Debug.Log("Coordinated the existing lane pistons: two block, one opens, with rapid random switching.");
            return;
        }

        if (factoryLanePistonsUpgraded) return;
        factoryLanePistonsUpgraded = true;
        int removed = 0;
        Transform olderDrum = worldRoot.Find("Factory Rotary Drum - Demo Kit");
        if (olderDrum)
        {
            Destroy(olderDrum.gameObject);
            removed++;
        }
        // The old group's world position is kept before it is destroyed. A group with, say, two
        // pistons is rebuilt at its own spot rather than at the 103.4 default.
        Vector3 gatePosition = oldGroup ? oldGroup.position : new Vector3(0f, 0f, 103.4f);
        if (oldGroup)
        {
            Destroy(oldGroup.gameObject);
            removed++;
        }
        FactoryLanePistonGate(gatePosition);
        Debug.Log("Replaced the decorative rotary drum with three alternating lane pistons without rebuilding the course (" + removed + " obsolete roots removed).");
    }
    /// <summary>
    /// Keeps the wind corridor only when it has exactly two side-wind zones and each zone has an
    /// animated fan; otherwise it rebuilds the corridor.
    /// </summary>
    private void UpgradeLegacyFactoryWindCorridor()
    {
        // Idempotently rebuild the wind corridor without shifting any
        // surviving route, pit, item or checkpoint transform. A corridor
        // whose zones lack an animated fan is replaced.
        if (tutorialMode || courseIndex != 4 || !worldRoot) return;
        Transform kitGroup = worldRoot.Find("Factory Wind Corridor");
        FactorySideWindZone[] zones = kitGroup
            ? kitGroup.GetComponentsInChildren<FactorySideWindZone>(true)
            : null;
        bool kitReady = zones != null && zones.Length == 2;
        // A single zone without an animated fan marks the whole corridor as not ready.
        if (kitReady) foreach (FactorySideWindZone zone in zones)
            if (!zone.HasAnimatedFan) { kitReady = false; break; }
        if (kitReady)
        {
            factoryWindCorridorUpgraded = true; return;
        }
        // A retrofitted kit corridor may predate the directed-fan correction;
        // replace only this corridor, never the surrounding checkpoints.
        if (kitGroup)
        {
            factoryWindCorridorUpgraded = true;
            Destroy(kitGroup.gameObject);
            FactoryWindCorridor();
            Debug.Log("Oriented both intake fans toward their lanes and synchronized their rotors with the gusts.");
            return;
        }
        // Only a completely missing corridor is guarded by the flag, so it is added at most once
        // per instance.
        if (factoryWindCorridorUpgraded) return;
        factoryWindCorridorUpgraded = true;
        FactoryWindCorridor();
        Debug.Log("Added the alternating, telegraphed intake wind corridor without rebuilding the course.");
    }
    /// <summary>
    /// Runs without a flag. The first loop stops at the first roller that is missing or not ready,
    /// and any such roller causes all three rollers to be reconfigured or built.
    /// </summary>
    private void UpgradeLegacyFactoryBridgeRollers()
    {
        // Configure the three bridge rollers in place with their lane, phase
        // and speed defaults: no bridge lane, pit, spinner, route or
        // checkpoint moves.
        if (tutorialMode || courseIndex != 4 || !worldRoot) return;
        float[] lanes = { -3.2f, 0f, 3.2f };
        float[] zs = { 113.3f, 116.4f, 119.5f };
        bool allReady = true;
        for (int i = 0; i < 3; i++)
        {
            Transform existing = worldRoot.Find("Bridge Roller " + (i + 1).ToString("00") + " - Demo Kit");
            FactoryBridgeRoller roller = existing
                ? existing.GetComponent<FactoryBridgeRoller>() : null;
            if (!roller || !roller.ReadyForRace) { allReady = false; break; }
        }
        if (allReady) return;
        int upgraded = 0;
        // Rollers that are already ready are reconfigured too, so upgraded is always 3 once this
        // loop runs.
        for (int i = 0; i < 3; i++)
        {
            Vector3 position = new Vector3(lanes[i], 1.06f, zs[i]);
            Transform existing = worldRoot.Find("Bridge Roller " + (i + 1).ToString("00") + " - Demo Kit");
            if (existing) ConfigureFactoryBridgeRoller(existing.gameObject, i, position);
            else FactoryBridgeRoller(i, position);
            upgraded++;
        }
        Debug.Log("Upgraded " + upgraded + " bridge rollers in place: full-lane return travel, alternating phases and slow/medium/fast speeds.");
    }
    private void BuildCourse()
    {
        // Tutorial mode always builds the neon circuit, whatever courseIndex holds.
        if (tutorialMode)
        {
            BuildNeonCircuit();
            return;
        }
        switch (courseIndex)
        {
            case 1: BuildSkySprint(); break;
            case 2: BuildSpinnerHarbor(); break;
            case 3: BuildTurboTiles(); break;
            case 4: BuildPipeworkFactory(); break;
            case TidalTrailCourseIndex: BuildTidalTrail(); break;
            case 6: BuildBalanceBay(); break;
            case 7: BuildJungleRoll(); break;
            case 8: BuildOverUnder(); break;
            case 9: BuildSpinCircuit(); break;
            case 10: BuildFrostPeaks(); break;
            case 11: BuildEmberRun(); break;
            // Any unlisted index, including 0, falls back to the neon circuit.
            default: BuildNeonCircuit(); break;
        }
    }
    public void SetCheckpoint(Vector3 p)
    {
        // The value is stored as given, with no check against the course.
        checkpoint = p;
    }
    public bool RaceStarted
    {
        // This is always true in tutorial mode, which never waits for a race start.
        get { return tutorialMode || raceStarted; }
    }
    public bool HasFinished(Player racer)
    {
        // A null or destroyed racer gives false. Either a placement entry or a positive qualified
        // place counts as finished.
        return racer && (placements.ContainsKey(racer) || racer.QualifiedPlace > 0);
    }
    public void Respawn()
    {
        // Respawns the local player through the Player overload.
        Respawn(player);
    }
}
