// Stand-in for the game's enemies and course graph (Enemies, AIGraph, ES, the Mastermind and the noise
// manager). Spawns, waves, despawns, deaths, damage and noise print a line.
using System.Runtime.CompilerServices;
using Agents;
using AIGraph;
using Enemies;
using GameData;
using UnityEngine;

namespace AIGraph
{
    public class AIG_CourseNode
    {
        public LevelGeneration.LG_Zone m_zone;
        public LevelGeneration.LG_Area m_area;
        public LevelGeneration.Dimension m_dimension;
        public LevelGeneration.LG_LayerType LayerType;
        public Vector3 Position;
        public List<LevelGeneration.LG_Light> m_lightsInNode = new();
        public Il2CppSystem.Collections.Generic.List<EnemyAgent> m_enemiesInNode = new();
        public bool IsValid => m_zone;
        public Vector3 GetRandomPositionInside() => Position + new Vector3(UnityEngine.Random.Range(-2f, 2f), 0, UnityEngine.Random.Range(-2f, 2f));

        /// <summary>The dimension's course node nearest to the position, if one lies within the search distance.</summary>
        public static bool TryGetCourseNode(eDimensionIndex dimensionIndex, Vector3 position, float searchDistance, out AIG_CourseNode courseNode)
        {
            courseNode = LevelGeneration.Dimension.GetDimension(dimensionIndex, out var dimension)
                ? dimension.CourseGraph.m_nodes.Where(node => (node.Position - position).magnitude <= searchDistance).OrderBy(node => (node.Position - position).magnitude).FirstOrDefault()
                : null;
            return courseNode != null;
        }
    }

    public class AIG_CourseGraph
    {
        public List<AIG_CourseNode> m_nodes = new();
    }

    public struct pCourseNode
    {
        internal AIG_CourseNode node;
        public pCourseNode(AIG_CourseNode node) => this.node = node;
        public bool TryGet(ref AIG_CourseNode courseNode)
        {
            if (node == null) return false;
            courseNode = node;
            return true;
        }
    }
}

namespace ES
{
    /// <summary>An enemy's state in its state machine.</summary>
    public class ES_Base
    {
        public EnemyAgent m_enemyAgent;
    }
}

public class ES_Dead : ES.ES_Base
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CommonEnter()
    {
        var node = m_enemyAgent.CourseNode;
        node?.m_enemiesInNode.Remove(m_enemyAgent);
        Screen.Show("Enemy", $"{m_enemyAgent.name} died in {node?.m_zone?.AliasName}");
        m_enemyAgent.OnDeadCallback?.Invoke();
        UnityEngine.Object.Destroy(m_enemyAgent.gameObject);
    }
}

namespace ES.ESCustomBuilder
{
    /// <summary>Builds an enemy's states.</summary>
    public static class ESCustomBuilder
    {
        internal static ES_Dead Dead(EnemyAgent agent) => new() { m_enemyAgent = agent };
    }
}

namespace Enemies
{
    public enum EnemyGroupType { Default, Hibernating, Patrol, Pureness }
    public enum eEnemyGroupSpawnType { Containment, RandomInArea, OnLine }

    public enum DamageNoiseLevel { Normal, Low }

    public class Dam_EnemyDamage
    {
        internal EnemyAgent owner;
        public float HealthMax = 20f;
        public float Health = 20f;

        public void MeleeDamage(float dam, Agent sourceAgent, Vector3 position, Vector3 direction, int limbID, float staggerMulti, float precisionMulti, float environmentMulti, float backstabberMulti, bool sleeperMulti, DamageNoiseLevel damageNoiseLevel, uint gearCategoryId)
        {
            if (Health <= 0) return;
            Health -= dam;
            Screen.Show("Damage", $"{owner.name} takes {dam} damage");
            if (Health <= 0) owner.Die();
        }
    }

