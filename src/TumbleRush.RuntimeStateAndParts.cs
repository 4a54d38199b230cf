/*
 * Restores this race's runtime references after a script reload, picks start points and finish
 * destinations for each course, spawns bots for the basic courses, and builds course pieces under
 * worldRoot. EnsureRuntimeRaceState finds the world and its Player components. It rebuilds racers,
 * racerStarts and placements only when they no longer match the live racers, then hands the
 * rebuilt list to the active course manager and refills the finish state. The geometry helpers all
 * parent what they create to worldRoot, so worldRoot must be set before any of them run. Bot
 * skills come from botSkillRotation, which SpawnBots and RotateBotProfiles share.
 */
using System.Collections.Generic;
using UnityEngine;
using Eltavan.BalanceBay;
using Eltavan.EmberRun;
using Eltavan.FrostPeaks;
using Eltavan.JungleRoll;
using Eltavan.OverUnder;
using Eltavan.SpinCircuit;
using Eltavan.TidalTrail;

public partial class TumbleRush : MonoBehaviour
{
    /// <summary>
    /// Recompiling a C# file can recreate this MonoBehaviour while the visible course keeps running.
    /// Preserve the live course and state, and only rebind the concrete race references that were lost.
    /// </summary>
    private void EnsureRuntimeRaceState()
    {
        // When the world reference is lost, it is looked up by name: "Tutorial World" in tutorial
        // mode, otherwise the offline race title built from the localized course title.
        // GameObject.Find only returns active objects.
        if (!worldRoot)
        {
            string expectedWorld = tutorialMode
                ? "Tutorial World"
                : "Offline Bot Race - " + L10n.T(OfflineCourseCatalog.TitleKey(courseIndex));
            GameObject worldObject = GameObject.Find(expectedWorld);
            if (worldObject) worldRoot = worldObject.transform;
        }
        // With no world root, or with no Player under it, there is nothing to rebind, so all state
        // is left as it was.
        if (!worldRoot) return;

        // The true argument includes inactive racers, so a disabled runner still counts toward the
        // expected racer total.
        Player[] livePlayers = worldRoot.GetComponentsInChildren<Player>(true);
        if (livePlayers.Length == 0) return;

        // A rebuild happens when the racer or start counts differ from the live Player count, when
        // there are no finish spots, or when a registered racer has been destroyed. For example,
        // with four live players and four racers where one entry is a destroyed object, the loop
        // below sets needsRebuild.
        bool needsRebuild = racers.Count != livePlayers.Length ||
                            racerStarts.Count != livePlayers.Length ||
                            finishWaitingSpots.Count == 0;
        if (!needsRebuild)
        {
            for (int i = 0; i < racers.Count; i++)
            {
                if (!racers[i])
                {
                    needsRebuild = true;
                    break;
                }
            }
        }
        if (!needsRebuild)
        {
            return;
        }

        // The existing player reference is kept only if it still points at one of the live
        // Players. Otherwise the first live object named "Runner" is used. If there is no such
        // object, player becomes null and every live Player is treated as a bot.
        Player humanRunner = player;
        bool existingLiveRunner = false;
        for (int i = 0; i < livePlayers.Length; i++)
        {
            if (livePlayers[i] == humanRunner)
            {
                existingLiveRunner = true;
                break;
            }
        }
        if (!existingLiveRunner)
        {
            humanRunner = null;
            for (int i = 0; i < livePlayers.Length; i++)
            {
                if (livePlayers[i] && livePlayers[i].name == "Runner")
                {
                    humanRunner = livePlayers[i];
                    break;
                }
            }
        }
        player = humanRunner;

        // Ordinal sorting by name gives bots a fixed order that does not depend on hierarchy
        // order. The position i in this order is the fallback index when a name carries no number.
        List<Player> liveBots = new List<Player>();
        for (int i = 0; i < livePlayers.Length; i++)
        {
            if (livePlayers[i] && livePlayers[i] != player) liveBots.Add(livePlayers[i]);
        }
        liveBots.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        // All three collections are emptied before re-registration. Placements are then restored
        // only from a positive QualifiedPlace, so unfinished racers get no entry.
        racers.Clear();
        racerStarts.Clear();
        placements.Clear();

        if (player)
        {
            // The restored Unity player object still owns its mode and controls. Only the
            // humanized name and finish references are temporary runtime state here.
            player.ConfigureHuman(LocalPlayerProfile.DisplayName);
            RegisterRacer(player, DefaultRacerStart(true, 0));
            if (player.QualifiedPlace > 0) placements[player] = player.QualifiedPlace;
        }

        for (int i = 0; i < liveBots.Count; i++)
        {
            Player bot = liveBots[i];
            // A bot named "Bot 03" maps to index 2 and gets the start slot for that index.
            int index = BotIndexFromName(bot.name, i);
            Vector3 start = DefaultRacerStart(false, index);
            OfflineRaceBot behavior = bot.GetComponent<OfflineRaceBot>();
            // Behaviours are tried in a fixed order: OfflineRaceBot, then BalanceBayBot, then
            // JungleRollBot. A bot with none of them is configured as a plain bot named from the
            // localized "race.bot" text plus a two-digit number, so index 2 gets the suffix "03".
            if (behavior)
            {
                behavior.RebindAfterScriptReload(bot, this, index, start.x);
            }
            else
            {
                BalanceBayBot balanceBot;
                if (bot.TryGetComponent(out balanceBot))
                    balanceBot.Rebind();
                else
                {
                    JungleRollBot jungleBot;
                    if (bot.TryGetComponent(out jungleBot))
                        jungleBot.Rebind();
                    else
                        bot.ConfigureBot(L10n.T("race.bot") + " " + (index + 1).ToString("00"), 7f);
                }
            }
            RegisterRacer(bot, start);
            if (bot.QualifiedPlace > 0) placements[bot] = bot.QualifiedPlace;
        }

        // Only the four course managers listed here receive the rebuilt racer list, and only when
        // both the mode flag and the manager reference are set.
        if (IsOverUnder && overUnder) overUnder.RebindRiders(racers);
        if (IsSpinCircuit && spinCircuit) spinCircuit.RebindRiders(racers);
        if (IsFrostPeaks && frostPeaks) frostPeaks.RebindRiders(racers);
        if (IsEmberRun && emberRun) emberRun.RebindRiders(racers);
        RestoreFinishRuntimeState();
        // The camera rig, mobile controls and music player are filled in only when missing. The
        // camera target is set only when it is empty, so a target chosen earlier is kept.
        if (!cameraRig && Camera.main) cameraRig = Camera.main.GetComponent<FollowCamera>();
        if (cameraRig && !cameraRig.target && player) cameraRig.target = player.transform;
        if (!mobileControls) mobileControls = GetComponent<MobileControls>();
        if (!matchMusic) matchMusic = GetComponent<MatchMusicPlayer>();
        // Movement is not restored while the pause menu is open, so a paused race stays paused
        // after the reload.
        if (!pauseMenuOpen)
        {
            RestoreExpectedRaceMovement();
        }
        Debug.LogWarning("[TumbleRush] Runtime race references were rebuilt after a script reload; Play Mode can continue without rebuilding the course.");
    }

