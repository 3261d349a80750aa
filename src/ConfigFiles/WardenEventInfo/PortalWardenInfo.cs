/*
 * Names the dimension and local zone that a portal event targets.
 */
using GameData;
using LevelGeneration;

namespace UpdatedExtraSettings.ConfigFiles.WardenEventInfo;

public class PortalWardenInfo
{
    public eDimensionIndex TargetDimensionIndex { get; set; }
    public eLocalZoneIndex TargetZoneIndex { get; set; }
}
