/*
 * Seven static loaders, one per JSON file in PluginSetup.ExtraSettingsPath, each following the
 * same pattern. Load deserializes the file with PluginSetup.SerializerOptions. If the file is
 * absent, Load writes a single default entry to disk as a template and uses that entry for this
 * load. It then refills EnabledConfigs, keyed by LevelID, with only the entries whose
 * internalEnabled is true. Patches look up ExtraManager.MainLevelLayout in these dictionaries, and
 * Load can run again to reload because the dictionary is cleared first.
 */
using BepInEx.Unity.IL2CPP.Hook;
using BepInEx.Unity.IL2CPP.Utils;
using Player;
using SNetwork;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UpdatedExtraSettings.ConfigFiles;
using UpdatedExtraSettings.Managers;

namespace UpdatedExtraSettings.PluginInfo
{
    /// <summary>
    /// Loads TimedDoors.json; for each enabled level it keeps only the DoorsInfo list, not the
    /// whole entry.
    /// </summary>
    public class TimedDoorsConfigSetup
    {
        public static string Name { get; } = "TimedDoors.json";
        /// <summary>
        /// Holds the full deserialized list, including disabled entries; only Load reads it.
        /// </summary>
        static List<TimedDoorsConfig> Configs;
        public static Dictionary<uint, List<TimedDoorsSecondConfig>> EnabledConfigs = new();
        public static void Load()
        {
            string path = Path.Combine(PluginSetup.ExtraSettingsPath, Name);
            if (File.Exists(path))
            {
                // Malformed JSON makes the deserializer throw here, before EnabledConfigs is
                // cleared, so a failed reload leaves the previous dictionary intact.
                Configs = JsonSerializer.Deserialize<List<TimedDoorsConfig>>(File.ReadAllText(path), PluginSetup.SerializerOptions);
                PluginSetup.LogSource.LogDebug($"{Name} has loaded successfully");
            }
            else
            {
                // The default entry is both written out and used for this load, so it lands in
                // EnabledConfigs only if its internalEnabled is true by default.
                Configs = new()
                {
                    new TimedDoorsConfig(),
                };

                string jsonString = JsonSerializer.Serialize(Configs, options: PluginSetup.SerializerOptions);
                File.WriteAllText(path, jsonString);
                PluginSetup.LogSource.LogWarning($"{Name} did not exist, creating it now");
            }
            // The dictionary is cleared rather than replaced, so any code holding a reference to
            // it sees the reloaded contents.
            EnabledConfigs.Clear();
            for (int i = 0; i < Configs.Count; i++)
            {
                if (!Configs[i].internalEnabled) continue;
                // Dictionary.Add throws on a duplicate key. For example, if entries 0 and 2 are
                // enabled and share a LevelID, the load stops at entry 2 and only the keys added
                // before it remain.
                EnabledConfigs.Add(Configs[i].LevelID, Configs[i].DoorsInfo);
            }
        }
    }
    /// <summary>
    /// Loads HuntEnemies.json; unlike the door loader, it stores the whole entry for each level.
    /// </summary>
    public class HuntEnemiesConfigSetup
    {
        public static string Name { get; } = "HuntEnemies.json";
        static List<HuntEnemyObjectiveConfig> Configs;
        public static Dictionary<uint, HuntEnemyObjectiveConfig> EnabledConfigs = new();
        public static void Load()
        {
            string path = Path.Combine(PluginSetup.ExtraSettingsPath, Name);
            if (File.Exists(path))
            {
                Configs = JsonSerializer.Deserialize<List<HuntEnemyObjectiveConfig>>(File.ReadAllText(path), PluginSetup.SerializerOptions);
                PluginSetup.LogSource.LogDebug($"{Name} has loaded successfully");
            }
            else
            {
                Configs = new()
                {
                    new HuntEnemyObjectiveConfig(),
                };

                string jsonString = JsonSerializer.Serialize(Configs, options: PluginSetup.SerializerOptions);
                File.WriteAllText(path, jsonString);
                PluginSetup.LogSource.LogWarning($"{Name} did not exist, creating it now");
            }
            // The same clear-then-refill step is used, so a level whose entries are all disabled
            // has no key afterwards.
            EnabledConfigs.Clear();
            for (int i = 0; i < Configs.Count; i++)
            {
                if (!Configs[i].internalEnabled) continue;
                EnabledConfigs.Add(Configs[i].LevelID, Configs[i]);
            }
        }
    }
    /// <summary>
    /// Loads CustomTScans.json; the ScansInformation list for each level is what the T-scan patch
    /// walks in order with ScanCreationIndex.
    /// </summary>
    public class CustomTScansConfigSetup
    {
        public static string Name { get; } = "CustomTScans.json";
        static List<MovableScanConfig> Configs;
        public static Dictionary<uint, List<SecondaryMovableScansConfig>> EnabledConfigs = new();
        public static void Load()
        {
            string path = Path.Combine(PluginSetup.ExtraSettingsPath, Name);
            if (File.Exists(path))
            {
                Configs = JsonSerializer.Deserialize<List<MovableScanConfig>>(File.ReadAllText(path), PluginSetup.SerializerOptions);
                PluginSetup.LogSource.LogDebug($"{Name} has loaded successfully");
            }
            else
            {
                Configs = new()
            {
                new MovableScanConfig(),
            };

                string jsonString = JsonSerializer.Serialize(Configs, options: PluginSetup.SerializerOptions);
                File.WriteAllText(path, jsonString);
                PluginSetup.LogSource.LogWarning($"{Name} did not exist, creating it now");
            }
            EnabledConfigs.Clear();
            for (int i = 0; i < Configs.Count; i++)
            {
                if (!Configs[i].internalEnabled) continue;
                // The list keeps the order from the JSON file, and that order is what the T-scan
                // patch matches against successive puzzle setups.
                EnabledConfigs.Add(Configs[i].LevelID, Configs[i].ScansInformation);
            }
        }
    }
    /// <summary>
    /// Loads RandomAlarms.json; for each enabled level it stores that entry's ScanInfo list.
    /// </summary>
    public class RandomAlarmConfigSetup
    {
        public static string Name { get; } = "RandomAlarms.json";
        static List<RandomAlarmConfig> Configs;
        public static Dictionary<uint, List<RandomAlarmSecondConfig>> EnabledConfigs = new();
        public static void Load()
        {
            string path = Path.Combine(PluginSetup.ExtraSettingsPath, Name);
            if (File.Exists(path))
            {
                Configs = JsonSerializer.Deserialize<List<RandomAlarmConfig>>(File.ReadAllText(path), PluginSetup.SerializerOptions);
                PluginSetup.LogSource.LogDebug($"{Name} has loaded successfully");
            }
            else
            {
                Configs = new()
            {
                new RandomAlarmConfig(),
            };

                string jsonString = JsonSerializer.Serialize(Configs, options: PluginSetup.SerializerOptions);
                File.WriteAllText(path, jsonString);
                PluginSetup.LogSource.LogWarning($"{Name} did not exist, creating it now");
            }
            EnabledConfigs.Clear();
            for (int i = 0; i < Configs.Count; i++)
            {
                if (!Configs[i].internalEnabled) continue;
                // A duplicate enabled LevelID throws here, just as it does in the other loaders.
                EnabledConfigs.Add(Configs[i].LevelID, Configs[i].ScanInfo);
            }
        }
    }
    /// <summary>
    /// Loads EnemySpawns.json; it stores a single GroupInfo for each level, taken from GroupSpawns.
    /// </summary>
    public class CustomEnemySpawnsConfigSetup
    {
        public static string Name { get; } = "EnemySpawns.json";
        static List<CustomEnemySpawnsConfig> Configs;
        public static Dictionary<uint, GroupInfo> EnabledConfigs = new();
        public static void Load()
        {
            string path = Path.Combine(PluginSetup.ExtraSettingsPath, Name);
            if (File.Exists(path))
            {
                Configs = JsonSerializer.Deserialize<List<CustomEnemySpawnsConfig>>(File.ReadAllText(path), PluginSetup.SerializerOptions);
                PluginSetup.LogSource.LogDebug($"{Name} has loaded successfully");
            }
            else
            {
                // As in the other loaders, the generated file holds exactly one default entry,
                // which the user can copy to add more levels.
                Configs = new()
                {
                    new CustomEnemySpawnsConfig(),
                };

                string jsonString = JsonSerializer.Serialize(Configs, options: PluginSetup.SerializerOptions);
                File.WriteAllText(path, jsonString);
                PluginSetup.LogSource.LogWarning($"{Name} did not exist, creating it now");

            }
            EnabledConfigs.Clear();
            for (int i = 0; i < Configs.Count; i++)
            {
                if (!Configs[i].internalEnabled) continue;
                EnabledConfigs.Add(Configs[i].LevelID, Configs[i].GroupSpawns);
            }
        }
    }
    /// <summary>
    /// Loads PowerZones.json; it stores the whole entry for each enabled level.
    /// </summary>
    public class PowerAllZonesConfigSetup
    {
        public static string Name { get; } = "PowerZones.json";
        static List<PowerAllZonesConfig> Configs;
        public static Dictionary<uint, PowerAllZonesConfig> EnabledConfigs = new();
        public static void Load()
        {
            string path = Path.Combine(PluginSetup.ExtraSettingsPath, Name);
            if (File.Exists(path))
            {
                Configs = JsonSerializer.Deserialize<List<PowerAllZonesConfig>>(File.ReadAllText(path), PluginSetup.SerializerOptions);
                PluginSetup.LogSource.LogDebug($"{Name} has loaded successfully");
            }
            else
            {
                Configs = new()
                {
                    new PowerAllZonesConfig()
                };

                string jsonString = JsonSerializer.Serialize(Configs, options: PluginSetup.SerializerOptions);
                File.WriteAllText(path, jsonString);
                PluginSetup.LogSource.LogWarning($"{Name} did not exist, creating it now");

            }
            EnabledConfigs.Clear();
            for (int i = 0; i < Configs.Count; i++)
            {
                if (!Configs[i].internalEnabled) continue;
                EnabledConfigs.Add(Configs[i].LevelID, Configs[i]);
            }
        }
    }
    /// <summary>
    /// Loads Misc.json. The bioscan state-change patch only tests whether the current level has a
    /// key here, so for that patch an enabled entry alone switches the behaviour on.
    /// </summary>
    public class MiscConfigSetup
    {
        public static string Name { get; } = "Misc.json";
        static List<MiscConfig> Configs;
        public static Dictionary<uint, MiscConfig> EnabledConfigs = new();
        public static void Load()
        {
            string path = Path.Combine(PluginSetup.ExtraSettingsPath, Name);
            if (File.Exists(path))
            {
                Configs = JsonSerializer.Deserialize<List<MiscConfig>>(File.ReadAllText(path), PluginSetup.SerializerOptions);
                PluginSetup.LogSource.LogDebug($"{Name} has loaded successfully");
            }
            else
            {
                Configs = new()
                {
                    new MiscConfig()
                };

                string jsonString = JsonSerializer.Serialize(Configs, options: PluginSetup.SerializerOptions);
                File.WriteAllText(path, jsonString);
                PluginSetup.LogSource.LogWarning($"{Name} did not exist, creating it now");
            }
            EnabledConfigs.Clear();
            for (int i = 0; i < Configs.Count; i++)
            {
                // A disabled entry is skipped entirely, so ContainsKey returns false for a level
                // whose entries are all disabled.
                if (!Configs[i].internalEnabled) continue;
                EnabledConfigs.Add(Configs[i].LevelID, Configs[i]);
            }
        }
    }
}
