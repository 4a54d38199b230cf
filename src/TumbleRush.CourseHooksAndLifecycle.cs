/*
 * Fits three fixed showcase courses (OverUnder, SpinCircuit and TidalTrail) into the shared race
 * flow, and holds the component's lifecycle and runner-model setup. Start sets quality, lighting
 * and fog, creates worldRoot with a sun and follow camera, calls BuildCourse, then creates the
 * human runner and registers it before any bots, so the player sits at index 0 of racers. Each
 * course's build method instantiates its prefab under worldRoot, hands it this component, and sets
 * finishGateZ, finishWaitingSpots and scene lighting. The reset methods rebuild racerStarts from
 * course spawns by position in racers, so registration order must match spawn indices. Update
 * re-runs the Ensure and Upgrade passes every frame, then handles pause, spectating, results,
 * countdown or tutorial progress.
 */
using System;
using System.Reflection;
using UnityEngine;
using Eltavan.OverUnder;
using Eltavan.SpinCircuit;
using Eltavan.TidalTrail;

public partial class TumbleRush : MonoBehaviour
{
    /// <summary>
    /// Looks the course up under worldRoot again if the reference was lost, then restores the
    /// finish line from the course's finish transform. The finish position is added as a waiting
    /// spot only when the list is empty, so repeated calls never stack duplicates.
    /// </summary>
    private void RestoreOverUnderFinishState() {
        if (!overUnder && worldRoot) overUnder = worldRoot.GetComponentInChildren<OverUnderCourse>();
        if (!overUnder) return;
        finishGateZ = overUnder.finish.position.z;
        if (finishWaitingSpots.Count==0) finishWaitingSpots.Add(overUnder.finish.position);
    }

    private void ResetOverUnder() {
        if (!IsOverUnder || !overUnder) return;
        overUnder.ResetRound();
        // Start spawns are recomputed by position in racers; the player was registered first, so
        // it gets spawn 0 and bot n gets spawn n.
        for (int i=0;i<racers.Count;i++) racerStarts[racers[i]]=overUnder.Spawn(i, 0);
    }

    public SpinCourse SpinCircuit => spinCircuit;
    /// <summary>
    /// The course is picked by the fixed index 9 and never in tutorial mode.
    /// </summary>
    private bool IsSpinCircuit => !tutorialMode && courseIndex==9;
    public bool SpinCircuitPaused => pauseMenuOpen;
    public bool SpinCircuitRoundOver => won || returningToMenu;

    private void BuildSpinCircuit() {
        GameObject prefab=Resources.Load<GameObject>("SpinCircuit/SpinCourse");
        // A missing prefab throws instead of returning, so course building stops rather than
        // leaving spinCircuit null.
        if (!prefab) throw new InvalidOperationException("Whirl Circuit course prefab is missing.");
        spinCircuit=Instantiate(prefab,worldRoot).GetComponent<SpinCourse>();
        spinCircuit.name="Circuito Turbilhão — MOVE COMPLETE ROOTS";
        spinCircuit.Initialize(this);
        // spinCircuit is already assigned here, so the restore step skips its lookup and only sets
        // the finish state.
        RestoreSpinCircuitFinishState();
        RenderSettings.fogColor=new Color(.48f,.74f,.79f);RenderSettings.fogDensity=.002f;
        RenderSettings.ambientSkyColor=new Color(.48f,.61f,.72f);RenderSettings.ambientEquatorColor=new Color(.24f,.36f,.44f);RenderSettings.ambientGroundColor=new Color(.14f,.20f,.30f);
        // Takes the first Light found under worldRoot; Start parents its Sun there before
        // BuildCourse runs. Without a light the lighting tweak is skipped.
        Light sun=worldRoot.GetComponentInChildren<Light>();
        if(sun){sun.intensity=1.12f;sun.color=new Color(1,.94f,.85f);sun.shadowStrength=.7f;sun.transform.rotation=Quaternion.Euler(48,-28,0);}
    }

