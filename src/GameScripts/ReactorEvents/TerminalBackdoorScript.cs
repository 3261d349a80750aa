/*
 * Adds a one-use command to a terminal for a reactor wave task and sets the task up in one of two
 * styles. For BackdoorCommand, it registers in the event script's BackdoorScripts list and builds
 * a security scan, plus an optional mid scan, at the terminal's scan alignment point.
 * StartChainedPuzzles starts the first scan once the terminal output finishes. For TerminalGather,
 * it stores the download texts and duration, and OnTerminalGather prints them and reports
 * completion when the output queue drains. Both styles finish by passing Index and the event lists
 * to the reactor event script's OnEventComplete.
 */
using ChainedPuzzles;
using LevelGeneration;
using System;
using System.Security.Cryptography;
using UnityEngine;
using static UpdatedExtraSettings.ConfigFiles.Extras;
using UpdatedExtraSettings.PluginInfo;
using System.Collections.Generic;
using SNetwork;

namespace UpdatedExtraSettings.GameScripts.ReactorEvents
{
	public partial class TerminalBackdoorScript : MonoBehaviour
	{
		private LG_ComputerTerminal _terminal;
		public LG_WardenObjective_Reactor Reactor;
		private ReactorEventScript reactorScript;

		private ChainedPuzzleInstance puzzleInstance;
		private ChainedPuzzleInstance puzzleInstanceMid;

		public int WaveNumberActive;
		public int Index;

		private string finishedDownloadText = string.Empty;

		private string downloadingText;
		private float downloadTime;

		public TERM_Command CommandSlot;
		private List<List<GameData.WardenObjectiveEventData>> eventsOnComplete = new List<List<GameData.WardenObjectiveEventData>>();

		public eTerminalSetup TerminalType;
		public void Setup(LG_ComputerTerminal terminal, LG_WardenObjective_Reactor reactor, ReactorEventScript eventScript, ReactorTerminalSettings settings, int waveNumber, int index)
		{
			this._terminal = terminal;
			Reactor = reactor;
			this.reactorScript = eventScript;
			WaveNumberActive = waveNumber;
			Index = index;
			eventsOnComplete = settings.EventsOnComplete;
			TerminalType = settings.TerminalSetup;

			TerminalCommandInfo data = settings.CommandInfo;
			CommandSlot = data.TerminalCommandSlot;
			// The command is added for every setup type, before the switch, and the OnlyOnce rule
			// lets it run a single time.
			_terminal.m_command.AddCommand(data.TerminalCommandSlot, data.TerminalCommand, data.CommandDescription, TERM_CommandRule.OnlyOnce);
			// Any setup value other than these two cases gets only the command, with no scan, no
			// download text and no registration.
			switch (settings.TerminalSetup)
			{
				case eTerminalSetup.BackdoorCommand:
					eventScript.BackdoorScripts.Add(this);

					// An ID of 0 falls back to block 4.
					uint puzzleID = data.ChainedPuzzleID > 0 ? data.ChainedPuzzleID : 4;
					var puzzleBlock = GameData.ChainedPuzzleDataBlock.GetBlock(puzzleID);

					puzzleInstance = ChainedPuzzleManager.CreatePuzzleInstance(puzzleBlock, _terminal.SpawnNode.m_area, _terminal.m_wardenObjectiveSecurityScanAlign.position, _terminal.transform);

					// The mid scan exists only for a non-zero ID, and ConfigureChainedPuzzles
					// picks its wiring from whether this instance is null.
					if (data.ChainedPuzzleMidID != 0)
					{
						var puzzleBlockMid = GameData.ChainedPuzzleDataBlock.GetBlock(data.ChainedPuzzleMidID);
						puzzleInstanceMid = ChainedPuzzleManager.CreatePuzzleInstance(puzzleBlockMid, _terminal.SpawnNode.m_area, _terminal.m_wardenObjectiveSecurityScanAlign.position, _terminal.transform);
					}

					// This must run after both instances are created, or the mid scan would be
					// left unwired.
					ConfigureChainedPuzzles();
					PluginSetup.LogSource.LogDebug($"Setting up BackdoorCommand on {_terminal.PublicName} with {Reactor.PublicName} for Wave {WaveNumberActive}");

					break;
				case eTerminalSetup.TerminalGather:
					this.downloadingText = settings.TerminalGatherDownloadText;
					this.finishedDownloadText = settings.TerminalGatherDownloadCompleteText;
					this.downloadTime = settings.DownloadTime;
					PluginSetup.LogSource.LogDebug($"Setting up TerminalGather on {_terminal.PublicName} with {reactor.PublicName} for Wave {WaveNumberActive}");
					break;
			}
		}

		public void StartChainedPuzzles()
		{
			_terminal.m_command.AddOutput(TerminalLineType.Normal, "Starting Biometric Scan", 1.5f);
			// The handler is added to the terminal's end-of-queue event, so the scan starts only
			// after the queued message has been shown.
			_terminal.m_command.OnEndOfQueue += (Action)(() =>
			{
				// Only the master client calls AttemptInteract to activate the scan.
				if (SNet.IsMaster) puzzleInstance.AttemptInteract(eChainedPuzzleInteraction.Activate);
			});

		}

		public void OnTerminalGather()
		{
			// The spinning line runs for downloadTime, and the finished text follows with no
			// delay.
			this._terminal.m_command.AddOutput(TerminalLineType.SpinningWaitDone, downloadingText, downloadTime);
			_terminal.m_command.AddOutput(TerminalLineType.Normal, finishedDownloadText, 0f);

			// Completion is reported only after both queued lines have been output.
			this._terminal.m_command.OnEndOfQueue += (Action)(() =>
			{
				reactorScript.OnEventComplete(Index, eventsOnComplete);
			});
		}

		/// <summary>
		/// Solving the backdoor scan completes the task; with a mid-wave scan, the first scan starts it
		/// and solving that one completes the task.
		/// </summary>
		private void ConfigureChainedPuzzles()
		{
			if (puzzleInstanceMid != null)
			{
				puzzleInstance.OnPuzzleSolved += new Action(HandleMidWaveEvent);
				puzzleInstanceMid.OnPuzzleSolved += new Action(HandleOnCompleteEvent);
			}
			else
				puzzleInstance.OnPuzzleSolved += new Action(HandleOnCompleteEvent);
		}

		private void HandleMidWaveEvent()
		{
			// As with the first scan, only the master client activates the mid scan.
			if (SNet.IsMaster) puzzleInstanceMid.AttemptInteract(eChainedPuzzleInteraction.Activate);
		}

		private void HandleOnCompleteEvent()
		{
			reactorScript.OnEventComplete(Index, eventsOnComplete);
		}

		private void HandleOnFailedEvent()
		{
			reactorScript.OnEventComplete(Index, eventsOnComplete);
		}
	}
}
