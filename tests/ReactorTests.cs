/*
 * Plays the reactor waves of layouts 50 and 51 with "reactor" commands, terminals, generators and
 * scans. It checks per-wave counting, out-of-sequence handling, verification and failure damage,
 * and checkpoint reset. Start loads the shared ReactorEvents.json on every call and stores the
 * single reactor of the built level in a static field. Script and Terminal read that reactor, so
 * they are valid only after Start in the same test.
 */
using LevelGeneration;
using UpdatedExtraSettings.GameScripts;
using Xunit;

/// <summary>
/// Reactor wave events (ReactorEvents.json in tests/data/reactor). Layout 50: generators (wave 1), a corrupted
/// uplink (wave 2), a backdoor with a mid scan (wave 3). Layout 51: terminal gather (wave 1), activator inserts
/// (wave 2), a wave 3 that goes to verification and verifies itself, then the malfunction timer.
/// </summary>
public class ReactorTests
{
    /// <summary>
    /// "reactor next" moves the reactor on and "reactor verify" verifies the current wave. The
    /// tests below chain these to reach a given wave.
    /// </summary>
    const string Next = "reactor next", Verify = "reactor verify";
    /// <summary>
    /// Replaced on each Start; it holds the only reactor that the built layout contains.
    /// </summary>
    static LG_WardenObjective_Reactor reactor;
    static ReactorEventScript Script => reactor.GetComponent<ReactorEventScript>();
    /// <summary>
    /// Indexes the terminals of the zone where the reactor spawned, in spawn order.
    /// </summary>
    static LG_ComputerTerminal Terminal(int i) => reactor.SpawnNode.m_zone.TerminalsSpawnedInZone[i];

