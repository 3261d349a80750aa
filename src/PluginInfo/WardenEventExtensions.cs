/*
 * Carries plugin-specific data alongside the game's WardenObjectiveEventData. PushData stores an
 * event and its ExtendedWardenData under a fresh integer key in WardenEvents and writes that key
 * into the event's Count field, so the key travels with the game object. TryGetData later reads
 * Count back to find the extended data. EventTypes maps each custom event type to the single
 * handler object that carries it out, while ExtendedWardenData and ExtraEventDataHeader hold the
 * shared and type-specific settings.
 */
using GameData;
using LevelGeneration;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UpdatedExtraSettings.ConfigFiles;
using UpdatedExtraSettings.GameScripts.Misc;
using UpdatedExtraSettings.Managers;
using UpdatedExtraSettings.Patches;
using UpdatedExtraSettings.Patches.ActionClasses;
using UpdatedExtraSettings.PluginInfo.Handlers;
using WardenEventInfo = UpdatedExtraSettings.ConfigFiles.WardenEventInfo;

namespace UpdatedExtraSettings.PluginInfo
{
    public static class WardenEventExtensions
    {
        /// <summary>
        /// Keyed by the value written into each event's Count field.
        /// </summary>
        public static Dictionary<int, EventDataHolder> WardenEvents = new();
        /// <summary>
        /// There is one shared handler instance per custom type, and a type missing from this table
        /// has no handler to look up.
        /// </summary>
        public static Dictionary<eCustomWardenEventType, ICustomEventHandler> EventTypes = new()
        {
            {eCustomWardenEventType.TogglePowerZone , new PowerZoneEventHandler() },
            {eCustomWardenEventType.ActivatePortal , new PortalActivatorEventHandler() },
            {eCustomWardenEventType.ToggleCameraShake, new ToggleCameraShakeEventHandler() },
            {eCustomWardenEventType.ToggleFakeEndScreen, new ToggleFakeEndScreen() },
            {eCustomWardenEventType.InstantLoss, new ToggleInstantLoss() },
            {eCustomWardenEventType.CreateNavMarker, new ToggleNavMarker() },
            {eCustomWardenEventType.ToggleFadout, new ToggleFadout() },
            {eCustomWardenEventType.StopPlayerMovement, new TogglePlayerMovement() },
            {eCustomWardenEventType.ProperSubtitle, new ProperSubtitles() },
            {eCustomWardenEventType.ProperSubObjective, new ProperSubObjectives() },
            {eCustomWardenEventType.CleanupEnemiesInZone, new CleanupEnemiesInZoneEventHandler() },
            {eCustomWardenEventType.AddLogToTerminal, new AddLogToTerminalEventHandler() },
            {eCustomWardenEventType.ToggleTerminalCommand, new ToggleTerminalCommandEventHandler() },
            {eCustomWardenEventType.WarpSinglePlayer, new WarpSinglePlayerEventHandler() },
            {eCustomWardenEventType.EditPlayerInventory, new EditPlayerInventoryEventHandler() },
            {eCustomWardenEventType.TurnOffLightsInDimension, new TurnOffLightsInDimensionEventHandler() },
            {eCustomWardenEventType.ToggleBlindPlayer, new ToggleBlindPlayerEventHandler() },
        };
        /// <summary>
        /// Keys start at int.MinValue, so the first push gets -2147483648 and the second
        /// -2147483647. An event that was never pushed and has a non-negative Count finds no entry
        /// unless more than 2^31 pushes have occurred.
        /// </summary>
        private static int _key = int.MinValue;

        public static void PushData(this GameData.WardenObjectiveEventData data, ExtendedWardenData extendedData)
        {
            WardenEvents[_key] = new EventDataHolder(data, extendedData);
            // Whatever value Count held before is replaced by the key.
            data.Count = _key;
            _key++;

            PluginSetup.LogSource.LogDebug($"WardenEventExtensions: PushData has been called! \nType: {data.Type}\nHas Custom Data: {extendedData.ExtraData != null }");
        }
        /// <summary>
        /// This returns true only when the event was pushed and its stored extended data is
        /// non-null; a holder whose extendedData is null still yields false.
        /// </summary>
        public static bool TryGetData(GameData.WardenObjectiveEventData eventData, out ExtendedWardenData extendedData)
        {
            if (WardenEvents.TryGetValue(eventData.Count, out var holder))
            {
                extendedData = holder.extendedData;
                return extendedData != null;
            }
            else
            {
                extendedData = null;
                return false;
            }
        }
    }
    /// <summary>
    /// Settings carried by one custom event alongside the game's own event data, with ExtraData
    /// holding the optional type-specific blocks.
    /// </summary>
    public class ExtendedWardenData
    {
        public eCustomWardenEventType Type { get; set; }
        public eDimensionIndex DimensionIndex { get; set; }
        public LG_LayerType Layer { get; set; }
        public eLocalZoneIndex LocalIndex { get; set; }
        public int GenTermIndex { get; set; }
        public bool IsReactorTerminal { get; set; }
        public Vector3 Position { get; set; }
        public float Delay { get; set; }
        public float Duration { get; set; }
        public Localization.LocalizedText WardenIntel { get; set; }
        public Localization.LocalizedText CustomSubObjectiveHeader { get; set; }
        public Localization.LocalizedText CustomSubObjective { get; set; }
        public Localization.LocalizedText SoundSubtitle { get; set; }
        public TERM_Command TerminalCommand { get; set; }
        public TERM_CommandRule TerminalCommandRule { get; set; }
        /// <summary>
        /// The default is ConditionIndex -1 with IsTrue false, so an event built without a
        /// condition gets this pair rather than null.
        /// </summary>
        public WorldEventConditionPair Condition { get; set; } = new()
        {
            ConditionIndex = -1,
            IsTrue = false
        };
        public bool Enabled { get; set; }
        public ExtraEventDataHeader ExtraData { get; set; }
    }
    /// <summary>
    /// Each property defaults to null, and a single event may fill any of them.
    /// </summary>
    public class ExtraEventDataHeader
    {
        public WardenEventInfo.PowerZoneWardenInfo PowerZoneInfo { get; set; }
        public WardenEventInfo.PortalWardenInfo PortalInfo { get; set; }
        public WardenEventInfo.CameraShakeInfo CameraShakeInfo { get; set; }
        public WardenEventInfo.NavMarkerInfo NavMarkerInfo { get; set; }
        public WardenEventInfo.TerminalLogInfo TerminalLogInfo { get; set; }
        public WardenEventInfo.WarpSinglePlayerInfo SinglePlayerWarpInfo { get; set; }
        public WardenEventInfo.PlayerInventoryEditInfo InventoryEditInfo { get; set; }
    }
    /// <summary>
    /// Pairs the game's event with its extension, so both the original object and the extended data
    /// can be reached from the key.
    /// </summary>
    public class EventDataHolder
    {
        public GameData.WardenObjectiveEventData original;
        public ExtendedWardenData extendedData;

        public EventDataHolder(GameData.WardenObjectiveEventData original, ExtendedWardenData extendedData)
        {
            this.original = original;
            this.extendedData = extendedData;
        }
    }
}
