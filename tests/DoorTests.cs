/*
 * Drives the door features of a simulated game end to end. Each test writes one JSON config for a
 * level, builds that level, feeds text commands through Game.Run, and checks both the printed log
 * and the live door objects. Build pairs Game.Config with Game.Level and resets the config to an
 * empty list afterwards, so no config leaks into another test. Door reads back the security door
 * in a given zone of Reality's main layer, which lets tests match log lines holding serial numbers
 * to real objects. Checkpoint store and reload commands check that door and timer state survives a
 * reload.
 */
using ChainedPuzzles;
using GameData;
using LevelGeneration;
using UpdatedExtraSettings.Managers;
using Xunit;

public class DoorTests
{
    /// <summary>
    /// Two lock entries on level 70. The tests tie the first, puzzle 70 with the scan bypassed, to
    /// the zone 1 door. They tie the second, puzzle 71 with wave 72/73 on a missed hack, to the
    /// zone 2 door.
    /// </summary>
    const string Hack = """
        [{ "LevelID": 70, "internalEnabled": true, "DoorLockInfo": [
          { "ChainedPuzzleID": 70, "BypassSecurityScan": true },
          { "ChainedPuzzleID": 71, "SpawnEnemyWaveOnHackMiss": true, "SurvivalWaveSettingsID": 72, "SurvivalWavePopulationSetting": 73 } ] }]
        """;

    /// <summary>
    /// One timed door in zone 4, driven from generated terminal 1 by REPAIR_DOOR and puzzle 78. The
    /// first wave overrides its spawn zone to zone 2 and the second keeps the default. The door
    /// opens itself 6 s after its timer starts.
    /// </summary>
    const string Timed = """
        [{ "LevelID": 70, "internalEnabled": true, "DoorsInfo": [{
          "TerminalPlacement": { "GenTermIndex": 1 }, "DoorLocation": { "ZoneIndex": 4 },
          "TerminalCommand": { "TerminalCommand": "REPAIR_DOOR", "TerminalCommandSlot": 41, "ChainedPuzzleID": 78 },
          "EnemyWaves": [
            { "SurvivalWaveSettingsID": 74, "SurvivalWavePopulationID": 75, "OverrideSpawnZone": true, "SpawnSettings": { "ZoneIndex": 2 }, "WaveSpawnType": 1 },
            { "SurvivalWaveSettingsID": 76, "SurvivalWavePopulationID": 77 } ],
          "TimeUntilUnlock": 6, "OpenDoor": true, "DoorText": "DOOR JAMMED: USE {0}", "UIMessage": "REPAIR IN:",
          "OnDoorUnlockMessage": "Door to ZONE_704 has been unlocked" }] }]
        """;

    /// <summary>
    /// Puzzle 72 is swapped by weight: 73 has weight 0, so 74 is the only possible pick. The zone 3
    /// door's checkpoint scan becomes 76, its one entry.
    /// </summary>
    const string Random = """
        [{ "LevelID": 70, "internalEnabled": true, "ScanInfo": [{ "ChainedPuzzleToChange": 72,
          "PossibleChainedPuzzleIDs": [ { "puzzleID": 73, "weight": 0 }, { "puzzleID": 74, "weight": 1 } ],
          "CheckpointScanInfo": { "ChangeCheckpointScan": true, "CheckpointChainedpuzzleIDs": [ { "puzzleID": 76, "weight": 1 } ], "DoorLocation": { "ZoneIndex": 3 } } }] }]
        """;

    /// <summary>
    /// Level 71 puts a portal and its terminal in zone 3. OPEN_PORTAL runs the OnCommandInput event
    /// and starts puzzle 79, and solving it opens the portal to Dimension_1, Zone_1.
    /// </summary>
    const string Portal = """
        [{ "LevelID": 71, "internalEnabled": true, "PortalInfo": [{
          "PortalPlacement": { "ZoneIndex": 3 }, "TerminalPlacement": { "ZoneIndex": 3 }, "TargetedDimension": 1, "TargetedLocalZone": 1,
          "TerminalCommandInfo": { "TerminalCommand": "OPEN_PORTAL", "TerminalCommandSlot": 42, "ChainedPuzzleID": 79 },
          "OnCommandInput": [ { "Type": 3 } ] }] }]
        """;

