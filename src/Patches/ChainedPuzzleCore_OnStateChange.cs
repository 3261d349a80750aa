/*
 * A Harmony prefix on a bioscan core's synced state change that makes the cores grouped under one
 * ClusterScanManager act as a unit while scanning, in levels that have an enabled Misc config
 * entry. With exactly one player in the level, each scanning update is replayed onto every other
 * core of the same manager, so they all progress together. With any other player count, scanning
 * updates are dropped until the manager reports every scan active. Non-scanning states and cores
 * without a manager pass straight through to the game.
 */
using ChainedPuzzles;
using HarmonyLib;
using Player;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UpdatedExtraSettings.Managers;
using UpdatedExtraSettings.Managers.ScanManagers;

namespace UpdatedExtraSettings.Patches
{
    [HarmonyPatch(typeof(ChainedPuzzles.CP_Bioscan_Core), nameof(ChainedPuzzles.CP_Bioscan_Core.OnSyncStateChange))]
    internal class ChainedPuzzleCore_OnStateChange
    {
        /// <summary>
        /// This flag is static and shared by all cores, so while one core replays, every nested
        /// OnSyncStateChange call returns true immediately and reaches the game unchanged.
        /// </summary>
        static bool pushing;
        public static bool Prefix(eBioscanStatus status, float progress, Il2CppSystem.Collections.Generic.List<PlayerAgent> playersInScan, int playersMax, Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<bool> reqItemStatus, bool isDropinState, CP_Bioscan_Core __instance)
        {
            if (!PluginInfo.MiscConfigSetup.EnabledConfigs.ContainsKey(ExtraManager.MainLevelLayout)) return true;
            if (status != eBioscanStatus.Scanning)
                return true;

            ClusterScanManager scanManager = null;
            SyncScanManager.Current.ScanManagers.TryGetValue(__instance, out scanManager);

            if (scanManager == null) return true;

            if (PlayerManager.PlayerAgentsInLevel.Count == 1)
            {
                // A pushed state is not pushed on again, or two sibling cores would push to each other forever.
                if (pushing) return true;
                pushing = true;
                foreach (var core in scanManager.BioscanCores)
                {
                    if (core != __instance)
                        core.OnSyncStateChange(status, progress, playersInScan, playersMax, reqItemStatus, isDropinState);
                }
                pushing = false;
                return true;
            }
            // Returning false skips the game's handling, so a core's scanning state is not applied
            // until every core in the cluster is being scanned.
            if (!scanManager.AreAllScansActive())
                return false;
            return true; //All scans are active;
        }
    }
}
