/*
 * Holds a sentry-gun extension and two Harmony hooks that drive plugin start-up. After the game's
 * StartMainGame.Awake, the postfix registers each listed script type with the IL2CPP type system,
 * then resets state, sets up the action classes and network events, and creates the power-zone and
 * scan-sync managers. Before GameDataInit.ReInitialize runs, the config files are reloaded through
 * PluginSetup.LoadConfigFiles, so edited JSON takes effect whenever the game reinitializes its
 * data.
 */
using BepInEx.Unity.IL2CPP.Utils;
using GameData;
using GTFO.Exlude.Test;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using LevelGeneration;
using System;
using System.Collections.Generic;
using UnityEngine;
using UpdatedExtraSettings.ConfigFiles;
using UpdatedExtraSettings.ConfigFiles.ExtraConfigInfo;
using UpdatedExtraSettings.GameScripts;
using UpdatedExtraSettings.GameScripts.HackDoors;
using UpdatedExtraSettings.GameScripts.Misc;
using UpdatedExtraSettings.GameScripts.PowerAllZones;
using UpdatedExtraSettings.GameScripts.ReactorEvents;
using UpdatedExtraSettings.GameScripts.TerminalPortal;
using UpdatedExtraSettings.GameScripts.TimedDoors;
using UpdatedExtraSettings.GameScripts.WardenObjectives;
using UpdatedExtraSettings.Managers;
using UpdatedExtraSettings.Managers.PowerOnZones;
using UpdatedExtraSettings.Managers.ScanManagers;
using UpdatedExtraSettings.Patches.ActionClasses;

namespace UpdatedExtraSettings.PluginInfo
{
    public static class SentryGunExtensions
    {
        /// <summary>
        /// A sentry whose item data block cannot be resolved is treated as not consumable.
        /// </summary>
        public static bool IsConsumableSentry(this SentryGunInstance sentryGun)
        {
            if (sentryGun.ItemDataBlock.TryGetData(out var data))
                return data.IsConsumableSentry;
            return false;
        }
    }
    [HarmonyPatch(typeof(StartMainGame), nameof(StartMainGame.Awake))]
    class StartGame_Awake_PF
    {
        /// <summary>
        /// Il2CppInterop requires each injected type to be registered before any instance is
        /// created or added as a component, so a new script class must also be added to this list.
        /// </summary>
        public static List<Type> GameScripts = new()
        {
            typeof(HackDoorScript),
            typeof(TerminalPortalScript),
            typeof(ReactorEventScript),
            typeof(TerminalBackdoorScript),
            typeof(ReactorGenScript),
            typeof(UplinkScript),
            typeof(HSUActivatorScript),
            typeof(TimedDoorScript),
            typeof(PowerZoneTerminalScript),
            typeof(PowerZoneGeneratorScript),
            typeof(WorldInteractionCheckerScript),
            typeof(ConsumableSentry),
            typeof(TestScript),
        };
        public static void Postfix()
        {
            foreach (Type type in GameScripts)
                ClassInjector.RegisterTypeInIl2Cpp(type);

            PluginSetup.LogSource.LogDebug("StartGame_Awake");
            ResetManager.StartGame();
            LevelGenActions.SetupActions();
            TerminalActions.SetupActions();
            EnemyActions.SetupActions();
            ChainedPuzzleActions.SetupActions();
            NetworkTransmission.SetupNetworkEvents();
            new PowerZoneObjectiveManager();
            // These objects are not stored here; the bioscan patch reaches the scan manager
            // through SyncScanManager.Current.
            new SyncScanManager();
        }
    }
    [HarmonyPatch(typeof(GameData.GameDataInit), nameof(GameData.GameDataInit.ReInitialize))]
    class GameDataInit_ReInitialize
    {
        public static void Prefix()
        {
            // Because this runs as a prefix, the plugin's configs are reloaded before the body of
            // ReInitialize runs.
            PluginSetup.LoadConfigFiles();
            PluginSetup.LogSource.LogDebug("Reloading config files");
        }
    }

}
