/*
 * Drives the main menu end to end through the headless engine. Each test boots to the lobby with
 * Play.ToLobby, clicks or types by visible text, and asserts on the elements in Headless.Screen.
 * Persistence is checked by calling Play.ToLobby again with the same data folder, so the game
 * starts again on whatever it saved, including PlayerPrefs. The helpers below find enabled
 * elements, click at a point across an element's width, and read the menu music's audio sources.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// These PlayerPrefs keys are read directly to check that the language choice is removed and
    /// which music track was stored last.
    /// </summary>
    const string LanguageKey = "TumbleRush.Language", LastTrackKey = "TumbleRush.MenuMusic.LastTrack";

    /// <summary>
    /// Returns the first enabled element of the given kind whose text contains the given text, or
    /// null if none matches. A null text matches any element of that kind, and a null element text
    /// counts as empty, so Contains never sees null.
    /// </summary>
    static ScreenElement Shown(string kind, string text = null) =>
        Headless.Screen.FirstOrDefault(e => e.Kind == kind && e.Enabled && (text == null || (e.Text ?? "").Contains(text)));

    /// <summary>
    /// Clicks at the rect's vertical middle and at the given fraction of its width from the left
    /// edge. On a slider this picks the value, e.g. .25 gives 25%.
    /// </summary>
    static void ClickAt(ScreenElement e, float fraction = .5f) => Headless.Click(e.Rect.x + e.Rect.width * fraction, e.Rect.y + e.Rect.height / 2f);

    static AudioSource[] MusicSources() => Play.Find<MenuMusicPlayer>().GetComponents<AudioSource>();

    /// <summary>
    /// During a crossfade two sources can play at once, so the louder one counts as the current
    /// track. First throws if nothing is playing.
    /// </summary>
    static AudioSource Playing() => MusicSources().Where(s => s.isPlaying).OrderByDescending(s => s.volume).First();

    static void EditName(string name)
    {
        // Focuses the first enabled text field.
        ClickAt(Shown("textfield"));
        // Twenty backspaces clear any earlier name of up to 20 characters before the new one is
        // typed.
        Headless.Type(new string('\b', 20) + name);
    }

    [Fact]
    public void ProfileNameAndAvatarSavedAndKeptOverRestart_CancelCloseEscapeKeepOld_EmptyFallsBack()
    {
        // The data folder is kept so the later restart reads the same saved profile.
        string data = Play.ToLobby();
        Play.Click("LOCAL PLAYER");
        EditName("Speedy Racer Supreme");
        Play.Click("★");
        Play.Click("SAVE PROFILE");
        // The typed name has 20 characters, and only its first 16, "Speedy Racer Sup", may appear.
        Assert.True(Play.Shows("Speedy Racer Sup") && !Play.Shows("Speedy Racer Supr"), Headless.ScreenText());

        // Each of the three ways of closing the dialog (cancel button, × button, Escape) must
        // discard the edited name and avatar.
        foreach (System.Action close in new System.Action[] { () => Play.Click("CANCEL"), () => Play.Click("×"), () => Headless.Key(KeyCode.Escape) })
        {
            // The saved name is the lobby's button for reopening the profile.
            Play.Click("Speedy Racer Sup");
            EditName("Quokka");
            Play.Click("VIP");
            close();
            Assert.False(Play.Shows("PLAYER PROFILE"));
            Assert.True(Play.Shows("Speedy Racer Sup") && !Play.Shows("Quokka"), Headless.ScreenText());
        }

        // Restarting on the same data must bring back the saved name.
        Play.ToLobby(data);
        Assert.True(Play.Shows("Speedy Racer Sup"), Headless.ScreenText());
        Play.Click("Speedy Racer Sup");
        // The star avatar chosen before the restart is still selected.
        Assert.Contains(Headless.Screen, e => e.Text == "★" && e.Rect.width > 150); // the preview badge
        // A name made only of spaces is saved as no name, so the lobby falls back to the LOCAL
        // PLAYER label.
        EditName("   ");
        Play.Click("SAVE PROFILE");
        Assert.True(Play.Shows("LOCAL PLAYER") && !Play.Shows("Speedy"), Headless.ScreenText());
    }

    [Fact]
    public void EquipOwnedCharacterSelectsItAndChangesLobbyModel_LockedOffersWheels()
    {
        string data = Play.NewData();
        Headless.Start(data);
        // The inventory is written before the lobby loads: 1250 coins, two owned characters,
        // gelatinoso selected.
        PlayerPrefs.SetString(CharacterInventory.SaveKey, "{\"version\":1,\"coins\":1250,\"selectedId\":\"gelatinoso\",\"ownedIds\":[\"gelatinoso\",\"cartoon-boy\"]}");
        PlayerPrefs.Save();
        // Starting again makes the menu read the inventory written above.
        Play.ToLobby(data);
        // Kept so the test can check that equipping replaces the lobby model instead of changing
        // it in place.
        GameObject oldRunner = GameObject.Find("Lobby Runner");
        Assert.Equal(2.25f, GameObject.Find("Lobby Cyan Fill").GetComponent<Light>().intensity);

        Play.Click("CHARACTERS");
        Play.Click("EQUIP");
        Assert.True(Play.Shows("SELECTED CHARACTER  ·  GAMER BOY"), Headless.ScreenText());
        // Unity's == treats a destroyed object as null, so this shows the old runner was destroyed
        // and a new one built.
        Assert.True(oldRunner == null && GameObject.Find("Lobby Runner") != null);
        Assert.Equal(.8f, GameObject.Find("Lobby Cyan Fill").GetComponent<Light>().intensity); // the exclusive skin's lighting

        Play.Click("VIEW WHEELS"); // the first locked character (Tiny Builder)
        Assert.True(Play.Shows("REWARDS & ODDS") && Play.Shows("FREE SPIN"), Headless.ScreenText());
        Play.Click("BACK");
        // BACK from the wheels screen returns to the character list with the selection unchanged.
        Assert.True(Play.Shows("GAMER BOY") && !Play.Shows("TINY BUILDER"), Headless.ScreenText());

        // The equipped character must survive a restart.
        Play.ToLobby(data);
        Assert.True(Play.Shows("GAMER BOY") && !Play.Shows("JELLY RUNNER"), Headless.ScreenText());

        // A lobby body without an animator keeps its pose.
        var body = new GameObject("posed body");
        body.transform.SetPositionAndRotation(new Vector3(1, 2, 3), Quaternion.Euler(0, 40, 0));
        // Initialize gets null in place of an animator, and one frame later the position and
        // rotation must be unchanged.
        body.AddComponent<LobbyCharacterMotion>().Initialize(null);
        Headless.Frame();
        Assert.Equal(new Vector3(1, 2, 3), body.transform.position);
        Assert.Equal(Quaternion.Euler(0, 40, 0), body.transform.rotation);
    }

    [Fact]
    public void PickedLanguageIsDrawnAndSaved_SystemFollowsDeviceLanguage()
    {
        string data = Play.ToLobby();
        Play.Click("LANG · AUTO");
        Play.Click("Português (Brasil)");
        // The confirmation is already drawn in the newly picked language.
        Assert.True(Play.Shows("IDIOMA ATUALIZADO"), Headless.ScreenText());
        Play.Click("ENTENDI");
        Assert.True(Play.Shows("▶  JOGAR") && Play.Shows("CONFIGURAÇÕES") && !Play.Shows("▶  PLAY"), Headless.ScreenText());

        Play.ToLobby(data); // the device is still English
        Assert.True(Play.Shows("▶  JOGAR") && Play.Shows("LANG · PT"), Headless.ScreenText());
        Play.Click("LANG · PT");
        // Choosing the automatic option deletes the stored key instead of saving a value, as the
        // check below expects.
        Play.Click("Automático (sistema)");
        Play.Click("OK");
        Assert.True(Play.Shows("▶  PLAY") && Play.Shows("LANG · AUTO"), Headless.ScreenText());
        Assert.False(PlayerPrefs.HasKey(LanguageKey));

        // With no stored choice, a German device language makes the menu German.
        Play.ToLobby(data, language: SystemLanguage.German);
        Assert.True(Play.Shows("▶  SPIELEN") && Play.Shows("EINSTELLUNGEN"), Headless.ScreenText());
    }

    [Fact]
    public void EveryPassButtonOpensPreviewNoticeAndChangesNothing()
    {
        Play.ToLobby();
        Play.Click("PASS");
        // Leaves out the back button and the REWARDS tab, keeping only the buttons that should
        // open the preview notice.
        var buttons = Headless.Screen.Where(e => e.Kind == "button" && e.Enabled && !(e.Text ?? "").Contains("BACK") && e.Text != "REWARDS").ToList();
        Assert.Equal(9, buttons.Count); // missions, six rewards, the final reward, unlock
        foreach (ScreenElement button in buttons)
        {
            ClickAt(button);
            Assert.True(Play.Shows("Visual preview of the pass system"), button + "\n" + Headless.ScreenText());
            Play.Click("OK");
            // After OK the pass screen is still open and the notice is gone.
            Assert.True(Play.Shows("NEON CIRCUIT") && !Play.Shows("Visual preview"));
        }
        // No inventory save was written, so none of the pass buttons spent or granted anything.
        Assert.False(PlayerPrefs.HasKey(CharacterInventory.SaveKey));
        Play.Click("BACK");
        Assert.True(Play.Shows("1,250") && Play.Shows("▶  PLAY"), Headless.ScreenText());
    }

    [Fact]
    public void ModeCardsShowNotices_BackAndEscapeCloseLayersInOrder()
    {
        Play.ToLobby();
        Play.Click("PLAY");
        // Each mode card is paired with part of the notice it must open.
        foreach (var (card, notice) in new[] { ("LOCAL NETWORK", "Wi-Fi rooms will be enabled"), ("CASUAL ONLINE", "Online play will open"), ("RANKED", "Ranked play will remain locked") })
        {
            Play.Click(card);
            Assert.True(Play.Shows(notice), Headless.ScreenText());
            Play.Click("OK");
            Assert.True(!Play.Shows(notice) && Play.Shows("CHOOSE A MODE"));
        }
        Play.Click("BACK");
        Assert.False(Play.Shows("CHOOSE A MODE"));

        Play.Click("PLAY");
        Play.Click("LOCAL NETWORK");
        // Escape closes one layer at a time: first the notice, then the mode chooser.
        Headless.Key(KeyCode.Escape);
        Assert.True(!Play.Shows("Wi-Fi rooms") && Play.Shows("CHOOSE A MODE"), Headless.ScreenText());
        Headless.Key(KeyCode.Escape);
        Assert.True(!Play.Shows("CHOOSE A MODE") && Play.Shows("▶  PLAY"), Headless.ScreenText());

        // Settings follows the same order: Escape closes the language list, then settings.
        Play.Click("SETTINGS");
        Play.Click("LANGUAGE");
        Headless.Key(KeyCode.Escape);
        Assert.True(!Play.Shows("CHOOSE LANGUAGE") && Play.Shows("GAME SOUNDS"), Headless.ScreenText());
        Headless.Key(KeyCode.Escape);
        Assert.True(!Play.Shows("GAME SOUNDS") && Play.Shows("▶  PLAY"), Headless.ScreenText());
    }

    [Fact]
    public void AudioSlidersSetLevelsMusicFollowsAndLevelsSurviveRestart()
    {
        string data = Play.ToLobby();
        Play.Click("SETTINGS");
        Assert.True(Play.Shows("MUSIC  100%") && Play.Shows("GAME SOUNDS  100%"), Headless.ScreenText());
        // There are exactly two sliders: music first, then game sounds.
        var sliders = Headless.Screen.Where(e => e.Kind == "slider").ToList();
        Assert.Equal(2, sliders.Count);
        ClickAt(sliders[0], .25f);
        ClickAt(sliders[1], .5f);
        Assert.True(Play.Shows("MUSIC  25%") && Play.Shows("GAME SOUNDS  50%"), Headless.ScreenText());
        // Music volume is the slider value times a base of .72, so 25% gives .18. Compared to 3
        // decimals.
        Assert.Equal(.72f * .25f, Playing().volume, 3);
        // The game sounds slider sets the global listener volume directly.
        Assert.Equal(.5f, AudioListener.volume, 3);

        // Both levels must be restored at startup, before settings is opened again.
        Play.ToLobby(data);
        Assert.Equal(.72f * .25f, Playing().volume, 3);
        Assert.Equal(.5f, AudioListener.volume, 3);
        Play.Click("SETTINGS");
        Assert.True(Play.Shows("MUSIC  25%") && Play.Shows("GAME SOUNDS  50%"), Headless.ScreenText());
    }

    [Fact]
    public void FullscreenButtonShowsChosenLanguageAndToggles()
    {
        Play.ToLobby();
        Play.Click("SETTINGS");
        // Fullscreen starts on, and the label and the actual screen state are checked together.
        Assert.True(Play.Shows("FULLSCREEN  ·  ON") && Screen.fullScreen, Headless.ScreenText());
        Play.Click("FULLSCREEN");
        Assert.True(Play.Shows("FULLSCREEN  ·  OFF") && !Screen.fullScreen, Headless.ScreenText());
        Play.Click("LANGUAGE");
        Play.Click("Português (Brasil)");
        Play.Click("ENTENDI");
        // After switching to Portuguese the label shows the current state in that language, and no
        // text containing the bracketed settings key prefix may appear.
        Assert.True(Play.Shows("TELA CHEIA  ·  DESATIVADA") && !Play.Shows("[settings."), Headless.ScreenText());
        Play.Click("TELA CHEIA");
        Assert.True(Play.Shows("TELA CHEIA  ·  ATIVADA") && Screen.fullScreen, Headless.ScreenText());
    }

    [Fact]
    public void MenuMusicCrossfadesToNextTrackAndRestartAvoidsLastOne()
    {
        string data = Play.ToLobby();
        string first = Playing().clip.name;
        // True once exactly one source plays and its clip differs from the given one, which means
        // a crossfade to a new track has finished.
        bool OnlyOther(string not) => MusicSources().Count(s => s.isPlaying) == 1 && Playing().clip.name != not;
        Play.Until(() => OnlyOther(first), 7f, "the second track");
        string second = Playing().clip.name;
        // Each new track is stored as the last track as soon as it takes over.
        Assert.Equal(second, PlayerPrefs.GetString(LastTrackKey));
        Play.Until(() => OnlyOther(second), 7f, "the third track");
        Assert.Equal(first, PlayerPrefs.GetString(LastTrackKey)); // the shuffle's first pick, heard last

        Play.ToLobby(data);
        // With the first track stored as the last one heard, the restart must open with the second
        // track instead.
        Assert.Equal(second, Playing().clip.name);
    }
}
