/*
 * Maps each bioscan core to the cluster manager that owns it. The most recently constructed
 * instance becomes Current and hooks level cleanup, which empties this map and
 * ChainedPuzzleActions.CoresPerInstances.
 */
using ChainedPuzzles;

namespace UpdatedExtraSettings.Managers.ScanManagers;

internal class SyncScanManager
{
    public static SyncScanManager Current;
    public Dictionary<CP_Bioscan_Core, ClusterScanManager> ScanManagers = new Dictionary<CP_Bioscan_Core, ClusterScanManager>();

    public SyncScanManager()
    {
        Current = this;

        Patches.ActionClasses.BuilderActions.OnLevelCleanup += OnLevelCleanup;
    }

    /// <summary>
    /// Dictionary.Add throws if the same core is registered twice.
    /// </summary>
    public void RegisterScanManager(CP_Bioscan_Core core, ClusterScanManager manager) => ScanManagers.Add(core, manager);

    public void OnLevelCleanup()
    {
        ScanManagers.Clear();
        Patches.ActionClasses.ChainedPuzzleActions.CoresPerInstances.Clear();
    }
}
