/*
 * Lays out per-level portal terminal commands. Each secondary entry places a portal and a
 * terminal, names the dimension and local zone to target, and carries the command details plus a
 * flat list of events for OnCommandInput. The constructors make the nested objects non-null and
 * seed PortalInfo with one default entry.
 */
using LevelGeneration;
using System.Collections.Generic;
using static UpdatedExtraSettings.ConfigFiles.Extras;

namespace UpdatedExtraSettings.ConfigFiles;

public class PortalTerminalCommandConfig
{
    public uint LevelID { get; set; }
    public string internalName { get; set; }
    public bool internalEnabled { get; set; }
    public List<PortalTerminalCommandSecondaryConfig> PortalInfo = new();
    public PortalTerminalCommandConfig()
    {
        LevelID = 0;
        internalName = "Test";
        internalEnabled = false;
        PortalInfo = new() { new() };
    }
}

public class PortalTerminalCommandSecondaryConfig
{
    public Placements PortalPlacement { get; set; }
    public Placements TerminalPlacement { get; set; }
    public eDimensionIndex TargetedDimension { get; set; }
    public GameData.eLocalZoneIndex TargetedLocalZone { get; set; }
    public TerminalCommandInfo TerminalCommandInfo { get; set; }
    public bool AddCommandToTerminal { get; set; }
    public List<GameData.WardenObjectiveEventData> OnCommandInput = new();
    public PortalTerminalCommandSecondaryConfig()
    {
        PortalPlacement = new();
        TerminalPlacement = new();
        TerminalCommandInfo = new();
        // Defaults target Dimension_1 and Zone_0 and add the command to the terminal, while
        // OnCommandInput starts empty.
        TargetedDimension = eDimensionIndex.Dimension_1;
        TargetedLocalZone = GameData.eLocalZoneIndex.Zone_0;
        AddCommandToTerminal = true;
    }
}
