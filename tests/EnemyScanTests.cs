/*
 * Tests hunt-enemy counting, custom enemy spawns, custom moving-scan paths, synced scan groups and
 * item-gated world interactions on levels 80 to 84. The scan tests share ScanConfigs, which writes
 * three configs at once: timed doors whose terminal command starts a chained puzzle, custom scan
 * paths for levels 82 and 84, and the Misc file with sync groups and a world interaction. Hunt
 * tests kill enemies by id and read the progress messages, network syncs and
 * EnemyActions.EnemyDeathCount. Checkpoint store and reload check that the kill count is saved and
 * restored.
 */
using System.Text.RegularExpressions;
using ChainedPuzzles;
using GameData;
using LevelGeneration;
using Player;
using UpdatedExtraSettings.Patches.ActionClasses;
using Xunit;

/// <summary>Hunt enemies, custom enemy spawns, custom moving scans, synced scans and world interactions.</summary>
public class EnemyScanTests
{
    /// <summary>
    /// Level 80 hunts enemy 81 and needs 3 kills. The event entry fires when the count reaches
    /// exactly 2.
    /// </summary>
    const string Hunt = """
        [{ "LevelID": 80, "internalEnabled": true, "EnemyID": 81, "NumberOfKillsNeeded": 3, "UseOnBossDeathEvents": true,
           "ShowCustomProgressionMessage": true, "ProgressionHeader": "Hunt", "ProgressionBody": "Kill the hunted",
           "EventsOnKill": [{ "KillRequirement": 2, "Events": [{ "Type": "AllLightsOn", "WardenIntel": { "UntranslatedText": "Two down" } }] }] }]
        """;

    // Levels 82-84 start their scan from the zone 0 terminal: a timed door's START_SCAN command activates the puzzle.
    static string Door(int level, int puzzle) => $$"""
        { "LevelID": {{level}}, "internalEnabled": true, "DoorsInfo": [{ "TerminalPlacement": { "ZoneIndex": 0 }, "DoorLocation": { "ZoneIndex": 1 },
          "TerminalCommand": { "TerminalCommand": "START_SCAN", "TerminalCommandSlot": 40, "ChainedPuzzleID": {{puzzle}} }, "TimeUntilUnlock": 1 }] }
        """;

    /// <summary>
    /// first is raw JSON placed ahead of the entry for puzzle 85, letting level 84 list an entry
    /// for 86 before it. In the 85 entry, PuzzleIndex 0 gets 2 points, 8 positions and speed 2. The
    /// child at ClusterIndex 1 of PuzzleIndex 1 gets 3 points and 12 positions with speed 0.
    /// </summary>
    static string Scans(int level, string first) => $$"""
        { "LevelID": {{level}}, "internalEnabled": true, "ScansInformation": [{{first}} { "ChainedPuzzleID": 85, "ScanPositions": [
          { "PuzzleIndex": 0, "ScanSpeed": 2, "AmountOfPositions": 8, "ScanPoints": [{ "x": 1, "y": 0, "z": 1 }, { "x": 4, "y": 0, "z": 1 }] },
          { "PuzzleIndex": 1, "ClusterIndex": 1, "ScanSpeed": 0, "AmountOfPositions": 12, "ScanPoints": [{ "x": 0, "y": 0, "z": 5 }, { "x": 0, "y": 0, "z": 9 }, { "x": 3, "y": 0, "z": 9 }] }] }] }
        """;

    /// <summary>
    /// Level 82 gates WE_Console_82 behind two of item 87 and one of item 88. Level 83 links the
    /// scans of puzzle 86 in two groups: indices 0 and 1, and indices 3 and 4.
    /// </summary>
    const string Misc = """
        [{ "LevelID": 82, "internalEnabled": true, "SyncScans": [], "WorldObjectInteractions": [{ "WorldObjectName": "WE_Console_82", "CheckForItems": true,
             "ItemsToCheckFor": [{ "ItemID": 87, "AmountNeeded": 2 }, { "ItemID": 88, "AmountNeeded": 1 }] }] },
         { "LevelID": 83, "internalEnabled": true, "WorldObjectInteractions": [], "SyncScans": [{ "ChainedPuzzleID": 86,
             "ConnectedScans": [[{ "TargetChainedPuzzleIndex": 86, "Index": 0 }, { "TargetChainedPuzzleIndex": 86, "Index": 1 }],
                [{ "TargetChainedPuzzleIndex": 86, "Index": 3 }, { "TargetChainedPuzzleIndex": 86, "Index": 4 }]] }] }]
        """;