    /// <summary>
    /// A course with a manager gives slot 0 to the human and botIndex + 1 to each bot; the first
    /// four managers also take a second argument of 0. Without a manager, the human uses a fixed
    /// point and bots use one of three lanes, with the index clamped so that an index of 5 uses the
    /// last lane.
    /// </summary>
    private Vector3 DefaultRacerStart(bool human, int botIndex)
    {
        if (IsOverUnder && overUnder)
            return overUnder.Spawn(human ? 0 : botIndex + 1, 0);
        if (IsSpinCircuit && spinCircuit)
            return spinCircuit.Spawn(human ? 0 : botIndex + 1, 0);
        if (IsFrostPeaks && frostPeaks)
            return frostPeaks.Spawn(human ? 0 : botIndex + 1, 0);
        if (IsEmberRun && emberRun)
            return emberRun.Spawn(human ? 0 : botIndex + 1, 0);
        if (IsJungleRoll && jungleRoll)
            return jungleRoll.Spawn(human ? 0 : botIndex + 1);
        if (IsBalanceBay && balanceBay)
            return balanceBay.Spawn(human ? 0 : botIndex + 1);
        if (IsTidalTrail && tidalTrail)
            return tidalTrail.Spawn(human ? 0 : botIndex + 1);

        // The tutorial and course 0 start the human at (-1.19, 1.55, -20.5). Every other course
        // starts it at (-3, 1.55, 0).
        if (human)
            return !tutorialMode && courseIndex != 0
                ? new Vector3(-3f, 1.55f, 0f)
                : new Vector3(-1.19f, 1.55f, -20.5f);

        // These lane tables and z values match the ones in SpawnBots, so a rebound bot gets back
        // the start it was created with.
        float[] offsets = courseIndex == 0 ? new[] { -4f, -1.19f, 1.65f } : new[] { -1f, 1f, 3f };
        return new Vector3(
            offsets[Mathf.Clamp(botIndex, 0, offsets.Length - 1)],
            1.55f,
            courseIndex == 0 ? -17.55f : 0f);
    }

