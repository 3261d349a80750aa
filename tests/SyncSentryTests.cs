/*
 * Uses level 90, with a hunt objective and a timed door, to check checkpoint and network packet
 * handling and the consumable sentry. Locally triggered checkpoints run the listeners and send
 * packets. Received packets run the same listeners without sending. Sentry relies on exactly one
 * sentry in the scene, so tests that spawn one remove it before they end.
 */
using Player;
using UpdatedExtraSettings.Managers;
using UpdatedExtraSettings.Patches.ActionClasses;
using UpdatedExtraSettings.PluginInfo;
using Xunit;

public class SyncSentryTests
{
    /// <summary>
    /// Three kills are needed, with no objective completion and no events, so kill counts show only
    /// in the intel text.
    /// </summary>
    const string Hunt = """[{ "LevelID": 90, "internalEnabled": true, "EnemyID": 90, "NumberOfKillsNeeded": 3, "CompleteObjective": false, "EventsOnKill": [] }]""";
    /// <summary>
    /// TerminalPlacement is left empty. The door needs chained puzzle 90 and unlocks six seconds
    /// after the command.
    /// </summary>
    const string Door = """
        [{ "LevelID": 90, "internalEnabled": true, "DoorsInfo": [{ "TerminalPlacement": {}, "DoorLocation": { "ZoneIndex": 1 },
           "TerminalCommand": { "TerminalCommand": "FIX_DOOR", "TerminalCommandSlot": 40, "ChainedPuzzleID": 90 }, "TimeUntilUnlock": 6 }] }]
        """;

    /// <summary>
    /// Writes both configs before the build so that level 90 gets the hunt and the door.
    /// </summary>
    static void InLevel()
    {
        Game.Config("HuntEnemies.json", Hunt);
        Game.Config("TimedDoors.json", Door);
        Game.Level(90);
    }

    static SentryGunInstance Sentry() => UnityEngine.Object.FindObjectsOfType<SentryGunInstance>().Single();

    [Fact]
    public void CheckpointRunsTheListenersAndSendsToTheOthers()
    {
        InLevel();
        // The count is 1 when stored and is changed to 3 before the reload; getting 1 back shows
        // the reload restored the stored value.
        EnemyActions.EnemyDeathCount = 1;
        var stored = Game.Run("checkpoint store");
        EnemyActions.EnemyDeathCount = 3;
        var reloaded = Game.Run("checkpoint reload");

        Assert.Contains("[Network] sent Sync_Checkpoint_Saved", stored);
        Assert.Contains("[Network] sent Sync_Checkpoint_Reload", reloaded);
        Assert.Equal(1, EnemyActions.EnemyDeathCount);
        // The timed door (an ICheckpointEvent) writes its terminal header again after a reload.
        Assert.Contains("MAINTENANCE CONTROL TERMINAL FOR SECDOOR_", reloaded);
    }

    [Fact]
    public void ReceivedCheckpointPacketsRunTheListenersAndSendNothing()
    {
        InLevel();
        // Same round trip as above, driven only by received packets: the store holds 2 and the
        // reload restores 2 instead of 5.
        EnemyActions.EnemyDeathCount = 2;
        var output = Game.Run("receive Sync_Checkpoint_Saved {}");
        EnemyActions.EnemyDeathCount = 5;
        output += Game.Run("receive Sync_Checkpoint_Reload {}");

        Assert.Equal(2, EnemyActions.EnemyDeathCount);
        Assert.Contains("RESET MANAGER: Oncheckpointreload", output);
        Assert.DoesNotContain("[Network] sent", output);
    }

    [Fact]
    public void ReceivedPacketsApply()
    {
        InLevel();
        var flag = new NetworkVariable<bool>(false);

        // HunterCount 2 prints 2/3 against NumberOfKillsNeeded. The last packet sets a
        // NetworkVariable by its syncID.
        var output = Game.Run("receive Sync_RandomNumber 7", "receive Sync_RandomUInt 93", "receive Sync_HunterCount 2",
            $$"""receive NetworkVariable_Sync_Bool {"ID":{{flag.syncID}},"Value":true}""");

        Assert.Equal(7, ExtraManager.SyncedNumber);
        Assert.Equal(93u, ExtraManager.SyncedUInt);
        Assert.Contains("[Warden intel] ENEMY KILLED! 2/3", output);
        Assert.True(flag.Value);
        Assert.DoesNotContain("[Network] sent", output);
    }

    [Fact]
    public void ThrownConsumableSentrySpawnsWhereItLandsAndDespawnsWhenEmpty()
    {
        InLevel();
        // Sentry 90 lands at (5, 0, 3) as a consumable with 4/10 ammo. The thrown item despawns,
        // and the sentry belongs to the local player with no backpack.
        var output = Game.Run("throw 90 5 0 3");

        Assert.Contains("[Item] Throwable Sentry spawned at (5.00, 0.00, 3.00) with 4/10 ammo", output);
        Assert.Contains("[Item] Consumable_Sentry despawned", output);
        Assert.Contains("SentryGun: OnSpawn Prefix", output);
        Assert.Contains("Throwable Sentry not usable", output);
        var sentry = Sentry();
        Assert.Same(PlayerManager.GetLocalPlayerAgent(), sentry.Owner);
        Assert.Null(sentry.m_belongsToBackpack);

        output = Game.Run("wait 4");

        // Four seconds later its ammo is at 1 and it despawns and hides its marker.
        Assert.Equal(1f, sentry.Ammo);
        Assert.Contains("[Item] Throwable Sentry despawned", output);
        Assert.Contains("Throwable Sentry marker hidden", output);
        // One that lands in the next zone belongs to that zone's course node, not the host's.
        Assert.Contains("spawned at (91.00, 0.00, 0.00) with 4/10 ammo, in ZONE_91_AREA_A", Game.Run("throw 90 91 0 0"));
        // Removes the second sentry so that Sentry's Single finds just one in later tests.
        Sentry().Replicator.Despawn();
    }

    [Fact]
    public void SentryWithoutExtensionDataIsNotConsumable()
    {
        InLevel();
        var output = Game.Run("throw 91 1 0 1");

        // Sentry 91 keeps full ammo and belongs to the backpack, since it has no consumable data.
        Assert.Contains("[Item] Mechatronic SGB3 spawned at (1.00, 0.00, 1.00) with 500/500 ammo", output);
        Assert.DoesNotContain("OnSpawn Prefix", output);
        var sentry = Sentry();
        Assert.False(sentry.IsConsumableSentry());
        Assert.Same(PlayerBackpackManager.LocalBackpack, sentry.m_belongsToBackpack);
        // Destroyed so the next test's lookup finds a single sentry.
        UnityEngine.Object.Destroy(sentry.gameObject);
    }

    [Fact]
    public void DebugKeyPrintsThePlayerOncePerCooldownAndAStoppedScanItsSpeeds()
    {
        InLevel();
        // Alpha9 is pressed twice in a row, but only one position print is expected because of the
        // cooldown. The door's scan then prints its speeds.
        var output = Game.Run("wait 3", "key Alpha9", "key Alpha9", "terminal 0 0 0 0 FIX_DOOR", "wait 3", "scan");

        Assert.Single(output.Split('\n'), l => l.Contains("CURRENT PLAYER POSITION"));
        Assert.Contains("POSITION: (90.00, 0.00, 0.00)", output);
        Assert.Contains("LOOK DIRECTION: (0.00, 0.00, 1.00)", output);
        Assert.Contains("Scan Speeds: [1] | [0.75] | [0.5] | [0.25]", output);
    }
}