    private void SpawnSpinCircuitBots() {
        // The player is rider 0 and passes false, while every bot below passes true.
        spinCircuit.RegisterRider(player,0,false);
        string[] runners={"cartoon-boy","tiny-builder","tiny-doctor"};
        // Nineteen bots at indices 1 to 19 make twenty riders with the player. Models cycle
        // through the three runners: bot 1 gets runners[0], bot 3 runners[2], bot 4 runners[0]
        // again.
        for (int i=1;i<=19;i++) {
            GameObject bot=new GameObject("Bot "+i.ToString("00"));bot.transform.SetParent(worldRoot);
            Vector3 spawn=spinCircuit.Spawn(i, 0);bot.transform.position=spawn;
            Player racer=bot.AddComponent<Player>();
            AttachRunnerModel(bot,runners[(i-1)%runners.Length]);
            // RegisterRacer appends, so bot i lands at racers[i], the same index ResetSpinCircuit
            // later passes to Spawn.
            RegisterRacer(racer,spawn);
            spinCircuit.RegisterRider(racer,i,true);
        }
    }

    private void RestoreSpinCircuitFinishState() {
        if (!spinCircuit && worldRoot) spinCircuit=worldRoot.GetComponentInChildren<SpinCourse>();
        if (!spinCircuit) return;
        finishGateZ=spinCircuit.finish.position.z;
        if (finishWaitingSpots.Count==0) finishWaitingSpots.Add(spinCircuit.finish.position);
    }

    private void ResetSpinCircuit() {
        if (!IsSpinCircuit || !spinCircuit) return;
        spinCircuit.ResetRound();
        for (int i=0;i<racers.Count;i++) racerStarts[racers[i]]=spinCircuit.Spawn(i, 0);
    }

    public TidalTrailCourse TidalTrail => tidalTrail;
    private bool IsTidalTrail => !tutorialMode && courseIndex==TidalTrailCourseIndex;

    private void BuildTidalTrail() {
        GameObject prefab=Resources.Load<GameObject>("TidalTrail/TidalTrailCourse");
        if (!prefab) throw new InvalidOperationException("Tidal Trail assets are missing. Run Eltavan > Tidal Trail > Create missing original assets.");
        tidalTrail=Instantiate(prefab,worldRoot).GetComponent<TidalTrailCourse>();
        tidalTrail.name="Tidal Trail — EDIT ASSEMBLY ROOTS";
        tidalTrail.Initialize(this);
        // The gate depth comes from finishApproach rather than a finish transform.
        finishGateZ=tidalTrail.finishApproach.position.z;
        // Twenty waiting spots, numbered 1 to 20, are appended with no check on what the list
        // already holds.
        for (int i=1;i<=20;i++) finishWaitingSpots.Add(tidalTrail.WaitingSpot(i));
        RenderSettings.fogColor=new Color(.54f,.77f,.78f);RenderSettings.fogDensity=.0035f;
        RenderSettings.ambientSkyColor=new Color(.64f,.73f,.77f);RenderSettings.ambientEquatorColor=new Color(.37f,.47f,.43f);RenderSettings.ambientGroundColor=new Color(.15f,.23f,.25f);
    }

    private void SpawnTidalTrailBots() {
        tidalTrail.Register(player);
        // The settings' player count includes the human, so a count of 20 yields 19 bots. Bot
        // names and spawn indices start at 1, since index 0 belongs to the player.
        for (int i=0;i<tidalTrail.settings.PlayerCount-1;i++) {
            GameObject bot=new GameObject("Bot "+(i+1).ToString("00")); bot.transform.SetParent(worldRoot);
            Vector3 spawn=tidalTrail.Spawn(i+1); bot.transform.position=spawn;
            Player racer=bot.AddComponent<Player>();string[] runners={"cartoon-boy","tiny-builder","tiny-doctor"};AttachRunnerModel(bot,runners[i%runners.Length]);RegisterRacer(racer,spawn);
            // The brain gets the zero-based loop index, while Spawn above got i+1.
            bot.AddComponent<TidalTrailBrain>().Initialize(tidalTrail,racer,i);
			tidalTrail.Register(racer);
        }
    }

