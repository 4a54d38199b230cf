/*
 * Runs a survival round on stacked hex floors and links each capsule body to that round.
 * Initialize copies the settings, builds the arena and, with presentation on, the scenery, camera
 * rig and touch controls. It then spawns the human at index 0 plus the bots and calls
 * RestartRound, which resets tiles and bodies and starts a countdown. Update ends the countdown
 * through round.Begin, and LateUpdate ticks the arena, drowns anyone at water level and ends the
 * round once round.ResolveOutcome reports true. Alive state lives only in the shared
 * HexSurvivalRound; participants read it and forward floor contacts to their tiles through
 * TryStep.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

// Runs one survival round on stacked hex floors: spawns the player and bots, drives the countdown,
// eliminates anyone who reaches the water and draws the HUD, pause and result panels.
public sealed class HexSurvivalMode : MonoBehaviour
{
    [SerializeField] HexSurvivalConfig config;
    [SerializeField] HexTileArena arena;
    [SerializeField] HexSurvivalCamera cameraRig;
    [SerializeField] MobileControls mobile;
    [SerializeField] Transform presentationRoot;
    /// <summary>
    /// Guards against a second Initialize, and makes Update, LateUpdate, OnGUI and RestartRound do
    /// nothing before setup.
    /// </summary>
    [SerializeField] bool initialized;
    /// <summary>
    /// When false, the mode runs headless: no scenery, camera rig, touch controls, name tags,
    /// splash effects, keyboard input or HUD.
    /// </summary>
    [SerializeField] bool presentation;
    [SerializeField] bool paused;
    /// <summary>
    /// Set once by ReturnToMenu so that no further frame, GUI call or restart touches the mode
    /// while it tears itself down.
    /// </summary>
    [SerializeField] bool leaving;
    [SerializeField] float countdownLeft;
    /// <summary>
    /// Time.time at which the round began running; OnGUI shows the "go" label for 0.65 seconds
    /// after it.
    /// </summary>
    [SerializeField] float startedAt;
    /// <summary>
    /// Unscaled time at which the result appeared; Return only restarts once 0.7 seconds have
    /// passed, so a held key does not skip the result.
    /// </summary>
    [SerializeField] float resultAt;
    /// <summary>
    /// Index of the participant the camera follows after the player is out; it stays 0 while the
    /// player lives.
    /// </summary>
    [SerializeField] int spectatedIndex;
    [SerializeField] HexSurvivalRound round = new HexSurvivalRound();
    [SerializeField] List<HexSurvivalParticipant> participants = new List<HexSurvivalParticipant>();
    [SerializeField] List<Vector3> spawns = new List<Vector3>();
    /// <summary>
    /// Time scale to restore on unpause; SetPaused never stores zero here.
    /// </summary>
    [SerializeField] float previousTimeScale = 1f;
    /// <summary>
    /// Materials that OnDestroy destroys: those built by OwnMaterial plus runner-model materials
    /// collected during spawning.
    /// </summary>
    [SerializeField] List<Material> ownedMaterials = new List<Material>();
    GUIStyle heading;
    GUIStyle text;
    GUIStyle small;
    GUIStyle action;
    /// <summary>
    /// Screen height the GUI styles were last built for; a change makes EnsureStyles rebuild them.
    /// </summary>
    int uiHeight;

    public HexSurvivalRound Round => round;
    public HexTileArena Arena => arena;
    public HexSurvivalConfig Config => config;
    public IReadOnlyList<HexSurvivalParticipant> Participants => participants;
    public bool IsPaused => paused;
    public float CountdownLeft => countdownLeft;

    public event Action<HexSurvivalParticipant> ParticipantEliminated;
    public event Action<HexSurvivalParticipant> RoundCompleted;

    /// <summary>
    /// Self-starts with the resource config and presentation only if no caller has already run
    /// Initialize.
    /// </summary>
    void Start()
    {
        if (initialized) return;
        Initialize(Resources.Load<HexSurvivalConfig>("HexSurvival/HexSurvivalConfig"), true);
    }

    public void Initialize(HexSurvivalConfig settings, bool withPresentation)
    {
        if (initialized) throw new InvalidOperationException("Survival already initialized.");
        // A missing config falls back to a default instance. Either way the mode works on its own
        // copy, which OnDestroy destroys.
        config = settings ? Instantiate(settings) : ScriptableObject.CreateInstance<HexSurvivalConfig>();
        config.name = "Hex Survival - round settings (runtime copy)";
        config.Validate();
        presentation = withPresentation;
        arena = new GameObject("Hex Survival Arena").AddComponent<HexTileArena>();
        arena.transform.SetParent(transform, false);
        arena.Build(config);
        // Presentation comes before spawning and restarting because RestartRound uses the camera
        // rig and touch controls it creates.
        if (presentation) BuildPresentation();
        SpawnParticipants();
        initialized = true;
        // RestartRound returns at once unless initialized is true, so it must follow the flag.
        RestartRound();
    }

    void SpawnParticipants()
    {
        // One slot for the human player (index 0) plus the configured bots.
        int count = config.botCount + 1;
        HashSet<HexTile> taken = new HashSet<HexTile>();
        for (int i = 0; i < count; i++)
        {
            // Spread everyone around a ring on the top floor and pick the nearest free tile.
            float angle = (-90f + i * 360f / count) * Mathf.Deg2Rad;
            Vector3 target = arena.transform.position
                + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * config.NeighbourDistance * Mathf.Max(1, config.arenaRadius - 2)
                + Vector3.up * config.TopY;
            HexTile best = null;
            float bestDistance = float.PositiveInfinity;
            foreach (HexTile tile in arena.Tiles)
            {
                // Only top-floor tiles are candidates, and each tile already handed out is skipped
                // so no two bodies share one.
                if (tile.Floor != config.floorCount - 1 || taken.Contains(tile)) continue;
                float distance = (tile.transform.position - target).sqrMagnitude;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = tile;
                }
            }
            taken.Add(best);
            // The body starts 1.08 units above the chosen tile's centre.
            Vector3 spawn = best.transform.position + Vector3.up * 1.08f;

            GameObject body = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            body.name = i == 0 ? "Survival Player" : "Survival Bot " + i.ToString("00");
            body.transform.SetParent(transform, false);
            body.transform.position = spawn;
            // Destroy only takes effect at the end of the frame, so the capsule collider is
            // disabled first to keep it out of physics immediately.
            body.GetComponent<Collider>().enabled = false;
            Destroy(body.GetComponent<Collider>());
            Player runner = body.AddComponent<Player>();
            if (presentation)
            {
                // The capsule mesh is hidden in both branches; with presentation the shared runner
                // model supplies the visuals.
                body.GetComponent<Renderer>().enabled = false;
                TumbleRush.AttachSharedRunnerModel(body, i == 0 ? LocalCharacterInventory.SelectedId : "gelatinoso");
                // Collects model materials for bots and for a player using the "gelatinoso" model,
                // so OnDestroy destroys them with the mode.
                if (i > 0 || LocalCharacterInventory.SelectedId == "gelatinoso")
                {
                    foreach (SkinnedMeshRenderer skin in body.GetComponentsInChildren<SkinnedMeshRenderer>())
                        foreach (Material material in skin.sharedMaterials)
                            if (material && !ownedMaterials.Contains(material)) ownedMaterials.Add(material);
                }
            }
            else
            {
                body.GetComponent<Renderer>().enabled = false;
            }

            // The participant gets its index here, and that index ties it to its slot in the
            // round, in spawns and in participants.
            HexSurvivalParticipant participant = body.AddComponent<HexSurvivalParticipant>();
            participant.Configure(this, i);
            participants.Add(participant);
            spawns.Add(spawn);
            if (i == 0)
            {
                runner.ConfigureHuman(LocalPlayerProfile.DisplayName);
            }
            else
            {
                // Bot speeds cycle through three values by index: i=1 gives 7.25, i=2 gives 7.7,
                // i=3 gives 6.8. HexSurvivalParticipant.OnEnable repeats the same formula.
                float speed = 6.8f + i % 3 * 0.45f;
                runner.ConfigureBot("BOT " + i.ToString("00"), speed);
                // Seed derived from the index, for example 1983 for bot 2.
                body.AddComponent<HexSurvivalBot>().Configure(participant, speed, i * 971 + 41);
            }
            if (presentation) CreateNameTag(participant);
        }
        // Every pair of participants ignores collisions with each other; with 8 participants that
        // is 28 pairs.
        for (int a = 0; a < count; a++)
            for (int b = a + 1; b < count; b++)
                Physics.IgnoreCollision(participants[a].GetComponent<CharacterController>(), participants[b].GetComponent<CharacterController>(), true);
    }

    void CreateNameTag(HexSurvivalParticipant participant)
    {
        GameObject label = new GameObject("Name label");
        label.transform.SetParent(participant.transform, false);
        label.transform.localPosition = Vector3.up * 1.5f;
        TextMesh mesh = label.AddComponent<TextMesh>();
        mesh.text = participant.Runner.RacerName;
        mesh.anchor = TextAnchor.MiddleCenter;
        mesh.alignment = TextAlignment.Center;
        mesh.fontSize = 32;
        mesh.characterSize = .09f;
        // The player's tag is white; each bot's tag uses the floor colour picked by its index.
        mesh.color = participant.Index == 0 ? Color.white : config.FloorColor(participant.Index);
        label.AddComponent<HexSurvivalBillboard>();
    }

    public void RestartRound()
    {
        // Does nothing before Initialize or after ReturnToMenu.
        if (!initialized || leaving) return;
        // Unpausing first restores the time scale, movement and input flags before the reset
        // overrides them.
        if (paused) SetPaused(false);
        arena.ResetTiles();
        round.Reset(participants.Count);
        countdownLeft = config.countdownSeconds;
        spectatedIndex = 0;
        // Eliminated bodies were deactivated, so each one is reactivated, cleared and moved back
        // to its original spawn.
        for (int i = 0; i < participants.Count; i++)
        {
            Player runner = participants[i].Runner;
            runner.gameObject.SetActive(true);
            runner.enabled = true;
            runner.ClearQualification();
            runner.Teleport(spawns[i]);
            // Faces each body toward the arena centre on the horizontal plane only.
            Vector3 facing = arena.transform.position - spawns[i];
            facing.y = 0f;
            runner.transform.forward = facing.normalized;
            // Movement stays off until Update ends the countdown.
            runner.SetMovementEnabled(false);
            runner.GetComponent<HexSurvivalBot>()?.ResetBrain();
        }
        // Pushes the teleported transforms into physics before the next physics query.
        Physics.SyncTransforms();
        if (cameraRig)
        {
            cameraRig.SetTarget(participants[0].transform, true);
            cameraRig.SetInput(true);
        }
        mobile?.SetGameplayEnabled(false);
        GameInput.ResetTouch();
    }

    void Update()
    {
        if (!initialized || leaving) return;
        // Escape toggles pause and skips the rest of the frame so that keypress is not read again
        // below.
        if (presentation && Input.GetKeyDown(KeyCode.Escape))
        {
            SetPaused(!paused);
            return;
        }
        if (paused) return;
        if (round.State == HexSurvivalRound.Phase.Countdown)
        {
            // Time.deltaTime is scaled time, but the paused check above already stops the
            // countdown while paused.
            countdownLeft -= Time.deltaTime;
            // Movement, steps and touch controls are enabled only when round.Begin accepts the
            // switch to Running.
            if (countdownLeft <= 0f && round.Begin())
            {
                startedAt = Time.time;
                arena.SetAcceptingSteps(true);
                foreach (HexSurvivalParticipant participant in participants) participant.Runner.SetMovementEnabled(true);
                mobile?.SetGameplayEnabled(true);
            }
        }
        // Spectator keys work only after the player is out and while others are still playing.
        if (!round.IsAlive(0) && round.State == HexSurvivalRound.Phase.Running && presentation)
        {
            if (Input.GetKeyDown(KeyCode.Q) || Input.GetKeyDown(KeyCode.LeftArrow)) CycleSpectator(-1);
            if (Input.GetKeyDown(KeyCode.E) || Input.GetKeyDown(KeyCode.RightArrow)) CycleSpectator(1);
        }
        if (presentation && round.State == HexSurvivalRound.Phase.Complete && Time.unscaledTime - resultAt > .7f && Input.GetKeyDown(KeyCode.Return))
            RestartRound();
    }

    void LateUpdate()
    {
        // Runs after Update's movement, and only while the round is Running.
        if (!initialized || paused || leaving || round.State != HexSurvivalRound.Phase.Running) return;
        arena.Tick(Time.time);
        for (int i = 0; i < participants.Count; i++)
        {
            if (!round.IsAlive(i)) continue;
            // A destroyed body counts as eliminated, as does one whose feet (one unit below the
            // pivot) are at or below water level.
            if (!participants[i] || participants[i].Feet.y <= arena.WaterY) TryEliminate(i);
        }
        if (round.ResolveOutcome())
        {
            CompleteRound();
            return;
        }
        // If the spectated participant has just dropped out, the camera moves on to the next live
        // one.
        if (!round.IsAlive(0) && !round.IsAlive(spectatedIndex)) CycleSpectator(1);
    }

    public bool TryEliminate(int index)
    {
        if (!initialized || paused || leaving) return false;
        // round.Eliminate rejects a participant that is already out, so repeated calls have no
        // effect and return false.
        if (!round.Eliminate(index)) return false;
        HexSurvivalParticipant participant = participants[index];
        if (participant)
        {
            participant.Runner.SetMovementEnabled(false);
            if (presentation)
            {
                Vector3 splash = participant.transform.position;
                // The splash sits at water level directly under the body.
                splash.y = arena.WaterY;
                WaterImpactFx.Create(splash);
            }
            participant.gameObject.SetActive(false);
        }
        // Losing the player turns off touch and camera input and leaves the camera free for
        // spectating.
        if (index == 0)
        {
            mobile?.SetGameplayEnabled(false);
            cameraRig?.SetInput(false);
            GameInput.ResetTouch();
        }
        // The argument may be null if the body was destroyed before its elimination.
        ParticipantEliminated?.Invoke(participant);
        return true;
    }

    void CompleteRound()
    {
        arena.SetAcceptingSteps(false);
        resultAt = Time.unscaledTime;
        // A negative WinnerIndex means a draw, and winner stays null.
        HexSurvivalParticipant winner = round.WinnerIndex >= 0 ? participants[round.WinnerIndex] : null;
        if (winner)
        {
            winner.Runner.SetMovementEnabled(false);
            // The runner is disabled after movement stops, before the celebration plays.
            winner.Runner.enabled = false;
            winner.Runner.Celebrate();
            cameraRig?.SetTarget(winner.transform, false);
        }
        mobile?.SetGameplayEnabled(false);
        cameraRig?.SetInput(false);
        GameInput.ResetTouch();
        RoundCompleted?.Invoke(winner);
        if (presentation)
            Debug.Log("[Hex Survival] Round complete. Winner: " + (winner ? winner.Runner.RacerName : "draw"));
    }

    public void CycleSpectator(int direction)
    {
        // Only used after the player is out and while the round is Running.
        if (round.IsAlive(0) || round.State != HexSurvivalRound.Phase.Running) return;
        for (int step = 1; step <= participants.Count; step++)
        {
            // Wraps in both directions; with 6 participants at index 0, direction -1 tries 5, then
            // 4. The final step comes back to the current index, so nothing changes if nobody else
            // is alive.
            int candidate = (spectatedIndex + (direction < 0 ? -step : step) + participants.Count) % participants.Count;
            if (!round.IsAlive(candidate)) continue;
            spectatedIndex = candidate;
            cameraRig?.SetTarget(participants[candidate].transform, false);
            return;
        }
    }

    public void SetPaused(bool value)
    {
        // Repeated calls with the same value are ignored, so previousTimeScale is never
        // overwritten with the paused zero.
        if (!initialized || value == paused) return;
        paused = value;
        arena.SetAcceptingSteps(!paused && round.State == HexSurvivalRound.Phase.Running);
        if (value)
        {
            // A zero scale is recorded as 1, so unpausing never leaves the game frozen.
            previousTimeScale = Time.timeScale > 0f ? Time.timeScale : 1f;
            Time.timeScale = 0f;
        }
        else
        {
            Time.timeScale = previousTimeScale;
        }
        // Eliminated participants are skipped and keep movement off.
        foreach (HexSurvivalParticipant participant in participants)
            if (participant && participant.Alive)
                participant.Runner.SetMovementEnabled(!paused && round.State == HexSurvivalRound.Phase.Running);
        // Camera input is also allowed during the countdown, but touch gameplay controls only
        // while Running.
        cameraRig?.SetInput(!paused && round.IsAlive(0) && round.State != HexSurvivalRound.Phase.Complete);
        mobile?.SetGameplayEnabled(!paused && round.IsAlive(0) && round.State == HexSurvivalRound.Phase.Running);
        GameInput.ResetTouch();
    }

    public void ReturnToMenu()
    {
        if (leaving) return;
        leaving = true;
        // Restores the time scale directly instead of calling SetPaused, which would re-enable the
        // input being shut down here.
        if (paused)
        {
            Time.timeScale = previousTimeScale;
            paused = false;
        }
        cameraRig?.SetInput(false);
        // The rig lives on the main camera object, so it is disabled and destroyed separately from
        // this GameObject.
        if (cameraRig)
        {
            cameraRig.enabled = false;
            Destroy(cameraRig);
        }
        // The menu is created before this object is deactivated and destroyed; OnDestroy then
        // finishes the cleanup.
        new GameObject("Main Menu").AddComponent<MainMenu>();
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    Material OwnMaterial(Shader shader, Color color)
    {
        Material material = new Material(shader);
        // Colour is set only when the shader has a _Color property.
        if (material.HasProperty("_Color")) material.color = color;
        ownedMaterials.Add(material);
        return material;
    }

    void BuildPresentation()
    {
        L10n.Initialize();
        // Resets any time scale left behind by an earlier scene.
        Time.timeScale = 1f;
        gameObject.AddComponent<MatchMusicPlayer>();
        RenderSettings.skybox = Resources.Load<Material>("GameSky");
        RenderSettings.fog = true;
        RenderSettings.fogMode = FogMode.ExponentialSquared;
        RenderSettings.fogColor = new Color(.23f, .48f, .7f);
        RenderSettings.fogDensity = .002f;
        RenderSettings.ambientMode = AmbientMode.Trilight;
        RenderSettings.ambientSkyColor = new Color(.48f, .58f, .75f);
        RenderSettings.ambientEquatorColor = new Color(.3f, .36f, .5f);
        RenderSettings.ambientGroundColor = new Color(.12f, .14f, .23f);
        presentationRoot = new GameObject("Survival scenery - no gameplay colliders").transform;
        presentationRoot.SetParent(transform, false);

        Light sun = new GameObject("Survival Sun").AddComponent<Light>();
        sun.transform.SetParent(presentationRoot, false);
        sun.transform.rotation = Quaternion.Euler(48f, -35f, 0f);
        sun.type = LightType.Directional;
        sun.intensity = .75f;
        sun.shadows = LightShadows.Soft;

        GameObject water = GameObject.CreatePrimitive(PrimitiveType.Plane);
        water.name = "Survival elimination water";
        water.transform.SetParent(presentationRoot, false);
        water.transform.localPosition = Vector3.up * config.WaterY;
        // Unity's plane primitive is 10 units wide, so a scale of 35 gives a 350 by 350 surface
        // centred under the arena.
        water.transform.localScale = new Vector3(35f, 1f, 35f);
        water.GetComponent<Collider>().enabled = false;
        Destroy(water.GetComponent<Collider>());
        Material waterMaterial = OwnMaterial(Resources.Load<Shader>("TumbleRushStylizedWater"), Color.cyan);
        waterMaterial.SetColor("_ShallowColor", new Color(.08f, .72f, .92f));
        waterMaterial.SetColor("_DeepColor", new Color(.02f, .22f, .48f));
        water.GetComponent<Renderer>().sharedMaterial = waterMaterial;
        water.GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.Off;

        Material lineMaterial = OwnMaterial(Shader.Find("Sprites/Default"), Color.white);
        // Draws a looping hexagon for each floor, with corners at 60-degree steps. The radius is
        // OuterRadius + 0.1 and the height is 0.14 below that floor's level in presentationRoot
        // space.
        for (int floor = 0; floor < config.floorCount; floor++)
        {
            LineRenderer outline = new GameObject("Floor " + (floor + 1) + " neon outline").AddComponent<LineRenderer>();
            outline.transform.SetParent(presentationRoot, false);
            outline.useWorldSpace = false;
            outline.loop = true;
            outline.positionCount = 6;
            outline.widthMultiplier = .045f;
            outline.sharedMaterial = lineMaterial;
            outline.startColor = outline.endColor = config.FloorColor(floor);
            outline.shadowCastingMode = ShadowCastingMode.Off;
            for (int corner = 0; corner < 6; corner++)
            {
                float angle = corner * 60 * Mathf.Deg2Rad;
                outline.SetPosition(corner, new Vector3(Mathf.Cos(angle) * (config.OuterRadius + .1f), floor * config.floorSpacing - .14f, Mathf.Sin(angle) * (config.OuterRadius + .1f)));
            }
        }

        Camera view = Camera.main;
        if (view)
        {
            view.clearFlags = CameraClearFlags.Skybox;
            view.fieldOfView = 62f;
            view.nearClipPlane = .1f;
            view.farClipPlane = 450f;
            // The rig is added to whatever camera is tagged main; without one, cameraRig stays
            // null and every later use is null-guarded.
            cameraRig = view.gameObject.AddComponent<HexSurvivalCamera>();
            cameraRig.Configure(arena, null);
        }
        // Touch controls exist only in touch mode; otherwise mobile stays null.
        if (GameInput.TouchMode) mobile = gameObject.AddComponent<MobileControls>();
    }

    void OnDestroy()
    {
        // Restores the time scale if the mode is destroyed while paused.
        if (paused) Time.timeScale = previousTimeScale;
        if (cameraRig)
        {
            cameraRig.SetInput(false);
            Destroy(cameraRig);
        }
        foreach (Material material in ownedMaterials)
            if (material) Destroy(material);
        // Destroys the runtime copy made in Initialize.
        if (config) Destroy(config);
    }

    void EnsureStyles()
    {
        // Rebuilds only when the screen height changes. At 1080 the heading, text and small sizes
        // clamp to 32, 23 and 18; at 720 they are 25, 18 and 15.
        if (heading != null && uiHeight == Screen.height) return;
        uiHeight = Screen.height;
        heading = new GUIStyle(GUI.skin.label)
        {
            fontSize = Mathf.Clamp(Screen.height / 28, 18, 32),
            fontStyle = FontStyle.Bold,
            alignment = TextAnchor.MiddleCenter,
            normal = { textColor = Color.white }
        };
        text = new GUIStyle(heading) { fontSize = Mathf.Clamp(Screen.height / 40, 14, 23), fontStyle = FontStyle.Normal };
        small = new GUIStyle(text) { fontSize = Mathf.Clamp(Screen.height / 48, 12, 18), normal = { textColor = new Color(.75f, .87f, .98f) } };
        action = new GUIStyle(GUI.skin.button) { fontSize = text.fontSize, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
    }

    /// <summary>
    /// Draws a translucent dark panel with a 3-pixel cyan strip along its top, then restores the
    /// previous GUI colour.
    /// </summary>
    static void Panel(Rect rect)
    {
        Color previous = GUI.color;
        GUI.color = new Color(.02f, .025f, .09f, .91f);
        GUI.DrawTexture(rect, Texture2D.whiteTexture);
        GUI.color = new Color(.08f, .86f, 1f);
        GUI.DrawTexture(new Rect(rect.x, rect.y, rect.width, 3f), Texture2D.whiteTexture);
        GUI.color = previous;
    }

    void OnGUI()
    {
        if (!initialized || !presentation || leaving) return;
        EnsureStyles();
        Rect safe = GameInput.GuiSafeArea;
        float margin = 12f;
        Rect bar = new Rect(safe.x + margin, safe.y + margin, safe.width - margin * 2f, 62f);
        Panel(bar);
        float menuWidth = Mathf.Min(90f, safe.width * .14f);
        if (GUI.Button(new Rect(bar.x + 9f, bar.y + 12f, menuWidth, 39f), "MENU", action)) SetPaused(!paused);
        GUI.Label(new Rect(bar.x + menuWidth + 16f, bar.y + 2f, bar.width - menuWidth * 2f - 32f, 31f), HexSurvivalText.T("title"), heading);
        // The floor readout follows the camera target, falling back to the player, and is shown
        // 1-based.
        Vector3 focus = cameraRig && cameraRig.Target ? cameraRig.Target.position : participants[0].transform.position;
        int floor = arena.FloorBelow(focus + Vector3.down) + 1;
        GUI.Label(new Rect(bar.x + menuWidth + 16f, bar.y + 32f, bar.width - menuWidth - 24f, 24f),
            round.AliveCount + "/" + participants.Count + " " + HexSurvivalText.T("alive") + "    •    " + HexSurvivalText.T("floor") + " " + floor + "/" + config.floorCount, small);

        // The pause or result panel replaces the countdown and spectator overlays.
        if (paused || round.State == HexSurvivalRound.Phase.Complete)
        {
            DrawResultOrPause(safe);
            return;
        }
        // Shows the countdown, then "go" for 0.65 seconds after the start.
        if (round.State == HexSurvivalRound.Phase.Countdown || Time.time - startedAt < .65f)
        {
            // Rounds remaining time up and never shows below 1, so 2.3 seconds shows "3" and 0.1
            // shows "1".
            string count = round.State == HexSurvivalRound.Phase.Countdown ? Mathf.Max(1, Mathf.CeilToInt(countdownLeft)).ToString() : HexSurvivalText.T("go");
            GUI.Label(new Rect(safe.center.x - 110f, safe.center.y - 100f, 220f, 130f), count, new GUIStyle(heading) { fontSize = 78 });
            GUI.Label(new Rect(safe.x + 20f, safe.center.y + 30f, safe.width - 40f, 32f), HexSurvivalText.T("hint"), text);
        }
        if (!round.IsAlive(0))
        {
            float width = Mathf.Min(590f, safe.width - 28f);
            Rect spectator = new Rect(safe.center.x - width * .5f, safe.yMax - 85f, width, 72f);
            Panel(spectator);
            if (GUI.Button(new Rect(spectator.x + 6f, spectator.y + 16f, 43f, 44f), "‹", action)) CycleSpectator(-1);
            if (GUI.Button(new Rect(spectator.xMax - 49f, spectator.y + 16f, 43f, 44f), "›", action)) CycleSpectator(1);
            GUI.Label(new Rect(spectator.x + 50f, spectator.y + 7f, width - 100f, 30f),
                HexSurvivalText.T("eliminated") + "  •  " + HexSurvivalText.T("watching") + " " + participants[spectatedIndex].Runner.RacerName, small);
            GUI.Label(new Rect(spectator.x + 50f, spectator.y + 36f, width - 100f, 28f), HexSurvivalText.T("switch"), small);
        }
    }

    void DrawResultOrPause(Rect safe)
    {
        float width = Mathf.Min(530f, safe.width - 32f);
        // The pause panel is taller (430 instead of 300) to fit the two audio rows.
        float height = Mathf.Min(paused ? 430 : 300, safe.height - 24f);
        Rect panel = new Rect(safe.center.x - width * .5f, safe.center.y - height * .5f, width, height);
        Panel(panel);
        bool draw = round.WinnerIndex < 0;
        // Pause takes priority over the result title; otherwise the title is draw, victory for
        // index 0, or winner.
        string title = paused ? HexSurvivalText.T("pause") : draw ? HexSurvivalText.T("draw") : round.WinnerIndex == 0 ? HexSurvivalText.T("victory") : HexSurvivalText.T("winner");
        GUI.Label(new Rect(panel.x + 16f, panel.y + 17f, width - 32f, 42f), title, heading);
        string detail = paused ? HexSurvivalText.T("local") : draw ? HexSurvivalText.T("drawHint") : participants[round.WinnerIndex].Runner.RacerName;
        if (paused)
        {
            GameAudioSettings.DrawRow(new Rect(panel.x + 25f, panel.y + 72f, width - 50f, 48f), true, small, null, null);
            GameAudioSettings.DrawRow(new Rect(panel.x + 25f, panel.y + 128f, width - 50f, 48f), false, small, null, null);
        }
        else
        {
            GUI.Label(new Rect(panel.x + 18f, panel.y + 67f, width - 36f, 42f), detail, small);
        }
        // The same button resumes when paused and starts a new round on the result screen.
        if (GUI.Button(new Rect(panel.x + 25f, panel.yMax - (paused ? 112 : 133), width - 50f, paused ? 44 : 52), HexSurvivalText.T(paused ? "continue" : "again"), action))
        {
            if (paused) SetPaused(false);
            else RestartRound();
        }
        if (GUI.Button(new Rect(panel.x + 25f, panel.yMax - (paused ? 56 : 70), width - 50f, paused ? 44 : 48), HexSurvivalText.T("menu"), action))
            ReturnToMenu();
    }
}

[RequireComponent(typeof(Player))]
public sealed class HexSurvivalParticipant : MonoBehaviour
{
    [SerializeField] HexSurvivalMode match;
    [SerializeField] Player runner;
    [SerializeField] int index;
    [SerializeField] string displayName;

    public Player Runner => runner;
    public int Index => index;
    public HexSurvivalMode Match => match;
    /// <summary>
    /// False when the mode is missing; otherwise read from the shared round using this
    /// participant's index.
    /// </summary>
    public bool Alive => match && match.Round.IsAlive(index);
    /// <summary>
    /// One unit below the pivot; LateUpdate compares it with water level and collision hits with
    /// it.
    /// </summary>
    public Vector3 Feet => transform.position + Vector3.down;

    public void Configure(HexSurvivalMode owner, int participantIndex)
    {
        match = owner;
        index = participantIndex;
        runner = GetComponent<Player>();
    }

    void Start()
    {
        // Caches the name after Player has been configured, for OnEnable to reapply.
        if (runner) displayName = runner.RacerName;
    }

    void OnEnable()
    {
        // The first OnEnable runs before Start has cached the name, so it returns early; later
        // enables come from RestartRound reactivating the body.
        if (!runner || string.IsNullOrEmpty(displayName)) return;
        if (index == 0) runner.ConfigureHuman(displayName);
        else runner.ConfigureBot(displayName, 6.8f + index % 3 * 0.45f);
        // Movement comes back only if the round is Running, unpaused and this participant is still
        // alive.
        runner.SetMovementEnabled(match && !match.IsPaused && match.Round.State == HexSurvivalRound.Phase.Running && Alive);
    }

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // Alive is tested first, so a missing mode short-circuits before match is dereferenced.
        // Only near-flat contacts count (normal.y at least 0.65, roughly 49 degrees or less) that
        // are no more than 0.3 above the feet, so side bumps do not step on a tile.
        if (!Alive || match.IsPaused || match.Round.State != HexSurvivalRound.Phase.Running || hit.normal.y < .65f || hit.point.y > Feet.y + .3f) return;
        // Steps count only on tiles that belong to this mode's arena.
        if (hit.collider.TryGetComponent(out HexTile tile) && tile.Arena == match.Arena)
            tile.TryStep(Time.time);
    }
}
