/*
 * Lays out per-level timed doors. Each TimedDoorsSecondConfig places a terminal and a door and
 * gives the terminal command, the unlock time and the enemy waves. It also holds the texts shown
 * on the door, in the UI and on unlock. The constructors fill every nested object and seed each
 * list with one default entry.
 */
using System.Collections.Generic;
using static UpdatedExtraSettings.ConfigFiles.Extras;

namespace UpdatedExtraSettings.ConfigFiles;

public class TimedDoorsConfig
{
    public uint LevelID { get; set; }
    public string internalName { get; set; }
    public bool internalEnabled { get; set; }
    public List<TimedDoorsSecondConfig> DoorsInfo = new();
    public TimedDoorsConfig()
    {
        DoorsInfo = new() { new() };
        LevelID = 0;
        internalName = "Test";
        internalEnabled = false;
    }
}

public class TimedDoorsSecondConfig
{
    public Placements TerminalPlacement { get; set; }
    public TerminalCommandInfo TerminalCommand { get; set; }
    public Placements DoorLocation { get; set; }
    public string OnDoorUnlockMessage { get; set; }
    public List<EnemyWaveInfo> EnemyWaves = new();
    public string DoorText { get; set; }
    public string UIMessage { get; set; }
    public float TimeUntilUnlock { get; set; }
    public bool OpenDoor { get; set; }
    public TimedDoorsSecondConfig()
    {
        EnemyWaves = new() { new() };
        TerminalPlacement = new();
        TerminalCommand = new();
        DoorLocation = new();
        TimeUntilUnlock = 0;
        OpenDoor = false;
        OnDoorUnlockMessage = "Door to [ZONE_0] has been unlocked";
        // The {0} in DoorText is a composite-format placeholder, and the markup tags around it are
        // part of the stored text.
        DoorText = "<color=red>//ERROR: DOOR BROKEN! USE {0} TO FIX</color>";
        UIMessage = "TIME UNTIL REPAIR:";
    }
}
