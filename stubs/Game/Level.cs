// Stand-in for the game's level generation (LevelGeneration): the level built from the layout data block,
// its dimensions, layers, zones, areas, doors, generators, reactor, portal, activators, world event objects
// and lights. Builder.BuildLevel calls each hooked game method in the game's order.
using System.Runtime.CompilerServices;
using AIGraph;
using ChainedPuzzles;
using GameData;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine;

public enum eDimensionIndex { Reality, Dimension_1, Dimension_2, Dimension_3, Dimension_4, Dimension_5, Dimension_6, Dimension_7, Dimension_8, Dimension_9, Dimension_10, Dimension_11, Dimension_12, Dimension_13, Dimension_14, Dimension_15, Dimension_16, Dimension_17, Dimension_18, Dimension_19, Dimension_20 }

public enum eCarryItemInsertTargetType { None, HSU, Generator, Reactor }

/// <summary>A zone by dimension, layer and local index.</summary>
public struct GlobalZoneIndex : IEquatable<GlobalZoneIndex>
{
    public eDimensionIndex Dimension;
    public LevelGeneration.LG_LayerType Layer;
    public eLocalZoneIndex Zone;
    public GlobalZoneIndex(eDimensionIndex dimension, LevelGeneration.LG_LayerType layer, eLocalZoneIndex zone) { Dimension = dimension; Layer = layer; Zone = zone; }
    public bool Equals(GlobalZoneIndex o) => Dimension == o.Dimension && Layer == o.Layer && Zone == o.Zone;
    public override bool Equals(object obj) => obj is GlobalZoneIndex o && Equals(o);
    public override int GetHashCode() => HashCode.Combine(Dimension, Layer, Zone);
}

/// <summary>A thing a player can interact with; on or off.</summary>
public class Interact_Base : MonoBehaviour
{
    public bool IsActive { get; internal set; } = true;
    public virtual void SetActive(bool active)
    {
        if (IsActive != active) Screen.Show("Interaction", $"{gameObject.name} {(active ? "usable" : "not usable")}");
        IsActive = active;
    }
}

public class Interact_ComputerTerminal : Interact_Base { }

public class GUIX_VirtualScene : MonoBehaviour
{
    public Renderer screenRenderer;
}

public class GUIX_VirtualSceneLink : MonoBehaviour
{
    public GUIX_VirtualScene m_virtualScene;
}

namespace LevelGeneration
{
    public enum LG_LayerType : byte { MainLayer, SecondaryLayer, ThirdLayer }
    public enum eLG_DoorType { Security, Apex, Weak }
    public enum eSecurityDoorType { Security, Apex, Bulkhead }
    public enum eDoorStatus { Closed, Closed_LockedWithKeyItem, Closed_LockedWithChainedPuzzle, Closed_LockedWithChainedPuzzle_Alarm, Closed_LockedWithPowerGenerator, Closed_LockedWithBulkheadDC, Closed_LockedWithNoKey, Unlocked, Open }
    public enum eDoorInteractionType { Open, Unlock, Close }

    public class SessionSeedRandom
    {
        /// <summary>
        /// The generator is seeded with a fixed 1 and the tag argument of Range is ignored, so
        /// every run draws the same numbers, unlike the game, where these draws follow the
        /// session's seed.
        /// </summary>
        readonly System.Random random = new(1);
        public int Range(int min, int max, string tag) => max <= min ? min : random.Next(min, max);
    }

    public static class Builder
    {
        public static LG_Floor CurrentFloor;
        public static SessionSeedRandom SessionSeedRandom = new();
        static readonly List<ChainedPuzzleInstance> pendingPuzzles = new();
        internal static bool IsBuilding;

        /// <summary>Puzzles made while a level builds are set up at the build's puzzle step.</summary>
        internal static void SetupPuzzle(ChainedPuzzleInstance instance)
        {
            if (IsBuilding) pendingPuzzles.Add(instance);
            else instance.SetupCores();
        }

