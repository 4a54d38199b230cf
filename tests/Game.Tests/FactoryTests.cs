using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The Pipework Factory's punch gauntlet and reactor crosswinds, in a course-4 race against bots.</summary>
public class FactoryTests
{
    static TumbleRush StartFactoryRace()
    {
        Play.ToLobby();
        Play.Click("PLAY");
        Play.Click("VS BOTS");
        Play.Click("PIPEWORK FACTORY");
        Play.Until(() => Play.Find<TumbleRush>() && Play.Find<TumbleRush>().RaceStarted, 6f, "the race to start");
        return Play.Find<TumbleRush>();
    }

    static Player Runner() => GameObject.Find("Runner").GetComponent<Player>();

    static FactoryPunchGate[] Gates()
    {
        var gates = UnityEngine.Object.FindObjectsByType<FactoryPunchGate>(FindObjectsSortMode.None).OrderBy(g => g.transform.position.z).ToArray();
        Assert.Equal(4, gates.Length);
        return gates;
    }

    /// <summary>+1 or -1: the fist strikes away from its housing, across the deck.</summary>
    static float StrikeSign(FactoryPunchGate gate) => Mathf.Sign(gate.transform.position.x - gate.transform.Find("Fixed Housing").position.x);

    static void Place(Player runner, Vector3 at) => runner.Teleport(at + Vector3.up * 1.08f);

    [Fact]
    public void FistKnocksRunnerAlongStrikeButNotAtRestAndBotsCrossToFinish()
    {
        TumbleRush game = StartFactoryRace();
        Player runner = Runner();
        // The intake corridor is built once and kept, so a runner who stands in it is pushed within one gust cycle.
        GameObject corridor = GameObject.Find("Factory Wind Corridor");
        Place(runner, new Vector3(0f, 0.5f, 91.4f));
        Play.Until(() => Mathf.Abs(runner.transform.position.x) > 1f, 4.6f, "the intake wind to push the runner");
        Assert.Same(corridor, GameObject.Find("Factory Wind Corridor"));
        FactoryPunchGate[] gates = Gates();
        FactoryPunchGate gate = gates[0];
        Transform fist = gate.HeadCollider.transform;
        float dir = StrikeSign(gate);
        // A strike starts when the fist leaves the housing side of the deck: where it left is home.
        float home = fist.position.x, x = home;
        Play.Until(() => { home = x; x = fist.position.x; return dir * (x - home) > 0.01f && dir * (home - gate.transform.position.x) < -6f; }, 6f, "a strike");
        Play.Until(() => Mathf.Abs(fist.position.x - home) < 1e-3f, 3f, "the fist to come home");

        // At rest the fist only blocks: the runner walks into its face and is not thrown.
        Vector3 beside = gate.transform.position + Vector3.right * (home - gate.transform.position.x + dir * 1.3f);
        Place(runner, beside);
        Vector3 toFist = Vector3.right * -dir;
        Headless.Hold(0.4f, Vector3.Dot(Camera.main.transform.right, toFist) > 0f ? KeyCode.D : KeyCode.A);
        Assert.True(Mathf.Abs(fist.position.x - home) < 1e-3f, "the fist left home during the rest check");
        float gap = dir * (runner.transform.position.x - home);
        Assert.True(gap < 1.3f && gap > 1.0f, "the runner should walk up to the resting fist and stop there, gap " + gap);

        // Struck, the runner in the path is thrown along the strike.
        Vector3 start = gate.transform.position + Vector3.up * 1.08f;
        Place(runner, gate.transform.position);
        CharacterController cc = runner.GetComponent<CharacterController>();
        Play.Until(() => dir * (runner.transform.position.x - start.x) > 0.2f, 3f, "the fist to knock the runner");
        Assert.True(dir * (fist.position.x - home) > 0f, "knocked before the fist struck");
        Assert.True(dir * cc.velocity.x > 8f, "knock speed along the strike " + cc.velocity);
        Assert.True(Mathf.Abs(cc.velocity.z) < 1f, "knock off the strike line " + cc.velocity);
        Headless.Wait(0.3f);
        Assert.True(dir * (runner.transform.position.x - start.x) > 2.5f, "the runner should be thrown across the deck: " + runner.transform.position);
        Assert.True(Mathf.Abs(runner.transform.position.z - start.z) < 0.5f);
        runner.Teleport(new Vector3(-3f, 1.58f, 0f));

        // The bots wait for their windows, cross all four rows unpunched and finish.
        Player[] bots = UnityEngine.Object.FindObjectsByType<Player>(FindObjectsSortMode.None).Where(p => p.IsBot).ToArray();
        Assert.Equal(3, bots.Length);
        float firstZ = gates[0].transform.position.z - 1.5f, lastZ = gates[3].transform.position.z + 1.5f;
        var previous = bots.ToDictionary(b => b, b => b.transform.position);
        var crossed = new HashSet<Player>();
        for (int frames = 0; frames < 70 * 60 && !bots.All(game.HasFinished); frames++)
        {
            Headless.Frame();
            foreach (Player bot in bots)
            {
                Vector3 p = bot.transform.position, q = previous[bot];
                if (p.z > firstZ && p.z < lastZ)
                    Assert.True(Mathf.Abs(p.x - q.x) * 60f < 11f, bot.RacerName + " was punched in the gauntlet at " + p);
                if (p.z > lastZ) crossed.Add(bot);
                previous[bot] = p;
            }
        }
        Assert.True(bots.All(game.HasFinished), "not every bot finished: " + string.Join("; ", bots.Select(b => b.RacerName + " " + b.transform.position + " " + game.HasFinished(b))));
        Assert.Equal(3, crossed.Count);
    }

