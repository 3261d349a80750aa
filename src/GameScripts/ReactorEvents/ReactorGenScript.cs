/*
 * Ties a generator to one reactor wave. Setup registers the script in the reactor event script's
 * GeneratorScripts list. Every frame, Update lets the generator take a cell only while the
 * reactor's current wave count equals the assigned wave. Powering it hands its index and event
 * lists to the event script's OnEventComplete.
 */
using System.Collections.Generic;
using BepInEx.Unity.IL2CPP.Utils;
using LevelGeneration;
using UnityEngine;
using UpdatedExtraSettings.PluginInfo;

namespace UpdatedExtraSettings.GameScripts.ReactorEvents
{
	public class ReactorGenScript : MonoBehaviour
	{
		private LG_PowerGenerator_Core genCore;
		public LG_WardenObjective_Reactor Reactor;
		private ReactorEventScript eventScript;

		private int waveNumberActive;
		private int _index;

		public List<List<GameData.WardenObjectiveEventData>> EventsOnComplete = new List<List<GameData.WardenObjectiveEventData>>();

		public void Setup(LG_PowerGenerator_Core core, LG_WardenObjective_Reactor reactor, ReactorEventScript script, int waveNumber, int index, List<List<GameData.WardenObjectiveEventData>> events)
		{
			genCore = core;
			Reactor = reactor;
			eventScript = script;
			waveNumberActive = waveNumber;
			_index = index;
			EventsOnComplete = events;

			core.SetCanTakePowerCell(true);
			script.GeneratorScripts.Add(this);

			PluginSetup.LogSource.LogDebug($"{core.PublicName} has been setup with {reactor.PublicName} for Wave {waveNumber}");
		}
		public void OnCheckPoint()
		{
			// The next Update overwrites this with the wave comparison, so it lasts at most until
			// the next frame.
			genCore.SetCanTakePowerCell(true);
		}

		private void Update()
		{
			// With waveNumberActive 2, a cell is accepted only while m_currentWaveCount is 2, and
			// it is refused again once the count moves on.
			bool canPower = Reactor.m_currentWaveCount == waveNumberActive;
			genCore.SetCanTakePowerCell(canPower);
		}

		public void OnPowered()
		{
			eventScript.OnEventComplete(_index, EventsOnComplete);

			PluginSetup.LogSource.LogDebug($"{genCore.PublicName} has been powered!");
		}
	}
}
