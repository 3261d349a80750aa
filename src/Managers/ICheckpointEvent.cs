namespace UpdatedExtraSettings.Managers;

/// <summary>
/// A level script or manager that keeps state across checkpoints; ResetManager calls it on store and reload.
/// </summary>
public interface ICheckpointEvent
{
    void OnCheckpointReload();
    void OnCheckpointStored();
}
