namespace UpdatedExtraSettings.ConfigFiles.WardenEventInfo;

/// <summary>
/// Warden event option for zone power.
/// </summary>
public class PowerZoneWardenInfo
{
    /// <summary>
    /// This is for the Powered All Zones Mechanic
    /// </summary>
    public bool CountAsObjective { get; set; }
}
