using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class TumbleRush : MonoBehaviour
{
    private static readonly Color Pink = new Color(1.00f, 0.12f, 0.65f);
    private static readonly Color Cyan = new Color(0.08f, 0.85f, 1.00f);
    private static readonly Color Yellow = new Color(1.00f, 0.73f, 0.08f);
    private static readonly Color Purple = new Color(0.43f, 0.25f, 1.00f);
    private static readonly Color Dark = new Color(0.08f, 0.05f, 0.22f);

    private static readonly Color[] TutorialAccents = new Color[] { Cyan, Pink, Yellow, Cyan, Pink, Yellow, Cyan, Pink };
    private static readonly string[] TutorialTitleKeys = new string[] { "tutorial.0.title", "tutorial.1.title", "tutorial.2.title", "tutorial.3.title", "tutorial.4.title", "tutorial.5.title", "tutorial.6.title", "tutorial.7.title" };
    private static readonly string[] TutorialBodyKeys = new string[] { "tutorial.0.body", "tutorial.1.body", "tutorial.2.body", "tutorial.3.body", "tutorial.4.body", "tutorial.5.body", "tutorial.6.body", "tutorial.7.body" };
    private static readonly string[] MobileTutorialBodyKeys = new string[] { "tutorial.mobile.0.body", "tutorial.mobile.1.body", "tutorial.mobile.2.body", "tutorial.mobile.3.body", "tutorial.mobile.4.body", "tutorial.mobile.5.body", "tutorial.mobile.6.body", "tutorial.mobile.7.body" };
    private static readonly string[][] TutorialKeys = new string[][]
    {
        new[] { "W" }, new[] { "W", "A", "S", "D" }, new[] { "A", "D" },
        new[] { "key.space" }, new[] { "A", "D" }, new[] { "W" }, new[] { "A", "D" }, new[] { "W" }
    };
    private static readonly string[][] MobileTutorialKeys = new string[][]
    {
        new[] { "mobile.joystick" }, new[] { "mobile.joystick", "mobile.camera" }, new[] { "mobile.joystick" },
        new[] { "mobile.jump" }, new[] { "mobile.joystick" }, new[] { "mobile.joystick" },
        new[] { "mobile.joystick" }, new[] { "mobile.joystick" }
    };

    private Vector3 checkpoint = new Vector3(-1.19f, 1.55f, -20.5f);
    private readonly List<Player> racers = new List<Player>();
    private readonly Dictionary<Player, Vector3> racerStarts = new Dictionary<Player, Vector3>();
    private readonly Dictionary<Player, int> placements = new Dictionary<Player, int>();
    private readonly Dictionary<Player, bool> pausedMovementStates = new Dictionary<Player, bool>();
    private readonly List<Vector3> finishWaitingSpots = new List<Vector3>();
    private float timeScaleBeforePause = 1f;
    public bool tutorialMode = true;
    private int humanPlace = 1;
    private int guiWidth = -1;
    private int guiHeight = -1;

    private void DrawPauseLauncher(Rect safe)
    {
        // The launcher is hidden once the race is won or a return to the menu is underway.
        if (won || returningToMenu)
        {
            return;
        }

        Rect button = PauseLauncherRect(safe);
        Color previous = GUI.color;
        Tint(new Rect(button.x + 5f, button.y + 7f, button.width, button.height), roundedMask, new Color(0f, 0f, 0.03f, 0.5f));
        Tint(new Rect(button.x - 2f, button.y - 2f, button.width + 4f, button.height + 4f), roundedMask, new Color(Cyan.r, Cyan.g, Cyan.b, 0.82f));
        GUI.color = Color.white;
        // The leading spaces leave room for the three coloured bars drawn over the button.
        bool pressed = GUI.Button(button, "        " + L10n.T("pause.menu"), pauseMenuButton);
        float barWidth = GameInput.TouchMode ? 31f : 23f;
        float barHeight = GameInput.TouchMode ? 4f : 3f;
        float barX = button.x + (GameInput.TouchMode ? 19f : 16f);
        // Starts three bar heights above centre so the three bars, spaced 2.35 bar heights apart,
        // sit roughly centred.
        float barY = button.center.y - barHeight * 3f;
        GUI.color = Cyan;
        GUI.DrawTexture(new Rect(barX, barY, barWidth, barHeight), Texture2D.whiteTexture);
        GUI.color = Pink;
        GUI.DrawTexture(new Rect(barX, barY + barHeight * 2.35f, barWidth, barHeight), Texture2D.whiteTexture);
        GUI.color = Yellow;
        GUI.DrawTexture(new Rect(barX, barY + barHeight * 4.7f, barWidth, barHeight), Texture2D.whiteTexture);
        GUI.color = previous;
        if (pressed)
        {
            OpenPauseMenu();
        }
    }

    private void DrawPausePanel(Rect safe)
    {
        if (!pauseMenuOpen)
        {
            return;
        }

        bool touch = GameInput.TouchMode;
        bool confirming = pauseReturnConfirmation;
        // Uses unscaled time so the fade-in still runs while the game is paused with timeScale at
        // zero.
        float animation = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((Time.unscaledTime - pauseOpenedAt) / 0.2f));
        float width = Mathf.Min(touch ? 760f : 570f, safe.width - 28f);
        float height = confirming ? (touch ? 455f : 405f) : (touch ? 540f : 490f);
        // Clamped to the safe area; the result also decides the compact layout below.
        height = Mathf.Min(height, safe.height - 20f);
        float x = safe.x + (safe.width - width) * 0.5f;
        // Slides the panel up 16 pixels to its resting spot as the fade completes.
        float y = safe.y + (safe.height - height) * 0.5f + Mathf.Lerp(16f, 0f, animation);
        Color previous = GUI.color;
        GUI.color = new Color(0.003f, 0.006f, 0.03f, 0.72f * animation);
        GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), Texture2D.whiteTexture);
        Tint(new Rect(x + 11f, y + 14f, width, height), roundedMask, new Color(0f, 0f, 0.02f, 0.68f * animation));
        Tint(new Rect(x - 8f, y - 8f, width + 16f, height + 16f), roundedMask, new Color(Pink.r, Pink.g, Pink.b, 0.2f * animation));
        Tint(new Rect(x, y, width, height), roundedMask, new Color(Pink.r, Pink.g, Pink.b, 0.98f * animation));
        Tint(new Rect(x + 3f, y + 3f, width - 6f, height - 6f), panelFill, new Color(1f, 1f, 1f, animation));
        GUI.color = new Color(Cyan.r, Cyan.g, Cyan.b, animation);
        GUI.DrawTexture(new Rect(x + 34f, y + 22f, width * 0.39f, 5f), Texture2D.whiteTexture);
        GUI.color = new Color(Yellow.r, Yellow.g, Yellow.b, animation);
        GUI.DrawTexture(new Rect(x + width * 0.46f, y + 22f, width * 0.17f, 5f), Texture2D.whiteTexture);
        GUI.color = new Color(Pink.r, Pink.g, Pink.b, animation);
        GUI.DrawTexture(new Rect(x + width * 0.67f, y + 22f, width * 0.27f - 34f, 5f), Texture2D.whiteTexture);
        GUI.color = new Color(1f, 1f, 1f, animation);
        GUI.Label(new Rect(x + 30f, y + 37f, width - 60f, 26f), L10n.T("pause.subtitle"), pauseOverline);

        float contentX = x + (touch ? 48f : 42f);
        float contentWidth = width - (touch ? 96f : 84f);
        if (confirming)
        {
            GUI.Label(new Rect(contentX, y + 73f, contentWidth, 56f), L10n.T("pause.confirm_title"), pauseTitle);
            GUI.Label(new Rect(contentX, y + 130f, contentWidth, 70f), L10n.T("pause.confirm_body"), pauseBody);
            float gap = touch ? 16f : 13f;
            float buttonHeight = touch ? 64f : 54f;
            // Buttons are laid out from the bottom, so a shorter clamped panel keeps them inside
            // it.
            float firstY = y + height - buttonHeight * 2f - gap - (touch ? 32f : 28f);
            GUI.color = new Color(1f, 1f, 1f, animation);
            if (GUI.Button(new Rect(contentX, firstY, contentWidth, buttonHeight), L10n.T("pause.stay"), pauseSecondaryButton))
            {
                pauseReturnConfirmation = false;
            }
            if (GUI.Button(new Rect(contentX, firstY + buttonHeight + gap, contentWidth, buttonHeight), L10n.T("pause.confirm_return"), premiumButton))
            {
                ReturnToMenu();
                // GUI.color is restored before returning so the colour does not leak into the rest
                // of OnGUI.
                GUI.color = previous; return;
            }
        }
        else
        {
            GUI.Label(new Rect(contentX, y + 66f, contentWidth, 52f), L10n.T("pause.title"), pauseTitle);
            // Below 460 pixels, tighter spacing and shorter buttons keep the audio rows and lobby
            // button inside the panel.
            bool compact = height < 460f;
            float buttonY = y + (compact ? 113f : (touch ? 132f : 124f));
            float buttonHeight = compact ? 44f : (touch ? 68f : 58f);
            GUI.color = new Color(1f, 1f, 1f, animation);
            if (GUI.Button(new Rect(contentX, buttonY, contentWidth, buttonHeight), L10n.T("pause.continue"), premiumButton))
            {
                ClosePauseMenu();
                GUI.color = previous; return;
            }
            float rowY = buttonY + buttonHeight + (compact ? 12f : 20f);
            float rowGap = compact ? 54f : 64f;
            // The first row is passed true and the second false, giving two different audio rows.
            GameAudioSettings.DrawRow(new Rect(contentX, rowY, contentWidth, 48f), true, pauseRowTitle, null, null);
            GameAudioSettings.DrawRow(new Rect(contentX, rowY + rowGap, contentWidth, 48f), false, pauseRowTitle, null, null);
            float sceneButtonY = rowY + rowGap + 48f + (compact ? 12f : 22f);
            GUI.color = new Color(1f, 1f, 1f, animation);
            if (GUI.Button(new Rect(contentX, sceneButtonY, contentWidth, buttonHeight), L10n.T("pause.return_lobby"), pauseSecondaryButton))
            {
                // Only shows the confirmation view; the lobby return happens from the second
                // button there.
                pauseReturnConfirmation = true;
            }
        }
        GUI.color = previous;
    }

    /// <summary>
    /// Order sets the stacking: later draws cover earlier ones, so the pause panel goes over the
    /// HUD and tutorial.
    /// </summary>
    private void OnGUI()
    {
        PrepareGUI();
        Rect safe = GameInput.GuiSafeArea;
        Rect pauseButton = PauseLauncherRect(safe);
        DrawPauseLauncher(safe);
        if (!won)
        {
            float hudX = pauseButton.xMax + 18f;
            // Capped at 410 pixels and kept 24 pixels inside the safe area's right edge.
            float hudWidth = Mathf.Min(410f, safe.xMax - hudX - 24f);
            GUI.Label(new Rect(hudX, safe.y + 12f, hudWidth, 43f), TumbleRushTemplate.Settings.gameTitle, hudTitle);
            if (!tutorialMode)
            {
                // Font size follows screen height, e.g. 1080 / 74 = 14, clamped to 12..16.
                GUIStyle small = new GUIStyle(tutorialSmall) { fontSize = Mathf.Clamp(Screen.height / 74, 12, 16), normal = { textColor = Cyan } };
                GUI.Label(new Rect(hudX, safe.y + 48f, hudWidth, 25f), L10n.T(OfflineCourseCatalog.TitleKey(courseIndex)), small);
            }
        }
        DrawRaceHud(safe);
        DrawTutorial();
        DrawFinishWaiting(safe);
        if (won)
        {
            DrawCompletion();
        }
        else
        {
            DrawPausePanel(safe);
        }
    }

    /// <summary>
    /// Closing the menu here keeps a disabled component from leaving the game frozen; failing that,
    /// a zero timeScale is still reset to 1.
    /// </summary>
    private void OnDisable()
    {
        if (Application.isPlaying && pauseMenuOpen)
        {
            ClosePauseMenu();
        }
        else if (Application.isPlaying && Time.timeScale <= 0f)
        {
            Time.timeScale = 1f;
        }
    }

    private void OnDestroy()
    {
        // Clears pause state before the textures are destroyed.
        ForceClosePauseState();
        if (roundedMask) Destroy(roundedMask);
        if (panelFill) Destroy(panelFill);
        if (keyFill) Destroy(keyFill);
        if (buttonNormal) Destroy(buttonNormal);
        if (buttonHover) Destroy(buttonHover);
        if (buttonActive) Destroy(buttonActive);
    }

    /// <summary>
    /// Reads zero before the race starts, except in tutorial mode.
    /// </summary>
    public float Elapsed => tutorialMode || raceStarted ? Time.time - start : 0f;
}

