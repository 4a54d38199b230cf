/*
 * Drives the race flow headlessly through the on-screen menus and checks timing, finishing order,
 * pausing, spectating, replay and respawn against both the HUD text and the live race and player
 * objects. Each test begins with StartRace, which clicks from the lobby into a bot race on a named
 * course and waits until a TumbleRush and a Player both exist. Racers are looked up afresh with
 * FindObjectsByType on every call, so the helpers always see the current scene objects. HoldUntil
 * steps the game one 60 Hz frame at a time with a key held, and RunToFinish uses it with W to
 * carry the human to the finish.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class RaceTests
{
    // From the lobby: PLAY, the VS BOTS card, then the course card; returns once the race object is up.
    static TumbleRush StartRace(string course)
    {
        Play.ToLobby();
        Play.Click("PLAY"); Play.Click("VS BOTS"); Play.Click(course);
        Play.Until(() => Play.Find<TumbleRush>() != null && Play.Find<Player>() != null, 2f, "the race to load");
        // Lets the race run one more frame after both objects appear, before callers start reading
        // the screen; the first test checks GET READY straight away.
        Headless.Frame();
        return Play.Find<TumbleRush>();
    }

    static Player[] Racers() => UnityEngine.Object.FindObjectsByType<Player>(FindObjectsSortMode.None);
    /// <summary>
    /// Single throws unless exactly one racer is not a bot, so every caller also checks that the
    /// race has exactly one human.
    /// </summary>
    static Player Human() => Racers().Single(p => !p.IsBot);

    // Holds a key frame by frame until the condition holds.
    static void HoldUntil(KeyCode key, Func<bool> condition, float seconds, string what)
    {
        // The frame budget is the seconds times 60, rounded up, so 40 s gives 2400 frames of 1/60
        // s. The condition is tested before each held frame, so the key is released as soon as the
        // condition holds.
        for (int frames = Mathf.CeilToInt(seconds * 60f); frames > 0 && !condition(); frames--) Headless.Hold(1f / 60f, key);
        // Checked again after the loop so that running out of frames fails with the message naming
        // what was awaited.
        Assert.True(condition(), "timed out waiting for " + what);
    }

    static void RunToFinish(TumbleRush game) => HoldUntil(KeyCode.W, () => game.HasFinished(Human()), 40f, "the runner to finish");

    /// <summary>
    /// Builds the expected results line, e.g. place 2 with a finish time of 31.27 gives "POSITION
    /// 2/4  •  31.3s"; the 4 is fixed because every race here has three bots and the human.
    /// </summary>
    static string ResultLine(Player p) => "POSITION " + p.QualifiedPlace + "/4  •  " + p.finishTime.ToString("0.0") + "s";

    [Fact]
    public void ClockRunsFromGoAndRaceEndsWithEveryonePlaced()
    {
        TumbleRush game = StartRace("NEON CIRCUIT");
        Assert.True(Play.Shows("GET READY") && Play.Shows("TIME  0.0s"));
        // A full second inside the countdown, and the clock must still read exactly zero.
        Headless.Wait(1f);
        Assert.False(game.RaceStarted); Assert.Equal(0f, game.Elapsed);
        Play.Until(() => game.RaceStarted, 3f, "GO");
        Headless.Frame();
        Assert.True(Play.Shows("GO!"));
        Headless.Wait(2f);
        // Elapsed counts from GO, so two seconds later it should be near 2.0; the range leaves
        // room for the frame run on GO and for frame granularity.
        Assert.InRange(game.Elapsed, 1.95f, 2.1f);
        // The HUD shows Elapsed rounded to one decimal with the same "0.0" format.
        Assert.True(Play.Shows("TIME  " + game.Elapsed.ToString("0.0") + "s"), Headless.ScreenText());

        RunToFinish(game);
        Player human = Human();
        Headless.Wait(1f); // the HUD clock stops at the runner's own time while the others run
        Assert.True(Play.Shows("TIME  " + human.finishTime.ToString("0.0") + "s"), Headless.ScreenText());
        // The results page must not appear while the bots are still running.
        Assert.False(Play.Shows("PLAY AGAIN"));

        Play.Until(() => Play.Shows("PLAY AGAIN"), 40f, "the results after the bots finish");
        Assert.True(Play.Shows("YOU MADE IT!"));
        Assert.True(Play.Shows(ResultLine(human)), Headless.ScreenText());
        Player[] byPlace = Racers().OrderBy(p => p.QualifiedPlace).ToArray();
        // After sorting, the places must be exactly 1 to 4, each used once.
        Assert.Equal(new[] { 1, 2, 3, 4 }, byPlace.Select(p => p.QualifiedPlace));
        // Finish times must rise strictly along the places, and first place must be above zero.
        for (int i = 0; i < 4; i++) Assert.True(byPlace[i].finishTime > (i == 0 ? 0f : byPlace[i - 1].finishTime), "finish times follow the places");
        // The race clock keeps counting past the last finish, even though the HUD clock stopped at
        // the human's time.
        Assert.True(byPlace[3].finishTime < game.Elapsed);
    }

    [Fact]
    public void CoursesOneToThreeBuildAndTheirBotsFinish()
    {
        // Each pair names a course card and the scene object that is its first track piece.
        foreach (var (course, firstPiece) in new[] { ("SKY SPRINT", "Cloud Start"), ("SPINNER HARBOR", "Harbor Start"), ("TURBO TILES", "Turbo Start") })
        {
            TumbleRush game = StartRace(course);
            Assert.NotNull(GameObject.Find("Offline Bot Race - " + course));
            Assert.NotNull(GameObject.Find(firstPiece));
            Assert.NotNull(GameObject.Find("Finish Trigger"));
            // Every bot race has three bots besides the human.
            Assert.Equal(3, Racers().Count(p => p.IsBot));
            Play.Until(() => game.RaceStarted, 4f, "GO on " + course);
            RunToFinish(game);
            Play.Until(() => Play.Shows("PLAY AGAIN"), 40f, "the results on " + course);
            // The results page only comes after every racer, bots included, has finished.
            Assert.All(Racers(), p => Assert.True(game.HasFinished(p), p.RacerName + " did not finish " + course));
            Assert.True(Play.Shows(ResultLine(Human())), course + ":\n" + Headless.ScreenText());
        }
    }

    [Fact]
    public void PauseStopsTimeAndRacersAndLeadsBackToTheLobby()
    {
        TumbleRush game = StartRace("NEON CIRCUIT");
        // Paused during the countdown: the countdown waits for the pause.
        Headless.Key(KeyCode.Escape);
        // Four seconds paused is longer than the countdown takes unpaused, so a race still not
        // started one second after resuming shows the countdown stood still.
        Headless.Wait(4f);
        Headless.Key(KeyCode.Escape);
        Headless.Wait(1f);
        Assert.False(game.RaceStarted);
        Play.Until(() => game.RaceStarted, 2.2f, "GO after the paused countdown");
        Headless.Wait(1f);

        Headless.Key(KeyCode.Escape);
        foreach (string text in new[] { "MATCH PAUSED", "RESUME GAME", "MUSIC  100%", "GAME SOUNDS  100%", "RETURN TO LOBBY" })
            Assert.True(Play.Shows(text), text + " missing:\n" + Headless.ScreenText());
        // One slider each for music and game sounds.
        Assert.Equal(2, Headless.Screen.Count(e => e.Kind == "slider"));
        Assert.Equal(0f, Time.timeScale);
        float paused = game.Elapsed;
        // Snapshots every racer's position so the paused wait below can be checked for zero
        // movement.
        var at = Racers().ToDictionary(p => p, p => p.transform.position);
        Headless.Wait(2f);
        // Exact equality is expected because nothing advances while timeScale is 0.
        Assert.Equal(paused, game.Elapsed);
        Assert.All(at, r => Assert.Equal(r.Value, r.Key.transform.position));
        Assert.All(Racers(), p => Assert.False(p.MovementEnabled));

        Play.Click("RESUME GAME");
        Headless.Wait(1f);
        Assert.False(Play.Shows("MATCH PAUSED"));
        // One resumed second should add about one second to the clock.
        Assert.InRange(game.Elapsed - paused, 0.95f, 1.1f);
        // Only bots are checked for movement, since no key is held for the human.
        Assert.All(at.Where(r => r.Key.IsBot), r => Assert.NotEqual(r.Value, r.Key.transform.position));

        Play.Click("MENU"); // the pause button
        Assert.True(Play.Shows("MATCH PAUSED"));
        Play.Click("RETURN TO LOBBY");
        Assert.True(Play.Shows("RETURN TO LOBBY?") && Play.Shows("STAY IN MATCH"));
        Headless.Key(KeyCode.Escape); // backs out of the question only
        Assert.True(Play.Shows("RESUME GAME") && !Play.Shows("RETURN TO LOBBY?"));
        Play.Click("RETURN TO LOBBY");
        Play.Click("YES, RETURN TO LOBBY");
        // The lobby must replace the race within one second.
        Play.Until(() => Play.Find<MainMenu>() != null && Play.Find<TumbleRush>() == null, 1f, "the lobby");
        Assert.Null(GameObject.Find("Offline Bot Race - NEON CIRCUIT"));
        // Leaving from the pause menu must restore normal time.
        Assert.Equal(1f, Time.timeScale);
        Headless.Wait(1f);
        Assert.True(Play.Shows("PLAY"), Headless.ScreenText());
    }

    [Fact]
    public void AfterFinishingSpectateSkipAndPlayAgain()
    {
        TumbleRush game = StartRace("NEON CIRCUIT");
        Play.Until(() => game.RaceStarted, 4f, "GO");
        RunToFinish(game);
        // Two racers still running is what the spectate counter below numbers as 1/2 and 2/2.
        Assert.Equal(2, Racers().Count(p => !game.HasFinished(p)));
        Headless.Key(KeyCode.S); // too soon after the finish: ignored
        Assert.False(Play.Shows("PLAY AGAIN"));
        Assert.True(Play.Shows("•  1/2"), Headless.ScreenText());
        // Saves the first spectate label so switching away and back can be compared; elements
        // without text are read as empty.
        string first = Headless.Screen.First(e => (e.Text ?? "").StartsWith("SPECTATING")).Text;
        // With two targets, Q moves to the second and E moves back to the first.
        Headless.Key(KeyCode.Q);
        Assert.True(Play.Shows("•  2/2") && !Play.Shows(first), Headless.ScreenText());
        Headless.Key(KeyCode.E);
        Assert.True(Play.Shows(first), Headless.ScreenText());

        // Waits long enough that the next S press is no longer too soon.
        Headless.Wait(0.6f);
        Headless.Key(KeyCode.S);
        Assert.True(Play.Shows("PLAY AGAIN") && Play.Shows(ResultLine(Human())), Headless.ScreenText());
        // Skipping shows the results while at least one racer is still out on the course.
        Assert.Contains(Racers(), p => !game.HasFinished(p));

        Play.Click("PLAY AGAIN");
        // PLAY AGAIN restarts on the same course: countdown, zero clock and last place shown.
        Assert.True(Play.Shows("GET READY") && Play.Shows("TIME  0.0s") && Play.Shows("POSITION  4/4"), Headless.ScreenText());
        Assert.False(game.RaceStarted);
        Assert.All(Racers(), p => { Assert.False(game.HasFinished(p)); Assert.Equal(0, p.QualifiedPlace); Assert.Equal(0f, p.finishTime); });
        // The human is back at the start line, near z −20.5.
        Assert.InRange(Human().transform.position.z, -20.6f, -20.4f);
        Play.Until(() => game.RaceStarted, 3.2f, "GO after PLAY AGAIN");
        // Every racer can move again from GO.
        Assert.All(Racers(), p => Assert.True(p.MovementEnabled));
    }

    [Fact]
    public void WaterAndRPutTheRunnerBackOnTheCourse()
    {
        TumbleRush game = StartRace("NEON CIRCUIT");
        Play.Until(() => game.RaceStarted, 4f, "GO");
        Player human = Human();
        // Off the left side of the start deck into the water.
        HoldUntil(KeyCode.A, () => GameObject.Find("Water Impact FX") != null, 3f, "the splash");
        // The splash is placed at the water surface, about y −4.45.
        Assert.InRange(GameObject.Find("Water Impact FX").transform.position.y, -4.5f, -4.4f);
        Assert.InRange(human.transform.position.x, -2f, -1f);
        Assert.InRange(human.transform.position.y, 1.5f, 1.7f);
        // After the fall the runner is put back on the start deck: x between −2 and −1, deck
        // height about 1.6, z near −20.5.
        Assert.InRange(human.transform.position.z, -20.6f, -20.4f);

        HoldUntil(KeyCode.W, () => human.transform.position.z > 8f, 8f, "the runner to pass z 8");
        // Once the runner is past z 8, R must place them at z about 10 on the deck, still able to
        // move and not counted as finished.
        Headless.Key(KeyCode.R);
        Assert.InRange(human.transform.position.z, 9.9f, 10.1f);
        Assert.InRange(human.transform.position.y, 1.5f, 1.7f);
        Assert.True(human.MovementEnabled && !game.HasFinished(human));
    }
}
