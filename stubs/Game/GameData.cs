// Stand-in for the game's data (GameData): the data blocks, read from the custom folder the way custom
// data blocks are served to the game (JSON.NET through the InjectLib stand-in), and warden event data.
using InjectLib.JsonNETInjection;
using LevelGeneration;
using Newtonsoft.Json.Linq;

namespace GameData
{
    public enum eLocalZoneIndex { Zone_0, Zone_1, Zone_2, Zone_3, Zone_4, Zone_5, Zone_6, Zone_7, Zone_8, Zone_9, Zone_10 }

    public enum eWardenObjectiveEventType
    {
        None = 0,
        OpenSecurityDoor = 1,
        UnlockSecurityDoor = 2,
        AllLightsOff = 3,
        AllLightsOn = 4,
        SetWorldEventCondition = 25,
        ActivatePortal = 42,
        ActivateDimensionPortal = 43,
    }

    public enum eWardenObjectiveEventTrigger { None, OnStart, OnMid, OnEnd }

    public enum eWardenObjectiveStatus { Started, WardenObjectiveItemSolved, WardenObjective_Solved, WardenObjectiveCompleted }

    public enum eWardenObjectiveInteractionType { Event, CompleteWardenObjective }

    public struct pWardenObjectiveInteraction
    {
        public eWardenObjectiveInteractionType type;
        public LG_LayerType inLayer;
    }

    public class WorldEventConditionPair
    {
        public int ConditionIndex { get; set; }
        public bool IsTrue { get; set; }
    }

    public class WardenObjectiveEventData : Il2CppSystem.Object
    {
        public eWardenObjectiveEventType Type { get; set; }
        public eDimensionIndex DimensionIndex { get; set; }
        public LG_LayerType Layer { get; set; }
        public eLocalZoneIndex LocalIndex { get; set; }
        public float Delay { get; set; }
        public int Count { get; set; }
        public uint ChainPuzzle { get; set; }
        public bool UseStaticBioscanPoints { get; set; }
        public WorldEventConditionPair Condition { get; set; } = new() { ConditionIndex = -1 };
        public Localization.LocalizedText WardenIntel { get; set; }
    }

    public class GenericEnemyWaveData : Il2CppSystem.Object
    {
        public uint WaveSettings { get; set; }
        public uint WavePopulation { get; set; }
    }

    public class TerminalLogFileData : Il2CppSystem.Object
    {
        public string FileName { get; set; }
        public Localization.LocalizedText FileContent { get; set; }
    }

    public class GameDataBlockBase<T> : Il2CppSystem.Object where T : GameDataBlockBase<T>
    {
        static readonly Dictionary<uint, T> blocks = new();
        public uint persistentID { get; set; }
        public string name { get; set; }
        public bool internalEnabled { get; set; } = true;

        public static T GetBlock(uint id) => blocks.TryGetValue(id, out var block) ? block : null;
        public static T[] GetAllBlocks() => blocks.Values.ToArray();

        /// <summary>Reads GameData_&lt;Type&gt;_bin.json ({"Blocks": [...]}) from the folder, if it is there.</summary>
        internal static void Load(string folder)
        {
            blocks.Clear();
            string path = Path.Combine(folder, $"GameData_{typeof(T).Name}_bin.json");
            if (!File.Exists(path)) return;
            foreach (var token in JObject.Parse(File.ReadAllText(path))["Blocks"] ?? new JArray())
            {
                var block = JsonInjector.Deserialize<T>(token.ToString());
                if (block.internalEnabled) blocks[block.persistentID] = block;
            }
        }
    }

    public class ChainedPuzzleDataBlock : GameDataBlockBase<ChainedPuzzleDataBlock>
    {
        public string PublicAlarmName { get; set; } = "Class S Alarm";
        public bool TriggerAlarmOnActivate { get; set; }
        public List<ChainedPuzzleComponent> ChainedPuzzle { get; set; } = new();
    }

    public class ChainedPuzzleComponent
    {
        /// <summary>"Bioscan" or "Cluster" (of Count cores); Movable makes the scans move.</summary>
        public string Type { get; set; } = "Bioscan";
        public int Count { get; set; } = 1;
        public bool Movable { get; set; }
    }

    public class ItemDataBlock : GameDataBlockBase<ItemDataBlock>
    {
        public string publicName { get; set; }
    }

    public class EnemyDataBlock : GameDataBlockBase<EnemyDataBlock> { }

    public class EnemyGroupDataBlock : GameDataBlockBase<EnemyGroupDataBlock>
    {
        /// <summary>The enemies of the group: an enemy ID and how many of it.</summary>
        public List<EnemyGroupRole> Roles { get; set; } = new();
    }

    public class EnemyGroupRole
    {
        public uint Enemy { get; set; }
        public int Count { get; set; } = 1;
    }

    public class WardenObjectiveDataBlock : GameDataBlockBase<WardenObjectiveDataBlock> { }

    public class TextDataBlock : GameDataBlockBase<TextDataBlock>
    {
        public string English { get; set; }
    }

    /// <summary>A player gear set: its ID, slot and gear JSON.</summary>
    public class PlayerOfflineGearDataBlock : GameDataBlockBase<PlayerOfflineGearDataBlock>
    {
        public Player.InventorySlot Slot { get; set; }
        public string GearJSON { get; set; }
    }

    /// <summary>
    /// The level layout in the stand-in's own format: the zones by dimension, layer and local index,
    /// with what stands in each.
    /// </summary>
    public class LevelLayoutDataBlock : GameDataBlockBase<LevelLayoutDataBlock>
    {
        public List<ExpeditionZoneData> Zones { get; set; } = new();
    }

    public class ExpeditionZoneData
    {
        public eDimensionIndex Dimension { get; set; }
        public LG_LayerType Layer { get; set; }
        public eLocalZoneIndex LocalIndex { get; set; }
        public int Alias { get; set; }
        public int Areas { get; set; } = 1;
        public int Terminals { get; set; }
        public ZoneDoorData Door { get; set; }
        public int Generators { get; set; }
        public bool Reactor { get; set; }
        public bool Portal { get; set; }
        public uint PortalChainedPuzzle { get; set; }
        public int Activators { get; set; }
        public List<string> WorldEventObjects { get; set; } = new();
        public int Lights { get; set; }
        public List<uint> Enemies { get; set; } = new();
        public List<WardenObjectiveEventData> EventsOnBossDeath { get; set; } = new();
    }

    public class ZoneDoorData
    {
        /// <summary>Security, Apex or Weak.</summary>
        public string Type { get; set; } = "Security";
        public uint ChainedPuzzle { get; set; }
        public uint CheckpointPuzzle { get; set; }
    }

    public static class GameDataInit
    {
        /// <summary>The folder the data blocks are read from.</summary>
        public static string DataFolder;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ReInitialize() => Screen.Show("Game", "game data re-initialised");

        public static void Initialize(string folder)
        {
            DataFolder = folder;
            ChainedPuzzleDataBlock.Load(DataFolder);
            ItemDataBlock.Load(DataFolder);
            EnemyDataBlock.Load(DataFolder);
            EnemyGroupDataBlock.Load(DataFolder);
            WardenObjectiveDataBlock.Load(DataFolder);
            TextDataBlock.Load(DataFolder);
            PlayerOfflineGearDataBlock.Load(DataFolder);
            LevelLayoutDataBlock.Load(DataFolder);
            Screen.Show("Game", "game data initialised from " + DataFolder);
        }
    }
}
