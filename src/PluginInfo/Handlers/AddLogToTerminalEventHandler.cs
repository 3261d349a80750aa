/*
 * Adds or removes one log file on one terminal when a warden event fires. The terminal is found
 * from the event's dimension, layer, local zone index and terminal index. Enabled chooses adding
 * the event's log; otherwise the log with the same file name is removed.
 */
using GameData;
using LevelGeneration;
using UpdatedExtraSettings.ConfigFiles;
using UpdatedExtraSettings.Managers;

namespace UpdatedExtraSettings.PluginInfo.Handlers
{
    public class AddLogToTerminalEventHandler : ICustomEventHandler
    {
        public AddLogToTerminalEventHandler()
        {
            PluginSetup.LogSource.LogDebug($"{nameof(AddLogToTerminalEventHandler)} has been created");
        }
        public void Trigger(ExtendedWardenData data)
        {
            var logInfo = data.ExtraData.TerminalLogInfo;
            var terminal = ExtraManager.GetTerminalFromIndex(data.DimensionIndex, data.Layer, data.LocalIndex, data.GenTermIndex);
            // Removal goes only by FileName, so the rest of LogData has no effect when Enabled is
            // false.
            if (data.Enabled) terminal.AddLocalLog(logInfo.LogData, true);
            else terminal.RemoveLocalLog(logInfo.LogData.FileName);
            PluginSetup.LogSource.LogDebug($"Adding log {logInfo.LogData.FileName} to {terminal.PublicName}");
        }
    }
}
