using ChainedPuzzles;

namespace UpdatedExtraSettings.Managers.ScanManagers;

internal class SyncScanManager
{
    public static SyncScanManager Current;
    public Dictionary<ChainedPuzzleInstance, ClusterScanManager> ScanManagers = new Dictionary<ChainedPuzzleInstance, ClusterScanManager>();

    public SyncScanManager()
    {
        // The last instance created becomes Current; each instance adds its own cleanup handler.
        Current = this;

        Patches.ActionClasses.BuilderActions.OnLevelCleanup += OnLevelCleanup;
    }

    public void RegisterScanManager(ChainedPuzzleInstance instance, ClusterScanManager manager) => ScanManagers.Add(instance, manager);

    public void OnLevelCleanup()
    {
        ScanManagers.Clear();
        // Cores per instance are cleared together with the managers, so no stale puzzle references
        // survive into the next level.
        Patches.ActionClasses.ChainedPuzzleActions.CoresPerInstances.Clear();
    }
}