        /// <summary>Starts a build; the level itself is made by BuildLevel.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Build()
        {
            IsBuilding = true;
            CurrentFloor = new LG_Floor();
            Screen.Show("Level", $"building level layout {RundownManager.ActiveExpedition.LevelLayoutData}");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void BuildDone()
        {
            IsBuilding = false;
            Screen.Show("Level", "level built");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OnLevelCleanup()
        {
            foreach (var go in GameObject.All.Where(g => g.GetComponentInParent<LG_Zone>() != null).ToList()) UnityEngine.Object.Destroy(go);
            GTFO.API.LevelAPI.InvokeLevelCleanup();
            WorldEventManager.Current.m_uniqueWorldEventObjectMap.Clear();
            Screen.Show("Level", "level cleaned up");
        }

        /// <summary>Makes the layout the active expedition's level and builds it as the game does.</summary>
        public static void BuildLevel(uint layoutId)
        {
            var layout = LevelLayoutDataBlock.GetBlock(layoutId) ?? throw new ArgumentException($"No level layout {layoutId}");
            RundownManager.ActiveExpedition = new ExpeditionInTierData { LevelLayoutData = layoutId };
            WardenObjectiveManager.CurrentState = new();
            GameStateManager.ChangeState(eGameStateName.Generating);
            Build();
            foreach (var data in layout.Zones) CurrentFloor.AddZone(data);
            var zones = CurrentFloor.AllZones;
            foreach (var door in zones.Select(z => z.m_sourceGate?.SpawnedDoor).OfType<LG_SecurityDoor>())
            {
                door.SetupChainedPuzzleLock(door.m_puzzleDataId);
                new LG_SecurityDoor.LG_CheckpointScannerJob(door).Build();
            }
            foreach (var core in zones.SelectMany(z => z.GetComponentsInZone<LG_PowerGenerator_Core>())) core.Setup();
            foreach (var core in zones.SelectMany(z => z.GetComponentsInZone<LG_HSUActivator_Core>())) core.SetupFromCustomGeomorph();
            foreach (var portal in zones.SelectMany(z => z.GetComponentsInZone<LG_DimensionPortal>()).ToList()) portal.Setup();
            foreach (var puzzle in pendingPuzzles) puzzle.SetupCores();
            pendingPuzzles.Clear();
            foreach (var enemy in zones.SelectMany(z => z.GetComponentsInZone<Enemies.EnemyAgent>())) enemy.Setup();
            foreach (var reactor in zones.SelectMany(z => z.GetComponentsInZone<LG_WardenObjective_Reactor>()).ToList()) reactor.OnBuildDone();
            BuildDone();
            Player.PlayerManager.SpawnLocalPlayer(zones.First().m_courseNodes[0]);
            GameStateManager.ChangeState(eGameStateName.ReadyToStartLevel);
        }
    }

    public class LG_Floor
    {
        public readonly Dictionary<eDimensionIndex, Dimension> Dimensions = new();
        internal IEnumerable<LG_Zone> AllZones => Dimensions.Values.SelectMany(d => d.Layers).SelectMany(l => l.m_zones);

        public bool TryGetZoneByLocalIndex(eDimensionIndex dimension, LG_LayerType layer, eLocalZoneIndex localIndex, out LG_Zone zone)
        {
            zone = AllZones.FirstOrDefault(z => z.DimensionIndex == dimension && z.Layer.m_type == layer && z.LocalIndex == localIndex);
            return zone != null;
        }

        internal void AddZone(ExpeditionZoneData data)
        {
            if (!Dimensions.TryGetValue(data.Dimension, out var dimension))
                Dimensions[data.Dimension] = dimension = new Dimension { DimensionIndex = data.Dimension };
            var layer = dimension.Layers.FirstOrDefault(l => l.m_type == data.Layer);
            if (layer == null) dimension.Layers.Add(layer = new LG_Layer { m_type = data.Layer });
            var zone = new GameObject($"ZONE_{data.Alias}").AddComponent<LG_Zone>();
            zone.Build(data, dimension, layer);
            layer.m_zones.Add(zone);
        }
    }

    public class Dimension
    {
        public eDimensionIndex DimensionIndex;
        public List<LG_Layer> Layers = new();
        public AIG_CourseGraph CourseGraph = new();
        public DimensionLevel DimensionLevel;

        public Dimension() => DimensionLevel = new() { CourseGraph = CourseGraph };

        public static bool GetDimension(eDimensionIndex index, out Dimension dimension)
        {
            dimension = null;
            return Builder.CurrentFloor != null && Builder.CurrentFloor.Dimensions.TryGetValue(index, out dimension);
        }
    }

    public class DimensionLevel
    {
        internal AIG_CourseGraph CourseGraph;
        /// <summary>A point of the dimension's own level: the area of one of its course nodes, picked at random.</summary>
        public Transform GetRandomSpawnPoint() => CourseGraph.m_nodes[UnityEngine.Random.Range(0, CourseGraph.m_nodes.Count)].m_area.transform;
    }

    public class LG_Layer
    {
        public LG_LayerType m_type;
        public List<LG_Zone> m_zones = new();
    }

    public class LG_ZoneSettings
    {
        public ExpeditionZoneData m_zoneData;
    }

    public class LG_NavInfo
    {
        public int Number;
    }

    public class LG_Zone : MonoBehaviour
    {
        public eDimensionIndex DimensionIndex;
        public LG_Layer Layer;
        public eLocalZoneIndex LocalIndex;
        public string AliasName;
        public LG_NavInfo NavInfo = new();
        public LG_ZoneSettings m_settings = new();
        public LG_Gate m_sourceGate;
        public List<LG_Area> m_areas = new();
        public List<AIG_CourseNode> m_courseNodes = new();
        public Il2CppSystem.Collections.Generic.List<LG_ComputerTerminal> TerminalsSpawnedInZone = new();

        public IEnumerable<T> GetComponentsInZone<T>() where T : Component =>
            GameObject.All.Select(g => g.GetComponent<T>()).Where(c => c != null && c.GetComponentInParent<LG_Zone>() == this);

        public void SetLightsInZone(bool on)
        {
            foreach (var light in m_courseNodes.SelectMany(n => n.m_lightsInNode)) light.SetEnabled(on, false);
            Screen.Show("Lights", $"{AliasName} lights {(on ? "on" : "off")}");
        }

        internal void Build(ExpeditionZoneData data, Dimension dimension, LG_Layer layer)
        {
            DimensionIndex = data.Dimension;
            Layer = layer;
            LocalIndex = data.LocalIndex;
            AliasName = gameObject.name;
            NavInfo.Number = data.Alias;
            m_settings.m_zoneData = data;
            for (int i = 0; i < Math.Max(1, data.Areas); i++)
            {
                var area = new GameObject($"{AliasName}_AREA_{(char)('A' + i)}").AddComponent<LG_Area>();
                area.transform.parent = transform;
                area.m_courseNode = new AIG_CourseNode { m_zone = this, m_area = area, m_dimension = dimension, LayerType = layer.m_type, Position = new Vector3(data.Alias, 0, i * 10) };
                area.transform.position = area.m_courseNode.Position;
                m_areas.Add(area);
                m_courseNodes.Add(area.m_courseNode);
                dimension.CourseGraph.m_nodes.Add(area.m_courseNode);
            }
            var first = m_areas[0];
            if (data.Door != null)
            {
                m_sourceGate = new GameObject($"{AliasName}_GATE").AddComponent<LG_Gate>();
                m_sourceGate.transform.parent = first.transform;
                first.m_gates.Add(m_sourceGate);
                m_sourceGate.SpawnedDoor = data.Door.Type == "Weak"
                    ? LG_WeakDoor.Spawn(m_sourceGate)
                    : LG_SecurityDoor.Spawn(m_sourceGate, data.Door);
            }
            for (int i = 0; i < data.Terminals; i++) TerminalsSpawnedInZone.Add(LG_ComputerTerminal.Spawn(first, first.m_courseNode));
            for (int i = 0; i < data.Generators; i++) Spawn<LG_PowerGenerator_Core>(first, "GENERATOR", i).Place(first.m_courseNode, layer.m_type);
            for (int i = 0; i < data.Activators; i++) Spawn<LG_HSUActivator_Core>(first, "HSU_ACTIVATOR", i).Place(first.m_courseNode);
            if (data.Reactor) Spawn<LG_WardenObjective_Reactor>(first, "REACTOR", 0).Place(first.m_courseNode, layer.m_type);
            if (data.Portal) Spawn<LG_DimensionPortal>(first, "PORTAL", 0).Place(first.m_courseNode, layer.m_type, data.PortalChainedPuzzle);
            foreach (var name in data.WorldEventObjects)
            {
                var wo = new GameObject(name).AddComponent<LG_WorldEventObject>();
                wo.transform.parent = first.transform;
                wo.gameObject.AddComponent<LG_InteractWorldEventTrigger>();
                wo.Setup(first);
                WorldEventManager.RegisterWorldEventObject(wo);
            }
            for (int i = 0; i < data.Lights; i++)
            {
                var node = m_courseNodes[i % m_courseNodes.Count];
                var light = Spawn<LG_Light>(node.m_area, "LIGHT", i);
                node.m_lightsInNode.Add(light);
            }
            foreach (var enemyId in data.Enemies)
                Enemies.EnemyAgent.Create(enemyId, first.m_courseNode.Position, first.m_courseNode);
        }

        static T Spawn<T>(LG_Area area, string what, int i) where T : Component
        {
            var go = new GameObject($"{what}_{area.m_courseNode.m_zone.NavInfo.Number}{(i > 0 ? "_" + i : "")}");
            go.transform.parent = area.transform;
            go.transform.position = area.transform.position;
            return go.AddComponent<T>();
        }
    }

    public class LG_Area : MonoBehaviour
    {
        public AIG_CourseNode m_courseNode;
        public List<LG_Gate> m_gates = new();
        public List<Transform> EnemySpawnPoints = new();
        public void RegisterEnemySpawnPoint(Transform point)
        {
            EnemySpawnPoints.Add(point);
            Screen.Show("Level", $"{name} has an enemy spawn point at {point.position}");
        }
    }

    public interface iLG_Door_Core : IIl2CppInterface
    {
        eLG_DoorType DoorType { get; }
    }

    public class LG_Gate : MonoBehaviour
    {
        public iLG_Door_Core SpawnedDoor;
    }

    public class LG_DoorButton : MonoBehaviour
    {
        public Animation m_anim;
    }

    /// <summary>The animated panel of a door button.</summary>
    public class Animation : Component { }

    public class LG_WeakDoor : MonoBehaviour, iLG_Door_Core
    {
        public eLG_DoorType DoorType => eLG_DoorType.Weak;
        public LG_DoorButton[] m_buttons;
        readonly bool[] buttonsLit = { true, true };

        /// <summary>A button is lit while it and its panel are on; a change prints a line.</summary>
        void Update()
        {
            for (int i = 0; i < m_buttons.Length; i++)
            {
                bool lit = m_buttons[i].enabled && m_buttons[i].m_anim.gameObject.activeSelf;
                if (lit != buttonsLit[i]) Screen.Show("Door", $"{name} button {i} {(lit ? "lit" : "dark")}");
                buttonsLit[i] = lit;
            }
        }

        internal static LG_WeakDoor Spawn(LG_Gate gate)
        {
            var door = new GameObject($"WEAKDOOR_{gate.name}").AddComponent<LG_WeakDoor>();
            door.transform.parent = gate.transform;
            door.m_buttons = new LG_DoorButton[2];
            for (int i = 0; i < 2; i++)
            {
                var button = new GameObject($"Button_{i}").AddComponent<LG_DoorButton>();
                button.transform.parent = door.transform;
                button.m_anim = new GameObject("Panel").AddComponent<Animation>();
                button.m_anim.transform.parent = button.transform;
                door.m_buttons[i] = button;
            }
            return door;
        }
    }

    public struct pDoorState
    {
        public eDoorStatus status;
    }

    public class LG_Door_Sync
    {
        internal LG_SecurityDoor door;
        internal pDoorState state;
        public pDoorState GetCurrentSyncState() => state;

        public void AttemptDoorInteraction(eDoorInteractionType interaction, float a = 0f, float b = 0f, Vector3 position = default, Agents.Agent source = null)
        {
            state.status = interaction switch
            {
                eDoorInteractionType.Open => eDoorStatus.Open,
                eDoorInteractionType.Unlock => eDoorStatus.Unlocked,
                _ => eDoorStatus.Closed,
            };
            Screen.Show("Door", $"SECDOOR_{door.m_serialNumber} {state.status}");
        }
    }

    public class LG_SecurityDoor_Anim : MonoBehaviour
    {
        public Renderer[] m_bulkheadLockPins = Array.Empty<Renderer>();
    }

    public class LG_SecurityDoor : MonoBehaviour, iLG_Door_Core
    {
        static int serials = 100;
        public eLG_DoorType DoorType { get; internal set; }
        public eSecurityDoorType m_securityDoorType;
        public int m_serialNumber;
        public LG_SecurityDoor_Locks m_locks;
        public LG_SecurityDoor_Anim m_anim;
        public LG_Door_Sync m_sync = new();
        public ChainedPuzzleInstance m_checkpointPuzzle;
        internal uint m_puzzleDataId;
        internal uint m_checkpointPuzzleId;
        internal LG_Gate m_gate;

        internal static LG_SecurityDoor Spawn(LG_Gate gate, ZoneDoorData data)
        {
            var door = new GameObject($"SECDOOR_{++serials}").AddComponent<LG_SecurityDoor>();
            door.transform.parent = gate.transform;
            door.transform.position = gate.transform.position;
            door.m_serialNumber = serials;
            door.m_gate = gate;
            door.DoorType = data.Type == "Apex" ? eLG_DoorType.Apex : eLG_DoorType.Security;
            door.m_securityDoorType = data.Type == "Apex" ? eSecurityDoorType.Apex : eSecurityDoorType.Security;
            door.m_sync.door = door;
            door.m_puzzleDataId = data.ChainedPuzzle;
            door.m_checkpointPuzzleId = data.CheckpointPuzzle;
            door.m_anim = door.gameObject.AddComponent<LG_SecurityDoor_Anim>();
            door.m_locks = new GameObject("Locks").AddComponent<LG_SecurityDoor_Locks>();
            door.m_locks.transform.parent = door.transform;
            door.m_locks.m_door = door;
            door.m_locks.m_intOpenDoor = Interaction(door.m_locks, "Interact_OpenDoor");
            door.m_locks.m_intHack = (Interact_Hack)Interaction<Interact_Hack>(door.m_locks, "Interact_Hack");
            door.m_locks.m_intHack.IsActive = false;
            door.m_locks.m_intUseKeyItem = Interaction(door.m_locks, "Interact_UseKeyItem");
            door.m_locks.m_intCustomMessage = Interaction(door.m_locks, "Interact_CustomMessage");
            door.BuildPrefab();
            return door;
        }

        static Interact_Base Interaction(Component parent, string name) => Interaction<Interact_Base>(parent, name);
        static Interact_Base Interaction<T>(Component parent, string name) where T : Interact_Base
        {
            var go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go.AddComponent<T>();
        }

        /// <summary>The prefab's child objects that the game's door parts are found by, each otherwise blank.</summary>
        void BuildPrefab()
        {
            Transform Child(Transform parent, string name, params string[] components)
            {
                var go = new GameObject(name);
                go.transform.parent = parent;
                foreach (var c in components) go.AddComponent(GameTypes.Find(c));
                return go.transform;
            }
            var crossing = Child(transform, "crossing");
            var secDoor = Child(crossing, "SecDoor");
            var doorCrossing = Child(secDoor, "DoorCrossing");
            var anim = Child(doorCrossing, "Anim");
            Child(doorCrossing, "Frame", "MeshRenderer");
            for (int i = 0; i < 4; i++) Child(anim, "ChainState_" + i);
            var ui = Child(anim, "InteractionInterface");
            for (int i = 0; i < 5; i++) Child(ui, "Screen_" + i, "MeshRenderer");
            var holder = Child(Child(crossing, "Lighting holder"), "Lights");
            for (int i = 0; i < 4; i++) Child(holder, "Light_" + i);
        }

        public bool GetChainedPuzzleStartPosition(ref Vector3 position)
        {
            position = transform.position;
            return true;
        }

        public void SetupAsLockedNoKey(Localization.LocalizedText text)
        {
            m_sync.state.status = eDoorStatus.Closed_LockedWithNoKey;
            m_locks.m_intOpenDoor.SetActive(false);
            m_locks.m_intCustomMessage.SetActive(true);
            Screen.Show("Door", $"SECDOOR_{m_serialNumber} locked: {text}");
        }

        public void AttemptOpenCloseInteraction(bool unlocked)
        {
            if (unlocked && m_sync.state.status != eDoorStatus.Open) m_sync.AttemptDoorInteraction(eDoorInteractionType.Unlock);
        }

        /// <summary>Makes the door's lock from the chained puzzle data block.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetupChainedPuzzleLock(uint puzzleDataId)
        {
            if (puzzleDataId == 0) return;
            var position = Vector3.zero;
            GetChainedPuzzleStartPosition(ref position);
            m_locks.SetupForChainedPuzzle(ChainedPuzzleManager.CreatePuzzleInstance(puzzleDataId, m_gate.GetComponentInParent<LG_Area>(), position, transform));
        }

        public class LG_CheckpointScannerJob
        {
            public LG_SecurityDoor m_door;
            public LG_CheckpointScannerJob(LG_SecurityDoor door) => m_door = door;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool Build()
            {
                if (m_door.m_checkpointPuzzleId == 0) return true;
                m_door.m_checkpointPuzzle = ChainedPuzzleManager.CreatePuzzleInstance(m_door.m_checkpointPuzzleId, m_door.GetComponentInParent<LG_Area>(), m_door.transform.position, m_door.transform);
                m_door.m_checkpointPuzzle.OnPuzzleSolved += (System.Action)(() => Screen.Show("Door", $"SECDOOR_{m_door.m_serialNumber} checkpoint scan done"));
                return true;
            }
        }
    }

    public class Interact_Hack : Interact_Base
    {
        public iHackable Hackable;
        string interactionMessage;
        public string InteractionMessage { get => interactionMessage; set { interactionMessage = value; Screen.Show("Interaction", $"{gameObject.name}: {value}"); } }
    }

    public class LG_SecurityDoor_Locks : MonoBehaviour
    {
        public LG_SecurityDoor m_door;
        public Interact_Base m_intOpenDoor;
        public Interact_Hack m_intHack;
        public Interact_Base m_intUseKeyItem;
        public Interact_Base m_intCustomMessage;
        public ChainedPuzzleInstance ChainedPuzzleToSolve;
        public bool m_hasAlarm;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetupForChainedPuzzle(ChainedPuzzleInstance puzzleToOpen)
        {
            ChainedPuzzleToSolve = puzzleToOpen;
            m_hasAlarm = puzzleToOpen.Data.TriggerAlarmOnActivate;
            m_door.m_sync.state.status = m_hasAlarm ? eDoorStatus.Closed_LockedWithChainedPuzzle_Alarm : eDoorStatus.Closed_LockedWithChainedPuzzle;
            puzzleToOpen.OnPuzzleSolved += (System.Action)(() => m_door.m_sync.AttemptDoorInteraction(eDoorInteractionType.Open));
            Screen.Show("Door", $"SECDOOR_{m_door.m_serialNumber} locked with chained puzzle {puzzleToOpen.Data.persistentID}");
        }

        /// <summary>A solved hack on the door's intro: the door's scan starts.</summary>
        public void OnPuzzleHackIntroSolved()
        {
            Screen.Show("Door", $"SECDOOR_{m_door.m_serialNumber} hack solved");
            m_intHack.SetActive(false);
            if (ChainedPuzzleToSolve != null) ChainedPuzzleToSolve.AttemptInteract(eChainedPuzzleInteraction.Activate);
            else m_door.m_sync.AttemptDoorInteraction(eDoorInteractionType.Unlock);
        }
    }

    public interface iHackable : IIl2CppInterface { }

    /// <summary>The hacking minigame on a game object.</summary>
    public class LG_GenericHackable : MonoBehaviour, iHackable
    {
        public Il2CppSystem.Action OnHackSuccess;
        public Il2CppSystem.Action<AIG_CourseNode> OnHackingMiss;
        public void Setup() => Screen.Show("Hack", $"{gameObject.name} can be hacked");

        /// <summary>The player plays the minigame: a hit or a miss.</summary>
        public void Attempt(bool hit)
        {
            Screen.Show("Hack", hit ? "hack succeeded" : "hack missed");
            if (hit) OnHackSuccess?.Invoke();
            else OnHackingMiss?.Invoke(GetComponentInParent<LG_Area>().m_courseNode);
        }
    }

    public enum ePowerGeneratorStatus { UnPowered, Powered, PowerOK }

    public struct pPowerGeneratorState
    {
        public ePowerGeneratorStatus status;
    }

    public class StateReplicator<T> where T : struct
    {
        public T m_currentState;
        public T State { get => m_currentState; set => m_currentState = value; }
    }

    public class LG_PowerGenerator_Core : MonoBehaviour
    {
        public string PublicName;
        public AIG_CourseNode SpawnNode;
        public LG_LayerType OriginLayer;
        public StateReplicator<pPowerGeneratorState> m_stateReplicator = new();
        public bool CanTakePowerCell { get; private set; }

        internal void Place(AIG_CourseNode node, LG_LayerType layer)
        {
            SpawnNode = node;
            OriginLayer = layer;
            PublicName = gameObject.name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup() => Screen.Show("Level", $"{PublicName} set up");

        public void SetCanTakePowerCell(bool canTake)
        {
            if (canTake != CanTakePowerCell) Screen.Show("Generator", $"{PublicName} {(canTake ? "accepts" : "does not accept")} a power cell");
            CanTakePowerCell = canTake;
        }

        /// <summary>A player inserts a power cell.</summary>
        public void InsertPowerCell()
        {
            if (!CanTakePowerCell || m_stateReplicator.m_currentState.status != ePowerGeneratorStatus.UnPowered)
            {
                Screen.Show("Generator", $"{PublicName} does not take the power cell");
                return;
            }
            Screen.Show("Generator", $"{PublicName} powered");
            m_stateReplicator.m_currentState.status = ePowerGeneratorStatus.Powered;
            SyncStatusChanged(new pPowerGeneratorState { status = ePowerGeneratorStatus.PowerOK }, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SyncStatusChanged(pPowerGeneratorState state, bool isDropinState) { }
    }

    public enum eReactorStatus { Inactive_Idle, Active_Idle, Startup_intro, Startup_intense, Startup_waitForVerify, Startup_complete, Stopped }
    public enum eReactorInteraction { Initiate_startup, WaitForVerify_startup, Verify_startup, Finish_startup, ErrorAlarm }

    public struct pReactorState
    {
        public eReactorStatus status;
        public bool verifyFailed;
    }

    public class LG_Light : MonoBehaviour
    {
        public bool IsOn { get; private set; } = true;
        public Color Color = new(1, 1, 1);
        public float Intensity = 1f;
        public void SetEnabled(bool on) => SetEnabled(on, true);
        internal void SetEnabled(bool on, bool show)
        {
            IsOn = on;
            if (show) Screen.Show("Lights", $"{gameObject.name} {(on ? "on" : "off")}");
        }
        public void ChangeColor(Color color) { Color = color; Screen.Show("Lights", $"{gameObject.name} colour {color}"); }
        public void ChangeIntensity(float intensity) { Intensity = intensity; Screen.Show("Lights", $"{gameObject.name} intensity {intensity}"); }
    }

    public class LG_SpotLightAmbient : MonoBehaviour { }

    public class CollectedLight
    {
        public LG_Light light;
    }

    public class LG_LightCollection
    {
        public List<CollectedLight> collectedLights = new();
        public float RandomMode { get; private set; }
        public void UpdateRandomMode(float blink) => RandomMode = blink;
    }

    public class LG_WardenObjective_Reactor : MonoBehaviour
    {
        public string PublicName;
        public AIG_CourseNode SpawnNode;
        public LG_LayerType OriginLayer;
        public LG_ComputerTerminal m_terminal;
        public int m_currentWaveCount;
        public int m_waveCountMax = 3;
        public pReactorState m_currentState;
        public LG_LightCollection m_lightCollection = new();
        public Transform m_chainedPuzzleAlign;
        public Transform m_chainedPuzzleAlignMidObjective;
        public string CurrentVerifyCode { get; private set; }
        public bool ReadyForVerification => m_currentState.status == eReactorStatus.Startup_waitForVerify;

        internal void Place(AIG_CourseNode node, LG_LayerType layer)
        {
            SpawnNode = node;
            OriginLayer = layer;
            PublicName = gameObject.name;
            m_chainedPuzzleAlign = new GameObject("ChainedPuzzleAlign").transform;
            m_chainedPuzzleAlign.parent = transform;
            m_terminal = LG_ComputerTerminal.Spawn(node.m_area, node);
            m_terminal.transform.parent = transform;
            foreach (var light in node.m_lightsInNode) m_lightCollection.collectedLights.Add(new CollectedLight { light = light });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnBuildDone()
        {
            foreach (var light in SpawnNode.m_zone.m_courseNodes.SelectMany(n => n.m_lightsInNode))
                if (m_lightCollection.collectedLights.All(c => c.light != light)) m_lightCollection.collectedLights.Add(new CollectedLight { light = light });
            Screen.Show("Level", $"{PublicName} built");
        }

        void SetStatus(eReactorStatus status)
        {
            m_currentState.status = status;
            Screen.Show("Reactor", $"{PublicName} {status}, wave {m_currentWaveCount}/{m_waveCountMax}");
        }

        eReactorInteraction? lastInteraction;

        public void AttemptInteract(eReactorInteraction interaction)
        {
            var previous = lastInteraction;
            lastInteraction = interaction;
            switch (interaction)
            {
                case eReactorInteraction.Initiate_startup:
                    if (m_currentState.status != eReactorStatus.Inactive_Idle) return;
                    m_currentWaveCount = 1;
                    SetStatus(eReactorStatus.Startup_intense);
                    break;
                case eReactorInteraction.WaitForVerify_startup:
                    if (m_currentState.status != eReactorStatus.Startup_intense) return;
                    CurrentVerifyCode = SerialGenerator.GetCodeWord();
                    SetStatus(eReactorStatus.Startup_waitForVerify);
                    Screen.Show("Reactor", $"verification code: {CurrentVerifyCode}");
                    break;
                default:
                    if (interaction != previous) Screen.Show("Reactor", $"{PublicName} {interaction}");
                    break;
            }
        }

        /// <summary>The wave is verified: the next wave starts, or the startup completes.</summary>
        public void OnTerminalStartupSequenceVerify()
        {
            if (!ReadyForVerification) return;
            m_currentState.verifyFailed = false;
            if (m_currentWaveCount >= m_waveCountMax)
            {
                SetStatus(eReactorStatus.Startup_complete);
                SetStatus(eReactorStatus.Active_Idle);
                return;
            }
            m_currentWaveCount++;
            SetStatus(eReactorStatus.Startup_intense);
        }

        /// <summary>A verification code is typed on the reactor's terminal.</summary>
        public void AttemptVerify(string code)
        {
            if (!ReadyForVerification) return;
            if (string.Equals(code, CurrentVerifyCode, StringComparison.OrdinalIgnoreCase)) OnTerminalStartupSequenceVerify();
            else
            {
                m_currentState.verifyFailed = true;
                Screen.Show("Reactor", $"{PublicName} verification failed");
            }
        }

        public void SetGUIMessage(bool visible, string message, ePUIMessageStyle style, bool printTimer, string timerPrefix, string timerSuffix)
        {
            if (message != lastMessage) Screen.Show("GUI message", message);
            lastMessage = message;
        }
        string lastMessage;
    }

    public enum eDimensionPortalStatus { Closed, InsertingKey, Opening, Open }

    public struct pDimensionPortalState
    {
        public bool isSequenceIncomplete;
        public eDimensionPortalStatus status;
    }

    public class LG_DimensionPortal : MonoBehaviour
    {
        static int serials;
        public AIG_CourseNode SpawnNode;
        public LG_LayerType OriginLayer;
        public int m_serialNumber;
        public eDimensionIndex m_targetDimension = eDimensionIndex.Dimension_1;
        public eLocalZoneIndex m_targetZone;
        public WardenObjectiveEventData m_portalEventData;
        public uint PortalChainPuzzle;
        public float m_teleportDelay = 5f;
        public StateReplicator<pDimensionPortalState> m_stateReplicator = new();

        internal void Place(AIG_CourseNode node, LG_LayerType layer, uint chainPuzzle)
        {
            SpawnNode = node;
            OriginLayer = layer;
            m_serialNumber = ++serials;
            PortalChainPuzzle = chainPuzzle;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup() => Screen.Show("Level", $"PORTAL_{m_serialNumber} set up, targets {m_targetDimension} {m_targetZone}");

        public void SetPortalKeyInserted(ref Player.pItemData_Custom custom)
        {
            var state = m_stateReplicator.State;
            state.status = eDimensionPortalStatus.Open;
            state.isSequenceIncomplete = false;
            m_stateReplicator.State = state;
            Screen.Show("Portal", $"PORTAL_{m_serialNumber} opens to {m_targetDimension} {m_targetZone}");
        }
    }

    public enum eHSUActivatorStatus { Idle, WaitingForInsert, Inserting, ExtractionDone }

    public struct pHSUActivatorState
    {
        public eHSUActivatorStatus status;
        public bool isSequenceIncomplete;
    }

    public class LG_Sequencer
    {
        public Il2CppSystem.Action OnSequenceDone;
    }

    public class LG_PlaceNavMarkerOnGO : MonoBehaviour
    {
        public NavMarker m_marker = new();
        public bool Visible { get; private set; } = true;
        public void SetMarkerVisible(bool visible)
        {
            Visible = visible;
            Screen.Show("Marker", $"{gameObject.name} marker {(visible ? "shown" : "hidden")}");
        }
        public void UpdatePlayerColor(Color color) => Screen.Show("Marker", $"{gameObject.name} marker colour {color}");
    }

    public class NavMarker
    {
        public Dimension TrackingDimension;
        public eNavMarkerStyle Style { get; private set; }
        public void SetStyle(eNavMarkerStyle style) => Style = style;
    }

    public class CarryItemPickup_Core : MonoBehaviour
    {
        public LG_PlaceNavMarkerOnGO m_navMarkerPlacer;
    }

    public class LG_HSUActivator_Core : MonoBehaviour
    {
        public string PublicName;
        public AIG_CourseNode SpawnNode;
        public StateReplicator<pHSUActivatorState> m_stateReplicator = new();
        public Interact_Base m_insertHSUInteraction;
        public LG_Sequencer m_sequencerExtractionDone = new();
        public CarryItemPickup_Core m_linkedItemComingOut;
        public CarryItemPickup_Core LinkedItemComingOut => m_linkedItemComingOut;
        public Transform m_itemGoingInAlign;

        internal void Place(AIG_CourseNode node)
        {
            SpawnNode = node;
            PublicName = gameObject.name;
            var insert = new GameObject("Interact_InsertItem");
            insert.transform.parent = transform;
            m_insertHSUInteraction = insert.AddComponent<Interact_Base>();
            m_itemGoingInAlign = new GameObject("ItemGoingInAlign").transform;
            m_itemGoingInAlign.parent = transform;
            m_itemGoingInAlign.position = transform.position;
            m_linkedItemComingOut = new GameObject($"{PublicName}_ITEM").AddComponent<CarryItemPickup_Core>();
            m_linkedItemComingOut.transform.parent = transform;
            m_linkedItemComingOut.m_navMarkerPlacer = m_linkedItemComingOut.gameObject.AddComponent<LG_PlaceNavMarkerOnGO>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetupFromCustomGeomorph() { }

        /// <summary>A player inserts the carried item: the insert sequence runs to its end.</summary>
        public void InsertItem()
        {
            if (!m_insertHSUInteraction.IsActive)
            {
                Screen.Show("Activator", $"{PublicName} cannot be used now");
                return;
            }
            Screen.Show("Activator", $"item inserted into {PublicName}");
            var state = new pHSUActivatorState { status = eHSUActivatorStatus.Inserting, isSequenceIncomplete = true };
            SyncStatusChanged(ref state, false);
            state = new pHSUActivatorState { status = eHSUActivatorStatus.ExtractionDone };
            SyncStatusChanged(ref state, false);
            m_sequencerExtractionDone.OnSequenceDone?.Invoke();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SyncStatusChanged(ref pHSUActivatorState newState, bool isRecall)
        {
            m_stateReplicator.m_currentState = newState;
            m_insertHSUInteraction.SetActive(newState.status == eHSUActivatorStatus.Idle);
        }
    }

    public class LG_WorldEventObject : MonoBehaviour
    {
        public LG_Area Area;
        public void Setup(LG_Area area) => Area = area;
    }

    public class LG_InteractWorldEventTrigger : Interact_Base
    {
        public Il2CppSystem.Action<Player.PlayerAgent> OnInteractionTriggered;

        /// <summary>The player uses the trigger.</summary>
        public void Interact(Player.PlayerAgent agent)
        {
            if (!IsActive)
            {
                Screen.Show("Interaction", $"{gameObject.name} cannot be used");
                return;
            }
            Screen.Show("Interaction", $"{gameObject.name} used");
            OnInteractionTriggered?.Invoke(agent);
        }
    }

    public class LG_WorldEventNavMarker : MonoBehaviour
    {
        public LG_PlaceNavMarkerOnGO m_placeNavMarkerOnGo;
        public bool Shown { get; private set; }

        public void SetupWorldEventComponent() => m_placeNavMarkerOnGo = gameObject.AddComponent<LG_PlaceNavMarkerOnGO>();
        public void ShowMarker()
        {
            Shown = true;
            Screen.Show("Marker", $"nav marker {gameObject.name} shown at {transform.position}");
        }
        public void HideMarker()
        {
            Shown = false;
            Screen.Show("Marker", $"nav marker {gameObject.name} hidden");
        }
    }
}
