/*
 * Runs the level-wide objective of powering zones. It keeps a static Current instance, the zone
 * managers keyed by GlobalZoneIndex, and a completion count that is shown in the warden objective
 * text. SetData loads the config, sets the target to the number of configured zones and hooks
 * StartOnElevatorDrop to level entry, and OnLevelCleanup undoes this. On entry the objective text
 * is shown, either typed out or all at once; after a delay every registered zone is switched off
 * and the excluded terminals are switched back on. Zones report through OnZonePowered, and when
 * the count meets the target an objective event interaction is sent for the configured layer.
 */
using Agents;
using Enemies;
using GameData;
using GTFO.API;
using GTFO.API.Resources;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Runtime;
using Il2CppInterop.Runtime.Injection;
using LevelGeneration;
using Player;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Globals;
using UpdatedExtraSettings.ConfigFiles;
using static UpdatedExtraSettings.ConfigFiles.Extras;
using UpdatedExtraSettings.Patches.ActionClasses;
using UpdatedExtraSettings.PluginInfo;
using BepInEx.Unity.IL2CPP.Utils;

namespace UpdatedExtraSettings.Managers.PowerOnZones
{
    public class PowerZoneObjectiveManager : ICheckpointEvent
    {
        /// <summary>
        /// Assigned by the constructor, so the most recently constructed instance is the one that
        /// zone managers register with.
        /// </summary>
        public static PowerZoneObjectiveManager Current;

        public int AmountCompleted;

        public int AmountCompletedAtCheckpoint;

        private string ColoredAmountCompleted => $"<color=orange>{AmountCompleted}</color>";

        /// <summary>
        /// The null-conditional makes the colored tag wrap an empty value when no config is set.
        /// </summary>
        private string ColoredAmountNeeded => $"<color=orange>{configData?.AmountNeeded}</color>";

        public Dictionary<GlobalZoneIndex, PowerZoneManager> ZoneManagers = new Dictionary<GlobalZoneIndex, PowerZoneManager>();

        public PowerAllZonesConfig configData;

        ElevatorPowerInfo onElevatorDropInfo;

        /// <summary>
        /// Both texts are uppercased format strings in which {0} is the completed count and {1} is
        /// the needed count.
        /// </summary>
        string formattedHeader => string.Format(configData.ObjectiveHeader.ToUpper(), ColoredAmountCompleted, ColoredAmountNeeded);

        string formattedSubObjective => string.Format(configData.SubObjectiveText.ToUpper(), ColoredAmountCompleted, ColoredAmountNeeded);

        /// <summary>
        /// Stays false until the objective text has been shown. It is set at once when the text is
        /// not typed out, or after DisplayWardenObjective finishes typing.
        /// </summary>
        public bool isReadyToUpdate;

        public PowerZoneObjectiveManager()
        {
            Current = this;
            // Registering here means checkpoint store and reload reach this manager, and from it
            // each zone manager.
            ResetManager.CheckpointEvents.Add(this);
        }

        public void OnCheckpointReload()
        {
            AmountCompleted = AmountCompletedAtCheckpoint;

            foreach (var manager in ZoneManagers)
                manager.Value.OnCheckpointReload();
        }

        public void OnCheckpointStored()
        {
            AmountCompletedAtCheckpoint = AmountCompleted;

            foreach (var manager in ZoneManagers)
                manager.Value.OnCheckpointStored();
        }

        public void SetData(PowerAllZonesConfig config)
        {
            onElevatorDropInfo = config.OnDrop;
            // The configured AmountNeeded is overwritten with the zone count. For example, 4
            // ZoneInfo entries complete the objective on the fourth powered zone.
            config.AmountNeeded = config.ZoneInfo.Count;
            configData = config;
            AmountCompleted = 0;
            AmountCompletedAtCheckpoint = 0;
            LevelAPI.OnEnterLevel += StartOnElevatorDrop;
            isReadyToUpdate = false;

            PluginSetup.LogSource.LogDebug("PowerZoneObjectiveManager: Data has been set");
        }

        public void OnLevelCleanup()
        {
            DeregisterZones();
            onElevatorDropInfo = null;
            configData = null;
            isReadyToUpdate = false;
            LevelAPI.OnEnterLevel -= StartOnElevatorDrop;
        }

        public void RegisterZone(PowerZoneManager zoneManager)
        {
            ZoneManagers.Add(zoneManager.zoneIndex, zoneManager);
            PluginSetup.LogSource.LogDebug("Adding zone manager");
        }

        public void DeregisterZones()
        {
            ZoneManagers.Clear();
            PluginSetup.LogSource.LogDebug("Deregistering all zone managers");
        }

        public void OnWardenEventTrigger(ExtendedWardenData data)
        {
            // The event's zone must already be registered, or the dictionary indexer throws.
            PowerZoneManager manager = ZoneManagers[new GlobalZoneIndex(data.DimensionIndex, data.Layer, data.LocalIndex)];

            // The zone is counted whenever CountAsObjective is set, whatever the value of
            // data.Enabled. The toggle then plays its sound and skips slow lights.
            if (data.ExtraData.PowerZoneInfo.CountAsObjective)
                OnZonePowered(manager);

            manager.StartToggleMode(data.Enabled, true, true);
        }

