/*
 * Checks three things: a config write followed by reinit reloads every config; a level build
 * resets per-level state before the level setups run; and a new build drops the listeners that an
 * earlier level registered. All tests run on the single shared game from Game, one at a time.
 */
using UpdatedExtraSettings.Patches.ActionClasses;
using UpdatedExtraSettings.PluginInfo;
using Xunit;

public class LevelTests
{
    /// <summary>
    /// A timed door on level 2, with its terminal in zone 0 and the door in zone 1. The only "true"
    /// in the text is internalEnabled, so Replace("true", "false") gives the same entry disabled.
    /// </summary>
    const string TimedDoorOnLevel2 = """
        [{ "LevelID": 2, "internalEnabled": true, "DoorsInfo": [{
            "TerminalPlacement": { "ZoneIndex": 0 }, "DoorLocation": { "ZoneIndex": 1 },
            "TerminalCommand": { "TerminalCommand": "FIX_DOOR", "TerminalCommandSlot": 40 }, "TimeUntilUnlock": 10 }] }]
        """;

    [Fact]
    public void ReinitReadsEveryConfigAgain()
    {
        Game.Config("TimedDoors.json", TimedDoorOnLevel2);
        Assert.True(TimedDoorsConfigSetup.EnabledConfigs.ContainsKey(2));

        var output = Game.Config("TimedDoors.json", TimedDoorOnLevel2.Replace("true", "false"));

        Assert.False(TimedDoorsConfigSetup.EnabledConfigs.ContainsKey(2));
        // Config returns the reinit output, which holds one "loaded" line per config file: ten in
        // all, matching the ten files LoadTests expects.
        Assert.Equal(10, output.Split('\n').Count(l => l.Contains("has loaded successfully")));
    }

    [Fact]
    public void BuildClearsLevelStateThenRunsTheSetupsWhenDone()
    {
        Game.Config("TimedDoors.json", TimedDoorOnLevel2);
        // A nonzero count is set before the build so that the zero afterwards shows the build
        // reset it.
        EnemyActions.EnemyDeathCount = 5;

        var output = Game.Level(2);

        Assert.Equal(0, EnemyActions.EnemyDeathCount);
        var cleared = output.IndexOf("Clearing dictionaries for ResetManager");
        var setUp = output.IndexOf("MAINTENANCE CONTROL TERMINAL FOR SECDOOR_");
        Assert.True(cleared >= 0 && setUp > cleared, output);
        // The door's terminal setup has to come after the dictionaries are cleared and before the
        // level reports it is ready to start.
        Assert.True(setUp < output.IndexOf("[Game] state ReadyToStartLevel"), output);
        // Empties TimedDoors.json again so that later builds in other tests get no door.
        Game.Config("TimedDoors.json", "[]");
    }

    [Fact]
    public void ANewBuildDropsTheLastLevelsCheckpointListeners()
    {
        // Level 70 gets a hackable lock, and its message shows that a checkpoint listener is
        // active for that level.
        Game.Config("HackSecurityDoor.json", """[{ "LevelID": 70, "internalEnabled": true, "DoorLockInfo": [{ "ChainedPuzzleID": 70 }] }]""");
        Assert.Contains("Locks can be hacked", Game.Level(70));
        Game.Config("HackSecurityDoor.json", "[]");
        Game.Level(2);

        // Level 2 has been built with HackSecurityDoor.json emptied, so a reload that still runs
        // the reset manager but no longer prints the lock message shows the level 70 listener is
        // gone.
        var output = Game.Run("checkpoint reload");

        Assert.DoesNotContain("Locks can be hacked", output);
        Assert.Contains("RESET MANAGER: Oncheckpointreload", output);
    }
}
