/*
 * Checks game rules by calling them directly rather than through the menus: the character
 * inventory with coins, equipping, daily spins and save loading, text lookup, clamped course and
 * profile settings, and the numeric mechanisms of several courses. Tests that touch saved data
 * start the game with a fresh data folder from Play.NewData and start it again on the same folder
 * to see what survives a restart. Route grids are bool arrays stored row by row, with true for a
 * safe tile, and the local helpers LongestRun and Connected inspect them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltavan.BalanceBay;
using Eltavan.EmberRun;
using Eltavan.FrostPeaks;
using Eltavan.OverUnder;
using Eltavan.TidalTrail;
using UnityEngine;
using Xunit;

/// <summary>Pure rules the game's jobs rest on: inventory, spins, text, clamping, course mechanisms.</summary>
public class RulesTests
{
    /// <summary>
    /// A fixed UTC instant; adding whole days to it puts each spin on a new spin day, so every Spin
    /// call below has a fresh daily allowance.
    /// </summary>
    static readonly DateTimeOffset May1 = new DateTimeOffset(2024, 5, 1, 12, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// A new inventory over the PlayerPrefs store, so it reads whatever the current data folder has
    /// saved.
    /// </summary>
    static CharacterInventory Inventory() => new CharacterInventory(new PlayerPrefsCharacterSaveStore());

    static SpinReceipt Spin(CharacterInventory inventory, SpinWheel wheel, DateTimeOffset utc, double sample)
    {
        // Asserts success here so a refused spin fails at the call rather than through a null
        // receipt later.
        Assert.Equal(SpinResult.Success, inventory.TrySpin(wheel, utc, sample, out SpinReceipt receipt));
        return receipt;
    }

    [Fact]
    public void EquipOnlyOwnedCharactersAndKeepItAfterRestart()
    {
        string data = Play.NewData();
        Headless.Start(data);
        // A fresh save selects the default character.
        Assert.Equal(CharacterCatalog.DefaultId, LocalCharacterInventory.SelectedId);
        // An unowned id, an unknown id and null are all refused, and the selection stays where it
        // was.
        Assert.False(LocalCharacterInventory.TryEquip("cartoon-boy"));
        Assert.False(LocalCharacterInventory.TryEquip("nobody"));
        Assert.False(LocalCharacterInventory.TryEquip(null));
        Assert.Equal(CharacterCatalog.DefaultId, LocalCharacterInventory.SelectedId);
        Assert.Equal(CharacterPurchaseResult.Success, LocalCharacterInventory.TryPurchase("cartoon-boy"));
        Assert.True(LocalCharacterInventory.TryEquip("cartoon-boy"));
        // Restarting on the same data folder must reload both the equipped character and the 500
        // coins spent.
        Headless.Start(data);
        Assert.Equal("cartoon-boy", LocalCharacterInventory.SelectedId);
        Assert.Equal(CharacterInventory.StartingCoins - 500, LocalCharacterInventory.Coins);
    }

    [Fact]
    public void SpinOncePerDayWithTheDayTurningAtMidnightUtcMinus3()
    {
        string data = Play.NewData();
        Headless.Start(data);
        // 2024-03-10 02:59:59 UTC is 23:59:59 on the 9th in UTC-3.
        var lastSecond = new DateTimeOffset(2024, 3, 10, 2, 59, 59, TimeSpan.Zero);
        // The day key is the calendar date in UTC−3, so lastSecond, one second before midnight
        // there, still belongs to the earlier day and the reset is one second away.
        Assert.Equal("2024-03-09", BrasiliaSpinDay.Key(lastSecond));
        Assert.Equal("2024-03-10", BrasiliaSpinDay.Key(lastSecond.AddSeconds(1)));
        Assert.Equal(TimeSpan.FromSeconds(1), BrasiliaSpinDay.UntilReset(lastSecond));
        var inventory = Inventory();
        Spin(inventory, SpinWheel.Skins, new DateTimeOffset(2024, 3, 9, 3, 0, 0, TimeSpan.Zero), .5); // 00:00 on the 9th in UTC-3
        // A different UTC date but the same day in UTC-3: no second spin on that wheel.
        Assert.Equal(SpinResult.DailyUsed, inventory.TrySpin(SpinWheel.Skins, lastSecond, .5, out SpinReceipt none));
        Assert.Null(none);
        // Each wheel keeps its own daily spin, so using the skins wheel leaves the abilities wheel
        // free.
        Assert.True(inventory.CanSpin(SpinWheel.Abilities, lastSecond));
        Headless.Start(data);
        inventory = Inventory();
        // The used day is saved, so after a restart the skins wheel stays locked until the next
        // UTC−3 day, one second later.
        Assert.False(inventory.CanSpin(SpinWheel.Skins, lastSecond));
        Assert.True(inventory.CanSpin(SpinWheel.Skins, lastSecond.AddSeconds(1)));
    }

    [Fact]
    public void DuplicateSkinRewardsGiveCoinsAndNewOnesAreOwnedNotEquipped()
    {
        Headless.Start(Play.NewData());
        var inventory = Inventory();
        // Default weights 40/35/20/5: sample 0 is the default (already owned) skin, worth 20 coins.
        SpinReceipt receipt = Spin(inventory, SpinWheel.Skins, May1, 0);
        // A duplicate of the default skin pays 20 coins instead of a second copy.
        Assert.True(receipt.duplicate && receipt.reward.id == CharacterCatalog.DefaultId && receipt.coinsGranted == 20);
        Assert.Equal(CharacterInventory.StartingCoins + 20, inventory.Coins);
        // 0.75 sits exactly on the 40+35 boundary and belongs to the third reward.
        receipt = Spin(inventory, SpinWheel.Skins, May1.AddDays(1), .75);
        Assert.Equal(("tiny-builder", false, 0), (receipt.reward.id, receipt.duplicate, receipt.coinsGranted));
        Assert.True(inventory.Owns("tiny-builder"));
        // A newly won skin is owned but the selection stays on the default.
        Assert.Equal(CharacterCatalog.DefaultId, inventory.SelectedId);
        Assert.Equal("cartoon-boy", Spin(inventory, SpinWheel.Skins, May1.AddDays(2), .7499).reward.id);
        // Drawing the third reward again makes it a duplicate worth 100 coins, for 20 + 100 = 120
        // above the start.
        receipt = Spin(inventory, SpinWheel.Skins, May1.AddDays(3), .75);
        Assert.True(receipt.duplicate && receipt.coinsGranted == 100);
        Assert.Equal(CharacterInventory.StartingCoins + 120, inventory.Coins);
        // Abilities: the first is reserved, a duplicate gives nothing.
        Assert.False(Spin(inventory, SpinWheel.Abilities, May1, 0).duplicate);
        Assert.True(inventory.OwnsAbility("trip"));
        receipt = Spin(inventory, SpinWheel.Abilities, May1.AddDays(1), 0);
        Assert.True(receipt.duplicate && receipt.coinsGranted == 0);
        // A duplicate ability adds no coins, so the total stays 120 above the start.
        Assert.Equal(CharacterInventory.StartingCoins + 120, inventory.Coins);
    }

    [Fact]
    public void CorruptOrOldSaveStartsFresh()
    {
        string data = Play.NewData();
        Headless.Start(data);
        // A save with version 0 whose coins, owned ids and far-future spin day would all show up
        // if it were loaded.
        string old = "{\"version\":0,\"coins\":9999,\"selectedId\":\"cartoon-boy\",\"ownedIds\":[\"gelatinoso\",\"cartoon-boy\"],\"spin\":{\"skinDay\":\"2999-01-01\"}}";
        // Both malformed JSON and the old version must give a fresh inventory: starting coins,
        // only the default owned and selected, and a spin available, which also shows the future
        // spin day was dropped.
        foreach (string save in new[] { "{not json", old })
        {
            // Writes the raw text under the inventory's key and flushes it so the restart reads
            // it.
            PlayerPrefs.SetString(CharacterInventory.SaveKey, save);
            PlayerPrefs.Save();
            Headless.Start(data);
            Assert.Equal(CharacterInventory.StartingCoins, LocalCharacterInventory.Coins);
            Assert.False(LocalCharacterInventory.Owns("cartoon-boy"));
            Assert.Equal(CharacterCatalog.DefaultId, LocalCharacterInventory.SelectedId);
            Assert.True(LocalCharacterInventory.CanSpin(SpinWheel.Skins));
        }
        // A current save with bad values: coins clamp to 0, unknown ids drop, an unowned selection falls back.
        PlayerPrefs.SetString(CharacterInventory.SaveKey, "{\"version\":1,\"coins\":-5,\"selectedId\":\"tiny-doctor\",\"ownedIds\":[\"cartoon-boy\",\"ghost\"]}");
        PlayerPrefs.Save();
        Headless.Start(data);
        Assert.Equal(0, LocalCharacterInventory.Coins);
        // The default character is owned even though the saved list left it out.
        Assert.True(LocalCharacterInventory.Owns("cartoon-boy") && LocalCharacterInventory.Owns(CharacterCatalog.DefaultId));
        Assert.False(LocalCharacterInventory.Owns("ghost"));
        Assert.Equal(CharacterCatalog.DefaultId, LocalCharacterInventory.SelectedId);
    }

    [Fact]
    public void MissingTextKeyShowsTheKeyInBrackets()
    {
        Headless.Start(Play.NewData());
        L10n.Select(GameLanguage.English);
        Assert.Equal("[no.such.key]", L10n.T("no.such.key"));
        // A second lookup of the same missing key must give the same bracketed text.
        Assert.Equal("[no.such.key]", L10n.T("no.such.key"));
        Assert.Equal("PLAY", L10n.T("menu.play"));
        // Puts the language back to System so later tests do not inherit English.
        L10n.Select(GameLanguage.System);
    }

    [Fact]
    public void CourseIndexAndProfileAreClampedAcrossRestarts()
    {
        string data = Play.NewData();
        Headless.Start(data);
        // Course indices clamp into 0 to 11: −1 gives 0, 12 gives 11 and int.MaxValue gives 11 for
        // the body key as well.
        Assert.Equal(("course.0.title", "course.5.title", "course.11.title", "course.11.body"),
            (OfflineCourseCatalog.TitleKey(-1), OfflineCourseCatalog.TitleKey(5), OfflineCourseCatalog.TitleKey(12), OfflineCourseCatalog.BodyKey(int.MaxValue)));
        // Saving 40 reads back as 11 after the restart.
        OfflineCourseCatalog.SaveSelection(40);
        LocalPlayerProfile.Save("  Max\r\nimilian-the-Gr \n", 9); // 17 characters once the line break goes
        Headless.Start(data);
        Assert.Equal(11, OfflineCourseCatalog.SavedIndex);
        Assert.Equal("Maximilian-the-G", LocalPlayerProfile.DisplayName);
        // The name is trimmed, its line break removed and cut to 16 characters; avatar 9 clamps to
        // 5 both in memory and in the stored pref.
        Assert.Equal((5, 5), (LocalPlayerProfile.AvatarIndex, PlayerPrefs.GetInt("TumbleRush.Profile.Avatar")));
        LocalPlayerProfile.Save(" \n ", 3);
        // A name that is only spaces and line breaks falls back to the localized local-player
        // label, while avatar 3 is kept.
        Assert.Equal((L10n.T("lobby.local_player"), 3), (LocalPlayerProfile.DisplayName, LocalPlayerProfile.AvatarIndex));
        // Hand-edited prefs out of range still read back clamped.
        PlayerPrefs.SetInt("TumbleRush.OfflineCourse", -7);
        PlayerPrefs.SetInt("TumbleRush.Profile.Avatar", -2);
        PlayerPrefs.SetString("TumbleRush.Profile.Name", "   ");
        // Out-of-range prefs are clamped on read: course −7 and avatar −2 both give 0, and a blank
        // name gives the fallback label.
        Assert.Equal((0, 0, L10n.T("lobby.local_player")), (OfflineCourseCatalog.SavedIndex, LocalPlayerProfile.AvatarIndex, LocalPlayerProfile.DisplayName));
    }

    // Course 5, Tidal Trail: the safe route on the 7x6 board obeys its anti-straight rules and is walkable.
    [Fact]
    public void TidalTrailRoutesAreWalkableButNeverStraight()
    {
        for (int seed = -3; seed < 30; seed++)
        {
            bool[] route = TidalTrailBoard.GenerateRoute(7, 6, seed);
            // The fourth argument is the seed taken unsigned modulo 3, so negative seeds still
            // give 0 to 2; for −3 that is 4294967293 % 3 = 1.
            Assert.Equal(route, TidalTrailRouteGenerator.Generate(7, 6, seed, (int)((uint)seed % 3)));
            // A 7×6 board has 42 tiles, and 17 to 19 of them must be safe.
            Assert.InRange(route.Count(b => b), 17, 19);
            Assert.True(LongestRun(route, 7, 6, true) <= 3, "straight safe run, seed " + seed);
            Assert.True(LongestRun(route, 7, 6, false) <= 4, "long unsafe stripe, seed " + seed);
            Assert.True(Connected(route, 7, 6), "no path top to bottom, seed " + seed);
            // Every generated route must need at least four turns.
            Assert.InRange(TidalTrailRouteGenerator.MinimumTurns(route, 7, 6), 4, 998);
        }
        // Turn counting: a straight column has none; a jog right costs two.
        var map = new bool[42];
        // Column 0 safe in all six rows: a straight route with no turns.
        for (int y = 0; y < 6; y++) map[y * 7] = true;
        Assert.Equal(0, TidalTrailRouteGenerator.MinimumTurns(map, 7, 6));
        for (int y = 3; y < 6; y++) { map[y * 7] = false; map[y * 7 + 1] = true; }
        map[2 * 7 + 1] = true;
        // Rows 3 to 5 move to column 1 and row 2 also opens column 1, so the path goes down column
        // 0, steps right at row 2 and continues down: two turns.
        Assert.Equal(2, TidalTrailRouteGenerator.MinimumTurns(map, 7, 6));
        // Other sizes take the compact walk: connected and at most half the tiles.
        for (int seed = 0; seed < 20; seed++)
            foreach (int rows in new[] { 3, 5 })
            {
                bool[] small = TidalTrailRouteGenerator.Generate(3, rows, seed, 0);
                // Other sizes give a route that still connects top to bottom using at most (3·rows
                // − 1)/2 tiles: 4 for 3 rows, 7 for 5 rows.
                Assert.True(Connected(small, 3, rows) && small.Count(b => b) <= (3 * rows - 1) / 2, "compact route, seed " + seed);
            }
        // Two columns are refused.
        Assert.Throws<ArgumentOutOfRangeException>(() => TidalTrailRouteGenerator.Generate(2, 6, 1, 0));
    }

    /// <summary>
    /// Longest straight run of tiles equal to safe: pass 0 walks each row, pass 1 each column, and
    /// any tile that differs resets the count. For a row of safe, safe, unsafe, safe the safe run
    /// is 2.
    /// </summary>
    static int LongestRun(bool[] map, int columns, int rows, bool safe)
    {
        int best = 0;
        for (int line = 0; line < 2; line++)
            for (int a = 0; a < (line == 0 ? rows : columns); a++)
            {
                int run = 0;
                for (int b = 0; b < (line == 0 ? columns : rows); b++)
                {
                    run = map[line == 0 ? a * columns + b : b * columns + a] == safe ? run + 1 : 0;
                    best = Math.Max(best, run);
                }
            }
        return best;
    }

    /// <summary>
    /// Breadth-first search over safe tiles from every safe tile in the top row, moving to the four
    /// neighbours; true as soon as any tile in the last row is reached.
    /// </summary>
    static bool Connected(bool[] map, int columns, int rows)
    {
        var queue = new Queue<int>(Enumerable.Range(0, columns).Where(x => map[x]));
        var seen = new HashSet<int>(queue);
        while (queue.Count > 0)
        {
            int cell = queue.Dequeue(), x = cell % columns;
            if (cell / columns == rows - 1) return true;
            // Left and right moves are blocked at the row edges so they never wrap to the next
            // row; up and down are bounded by the range check below, and seen.Add keeps each tile
            // queued once.
            foreach (int next in new[] { cell - columns, cell + columns, x > 0 ? cell - 1 : -1, x < columns - 1 ? cell + 1 : -1 })
                if (next >= 0 && next < map.Length && map[next] && seen.Add(next)) queue.Enqueue(next);
        }
        return false;
    }

    // Course 6, Balance Bay: deck tilt integrates in ~120 Hz substeps, frame spikes are capped, and tilt stays in bounds.
    [Fact]
    public void BalanceBayTiltIntegratesInFixedSubstepsWithinBounds()
    {
        // Integrates from rest `times` times with the same dt and fixed arguments, and returns the
        // final angle with the final speed as an out value.
        Vector2 Run(float dt, int times, out Vector2 speed)
        {
            Vector2 angle = Vector2.zero; speed = Vector2.zero;
            for (int i = 0; i < times; i++)
                BalanceBayPlatform.Integrate(ref angle, ref speed, new Vector2(50, 50), dt, 18, 8.5f, 24, new Vector2(21, 0));
            return angle;
        }
        // Twelve steps of 1/120 s cover the same 0.1 s as the single step below, which must match
        // them to three decimals, so one call splits its dt into substeps.
        Vector2 substeps = Run(1f / 120f, 12, out _);
        Vector2 oneFrame = Run(.1f, 1, out Vector2 frameSpeed);
        Assert.Equal(substeps.x, oneFrame.x, 3);
        Assert.True(oneFrame.x < 2.3f, "one 0.1 s frame must not integrate as a single step: " + oneFrame.x);
        // After 0.1 s the roll speed is 24, the value of the seventh argument.
        Assert.Equal(24f, frameSpeed.x, 3);
        Assert.Equal(oneFrame.x, Run(2f, 1, out _).x, 4); // a 2 s spike counts as 0.1 s
        // A NaN dt leaves angle and speed at zero.
        Assert.Equal(Vector2.zero, Run(float.NaN, 1, out _));
        Assert.Equal(new Vector2(21, 0), Run(.1f, 60, out _)); // roll stops at its bound, no pitch allowed
    }

    // Course 8, Up & Down: lift bar timing decides when it can be jumped or passed under.
    [Fact]
    public void OverUnderLiftTimingDecidesJumpOrDuck()
    {
        Headless.Start(Play.NewData());
        var bar = new GameObject("bar").AddComponent<OverUnderMechanism>(); // low 0.9, high 3.9, period 4.6
        // At time 0 the bar is at its low point, so it can be jumped but not passed under.
        Assert.True(bar.JumpClear(0, 0) && !bar.UnderClear(0, 0));
        // Half a period later, at 2.3 s, it is at the top, so passing under is clear and jumping
        // is not.
        Assert.True(bar.UnderClear(2.3f, 0) && !bar.JumpClear(2.3f, 0));
        // Inside the 0.36 safety margin: height 2.4 is not clear to duck, about 1.2 not clear to jump.
        Assert.False(bar.UnderClear(1.15f, 0) || bar.JumpClear(.471f, 0));
        // With pattern 1 the phase is t · 1.13 / 4.6 + 0.29, so t = 0.21 · 4.6 / 1.13 gives 0.21 +
        // 0.29 = 0.5, the top of the cycle at 3.9.
        Assert.Equal(3.9f, bar.Value(.21f * 4.6f / 1.13f, 1), 3); // pattern 1: 13% faster, shifted 0.29
        bar.period = 0;
        // A period of 0 is raised to 1.4, so 0.7 s is half a cycle and gives the top.
        Assert.Equal(3.9f, bar.Value(.7f, 0), 3); // period floored at 1.4
        var deck = new GameObject("deck").AddComponent<OverUnderMechanism>();
        deck.motion = OverUnderMechanism.Motion.LiftDeck; deck.stagedLift = true;
        float[] expected = { .9f, .9f, 2.4f, 3.9f, 2.4f };
        float[] phases = { 0f, .2f, .355f, .6f, .845f };
        // The staged deck holds low through the early phases, stops at the middle height 2.4 while
        // rising and falling, and is at the top by phase 0.6.
        for (int i = 0; i < phases.Length; i++) Assert.Equal(expected[i], deck.Value(phases[i] * 4.6f, 0), 3);
        Assert.False(deck.UnderClear(2.3f, 0)); // only bars can be ducked
    }

    // Course 10, Frost Peaks: racer momentum steers toward the input, brakes without it, and is capped.
    [Fact]
    public void FrostPeaksMomentumAcceleratesBrakesAndCaps()
    {
        // From rest with forward input, 20 × 0.1 s gives speed 2.
        Assert.Equal(new Vector3(0, 0, 2), FrostRacer.Integrate(Vector3.zero, Vector3.forward, 6, 20, 30, Vector3.zero, .1f));
        // Without input a speed of 6 drops by 30 × 0.1 s = 3.
        Assert.Equal(new Vector3(0, 0, 3), FrostRacer.Integrate(new Vector3(0, 0, 6), Vector3.zero, 6, 20, 30, Vector3.zero, .1f));
        // A huge acceleration over one second still stops at the speed of 6 passed as the third
        // argument.
        Assert.Equal(new Vector3(0, 0, 6), FrostRacer.Integrate(Vector3.zero, Vector3.forward * 5, 6, 1000, 0, Vector3.zero, 1));
        // A sideways push of 100 over one second leaves a speed of exactly 12.5.
        Assert.Equal(12.5f, FrostRacer.Integrate(Vector3.zero, Vector3.zero, 6, 20, 30, new Vector3(100, 0, 0), 1).magnitude, 4);
    }

    // Course 11, Ember Run: a crossfire orb flies only between its warning and landing, on its arc.
    [Fact]
    public void EmberRunCrossfireFliesOnlyAfterItsWarning()
    {
        Headless.Start(Play.NewData());
        var fire = new GameObject("crossfire").AddComponent<LavaCrossfire>(); // span 72, period 4.8, warning 0.65, travel 2.9
        Assert.False(fire.Sample(fire.warningTime - .01f, out _));
        // At the warning time the orb appears at −36, half of the 72 span, on the launch side.
        Assert.True(fire.Sample(fire.warningTime, out Vector3 launch));
        Assert.Equal(new Vector3(-36, -1.05f, 0), launch);
        // One period later plus half the travel time, the orb is at the middle of the span, 14.3
        // above launch height.
        Assert.True(fire.Sample(fire.period + fire.warningTime + fire.travelTime * .5f, out Vector3 apex));
        Assert.Equal(0f, apex.x, 3);
        Assert.Equal(-1.05f + 14.3f, apex.y, 3);
        Assert.True(fire.Sample(3.54f, out _));
        // Warning 0.65 plus travel 2.9 ends the flight at 3.55 s, so 3.54 is still in the air and
        // 3.56 is not.
        Assert.False(fire.Sample(3.56f, out _));
    }

    // Course 6, Balance Bay: a pusher whose mover has no body is still driven along its timeline.
    [Fact]
    public void BalanceBayPusherWithoutBodyStillPushes()
    {
        Play.ToLobby();
        Play.Click("PLAY");
        Play.Click("LOCAL TRAINING");
        // The training run supplies the TumbleRush that the course is initialized with; the check
        // uses Unity's object-to-bool test.
        Play.Until(() => Play.Find<TumbleRush>() && Play.Find<TumbleRush>().RaceStarted, 3f, "the training run");
        var course = new GameObject("bay").AddComponent<BalanceBayCourse>();
        course.settings = ScriptableObject.CreateInstance<BalanceBaySettings>();
        // Empty platform and checkpoint arrays leave the pusher as the only moving part.
        course.platforms = new BalanceBayPlatform[0]; course.checkpoints = new BalanceBayCheckpoint[0];
        var hazard = new GameObject("pusher").AddComponent<BalanceBayHazard>();
        hazard.kind = BalanceBayHazard.Mechanism.Pusher;
        // The single mover has no matching Rigidbody, since bodies is empty.
        hazard.movers = new[] { new GameObject("head").transform }; hazard.bodies = new Rigidbody[0];
        course.hazards = new[] { hazard };
        course.Initialize(Play.Find<TumbleRush>());
        float most = float.NegativeInfinity;
        // 270 frames are recorded, keeping the largest x the mover reaches; it must reach the
        // hazard's travel to one decimal.
        for (int f = 0; f < 270; f++) { Headless.Frame(); most = Mathf.Max(most, hazard.movers[0].position.x); }
        Assert.Equal(hazard.travel, most, 1);
    }

    // Course 11, Ember Run: a rider in slot 20 or above races without a burn.
    [Fact]
    public void EmberRunRiderPastSlot19RacesWithoutBurn()
    {
        Headless.Start(Play.NewData());
        var course = new GameObject("lava").AddComponent<LavaCourse>();
        var rider = new GameObject("rider").AddComponent<Player>();
        // Slot 20 is kept as given on the returned racer.
        FrostRacer racer = course.RegisterRider(rider, 20, true);
        Assert.Equal(20, racer.slot);
        course.Burn(racer);
        Assert.False(course.IsBurning(racer));
    }
}