    /// <summary>Writes the config, builds and enters the layout, then runs the lines.</summary>
    static string Start(uint layout, params string[] lines)
    {
        Game.Config("ReactorEvents.json", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "reactor", "ReactorEvents.json")));
        var output = Game.Level(layout);
        reactor = UnityEngine.Object.FindObjectsOfType<LG_WardenObjective_Reactor>().Single();
        return output + Game.Run(lines);
    }

    /// <summary>
    /// Pairs each line with the next and requires the first to be found and the second to appear
    /// later. For "A", "B", "C" at offsets 5, 9, 2 the pair B→C fails. IndexOf takes first
    /// occurrences only.
    /// </summary>
    static void InOrder(string output, params string[] lines) =>
        Assert.True(lines.Select(l => output.IndexOf(l)).Zip(lines.Skip(1).Select(l => output.IndexOf(l))).All(p => p.First >= 0 && p.Second > p.First), output);

    [Fact]
    public void PoweringTheWaveGeneratorsCountsUpAndVerifiesTheWave()
    {
        // Power before startup must be refused. After Next, two generators count 1/2 and 2/2, and
        // the second completes wave 1.
        var output = Start(50, "power 0 0 0 0", "reactor startup", Next, "power 0 0 0 0", "power 0 0 0 1");

        Assert.Contains("GENERATOR_500 does not take the power cell", output);
        InOrder(output, "GENERATOR POWERED 1/2", "GENERATOR POWERED 2/2", "REACTOR_500 Startup_intense, wave 2/3");
        // Zero once wave 2 has started: the completed count does not carry over between waves.
        Assert.Equal(0, Script.completedObjectives);
    }

    [Fact]
    public void SolvingTheUplinkCompletesTheWave()
    {
        var build = Start(50, "reactor startup", Next, Verify, Next);
        var puzzle = Terminal(1).UplinkPuzzle;

        // Connects with the uplink IP, confirms on the second terminal, then verifies with the
        // round's correct code; the waits let each step finish.
        var output = Game.Run($"terminal 0 0 0 1 UPLINK_CONNECT {puzzle.TerminalUplinkIP}", "wait 3", "terminal 0 0 0 2 UPLINK_CONFIRM", "wait 3",
            $"terminal 0 0 0 1 UPLINK_VERIFY {puzzle.CurrentRound.Codes[puzzle.CurrentRound.CorrectIndex]}");

        Assert.Contains($"Uplink Terminal: Use IP Address: {puzzle.TerminalUplinkIP}", build);
        Assert.Contains($"confirm on {Terminal(2).PublicName}", output);
        InOrder(output, "UPLINK ESTABLISHED 1/1", "REACTOR_500 Startup_intense, wave 3/3");
    }

    [Fact]
    public void SolvingTheBackdoorScanThenTheMidScanCompletesTheWave()
    {
        var output = Start(50, "reactor startup", Next, Verify, Next, Verify, Next, "terminal 0 0 0 0 REACTOR_BACKDOOR", "wait 2", "scan");
        // The backdoor command's scan (puzzle 50) leads to a mid scan (puzzle 51); the backdoor
        // stays shut until that one is solved.
        InOrder(output, "chained puzzle 50 solved", "chained puzzle 51 started");
        Assert.DoesNotContain("BACKDOOR OPENED", output);

        output = Game.Run("scan");

        InOrder(output, "chained puzzle 51 solved", "BACKDOOR OPENED", "REACTOR_500 Active_Idle", "AllLightsOff");
    }

    [Fact]
    public void TheBackdoorInAnotherWaveIsOutOfSequenceAndFreesTheCommand()
    {
        // REACTOR_BACKDOOR is used during wave 1, while only the wave 3 backdoor accepts it.
        var output = Start(50, "reactor startup", "terminal 0 0 0 0 REACTOR_BACKDOOR");

        Assert.Contains("//ERROR: INCORRECT SEQUENCE", output);
        Assert.DoesNotContain("chained puzzle 50 started", output);
        // The refused command must leave ACTIVATE_REACTOR unused on the terminal, so it can be
        // used again.
        Assert.False(Terminal(0).CommandIsUsed(TERM_Command.ACTIVATE_REACTOR));
    }

    [Fact]
    public void TheGatherCommandCompletesAtTheEndOfItsDownload()
    {
        var output = Start(51, "reactor startup", Next, "terminal 0 0 0 1 GATHER_LOGS", "wait 3");

        InOrder(output, "Downloading reactor logs", "Reactor logs downloaded", "LOGS GATHERED 1/1", "REACTOR_510 Startup_intense, wave 2/3");
    }

    [Fact]
    public void ActivatorInsertsCompleteTheirWaveOnlyAndCanBeReused()
    {
        // The first insert comes before the wave allows it. The next two inserts reach 2/2, with a
        // scan and exit message between them.
        var output = Start(51, "reactor startup", "hsu 0 0 0 0", Next, Verify, Next, "hsu 0 0 0 0", "hsu 0 0 0 0");

        Assert.Contains("HSU_ACTIVATOR_510 cannot be used now", output);
        InOrder(output, "CELL INSERTED 1/2", "chained puzzle 52 started", "an item is required for the exit scan", "CELL INSERTED 2/2", "wave 3/3");
    }

    [Fact]
    public void ACompletionBeforeVerificationIsQueuedAndReplayed()
    {
        // Powering a generator before Next is answered as out of sequence and is not counted yet.
        var output = Start(50, "reactor startup", "power 0 0 0 0");
        Assert.Contains("EVENT WAS COMPLETED OUT OF SEQUENCE", output);
        Assert.DoesNotContain("GENERATOR POWERED", output);

        // Once the wave begins, the queued completion is replayed within the short wait.
        output = Game.Run(Next, "wait 0.2");

        Assert.Contains("GENERATOR POWERED 1/2", output);
    }

    [Fact]
    public void AnAutoVerifyWaveVerifiesItselfThenTheMalfunctionTimerRunsOutAndDamages()
    {
        var output = Start(51, "reactor startup", Next, Verify, Next, Verify);
        // Wave 3 goes to verification, verifies itself and leaves the reactor idle.
        InOrder(output, "REACTOR_510 Startup_waitForVerify, wave 3/3", "WAVE 3 AUTO VERIFIED", "REACTOR_510 Active_Idle");

        output = Game.Run("wait 7");

        // The countdown runs from 5 to 0 within the wait of 7 seconds, then deals 100 damage. The
        // reactor lights drop to 0.5 and the local player's health reaches zero.
        InOrder(output, "REACTOR MALFUNCTION 5", "REACTOR MALFUNCTION 0", "player takes 100 explosion damage");
        Assert.All(reactor.m_lightCollection.collectedLights, c => Assert.Equal(0.5f, c.light.Intensity));
        Assert.Equal(0f, Player.PlayerManager.Current.m_localPlayerAgentInLevel.Damage.Health);
    }

    [Fact]
    public void AFailedVerifyDamagesOnlyWhereTheWaveEndsTheGameOnFail()
    {
        // A wrong code in wave 1 fails without damage. The same failure in wave 2 deals damage, so
        // whether damage follows depends on the wave.
        var output = Start(50, "reactor startup", Next, "reactor verify WRONG");
        Assert.Contains("verification failed", output);
        Assert.DoesNotContain("explosion damage", output);

        output = Game.Run(Verify, Next, "reactor verify WRONG");

        Assert.Contains("player takes 100 explosion damage", output);
    }

    [Fact]
    public void ACheckpointReloadResetsTheCount()
    {
        var output = Start(50, "reactor startup", Next, "power 0 0 0 0");
        Assert.Contains("GENERATOR POWERED 1/2", output);

        output = Game.Run("checkpoint reload");

        // The reload brings the count back from 1 to 0 and prints the wave text again with 0/2.
        Assert.Equal(0, Script.completedObjectives);
        Assert.Contains("POWER THE GENERATORS 0/2", output);
    }
}
