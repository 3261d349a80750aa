// Stand-in for the game's managers (game states, checkpoints, rundown, warden objective, world events,
// environment lights, elevator, game start) and its items (consumables, sentry guns, item replication).
using System.Collections;
using System.Runtime.CompilerServices;
using AIGraph;
using GameData;
using Gear;
using LevelGeneration;
using Player;
using UnityEngine;

public enum eGameStateName { Startup, Lobby, Generating, ReadyToStartLevel, InLevel, Hibernate, ExpeditionSuccess = 14, ExpeditionFail = 15 }

public static class GameStateManager
{
    public static eGameStateName CurrentStateName = eGameStateName.Startup;

    public static void ChangeState(eGameStateName state)
    {
        CurrentStateName = state;
        Screen.Show("Game", $"state {state}");
        if (state == eGameStateName.InLevel) GTFO.API.LevelAPI.InvokeEnterLevel();
    }
}

/// <summary>Checkpoints keep the terminals' used commands; a reload brings them back.</summary>
public static class CheckpointManager
{
    public static int CheckpointUsage;
    static readonly Dictionary<LG_ComputerTerminal, List<TERM_Command>> usedCommands = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void StoreCheckpoint()
    {
        usedCommands.Clear();
        foreach (var terminal in UnityEngine.Object.FindObjectsOfType<LG_ComputerTerminal>()) usedCommands[terminal] = terminal.m_stateReplicator.m_currentState.UsedCommands.ToList();
        Screen.Show("Checkpoint", "checkpoint stored");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ReloadCheckpoint()
    {
        CheckpointUsage++;
        foreach (var (terminal, used) in usedCommands.Where(t => t.Key))
        {
            terminal.m_stateReplicator.m_currentState.UsedCommands.Clear();
            terminal.m_stateReplicator.m_currentState.UsedCommands.AddRange(used);
        }
        Screen.Show("Checkpoint", "checkpoint reloaded");
    }
}

public class ExpeditionDescriptive
{
    public string PublicName = "Custom Expedition";
}

public class ExpeditionInTierData
{
    public uint LevelLayoutData;
    public ExpeditionDescriptive Descriptive = new();
    public string GetShortName(int index) => $"R1{(char)('A' + index)}1";
}

public struct pActiveExpedition
{
    public int expeditionIndex;
}

public static class RundownManager
{
    public static ExpeditionInTierData ActiveExpedition = new();
    public static pActiveExpedition GetActiveExpeditionData() => default;
    static bool HasLayer(ExpeditionInTierData data, LG_LayerType layer) => LevelLayoutDataBlock.GetBlock(data.LevelLayoutData)?.Zones.Any(z => z.Layer == layer) ?? false;
    public static bool HasSecondaryLayer(ExpeditionInTierData data) => HasLayer(data, LG_LayerType.SecondaryLayer);
    public static bool HasThirdLayer(ExpeditionInTierData data) => HasLayer(data, LG_LayerType.ThirdLayer);
}

public class iWardenObjectiveItem : Il2CppSystem.Object
{
    public iWardenObjectiveItem(IntPtr pointer) : base(pointer) { }
}

public class pWardenObjectiveState
{
    public eWardenObjectiveStatus main_status, second_status, third_status;
    public int GetChainIndexForLayer(LG_LayerType layer) => 0;
}

public class WardenObjectiveManager : MonoBehaviour
{
    public static WardenObjectiveManager Current;
    public static pWardenObjectiveState CurrentState = new();

    public static void CheckAndExecuteEventsOnTrigger(WardenObjectiveEventData eventToTrigger) => WorldEventManager.ExecuteEvent(eventToTrigger, 0f);

    /// <summary>
    /// This stub runs every event in the list and ignores trigger and ignoreTrigger, unlike the
    /// game, which runs only the events whose trigger matches the one given unless ignoreTrigger is
    /// set.
    /// </summary>
    public static void CheckAndExecuteEventsOnTrigger(List<WardenObjectiveEventData> events, eWardenObjectiveEventTrigger trigger, bool ignoreTrigger)
    {
        foreach (var e in events) CheckAndExecuteEventsOnTrigger(e);
    }

    /// <summary>
    /// This stub returns the text unchanged, unlike the game, which replaces the placeholder tags
    /// in the text with values from the level's objective chain.
    /// </summary>
    public static string ReplaceFragmentsInString(LG_LayerType layer, int chainIndex, string text, bool takenPos = false) => text;
    public static int GetCurrentChainIndex(LG_LayerType layer) => 0;

    public static bool TryGetWardenObjectiveDataForLayer(LG_LayerType layer, int chainIndex, out WardenObjectiveDataBlock data)
    {
        data = WardenObjectiveDataBlock.GetAllBlocks().FirstOrDefault();
        return data != null;
    }

