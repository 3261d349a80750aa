/*
 * Describes per-level door hack settings. HackDoorConfigs ties a LevelID to a list of
 * HackDoorSecond entries. Each entry names a chained puzzle and survival wave IDs and has two
 * on/off switches.
 */
using GameData;
using System.Collections.Generic;
using static UpdatedExtraSettings.ConfigFiles.Extras;

namespace UpdatedExtraSettings.ConfigFiles;

public class HackDoorConfigs
{
    public uint LevelID { get; set; }
    public string internalName { get; set; }
    public bool internalEnabled { get; set; }
    public List<HackDoorSecond> DoorLockInfo = new();
    public HackDoorConfigs()
    {                
        internalName = "Test";
        LevelID = 0;
        internalEnabled = false;
        // Replaces the field initializer's empty list with one that holds a single default entry.
        DoorLockInfo = new() { new() };
    }
}

public class HackDoorSecond
{
    public uint ChainedPuzzleID { get; set; }
    public uint SurvivalWavePopulationSetting { get; set; }
    public uint SurvivalWaveSettingsID { get; set; }
    public bool SpawnEnemyWaveOnHackMiss { get; set; }
    public bool BypassSecurityScan { get; set; }
    /// <summary>
    /// Sets every ID to 0 and the wave switch to false. BypassSecurityScan is not set and so starts
    /// false.
    /// </summary>
    public HackDoorSecond()
    {
        ChainedPuzzleID = 0;
        SurvivalWavePopulationSetting = 0;
        SurvivalWaveSettingsID = 0;
        SpawnEnemyWaveOnHackMiss = false;
    }
}