        public void OnZonePowered(PowerZoneManager manager)
        {
            // Once the layer is complete, powered zones are no longer counted and no messages are
            // shown.
            if (EnemyActions.IsLayerCompleted(configData.LayerToComplete))
                return;

            AmountCompleted++;

            GuiManager.PlayerLayer.m_wardenIntel.ShowSubObjectiveMessage(
                    "",
                    $"<color=orange>ZONE_{manager.TargetZone.NavInfo.Number}</color> HAS BEEN POWERED!",
                    false,
                    200f,
                    8f,
                    null);

            ExtraManager.SetSubAndMainObjective(formattedHeader, GuiManager.PlayerLayer.m_wardenObjective.StyleSubObjText(formattedSubObjective, PUI_GameObjectives.SubObjectiveStyleType.Bright, 5), configData.LayerToComplete);

            // The equality check sends the objective event once, on the exact call that reaches
            // the target.
            if(AmountCompleted == configData.AmountNeeded)
            {
                pWardenObjectiveInteraction info = new pWardenObjectiveInteraction
                {
                    type = eWardenObjectiveInteractionType.Event,
                    inLayer = configData.LayerToComplete
                };
                WardenObjectiveManager.Current.AttemptInteract(info);
            }
        }

        public void StartOnElevatorDrop() => WardenObjectiveManager.Current.StartCoroutine(OnElevatorDrop());

        public void StartDisplayWardenObjective() => WardenObjectiveManager.Current.StartCoroutine(DisplayWardenObjective());

        /// <summary>
        /// Shows the objective, then waits TimeTillShutdown. It then plays the lights-off sound and
        /// switches every zone off silently, honoring slow lights. After 2 s an explosion sound
        /// plays, and after 1 s more the excluded terminals are powered back on.
        /// </summary>
        public IEnumerator OnElevatorDrop()
        {
            if (configData.DisplayObjectiveSlowly)
                StartDisplayWardenObjective();
            else
            {
                isReadyToUpdate = true;
                ExtraManager.SetSubAndMainObjective(formattedHeader, GuiManager.PlayerLayer.m_wardenObjective.StyleSubObjText(formattedSubObjective, PUI_GameObjectives.SubObjectiveStyleType.Bright, 5), configData.LayerToComplete);
            }
            PluginSetup.LogSource.LogWarning("OnElevatorDrop: Start of the shutdown");
            yield return new WaitForSeconds(onElevatorDropInfo.TimeTillShutdown);
            ElevatorShaftLanding.Current.m_sound.Post(AK.EVENTS.LIGHTS_OFF_GLOBAL, true);
            foreach (var manager in ZoneManagers)
                manager.Value.StartToggleMode(false, false, false);
            yield return new WaitForSeconds(2f);
            ElevatorShaftLanding.Current.m_sound.Post(AK.EVENTS.DISTANT_EXPLOSION_SEQUENCE, true);
            yield return new WaitForSeconds(1f);

            if(onElevatorDropInfo.ExcludedTerminals.Count > 0)
            {
                foreach(var terminalPlacement in onElevatorDropInfo.ExcludedTerminals)
                {
                    // Excluded terminals are always found by their fixed GenTermIndex, never by a
                    // random index.
                    LG_ComputerTerminal terminal = ExtraManager.GetTerminalFromIndex(terminalPlacement, terminalPlacement.GenTermIndex);
                    PowerZoneManager.ToggleTerminal(terminal, true);
                }
            }
            yield return null;
        }

        public IEnumerator DisplayWardenObjective()
        {
            // Spreads TimeToDisplay across the characters typed: a 20-character header with
            // TimeToDisplay 4 waits 0.2 s per character.
            float timeToDisplayMainObjective = configData.TimeToDisplay / formattedHeader.Length;
            // The color tags are typed too, so they count toward both lengths and shorten the
            // delay per character.
            float timeToDisplaySubObjective = configData.TimeToDisplay / formattedSubObjective.Length;
            string newString = "";
            foreach (char character in formattedHeader)
            {
                newString += character.ToString();
                ExtraManager.SetMainObjective(newString, configData.LayerToComplete);
                ElevatorShaftLanding.Current.m_sound.Post(AK.EVENTS.TERMINAL_INPUT_1ST_PERSON, true);
                yield return new WaitForSeconds(timeToDisplayMainObjective);
            }    
            newString = "";
            foreach(char character in formattedSubObjective)
            {
                newString += character.ToString();
                ExtraManager.SetSubObjective(newString, configData.LayerToComplete);
                ElevatorShaftLanding.Current.m_sound.Post(AK.EVENTS.TERMINAL_INPUT_1ST_PERSON, true);
                yield return new WaitForSeconds(timeToDisplaySubObjective);
            }
            // The flag is set only after both texts have been typed out in full.
            isReadyToUpdate = true;
            yield return null;
        }
    }
}
