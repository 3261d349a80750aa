// Stand-in for the game's chained puzzles (ChainedPuzzles): security scans built from their data block, made
// of bioscan cores, clusters of cores and moving scans. Started, scanned and solved scans print a line.
using System.Runtime.CompilerServices;
using GameData;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using LevelGeneration;
using Player;
using UnityEngine;

namespace ChainedPuzzles
{
    public enum eChainedPuzzleInteraction { Activate, Deactivate }
    public enum eChainedPuzzleStatus { Disabled, Active, Solved }
    public enum eBioscanStatus { Disabled, Waiting, Scanning, Finished }

    public struct pChainedPuzzleState
    {
        public eChainedPuzzleStatus status;
        public bool isSolved;
    }

    public struct pBioscanState
    {
        public eBioscanStatus status;
        public float progress;
    }

    public interface iChainedPuzzleOwner : IIl2CppInterface { }

    public interface iChainedPuzzleCore : IIl2CppInterface
    {
        bool IsMovable { get; }
    }

    public interface iChainedPuzzleMovable : IIl2CppInterface
    {
        bool UsingStaticBioscanPoints { get; }
        List<Vector3> ScanPositions { get; }
    }

    public static class ChainedPuzzleManager
    {
        static readonly List<ChainedPuzzleInstance> instances = new();
        public static IEnumerable<ChainedPuzzleInstance> ActiveInstances => instances.Where(i => i && i.m_stateReplicator.State.status == eChainedPuzzleStatus.Active);

        public static ChainedPuzzleInstance CreatePuzzleInstance(uint puzzleDataId, LG_Area sourceArea, Vector3 position, Transform parent) =>
            CreatePuzzleInstance(ChainedPuzzleDataBlock.GetBlock(puzzleDataId) ?? throw new ArgumentException($"No chained puzzle data block {puzzleDataId}"), sourceArea, position, parent);

        public static ChainedPuzzleInstance CreatePuzzleInstance(ChainedPuzzleDataBlock data, LG_Area sourceArea, Vector3 position, Transform parent)
        {
            var instance = new GameObject($"ChainedPuzzle_{data.persistentID}").AddComponent<ChainedPuzzleInstance>();
            instance.transform.parent = parent;
            instance.transform.position = position;
            instance.Data = data;
            instance.m_sourceArea = sourceArea;
            instance.m_stateReplicator.owner = instance;
            var cores = new List<iChainedPuzzleCore>();
            for (int i = 0; i < data.ChainedPuzzle.Count; i++)
            {
                var part = data.ChainedPuzzle[i];
                if (part.Type == "Cluster")
                {
                    var cluster = NewCore<CP_Cluster_Core>(instance, i, false);
                    var children = new List<iChainedPuzzleCore>();
                    for (int c = 0; c < Math.Max(1, part.Count); c++) children.Add(NewCore<CP_Bioscan_Core>(cluster, c, part.Movable));
                    cluster.m_childCores = new Il2CppReferenceArray<iChainedPuzzleCore>(children.ToArray());
                    cores.Add(cluster);
                }
                else cores.Add(NewCore<CP_Bioscan_Core>(instance, i, part.Movable));
            }
            instance.m_chainedPuzzleCores = cores.ToArray();
            instances.Add(instance);
            Builder.SetupPuzzle(instance);
            return instance;
        }

        static T NewCore<T>(Component parent, int index, bool movable) where T : MonoBehaviour, iChainedPuzzleCore
        {
            var core = new GameObject($"{typeof(T).Name}_{index}").AddComponent<T>();
            core.transform.parent = parent.transform;
            core.transform.position = parent.transform.position;
            var owner = parent as ChainedPuzzleInstance ?? parent.GetComponentInParent<ChainedPuzzleInstance>();
            if (core is CP_Bioscan_Core bioscan)
            {
                bioscan.m_owner = owner;
                bioscan.m_puzzleIndex = index;
                bioscan.m_playerScanner = core.gameObject.AddComponent<CP_PlayerScanner>();
                if (movable) bioscan.m_movingComp = core.gameObject.AddComponent<CP_BasicMovable>();
            }
            if (core is CP_Cluster_Core cluster)
            {
                cluster.m_owner = owner;
                cluster.m_puzzleIndex = index;
            }
            return core;
        }
    }

    public class ChainedPuzzleStateReplicator
    {
        internal ChainedPuzzleInstance owner;
        public pChainedPuzzleState State { get; set; }
        public void SetStateUnsynced(pChainedPuzzleState state)
        {
            State = state;
            if (state.isSolved) Screen.Show("Scan", $"chained puzzle {owner.Data.persistentID} solved");
        }
    }

