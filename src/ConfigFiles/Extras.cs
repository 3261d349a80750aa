/*
 * Groups the nested settings types that the level config files share. Placements locates something
 * by layer, dimension, zone, area and terminal index. The other classes combine Placements with
 * terminal commands, uplinks, enemy waves, lights, generators, HSU activators and weighted puzzle
 * picks. Most classes fill their nested objects and lists in a constructor, so a freshly built
 * instance holds no null there. GeneratorInfo instead holds live level objects.
 */
using LevelGeneration;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using UnityEngine;

namespace UpdatedExtraSettings.ConfigFiles;

public class Extras
{
    /// <summary>
    /// Holds only indices and enums that pick a spot. It has no constructor, so each enum starts at
    /// its zero value, the indices at 0 and Random at false.
    /// </summary>
    public class Placements
    {
        public LG_LayerType Layer { get; set; }
        public GameData.eLocalZoneIndex ZoneIndex { get; set; }
        public eDimensionIndex DimensionIndex { get; set; }
        public int AreaIndex { get; set; }
        public int GenTermIndex { get; set; }
        /// <summary>
        /// If true, then we'll pick a random position along the global action seed
        /// </summary>
        public bool Random { get; set; }
    }

    public class TerminalCommandInfo
    {
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public string TerminalCommand { get; set; } = "";
        /// <summary>
        /// ACTIVATE_REACTOR is the slot used unless the config names another.
        /// </summary>
        public LevelGeneration.TERM_Command TerminalCommandSlot { get; set; } = LevelGeneration.TERM_Command.ACTIVATE_REACTOR;
        public Localization.LocalizedText CommandDescription { get; set; }
        public uint ChainedPuzzleID { get; set; }
        public uint ChainedPuzzleMidID { get; set; }
    }

    public class UplinkInfo
    {
        public uint ChainedPuzzleToStart { get; set; }
        /// <summary>
        /// If the uplink is setup to send out multiple waves, then set the amount of rounds here. Otherwise leave this at 1.
        /// </summary>
        public uint NumberOfRounds { get; set; }
        public bool IsCorrupted { get; set; }
        public bool RandomReceiver { get; set; }
        public Placements ReceiverPlacement { get; set; }
        public List<GameData.GenericEnemyWaveData> EnemyWaveData { get; set; }
        /// <summary>
        /// Starts with one round, not corrupted, and with an empty placement and wave list so
        /// neither is null. ChainedPuzzleToStart and RandomReceiver keep their type defaults.
        /// </summary>
        public UplinkInfo()
        {
            NumberOfRounds = 1;
            IsCorrupted = false;
            ReceiverPlacement = new();
            EnemyWaveData = new();
        }
    }

    public class EnemyWaveInfo
    {
        public uint SurvivalWaveSettingsID { get; set; }
        public uint SurvivalWavePopulationID { get; set; }
        public SurvivalWaveSpawnType WaveSpawnType { get; set; }
        /// <summary>
        /// If true, then it will target this spawn zone for all spawn positions
        /// </summary>
        public bool OverrideSpawnZone { get; set; }
        public Placements SpawnSettings { get; set; }
        public float Delay { get; set; }
        public int AreaDistance { get; set; }
        /// <summary>
        /// Pretty spicy option
        /// </summary>
        public bool PlayScreamOnSpawn { get; set; }
        /// <summary>
        /// Defaults are settings ID 3 and population ID 7, spawning in front of the players, no
        /// override, no delay, area distance 2 and a scream on spawn.
        /// </summary>
        public EnemyWaveInfo()
        {
            SurvivalWaveSettingsID = 3;
            SurvivalWavePopulationID = 7;
            WaveSpawnType = SurvivalWaveSpawnType.InFrontOfPlayers;
            OverrideSpawnZone = false;
            SpawnSettings = new();
            Delay = 0f;
            AreaDistance = 2;
            PlayScreamOnSpawn = true;
        }
    }

    public class LightOptions
    {
        /// <summary>
        /// Left 0, up to 1. down from 0 to -1
        /// </summary>
        public float LightBlink { get; set; }
        public float LightIntensity { get; set; }
        /// <summary>
        /// LightOptions has no constructor, so LightColor starts as default(Color), with every
        /// channel 0, alpha included.
        /// </summary>
        public Color LightColor { get; set; }
    }

    public class ReactorTerminalSettings
    {
        public Placements TerminalPlacement { get; set; }
        public TerminalCommandInfo CommandInfo { get; set; }
        public UplinkInfo UplinkInfo { get; set; }
        public string TerminalGatherDownloadText { get; set; }
        public string TerminalGatherDownloadCompleteText { get; set; }
        public float DownloadTime { get; set; }
        /// <summary>
        /// A public field, not a property, that starts empty. Each inner list is its own group of
        /// events.
        /// </summary>
        public List<List<GameData.WardenObjectiveEventData>> EventsOnComplete = new();
        /// <summary>
        /// JsonIgnore keeps this out of serialized JSON, so only code sets it. Until then it holds
        /// BackdoorCommand, the enum's zero value.
        /// </summary>
        [JsonIgnore]
        public eTerminalSetup TerminalSetup { get; set; }
        /// <summary>
        /// Fills the placement, command and uplink. The two text fields stay null and DownloadTime
        /// stays 0.
        /// </summary>
        public ReactorTerminalSettings()
        {
            TerminalPlacement = new();
            CommandInfo = new();
            UplinkInfo = new();
        }
    }

