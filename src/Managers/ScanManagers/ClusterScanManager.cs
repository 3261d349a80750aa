/*
 * Groups the bioscan cores of one chained puzzle instance and records each core in
 * SyncScanManager.Current, which must exist before any core is registered.
 */
using ChainedPuzzles;

namespace UpdatedExtraSettings.Managers.ScanManagers;

internal class ClusterScanManager
{
    public List<CP_Bioscan_Core> BioscanCores = new List<CP_Bioscan_Core>();
    private ChainedPuzzleInstance _instance;

    public ClusterScanManager(ChainedPuzzleInstance instance)
    {
        _instance = instance;
    }

    public void RegisterBioscanCore(CP_Bioscan_Core core)
    {
        BioscanCores.Add(core);
        SyncScanManager.Current.RegisterScanManager(core, this);
    }
    /// <summary>
    /// True only when every core's status is Finished, and also true when no core is registered.
    /// </summary>
    public bool AreAllScansActive() => BioscanCores.All(core => core.State.status == eBioscanStatus.Finished);
}
