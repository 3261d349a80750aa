/*
 * Keeps a security door locked until a countdown, started from a terminal, runs out. Setup locks
 * the door with text naming the terminal, then adds a one-use command and a scan whose solution
 * starts and shows the shared objective timer. While in level, Update does three things: it
 * rewrites the terminal header after a reload, ticks the timer while showTimer is set, and, the
 * first time it sees the command used, queues scan text and has the host start the scan. Storing a
 * checkpoint copies the remaining time, the timer's visibility and the wave index, and a reload
 * restores all three.
 */
using System;
using ChainedPuzzles;
using GameData;
using GTFO.API;
using LevelGeneration;
using Localization;
using Player;
using Enemies;
using UnityEngine;
using UpdatedExtraSettings.ConfigFiles;
using UpdatedExtraSettings.Managers;
using UpdatedExtraSettings.PluginInfo;
using SNetwork;
using Agents;
using BepInEx.Unity.IL2CPP.Utils;



namespace UpdatedExtraSettings.GameScripts.TimedDoors
{
	public class TimedDoorScript : MonoBehaviour, ICheckpointEvent
	{
		private LG_ComputerTerminal _terminal;
		private LG_SecurityDoor securityDoor;
		private ChainedPuzzleInstance puzzleInstance;

		private TimedDoorsSecondConfig configData;

		private float remainingTimeOnCheckpoint;
		private float remainingTime;
		private int enemyWaveIndexOnCheckpoint;


		private bool hasBeenReset;
		private bool commandUsed;
		private bool showTimer;

		private bool isTimerBeingShownCheckpoint;
		private int enemyWaveIndex = 0;
		/// <summary>
		/// The header is rebuilt from the door's serial number each time it is read.
		/// </summary>
		private string terminalTextWithDoor => $"<color=orange>MAINTENANCE CONTROL TERMINAL FOR SECDOOR_{securityDoor.m_serialNumber}</color>";

		public TERM_Command CommandSlot => configData.TerminalCommand.TerminalCommandSlot;
		public void Setup(LG_ComputerTerminal terminal, LG_SecurityDoor door, TimedDoorsSecondConfig config)
		{
			_terminal = terminal;
			securityDoor = door;
			configData = config;
			// The countdown starts from TimeUntilUnlock but does not run until the scan is solved.
			remainingTime = config.TimeUntilUnlock;

			ResetManager.CheckpointEvents.Add(this);

			// A ChainedPuzzleID of 0 falls back to block 4.
			uint puzzleID = config.TerminalCommand.ChainedPuzzleID != 0 ? config.TerminalCommand.ChainedPuzzleID : 4;
			var puzzleBlock = ChainedPuzzleDataBlock.GetBlock(puzzleID);
			puzzleInstance = ChainedPuzzleManager.CreatePuzzleInstance(puzzleBlock, terminal.SpawnNode.m_area, terminal.m_wardenObjectiveSecurityScanAlign.position, terminal.m_wardenObjectiveSecurityScanAlign);
			puzzleInstance.OnPuzzleSolved += (Action)(() => StartStopTimer(true));

			commandUsed = false;

			// This hides the shared objective timer UI and keeps HandleTimer from running until
			// the scan is solved.
			StartStopTimer(false);

			// The terminal's public name fills {0} of DoorText.
			door.SetupAsLockedNoKey(new LocalizedText
			{
				UntranslatedText = string.Format(config.DoorText, terminal.PublicName)
			});

			terminal.AddLine(TerminalLineType.Normal, terminalTextWithDoor);
			terminal.AddLine("");

			terminal.m_command.AddCommand(config.TerminalCommand.TerminalCommandSlot, config.TerminalCommand.TerminalCommand, config.TerminalCommand.CommandDescription, TERM_CommandRule.OnlyOnce);

			PluginSetup.LogSource.LogDebug($"Setting up {terminal.PublicName} with SecDoor_{door.m_serialNumber}");
		}

		private void StartStopTimer(bool startTimer)
		{
			showTimer = startTimer;
			GuiManager.PlayerLayer.m_objectiveTimer.SetTimerActive(startTimer);
			GuiManager.PlayerLayer.m_objectiveTimer.SetTimerTextEnabled(startTimer);
		}

		public void OnCheckpointReload()
		{
			remainingTime = remainingTimeOnCheckpoint;
			StartStopTimer(isTimerBeingShownCheckpoint);
			enemyWaveIndex = enemyWaveIndexOnCheckpoint;
			// The header is written again on the next in-level frame, and clearing commandUsed
			// lets the scan text queue again if the command shows as used.
			hasBeenReset = true;
			commandUsed = false;
		}

		public void OnCheckpointStored()
		{
			remainingTimeOnCheckpoint = remainingTime;
			isTimerBeingShownCheckpoint = showTimer;
			enemyWaveIndexOnCheckpoint = enemyWaveIndex;
		}

