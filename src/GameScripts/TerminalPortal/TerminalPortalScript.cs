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
	/// <summary>
	/// Shows a terminal command that starts a scan, using the puzzle and portal stored in this
	/// script.
	/// </summary>
	public class TerminalPortalScript : MonoBehaviour, ICheckpointEvent
	{
		private LG_DimensionPortal _portal;
		private LG_ComputerTerminal _terminal;
		private ChainedPuzzleInstance puzzleInstance;
		private ChainedPuzzleDataBlock puzzleData;

		//Check if we have used the command or if the checkpoint has been loaded.
		private bool commandUsed = false;
		/// <summary>
		/// Set on checkpoint reload so the header line is written again once the level is running.
		/// </summary>
		private bool hasBeenReset = false;
		public TERM_Command CommandSlot;

		public NetworkVariable<bool> commandUsedNV = new NetworkVariable<bool>(false);

		public void OnCheckPoint()
		{
			commandUsed = false;
			hasBeenReset = true;
		}

		private void Update()
		{
			if (hasBeenReset && GameStateManager.CurrentStateName == eGameStateName.InLevel)
			{
				_terminal.AddLine($"<color=orange>MAINTENANCE TERMINAL FOR PORTAL_{_portal.m_serialNumber}</color>");
				_terminal.AddLine("");
				hasBeenReset = false;
			}

			// Runs the command output only once per use; a reload clears commandUsed.
			if (commandUsed || !_terminal.CommandIsUsed(CommandSlot)) return;

			_terminal.m_command.AddOutput(TerminalLineType.Fail, "Connecting to Portal...", 3.5f);
			_terminal.m_command.AddOutputEmptyLine();
			_terminal.m_command.AddOutput(TerminalLineType.Warning, "BIOMETRIC SCAN NEEDED", 2f);
			// Assigned with = rather than +=, replacing any earlier end-of-queue handler on this
			// terminal.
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

		public void OnCheckpointStored()
		{
		}
	}
}
