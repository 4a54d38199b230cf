/*
 * Draws the race scene's immediate-mode GUI and restores global state when the component goes
 * away. Each OnGUI pass draws the pause launcher, the HUD title, the race HUD, the tutorial and
 * finish-waiting overlays, and then either the completion screen or the pause panel. The launcher
 * and panel share pauseMenuOpen, pauseReturnConfirmation and pauseOpenedAt with the pause helpers.
 * The panel has two modes: the main menu and a confirmation step before returning to the lobby.
 * OnDisable and OnDestroy close the pause state so Time.timeScale is not left frozen, and release
 * the runtime textures.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class TumbleRush : MonoBehaviour
{
    /// <summary>
    /// Shared palette for the launcher bars, the panel border and the accent stripes.
    /// </summary>
    private static readonly Color Pink = new Color(1.00f, 0.12f, 0.65f);
    private static readonly Color Cyan = new Color(0.08f, 0.85f, 1.00f);
    private static readonly Color Yellow = new Color(1.00f, 0.73f, 0.08f);
    private static readonly Color Purple = new Color(0.43f, 0.25f, 1.00f);
    private static readonly Color Dark = new Color(0.08f, 0.05f, 0.22f);

    /// <summary>
    /// Each of these tutorial tables has eight entries, so they line up index by index.
    /// </summary>
    private static readonly Color[] TutorialAccents = new Color[] { Cyan, Pink, Yellow, Cyan, Pink, Yellow, Cyan, Pink };
    private static readonly string[] TutorialTitleKeys = new string[] { "tutorial.0.title", "tutorial.1.title", "tutorial.2.title", "tutorial.3.title", "tutorial.4.title", "tutorial.5.title", "tutorial.6.title", "tutorial.7.title" };
    private static readonly string[] TutorialBodyKeys = new string[] { "tutorial.0.body", "tutorial.1.body", "tutorial.2.body", "tutorial.3.body", "tutorial.4.body", "tutorial.5.body", "tutorial.6.body", "tutorial.7.body" };
    private static readonly string[] MobileTutorialBodyKeys = new string[] { "tutorial.mobile.0.body", "tutorial.mobile.1.body", "tutorial.mobile.2.body", "tutorial.mobile.3.body", "tutorial.mobile.4.body", "tutorial.mobile.5.body", "tutorial.mobile.6.body", "tutorial.mobile.7.body" };
    /// <summary>
    /// The inner arrays vary in length, from one label for a single step up to four for WASD.
    /// </summary>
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
    /// <summary>
    /// Defaults to normal speed, so a restore that runs before any pause leaves the game at 1x.
    /// </summary>
    private float timeScaleBeforePause = 1f;
    public bool tutorialMode = true;
    private int humanPlace = 1;
    private int guiWidth = -1;
    private int guiHeight = -1;

    private void DrawPauseLauncher(Rect safe)
    {
        // The launcher is hidden once the race is won or a return to the menu is under way.
        if (won || returningToMenu)
        {
            return;
        }

        Rect button = PauseLauncherRect(safe);
        Color previous = GUI.color;
        // The drop shadow is offset 5 px right and 7 px down at half alpha. The next tint draws a
        // cyan border 2 px wider on every side.
        Tint(new Rect(button.x + 5f, button.y + 7f, button.width, button.height), roundedMask, new Color(0f, 0f, 0.03f, 0.5f));
        Tint(new Rect(button.x - 2f, button.y - 2f, button.width + 4f, button.height + 4f), roundedMask, new Color(Cyan.r, Cyan.g, Cyan.b, 0.82f));
        GUI.color = Color.white;
        // The leading spaces leave room for the three coloured bars, which are drawn over the
        // button's left side afterwards.
        bool pressed = GUI.Button(button, "        " + L10n.T("pause.menu"), pauseMenuButton);
        float barWidth = GameInput.TouchMode ? 31f : 23f;
        float barHeight = GameInput.TouchMode ? 4f : 3f;
        float barX = button.x + (GameInput.TouchMode ? 19f : 16f);
        // The bars sit at offsets 0, 2.35h and 4.7h from barY. With h = 3 on desktop, the stack
        // runs from center − 9 to about center + 8, roughly centred.
        float barY = button.center.y - barHeight * 3f;
        GUI.color = Cyan;
        GUI.DrawTexture(new Rect(barX, barY, barWidth, barHeight), Texture2D.whiteTexture);
        GUI.color = Pink;
        GUI.DrawTexture(new Rect(barX, barY + barHeight * 2.35f, barWidth, barHeight), Texture2D.whiteTexture);
        GUI.color = Yellow;
        GUI.DrawTexture(new Rect(barX, barY + barHeight * 4.7f, barWidth, barHeight), Texture2D.whiteTexture);
        GUI.color = previous;
        // The press is acted on only after GUI.color has been restored, so opening the menu sees
        // the original colour.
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
        // Unscaled time keeps the 0.2 s fade running even when Time.timeScale is 0. At 0.1 s the
        // clamp gives 0.5, and SmoothStep(0, 1, 0.5) is 0.5, so the panel is half faded and 8 px
        // below its final spot.
        float animation = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((Time.unscaledTime - pauseOpenedAt) / 0.2f));
        float width = Mathf.Min(touch ? 760f : 570f, safe.width - 28f);
        float height = confirming ? (touch ? 455f : 405f) : (touch ? 540f : 490f);
        // The clamp keeps the panel inside the safe area. It can then fall below the nominal
        // heights, which triggers the compact layout.
        height = Mathf.Min(height, safe.height - 20f);
        float x = safe.x + (safe.width - width) * 0.5f;
        float y = safe.y + (safe.height - height) * 0.5f + Mathf.Lerp(16f, 0f, animation);
        Color previous = GUI.color;
        GUI.color = new Color(0.003f, 0.006f, 0.03f, 0.72f * animation);
        // Dims the whole screen behind the panel as it fades in.
        GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), Texture2D.whiteTexture);
        Tint(new Rect(x + 11f, y + 14f, width, height), roundedMask, new Color(0f, 0f, 0.02f, 0.68f * animation));
        Tint(new Rect(x - 8f, y - 8f, width + 16f, height + 16f), roundedMask, new Color(Pink.r, Pink.g, Pink.b, 0.2f * animation));
        Tint(new Rect(x, y, width, height), roundedMask, new Color(Pink.r, Pink.g, Pink.b, 0.98f * animation));
        Tint(new Rect(x + 3f, y + 3f, width - 6f, height - 6f), panelFill, new Color(1f, 1f, 1f, animation));
        GUI.color = new Color(Cyan.r, Cyan.g, Cyan.b, animation);
        // Three stripes share the top edge: cyan at 39% of the width, yellow at 17%, and pink
        // filling the rest minus the right margin.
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
            // Stacks both buttons against the panel's bottom edge, leaving a margin of 28 px on
            // desktop or 32 px on touch.
            float firstY = y + height - buttonHeight * 2f - gap - (touch ? 32f : 28f);
            GUI.color = new Color(1f, 1f, 1f, animation);
            if (GUI.Button(new Rect(contentX, firstY, contentWidth, buttonHeight), L10n.T("pause.stay"), pauseSecondaryButton))
            {
                pauseReturnConfirmation = false;
            }
            if (GUI.Button(new Rect(contentX, firstY + buttonHeight + gap, contentWidth, buttonHeight), L10n.T("pause.confirm_return"), premiumButton))
            {
                // Returns at once after restoring the colour, so nothing more of the panel is
                // drawn in the same pass that leaves the scene.
                ReturnToMenu();
                GUI.color = previous; return;
            }
        }
        else
        {
            GUI.Label(new Rect(contentX, y + 66f, contentWidth, 52f), L10n.T("pause.title"), pauseTitle);
            // The nominal heights are 490 and 540, so compact mode only applies when the safe area
            // clamped the height.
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
            // The two audio rows differ only in their boolean argument and are spaced rowGap
            // apart.
            GameAudioSettings.DrawRow(new Rect(contentX, rowY, contentWidth, 48f), true, pauseRowTitle, null, null);
            GameAudioSettings.DrawRow(new Rect(contentX, rowY + rowGap, contentWidth, 48f), false, pauseRowTitle, null, null);
            float sceneButtonY = rowY + rowGap + 48f + (compact ? 12f : 22f);
            GUI.color = new Color(1f, 1f, 1f, animation);
            if (GUI.Button(new Rect(contentX, sceneButtonY, contentWidth, buttonHeight), L10n.T("pause.return_lobby"), pauseSecondaryButton))
            {
                // Only switches modes; the confirmation layout is drawn from the next GUI pass
                // onward.
                pauseReturnConfirmation = true;
            }
        }
        GUI.color = previous;
    }

    private void OnGUI()
    {
        // Runs first so the styles and textures used below are ready.
        PrepareGUI();
        Rect safe = GameInput.GuiSafeArea;
        Rect pauseButton = PauseLauncherRect(safe);
        DrawPauseLauncher(safe);
        if (!won)
        {
            // The HUD title starts 18 px right of the pause button and is capped at 410 px wide.
            float hudX = pauseButton.xMax + 18f;
            float hudWidth = Mathf.Min(410f, safe.xMax - hudX - 24f);
            GUI.Label(new Rect(hudX, safe.y + 12f, hudWidth, 43f), TumbleRushTemplate.Settings.gameTitle, hudTitle);
            if (!tutorialMode)
            {
                // A new style is built each pass. The size is Screen.height / 74 in integer maths,
                // clamped to 12–16; for example, 1080 gives 14.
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
            // The pause panel is drawn last so it covers the HUD and overlays beneath it.
            DrawPausePanel(safe);
        }
    }

    private void OnDisable()
    {
        // If the menu is open, closing it handles the time scale. Otherwise a frozen time scale is
        // reset to 1 so it does not carry over to whatever runs next.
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
        // Pause state is cleared before the runtime textures are destroyed.
        ForceClosePauseState();
        if (roundedMask) Destroy(roundedMask);
        if (panelFill) Destroy(panelFill);
        if (keyFill) Destroy(keyFill);
        if (buttonNormal) Destroy(buttonNormal);
        if (buttonHover) Destroy(buttonHover);
        if (buttonActive) Destroy(buttonActive);
    }

    /// <summary>
    /// Time.time is scaled time, so paused spans with timeScale 0 do not add to the result. Outside
    /// the tutorial, the value reads 0 until the race starts.
    /// </summary>
    public float Elapsed => tutorialMode || raceStarted ? Time.time - start : 0f;
}
