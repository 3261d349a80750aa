/*
 * Plugin entry point. Load sets up logging, the settings folder, Harmony patches, the shared JSON
 * options and the JSON injection hooks, then reads every config file and registers a prefab once
 * asset bundles are loaded. The order matters: the config loaders log through LogSource, write
 * default files into ExtraSettingsPath and deserialize with SerializerOptions after its converters
 * are added.
 */
using BepInEx;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using GTFO.API;
using GTFO.API.JSON.Converters;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using InjectLib.JsonNETInjection;
using InjectLib.JsonNETInjection.Supports;
using MTFO.Managers;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using UpdatedExtraSettings.GameScripts.Misc;
using UpdatedExtraSettings.PluginInfo;

namespace UpdatedExtraSettings.PluginInfo
{
    /// <summary>
    /// The soft dependency lets the plugin load without InjectLib, but still after it when it is
    /// present; BepInProcess limits loading to the GTFO.exe process.
    /// </summary>
    [BepInPlugin("com.ExampleDev.ExtraSettings", "ExtraSettings", "0.0.1")]
    [BepInDependency("GTFO.InjectLib", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInProcess("GTFO.exe")]
    public class PluginSetup : BasePlugin
    {
        public static ManualLogSource LogSource;
        public static Harmony m_Harmony;
        public static string ExtraSettingsPath = Path.Combine(ConfigManager.CustomPath, "ExtraSettings");

        /// <summary>
        /// Shared by all config loaders: comments and trailing commas are tolerated, property names
        /// match regardless of case, and indented output keeps the generated default files
        /// readable.
        /// </summary>
        public static readonly JsonSerializerOptions SerializerOptions = new()
        {
            ReadCommentHandling = JsonCommentHandling.Skip,
            PropertyNameCaseInsensitive = true,
            IncludeFields = true,
            AllowTrailingCommas = true,
            WriteIndented = true
        };
        public override void Load()
        {
            LogSource = Log;

            // Create folder
            if (!Directory.Exists(ExtraSettingsPath))
                Directory.CreateDirectory(ExtraSettingsPath);

            // Harmony
            m_Harmony = new Harmony("UpdatedExtraSettings");
            m_Harmony.PatchAll();

            //Setup serializer
            SerializerOptions.Converters.Add(new LocalizedTextConverter());
            // Converters must be added before these options are first used to serialize or
            // deserialize, because System.Text.Json locks an options instance on first use and
            // later changes throw InvalidOperationException.
            SerializerOptions.Converters.Add(new GTFO.API.JSON.Converters.Vector3Converter());
            SerializerOptions.Converters.Add(new GTFO.API.JSON.Converters.Vector2Converter());
            SerializerOptions.Converters.Add(new GTFO.API.JSON.Converters.ColorConverter());
            SerializerOptions.Converters.Add(new InjectLibConnector());
            
            // Inject ourselves
            CustomEnumsHandler.Inject();
            JsonInjector.SetConverter(new EventTypeConverter());
            JsonInjector.AddHandler(new EventDataHandler());
            JsonInjector.AddHandler(new ItemDataHandler());
            // Creates the event handlers now, so they hook level cleanup and asset loading before the first level.
            _ = WardenEventExtensions.EventTypes;
            LoadConfigFiles();

            // LoadAssets runs only once AssetAPI reports the bundles loaded, so the prefab path it
            // names can be found.
            AssetAPI.OnAssetBundlesLoaded += LoadAssets;
            // All done :3
            Log.LogDebug("ExtraSettings has loaded!");
        }

        static void LoadAssets()
        {
            PrefabAPI.CreateConsumableInstance<ConsumableSentry>("Assets/MyPrefabs/Consumable_Sentry.prefab");
        }

        public static void LoadConfigFiles()
        {
            // Each loader reads or creates its own file independently; the stopwatch only measures
            // the total time for the debug log.
            Stopwatch sw = Stopwatch.StartNew();
            HackDoorConfigSetup.Load();
            TerminalPortalConfigSetup.Load();
            ReactorWaveEventsConfigSetup.Load();
            TimedDoorsConfigSetup.Load();
            HuntEnemiesConfigSetup.Load();
            CustomTScansConfigSetup.Load();
            RandomAlarmConfigSetup.Load();
            CustomEnemySpawnsConfigSetup.Load();
            PowerAllZonesConfigSetup.Load();
            MiscConfigSetup.Load();
            sw.Stop();
            LogSource.LogDebug($"It took {sw.ElapsedMilliseconds} ms to load all the configs");
        }
    }
}