/// <summary>Static, stable definitions only. A Unity surface cannot affect identity, cost, or resources.</summary>
public sealed class CharacterDefinition
{
    public string Id { get; private set; }
    public string Name => CharacterText.T("characters." + Id + ".name");
    public string Description => CharacterText.T("characters." + Id + ".description");
    public int PriceCoins { get; private set; }
    public string PrefabResourcePath { get; private set; }
    public string PortraitResourcePath { get; private set; }

    public CharacterDefinition(string id, int priceCoins, string prefabResourcePath, string portraitResourcePath)
    {
        // An ID is required because it forms both the save entry and the text keys.
        if (string.IsNullOrEmpty(id)) throw new System.ArgumentException("A stable character ID is required.", "id");
        if (priceCoins < 0) throw new System.ArgumentOutOfRangeException("priceCoins");
        Id = id;
        PriceCoins = priceCoins;
        PrefabResourcePath = prefabResourcePath;
        PortraitResourcePath = portraitResourcePath;
    }
}

public static class CharacterCatalog
{
    public const string DefaultId = "gelatinoso";
    /// <summary>
    /// Wrapped read-only so callers of All cannot reorder or replace entries, which would change
    /// saved ownership order.
    /// </summary>
    private static readonly IReadOnlyList<CharacterDefinition> definitions = System.Array.AsReadOnly(new[]
    {
        new CharacterDefinition("gelatinoso", 0, "MeshyRunner", "Characters/Portraits/Gelatinoso"),
        new CharacterDefinition("cartoon-boy", 500, "Characters/CartoonBoy", "Characters/Portraits/CartoonBoy"),
        new CharacterDefinition("tiny-builder", 500, "Characters/TinyBuilder", "Characters/Portraits/TinyBuilder"),
        new CharacterDefinition("tiny-doctor", 500, "Characters/TinyDoctor", "Characters/Portraits/TinyDoctor")
    });

