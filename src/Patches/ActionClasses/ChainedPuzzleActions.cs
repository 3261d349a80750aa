/*
 * Records the bioscan cores of every chained puzzle as it is set up, and once the level build
 * finishes, links configured cores together through ClusterScanManager instances. It also rewrites
 * the movement points of movable scans inside clusters from custom T-scan configs. SetupActions
 * subscribes the handlers to the game's setup events and the build-done event, so it must run
 * before those events fire. CoresPerInstances is filled in setup order, and OnBuildDone later
 * reads it by position. ScanCreationIndex is a cursor into the T-scan config list that moves
 * forward once per cluster setup.
 */
using ChainedPuzzles;
using CellMenu;
using GameData;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using SNetwork;
using UnityEngine;
using UpdatedExtraSettings.PluginInfo;
using static UpdatedExtraSettings.PluginInfo.CustomTScansConfigSetup;
using static UpdatedExtraSettings.PluginInfo.MiscConfigSetup;
using static UpdatedExtraSettings.PluginInfo.PluginSetup;
using static UpdatedExtraSettings.PluginInfo.RandomAlarmConfigSetup;
using static UpdatedExtraSettings.Managers.ExtraManager;
using UpdatedExtraSettings.Managers.ScanManagers;
using UpdatedExtraSettings.ConfigFiles;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Unity.IL2CPP.Utils;

namespace UpdatedExtraSettings.Patches.ActionClasses
{
    public class ChainedPuzzleActions
	{
        /// <summary>
        /// Keyed by the puzzle's persistent ID, then by puzzle instance. Each CoreInfo holds the
        /// cores of one setup call: a single bioscan or all child cores of one cluster, appended in
        /// the order the events fire. Config indices for instances and cores are positions in this
        /// order.
        /// </summary>
        public static Dictionary<uint, Dictionary<ChainedPuzzleInstance, List<CoreInfo>>> CoresPerInstances = new();
        public class CoreInfo
		{
            public List<CP_Bioscan_Core> cores = new();
            public CoreInfo(List<CP_Bioscan_Core> cores)
            {
                this.cores = cores;
			}
		}

        /// <summary>
        /// Advances on every cluster setup while it is below the config count, whether or not the
        /// current entry matched. Entries are therefore consumed in the order clusters are created.
        /// </summary>
        public static int ScanCreationIndex = 0;
        /// <summary>
        /// Delegates run in subscription order, so a cluster's movable positions are rewritten by
        /// SetupClusterTScan before ClusterScanSetup records its cores.
        /// </summary>
        public static void SetupActions()
		{
            CP_Cluster_Setup.OnClusterSetup += SetupClusterTScan;
			CP_Cluster_Setup.OnClusterSetup += ClusterScanSetup;
            CP_Bioscan_Core_Setup.OnBioscanCoreSetup += BioscanCoreSetup;
            BuilderActions.OnBuildDone += OnBuildDone;
		}

		/// <summary>
		/// For each sync-scan config whose puzzle has recorded cores, builds one ClusterScanManager
		/// per ConnectedScans group, bound to the instance at TargetChainedPuzzleInstanceIndex. It
		/// then registers each listed core. For example, an entry with TargetChainedPuzzleIndex 5,
		/// TargetChainedPuzzleInstanceIndex 0, Index 1 and ClusterIndex 2 picks the first instance
		/// recorded under key 5, its second CoreInfo, and that entry's third core.
		/// </summary>
		private static void OnBuildDone()
		{
            if (!MiscConfigSetup.EnabledConfigs.ContainsKey(MainLevelLayout)) return;
            var configs = MiscConfigSetup.EnabledConfigs[MainLevelLayout].SyncScans;

			for (int i = 0; i < configs.Count; i++)
			{
                if (CoresPerInstances.ContainsKey(configs[i].ChainedPuzzleID))
				{
                    var puzzleInstances = CoresPerInstances[configs[i].ChainedPuzzleID].Keys.ToList();

                    for (int k = 0; k < configs[i].ConnectedScans.Count; k++)
                    {
                        ClusterScanManager scanManager = new(puzzleInstances[configs[i].TargetChainedPuzzleInstanceIndex]);
                        for (int j = 0; j < configs[i].ConnectedScans[k].Count; j++)
                        {
                            var info = configs[i].ConnectedScans[k][j];
                            // TargetChainedPuzzleIndex is used as a persistent-ID key into
                            // CoresPerInstances, not as a list position.
                            CoresPerInstances.TryGetValue(info.TargetChainedPuzzleIndex, out var dict);
                            var instanceKeys = dict.Keys.ToList();
                            var key = instanceKeys[info.TargetChainedPuzzleInstanceIndex];

                            scanManager.RegisterBioscanCore(dict[key][info.Index].cores[info.ClusterIndex]);
                        }
                    }
                }
			}
		}