    public void EndTidalTrailRound() {
        // Ignored once results are showing or before the race has started, so a second call cannot
        // show results twice.
        if (!IsTidalTrail || won || !raceStarted) return;
        // A QualifiedPlace of 0 or less means the player never placed, so they are ranked last:
        // with 20 racers they get place 20.
        humanPlace = player && player.QualifiedPlace > 0 ? player.QualifiedPlace : racers.Count;
        ShowRaceResults();
    }

    private void ResetTidalTrail() {
        if (!IsTidalTrail || !tidalTrail) return;
        tidalTrail.ResetRound();
        // Spawn indices follow racers order, which matches the order riders were registered with
        // the course.
        for (int i=0;i<racers.Count;i++) racerStarts[racers[i]]=tidalTrail.Spawn(i);
    }

    /// <summary>
    /// Returns true whenever this course is active, even after the win when nothing is drawn, and
    /// false otherwise.
    /// </summary>
    private bool DrawTidalTrailHud(Rect safe) {
        if (!IsTidalTrail || !tidalTrail) return false;
        // Font size scales with screen height: 1080/32 = 33 is clamped to 26, and 720/32 = 22
        // stays 22.
        GUIStyle compact = new GUIStyle(GUI.skin.label) {
            fontSize = Mathf.Clamp(Screen.height / 32, 16, 26),
            fontStyle = FontStyle.Bold,
            alignment = TextAnchor.MiddleRight,
            normal = { textColor = Color.white }
        };
        // Same clamp for the hint text: 1080/47 = 22 becomes 18.
        GUIStyle message = new GUIStyle(compact) {
            fontSize = Mathf.Clamp(Screen.height / 47, 12, 18),
            alignment = TextAnchor.MiddleCenter,
            wordWrap = true
        };

        if (!won) {
            GUI.color = new Color(0.025f, 0.11f, 0.15f, 0.88f);
            // The dark panel is 260 wide and starts 280 in from the safe area's right edge,
            // leaving a 20-pixel margin.
            GUI.DrawTexture(new Rect(safe.xMax - 280f, safe.y + 14f, 260f, 67f), Texture2D.whiteTexture);
            GUI.color = Color.white;
            GUI.Label(new Rect(safe.xMax - 272f, safe.y + 16f, 244f, 32f),
                TidalTrailText.T("quota") + "  " + placements.Count + "/" + tidalTrail.settings.Quota, compact);
            // Time left is clamped at zero, so the clock stops at 00:00 instead of going negative.
            float remaining = Mathf.Max(0f, tidalTrail.settings.TimeLimit - Elapsed);
            string time = Mathf.FloorToInt(remaining / 60f).ToString("00") + ":" +
                          Mathf.FloorToInt(remaining % 60f).ToString("00");
            GUI.Label(new Rect(safe.xMax - 272f, safe.y + 45f, 244f, 28f), time, compact);

            // The hint strip is centred horizontally and sits 54 pixels above the bottom of the
            // safe area.
            GUI.color = new Color(0.025f, 0.11f, 0.15f, 0.82f);
            GUI.DrawTexture(new Rect(safe.center.x - 260f, safe.yMax - 54f, 520f, 38f), Texture2D.whiteTexture);
            GUI.color = Color.white;
            GUI.Label(new Rect(safe.center.x - 250f, safe.yMax - 52f, 500f, 34f), TidalTrailText.T("hint"), message);
        }
        return true;
    }