    /// <summary>
    /// Levels 82 and 84 start puzzle 85 from their terminal, and 83 starts 86. Level 83 has no
    /// custom path entry, and 84's list opens with one for 86.
    /// </summary>
    static void ScanConfigs()
    {
        Game.Config("TimedDoors.json", $"[{Door(82, 85)}, {Door(83, 86)}, {Door(84, 85)}]");
        Game.Config("CustomTScans.json", $"[{Scans(82, "")}, {Scans(84, """{ "ChainedPuzzleID": 86 },""")}]");
        Game.Config("Misc.json", Misc);
    }

    [Fact]
    public void HuntKillsShowTheCountRunTheEventsAndCompleteTheObjective()
    {
        Game.Config("HuntEnemies.json", Hunt);
        Game.Level(80);

        // Kill 82 is not the hunted id and adds nothing; the four kills of 81 go one past the 3
        // needed.
        var output = Game.Run("kill 82", "kill 81", "kill 81", "kill 81", "kill 81");

        Assert.Contains("[Objective] progression: Hunt Kill the hunted", output);
        Assert.Contains("[Warden intel] ENEMY KILLED! 1/3", output);
        // The second kill sends the count 2 over the network.
        Assert.Contains("[Network] sent Sync_HunterCount: 2", output);
        Assert.Contains("[Warden event] AllLightsOn", output);
        Assert.Contains("[Warden intel] The hunted one fell", output);
        Assert.Contains("[Warden event] AllLightsOff in Reality MainLayer Zone_1", output);
        // Completion must come only after the third kill's 3/3 message.
        var completed = output.IndexOf("[Objective] MainLayer objective completed");
        Assert.True(completed > output.IndexOf("ENEMY KILLED! 3/3"), output);
        // The layer is done: the next kill counts again from 0, but shows no more messages.
        Assert.DoesNotContain("ENEMY KILLED", output[completed..]);
        Assert.Contains("[Network] sent Sync_HunterCount: 1", output[completed..]);
        Assert.Equal(1, EnemyActions.EnemyDeathCount);
    }

    [Fact]
    public void KillEventFiresAtItsExactCountOnlyAndCheckpointsRestoreTheCount()
    {
        Game.Config("HuntEnemies.json", Hunt);
        Game.Level(80);

        // The first kill, count 1, is stored in the checkpoint and shows no event.
        Assert.DoesNotContain("Two down", Game.Run("kill 81", "checkpoint store"));
        Assert.Contains("Two down", Game.Run("kill 81"));
        // Reloading brings the count back to 1, so the next kill reaches 2 again and fires the
        // event once more. The kill after that makes 3 and fires nothing.
        Game.Run("checkpoint reload");
        Assert.Equal(1, EnemyActions.EnemyDeathCount);
        Assert.Contains("Two down", Game.Run("kill 81"));
        Assert.DoesNotContain("Two down", Game.Run("kill 81"));
    }

    [Fact]
    public void EnemySpawnsPlaceGroupsSingleEnemiesAndWaveSpawnPointsOnEnter()
    {
        // Level 81 places a single enemy from group 83 at a fixed position, and a group 84 in a
        // random area among the possible ones. It also adds one wave spawn point in area 2 of zone
        // 1.
        Game.Config("EnemySpawns.json", """
            [{ "LevelID": 81, "internalEnabled": true, "GroupSpawns": {
               "GroupSpawns": [
                 { "TargetZone": { "ZoneIndex": 1, "AreaIndex": 1 }, "SingleEnemy": true, "EnemyGroupDataBlockID": 83, "EnemyMode": 1, "spawnPosition": { "x": 1, "y": 0, "z": 12 } },
                 { "TargetZone": { "ZoneIndex": 1 }, "EnemyGroupDataBlockID": 84, "RandomSpawn": true, "PossibleAreas": [2], "EnemyGroupType": 1 }],
               "EnemyWaveSpawnPoints": [{ "TargetZone": { "ZoneIndex": 1, "AreaIndex": 2 }, "spawnPosition": { "x": 5, "y": 0, "z": 20 } }] } }]
            """);

        var output = Game.Level(81);

        // EnemyMode 1 shows as Agressive, and area index 2 shows as AREA_C in both the group line
        // and the spawn point line.
        Assert.Matches(@"Enemy_83_\d+ spawned in ZONE_811 at \(1.00, 0.00, 12.00\) \(Agressive\)", output);
        Assert.Contains("[Enemy] group 84 spawns in ZONE_811_AREA_C", output);
        Assert.Equal(2, Regex.Matches(output, @"Enemy_82_\d+ spawned in ZONE_811").Count);
        Assert.Contains("[Level] ZONE_811_AREA_C has an enemy spawn point at (5.00, 0.00, 20.00)", output);
        // The spawn point must also be registered with the world event manager under the key
        // checked here.
        Assert.True(WorldEventManager.Current.m_uniqueWorldEventObjectMap.ContainsKey("SpawnPoint_ZONE_811_0_0"));
    }

    [Fact]
    public void CustomMovingScansTakeTheConfiguredPathsSingleAndCluster()
    {
        ScanConfigs();
        Game.Level(82);

        // START_SCAN on level 82's zone 0 terminal starts puzzle 85, whose two path entries each
        // meet their scan.
        var output = Game.Run("terminal 0 0 0 0 START_SCAN", "wait 1");

        // Scan 0 takes its 2 configured points with 8 positions and speed 2. The path is not shown
        // on either configured scan, only on the one left to the game.
        Assert.Contains("moving scan 0: 2 points (8 positions, speed 2), path shown: False", output);
        // The cluster's child at ClusterIndex 1 gets its path (speed 0 keeps the game's); child 0 keeps the game's own.
        Assert.Contains("moving scan 1: 3 points (12 positions, speed 1.5), path shown: False", output);
        Assert.Contains("moving scan 0: 0 points (24 positions, speed 1.5), path shown: True", output);
    }

    [Fact]
    public void ScanCursorAdvancesOnAMismatch()
    {
        ScanConfigs();
        Game.Level(84);

        // The door's puzzle 85 is set up first, against the entry for 86: it keeps the game's path and the cursor moves on.
        Builder.CurrentFloor.TryGetZoneByLocalIndex(eDimensionIndex.Reality, LG_LayerType.MainLayer, eLocalZoneIndex.Zone_1, out var zone);
        // Reads the first core of the zone 1 door's puzzle, which is set up before the terminal's
        // puzzle.
        var doorScan = (CP_Bioscan_Core)((LG_SecurityDoor)zone.m_sourceGate.SpawnedDoor).m_locks.ChainedPuzzleToSolve.m_chainedPuzzleCores[0];
        Assert.Equal(3, doorScan.m_movingComp.ScanPositions.Count);
        Assert.True(doorScan.m_revealWithHoloPath);
        // The terminal's puzzle 85 comes next and matches the entry for 85.
        Assert.Contains("moving scan 0: 2 points (8 positions, speed 2), path shown: False", Game.Run("terminal 0 0 0 0 START_SCAN", "wait 1"));
    }

    [Fact]
    public void SyncedScansPushAScanningStateToTheirOwnGroupWithOnePlayer()
    {
        ScanConfigs();
        Game.Level(83);

        // Starts puzzle 86 on level 83 and completes its scans with the one player in the level.
        var output = Game.Run("terminal 0 0 0 0 START_SCAN", "wait 1", "scan");

        // Groups [0, 1] and [3, 4]: a scan pushes its state to its partner before its own shows; scan 2 is in no group.
        Assert.Contains("Core_1 of chained puzzle 86: Scanning\n[Scan] CP_Bioscan_Core_0 of chained puzzle 86: Scanning", output);
        Assert.Contains("Core_2 of chained puzzle 86: Scanning\n[Scan] CP_Bioscan_Core_2 of chained puzzle 86: Finished", output);
        Assert.Contains("Core_4 of chained puzzle 86: Scanning\n[Scan] CP_Bioscan_Core_3 of chained puzzle 86: Scanning", output);
        // The pushes for the [3, 4] group come only after scan 2 has finished.
        Assert.True(output.IndexOf("Core_4 of chained puzzle 86: Scanning") > output.IndexOf("Core_2 of chained puzzle 86: Finished"), output);
        Assert.Contains("chained puzzle 86 solved", output);
    }

    [Fact]
    public void SyncedScanGroupHoldsAScanningStateUntilAllAreFinished()
    {
        ScanConfigs();
        Game.Level(83);
        Game.Run("terminal 0 0 0 0 START_SCAN", "wait 1");
        // A second player is added to the level for this one scan. The finally removes and
        // destroys it even if the scan throws, so later tests see one player again.
        var other = new UnityEngine.GameObject("PlayerAgent_2").AddComponent<PlayerAgent>();
        PlayerManager.PlayerAgentsInLevel.Add(other);

        string output;
        try { output = Game.Run("scan"); }
        finally
        {
            PlayerManager.PlayerAgentsInLevel.Remove(other);
            UnityEngine.Object.Destroy(other.gameObject);
        }

        // With two players, neither scan of the first group shows a Scanning state, yet Core_1
        // still reaches Finished.
        Assert.DoesNotContain("CP_Bioscan_Core_0 of chained puzzle 86: Scanning", output);
        Assert.DoesNotContain("CP_Bioscan_Core_1 of chained puzzle 86: Scanning", output);
        Assert.Contains("CP_Bioscan_Core_1 of chained puzzle 86: Finished", output);
        // With the group finished, the puzzle's next scanning state goes through.
        Assert.Contains("CP_Bioscan_Core_2 of chained puzzle 86: Scanning", output);
    }

    [Fact]
    public void WorldInteractionUnlocksWithTheItemsAndTakesThem()
    {
        Game.Config("Misc.json", Misc);
        Game.Level(82);

        // Using the console with none of the items, then picking up only the two of item 87,
        // leaves it unusable while item 88 is missing.
        var output = Game.Run("interact WE_Console_82", "pickup 87 2");
        Assert.Contains("[Interaction] WE_Console_82 cannot be used", output);
        Assert.DoesNotContain("WE_Console_82 usable", output);

        // Item 88 completes the set. The console becomes usable, and using it takes all three
        // items, 2 of 87 and 1 of 88, leaving none of either.
        output = Game.Run("pickup 88 1", "interact WE_Console_82");
        Assert.Contains("[Interaction] WE_Console_82 usable", output);
        Assert.Contains("[Interaction] WE_Console_82 used", output);
        Assert.Equal(3, Regex.Matches(output, "taken from the backpack").Count);
        Assert.Equal(0, PlayerBackpackManager.LocalBackpack.CountPocketItem(87) + PlayerBackpackManager.LocalBackpack.CountPocketItem(88));
    }
}