    public class HSUActivatorPlacement
    {
        public Placements ActivatorPlacement { get; set; }
        public uint ChainedPuzzleID { get; set; }
        /// <summary>
        /// The field initializer makes a zero-filled two-slot array, which the constructor then
        /// replaces with 137 and 141.
        /// </summary>
        public uint[] ItemIDsForActivator = new uint[2];
        public Vector3 ScanPosition { get; set; }
        public bool RequireItemInExitScan { get; set; }
        public bool CanTakeOutItem { get; set; }
        public bool CanUseAgainForWave { get; set; }
        public eCarryItemInsertTargetType TargetType { get; set; }
        /// <summary>
        /// ChainedPuzzleID defaults to 4 and ScanPosition to the zero vector. CanTakeOutItem,
        /// CanUseAgainForWave and TargetType keep their type defaults.
        /// </summary>
        public HSUActivatorPlacement()
        {
            ActivatorPlacement = new();
            ItemIDsForActivator = new uint[2] { 137, 141 };
            ChainedPuzzleID = 4;
            ScanPosition = default;
            RequireItemInExitScan = false;
        }
    }

    public class ReactorGenPlacement
    {
        public Placements GenPlacement { get; set; }
        public List<List<GameData.WardenObjectiveEventData>> EventsOnComplete = new();
        public ReactorGenPlacement()
        {
            GenPlacement = new();
        }
    }

    public class PowerAllZonesTerminalConfig
    {
        public eVerificationType VerificationType { get; set; }
        public Placements TerminalPlacement { get; set; }
        public TerminalCommandInfo TerminalCommandInfo { get; set; }
        public Placements VerificationTerminalPlacement { get; set; }
        public TerminalCommandInfo VerificationCommandInfo { get; set; }
        /// <summary>
        /// Every nested object starts non-null, and VerificationType starts at None.
        /// </summary>
        public PowerAllZonesTerminalConfig()
        {

            VerificationType = eVerificationType.None;
            TerminalPlacement = new();
            TerminalCommandInfo = new();
            VerificationTerminalPlacement = new();
            VerificationCommandInfo = new();
        }
    }
    public class PowerAllZonesGeneratorConfig
    {
        public Placements GeneratorPlacement { get; set; }
        /// <summary>
        /// If we should include the terminal to power in the generator
        /// </summary>
        public bool PowerTerminal { get; set; }
        public bool isObjective { get; set; }
        /// <summary>
        /// You can use format {0} in here to pass in the generator's name
        /// </summary>
        public string MessageOnPower { get; set; }
        /// <summary>
        /// The constructor seeds this list with one default Placements entry.
        /// </summary>
        public List<Placements> TerminalsToPower = new();
        public PowerAllZonesGeneratorConfig()
        {
            GeneratorPlacement = new();
            PowerTerminal = false;
            isObjective = false;
            MessageOnPower = "POWER RESTORED TO {0}";
            TerminalsToPower.Add(new());
        }
    }

    /// <summary>
    /// Explicit values fix each kind's number, so reordering the members would not change them.
    /// </summary>
    public enum eReactorEventType
    {
        None = 0,
        Generator = 1,
        TerminalUplink = 2,
        BackdoorCommand = 3,
        TerminalGather = 4,
        InsertBigPickup = 5
    }

    /// <summary>
    /// BackdoorCommand is 0, so it is the value that any unassigned eTerminalSetup holds.
    /// </summary>
    public enum eTerminalSetup
    {
        BackdoorCommand = 0,
        TerminalGather = 1
    }

    public class HSUPlacement
    {
        public Placements ActivatorPlacement { get; set; }
        public List<List<GameData.WardenObjectiveEventData>> EventsOnComplete = new();
        public HSUPlacement()
        {
            ActivatorPlacement = new();
        }
    }

    /// <summary>
    /// The constructor starts GenCores with the one core passed in, and further cores can be
    /// appended to the same list for that zone.
    /// </summary>
    public class GeneratorInfo
    {
        public LevelGeneration.LG_Zone GenZone { get; set; }
        public List<LevelGeneration.LG_PowerGenerator_Core> GenCores = new();
        public GeneratorInfo(LG_Zone _Zone, LG_PowerGenerator_Core _Core)
        {
            GenZone = _Zone;
            GenCores.Add(_Core);
        }
    }

    public class KillEvent
    {
        public int KillRequirement { get; set; }
        public List<GameData.WardenObjectiveEventData> Events = new();
        /// <summary>
        /// KillRequirement starts at 0 and Events starts empty.
        /// </summary>
        public KillEvent()
        {
            KillRequirement = 0;
        }
    }
    /// <summary>
    /// It has no constructor, so puzzleID and weight both start at 0.
    /// </summary>
    public class WeightedItem
    {
        public uint puzzleID { get; set; }
        /// <summary>
        /// Higher values are rarer 
        /// </summary>
        public float weight { get; set; }
    }
}
