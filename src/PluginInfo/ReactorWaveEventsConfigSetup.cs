/*
 * Loads the reactor wave event configs from their JSON file in the settings folder, writing a file
 * with one default entry when the file is absent. It then refills the static EnabledConfigs map
 * with each enabled entry's reactor placement list, keyed by level ID, clearing the map first so
 * reloading drops levels no longer enabled.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UpdatedExtraSettings.ConfigFiles;
using UpdatedExtraSettings.PluginInfo;

namespace UpdatedExtraSettings.PluginInfo
{
    public class ReactorWaveEventsConfigSetup
    {
        private static List<CustomReactorEventsConfig> Configs;
        public static string Name { get; } = "ReactorEvents.json";
        public static Dictionary<uint, List<ReactorPlacementConfig>> EnabledConfigs = new();
        public static void Load()
        {
            string path = Path.Combine(PluginSetup.ExtraSettingsPath, Name);

            if (File.Exists(path))
            {
                Configs = JsonSerializer.Deserialize<List<CustomReactorEventsConfig>>(File.ReadAllText(path), PluginSetup.SerializerOptions);
                PluginSetup.LogSource.LogDebug($"{Name} has loaded successfully");
            }
            else
            {

                // The freshly made default list is both saved as a template and used as the loaded
                // configs, so it passes through the same enabled filter.
                Configs = new() { new CustomReactorEventsConfig() };
                string format = JsonSerializer.Serialize(Configs, PluginSetup.SerializerOptions);
                File.WriteAllText(path, format);
                PluginSetup.LogSource.LogWarning($"{Name} did not exist, creating it now");
            }

            // Make sure it only gets the enabled configs
            EnabledConfigs.Clear();

            int count = Configs.Count;

            // Disabled entries are ignored; two enabled entries with the same LevelID make
            // Dictionary.Add throw ArgumentException.
            for (int i = 0; i < count; i++)
                if (Configs[i].internalEnabled)
                    EnabledConfigs.Add(Configs[i].LevelID, Configs[i].ReactorInfos);
        }
    }
}
