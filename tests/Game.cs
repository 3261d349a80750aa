using System.Text;
using Newtonsoft.Json.Linq;
using UpdatedExtraSettings.PluginInfo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One plug-in load and one game boot for the whole test run (Harmony patches once per process), on a
/// custom folder of its own that holds the game data of tests/data. Tests write the configs they need,
/// then drive the game with the example's commands.
/// </summary>
public static class Game
{
    public static readonly string Folder = Path.Combine(Path.GetTempPath(), "extrasettings-tests-" + Guid.NewGuid().ToString("N"));
    public static readonly string Settings = Path.Combine(Folder, "ExtraSettings");
    public static readonly string LoadOutput;

    static Game()
    {
        Directory.CreateDirectory(Folder);
        // Each tests/data/<part>/GameData_<Block>_bin.json adds its blocks to the folder's file of that name.
        foreach (var group in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data"), "GameData_*.json", SearchOption.AllDirectories).GroupBy(Path.GetFileName))
        {
            var blocks = new JArray(group.SelectMany(f => (JArray)JObject.Parse(File.ReadAllText(f))["Blocks"]));
            File.WriteAllText(Path.Combine(Folder, group.Key), new JObject { ["Blocks"] = blocks }.ToString());
        }
        MTFO.Managers.ConfigManager.CustomPath = Folder;
        LoadOutput = Capture(() =>
        {
            new PluginSetup().Load();
            StartMainGame.Boot();
        });
    }

    /// <summary>Makes sure the game is up.</summary>
    public static void Start() => _ = LoadOutput;

    /// <summary>Writes one config file (JSON) and re-initialises the game data, so the plug-in reads it.</summary>
    public static string Config(string fileName, string json)
    {
        Start();
        File.WriteAllText(Path.Combine(Settings, fileName), json);
        return Run("reinit");
    }

    /// <summary>Runs example commands, a frame after each, and returns what the console showed.</summary>
    public static string Run(params string[] lines)
    {
        Start();
        return Capture(() =>
        {
            foreach (var line in lines)
            {
                Host.Run(line);
                UnityEngine.EngineLoop.Step(0f);
            }
        });
    }

    /// <summary>Leaves any level, then builds the layout and enters it.</summary>
    public static string Level(uint layoutId) => Run(LevelGeneration.Builder.CurrentFloor == null ? "reinit" : "cleanup", $"build {layoutId}", "enter");

    /// <summary>What the console showed while the action ran.</summary>
    public static string Capture(Action action)
    {
        var previous = Console.Out;
        var text = new StringWriter(new StringBuilder());
        Console.SetOut(text);
        try { action(); }
        finally { Console.SetOut(previous); }
        return text.ToString();
    }
}