    private bool DrawTidalTrailCompletion() {
        if (!IsTidalTrail || !tidalTrail) return false;
        Rect safe = GameInput.GuiSafeArea;
        // The panel is at most 600 by 320 and shrinks to leave a 15-pixel border on small screens:
        // a safe width of 500 gives a 470-wide panel.
        float width = Mathf.Min(600f, safe.width - 30f), height = Mathf.Min(320f, safe.height - 30f);
        Rect panel = new Rect(safe.center.x - width / 2f, safe.center.y - height / 2f, width, height);
        GUI.color = new Color(0.025f, 0.10f, 0.14f, 0.95f);
        GUI.DrawTexture(panel, Texture2D.whiteTexture);
        GUI.color = Color.white;
        // Qualifying needs a real place within the quota: with a quota of 10, place 10 qualifies,
        // while place 11 or place 0 does not.
        bool qualified = player && player.QualifiedPlace>0 && player.QualifiedPlace<=tidalTrail.settings.Quota;
        GUIStyle big = new GUIStyle(GUI.skin.label) {
            alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold, fontSize = 29,
            normal = { textColor = qualified ? new Color(0.2f,1f,0.68f) : new Color(1f,0.68f,0.35f) }
        };
        GUI.Label(new Rect(panel.x + 15f, panel.y + 28f, width - 30f, 50f), TidalTrailText.T(qualified ? "qualified" : "eliminated"), big);
        GUIStyle body = new GUIStyle(big) { fontSize = 17, normal = { textColor = Color.white }, wordWrap = true };
        GUI.Label(new Rect(panel.x + 24f, panel.y + 87f, width - 48f, 60f),
            L10n.T(OfflineCourseCatalog.TitleKey(TidalTrailCourseIndex)) + "\n" + TidalTrailText.T("quota") + "  " + placements.Count + "/" + tidalTrail.settings.Quota, body);
        GUIStyle btn = new GUIStyle(GUI.skin.button) { fontSize = 19, fontStyle = FontStyle.Bold };
        // Both buttons are placed up from the panel's bottom edge, so they stay inside when the
        // panel height shrinks.
        if (GUI.Button(new Rect(panel.x + 30f, panel.y + height - 135f, width - 60f, 48f), TidalTrailText.T("again"), btn)) RestartCurrentMode();
        if (GUI.Button(new Rect(panel.x + 30f, panel.y + height - 77f, width - 60f, 48f), TidalTrailText.T("lobby"), btn)) ReturnToMenu();
        return true;
    }

    private static Material Mat(Color c) {
        // Each call builds a new Material from BaseMat and recolours it, so callers get separate
        // instances.
        Material m = new Material(Resources.Load<Material>("BaseMat"));
        m.color = c;
        // Glossiness and metallic are set only when the shader exposes those properties.
        if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", .22f);
        if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
        return m;
    }

    [RuntimeInitializeOnLoadMethod]
    static void Boot() {
        // Creates the splash object only if none exists, so a second load does not add another
        // one.
        if (!UnityEngine.Object.FindFirstObjectByType<SplashSequence>())
            new GameObject("Eltavan Splash").AddComponent<SplashSequence>();
    }

    private void OnEnable() {
        if (!Application.isPlaying) {
            return;
        }
        // A zero timeScale with no pause menu open is reset to 1, so the race does not stay frozen
        // when the component is enabled.
        if (Time.timeScale <= 0f && !pauseMenuOpen) {
            Time.timeScale = 1f;
        }
        EnsureRuntimeRaceState();
		UpgradeLegacyFactoryHammers();
		UpgradeLegacyFactoryCrossSpinner();
			UpgradeLegacyFactoryLanePistons();
		UpgradeLegacyFactoryWindCorridor();
	UpgradeLegacyFactoryBridgeRollers();
    }

