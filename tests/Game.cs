using System.Text;
using UpdatedExtraSettings.PluginInfo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One plug-in load and one game boot for the whole test run (Harmony patches once per process), on a
/// custom folder of its own. Tests write the configs and data they need, then re-initialise.
/// </summary>
public static class Game
{
    public static readonly string Folder = Path.Combine(Path.GetTempPath(), "extrasettings-tests-" + Guid.NewGuid().ToString("N"));
    public static readonly string Settings = Path.Combine(Folder, "ExtraSettings");
    public static readonly string LoadOutput;

    static Game()
    {
        Directory.CreateDirectory(Folder);
        MTFO.Managers.ConfigManager.CustomPath = Folder;
        LoadOutput = Capture(() =>
        {
            new PluginSetup().Load();
            StartMainGame.Boot();
        });
    }

    /// <summary>Makes sure the game is up.</summary>
    public static void Start() => _ = LoadOutput;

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
