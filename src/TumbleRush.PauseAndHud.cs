/*
 * Draws the in-game IMGUI overlays (tutorial card, race HUD with countdown and GO cue,
 * finish-waiting spectator panel, completion panel, floating bot names) and runs the pause
 * lifecycle. Opening the pause menu snapshots each racer's movement flag, disables movement and
 * input, and sets timeScale to 0. Closing it restores the time scale and movement, then shifts the
 * unscaled timestamps countdownEnds, goVisibleUntil and tutorialChanged by the pause length.
 * ForceClosePauseState and RecoverInterruptedPause leave pause without that normal path. Panel
 * fades run on unscaled time, so they keep animating while the game is frozen.
 */
using UnityEngine;

public partial class TumbleRush : MonoBehaviour
{
    /// <summary>
    /// Shows only in tutorial mode, before a win and while a player exists. revealT eases from 0 to
    /// 1 over .38 s after tutorialChanged, and every alpha below is multiplied by it so the whole
    /// card fades in. The width is 62% of the safe area clamped to 520–790 but never wider than
    /// safe.width-32. For example, a safe width of 1000 gives 620, while 400 clamps to 520 and then
    /// drops to 368.
    /// </summary>
    void DrawTutorial()
    {
        if (!tutorialMode || won || !player) return;
        float revealT = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((Time.unscaledTime - tutorialChanged) / .38f));
        Rect safe = GameInput.GuiSafeArea;
        float w = Mathf.Min(Mathf.Clamp(safe.width * .62f, 520f, 790f), safe.width - 32f), h = 166f;
        float x = safe.x + (safe.width - w) * .5f;
        // The card slides down from 18 to 38 px below the safe top as it reveals.
        float y = safe.y + Mathf.Lerp(18f, 38f, revealT);
        Color accent = TutorialAccents[tutorialStep];
        Color old = GUI.color;
        // The layers go from offset shadow to faint glow to accent border to an inner fill inset 2
        // px; each draw covers the one before, so this order matters.
        Tint(new Rect(x + 8f, y + 11f, w, h), roundedMask, new Color(0f, 0f, .04f, .48f * revealT));
        Tint(new Rect(x - 7f, y - 7f, w + 14f, h + 14f), roundedMask, new Color(accent.r, accent.g, accent.b, .12f * revealT));
        Tint(new Rect(x, y, w, h), roundedMask, new Color(accent.r, accent.g, accent.b, .96f * revealT));
        Tint(new Rect(x + 2f, y + 2f, w - 4f, h - 4f), panelFill, new Color(1, 1, 1, revealT));
        // Mathf.Repeat wraps the scrolling position into [0, w-115), so the 72 px highlight
        // crosses the top edge and jumps back. Because it runs on unscaled time it keeps moving
        // during pause.
        float sweepX = x + 18f + Mathf.Repeat(Time.unscaledTime * 95f, w - 115f);
        GUI.color = new Color(accent.r, accent.g, accent.b, .55f * revealT);
        GUI.DrawTexture(new Rect(sweepX, y + 3f, 72f, 3f), Texture2D.whiteTexture);
        GUI.color = new Color(Pink.r, Pink.g, Pink.b, .7f * revealT);
        GUI.DrawTexture(new Rect(x + w - 118f, y + 18f, 76f, 5f), Texture2D.whiteTexture);
        GUI.color = new Color(Yellow.r, Yellow.g, Yellow.b, .82f * revealT);
        GUI.DrawTexture(new Rect(x + w - 82f, y + 28f, 40f, 4f), Texture2D.whiteTexture);
        Tint(new Rect(x + 23f, y + 37f, 58f, 58f), roundedMask, new Color(0f, 0f, .04f, .42f * revealT));
        Tint(new Rect(x + 20f, y + 34f, 58f, 58f), roundedMask, new Color(accent.r, accent.g, accent.b, revealT));
        // The badge shows the one-based step number padded to two digits, e.g. index 2 shows "03".
        GUI.color = new Color(1, 1, 1, revealT); GUI.Label(new Rect(x + 20f, y + 34f, 58f, 58f), (tutorialStep + 1).ToString("00"), tutorialNumber);
        float guideX = x + 98f;
        GUI.color = new Color(accent.r, accent.g, accent.b, revealT);
        // The step total comes from TutorialTitleKeys.Length, so that array sets the step count
        // and the body and key arrays are indexed by the same tutorialStep.
        GUI.Label(new Rect(guideX, y + 12f, w - 220f, 24f), L10n.T("tutorial.guide") + "  •  " + (tutorialStep + 1) + " " + L10n.T("tutorial.of") + " " + TutorialTitleKeys.Length, tutorialSmall);
        GUI.color = new Color(1, 1, 1, revealT);
        GUI.Label(new Rect(guideX, y + 34f, w - 135f, 38f), L10n.T(TutorialTitleKeys[tutorialStep]), tutorialTitle);
        // Touch mode swaps in the mobile body text and key lists for the same step index.
        GUI.Label(new Rect(guideX, y + 70f, w - 130f, 44f), L10n.T((GameInput.TouchMode ? MobileTutorialBodyKeys : TutorialBodyKeys)[tutorialStep]), tutorialBody);
        float kx = guideX, ky = y + 116f;
        foreach (var raw in (GameInput.TouchMode ? MobileTutorialKeys : TutorialKeys)[tutorialStep])
        {
            // Entries starting with "key." or "mobile." are localization keys; any other entry is
            // shown literally.
            string keyText = raw.StartsWith("key.") || raw.StartsWith("mobile.") ? L10n.T(raw) : raw;
            // Chip width is text width plus 28 px of padding, clamped to 45–150. Chips run left to
            // right with a 9 px gap and never wrap.
            float kw = Mathf.Clamp(tutorialKey.CalcSize(new GUIContent(keyText)).x + 28f, 45f, 150f);
            Tint(new Rect(kx + 3f, ky + 4f, kw, 37f), roundedMask, new Color(0, 0, .03f, .55f * revealT));
            Tint(new Rect(kx, ky, kw, 37f), roundedMask, new Color(accent.r, accent.g, accent.b, .9f * revealT));
            Tint(new Rect(kx + 2f, ky + 2f, kw - 4f, 33f), keyFill, new Color(1, 1, 1, revealT));
            GUI.color = new Color(1, 1, 1, revealT); GUI.Label(new Rect(kx, ky, kw, 35f), keyText, tutorialKey); kx += kw + 9f;
        }
        // The progress dots sit 16 px apart and end 24 px inside the right edge, e.g. 5 steps
        // start at x+w-104. Dots up to and including the current step use the accent colour.
        float dotsStart = x + w - 24f - TutorialTitleKeys.Length * 16;
        for (int i = 0; i < TutorialTitleKeys.Length; i++)
        {
            Color dot = i <= tutorialStep ? accent : new Color(.22f, .3f, .5f, 1f);
            Tint(new Rect(dotsStart + i * 16, y + 132f, 10f, 10f), roundedMask, new Color(dot.r, dot.g, dot.b, (i <= tutorialStep ? .95f : .48f) * revealT));
        }
        GUI.color = old;
    }

    /// <summary>
    /// Pause is closed first so timeScale is live again, then every mode's state, the result flags
    /// and the placements are reset. Each racer is teleported to its recorded start and any bot
    /// brain is reseeded with its start x. Tutorial mode starts at once with movement on; a race
    /// rotates bot profiles and runs a countdown instead.
    /// </summary>
    void RestartCurrentMode()
    {
        ForceClosePauseState();
        ResetTidalTrail(); ResetBalanceBay();
        ResetJungleRoll(); ResetOverUnder(); ResetSpinCircuit(); ResetFrostPeaks(); ResetEmberRun();
        won = false; waitingForFinishers = false; spectatedRacer = null; finishWaitingStarted = 0f; returningToMenu = false; placements.Clear(); humanPlace = 1;
        tutorialStep = 0; tutorialChanged = Time.unscaledTime;
        foreach (Player racer in racers) { racer.finishTime = 0f; racer.ClearQualification(); racer.Teleport(racerStarts[racer]); racer.GetComponent<OfflineRaceBot>()?.ResetBrain(racerStarts[racer].x); }
        cameraRig?.SetRaceStartView(player ? player.transform : null);
        // The tutorial skips the countdown and stamps start with scaled Time.time.
        if (tutorialMode) { start = Time.time; player.SetMovementEnabled(true); mobileControls?.SetGameplayEnabled(true); }
        else { RotateBotProfiles(); BeginRaceCountdown(); }
    }

    /// <summary>
    /// Does nothing if the menu is already open, the race is won, or a menu return is underway.
    /// </summary>
    void OpenPauseMenu()
    {
        if (pauseMenuOpen || won || returningToMenu) return;
        pauseMenuOpen = true; pauseReturnConfirmation = false; pauseOpenedAt = Time.unscaledTime;
        // If time is already frozen, 1 is stored instead, so closing never restores a zero time
        // scale.
        timeScaleBeforePause = Time.timeScale > 0f ? Time.timeScale : 1f;
        // This per-racer snapshot is what ClosePauseMenu restores; destroyed racers are skipped.
        pausedMovementStates.Clear();
        foreach (var racer in racers)
        {
            if (!racer) continue;
            pausedMovementStates[racer] = racer.MovementEnabled;
            racer.SetMovementEnabled(false);
        }
        cameraRig?.SetGameplayInput(false); mobileControls?.SetGameplayEnabled(false); GameInput.ResetTouch();
        // A timeScale of 0 freezes scaled time and physics, while overlays driven by unscaledTime
        // keep running.
        Time.timeScale = 0f;
    }

    void ClosePauseMenu()
    {
        if (!pauseMenuOpen) return;
        float pauseDuration = Mathf.Max(0f, Time.unscaledTime - pauseOpenedAt);
        Time.timeScale = timeScaleBeforePause > 0f ? timeScaleBeforePause : 1f;
        // The snapshot is preferred; if no snapshot racer still exists, movement is recomputed
        // from race state.
        if (!RestorePausedMovementSnapshot()) RestoreExpectedRaceMovement();
        pausedMovementStates.Clear();
        // These timestamps use unscaled time, so they are pushed forward by the pause length. For
        // example, a countdown with 2 s left when paused for 4 s still has 2 s left on resume.
        // goVisibleUntil only moves if it is set.
        if (!raceStarted) countdownEnds += pauseDuration;
        if (goVisibleUntil > 0f) goVisibleUntil += pauseDuration;
        tutorialChanged += pauseDuration;
        pauseMenuOpen = false; pauseReturnConfirmation = false;
        // While waiting for finishers the camera goes back to the spectator setup instead of
        // gameplay input.
        if (waitingForFinishers) ApplyWaitingCamera();
        else cameraRig?.SetGameplayInput(true);
        // Touch controls return only when the player may move: in the tutorial or after the start,
        // and not while spectating.
        mobileControls?.SetGameplayEnabled((tutorialMode || raceStarted) && !waitingForFinishers); GameInput.ResetTouch();
    }

    /// <summary>
    /// Returns true if at least one snapshot racer still exists. Finished racers stay disabled even
    /// if they could move when the game paused.
    /// </summary>
    bool RestorePausedMovementSnapshot()
    {
        bool restored = false;
        foreach (var entry in pausedMovementStates)
        {
            if (!entry.Key) continue;
            entry.Key.SetMovementEnabled(!HasFinished(entry.Key) && entry.Value);
            restored = true;
        }
        return restored;
    }

    /// <summary>
    /// Derives movement from state alone. A racer can move only when nothing is won, no menu return
    /// is underway, it hasn't finished, and it is in the tutorial or the race has started; during a
    /// countdown every racer stays frozen.
    /// </summary>
    void RestoreExpectedRaceMovement()
    {
        foreach (var racer in racers)
        {
            if (!racer) continue;
            bool enabled = !won && !returningToMenu && !HasFinished(racer) && (tutorialMode || raceStarted);
            racer.SetMovementEnabled(enabled);
        }
    }

    void RecoverInterruptedPause()
    {
        // An open menu with an empty snapshot, or a closed menu with frozen time, counts as an
        // inconsistent state; any other state returns early.
        bool invalidOpenState = pauseMenuOpen && pausedMovementStates.Count == 0;
        bool invalidClosedState = !pauseMenuOpen && Time.timeScale <= 0f;
        if (!invalidOpenState && !invalidClosedState) return;
        Debug.LogWarning("[TumbleRush] Pause state was interrupted by a script reload; gameplay input was restored without restarting Play Mode.");
        // If the menu wasn't open, the duration is 0 and the timers are not shifted. Movement is
        // always recomputed here rather than taken from the snapshot.
        float pauseDuration = pauseMenuOpen ? Mathf.Max(0f, Time.unscaledTime - pauseOpenedAt) : 0f;
        Time.timeScale = timeScaleBeforePause > 0f ? timeScaleBeforePause : 1f;
        if (!raceStarted) countdownEnds += pauseDuration;
        if (goVisibleUntil > 0f) goVisibleUntil += pauseDuration;
        tutorialChanged += pauseDuration;
        pauseMenuOpen = false; pauseReturnConfirmation = false; pausedMovementStates.Clear();
        RestoreExpectedRaceMovement();
        if (waitingForFinishers) ApplyWaitingCamera();
        else cameraRig?.SetGameplayInput(!won && !returningToMenu);
        // Unlike ClosePauseMenu, input is also held off once the race is won or a menu return has
        // begun.
        mobileControls?.SetGameplayEnabled(!won && !returningToMenu && (tutorialMode || raceStarted) && !waitingForFinishers);
        GameInput.ResetTouch();
    }

    /// <summary>
    /// Used before restart and menu return. It restores time but doesn't shift timers or re-enable
    /// camera and touch input. If the game isn't paused but time is frozen, it resets timeScale to
    /// 1. Movement is recomputed only when paused and no snapshot racer remained.
    /// </summary>
    void ForceClosePauseState()
    {
        bool wasPaused = pauseMenuOpen;
        if (wasPaused) Time.timeScale = timeScaleBeforePause > 0f ? timeScaleBeforePause : 1f;
        else if (Time.timeScale <= 0f) Time.timeScale = 1f;
        bool restored = wasPaused && RestorePausedMovementSnapshot();
        pauseMenuOpen = false; pauseReturnConfirmation = false; pausedMovementStates.Clear(); GameInput.ResetTouch();
        if (wasPaused && !restored) RestoreExpectedRaceMovement();
    }

    void ReturnToMenu()
    {
        // Later calls return early, so the menu object is created only once.
        if (returningToMenu) return;
        ForceClosePauseState();
        returningToMenu = true; cameraRig?.SetGameplayInput(false);
        if (cameraRig) Destroy(cameraRig); if (worldRoot) Destroy(worldRoot.gameObject);
        // A new MainMenu object is created and then this object is destroyed; Unity's Destroy
        // takes effect at the end of the frame.
        new GameObject("Main Menu").AddComponent<MainMenu>(); Destroy(gameObject);
    }

    /// <summary>
    /// Mode-specific completion drawers get the first chance; if one returns true, the generic
    /// panel is skipped. remaining is CompletionDelay minus the time since completionChanged,
    /// floored at 0. For example, a delay of 6 with 2.3 s elapsed gives 3.7, which shows as "4" in
    /// the hint.
    /// </summary>
    void DrawCompletion()
    {
        if (DrawTidalTrailCompletion()) return;
        if (DrawBalanceBayCompletion()) return;
        if (DrawJungleRollCompletion()) return;
        float revealT = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((Time.unscaledTime - completionChanged) / .32f));
        float remaining = Mathf.Max(0f, CompletionDelay - (Time.unscaledTime - completionChanged));
        var safe = GameInput.GuiSafeArea;
        float w = Mathf.Min(560f, safe.width * .76f);
        float h = Mathf.Min(292f, safe.height - 24f);
        float x = safe.x + (safe.width - w) * .5f;
        float y = safe.y + (safe.height - h) * .5f;
        Color old = GUI.color;
        GUI.color = new Color(.005f, .008f, .035f, .48f * revealT);
        // The dim layer covers the full Screen, not the safe area, so notch regions are darkened
        // too.
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.whiteTexture);
        Tint(new Rect(x + 10f, y + 13f, w, h), roundedMask, new Color(0f, 0f, .02f, .62f * revealT));
        Tint(new Rect(x - 9f, y - 9f, w + 18f, h + 18f), roundedMask, new Color(Pink.r, Pink.g, Pink.b, .16f * revealT));
        Tint(new Rect(x, y, w, h), roundedMask, new Color(Pink.r, Pink.g, Pink.b, .98f * revealT));
        Tint(new Rect(x + 3f, y + 3f, w - 6f, h - 6f), panelFill, new Color(1, 1, 1, revealT));
        GUI.color = new Color(Cyan.r, Cyan.g, Cyan.b, revealT); GUI.DrawTexture(new Rect(x + 34, y + 23, w * .36f, 5), Texture2D.whiteTexture);
        GUI.color = new Color(Yellow.r, Yellow.g, Yellow.b, revealT); GUI.DrawTexture(new Rect(x + w * .44f, y + 23, w * .2f, 5), Texture2D.whiteTexture);
        GUI.color = new Color(Pink.r, Pink.g, Pink.b, revealT); GUI.DrawTexture(new Rect(x + w * .68f, y + 23, w * .25f - 34f, 5), Texture2D.whiteTexture);
        string title = tutorialMode ? TumbleRushTemplate.Settings.studioName : TumbleRushTemplate.Settings.gameTitle;
        GUI.color = new Color(Cyan.r, Cyan.g, Cyan.b, revealT);
        GUI.Label(new Rect(x + 35, y + 40, w - 70, 24), title + "  •  " + L10n.T(tutorialMode ? "completion.training_header" : "completion.result_header"), tutorialSmall);
        GUI.color = new Color(1, 1, 1, revealT);
        GUI.Label(new Rect(x + 28, y + 68f, w - 56, 52), L10n.T(tutorialMode ? "completion.tutorial_complete" : "completion.reached"), completionTitle);
        // The race result formats the human's place, the racer count and the player's finish time
        // to one decimal.
        string result = tutorialMode ? L10n.T("completion.training_body") : string.Format(L10n.T("race.result_body"), humanPlace, racers.Count, player.finishTime.ToString("0.0"));
        GUI.Label(new Rect(x + 38, y + 119, w - 76, 38f), result, completionBody);
        GUI.color = new Color(1, 1, 1, revealT);
        float buttonW = Mathf.Min(290f, w - 80f);
        if (GUI.Button(new Rect(x + (w - buttonW) * .5f, y + 174f, buttonW, 56f), L10n.T(tutorialMode ? "completion.proceed" : "completion.play_again"), premiumButton))
        {
            // In tutorial mode the button goes to the menu; in a race it restarts the same mode.
            if (tutorialMode) ReturnToMenu();
            else RestartCurrentMode();
        }
        string hint = string.Format(L10n.T(tutorialMode ? "completion.auto_hint" : "completion.restart_hint"), Mathf.CeilToInt(remaining));
        GUI.color = new Color(.62f, .75f, .92f, revealT);
        GUI.Label(new Rect(x + 40f, y + 239f, w - 80f, 22f), hint, tutorialHint);
        if (tutorialMode)
        {
            float barW = w - 80f;
            Tint(new Rect(x + 40f, y + 270f, barW, 5f), roundedMask, new Color(.14f, .2f, .4f, .8f * revealT));
            // The bar shrinks as remaining falls, e.g. 3 of 6 s left gives half width. Zero-width
            // draws are skipped.
            float fill = barW * Mathf.Clamp01(remaining / CompletionDelay);
            if (fill > 0) Tint(new Rect(x + 40f, y + 270f, fill, 5f), roundedMask, new Color(Cyan.r, Cyan.g, Cyan.b, revealT));
        }
        GUI.color = old;
    }
    void DrawRaceHud(Rect safe)
    {
        // The short-circuit || stops at the first mode HUD that reports it handled drawing.
        bool handledByMode = DrawTidalTrailHud(safe) || DrawBalanceBayHud(safe) || DrawJungleRollHud(safe);
        if (tutorialMode || !player) return;
        if (!won && !handledByMode)
        {
            // While waiting for others, the clock freezes on the player's finish time.
            float shownTime = waitingForFinishers ? player.finishTime : Elapsed;
            GUI.Label(new Rect(safe.xMax - 280f, safe.y + 18f, 250f, 40f), L10n.T("hud.time") + "  " + shownTime.ToString("0.0") + "s", label);
            // Font size is Screen.height/42 in integer division, clamped to 18–26, e.g. 1080 gives
            // 25.
            GUIStyle placeStyle = new GUIStyle(label) { alignment = TextAnchor.MiddleCenter, fontSize = Mathf.Clamp(Screen.height / 42, 18, 26) };
            GUI.Label(new Rect(safe.x + (safe.width - 290f) * .5f, safe.y + 18f, 290f, 42f), string.Format(L10n.T("race.position"), CurrentPlace(player), racers.Count), placeStyle);
            DrawRacerNames();
        }
        string cue = null, subtitle = null; float scale = 1f;
        // The digit is the ceiling of the time left but at least 1, so 0.2 s shows "1" and never
        // "0". The scale pulses from 0.88 to 1.0 as the sine of the fractional second, peaking at
        // .5.
        if (!raceStarted) { float countdown = Mathf.Max(0f, countdownEnds - Time.unscaledTime); cue = Mathf.Max(1, Mathf.CeilToInt(countdown)).ToString(); subtitle = L10n.T("race.starting"); scale = 0.88f + 0.12f * Mathf.Sin(Mathf.Repeat(countdown, 1f) * Mathf.PI); }
        else if (Time.unscaledTime < goVisibleUntil) { cue = L10n.T("race.go"); scale = 1.08f; }
        if (string.IsNullOrEmpty(cue) || won) return;
        float w = Mathf.Min(300f, safe.width * .46f), h = 122f;
        float x = safe.x + (safe.width - w) * .5f;
        float y = safe.y + safe.height * .29f;
        Tint(new Rect(x + 7, y + 9, w, h), roundedMask, new Color(0, 0, .02f, .52f));
        Tint(new Rect(x, y, w, h), roundedMask, new Color(Pink.r, Pink.g, Pink.b, .96f));
        Tint(new Rect(x + 3, y + 3, w - 6, h - 6), panelFill, Color.white);
        if (!string.IsNullOrEmpty(subtitle)) { GUI.color = Cyan; GUI.Label(new Rect(x + 20, y + 14, w - 40, 24), subtitle, new GUIStyle(tutorialSmall) { alignment = TextAnchor.MiddleCenter }); }
        // Cue font is Screen.height/16 clamped to 46–72, times the pulse scale, e.g. 1080 gives
        // 67, and 67×0.88 rounds to 59.
        GUIStyle cueStyle = new GUIStyle(completionTitle) { fontSize = Mathf.RoundToInt(Mathf.Clamp(Screen.height / 16, 46, 72) * scale), normal = { textColor = Color.white } };
        GUI.color = Color.white; GUI.Label(new Rect(x + 12, y + (subtitle == null ? 18 : 37), w - 24, 78), cue, cueStyle);
    }

    void DrawFinishWaiting(Rect safe)
    {
        if (!waitingForFinishers || won || pauseMenuOpen || !player) return;
        // There are three layouts: compact for touch, short for non-touch heights under 650, and
        // regular otherwise. The panel is anchored to the bottom of the safe area.
        bool compact = GameInput.TouchMode, shortScreen = !compact && safe.height < 650f;
        float age = Time.unscaledTime - finishWaitingStarted;
        float reveal = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(age / .32f));
        // The prompt alpha breathes between .62 and .80.
        float prompt = .62f + .18f * (.5f + .5f * Mathf.Sin(age * 3.8f));
        float w = Mathf.Min(compact ? 680f : shortScreen ? 500f : 560f, safe.width - 24f), h = compact ? 156f : shortScreen ? 110f : 128f;
        float x = safe.x + (safe.width - w) * .5f, y = safe.yMax - h - (compact ? 20 : shortScreen ? 12 : 18);

        Color old = GUI.color;
        Tint(new Rect(x + 6, y + 7, w, h), roundedMask, new Color(0, 0, .025f, .42f * reveal));
        Tint(new Rect(x - 4, y - 4, w + 8, h + 8), roundedMask, new Color(Pink.r, Pink.g, Pink.b, .10f * reveal));
        Tint(new Rect(x, y, w, h), roundedMask, new Color(Cyan.r, Cyan.g, Cyan.b, .82f * reveal));
        Tint(new Rect(x + 3, y + 3, w - 6, h - 6), panelFill, new Color(1, 1, 1, .88f * reveal));
        float stripeX = compact ? 24f : shortScreen ? 16f : 20f, stripeY = y + (compact ? 10f : 7f);
        // The three stripes split the inner width left after the side margins and two 7 px gaps.
        float stripeW = (w - stripeX * 2f - 14f) / 3f;
        GUI.color = new Color(Cyan.r, Cyan.g, Cyan.b, .9f * reveal); GUI.DrawTexture(new Rect(x + stripeX, stripeY, stripeW, 3), Texture2D.whiteTexture);
        GUI.color = new Color(Yellow.r, Yellow.g, Yellow.b, .9f * reveal); GUI.DrawTexture(new Rect(x + stripeX + stripeW + 7f, stripeY, stripeW, 3), Texture2D.whiteTexture);
        GUI.color = new Color(Pink.r, Pink.g, Pink.b, .9f * reveal); GUI.DrawTexture(new Rect(x + stripeX + (stripeW + 7f) * 2f, stripeY, stripeW, 3), Texture2D.whiteTexture);

        var spectators = GetSpectatorCandidates();
        // IndexOf gives -1 when the spectated racer isn't a candidate; the Max below then shows it
        // as 1.
        int index = spectators.IndexOf(spectatedRacer);
        bool canSwitch = spectators.Count > 1;
        string progress = string.Format(L10n.T("race.waiting_progress"), placements.Count, racers.Count);
        // Line breaks in the name become bullets so it fits on one line.
        string racerName = spectatedRacer ? spectatedRacer.RacerName.Replace("\n", "  •  ") : "—";
        string racerCount = spectators.Count > 0 ? "  •  " + (Mathf.Max(0, index) + 1) + "/" + spectators.Count : string.Empty;
        float titleY = y + (compact ? 17f : shortScreen ? 10f : 13f), titleH = compact ? 30f : shortScreen ? 22f : 25f;
        GUI.color = new Color(.92f, .96f, 1f, .94f * reveal);
        GUI.Label(new Rect(x + stripeX, titleY, w - stripeX * 2f, titleH), L10n.T("race.waiting_title") + "  •  " + progress, finishWaitingTitle);

        float actionY = y + (compact ? 52f : shortScreen ? 36f : 43f), actionH = compact ? 54f : shortScreen ? 34f : 42f;
        float arrowW = compact ? 62f : shortScreen ? 52f : 54f, gap = compact ? 11f : 8f;
        Rect left = new Rect(x + stripeX, actionY, arrowW, actionH), right = new Rect(x + w - stripeX - arrowW, actionY, arrowW, actionH);
        Rect racerPanel = new Rect(left.xMax + gap, actionY, right.x - left.xMax - gap * 2f, actionH);
        Tint(racerPanel, keyFill, new Color(1, 1, 1, .72f * reveal));
        GUI.color = new Color(Yellow.r, Yellow.g, Yellow.b, .98f * reveal);
        GUI.Label(racerPanel, string.Format(L10n.T("race.spectating"), racerName) + racerCount, finishWaitingBody);
        // The arrows are disabled with fewer than two candidates, and the caller's GUI.enabled is
        // restored afterwards.
        bool wasEnabled = GUI.enabled; GUI.enabled = wasEnabled && canSwitch; GUI.color = new Color(1, 1, 1, reveal);
        if (GUI.Button(left, compact ? "‹" : "Q  ‹", finishWaitingArrow)) CycleSpectator(-1);
        if (GUI.Button(right, compact ? "›" : "›  E", finishWaitingArrow)) CycleSpectator(1);
        GUI.enabled = wasEnabled;

        float hintY = y + (compact ? 114f : shortScreen ? 75f : 91f), hintH = compact ? 30f : shortScreen ? 24f : 27f;
        Rect hintPanel = new Rect(x + stripeX, hintY, w - stripeX * 2f, hintH);
        Tint(hintPanel, keyFill, new Color(.72f, .82f, 1f, .28f * reveal));
        GUI.color = new Color(.9f, .94f, 1f, prompt * reveal);
        GUI.Label(hintPanel, L10n.T(compact ? "race.waiting_skip_touch" : "race.waiting_skip_keyboard"), finishWaitingHint);
        // An invisible button over the hint makes it tappable. It is ignored for the first .6 s so
        // a tap during the fade-in doesn't skip at once.
        GUI.color = Color.white; if (age > .6f && GUI.Button(hintPanel, GUIContent.none, GUIStyle.none)) SkipFinishWaiting();
        GUI.color = old;
    }

    void DrawRacerNames()
    {
        // Labels only unfinished bots.
        if (!Camera.main) return;
        Camera cam = Camera.main;
        GUIStyle style = new GUIStyle(tutorialSmall) { alignment = TextAnchor.MiddleCenter, fontSize = Mathf.Clamp(Screen.height / 68, 12, 17), normal = { textColor = Color.white } };
        foreach (Player racer in racers)
        {
            if (!racer || !racer.IsBot || HasFinished(racer)) continue;
            Vector3 toRacer = racer.transform.position + Vector3.up * .55f - cam.transform.position;
            // The ray goes from the camera toward a point .55 above the racer, reaching .15 past
            // it. If it first hits a collider not under this racer's Player, the name is hidden as
            // occluded. A miss still shows it. ~0 checks all layers and triggers are ignored.
            if (Physics.Raycast(cam.transform.position, toRacer.normalized, out RaycastHit hit, toRacer.magnitude + .15f, ~0, QueryTriggerInteraction.Ignore) && hit.collider.GetComponentInParent<Player>() != racer) continue;
            // The label is anchored 2.45 above the racer. It is skipped when behind the camera (z
            // ≤ 0) or off-screen.
            Vector3 screen = cam.WorldToScreenPoint(racer.transform.position + Vector3.up * 2.45f); if (screen.z <= 0f || screen.x < 0 || screen.x > Screen.width || screen.y < 0 || screen.y > Screen.height) continue;
            // IMGUI y runs downward, so the screen y is flipped against Screen.height.
            float width = Mathf.Clamp(Screen.width * .095f, 145f, 185f); float x = screen.x - width * .5f, y = Screen.height - screen.y - 22f;
            // The shadow copy is drawn 2 px offset before the white text.
            GUI.color = new Color(0, 0, .05f, .65f); GUI.Label(new Rect(x + 2, y + 2, width, 46), racer.RacerName, style);
            GUI.color = Color.white; GUI.Label(new Rect(x, y, width, 46), racer.RacerName, style);
        }
    }

    Rect PauseLauncherRect(Rect safe)
    {
        // The launcher sits in the top-left of the safe area. In touch mode it is 9% of width
        // clamped to 148–190 and 7.2% of height clamped to 66–78; otherwise it is a fixed 118×52.
        float width = GameInput.TouchMode ? Mathf.Clamp(safe.width * .09f, 148f, 190f) : 118f, height = GameInput.TouchMode ? Mathf.Clamp(safe.height * .072f, 66f, 78f) : 52f;
        return new Rect(safe.x + 18f, safe.y + 14f, width, height);
    }
}
