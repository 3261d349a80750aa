/*
 * Harmony patches that adjust chained puzzles and warden events. Security doors can swap their
 * puzzle ID, or rebuild their checkpoint scan, from a configured list of candidates. For both
 * random choices only the master calls GetRandomID, and every peer then reads SyncedUInt. Other
 * patches log scanner speeds, forward terminal commands to subscribers of OnCommandReceived, and
 * run custom warden events after a delay and a condition check.
 */
using ChainedPuzzles;
using GameData;
using HarmonyLib;
using LevelGeneration;
using Player;
using System;
using System.Collections;
using UnityEngine;
using BepInEx.Unity.IL2CPP.Utils.Collections;
using UpdatedExtraSettings.PluginInfo;
using static UpdatedExtraSettings.PluginInfo.PluginSetup;
using static UpdatedExtraSettings.PluginInfo.RandomAlarmConfigSetup;
using static UpdatedExtraSettings.PluginInfo.WardenEventExtensions;
using static UpdatedExtraSettings.Managers.ExtraManager;
using static UpdatedExtraSettings.Patches.ActionClasses.ChainedPuzzleActions;

namespace UpdatedExtraSettings.Patches
{
    [HarmonyPatch(typeof(CP_PlayerScanner), nameof(CP_PlayerScanner.StopScan))]
    public static class ScanSpeedInformation
    {
        public static void Postfix(CP_PlayerScanner __instance)
        {
            // Logs the first four entries of the scanner's speed array each time a scan stops.
            LogSource.LogDebug($"Scan Speeds: [{__instance.m_scanSpeeds[0]}] | [{__instance.m_scanSpeeds[1]}] | [{__instance.m_scanSpeeds[2]}] | [{__instance.m_scanSpeeds[3]}]");
        }
    }
    
    [HarmonyPatch(typeof(LG_SecurityDoor), nameof(LG_SecurityDoor.SetupChainedPuzzleLock))]
    class SecurityDoor_SetupForChainedPuzzleLock
    {
        /// <summary>
        /// Changes the ref puzzleDataId and returns true, so the original setup runs with the
        /// replacement ID. Configs are checked in order against the current value. If config A maps
        /// 10 to 20 and a later config B targets 20, B is applied as well.
        /// </summary>
        public static bool Prefix(ref uint puzzleDataId)
        {
            if (!RandomAlarmConfigSetup.EnabledConfigs.ContainsKey(MainLevelLayout)) return true;

            var configs = RandomAlarmConfigSetup.EnabledConfigs[MainLevelLayout];
            for (int i = 0; i < configs.Count; i++)
			{
                if (puzzleDataId == configs[i].ChainedPuzzleToChange)
				{
                    if (SNetwork.SNet.IsMaster) GetRandomID(configs[i].PossibleChainedPuzzleIDs);
                    puzzleDataId = SyncedUInt;
                    LogSource.LogDebug("Generating random uint from possible ids for ChainedPuzzleID: " + configs[i].ChainedPuzzleToChange + " New ID: " + puzzleDataId);
				}
			}
            return true;
        }
    }

