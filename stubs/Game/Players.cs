// Stand-in for the game's players, network session and gear (Player, SNetwork, Gear, Agents): one local
// player who is the host, with a backpack of gear and pocket items; the other slots are empty.
using System.Runtime.CompilerServices;
using AIGraph;
using GameData;
using Player;
using UnityEngine;

namespace Agents
{
    public enum AgentMode { Off, Agressive, Patrolling, Scout, Hibernate }

    public class Agent : MonoBehaviour
    {
        public AIG_CourseNode CourseNode;
        public Vector3 Position => transform.position;
        public AIG_CourseNode GetCourseNode() => CourseNode;
        public eDimensionIndex DimensionIndex => CourseNode.m_dimension.DimensionIndex;
    }
}

namespace SNetwork
{
    public class SNet_Player
    {
        public string NickName;
        public bool IsBot;
        public bool IsInSlot = true;
        public Agents.Agent PlayerAgent;
    }

    public class SNet_Slot
    {
        public SNet_Player player;
        public override string ToString() => $"SNet_Slot({player?.NickName ?? "empty"})";
    }

    public class SNet_PlayerSlotManager
    {
        public SNet_Slot[] PlayerSlots = { new(), new(), new(), new() };
        public List<SNet_Player> SlottedPlayers => PlayerSlots.Where(s => s.player != null).Select(s => s.player).ToList();
    }

    public static class SNet
    {
        /// <summary>
        /// IsMaster is a plain field fixed at true, so code here always runs as the host; in the
        /// game it is true only on the host of the session and false on clients.
        /// </summary>
        public static bool IsMaster = true;
        public static SNet_PlayerSlotManager Slots = new();
    }
}

namespace Gear
{
    /// <summary>A gear set, as its gear JSON.</summary>
    public class GearIDRange : Il2CppSystem.Object
    {
        public readonly string Json;
        public GearIDRange(string json) => Json = json;
        public string PublicName => Newtonsoft.Json.Linq.JObject.Parse(Json)["Name"]?.ToString() ?? Json;
        public static bool operator ==(GearIDRange a, GearIDRange b) => a?.Json == b?.Json;
        public static bool operator !=(GearIDRange a, GearIDRange b) => !(a == b);
        public override bool Equals(object obj) => obj is GearIDRange g && g == this;
        public override int GetHashCode() => Json?.GetHashCode() ?? 0;
        public override string ToString() => PublicName;
    }

    public static class GearManager
    {
        /// <summary>The gear sets of a slot, in data block order.</summary>
        public static GearIDRange[] GetAllGearForSlot(InventorySlot slot) =>
            PlayerOfflineGearDataBlock.GetAllBlocks().Where(b => b.Slot == slot).Select(b => new GearIDRange(b.GearJSON)).ToArray();
    }
}

namespace Player
{
    public enum InventorySlot { None, GearStandard, GearSpecial, GearMelee, GearClass, ResourcePack, Consumable, InLevelCarry }

    public struct pItemData_Custom
    {
        public float ammo;
    }

    public class BackpackItem
    {
        public Gear.GearIDRange GearIDRange;
    }

    public class PlayerBackpack
    {
        public readonly Dictionary<InventorySlot, BackpackItem> Slots = new();
        public readonly Dictionary<uint, int> PocketItems = new();
        public InventorySlot Wielded { get; internal set; }

        public int CountPocketItem(uint itemId) => PocketItems.TryGetValue(itemId, out var n) ? n : 0;

        public void AddPocketItem(uint itemId, int count)
        {
            PocketItems[itemId] = CountPocketItem(itemId) + count;
            Screen.Show("Inventory", $"picked up {count} x item {itemId}");
        }

        public void RemovePocketItem(uint itemId)
        {
            if (CountPocketItem(itemId) == 0) return;
            PocketItems[itemId]--;
            Screen.Show("Inventory", $"item {itemId} taken from the backpack");
        }

        public void SpawnAndEquipGearAsync(InventorySlot slot, Gear.GearIDRange gear)
        {
            Slots[slot] = new BackpackItem { GearIDRange = gear };
            Wielded = slot;
            Screen.Show("Inventory", $"{slot} is now {gear} (equipped)");
        }
    }

    public static class PlayerBackpackManager
    {
        public static PlayerBackpack LocalBackpack = new();
        /// <summary>
        /// Only the local player's backpack is returned here, and any other player gives null; in
        /// the game each slotted player has a backpack that this lookup returns.
        /// </summary>
        public static PlayerBackpack GetBackpack(SNetwork.SNet_Player player) => player == PlayerManager.GetLocalPlayerAgent()?.Owner ? LocalBackpack : null;
        public static BackpackItem GetLocalItem(InventorySlot slot) => LocalBackpack.Slots.TryGetValue(slot, out var item) ? item : new BackpackItem();

