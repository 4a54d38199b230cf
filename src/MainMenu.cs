/*
 * Runs the whole lobby as immediate-mode Unity GUI: every OnGUI pass rebuilds size-dependent
 * styles when needed, draws the animated background, then draws exactly one page picked by a fixed
 * priority over the settings, course, mode and lobbyPage state, and finally one modal overlay with
 * the page beneath disabled. A separate 3D stage on layer 29, with its own lights and camera,
 * renders the selected character into a RenderTexture that the lobby and pass pages draw as a
 * portrait. Starting a game sets leaving, after which Update counts a 0.85-second white fade,
 * spawns either a HexSurvivalMode or a TumbleRush object and destroys the menu. Escape closes only
 * the topmost open layer. OnDestroy frees the textures, materials, render target and stage built
 * along the way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public partial class MainMenu : MonoBehaviour {
    /// <summary>
    /// Home is the first member, so a fresh component opens on the home lobby, and Escape sends
    /// every other page back to it. OnGUI reaches these pages only when settings, course selection
    /// and mode selection are all closed.
    /// </summary>
    enum LobbyPage { Home, Shop, Pass, Characters, Spins }

    /// <summary>
    /// Styles for the character and spin pages. PrepareCharacterStyles derives them from the
    /// general styles that Styles() builds, and rebuilds them only when the screen size changes.
    /// </summary>
    private GUIStyle characterPageTitle, characterPageBody, characterNameStyle,
        characterDescriptionStyle, characterMetaStyle, characterFeedbackStyle,
        characterWalletStyle, characterActionStyle, characterGhostStyle;
    /// <summary>
    /// Keyed by portrait resource path and shared by the prize wheel and the character cards. A
    /// failed load is stored as null, so TryGetValue still succeeds on later frames and a missing
    /// portrait is not looked up again every frame.
    /// </summary>
    private readonly Dictionary<string, Texture2D> characterPortraitCache =
        new Dictionary<string, Texture2D>();
    /// <summary>
    /// -1 never matches a real screen size, so the first PrepareCharacterStyles call always builds
    /// the styles.
    /// </summary>
    private int characterStyleWidth = -1, characterStyleHeight = -1;
    /// <summary>
    /// 0 for the character page and 1 for the shop variant; -1 means no page has been drawn yet. A
    /// change of value clears the feedback line and resets the grid scroll. The Back button sets it
    /// to -1 so coming back starts clean as well.
    /// </summary>
    private int characterLastPage = -1;
    /// <summary>
    /// A null key makes DrawCharacterFeedback show the default "selected" line. A null id makes it
    /// fall back to the currently selected character.
    /// </summary>
    private string characterFeedbackKey, characterFeedbackId;
    private bool characterFeedbackError;
    private Vector2 characterGridScroll;
    /// <summary>
    /// Besides being the disc texture, it serves as the "already prepared" flag that PreparePremium
    /// tests.
    /// </summary>
    private Texture2D premiumDisc;
    private GUISkin premiumScrollSkin;
    private Vector2 premiumHomeScroll;
    /// <summary>
    /// Label styles shared by every PremiumText call, keyed by rounded font size * 100 + alignment
    /// * 2 + bold flag. TextAnchor values stay below 9, so the low part never reaches 100 and no
    /// two combinations share a key. Example: 15pt bold MiddleCenter (4) gives 1500 + 8 + 1 = 1509.
    /// </summary>
    private readonly Dictionary<int, GUIStyle> premiumLabels =
        new Dictionary<int, GUIStyle>();
    /// <summary>
    /// The wheel shown on the spin page. Its integer value indexes wheelTextures, which has two
    /// slots.
    /// </summary>
    private SpinWheel spinWheel;
    /// <summary>
    /// Receipt of the last successful spin. It outlives tab switches, so DrawSpins compares its
    /// wheel with spinWheel before using its angle or showing its result.
    /// </summary>
    private SpinReceipt spinReceipt;
    /// <summary>
    /// Wheel angles are in degrees. Starting spinStarted at -100 keeps the realtime difference well
    /// above SpinSeconds, so nothing counts as animating before the first spin.
    /// </summary>
    private float spinStarted = -100f, spinFrom, spinTo;
    private string spinError;
    private Vector2 spinScroll, storeScroll;
    /// <summary>
    /// Generated wheel faces, one per wheel, built on first draw by MakePrizeWheel and destroyed by
    /// DisposeSpinTextures.
    /// </summary>
    private readonly Texture2D[] wheelTextures = new Texture2D[2];
    /// <summary>
    /// The spin animation lasts this many real seconds. During that time the tabs and the spin
    /// button are disabled and the result card stays hidden.
    /// </summary>
    private const float SpinSeconds = 3.2f;
    /// <summary>
    /// Chooses which object Update spawns once the fade finishes. StartHexSurvival sets it;
    /// StartMode clears it.
    /// </summary>
    private bool pendingSurvival;
    private Vector2 expandedCourseScroll;

    /// <summary>
    /// Every stage object, the stage lights' culling masks and the portrait camera's culling mask
    /// all use this layer. The camera therefore renders only the stage, and the stage lights affect
    /// only objects on the stage.
    /// </summary>
    private const int LobbyLayer = 29;
    /// <summary>
    /// The background comes from Resources. The rest are generated once by PrepareTextures and
    /// destroyed in OnDestroy.
    /// </summary>
    private Texture2D background, backgroundGradient, panelFill, surfaceFill, playNormal, playHover, playActive,
        secondaryNormal, secondaryHover, secondaryActive, ghostNormal, ghostHover, selectedFill, sliderFill, thumbFill;
    private TumbleRushTemplateSettings template;
    private MenuMusicPlayer menuMusic;
    private Transform lobbyStage;
    private Camera lobbyCamera;
    private RenderTexture lobbyRender;
    private int lobbyRenderWidth, lobbyRenderHeight;
    /// <summary>
    /// began is the realtime at Awake and is the zero point for every animation clock. transition
    /// counts unscaled seconds since leaving was set, and both the fade in OnGUI and the spawn in
    /// Update use 0.85 s.
    /// </summary>
    private float began, transition;
    /// <summary>
    /// leaving blocks every further start and all Escape handling. The remaining flags open pages
    /// or modals, and OnGUI resolves them in a fixed priority order rather than treating them as
    /// exclusive.
    /// </summary>
    private bool leaving, settings, modeSelection, courseSelection, modeNotice, languagePicker, languageNotice, profileOpen;
    private LobbyPage lobbyPage;
    /// <summary>
    /// The profile drafts are copied in by OpenProfile and written back only when
    /// CloseProfile(true) runs, so cancelling discards edits.
    /// </summary>
    private string modeNoticeTitleKey, modeNoticeBodyKey, profileNameDraft;
    /// <summary>
    /// pendingCourse starts as the saved course, highlights the matching card, and is what Update
    /// hands to TumbleRush.
    /// </summary>
    private int profileAvatarDraft, pendingCourse;
    /// <summary>
    /// Styles() sets all of these to null when the screen size changes, then rebuilds each one that
    /// is null.
    /// </summary>
    private GUIStyle panelStyle, surfaceStyle, heading, subheading, overline, playButton, secondaryButton,
        ghostButton, panelTitle, settingLabel, valueLabel, body, quickButton, languageCard, languageSelected,
        languageTitle, languageSub, modeTitle, modeBody, modeStatus, sliderStyle, sliderThumb, noticeBody,
        walletLabel, walletValue, lobbyStatus, itemTitle, itemBody, itemStatus;
    /// <summary>
    /// Each material made by LobbyMaterial is tracked here so OnDestroy can destroy it.
    /// </summary>
    private readonly List<Material> lobbyMaterials = new List<Material>();

    /// <summary>
    /// Shared palette for the premium pages and the hand-drawn GUI.
    /// </summary>
    private static readonly Color MenuInk = new Color(.045f, .059f, .11f);
    private static readonly Color MenuCard = new Color(.085f, .105f, .18f);
    private static readonly Color MenuMuted = new Color(.61f, .68f, .8f);
    private static readonly Color MenuWhite = new Color(.95f, .97f, 1f);
    private static readonly Color Pink = new Color(1f, .12f, .65f);
    private static readonly Color Cyan = new Color(.08f, .85f, 1f);
    private static readonly Color Yellow = new Color(1f, .73f, .08f);
    private static readonly Color Purple = new Color(.43f, .25f, 1f);

    /// <summary>
    /// Uses realtimeSinceStartup so the animation runs even when Time.timeScale is zero. It is true
    /// only for the first 3.2 s after spinStarted and only while a receipt exists.
    /// </summary>
    private bool SpinAnimating { get {
        return spinReceipt != null && Time.realtimeSinceStartup - spinStarted < SpinSeconds; } }

    /// <summary>
    /// Tints the label and fits it down to 11pt. It resets GUI.color to white afterwards rather
    /// than to the caller's previous colour.
    /// </summary>
    private void RewardLabel(Rect r, string value, GUIStyle style, Color color) {
        GUI.color = color;
        DrawFittedCharacterLabel(r, value, style, 11); GUI.color = Color.white;
    }
    /// <summary>
    /// Precedence: an error message wins; with no receipt nothing is drawn, and while the wheel
    /// turns only "spinning" shows; otherwise the result card appears. This keeps the prize hidden
    /// until the wheel stops.
    /// </summary>
    private void DrawSpinResult(Rect rect) {
        if (!string.IsNullOrEmpty(spinError)) { RewardLabel(rect, spinError, characterPageBody, Pink); return; }
        if (spinReceipt == null || SpinAnimating) {
            if (SpinAnimating) PremiumText(rect, SpinText.T("spinning"), 15, MenuWhite, true, TextAnchor.MiddleCenter);
            return;
        }
        // One unit is 1% of the card height, so the layout scales with the box. Example: a
        // 100-high box gives u = 1; at 120 high u = 1.2, and the 12 * u status text becomes 14.4,
        // which PremiumText rounds to 14.
        float u = rect.height / 100f;
        SpinReward r = spinReceipt.reward; Color accent = SpinCatalog.Color(r.rarity);
        PremiumSurface(rect, MenuCard);
        // A receipt that granted coins is shown as a duplicate. Otherwise an Abilities spin is
        // shown as reserved and a skin as new.
        string status = spinReceipt.coinsGranted > 0 ? SpinText.T("duplicate")
            : spinReceipt.wheel == SpinWheel.Abilities ? SpinText.T("reserved") : SpinText.T("new");
        PremiumText(new Rect(rect.x + 12 * u, rect.y + 5 * u, rect.width - 24 * u, 22 * u), status, 12 * u, accent, true, TextAnchor.MiddleLeft);
        string name = r.Name + (spinReceipt.coinsGranted > 0 ? "  +" + spinReceipt.coinsGranted + " " + CharacterText.T("common.coins") : "");
        PremiumText(new Rect(rect.x + 12 * u, rect.y + 28 * u, rect.width - 24 * u, 24 * u), name, 15 * u, MenuWhite, true, TextAnchor.MiddleLeft);
        // Only skin prizes get an equip button, and the stage character is rebuilt only when
        // TryEquip reports success. Ability prizes get a "soon" line instead.
        if (spinReceipt.wheel == SpinWheel.Skins) {
            if (PremiumButton(new Rect(rect.x + 12 * u, rect.yMax - 40 * u, rect.width - 24 * u, 34 * u), CharacterText.T("characters.equip")))
                if (LocalCharacterInventory.TryEquip(r.id)) RefreshSelectedLobbyCharacter();
        } else PremiumText(new Rect(rect.x + 12 * u, rect.yMax - 32 * u, rect.width - 24 * u, 26 * u), SpinText.T("soon"), 12 * u, MenuMuted, false, TextAnchor.MiddleLeft);
    }
    /// <summary>
    /// Draws the cached wheel face unrotated and moves only the reward cards. Slot i sits at i *
    /// 360 / count + angle degrees, where 0 is the top of the wheel and angles grow clockwise. The
    /// ▼ pointer marks the top. Example: with 6 rewards and angle 0, slot 0 is at the top and slot
    /// 1 is 60° clockwise from it.
    /// </summary>
    private void DrawPrizeWheel(Rect rect, float angle) {
        var rewards = SpinCatalog.Rewards(spinWheel);
        int count = rewards.Count;
        // The Texture2D bool operator treats a destroyed or never-built face as missing, so it is
        // regenerated here.
        if (!wheelTextures[(int)spinWheel]) wheelTextures[(int)spinWheel] = MakePrizeWheel(spinWheel);
        GUI.DrawTexture(rect, wheelTextures[(int)spinWheel]);
        for (int i = 0; i < count; i++) {
            float a = (i * 360f / count + angle) * Mathf.Deg2Rad;
            // sin for x and -cos for y put 0° at the top, because GUI y grows downward. Ability
            // cards ride a smaller circle (0.24 of the width, against 0.30 for skins).
            Vector2 p = rect.center + new Vector2(Mathf.Sin(a), -Mathf.Cos(a)) * rect.width * (spinWheel == SpinWheel.Abilities ? .24f : .30f);
            float s = rect.width * .23f; Rect card = new Rect(p.x - s * .5f, p.y - s * .5f, s, s);
            Color rarity = SpinCatalog.Color(rewards[i].rarity);
            PremiumDisc(new Rect(card.x - 3, card.y - 3, card.width + 6, card.height + 6), rarity);
            PremiumDisc(card, MenuCard);
            // A reward id found in CharacterCatalog is drawn as that character's portrait. Any
            // other id is drawn as an ability symbol.
            CharacterDefinition definition = CharacterCatalog.Get(rewards[i].id);
            if (definition != null) {
                Texture2D portrait;
                if (!characterPortraitCache.TryGetValue(definition.PortraitResourcePath, out portrait)) { portrait = Resources.Load<Texture2D>(definition.PortraitResourcePath); characterPortraitCache[definition.PortraitResourcePath] = portrait; }
                if (portrait) GUI.DrawTexture(card, portrait, ScaleMode.ScaleToFit);
            } else DrawAbilitySymbol(card, rewards[i].id);
        }
        GUIStyle center = new GUIStyle(characterNameStyle) { alignment = TextAnchor.MiddleCenter, fontSize = 20 };
        GUI.Label(new Rect(rect.center.x - 38, rect.center.y - 21, 76, 42), "TR", center);
        GUIStyle pointer = new GUIStyle(center) { fontSize = 36, normal = { textColor = Yellow } };
        // The pointer straddles the top edge, over the slot whose total angle is a multiple of
        // 360°.
        GUI.Label(new Rect(rect.center.x - 24, rect.y - 24, 48, 44), "▼", pointer);
    }

    /// <summary>
    /// Builds a 512-pixel wheel face pixel by pixel. Each pixel is mapped to [-1, 1] around the
    /// centre, and pixels past radius 1 keep the all-zero default and stay transparent. The fill
    /// darkens toward the centre. Colour bands give an outer rim, a dark ring, a dark hub below
    /// 0.19, and dark spokes between slots. A ring of white ticks sits just inside the rim.
    /// </summary>
    private static Texture2D MakePrizeWheel(SpinWheel kind) {
        const int s = 512; var t = new Texture2D(s, s, TextureFormat.RGBA32, false) { name = "Original reward wheel " + kind, hideFlags = HideFlags.DontSave, filterMode = FilterMode.Bilinear };
        var pixels = new Color32[s * s]; int n = SpinCatalog.Rewards(kind).Count; float step = 360f / n;
        for (int y=0;y<s;y++) for (int x=0;x<s;x++) {
            float nx=(x+.5f-256f)/256f, ny=(y+.5f-256f)/256f, d=Mathf.Sqrt(nx*nx+ny*ny);
            // Texture row 0 is the bottom, so atan2(nx, ny) measures clockwise from straight up,
            // matching the card placement. Adding half a step moves the spokes halfway between
            // slot centres. Example: with 8 slots (45° each) the spokes fall at 22.5°, 67.5°, and
            // so on, and cards at 0°, 45° and so on sit mid-segment when angle is 0.
            if (d>1) continue; float a=Mathf.Repeat(Mathf.Atan2(nx,ny)*Mathf.Rad2Deg + step*.5f,360f);
            // The alpha ramps from 0 to 1 over roughly the last half-pixel inside the circle (s *
            // 0.5 = 256 per unit of d), giving a soft edge. Example: d = 0.999 gives alpha 0.256.
            Color c=Color.Lerp(new Color(.07f,.09f,.17f), new Color(.15f,.18f,.3f), d); c.a=Mathf.Clamp01((1-d)*s*.5f);
            // A spoke is any angle within 0.65° past a segment boundary. The rim keeps the
            // soft-edge alpha; the dark colours use the default alpha of 1.
            if (d>.92f) c=new Color(.37f,.42f,.61f,c.a); else if (d>.875f || d<.19f || Mathf.Repeat(a,step)<.65f) c=new Color(.035f,.05f,.14f);
            // |sin(16a)| repeats every 11.25°, so the > 0.91 test gives 32 narrow white ticks
            // around the band between radius 0.89 and 0.915.
            if (d>.89f && d<.915f && Mathf.Abs(Mathf.Sin(a*Mathf.Deg2Rad*16))>.91f) c=Color.white;
            pixels[y*s+x]=c;
        }
        // Apply(false, true) skips mipmaps and drops the CPU copy of the pixels once they are
        // uploaded.
        t.SetPixels32(pixels); t.Apply(false,true); return t;
    }

    private void DrawAbilitySymbol(Rect r, string id) {
        GUIStyle s = new GUIStyle(characterNameStyle) { alignment = TextAnchor.MiddleCenter, fontSize = Mathf.RoundToInt(r.height * .55f) };
        // The id "trip" gets its own arrow glyph and every other ability id gets the same glyph.
        // The name label is 1.7 times the card width and centred, so long names can spill past the
        // card edges.
        GUI.Label(r, id == "trip" ? "↘" : "»", s);
        RewardLabel(new Rect(r.x - r.width * .35f, r.yMax - 14, r.width * 1.7f, 24), SpinText.T(id), characterMetaStyle, Color.white);
    }
    private void DrawCurrencyShop() { DrawPremiumShop(); }
    /// <summary>
    /// Only wheel faces that were built are destroyed; empty slots fail the bool test.
    /// </summary>
    private void DisposeSpinTextures() { foreach (var t in wheelTextures) if (t) Destroy(t); }
    private void Awake() {
        // A time scale left at zero or below is restored, because the menu and the game it starts
        // rely on scaled time advancing.
        if (Time.timeScale <= 0f) Time.timeScale = 1f;
        L10n.Initialize(); template = TumbleRushTemplate.Settings; background = Resources.Load<Texture2D>(template.gameTitleResource);
        // began anchors every animation clock. pendingCourse starts at the saved selection, so the
        // remembered course is highlighted.
        began = Time.realtimeSinceStartup; pendingCourse = OfflineCourseCatalog.SavedIndex;
        menuMusic = gameObject.AddComponent<MenuMusicPlayer>();
        // The music player is added before the stage is built. Stage construction needs L10n and
        // the character inventory, which are already available by then.
        BuildLobbyStage();
        // The cursor is unlocked and shown so the menu can be used with the mouse.
        Cursor.lockState = CursorLockMode.None; Cursor.visible = true;
    }
    private void DrawHexSurvivalCard(Rect card, bool compact) {
        // The card is a full-size invisible button drawn first, with the decoration drawn over it.
        // The press is acted on only after the labels are drawn, so the card finishes rendering on
        // the frame it is clicked.
        bool pressed = GUI.Button(card, GUIContent.none, languageCard);
        GUI.color = Pink; GUI.DrawTexture(new Rect(card.x + 3, card.y + 12, 5, card.height - 24), Texture2D.whiteTexture);
        GUI.color = Color.white;
        float pad = compact ? 14 : 20;
        GUIStyle tag = new GUIStyle(itemStatus) { alignment = TextAnchor.MiddleLeft, normal = { textColor = Yellow }, fontSize = compact ? 10 : 12 };
        GUIStyle title = new GUIStyle(modeTitle) { fontSize = compact ? 17 : 23 };
        GUIStyle body = new GUIStyle(modeBody) { fontSize = compact ? 11 : 14, wordWrap = true };
        GUI.Label(new Rect(card.x + pad, card.y + 8, card.width - pad * 2, 20), HexSurvivalText.T("badge"), tag);
        GUI.Label(new Rect(card.x + pad, card.y + 30, card.width - pad * 2, 30), HexSurvivalText.T("title"), title);
        GUI.Label(new Rect(card.x + pad, card.y + 62, card.width - pad * 2, card.height - 68), HexSurvivalText.T("description"), body);
        if (pressed) StartHexSurvival();
    }
    private void StartHexSurvival() {
        // Ignored once leaving is set, so repeated clicks during the fade cannot restart the
        // transition. pendingTutorial is cleared so no earlier value carries over.
        if (leaving) return;
        pendingSurvival = true; pendingTutorial = false; transition = 0f; leaving = true;
        if (Time.timeScale <= 0f) Time.timeScale = 1f;
    }
    /// <summary>
    /// Lays out every offline course plus one Hex Survival tile in a scrolling grid. The extra tile
    /// is why the row count uses Count + 1. Example: with 5 courses and 3 columns, rows = ceil(6 /
    /// 3) = 2, and the survival tile, at index 5, lands in column 2 of row 1.
    /// </summary>
    private void DrawExpandedCourseSelection() {
        Rect safe = GameInput.GuiSafeArea;
        // Below 560 px of GameInput.GuiSafeArea height the compact sizes are used. Every page uses
        // the same threshold.
        bool compact = safe.height < 560f;
        float width = Mathf.Min(1200f, safe.width - 24f), height = Mathf.Min(730f, safe.height - 24f);
        Rect panel = new Rect(safe.center.x - width / 2f, safe.center.y - height / 2f, width, height);
        GUI.color = new Color(.002f, .004f, .025f, .82f);
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.whiteTexture);
        GUI.color = Color.white; GUI.Box(panel, GUIContent.none, panelStyle); AccentBars(panel, compact);
        float pad = compact ? 20 : 32;
        GUI.Label(new Rect(panel.x + pad, panel.y + 18, width - pad * 2, 42), L10n.T("course.choose"), panelTitle);
        GUI.Label(new Rect(panel.x + pad, panel.y + 61, width - pad * 2, 25), string.Format(HexSurvivalText.T("courseHint"), OfflineCourseCatalog.Count), body);
        Rect grid = new Rect(panel.x + pad, panel.y + 98, width - pad * 2, height - 170);
        int columns = width >= 950 ? 3 : 2; int rows = Mathf.CeilToInt((OfflineCourseCatalog.Count + 1) / (float)columns);
        // cardWidth keeps 18 px clear for the vertical scrollbar. The tiles split what remains
        // after the gaps between columns.
        float gap = 12, cardHeight = compact ? 118 : 136, cardWidth = grid.width - 18f, tileWidth = (cardWidth - gap * (columns - 1)) / columns;
        Color[] accents = { Cyan, new Color(.300f,.700f,1), Pink, Yellow, new Color(.120f,1,.620f), new Color(1,.720f,.320f) };
        // The scroll content is exactly rows * (cardHeight + gap) tall, so the last row ends with
        // a trailing gap.
        expandedCourseScroll = GUI.BeginScrollView(grid, expandedCourseScroll, new Rect(0, 0, cardWidth, rows * (cardHeight + gap)));
        // Disables the cards while the fade-out runs. This assignment replaces whatever
        // GUI.enabled value this page started with.
        GUI.enabled = !leaving;
        for (int course = 0; course < OfflineCourseCatalog.Count; course++) {
            var tile = new Rect(course % columns * (tileWidth + gap), course / columns * (cardHeight + gap), tileWidth, cardHeight);
            // Accent colours cycle every six courses. Clicking a card starts a race on that course
            // immediately.
            if (DrawCourseCard(tile, course, accents[course % accents.Length], true)) StartMode(false, course);
        }
        int survivalIndex = OfflineCourseCatalog.Count;
        DrawHexSurvivalCard(new Rect(survivalIndex % columns * (tileWidth + gap), survivalIndex / columns * (cardHeight + gap), tileWidth, cardHeight), true);
        GUI.EndScrollView();
        // Back returns to the mode selection screen rather than to the lobby, matching Escape in
        // Update.
        if (GUI.Button(new Rect(panel.x + pad, panel.yMax - 61, 220, 46), "‹   " + L10n.T("settings.back"), ghostButton)) { courseSelection = false; modeSelection = true; }
        GUI.enabled = true; GUI.color = Color.white;
    }
    /// <summary>
    /// Runs the leaving countdown and the Escape stack. After 0.85 unscaled seconds it spawns the
    /// chosen game and destroys the menu. Because Destroy takes effect at the end of the frame,
    /// Update does not run again, so the game object is created once.
    /// </summary>
    private void Update() {
        if (leaving) { transition += Time.unscaledDeltaTime; if (transition >= .85f) {
            if (pendingSurvival)
                new GameObject("Hex Survival Match").AddComponent<HexSurvivalMode>();
            else {
                var game = new GameObject("TumbleRush").AddComponent<TumbleRush>();
                // AddComponent runs the new component's Awake before returning, so these two
                // fields are set after Awake but before Start.
                game.tutorialMode = pendingTutorial; game.courseIndex = pendingCourse;
            }
            Destroy(gameObject); } }
        // Each press closes one layer, from the top: mode notice, profile (discarding edits),
        // language notice, language picker, course selection (back to mode selection), mode
        // selection, settings, then any page back to Home.
        if (Input.GetKeyDown(KeyCode.Escape) && !leaving) {
            if (modeNotice) modeNotice = false;
            else if (profileOpen) CloseProfile(false);
            else if (languageNotice) languageNotice = false;
            else if (languagePicker) languagePicker = false;
            else if (courseSelection) { courseSelection = false; modeSelection = true; }
            else if (modeSelection) modeSelection = false;
            else if (settings) settings = false;
            else if (lobbyPage != LobbyPage.Home) lobbyPage = LobbyPage.Home;
        }
    }

    /// <summary>
    /// selectedCourse keeps its default of -1 for the tutorial, which leaves pendingCourse as it
    /// was. A course choice is clamped into the catalog range and saved, so the next Awake
    /// highlights it. pendingSurvival is cleared so Update spawns TumbleRush.
    /// </summary>
    private void StartMode(bool tutorial, int selectedCourse = -1) {
        if (leaving) return;
        pendingSurvival = false;
        if (Time.timeScale <= 0f) Time.timeScale = 1f;
        if (!tutorial && selectedCourse >= 0) { pendingCourse = OfflineCourseCatalog.Clamp(selectedCourse); OfflineCourseCatalog.SaveSelection(pendingCourse); }
        pendingTutorial = tutorial; transition = 0f; leaving = true;
    }

    /// <summary>
    /// Children must share the layer because the stage camera and lights cull by layer.
    /// </summary>
    private void SetLayerRecursively(GameObject target, int layer) {
        target.layer = layer;
        foreach (Transform child in target.transform) SetLayerRecursively(child.gameObject, layer);
    }
    /// <summary>
    /// Clones the BaseMat resource when it exists, or else makes a Standard-shader material. The
    /// colour is written both to mat.color and to _BaseColor, so either kind of shader shows it.
    /// Gloss and metallic are set only where the shader has those properties. Each material is
    /// tracked for destruction in OnDestroy.
    /// </summary>
    private Material LobbyMaterial(Color color, float gloss = .28f) {
        var template = Resources.Load<Material>("BaseMat");
        var mat = template ? new Material(template) : new Material(Shader.Find("Standard"));
        mat.color = color;
        if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", color);
        if (mat.HasProperty("_Glossiness")) mat.SetFloat("_Glossiness", gloss);
        if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", .04f);
        lobbyMaterials.Add(mat);
        return mat;
    }
    /// <summary>
    /// Builds a tinted cylinder on the stage layer and destroys its collider, so the stage prop has
    /// no physics.
    /// </summary>
    private GameObject LobbyCylinder(string name, Vector3 localPosition, Vector3 localScale, Color color) {
        var go = GameObject.CreatePrimitive(PrimitiveType.Cylinder); go.name = name;
        go.transform.SetParent(lobbyStage, false); go.transform.localPosition = localPosition;
        go.transform.localScale = localScale; go.layer = LobbyLayer;
        go.GetComponent<Renderer>().material = LobbyMaterial(color);
        var collider = go.GetComponent<Collider>(); if (collider) Destroy(collider);
        return go;
    }
    /// <summary>
    /// Each light is parented to the stage and culls to the lobby layer only. range matters only
    /// for point lights. Only the directional key light casts soft shadows.
    /// </summary>
    private void AddLobbyLight(string name, LightType type, Color color, float intensity,
        Vector3 localPosition, Vector3 euler, float range = 10f) {
        var go = new GameObject(name) { layer = LobbyLayer }; go.transform.SetParent(lobbyStage, false);
        go.transform.localPosition = localPosition; go.transform.localRotation = Quaternion.Euler(euler);
        var light = go.AddComponent<Light>(); light.type = type; light.color = color; light.intensity = intensity;
        light.range = range; light.cullingMask = 1 << LobbyLayer;
        if (type == LightType.Directional) { light.shadows = LightShadows.Soft; light.shadowStrength = .62f; }
    }
    /// <summary>
    /// Order matters. The stage must exist before RefreshSelectedLobbyCharacter, which returns
    /// early without it. The character is placed before the lights exist, so its lighting refresh
    /// finds nothing, which is why RefreshSelectedLobbyLighting runs again after the lights are
    /// added. The render texture comes last because RefreshLobbyRenderTexture needs lobbyCamera.
    /// </summary>
    private void BuildLobbyStage() {
        lobbyStage = new GameObject("Lobby Character Stage").transform;
        lobbyStage.position = Vector3.zero; lobbyStage.gameObject.layer = LobbyLayer;
        RefreshSelectedLobbyCharacter();
        // These starting values match the non-exclusive branch of RefreshSelectedLobbyLighting, so
        // switching back to the default character restores this look.
        AddLobbyLight("Lobby Key Light", LightType.Directional, new Color(1, .88f, .78f), 1.12f, Vector3.zero, new Vector3(32, -28, 0));
        AddLobbyLight("Lobby Cyan Fill", LightType.Point, Cyan, 2.25f, new Vector3(-2.4f, 2.2f, 2.5f), Vector3.zero, 8);
        AddLobbyLight("Lobby Pink Rim", LightType.Point, Pink, 2f, new Vector3(2.5f, 2.8f, -1.5f), Vector3.zero, 8);
        RefreshSelectedLobbyLighting();
        var camera = new GameObject("Lobby Portrait Camera"); camera.layer = LobbyLayer;
        camera.transform.SetParent(lobbyStage, false);
        // The character is scaled to 3.25 units tall, so the look target at 1.62 sits near
        // mid-body. Together with the 31° field of view, this frames the whole figure from 6.15
        // units away.
        camera.transform.localPosition = new Vector3(0f, 1.72f, 6.15f);
        camera.transform.localRotation = Quaternion.LookRotation(
            new Vector3(0f, 1.62f, 0f) - camera.transform.localPosition, Vector3.up);
        lobbyCamera = camera.AddComponent<Camera>(); lobbyCamera.clearFlags = CameraClearFlags.SolidColor;
        // The clear colour has zero alpha, so only the character shows when the render texture is
        // drawn over the GUI.
        lobbyCamera.backgroundColor = new Color(0, 0, 0, 0); lobbyCamera.cullingMask = 1 << LobbyLayer;
        lobbyCamera.fieldOfView = 31f; lobbyCamera.nearClipPlane = .1f;
        lobbyCamera.farClipPlane = 20f; lobbyCamera.allowHDR = true;
        RefreshLobbyRenderTexture();
    }
    /// <summary>
    /// Replaces the stage character with the selected one. The selected prefab is tried first, then
    /// the "gelatinoso" prefab, then a plain capsule. The new figure is posed in idle, scaled to
    /// 3.25 units tall, and moved so its feet rest just above the stage centre. The lighting is
    /// then updated for the selection.
    /// </summary>
    private void RefreshSelectedLobbyCharacter() {
        if (!lobbyStage) return;
        var oldRunner = lobbyStage.Find("Lobby Runner");
        if (oldRunner) {
            // Destroy only takes effect at the end of the frame, so the old runner is also
            // deactivated to hide it at once.
            oldRunner.gameObject.SetActive(false);
            Destroy(oldRunner.gameObject);
        }
        var prefab = Resources.Load<GameObject>(CharacterCatalog.Get(LocalCharacterInventory.SelectedId).PrefabResourcePath);
        if (!prefab) prefab = Resources.Load<GameObject>(CharacterCatalog.Get("gelatinoso").PrefabResourcePath);
        GameObject runner;
        if (prefab) runner = Instantiate(prefab, lobbyStage);
        else {
            runner = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            runner.transform.SetParent(lobbyStage, false);
            runner.GetComponent<Renderer>().material = LobbyMaterial(Cyan);
        }
        // The fixed name is how the next refresh finds and removes this runner.
        runner.name = "Lobby Runner"; runner.transform.localPosition = Vector3.zero;
        runner.transform.localRotation = Quaternion.identity; SetLayerRecursively(runner, LobbyLayer);

        // The animator runs on unscaled time and keeps animating even when not visible, so the
        // idle plays in the portrait with the time scale at zero. Rebind, the idle parameters,
        // Play at 1/16 into Idle and a tiny manual Update apply a real pose now. The bounds
        // measured below come from that pose rather than the bind pose.
        var animator = runner.GetComponentInChildren<Animator>();
        if (animator) {
            animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("RunnerController");
            animator.applyRootMotion = false; animator.updateMode = AnimatorUpdateMode.UnscaledTime;
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate; animator.Rebind();
            animator.SetFloat("Speed", 0f); animator.SetBool("Grounded", true);
            animator.SetFloat("VerticalSpeed", 0f);
            animator.Play("Idle", 0, .0625f); animator.Update(.001f);
            }
        // Scales the union of all renderer bounds to 3.25 units tall. Example: a model 1.3 units
        // tall gets scale 2.5. The 0.01 floor avoids dividing by zero on a flat model.
        var renderers = runner.GetComponentsInChildren<Renderer>();
        if (renderers.Length > 0) {
            var bounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++) bounds.Encapsulate(renderers[i].bounds);
            float scale = 3.25f / Mathf.Max(.01f, bounds.size.y);
            runner.transform.localScale *= scale;
            // Bounds are re-read after scaling because renderer bounds are in world space.
            renderers = runner.GetComponentsInChildren<Renderer>();
            bounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++) bounds.Encapsulate(renderers[i].bounds);
            // Centres the figure on the stage in x and z and lifts its lowest point to 0.09 above
            // the stage floor.
            runner.transform.position += new Vector3(lobbyStage.position.x - bounds.center.x,
                lobbyStage.position.y + .09f - bounds.min.y, lobbyStage.position.z - bounds.center.z);
            foreach (var skin in runner.GetComponentsInChildren<SkinnedMeshRenderer>()) {
                skin.updateWhenOffscreen = true; skin.forceMatrixRecalculationPerRender = true;
                // Bounds.Expand adds to the size, so each axis grows to 2.5 times plus 0.35.
                // Example: a size of 1 becomes 2.85. With updateWhenOffscreen, this keeps animated
                // limbs that move past the original bounds from being culled.
                Bounds localBounds = skin.localBounds; localBounds.Expand(localBounds.size * 1.5f + Vector3.one * .35f);
                skin.localBounds = localBounds;
            }
        }
        // The motion component is added only when there is an animator to drive.
        if (animator) runner.AddComponent<LobbyCharacterMotion>().Initialize(animator);
        RefreshSelectedLobbyLighting();
    }

    private void RefreshSelectedLobbyLighting() {
        if (!lobbyStage) return;
        // Any selection other than the "gelatinoso" id counts as exclusive. Exclusive skins get a
        // key light from a different direction with a whiter tint and much dimmer coloured fills.
        // Lights that cannot be found are skipped.
        bool exclusiveSkin = LocalCharacterInventory.SelectedId != "gelatinoso";
        var key = lobbyStage.Find("Lobby Key Light");
        if (key) {
            key.localRotation = Quaternion.Euler(exclusiveSkin ? new Vector3(25, 155, 0)
                : new Vector3(32, -28, 0));
            key.GetComponent<Light>().color = exclusiveSkin ? new Color(1, .95f, .9f) : new Color(1, .88f, .78f);
        }
        var cyan = lobbyStage.Find("Lobby Cyan Fill");
        if (cyan) { var light = cyan.GetComponent<Light>(); light.color = exclusiveSkin ? new Color(.68f, .82f, 1) : Cyan; light.intensity = exclusiveSkin ? .8f : 2.25f; }
        var pink = lobbyStage.Find("Lobby Pink Rim");
        if (pink) { var light = pink.GetComponent<Light>(); light.color = exclusiveSkin ? new Color(1, .62f, .82f) : Pink; light.intensity = exclusiveSkin ? 1.1f : 2f; }
    }
    /// <summary>
    /// Called from the draw paths on every frame. The texture is height 84% of the screen, clamped
    /// to 480–920, by width 0.78 of that. Examples: a 1080 screen gives 907 × 707; a 720 screen
    /// gives 605 × 472. It is rebuilt only when those numbers change, and the old one is detached
    /// from the camera before it is released.
    /// </summary>
    private void RefreshLobbyRenderTexture() {
        if (!lobbyCamera) return;
        int height = Mathf.Clamp(Mathf.RoundToInt(Screen.height * .84f), 480, 920);
        int width = Mathf.RoundToInt(height * .78f);
        if (lobbyRender && width == lobbyRenderWidth && height == lobbyRenderHeight) return;
        if (lobbyRender) { lobbyCamera.targetTexture = null; lobbyRender.Release(); Destroy(lobbyRender); }
        lobbyRenderWidth = width; lobbyRenderHeight = height;
        // A 24-bit depth buffer and 4x MSAA; mipmaps are off because the texture is drawn at about
        // its own size.
        lobbyRender = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32) {
            name = "Lobby Character Portrait", antiAliasing = 4, useMipMap = false,
            autoGenerateMips = false, filterMode = FilterMode.Bilinear
        };
        // The camera aspect is matched to the texture so the figure is not stretched.
        lobbyRender.Create(); lobbyCamera.aspect = (float)width / height; lobbyCamera.targetTexture = lobbyRender;
    }

    /// <summary>
    /// Makes a 96-pixel rounded-rectangle tile from a signed distance: a box of half-size 29 whose
    /// distance is reduced by a 19-pixel corner radius, so the edges reach the texture border.
    /// Alpha falls from 1 to 0 across the edge within about a pixel. Pixels closer than borderWidth
    /// to the edge take the border colour. Example: the corner pixel centre (95.5, 95.5) lies about
    /// 7.2 px outside the shape and gets alpha 0.
    /// </summary>
    private Texture2D RoundedTexture(Color top, Color bottom, Color border, float borderWidth) {
        const int size = 96; var t = new Texture2D(size, size, TextureFormat.RGBA32, false) {
            wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave
        };
        var pixels = new Color[size * size]; Vector2 center = Vector2.one * (size / 2f);
        Vector2 half = center - Vector2.one * 19f;
        for (int y=0;y<size;y++) for (int x=0;x<size;x++) {
                Vector2 d = new Vector2(Mathf.Abs(x+.5f-center.x), Mathf.Abs(y+.5f-center.y)) - half;
                float distance = Mathf.Min(Mathf.Max(d.x,d.y),0) + new Vector2(Mathf.Max(d.x,0), Mathf.Max(d.y,0)).magnitude - 19f;
                float alpha = Mathf.Clamp01(.65f-distance);
                // Row 0 is the bottom of a Texture2D, so bottom is used at the low rows and top at
                // the high rows.
                Color inside = Color.Lerp(bottom, top, y/(float)(size-1));
                Color c = distance > -borderWidth ? border : inside; c.a *= alpha; pixels[y*size+x]=c;
            }
        t.SetPixels(pixels); t.Apply(false, true); return t;
    }
    /// <summary>
    /// A 2 × 256 vertical gradient that eases from a purple tint at alpha 0.68 (row 0, the bottom
    /// of the texture) to a blue tint at 0.32. DrawBackground stretches it over the whole screen.
    /// </summary>
    private Texture2D BackgroundGradientTexture() {
        const int height = 256; var t = new Texture2D(2, height, TextureFormat.RGBA32, false) {
            wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave
        };
        var pixels = new Color[2 * height];
        for (int y = 0; y < height; y++) {
            float v = y / (height - 1f); float eased = Mathf.SmoothStep(0f, 1f, v);
            Color c = Color.Lerp(new Color(.025f, .008f, .090f, .68f), new Color(.008f, .025f, .100f, .32f), eased);
            // Both columns of a row get the same colour, so horizontal filtering has no effect.
            pixels[y * 2] = pixels[y * 2 + 1] = c;
        }
        t.SetPixels(pixels); t.Apply(false, true); return t;
    }
    private void PrepareTextures() {
        // All of these textures are built together, so panelFill alone shows whether they already
        // exist.
        if (panelFill) return;
        backgroundGradient = BackgroundGradientTexture();
        panelFill = RoundedTexture(MenuInk, MenuInk, new Color(.19f, .24f, .34f), 1f);
        surfaceFill = RoundedTexture(MenuCard, MenuCard, new Color(.19f, .24f, .34f), 1f);
        playNormal = RoundedTexture(new Color(.58f, .32f, .96f), new Color(.55f, .29f, .92f), new Color(.68f, .47f, 1f), 1f);
        playHover = RoundedTexture(new Color(1f, .36f, .76f, 1f), new Color(.68f, .13f, .92f, 1f), Color.white, 2.6f);
        playActive = RoundedTexture(new Color(.75f, .08f, .52f, 1f), new Color(.38f, .04f, .67f, 1f), new Color(1f, .42f, .8f, 1f), 2.2f);
        secondaryNormal = RoundedTexture(new Color(.055f, .30f, .52f, 1f), new Color(.035f, .09f, .25f, 1f), new Color(.08f, .85f, 1f, .95f), 2f);
        secondaryHover = RoundedTexture(new Color(.08f, .48f, .70f, 1f), new Color(.04f, .16f, .34f, 1f), new Color(.55f, .96f, 1f, 1f), 2.5f);
        secondaryActive = RoundedTexture(new Color(.035f, .20f, .40f, 1f), new Color(.02f, .065f, .19f, 1f), new Color(.08f, .65f, .85f, 1f), 2f);
        ghostNormal = RoundedTexture(new Color(.075f, .085f, .19f, .95f), new Color(.03f, .035f, .105f, .95f), new Color(.28f, .33f, .58f, .9f), 1.4f);
        ghostHover = RoundedTexture(new Color(.12f, .13f, .27f, 1f), new Color(.05f, .055f, .14f, 1f), new Color(.64f, .72f, 1f, .95f), 2f);
        selectedFill = RoundedTexture(new Color(.16f, .24f, .50f, 1f), new Color(.09f, .07f, .31f, 1f), new Color(1f, .22f, .70f, 1f), 3.2f);
        sliderFill = RoundedTexture(new Color(.08f, .19f, .38f, 1f), new Color(.035f, .07f, .17f, 1f), new Color(.12f, .32f, .58f, 1f), 1.2f);
        thumbFill = RoundedTexture(new Color(.25f, .96f, 1f, 1f), new Color(.06f, .62f, .94f, 1f), Color.white, 2f);
    }
    /// <summary>
    /// focused reuses the hover background so a keyboard-focused button looks hovered. The 12-pixel
    /// border keeps the rounded corners unscaled when the 96-pixel tile is stretched.
    /// </summary>
    private GUIStyle ButtonStyle(Texture2D normal, Texture2D hover, Texture2D active, int fontSize) {
        var s = new GUIStyle(GUI.skin.button) { fontSize = fontSize, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, clipping = TextClipping.Clip,
            padding = new RectOffset(16,16,6,6), border = new RectOffset(12,12,12,12) };
        s.normal.background = normal; s.hover.background = hover; s.active.background = active; s.focused.background = hover;
        s.normal.textColor = s.hover.textColor = s.active.textColor = s.focused.textColor = Color.white; return s;
    }
    /// <summary>
    /// Runs at the start of every OnGUI, because GUI.skin can only be read inside OnGUI. A change
    /// of screen size nulls every style so each is rebuilt with the new scale; otherwise only
    /// missing styles are created.
    /// </summary>
    private void Styles() {
        PrepareTextures();
        if (styleWidth != Screen.width || styleHeight != Screen.height) {
            styleWidth = Screen.width; styleHeight = Screen.height;
            panelStyle = surfaceStyle = heading = subheading = overline = playButton = secondaryButton =
            ghostButton = panelTitle = settingLabel = valueLabel = body = quickButton = languageCard = languageSelected = languageTitle = languageSub = modeTitle = modeBody = modeStatus = sliderStyle = sliderThumb = noticeBody = walletLabel = walletValue = lobbyStatus = itemTitle = itemBody = itemStatus = null;
        }
        // Scale is the smaller of the width and height ratios to 1280 × 720, clamped to 0.82–1.5.
        // Font() applies it and then clamps to per-style limits. Example: at 1920 × 1080 the scale
        // is 1.5, so the heading is 40 * 1.5 = 60, its maximum; at 1280 × 720 it stays 40.
        float scale = Mathf.Clamp(Mathf.Min(Screen.width / 1280f, Screen.height / 720f), .82f, 1.5f);
        int Font(float size, int min, int max) { return Mathf.RoundToInt(Mathf.Clamp(size*scale,min,max)); }
        if (panelStyle == null) panelStyle = new GUIStyle(GUI.skin.box) { normal = { background = panelFill }, border = new RectOffset(26,26,26,26) };
        if (surfaceStyle == null) surfaceStyle = new GUIStyle(GUI.skin.box) { normal = { background = surfaceFill }, border = new RectOffset(22,22,22,22) };
        // Later styles are copied from earlier ones, so this creation order must be kept: heading
        // before subheading, body before modeBody, and so on.
        if (heading == null) heading = new GUIStyle(GUI.skin.label) { fontSize = Font(40,32,60), fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft, wordWrap = false,
            clipping = TextClipping.Clip, normal = { textColor = Color.white } };
        if (subheading == null) subheading = new GUIStyle(heading) { fontSize = Font(19,16,28), fontStyle = FontStyle.Normal,
            normal = { textColor = new Color(.73f,.89f,1f) } };
        if (overline == null) overline = new GUIStyle(heading) { fontSize = Font(13,12,20), fontStyle = FontStyle.Bold, normal = { textColor = Cyan } };
        if (panelTitle == null) panelTitle = new GUIStyle(heading) { fontSize = Font(30,25,45) };
        if (settingLabel == null) settingLabel = new GUIStyle(overline) { fontSize = Font(14,13,21), normal = { textColor = new Color(.68f,.82f,.96f) } };
        if (valueLabel == null) valueLabel = new GUIStyle(heading) { fontSize = Font(19,17,29) };
        if (body == null) body = new GUIStyle(subheading) { fontSize = Font(16,15,24), wordWrap = true };
        if (playButton == null) playButton = ButtonStyle(playNormal, playHover, playActive, Font(22,20,34));
        if (secondaryButton == null) secondaryButton = ButtonStyle(secondaryNormal, secondaryHover, secondaryActive, Font(21,19,32));
        if (ghostButton == null) ghostButton = ButtonStyle(ghostNormal, ghostHover, secondaryActive, Font(19,18,29));
        if (quickButton == null) quickButton = ButtonStyle(ghostNormal, secondaryHover, secondaryActive, Font(14,14,22));
        if (languageCard == null) languageCard = ButtonStyle(surfaceFill, secondaryHover, secondaryActive, Font(17,15,25));
        if (languageSelected == null) languageSelected = ButtonStyle(selectedFill, playHover, playActive, Font(17,15,25));
        if (languageTitle == null) languageTitle = new GUIStyle(valueLabel) { fontSize = Font(16,14,24), clipping = TextClipping.Clip };
        if (languageSub == null) languageSub = new GUIStyle(settingLabel) { fontSize = Font(11,10,17), clipping = TextClipping.Clip };
        if (modeTitle == null) modeTitle = new GUIStyle(valueLabel) { fontSize = Font(21,17,31), clipping = TextClipping.Clip };
        if (modeBody == null) modeBody = new GUIStyle(body) { fontSize = Font(14,13,21), normal = { textColor = new Color(.70f,.82f,.94f) } };
        if (modeStatus == null) modeStatus = new GUIStyle(overline) { fontSize = Font(11,10,17), alignment = TextAnchor.MiddleRight, clipping = TextClipping.Clip };
        if (walletLabel == null) walletLabel = new GUIStyle(settingLabel) { fontSize = Font(10,10,16), alignment = TextAnchor.MiddleLeft };
        if (walletValue == null) walletValue = new GUIStyle(valueLabel) { fontSize = Font(17,16,25), alignment = TextAnchor.MiddleLeft };
        if (lobbyStatus == null) lobbyStatus = new GUIStyle(overline) { fontSize = Font(12,11,18), alignment = TextAnchor.MiddleCenter, normal = { textColor = Yellow } };
        if (itemTitle == null) itemTitle = new GUIStyle(modeTitle) { fontSize = Font(20,17,30), alignment = TextAnchor.MiddleCenter };
        if (itemBody == null) itemBody = new GUIStyle(modeBody) { fontSize = Font(13,12,19), alignment = TextAnchor.MiddleCenter, wordWrap = true };
        if (itemStatus == null) itemStatus = new GUIStyle(modeStatus) { fontSize = Font(11,10,17), alignment = TextAnchor.MiddleCenter };
        if (sliderStyle == null) { sliderStyle = new GUIStyle(GUI.skin.horizontalSlider) { normal = { background = sliderFill }, border = new RectOffset(16,16,8,8), fixedHeight = Font(12,12,20) }; }
        if (sliderThumb == null) { sliderThumb = new GUIStyle(GUI.skin.horizontalSliderThumb) { normal = { background = thumbFill }, hover = { background = thumbFill }, active = { background = thumbFill }, border = new RectOffset(12,12,12,12), fixedWidth = Font(28,25,42), fixedHeight = Font(28,25,42) }; }
        if (noticeBody == null) noticeBody = new GUIStyle(body) { fontSize = Font(17,15,25), alignment = TextAnchor.MiddleCenter, wordWrap = true };
    }

    /// <summary>
    /// Draws the title art about 8% oversized, slowly breathing by ±1.2% and drifting sideways by
    /// up to ±18 px, then the tint gradient, then 18 drifting coloured bars.
    /// </summary>
    private void DrawBackground(float t) {
        float drift = Mathf.Sin(t*.35f)*18f, breathe = 1.08f + Mathf.Sin(t*.42f)*.012f;
        GUI.color = Color.white;
        if (background) GUI.DrawTexture(new Rect(Screen.width*(1f-breathe)/2f+drift,Screen.height*(1f-breathe)/2f,Screen.width*breathe,Screen.height*breathe),background,ScaleMode.ScaleAndCrop);
        GUI.color=Color.white; GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),backgroundGradient,ScaleMode.StretchToFill);
        for (int i=0;i<18;i++) {
            // Each bar's seed, |sin(i * 44.71)|, fixes its speed, height band and size. x wraps
            // over the screen width plus 90 px, shifted by 45, so bars slide off one side and
            // re-enter from the other. Example: bar 0 has seed 0 and moves right at 12 px/s.
            float seed=Mathf.Abs(Mathf.Sin(i*44.71f)), x=Mathf.Repeat(seed*Screen.width+t*(12+seed*18),Screen.width+90)-45f, y=Screen.height*(.08f+Mathf.Repeat(seed*1.73f,.84f))+Mathf.Sin(t*(.7f+seed)+i)*18f;
            Color c=i%3==0?new Color(1,.12f,.65f,.22f):i%3==1?new Color(.08f,.85f,1,.22f):new Color(1,.73f,.08f,.22f);
            // The rotation is applied through GUI.matrix, which is saved and restored around each
            // bar so the rotations do not pile up.
            Matrix4x4 matrix=GUI.matrix; GUI.color=c; GUIUtility.RotateAroundPivot(t*18+i*23,new Vector2(x,y));
            GUI.DrawTexture(new Rect(x-12,y-12,24+seed*24,8+seed*12),Texture2D.whiteTexture); GUI.matrix=matrix;
        }
    }
    private void AccentBars(Rect panel, bool compact) {
        GUI.color = Color.white;
    }
    /// <summary>
    /// A dark copy offset by (5, 6) acts as a drop shadow, followed by the card, a vertical accent
    /// bar, the label and the value.
    /// </summary>
    private void DrawWalletCard(Rect rect, string label, string value, Color accent) {
        GUI.color = new Color(0, 0, .025f, .45f); GUI.Box(new Rect(rect.x + 5, rect.y + 6, rect.width, rect.height), GUIContent.none, surfaceStyle);
        GUI.color = Color.white; GUI.Box(rect, GUIContent.none, surfaceStyle);
        GUI.color = accent; GUI.DrawTexture(new Rect(rect.x + 3, rect.y + 9, 5, rect.height - 18), Texture2D.whiteTexture);
        GUI.color = new Color(1, 1, 1, .82f); GUI.Label(new Rect(rect.x + 18, rect.y + 5, rect.width - 28, 20), label, walletLabel);
        GUI.color = Color.white; GUI.Label(new Rect(rect.x + 18, rect.y + 23, rect.width - 28, rect.height - 27), value, walletValue);
    }
    /// <summary>
    /// Laid out right to left from the right edge of GameInput.GuiSafeArea: language button, then
    /// the gems card, then the coins card. Touch mode raises the minimum and maximum widths.
    /// </summary>
    private void DrawLobbyTopBar(Rect safe, bool compact) {
        float top = safe.y + (compact ? 9 : 18), height = compact ? 46 : 58;
        float languageWidth = Mathf.Clamp(safe.width * .115f, GameInput.TouchMode ? 190 : 170, GameInput.TouchMode ? 250 : 210);
        float currencyWidth = Mathf.Clamp(safe.width * .095f, GameInput.TouchMode ? 175 : 138, GameInput.TouchMode ? 230 : 170);
        float gap = compact ? 7 : 10, x = safe.xMax - languageWidth - (compact ? 10 : 20);
        Rect languageButton = new Rect(x, top, languageWidth, height);
        Rect gems = new Rect(languageButton.x - currencyWidth - gap, top, currencyWidth, height);
        Rect coins = new Rect(gems.x - currencyWidth - gap, top, currencyWidth, height);
        DrawWalletCard(coins, L10n.T("lobby.coins"), LocalCharacterInventory.Coins.ToString("N0"), Yellow);
        DrawWalletCard(gems, L10n.T("lobby.gems"), "50", Pink);
        GUI.color = Color.white;
        if (GUI.Button(languageButton, "LANG  ·  " + LanguageCode(L10n.Selection), quickButton))
            languagePicker = true;
    }
    /// <summary>
    /// Refreshes the render target first, so a resize never draws a stale or released texture. A
    /// soft cyan glow whose alpha pulses between 0.08 and 0.115 sits behind the portrait. A name
    /// card below shows the profile name and the selected character.
    /// </summary>
    private void DrawLobbyCharacter(float t) {
        RefreshLobbyRenderTexture();
        if (!lobbyRender) return;
        Rect safe = GameInput.GuiSafeArea; bool compact = safe.height < 560f;
        float height = safe.height * (compact ? .77f : .86f), width = height * .78f, centerX = safe.x + safe.width * (compact ? .54f : .515f);
        Rect backdrop = new Rect(centerX - width / 2f, safe.y + (compact ? 36 : 67), width, height);
        float pulse = .08f + .035f * (Mathf.Sin(t * 2.15f) * .5f + .5f);
        GUI.color = new Color(Cyan.r, Cyan.g, Cyan.b, pulse);
        GUI.Box(new Rect(backdrop.x - 22, backdrop.y + 32, backdrop.width + 44, backdrop.height - 62), GUIContent.none, surfaceStyle);
        GUI.color = new Color(Pink.r, Pink.g, Pink.b, .5f); GUI.DrawTexture(new Rect(backdrop.x + backdrop.width * .11f, backdrop.y + 16, backdrop.width * .3f, 4), Texture2D.whiteTexture);
        GUI.color = new Color(Yellow.r, Yellow.g, Yellow.b, .62f); GUI.DrawTexture(new Rect(backdrop.x + backdrop.width * .45f, backdrop.y + 16, backdrop.width * .16f, 4), Texture2D.whiteTexture);
        GUI.color = new Color(Cyan.r, Cyan.g, Cyan.b, .58f); GUI.DrawTexture(new Rect(backdrop.x + backdrop.width * .65f, backdrop.y + 16, backdrop.width * .24f, 4), Texture2D.whiteTexture);
        GUI.color = Color.white;
        GUI.DrawTexture(backdrop, lobbyRender, ScaleMode.ScaleToFit, true);

        float cardWidth = Mathf.Min(compact ? 330 : 405, safe.width * .28f), cardHeight = compact ? 58 : 72;
        float left = centerX - cardWidth / 2f, bottom = safe.yMax - cardHeight - (compact ? 10 : 20);
        Rect card = new Rect(left, bottom, cardWidth, cardHeight);
        GUI.color = new Color(0, 0, .02f, .48f); GUI.Box(new Rect(left + 6, bottom + 7, cardWidth, cardHeight), GUIContent.none, surfaceStyle);
        GUI.color = Color.white; GUI.Box(card, GUIContent.none, panelStyle);
        GUI.color = Cyan; GUI.DrawTexture(new Rect(card.x + 3, card.y + 9, 5, card.height - 18), Texture2D.whiteTexture);
        GUI.color = Color.white;
        GUI.Label(new Rect(card.x + 18, card.y + (compact ? 5 : 8), card.width - 126, compact ? 23 : 28), LocalPlayerProfile.DisplayName, valueLabel);
        GUI.color = new Color(.7f, .84f, 1, 1);
        GUI.Label(new Rect(card.x + 18, card.y + (compact ? 28 : 37), card.width - 126, compact ? 19 : 23), CharacterCatalog.Get(LocalCharacterInventory.SelectedId).Name, settingLabel);
        GUI.color = Yellow;
        GUI.Label(new Rect(card.xMax - 112, card.y, 100, card.height), L10n.T("lobby.status_ready"), lobbyStatus);
        GUI.color = Color.white;
    }
    /// <summary>
    /// The index is clamped to 0–5, so an out-of-range index shows the nearest valid avatar.
    /// </summary>
    string AvatarGlyph(int index) { switch (Mathf.Clamp(index, 0, 5)) {
            case 1: return "★"; case 2: return "◆"; case 3: return "▲"; case 4: return "XP"; case 5: return "VIP"; default: return "TR"; } }
    Color AvatarAccent(int index) { switch (Mathf.Clamp(index, 0, 5)) {
            case 1: return Pink; case 2: return Yellow; case 3: return Purple; case 4: return new Color(.12f, 1, .67f); case 5: return new Color(.98f, .43f, .13f); default: return Cyan; } }
    void DrawAvatarBadge(Rect rect, int index, bool selected, int fontSize) {
        // Saves and restores GUI.color so callers keep their own tint.
        Color oldColor = GUI.color; Color accent = AvatarAccent(index);
        GUI.color = Color.white; GUI.Box(rect, GUIContent.none, selected ? languageSelected : surfaceStyle);
        float inset = Mathf.Max(5, rect.width * .08f);
        GUI.color = new Color(accent.r, accent.g, accent.b, .2f); GUI.DrawTexture(new Rect(rect.x + inset, rect.y + inset, rect.width - inset * 2, rect.height - inset * 2), Texture2D.whiteTexture);
        GUI.color = accent; GUI.DrawTexture(new Rect(rect.x + inset, rect.y + inset, rect.width - inset * 2, Mathf.Max(3, rect.height * .055f)), Texture2D.whiteTexture);
        var style = new GUIStyle(valueLabel) { fontSize = fontSize, alignment = TextAnchor.MiddleCenter, normal = { textColor = Color.white } };
        GUI.color = Color.white; GUI.Label(rect, AvatarGlyph(index), style); GUI.color = oldColor;
    }
    /// <summary>
    /// A whole-card invisible button with the avatar, name and level drawn on top. The caller
    /// decides what a press does.
    /// </summary>
    bool DrawProfileCard(Rect rect, bool compact) {
        GUI.color = new Color(0, 0, .02f, .48f); GUI.Box(new Rect(rect.x + 6, rect.y + 7, rect.width, rect.height), GUIContent.none, surfaceStyle);
        GUI.color = Color.white;
        bool pressed = GUI.Button(rect, GUIContent.none, languageCard);
        Color accent = AvatarAccent(LocalPlayerProfile.AvatarIndex);
        GUI.color = accent; GUI.DrawTexture(new Rect(rect.x + 3, rect.y + 9, 5, rect.height - 18), Texture2D.whiteTexture);
        float size = rect.height - (compact ? 14 : 18);
        Rect avatar = new Rect(rect.x + (compact ? 12 : 15), rect.y + (compact ? 7 : 9), size, size);
        DrawAvatarBadge(avatar, LocalPlayerProfile.AvatarIndex, true, compact ? 19 : 25);
        float left = avatar.xMax + (compact ? 10 : 14), chevronWidth = compact ? 38 : 46;
        float textWidth = rect.xMax - left - chevronWidth - (compact ? 5 : 8);
        GUI.color = Color.white;
        GUI.Label(new Rect(left, rect.y + (compact ? 7 : 10), textWidth, compact ? 25 : 31), LocalPlayerProfile.DisplayName, valueLabel);
        GUI.color = new Color(.72f, .86f, 1, 1);
        GUI.Label(new Rect(left, rect.yMax - (compact ? 24 : 28), textWidth, 20), L10n.T("lobby.level") + " 01", settingLabel);
        GUIStyle chevron = new GUIStyle(valueLabel) { fontSize = compact ? 25 : 32, alignment = TextAnchor.MiddleCenter, normal = { textColor = accent } };
        GUI.color = Color.white;
        GUI.Label(new Rect(rect.xMax - chevronWidth - (compact ? 3 : 6), rect.y, chevronWidth, rect.height), "›", chevron);
        return pressed;
    }
    void OpenProfile() {
        // Does nothing while the editor is open, so drafts are never reset in the middle of an
        // edit.
        if (profileOpen) return;
        profileNameDraft = LocalPlayerProfile.DisplayName; profileAvatarDraft = LocalPlayerProfile.AvatarIndex; profileOpen = true;
    }
    void CloseProfile(bool save) {
        if (save) LocalPlayerProfile.Save(profileNameDraft, profileAvatarDraft);
        // Clearing keyboard focus makes the name field give up its text cursor, so the next time
        // the editor opens it does not start focused.
        profileOpen = false; GUI.FocusControl(string.Empty);
    }
    void DrawProfileAvatarChoice(Rect card, int index, bool compact) {
        // Clicking only changes the draft; nothing is saved until the editor's save button.
        bool selected = profileAvatarDraft == index;
        if (GUI.Button(card, GUIContent.none, selected ? languageSelected : languageCard)) profileAvatarDraft = index;
        float size = Mathf.Min(card.height - (compact ? 16 : 22), card.width - (compact ? 20 : 30));
        Rect avatar = new Rect(card.center.x - size * .5f, card.center.y - size * .5f, size, size);
        DrawAvatarBadge(avatar, index, selected, Mathf.Clamp(Mathf.RoundToInt(size * .3f), 18, 34));
        if (selected) {
            GUI.color = AvatarAccent(index); GUI.DrawTexture(new Rect(card.x + 10, card.yMax - 5, card.width - 20, 3), Texture2D.whiteTexture); GUI.color = Color.white;
        }
    }
    /// <summary>
    /// OnGUI draws this after setting GUI.enabled back to true, so its controls work while the page
    /// underneath stays disabled. The close, cancel and save buttons return immediately, so no more
    /// of the closed editor is drawn that frame.
    /// </summary>
    void DrawProfileEditor() {
        GUI.color = new Color(.002f, .004f, .025f, .86f); GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.whiteTexture);
        Rect safe = GameInput.GuiSafeArea; bool compact = safe.height < 560f;
        float width = Mathf.Min(GameInput.TouchMode ? 1280 : 1050, safe.width - 24), height = Mathf.Min(compact ? safe.height - 16 : GameInput.TouchMode ? 760 : 650, safe.height - 24);
        float left = safe.x + (safe.width - width) * .5f, top = safe.y + (safe.height - height) * .5f;
        Rect panel = new Rect(left, top, width, height);
        GUI.color = new Color(0, 0, .02f, .58f); GUI.Box(new Rect(left + 10, top + 12, width, height), GUIContent.none, panelStyle);
        GUI.color = Color.white; GUI.Box(panel, GUIContent.none, panelStyle); AccentBars(panel, compact);
        float pad = compact ? 22 : 38, titleTop = top + (compact ? 14 : 27), titleH = compact ? 36 : 48, subtitleTop = top + (compact ? 47 : 76);
        GUI.Label(new Rect(left + pad, titleTop, width - pad * 2 - (compact ? 48 : 62), titleH), L10n.T("profile.title"), panelTitle);
        GUI.Label(new Rect(left + pad, subtitleTop, width - pad * 2, compact ? 24 : 31), L10n.T("profile.subtitle"), body);
        float close = compact ? 38 : 48; if (GUI.Button(new Rect(left + width - pad - close, top + (compact ? 14 : 25), close, close), "×", ghostButton)) { CloseProfile(false); return; }
        float buttonH = compact ? 57 : 74, contentTop = top + (compact ? 82 : 118), contentBottom = top + height - buttonH - (compact ? 6 : 13), contentH = contentBottom - contentTop, gap = compact ? 10 : 18;
        float previewWidth = Mathf.Clamp(width * .3f, compact ? 220 : 275, compact ? 290 : 330);
        Rect preview = new Rect(left + pad, contentTop, previewWidth, contentH), editor = new Rect(preview.xMax + gap, contentTop, left + width - pad - preview.xMax - gap, contentH);
        GUI.color = Color.white; GUI.Box(preview, GUIContent.none, surfaceStyle); GUI.Box(editor, GUIContent.none, surfaceStyle);
        GUIStyle eyebrow = new GUIStyle(overline) { fontSize = compact ? 11 : 14, alignment = TextAnchor.MiddleCenter, normal = { textColor = Cyan } };
        GUI.Label(new Rect(preview.x + 12, preview.y + (compact ? 8 : 14), preview.width - 24, compact ? 22 : 27), L10n.T("profile.preview"), eyebrow);
        float avatarSize = Mathf.Min(preview.width - (compact ? 82 : 106), compact ? 130 : 185), avatarTop = preview.y + (compact ? 43 : 64);
        DrawAvatarBadge(new Rect(preview.center.x - avatarSize * .5f, avatarTop, avatarSize, avatarSize), profileAvatarDraft, true, Mathf.Clamp(Mathf.RoundToInt(avatarSize * .28f), 26, 48));
        GUIStyle heroName = new GUIStyle(itemTitle) { fontSize = compact ? 18 : 24, alignment = TextAnchor.MiddleCenter, clipping = TextClipping.Clip };
        // A blank or whitespace-only draft previews as the localized default player name;
        // otherwise the trimmed draft is shown.
        string draft = string.IsNullOrWhiteSpace(profileNameDraft) ? L10n.T("lobby.local_player") : profileNameDraft.Trim();
        float heroTop = avatarTop + avatarSize + (compact ? 8 : 14);
        GUI.Label(new Rect(preview.x + 14, heroTop, preview.width - 28, compact ? 29 : 36), draft, heroName);
        GUIStyle heroLevel = new GUIStyle(settingLabel) { fontSize = compact ? 12 : 15, alignment = TextAnchor.MiddleCenter, normal = { textColor = Yellow } };
        GUI.Label(new Rect(preview.x + 14, heroTop + (compact ? 27 : 38), preview.width - 28, compact ? 22 : 28), L10n.T("lobby.level") + " 01", heroLevel);
        GUIStyle note = new GUIStyle(modeBody) { fontSize = compact ? 10 : 13, alignment = TextAnchor.LowerCenter, wordWrap = true, normal = { textColor = new Color(.66f, .8f, .96f) } };
        GUI.Label(new Rect(preview.x + 18, preview.yMax - (compact ? 82 : 103), preview.width - 36, compact ? 70 : 88), L10n.T("profile.local_save"), note);

        float pane = compact ? 16 : 24, paneLeft = editor.x + pane; float y = editor.y + (compact ? 13 : 20);
        GUI.Label(new Rect(paneLeft, y, editor.width - pane * 2, compact ? 22 : 28), L10n.T("profile.player_name"), settingLabel);
        GUIStyle hint = new GUIStyle(itemStatus) { fontSize = compact ? 10 : 12, alignment = TextAnchor.MiddleRight, normal = { textColor = new Color(.6f, .76f, .92f) } };
        GUI.Label(new Rect(paneLeft, y, editor.width - pane * 2, compact ? 22 : 28), L10n.T("profile.name_hint"), hint);
        y += compact ? 27 : 35; float fieldH = compact ? 46 : 58;
        GUIStyle field = new GUIStyle(GUI.skin.textField) { fontSize = compact ? 18 : 23, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft,
            padding = new RectOffset(compact ? 15 : 20,compact ? 54 : 64,5,5), border = new RectOffset(20,20,20,20), clipping = TextClipping.Clip };
        field.normal.background = ghostNormal; field.hover.background = ghostHover; field.focused.background = secondaryNormal; field.active.background = secondaryActive;
        field.normal.textColor = field.hover.textColor = field.active.textColor = field.focused.textColor = Color.white;
        Rect fieldRect = new Rect(paneLeft, y, editor.width - pane * 2, fieldH);
        // The field enforces the length limit. Carriage returns and line feeds are then stripped,
        // so a pasted multi-line value becomes one line. A null draft is treated as empty.
        profileNameDraft = GUI.TextField(fieldRect, profileNameDraft ?? string.Empty, LocalPlayerProfile.MaximumNameLength, field).Replace("\r", string.Empty).Replace("\n", string.Empty);
        GUIStyle check = new GUIStyle(settingLabel) { fontSize = compact ? 11 : 13, alignment = TextAnchor.MiddleRight, normal = { textColor = Cyan } };
        GUI.Label(new Rect(fieldRect.xMax - (compact ? 54 : 64), fieldRect.y, compact ? 42 : 50, fieldH), (profileNameDraft ?? string.Empty).Length + "/" + LocalPlayerProfile.MaximumNameLength, check);
        y = fieldRect.yMax + (compact ? 21 : 34);
        GUI.Label(new Rect(paneLeft, y, editor.width - pane * 2, compact ? 23 : 29), L10n.T("profile.choose_avatar"), settingLabel);
        float gridTop = y + (compact ? 28 : 37), bottom = editor.yMax - (compact ? 12 : 20), cardGap = compact ? 8 : 12;
        // The avatar grid is sized for three columns and two rows filling the space left in the
        // editor pane.
        float cardW = (editor.width - pane * 2 - cardGap * 2) / 3, cardH = (bottom - gridTop - cardGap) * .5f;
        for (int i = 0; i < LocalPlayerProfile.AvatarCount; i++)
            DrawProfileAvatarChoice(new Rect(editor.x + pane + (i % 3) * (cardW + cardGap), gridTop + (i / 3) * (cardH + cardGap), cardW, cardH), i, compact);

        float footerH = compact ? 43 : 54, buttonTop = top + height - footerH - (compact ? 7 : 11);
        float cancelWidth = Mathf.Min(compact ? 190 : 235, (width - pad * 2 - gap) * .36f), saveWidth = Mathf.Min(compact ? 245 : 310, (width - pad * 2 - gap) * .44f);
        if (GUI.Button(new Rect(left + pad, buttonTop, cancelWidth, footerH), "‹   " + L10n.T("profile.cancel"), ghostButton)) { CloseProfile(false); return; }
        if (GUI.Button(new Rect(left + width - pad - saveWidth, buttonTop, saveWidth, footerH), L10n.T("profile.save"), playButton)) { CloseProfile(true); return; }
        GUI.color = Color.white;
    }
    /// <summary>
    /// A full-size invisible button with an accent bar, a tinted icon badge and a label drawn on
    /// top. The label is at least 17pt and otherwise 9pt smaller than the secondary button font.
    /// </summary>
    bool DrawLobbySideButton(Rect rect, string icon, string label, Color accent) {
        bool pressed = GUI.Button(rect, GUIContent.none, languageCard);
        GUI.color = accent; GUI.DrawTexture(new Rect(rect.x + 3, rect.y + 9, 5, rect.height - 18), Texture2D.whiteTexture);
        float size = rect.height - 16;
        Rect badge = new Rect(rect.x + 12, rect.y + 8, size, size);
        GUI.color = new Color(accent.r, accent.g, accent.b, .22f); GUI.Box(badge, GUIContent.none, surfaceStyle);
        GUIStyle iconStyle = new GUIStyle(valueLabel) { fontSize = Mathf.Clamp(Mathf.RoundToInt(rect.height * .36f), 18, 29), alignment = TextAnchor.MiddleCenter, normal = { textColor = accent } };
        GUI.Label(badge, icon, iconStyle);
        GUIStyle text = new GUIStyle(GUI.skin.label) { normal = { textColor = Color.white }, fontStyle = FontStyle.Bold,
            fontSize = Mathf.Max(17, secondaryButton.fontSize - 9), alignment = TextAnchor.MiddleLeft, padding = new RectOffset(0,0,0,0) };
        GUI.color = Color.white;
        GUI.Label(new Rect(badge.xMax + 10, rect.y, rect.xMax - badge.xMax - 18, rect.height), label, text);
        return pressed;
    }
    void DrawCharacters() { DrawCharacterPage(false); }
    void DrawCharacterShop() { DrawCurrencyShop(); }
    void PrepareCharacterStyles(bool compact) {
        // Rebuilds only when the screen size changes or the styles were never built. compact is
        // read only at rebuild time. The styles are copies of the Styles() results, so Styles must
        // have run earlier in the same OnGUI.
        if (characterStyleWidth == Screen.width && characterStyleHeight == Screen.height && characterPageTitle != null) return;
        characterStyleWidth = Screen.width; characterStyleHeight = Screen.height;
        characterPageTitle = new GUIStyle(panelTitle) { fontSize = compact ? 24 : 31, wordWrap = true, alignment = TextAnchor.MiddleLeft, padding = new RectOffset(0,0,0,0) };
        characterPageBody = new GUIStyle(modeBody) { fontSize = compact ? 13 : 16, wordWrap = true, alignment = TextAnchor.MiddleLeft, padding = new RectOffset(0,0,0,0) };
        characterNameStyle = new GUIStyle(itemTitle) { fontSize = compact ? 18 : 24, wordWrap = true,
            alignment = TextAnchor.MiddleCenter, padding = new RectOffset(0,0,0,0) };
        characterDescriptionStyle = new GUIStyle(itemBody) { fontSize = compact ? 13 : 15, wordWrap = true,
            padding = new RectOffset(0,0,0,0) };
        characterMetaStyle = new GUIStyle(itemStatus) { fontSize = compact ? 12 : 14, wordWrap = true, padding = new RectOffset(0,0,0,0) };
        characterFeedbackStyle = new GUIStyle(characterPageBody) { fontSize = compact ? 13 : 15, alignment = TextAnchor.MiddleLeft };
        characterWalletStyle = new GUIStyle(walletValue) { fontSize = compact ? 20 : 25, alignment = TextAnchor.MiddleRight,
            padding = new RectOffset(0,0,0,0) };
        // Every text style is made white so that GUI.color alone decides the tint at each call.
        foreach (var style in new[] {
            characterPageTitle, characterPageBody, characterNameStyle, characterDescriptionStyle,
            characterMetaStyle, characterFeedbackStyle, characterWalletStyle }) style.normal.textColor = Color.white;
        characterActionStyle = new GUIStyle(playButton) { fontSize = compact ? 16 : 20, wordWrap = true, padding = new RectOffset(10,10,4,4) };
        characterGhostStyle = new GUIStyle(ghostButton) { fontSize = compact ? 15 : 18, wordWrap = true, padding = new RectOffset(10,10,4,4) };
    }
    /// <summary>
    /// Draws the character roster, or with shop set a variant that adds a notice strip. Changing
    /// between the two variants resets the feedback line and the scroll. The grid gets whatever
    /// height remains between the header and the buttons, with a floor of 80.
    /// </summary>
    void DrawCharacterPage(bool shop) {
        int page = shop ? 1 : 0;
        if (characterLastPage != page) {
            characterLastPage = page; characterFeedbackKey = characterFeedbackId = null;
            characterGridScroll = Vector2.zero;
        }
        Rect safe = GameInput.GuiSafeArea; bool compact = safe.height < 560f;
        PrepareCharacterStyles(compact);
        Color previousColor = GUI.color;
        float outer = compact ? 12 : 18;
        // The panel stays between 280 and 1240 wide and between 280 and 760 tall.
        float width = Mathf.Min(1240, Mathf.Max(280, safe.width - outer * 2));
        float height = Mathf.Min(760, Mathf.Max(280, safe.height - outer * 2));
        Rect panel = new Rect(safe.center.x - width * .5f, safe.center.y - height * .5f, width, height);
        float pad = compact ? 16 : 28;
        GUI.color = new Color(.002f,.004f,.025f,.78f); GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height), Texture2D.whiteTexture);
        GUI.color = new Color(0,0,.02f,.50f); GUI.Box(new Rect(panel.x + 7, panel.y + 8, width, height), GUIContent.none, panelStyle);
        GUI.color = Color.white; GUI.Box(panel, GUIContent.none, panelStyle); AccentBars(panel, compact);

        float headerTop = panel.y + (compact ? 20 : 26);
        float titleHeight = compact ? 34 : 43;
        float walletWidth = Mathf.Clamp(width * .17f, compact ? 120 : 150, 190);
        Rect wallet = new Rect(panel.xMax - pad - walletWidth, headerTop - 2, walletWidth, compact ? 57 : 69);
        float titleWidth = Mathf.Max(110, wallet.x - panel.x - pad - 16);
        GUI.color = Color.white;
        DrawFittedCharacterLabel(new Rect(panel.x + pad, headerTop, titleWidth, titleHeight),
            CharacterText.T(shop ? "shop.title" : "characters.title"), characterPageTitle, compact ? 18 : 23);
        GUI.color = new Color(.73f,.84f,.96f,1);
        DrawFittedCharacterLabel(new Rect(panel.x + pad, headerTop + titleHeight + 2, titleWidth, compact ? 29 : 33),
            CharacterText.T(shop ? "shop.subtitle" : "characters.subtitle"), characterPageBody, 12);
        DrawCharacterWallet(wallet, compact);

        float gridTop = panel.y + (compact ? 114 : 136);
        Rect feedback = new Rect(panel.x + pad, gridTop - (compact ? 29 : 31), width - pad * 2, compact ? 25 : 27);
        DrawCharacterFeedback(feedback);
        float buttonsH = compact ? 44 : 52;
        float bottom = panel.yMax - pad - buttonsH;
        float noticeH = shop ? (compact ? 40 : 44) : 0;
        float noticeGap = shop ? 8 : 0;
        // 12 px separate the grid from the notice or buttons; the notice height and its gap are
        // zero on the roster page.
        float available = bottom - 12 - noticeH - noticeGap - gridTop;
        Rect grid = new Rect(panel.x + pad, gridTop, width - pad * 2, Mathf.Max(80, available));
        DrawCharacterGrid(grid, shop, compact);
        if (shop) {
            Rect notice = new Rect(panel.x + pad, bottom - noticeH - 8, width - pad * 2, noticeH);
            GUI.color = new Color(.66f,.79f,.94f,1);
            DrawFittedCharacterLabel(notice, CharacterText.T("shop.demo_notice"), characterPageBody, 12);
        }
        float backWidth = Mathf.Min(compact ? 150 : 200, (width - pad * 2) * .38f);
        GUI.color = Color.white;
        if (GUI.Button(new Rect(panel.x + pad, bottom, backWidth, buttonsH),
            "‹  " + CharacterText.T("common.back"), characterGhostStyle)) {
            lobbyPage = LobbyPage.Home;
            // Forgetting the page makes the next visit reset the feedback and scroll, even if it
            // is the same page.
            characterLastPage = -1;
        }
        if (!shop) {
            float rewardsWidth = Mathf.Min(compact ? 200 : 280, width - pad * 2 - backWidth - 12);
            if (GUI.Button(new Rect(panel.xMax - pad - rewardsWidth, bottom, rewardsWidth, buttonsH),
                SpinText.T("go") + "  ›", characterGhostStyle)) {
                lobbyPage = LobbyPage.Spins;
            }
        }
        GUI.color = previousColor;
    }
    /// <summary>
    /// The label style is shared with the character cards, so its alignment is set to the right
    /// only for this label and then put back.
    /// </summary>
    void DrawCharacterWallet(Rect rect, bool compact) {
        GUI.color = Color.white; GUI.Box(rect, GUIContent.none, surfaceStyle);
        GUI.color = Yellow; GUI.DrawTexture(new Rect(rect.x + 3, rect.y + 9, 3, rect.height - 18), Texture2D.whiteTexture);
        TextAnchor previousAnchor = characterMetaStyle.alignment;
        characterMetaStyle.alignment = TextAnchor.MiddleRight;
        DrawFittedCharacterLabel(new Rect(rect.x + 13, rect.y + 5, rect.width - 26, 19), CharacterText.T("common.coins"), characterMetaStyle, 11);
        GUI.color = Color.white;
        GUI.Label(new Rect(rect.x + 13, rect.y + (compact ? 23 : 25), rect.width - 26, rect.height - 27),
            LocalCharacterInventory.Coins.ToString("N0", CultureInfo.CurrentCulture), characterWalletStyle);
        characterMetaStyle.alignment = previousAnchor;
    }
    /// <summary>
    /// With no feedback key it shows "selected · name" in light blue. Otherwise it shows the
    /// message for the key followed by the character name, in pink for errors and green otherwise.
    /// The id falls back to the selected character.
    /// </summary>
    void DrawCharacterFeedback(Rect rect) {
        CharacterDefinition selected = CharacterCatalog.Get(characterFeedbackId ?? LocalCharacterInventory.SelectedId);
        string message;
        if (string.IsNullOrEmpty(characterFeedbackKey)) {
            message = CharacterText.T("characters.selected") + "  ·  " + (selected != null ? selected.Name : string.Empty);
            GUI.color = new Color(.76f,.89f,1f,1);
        } else {
            message = CharacterText.T(characterFeedbackKey);
            if (selected != null) message += "  ·  " + selected.Name;
            GUI.color = characterFeedbackError ? new Color(1,.52f,.68f) : new Color(.42f,1,.77f);
        }
        DrawFittedCharacterLabel(rect, message, characterFeedbackStyle, 12);
        GUI.color = Color.white;
    }

    /// <summary>
    /// Three columns from 1000 px wide, two from 620, otherwise one. A single row fills the grid
    /// height; several rows get at least 230 px each. An 18 px scrollbar gutter is reserved only
    /// when the content is taller than the grid plus 0.5. Example: 5 characters in 2 columns make 3
    /// rows; a 500 px grid with 20 px spacing gives (500 - 40) / 3 ≈ 153, raised to 230, and 730 px
    /// of content, so it scrolls.
    /// </summary>
    void DrawCharacterGrid(Rect grid, bool shop, bool compact) {
        var catalog = CharacterCatalog.All;
        int columns = grid.width >= 1000 ? 3 : grid.width >= 620 ? 2 : 1;
        int rows = Mathf.Max(1, Mathf.CeilToInt(catalog.Count / (float)columns));
        float spacing = compact ? 12 : 20;
        float cardHeight = rows == 1 ? grid.height : Mathf.Max(230, (grid.height - spacing * (rows - 1)) / rows);
        float contentHeight = cardHeight * rows + spacing * (rows - 1);
        bool needsScrollbar = contentHeight > grid.height + .5f;
        float contentWidth = grid.width - (needsScrollbar ? 18 : 0);
        float cardWidth = (contentWidth - spacing * (columns - 1)) / columns;
        characterGridScroll = GUI.BeginScrollView(grid, characterGridScroll,
            new Rect(0, 0, contentWidth, contentHeight));
        for (int index = 0; index < catalog.Count; index++) {
            Rect card = new Rect((index % columns) * (cardWidth + spacing),
                (index / columns) * (cardHeight + spacing), cardWidth, cardHeight);
            // Cards switch to the side-by-side layout on compact screens or when shorter than 340
            // px.
            DrawCharacterDefinition(card, catalog[index], shop, compact || cardHeight < 340);
        }
        GUI.EndScrollView();
    }
    /// <summary>
    /// A card shows as equipped only when the character is owned. The rarity colour comes from the
    /// character's spin-catalog skin entry, or cyan if there is none. The side-by-side layout is
    /// computed top-down; the stacked one bottom-up from the action button, so text never overlaps
    /// it. The name and description alignments are changed for this card and restored afterwards,
    /// because those styles are shared by every card.
    /// </summary>
    void DrawCharacterDefinition(Rect card, CharacterDefinition definition, bool shop, bool horizontal) {
        bool owned = LocalCharacterInventory.Owns(definition.Id);
        bool selected = owned && LocalCharacterInventory.SelectedId == definition.Id;
        SpinReward cosmetic = SpinCatalog.Skin(definition.Id); Color rarityColor = cosmetic != null ? SpinCatalog.Color(cosmetic.rarity) : Cyan;
        float pad = horizontal ? 12 : 18, actionHeight = horizontal ? 44 : 52;
        GUI.color = Color.white; GUI.Box(card, GUIContent.none, selected ? languageSelected : surfaceStyle);
        GUI.color = selected ? Yellow : rarityColor;
        GUI.DrawTexture(new Rect(card.x + pad, card.y + 5, card.width - pad * 2, selected ? 4 : 3), Texture2D.whiteTexture);
        string status = CharacterText.T(selected ? "characters.equipped" : owned ? "characters.owned" : "characters.locked");
        DrawFittedCharacterLabel(new Rect(card.x + pad, card.y + 11, card.width - pad * 2, 24), status, characterMetaStyle, 11);

        Rect action = new Rect(card.x + pad, card.yMax - pad - actionHeight, card.width - pad * 2, actionHeight);
        Rect portrait, name, description, meta;
        TextAnchor previousNameAlignment = characterNameStyle.alignment;
        TextAnchor previousDescriptionAlignment = characterDescriptionStyle.alignment;
        if (horizontal) {
            float imageWidth = Mathf.Min(150, (card.width - pad * 2) * .38f);
            float top = card.y + 39;
            portrait = new Rect(card.x + pad, top, imageWidth, Mathf.Max(45, action.y - top - 8));
            float textLeft = portrait.xMax + 12, textWidth = Mathf.Max(40, card.xMax - pad - textLeft);
            float nameHeight = card.height < 220 ? 37 : 44;
            name = new Rect(textLeft, top, textWidth, nameHeight);
            meta = new Rect(textLeft, action.y - 30, textWidth, 25);
            description = new Rect(textLeft, name.yMax + 3, textWidth, Mathf.Max(16, meta.y - name.yMax - 7));
            characterNameStyle.alignment = TextAnchor.MiddleLeft;
            characterDescriptionStyle.alignment = TextAnchor.UpperLeft;
        } else {
            meta = new Rect(card.x + pad, action.y - 32, card.width - pad * 2, 25);
            description = new Rect(card.x + pad + 6, meta.y - (shop ? 42 : 54), card.width - pad * 2 - 12, shop ? 36 : 46);
            name = new Rect(card.x + pad, description.y - (shop ? 32 : 43), card.width - pad * 2, shop ? 30 : 38);
            portrait = new Rect(card.x + pad + 4, card.y + 40, card.width - pad * 2 - 8, Mathf.Max(50, name.y - card.y - 47));
            characterNameStyle.alignment = TextAnchor.MiddleCenter;
            characterDescriptionStyle.alignment = TextAnchor.MiddleCenter;
        }
        DrawCharacterPortrait(portrait, definition, rarityColor);
        GUI.color = Color.white;
        DrawFittedCharacterLabel(name, definition.Name, characterNameStyle, horizontal ? 14 : 18);
        GUI.color = new Color(.73f,.84f,.96f,1);
        DrawFittedCharacterLabel(description, definition.Description, characterDescriptionStyle, 11);
        GUI.color = owned ? new Color(.68f,.88f,1) : Yellow;
        string availability = cosmetic != null ? SpinText.T(cosmetic.rarity.ToString()) + " · " : "";
        DrawFittedCharacterLabel(meta, availability + (owned ? CharacterText.T("shop.owned") : SpinText.T("go")),
            characterMetaStyle, 11);
        characterNameStyle.alignment = previousNameAlignment;
        characterDescriptionStyle.alignment = previousDescriptionAlignment;

        GUI.color = Color.white;
        // Equipped: a disabled button, with the previous GUI.enabled restored. Owned: Equip, which
        // rebuilds the stage and shows success when TryEquip succeeds, or an error otherwise. Not
        // owned: a button that opens the spin page.
        if (selected) { bool wasEnabled = GUI.enabled; GUI.enabled = false; GUI.Button(action, "✓  " + CharacterText.T("characters.equipped"), characterGhostStyle); GUI.enabled = wasEnabled; }
        else if (owned) { if (GUI.Button(action, CharacterText.T("characters.equip"), characterActionStyle)) {
                if (LocalCharacterInventory.TryEquip(definition.Id)) { RefreshSelectedLobbyCharacter(); SetCharacterFeedback("characters.selected", definition.Id, false); }
                else { SetCharacterFeedback("shop.unknown_character", definition.Id, true); } } }
        else if (GUI.Button(action, SpinText.T("go") + "  ›", characterGhostStyle))
            lobbyPage = LobbyPage.Spins;
    }
    /// <summary>
    /// A missing portrait falls back to the character name drawn in the frame.
    /// </summary>
    void DrawCharacterPortrait(Rect rect, CharacterDefinition definition, Color accent) {
        GUI.color = new Color(accent.r, accent.g, accent.b, .11f);
        GUI.Box(rect, GUIContent.none, surfaceStyle);
        Texture2D portrait;
        if (!characterPortraitCache.TryGetValue(definition.PortraitResourcePath, out portrait)) {
            portrait = Resources.Load<Texture2D>(definition.PortraitResourcePath);
            characterPortraitCache[definition.PortraitResourcePath] = portrait;
        }
        GUI.color = Color.white;
        if (portrait) GUI.DrawTexture(new Rect(rect.x + 3, rect.y + 3, rect.width - 6, rect.height - 6), portrait, ScaleMode.ScaleToFit, true);
        else DrawFittedCharacterLabel(rect, definition.Name, characterNameStyle, 12);
    }
    void SetCharacterFeedback(string key, string characterId, bool error) {
        characterFeedbackKey = key; characterFeedbackId = characterId; characterFeedbackError = error;
        // Clearing focus keeps a focused control from grabbing key input after the click.
        GUI.FocusControl(string.Empty);
    }
    /// <summary>
    /// Lowers the font one point at a time until CalcHeight fits the rect height or the minimum is
    /// reached, draws, then restores the original size. The shared style is therefore changed only
    /// during the call. Example: a 24pt name too tall for its box is tried at 23, 22, and so on,
    /// stopping at 18. The width floor of 1 keeps CalcHeight from getting a zero width. A size of
    /// 0, meaning the font default, skips the loop.
    /// </summary>
    static void DrawFittedCharacterLabel(Rect rect, string text, GUIStyle style, int minimumFont) {
        int originalSize = style.fontSize;
        GUIContent content = new GUIContent(text);
        while (style.fontSize > minimumFont && style.CalcHeight(content, Mathf.Max(1, rect.width)) > rect.height)
            style.fontSize--;
        GUI.Label(rect, content, style);
        style.fontSize = originalSize;
    }
    /// <summary>
    /// Runs once. It clones the current skin, so the thin scrollbar changes do not touch GUI.skin.
    /// The scrollbar is 12 px wide with no track, a grey thumb that turns white on hover, and
    /// zero-height arrow buttons. It also draws a 96-pixel white disc whose alpha falls off over
    /// its outer pixel (48 - distance).
    /// </summary>
    void PreparePremium() {
        if (premiumDisc) return;
        premiumScrollSkin = Instantiate(GUI.skin); premiumScrollSkin.hideFlags = HideFlags.DontSave;
        premiumScrollSkin.verticalScrollbar = new GUIStyle(GUI.skin.verticalScrollbar) { fixedWidth = 12, normal = { background = null }, hover = { background = null }, active = { background = null } };
        premiumScrollSkin.verticalScrollbarThumb = new GUIStyle(GUI.skin.verticalScrollbarThumb) { normal = { background = Texture2D.grayTexture }, hover = { background = Texture2D.whiteTexture }, active = { background = Texture2D.whiteTexture }, border = new RectOffset(), margin = new RectOffset(3,3,0,0) };
        premiumScrollSkin.verticalScrollbarUpButton = new GUIStyle { fixedHeight = 0 }; premiumScrollSkin.verticalScrollbarDownButton = new GUIStyle { fixedHeight = 0 };

        premiumDisc = new Texture2D(96,96,TextureFormat.RGBA32,false) { hideFlags=HideFlags.DontSave, filterMode=FilterMode.Bilinear };
        Color[] pixels=new Color[96*96];
        for(int y=0;y<96;y++) for(int x=0;x<96;x++) { float d=Vector2.Distance(new Vector2(x+.5f,y+.5f), new Vector2(48,48)); pixels[y*96+x]=new Color(1,1,1,Mathf.Clamp01(48-d)); }
        premiumDisc.SetPixels(pixels); premiumDisc.Apply(false,true);
    }
    void PremiumText(Rect rect,string value,float size,Color color,bool bold=false,TextAnchor align=TextAnchor.MiddleLeft) {
        // The requested size is rounded with a floor of 10; fitting may shrink it by up to 3 more
        // points, still not below 10. Example: 15.6 rounds to 16 and may shrink to 13.
        int rounded=Mathf.Max(10,Mathf.RoundToInt(size)), key=rounded*100+(int)align*2+(bold?1:0);
        GUIStyle style;
        if(!premiumLabels.TryGetValue(key,out style)) {
            style=new GUIStyle(GUI.skin.label){ fontSize=rounded,fontStyle=bold?FontStyle.Bold:FontStyle.Normal,alignment=align,wordWrap=true,clipping=TextClipping.Clip,
                padding=new RectOffset(),margin=new RectOffset(),normal={textColor=Color.white}};
            premiumLabels.Add(key,style);
        }
        Color old=GUI.color; GUI.color=color; DrawFittedCharacterLabel(rect,value,style,Mathf.Max(10,rounded-3)); GUI.color=old;
    }
    /// <summary>
    /// Draws rounded rectangles with the DrawTexture overload that takes a colour and a corner
    /// radius, instead of using a style. The radius is 14, or 35% of the height on short rects.
    /// With border set, a border-coloured rect is drawn first, then the fill inset by 1 px with the
    /// radius reduced by 1.
    /// </summary>
    void PremiumSurface(Rect rect, Color fill, bool border = false) {
        PreparePremium(); Color oldColor=GUI.color; GUI.color=Color.white;
        float radius = Mathf.Min(14f, rect.height * .35f);
        if (border) { GUI.DrawTexture(rect, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color(.19f,.24f,.34f), 0, radius); rect = new Rect(rect.x+1,rect.y+1,rect.width-2,rect.height-2); }
        GUI.DrawTexture(rect, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, fill, 0, Mathf.Max(0,radius-(border?1:0)));
        GUI.color=oldColor;
    }
    /// <summary>
    /// The disc is tinted through GUI.color, which is restored afterwards.
    /// </summary>
    void PremiumDisc(Rect rect,Color color) { PreparePremium(); Color old=GUI.color; GUI.color=color; GUI.DrawTexture(rect,premiumDisc); GUI.color=old; }
    /// <summary>
    /// Swaps in the thin-scrollbar skin just for BeginScrollView and restores it before returning.
    /// There is no horizontal bar or background, and the view must be closed with EndPremiumScroll.
    /// </summary>
    Vector2 PremiumScroll(Rect viewport,Vector2 scroll,Rect content) {
        GUISkin old=GUI.skin; GUI.skin=premiumScrollSkin; var result=GUI.BeginScrollView(viewport,scroll,content,false,false,GUIStyle.none,premiumScrollSkin.verticalScrollbar); GUI.skin=old; return result;
    }
    void EndPremiumScroll(Rect viewport,Vector2 scroll,float contentHeight) {
        GUI.EndScrollView();
    }
    bool PremiumButton(Rect rect,string label,bool primary=false,bool available=true) {
        // GUIStyle.none has no hover state, so the hover tint is computed by hand from the mouse
        // position. The button is disabled when GUI.enabled is already off or available is false.
        bool oldEnabled=GUI.enabled, enabled=oldEnabled&&available; bool hover=enabled&&rect.Contains(Event.current.mousePosition);
        var fill=primary?new Color(.55f,.30f,.96f):new Color(.12f,.15f,.24f); if(!enabled) fill=new Color(.105f,.125f,.18f); else if(hover) fill=Color.Lerp(fill,Color.white,.12f);
        // A 20% black copy shifted down 3 px acts as the shadow. Secondary buttons get a 1 px
        // border and primary ones do not.
        PremiumSurface(new Rect(rect.x,rect.y+3,rect.width,rect.height),new Color(0,0,0,.20f));
        PremiumSurface(rect,fill,!primary); GUI.enabled=enabled; bool result=GUI.Button(rect,GUIContent.none,GUIStyle.none); GUI.enabled=oldEnabled;
        // The label is 34% of the button height, clamped to 13–23. Example: a 54 px button gives
        // 18.36, which rounds to 18.
        PremiumText(new Rect(rect.x+10,rect.y+3,rect.width-20,rect.height-6),label,Mathf.Clamp(rect.height*.34f,13,23),enabled?MenuWhite:MenuMuted,true,TextAnchor.MiddleCenter);
        GUI.enabled=oldEnabled; return result;
    }
    void PremiumWallet(Rect rect,float u) {
        PremiumSurface(rect,new Color(.12f,.13f,.19f),true);
        float coinSize=Mathf.Min(30f*u,rect.height-16*u); DrawMenuCoin(new Rect(rect.x+12*u,rect.center.y-coinSize/2,coinSize,coinSize));
        // Wider than 250 units, the label and amount sit side by side with the amount
        // right-aligned in the right half; otherwise the amount goes under the label.
        bool horizontal=rect.width>250*u;
        PremiumText(new Rect(rect.x+52*u,rect.y+6*u,rect.width-64*u,horizontal?rect.height-12*u:18*u),CharacterText.T("common.coins"),11*u,MenuMuted,true,TextAnchor.MiddleLeft);
        PremiumText(new Rect(horizontal?rect.center.x:rect.x+52*u,horizontal?rect.y:rect.y+24*u,horizontal?rect.width/2-14*u:rect.width-64*u,horizontal?rect.height:28*u),LocalCharacterInventory.Coins.ToString("N0"),23*u,MenuWhite,true,horizontal?TextAnchor.MiddleRight:TextAnchor.MiddleLeft);
    }
    /// <summary>
    /// Stacked discs: a dark copy 3 px lower as the shadow, the gold rim, a darker ring at 76%, and
    /// a bright face at 66%, topped with a "T".
    /// </summary>
    void DrawMenuCoin(Rect r) {
        PremiumDisc(new Rect(r.x,r.y+3,r.width,r.height),new Color(.51f,.27f,.045f));
        PremiumDisc(r,new Color(1f,.73f,.19f)); PremiumDisc(new Rect(r.x+r.width*.12f,r.y+r.height*.12f,r.width*.76f,r.height*.76f),new Color(.88f,.49f,.075f));
        PremiumDisc(new Rect(r.x+r.width*.17f,r.y+r.height*.17f,r.width*.66f,r.height*.66f),new Color(1f,.78f,.28f));
        PremiumText(r,"T",r.height*.5f,new Color(.62f,.33f,.035f),true,TextAnchor.MiddleCenter);
    }
    /// <summary>
    /// Item 2 is a purple "×2" card. Items 0 and 1 are stacks of coins: item 0 has two stacks of
    /// three and item 1 three stacks of five, with the middle stack raised and one loose coin in
    /// front. A ✦ sits in the upper right of each.
    /// </summary>
    void DrawStoreArt(Rect r,int item) {
        Color accent=item==2?new Color(.64f,.44f,1):new Color(1,.73f,.22f); float s=Mathf.Min(r.width,r.height), cx=r.center.x, cy=r.center.y;
        PremiumDisc(new Rect(cx-s*.55f,cy-s*.5f,s*1.1f,s),new Color(accent.r,accent.g,accent.b,.055f));
        PremiumDisc(new Rect(cx-s*.4f,cy-s*.4f,s*.8f,s*.8f),new Color(accent.r,accent.g,accent.b,.07f));
        if(item==2) { Rect card=new Rect(cx-s*.26f,cy-s*.30f,s*.52f,s*.6f); PremiumSurface(new Rect(card.x,card.y+5,card.width,card.height),new Color(.22f,.13f,.45f)); PremiumSurface(card,new Color(.58f,.35f,.93f)); PremiumText(card,"×2",s*.28f,Color.white,true,TextAnchor.MiddleCenter); }
        else { int pieces=item==0?2:3; for(int p=0;p<pieces;p++) { float x=cx+(p-(pieces-1)*.5f)*s*.28f, y=cy+s*.1f-(p==1?s*.1f:0); for(int k=0;k<(item==0?3:5);k++) DrawMenuCoin(new Rect(x-s*.22f,y-k*s*.08f,s*.44f,s*.22f)); } DrawMenuCoin(new Rect(cx+s*.11f,cy+s*.02f,s*.34f,s*.34f)); }
        PremiumText(new Rect(cx+s*.30f,cy-s*.43f,s*.16f,s*.16f),"✦",s*.15f,accent,true,TextAnchor.MiddleCenter);
    }
    void PremiumNavigation(Rect r,int index) {
        // titles, symbols and accents are parallel arrays for indexes 0–4: shop, pass, characters,
        // spins, settings. Only index 4 opens an overlay (settings); the others change lobbyPage.
        string[] titles={L10n.T("menu.shop"),L10n.T("menu.pass"),CharacterText.T("characters.tab"),SpinText.T("title"),L10n.T("menu.settings")};
        string[] symbols={"$","★","◆","◉","≡"}; Color[] accents={Yellow,Pink,Cyan,new Color(.73f,.6f,1),new Color(.73f,.6f,1)};
        // Hover is worked out by hand because the button itself uses GUIStyle.none.
        bool hover=GUI.enabled&&r.Contains(Event.current.mousePosition);
        PremiumSurface(r,hover?new Color(.16f,.19f,.29f):MenuCard,true);
        bool clicked=GUI.Button(r,GUIContent.none,GUIStyle.none);
        float icon=r.height*.62f;
        PremiumSurface(new Rect(r.x+10,r.center.y-icon/2,icon,icon),new Color(accents[index].r*.17f,accents[index].g*.17f,accents[index].b*.17f));
        PremiumText(new Rect(r.x+10,r.center.y-icon/2,icon,icon),symbols[index],icon*.56f,accents[index],true,TextAnchor.MiddleCenter);
        PremiumText(new Rect(r.x+icon+20,r.y+4,r.width-icon-30,r.height-8),titles[index],Mathf.Clamp(r.height*.28f,12,19),MenuWhite,true,TextAnchor.MiddleLeft);
        if(clicked) { if(index==0) lobbyPage=LobbyPage.Shop; else if(index==1) lobbyPage=LobbyPage.Pass; else if(index==2) lobbyPage=LobbyPage.Characters; else if(index==3) lobbyPage=LobbyPage.Spins; else settings=true; }
    }
    /// <summary>
    /// Draws a faint elliptical floor shadow near the bottom, then the stage render scaled to fit.
    /// </summary>
    void PremiumPortrait(Rect r) {
        RefreshLobbyRenderTexture();
        PremiumDisc(new Rect(r.center.x-r.width*.38f,r.yMax-r.height*.19f,r.width*.76f,r.height*.10f),new Color(.40f,.27f,.72f,.25f));
        if(lobbyRender) { GUI.color=Color.white; GUI.DrawTexture(r,lobbyRender,ScaleMode.ScaleToFit,true); }
    }
    /// <summary>
    /// The home lobby. The scale is the smaller of the width and height ratios to 1280 × 720,
    /// clamped to 0.75–1.6. The narrow phone layout applies only when the scale is at its 0.75
    /// floor and the panel is under 540 px, which means GameInput.GuiSafeArea is narrower than 570
    /// px. Wider screens get a left navigation column, a centred portrait and a right play column.
    /// </summary>
    void DrawPremiumLobby(float t) {
        PreparePremium(); Rect safe=GameInput.GuiSafeArea;
        float scale=Mathf.Clamp(Mathf.Min(safe.width/1280f,safe.height/720f),.75f,1.6f), pad=20*scale, gap=12*scale;
        Rect panel=new Rect(safe.x+pad,safe.y+pad,safe.width-pad*2,safe.height-pad*2);
        bool compactPhone=panel.width<720*scale;
        // The background artwork deliberately remains visible; only the ink card carries legible controls.
        GUI.color=new Color(.02f,.028f,.065f,.35f); GUI.DrawTexture(safe,Texture2D.whiteTexture);
        GUI.color=Color.white;

        // On the phone layout the profile bar takes the full width and the wallets move to a row
        // below it.
        float topH=58*scale, profileW=compactPhone?panel.width:Mathf.Min(350*scale,panel.width*.34f);
        Rect profile=new Rect(panel.x,panel.y,profileW,topH);
        PremiumSurface(profile,MenuInk,true);
        if(GUI.Button(profile,GUIContent.none,GUIStyle.none)) OpenProfile();
        PremiumSurface(new Rect(profile.x+10*scale,profile.y+9*scale,40*scale,40*scale),new Color(.28f,.19f,.47f),false);
        PremiumText(new Rect(profile.x+10*scale,profile.y+9*scale,40*scale,40*scale),"TR",17*scale,MenuWhite,true,TextAnchor.MiddleCenter);
        PremiumText(new Rect(profile.x+62*scale,profile.y+8*scale,profile.width-78*scale,25*scale),LocalPlayerProfile.DisplayName,17*scale,MenuWhite,true,TextAnchor.MiddleLeft);
        PremiumText(new Rect(profile.x+62*scale,profile.y+33*scale,profile.width-78*scale,18*scale),L10n.T("lobby.level")+" 01",11*scale,MenuMuted,false,TextAnchor.MiddleLeft);

        // Coins, gems and the language button take three equal slots. Beside the profile they are
        // at most 170 units each and right-aligned.
        float walletTop=compactPhone?profile.yMax+gap:panel.y, walletW=compactPhone?(panel.width-2*gap)/3:Mathf.Min(170*scale,(panel.width-profileW-3*gap)/3);
        float groupLeft=compactPhone?panel.x:panel.xMax-(walletW*3+gap*2);
        for(int i=0;i<2;i++) {
            Rect r=new Rect(groupLeft+i*(walletW+gap),walletTop,walletW,topH);
            PremiumSurface(r,MenuInk,true);
            PremiumText(new Rect(r.x+12*scale,r.y+7*scale,r.width-24*scale,17*scale),L10n.T(i==0?"lobby.coins":"lobby.gems"),10*scale,i==0?Yellow:new Color(.83f,.59f,1f),true,TextAnchor.MiddleLeft);
            PremiumText(new Rect(r.x+12*scale,r.y+26*scale,r.width-24*scale,26*scale),i==0?LocalCharacterInventory.Coins.ToString("N0"):"50",20*scale,MenuWhite,true,TextAnchor.MiddleLeft);
        }
        if(PremiumButton(new Rect(groupLeft+2*(walletW+gap),walletTop,walletW,topH),"LANG · "+LanguageCode(L10n.Selection))) languagePicker=true;

        float portraitTop=walletTop+topH+20*scale, footerH=54*scale;
        Rect play=new Rect(compactPhone?panel.x:panel.xMax-300*scale,panel.yMax-footerH,compactPhone?panel.width:300*scale,footerH);
        if(compactPhone) {
            // A real phone viewport is too narrow for a separate centered preview column between
            // two text rails. Keep the same premium content in an inner scroll area.
            Rect viewport=new Rect(panel.x,portraitTop,panel.width,Mathf.Max(1,play.y-gap-portraitTop));
            // Five navigation tiles, two per row, with the fifth spanning the row, so three rows
            // follow the preview. rowWidth keeps 18 px clear for the scrollbar.
            const int count=5; float rowGap=gap, rowWidth=panel.width-18, cardW=(rowWidth-rowGap)/2, cardH=54*scale;
            float previewH=220*scale, contentH=previewH+3*(cardH+rowGap)+36*scale;
            premiumHomeScroll=PremiumScroll(viewport,premiumHomeScroll,new Rect(0,0,rowWidth,contentH));
            PremiumPortrait(new Rect(rowWidth*.2f,0,rowWidth*.6f,previewH-28*scale));
            PremiumText(new Rect(0,previewH-28*scale,rowWidth,24*scale),CharacterCatalog.Get(LocalCharacterInventory.SelectedId).Name,15*scale,MenuWhite,true,TextAnchor.MiddleCenter);
            for(int i=0;i<count;i++) PremiumNavigation(new Rect((i%2)*(cardW+rowGap),previewH+(i/2)*(cardH+rowGap),i==4?rowWidth:cardW,cardH),i);
            EndPremiumScroll(viewport,premiumHomeScroll,contentH);
        } else {
            // Navigation tiles are at most 60 units tall and shrink so that five rows with their
            // gaps fit under the portrait top.
            float leftW=Mathf.Clamp(panel.width*.20f,185*scale,255*scale), navGap=gap;
            float navH=Mathf.Min(60*scale, (panel.yMax-portraitTop-(4*navGap))/5f);
            for(int i=0;i<5;i++) PremiumNavigation(new Rect(panel.x,portraitTop+i*(navH+navGap),leftW,navH),i);
            float leftContent=portraitTop+5*(navH+navGap)+12*scale;
            // The music title is shown only when its 42-unit line fits above the bottom of the
            // panel.
            if(menuMusic && leftContent+42*scale<panel.yMax) PremiumText(new Rect(panel.x,leftContent,leftW,40*scale),"♪  "+menuMusic.CurrentTitle,12*scale,MenuMuted,false,TextAnchor.MiddleLeft);
            float centerX=panel.x+leftW+24*scale, centerRight=play.x-16*scale;
            Rect centerArea=new Rect(centerX,portraitTop,Mathf.Max(120*scale,centerRight-centerX),panel.yMax-portraitTop-48*scale);
            PremiumPortrait(centerArea);
            PremiumText(new Rect(centerArea.x,centerArea.yMax+8*scale,centerArea.width,28*scale),CharacterCatalog.Get(LocalCharacterInventory.SelectedId).Name,17*scale,MenuWhite,true,TextAnchor.MiddleCenter);
            // A mode card sits above the play button; it and the play button both open mode
            // selection.
            Rect battle=new Rect(play.x,play.y-124*scale,play.width,110*scale);
            PremiumSurface(battle,MenuInk,true);
            if(GUI.Button(battle,GUIContent.none,GUIStyle.none)) modeSelection=true;
            PremiumText(new Rect(battle.x+18*scale,battle.y+14*scale,battle.width-36*scale,22*scale),L10n.T("lobby.selected_mode"),11*scale,MenuMuted,true,TextAnchor.MiddleLeft);
            PremiumText(new Rect(battle.x+18*scale,battle.y+40*scale,battle.width-36*scale,28*scale),L10n.T("mode.bots.title"),21*scale,MenuWhite,true,TextAnchor.MiddleLeft);
            PremiumText(new Rect(battle.x+18*scale,battle.yMax-30*scale,battle.width-36*scale,20*scale),L10n.T("lobby.choose_mode")+"  ›",11*scale,new Color(.73f,.6f,1f),false,TextAnchor.MiddleLeft);
        }
        // The play button is disabled while the fade-out runs.
        if(PremiumButton(play,"▶  "+L10n.T("menu.play"),true,!leaving)) modeSelection=true;
    }
    /// <summary>
    /// Clearing premiumLabels drops the cached label styles along with the destroyed disc and skin.
    /// </summary>
    void DisposePremium() { if(premiumDisc) Destroy(premiumDisc); if(premiumScrollSkin) Destroy(premiumScrollSkin); premiumLabels.Clear(); }
    /// <summary>
    /// Shared frame for the spin and store pages: a dimmed screen, a shadowed ink panel, title,
    /// subtitle and coin wallet, all placed by the MenuPageLayout rects and its unit size.
    /// </summary>
    void DrawMenuPage(MenuPageLayout page,string title,string subtitle) {
        PreparePremium(); float u=page.unit;
        GUI.color=new Color(.002f,.004f,.025f,.78f); GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),Texture2D.whiteTexture); GUI.color=Color.white;
        PremiumSurface(new Rect(page.panel.x+7*u,page.panel.y+8*u,page.panel.width,page.panel.height),new Color(0,0,.02f,.5f));
        PremiumSurface(page.panel,MenuInk,true);
        PremiumText(page.title,title,30*u,MenuWhite,true,TextAnchor.MiddleLeft);
        PremiumText(page.subtitle,subtitle,15*u,MenuMuted,false,TextAnchor.MiddleLeft);
        PremiumWallet(page.wallet,u);
    }
    /// <summary>
    /// The spin page. The wheel goes beside the tab and odds column, or above it on narrow layouts.
    /// It shows the odds list and the latest result, and the spin button starts the animation from
    /// the receipt TrySpin returns. Character styles are prepared first because RewardLabel and the
    /// wheel's symbols use them.
    /// </summary>
    void DrawSpins() {
        Rect safe=GameInput.GuiSafeArea; PrepareCharacterStyles(safe.height<560f);
        var page=new MenuPageLayout(safe); float u=page.unit; Rect c=page.content; bool animating=SpinAnimating;
        DrawMenuPage(page,SpinText.T("title"),SpinText.T("subtitle"));
        float size=page.narrow?Mathf.Min(c.width*.8f,c.height*.42f):Mathf.Min(c.height-28*u,c.width*.42f);
        Rect tabs=page.narrow?new Rect(c.x,c.y,c.width,40*u):new Rect(c.x+size+24*u,c.y,c.width-size-24*u,40*u);
        Rect wheel=page.narrow?new Rect(c.center.x-size/2,tabs.yMax+30*u,size,size):new Rect(c.x,c.y+28*u,size,size);
        Rect col=page.narrow?new Rect(c.x,wheel.yMax+12*u,c.width,c.yMax-wheel.yMax-12*u):new Rect(tabs.x,tabs.yMax+10*u,tabs.width,c.yMax-tabs.yMax-10*u);
        for(int i=0;i<2;i++) {
            SpinWheel w=(SpinWheel)i; float tabW=(tabs.width-10*u)/2;
            // Tabs are locked while the wheel turns. PremiumButton also returns true for the
            // active tab, so the spinWheel != w test keeps a click on it from clearing the error
            // and scroll.
            if(PremiumButton(new Rect(tabs.x+i*(tabW+10*u),tabs.y,tabW,tabs.height),SpinText.T(i==0?"skins":"abilities"),spinWheel==w,!animating)&&spinWheel!=w) { spinWheel=w; spinError=null; spinScroll=Vector2.zero; }
        }
        // canSpin requires a valid catalog and the inventory's own spin check. mine means the last
        // receipt belongs to the wheel on screen.
        bool valid=SpinCatalog.Valid(spinWheel), canSpin=valid&&LocalCharacterInventory.CanSpin(spinWheel);
        bool mine=spinReceipt!=null&&spinReceipt.wheel==spinWheel;
        // A receipt for the other wheel shows this wheel at 0°. During the animation the angle
        // follows a cubic ease-out, 1 - (1 - p)^3, from spinFrom to spinTo; afterwards it rests at
        // spinTo. Example: halfway through the time, 87.5% of the rotation is done.
        float angle=!mine?0:animating?Mathf.Lerp(spinFrom,spinTo,1-Mathf.Pow(1-Mathf.Clamp01((Time.realtimeSinceStartup-spinStarted)/SpinSeconds),3)):spinTo;
        if(valid) {
            DrawPrizeWheel(wheel,angle);
            var rewards=SpinCatalog.Rewards(spinWheel);
            PremiumText(new Rect(col.x,col.y,col.width,22*u),SpinText.T("reset"),12*u,Cyan,true,TextAnchor.MiddleLeft);
            PremiumText(new Rect(col.x,col.y+28*u,col.width,20*u),SpinText.T("chances"),11*u,MenuMuted,true,TextAnchor.MiddleLeft);
            float notice=spinWheel==SpinWheel.Abilities?40*u:0, rowH=52*u, rowGap=6*u;
            Rect list=new Rect(col.x,col.y+54*u,col.width,Mathf.Max(1,col.height-54*u-notice-112*u));
            // 16 units are taken off the row width for the scrollbar only when the rows are taller
            // than the list.
            float listH=rewards.Count*(rowH+rowGap)-rowGap, listW=list.width-(listH>list.height?16*u:0);
            spinScroll=PremiumScroll(list,spinScroll,new Rect(0,0,listW,listH));
            for(int i=0;i<rewards.Count;i++) {
                SpinReward r=rewards[i]; Color accent=SpinCatalog.Color(r.rarity); Rect row=new Rect(0,i*(rowH+rowGap),listW,rowH);
                bool owned=spinWheel==SpinWheel.Skins?LocalCharacterInventory.Owns(r.id):LocalCharacterInventory.OwnsAbility(r.id);
                // Owned rewards add a note: for skins, the duplicate coin hint with that reward's
                // duplicateCoins; for abilities, "reserved".
                string note=SpinText.T(r.rarity.ToString())+(!owned?"":"  ·  "+(spinWheel==SpinWheel.Skins?string.Format(SpinText.T("duplicateHint"),r.duplicateCoins):SpinText.T("reserved")));
                PremiumSurface(row,MenuCard);
                PremiumDisc(new Rect(row.x+14*u,row.center.y-6*u,12*u,12*u),accent);
                PremiumText(new Rect(row.x+38*u,row.y+5*u,row.width-160*u,23*u),r.Name,15*u,MenuWhite,true,TextAnchor.MiddleLeft);
                PremiumText(new Rect(row.x+38*u,row.y+28*u,row.width-160*u,19*u),note,11*u,accent,true,TextAnchor.MiddleLeft);
                // Chance is a fraction, shown as a percent with at most one decimal in the current
                // culture. Example: 0.125 shows as "12.5%" and 0.25 as "25%".
                PremiumText(new Rect(row.xMax-122*u,row.y,108*u,row.height),(SpinCatalog.Chance(spinWheel,i)*100).ToString("0.#",CultureInfo.CurrentCulture)+"%",20*u,MenuWhite,true,TextAnchor.MiddleRight);
            }
            EndPremiumScroll(list,spinScroll,listH);
            if(notice>0) PremiumText(new Rect(col.x,list.yMax+6*u,col.width,notice-6*u),SpinText.T("abilityNotice"),12*u,Yellow,false,TextAnchor.MiddleLeft);
        }
        Rect result=new Rect(col.x,col.yMax-100*u,col.width,100*u);
        // When the receipt is for the other wheel and there is no error, the result box stays
        // empty.
        if(!valid) RewardLabel(result,SpinText.T("error"),characterPageBody,Pink);
        else if(mine||spinReceipt==null||!string.IsNullOrEmpty(spinError)) DrawSpinResult(result);
        PremiumText(page.footnote,SpinText.T("oddsNote"),11*u,MenuMuted,false,TextAnchor.MiddleLeft);
        if(PremiumButton(page.back,"‹  "+CharacterText.T("common.back"))) lobbyPage=LobbyPage.Home;
        TimeSpan left=BrasiliaSpinDay.UntilReset(DateTimeOffset.UtcNow);
        // The label shows "spinning" while the wheel turns, "spin" when a spin is allowed or the
        // catalog is invalid, and otherwise a countdown to the reset. TotalHours is truncated, so
        // a wait over a day still reads as hours, such as 27:05:09. With an invalid catalog the
        // button still says "spin" but stays disabled, because canSpin is false.
        string label=animating?SpinText.T("spinning"):canSpin||!valid?SpinText.T("spin"):SpinText.T("tomorrow")+"  "+string.Format("{0:00}:{1:00}:{2:00}",(int)left.TotalHours,left.Minutes,left.Seconds);
        if(PremiumButton(page.action,label,true,canSpin&&!animating)) {
            // Any earlier error is cleared before each attempt. Exceptions are logged and shown as
            // the generic error. Results other than Success and InvalidCatalog leave no message.
            SpinReceipt receipt; spinError=null;
            try {
                SpinResult spun=LocalCharacterInventory.TrySpin(spinWheel,out receipt);
                if(spun==SpinResult.Success) {
                    float step=360f/SpinCatalog.Rewards(spinWheel).Count;
                    // Four full turns plus the extra rotation that leaves the won slot under the
                    // pointer. Example: 8 slots (45° each), index 3, from 100°: Repeat(-135 - 100,
                    // 360) = 125, so spinTo = 100 + 1440 + 125 = 1665, and slot 3 then sits at 135
                    // + 1665 = 1800 = 5 × 360, at the top.
                    spinFrom=Mathf.Repeat(angle,360f); spinTo=spinFrom+360f*4+Mathf.Repeat(-receipt.index*step-spinFrom,360f);
                    spinReceipt=receipt; spinStarted=Time.realtimeSinceStartup;
                } else if(spun==SpinResult.InvalidCatalog) spinError=SpinText.T("error");
            } catch(Exception e) { Debug.LogWarning(e); spinError=SpinText.T("error"); }
        }
        GUI.color=Color.white;
    }
    /// <summary>
    /// The store page shows three display-only cards. They sit in one column on narrow layouts and
    /// otherwise in one row filling the content height, so only the narrow case can scroll.
    /// Example: narrow layouts have ceil(3 / 1) = 3 rows of at most 300 units; wide ones have 1 row
    /// exactly c.height tall.
    /// </summary>
    void DrawPremiumShop() {
        var page=new MenuPageLayout(GameInput.GuiSafeArea); float u=page.unit; Rect c=page.content;
        DrawMenuPage(page,SpinText.T("store"),SpinText.T("storeNote"));
        int columns=page.narrow?1:3; float gap=16*u, cardH=page.narrow?Mathf.Min(300*u,Mathf.Max(c.height,200*u)):c.height;
        float contentH=Mathf.CeilToInt(3f/columns)*(cardH+gap)-gap, contentW=c.width-(contentH>c.height?16*u:0), cardW=(contentW-gap*(columns-1))/columns;
        storeScroll=PremiumScroll(c,storeScroll,new Rect(0,0,contentW,contentH));
        for(int i=0;i<3;i++) {
            Rect card=new Rect(i%columns*(cardW+gap),i/columns*(cardH+gap),cardW,cardH);
            PremiumSurface(card,MenuCard,true);
            DrawStoreArt(new Rect(card.x+16*u,card.y+16*u,card.width-32*u,Mathf.Max(1,card.height-140*u)),i);
            PremiumText(new Rect(card.x+16*u,card.yMax-116*u,card.width-32*u,32*u),SpinText.T(i==2?"boost":"coinPack"),19*u,MenuWhite,true,TextAnchor.MiddleCenter);
            PremiumText(new Rect(card.x+16*u,card.yMax-76*u,card.width-32*u,58*u),SpinText.T("storeFuture"),13*u,MenuMuted,false,TextAnchor.MiddleCenter);
        }
        EndPremiumScroll(c,storeScroll,contentH);
        if(PremiumButton(page.back,"‹  "+CharacterText.T("common.back"))) lobbyPage=LobbyPage.Home;
        GUI.color=Color.white;
    }
    /// <summary>
    /// The classic home panel: a profile card, five side buttons, a mode card, a play button and
    /// the top bar, sliding in with an overshooting ease.
    /// </summary>
    void DrawMainPanel(float t) {
        Rect safe = GameInput.GuiSafeArea; bool compact = safe.height < 560f;
        // Entrance motion uses a back-out ease that slightly overshoots.
        float rawEase = Mathf.Clamp01(t/.68f);
        const float backOvershoot = 1.70158f;
        // ease(x) = 1 + 2.70158(x - 1)^3 + 1.70158(x - 1)^2 gives 0 at x = 0 and 1 at x = 1. It
        // peaks near 1.10 at x ≈ 0.58 (about 0.39 s, since x reaches 1 at 0.68 s), so the panels
        // pass their final position and settle back.
        float ease = 1+(backOvershoot+1f)*Mathf.Pow(rawEase-1,3)+backOvershoot*Mathf.Pow(rawEase-1,2);
        const float spacious=20f;
        float pad = compact ? 10 : spacious;
        float profileWidth = Mathf.Clamp(safe.width * .245f, compact ? 350 : 420, GameInput.TouchMode ? 550 : 490), profileHeight = compact ? 62 : 76;
        float topTop = safe.y + pad;
        Rect profile = new Rect(safe.x + pad, Mathf.Lerp(safe.y - profileHeight-20, topTop, ease), profileWidth, profileHeight);
        if (DrawProfileCard(profile, compact)) OpenProfile();

        float sideWidth = Mathf.Clamp(safe.width * .16f, GameInput.TouchMode ? 285 : 270, GameInput.TouchMode ? 360 : 320), buttonHeight = compact ? 54 : 68, gap = compact ? 8 : 12;
        float left=safe.x+pad; float sideLeft=Mathf.Lerp(safe.x-sideWidth-30f,left,ease), sideTop=topTop+profileHeight+(compact?18:30);
        // The side buttons shrink, never below 32 px, so that five of them with four gaps fit
        // above the settings row and its bottom margin.
        buttonHeight=Mathf.Min(buttonHeight,Mathf.Max(32,(safe.yMax-(compact?34:52)-sideTop-4*gap)/5));
        if (DrawLobbySideButton(new Rect(sideLeft, sideTop, sideWidth, buttonHeight), "$", L10n.T("menu.shop"), Cyan))
            lobbyPage = LobbyPage.Shop;
        if (DrawLobbySideButton(new Rect(sideLeft, sideTop + buttonHeight + gap, sideWidth, buttonHeight), "★", L10n.T("menu.pass"), Pink))
            lobbyPage = LobbyPage.Pass;
        if (DrawLobbySideButton(new Rect(sideLeft, sideTop + (buttonHeight + gap) * 2, sideWidth, buttonHeight), "◆",
            CharacterText.T("characters.tab"), Yellow)) lobbyPage = LobbyPage.Characters;
        if (DrawLobbySideButton(new Rect(sideLeft, sideTop + (buttonHeight + gap) * 3, sideWidth, buttonHeight), "◉",
            SpinText.T("title"), new Color(.72f, .46f, 1f))) lobbyPage = LobbyPage.Spins;
        float settingsTop=safe.yMax-buttonHeight-(compact?34:52);
        if (DrawLobbySideButton(new Rect(sideLeft, settingsTop, sideWidth, buttonHeight), "≡", L10n.T("menu.settings"), new Color(.6f, .73f, 1f)))
            settings = true;
        GUIStyle source = new GUIStyle(overline) { fontSize = Mathf.Max(10, overline.fontSize - 2) };
        GUI.color = new Color(.65f,.84f,1f,.9f);
        GUI.Label(new Rect(sideLeft, settingsTop + buttonHeight + 4, sideWidth, 22), L10n.T("menu.concept") + "  •  " + template.conceptVersion, source);
        GUI.color = Color.white;

        float storyWidth = Mathf.Clamp(safe.width * .255f, GameInput.TouchMode ? 430 : 380, GameInput.TouchMode ? 610 : 500);
        float playHeight = compact ? 58 : 78, noticeGap = compact ? 8 : 11;
        float innerPadding = compact ? 7 : 9, gapWithinNotice = compact ? 0 : 1;
        float eyebrow = settingLabel.fontSize + (compact ? 7 : 9), title = modeTitle.fontSize + (compact ? 8 : 10);
        float helper = itemStatus.fontSize + (compact ? 7 : 9);
        // The mode card height is the sum of its three text lines (each font size plus padding)
        // and its inner padding, but at least 88 or 112 px.
        float noticeHeight = Mathf.Max(compact ? 88 : 112, innerPadding * 2 + eyebrow + title + helper + gapWithinNotice * 2);
        // The mode and play column slides in from past the right edge using the same ease.
        float noticeLeft = safe.xMax - storyWidth - pad, storyLeft = Mathf.Lerp(safe.xMax + storyWidth + 30f, noticeLeft, ease);
        float playTop = safe.yMax - playHeight - pad, noticeTop = playTop - noticeHeight - noticeGap;
        Rect notice = new Rect(storyLeft, noticeTop, storyWidth, noticeHeight);
        if (GUI.Button(notice, GUIContent.none, languageCard)) modeSelection = true;
        GUI.color = Pink; GUI.DrawTexture(new Rect(notice.x + 3, notice.y + 11, 5, notice.height - 22), Texture2D.whiteTexture);
        float textLeft = notice.x + (compact ? 17 : 20), textWidth = notice.width - (compact ? 34 : 40), y = notice.y + innerPadding;
        GUI.color = new Color(.72f,.87f,1f,1); GUI.Label(new Rect(textLeft, y, textWidth, eyebrow), L10n.T("lobby.selected_mode"), settingLabel); y += eyebrow + gapWithinNotice;
        GUI.color = Color.white; GUI.Label(new Rect(textLeft, y, textWidth, title), L10n.T("mode.bots.title"), modeTitle); y += title + gapWithinNotice;
        GUI.color = Cyan; GUI.Label(new Rect(textLeft, y, textWidth, helper), L10n.T("lobby.choose_mode")+"  •  "+L10n.T("mode.status.available"), itemStatus);
        GUI.color = Color.white;

        // The play button is disabled during the fade, and GUI.enabled is then turned back on
        // unconditionally.
        GUI.enabled = !leaving;
        if (GUI.Button(new Rect(storyLeft,playTop,storyWidth,playHeight), "▶   "+L10n.T("menu.play"), playButton)) modeSelection = true;
        GUI.enabled = true;

        DrawLobbyTopBar(safe, compact);
    }
    /// <summary>
    /// The label on the left of each pass lane: the premium lane uses the selected style and a ★,
    /// the free lane a ◇.
    /// </summary>
    void DrawPassLaneBadge(Rect card, string label, Color accent, bool premium, bool compact) {
        Color old = GUI.color; GUI.color = new Color(0,0,.02f,.48f);
        GUI.Box(new Rect(card.x + 5, card.y + 6, card.width, card.height), GUIContent.none, surfaceStyle);
        GUI.color = Color.white; GUI.Box(card, GUIContent.none, premium ? languageSelected : surfaceStyle);
        GUI.color = accent; GUI.DrawTexture(new Rect(card.x + 3, card.y + 10, 5, card.height - 20), Texture2D.whiteTexture);
        GUIStyle icon = new GUIStyle(heading) { fontSize = compact ? 24 : 34, alignment = TextAnchor.MiddleCenter, normal = { textColor = accent } };
        GUIStyle cap = new GUIStyle(itemStatus) { fontSize = compact ? 10 : 13, alignment = TextAnchor.MiddleCenter, normal = { textColor = new Color(.68f,.82f,.98f) } };
        GUIStyle title = new GUIStyle(itemTitle) { fontSize = compact ? 14 : 19, alignment = TextAnchor.MiddleCenter, normal = { textColor = accent } };
        GUI.Label(new Rect(card.x + 9, card.y + (compact ? 8 : 14), card.width - 18, compact ? 30 : 42), premium ? "★" : "◇", icon);
        GUI.Label(new Rect(card.x + 10, card.center.y - (compact ? 8 : 10), card.width - 20, 20), L10n.T("pass.track"), cap);
        GUI.Label(new Rect(card.x + 8, card.center.y + (compact ? 8 : 13), card.width - 16, compact ? 24 : 31), label, title);
        GUI.color = old;
    }
    /// <summary>
    /// One pass reward tile. The glyph is chosen by reward key, with ★ for any unknown key. Cards
    /// under 155 px wide or 190 px tall use smaller text and spacing. Spotlight tiles get the
    /// selected style and a glow whose alpha pulses between 0.14 and 0.21; others keep a fixed
    /// 0.055.
    /// </summary>
    bool DrawPassReward(Rect card, string level, string rewardKey, string amount, Color accent, bool premium, bool spotlight, float t) {
        Color old = GUI.color; float pulse = spotlight ? .14f + .07f * (Mathf.Sin(t * 3.1f) * .5f + .5f) : .055f;
        GUI.color = new Color(accent.r,accent.g,accent.b,pulse);
        GUI.Box(new Rect(card.x - 4, card.y - 4, card.width + 8, card.height + 8), GUIContent.none, surfaceStyle);
        GUI.color = new Color(0,0,.02f,.50f);
        GUI.Box(new Rect(card.x + 5, card.y + 7, card.width, card.height), GUIContent.none, surfaceStyle);
        GUI.color = Color.white; bool pressed = GUI.Button(card, GUIContent.none, spotlight ? languageSelected : languageCard);
        GUI.color = accent; GUI.DrawTexture(new Rect(card.x + 10, card.y + 3, card.width - 20, 4), Texture2D.whiteTexture);
        GUI.DrawTexture(new Rect(card.x + 3, card.y + 13, 4, card.height - 26), Texture2D.whiteTexture);
        float pad = card.width < 155 ? 8 : 12, chipH = card.height < 190 ? 22 : 27;
        GUIStyle levelStyle = new GUIStyle(itemStatus) { fontSize = card.width < 155 ? 10 : itemStatus.fontSize, alignment = TextAnchor.MiddleLeft, normal = { textColor = accent } };
        GUIStyle state = new GUIStyle(itemStatus) { fontSize = card.width < 155 ? 9 : Mathf.Max(10, itemStatus.fontSize-1), alignment = TextAnchor.MiddleRight, normal = { textColor = new Color(.64f,.73f,.91f) } };
        GUI.color = Color.white; GUI.Label(new Rect(card.x + pad, card.y + 8, card.width - pad * 2, chipH), L10n.T("pass.level") + " " + level, levelStyle);
        GUI.Label(new Rect(card.x + pad, card.y + 8, card.width - pad * 2, chipH), premium ? L10n.T("pass.status.preview") : L10n.T("pass.status.locked"), state);
        string[] glyphs = { "●", "◆", "〽", "☺", "★" }; int glyph = rewardKey == "pass.reward.coins" ? 0 : rewardKey == "pass.reward.gems" ? 1 : rewardKey == "pass.reward.trail" ? 2 : rewardKey == "pass.reward.emote" ? 3 : 4;
        float iconTop = card.y + chipH + (card.height < 190 ? 10 : 15);
        float iconHeight = Mathf.Clamp(card.height * .28f, 38, 68);
        var iconStyle = new GUIStyle(heading) { fontSize = Mathf.Clamp(Mathf.RoundToInt(card.height * .24f), 28, 56), alignment = TextAnchor.MiddleCenter, normal = { textColor = accent } };
        GUI.Label(new Rect(card.x + 8, iconTop, card.width - 16, iconHeight), glyphs[glyph], iconStyle);
        float titleTop = iconTop + iconHeight - (card.height < 190 ? 1 : 2), footerHeight = card.height < 190 ? 25 : 30;
        float footerTop = card.yMax - footerHeight - (card.height < 190 ? 9 : 13), titleHeight = Mathf.Max(30, footerTop - titleTop - 5);
        GUIStyle reward = new GUIStyle(itemTitle) { fontSize = card.width < 155 ? Mathf.Min(15, itemTitle.fontSize) : Mathf.Min(23, itemTitle.fontSize), wordWrap = true, clipping = TextClipping.Clip };
        GUI.color = Color.white; GUI.Label(new Rect(card.x + pad, titleTop, card.width - pad * 2, titleHeight), L10n.T(rewardKey), reward);
        Rect footer = new Rect(card.x + pad, footerTop, card.width - pad * 2, footerHeight);
        GUI.color = new Color(accent.r,accent.g,accent.b,.16f); GUI.Box(footer, GUIContent.none, surfaceStyle);
        GUIStyle value = new GUIStyle(itemStatus) { fontSize = card.width < 155 ? 10 : Mathf.Max(11,itemStatus.fontSize), alignment = TextAnchor.MiddleCenter, normal = { textColor = accent } };
        GUI.color = Color.white; GUI.Label(footer, amount, value);
        GUI.color = old; return pressed;
    }
    /// <summary>
    /// The large final-reward card: a pink glow pulsing between 0.17 and 0.25, a sheen line
    /// sweeping right at 42 px/s and wrapping every card width minus 30, and the stage render drawn
    /// over a faint star.
    /// </summary>
    bool DrawPassFinalReward(Rect card, float t, bool compact) {
        Color old = GUI.color; float pulse = .17f + .08f * (Mathf.Sin(t * 2.4f) * .5f + .5f);
        GUI.color = new Color(Pink.r,Pink.g,Pink.b,pulse);
        GUI.Box(new Rect(card.x-6,card.y-6,card.width+12,card.height+12), GUIContent.none, languageSelected);
        GUI.color = new Color(0,0,.02f,.56f);
        GUI.Box(new Rect(card.x + 7, card.y + 9, card.width, card.height), GUIContent.none, surfaceStyle);
        GUI.color = Color.white; bool pressed = GUI.Button(card, GUIContent.none, languageSelected);
        GUI.color = Pink; GUI.DrawTexture(new Rect(card.x + 10, card.y + 3, card.width - 20, 5), Texture2D.whiteTexture);
        float sheen = card.x + 12 + Mathf.Repeat(t * 42f, Mathf.Max(10,card.width-30));
        GUI.color = new Color(1,.62f,.92f,.13f); GUI.DrawTexture(new Rect(sheen, card.y + 14, 4, card.height - 28), Texture2D.whiteTexture);
        GUIStyle level = new GUIStyle(itemStatus) { fontSize = compact ? 9 : 12, alignment = TextAnchor.MiddleCenter, normal = { textColor = Yellow } };
        GUIStyle amount = new GUIStyle(itemStatus) { fontSize = compact ? 10 : 13, alignment = TextAnchor.MiddleCenter, normal = { textColor = Pink } };
        GUIStyle title = new GUIStyle(itemTitle) { fontSize = compact ? 15 : 21, alignment = TextAnchor.MiddleCenter, wordWrap = true };
        GUI.color = Color.white; GUI.Label(new Rect(card.x + 12, card.y + (compact ? 6 : 9), card.width - 24, compact ? 16 : 20), L10n.T("pass.level") + " 30", level);
        GUI.Label(new Rect(card.x + 12, card.y + (compact ? 20 : 27), card.width - 24, compact ? 18 : 23), L10n.T("pass.final_reward"), amount);
        float artTop = card.y + (compact ? 39 : 51), artH = Mathf.Clamp(card.height * (compact ? .50f : .55f), 100, 292);
        Rect art = new Rect(card.x + 10, artTop, card.width - 20, artH);
        GUI.color = new Color(.52f,.16f,1f,.19f); GUI.Box(art, GUIContent.none, surfaceStyle);
        GUIStyle symbol = new GUIStyle(heading) { fontSize=Mathf.Clamp(Mathf.RoundToInt(artH*.62f),56,150), alignment=TextAnchor.MiddleCenter, normal={textColor=new Color(1,.18f,.72f,.18f)} };
        GUI.Label(art, "★", symbol);
        if (lobbyRender) { GUI.color = Color.white; GUI.DrawTexture(new Rect(art.x+4,art.y+2,art.width-8,art.height-3),lobbyRender,ScaleMode.ScaleToFit,true); }
        float labelTop = art.yMax + (compact ? 2 : 7); GUI.color = Color.white;
        GUI.Label(new Rect(card.x + 12, labelTop, card.width - 24, compact ? 29 : 38), L10n.T("pass.reward.skin"), title);
        Rect footer = new Rect(card.x + 14, card.yMax - (compact ? 31 : 42), card.width - 28, compact ? 23 : 30);
        GUI.color = new Color(Pink.r,Pink.g,Pink.b,.19f); GUI.Box(footer, GUIContent.none, surfaceStyle);
        GUIStyle state = new GUIStyle(itemStatus) { fontSize=compact?10:13, alignment=TextAnchor.MiddleCenter, normal={textColor=Pink} };
        GUI.color=Color.white; GUI.Label(footer,L10n.T("pass.status.preview"),state);
        GUI.color = old; return pressed;
    }
    /// <summary>
    /// The battle-pass preview: a season header with level and XP readouts, an action row, free and
    /// premium lanes of three rewards each, and a final reward card on the right. Every reward and
    /// the unlock button open the same preview-only notice.
    /// </summary>
    void DrawPass() {
        RefreshLobbyRenderTexture(); float t = Time.realtimeSinceStartup - began; Rect safe=GameInput.GuiSafeArea; bool compact=safe.height<560f;
        float width = Mathf.Min(GameInput.TouchMode?1420:1240, safe.width-24), height = Mathf.Min(compact ? safe.height-16 : 760, safe.height-24);
        float left=safe.x+(safe.width-width)*.5f, top=safe.y+(safe.height-height)*.5f; Rect panel=new Rect(left,top,width,height);
        GUI.color = new Color(.002f,.004f,.025f,.78f); GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),Texture2D.whiteTexture);
        GUI.color = new Color(0,0,.02f,.58f); GUI.Box(new Rect(left+10,top+12,width,height),GUIContent.none, panelStyle);
        GUI.color = Color.white; GUI.Box(panel,GUIContent.none,panelStyle); AccentBars(panel,compact);
        float pad = compact?16:30, seasonTop=top+(compact?21:31), seasonH = compact?90:132;
        Rect season=new Rect(left+pad,seasonTop,width-pad*2,seasonH);
        GUI.color=new Color(0,0,.02f,.45f); GUI.Box(new Rect(season.x+5,season.y+6,season.width,season.height),GUIContent.none,surfaceStyle);
        GUI.color=Color.white; GUI.Box(season,GUIContent.none,surfaceStyle);
        GUI.color=new Color(.47f,.16f,1,.16f); GUI.Box(new Rect(season.x+3,season.y+3,season.width*.56f-6,season.height-6),GUIContent.none,surfaceStyle);
        // The purple wash covers the left 56% of the header. The title block stops at 55–57%, and
        // the timer, XP text and level badge fill the space to the right.
        float seasonRight=season.width*(compact?.55f:.57f), sx=compact?11:17, chipH=compact?20:25;
        Rect chip=new Rect(season.x+sx,season.y+(compact?7:11),Mathf.Min(compact?155:205,seasonRight-sx*2),chipH);
        GUI.color=new Color(Pink.r,Pink.g,Pink.b,.20f); GUI.Box(chip,GUIContent.none,surfaceStyle);
        GUIStyle chipS=new GUIStyle(itemStatus){fontSize=compact?10:13,alignment=TextAnchor.MiddleCenter,normal={textColor=Pink}};
        GUI.color=Color.white; GUI.Label(chip,L10n.T("pass.season"),chipS);
        float titleTop=chip.yMax-(compact?1:0), titleH=panelTitle.fontSize+(compact?7:10);
        GUI.Label(new Rect(season.x+sx, titleTop,seasonRight-sx*2,titleH),L10n.T("pass.season_name"),panelTitle);
        GUIStyle tag=new GUIStyle(modeBody){fontSize=compact?11:Mathf.Max(13,modeBody.fontSize-1),wordWrap=false};
        GUI.color=new Color(.73f,.88f,1,1); GUI.Label(new Rect(season.x+sx,titleTop+titleH-(compact?3:1),seasonRight-sx*2,compact?19:27),L10n.T("pass.tagline"),tag);
        float rightX=season.x+seasonRight+(compact?8:15);
        float badgeSize=compact?54:76;
        Rect level=new Rect(season.xMax-badgeSize-(compact?9:15), season.y+(compact?19:31), badgeSize, badgeSize);
        GUI.color=Color.white; GUI.Box(level,GUIContent.none,languageSelected);
        GUIStyle lbl=new GUIStyle(itemStatus){fontSize=compact?8:10,alignment=TextAnchor.UpperCenter,normal={textColor=new Color(.8f,.88f,1)}};
        GUIStyle count=new GUIStyle(heading){fontSize=compact?25:36,alignment=TextAnchor.MiddleCenter,normal={textColor=Color.white}};
        GUI.Label(new Rect(level.x+4,level.y+(compact?4:7),level.width-8,compact?14:17),L10n.T("pass.current_level"),lbl);
        GUI.Label(new Rect(level.x+4,level.y+(compact?11:17),level.width-8,level.height-(compact?12:18)),"01",count);
        Rect timer=new Rect(rightX,season.y+(compact?7:11),Mathf.Max(80,level.x-rightX-(compact?8:13)),chipH);
        GUI.color=new Color(Yellow.r,Yellow.g,Yellow.b,.16f); GUI.Box(timer,GUIContent.none,surfaceStyle);
        GUIStyle timerStyle=new GUIStyle(itemStatus){fontSize=compact?9:12,alignment=TextAnchor.MiddleCenter,normal={textColor=Yellow}};
        GUI.color=Color.white; GUI.Label(timer,L10n.T("pass.ends_in"),timerStyle);
        float progressTop=season.y+(compact?35:49);
        GUIStyle xpLabelStyle=new GUIStyle(itemStatus){fontSize=compact?9:12,alignment=TextAnchor.MiddleLeft,normal={textColor=Cyan}};
        GUI.Label(new Rect(rightX,progressTop,Mathf.Max(80,level.x-rightX-(compact?8:13)),compact?16:21),L10n.T("pass.xp"),xpLabelStyle);
        GUIStyle xpValueStyle=new GUIStyle(itemStatus){fontSize=compact?9:12,alignment=TextAnchor.MiddleRight,normal={textColor=Color.white}};
        GUI.Label(new Rect(rightX,progressTop,Mathf.Max(80,level.x-rightX-(compact?8:13)),compact?16:21),"0 / 100 XP",xpValueStyle);
        Rect bar=new Rect(rightX,progressTop+(compact?18:25),Mathf.Max(80,level.x-rightX-(compact?8:13)),compact?10:13);
        // The XP bar fill is 4% of its inner width, never less than 7 px.
        GUI.color=new Color(.06f,.10f,.25f,1); GUI.Box(bar,GUIContent.none,surfaceStyle); GUI.color=Cyan; GUI.DrawTexture(new Rect(bar.x+3,bar.y+3,Mathf.Max(7,(bar.width-6)*.04f),bar.height-6),Texture2D.whiteTexture);
        GUI.color=Color.white;

        float actionsTop=season.yMax+(compact?6:10), actionH=compact?28:36;
        float actionW=Mathf.Clamp(width*.15f,compact?115:145,compact?165:200), gapX=compact?6:9;
        GUIStyle pill=new GUIStyle(quickButton){fontSize=compact?11:15};
        GUIStyle mission=new GUIStyle(ghostButton){fontSize=compact?11:15};
        GUI.Button(new Rect(left+pad,actionsTop,actionW,actionH),L10n.T("pass.rewards"),pill);
        if(GUI.Button(new Rect(left+pad+actionW+gapX,actionsTop,actionW,actionH), L10n.T("pass.missions"), mission)) OpenModeNotice("pass.missions","pass.preview_only");
        GUIStyle note=new GUIStyle(itemStatus){fontSize=compact?9:12,alignment=TextAnchor.MiddleRight,normal={textColor=Pink}};
        GUI.Label(new Rect(left+pad+actionW*2+gapX*2,actionsTop,width-pad*2-actionW*2-gapX*2,actionH),L10n.T("lobby.template_preview"),note);

        float buttonH = compact ? 39 : 51, bottomTop = top+height-buttonH-(compact ? 6 : 10);
        // The lanes split the timeline height equally, less one gap between them.
        float timelineTop=actionsTop+actionH+(compact?7:11), bottom=bottomTop-(compact?8:12), inter=compact?7:11, span=(bottom-timelineTop-inter)*.5f;
        float badgeWidth=Mathf.Clamp(width*.095f,compact?75:96,compact?102:124), finalWidth=Mathf.Clamp(width*.19f,compact?150:205,compact?205:250), rowGap=compact?7:11;
        Rect freeLane=new Rect(left+pad,timelineTop,badgeWidth,span), premiumLane=new Rect(left+pad,timelineTop+span+inter,badgeWidth,span);
        DrawPassLaneBadge(freeLane,L10n.T("pass.free"),Cyan,false,compact);
        DrawPassLaneBadge(premiumLane,L10n.T("pass.premium"),Pink,true,compact);
        float rowLeft=freeLane.xMax+rowGap, finalLeft=left+width-pad-finalWidth;
        // Three tiles fit between the lane badges and the final card, spaced by the same gap used
        // between rows.
        float rowW=finalLeft-rowGap-rowLeft, tileGap=rowGap, tileW=(rowW-tileGap*2)/3;
        GUI.color=new Color(.15f,.27f,.50f,.82f); GUI.DrawTexture(new Rect(rowLeft,freeLane.y+21,rowW,4),Texture2D.whiteTexture);
        GUI.DrawTexture(new Rect(rowLeft,premiumLane.y+21,rowW,4),Texture2D.whiteTexture);
        GUI.color=Cyan; GUI.DrawTexture(new Rect(rowLeft,freeLane.y+21,Mathf.Max(8,rowW*.035f),4),Texture2D.whiteTexture);
        GUI.color=Pink; GUI.DrawTexture(new Rect(rowLeft,premiumLane.y+21,Mathf.Max(8,rowW*.035f),4),Texture2D.whiteTexture);
        GUI.color=Color.white;
        float col0=rowLeft, col1=rowLeft+tileW+tileGap, col2=rowLeft+(tileW+tileGap)*2;
        // The premium lane uses the same three columns as the free lane, one lane lower.
        Rect r001=new Rect(col0,freeLane.y,tileW,span), r005=new Rect(col1,freeLane.y,tileW,span), r010=new Rect(col2,freeLane.y,tileW,span);
        Rect r030=new Rect(col0,premiumLane.y,tileW,span), r025=new Rect(col1,premiumLane.y,tileW,span), r020=new Rect(col2,premiumLane.y,tileW,span);
        if(DrawPassReward(r001,"01","pass.reward.coins","×100",Yellow,false,false,t)) OpenModeNotice("pass.reward.coins","pass.preview_only");
        if(DrawPassReward(r005,"05","pass.reward.gems","×10",Cyan,false,false,t)) OpenModeNotice("pass.reward.gems","pass.preview_only");
        if(DrawPassReward(r010,"10","pass.reward.trail",L10n.T("pass.status.preview"),new Color(.68f,.46f,1f),false,true,t)) OpenModeNotice("pass.reward.trail","pass.preview_only");
        if(DrawPassReward(r030,"01","pass.reward.gems","×25",Cyan,true,false,t)) OpenModeNotice("pass.reward.gems","pass.preview_only");
        if(DrawPassReward(r025,"05","pass.reward.coins","×500",Yellow,true,false,t)) OpenModeNotice("pass.reward.coins","pass.preview_only");
        if(DrawPassReward(r020,"10","pass.reward.emote",L10n.T("pass.status.preview"),Pink,true,true,t)) OpenModeNotice("pass.reward.emote","pass.preview_only");
        Rect finalR=new Rect(finalLeft,timelineTop,finalWidth,bottom-timelineTop);
        if(DrawPassFinalReward(finalR,t,compact)) OpenModeNotice("pass.reward.skin","pass.preview_only");

        float backW = Mathf.Min(compact?165:220,width*.19f), premiumW=Mathf.Min(compact?245:330,width*.30f);
        if(GUI.Button(new Rect(left+pad,bottomTop,backW,buttonH),"‹   "+L10n.T("settings.back"),ghostButton)) lobbyPage=LobbyPage.Home;
        GUIStyle unlock=new GUIStyle(playButton){fontSize=compact?12:Mathf.Min(18,playButton.fontSize)};
        if(GUI.Button(new Rect(left+pad+backW+rowGap,bottomTop,premiumW,buttonH),"★  "+L10n.T("pass.unlock_premium"),unlock)) OpenModeNotice("pass.unlock_premium","pass.preview_only");
        GUIStyle fallback=new GUIStyle(settingLabel){fontSize=compact?10:13,alignment=TextAnchor.MiddleRight,normal={textColor=Pink}};
        GUI.Label(new Rect(left+pad+backW+premiumW+rowGap*2,bottomTop,width-pad*2-backW-premiumW-rowGap*2,buttonH),L10n.T("common.soon")+"  •  "+L10n.T("pass.season"),fallback);
        GUI.color=Color.white;
    }
    /// <summary>
    /// A "now playing" toast. It is drawn only while the announcement age is within [0, duration).
    /// It eases in over the first 0.42 s and out over the last 0.72 s, sliding from the right by up
    /// to 108% of its width. Example: at age 0.21 the entry progress is 0.5, so it is still offset
    /// by 0.54 of its width.
    /// </summary>
    void DrawNowPlaying(float t) {
        if (!menuMusic || string.IsNullOrEmpty(menuMusic.CurrentTitle)) return;
        float age=menuMusic.AnnouncementAge, duration=menuMusic.AnnouncementDuration;
        if (age < 0 || age >= duration) return;
        Rect safe=GameInput.GuiSafeArea; bool compact=safe.height<560f;
        float enter=Mathf.SmoothStep(0,1,Mathf.InverseLerp(0,.42f,age));
        float exit=Mathf.SmoothStep(0,1,Mathf.InverseLerp(duration-.72f,duration,age));
        float visible=enter*(1-exit);
        float width=Mathf.Clamp(safe.width*.24f,GameInput.TouchMode?360:260,GameInput.TouchMode?520:370);
        float height=compact?72:Mathf.Clamp(safe.height*.102f,84,112);
        float pad=compact?10:20;
        float top=safe.y+pad;
        // With no overlay page open it moves down by the height of a readout row plus a gap.
        if(!settings && !modeSelection && !courseSelection) {
            float readoutHeight=compact?46f:Mathf.Clamp(safe.height*.064f,50,76);
            top+=readoutHeight+(compact?8:12);
        }
        float left=safe.xMax-width-pad;
        float offset=width*1.08f*(1-enter+exit);
        Rect card=new Rect(left+offset,top,width,height);
        GUI.color=new Color(0,0,.02f,.45f*visible); GUI.Box(new Rect(card.x+7,card.y+8,card.width,card.height),GUIContent.none,surfaceStyle);
        GUI.color=new Color(1,1,1,visible); GUI.Box(card,GUIContent.none,surfaceStyle);
        GUI.color=new Color(Cyan.r,Cyan.g,Cyan.b,.95f*visible); GUI.DrawTexture(new Rect(card.x+2,card.y+9,4,card.height-18),Texture2D.whiteTexture);
        GUI.DrawTexture(new Rect(card.x+18,card.y+12,card.width-36,3),Texture2D.whiteTexture);
        float barLeft=card.x+(compact?17:22), barBase=card.y+card.height-(compact?15:20), bar=compact?4:6;
        for(int i=0;i<4;i++) {
            // Four equaliser bars of different phase and speed; each swings between a base height
            // and base plus 17 or 28 px.
            float h=(compact?12:18)+(Mathf.Sin(t*(5.2f+i*.65f)+i*1.7f)*.5f+.5f)*(compact?17:28);
            GUI.color=new Color(i%2==0?Pink.r:Cyan.r,i%2==0?Pink.g:Cyan.g,i%2==0?Pink.b:Cyan.b,visible);
            GUI.DrawTexture(new Rect(barLeft+i*(bar+3),barBase-h,bar,h),Texture2D.whiteTexture);
        }
        float textLeft=card.x+(compact?52:68);
        GUI.color=new Color(1,1,1,visible);
        GUI.Label(new Rect(textLeft,card.y+(compact?9:17),card.xMax-textLeft-(compact?12:20),compact?18:25),L10n.T("music.now_playing"),overline);
        GUI.Label(new Rect(textLeft,card.y+(compact?28:43),card.xMax-textLeft-(compact?12:20),compact?31:42),menuMusic.CurrentTitle,valueLabel);
        GUI.color=Color.white;
    }

    /// <summary>
    /// A whole-card invisible button with the status, title and body drawn on top. Cards under 145
    /// px tall use the tighter layout. locked only swaps in the ghost style; the caller still gets
    /// the press.
    /// </summary>
    bool DrawModeCard(Rect card, string titleKey, string bodyKey, string statusKey, Color accent, bool locked) {
        bool pressed=GUI.Button(card,GUIContent.none,locked?ghostButton:languageCard);
        float pad=card.height<145?12:20;
        GUI.color=new Color(accent.r,accent.g,accent.b,.95f); GUI.DrawTexture(new Rect(card.x+2,card.y+12,5,card.height-24),Texture2D.whiteTexture);
        GUI.color=Color.white;
        GUIStyle status=new GUIStyle(modeStatus); status.normal.textColor=accent;
        GUI.Label(new Rect(card.x+pad,card.y+(card.height<145?7:13),card.width-pad*2,card.height<145?17:24),L10n.T(statusKey),status);
        float titleTop=card.y+(card.height<145?27:57), titleH=card.height<145?26:38;
        GUI.Label(new Rect(card.x+pad,titleTop,card.width-pad*2,titleH),L10n.T(titleKey),modeTitle);
        GUI.Label(new Rect(card.x+pad,titleTop+titleH+(card.height<145?0:4),card.width-pad*2,card.yMax-titleTop-titleH-(card.height<145?7:17)),L10n.T(bodyKey),modeBody);
        return pressed;
    }

    /// <summary>
    /// The card whose index equals pendingCourse is highlighted. Numbers are shown 1-based with two
    /// digits, so index 0 reads "01". Four short dashes, alternately dropped by 3 px, make the
    /// underline.
    /// </summary>
    bool DrawCourseCard(Rect card, int index, Color accent, bool compact) {
        bool selected=pendingCourse==index;
        bool pressed=GUI.Button(card,GUIContent.none,selected?languageSelected:languageCard);
        float pad=compact?12:18;
        float badge=compact?62:78;
        GUI.color=accent;
        GUI.DrawTexture(new Rect(card.x+3,card.y+12,5,card.height-24),Texture2D.whiteTexture);
        Rect number=new Rect(card.x+pad,card.center.y-badge*.5f,badge,badge);
        GUI.color=new Color(accent.r,accent.g,accent.b,.24f); GUI.Box(number,GUIContent.none,surfaceStyle);
        GUIStyle courseNumber=new GUIStyle(valueLabel){fontSize=compact?24:31,alignment=TextAnchor.MiddleCenter,normal={textColor=accent}};
        GUI.color=Color.white; GUI.Label(number,(index+1).ToString("00"),courseNumber);

        float textLeft=number.xMax+(compact?11:17), textWidth=card.xMax-textLeft-pad;
        GUIStyle tag=new GUIStyle(itemStatus){fontSize=compact?9:12,alignment=TextAnchor.MiddleLeft,normal={textColor=accent}};
        GUI.Label(new Rect(textLeft,card.y+(compact?8:13),textWidth-(compact?88:112),compact?18:23),string.Format(L10n.T("course.number"),(index+1).ToString("00")),tag);
        GUIStyle state=new GUIStyle(itemStatus){fontSize=compact?9:12,alignment=TextAnchor.MiddleRight,normal={textColor=selected?Yellow:Cyan}};
        GUI.Label(new Rect(textLeft,card.y+(compact?8:13),textWidth,compact?18:23),L10n.T("course.status.ready"),state);
        GUIStyle title=new GUIStyle(modeTitle){fontSize=compact?17:23};
        GUI.color=Color.white; GUI.Label(new Rect(textLeft,card.y+(compact?28:42),textWidth,compact?29:37),L10n.T(OfflineCourseCatalog.TitleKey(index)),title);
        GUIStyle body=new GUIStyle(modeBody){fontSize=compact?11:14,wordWrap=true};
        GUI.color=new Color(.74f,.85f,.96f,1f); GUI.Label(new Rect(textLeft,card.y+(compact?56:81),textWidth,card.height-(compact?64:95)),L10n.T(OfflineCourseCatalog.BodyKey(index)),body);
        GUI.color=accent; float lineY=card.yMax-(compact?13:19), lineW=Mathf.Min(textWidth*.42f,compact?125:175);
        for(int i=0;i<4;i++) GUI.DrawTexture(new Rect(textLeft+i*(lineW/4),lineY+((i%2==0)?0:3),lineW/4-4,3),Texture2D.whiteTexture);
        GUI.color=Color.white;
        return pressed;
    }

    void DrawCourseSelection() { DrawExpandedCourseSelection(); }

    /// <summary>
    /// Titles and bodies are stored as L10n keys and translated when drawn, so an open notice
    /// follows a language change.
    /// </summary>
    void OpenModeNotice(string titleKey, string bodyKey) { modeNoticeTitleKey=titleKey; modeNoticeBodyKey=bodyKey; modeNotice=true; }
    /// <summary>
    /// A 2 × 2 grid of modes under a title. Only the bot race can start, and only when
    /// template.botRaceDemoAvailable is set, in which case it moves on to course selection;
    /// otherwise it and the other three open explanatory notices. The wide footer button starts the
    /// tutorial.
    /// </summary>
    void DrawModeSelection() {
        GUI.color=new Color(.002f,.004f,.025f,.72f); GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),Texture2D.whiteTexture);
        Rect safe=GameInput.GuiSafeArea; bool compact=safe.height<560f;
        float width=Mathf.Min(GameInput.TouchMode?1260:1120,safe.width-24), height=Mathf.Min(compact?safe.height-16:700,safe.height-24), left=safe.x+(safe.width-width)*.5f, top=safe.y+(safe.height-height)*.5f;
        Rect panel=new Rect(left,top,width,height);
        GUI.color=new Color(0,0,.02f,.55f); GUI.Box(new Rect(left+9,top+11,width,height),GUIContent.none,panelStyle); GUI.color=Color.white; GUI.Box(panel,GUIContent.none,panelStyle); AccentBars(panel,compact);
        float pad=compact?22:42; GUI.Label(new Rect(left+pad,top+(compact?13:27),width-pad*2,compact?34:48),L10n.T("mode.choose"),panelTitle);
        GUI.Label(new Rect(left+pad,top+(compact?43:72),width-pad*2,compact?22:30),L10n.T("mode.choose_hint"),body);
        float gap=compact?8:14, cardTop=top+(compact?74:122), footerHeight=compact?58:88;
        float cardAreaH=height-footerHeight-(cardTop-top);
        // On taller screens the grid is capped at 390 px and centred vertically in the card area.
        float gridHeight=compact?cardAreaH:Mathf.Min(390f,cardAreaH), firstTop=cardTop+(cardAreaH-gridHeight)*.5f;
        float w=(width-pad*2-gap)*.5f, h=(gridHeight-gap)*.5f;
        Rect bots=new Rect(left+pad,firstTop,w,h), lan=new Rect(left+pad+w+gap,firstTop,w,h);
        Rect online=new Rect(left+pad,firstTop+h+gap,w,h), ranked=new Rect(left+pad+w+gap,firstTop+h+gap,w,h);
        bool playable=template.botRaceDemoAvailable;
        if(DrawModeCard(bots,"mode.bots.title","mode.bots.body",playable?"mode.status.available":"mode.status.development",Yellow,!playable)) {
            if(playable) { modeSelection=false; courseSelection=true; }
            else
                OpenModeNotice("mode.bots.title","mode.bots.notice");
        }
        if(DrawModeCard(lan,"mode.lan.title","mode.lan.body","mode.status.wifi",Cyan,false)) { OpenModeNotice("mode.lan.title","mode.lan.notice"); }
        if(DrawModeCard(online,"mode.online.title","mode.online.body","mode.status.server",Pink,false)) { OpenModeNotice("mode.online.title","mode.online.notice"); }
        if(DrawModeCard(ranked,"mode.ranked.title","mode.ranked.body","mode.status.locked",new Color(.78f,.34f,1f),true)) { OpenModeNotice("mode.ranked.title","mode.ranked.notice"); }
        float buttonY=top+height-(compact?49:68), buttonH=compact?42:54, buttonW=Mathf.Min(compact?200:280,(width-pad*2)*.30f);
        // Combined with the existing GUI.enabled, so a modal opened from this page keeps these
        // buttons disabled.
        GUI.enabled=GUI.enabled&&!leaving;
        if(GUI.Button(new Rect(left+pad,buttonY,buttonW,buttonH),"‹   "+L10n.T("settings.back"),ghostButton)) modeSelection=false;
        if(GUI.Button(new Rect(left+pad+buttonW+gap,buttonY,width-pad*2-buttonW-gap,buttonH),"▶   "+L10n.T("mode.training.title")+"  ·  "+L10n.T("mode.status.available"),playButton)) StartMode(true,-1);
        GUI.enabled=true;
    }

    /// <summary>
    /// A centred notice showing the title and body keys stored by OpenModeNotice; OK clears the
    /// flag.
    /// </summary>
    void DrawModeNotice() {
        GUI.color=new Color(.002f,.004f,.025f,.86f);GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),Texture2D.whiteTexture);
        Rect safe=GameInput.GuiSafeArea; bool compact=safe.height<560f;
        float width=Mathf.Min(GameInput.TouchMode?780:650,safe.width-32),height=Mathf.Min(compact?270:320,safe.height-32);
        float left=safe.x+(safe.width-width)*.5f,top=safe.y+(safe.height-height)*.5f;Rect panel=new Rect(left,top,width,height);
        GUI.color=Color.white;GUI.Box(panel,GUIContent.none,panelStyle);AccentBars(panel,compact);
        GUI.Label(new Rect(left+28,top+(compact?22:36),width-56,compact?38:48),L10n.T(modeNoticeTitleKey),panelTitle);
        GUI.Label(new Rect(left+34,top+(compact?67:92),width-68,compact?100:112),L10n.T(modeNoticeBodyKey),noticeBody);
        float buttonWidth=Mathf.Min(280f,width-64),buttonHeight=compact?48:58;
        if(GUI.Button(new Rect(left+(width-buttonWidth)*.5f,top+height-buttonHeight-(compact?15:22),buttonWidth,buttonHeight),L10n.T("common.ok"),playButton)) modeNotice=false;
    }

    /// <summary>
    /// Any value not listed, including System, shows as "AUTO".
    /// </summary>
    string LanguageCode(GameLanguage language) { switch(language){ case GameLanguage.Portuguese:return "PT"; case GameLanguage.English:return "EN"; case GameLanguage.Spanish:return "ES"; case GameLanguage.French:return "FR"; case GameLanguage.German:return "DE"; case GameLanguage.Italian:return "IT"; default:return "AUTO";} }
    /// <summary>
    /// Settings: a language row that opens the picker, two audio rows, a fullscreen toggle on
    /// non-mobile platforms, and Back. On compact desktop screens fullscreen and Back share the
    /// bottom row, half width each.
    /// </summary>
    void DrawSettings() {
        Rect safe=GameInput.GuiSafeArea; bool compact=safe.height<560f;
        float width=Mathf.Min(GameInput.TouchMode?920:760,safe.width-24),height=Mathf.Min(compact?safe.height-16:GameInput.TouchMode?500:560,safe.height-24),left=safe.x+(safe.width-width)*.5f,top=safe.y+(safe.height-height)*.5f;
        Rect panel=new Rect(left,top,width,height);
        GUI.color=new Color(.002f,.005f,.025f,.72f);GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),Texture2D.whiteTexture);
        GUI.color=new Color(0,0,.02f,.48f);GUI.Box(new Rect(left+10,top+12,width,height),GUIContent.none,panelStyle);
        GUI.color=Color.white;GUI.Box(panel,GUIContent.none,panelStyle);AccentBars(panel,compact);
        float pad=compact?24:42,x=left+pad,contentW=width-pad*2;
        GUI.Label(new Rect(x,top+(compact?17:31),contentW,compact?34:48),L10n.T("settings.title"),panelTitle);
        float languageTop=top+(compact?59:104),rowH=compact?56:78;
        Rect row=new Rect(x,languageTop,contentW,rowH);
        if (GUI.Button(row,GUIContent.none,secondaryButton)) languagePicker=true;
        GUI.Label(new Rect(row.x+(compact?15:22),row.y+(compact?5:9),row.width-80,20),L10n.T("language.label"),settingLabel);
        GUI.Label(new Rect(row.x+(compact?15:22),row.y+(compact?24:31),row.width-80,compact?25:35),L10n.LanguageName(L10n.Selection),valueLabel);
        GUIStyle chevron=new GUIStyle(valueLabel){alignment=TextAnchor.MiddleCenter};
        GUI.Label(new Rect(row.xMax-(compact?48:64),row.y,compact?42:58,row.height),"›",chevron);
        float audioTop=top+(compact?124:207),audioStep=compact?53:70;
        GameAudioSettings.DrawRow(new Rect(x,audioTop,contentW,48),true,settingLabel,sliderStyle,sliderThumb);
        GameAudioSettings.DrawRow(new Rect(x,audioTop+audioStep,contentW,48),false,settingLabel,sliderStyle,sliderThumb);
        if(!Application.isMobilePlatform) {
            float fullscreenTop=compact?top+height-56f:top+360f;
            string state=Screen.fullScreen?L10n.T("common.on"):L10n.T("common.off");
            if(GUI.Button(new Rect(x,fullscreenTop,compact?(contentW-12)*.5f:contentW,compact?46:56),
                L10n.T("settings.fullscreen")+"  ·  "+state,ghostButton))
                Screen.fullScreen=!Screen.fullScreen;
        }
        bool twoFooterButtons=compact&&!Application.isMobilePlatform;
        if(GUI.Button(new Rect(twoFooterButtons?x+(contentW+12)*.5f:x,top+height-(compact?56:70),twoFooterButtons?(contentW-12)*.5f:contentW,compact?46:54),"‹   "+L10n.T("settings.back"),ghostButton)) settings=false;
    }
    /// <summary>
    /// For any language not listed, including System, it shows the localized "detected" label
    /// followed by the system language name.
    /// </summary>
    string LocaleTag(GameLanguage language) { switch(language){ case GameLanguage.Portuguese:return "pt-BR"; case GameLanguage.English:return "en"; case GameLanguage.Spanish:return "es"; case GameLanguage.French:return "fr"; case GameLanguage.German:return "de"; case GameLanguage.Italian:return "it"; default:return L10n.T("language.detected")+"  •  "+L10n.SystemLanguageName;} }
    /// <summary>
    /// A grid of cards, one per entry in L10n.Options. Choosing a language closes the picker, opens
    /// the language notice and returns at once, so the rest of the grid is not drawn after the
    /// language changes.
    /// </summary>
    void DrawLanguagePicker() {
        GUI.color=new Color(.002f,.004f,.025f,.86f);GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),Texture2D.whiteTexture);
        Rect safe=GameInput.GuiSafeArea; bool compact=safe.height<560f;
        float width=Mathf.Min(1040,safe.width-24),height=Mathf.Min(compact?safe.height-16:700,safe.height-24),left=safe.x+(safe.width-width)*.5f,top=safe.y+(safe.height-height)*.5f;Rect panel=new Rect(left,top,width,height);
        GUI.color=new Color(0,0,.02f,.6f);GUI.Box(new Rect(left+9,top+11,width,height),GUIContent.none,panelStyle);GUI.color=Color.white;GUI.Box(panel,GUIContent.none,panelStyle);AccentBars(panel,compact);
        float pad=compact?22:42;GUI.Label(new Rect(left+pad,top+(compact?13:27),width-pad*2,compact?34:48),L10n.T("language.choose"),panelTitle);
        GUI.Label(new Rect(left+pad,top+(compact?43:72),width-pad*2,compact?22:30),L10n.T("language.choose_hint"),body);
        // Three columns from 620 px wide, otherwise two, with the rows sharing the list height
        // equally. Example: 7 options in 3 columns make 3 rows.
        int columns=width>=620?3:2,rows=Mathf.CeilToInt(L10n.Options.Length/(float)columns);float gap=compact?8:14,firstY=top+(compact?74:118),footerH=compact?55:78,listH=height-footerH-(firstY-top),cardW=(width-pad*2-gap*(columns-1))/columns,cardH=(listH-gap*(rows-1))/rows;
        for(int i=0;i<L10n.Options.Length;i++){
            GameLanguage language=L10n.Options[i];int row=i/columns,column=i%columns;Rect card=new Rect(left+pad+column*(cardW+gap),firstY+row*(cardH+gap),cardW,cardH);bool selected=L10n.Selection==language;
            if(GUI.Button(card,GUIContent.none,selected?languageSelected:languageCard)){ L10n.Select(language);languagePicker=false;languageNotice=true;return; }
            float cardPad=compact?11:17,titleH=compact?23:31,subH=compact?18:24,gapText=compact?1:4;
            float verticalBlock=titleH+gapText+subH,topText=card.y+(card.height-verticalBlock)*.5f;
            string name=language==GameLanguage.System?L10n.T("language.system"):L10n.LanguageName(language);
            GUI.Label(new Rect(card.x+cardPad,topText,card.width-cardPad*2,titleH),name,languageTitle);
            GUI.Label(new Rect(card.x+cardPad,topText+titleH+gapText,card.width-cardPad*2,subH),LocaleTag(language),languageSub);
        }
        float backWidth=Mathf.Min(compact?210:270,width-pad*2),backHeight=compact?40:52;if(GUI.Button(new Rect(left+(width-backWidth)*.5f,top+height-backHeight-(compact?7:14),backWidth,backHeight),"‹   "+L10n.T("settings.back"),ghostButton)) languagePicker=false;
    }
    /// <summary>
    /// Confirms a language change. The System choice uses the automatic-language body and any other
    /// choice the regular one.
    /// </summary>
    void DrawLanguageNotice() {
        GUI.color=new Color(.004f,.007f,.03f,.78f);GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),Texture2D.whiteTexture);
        Rect safe=GameInput.GuiSafeArea; bool compact=safe.height<560f;
        float width=Mathf.Min(GameInput.TouchMode?780:650,safe.width-32),height=Mathf.Min(compact?270:330,safe.height-32),left=safe.x+(safe.width-width)*.5f,top=safe.y+(safe.height-height)*.5f;Rect panel=new Rect(left,top,width,height);
        GUI.color=Color.white;GUI.Box(panel,GUIContent.none,panelStyle);AccentBars(panel,compact);
        GUI.Label(new Rect(left+28,top+(compact?22:36),width-56,compact?38:48),L10n.T("language.changed_title"),panelTitle);
        GUI.Label(new Rect(left+34,top+(compact?66:94),width-68,compact?105:120),L10n.T(L10n.Selection==GameLanguage.System?"language.changed_auto_body":"language.changed_body"),noticeBody);
        float buttonW=Mathf.Min(280,width-64),buttonH=compact?48:58;if(GUI.Button(new Rect(left+(width-buttonW)*.5f,top+height-buttonH-(compact?15:22),buttonW,buttonH),L10n.T("common.ok"),playButton)) languageNotice=false;
    }

    /// <summary>
    /// The frame order matters: styles, background, the page (disabled while a modal is open), then
    /// the modal with input re-enabled, and finally the leaving fade on top.
    /// </summary>
    void OnGUI() {
        Styles();
        float t=Time.realtimeSinceStartup-began;
        Color oldColor=GUI.color;
        DrawBackground(t);
        // Disabling input here makes every control on the page beneath inert while a modal is
        // shown.
        GUI.enabled = !(profileOpen || modeNotice || languagePicker || languageNotice);
        if(settings) DrawSettings();
        else if(courseSelection) DrawCourseSelection();
        else if(modeSelection) DrawModeSelection();
        else if(lobbyPage==LobbyPage.Shop) DrawCharacterShop();
        else if(lobbyPage==LobbyPage.Spins) DrawSpins();
        else if(lobbyPage==LobbyPage.Characters) DrawCharacters();
        else if(lobbyPage==LobbyPage.Pass) DrawPass();
        else DrawPremiumLobby(t);
        GUI.enabled=true;
        // At most one modal is drawn, in the order profile, mode notice, language picker, language
        // notice. The picker is hidden while the language notice is showing.
        if(profileOpen) DrawProfileEditor(); else if(modeNotice) DrawModeNotice(); else if(languagePicker && !languageNotice) DrawLanguagePicker(); else if(languageNotice) DrawLanguageNotice();
        // The white fade follows smoothstep(transition / 0.85), so it is fully opaque exactly when
        // Update spawns the game.
        if(leaving) { float a=Mathf.SmoothStep(0,1,transition/.85f); GUI.color=new Color(1,1,1,a); GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),Texture2D.whiteTexture); }
        GUI.color=oldColor;
    }

    /// <summary>
    /// The render texture is detached from the camera before it is released. Destroying the stage
    /// also removes the runner, lights and camera parented to it.
    /// </summary>
    void OnDestroy() {
        DisposeSpinTextures();
        DisposePremium();
        if (lobbyCamera) lobbyCamera.targetTexture = null;
        if (lobbyRender) { lobbyRender.Release(); Destroy(lobbyRender); }
        if (lobbyStage) Destroy(lobbyStage.gameObject);
        foreach (var mat in lobbyMaterials) if (mat) Destroy(mat);
        foreach (var t in new[] { backgroundGradient, panelFill, surfaceFill, playNormal, playHover, playActive,
            secondaryNormal, secondaryHover, secondaryActive, ghostNormal, ghostHover, selectedFill, sliderFill, thumbFill })
            if (t) Destroy(t);
    }

    /// <summary>
    /// StartMode and StartHexSurvival, the only places that set leaving, each assign this first, so
    /// this initial value is never what Update reads.
    /// </summary>
    bool pendingTutorial = true;
    /// <summary>
    /// -1 makes the first Styles() call take its resize branch.
    /// </summary>
    private int styleWidth = -1, styleHeight = -1;
}
