/*
 * Loads the hack-door config list from its JSON file in the settings folder, first writing a file
 * with one default entry if none exists. It then rebuilds the static EnabledConfigs map from the
 * enabled entries, keyed by level ID, clearing the map first so a repeated Load leaves no stale
 * levels.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UpdatedExtraSettings.ConfigFiles;
using UpdatedExtraSettings.PluginInfo;

namespace UpdatedExtraSettings.PluginInfo
{
    public class HackDoorConfigSetup
    {
        private static List<HackDoorConfigs> Configs;
        private static string Name { get; } = "HackSecurityDoor.json";
        public static Dictionary<uint, List<HackDoorSecond>> EnabledConfigs = new();
        public static void Load()
        {
            string path = Path.Combine(PluginSetup.ExtraSettingsPath, Name);

            if (File.Exists(path))
            {
                Configs = JsonSerializer.Deserialize<List<HackDoorConfigs>>(File.ReadAllText(path), PluginSetup.SerializerOptions);
                PluginSetup.LogSource.LogDebug($"{Name} has loaded successfully");
            }
            else
            {

                // The default entry is written out as a template and also kept as the loaded list,
                // so the enabled filter below still runs over it.
                Configs = new() { new HackDoorConfigs() };
                string format = JsonSerializer.Serialize(Configs, PluginSetup.SerializerOptions);
                File.WriteAllText(path, format);
                PluginSetup.LogSource.LogWarning($"{Name} did not exist, creating it now");
            }

            // Make sure it only gets the enabled configs
            EnabledConfigs.Clear();

            int count = Configs.Count;

            // Entries whose internalEnabled is false are skipped; Dictionary.Add throws
            // ArgumentException if two enabled entries share a LevelID.
            for (int i = 0; i < count; i++)
                if (Configs[i].internalEnabled)
                    EnabledConfigs.Add(Configs[i].LevelID, Configs[i].DoorLockInfo);
        }
    }
}