    [Fact]
    public void CanCrossOnlyForWindowsClearOfTheStrike()
    {
        StartFactoryRace();
        FactoryPunchGate[] gates = Gates();
        // Watch every row's fist for two strikes: when it leaves home, when it is home again.
        var strikes = gates.Select(_ => new List<float>()).ToArray();
        var homes = gates.Select(_ => new List<float>()).ToArray();
        var rest = gates.Select(g => g.HeadCollider.transform.position.x).ToArray();
        var last = (float[])rest.Clone();
        var settled = new bool[gates.Length];
        float lastStep = Time.fixedTime;
        // The first samples may be mid-stroke: home is where the fist lies nearest its housing,
        // and strokes count once the fist has been seen lying still there.
        for (int frames = 0; frames < 8 * 60 && strikes.Any(s => s.Count < 2); frames++)
        {
            Headless.Frame();
            if (Time.fixedTime == lastStep) continue;
            for (int i = 0; i < gates.Length; i++)
            {
                float x = gates[i].HeadCollider.transform.position.x, dir = StrikeSign(gates[i]);
                if (dir * (x - rest[i]) < 0f) rest[i] = x;
                bool atHome = Mathf.Abs(x - rest[i]) < 1e-3f, wasHome = Mathf.Abs(last[i] - rest[i]) < 1e-3f;
                if (settled[i] && wasHome && !atHome) strikes[i].Add(Time.fixedTime);
                if (settled[i] && !wasHome && atHome && strikes[i].Count > 0) homes[i].Add(Time.fixedTime);
                settled[i] |= wasHome && atHome;
                last[i] = x;
            }
            lastStep = Time.fixedTime;
        }
        float cycle = strikes[0][1] - strikes[0][0];
        for (int i = 0; i < gates.Length; i++)
        {
            FactoryPunchGate gate = gates[i];
            float strike = strikes[i][0], back = homes[i][0];
            string row = "row " + (i + 1) + " struck at " + strike + ", home at " + back + ": ";
            Assert.True(Mathf.Abs(strikes[i][1] - strike - cycle) < 0.03f, row + "cycles differ");
            Assert.True(gate.CanCross(strike - 0.5f, 0.4f), row + "clear window before the strike");
            Assert.False(gate.CanCross(strike - 0.3f, 0.4f), row + "window meeting the strike");
            Assert.False(gate.CanCross(strike + 0.05f, 0.1f), row + "window inside the strike");
            Assert.False(gate.CanCross(back - 0.15f, 0.1f), row + "window while the fist comes home");
            Assert.True(gate.CanCross(back + 0.05f, 0.4f), row + "clear window after the fist is home");
            Assert.False(gate.CanCross(back + 0.05f, cycle), row + "window longer than the clear time");
            Assert.True(gate.CanCross(strike + cycle - 0.5f, 0.4f), row + "clear window before the next strike");
            Assert.False(gate.CanCross(strike + cycle - 0.3f, 0.4f), row + "window meeting the next strike");
            // The rows are out of step with each other, so their windows never line up.
            for (int j = 0; j < i; j++)
                Assert.True(Mathf.Abs(Mathf.DeltaAngle(0f, (strike - strikes[j][0]) / cycle * 360f)) > 10f, row + "in step with row " + (j + 1));
        }
    }

