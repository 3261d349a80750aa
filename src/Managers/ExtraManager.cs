/*
 * Static helpers that find zones, terminals and security doors on the current floor by dimension,
 * layer and zone index. They also pick weighted random puzzle IDs, and they write objective texts
 * both to the in-game HUD and to the menu's objectives page. SyncedNumber and SyncedUInt are set
 * here on the local side and by the handlers that NetworkTransmission registers for
 * "Sync_RandomNumber" and "Sync_RandomUInt", so every player reads the same values. The lookups
 * ignore whether TryGetZoneByLocalIndex succeeded, so callers must pass a zone that exists.
 */
using System.Linq;
using CellMenu;
using ChainedPuzzles;
using GameData;
using LevelGeneration;
using TMPro;
using static UpdatedExtraSettings.ConfigFiles.Extras;
using UpdatedExtraSettings.Patches;
using static UpdatedExtraSettings.PluginInfo.PluginSetup;

namespace UpdatedExtraSettings.Managers;

// -------------------------------------------------- MY MANAGER -------------------------------------------------- //
public static class ExtraManager
{
    /// <summary>
    /// Empty payload sent with the checkpoint sync events, which carry no data of their own.
    /// </summary>
    public static DummyStruct DummyStruct = new DummyStruct();

    /// <summary>
    /// Used only by GetRandomID; SyncGenerateRandomNumber draws from UnityEngine.Random instead.
    /// </summary>
    private static System.Random random = new();

    /// <summary>
    /// Written on the master by SyncGenerateRandomNumber and on other players by the
    /// "Sync_RandomNumber" handler.
    /// </summary>
    public static int SyncedNumber;
    /// <summary>
    /// Holds the last weighted pick, or 0 when GetRandomID found nothing to choose.
    /// </summary>
    public static uint SyncedUInt;


    public static uint MainLevelLayout => RundownManager.ActiveExpedition.LevelLayoutData; //Get Main Level ID

    // Returns true if terminal has matching zone
    public static bool DoesObjectiveMatch((eDimensionIndex DimensionIndex, LG_LayerType Layer, eLocalZoneIndex ZoneIndex) objectiveInfo, (eDimensionIndex DimensionIndex, LG_LayerType Layer, eLocalZoneIndex ZoneIndex) configData)
    {
        // All three fields must be equal; a match on zone index alone in another layer or
        // dimension is false.
        return objectiveInfo.DimensionIndex == configData.DimensionIndex && objectiveInfo.Layer == configData.Layer && objectiveInfo.ZoneIndex == configData.ZoneIndex;
    }

    // Get a random uint by its weighted chance
    public static uint GetRandomID(List<WeightedItem> weightedItems)
    {
        // Example: weights 1 and 3 give a total of 4, so randomFloat falls in [0, 4); below 1
        // picks the first item, 1 up to 4 picks the second.
        float totalWeight = weightedItems.Sum(item => item.weight);
        float randomFloat = (float)random.NextDouble() * totalWeight;
        float cumulativeWeight = 0f;

        foreach (WeightedItem item in weightedItems)
        {
            cumulativeWeight += item.weight;
            // An item with weight 0 never adds to the running sum, so it can never be the first
            // one to pass this test.
            if (randomFloat < cumulativeWeight)
            {
                // The pick is stored locally and broadcast from whoever calls this, with no master
                // check as in SyncGenerateRandomNumber.
                SetSyncedUIntValue(item.puzzleID);
                GTFO.API.NetworkAPI.InvokeEvent<uint>("Sync_RandomUInt", item.puzzleID); //Sync this random number to the other players
                return item.puzzleID;
            }
        }

        // Reached for an empty list or a total weight of 0, where randomFloat is 0 and 0 < 0
        // fails; this result is not broadcast.
        SyncedUInt = 0;
        return 0;
    }

    // Stores the synced uint value
    public static void SetSyncedUIntValue(uint value)
    {
        SyncedUInt = value;
        LogSource.LogDebug("Syncing the uint value");
    }

