/*
 * Harmony hooks on the terminal uplink commands and on the terminal update loop. Every prefix here
 * returns true without touching its arguments or __result, so each original method runs exactly as
 * before. The Update postfix has an empty body. Together the patches attach to these methods but
 * leave their behaviour unchanged.
 */
using HarmonyLib;
using LevelGeneration;
using SNetwork;
using System;
using UnityEngine;
using static UpdatedExtraSettings.PluginInfo.PluginSetup;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using ChainedPuzzles;
using UpdatedExtraSettings.PluginInfo;
using UpdatedExtraSettings.ConfigFiles;
using Random = UnityEngine.Random;
using Enemies;
using UpdatedExtraSettings.Managers.ScanManagers;
using UpdatedExtraSettings.GameScripts;

namespace UpdatedExtraSettings.Patches.TerminalUplinkPatches
{
    [HarmonyPatch(typeof(LG_ComputerTerminalCommandInterpreter), nameof(LG_ComputerTerminalCommandInterpreter.TerminalCorruptedUplinkConfirm))]
    class TerminalCommandInt_CorruptedUplinkConfirm
    {
        /// <summary>
        /// Returning true lets the corrupted-uplink confirm command run normally, and its result
        /// comes from the original method.
        /// </summary>
        public static bool Prefix(LG_ComputerTerminalCommandInterpreter __instance, string param1, string param2, ref bool __result)
        {
            return true;
        }
    }

    [HarmonyPatch(typeof(LG_ComputerTerminalCommandInterpreter), nameof(LG_ComputerTerminalCommandInterpreter.TerminalCorruptedUplinkConnect))]
    class TerminalCommandInt_CorruptedUplinkConnect
    {
        /// <summary>
        /// Passes through to the original corrupted-uplink connect without changes.
        /// </summary>
        public static bool Prefix(LG_ComputerTerminalCommandInterpreter __instance, string param1, string param2, ref bool __result)
        {
            return true;
        }
    }

    [HarmonyPatch(typeof(LG_ComputerTerminalCommandInterpreter), nameof(LG_ComputerTerminalCommandInterpreter.TerminalUplinkSequenceOutputs))]
    class TerminalCommandInt_SequenceOutputs
    {
        /// <summary>
        /// Returning true leaves the uplink sequence output for both normal and corrupted uplinks
        /// to the game.
        /// </summary>
        public static bool Prefix(LG_ComputerTerminal terminal, bool corrupted)
        {
            return true;
        }
    }

    [HarmonyPatch(typeof(LG_ComputerTerminalCommandInterpreter), nameof(LG_ComputerTerminalCommandInterpreter.StartTerminalUplinkSequence))]
    class TerminalCommandInt_StartUplink
    {
        /// <summary>
        /// The default of false for corrupted matches the patched method's parameter. Returning
        /// true starts the sequence unchanged.
        /// </summary>
        public static bool Prefix(LG_ComputerTerminalCommandInterpreter __instance, string uplinkIp, bool corrupted = false)
        {
            return true;
        }
    }


    [HarmonyPatch(typeof(LG_ComputerTerminalCommandInterpreter), nameof(LG_ComputerTerminalCommandInterpreter.TerminalUplinkConnect))]
    class TerminalCommandInt_UplinkConnect
    {
        /// <summary>
        /// Passes through to the original uplink connect command.
        /// </summary>
        public static bool Prefix(LG_ComputerTerminalCommandInterpreter __instance, string param1, string param2, ref bool __result)
        {
            return true;
        }
    }

    [HarmonyPatch(typeof(LG_ComputerTerminalCommandInterpreter), nameof(LG_ComputerTerminalCommandInterpreter.TerminalUplinkVerify))]
    class TerminalCommandInt_UplinkVerify
    {
        /// <summary>
        /// Passes through to the original uplink verify command, and __result is set only by the
        /// game.
        /// </summary>
        public static bool Prefix(LG_ComputerTerminalCommandInterpreter __instance, string param1, string param2, ref bool __result)
        {
            return true;
        }
    }


    [HarmonyPatch(typeof(LG_ComputerTerminal), nameof(LG_ComputerTerminal.Update))]
    class Terminal_Update
    {
        /// <summary>
        /// Runs after every terminal Update but performs no work.
        /// </summary>
        public static void Postfix(LG_ComputerTerminal __instance)
		{
		}
	}
}