    public static IReadOnlyList<CharacterDefinition> All => definitions;
    public static CharacterDefinition Get(string id)
    {
        if (string.IsNullOrEmpty(id)) return null;
        for (int i = 0; i < definitions.Count; i++)
            if (string.Equals(definitions[i].Id, id, System.StringComparison.Ordinal)) return definitions[i];
        return null;
    }
}

/// <summary>Thin local device persistence boundary; validation lives in CharacterInventory.</summary>
public sealed class PlayerPrefsCharacterSaveStore : ICharacterSaveStore
{
    public string GetString(string key, string defaultValue) { return PlayerPrefs.GetString(key, defaultValue); }
    public void SetString(string key, string value) { PlayerPrefs.SetString(key, value); }
    public void Save() { PlayerPrefs.Save(); }
}

public sealed class MemoryCharacterSaveStore : ICharacterSaveStore
{
    /// <summary>
    /// Ordinal keys match the case-sensitive lookups of the real store.
    /// </summary>
    private readonly Dictionary<string, string> values = new Dictionary<string, string>(System.StringComparer.Ordinal);
    public int WriteCount { get; private set; }
    public int SaveCount { get; private set; }
    public string GetString(string key, string defaultValue) { return values.TryGetValue(key, out string value) ? value : defaultValue; }
    public void SetString(string key, string value) { values[key] = value; WriteCount++; }
    public void Save() { SaveCount++; }
}