    private void Start() {
		L10n.Initialize();
        // With vSyncCount set to 1 below, Unity ignores targetFrameRate on platforms that honour
        // vSync.
        Application.targetFrameRate=60;
        matchMusic=gameObject.AddComponent<MatchMusicPlayer>();
		// On touch devices the screen never sleeps and rotation is limited to the two landscape
		// orientations.
		if (GameInput.TouchMode) {
			Screen.sleepTimeout=SleepTimeout.NeverSleep;
			Screen.orientation=ScreenOrientation.AutoRotation;
			Screen.autorotateToPortrait=false;
			Screen.autorotateToPortraitUpsideDown=false;
			Screen.autorotateToLandscapeLeft=true;
			Screen.autorotateToLandscapeRight=true;
			mobileControls=gameObject.AddComponent<MobileControls>();
		}
		QualitySettings.vSyncCount=1;
		QualitySettings.antiAliasing=4;
		QualitySettings.shadowDistance=100f;
        QualitySettings.shadows = ShadowQuality.All;
        RenderSettings.ambientMode=UnityEngine.Rendering.AmbientMode.Trilight;
		RenderSettings.ambientSkyColor=new Color(.32f,.42f,.58f);
		RenderSettings.ambientEquatorColor=new Color(.18f,.25f,.36f);
		RenderSettings.ambientGroundColor=new Color(.09f,.08f,.16f);
		RenderSettings.ambientIntensity=.72f;
		RenderSettings.skybox=Resources.Load<Material>("GameSky");
		RenderSettings.fog=true;RenderSettings.fogMode=FogMode.ExponentialSquared;RenderSettings.fogColor=new Color(.36f,.7f,.86f);RenderSettings.fogDensity=.0065f;
        // The index is clamped first because the world name, course checks and camera range below
        // all read it.
        courseIndex=OfflineCourseCatalog.Clamp(courseIndex);
		worldRoot=new GameObject(tutorialMode ? "Tutorial World" : "Offline Bot Race - "+L10n.T(OfflineCourseCatalog.TitleKey(courseIndex))).transform;
		GameObject sunObject=new GameObject("Sun");
		Light sun=sunObject.AddComponent<Light>();
		sun.type=LightType.Directional;
		sun.color=new Color(1f,.94f,.84f);
		sun.intensity=.82f;
		sun.shadows=LightShadows.Soft;
		sun.shadowStrength=.72f;
		sun.transform.rotation=Quaternion.Euler(48,-35,0);
		sun.transform.SetParent(worldRoot);
		// Needs a camera tagged MainCamera; the follow rig is attached to it.
		cameraRig=Camera.main.gameObject.AddComponent<FollowCamera>();
		BuildCourse();
		EnsureLayoutRecorder();
		EnsureFactoryReactorFans();
		EnsureFactoryLaunchChamber();
		EnsureFactoryPunchGauntlet();
		EnsureFactoryFinalDrawbridge();
		Vector3 spawn = DefaultRacerStart(true, 0);
        // In the tutorial the start point doubles as the first checkpoint.
        if (tutorialMode) checkpoint=spawn;
		GameObject runner=GameObject.CreatePrimitive(PrimitiveType.Capsule);
		runner.name="Runner";
		runner.transform.position=spawn;
		// The capsule's renderer is hidden rather than removed, because AttachSharedRunnerModel
		// re-enables it as a fallback when no character prefab loads. The collider is destroyed.
		runner.GetComponent<Renderer>().enabled=false;
		Destroy(runner.GetComponent<CapsuleCollider>());
		player=runner.AddComponent<Player>();
		runner.transform.SetParent(worldRoot);
		AttachRunnerModel(runner, LocalCharacterInventory.SelectedId);
		player.ConfigureHuman(LocalPlayerProfile.DisplayName);
		// The player is registered before any bot, which puts it at index 0 in racers.
		RegisterRacer(player, spawn);
		if (!tutorialMode) {
			// Integer Random.Range excludes its maximum, so the rotation is 0, 1 or 2.
			botSkillRotation = UnityEngine.Random.Range(0, 3);
			SpawnBots();
		}
		cameraRig.target=runner.transform;
		Camera.main.fieldOfView= 58;
		Camera.main.allowHDR=true;
		Camera.main.nearClipPlane=.1f;
		// Ember Run sees 780 units, courses 4 and 6 upward see 420, and the rest 260; course 5,
		// for example, gets 260.
		Camera.main.farClipPlane=IsEmberRun?780:(courseIndex==4||courseIndex>=6)?420:260;
		Camera.main.clearFlags=IsEmberRun?CameraClearFlags.SolidColor:CameraClearFlags.Skybox;
		start=Time.time;tutorialStep=0;tutorialChanged=Time.unscaledTime;
		// Only races get a countdown; the tutorial starts at once.
		if (!tutorialMode) BeginRaceCountdown();
	}

