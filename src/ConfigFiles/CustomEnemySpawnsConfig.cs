/*
 * Defines the settings for custom enemy spawns in one level. A top-level record holds a level ID,
 * a name, an enabled flag and a GroupInfo. GroupInfo holds two lists: group spawns and wave spawn
 * points. Each constructor fills in fixed defaults. GroupInfo puts one default entry in each list,
 * so a new config already has one group spawn and one wave spawn point ready to edit.
 */
using Agents;
using AIGraph;
using BepInEx.Configuration;
using Enemies;
using LevelGeneration;
using SNetwork;
using System.Collections.Generic;
using UnityEngine;
using UpdatedExtraSettings.PluginInfo;
using static UpdatedExtraSettings.ConfigFiles.Extras;
using UpdatedExtraSettings.ConfigFiles.ExtraConfigInfo;

namespace UpdatedExtraSettings.ConfigFiles
{
    public class CustomEnemySpawnsConfig
    {
        public GroupInfo GroupSpawns { get; set; }
        public uint LevelID { get; set; }
        public string internalName { get; set; }

        public bool internalEnabled { get; set; }
        public CustomEnemySpawnsConfig()
        {
            // A new config gets a GroupInfo that already carries its own default entries.
            GroupSpawns = new();
           
            LevelID = 0;
            internalName = "Test";
            internalEnabled = false;
        }
    }
    public class GroupInfo
    {
        public List<GroupSpawnInfo> GroupSpawns = new List<GroupSpawnInfo>();

        public List<WaveSpawnInfo> EnemyWaveSpawnPoints = new List<WaveSpawnInfo>();

        public GroupInfo()
        {
           // The constructor adds one default entry to each list. A config built this way
           // therefore never starts with empty lists.
           GroupSpawns.Add(new GroupSpawnInfo());
           EnemyWaveSpawnPoints.Add(new WaveSpawnInfo());
        }
    }
    public class WaveSpawnInfo
    {
        public Placements TargetZone { get; set; }
        /// <summary>
        /// Defaults to the zero vector.
        /// </summary>
        public Vector3 spawnPosition { get; set; }
        public WaveSpawnInfo()
        {
            TargetZone = new();
            spawnPosition = new();
        }
    }

    public class GroupSpawnInfo
    {
        public Placements TargetZone { get; set; }

        /// <summary>
        /// Starts as an empty array, not null.
        /// </summary>
        public int[] PossibleAreas = new int[] { };

        public EnemyGroupType EnemyGroupType { get; set; }

        public eEnemyGroupSpawnType EnemyGroupSpawnType { get; set; }
        public uint EnemyGroupDataBlockID { get; set; }
        public AgentMode EnemyMode { get; set; }

        public bool SingleEnemy { get; set; }
        public bool RandomSpawn { get; set; }

        public Vector3 spawnPosition { get; set; }

        public float PopulationScore { get; set; }

        public Vector3 SpawnOnLineVec { get; set; }

        public GroupSpawnInfo()
        {
            TargetZone = new();
            EnemyGroupType = EnemyGroupType.Default;
            EnemyGroupSpawnType = eEnemyGroupSpawnType.Containment;
            EnemyGroupDataBlockID = 0;
            SingleEnemy = false;
            spawnPosition = new();
            // Defaults to -1. Any score set in a config replaces it.
            PopulationScore = -1f;
            SpawnOnLineVec = new();

        }
    }
}
