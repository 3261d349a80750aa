namespace UpdatedExtraSettings.ConfigFiles.WardenEventInfo;

/// <summary>
/// Picks which player to warp, and where to.
/// </summary>
public class WarpSinglePlayerInfo
{
    /// <summary>
    /// This one will warp a random player on the team and warp them to whatever warp point you target
    /// </summary>
    public bool RandomPlayer { get; set; }
    public bool RandomWarpPoint { get; set; }
    /// <summary>
    /// Both flags default to false.
    /// </summary>
    public bool IncludeBots { get; set; }
    /// <summary>
    /// This will warp whatever player is the target index to whatever warp point you have in the warp info
    /// </summary>
    public int PlayerIndex { get; set; }
}