        public static void ClearLocalSlot(InventorySlot slot, bool sync)
        {
            LocalBackpack.Slots.Remove(slot);
            Screen.Show("Inventory", $"{slot} removed");
        }

        public static void EquipLocalGear(Gear.GearIDRange gear) => Equip(LocalBackpack.Slots.FirstOrDefault(s => s.Value.GearIDRange == gear).Key, gear);
        public static void EquipLocalGearAsync(InventorySlot slot, Gear.GearIDRange gear) => Equip(slot, gear);

        static void Equip(InventorySlot slot, Gear.GearIDRange gear)
        {
            if (gear is null) return;
            LocalBackpack.Wielded = slot;
            Screen.Show("Inventory", $"equipped {slot}: {gear}");
        }

        public static void UpdatePocketItemGUI() => Screen.Show("Inventory", "pocket items: " + string.Join(", ", LocalBackpack.PocketItems.Select(p => $"{p.Key} x{p.Value}")));
    }

    /// <summary>The player's movement: it runs only while its object is active; the player feels it stop and resume.</summary>
    public class PlayerLocomotion : MonoBehaviour
    {
        static bool stopped;
        static PlayerLocomotion() => EngineLoop.OnFrame += () =>
        {
            var agent = PlayerManager.GetLocalPlayerAgent();
            if (!agent || stopped == !agent.Locomotion.gameObject.activeInHierarchy) return;
            stopped = !stopped;
            Screen.Show("Player", $"{agent.Owner.NickName} {(stopped ? "cannot move" : "can move again")}");
        };
    }
    public class PlayerCharacterController : MonoBehaviour { }

    public class Dam_PlayerDamage
    {
        public float Health = 25f, HealthMax = 25f, Infection;
        public float GetHealthRel() => Health / HealthMax;
        public void ExplosionDamage(float damage, Vector3 source, Vector3 direction)
        {
            Health = Math.Max(0f, Health - damage);
            Screen.Show("Damage", $"player takes {damage} explosion damage, health {Health}/{HealthMax}");
        }
    }

    public class PlayerAgent : Agents.Agent
    {
        public SNetwork.SNet_Player Owner;
        public int PlayerSlotIndex;
        public bool IsLocallyOwned = true;
        public Vector3 TargetLookDir = Vector3.forward;
        public Dam_PlayerDamage Damage = new();
        public bool Alive => Damage.Health > 0;
        public PlayerLocomotion Locomotion;
        public LevelGeneration.FPItemHolder FPItemHolder = new();

        public bool TryWarpTo(eDimensionIndex dimension, Vector3 position, Vector3 lookDir, bool withBots)
        {
            transform.position = position;
            TargetLookDir = lookDir;
            Screen.Show("Warp", $"{Owner.NickName} warped to {dimension} at {position}");
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update() { }
    }

    public class PlayerManager
    {
        public static PlayerManager Current = new();
        public PlayerAgent m_localPlayerAgentInLevel;
        public static List<PlayerAgent> PlayerAgentsInLevel = new();
        public static int AlivePlayerAgentsInLevel => PlayerAgentsInLevel.Count(p => p.Alive);
        public static PlayerAgent GetLocalPlayerAgent() => Current.m_localPlayerAgentInLevel;

        /// <summary>The local player, the host, drops into the level.</summary>
        public static PlayerAgent SpawnLocalPlayer(AIG_CourseNode node)
        {
            if (Current.m_localPlayerAgentInLevel) UnityEngine.Object.Destroy(Current.m_localPlayerAgentInLevel.gameObject);
            var agent = new GameObject("PlayerAgent_Host").AddComponent<PlayerAgent>();
            agent.gameObject.AddComponent<PlayerCharacterController>();
            agent.Locomotion = new GameObject("Locomotion").AddComponent<PlayerLocomotion>();
            agent.Locomotion.transform.parent = agent.transform;
            agent.Owner = new SNetwork.SNet_Player { NickName = "Host", PlayerAgent = agent };
            agent.CourseNode = node;
            agent.transform.position = node.Position;
            SNetwork.SNet.Slots.PlayerSlots[0].player = agent.Owner;
            Current.m_localPlayerAgentInLevel = agent;
            PlayerAgentsInLevel.Clear();
            PlayerAgentsInLevel.Add(agent);
            return agent;
        }
    }
}
