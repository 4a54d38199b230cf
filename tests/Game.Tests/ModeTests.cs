/*
 * Plays the race and survival modes through the headless engine. Each test reaches the lobby,
 * starts a mode from its menu cards, and moves the runner by holding keys, teleporting or touching
 * the screen. It then steps frames until a condition holds or a time budget runs out. Helpers
 * treat 60 frames as one second. Leaving a mode is checked by AssertBackInLobby, which also
 * requires the tutorial world to be gone and the time scale to be back at 1.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class ModeTests
{
    static Player Runner() => GameObject.Find("Runner").GetComponent<Player>();

    static void HoldUntil(Func<bool> done, float seconds, string what, params KeyCode[] keys)
    {
        // The frame budget is ceil(seconds × 60), e.g. 4 s gives 240 steps, and each step holds
        // the keys for 1/60 s. The loop stops early once the condition holds.
        for (int f = Mathf.CeilToInt(seconds * 60f); f > 0 && !done(); f--) Headless.Hold(1f / 60f, keys);
        // The condition is checked once more, so a success on the last step still passes.
        Assert.True(done(), "timed out waiting for " + what + ":\n" + Headless.ScreenText());
    }

    static TumbleRush StartTraining()
    {
        Play.Click("PLAY");
        Play.Click("LOCAL TRAINING");
        // Unity objects convert to false when missing or destroyed, so this waits for both the
        // mode and its runner to exist.
        Play.Until(() => Play.Find<TumbleRush>() && GameObject.Find("Runner"), 3f, "the training run");
        // The half second lets the run settle before the caller reads it.
        Headless.Wait(.5f);
        return Play.Find<TumbleRush>();
    }

    static void FinishFromFinalDeck()
    {
        // Puts the runner on the last deck so the guide jumps straight to step 8 without playing
        // the course.
        Runner().Teleport(new Vector3(0f, 1.6f, 116f));
        Headless.Frame();
        Assert.True(Play.Shows("8 OF 8") && Play.Shows("FINISH LINE"), Headless.ScreenText());
        HoldUntil(() => Play.Shows("TUTORIAL COMPLETE!"), 5f, "the training finish", KeyCode.W);
    }

    static void AssertBackInLobby()
    {
        // The lobby counts as back only when the menu exists and neither mode object remains.
        Play.Until(() => Play.Find<MainMenu>() && !Play.Find<TumbleRush>() && !Play.Find<HexSurvivalMode>(), 2f, "the lobby");
        // Waits one more second before checking that the PLAY button shows, the tutorial world was
        // destroyed and time runs at normal speed.
        Headless.Wait(1f);
        Assert.True(Play.Shows("PLAY"), Headless.ScreenText());
        Assert.Null(GameObject.Find("Tutorial World"));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void TrainingGuideFollowsRunnerAndFinishReturnsToLobby()
    {
        Play.ToLobby();
        TumbleRush game = StartTraining();
        Assert.True(game.tutorialMode);
        Assert.True(Play.Shows("1 OF 8") && Play.Shows("START RUNNING"), Headless.ScreenText());
        // Passing z = -10 leaves the start deck, which moves the guide to step 2.
        HoldUntil(() => Runner().transform.position.z > -10f, 4f, "the start deck's end", KeyCode.W);
        Headless.Frame();
        Assert.True(Play.Shows("2 OF 8") && Play.Shows("CONTROL YOUR CHARACTER"), Headless.ScreenText());
        // The water gap after the first bridge needs a jump.
        HoldUntil(() => Runner().transform.position.z > 3.5f, 4f, "the gap", KeyCode.W);
        // Jump is held together with forward for a full second to clear the water.
        Headless.Hold(1f, KeyCode.W, KeyCode.Space);
        HoldUntil(() => Runner().transform.position.z >= 8f, 2f, "the second bridge", KeyCode.W);
        Headless.Frame();
        Assert.True(Play.Shows("3 OF 8") && Play.Shows("DODGE THE BAR"), Headless.ScreenText());
        // A height above 1 means the runner landed on the bridge instead of dropping into the gap.
        Assert.True(Runner().transform.position.y > 1f, "the runner fell into the gap");

        FinishFromFinalDeck();
        Assert.True(Play.Shows("Menu in 10s"), Headless.ScreenText());
        // Movement stays disabled while the finish card is shown.
        Assert.False(Runner().MovementEnabled);
        Play.Click("CONTINUE");
        AssertBackInLobby();

        // Left alone, the finish card counts down 10 s and returns to the lobby by itself.
        StartTraining();
        FinishFromFinalDeck();
        // After 9 s the card must still count down, with the mode still running; 1.5 s more passes
        // zero and returns to the lobby.
        Headless.Wait(9f);
        Assert.True(Play.Shows("Menu in 1s") && Play.Find<TumbleRush>(), Headless.ScreenText());
        Headless.Wait(1.5f);
        AssertBackInLobby();
    }

    [Fact]
    public void TrainingAfterFactoryRaceHasNoFactoryHazards()
    {
        // Object names of the factory course's hazards, none of which may appear in training.
        string[] hazards = { "Factory Cross Spinner", "Factory Lane Piston Gate", "Factory Wind Corridor", "Factory Punch Gauntlet",
            "Factory Reactor Fans", "Factory Launch Chamber", "Factory Hammer Left - Demo Kit", "Bridge Roller 01 - Demo Kit" };
        Play.ToLobby();
        Play.Click("PLAY");
        Play.Click("VS BOTS");
        Play.Click("PIPEWORK FACTORY");
        Play.Until(() => Play.Find<TumbleRush>() && GameObject.Find("Runner"), 3f, "the factory race");
        Headless.Wait(1f);
        // Pipework Factory is course index 4.
        Assert.Equal(4, Play.Find<TumbleRush>().courseIndex);
        Assert.NotNull(GameObject.Find("Factory Cross Spinner"));
        // Leaving goes through the pause menu and a confirmation before the lobby loads.
        Play.Click("MENU");
        Play.Click("RETURN TO LOBBY");
        Play.Click("YES, RETURN TO LOBBY");
        AssertBackInLobby();

        TumbleRush game = StartTraining();
        Headless.Wait(1f);
        Assert.True(game.tutorialMode);
        // Training keeps the last course index but builds its own world, so the hazards are
        // checked both by name and by component type.
        Assert.Equal(4, game.courseIndex);
        Assert.NotNull(GameObject.Find("Tutorial World"));
        foreach (string name in hazards) Assert.True(GameObject.Find(name) == null, name + " in training");
        Assert.Null(Play.Find<FactoryCrossSpinner>());
        Assert.Null(Play.Find<FactoryLanePiston>());
        Assert.Null(Play.Find<FactorySideWindZone>());
        Assert.Null(Play.Find<FactorySwingHammer>());
        Assert.Null(Play.Find<FactoryBridgeRoller>());
    }

    static HexSurvivalMode StartHexSurvival()
    {
        Play.ToLobby();
        Play.Click("PLAY");
        Play.Click("VS BOTS");
        Headless.Scroll(640f, 400f, -12f); // the survival card is the last one, below the courses
        Play.Click("HEX SURVIVAL");
        Play.Until(() => Play.Find<HexSurvivalMode>(), 2f, "the survival match");
        Headless.Frame();
        HexSurvivalMode mode = Play.Find<HexSurvivalMode>();
        // A match starts in countdown with all eight participants and all four floors.
        Assert.True(Play.Shows("8/8 REMAINING") && Play.Shows("FLOOR 4/4"), Headless.ScreenText());
        Assert.Equal(HexSurvivalRound.Phase.Countdown, mode.Round.State);
        return mode;
    }

    /// <summary>
    /// Picks the tile closest to a point one unit below the body, by squared distance.
    /// </summary>
    static HexTile TileUnder(Transform body) => Play.Find<HexSurvivalMode>().Arena.Tiles
        .OrderBy(t => (t.transform.position - (body.position + Vector3.down)).sqrMagnitude).First();

    [Fact]
    public void HexSurvivalRoundVanishesSteppedTilesAndEndsWithWinner()
    {
        HexSurvivalMode mode = StartHexSurvival();
        Transform player = mode.Participants[0].transform;
        Vector3 spawn = player.position;
        HexTile first = TileUnder(player);
        Play.Until(() => mode.Round.State == HexSurvivalRound.Phase.Running, 4f, "the round start");
        // The tile the player spawned on vanishes soon after the round starts.
        Play.Until(() => first.State == HexTile.TileState.Gone, 2f, "the stepped tile to vanish");
        Assert.False(first.Solid.enabled);
        // More than 100 tiles on floor 3 must still be ready.
        Assert.True(mode.Arena.Tiles.Count(t => t.Floor == 3 && t.State == HexTile.TileState.Ready) > 100);
        // Dropping more than 3 units below spawn means the player fell through to a lower floor.
        Play.Until(() => player.position.y < spawn.y - 3f, 2f, "the player to drop a floor");

        Play.Until(() => !mode.Round.IsAlive(0), 30f, "the player to be out");
        Headless.Frame();
        // An eliminated participant's object is deactivated and the spectator label appears.
        Assert.False(player.gameObject.activeSelf);
        string watching = Headless.Screen.First(e => (e.Text ?? "").Contains("WATCHING")).Text;
        Assert.Contains("ELIMINATED", watching);
        // E switches to another participant, so the old label text must disappear.
        Headless.Key(KeyCode.E);
        Headless.Frame();
        Assert.DoesNotContain(Headless.Screen, e => e.Text == watching);

        Play.Until(() => mode.Round.State == HexSurvivalRound.Phase.Complete, 120f, "the round's end");
        Headless.Frame();
        Assert.Equal(1, mode.Round.AliveCount);
        // Participant 0 is the player, who is already out, so the winner must be a bot.
        Assert.True(mode.Round.WinnerIndex > 0);
        Assert.True(mode.Participants[mode.Round.WinnerIndex].Alive);
        Assert.True(Play.Shows("WINNER") && Play.Shows(mode.Participants[mode.Round.WinnerIndex].Runner.RacerName), Headless.ScreenText());

        Headless.Wait(1f);
        // PLAY AGAIN resets the round to countdown, restores every tile, and brings the player
        // back within 0.1 of spawn.
        Play.Click("PLAY AGAIN");
        Assert.Equal(HexSurvivalRound.Phase.Countdown, mode.Round.State);
        Assert.True(Play.Shows("8/8 REMAINING"), Headless.ScreenText());
        Assert.All(mode.Arena.Tiles, t => Assert.Equal(HexTile.TileState.Ready, t.State));
        Assert.True(player.gameObject.activeSelf);
        Assert.True((player.position - spawn).magnitude < .1f);
    }

    [Fact]
    public void HexSurvivalPauseResumeAndBackToMenu()
    {
        HexSurvivalMode mode = StartHexSurvival();
        Play.Until(() => mode.Round.State == HexSurvivalRound.Phase.Running, 4f, "the round start");
        Headless.Wait(.3f);
        Play.Click("MENU");
        Assert.True(mode.IsPaused);
        // Pausing stops time completely.
        Assert.Equal(0f, Time.timeScale);
        foreach (string text in new[] { "PAUSED", "MUSIC  100%", "GAME SOUNDS  100%", "RESUME", "BACK TO MENU" })
            Assert.True(Play.Shows(text), text + " missing:\n" + Headless.ScreenText());
        // Tile and player states are sampled so the 2 s wait can show that nothing advances while
        // paused.
        int gone = mode.Arena.Tiles.Count(t => t.State == HexTile.TileState.Gone);
        Vector3 at = mode.Participants[0].transform.position;
        Headless.Wait(2f);
        Assert.Equal(gone, mode.Arena.Tiles.Count(t => t.State == HexTile.TileState.Gone));
        Assert.Equal(at, mode.Participants[0].transform.position);

        Play.Click("RESUME");
        Assert.False(mode.IsPaused);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Play.Shows("PAUSED"));
        // After resuming, tiles start vanishing again within 2 s.
        Play.Until(() => mode.Arena.Tiles.Count(t => t.State == HexTile.TileState.Gone) > gone, 2f, "tiles to vanish again");

        // Escape opens the same pause screen as the MENU button.
        Headless.Key(KeyCode.Escape);
        Assert.True(mode.IsPaused && Play.Shows("PAUSED"));
        Play.Click("BACK TO MENU");
        AssertBackInLobby();
    }

    [Fact]
    public void TouchStickMovesRunnerAndJumpButtonJumps()
    {
        // The mobile layout adds the touch stick and jump button.
        Play.ToLobby(mobile: true);
        StartTraining();
        Assert.True(Play.Shows("Drag the left joystick"), Headless.ScreenText());
        Transform runner = Runner().transform;
        Vector3 start = runner.position;
        // A 100 px drag held 1.5 s must move the runner forward more than 4 units with under 0.5
        // units of sideways drift.
        Headless.Drag(200f, 500f, 200f, 400f, 1.5f); // left stick pushed up
        Assert.True(runner.position.z > start.z + 4f, "stick moved the runner to " + runner.position);
        Assert.True(Mathf.Abs(runner.position.x - start.x) < .5f);
        float stopped = runner.position.z;

        Rect jump = Headless.Screen.First(e => e.Text == "JUMP").Rect;
        float ground = runner.position.y;
        // A quarter-second touch on JUMP must lift the runner more than 0.8 units.
        Headless.Touch(jump.center.x, jump.center.y, .25f);
        Assert.True(runner.position.y > ground + .8f, "jump button left the runner at " + runner.position);
        // One second later the runner must have landed within 0.1 of ground height and drifted
        // under 0.3 forward, since the stick is released.
        Headless.Wait(1f);
        Assert.True(Mathf.Abs(runner.position.y - ground) < .1f);
        Assert.True(Mathf.Abs(runner.position.z - stopped) < .3f, "the runner drifted to " + runner.position + " after the stick was released");
    }
}