/// <summary>Transactional owner of local economy, inventory, and equipped character understanding.</summary>
public sealed class CharacterInventory
{
    public const string SaveKey = "TumbleRush.Characters.LocalInventory.v1";
    public const int DataVersion = 1;
    public const int StartingCoins = 1250;
    private readonly ICharacterSaveStore store;
    private HashSet<string> ownedIds = new HashSet<string>(System.StringComparer.Ordinal);
    private int coins = StartingCoins;
    private string selectedId = CharacterCatalog.DefaultId;
    private SpinSaveData spin = new SpinSaveData();

    public int Coins => coins;
    /// <summary>
    /// Falls back to the default if the stored selection is no longer owned or known.
    /// </summary>
    public string SelectedId => Owns(selectedId) ? selectedId : CharacterCatalog.DefaultId;

    public CharacterInventory(ICharacterSaveStore store)
    {
        if (store == null) throw new System.ArgumentNullException("store");
        this.store = store;
        // The default character is always owned, even before any save is loaded.
        ownedIds.Add(CharacterCatalog.DefaultId);
        Load();
    }

    /// <summary>
    /// Requires the ID to exist in the catalog as well as in the owned set; a null or empty ID is
    /// never owned.
    /// </summary>
    public bool Owns(string id) { return CharacterCatalog.Get(id) != null && ownedIds.Contains(id); }
    public bool TryEquip(string id)
    {
        if (!Owns(id)) return false;
        // Equipping the already selected character returns true without writing to the store.
        if (SelectedId == id) return true;
        Commit(coins, ownedIds, id);
        return true;
    }
    public CharacterPurchaseResult TryPurchase(string id)
    {
        var definition = CharacterCatalog.Get(id);
        if (definition == null) return CharacterPurchaseResult.UnknownCharacter;
        if (Owns(id)) return CharacterPurchaseResult.AlreadyOwned;
        // Equal coins and price is enough; the balance can reach exactly zero.
        if (coins < definition.PriceCoins) return CharacterPurchaseResult.InsufficientCoins;
        // Works on a copy so ownedIds changes only through Commit, after the save succeeds.
        var nextOwned = new HashSet<string>(ownedIds, System.StringComparer.Ordinal);
        nextOwned.Add(id);
        Commit(coins - definition.PriceCoins, nextOwned, SelectedId);
        return CharacterPurchaseResult.Success;
    }

