/*
 * Builds the factory course's set pieces at runtime. It turns a bridge roller into a kinematic
 * sweeping drum, and it places wind zones along a corridor and across the reactor deck. It also
 * sets up a launch chamber of three pads, each with a landing target on the far platform, plus
 * turbines linked to them by supply lines. Most pieces are parented under worldRoot, found again
 * by name so later calls reuse or skip them, and handed to layoutRecorder when one exists. Only
 * EnsureFactoryLaunchChamber calls EnsureFactoryLaunchReadability, and only after the lanes, pads
 * and supply lines it reroutes exist.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class TumbleRush : MonoBehaviour
{
    /// <summary>
    /// Turns an imported roller into a drum on a rotor that a FactoryBridgeRoller moves, with one
    /// X-axis capsule for collision. The imported model, its mesh colliders and every renderer
    /// outside the rotor are switched off, though its drum material is reused when found.
    /// </summary>
    void ConfigureFactoryBridgeRoller(GameObject root, int laneIndex, Vector3 position)
    {
        // Unity's overloaded bool test also rejects a root that has been destroyed, not only a
        // null reference.
        if (!root) return;
        var spinner = root.GetComponent<Spinner>();
        if (spinner)
        {
            spinner.enabled = false;
            // Destroy only takes effect at the end of the frame, so disabling first stops the
            // Spinner from running again this frame.
            Destroy(spinner);
        }
        root.transform.SetPositionAndRotation(position, Quaternion.identity);
        root.transform.localScale = Vector3.one;
        Transform model = null;
        Material drumMaterial = null;
        // The search includes inactive children. If several direct children end in " Model", the
        // last one found wins.
        foreach (var child in root.GetComponentsInChildren<Transform>(true))
        {
            if (child.parent == root.transform && child.name.EndsWith(" Model")) model = child;
            if (child.name == "Cylinder.3362")
            {
                var rollerRenderer = child.GetComponent<Renderer>();
                if (rollerRenderer) drumMaterial = rollerRenderer.sharedMaterial;
            }
        }
        if (model) model.gameObject.SetActive(false);
        foreach (var collider in root.GetComponentsInChildren<MeshCollider>(true)) collider.enabled = false;
        // Reusing a rotor that already exists keeps repeated calls from stacking extra drums and
        // caps.
        var rotor = root.transform.Find("Authored Bridge Roller Rotor");
        if (!rotor)
        {
            rotor = new GameObject("Authored Bridge Roller Rotor").transform;
            rotor.SetParent(root.transform, false);
            var drum = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            drum.name = "Textured Horizontal Drum";
            drum.transform.SetParent(rotor, false);
            drum.transform.localPosition = Vector3.zero;
            drum.transform.localRotation = Quaternion.Euler(0, 0, 90);
            // The primitive cylinder is 2 units tall and 1 wide. Rolled 90 degrees about z, this
            // scale gives a drum 2.4 long along x with radius 0.55.
            drum.transform.localScale = new Vector3(1.1f, 1.2f, 1.1f);
            // Primitives come with their own colliders. Removing them leaves the capsule added
            // below as the only solid shape.
            Destroy(drum.GetComponent<Collider>());
            var drumRenderer = drum.GetComponent<Renderer>();
            if (drumMaterial) drumRenderer.sharedMaterial = drumMaterial;
            else drumRenderer.material = Mat(Pink);
            // Lane 1 gets yellow and lane 0 pink. Every other index, including negative or
            // out-of-range ones, falls through to cyan.
            var accent = laneIndex == 1 ? Yellow : (laneIndex == 0 ? Pink : Cyan);
            var accentMaterial = Mat(accent);
            for (int side = -1; side <= 1; side += 2)
            {
                var cap = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                cap.name = side < 0 ? "Lane Accent Cap L" : "Lane Accent Cap R";
                cap.transform.SetParent(rotor, false);
                // Each cap is 0.2 thick and centred at x = ±1.22, so its outer face reaches ±1.32,
                // just past the drum ends at ±1.2.
                cap.transform.localPosition = new Vector3(side * 1.22f, 0, 0);
                cap.transform.localRotation = Quaternion.Euler(0, 0, 90);
                cap.transform.localScale = new Vector3(1.16f, .1f, 1.16f);
                cap.GetComponent<Renderer>().sharedMaterial = accentMaterial;
                Destroy(cap.GetComponent<Collider>());
            }
        }
        // The rotor is reset even when reused, so whatever offset it had before cannot shift the
        // visible drum away from the collider.
        rotor.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        rotor.localScale = Vector3.one;
        foreach (var childRenderer in root.GetComponentsInChildren<Renderer>(true))
        {
            // IsChildOf is true for the rotor itself, so only renderers outside the rotor subtree
            // are hidden.
            if (!childRenderer.transform.IsChildOf(rotor)) childRenderer.enabled = false;
        }
        var capsule = root.GetComponent<CapsuleCollider>();
        if (!capsule) capsule = root.AddComponent<CapsuleCollider>();
        // Direction 0 lays the capsule along local X, matching the drum. Radius 0.56 just covers
        // the 0.55 drum, and height 2.48 reaches ±1.24, past the drum ends.
        capsule.direction = 0;
        capsule.center = Vector3.zero;
        capsule.radius = 0.56f;
        capsule.height = 2.48f;
        capsule.isTrigger = false;
        capsule.enabled = true;
        var body = root.GetComponent<Rigidbody>();
        if (!body) body = root.AddComponent<Rigidbody>();
        // The body is kinematic so script motion drives it. Interpolation and speculative
        // detection keep contact with players smooth while it moves.
        body.isKinematic = true;
        body.useGravity = false;
        body.interpolation = RigidbodyInterpolation.Interpolate;
        body.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
        var sweep = root.GetComponent<FactoryBridgeRoller>();
        if (!sweep) sweep = root.AddComponent<FactoryBridgeRoller>();
        // The lane index is clamped, so lane 5 reads entry 2 and lane -1 reads entry 0. The rotor,
        // this lane's two values, the two fixed numbers and the raw lane index are passed to
        // Configure unchanged.
        var amplitudes = new[] { 2.4f, 3.5f, 4.8f };
        var speeds = new[] { 0.08f, 1.3f, 0.7f };
        sweep.Configure(rotor, amplitudes[Mathf.Clamp(laneIndex, 0, 2)], speeds[Mathf.Clamp(laneIndex, 0, 2)], 106.05f, 127.95f, laneIndex);
    }

    /// <summary>
    /// Two opposing side winds go at z 91.4 and 96.6. The left fan faces +x and pushes right, and
    /// the right fan faces -x and pushes left. The 2.3 phase offset keeps their timing apart.
    /// </summary>
    GameObject FactoryWindCorridor()
    {
        var group = new GameObject("Factory Wind Corridor");
        // The group is placed at the world origin after parenting, so each zone's local z below is
        // also its world z.
        group.transform.SetParent(worldRoot); group.transform.position = Vector3.zero;
        BuildFactorySideWind(group.transform, "Left", new Vector3(-7.75f,.5f,91.4f), new Vector3(0,90,0), 91.4f, Vector3.right, Cyan, 0f);
        BuildFactorySideWind(group.transform, "Right", new Vector3(7.75f,.5f,96.6f), new Vector3(0,-90,0), 96.6f, Vector3.left, Pink, 2.3f);
        return group;
    }
    void BuildFactorySideWind(Transform corridor, string side, Vector3 fanPosition, Vector3 fanEuler, float zoneZ, Vector3 direction, Color accent, float phase)
    {
        // RecoveredPart may return nothing, which is why the fan is checked. The wind zone is
        // still built without a fan model.
        var fan = RecoveredPart("Fan_Obstacle", "Intake " + side + " Fan", fanPosition, new Vector3(3.15f,3.8f,3.15f), fanEuler, false);
        var zone = new GameObject("Intake " + side + " Wind Zone"); zone.transform.SetParent(corridor,false); zone.transform.localPosition = new Vector3(0,0,zoneZ);
        Transform insideFan = null;
        if (fan)
        {
            // worldPositionStays is true, so the fan keeps its world placement while moving under
            // the zone.
            fan.transform.SetParent(zone.transform, true);
            foreach (var child in fan.GetComponentsInChildren<Transform>(true)) if (child.name == "Inside Fan") { insideFan = child; break; }
        }
        var trigger = zone.AddComponent<BoxCollider>(); trigger.isTrigger = true;
        // The trigger is 17.4 wide, so it spans x from -8.7 to 8.7 and takes in both fan positions
        // at ±7.75. Its 3.5 height starts at the floor because the centre is at y 1.75.
        trigger.center = new Vector3(0,1.75f,0); trigger.size = new Vector3(17.4f,3.5f,3.45f);
        // The accent is scaled to 28% brightness with alpha 0.48 to make the shared material for
        // the field markings.
        var fieldMaterial = WindMat(new Color(accent.r*.28f,accent.g*.28f,accent.b*.28f,.48f));
        for (int i=0;i<4;i++)
        {
            // This gives arrows at x = -5.4, -1.8, 1.8 and 5.4, evenly spaced 3.6 apart around the
            // zone centre.
            float x = -5.4f + i*3.6f;
            // direction.x is +1 or -1 for Vector3.right or left, and the arrow uses it to choose
            // which way it points.
            FactoryWindArrow(zone.transform, "Wind Arrow " + (i+1).ToString("00"), new Vector3(x,.535f,0), direction.x, fieldMaterial);
        }
        for (int edge = 0; edge < 2; edge++)
        {
            var line = GameObject.CreatePrimitive(PrimitiveType.Cube);
            line.name = "Wind Warning Edge"; line.transform.SetParent(zone.transform,false);
            // The edge strips sit at z ±1.55, inside the trigger's half-depth of 1.725, to outline
            // the area the wind covers.
            line.transform.localPosition = new Vector3(0,.525f,edge == 0 ? -1.55f : 1.55f);
            line.transform.localScale = new Vector3(15.7f,.025f,.09f);
            line.GetComponent<Renderer>().sharedMaterial = fieldMaterial;
            Destroy(line.GetComponent<Collider>());
        }
        zone.AddComponent<FactorySideWindZone>().Configure(direction,4.8f,phase,fieldMaterial,accent,insideFan);
    }
    /// <summary>
    /// Builds a flat arrow lying on the floor from a shaft and two head bars. The sign of direction
    /// puts the heads at x +0.52 or -0.52 and mirrors their ±42 degree turn, so the arrow points
    /// along +x or -x.
    /// </summary>
    void FactoryWindArrow(Transform parent, string name, Vector3 localPosition, float direction, Material material)
    {
        var arrow = new GameObject(name);
        arrow.transform.SetParent(parent,false); arrow.transform.localPosition = localPosition;
        var shaft = GameObject.CreatePrimitive(PrimitiveType.Cube);
        shaft.name = "Shaft"; shaft.transform.SetParent(arrow.transform,false); shaft.transform.localScale = new Vector3(1.05f,.025f,.13f); shaft.GetComponent<Renderer>().sharedMaterial = material; Destroy(shaft.GetComponent<Collider>());
        for (int side=-1;side<=1;side+=2)
        {
            var head = GameObject.CreatePrimitive(PrimitiveType.Cube);
            head.name = side < 0 ? "Arrow Head A" : "Arrow Head B"; head.transform.SetParent(arrow.transform,false);
            head.transform.localPosition = new Vector3(direction*.52f,0,side*.2f); head.transform.localRotation = Quaternion.Euler(0,direction*side*42,0);
            head.transform.localScale = new Vector3(.58f,.025f,.13f); head.GetComponent<Renderer>().sharedMaterial = material; Destroy(head.GetComponent<Collider>());
        }
    }
    void EnsureFactoryReactorFans()
    {
        // Runs only on course index 4 outside the tutorial, and only once worldRoot exists.
        if (tutorialMode || courseIndex != 4 || worldRoot == null) return;
        // Finding the group by name makes later calls do nothing, so the fans are never built
        // twice.
        if (worldRoot.Find("Factory Reactor Fans")) return;
        var deck = worldRoot.Find("Reactor Landing");
        Bounds deckBounds;
        if (deck == null || !TryGetRendererBounds(deck.gameObject, out deckBounds)) return;
        // Nothing is built when the fan prefab can't be loaded, because Resources.Load returns
        // null for a missing asset.
        if (Resources.Load<GameObject>("ObstacleCourseKit/Phase5/Fan_Obstacle") == null) return;
        var group = new GameObject("Factory Reactor Fans");
        group.transform.SetParent(worldRoot,false);
        // The group sits at the centre of the deck's top surface, so lane heights measured from it
        // start at the deck floor.
        group.transform.position = new Vector3(deckBounds.center.x, deckBounds.max.y, deckBounds.center.z);
        // The fans sit 1.45 inside the deck edges but never closer than 2.8 to the centre. For
        // example, extents.x of 5 gives 3.55, while 3 gives 1.55, which is raised to 2.8.
        float halfWidth = Mathf.Max(2.8f, deckBounds.extents.x - 1.45f);
        // The lanes are staggered in z by a third of the half-depth, capped at 3.25. For example,
        // extents.z of 8 gives 2.6, and 12 gives 3.9, which is capped at 3.25.
        float zOffset = Mathf.Min(3.25f, deckBounds.extents.z * .325f);
        BuildReactorCrosswind(group.transform, "Left", -halfWidth, -zOffset, deckBounds.size.x, 0);
        BuildReactorCrosswind(group.transform, "Right", halfWidth, zOffset, deckBounds.size.x, 2.6f);
        var oldRecoveredFan = worldRoot.Find("Reactor Fan - Demo Kit");
        if (oldRecoveredFan)
        {
            var spinner = oldRecoveredFan.GetComponent<Spinner>();
            if (spinner) spinner.enabled = false;
            oldRecoveredFan.gameObject.SetActive(false);
            layoutRecorder?.RecordManualTransform(oldRecoveredFan, true);
        }
        layoutRecorder?.TrackAdditionalSubtree(group.transform);
        Debug.Log("Reactor: two stationary fan housings, alternating signalled crosswinds; other course edits preserved.");
    }
    /// <summary>
    /// pushDirection is +1 for a fan left of centre and -1 for one on the right, so each lane blows
    /// toward the opposite side. The fan's yaw of ±90 faces it the same way.
    /// </summary>
    void BuildReactorCrosswind(Transform group, string side, float x, float z, float deckWidth, float phase)
    {
        var lane = new GameObject("Reactor " + side + " Wind Lane");
        lane.transform.SetParent(group,false); lane.transform.localPosition = new Vector3(0,0,z);
        float pushDirection = x < 0 ? 1 : -1;
        // The fan is placed through the lane transform, so it picks up the lane's z offset and the
        // group's deck-top position.
        Vector3 fanPosition = lane.transform.TransformPoint(new Vector3(x, 0, 0));
        var fan = RecoveredPart("Fan_Obstacle", "Reactor " + side + " Fan", fanPosition, new Vector3(4.1f,4.1f,4.1f), new Vector3(0,pushDirection*90,0), false);
        Transform insideFan = null;
        if (fan)
        {
            fan.transform.SetParent(lane.transform,true);
            foreach (var child in fan.GetComponentsInChildren<Transform>(true)) if (child.name == "Inside Fan") { insideFan = child; break; }
            foreach (var collider in fan.GetComponentsInChildren<MeshCollider>(true))
            {
                // Housing colliders are made solid and non-convex so players collide with the
                // frame, while colliders under Inside Fan are left as they were. When no Inside
                // Fan is found, every mesh collider is enabled.
                if (insideFan == null || !collider.transform.IsChildOf(insideFan))
                {
                    collider.convex = false; collider.isTrigger = false; collider.enabled = true;
                }
            }
        }
        var trigger = lane.AddComponent<BoxCollider>(); trigger.isTrigger = true;
        // The trigger is 0.18 narrower than the deck and 3.8 tall from the floor.
        trigger.center = new Vector3(0,1.9f,0); trigger.size = new Vector3(deckWidth - .18f,3.8f,3.6f);
        var bright = new Color(.30f,.83f,1.0f,.23f);
        var fieldMaterial = WindMat(bright);
        for (int i=0;i<4;i++)
        {
            // t steps through 0, 1/3, 2/3 and 1, so a 10-wide deck gets arrows at x = -3, -1, 1
            // and 3.
            float laneX = Mathf.Lerp(-deckWidth*.30f, deckWidth*.30f, i/3f);
            FactoryWindArrow(lane.transform, "Reactor Wind Arrow " + (i+1).ToString("00"), new Vector3(laneX,.035f,0), pushDirection, fieldMaterial);
        }
        for (int edge = 0; edge < 2; edge++)
        {
            var line = GameObject.CreatePrimitive(PrimitiveType.Cube);
            line.name = "Reactor Wind Lane Edge"; line.transform.SetParent(lane.transform,false);
            line.transform.localPosition = new Vector3(0,.03f,edge == 0 ? -1.7f : 1.7f);
            line.transform.localScale = new Vector3(deckWidth - 2.5f,.018f,.075f);
            line.GetComponent<Renderer>().sharedMaterial = fieldMaterial;
            Destroy(line.GetComponent<Collider>());
        }
        var zone = lane.AddComponent<FactoryReactorFanZone>();
        // The push is given as a world vector, the group's right axis times pushDirection, so the
        // zone follows the group's orientation.
        zone.Configure(group.right * pushDirection, phase, insideFan, fieldMaterial);
    }
    void EnsureFactoryLaunchChamber()
    {
        // This uses the same guard as the reactor fans. A chamber that already exists only gets
        // its readability pass, which skips itself once its marker is present.
        if (tutorialMode || courseIndex != 4 || worldRoot == null) return;
        var existing = worldRoot.Find("Factory Launch Chamber");
        if (existing)
        {
            EnsureFactoryLaunchReadability(existing);
            return;
        }
        var vent = worldRoot.Find("Vent Chamber");
        var landing = worldRoot.Find("Vent Landing");
        Bounds ventBounds, landingBounds;
        // The chamber needs renderer bounds for both the vent and the landing, because every lane,
        // pad and target position below comes from them.
        if (vent == null || landing == null || !TryGetRendererBounds(vent.gameObject, out ventBounds) || !TryGetRendererBounds(landing.gameObject, out landingBounds)) return;
        if (Resources.Load<GameObject>("ObstacleCourseKit/Phase5/Jump_Pad_Obstacle") == null) return;
        var group = new GameObject("Factory Launch Chamber").transform;
        group.SetParent(worldRoot); group.position = new Vector3(ventBounds.center.x, ventBounds.max.y, ventBounds.center.z);
        // Lanes sit spacing apart, capped at 3.2 and kept 2.2 inside the narrower platform.
        // Extents of 6 and 5 give min(3.2, 2.8) = 2.8. Lanes start 3 short of the vent's far edge.
        float spacing = Mathf.Min(3.2f, Mathf.Min(ventBounds.extents.x, landingBounds.extents.x) - 2.2f), startZ = ventBounds.max.z - 3;
        // Targets go 4 past the landing's near edge, or 3 before its far edge if that is nearer. A
        // landing spanning z 20 to 40 gives min(37, 24) = 24.
        float landingZ = Mathf.Min(landingBounds.max.z - 3, landingBounds.min.z + 4);
        var pads = new FactoryLaunchPad[3];
        for (int i=0;i<3;i++)
        {
            // With i at 0, 1 and 2, the lanes sit at -spacing, 0 and +spacing, and each target
            // below uses the same x offset.
            float x = (i - 1) * spacing; string number = (i+1).ToString("00");
            var accent = i == 0 ? Pink : (i == 1 ? Yellow : Cyan);
            var lane = new GameObject("Launch Lane " + number).transform; lane.SetParent(group); lane.position = new Vector3(ventBounds.center.x + x, ventBounds.max.y, startZ);
            var pad = RecoveredPart("Jump_Pad_Obstacle", "Launch Pad " + number, lane.position, new Vector3(2.7f,0,2.7f), Vector3.zero, false);
            Bounds padBounds;
            // The y scale is set from the measured height, with Mathf.Max keeping a zero-height
            // measurement from dividing by zero. The bounds are read again so the lift puts the
            // pad's lowest point exactly on the vent top.
            if (pad && TryGetRendererBounds(pad, out padBounds))
            {
                // Keep the chamber dimensions/top fixed, but make the inserted pad
                // read as a supported platform instead of a floating blue slab.
                pad.transform.localScale = new Vector3(1,.28f/Mathf.Max(.01f,padBounds.size.y),1); TryGetRendererBounds(pad,out padBounds); pad.transform.position += Vector3.up * (ventBounds.max.y - padBounds.min.y); pad.transform.SetParent(lane,true);
            }
            var statusMaterial = WindMat(new Color(.12f,1f,.65f,.95f));
            FactoryLaunchRing(lane, "Launch Status Ring", 1.49f, .13f, .04f, statusMaterial);
            // A yaw of -90 turns the arrow's +x forward direction to +z. Its local x of -2.1
            // therefore places it 2.1 before the pad along z.
            var approach = new GameObject("Approach Arrows").transform; approach.SetParent(lane,false); approach.localRotation = Quaternion.Euler(0,-90,0);
            FactoryWindArrow(approach,"Approach Arrow",new Vector3(-2.1f,.045f,0),1,statusMaterial);
            // Rotating 90 degrees about x lays the number flat on the floor, 3.7 behind the pad
            // centre.
            var label = new GameObject("Lane Number").AddComponent<TextMesh>(); label.transform.SetParent(lane,false); label.transform.localPosition = new Vector3(0,.055f,-3.7f); label.transform.localRotation = Quaternion.Euler(90,0,0); label.text = (i+1).ToString(); label.fontSize=64; label.characterSize=.21f; label.anchor=TextAnchor.MiddleCenter; label.color=Dark;
            var target = new GameObject("Landing Target " + number).transform; target.SetParent(group); target.position = new Vector3(landingBounds.center.x + x, landingBounds.max.y, landingZ);
            var targetMaterial = Mat(accent); FactoryLaunchRing(target,"Landing Ring",1.35f,.15f,.04f,targetMaterial);
            var innerRingMaterial = Mat(Color.white); FactoryLaunchRing(target,"Landing Inner Ring",.88f,.055f,.045f,innerRingMaterial);
            var direction = new GameObject("Landing Direction").transform; direction.SetParent(target,false); direction.localRotation = Quaternion.Euler(0,-90,0);
            FactoryWindArrow(direction,"Continue Forward",new Vector3(0,.05f,0),1,Mat(Dark));
            // This trigger box, 2.7 square and 2.8 tall, is added to the lane object beside the
            // pad component.
            var safety = lane.gameObject.AddComponent<BoxCollider>(); safety.isTrigger=true; safety.center=new Vector3(0,1.35f,0); safety.size=new Vector3(2.7f,2.8f,2.7f);
            // Each pad gets its lane index, its own landing target, its status material and the
            // vent's near z. pads keeps them in lane order for the turbines.
            var launchPad = lane.gameObject.AddComponent<FactoryLaunchPad>(); launchPad.Configure(i,target,statusMaterial,ventBounds.min.z); pads[i] = launchPad;
        }
        // Preserve recovered authored machinery near the chamber.
        foreach (var suffix in new[]{"L","R"})
        {
            var oldTurbine = worldRoot.Find("Vent Turbine " + suffix + " - Demo Kit");
            if (oldTurbine)
            {
                Transform insideFanTransform = null;
                foreach (var child in oldTurbine.GetComponentsInChildren<Transform>(true)) if (child.name == "Inside Fan") { insideFanTransform = child; break; }
                // These are the same housing-collider rules as the reactor fans: blade colliders
                // under Inside Fan are left alone.
                foreach (var collider in oldTurbine.GetComponentsInChildren<MeshCollider>(true))
                {
                    if (insideFanTransform == null || !collider.transform.IsChildOf(insideFanTransform))
                    {
                        collider.isTrigger = false; collider.convex = false; collider.enabled = true;
                    }
                }
                // An existing controller is reused, so re-running does not stack components. Each
                // turbine receives all three pads.
                var controller = oldTurbine.GetComponent<FactoryLaunchTurbine>(); if (!controller) controller = oldTurbine.gameObject.AddComponent<FactoryLaunchTurbine>();
                controller.Configure(insideFanTransform, pads);
                layoutRecorder?.TrackAdditionalSubtree(oldTurbine);
                // The name puts " L " or " R " between spaces, and EnsureFactoryLaunchReadability
                // relies on that to choose which pad to route to.
                var line = new GameObject("Turbine " + suffix + " Supply Line").AddComponent<LineRenderer>(); line.transform.SetParent(group,false); line.useWorldSpace=false; line.widthMultiplier=.13f; line.numCornerVertices=4; line.sharedMaterial=Mat(new Color(.11f,.32f,.42f)); line.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;
                var localTurbine = group.InverseTransformPoint(oldTurbine.position); localTurbine.y=.035f;
                var targetPad = pads[suffix=="L" ? 0 : 2]; var localPad = group.InverseTransformPoint(targetPad.transform.position); localPad.y=.035f;
                // Points are in group space at floor height. The line runs from the turbine along
                // its own z, turns at the pad's x, then ends at the pad centre.
                line.positionCount=3; line.SetPositions(new[]{localTurbine,new Vector3(localPad.x,.035f,localTurbine.z),localPad});
            }
        }
        // The demo pads and vents numbered 01 to 03 are hidden rather than destroyed, and each
        // hide is recorded.
        for (int i=1;i<=3;i++)
        {
            var oldPad = worldRoot.Find("Demo Jump Pad " + i.ToString("00") + " - Demo Kit");
            if (oldPad)
            {
                oldPad.gameObject.SetActive(false);
                layoutRecorder?.RecordManualTransform(oldPad, true);
            }
            var oldVent = worldRoot.Find("FACTORY VENT " + i.ToString("00"));
            if (oldVent)
            {
                oldVent.gameObject.SetActive(false);
                layoutRecorder?.RecordManualTransform(oldVent, true);
            }
        }
        EnsureFactoryLaunchReadability(group);
        layoutRecorder?.TrackAdditionalSubtree(group);
        Debug.Log("Launch chamber: three aligned timed pads, two ready / one charging; existing turbines and other course edits preserved.");
    }

    void EnsureFactoryLaunchReadability(Transform group)
    {
        // The empty marker child is what makes this pass run only once per chamber.
        if (group.Find("Launch Status Readability")) return;
        var marker = new GameObject("Launch Status Readability").transform;
        marker.SetParent(group, false);
        // The readiness marker must read from the approach camera: layer a
        // dark separator ring behind a bright outer rim and a large face.
        foreach (var pad in group.GetComponentsInChildren<FactoryLaunchPad>(true))
        {
            // The backing spans radius 1.42 to 1.72 at y 0.045. The rim, from 1.5125 to 1.6275 at
            // y 0.052, sits just above it, so the dark band shows on both sides.
            FactoryLaunchRing(pad.transform, "Dark Status Backing", 1.57f, .30f, .045f, Mat(Dark));
            FactoryLaunchRing(pad.transform, "Bright Status Rim", 1.57f, .115f, .052f, pad.StatusMaterial);
            // The colored raised face is the per-pad cycle indicator.
            FactoryLaunchRing(pad.transform, "Ready Face", .43f, .85f, .293f, pad.StatusMaterial);
            // The Ready Face ring, with radius 0.43 and width 0.85, runs from radius 0.005 to
            // 0.855, which is nearly a solid disc raised to y 0.293. This arrow at y 0.54 is
            // scaled by 0.58, which puts it at about 0.31, just above the face.
            var readyArrow = new GameObject("Ready Face Arrow").transform;
            readyArrow.SetParent(pad.transform, false);
            readyArrow.localRotation = Quaternion.Euler(0, -90, 0);
            readyArrow.localScale = Vector3.one * .58f;
            FactoryWindArrow(readyArrow, "Launch Forward", new Vector3(0, .54f, 0), 1, Mat(Dark));
        }
        // Route each supply line from its turbine to the nearest pad edge.
        foreach (var line in group.GetComponentsInChildren<LineRenderer>())
        {
            // Any line without " L " in its name is routed to the third pad, so the right
            // turbine's line goes to pad index 2.
            bool leftLine = line.name.Contains(" L ");
            // Pads are found in hierarchy order, which matches the lane order 0 to 2 in which they
            // were created.
            var pad = group.GetComponentsInChildren<FactoryLaunchPad>()[leftLine ? 0 : 2];
            var padPosition = group.InverseTransformPoint(pad.transform.position);
            float direction = leftLine ? -1 : 1;
            var turbinePosition = line.GetPosition(0);
            // The channel runs 2.3 outside the pad on the turbine's side. direction is -1 for the
            // left line and +1 for the right.
            float channelX = padPosition.x + direction * 2.3f;
            // The route is rebuilt from point 0, which stays at the turbine, so the path now
            // reaches the pad's z before turning in. It stops 1.55 from the pad centre instead of
            // crossing the pad.
            line.positionCount = 4;
            line.SetPositions(new[]{
                turbinePosition,
                new Vector3(channelX, .035f, turbinePosition.z),
                new Vector3(channelX, .035f, padPosition.z),
                new Vector3(padPosition.x + direction * 1.55f, .035f, padPosition.z)
            });
        }
        layoutRecorder?.TrackAdditionalSubtree(group);
    }

    void FactoryLaunchRing(Transform parent, string name, float radius, float width, float y, Material material)
    {
        // A flat ring is built from 48 segments, giving 96 vertices (inner and outer per angle)
        // and 288 triangle indices. For example, radius 1.35 with width 0.15 spans 1.275 to 1.425.
        const int segments = 48;
        var vertices = new Vector3[segments * 2];
        var triangles = new int[segments * 6];
        for (int i=0;i<segments;i++)
        {
            float angle = i * Mathf.PI * 2 / segments;
            var direction = new Vector3(Mathf.Cos(angle),0,Mathf.Sin(angle));
            vertices[i*2] = direction * (radius - width*.5f) + Vector3.up*y;
            vertices[i*2+1] = direction * (radius + width*.5f) + Vector3.up*y;
            // The modulo makes the last segment join vertex 0, which closes the loop.
            int next=(i+1)%segments, triangle=i*6;
            // Each segment is two triangles, inner-next-outer and outer-next-next outer. This
            // winding runs clockwise seen from above, so Unity shows the face from +y.
            triangles[triangle]=i*2; triangles[triangle+1]=next*2; triangles[triangle+2]=i*2+1;
            triangles[triangle+3]=i*2+1; triangles[triangle+4]=next*2; triangles[triangle+5]=next*2+1;
        }
        var ring = new GameObject(name); ring.transform.SetParent(parent,false);
        // Every call creates a new Mesh, so rings never share geometry even when their sizes
        // match.
        var mesh = new Mesh { name = name, vertices = vertices, triangles = triangles }; mesh.RecalculateNormals(); mesh.RecalculateBounds();
        ring.AddComponent<MeshFilter>().sharedMesh = mesh; var ringRenderer=ring.AddComponent<MeshRenderer>(); ringRenderer.sharedMaterial=material; ringRenderer.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;
    }

    /// <summary>
    /// Returns the vent position raised 1.4 on y, with x and z unchanged.
    /// </summary>
    Vector3 VentTarget(Vector3 ventPosition) { return new Vector3(ventPosition.x, ventPosition.y + 1.4f, ventPosition.z); }
}
