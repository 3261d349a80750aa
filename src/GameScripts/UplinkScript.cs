/*
 * Turns a terminal into an uplink objective. Setup builds the uplink puzzle through
 * LevelGenActions, subscribes to its solved event, and prints the uplink IP on the terminal. When
 * the puzzle is solved, the result goes to the owning ReactorEventScript with this wave entry's
 * index, or, with no owner, the first event list fires directly. OnCheckpoint reprints the IP and
 * sets a flag, and Update prints it once more the next time the game is InLevel.
 */
using LevelGeneration;
using static UpdatedExtraSettings.ConfigFiles.Extras;
using UpdatedExtraSettings.Managers;
using UpdatedExtraSettings.Patches.ActionClasses;
using UpdatedExtraSettings.PluginInfo;

namespace UpdatedExtraSettings.GameScripts;

public class UplinkScript : MonoBehaviour
{
    public UplinkInfo UplinkInfo;
    private ReactorEventScript eventScript;

    private List<List<GameData.WardenObjectiveEventData>> wardenEvents = new();
    
    private LG_WardenObjective_Reactor _reactor => eventScript.Reactor!;
    private LG_ComputerTerminal _terminal;

    private int _index;
    /// <summary>
    /// Set by OnCheckpoint and cleared by Update once the extra IP line has been printed in level.
    /// </summary>
    private bool hasBeenReset = false;
    private int waveNumber;
    public void Setup(LG_ComputerTerminal terminal, Placements terminalPlacement, UplinkInfo uplinkInfo, List<List<GameData.WardenObjectiveEventData>> events, ReactorEventScript? script = null, int index = 0, int wave = 0)
    {
        UplinkInfo = uplinkInfo;
        eventScript = script;
        wardenEvents = events;
        _index = index;
        waveNumber = wave;
        _terminal = terminal;
        // Unity's object truthiness is used here, so a null script skips registration and the
        // terminal works standalone.
        if(script)
            script.UplinkScripts.Add(this);
        LevelGenActions.BuildUplinkTerminals(terminal, uplinkInfo, uplinkInfo.ReceiverPlacement);
        
        // OnUplinkComplete is the only path from solving the puzzle to reactor progress or events.
        terminal.UplinkPuzzle.OnPuzzleSolved += new Action(OnUplinkComplete);
        terminal.AddLine(TerminalLineType.Normal, $"Uplink Terminal: Use IP Address: {terminal.UplinkPuzzle.TerminalUplinkIP}");
        terminal.AddLine(string.Empty);
        PluginSetup.LogSource.LogDebug($"Setting up {terminal.PublicName} as an uplink terminal!");
    }

    private void Update()
    {
        if (hasBeenReset && GameStateManager.CurrentStateName == eGameStateName.InLevel)
        {
            _terminal.AddLine(TerminalLineType.Normal, $"Uplink Terminal: Use IP Address: {_terminal.UplinkPuzzle.TerminalUplinkIP}");
            _terminal.AddLine(string.Empty);
            hasBeenReset = false;
        }
    }

    private void OnUplinkComplete()
    {
        if(eventScript)
            eventScript.OnEventComplete(_index, wardenEvents);
        else
            wardenEvents[0].CallWardenEventsFromList();
    }

    public void OnCheckpoint()
    {
        hasBeenReset = true;
        _terminal.AddLine(TerminalLineType.Normal, $"Uplink Terminal: Use IP Address: {_terminal.UplinkPuzzle.TerminalUplinkIP}");
    }
}
