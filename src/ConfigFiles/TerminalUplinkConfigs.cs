/*
 * Lays out per-level terminal uplinks, each pairing a terminal placement with UplinkInfo and
 * completion events. There are no constructors, so the list starts empty and each entry's members
 * start null.
 */
using System.Collections.Generic;
using static UpdatedExtraSettings.ConfigFiles.Extras;

namespace UpdatedExtraSettings.ConfigFiles;
internal class TerminalUplinkConfigs
{
    public uint LevelID { get; set; }
    public string internalName { get; set; }
    public bool internalEnabled { get; set; }
    public List<TerminalUplinkSecondConfig> TerminalUplinkLocations = new();
}
public class TerminalUplinkSecondConfig
{
    public Placements TerminalPlacement { get; set; }
    public UplinkInfo UplinkInfo { get; set; }
    public List<GameData.WardenObjectiveEventData> OnUplinkComplete { get; set; }
}
