/*
 * Harmony postfixes on the cluster and bioscan core Setup methods that hand each freshly set-up
 * instance to a static Action, so other code can subscribe and act on cores once the game's own
 * setup has finished.
 */
using Agents;
using ChainedPuzzles;
using Enemies;
using GameData;
using HarmonyLib;
using LevelGeneration;
using Player;
using System;
using UnityEngine;

namespace UpdatedExtraSettings.Patches
{
    [HarmonyPatch(typeof(CP_Cluster_Core), nameof(CP_Cluster_Core.Setup))]
    class CP_Cluster_Setup
    {
        /// <summary>
        /// This is a multicast delegate: each subscriber added with += receives the instance, and
        /// the delegate stays null while nobody has subscribed.
        /// </summary>
        public static Action<CP_Cluster_Core> OnClusterSetup;
        public static void Postfix(CP_Cluster_Core __instance)
        {
            OnClusterSetup?.Invoke(__instance);
        }
    }

    [HarmonyPatch(typeof(CP_Bioscan_Core), nameof(CP_Bioscan_Core.Setup))]
    internal class CP_Bioscan_Core_Setup
    {
        public static Action<CP_Bioscan_Core> OnBioscanCoreSetup;
        public static void Postfix(CP_Bioscan_Core __instance)
        {
            OnBioscanCoreSetup?.Invoke(__instance);
        }
    }
}