    /// <summary>
    /// Any missing, malformed or other-version save leaves the starting values: StartingCoins, only
    /// the default character, default selection.
    /// </summary>
    private void Load()
    {
        string json = store.GetString(SaveKey, null);
        if (string.IsNullOrWhiteSpace(json)) return;
        SaveData data;
        try { data = JsonUtility.FromJson<SaveData>(json); }
        catch (System.ArgumentException) { return; }
        if (data == null || data.version != DataVersion) return;
        // Negative saved coins are clamped to zero.
        coins = System.Math.Max(0, data.coins);
        if (data.ownedIds != null)
            for (int i = 0; i < data.ownedIds.Length; i++)
                if (CharacterCatalog.Get(data.ownedIds[i]) != null) ownedIds.Add(data.ownedIds[i]);
        // Runs after ownedIds is filled, so Owns can see the loaded characters.
        selectedId = Owns(data.selectedId) ? data.selectedId : CharacterCatalog.DefaultId;
        if (data.spin != null) spin = data.spin;
    }

    /// <summary>
    /// Writes and saves the store before updating fields, so if serialization or the store throws,
    /// in-memory state stays as it was.
    /// </summary>
    private void Commit(int nextCoins, HashSet<string> nextOwned, string nextSelected, SpinSaveData nextSpin = null)
    {
        // Owned IDs are written in catalog order, which keeps the saved JSON stable regardless of
        // HashSet iteration order.
        var ordered = new List<string>();
        foreach (var definition in CharacterCatalog.All)
            if (nextOwned.Contains(definition.Id)) ordered.Add(definition.Id);
        // A null nextSpin keeps the current spin data, so purchases and equips never reset daily
        // spin state.
        var data = new SaveData { version = DataVersion, coins = nextCoins, ownedIds = ordered.ToArray(), selectedId = nextSelected, spin = nextSpin ?? spin };
        store.SetString(SaveKey, JsonUtility.ToJson(data));
        store.Save();
        coins = nextCoins; ownedIds = nextOwned; selectedId = nextSelected; spin = data.spin;
    }

    [System.Serializable] private sealed class SaveData
    {
        public int version; public int coins; public string selectedId; public string[] ownedIds;
        public SpinSaveData spin;
    }

    /// <summary>
    /// A null reserved list counts as owning no abilities.
    /// </summary>
    public bool OwnsAbility(string id) { return SpinCatalog.KnownAbility(id) && System.Array.IndexOf(spin.reservedAbilities ?? System.Array.Empty<string>(), id) >= 0; }
    public bool CanSpin(SpinWheel wheel, System.DateTimeOffset utc)
    {
        if (!SpinCatalog.Valid(wheel)) return false;
        string scheduled = SpinCatalog.Configuration.oneSharedDailySpin
            ? spin.sharedDay
            : wheel == SpinWheel.Skins ? spin.skinDay : spin.abilityDay;
        // A day key strictly greater than the stored one allows a spin; a missing or invalid
        // stored key also allows it, so a fresh save can always spin. Ordinal comparison assumes
        // the key format sorts chronologically.
        return !BrasiliaSpinDay.Valid(scheduled) || string.CompareOrdinal(BrasiliaSpinDay.Key(utc), scheduled) > 0;
    }

