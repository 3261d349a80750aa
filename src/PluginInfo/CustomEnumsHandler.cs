/*
 * Adds this plugin's custom warden event types and terminal commands to the game's own enums at
 * runtime. Inject first fills two name-to-value dictionaries from the custom enums, then hands
 * each one to EnumInjector for the matching game enum.
 */
using Il2CppInterop.Runtime.Injection;
using UpdatedExtraSettings.ConfigFiles;
using UpdatedExtraSettings.Managers;
using UpdatedExtraSettings.PluginInfo.Handlers;

namespace UpdatedExtraSettings.PluginInfo
{
    internal class CustomEnumsHandler
    {
        public static void Inject() 
        {
            // This must run before injection because both dictionaries start empty. A second call
            // to Inject would throw, since Dictionary.Add rejects a name that is already present.
            RegisterEvents();
            EnumInjector.InjectEnumValues<GameData.eWardenObjectiveEventType>(customEvents);
            EnumInjector.InjectEnumValues<LevelGeneration.TERM_Command>(customTerminalCommands);
            PluginSetup.LogSource.LogDebug("Injecting enums");
        }

        private static void RegisterEvents()
        {
            foreach (var val in Enum.GetValues<eCustomWardenEventType>()) customEvents.Add(val.ToString(), (int)val);
            foreach (var val in Enum.GetValues<eTERM_Custom_Command>()) customTerminalCommands.Add(val.ToString(), (int)val);
        }

        private static readonly Dictionary<string, object> customEvents = new();
        private static readonly Dictionary<string, object> customTerminalCommands = new();
    }
}
