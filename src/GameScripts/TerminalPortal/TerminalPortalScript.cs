/*
 * Links a maintenance terminal to a dimension portal. Setup creates the scan, hooks the command
 * interpreter to fire the configured events, registers for checkpoint callbacks and writes a
 * header naming the portal. The first frame Update sees the command used, it queues connection and
 * scan text and sets an end-of-queue handler through which the host starts the scan. Solving the
 * scan marks a key as inserted in the portal. A checkpoint reload clears commandUsed and sets
 * hasBeenReset, so Update writes the header again once the game is back in level.
 */
using System;
using Localization;
using ChainedPuzzles;
using GameData;
using LevelGeneration;
using UnityEngine;
using UpdatedExtraSettings.ConfigFiles;
using UpdatedExtraSettings.PluginInfo;
using GTFO.API;
using UpdatedExtraSettings.Managers;
using SNetwork;
using Player;

namespace UpdatedExtraSettings.GameScripts.TerminalPortal
{
	public class TerminalPortalScript : MonoBehaviour, ICheckpointEvent
	{
		private LG_DimensionPortal _portal;
		private LG_ComputerTerminal _terminal;
		private ChainedPuzzleInstance puzzleInstance;
		private ChainedPuzzleDataBlock puzzleData;

		//Check if we have used the command or if the checkpoint has been loaded.
		private bool commandUsed = false;
		private bool hasBeenReset = false;
		public TERM_Command CommandSlot;

		public NetworkVariable<bool> commandUsedNV = new NetworkVariable<bool>(false);

		/// <summary>
		/// Adds the configured command to the terminal. Using it runs the OnCommandInput events and starts
		/// the scan (in Update); solving the scan opens the portal to its target.
		/// </summary>
		public void Setup(LG_ComputerTerminal terminal, LG_DimensionPortal portal, PortalTerminalCommandSecondaryConfig config)
		{
			_terminal = terminal;
			_portal = portal;
			CommandSlot = config.TerminalCommandInfo.TerminalCommandSlot;
			// A ChainedPuzzleID of 0 falls back to block 4.
			puzzleData = ChainedPuzzleDataBlock.GetBlock(config.TerminalCommandInfo.ChainedPuzzleID != 0 ? config.TerminalCommandInfo.ChainedPuzzleID : 4);
			puzzleInstance = ChainedPuzzleManager.CreatePuzzleInstance(puzzleData, terminal.SpawnNode.m_area, terminal.m_wardenObjectiveSecurityScanAlign.position, terminal.m_wardenObjectiveSecurityScanAlign);
			puzzleInstance.OnPuzzleSolved += (Action)(() =>
			{
				pItemData_Custom itemData = default;
				// Passes a default item data value by ref as the inserted key.
				_portal.SetPortalKeyInserted(ref itemData);
			});
			// This handler is shared by every terminal's interpreter, so it acts only when both
			// the terminal and the command slot match.
			Patches.TerminalCommandInterpreter_RC_PF.OnCommandReceived += (cmd, inputLine, param1, param2, interpreter) =>
			{
				if (interpreter.m_terminal == _terminal && cmd == CommandSlot) config.OnCommandInput.CallWardenEventsFromList();
			};
			ResetManager.CheckpointEvents.Add(this);

			terminal.AddLine($"<color=orange>MAINTENANCE TERMINAL FOR PORTAL_{portal.m_serialNumber}</color>");
			terminal.AddLine("");
			terminal.m_command.AddCommand(CommandSlot, config.TerminalCommandInfo.TerminalCommand, config.TerminalCommandInfo.CommandDescription, TERM_CommandRule.OnlyOnce);
			PluginSetup.LogSource.LogDebug($"Setting up {terminal.PublicName} with PORTAL_{portal.m_serialNumber}");
		}

		/// <summary>
		/// This has the same effect as OnCheckpointReload.
		/// </summary>
		public void OnCheckPoint()
		{
			commandUsed = false;
			hasBeenReset = true;
		}

		private void Update()
		{
			// The header is re-added once, on the first in-level frame after a reset.
			if (hasBeenReset && GameStateManager.CurrentStateName == eGameStateName.InLevel)
			{
				_terminal.AddLine($"<color=orange>MAINTENANCE TERMINAL FOR PORTAL_{_portal.m_serialNumber}</color>");
				_terminal.AddLine("");
				hasBeenReset = false;
			}

			// The commandUsed flag lets the scan text and handler be queued only once per use of
			// the command.
			if (commandUsed || !_terminal.CommandIsUsed(CommandSlot)) return;

			_terminal.m_command.AddOutput(TerminalLineType.Fail, "Connecting to Portal...", 3.5f);
			_terminal.m_command.AddOutputEmptyLine();
			_terminal.m_command.AddOutput(TerminalLineType.Warning, "BIOMETRIC SCAN NEEDED", 2f);
			// This is an assignment, so it replaces any end-of-queue handler already on the
			// terminal rather than adding one.
			_terminal.m_command.OnEndOfQueue = (Action)(() =>
			{
				if (SNet.IsMaster) puzzleInstance.AttemptInteract(eChainedPuzzleInteraction.Activate);
				PluginSetup.LogSource.LogDebug("Starting ChainedPuzzle");
			});

			commandUsed = true;
		}

		public void OnCheckpointReload()
		{
			commandUsed = false;
			hasBeenReset = true;
		}

		/// <summary>
		/// Nothing is saved here, so a reload resets this script's state no matter when the
		/// checkpoint was taken.
		/// </summary>
		public void OnCheckpointStored()
		{
		}
	}
}
