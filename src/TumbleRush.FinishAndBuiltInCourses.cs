/*
 * Builds course geometry at runtime: wind vents, the finish arena, water fall zones and four
 * hand-placed built-in courses. Each course method lays out platforms and hazards with the Box,
 * Cylinder, Spinner and MovingBar helpers. It then calls BuildFinishArena and AddWater, either
 * directly or through FinishCourse. BuildFinishArena first tries to place the obstacle-kit finish
 * prefab, and only if that fails builds its own posts and header tiles. It also clears and refills
 * finishWaitingSpots and sets finishGateZ, so the last call made during a build decides both
 * values.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class TumbleRush : MonoBehaviour {
    /// <summary>
    /// Builds one launch vent: a solid base tube, decorative discs without colliders, an AirVent
    /// component configured with the landing point and flight shape, and a trigger volume that
    /// points back to that component.
    /// </summary>
    private void AirVent(string name, Vector3 position, Vector3 destination, float travelTime, float arcHeight) {
        GameObject vent = new GameObject(name);
        vent.transform.SetParent(worldRoot);
        vent.transform.position = position;

        GameObject tube = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        tube.name = "Blue Vent Tube";
        tube.transform.SetParent(vent.transform, false);
        // The cylinder primitive is 2 units tall, so a y scale of 0.35 makes the tube 0.7 tall
        // with its top at local y 0.35. The opening disc at 0.37 sits just above it.
        tube.transform.localScale = new Vector3(2f, 0.35f, 2f);
        tube.GetComponent<Renderer>().material = Mat(Cyan);

        GameObject opening = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        opening.name = "Vent Opening";
        opening.transform.SetParent(vent.transform, false);
        opening.transform.localPosition = new Vector3(0f, 0.37f, 0f);
        opening.transform.localScale = new Vector3(1.48f, 0.035f, 1.48f);
        opening.GetComponent<Renderer>().material = Mat(Dark);
        // Decorative discs lose their colliders so that only the tube is solid and players are not
        // stopped above it.
        Destroy(opening.GetComponent<Collider>());
        GameObject core = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        core.name = "Wind Core";
        core.transform.SetParent(vent.transform, false);
        core.transform.localPosition = new Vector3(0f, 0.42f, 0f);
        core.transform.localScale = new Vector3(0.78f, 0.018f, 0.78f);
        core.GetComponent<Renderer>().material = WindMat(new Color(0.45f, 0.95f, 1f, 0.72f));
        Destroy(core.GetComponent<Collider>());

        AirVent launcher = vent.AddComponent<AirVent>();
        launcher.Configure(destination, travelTime, arcHeight);

        GameObject captureObject = new GameObject("Wind Capture");
        captureObject.transform.SetParent(vent.transform, false);
        // A box centred at 2.05 with height 4.4 covers local y -0.15 to 4.25, and its 3.35
        // footprint is wider than the tube's 2-unit diameter. This catches players landing on or
        // walking into the vent.
        captureObject.transform.localPosition = new Vector3(0f, 2.05f, 0f);
        BoxCollider capture = captureObject.AddComponent<BoxCollider>();
        capture.isTrigger = true;
        capture.size = new Vector3(3.35f, 4.4f, 3.35f);
        AirVentTrigger trigger = captureObject.AddComponent<AirVentTrigger>();
        // The trigger holds the launcher reference so that entries into the capture volume reach
        // the configured AirVent.
        trigger.owner = launcher;

        Transform[] rings = new Transform[3];
        for (int i = 0; i < rings.Length; i++) {
            GameObject ring = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            ring.name = "Wind Ring " + (i + 1).ToString("00");
            ring.transform.SetParent(vent.transform, false);
            // Rings rise in 1.05 steps to y 0.85, 1.9 and 2.95 and widen to 1.15, 1.27 and 1.39,
            // giving a flared column.
            ring.transform.localPosition = new Vector3(0f, 0.85f + i * 1.05f, 0f);
            ring.transform.localScale = new Vector3(1.15f + i * 0.12f, 0.018f, 1.15f + i * 0.12f);
            ring.GetComponent<Renderer>().material = WindMat(new Color(0.2f, 0.9f, 1f, 0.28f));
            Destroy(ring.GetComponent<Collider>());
            rings[i] = ring.transform;
        }
        AirVentVisual visual = vent.AddComponent<AirVentVisual>();
        // The visual component receives the rings in bottom-to-top order, matching their index.
        visual.rings = rings;
    }

    /// <summary>
    /// gateZ is the world z of the finish line; the winner deck, waiting bays and rails are all
    /// placed at fixed offsets past it.
    /// </summary>
    private void BuildFinishArena(float width, float gateZ, Color accent) {
        finishWaitingSpots.Clear();
        finishGateZ = gateZ;
        float half = width * 0.5f;

        // The deck spans gateZ+0.75 to gateZ+9.75 in z and is 1.1 wider than the gate on each
        // side.
        Box("Winner Deck", new Vector3(0f, 0.025f, gateZ + 5.25f), new Vector3(width + 2.2f, 1f, 9f), new Color(0.18f, 0.08f, 0.42f));

        // When the kit finish loads, the posts and header tiles below are skipped so they do not
        // overlap it.
        bool recovered = TryBuildRecoveredFinish(width, gateZ);
        if (!recovered) {
            // Portal posts are the fallback when the kit finish is unavailable.
            Box("Finish Post L", new Vector3(-half, 2.45f, gateZ), new Vector3(0.68f, 4.9f, 0.68f), Yellow);
            Box("Finish Post R", new Vector3(half, 2.45f, gateZ), new Vector3(0.68f, 4.9f, 0.68f), Pink);
        }
        const int portalTileCount = 8;
        for (int i = 0; i < portalTileCount; i++) {
            // The gate width is split evenly. For a width of 12, each tile is 1.5 wide and the
            // tile centres run from -5.25 to 5.25, alternating white and dark.
            float tileWidth = width / portalTileCount;
            float x = -half + tileWidth * (i + 0.5f);
            Color c = i % 2 == 0 ? Color.white : Dark;
            Box("Finish Floor Tile", new Vector3(x, 0.57f, gateZ - 0.42f), new Vector3(tileWidth, 0.12f, 1.05f), c);
            if (!recovered) {
                Box("Finish Header Tile", new Vector3(x, 4.7f + 0.02f, gateZ), new Vector3(tileWidth, 0.62f, 0.7f), i % 2 == 0 ? accent : Color.white);
            }
        }

        // The trigger is 1 unit narrower than the gate, leaving 0.5 inside each post position. Its
        // renderer is hidden so only the collider and the Finish component matter.
        GameObject trigger = Box("Finish Trigger", new Vector3(0f, 2.1f, gateZ), new Vector3(width - 1f, 4.2f, 0.55f), accent);
        trigger.GetComponent<Renderer>().enabled = false;
        trigger.GetComponent<Collider>().isTrigger = true;
        trigger.AddComponent<Finish>();

        // These four points are recorded as finishWaitingSpots, one near the gate, two flanking it
        // and one near the back rail.
        Vector3[] waitingSpots = {
            new Vector3(0f, 1.58f, gateZ + 4.5f),
            new Vector3(-3.25f, 1.58f, gateZ + 5.5f),
            new Vector3(3.25f, 1.58f, gateZ + 5.5f),
            new Vector3(0f, 1.58f, gateZ + 7.45f)
        };
        // These flat landmark pads are visual only.
        Color[] bayColors = { Yellow, Cyan, Pink, Purple };
        // bayColors is indexed with the same i, so any added waiting spot needs a matching colour
        // entry or the loop goes out of range.
        for (int i = 0; i < waitingSpots.Length; i++) {
            finishWaitingSpots.Add(waitingSpots[i]);
            GameObject bay = Cylinder("Qualified Bay " + (i + 1).ToString("00"), new Vector3(waitingSpots[i].x, 0.57f, waitingSpots[i].z), new Vector3(1.35f, 0.07f, 1.35f), bayColors[i]);
            Destroy(bay.GetComponent<Collider>());
        }

        // The back rail at gateZ+9.45 and the side rails at half+1.05 enclose the winner deck.
        Box("Winner Deck Back Rail", new Vector3(0f, 1.25f, gateZ + 9.45f), new Vector3(width + 2.2f, 1.5f, 0.4f), accent);
        Box("Winner Deck Rail L", new Vector3(-half - 1.05f, 1.1f, gateZ + 5.25f), new Vector3(0.4f, 1.35f, 8.5f), Pink);
        Box("Winner Deck Rail R", new Vector3(half + 1.05f, 1.1f, gateZ + 5.25f), new Vector3(0.4f, 1.35f, 8.5f), Cyan);
    }

    /// <summary>
    /// Returns false when the prefab is absent or has no enabled renderer to measure. The caller
    /// then builds the fallback posts.
    /// </summary>
    private bool TryBuildRecoveredFinish(float width, float gateZ) {
        GameObject prefab = Resources.Load<GameObject>("ObstacleCourseKit/Finish");
        if (!prefab) return false;

        GameObject recovered = Object.Instantiate(prefab);
        recovered.name = "Finish Arena - Obstacle Course Kit";
        recovered.transform.SetParent(worldRoot);
        // The prefab is turned 180 degrees about Y and reset to the origin at unit scale, so the
        // first bounds reading reflects its natural size.
        recovered.transform.SetPositionAndRotation(Vector3.zero, Quaternion.Euler(0f, 180f, 0f));
        recovered.transform.localScale = Vector3.one;

        Bounds bounds;
        if (!TryGetRendererBounds(recovered, out bounds)) {
            Destroy(recovered);
            return false;
        }

        // Scale the kit finish to span the winner deck width.
        float scale = (width + 2.2f) / Mathf.Max(0.01f, bounds.size.x);
        // For a width of 12 the target span is 14.2, so a kit measuring 7.1 wide scales by 2. The
        // 0.01 floor prevents division by zero.
        recovered.transform.localScale = Vector3.one * scale;
        // Renderer bounds are in world space, so they must be measured again after scaling before
        // positioning.
        if (!TryGetRendererBounds(recovered, out bounds)) {
            Destroy(recovered);
            return false;
        }
        // Moves the kit so its bounds are centred on x 0 and its lowest point sits at y 0.5, with
        // its pivot on the gate line in z.
        recovered.transform.position = new Vector3(
            -bounds.center.x,
            0.5f - bounds.min.y,
            gateZ
        );

        // The floor is hidden only after positioning, so it still counts toward the measured
        // bounds above.
        DisableRecoveredFinishFloor(recovered);
        return true;
    }

    private void DisableRecoveredFinishFloor(GameObject root) {
        // Only the floor plane is disabled.
        foreach (MeshRenderer renderer in root.GetComponentsInChildren<MeshRenderer>(true)) {
            MeshFilter filter = renderer.GetComponent<MeshFilter>();
            if (renderer.gameObject.name == "Plane.019" || (filter && filter.sharedMesh && filter.sharedMesh.name == "Plane.019")) {
                renderer.enabled = false;
                return;
            }
        }
    }

    private bool TryGetRendererBounds(GameObject root, out Bounds bounds) {
        Renderer[] renderers = root.GetComponentsInChildren<Renderer>(true);
        // The out value must be assigned before returning. The first enabled renderer seeds the
        // bounds so that the default box at the origin is never merged in.
        bounds = default(Bounds);
        bool found = false;
        for (int i = 0; i < renderers.Length; i++) {
            // Disabled renderers are skipped, so the floor hidden by DisableRecoveredFinishFloor
            // would not count if the kit were measured again.
            if (!renderers[i].enabled) continue;
            if (!found) {
                bounds = renderers[i].bounds;
                found = true;
            } else {
                bounds.Encapsulate(renderers[i].bounds);
            }
        }
        return found;
    }

    /// <summary>
    /// Creates the water as two objects: an invisible trigger box carrying FallZone for gameplay,
    /// and a separate collider-less plane for looks.
    /// </summary>
    private void AddWater(Vector3 position, Vector3 scale, Color waterColor) {
        GameObject water = Box("Water Fall Zone", position, scale, waterColor);
        water.GetComponent<Renderer>().enabled = false;
        water.GetComponent<Collider>().isTrigger = true;
        water.AddComponent<FallZone>();

        GameObject surface = GameObject.CreatePrimitive(PrimitiveType.Plane);
        surface.name = "Stylized Water Surface";
        surface.transform.SetParent(worldRoot);
        // The plane sits 0.025 above the box's top face. For y -5 and height 1 that puts it at
        // -4.475.
        surface.transform.position = new Vector3(position.x, position.y + Mathf.Abs(scale.y) * 0.5f + 0.025f, position.z);
        // Unity's unscaled plane is 10x10 world units.
        surface.transform.localScale = new Vector3(Mathf.Abs(scale.x) / 10f, 1f, Mathf.Abs(scale.z) / 10f);
        Object.Destroy(surface.GetComponent<Collider>());

        Renderer rend = surface.GetComponent<Renderer>();
        rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        rend.receiveShadows = false;
        // Use the dedicated shader bundled with the game, falling back to a lookup by shader name.
        Shader shader = Resources.Load<Shader>("TumbleRushStylizedWater");
        if (!shader) shader = Shader.Find("TumbleRush/Stylized Water");
        if (shader) {
            Material mat = new Material(shader);
            mat.name = "Tumble Rush Stylized Water (Runtime)";
            // Every tint is derived from the one water colour: shallow is lighter, deep is darker,
            // and the highlight is pulled toward cyan.
            mat.SetColor("_ShallowColor", Color.Lerp(waterColor, Color.white, 0.22f));
            mat.SetColor("_DeepColor", Color.Lerp(waterColor, Dark, 0.52f));
            mat.SetColor("_HighlightColor", Color.Lerp(waterColor, Cyan, 0.48f));
            mat.SetColor("_FoamColor", new Color(0.78f, 0.98f, 1f, 1f));
            rend.material = mat;
        } else rend.material = Mat(waterColor); // Safe fallback if the shader is excluded from a build.
    }

    /// <summary>
    /// Shared ending for the simpler courses: the gate at z 99 and a 160 by 160 water zone at y -5
    /// centred on z 48.
    /// </summary>
    private void FinishCourse(float width, Color accent, Color waterColor) {
        BuildFinishArena(width, 99f, accent);
        AddWater(new Vector3(0f, -5f, 48f), new Vector3(160f, 1f, 160f), waterColor);
    }

    private void BuildNeonCircuit()
    {
        // The Neon Circuit layout uses fixed positions and sizes; each piece's position is tied to
        // the pieces around it.
        Box("Start",new Vector3(-1.19f,0,-18.94f),new Vector3(10f,1f,14f),Purple);
        Box("Bridge A",new Vector3(0,0,-2.32f),new Vector3(36.237305f,1.0707f,17.840946f),Pink);
        Box("Bridge B",new Vector3(0,0,20),new Vector3(37.431f,1f,23.5386f),Yellow);
        Box("Bridge C",new Vector3(0,0,38.16f),new Vector3(17.1603f,1f,10.116433f),Pink);
        CustomSpinner("Spinner Left",new Vector3(-7.02f,1.04f,19.752f),new Vector3(3.4881227f,0.5334944f,3.1770902f),new Vector3(-7.45f,2.74f,19.32f),new Vector3(17.32396f,2.3084805f,0.6f),72);
        CustomSpinner("Spinner Right",new Vector3(11.04f,1,20.06f),new Vector3(1.9811f,0.5334944f,1.9811f),new Vector3(10.89f,1.82f,19.71f),new Vector3(15.739453f,0.45f,0.6f),-94);
        CustomSpinner("Spinner Bridge",new Vector3(0,1,37.77f),new Vector3(1,0.6f,1),new Vector3(-0.01f,1.7f,38.06f),new Vector3(10.91283f,0.45f,0.6f),-108);
        Box("Wide",new Vector3(0,0,53.58f),new Vector3(38.9334f,1f,15.2724f),Purple);

        // Each sweeper wall receives a Spinner whose speed alternates in sign and grows in
        // magnitude from A to D.
        Box("Sweeper A",new Vector3(-13.14f,2,51.08f),new Vector3(0.8f,4,10.9912f),Pink).AddComponent<Spinner>().speed=62;
        Box("Sweeper B",new Vector3(-3.46f,2,52.01f),new Vector3(0.8f,4,10.3688f),Pink).AddComponent<Spinner>().speed=-92;
        // This call passes an extra Euler rotation, so Sweeper C starts turned about 47 degrees
        // around Y.
        Box("Sweeper C",new Vector3(6.12f,2,52.13f),new Vector3(0.8f,4,11.5792f),new Vector3(0f,46.867f,0f),Pink).AddComponent<Spinner>().speed=124;
        Box("Sweeper D",new Vector3(13.76f,2,54.86f),new Vector3(0.8f,4,10.244f),Pink).AddComponent<Spinner>().speed=-148f;

        // The vents form chains: the left and centre routes both feed ventSharedLeft, and the
        // right route runs through five vents. ventSharedLeft and ventRight5 land on ventFinalLeft
        // and ventFinalRight, which are landing points rather than vents.
        Vector3 ventLeft1=new Vector3(-8.82f,0.4f,64.4f), ventLeft2=new Vector3(-8.88f,3.72f,70.17f), ventLeft3=new Vector3(-8.88f,3.72f,74.02f), ventSharedLeft=new Vector3(-3.77f,3.72f,78.71f), ventCenter1=new Vector3(-2.6f,0.4f,63.5f), ventCenter2=new Vector3(-2.6f,0.4f,70.12f), ventRight1=new Vector3(4.27f,0.4f,65.65f), ventRight2=new Vector3(6.42f,0.4f,68.96f), ventRight3=new Vector3(5.91f,0.4f,72.86f), ventRight4=new Vector3(5.81f,0.4f,77.88f), ventRight5=new Vector3(1.26f,0.4f,80.55f), ventFinalLeft=new Vector3(-3.8f,1.55f,87.35f), ventFinalRight=new Vector3(2.4f,1.55f,87.35f);
        AirVent("VENT LEFT 01",ventLeft1,VentTarget(ventLeft2),1.02f,2.9f);
        AirVent("VENT LEFT 02",ventLeft2,VentTarget(ventLeft3),0.72f,2.1f);
        AirVent("VENT LEFT 03",ventLeft3,VentTarget(ventSharedLeft),0.9f,2.65f);
        // The two final launches pass their targets directly instead of going through VentTarget,
        // unlike the chained vents.
        AirVent("VENT SHARED",ventSharedLeft,ventFinalLeft,1.02f,3.4f);
        AirVent("VENT CENTER 01",ventCenter1,VentTarget(ventCenter2),0.84f,2.4f);
        AirVent("VENT CENTER 02",ventCenter2,VentTarget(ventSharedLeft),1.08f,3.5f);
        AirVent("VENT RIGHT 01",ventRight1,VentTarget(ventRight2),0.72f,2.2f);
        AirVent("VENT RIGHT 02",ventRight2,VentTarget(ventRight3),0.7f,2.1f);
        AirVent("VENT RIGHT 03",ventRight3,VentTarget(ventRight4),0.78f,2.35f);
        AirVent("VENT RIGHT 04",ventRight4,VentTarget(ventRight5),0.78f,2.5f);
        AirVent("VENT RIGHT 05",ventRight5,ventFinalRight,0.9f,3.1f);

        Box("Runway",new Vector3(0,0,97.93f),new Vector3(30.488998f,1f,26f),Yellow);
        // The four bars share size values. Their fourth argument rises by 0.2 per bar and the last
        // argument offsets each bar by a quarter of 2π.
        MovingBar(new Vector3(0,1.5f,88.2f),11.6f,9.1f,1.12f,Pink,0);
        MovingBar(new Vector3(0,1.5f,94.8f),11.6f,9.1f,1.32f,Cyan,Mathf.PI/2);
        MovingBar(new Vector3(0,1.5f,101.4f),11.6f,9.1f,1.52f,Pink,Mathf.PI);
        MovingBar(new Vector3(0,1.5f,108f),11.6f,9.1f,1.72f,Cyan,3*Mathf.PI/2);
        Box("Rail Start A",new Vector3(-4.37f,0.96f,-0.35f),new Vector3(0.35f,1.6f,9),new Vector3(1.85f,51.656f,15.03f),Pink);
        Box("Rail Start B",new Vector3(-12.66f,1.06f,2.37f),new Vector3(0.35f,1.76432f,5.1244197f),new Vector3(1.85f,51.656f,15.03f),Pink);
        Box("Rail Start C",new Vector3(-11.78f,1.26f,6.44f),new Vector3(0.35f,1.6f,4.92417f),new Vector3(-0.32f,89.91f,0.241f),Pink);
        Box("Rail Start D",new Vector3(-3.7f,1.31f,6.45f),new Vector3(0.35f,1.6f,4.92417f),new Vector3(-0.32f,89.91f,0.241f),Pink);
        Box("Rail Start E",new Vector3(4.06f,1.35f,6.46f),new Vector3(0.35f,1.6f,4.92417f),new Vector3(-0.32f,89.91f,0.241f),Pink);
        Box("Rail Start F",new Vector3(12.08f,1.39f,6.47f),new Vector3(0.35f,1.6f,4.92417f),new Vector3(-0.32f,89.91f,0.241f),Pink);
        Box("Rail Start G",new Vector3(3.9f,1.3f,-4.29f),new Vector3(0.35f,1.6f,9),new Vector3(0f,-55.965f,0f),Pink);
        Box("Rail Start H",new Vector3(-5.1f,1.23f,-7.75f),new Vector3(0.35f,1.6f,9),new Vector3(0f,52.062f,0f),Pink);
        Box("Rail Start I",new Vector3(-14.48f,1.35f,-5.05f),new Vector3(0.35f,1.6f,9),new Vector3(0f,-31.037f,0f),Pink);
        Box("Rail Start J",new Vector3(11.51f,1.13f,-0.02f),new Vector3(0.35f,1.6f,9),new Vector3(0f,83.012f,0f),Pink);
        Box("Rail Start K",new Vector3(13.9f,0.76f,-6.45f),new Vector3(0.35f,1.6f,9),Pink);
        Box("Vent Rail L1",new Vector3(-15.069f,1f,64.824f),new Vector3(0.35f,1.6f,3.61161f),Pink);
        Box("Vent Rail L2",new Vector3(-15.069f,1f,70.71f),new Vector3(0.35f,1.6f,3.61161f),Pink);
        Box("Vent Rail R",new Vector3(13.38f,1f,68),new Vector3(0.35f,1.6f,9),Pink);

        Box("Final",new Vector3(0,0,117.95f),new Vector3(13,1f,14f),Purple);
        // The Final platform spans z 110.95 to 124.95, ending just before the gate at 125.14.
        BuildFinishArena(12f, 125.14f, Cyan);

        // This course uses its own, much larger water zone instead of FinishCourse.
        AddWater(new Vector3(0.060001f,-5f,48f),new Vector3(251.53601f,1f,384.048f),new Color(.05f,.6f,.9f));
    }

    /// <summary>
    /// Sky Sprint alternates wide cloud decks with narrow bridge lanes, placing a bar or spinner on
    /// each deck.
    /// </summary>
    private void BuildSkySprint() {
        Box("Cloud Start",new Vector3(0,0,0),new Vector3(12.5f,1,14),Cyan);
        // x runs from -1 to 1, creating lanes at x -3, 0 and 3 with the middle lane coloured
        // differently.
        for(int x=-1;x<=1;x++) Box("Sky Bridge",new Vector3(x*3,0,10),new Vector3(2.35f,1,6),x==0?Yellow:Cyan);
        Box("Cloud Deck",new Vector3(0,0,18),new Vector3(13,1,8),Pink);
        for(int x=-1;x<=1;x++) Box("Sky Bridge",new Vector3(x*3,0,26),new Vector3(2.35f,1,8),x==0?Pink:Cyan);
        Box("Cloud Deck",new Vector3(0,0,34),new Vector3(13,1,8),Purple);
        for(int x=-1;x<=1;x++) Box("Sky Bridge",new Vector3(x*3,0,42),new Vector3(2.35f,1,8),x==0?Cyan:Yellow);
        Box("Cloud Deck",new Vector3(0,0,50),new Vector3(13,1,8),Pink);
        // Only the two outer lanes are built here, leaving a gap in the centre.
        Box("Sky Bridge",new Vector3(-3,0,58),new Vector3(2.35f,1,7),Cyan);
        Box("Sky Bridge",new Vector3(3,0,58),new Vector3(2.35f,1,7),Cyan);
        Box("Cloud Deck",new Vector3(0,0,65),new Vector3(13,1,8),Purple);
        Box("High Runway L",new Vector3(-3.58f,0,76),new Vector3(1.9218284f,1,14),Yellow);
        Box("High Runway R",new Vector3(2.69f,0,76),new Vector3(1.9218284f,1,14),Yellow);
        Box("Cloud Final",new Vector3(0,0,94),new Vector3(13,1,22),Pink);

        MovingBar(new Vector3(-2.5f,1.5f,18),5.4f,5.2f,1.35f,Purple,0);
        Spinner(new Vector3(0,1,34),-92,7.5f);
        MovingBar(new Vector3(2.5f,1.5f,50),5.4f,5.2f,1.55f,Pink,0);
        Spinner(new Vector3(0,1,65),108,13.53088f);
        MovingBar(new Vector3(-2.5f,1.5f,76),5f,5.5f,1.72f,Purple,0);
        MovingBar(new Vector3(2.5f,1.5f,76),5f,5.5f,1.72f,Purple,0);
        Spinner(new Vector3(0,1,91),-118,7.5f);
        Box("Rail",new Vector3(-6.45f,1,0),new Vector3(.35f,1.6f,13.976299f),Pink);
        Box("Rail",new Vector3(6.45f,1,0),new Vector3(.35f,1.6f,13.975f),Pink);
        FinishCourse(12,Cyan,new Color(.12f,.56f,.96f));
    }

    /// <summary>
    /// The start covers z -7 to 7. The five 16-deep docks at z 15, 31, 47, 63 and 79 run
    /// continuously from 7 to 87, and the final deck covers 87 to 101.
    /// </summary>
    private void BuildSpinnerHarbor() {
        Box("Harbor Start",new Vector3(0,0,0),new Vector3(14,1,14),Yellow);
        Color[] deckColors={Purple,Cyan,Pink,Yellow,Purple};
        for(int i=0;i<5;i++) Box("Harbor Dock",new Vector3(0,0,15+i*16),new Vector3(14,1,16),deckColors[i]);
        Box("Harbor Final",new Vector3(0,0,94),new Vector3(14,1,14),Cyan);
        // Spinners are staggered left, right and centre along the docks, with the sign of the
        // speed alternating.
        Spinner(new Vector3(-3.2f,1,14),82,4.8f); Spinner(new Vector3(3.2f,1,22),-96,4.8f);
        Spinner(new Vector3(0,1,31),112,8.8f); Spinner(new Vector3(-3.1f,1,45),-105,4.7f);
        Spinner(new Vector3(3.1f,1,52),92,4.7f); Spinner(new Vector3(0,1,63),-125,9.2f);
        MovingBar(new Vector3(-3,1.5f,74),5.5f,6,1.5f,Pink,0); MovingBar(new Vector3(3,1.5f,82),5.5f,6,1.75f,Yellow,0);
        Spinner(new Vector3(0,1,93),132,8.4f);
        Box("Dock Rail",new Vector3(-7.15f,1,0),new Vector3(.35f,1.6f,13),Pink); Box("Dock Rail",new Vector3(7.15f,1,0),new Vector3(.35f,1.6f,13),Pink);
        FinishCourse(13,Pink,new Color(.03f,.46f,.72f));
    }

    /// <summary>
    /// Twelve tiles 6.3 deep are placed every 7 units from z 10 to 87, leaving 0.7 gaps between
    /// them.
    /// </summary>
    private void BuildTurboTiles() {
        Box("Turbo Start",new Vector3(0,0,0),new Vector3(12,1,14),Purple);
        Color[] cols={Cyan,Pink,Yellow,Purple};
        for(int i=0;i<12;i++) {
            // The i%4 pattern shifts tiles 0, 4 and 8 to x -1.1 and tiles 2, 6 and 10 to x 1.1,
            // and keeps odd tiles centred.
            float x=i%4==0?-1.1f:(i%4==2?1.1f:0f), z=10+i*7;
            Box("Turbo Tile",new Vector3(x,0,z),new Vector3(10.5f,1,6.3f),cols[i%cols.Length]);
            // A flat marker is placed on every third tile (0, 3, 6, 9), and its collider is
            // destroyed so it never blocks movement.
            if(i%3==0) Destroy(Cylinder("Turbo Marker",new Vector3(x,.58f,z),new Vector3(1.55f,.08f,1.55f),new Color(.08f,1,.76f)).GetComponent<Collider>());
        }
        Box("Turbo Final",new Vector3(0,0,95),new Vector3(12,1,10),Yellow);
        MovingBar(new Vector3(-2.5f,1.5f,17),5,5.4f,1.45f,Pink,0); Spinner(new Vector3(0,1,31),96,7.2f);
        MovingBar(new Vector3(2.5f,1.5f,45),5,5.4f,1.62f,Purple,0); MovingBar(new Vector3(-2.5f,1.5f,59),5,5.4f,1.78f,Pink,0);
        Spinner(new Vector3(0,1,66),-118,7.5f); MovingBar(new Vector3(2.5f,1.5f,80),5,5.4f,1.92f,Purple,0); Spinner(new Vector3(0,1,87),138,7.4f);
        // The final deck reaches z 100, past the shared gate at 99.
        FinishCourse(11,Cyan,new Color(.08f,.63f,.86f));
    }
}
