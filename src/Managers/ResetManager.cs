/*
 * Forwards checkpoint reloads and saves to EnemyActions and to the registered ICheckpointEvent
 * objects, and forwards reloads to the HSUActivatorScript objects as well. It empties generator
 * info and the HSU list at each build. StartGame must run once for any of this to happen, because
 * it subscribes with += and a second call would double every handler. Other code fills the two
 * lists.
 */
using UpdatedExtraSettings.GameScripts.WardenObjectives;
using UpdatedExtraSettings.Patches;
using UpdatedExtraSettings.Patches.ActionClasses;
using UpdatedExtraSettings.PluginInfo;
using static UpdatedExtraSettings.PluginInfo.PluginSetup;

namespace UpdatedExtraSettings.Managers;

public class ResetManager
{
    public static List<HSUActivatorScript> HSUActivatorScripts = new List<HSUActivatorScript>();
    public static List<ICheckpointEvent> CheckpointEvents = new List<ICheckpointEvent>();

    public static void StartGame()
    {
        BuilderActions.OnBuild += ClearDictionaries;
        OnCheckPointLoad.OnCheckpointReload += OnCheckpointReload;
        OnCheckPointSaved.OnCheckpointStored += OnCheckpointStored;
    }

    private static void ClearDictionaries()
    {
        Generator_Core_Setup_PF.GenInfo.Clear();
        HSUActivatorScripts.Clear();
        // The last level's scripts were destroyed with it; managers that are no scripts stay.
        CheckpointEvents.RemoveAll(checkpointEvent => checkpointEvent is UnityEngine.Object script && !script);
        LogSource.LogDebug("Clearing dictionaries for ResetManager");
    }

    private static void OnCheckpointReload()
    {
        // The order is EnemyActions first, then checkpoint events, then HSU scripts.
        EnemyActions.OnCheckpointReload();

        if (CheckpointEvents.Count > 0)
        {
            for (int i = 0; i < CheckpointEvents.Count; i++)
            {
                CheckpointEvents[i].OnCheckpointReload();
            }
        }

        if (HSUActivatorScripts.Count > 0)
        {
            for (int i = 0; i < HSUActivatorScripts.Count; i++)
            {
                HSUActivatorScripts[i].OnCheckpoint();
            }
        }

        LogSource.LogDebug("RESET MANAGER: Oncheckpointreload");
    }

    private static void OnCheckpointStored()
    {
        // HSU scripts are not told about saves; only reloads reach them.
        EnemyActions.OnCheckpointStored();

        if (CheckpointEvents.Count > 0)
        {
            for (int i = 0; i < CheckpointEvents.Count; i++)
            {
                CheckpointEvents[i].OnCheckpointStored();
            }
        }

        LogSource.LogDebug("RESET MANAGER: Oncheckpointstored");
    }
}
