/*
 * Checks what the one plug-in load and game boot left behind: ten default config files in the
 * fresh temp folder that Game creates, the load log, and the types, enum values and network
 * handler registered with the injection and network APIs.
 */
using GTFO.API;
using Il2CppInterop.Runtime.Injection;
using UpdatedExtraSettings.PluginInfo;
using Xunit;

public class LoadTests
{
    [Fact]
    public void LoadWritesTheTenDefaultConfigsAndGameStartWiresThePlugin()
    {
        Game.Start();

        var files = Directory.GetFiles(Game.Settings).Select(Path.GetFileName).OrderBy(f => f);
        Assert.Equal(new[] { "CustomTScans.json", "EnemySpawns.json", "HackSecurityDoor.json", "HuntEnemies.json", "Misc.json", "PowerZones.json", "RandomAlarms.json", "ReactorEvents.json", "TerminalPortal.json", "TimedDoors.json" }, files);
        // Each file is reported as created, because Game points the plug-in at a new GUID-named
        // folder that starts empty.
        Assert.Equal(10, Game.LoadOutput.Split('\n').Count(l => l.Contains("did not exist, creating it now")));
        Assert.Contains("ExtraSettings has loaded!", Game.LoadOutput);
        Assert.Contains("StartGame_Awake", Game.LoadOutput);
        // The plug-in adds seventeen values to the game's warden event type enum.
        Assert.Equal(17, EnumInjector.InjectedValues[typeof(GameData.eWardenObjectiveEventType)].Count);
        Assert.Contains(typeof(UpdatedExtraSettings.GameScripts.ReactorEventScript), ClassInjector.RegisteredTypes);
        Assert.Contains("Sync_Checkpoint_Reload", NetworkAPI.Handlers.Keys);
    }
}