    public static void UpdateSyncCustomSubObjective(Localization.LocalizedText header, Localization.LocalizedText body) =>
        Screen.Show("Objective", $"progression: {header} {body}".TrimEnd());

    public static void AddObjectiveItemAsRequiredForExitScan(bool required, iWardenObjectiveItem item) =>
        Screen.Show("Objective", "an item is required for the exit scan");

    public void AttemptInteract(pWardenObjectiveInteraction interaction)
    {
        switch (interaction.inLayer)
        {
            case LG_LayerType.MainLayer: CurrentState.main_status = eWardenObjectiveStatus.WardenObjective_Solved; break;
            case LG_LayerType.SecondaryLayer: CurrentState.second_status = eWardenObjectiveStatus.WardenObjective_Solved; break;
            default: CurrentState.third_status = eWardenObjectiveStatus.WardenObjective_Solved; break;
        }
        Screen.Show("Objective", $"{interaction.inLayer} objective completed ({interaction.type})");
    }
}

public class WorldEventManager
{
    public static WorldEventManager Current = new();
    public Dictionary<string, LG_WorldEventObject> m_uniqueWorldEventObjectMap = new();
    static readonly Dictionary<int, bool> conditions = new();

    public static void RegisterWorldEventObject(LG_WorldEventObject worldEventObject) => Current.m_uniqueWorldEventObjectMap[worldEventObject.name] = worldEventObject;

    public static bool GetCondition(int index) => conditions.TryGetValue(index, out var value) && value;

    /// <summary>Runs the event after its delay.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ExecuteEvent(WardenObjectiveEventData eData, float currentDuration = 0f) => EngineLoop.Start(Delayed(eData, currentDuration));

    static IEnumerator Delayed(WardenObjectiveEventData eData, float currentDuration)
    {
        if (eData.Delay - currentDuration > 0f) yield return new WaitForSeconds(eData.Delay - currentDuration);
        ExecuteEvent_Internal(eData);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ExecuteEvent_Internal(WardenObjectiveEventData eData)
    {
        if (eData.WardenIntel != null && eData.WardenIntel.ToString().Length > 0) GuiManager.PlayerLayer.m_wardenIntel.ShowSubObjectiveMessage("", eData.WardenIntel.ToString());
        switch (eData.Type)
        {
            case eWardenObjectiveEventType.SetWorldEventCondition:
                conditions[eData.Condition.ConditionIndex] = eData.Condition.IsTrue;
                Screen.Show("Warden event", $"condition {eData.Condition.ConditionIndex} is {eData.Condition.IsTrue}");
                break;
            default:
                if (Enum.IsDefined(eData.Type)) Screen.Show("Warden event", $"{eData.Type} in {eData.DimensionIndex} {eData.Layer} {eData.LocalIndex}");
                break;
        }
    }
}

public struct pLightSequenceData { }

public static class EnvironmentStateManager
{
    public static void AttemptSetExpeditionLightModeInZone(GlobalZoneIndex zone, bool on, pLightSequenceData sequence)
    {
        if (Builder.CurrentFloor.TryGetZoneByLocalIndex(zone.Dimension, zone.Layer, zone.Zone, out var lgZone)) lgZone.SetLightsInZone(on);
    }
}

public class ElevatorShaftLanding : MonoBehaviour
{
    public static ElevatorShaftLanding Current;
    public CellSoundPlayer m_sound = new(Vector3.zero);
}

public class CameraShakeEffect : MonoBehaviour
{
    public float Radius, Duration, Amplitude, Frequency;
    public bool PlayOnEnable, directional;
    public void Play() => Screen.Show("Camera", $"camera shakes for {Duration} s (amplitude {Amplitude}, frequency {Frequency}, radius {Radius})");
}

public class StartMainGame : MonoBehaviour
{
    /// <summary>The game starts: its managers come up and the game data is read.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        WardenObjectiveManager.Current = new GameObject("WardenObjectiveManager").AddComponent<WardenObjectiveManager>();
        ElevatorShaftLanding.Current = new GameObject("ElevatorShaftLanding").AddComponent<ElevatorShaftLanding>();
        GameDataInit.Initialize(MTFO.Managers.ConfigManager.CustomPath);
        GameStateManager.ChangeState(eGameStateName.Lobby);
    }