    [HarmonyPatch(typeof(LG_SecurityDoor.LG_CheckpointScannerJob), nameof(LG_SecurityDoor.LG_CheckpointScannerJob.Build))]
    class SecurityDoor_Build
    {
        /// <summary>
        /// After the checkpoint scanner job builds, a matching door gets a new checkpoint puzzle,
        /// created from SyncedUInt at the door's puzzle start position. If
        /// GetChainedPuzzleStartPosition fails, the existing puzzle is left as it was.
        /// </summary>
        public static void Postfix(LG_SecurityDoor.LG_CheckpointScannerJob __instance)
        {
            if (!RandomAlarmConfigSetup.EnabledConfigs.ContainsKey(MainLevelLayout)) return;

            var configs = RandomAlarmConfigSetup.EnabledConfigs[MainLevelLayout];

            for (int i = 0; i < configs.Count; i++)
            {
                if (configs[i].CheckpointScanInfo.ChangeCheckpointScan && GetDoorByPlacement(configs[i].CheckpointScanInfo.DoorLocation) == __instance.m_door)
                {
                    if (SNetwork.SNet.IsMaster) GetRandomID(configs[i].CheckpointScanInfo.CheckpointChainedpuzzleIDs);

                    Vector3 position = new();
                    if (__instance.m_door.GetChainedPuzzleStartPosition(ref position))
                    {
                        // The old puzzle's solved callback is captured before the replacement,
                        // because the new instance would otherwise not carry it. It is reattached
                        // only on the master.
                        var action = __instance.m_door.m_checkpointPuzzle.OnPuzzleSolved;
                        __instance.m_door.m_checkpointPuzzle = ChainedPuzzleManager.
                            CreatePuzzleInstance(SyncedUInt, __instance.m_door.gameObject.GetComponentInParent<LG_Area>(), position, __instance.m_door.transform);

                        if (SNetwork.SNet.IsMaster)
                        {
                            __instance.m_door.m_checkpointPuzzle.OnPuzzleSolved += action;
                        }

                        LogSource.LogDebug("Generating random uint from possible ids for ChainedPuzzleID: " + configs[i].ChainedPuzzleToChange + " New ID: " + SyncedUInt + " | Changing checkpoint scan");
                    }
                }
            }
        }
    }

    [HarmonyPatch(typeof(LG_ComputerTerminalCommandInterpreter), nameof(LG_ComputerTerminalCommandInterpreter.ReceiveCommand))]
    class TerminalCommandInterpreter_RC_PF
    {
        /// <summary>
        /// Subscribers receive every command after the game's interpreter has handled it.
        /// </summary>
        public static Action<TERM_Command, string, string, string, LG_ComputerTerminalCommandInterpreter> OnCommandReceived;
        public static void Postfix(TERM_Command cmd, string inputLine, string param1, string param2, LG_ComputerTerminalCommandInterpreter __instance)
        {
            OnCommandReceived?.Invoke(cmd, inputLine, param1, param2, __instance);
        }
    }

    [HarmonyPatch(typeof(WorldEventManager), nameof(WorldEventManager.ExecuteEvent))]
    public static class WorldEventManager_ExecuteEvent
    {
        /// <summary>
        /// Custom event data runs on a coroutine, and the method returns true so the game's own
        /// handling of the same event still runs.
        /// </summary>
        public static bool Prefix(WardenObjectiveEventData eData, ref float currentDuration)
        {
            if (WardenEventExtensions.TryGetData(eData, out var eventData))
            {
                var type = (eCustomWardenEventType)eData.Type;
                CoroutineManager.StartCoroutine(ExecuteEvent(type, eventData, currentDuration).WrapToIl2Cpp());
            }

            LogSource.LogDebug("ExecuteEvent: Event Type: " + eData.Type);
            return true;
        }

        public static IEnumerator ExecuteEvent(eCustomWardenEventType type, ExtendedWardenData data, float currentDuration)
        {
            // Subtracts time already spent: Delay 5 with currentDuration 2 waits 3 seconds, while
            // currentDuration 7 clamps to 0 and runs at once.
            float seconds = MathF.Max(data.Delay - currentDuration, 0f);
            if (seconds > 0f)
                yield return new WaitForSeconds(seconds);

            // The condition is read after the wait, and a type with no entry in EventTypes does
            // nothing.
            if (WorldEventManager.GetCondition(data.Condition.ConditionIndex) == data.Condition.IsTrue)
            {
                if(EventTypes.TryGetValue(type, out var handler)) handler.Trigger(data);
            }
        }
    }


    [HarmonyPatch(typeof(WorldEventManager), nameof(WorldEventManager.ExecuteEvent_Internal))]
    public static class WorldEventManager_ExecuteEvent_Internal
    {
        public static void Prefix(WardenObjectiveEventData eData)
        {
            LogSource.LogDebug("ExecuteEvent_Internal: EventType: " + eData.Type.ToString());
        }
    }
}
