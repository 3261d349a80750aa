/*
 * A Harmony prefix on ChainedPuzzleInstance.SetupMovement that takes over movement setup for
 * T-scans listed in CustomTScans.json for the current level. The level's config entries are
 * consumed in list order through ScanCreationIndex, and an entry applies only if its
 * ChainedPuzzleID equals the puzzle being set up. For a matching movable bioscan that uses static
 * points, it adds the configured scan points, position count and optional speed, hides the holo
 * path, and skips the game's own method.
 */
using BepInEx.Unity.IL2CPP.Utils;
using ChainedPuzzles;
using HarmonyLib;
using LevelGeneration;
using System;
using System.Linq;
using UnityEngine;
using UpdatedExtraSettings.ConfigFiles;
using UpdatedExtraSettings.Managers;
using UpdatedExtraSettings.PluginInfo;

namespace UpdatedExtraSettings.Patches
{
    [HarmonyPatch(typeof(ChainedPuzzleInstance), nameof(ChainedPuzzleInstance.SetupMovement))]
    internal class CustomTScansPatches
    {
        /// <summary>
        /// The cursor into the current level's config list. It advances by one at most once per
        /// call that reaches an increment, including calls whose puzzle ID does not match, so the
        /// entries must line up with the order in which puzzles reach this method.
        /// </summary>
        public static int ScanCreationIndex;
        public static bool Prefix(GameObject gameObject, LG_Area sourceArea, ChainedPuzzleInstance __instance)
        {
            if (!CustomTScansConfigSetup.EnabledConfigs.ContainsKey(ExtraManager.MainLevelLayout)) return true;
            SecondaryMovableScansConfig config = null;
            if (ScanCreationIndex < CustomTScansConfigSetup.EnabledConfigs[ExtraManager.MainLevelLayout].Count && CustomTScansConfigSetup.EnabledConfigs[ExtraManager.MainLevelLayout][ScanCreationIndex].ChainedPuzzleID == __instance.Data.persistentID)
                config = CustomTScansConfigSetup.EnabledConfigs[ExtraManager.MainLevelLayout][ScanCreationIndex];

            if (config is null)
            {
                if (ScanCreationIndex < CustomTScansConfigSetup.EnabledConfigs[ExtraManager.MainLevelLayout].Count) ScanCreationIndex++;

                return true;
            }

            iChainedPuzzleMovable movable = gameObject.GetComponent<iChainedPuzzleMovable>();
            // Non-movable puzzles, and movables without static points, return before any
            // increment, so they leave the cursor where it was.
            if (movable == null || !movable.UsingStaticBioscanPoints)
                return true;

            var basicMovable = movable.Cast<CP_BasicMovable>();
            var bioscanCoreTryGet = basicMovable.GetComponent<iChainedPuzzleCore>().TryCast<CP_Bioscan_Core>();
            if (bioscanCoreTryGet == null)
                return true;

            bioscanCoreTryGet.m_revealWithHoloPath = false;
            // Every ScanPositions entry whose PuzzleIndex equals this core's puzzle index is
            // applied, and a later match overwrites the position count and speed set by an earlier
            // one. A ScanSpeed of 0 keeps the game's speed.
            for(int i = 0; i < config.ScanPositions.Count; i++)
            {
                if(config.ScanPositions[i].PuzzleIndex == bioscanCoreTryGet.m_puzzleIndex)
                {
                    foreach(var vector in config.ScanPositions[i].ScanPoints) movable.ScanPositions.Add(vector);
                    basicMovable.m_amountOfPositions = config.ScanPositions[i].AmountOfPositions;
                    if (config.ScanPositions[i].ScanSpeed != 0) basicMovable.m_movementSpeed = config.ScanPositions[i].ScanSpeed;
                }
            }
            if (ScanCreationIndex < CustomTScansConfigSetup.EnabledConfigs[ExtraManager.MainLevelLayout].Count) ScanCreationIndex++;

            PluginSetup.LogSource.LogDebug($"Setting up a custom T-Scan for ChainedpuzzleID {config.ChainedPuzzleID}!");
            // Returning false stops the game's own SetupMovement from running for this puzzle.
            return false;
        }
    }
}