    public static void CallWardenEventsFromList(this List<WardenObjectiveEventData> events)
    {
        if (events.Count == 0) return;

        foreach (WardenObjectiveEventData wardenEvent in events)
        {
            // Events run one by one in list order.
            WardenObjectiveManager.CheckAndExecuteEventsOnTrigger(wardenEvent);
        }
    }

    // Generate a number then sync it with the other players
    public static void SyncGenerateRandomNumber(int min, int max)
    {
        // Only the master rolls; other players receive the value through the "Sync_RandomNumber"
        // handler.
        if (!SNetwork.SNet.IsMaster) return;

        // The int overload of Range excludes max, so min 1 and max 4 yield 1, 2 or 3.
        int randomNumber = UnityEngine.Random.Range(min, max);
        SyncedNumber = randomNumber;

        GTFO.API.NetworkAPI.InvokeEvent<int>("Sync_RandomNumber", randomNumber); //Sync this random number to the other players
        LogSource.LogDebug("Generating Random Number!");
    }

    // Sets the main and sub objective texts at the same time
    public static void SetSubAndMainObjective(string main, string sub, LG_LayerType layer)
    {
        SetMainObjective(main, layer);
        SetSubObjective(sub, layer);
    }

    // Sets the main objectives text
    public static void SetMainObjective(string text, LG_LayerType layerType)
    {
        // Layer types other than these three keep the text without a prefix.
        switch (layerType)
        {
            case LG_LayerType.MainLayer:
                text = "[MAIN] " + text;
                break;

            case LG_LayerType.SecondaryLayer:
                text = "[SECONDARY] " + text;
                break;

            case LG_LayerType.ThirdLayer:
                text = "[OVERLOAD] " + text;
                break;

            default:
                break;
        }

        // The HUD line always uses the first progression objective, whatever layer is passed; only
        // the menu write below depends on layerType.
        GuiManager.PlayerLayer.m_wardenObjective.m_progressionObjectives[0].m_header.text = text;

        // The last page of the main menu is taken as the objectives page.
        CM_PageObjectives pageObjectives = GuiManager.MainMenuLayer.m_pages[GuiManager.MainMenuLayer.m_pages.Count - 1].Cast<CM_PageObjectives>();
        pageObjectives.m_objectivePerLayer[layerType].m_progressionObjectives[0].m_header.text = text;
    }

    // Sets the sub objectives text
    public static void SetSubObjective(string text, LG_LayerType layerType)
    {
        // Same two targets as SetMainObjective, but the body text rather than the header, and with
        // no layer prefix.
        GuiManager.PlayerLayer.m_wardenObjective.m_progressionObjectives[0].m_text.text = text;

        CM_PageObjectives pageObjectives = GuiManager.MainMenuLayer.m_pages[GuiManager.MainMenuLayer.m_pages.Count - 1].Cast<CM_PageObjectives>();
        pageObjectives.m_objectivePerLayer[layerType].m_progressionObjectives[0].m_text.text = text;
    }

    // Just a helper method to get a terminal from a zone instead of just using 0 as zone index.
    public static LG_ComputerTerminal GetTerminalFromIndex(eDimensionIndex dimensionIndex, LG_LayerType layerType, eLocalZoneIndex zoneIndex, int terminalIndex)
    {
        // The zone must exist and terminalIndex must lie in 0 to GetMaxTerminalsInZone minus 1.
        Builder.CurrentFloor.TryGetZoneByLocalIndex(dimensionIndex, layerType, zoneIndex, out LG_Zone zone);
        return zone.TerminalsSpawnedInZone[terminalIndex];
    }

    public static LG_ComputerTerminal GetTerminalFromIndex(Placements placement, int terminalIndex)
    {
        Builder.CurrentFloor.TryGetZoneByLocalIndex(placement.DimensionIndex, placement.Layer, placement.ZoneIndex, out LG_Zone zone);
        return zone.TerminalsSpawnedInZone[terminalIndex];
    }

