using System.Collections.Generic;
using static UpdatedExtraSettings.ConfigFiles.WorldInteractionTriggerConfig;

namespace UpdatedExtraSettings.ConfigFiles;

/// <summary>
/// Level-wide extra settings for synced scans and interactions with world objects.
/// </summary>
public class MiscConfig
{
    public uint LevelID { get; set; }
    /// <summary>
    /// Left unset, so it is false by default, and LevelID is 0.
    /// </summary>
    public bool internalEnabled { get; set; }
    public string internalName { get; set; }
    public List<SyncScansConfig> SyncScans = new();
    public List<WorldInteractionTriggerConfig> WorldObjectInteractions = new();
    public MiscConfig()
    {
        internalName = "";
        // Each list starts with one default entry.
        SyncScans.Add(new());
        WorldObjectInteractions.Add(new());
    }
}

public class WorldInteractionTriggerConfig
{
    /// <summary>
    /// The name of the world object we want to thingy
    /// </summary>
    public string WorldObjectName { get; set; }
    public bool CheckForItems { get; set; }
    /// <summary>
    /// Starts with one ItemInfo whose ID and amount are zero.
    /// </summary>
    public List<ItemInfo> ItemsToCheckFor = new();
    public class ItemInfo
    {
        public uint ItemID { get; set; }
        public int AmountNeeded { get; set; }
    }
    public WorldInteractionTriggerConfig()
    {
        WorldObjectName = "";
        ItemsToCheckFor.Add(new());
    }
}

/// <summary>
/// Groups scans that are tied to one security scan; each inner list is one group of BioscanInfo.
/// </summary>
public class SyncScansConfig
{
    /// <summary>
    /// This one is the security scan to syncronize on
    /// </summary>
    public uint ChainedPuzzleID { get; set; }
    public int TargetChainedPuzzleInstanceIndex { get; set; }
    public List<List<BioscanInfo>> ConnectedScans = new();
    public SyncScansConfig()
    {
        // Starts with one group holding one zeroed BioscanInfo.
        ConnectedScans.Add(new() { new() });
    }
}

public class BioscanInfo
{
    public uint TargetChainedPuzzleIndex { get; set; }
    public int TargetChainedPuzzleInstanceIndex { get; set; }
    // Index in the chainedpuzzle list
    public int Index { get; set; }
    // This one is the bioscan scan we're targeting from the given security scan
    public int ClusterIndex { get; set; }
}