    public class EnemyAgent : Agent
    {
        static int serials;
        public EnemyDataBlock EnemyData;
        public Il2CppSystem.Action OnDeadCallback;
        public Dam_EnemyDamage Damage = new();
        public AgentMode Mode;

        internal static EnemyAgent Create(uint enemyId, Vector3 position, AIG_CourseNode node, AgentMode mode = AgentMode.Hibernate)
        {
            var agent = new GameObject($"Enemy_{enemyId}_{++serials}").AddComponent<EnemyAgent>();
            agent.transform.parent = node.m_area.transform;
            agent.transform.position = position;
            agent.EnemyData = EnemyDataBlock.GetBlock(enemyId) ?? new EnemyDataBlock { persistentID = enemyId, name = $"Enemy {enemyId}" };
            agent.CourseNode = node;
            agent.Mode = mode;
            agent.Damage.owner = agent;
            node.m_enemiesInNode.Add(agent);
            return agent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup() { }

        public static EnemyAgent SpawnEnemy(uint enemyId, Vector3 position, AIG_CourseNode node, AgentMode mode)
        {
            var agent = Create(enemyId, position, node, mode);
            agent.Setup();
            Screen.Show("Enemy", $"{agent.name} spawned in {node.m_zone.AliasName} at {position} ({mode})");
            return agent;
        }

        public void Die() => ES.ESCustomBuilder.ESCustomBuilder.Dead(this).CommonEnter();

        public void OnDeSpawn()
        {
            CourseNode?.m_enemiesInNode.Remove(this);
            Screen.Show("Enemy", $"{name} despawned");
            Destroy(gameObject);
        }
    }
}

public enum SurvivalWaveSpawnType { InRelationToClosestAlivePlayer, InSuppliedCourseNodeZone, InSuppliedCourseNode, InFrontOfPlayers, FromElevatorDirection }

public class Mastermind
{
    public static Mastermind Current = new();
    ushort waves;

    public bool TriggerSurvivalWave(AIG_CourseNode refNode, uint settingsID, uint populationDataID, out ushort eventID, SurvivalWaveSpawnType spawnType = SurvivalWaveSpawnType.InRelationToClosestAlivePlayer, float spawnDelay = 0f, float areaDistance = 2f, bool playScreamOnSpawn = false, bool doTrigger = true, Vector3 position = default, string worldEventObjectFilter = "")
    {
        eventID = ++waves;
        Screen.Show("Enemy wave", $"wave {eventID}: settings {settingsID}, population {populationDataID}, {spawnType} from {refNode?.m_zone?.AliasName}{(playScreamOnSpawn ? ", scream" : "")}");
        return true;
    }

    public void SpawnGroup(Vector3 position, AIG_CourseNode node, EnemyGroupType groupType, eEnemyGroupSpawnType spawnType, EnemyGroupDataBlock groupData, float populationScore, Vector3 spawnOnLineVec, Il2CppSystem.Object spawnPlacement)
    {
        Screen.Show("Enemy", $"group {groupData?.persistentID} spawns in {node.m_area.name} at {position} ({groupType}, {spawnType})");
        foreach (var role in groupData?.Roles ?? new())
            for (int i = 0; i < role.Count; i++) EnemyAgent.SpawnEnemy(role.Enemy, position, node, AgentMode.Hibernate);
    }
}

public enum NM_NoiseType { Detectable, InstaDetect }

public struct NM_NoiseData
{
    public Agent noiseMaker;
    public AIG_CourseNode node;
    public Vector3 position;
    public float radiusMin, radiusMax, yScale;
    public NM_NoiseType type;
    public bool includeToNeightbourAreas, raycastFirstNode;
}

public static class NoiseManager
{
    public static void MakeNoise(NM_NoiseData data) => Screen.Show("Noise", $"{data.type} noise in {data.node?.m_zone?.AliasName} at {data.position}, radius {data.radiusMin}-{data.radiusMax}");
}