    /// <summary>Builds and enters the layout with one config on, then turns the config off again.</summary>
    static string Build(uint layout, string file, string json)
    {
        Game.Config(file, json);
        // The finally runs even when building throws, so a failed build still leaves the config
        // empty for the next test.
        try { return Game.Level(layout); }
        finally { Game.Config(file, "[]"); }
    }

    /// <summary>
    /// Casts the zone number straight to eLocalZoneIndex, so Door(4) means Zone_4 of Reality's main
    /// layer. The lookup runs afresh on every call.
    /// </summary>
    static LG_SecurityDoor Door(int zone) => ExtraManager.GetDoorByPlacement(eDimensionIndex.Reality, LG_LayerType.MainLayer, (eLocalZoneIndex)zone);

    [Fact]
    public void HackHitWithBypassUnlocksTheDoorAndSolvesItsPuzzle()
    {
        // With the bypass set, the build already reports that the hack needs a security bypass.
        Assert.Contains("Interact_Hack: Security Bypass Needed", Build(70, "HackSecurityDoor.json", Hack));

        // The hack on the zone 1 door hits. The checks below expect the door unlocked and its
        // puzzle 70 marked solved without any scan run.
        var output = Game.Run("hack 0 0 1 hit");

        Assert.Contains($"SECDOOR_{Door(1).m_serialNumber} Unlocked", output);
        Assert.Contains("chained puzzle 70 solved", output);
        Assert.True(Door(1).m_locks.ChainedPuzzleToSolve.IsSolved);
    }

    [Fact]
    public void HackHitWithoutBypassStartsTheDoorScanAndReloadSetsTheHackUpAgain()
    {
        // Without the bypass, the same build reports the zone 2 door's Class III alarm instead.
        Assert.Contains("[Warning: Class III Alarm detected]", Build(70, "HackSecurityDoor.json", Hack));

        var output = Game.Run("hack 0 0 2 hit");

        Assert.Contains($"SECDOOR_{Door(2).m_serialNumber} hack solved", output);
        Assert.Contains("chained puzzle 71 started (Class III Alarm)", output);
        // A hit here only solves the hack and starts the door's scan; unlocking waits for puzzle
        // 71.
        Assert.DoesNotContain("Unlocked", output);
        // The hack is spent after the hit, and a checkpoint reload must make it active again.
        Assert.False(Door(2).m_locks.m_intHack.IsActive);
        Game.Run("checkpoint reload");
        Assert.True(Door(2).m_locks.m_intHack.IsActive);
    }

    [Fact]
    public void HackMissMakesInstaDetectNoiseAndTriggersTheConfiguredWave()
    {
        Build(70, "HackSecurityDoor.json", Hack);

        // A miss on the zone 2 door, whose entry asks for a wave on a miss; that wave uses
        // settings 72 and population 73.
        var output = Game.Run("hack 0 0 2 miss");

        Assert.Contains("InstaDetect noise in ZONE_702", output);
        Assert.Contains("settings 72, population 73", output);
    }

    [Fact]
    public void TimedDoorRunsCommandScanWavesAndTimerThenOpens()
    {
        var build = Build(70, "TimedDoors.json", Timed);
        // The {0} in DoorText is filled with the terminal's name, so only its TERMINAL_ prefix is
        // checked.
        Assert.Contains($"SECDOOR_{Door(4).m_serialNumber} locked: DOOR JAMMED: USE TERMINAL_", build);
        Assert.Contains($"MAINTENANCE CONTROL TERMINAL FOR SECDOOR_{Door(4).m_serialNumber}", build);

        // Runs the command on the door's terminal, lets the scan start, completes it and waits 1
        // s. By then the waves and the visible timer must both have appeared.
        var output = Game.Run("terminal 0 0 0 1 REPAIR_DOOR", "wait 1", "scan", "wait 1");

        Assert.Contains("Biometric Scan Needed", output);
        Assert.Contains("chained puzzle 78 started", output);
        Assert.Contains("timer shown", output);
        // Each wave prints one line starting with [Enemy wave], in config order. The first spawns
        // from its overridden zone 2, the second in front of the players from ZONE_700.
        var waves = output.Split('\n').Where(l => l.StartsWith("[Enemy wave]")).ToList();
        Assert.Equal(2, waves.Count);
        Assert.EndsWith("settings 74, population 75, InSuppliedCourseNodeZone from ZONE_702, scream", waves[0]);
        Assert.EndsWith("settings 76, population 77, InFrontOfPlayers from ZONE_700, scream", waves[1]);

        // Six more seconds cover the 6 s TimeUntilUnlock. After that the unlock message shows, and
        // OpenDoor leaves the door open.
        output = Game.Run("wait 6");

        Assert.Contains("[Warden intel] Door to ZONE_704 has been unlocked", output);
        Assert.Equal(eDoorStatus.Open, Door(4).m_sync.GetCurrentSyncState().status);
    }