		private void HandleTimer()
		{
			// This subtracts the frame time and keeps the new value; for example, 30 minus a 0.02
			// frame gives 29.98, shown as both timer values.
			float timeValue = remainingTime -= 1 * Time.deltaTime;
			GuiManager.PlayerLayer.m_objectiveTimer.UpdateTimerTitle(configData.UIMessage);
			GuiManager.PlayerLayer.m_objectiveTimer.UpdateTimerText(timeValue, timeValue, Color.yellow);

			// Trigger a wave in the given time.
			if (SNet.IsMaster)
			{
				// On the host, each call that runs the timer triggers at most one wave and then
				// moves the index on, so three configured waves fire on the first three timer
				// frames, each with its own Delay passed on.
				if (configData.EnemyWaves.Count > 0 && enemyWaveIndex < configData.EnemyWaves.Count)
				{
					// An override spawns the wave at the course node of area AreaIndex in the zone
					// found from SpawnSettings; otherwise it spawns at the terminal's spawn node.
					if (configData.EnemyWaves[enemyWaveIndex].OverrideSpawnZone)
					{
						var zone = ExtraManager.GetZone(configData.EnemyWaves[enemyWaveIndex].SpawnSettings);
						Mastermind.Current.TriggerSurvivalWave(zone.m_areas[configData.EnemyWaves[enemyWaveIndex].SpawnSettings.AreaIndex].m_courseNode,
							configData.EnemyWaves[enemyWaveIndex].SurvivalWaveSettingsID, configData.EnemyWaves[enemyWaveIndex].SurvivalWavePopulationID, out _,
							configData.EnemyWaves[enemyWaveIndex].WaveSpawnType, configData.EnemyWaves[enemyWaveIndex].Delay, configData.EnemyWaves[enemyWaveIndex].AreaDistance,
						   configData.EnemyWaves[enemyWaveIndex].PlayScreamOnSpawn, false, Vector3.zero, string.Empty);

						PluginSetup.LogSource.LogDebug("Overriding settings for wave index " + enemyWaveIndex);
					}
					else 
					{
						Mastermind.Current.TriggerSurvivalWave(_terminal.SpawnNode, configData.EnemyWaves[enemyWaveIndex].SurvivalWaveSettingsID, configData.EnemyWaves[enemyWaveIndex].SurvivalWavePopulationID, out _,
							configData.EnemyWaves[enemyWaveIndex].WaveSpawnType, configData.EnemyWaves[enemyWaveIndex].Delay, configData.EnemyWaves[enemyWaveIndex].AreaDistance,
						   configData.EnemyWaves[enemyWaveIndex].PlayScreamOnSpawn, false, Vector3.zero, string.Empty);
					}

					// The index is saved at checkpoints, so after a reload the waves past the
					// saved index trigger again.
					enemyWaveIndex++;
				}
			}

			// Stopping the timer here clears showTimer, so the unlock message and the door action
			// happen once.
			if (remainingTime <= 0f)
			{
				StartStopTimer(false);
				GuiManager.PlayerLayer.m_wardenIntel.ShowSubObjectiveMessage("", WardenObjectiveManager.ReplaceFragmentsInString(configData.DoorLocation.Layer, 0, configData.OnDoorUnlockMessage, takenPos: true));
				// OpenDoor opens the door through its sync; otherwise
				// AttemptOpenCloseInteraction(true) is called on the door.
				if (configData.OpenDoor) securityDoor.m_sync.AttemptDoorInteraction(eDoorInteractionType.Open, 0f, 0f, default, null);
				else securityDoor.AttemptOpenCloseInteraction(true);
			}
		}

		private void Update()
		{
			// In Hibernate, stopping the timer also clears showTimer, so the countdown stops until
			// a solve or a reload turns it back on.
			if (GameStateManager.CurrentStateName == eGameStateName.Hibernate) StartStopTimer(false);

			if (GameStateManager.CurrentStateName != eGameStateName.InLevel) return;

			if (hasBeenReset)
			{
				_terminal.AddLine(TerminalLineType.Normal, terminalTextWithDoor);
				_terminal.AddLine("");
				hasBeenReset = false;
			}

			if (showTimer) HandleTimer();

			// The commandUsed flag limits the scan text and handler to one queueing per use of the
			// command.
			if (commandUsed || !_terminal.CommandIsUsed(CommandSlot)) return;

			_terminal.m_command.AddOutputEmptyLine();
			_terminal.m_command.AddOutput(TerminalLineType.Normal, "Biometric Scan Needed");
			_terminal.m_command.AddOutput(TerminalLineType.Fail, "Preparing Scan");
			_terminal.m_command.AddOutputEmptyLine();

			// Here the handler is added to end-of-queue with +=, so any earlier handlers stay in
			// place.
			_terminal.m_command.OnEndOfQueue += (Action)(() =>
			{
				if (SNet.IsMaster) puzzleInstance.AttemptInteract(eChainedPuzzleInteraction.Activate);
			});

			commandUsed = true;
		}

	}
}
