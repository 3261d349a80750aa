using UnityEngine;

namespace UpdatedExtraSettings.ConfigFiles.WardenEventInfo;

/// <summary>
/// Edits one named nav marker, either by moving and restyling it or by toggling whether it shows.
/// </summary>
public class NavMarkerInfo
{
    /// <summary>
    /// Do you want to change an existing nav marker's name and position, or do you want to just toggle it's visibility
    /// </summary>
    public bool ChangeExistingMarkerPosition { get; set; }
    /// <summary>
    /// The name of the current nav marker in the game. 
    /// For example, the custom generator from ONLY_UE has a nav marker called "Custom Generator Location"
    /// </summary>
    public string NavMarkerName { get; set; }
    /// <summary>
    /// Do you want to have this marker visible after the Warden intel, or is it just going to be active for a given amount of time after warden intel. 
    /// </summary>
    public bool EnabledNavMarker { get; set; }
    /// <summary>
    /// Do you want to make the nav marker have a different style and color or not
    /// </summary>
    public bool ChangeStyle { get; set; }
    /// <summary>
    /// Used only when ChangeStyle is set; the defaults are green and Simple.
    /// </summary>
    public Color NavMarkerColor { get; set; } = Color.green;
    public eNavMarkerStyle NavMarkerStyle { get; set; } = eNavMarkerStyle.Simple;
}
