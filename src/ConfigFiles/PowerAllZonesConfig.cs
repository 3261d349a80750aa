using LevelGeneration;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using static UpdatedExtraSettings.ConfigFiles.Extras;

namespace UpdatedExtraSettings.ConfigFiles;

/// <summary>
/// Zone-power objective settings for one level.
/// </summary>
public class PowerAllZonesConfig
{
    /// <summary>
    /// Not read from JSON, so it is only ever set in code; it starts at 0.
    /// </summary>
    [JsonIgnore]
    public int AmountNeeded { get; set; }
    public List<PowerZoneConfig> ZoneInfo = new();
    public string ObjectiveHeader { get; set; }
    public string SubObjectiveText { get; set; }
    public bool DisplayObjectiveSlowly { get; set; }
    public float TimeToDisplay { get; set; }
    public ElevatorPowerInfo OnDrop { get; set; }
    public LG_LayerType LayerToComplete { get; set; }
    public uint LevelID { get; set; }
    public bool internalEnabled { get; set; }
    public string internalName { get; set; }
    public PowerAllZonesConfig()
    {
        AmountNeeded = 0;
        ZoneInfo.Add(new());
        OnDrop = new();
        LevelID = 0;
        internalEnabled = false;
        internalName = "Test";
        ObjectiveHeader = "";
        SubObjectiveText = "";
        DisplayObjectiveSlowly = false;
        // Defaults to 30.
        TimeToDisplay = 30;
    }
}

/// <summary>
/// One zone to power, along with what gets placed and triggered there.
/// </summary>
public class PowerZoneConfig
{
    public bool SlowLights { get; set; }
    public float TimeBetweenLights { get; set; }
    public bool DisableConnectedSecurityDoors { get; set; }
    /// <summary>
    /// This list is not created in the constructor, so it stays null unless the JSON sets it.
    /// </summary>
    public List<Placements> DoorsToTarget { get; set; }
    public Placements TargetZone { get; set; }
    public List<GameData.WardenObjectiveEventData> EventsOnZonePowered = new();
    public List<PowerAllZonesTerminalConfig> TerminalPlacements = new();
    public List<PowerAllZonesGeneratorConfig> GeneratorPlacements = new();
    public PowerZoneConfig()
    {
        SlowLights = false;
        TimeBetweenLights = 0;
        DisableConnectedSecurityDoors = false;
        TargetZone = new();
        // Starts with one terminal and one generator entry, both with default placements.
        TerminalPlacements.Add(new());
        GeneratorPlacements.Add(new());
    }
}

/// <summary>
/// What happens to power at the drop point.
/// </summary>
public class ElevatorPowerInfo
{
    /// <summary>
    /// The amount of time given to the player before their lights go out
    /// </summary>
    public float TimeTillShutdown { get; set; }
    /// <summary>
    /// Determines which terminals to exclude from the terminal excluded commands list
    /// i.e. if you want to disable this specific command at the elevator but not
    /// the other terminal accesses in the main zone
    /// </summary>
    public List<Placements> ExcludedTerminals = new();
    /// <summary>
    /// Determines if we block the lights from going out at all in this specific zone
    /// i.e. if there were 3 active zones and 1 was blocked, 2 would go out
    /// </summary>
    public List<Placements> ExcludedLights = new();
    public ElevatorPowerInfo()
    {
        TimeTillShutdown = 5;
        // Starts with one default terminal entry, while ExcludedLights starts empty.
        ExcludedTerminals.Add(new());
    }
}