    /// <summary>
    /// The number after the last space is read as one-based, so "Bot 07" gives 6 and "Bot 00" is
    /// clamped to 0. The upper bound is 18 on the seven managed courses and 2 elsewhere, matching
    /// their start slots. Names with no space or no trailing number use the clamped fallback
    /// instead.
    /// </summary>
    private int BotIndexFromName(string objectName, int fallback)
    {
        if (!string.IsNullOrEmpty(objectName))
        {
            int lastSpace = objectName.LastIndexOf(' ');
            if (lastSpace >= 0 && int.TryParse(objectName.Substring(lastSpace + 1), out int oneBased))
            {
                return Mathf.Clamp(
                    oneBased - 1,
                    0,
                    IsTidalTrail || IsBalanceBay || IsJungleRoll || IsOverUnder || IsSpinCircuit
                        || IsFrostPeaks || IsEmberRun ? 18 : 2);
            }
        }
        return Mathf.Clamp(
            fallback,
            0,
            IsTidalTrail || IsBalanceBay || IsJungleRoll || IsOverUnder || IsSpinCircuit
                || IsFrostPeaks || IsEmberRun ? 18 : 2);
    }

    /// <summary>
    /// The four manager courses rebuild their own finish state. The next three read the gate z from
    /// finishApproach and fill waiting spots 1 to 20 only when the list is empty. Every other
    /// course uses a default gate z when finishGateZ is not positive: 229 for course 4, 125.14 for
    /// the tutorial or course 0, and 99 otherwise.
    /// </summary>
    private void RestoreFinishRuntimeState()
    {
        if (IsOverUnder)
        {
            RestoreOverUnderFinishState();
            return;
        }
        if (IsSpinCircuit)
        {
            RestoreSpinCircuitFinishState();
            return;
        }
        if (IsFrostPeaks)
        {
            RestoreFrostPeaksFinishState();
            return;
        }
        if (IsEmberRun)
        {
            RestoreEmberRunFinishState();
            return;
        }
        if (IsJungleRoll && jungleRoll)
        {
            finishGateZ = jungleRoll.finishApproach.position.z;
            if (finishWaitingSpots.Count == 0)
                for (int w = 1; w <= 20; w++) finishWaitingSpots.Add(jungleRoll.WaitingSpot(w));
            return;
        }
        if (IsBalanceBay && balanceBay)
        {
            finishGateZ = balanceBay.finishApproach.position.z;
            if (finishWaitingSpots.Count == 0)
            {
                for (int w = 1; w <= 20; w++) finishWaitingSpots.Add(balanceBay.WaitingSpot(w));
            }
            return;
        }
        if (IsTidalTrail && tidalTrail)
        {
            finishGateZ = tidalTrail.finishApproach.position.z;
            if (finishWaitingSpots.Count == 0)
            {
                for (int w = 1; w <= 20; w++) finishWaitingSpots.Add(tidalTrail.WaitingSpot(w));
            }
            return;
        }
        if (finishGateZ <= 0f) finishGateZ = courseIndex == 4 ? 229f
            : tutorialMode || courseIndex == 0 ? 125.14f : 99f;
        // Spots that are already stored are kept as they are.
        if (finishWaitingSpots.Count > 0) return;

        // Guarantee valid finish-area destinations if a restored snapshot did not preserve this optional state.
        finishWaitingSpots.Add(new Vector3(0f, 1.58f, finishGateZ + 4.5f));
        // For a gate at z 99, the four spots are at z 103.5 in the centre, z 104.5 at x -3.25 and
        // 3.25, and z 106.45 in the centre.
        finishWaitingSpots.Add(new Vector3(-3.25f, 1.58f, finishGateZ + 5.5f));
        finishWaitingSpots.Add(new Vector3(3.25f, 1.58f, finishGateZ + 5.5f));
        finishWaitingSpots.Add(new Vector3(0f, 1.58f, finishGateZ + 7.45f));
    }

