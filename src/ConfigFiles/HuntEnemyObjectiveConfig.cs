using LevelGeneration;
using System.Collections.Generic;
using static UpdatedExtraSettings.ConfigFiles.Extras;

namespace UpdatedExtraSettings.ConfigFiles;

/// <summary>
/// Kill-count goal for one enemy ID in one level.
/// </summary>
public class HuntEnemyObjectiveConfig
{
    public uint EnemyID { get; set; }
    public bool ShowCustomProgressionMessage { get; set; }
    public Localization.LocalizedText ProgressionHeader { get; set; }
    public Localization.LocalizedText ProgressionBody { get; set; }
    public bool ShowWardenIntel { get; set; }
    public string MessageOnKill { get; set; }
    /// <summary>
    /// The events on kill that will only be triggered on the native boss's death
    /// </summary>
    public bool UseOnBossDeathEvents { get; set; }
    /// <summary>
    /// The amount of kills we'll need to complete the custom events
    /// </summary>
    public int NumberOfKillsNeeded { get; set; }
    /// <summary>
    /// If the progression bar reaches 100% should we end the progression
    /// </summary>
    public bool CompleteObjective { get; set; }
    /// <summary>
    /// The layer that will have the progression bar sent to
    /// </summary>
    public LG_LayerType TargetedObjectiveLayer { get; set; }
    public uint LevelID { get; set; }
    public string internalName { get; set; }
    public bool internalEnabled { get; set; }
    public List<KillEvent> EventsOnKill = new();
    public HuntEnemyObjectiveConfig()
    {
        EnemyID = 0;
        ShowWardenIntel = true;
        // {0} and {1} are format slots; with 2 of 5 kills done it reads "ENEMY KILLED! 2/5".
        MessageOnKill = "ENEMY KILLED! {0}/{1}";
        ShowCustomProgressionMessage = false;
        UseOnBossDeathEvents = false;
        // At zero, no kill count has been set.
        NumberOfKillsNeeded = 0;
        CompleteObjective = true;
        TargetedObjectiveLayer = LG_LayerType.MainLayer;
        // Starts with one KillEvent whose requirement is zero.
        EventsOnKill.Add(new());
        LevelID = 0;
        internalName = "Test";
        internalEnabled = false;
    }
}