    /// <summary>Boots the game: game start, then the asset bundles the mods ship.</summary>
    public static void Boot()
    {
        new GameObject("StartMainGame").AddComponent<StartMainGame>().Awake();
        GTFO.API.AssetAPI.LoadAssetBundles();
    }
}

public enum ItemMode { Pickup, World, Instance }

public class ItemReplicator
{
    internal Item item;
    public void Despawn()
    {
        Screen.Show("Item", $"{item.name} despawned");
        UnityEngine.Object.Destroy(item.gameObject);
    }
}

public class ReplicationWrapper
{
    public ItemReplicator Replicator;
}

public class Item : MonoBehaviour
{
    public Item() { }
    public Item(IntPtr pointer) : base(pointer) { }
    public ItemDataBlock ItemDataBlock;
    public PlayerAgent Owner;
    public ReplicationWrapper ReplicationWrapper = new();
    public ItemReplicator Replicator => ReplicationWrapper.Replicator;

    /// <summary>The local player throws a consumable of the item; it lands at the given point.</summary>
    public static void ThrowConsumable(uint itemId, Vector3 landAt)
    {
        var path = GTFO.API.PrefabAPI.ConsumableInstances.Keys.First();
        var go = Instantiate(GTFO.API.AssetAPI.GetLoadedAsset<GameObject>(path));
        var item = go.GetComponent<Item>();
        item.ItemDataBlock = ItemDataBlock.GetBlock(itemId);
        item.Owner = PlayerManager.GetLocalPlayerAgent();
        item.ReplicationWrapper.Replicator = new ItemReplicator { item = item };
        go.transform.position = item.Owner.transform.position;
        Screen.Show("Item", $"{item.ItemDataBlock?.publicName ?? go.name} thrown");
        EngineLoop.Step(0f);
        go.transform.position = landAt;
        go.SendMessage("OnCollisionEnter", new Collision { contacts = new[] { new ContactPoint { point = landAt } } });
    }
}

namespace Gear
{
    public class ConsumableInstance : Item
    {
        public ConsumableInstance(IntPtr pointer) : base(pointer) { }
    }
}

public struct pGearSpawnData
{
    public GearIDRange gearIDRange;
    public AIGraph.pCourseNode courseNode;
    public Vector3 position;
    public float ammo, ammoMax;
}

public class SentryGunSync
{
    public void OnSpawn(pGearSpawnData spawnData) { }
}

public class SentryGunInstance : Item
{
    public float Ammo;
    public AIG_CourseNode CourseNode;
    public PlayerBackpack m_belongsToBackpack;
    public SentryGunSync m_sync = new();
    public Interact_Base m_interactPickup;
    public LG_PlaceNavMarkerOnGO m_navMarkerPlacer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawn(pGearSpawnData spawnData)
    {
        spawnData.courseNode.TryGet(ref CourseNode);
        m_belongsToBackpack = PlayerBackpackManager.LocalBackpack;
    }

    /// <summary>Fires at what it sees: one shot a frame while it has targets.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        var target = CourseNode?.m_enemiesInNode.FirstOrDefault();
        if (target == null || Ammo <= 0f) return;
        Ammo -= 1f;
        target.Damage.MeleeDamage(5f, null, target.Position, Vector3.forward, 0, 1f, 1f, 1f, 1f, false, default, 0u);
    }
}

public static class ItemReplicationManager
{
    /// <summary>Spawns gear in the world; a sentry gun takes its item data block from the gear's base item (component 1).</summary>
    public static Item SpawnGear(GearIDRange gear, Item source, ItemMode mode, Vector3 position, Quaternion rotation, AIG_CourseNode node, PlayerAgent owner, float ammo, float ammoMax)
    {
        var sentry = new GameObject(gear.PublicName).AddComponent<SentryGunInstance>();
        sentry.transform.position = position;
        sentry.transform.rotation = rotation;
        sentry.ReplicationWrapper.Replicator = new ItemReplicator { item = sentry };
        var comps = Newtonsoft.Json.Linq.JObject.Parse(gear.Json).SelectToken("Packet.Comps")?.Children<Newtonsoft.Json.Linq.JProperty>().Select(p => p.Value).OfType<Newtonsoft.Json.Linq.JObject>();
        var itemId = (uint?)comps?.FirstOrDefault(c => (int?)c["c"] == 1)?["v"] ?? 0;
        sentry.ItemDataBlock = ItemDataBlock.GetBlock(itemId) ?? new ItemDataBlock();
        sentry.Ammo = ammo;
        sentry.m_interactPickup = sentry.gameObject.AddComponent<Interact_Base>();
        sentry.m_navMarkerPlacer = sentry.gameObject.AddComponent<LG_PlaceNavMarkerOnGO>();
        Screen.Show("Item", $"{gear.PublicName} spawned at {position} with {ammo}/{ammoMax} ammo, in {node.m_area.name}");
        sentry.OnSpawn(new pGearSpawnData { gearIDRange = gear, courseNode = new AIGraph.pCourseNode(node), position = position, ammo = ammo, ammoMax = ammoMax });
        return sentry;
    }
}