    [Fact]
    public void TimedDoorCheckpointReloadRestoresTheTimer()
    {
        Build(70, "TimedDoors.json", Timed);
        // Stores the checkpoint 2 s into the 6 s timer, then runs past the unlock so the timer is
        // gone before the reload.
        Game.Run("terminal 0 0 0 1 REPAIR_DOOR", "wait 1", "scan", "wait 2", "checkpoint store", "wait 5");
        Assert.False(GuiManager.PlayerLayer.m_objectiveTimer.Active);

        var output = Game.Run("checkpoint reload");
        Assert.Contains("[Timer] timer shown", output);

        Assert.True(GuiManager.PlayerLayer.m_objectiveTimer.Active);
        // 6 s less the 2 s gone before the store leaves about 4 s on the restored timer.
        Assert.InRange(GuiManager.PlayerLayer.m_objectiveTimer.Seconds, 3.9f, 4.1f);
        output += Game.Run("wait 5");
        Assert.Contains("Door to ZONE_704 has been unlocked", output);
        // Both waves went out before the checkpoint, so neither goes out again.
        Assert.DoesNotContain("[Enemy wave]", output);
    }

    [Fact]
    public void RandomAlarmBuildsTheDoorFromTheWeightedPickAndReplacesTheCheckpointScan()
    {
        var output = Build(70, "RandomAlarms.json", Random);

        // With weights 0 and 1 the pick is always 74, and it is sent over the network as the
        // synced value.
        Assert.Contains("sent Sync_RandomUInt: 74", output);
        Assert.Contains($"SECDOOR_{Door(3).m_serialNumber} locked with chained puzzle 74", output);
        Assert.Equal(76u, Door(3).m_checkpointPuzzle.Data.persistentID);
        // Activating the replaced checkpoint puzzle and running a scan must report the checkpoint
        // scan done for that door.
        Door(3).m_checkpointPuzzle.AttemptInteract(eChainedPuzzleInteraction.Activate);
        Assert.Contains($"SECDOOR_{Door(3).m_serialNumber} checkpoint scan done", Game.Run("scan"));
    }

    [Fact]
    public void RandomAlarmWithAnEmptyListGivesZero()
    {
        // An empty PossibleChainedPuzzleIDs list picks nothing. The synced value stays 0, nothing
        // is sent, and the zone 3 door is left with no puzzle.
        var output = Build(70, "RandomAlarms.json", """[{ "LevelID": 70, "internalEnabled": true, "ScanInfo": [{ "ChainedPuzzleToChange": 72, "PossibleChainedPuzzleIDs": [] }] }]""");

        Assert.Equal(0u, ExtraManager.SyncedUInt);
        Assert.DoesNotContain("Sync_RandomUInt", output);
        Assert.Null(Door(3).m_locks.ChainedPuzzleToSolve);
    }

    [Fact]
    public void TerminalPortalCommandAndScanOpenThePortalToItsTarget()
    {
        Assert.Contains("MAINTENANCE TERMINAL FOR PORTAL_", Build(71, "TerminalPortal.json", Portal));

        // Runs OPEN_PORTAL on the zone 3 terminal and waits; the command's event and the scan
        // start must both show.
        var output = Game.Run("terminal 0 0 3 0 OPEN_PORTAL", "wait 8");

        Assert.Contains("[Warden event] AllLightsOff", output);
        Assert.Contains("BIOMETRIC SCAN NEEDED", output);
        Assert.Contains("chained puzzle 79 started", output);
        Assert.Matches(@"\[Portal\] PORTAL_\d+ opens to Dimension_1 Zone_1", Game.Run("scan"));
        // A checkpoint reload sets the portal's terminal up again.
        Assert.Contains("MAINTENANCE TERMINAL FOR PORTAL_", Game.Run("checkpoint reload"));
    }
}