        /// <summary>
        /// Stores a standalone bioscan as a one-core CoreInfo under its owning instance, creating
        /// the outer or inner dictionary entry on first use. Nothing is recorded when the current
        /// layout has no misc config.
        /// </summary>
        private static void BioscanCoreSetup(CP_Bioscan_Core __instance)
		{
            if(!MiscConfigSetup.EnabledConfigs.ContainsKey(MainLevelLayout)) return;

            var owner = __instance.m_owner.Cast<ChainedPuzzleInstance>();
            List<CP_Bioscan_Core> cores = new() { __instance };

            if (CoresPerInstances.TryGetValue(owner.Data.persistentID, out var dict))
            {
                if (dict.ContainsKey(owner)) dict[owner].Add(new(cores));
                else dict.Add(owner, new() { new(cores) });
            }
            else
            {
                var coresPerInstance = new Dictionary<ChainedPuzzleInstance, List<CoreInfo>> { { owner, new() { new(cores) } } };
                CoresPerInstances.Add(owner.Data.persistentID, coresPerInstance);
            }
        }

        private static void ClusterScanSetup(CP_Cluster_Core __instance)
        {
            if (!MiscConfigSetup.EnabledConfigs.ContainsKey(MainLevelLayout)) return;

            var owner = __instance.m_owner.Cast<ChainedPuzzleInstance>();
            // Child cores are kept in m_childCores order, so a config's ClusterIndex selects a
            // core by its position in the cluster.
            List<CP_Bioscan_Core> cores = __instance.m_childCores.ToList().Select(core => core.Cast<CP_Bioscan_Core>()).ToList();

            if (CoresPerInstances.TryGetValue(owner.Data.persistentID, out var dict))
            {
                if (dict.ContainsKey(owner)) dict[owner].Add(new (cores));
                else dict.Add(owner, new() { new (cores) });
            }
            else
            {
                var coresPerInstance = new Dictionary<ChainedPuzzleInstance, List<CoreInfo>> { { owner, new () { new(cores) } } };
                CoresPerInstances.Add(owner.Data.persistentID, coresPerInstance);
            }
        }

        /// <summary>
        /// Uses the config at the cursor only if its ChainedPuzzleID equals this cluster's puzzle.
        /// In that config, each ScanPositions entry whose PuzzleIndex matches the cluster's
        /// m_puzzleIndex targets the child core at ClusterIndex.
        /// </summary>
        private static void SetupClusterTScan(CP_Cluster_Core __instance)
        {
            if (!CustomTScansConfigSetup.EnabledConfigs.ContainsKey(MainLevelLayout)) return;

            ChainedPuzzleInstance chainedPuzzleInstance = __instance.m_owner.Cast<ChainedPuzzleInstance>();
            SecondaryMovableScansConfig config = null;

            if (ScanCreationIndex < CustomTScansConfigSetup.EnabledConfigs[MainLevelLayout].Count
                && CustomTScansConfigSetup.EnabledConfigs[MainLevelLayout][ScanCreationIndex].ChainedPuzzleID == chainedPuzzleInstance.Data.persistentID)
                config = CustomTScansConfigSetup.EnabledConfigs[MainLevelLayout][ScanCreationIndex];

            if (config == null)
            {
                if (ScanCreationIndex < CustomTScansConfigSetup.EnabledConfigs[MainLevelLayout].Count)
                    ScanCreationIndex++;
            }
            else
            {
                for (int i = 0; i < config.ScanPositions.Count; i++)
                {
                    if (config.ScanPositions[i].PuzzleIndex == __instance.m_puzzleIndex)
                    {
                        iChainedPuzzleCore puzzlecore = __instance.m_childCores[config.ScanPositions[i].ClusterIndex];
                        if (puzzlecore.IsMovable)
                        {
                            CP_Bioscan_Core cP_Bioscan_Core = puzzlecore.Cast<CP_Bioscan_Core>();

                            // Old points are cleared and holo-path reveal is turned off for every
                            // targeted movable core, even when the static-points branch below does
                            // not add new ones.
                            cP_Bioscan_Core.m_movingComp.ScanPositions.Clear();
                            cP_Bioscan_Core.m_revealWithHoloPath = false;

                            if (cP_Bioscan_Core.m_movingComp.UsingStaticBioscanPoints)
                            {
                                // Points are only added when ClusterIndex also equals the core's
                                // own m_puzzleIndex.
                                if (config.ScanPositions[i].ClusterIndex == cP_Bioscan_Core.m_puzzleIndex)
                                {
                                    foreach (var position in config.ScanPositions[i].ScanPoints)
                                        cP_Bioscan_Core.m_movingComp.ScanPositions.Add(position);
                                    cP_Bioscan_Core.m_movingComp.m_amountOfPositions = config.ScanPositions[i].AmountOfPositions;
                                    // A ScanSpeed of zero keeps the core's existing movement
                                    // speed.
                                    if(config.ScanPositions[i].ScanSpeed != 0)
                                        cP_Bioscan_Core.m_movingComp.m_movementSpeed = config.ScanPositions[i].ScanSpeed;
                                }
                            }

                            LogSource.LogDebug($"Setting up T scan Cluster with ChainedPuzzleID: {chainedPuzzleInstance.Data.persistentID}");
                        }
                    }
                }
                if (ScanCreationIndex < CustomTScansConfigSetup.EnabledConfigs[MainLevelLayout].Count)
                    ScanCreationIndex++;
            }
        }
    }
}