    public SpinResult TrySpin(SpinWheel wheel, System.DateTimeOffset utc, double sample, out SpinReceipt receipt)
    {
        receipt = null;
        if (!SpinCatalog.Valid(wheel)) return SpinResult.InvalidCatalog;
        if (!CanSpin(wheel, utc)) return SpinResult.DailyUsed;
        int index = SpinCatalog.Pick(wheel, sample);
        var reward = SpinCatalog.Rewards(wheel)[index];
        bool duplicate = wheel == SpinWheel.Skins ? Owns(reward.id) : OwnsAbility(reward.id);
        var nextOwned = new HashSet<string>(ownedIds, System.StringComparer.Ordinal);
        // Copies so a failed commit leaves the stored list untouched.
        var reserved = new List<string>(spin.reservedAbilities ?? System.Array.Empty<string>());
        if (wheel == SpinWheel.Skins) nextOwned.Add(reward.id);
        else if (!duplicate) reserved.Add(reward.id);
        // The same key is written to sharedDay on every spin, so switching oneSharedDailySpin on
        // later still sees today's spin.
        string key = BrasiliaSpinDay.Key(utc);
        var nextSpin = new SpinSaveData
        {
            skinDay = wheel == SpinWheel.Skins ? key : spin.skinDay,
            abilityDay = wheel == SpinWheel.Abilities ? key : spin.abilityDay,
            sharedDay = key,
            lastRewardId = reward.id,
            reservedAbilities = reserved.ToArray()
        };
        // Coins are granted only for a duplicate skin; a duplicate ability grants nothing and is
        // not added again to the reserved list.
        int granted = duplicate && wheel == SpinWheel.Skins ? reward.duplicateCoins : 0;
        // Widening to long before adding keeps a large balance from wrapping negative; the sum is
        // capped at int.MaxValue.
        int nextCoins = (int)System.Math.Min((long)int.MaxValue, (long)coins + granted);
        // Recomputed so the receipt reports what was actually credited after the cap, e.g. coins
        // 2147483600 plus 100 grants only 47.
        granted = nextCoins - coins;
        // The spin commits with the current SelectedId, so a skin won on the wheel is owned but
        // not equipped.
        Commit(nextCoins, nextOwned, SelectedId, nextSpin);
        receipt = new SpinReceipt { wheel = wheel, reward = reward, index = index, duplicate = duplicate, coinsGranted = granted };
        return SpinResult.Success;
    }
}

/// <summary>Static facade for the current immediate vertical slice.</summary>
public static class LocalCharacterInventory
{
    private static CharacterInventory current;
    private static readonly System.Random spinRandom = new System.Random();
    /// <summary>
    /// Created lazily on first access and reused afterwards.
    /// </summary>
    private static CharacterInventory Current
    {
        get { if (current == null) current = new CharacterInventory(new PlayerPrefsCharacterSaveStore()); return current; }
    }
    public static string SelectedId => Current.SelectedId;
    public static int Coins => Current.Coins;
    public static bool Owns(string id) { return Current.Owns(id); }
    public static bool TryEquip(string id) { return Current.TryEquip(id); }
    public static CharacterPurchaseResult TryPurchase(string id) { return Current.TryPurchase(id); }
    public static bool OwnsAbility(string id) { return Current.OwnsAbility(id); }
    public static bool CanSpin(SpinWheel wheel) { return Current.CanSpin(wheel, System.DateTimeOffset.UtcNow); }
    public static SpinResult TrySpin(SpinWheel wheel, out SpinReceipt receipt)
    {
        return Current.TrySpin(wheel, System.DateTimeOffset.UtcNow, spinRandom.NextDouble(), out receipt);
    }
    /// <summary>
    /// Clears the cached instance at subsystem registration, so a play session with domain reload
    /// disabled does not reuse a stale inventory.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetCachedInstance() { current = null; }
}