    /// <summary>
    /// Blends each material's colour 38% toward the tint and keeps the original alpha. It reads
    /// _BaseColor when the shader has it, otherwise .color, and writes both. For example, white
    /// tinted toward pure red becomes (1, 0.62, 0.62). The edited array is assigned back so that
    /// the renderer uses the changed materials.
    /// </summary>
    private void TintRunner(GameObject root, Color tint)
    {
        foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>())
        {
            Material[] materials = renderer.materials;
            for (int i = 0; i < materials.Length; i++)
            {
                Color original = materials[i].HasProperty("_BaseColor")
                    ? materials[i].GetColor("_BaseColor")
                    : materials[i].color;
                Color lit = Color.Lerp(original, tint, .38f);
                lit.a = original.a;
                materials[i].color = lit;
                if (materials[i].HasProperty("_BaseColor")) materials[i].SetColor("_BaseColor", lit);
            }
            renderer.materials = materials;
        }
    }

    /// <summary>
    /// Courses with a manager spawn their own bots. Otherwise three bots are built from capsules
    /// whose renderer is hidden and whose collider is removed, so only the attached runner model
    /// shows. Their names "Bot 01" to "Bot 03" are the form BotIndexFromName parses after a reload.
    /// </summary>
    private void SpawnBots()
    {
        if (IsOverUnder) { SpawnOverUnderBots(); return; }
        if (IsSpinCircuit) { SpawnSpinCircuitBots(); return; }
        if (IsFrostPeaks) { SpawnFrostPeaksBots(); return; }
        if (IsEmberRun) { SpawnEmberRunBots(); return; }
        if (IsJungleRoll) { SpawnJungleRollBots(); return; }
        if (IsBalanceBay) { SpawnBalanceBayBots(); return; }
        if (IsTidalTrail) { SpawnTidalTrailBots(); return; }
        float[] xs = courseIndex == 0 ? new[] { -4f, -1.19f, 1.65f } : new[] { -1f, 1f, 3f };
        Color[] colors = { Yellow, Pink, Purple };
        float startZ = courseIndex == 0 ? -17.55f : 0f;
        for (int i = 0; i < xs.Length; i++)
        {
            Vector3 start = new Vector3(xs[i], 1.55f, startZ);
            GameObject bot = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            bot.name = "Bot " + (i + 1).ToString("00");
            bot.transform.position = start;
            bot.GetComponent<Renderer>().enabled = false;
            Destroy(bot.GetComponent<Collider>());
            bot.transform.SetParent(worldRoot);
            Player racer = bot.AddComponent<Player>();
            AttachRunnerModel(bot);
            TintRunner(bot, colors[i]);
            RegisterRacer(racer, start);
            // Skill is (lane + botSkillRotation) mod 3. With a rotation of 1, the three bots get
            // skills 1, 2 and 0.
            bot.AddComponent<OfflineRaceBot>().Initialize(
                racer,
                i,
                xs[i],
                (OfflineBotSkill)((i + botSkillRotation) % 3));
        }
    }

    /// <summary>
    /// Advances the rotation by one, modulo 3, and reapplies each OfflineRaceBot's skill from its
    /// BotIndex, so every bot's skill shifts by one step per call. Bots without that behaviour are
    /// left unchanged.
    /// </summary>
    private void RotateBotProfiles()
    {
        botSkillRotation = (botSkillRotation + 1) % 3;
        foreach (Player racer in racers)
        {
            if (!racer || !racer.IsBot) continue;
            OfflineRaceBot behavior = racer.GetComponent<OfflineRaceBot>();
            if (behavior)
                behavior.ConfigureSkill((OfflineBotSkill)((behavior.BotIndex + botSkillRotation) % 3));
        }
    }

    /// <summary>
    /// Creates an unrotated cube under worldRoot with a material from Mat. The cube keeps its
    /// collider. The overload below applies a world rotation after placing it.
    /// </summary>
    private GameObject Box(string n, Vector3 p, Vector3 s, Color c)
    {
        GameObject o = GameObject.CreatePrimitive(PrimitiveType.Cube); o.name = n; o.transform.SetParent(worldRoot); o.transform.SetPositionAndRotation(p, Quaternion.identity); o.transform.localScale = s; o.GetComponent<Renderer>().material = Mat(c); return o;
    }

    private GameObject Box(string n, Vector3 p, Vector3 s, Vector3 euler, Color c)
    {
        GameObject o = Box(n, p, s, c);
        o.transform.rotation = Quaternion.Euler(euler);
        return o;
    }

    /// <summary>
    /// Like Box, but it sets only the position, so the cylinder keeps its default upright rotation.
    /// </summary>
    private GameObject Cylinder(string n, Vector3 p, Vector3 s, Color c)
    {
        GameObject o = GameObject.CreatePrimitive(PrimitiveType.Cylinder); o.name = n; o.transform.SetParent(worldRoot); o.transform.position = p; o.transform.localScale = s; o.GetComponent<Renderer>().material = Mat(c); return o;
    }

    /// <summary>
    /// Loads a prefab from the Resources folder ObstacleCourseKit/Phase5 and wraps it in a holder
    /// so that scaling and alignment act on one object. It logs a warning and returns null when the
    /// prefab is missing.
    /// </summary>
    private GameObject RecoveredPart(string prefabName, string instanceName, Vector3 floorPosition,
        Vector3 maximumSize, Vector3 euler, bool collidable)
    {
        GameObject prefab = Resources.Load<GameObject>("ObstacleCourseKit/Phase5/" + prefabName);
        if (!prefab)
        {
            Debug.LogWarning("Recovered prefab not found: " + prefabName);
            return null;
        }

        GameObject holder = new GameObject(instanceName + " - Demo Kit");
        holder.transform.SetParent(worldRoot);
        holder.transform.position = Vector3.zero;

        GameObject model = Object.Instantiate(prefab, holder.transform);
        model.name = instanceName + " Model";
        model.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        model.transform.localScale = Vector3.one;

        // When TryGetRendererBounds reports no bounds for the model, the new holder is destroyed
        // and null is returned.
        if (!TryGetRendererBounds(model, out Bounds dimensions))
        {
            Object.Destroy(holder);
            return null;
        }

        // The scale is the smallest ratio of allowed size to model size over the axes whose limit
        // is positive; a zero limit leaves that axis free. For example, a limit of (8.4, 6.2, 7.8)
        // and a model of (4, 2, 3) give ratios 2.1, 3.1 and 2.6, so the scale is 2.1. If all
        // limits are zero, the scale stays 1.
        float fit = float.PositiveInfinity;
        if (maximumSize.x > 0f) fit = Mathf.Min(fit, maximumSize.x / Mathf.Max(.001f, dimensions.size.x));
        if (maximumSize.y > 0f) fit = Mathf.Min(fit, maximumSize.y / Mathf.Max(.001f, dimensions.size.y));
        if (maximumSize.z > 0f) fit = Mathf.Min(fit, maximumSize.z / Mathf.Max(.001f, dimensions.size.z));
        if (float.IsInfinity(fit) || fit <= 0f) fit = 1f;

        // After scaling, the model is shifted so that its bounds centre sits on the holder origin.
        // This lets the rotation below turn the part about its visual centre.
        model.transform.localScale = Vector3.one * fit;
        TryGetRendererBounds(model, out dimensions);
        model.transform.position -= dimensions.center;
        holder.transform.SetPositionAndRotation(
            new Vector3(floorPosition.x, 0f, floorPosition.z),
            Quaternion.Euler(euler));

        // Lifts the holder so the lowest point of its rotated bounds rests exactly at
        // floorPosition.y.
        if (TryGetRendererBounds(holder, out dimensions))
            holder.transform.position += Vector3.up * (floorPosition.y - dimensions.min.y);

        // Non-collidable parts have every collider disabled, including colliders on inactive
        // children.
        if (!collidable)
            foreach (Collider collider in holder.GetComponentsInChildren<Collider>(true))
                collider.enabled = false;

        return holder;
    }

    /// <summary>
    /// Only the first transform whose name matches exactly gets the new scale. The search includes
    /// the root itself and inactive children.
    /// </summary>
    private void SetRecoveredMeshScale(GameObject recoveredRoot, string meshName, Vector3 authoredScale)
    {
        if (!recoveredRoot) return;
        foreach (Transform child in recoveredRoot.GetComponentsInChildren<Transform>(true))
        {
            if (child.name != meshName) continue;
            child.localScale = authoredScale;
            return;
        }
    }

    private void DecorativePipe(string name, Vector3 position, Vector3 scale, Vector3 euler, Color color)
    {
        GameObject pipe = Cylinder(name, position, scale, color);
        pipe.transform.rotation = Quaternion.Euler(euler);
        // The collider is removed so the pipe is purely visual. Destroy takes effect at the end of
        // the frame.
        Destroy(pipe.GetComponent<Collider>());
    }

    private static Material WindMat(Color color)
    {
        // Uses the Sprites/Default shader when it can be found, and falls back to Mat otherwise.
        // Either way, the colour is set afterward.
        Shader source = Shader.Find("Sprites/Default");
        Material material = source ? new Material(source) : Mat(color);
        material.color = color;
        return material;
    }

    /// <summary>
    /// Only the bar, placed 0.7 above the hub, gets the Spinner component; the hub stays still.
    /// </summary>
    private void Spinner(Vector3 p, float speed, float length = 8f)
    {
        Cylinder("Hub", p, new Vector3(1, .6f, 1), Yellow);
        GameObject bar = Box("Spinner", p + Vector3.up * .7f, new Vector3(length, .45f, .6f), Pink);
        bar.AddComponent<Spinner>().speed = speed;
    }

    private void MovingBar(Vector3 p, float width, float distance, float speed, Color color, float phase=0)
    {
        // The bar moves along the x axis; the travel, speed and phase are passed straight to
        // Mover.
        GameObject bar = Box("MovingBar", p, new Vector3(width, .7f, .7f), color);
        Mover mover = bar.AddComponent<Mover>();
        mover.axis = Vector3.right; mover.distance = distance; mover.speed = speed; mover.phase = phase;
    }

    private void ConfigureConveyor(GameObject belt, string name,
        Vector3 reverseDirection, float reverseSpeed, Vector2 textureScroll)
    {
        // A null belt, or one without renderer bounds, gets no conveyor setup.
        if (!belt || !TryGetRendererBounds(belt, out Bounds beltBounds)) return;

        // The trigger is centred 0.92 above a surface 0.035 above the belt top, and it is 2.2
        // tall. For a belt 6 wide and 20 deep with its top at y 1, the trigger centre is at y
        // 1.955 and its size is (5.93, 2.2, 20). Width and depth never go below 1.
        float bodySurfaceY = beltBounds.max.y + .035f;
        float physicsWidth = Mathf.Max(1f, beltBounds.size.x - .07f);
        ConveyorBeltVisual visual = belt.GetComponent<ConveyorBeltVisual>(); if (!visual) visual = belt.AddComponent<ConveyorBeltVisual>();
        visual.Configure(textureScroll);

        // The top surface is the solid part; the area above it is a trigger that carries racers.
        GameObject solid = new GameObject(name + " Solid Top");
        solid.transform.SetParent(worldRoot);
        ConveyorCollisionSurface surface = solid.AddComponent<ConveyorCollisionSurface>();
        // The solid top is linked to the visual before it is fitted to the belt bounds, and
        // RefreshPhysics runs only after both steps.
        surface.Configure(visual);
        surface.Fit(beltBounds);
        visual.RefreshPhysics();

        GameObject physicsArea = new GameObject(name + " Physics Area");
        physicsArea.transform.SetParent(worldRoot);
        physicsArea.transform.position = new Vector3(beltBounds.center.x, bodySurfaceY + .92f, beltBounds.center.z);
        BoxCollider trigger = physicsArea.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.size = new Vector3(physicsWidth, 2.2f, Mathf.Max(1, beltBounds.size.z));
        physicsArea.AddComponent<ConveyorSurface>().Configure(reverseDirection, reverseSpeed);
    }

    /// <summary>
    /// Loads the hammer part as a collidable piece fitted within 8.4 × 6.2 × 7.8, then sets it up
    /// to swing. The result may be null, and the setup method returns early in that case.
    /// </summary>
    private GameObject FactoryHammer(string instanceName, Vector3 floorPosition,
        Vector3 baseEuler, float phase)
    {
        GameObject hammer = RecoveredPart("Hammer_1_Obstacle", instanceName, floorPosition,
            new Vector3(8.4f, 6.2f, 7.8f), baseEuler, true);
        ConfigureFactoryHammer(hammer, baseEuler, phase);
        return hammer;
    }

    private void ConfigureFactoryHammer(GameObject hammer, Vector3 baseEuler, float phase)
    {
        if (!hammer) return;

        // The Spinner is disabled before Destroy so it does nothing more during the rest of this
        // frame.
        Spinner oldSpinner = hammer.GetComponent<Spinner>();
        if (oldSpinner)
        {
            oldSpinner.enabled = false;
            Destroy(oldSpinner);
        }

        // Disable the recovered mesh colliders and fit box colliders to each mesh instead.
        foreach (MeshCollider meshCollider in hammer.GetComponentsInChildren<MeshCollider>(true))
            meshCollider.enabled = false;

        // Each mesh gets a box collider sized to the mesh's local bounds. Existing box colliders
        // are reused, so calling this again does not stack colliders.
        foreach (MeshFilter filter in hammer.GetComponentsInChildren<MeshFilter>(true))
        {
            if (!filter.sharedMesh) continue;
            BoxCollider box = filter.GetComponent<BoxCollider>();
            if (!box) box = filter.gameObject.AddComponent<BoxCollider>();
            box.center = filter.sharedMesh.bounds.center;
            box.size = filter.sharedMesh.bounds.size;
            box.enabled = true;
        }

        Rigidbody body = hammer.GetComponent<Rigidbody>();
        if (!body) body = hammer.AddComponent<Rigidbody>();
        // If no Rigidbody could be obtained, an error is logged and the swing component is not
        // added.
        if (!body)
        {
            Debug.LogError("Could not create the kinematic body for " + hammer.name + ".");
            return;
        }
        // The body is kinematic and moved by script. Interpolation and continuous dynamic
        // detection keep the fast swing from passing through racers between physics steps.
        body.isKinematic = true;
        body.useGravity = false;
        body.interpolation = RigidbodyInterpolation.Interpolate;
        body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

        FactorySwingHammer swing = hammer.GetComponent<FactorySwingHammer>();
        if (!swing) swing = hammer.AddComponent<FactorySwingHammer>();
        swing.Configure(baseEuler, 82f, 1.72f, phase);
    }

    /// <summary>
    /// Same as Spinner, but the hub and arm positions and sizes are given separately.
    /// </summary>
    private void CustomSpinner(string name, Vector3 hubPosition, Vector3 hubScale,
        Vector3 armPosition, Vector3 armScale, float speed)
    {
        Cylinder(name + " Hub", hubPosition, hubScale, Yellow);
        GameObject arm = Box(name, armPosition, armScale, Pink);
        arm.AddComponent<Spinner>().speed = speed;
    }

    /// <summary>
    /// The hub and both arms are reparented to an empty pivot and keep their world positions.
    /// Rotating the pivot therefore turns the whole cross about the given position, with one arm
    /// along x and one along z.
    /// </summary>
    private GameObject FactoryCrossSpinner(Vector3 position, float speed, float span = 15.8f)
    {
        GameObject pivot = new GameObject("Factory Cross Spinner");
        pivot.transform.SetParent(worldRoot);
        pivot.transform.position = position;

        Cylinder("Factory Cross Spinner Hub", position + Vector3.up * .52f, new Vector3(1.12f, .52f, 1.12f), Yellow)
            .transform.SetParent(pivot.transform, true);
        Box("Factory Cross Spinner Arm A", position + Vector3.up * 1.08f,
                new Vector3(span, .58f, .78f), Pink)
            .transform.SetParent(pivot.transform, true);
        Box("Factory Cross Spinner Arm B", position + Vector3.up * 1.08f,
                new Vector3(.78f, .58f, span), Cyan)
            .transform.SetParent(pivot.transform, true);

        ConfigureFactoryCrossSpinner(pivot, speed);
        return pivot;
    }

    /// <summary>
    /// Existing Rigidbody and FactoryCrossSpinner components are reused, so reconfiguring an
    /// existing pivot only updates its speed.
    /// </summary>
    private void ConfigureFactoryCrossSpinner(GameObject pivot, float speed)
    {
        if (!pivot) return;
        Rigidbody body = pivot.GetComponent<Rigidbody>();
        if (!body) body = pivot.AddComponent<Rigidbody>();
        body.isKinematic = true;
        body.useGravity = false;
        body.interpolation = RigidbodyInterpolation.Interpolate;
        body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        FactoryCrossSpinner spinner = pivot.GetComponent<FactoryCrossSpinner>();
        if (!spinner) spinner = pivot.AddComponent<FactoryCrossSpinner>();
        spinner.speed = speed;
    }

    private GameObject FactoryLanePistonGate(Vector3 position)
    {
        GameObject gateRoot = new GameObject("Factory Lane Piston Gate");
        gateRoot.transform.SetParent(worldRoot);
        gateRoot.transform.position = position;

        // Three lanes at local x -3.2, 0 and 3.2 each get one piston, and all three are handed to
        // a single gate controller.
        float[] localX = { -3.2f, 0f, 3.2f };
        Color[] colors = { Pink, Yellow, Cyan };
        FactoryLanePiston[] pistons = new FactoryLanePiston[localX.Length];

        for (int i = 0; i < localX.Length; i++)
        {
            // Lanes are numbered "01" to "03" in object names.
            string number = (i + 1).ToString("00");

            // Floor bezel and aperture stay outside the moving body.
            GameObject socket = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            socket.name = "Lane Piston " + number + " Socket";
            socket.transform.SetParent(gateRoot.transform, false);
            socket.transform.localPosition = new Vector3(localX[i], .56f, 0f);
            socket.transform.localScale = new Vector3(2.7f, .06f, 2.7f);
            socket.GetComponent<Renderer>().material = Mat(colors[i]);
            Destroy(socket.GetComponent<Collider>());

            GameObject aperture = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            aperture.name = "Lane Piston " + number + " Aperture";
            aperture.transform.SetParent(gateRoot.transform, false);
            aperture.transform.localPosition = new Vector3(localX[i], .625f, 0f);
            aperture.transform.localScale = new Vector3(2.28f, .018f, 2.28f);
            aperture.GetComponent<Renderer>().material = Mat(Dark);
            Destroy(aperture.GetComponent<Collider>());

            // Only this per-lane root, with its shaft, head and chevrons, carries the kinematic
            // body and piston component. The shaft and head keep their colliders.
            GameObject root = new GameObject("Factory Lane Piston " + number);
            root.transform.SetParent(gateRoot.transform, false);
            root.transform.localPosition = new Vector3(localX[i], 0f, 0f);

            GameObject shaft = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            shaft.name = "Yellow Piston Shaft";
            shaft.transform.SetParent(root.transform, false);
            shaft.transform.localPosition = new Vector3(0f, 1.28f, 0f);
            shaft.transform.localScale = new Vector3(1.2f, .78f, 1.2f);
            shaft.GetComponent<Renderer>().material = Mat(Yellow);

            GameObject head = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            head.name = "Pink Piston Head";
            head.transform.SetParent(root.transform, false);
            head.transform.localPosition = new Vector3(0f, 2.08f, 0f);
            head.transform.localScale = new Vector3(2.5f, .17f, 2.5f);
            head.GetComponent<Renderer>().material = Mat(Pink);

            // Directional chevron marks on the top of the piston head.
            for (int stripe = 0; stripe < 2; stripe++)
            {
                // Two rows of chevrons sit at local z -0.32 and 0.32. Each row is a pair of thin
                // white bars yawed -34° and 34°, and their colliders are removed.
                float z = -.32f + stripe * .64f;
                GameObject leftChevron = GameObject.CreatePrimitive(PrimitiveType.Cube);
                leftChevron.name = "Piston Chevron A";
                leftChevron.transform.SetParent(root.transform, false);
                leftChevron.transform.localPosition = new Vector3(-.2f, 2.265f, z);
                leftChevron.transform.localRotation = Quaternion.Euler(0f, -34f, 0f);
                leftChevron.transform.localScale = new Vector3(.62f, .025f, .13f);
                leftChevron.GetComponent<Renderer>().material = Mat(Color.white);
                Destroy(leftChevron.GetComponent<Collider>());

                GameObject rightChevron = GameObject.CreatePrimitive(PrimitiveType.Cube);
                rightChevron.name = "Piston Chevron B";
                rightChevron.transform.SetParent(root.transform, false);
                rightChevron.transform.localPosition = new Vector3(.2f, 2.265f, z);
                rightChevron.transform.localRotation = Quaternion.Euler(0f, 34f, 0f);
                rightChevron.transform.localScale = new Vector3(.62f, .025f, .13f);
                rightChevron.GetComponent<Renderer>().material = Mat(Color.white);
                Destroy(rightChevron.GetComponent<Collider>());
            }

            Rigidbody rigidbody = root.AddComponent<Rigidbody>();
            rigidbody.isKinematic = true;
            rigidbody.useGravity = false;
            rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
            rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            pistons[i] = root.AddComponent<FactoryLanePiston>();
            // Each piston receives its lane index, 0 to 2.
            pistons[i].Configure(i);
        }

        gateRoot.AddComponent<FactoryLanePistonGateController>().Configure(pistons);
        return gateRoot;
    }

    /// <summary>
    /// Lane index 0 gives "Bridge Roller 01". The roller is loaded as a collidable part that fits
    /// within 2.5 × 1.5 × 1.5, placed unrotated at the given position, and then configured for that
    /// lane.
    /// </summary>
    private GameObject FactoryBridgeRoller(int laneIndex, Vector3 position)
    {
        string number = (laneIndex + 1).ToString("00");
        GameObject roller = RecoveredPart("Roller_Obstacle", "Bridge Roller " + number,
            position, new Vector3(2.5f, 1.5f, 1.5f), Vector3.zero, true);
        ConfigureFactoryBridgeRoller(roller, laneIndex, position);
        return roller;
    }
}