    public class ChainedPuzzleInstance : MonoBehaviour, iChainedPuzzleOwner
    {
        public ChainedPuzzleDataBlock Data;
        public Il2CppSystem.Action OnPuzzleSolved;
        public ChainedPuzzleStateReplicator m_stateReplicator = new();
        public iChainedPuzzleCore[] m_chainedPuzzleCores;
        internal LG_Area m_sourceArea;
        public bool IsSolved => m_stateReplicator.State.isSolved;

        internal void SetupCores()
        {
            foreach (var core in m_chainedPuzzleCores)
            {
                if (core is CP_Bioscan_Core { IsMovable: true } movable) SetupMovement(movable.gameObject, m_sourceArea);
                if (core is CP_Cluster_Core cluster) cluster.Setup();
                if (core is CP_Bioscan_Core bioscan) bioscan.Setup();
            }
        }

        /// <summary>The game's default path for a moving scan.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetupMovement(GameObject gameObject, LG_Area sourceArea)
        {
            var movable = gameObject.GetComponent<CP_BasicMovable>();
            var start = gameObject.transform.position;
            for (int i = 0; i < 3; i++) movable.ScanPositions.Add(start + new Vector3(i * 2f, 0, 0));
        }

        public void AttemptInteract(eChainedPuzzleInteraction interaction)
        {
            if (interaction != eChainedPuzzleInteraction.Activate || IsSolved) return;
            m_stateReplicator.State = new pChainedPuzzleState { status = eChainedPuzzleStatus.Active };
            Screen.Show("Scan", $"chained puzzle {Data.persistentID} started{(Data.TriggerAlarmOnActivate ? $" ({Data.PublicAlarmName})" : "")}");
            foreach (var core in AllBioscans)
            {
                if (core.m_movingComp != null) Screen.Show("Scan", $"moving scan {core.m_puzzleIndex}: {core.m_movingComp.ScanPositions.Count} points ({core.m_movingComp.m_amountOfPositions} positions, speed {core.m_movingComp.m_movementSpeed}), path shown: {core.m_revealWithHoloPath}");
                core.OnSyncStateChange(eBioscanStatus.Waiting, 0f, new(), 4, null, false);
            }
        }

        internal IEnumerable<CP_Bioscan_Core> AllBioscans => m_chainedPuzzleCores.SelectMany(c => c is CP_Cluster_Core cluster ? cluster.m_childCores.OfType<CP_Bioscan_Core>() : new[] { (CP_Bioscan_Core)c });

        /// <summary>The players stand in every scan of the puzzle until it is solved.</summary>
        public void ScanToEnd()
        {
            var players = new Il2CppSystem.Collections.Generic.List<PlayerAgent>(PlayerManager.PlayerAgentsInLevel);
            foreach (var core in AllBioscans)
            {
                core.OnSyncStateChange(eBioscanStatus.Scanning, 0.5f, players, 4, null, false);
                core.OnSyncStateChange(eBioscanStatus.Finished, 1f, players, 4, null, false);
                core.m_playerScanner.StopScan();
            }
            m_stateReplicator.SetStateUnsynced(new pChainedPuzzleState { status = eChainedPuzzleStatus.Solved, isSolved = true });
            OnPuzzleSolved?.Invoke();
        }
    }

    public class CP_BasicMovable : MonoBehaviour, iChainedPuzzleMovable
    {
        public bool UsingStaticBioscanPoints => true;
        public List<Vector3> ScanPositions { get; } = new();
        public int m_amountOfPositions = 24;
        public float m_movementSpeed = 1.5f;
    }

    public class CP_PlayerScanner : MonoBehaviour
    {
        public float[] m_scanSpeeds = { 1f, 0.75f, 0.5f, 0.25f };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopScan() { }
    }

    public class CP_Bioscan_Core : MonoBehaviour, iChainedPuzzleCore
    {
        public iChainedPuzzleOwner m_owner;
        public int m_puzzleIndex;
        public CP_BasicMovable m_movingComp;
        public CP_PlayerScanner m_playerScanner;
        public bool m_revealWithHoloPath = true;
        public pBioscanState State;
        public bool IsMovable => m_movingComp != null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSyncStateChange(eBioscanStatus status, float progress, Il2CppSystem.Collections.Generic.List<PlayerAgent> playersInScan, int playersMax, Il2CppStructArray<bool> reqItemStatus, bool isDropinState)
        {
            if (State.status != status && status != eBioscanStatus.Waiting) Screen.Show("Scan", $"{gameObject.name} of chained puzzle {m_owner.Cast<ChainedPuzzleInstance>().Data.persistentID}: {status}");
            State = new pBioscanState { status = status, progress = progress };
        }
    }

    public class CP_Cluster_Core : MonoBehaviour, iChainedPuzzleCore
    {
        public iChainedPuzzleOwner m_owner;
        public int m_puzzleIndex;
        public Il2CppReferenceArray<iChainedPuzzleCore> m_childCores;
        public bool IsMovable => false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup() { }
    }
}
