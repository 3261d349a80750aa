/*
 * Harmony postfixes on CheckpointManager's reload and store methods. Each raises its static Action
 * locally and then broadcasts an event. The receiving side calls only SyncInvoke, so the action
 * runs once on each machine with no echo back. ResetManager subscribes to both actions.
 */
using SNetwork;
using static UpdatedExtraSettings.ConfigFiles.Extras;

namespace UpdatedExtraSettings.Managers;

// -------------------------------------------------- Checkpoint Sync -------------------------------------------------- //
[HarmonyPatch(typeof(CheckpointManager), nameof(CheckpointManager.ReloadCheckpoint))]
public class OnCheckPointLoad
{
    public static void Postfix()
    {
        SyncInvoke();
        GTFO.API.NetworkAPI.InvokeEvent<DummyStruct>("Sync_Checkpoint_Reload", ExtraManager.DummyStruct);
    }

    public static void SyncInvoke()
    {
        // Runs both from the postfix and from the network handler.
        OnCheckpointReload?.Invoke();
    }

    public static System.Action OnCheckpointReload;
}

[HarmonyPatch(typeof(CheckpointManager), nameof(CheckpointManager.StoreCheckpoint))]
public class OnCheckPointSaved
{
    public static void Postfix()
    {
        SyncInvoke();
        GTFO.API.NetworkAPI.InvokeEvent<DummyStruct>("Sync_Checkpoint_Saved", ExtraManager.DummyStruct);
    }

    public static void SyncInvoke()
    {
        OnCheckpointStored?.Invoke();
    }

    public static System.Action OnCheckpointStored;
}