    [Fact]
    public void ReactorLanePushesRunnerOnlyDuringItsGust()
    {
        StartFactoryRace();
        Player runner = Runner();
        var lanes = UnityEngine.Object.FindObjectsByType<FactoryReactorFanZone>(FindObjectsSortMode.None).OrderBy(l => l.transform.position.z).ToArray();
        Assert.Equal(2, lanes.Length);
        foreach (FactoryReactorFanZone lane in lanes)
        {
            // The lane's floor arrows show the way its wind blows.
            Transform arrow = lane.transform.Find("Reactor Wind Arrow 01");
            Vector3 push = arrow.Find("Arrow Head A").position + arrow.Find("Arrow Head B").position - 2f * arrow.position;
            push.y = 0f;
            push.Normalize();
            Vector3 upwind = lane.transform.position - push * 3f;
            // Stood upwind, the runner rides out whatever gust is blowing, then stands still between
            // gusts, then the next whole gust carries it across the lane along the arrows.
            Vector3 RideGust()
            {
                Vector3 start = runner.transform.position, last = start;
                Play.Until(() => Vector3.Dot(runner.transform.position - start, push) > 1f, 6f, lane.name + " to gust");
                int still = 0;
                Play.Until(() => { still = (runner.transform.position - last).sqrMagnitude > 1e-6f ? 0 : still + 1; last = runner.transform.position; return still > 20; }, 3f, lane.name + "'s gust to end");
                return Vector3.ProjectOnPlane(runner.transform.position - start, Vector3.up);
            }
            Place(runner, upwind);
            RideGust();
            Place(runner, upwind);
            Vector3 standing = runner.transform.position;
            Headless.Wait(1.5f);
            Assert.True((runner.transform.position - standing).magnitude < 0.05f, lane.name + " pushed between gusts: " + (runner.transform.position - standing));
            Vector3 moved = RideGust();
            Assert.True(Vector3.Dot(moved, push) > 4f, lane.name + " pushed the runner only " + moved);
            Assert.True(Vector3.Angle(moved, push) < 3f, lane.name + " pushed off its worldPush: " + moved);
        }
    }

    // A gate enabled before its pistons exist takes them up and switches its gap; a roller given no rotor is still placed.
    [Fact]
    public void GateTakesUpLatePistonsAndRotorlessRollerIsPlaced()
    {
        Headless.Start(Play.NewData());
        var gate = new GameObject("gate").AddComponent<FactoryLanePistonGateController>();
        var pistons = new FactoryLanePiston[3];
        for (int i = 0; i < 3; i++)
        {
            pistons[i] = new GameObject("piston").AddComponent<FactoryLanePiston>();
            pistons[i].transform.SetParent(gate.transform, false);
            pistons[i].Configure(i);
        }
        Headless.Wait(.5f);
        var opened = new HashSet<int>();
        for (int f = 0; f < 240; f++)
        {
            Headless.Frame();
            Assert.True(pistons.Count(p => p.IsFullyRaised) >= 1, "the gate left every lane open");
            for (int i = 0; i < 3; i++) if (pistons[i].IsFullyOpen) opened.Add(i);
        }
        Assert.True(opened.Count >= 2, "the gate never switched its open lane");

        var roller = new GameObject("roller").AddComponent<FactoryBridgeRoller>();
        roller.Configure(null, 2.4f, 0f, 106f, 128f, 0); // no rotor: placed on its lane, nothing to spin
        Assert.InRange(roller.transform.position.z, 106f, 128f);
    }
}