    public static LG_SecurityDoor GetDoorByPlacement(eDimensionIndex dimensionIndex, LG_LayerType layerType, eLocalZoneIndex zoneIndex)
    {
        Builder.CurrentFloor.TryGetZoneByLocalIndex(dimensionIndex, layerType, zoneIndex, out LG_Zone zone);
        // Takes the door spawned on the gate stored as the zone's source gate; TryCast gives null
        // if that door is not a security door.
        return zone.m_sourceGate.SpawnedDoor.TryCast<LG_SecurityDoor>();
    }

    public static LG_SecurityDoor GetDoorByPlacement(Placements placement)
    {
        Builder.CurrentFloor.TryGetZoneByLocalIndex(placement.DimensionIndex, placement.Layer, placement.ZoneIndex, out LG_Zone zone);
        return zone.m_sourceGate.SpawnedDoor.TryCast<LG_SecurityDoor>();
    }

    public static LG_Zone GetZone(eDimensionIndex dimensionIndex, LG_LayerType layerType, eLocalZoneIndex zoneIndex)
    {
        Builder.CurrentFloor.TryGetZoneByLocalIndex(dimensionIndex, layerType, zoneIndex, out LG_Zone zone);
        return zone;
    }

    public static LG_Zone GetZone(Placements placement)
    {
        // Only this overload checks for a null placement; it logs the problem and returns null.
        if (placement == null)
        {
            LogSource.LogError("ERROR: PLACEMENT SETTINGS WERE NULL");
            return null;
        }

        Builder.CurrentFloor.TryGetZoneByLocalIndex(placement.DimensionIndex, placement.Layer, placement.ZoneIndex, out LG_Zone zone);
        return zone;
    }

    public static int GetMaxTerminalsInZone(eDimensionIndex dimensionIndex, LG_LayerType layerType, eLocalZoneIndex zoneIndex)
    {
        Builder.CurrentFloor.TryGetZoneByLocalIndex(dimensionIndex, layerType, zoneIndex, out LG_Zone zone);
        // The upper bound for the terminalIndex passed to GetTerminalFromIndex.
        return zone.TerminalsSpawnedInZone.Count;
    }

    public static int GetMaxTerminalsInZone(Placements placement)
    {
        Builder.CurrentFloor.TryGetZoneByLocalIndex(placement.DimensionIndex, placement.Layer, placement.ZoneIndex, out LG_Zone zone);
        return zone.TerminalsSpawnedInZone.Count;
    }

    public static WardenObjectiveDataBlock? GetWardenObjectiveDataForLayer(LG_LayerType layer, int objectiveIndex)
    {
        // Null when the manager has no objective data for that layer and index.
        if (WardenObjectiveManager.TryGetWardenObjectiveDataForLayer(layer, objectiveIndex, out WardenObjectiveDataBlock wardenObjective))
            return wardenObjective;
        else
            return null;
    }

    public static WardenObjectiveDataBlock? GetWardenObjectiveDataForLayer(LG_LayerType layer)
    {
        // Uses the layer's current chain index from the objective state, so the result follows the
        // chain as it advances.
        if (WardenObjectiveManager.TryGetWardenObjectiveDataForLayer
            (layer, (int)WardenObjectiveManager.CurrentState.GetChainIndexForLayer(layer), out WardenObjectiveDataBlock wardenObjective))
            return wardenObjective;
        else
            return null;
    }

    public static bool IsSinglePlayer()
    {
        List<bool> result = new List<bool>();
        foreach (var item in SNetwork.SNet.Slots.PlayerSlots)
        {
            if (item.player.IsBot)
                result.Add(true);
        }

        // True when every slot but one holds a bot, e.g. 4 slots with 3 bots gives 3 == 3.
        return result.Count == SNetwork.SNet.Slots.PlayerSlots.Length - 1;
    }
}
