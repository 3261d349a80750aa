/*
 * Passes a warden event's data to the current PowerZoneObjectiveManager, then writes a debug line
 * saying the handler was triggered.
 */
using UpdatedExtraSettings.ConfigFiles;
using UpdatedExtraSettings.Managers.PowerOnZones;

namespace UpdatedExtraSettings.PluginInfo.Handlers
{
    public class PowerZoneEventHandler : ICustomEventHandler
    {
        public PowerZoneEventHandler()
        {
            PluginSetup.LogSource.LogDebug($"{nameof(PowerZoneEventHandler)} has been created");
        }
        public void Trigger(ExtendedWardenData data)
        {
            PowerZoneObjectiveManager.Current.OnWardenEventTrigger(data);
            PluginSetup.LogSource.LogDebug("PowerZoneEventHandler: Triggered");
        }
    }
}
