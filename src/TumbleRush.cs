/*
 * Builds, populates, resets and draws the HUD for five prefab-based course modes of a
 * MonoBehaviour race controller, picked by courseIndex whenever tutorialMode is off. Each Build
 * method loads a course prefab from Resources and instantiates it under worldRoot. It then calls
 * Initialize(this), sets finishGateZ and finishWaitingSpots, and changes the scene lighting and
 * fog. Each Spawn method registers the human player with the course first, then creates bots that
 * are registered both as racers and with the course. Reset methods restart the course round and
 * rewrite racerStarts, and the HUD and completion draws return false when their mode is not active
 * so the caller can try another.
 */
using System;
using System.Collections.Generic;
using Eltavan.BalanceBay;
using Eltavan.EmberRun;
using Eltavan.FrostPeaks;
using Eltavan.JungleRoll;
using Eltavan.OverUnder;
using Eltavan.SpinCircuit;
using Eltavan.TidalTrail;
using UnityEngine;
public partial class TumbleRush : MonoBehaviour
{
    /// <summary>
    /// The Build methods below assign these course references from the instantiated prefab, and the
    /// public getters expose them to other code.
    /// </summary>
    [SerializeField] private BalanceBayCourse balanceBay;
    [SerializeField] private SpinCourse spinCircuit;
    [SerializeField] private LavaCourse emberRun;
    [SerializeField] private FrostCourse frostPeaks;
    [SerializeField] private JungleRollCourse jungleRoll;
    [SerializeField] private OverUnderCourse overUnder;
    const int TidalTrailCourseIndex = 5;
    [SerializeField] private TidalTrailCourse tidalTrail;
    const float CompletionDelay = 10f;
    Player player;
    Player spectatedRacer;
    FollowCamera cameraRig;
    MobileControls mobileControls;
    MatchMusicPlayer matchMusic;
    CourseLayoutRecorder layoutRecorder;
    Transform worldRoot;
    float start;
    float tutorialChanged;
    float completionChanged;
    float countdownEnds;
    float goVisibleUntil;
    float pauseOpenedAt;
    float finishWaitingStarted;
    /// <summary>
    /// Each Build or Restore method sets this to the z position of its course's finish or
    /// finish-approach transform.
    /// </summary>
    float finishGateZ;
    /// <summary>
    /// won and returningToMenu together back the EmberRunRoundOver, FrostPeaksRoundOver and
    /// OverUnderRoundOver properties.
    /// </summary>
    bool won;
    bool returningToMenu;
    bool raceStarted;
    bool pauseMenuOpen;
    bool pauseReturnConfirmation;
    bool waitingForFinishers;
    bool factoryArchesCleaned;
    bool factoryPipesCleaned;
    bool factoryPurpleConveyorBarCleaned;
    bool factoryHammersUpgraded;
    bool factoryCrossSpinnerUpgraded;
    bool factoryLanePistonsUpgraded;
    bool factoryWindCorridorUpgraded;
    /// <summary>
    /// Combined with tutorialMode, this selects the mode: 6 is Balance Bay, 7 Jungle Roll, 8 Over
    /// Under, 10 Frost Peaks and 11 Ember Run.
    /// </summary>
    public int courseIndex;
    int tutorialStep;
    int botSkillRotation;
    GUIStyle title;
    GUIStyle hudTitle;
    GUIStyle label;
    GUIStyle button;
    GUIStyle tutorialTitle;
    GUIStyle tutorialBody;
    GUIStyle tutorialSmall;
    GUIStyle tutorialHint;
    GUIStyle tutorialKey;
    GUIStyle tutorialNumber;
    GUIStyle premiumButton;
    GUIStyle pauseMenuButton;
    GUIStyle pauseTitle;
    GUIStyle pauseBody;
    GUIStyle pauseOverline;
    GUIStyle pauseSecondaryButton;
    GUIStyle pauseRowTitle;
    GUIStyle pauseRowHint;
    GUIStyle pauseValue;
    GUIStyle completionTitle;
    GUIStyle completionBody;
    GUIStyle finishWaitingTitle;
    GUIStyle finishWaitingBody;
    GUIStyle finishWaitingHint;
    GUIStyle finishWaitingArrow;
    Texture2D roundedMask;
    Texture2D panelFill;
    Texture2D keyFill;
    Texture2D buttonNormal;
    Texture2D buttonHover;
    Texture2D buttonActive;
    public BalanceBayCourse BalanceBay => balanceBay;
    bool IsBalanceBay => !tutorialMode && courseIndex == 6;
    void BuildBalanceBay()
    {
        // Resources.Load returns null when no asset exists at that path, so the build stops with
        // an exception instead of instantiating nothing.
        var prefab = Resources.Load<GameObject>("BalanceBay/BalanceBayCourse");
        if (!prefab) throw new InvalidOperationException("Balance Bay assets missing. Run Eltavan > Balance Bay > Create missing original assets.");
        // Initialize receives this controller, so it must run after the course component is found
        // and before finish data is read from it.
        balanceBay = Instantiate(prefab, worldRoot).GetComponent<BalanceBayCourse>(); balanceBay.name = "Balance Bay — MOVE ASSEMBLY ROOTS"; balanceBay.Initialize(this);
        // Waiting spots 1 through 20 are appended without clearing the list, so calling this twice
        // would give 40 entries.
        finishGateZ = balanceBay.finishApproach.position.z; for (int i = 1; i <= 20; i++) finishWaitingSpots.Add(balanceBay.WaitingSpot(i));
        RenderSettings.fogColor = new Color(.52f, .77f, .85f); RenderSettings.fogDensity = .0028f;
        RenderSettings.ambientSkyColor = new Color(.66f, .77f, .85f); RenderSettings.ambientEquatorColor = new Color(.36f, .48f, .53f); RenderSettings.ambientGroundColor = new Color(.15f, .22f, .27f);
    }
    void SpawnBalanceBayBots()
    {
        // The player is registered before any bot, so the course sees it first.
        balanceBay.Register(player);
        var breeds = new[]{"cartoon-boy","tiny-builder","tiny-doctor"};
        // Creates PlayerCount minus one bots and starts at spawn slot 1, because ResetBalanceBay
        // gives slot 0 to racers[0]; for example, a PlayerCount of 20 fills slots 1 through 19.
        for (int i=0;i<balanceBay.settings.PlayerCount-1;i++)
        {
            var bot=new GameObject("Bot "+(i+1).ToString("00")); bot.transform.SetParent(worldRoot);
            var worldPosition=balanceBay.Spawn(i+1); bot.transform.position=worldPosition;
            // Breeds cycle by index: bot 0 gets cartoon-boy, 1 tiny-builder, 2 tiny-doctor, and 3
            // cartoon-boy again.
            var racer=bot.AddComponent<Player>(); AttachRunnerModel(bot,breeds[i%breeds.Length]); RegisterRacer(racer,worldPosition);
            bot.AddComponent<BalanceBayBot>().Initialize(balanceBay,racer,i); balanceBay.Register(racer);
        }
    }
    public void EndBalanceBayRound()
    {
        // The guards make the round end only once, only in this mode, and only after the race has
        // started.
        if (!IsBalanceBay || !balanceBay || won || !raceStarted) return;
        // A player without a positive QualifiedPlace is placed last; for example, with 20 racers
        // and no qualification, humanPlace becomes 20.
        balanceBay.EndRound(); humanPlace=player && player.QualifiedPlace>0 ? player.QualifiedPlace : racers.Count; ShowRaceResults();
    }
    /// <summary>
    /// Start positions are looked up by list order, so racers[i] gets spawn slot i, which relies on
    /// the racers list keeping the order in which racers were spawned.
    /// </summary>
    void ResetBalanceBay() { if (!IsBalanceBay || !balanceBay) return; balanceBay.ResetRound(); for (int i=0;i<racers.Count;i++) racerStarts[racers[i]]=balanceBay.Spawn(i); }
    bool DrawBalanceBayHud(Rect safe)
    {
        // Returns false when this mode is inactive so the caller can draw another HUD, and returns
        // true without drawing anything once the round is won.
        if (!IsBalanceBay || !balanceBay) return false; if (won) return true;
        // Font size scales with screen height within 15 to 25; 720 pixels gives 720/35 = 20, while
        // 1080 gives 30, which is clamped to 25.
        var style=new GUIStyle(GUI.skin.label){fontSize=Mathf.Clamp(Screen.height/35,15,25),alignment=TextAnchor.UpperRight,fontStyle=FontStyle.Bold,normal={textColor=Color.white}};
        GUI.color=new Color(.025f,.12f,.18f,.89f); GUI.DrawTexture(new Rect(safe.xMax-290,safe.y+14,272,70),Texture2D.whiteTexture); GUI.color=Color.white;
        GUI.Label(new Rect(safe.xMax-282,safe.y+17,254,30),BalanceBayText.T("quota")+" "+placements.Count+"/"+balanceBay.settings.Quota,style);
        // Time left is floored at zero and shown as minutes:seconds, so 125.7 seconds remaining
        // reads 02:05.
        float remaining=Mathf.Max(0,balanceBay.settings.TimeLimit-Elapsed); GUI.Label(new Rect(safe.xMax-282,safe.y+45,254,27),Mathf.FloorToInt(remaining/60).ToString("00")+":"+Mathf.FloorToInt(remaining%60).ToString("00"),style);
        // The bottom banner is at most 650 wide and shrinks to the safe width minus 30 on narrow
        // screens.
        float width=Mathf.Min(650,safe.width-30); var banner=new GUIStyle(style){fontSize=Mathf.Clamp(Screen.height/48,12,18),alignment=TextAnchor.MiddleCenter,wordWrap=true};
        GUI.color=new Color(.025f,.12f,.18f,.84f); GUI.DrawTexture(new Rect(safe.center.x-width/2,safe.yMax-59,width,44),Texture2D.whiteTexture);
        GUI.color=Color.white; GUI.Label(new Rect(safe.center.x-width/2+8,safe.yMax-59,width-16,44),BalanceBayText.T("hint"),banner); return true;
    }
    bool DrawBalanceBayCompletion()
    {
        if (!IsBalanceBay || !balanceBay) return false;
        // The panel is 600 by 320 at most, shrinking to leave 15 pixels on each side of the safe
        // area.
        var safe=GameInput.GuiSafeArea; float width=Mathf.Min(600,safe.width-30),height=Mathf.Min(320,safe.height-30);
        var panel=new Rect(safe.center.x-width/2,safe.center.y-height/2,width,height);
        GUI.color=new Color(.025f,.12f,.18f,.95f); GUI.DrawTexture(panel,Texture2D.whiteTexture); GUI.color=Color.white;
        // The player counts as qualified only when QualifiedPlace is from 1 up to the quota; zero
        // or a place beyond the quota shows the eliminated heading.
        bool qualified=player && player.QualifiedPlace>0 && player.QualifiedPlace<=balanceBay.settings.Quota;
        var heading=new GUIStyle(GUI.skin.label){alignment=TextAnchor.MiddleCenter,fontStyle=FontStyle.Bold,fontSize=28,normal={textColor=qualified?new Color(.3f,1f,.75f):new Color(1,.68f,.35f)}};
        GUI.Label(new Rect(panel.x+15,panel.y+25,width-30,50),BalanceBayText.T(qualified?"qualified":"eliminated"),heading);
        var copy=new GUIStyle(heading){fontSize=17,wordWrap=true,normal={textColor=Color.white}};
        // The title key index 6 is the same value that IsBalanceBay checks in courseIndex.
        GUI.Label(new Rect(panel.x+24,panel.y+88,width-48,55),L10n.T(OfflineCourseCatalog.TitleKey(6))+"\n"+BalanceBayText.T("quota")+" "+placements.Count+"/"+balanceBay.settings.Quota,copy);
        var action=new GUIStyle(GUI.skin.button){fontSize=19,fontStyle=FontStyle.Bold};
        // IMGUI returns true on the frame the button is clicked, so restart or the return to the
        // menu runs from inside OnGUI drawing.
        if (GUI.Button(new Rect(panel.x+30,panel.yMax-133,width-60,47),BalanceBayText.T("again"),action)) RestartCurrentMode();
        if (GUI.Button(new Rect(panel.x+30,panel.yMax-75,width-60,47),BalanceBayText.T("lobby"),action)) ReturnToMenu();
        return true;
    }
    public LavaCourse EmberRun => emberRun;
    bool IsEmberRun => !tutorialMode && courseIndex == 11;
    /// <summary>
    /// Together with EmberRunRoundOver, this lets the course read the controller's pause and
    /// end-of-round state.
    /// </summary>
    public bool EmberRunPaused => pauseMenuOpen;
    public bool EmberRunRoundOver => won || returningToMenu;
    void BuildEmberRun()
    {
        var prefab = Resources.Load<GameObject>("EmberRun/LavaCourse"); if (!prefab) throw new InvalidOperationException("Ember Run approved course prefab is missing.");
        // The finish state is restored only after Initialize, because it reads emberRun.finish.
        emberRun = Instantiate(prefab, worldRoot).GetComponent<LavaCourse>(); emberRun.name = "Travessia Vulcânica — MOVE COMPLETE ROOTS"; emberRun.Initialize(this); RestoreEmberRunFinishState();
        // The skybox is cleared, so the camera background colour set next is what shows behind the
        // course.
        RenderSettings.skybox = null; RenderSettings.ambientSkyColor = new Color(.59f,.48f,.59f); RenderSettings.ambientEquatorColor = new Color(.4f,.3f,.36f); RenderSettings.ambientGroundColor = new Color(.36f,.17f,.11f);
        RenderSettings.fogColor = new Color(.22f,.105f,.16f); RenderSettings.fogDensity = .00165f; Camera.main.backgroundColor = new Color(.16f,.09f,.16f);
        // The first Light found under worldRoot is treated as the sun; when there is none, the
        // lighting tweak is skipped.
        var sun=worldRoot.GetComponentInChildren<Light>(); if (sun) { sun.intensity=1.2f; sun.color=new Color(1,.82f,.64f); sun.shadowStrength=.65f; sun.transform.rotation=Quaternion.Euler(48,-35,0); }
    }
    void SpawnEmberRunBots()
    {
        // The third argument is false for the player here and true for every bot below.
        emberRun.RegisterRider(player,0,false);
        var breeds=new[]{"cartoon-boy","tiny-builder","tiny-doctor"};
        // Unlike Balance Bay, the bot count is fixed at 19, for slots 1 through 19, and does not
        // come from course settings.
        for (int slot=1;slot<=19;slot++)
        {
            var go=new GameObject("Bot "+slot.ToString("00")); go.transform.SetParent(worldRoot); var begin=emberRun.Spawn(slot,0); go.transform.position=begin;
            // Slot 1 maps to breed index 0, so the breed sequence starts at cartoon-boy just as in
            // the other modes.
            var bot=go.AddComponent<Player>(); AttachRunnerModel(go,breeds[(slot-1)%breeds.Length]); RegisterRacer(bot,begin); emberRun.RegisterRider(bot,slot,true);
        }
    }
    /// <summary>
    /// This can run without a fresh build: it finds the course under worldRoot when the field is
    /// empty, and it does nothing if no course exists.
    /// </summary>
    void RestoreEmberRunFinishState()
    {
        if (!emberRun && worldRoot) emberRun=worldRoot.GetComponentInChildren<LavaCourse>();
        if (!emberRun) return;
        // Only one waiting spot, the finish position, is added, and only into an empty list, so
        // repeated calls do not add duplicates.
        finishGateZ=emberRun.finish.position.z; if (finishWaitingSpots.Count==0) finishWaitingSpots.Add(emberRun.finish.position);
    }
    /// <summary>
    /// Racers are respawned in list order with the second spawn argument always 0, the same value
    /// used when spawning.
    /// </summary>
    void ResetEmberRun() { if (!IsEmberRun || !emberRun) return; emberRun.ResetRound(); for (int i=0;i<racers.Count;i++) racerStarts[racers[i]]=emberRun.Spawn(i,0); }
    public FrostCourse FrostPeaks => frostPeaks;
    bool IsFrostPeaks => !tutorialMode && courseIndex == 10;
    public bool FrostPeaksPaused => pauseMenuOpen;
    public bool FrostPeaksRoundOver => won || returningToMenu;
    /// <summary>
    /// Follows the same load, initialize, restore and lighting sequence as Ember Run, but with a
    /// cooler fog and ambient palette.
    /// </summary>
    void BuildFrostPeaks()
    {
        var prefab = Resources.Load<GameObject>("FrostPeaks/FrostCourse"); if (!prefab) throw new InvalidOperationException("Frost Peaks approved course prefab is missing.");
        frostPeaks = Instantiate(prefab, worldRoot).GetComponent<FrostCourse>(); frostPeaks.name = "Cumes Congelados — MOVE COMPLETE ROOTS"; frostPeaks.Initialize(this); RestoreFrostPeaksFinishState();
        RenderSettings.ambientSkyColor = new Color(.58f,.73f,.89f); RenderSettings.ambientEquatorColor = new Color(.35f,.5f,.65f); RenderSettings.ambientGroundColor = new Color(.22f,.32f,.46f);
        RenderSettings.fogColor = new Color(.68f,.84f,.92f); RenderSettings.fogDensity = .0018f;
        var sun=worldRoot.GetComponentInChildren<Light>(); if (sun) { sun.intensity=.92f; sun.color=new Color(.93f,.97f,1f); sun.shadowStrength=.62f; sun.transform.rotation=Quaternion.Euler(42,-32,0); }
    }
    void SpawnFrostPeaksBots()
    {
        // The player takes slot 0 with the non-bot flag before the 19 bots fill slots 1 through
        // 19.
        frostPeaks.RegisterRider(player,0,false);
        var breeds=new[]{"cartoon-boy","tiny-builder","tiny-doctor"};
        for (int slot=1;slot<=19;slot++)
        {
            var go=new GameObject("Bot "+slot.ToString("00")); go.transform.SetParent(worldRoot); var begin=frostPeaks.Spawn(slot,0); go.transform.position=begin;
            var bot=go.AddComponent<Player>(); AttachRunnerModel(go,breeds[(slot-1)%breeds.Length]); RegisterRacer(bot,begin); frostPeaks.RegisterRider(bot,slot,true);
        }
    }
    void RestoreFrostPeaksFinishState()
    {
        // As with Ember Run, the course is located by component when the field is not set, and
        // finish data is then read from it.
        if (!frostPeaks && worldRoot) frostPeaks=worldRoot.GetComponentInChildren<FrostCourse>();
        if (!frostPeaks) return;
        finishGateZ=frostPeaks.finish.position.z; if (finishWaitingSpots.Count==0) finishWaitingSpots.Add(frostPeaks.finish.position);
    }
    /// <summary>
    /// Restarts the course round and resets each racer's stored start to its slot, matching list
    /// index to slot.
    /// </summary>
    void ResetFrostPeaks() { if (!IsFrostPeaks || !frostPeaks) return; frostPeaks.ResetRound(); for (int i=0;i<racers.Count;i++) racerStarts[racers[i]]=frostPeaks.Spawn(i,0); }
    public JungleRollCourse JungleRoll => jungleRoll;
    bool IsJungleRoll => !tutorialMode && courseIndex == 7;
    void BuildJungleRoll()
    {
        // The same missing-asset guard as Balance Bay: a null prefab throws before anything is
        // instantiated.
        var prefab=Resources.Load<GameObject>("JungleRoll/JungleRollCourse"); if(!prefab) throw new InvalidOperationException("Jungle Roll assets missing. Run Eltavan > Jungle Roll > Create missing original assets.");
        jungleRoll=Instantiate(prefab,worldRoot).GetComponent<JungleRollCourse>(); jungleRoll.name="Jungle Roll — MOVE ASSEMBLY ROOTS"; jungleRoll.Initialize(this);
        // As with Balance Bay, 20 waiting spots, numbered 1 to 20, are appended to the shared
        // list.
        finishGateZ=jungleRoll.finishApproach.position.z; for(int i=1;i<=20;i++) finishWaitingSpots.Add(jungleRoll.WaitingSpot(i));
        RenderSettings.fogColor=new Color(.46f,.73f,.69f); RenderSettings.fogDensity=.0032f;
        RenderSettings.ambientSkyColor=new Color(.66f,.77f,.85f); RenderSettings.ambientEquatorColor=new Color(.36f,.48f,.53f); RenderSettings.ambientGroundColor=new Color(.15f,.22f,.27f);
    }
    void SpawnJungleRollBots()
    {
        jungleRoll.Register(player);
        var breeds=new[]{"cartoon-boy","tiny-builder","tiny-doctor"};
        // PlayerCount minus one bots fill slots from 1, and each bot is also given a JungleRollBot
        // component and its index.
        for(int i=0;i<jungleRoll.settings.PlayerCount-1;i++)
        {
            var bot=new GameObject("Bot "+(i+1).ToString("00")); bot.transform.SetParent(worldRoot);
            var begin=jungleRoll.Spawn(i+1); bot.transform.position=begin;
            var racer=bot.AddComponent<Player>(); AttachRunnerModel(bot,breeds[i%breeds.Length]); RegisterRacer(racer,begin); bot.AddComponent<JungleRollBot>().Initialize(jungleRoll,racer,i); jungleRoll.Register(racer);
        }
    }
    public void EndJungleRollRound()
    {
        // Ends the round at most once and only after the race starts; later calls return early
        // because won is checked.
        if(!IsJungleRoll || !jungleRoll || won || !raceStarted) return;
        // An unqualified player is placed at racers.Count, the last position.
        jungleRoll.EndRound(); humanPlace=player && player.QualifiedPlace>0 ? player.QualifiedPlace : racers.Count; ShowRaceResults();
    }
    void ResetJungleRoll(){ if(!IsJungleRoll||!jungleRoll) return; jungleRoll.ResetRound(); for(int i=0;i<racers.Count;i++) racerStarts[racers[i]]=jungleRoll.Spawn(i); }
    bool DrawJungleRollHud(Rect safe)
    {
        // When this mode is inactive the caller gets false; once the round is won the HUD is
        // hidden but true is still returned.
        if(!IsJungleRoll||!jungleRoll) return false; if(won) return true;
        var style=new GUIStyle(GUI.skin.label){fontSize=Mathf.Clamp(Screen.height/35,15,25),alignment=TextAnchor.UpperRight,fontStyle=FontStyle.Bold,normal={textColor=Color.white}};
        GUI.color=new Color(.025f,.12f,.18f,.89f); GUI.DrawTexture(new Rect(safe.xMax-290,safe.y+14,272,70),Texture2D.whiteTexture); GUI.color=Color.white;
        GUI.Label(new Rect(safe.xMax-282,safe.y+17,254,30),JungleRollText.T("quota")+" "+placements.Count+"/"+jungleRoll.settings.Quota,style);
        // Remaining time is floored at zero; 59.9 seconds left is shown as 00:59.
        float remaining=Mathf.Max(0,jungleRoll.settings.TimeLimit-Elapsed); GUI.Label(new Rect(safe.xMax-282,safe.y+45,254,27),Mathf.FloorToInt(remaining/60).ToString("00")+":"+Mathf.FloorToInt(remaining%60).ToString("00"),style);
        float width=Mathf.Min(650,safe.width-30); var banner=new GUIStyle(style){fontSize=Mathf.Clamp(Screen.height/48,12,18),alignment=TextAnchor.MiddleCenter,wordWrap=true};
        GUI.color=new Color(.025f,.12f,.18f,.84f); GUI.DrawTexture(new Rect(safe.center.x-width/2,safe.yMax-59,width,44),Texture2D.whiteTexture);
        GUI.color=Color.white; GUI.Label(new Rect(safe.center.x-width/2+8,safe.yMax-59,width-16,44),JungleRollText.T("hint"),banner); return true;
    }
    bool DrawJungleRollCompletion()
    {
        if(!IsJungleRoll||!jungleRoll) return false;
        var safe=GameInput.GuiSafeArea; float width=Mathf.Min(600,safe.width-30),height=Mathf.Min(320,safe.height-30);
        var panel=new Rect(safe.center.x-width/2,safe.center.y-height/2,width,height);
        GUI.color=new Color(.025f,.12f,.18f,.95f); GUI.DrawTexture(panel,Texture2D.whiteTexture); GUI.color=Color.white;
        // Qualification needs a positive place within the quota, as in the Balance Bay completion
        // panel.
        bool qualified=player && player.QualifiedPlace>0 && player.QualifiedPlace<=jungleRoll.settings.Quota;
        var heading=new GUIStyle(GUI.skin.label){alignment=TextAnchor.MiddleCenter,fontStyle=FontStyle.Bold,fontSize=28,normal={textColor=qualified?new Color(.3f,1f,.75f):new Color(1,.68f,.35f)}};
        GUI.Label(new Rect(panel.x+15,panel.y+25,width-30,50),JungleRollText.T(qualified?"qualified":"eliminated"),heading);
        var copy=new GUIStyle(heading){fontSize=17,wordWrap=true,normal={textColor=Color.white}};
        // Index 7 matches the courseIndex value checked by IsJungleRoll.
        GUI.Label(new Rect(panel.x+24,panel.y+88,width-48,55),L10n.T(OfflineCourseCatalog.TitleKey(7))+"\n"+JungleRollText.T("quota")+" "+placements.Count+"/"+jungleRoll.settings.Quota,copy);
        var action=new GUIStyle(GUI.skin.button){fontSize=19,fontStyle=FontStyle.Bold};
        if(GUI.Button(new Rect(panel.x+30,panel.yMax-133,width-60,47),JungleRollText.T("again"),action)) RestartCurrentMode();
        if(GUI.Button(new Rect(panel.x+30,panel.yMax-75,width-60,47),JungleRollText.T("lobby"),action)) ReturnToMenu();
        return true;
    }
    public OverUnderCourse OverUnder => overUnder;
    /// <summary>
    /// Over Under is active only for courseIndex 8 outside the tutorial.
    /// </summary>
    bool IsOverUnder => !tutorialMode && courseIndex == 8;
    public bool OverUnderPaused => pauseMenuOpen;
    public bool OverUnderRoundOver => won || returningToMenu;
    void BuildOverUnder()
    {
        // Throws when the prefab cannot be loaded, so no half-built course is left under
        // worldRoot.
        var prefab = Resources.Load<GameObject>("OverUnder/OverUnderCourse"); if (!prefab) throw new InvalidOperationException("Up & Down course prefab is missing.");
        // Restoring the finish state after Initialize sets finishGateZ and, if the list is empty,
        // the single waiting spot at the finish.
        overUnder = Instantiate(prefab, worldRoot).GetComponent<OverUnderCourse>(); overUnder.name = "Sobe e Desce — MOVE COMPLETE ROOTS"; overUnder.Initialize(this); RestoreOverUnderFinishState();
        RenderSettings.fogColor = new Color(.48f, .74f, .79f); RenderSettings.fogDensity = .002f;
        RenderSettings.ambientSkyColor = new Color(.48f, .61f, .72f); RenderSettings.ambientEquatorColor = new Color(.24f, .36f, .44f); RenderSettings.ambientGroundColor = new Color(.14f, .2f, .3f);
        // The sun is adjusted only if a Light exists under worldRoot.
        var sun = worldRoot.GetComponentInChildren<Light>(); if (sun) { sun.intensity = 1.12f; sun.color = new Color(1, .94f, .85f); sun.shadowStrength = .7f; sun.transform.rotation = Quaternion.Euler(48, -28, 0); }
    }
    void SpawnOverUnderBots()
    {
        // The player is registered at slot 0 as a non-bot before any bot exists.
        overUnder.RegisterRider(player, 0, false);
        var breeds = new[] { "cartoon-boy", "tiny-builder", "tiny-doctor" };
        // Always 19 bots, in slots 1 through 19, each placed at its spawn position, given a model
        // and registered as a racer and a rider.
        for (int slot = 1; slot <= 19; slot++)
        {
            var go = new GameObject("Bot " + slot.ToString("00")); go.transform.SetParent(worldRoot); var begin = overUnder.Spawn(slot, 0); go.transform.position = begin;
            var bot = go.AddComponent<Player>(); AttachRunnerModel(go, breeds[(slot - 1) % breeds.Length]); RegisterRacer(bot, begin); overUnder.RegisterRider(bot, slot, true);
        }
    }
}
