namespace UpdatedExtraSettings.PluginInfo
{
    /// <summary>
    /// Runs one custom warden event type; WardenEventExtensions.EventTypes maps each type to its handler.
    /// </summary>
    public interface ICustomEventHandler
    {
        void Trigger(ExtendedWardenData data);
    }
}
