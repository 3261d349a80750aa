/*
 * Loads the terminal portal command configs from their JSON file in the settings folder, or
 * creates that file holding one default entry when it is missing. Afterwards it empties and
 * refills the static EnabledConfigs map, keyed by level ID, with the portal info of every enabled
 * entry, so calling Load again leaves no stale levels behind.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UpdatedExtraSettings.ConfigFiles;
using UpdatedExtraSettings.PluginInfo;

namespace UpdatedExtraSettings.PluginInfo
{
    public class TerminalPortalConfigSetup
    {
        private static List<PortalTerminalCommandConfig> Configs;
        public static string Name { get; } = "TerminalPortal.json";
        public static Dictionary<uint, List<PortalTerminalCommandSecondaryConfig>> EnabledConfigs = new();
        public static void Load()
        {
            string path = Path.Combine(PluginSetup.ExtraSettingsPath, Name);

            if (File.Exists(path))
            {
                Configs = JsonSerializer.Deserialize<List<PortalTerminalCommandConfig>>(File.ReadAllText(path), PluginSetup.SerializerOptions);
                PluginSetup.LogSource.LogDebug($"{Name} has loaded successfully");
            }
            else
            {

                // The default list written to disk is also the list the filter below reads, so a
                // first run behaves exactly as if that file had been loaded.
                Configs = new() { new PortalTerminalCommandConfig() };
                string format = JsonSerializer.Serialize(Configs, PluginSetup.SerializerOptions);
                File.WriteAllText(path, format);
                PluginSetup.LogSource.LogWarning($"{Name} did not exist, creating it now");
            }

            // Make sure it only gets the enabled configs
            EnabledConfigs.Clear();

            int count = Configs.Count;

            // Only entries with internalEnabled set are added; a repeated LevelID among enabled
            // entries makes Dictionary.Add throw ArgumentException.
            for (int i = 0; i < count; i++)
                if (Configs[i].internalEnabled)
                    EnabledConfigs.Add(Configs[i].LevelID, Configs[i].PortalInfo);
        }
    }
}