    private void Update() {
        EnsureRuntimeRaceState();
        RemoveLegacyFactoryArches();
        RemoveLegacyFactoryPipes();
        RemoveLegacyFactoryPurpleConveyorBar();
        UpgradeLegacyFactoryHammers();
        UpgradeLegacyFactoryCrossSpinner();
        UpgradeLegacyFactoryLanePistons();
        UpgradeLegacyFactoryWindCorridor();
        UpgradeLegacyFactoryBridgeRollers();
        if (worldRoot) EnsureLayoutRecorder();
        EnsureFactoryReactorFans();
        EnsureFactoryLaunchChamber();
        EnsureFactoryPunchGauntlet();
        EnsureFactoryFinalDrawbridge();
        // The Ensure and Upgrade passes above run even before the player exists; everything below
        // needs it.
        if (!player) return;
        RecoverInterruptedPause();
        // Escape backs out one level at a time: confirmation first, then the menu. The early
        // return keeps the same key press from reaching later input checks.
        if (!GameInput.TouchMode && !won && !returningToMenu && Input.GetKeyDown(KeyCode.Escape)) {
            if (pauseMenuOpen && pauseReturnConfirmation) pauseReturnConfirmation=false;
            else if (pauseMenuOpen) ClosePauseMenu();
            else OpenPauseMenu();
            return;
        }
        if (pauseMenuOpen) return;
        if (waitingForFinishers) {
            // Picks a new spectator target when the current one is gone or has already finished.
            if (!spectatedRacer || HasFinished(spectatedRacer)) RefreshSpectatorTarget();
            if (Input.GetKeyDown(KeyCode.Q) || Input.GetKeyDown(KeyCode.LeftArrow)) CycleSpectator(-1);
            if (Input.GetKeyDown(KeyCode.E) || Input.GetKeyDown(KeyCode.RightArrow)) CycleSpectator(1);
            // Skipping only works 0.6 seconds after waiting began, so a key already pressed as
            // waiting starts does not skip it.
            if (Time.unscaledTime-finishWaitingStarted>.6f && (Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))) SkipFinishWaiting();
            return;
        }
        if (won) {
            // The tutorial returns to the menu by itself after CompletionDelay; otherwise Return
            // or Space restarts a race or leaves the tutorial.
            if (tutorialMode && Time.unscaledTime-completionChanged>=CompletionDelay) ReturnToMenu();
            else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space)) {
                if (tutorialMode) ReturnToMenu();
                else RestartCurrentMode();
            }
            return;
        }
        if (!tutorialMode) {
            // Unscaled time drives the countdown, so it runs regardless of timeScale.
            if (!raceStarted && Time.unscaledTime>=countdownEnds) StartRaceNow();
            return;
        }
        // The tutorial step only moves forward; running back to a lower z never lowers it.
        int step = TutorialStepAt(player.transform.position.z);
        if (step > tutorialStep) { tutorialStep = step; tutorialChanged = Time.unscaledTime; }
    }

    private void EnsureLayoutRecorder() {
        // Fixed showcase courses own their transform hierarchy. The layout recorder belongs
        // only to the regenerated procedural courses and follows their generated props.
        if (IsTidalTrail || IsBalanceBay || IsJungleRoll || IsOverUnder || IsSpinCircuit || IsFrostPeaks || IsEmberRun) return;
        if (!worldRoot) return;
        // Reuses a recorder already on this object before adding one, so the per-frame call from
        // Update never adds duplicates.
        if (!layoutRecorder) {
            layoutRecorder = GetComponent<CourseLayoutRecorder>();
            if (!layoutRecorder) layoutRecorder = gameObject.AddComponent<CourseLayoutRecorder>();
        }
        layoutRecorder.Configure(worldRoot, courseIndex);
    }

    private void AttachRunnerModel(GameObject root, string characterId = null) {
        AttachSharedRunnerModel(root, characterId);
    }

    public static void AttachSharedRunnerModel(GameObject root, string characterId = null) {
        // A null id falls back to the starter character, and so does an id the catalog cannot
        // resolve.
        CharacterDefinition definition = CharacterCatalog.Get(characterId ?? "gelatinoso") ?? CharacterCatalog.Get("gelatinoso");
        GameObject source = Resources.Load<GameObject>(definition.PrefabResourcePath);
        // A missing prefab falls back to the starter's prefab once, with a warning.
        if (!source) {
            Debug.LogWarning("[Characters] Missing prefab: "+definition.PrefabResourcePath+". Using the starter character.");
            definition = CharacterCatalog.Get("gelatinoso");
            source = Resources.Load<GameObject>(definition.PrefabResourcePath);
        }
        // With no prefab at all, the root's own renderer is shown in cyan. This path needs a
        // Renderer on the root, which the player's capsule keeps.
        if (!source) {
            root.GetComponent<Renderer>().enabled = true;
            root.GetComponent<Renderer>().material = Mat(Cyan);
            return;
        }
        GameObject model = UnityEngine.Object.Instantiate(source, root.transform);
        model.name = "Runner Visual";
        model.transform.localPosition = Vector3.zero;
        model.transform.localRotation = Quaternion.identity;
        // Player drives the Animator and RunnerVisualMotion evaluates the cycle.
        // Only the starter character gets the jelly material; other characters
        // keep their imported materials.
        Renderer[] renderers = model.GetComponentsInChildren<Renderer>();
        // A model with no renderers gets no animator, scaling or visual motion setup.
        if (renderers.Length == 0)
            return;
        Material jelly = Resources.Load<Material>("RunnerMaterial");
        Texture2D[] runnerSkinLayers = Resources.LoadAll<Texture2D>("Models/Runner");
        // Only the starter character is reskinned. The jelly material is preferred; otherwise the
        // first texture under Models/Runner is applied.
        if (definition.Id == "gelatinoso" && (jelly || runnerSkinLayers.Length > 0))
            foreach (Renderer renderer in renderers) {
                Material[] materials = renderer.sharedMaterials;
                for (int i=0;i<materials.Length;i++) {
                    if (jelly) materials[i]=new Material(jelly);
                    else {
                        materials[i].color=Color.white;
                        materials[i].mainTexture=runnerSkinLayers[0];
                        // URP/Lit exposes the visible color texture through _BaseMap.
                        if (materials[i].HasProperty("_BaseMap")) materials[i].SetTexture("_BaseMap",runnerSkinLayers[0]);
                    }
                }
                // Assigning the edited array through materials is what puts the new materials on
                // the renderer.
                renderer.materials=materials;
            }
        Animator animator = model.GetComponentInChildren<Animator>();
        if (animator) {
            animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("RunnerController");
            animator.applyRootMotion = false;
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            // Needs a Player already on the root; every caller shown adds it before attaching the
            // model.
            root.GetComponent<Player>().animator = animator;
        }
        Bounds bounds = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++) bounds.Encapsulate(renderers[i].bounds);
        // Scales the combined bounds to a height of 1.85: a model 3.7 tall gets scale 0.5. The
        // 0.01 floor avoids dividing by zero for a flat model.
        float scale = 1.85f / Mathf.Max(.01f, bounds.size.y);
        model.transform.localScale *= scale;
        // Bounds are measured again because scaling changed the world-space extents.
        bounds = model.GetComponentsInChildren<Renderer>()[0].bounds;
        foreach (Renderer renderer in model.GetComponentsInChildren<Renderer>()) bounds.Encapsulate(renderer.bounds);
        // Moves the model so its lowest point sits 1 unit below the root, which is the bottom of a
        // default capsule centred on the root.
        model.transform.position += Vector3.up * (root.transform.position.y - 1f - bounds.min.y);
        RunnerVisualMotion motion = model.AddComponent<RunnerVisualMotion>();
        // Non-starter characters use a zero sole offset and calibrate from their rendered soles.
        if (definition.Id!="gelatinoso") {
            // Other characters keep their imported soles on the racing plane.
            motion.soleContactOffset=0;
            motion.calibrateRenderedSoles=true;
        }
        motion.Initialize(root.transform, root.GetComponent<Player>());
        // The Player keeps this motion component, so later code can reach it through visualMotion.
        root.GetComponent<Player>().visualMotion = motion;
    }

    private void RegisterRacer(Player racer,Vector3 spawn) {
        // The list order sets each racer's index for later spawn resets; racerStarts is keyed by
        // racer, so registering again overwrites its start.
        racers.Add(racer); racerStarts[racer]=spawn;
    }
}
