/*
 * Lays out per-level random scan swaps. Each RandomAlarmSecondConfig names the chained puzzle to
 * change and lists WeightedItem candidates. Its RandomCheckpointInfo holds its own candidate list,
 * a ChangeCheckpointScan switch and a door placement. Each candidate list starts with one default
 * WeightedItem.
 */
using System.Collections.Generic;
using static UpdatedExtraSettings.ConfigFiles.Extras;

namespace UpdatedExtraSettings.ConfigFiles;

public class RandomAlarmConfig
{
    public uint LevelID { get; set; }
    public string internalName { get; set; }
    public bool internalEnabled { get; set; }
    public List<RandomAlarmSecondConfig> ScanInfo = new();
    public RandomAlarmConfig()
    {                
        LevelID = 0;
        internalName = "Test";
        internalEnabled = false;
        ScanInfo = new() { new() };
    }
}

public class RandomAlarmSecondConfig
{
    public uint ChainedPuzzleToChange { get; set; }
    public List<WeightedItem> PossibleChainedPuzzleIDs = new();
    /// <summary>
    /// Created by its field initializer, so it is never null on a new instance.
    /// </summary>
    public RandomCheckpointInfo CheckpointScanInfo = new();
    public RandomAlarmSecondConfig()
    {
        PossibleChainedPuzzleIDs = new() { new() };
    }
}

public class RandomCheckpointInfo
{
    public bool ChangeCheckpointScan { get; set; }
    public List<WeightedItem> CheckpointChainedpuzzleIDs = new();
    public Placements DoorLocation { get; set; }
    public RandomCheckpointInfo()
    {
        CheckpointChainedpuzzleIDs = new() { new() };
        DoorLocation = new();
    }
}
