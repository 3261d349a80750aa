/*
 * Shows or hides one terminal command for a warden event and keeps the terminal's replicated
 * removed-commands list in step: enabling clears the command from the list, disabling adds it. The
 * terminal is either the reactor terminal stored for the event's zone in the static Reactors map,
 * which level cleanup empties, or a terminal looked up by dimension, layer, zone and terminal
 * index.
 */
using GameData;
using LevelGeneration;
using System.Collections.Generic;
using UpdatedExtraSettings.Managers;

namespace UpdatedExtraSettings.PluginInfo;

public class ToggleTerminalCommandEventHandler : ICustomEventHandler
{
    public static Dictionary<GlobalZoneIndex, LG_WardenObjective_Reactor> Reactors = new();
    public ToggleTerminalCommandEventHandler()
    {
        GTFO.API.LevelAPI.OnLevelCleanup += OnLevelCleanup;
        PluginSetup.LogSource.LogDebug($"{nameof(ToggleTerminalCommandEventHandler)} has been created");
    }

    private static void OnLevelCleanup()
    {
        Reactors.Clear();
        Reactors.TrimExcess();
    }

    // pComputerTerminalState is a struct so pass it by reference
    void RemoveCommand(ref pComputerTerminalState state, TERM_Command cmd)
    {
        // The array uses 0 for an empty entry. The command goes into the first empty entry, the
        // scan stops with an error log if it meets the command before that, and a full array with
        // no match leaves the state unchanged.
        for (var i = 0; i < state.RemovedCommands.Length; i++)
        {
            if (state.RemovedCommands[i] == 0)
            {
                state.RemovedCommands[i] = cmd;
                return;
            }

            if (state.RemovedCommands[i] == cmd)
            {
                PluginSetup.LogSource.LogError($"Attempting to remove a command {cmd} that is already removed!");
                return;
            }
        }
    }
    void AddCommand(ref pComputerTerminalState state, TERM_Command cmd)
    {
        // Only the first matching entry is reset to 0; if the command is not in the list, nothing
        // changes.
        for (var i = 0; i < state.RemovedCommands.Length; i++)
        {
            if (state.RemovedCommands[i] == cmd)
            {
                state.RemovedCommands[i] = 0;
                PluginSetup.LogSource.LogDebug($"Removing {cmd} from removed commands");
                return;
            }

        }
    }
    public void Trigger(ExtendedWardenData data)
    {
        GlobalZoneIndex zone = new(data.DimensionIndex, data.Layer, data.LocalIndex);
        // Indexing Reactors throws KeyNotFoundException when no reactor is stored for the zone.
        LG_ComputerTerminal terminal = data.IsReactorTerminal ? Reactors[zone].m_terminal : ExtraManager.GetTerminalFromIndex(data.DimensionIndex, data.Layer, data.LocalIndex, data.GenTermIndex);
        terminal.TrySyncSetCommandRule(data.TerminalCommand, data.TerminalCommandRule);

        if (data.Enabled)
        {
            // The local state is a copy, so changes reach the terminal only through the assignment
            // back to m_stateReplicator.State.
            pComputerTerminalState state = terminal.m_stateReplicator.State;
            AddCommand(ref state, data.TerminalCommand);
            terminal.TrySyncSetCommandShow(data.TerminalCommand);
            terminal.m_stateReplicator.State = state;
        }
        else
        {
            terminal.TrySyncSetCommandHidden(data.TerminalCommand);
            pComputerTerminalState state = terminal.m_stateReplicator.State;
            RemoveCommand(ref state, data.TerminalCommand);
            terminal.m_stateReplicator.State = state;
        }
    }
}
