/*
 * Patches the HSU activator core in two places. After setup from a custom geomorph, it raises
 * OnSetupFromCustomGeomorph for subscribers and logs. After a sync status change, when the new
 * status is ExtractionDone and the change is not a recall, it calls OnInsertComplete on the
 * attached HSUActivatorScript.
 */
using ChainedPuzzles;
using GameData;
using HarmonyLib;
using LevelGeneration;
using Player;
using System.Linq;
using TMPro;
using UpdatedExtraSettings.PluginInfo;
using static UpdatedExtraSettings.PluginInfo.PluginSetup;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;
using UpdatedExtraSettings.GameScripts.WardenObjectives;
using System;
using FluffyUnderware.DevTools.Extensions;
using Il2CppInterop.Runtime.InteropTypes;
using UpdatedExtraSettings.GameScripts;

namespace UpdatedExtraSettings.Patches.HSUActivatorPatches
{
    [HarmonyPatch(typeof(LG_HSUActivator_Core), nameof(LG_HSUActivator_Core.SetupFromCustomGeomorph))]
    class ActivatorCore_SetupFromCustomGeomorph_PF
    {
        public static Action<LG_HSUActivator_Core> OnSetupFromCustomGeomorph;
        public static void Postfix(LG_HSUActivator_Core __instance)
        {
            OnSetupFromCustomGeomorph?.Invoke(__instance);
            LogSource.LogDebug($"{__instance.PublicName} is being setup from a custom geomorph!");
        }
    }

    [HarmonyPatch(typeof(LG_HSUActivator_Core), nameof(LG_HSUActivator_Core.SyncStatusChanged))]
    class ActivatorCore_SyncStatusChanged
    {
        /// <summary>
        /// Returns true without changes, so the original method always runs.
        /// </summary>
        public static bool Prefix(LG_HSUActivator_Core __instance, ref pHSUActivatorState newState, bool isRecall)
        {
            return true;
        }

        public static void Postfix(LG_HSUActivator_Core __instance, ref pHSUActivatorState newState, bool isRecall)
        {
            // Recall updates are skipped, so only a live change to ExtractionDone calls
            // OnInsertComplete.
            if (newState.status == eHSUActivatorStatus.ExtractionDone && !isRecall) __instance.GetComponent<HSUActivatorScript>().OnInsertComplete();
        }
    }
}
