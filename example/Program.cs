// The host's part: points MTFO's custom path at the folder, creates the plug-in and calls Load() as the
// loader does, boots the game stand-in, then runs one game action a line (from a file or stdin).
using System.Globalization;
using ChainedPuzzles;
using GameData;
using LevelGeneration;
using Player;
using UnityEngine;
using UpdatedExtraSettings.PluginInfo;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: Example <custom folder> [commands file]");
    return 1;
}
// Set before Load() so that anything the plug-in reads through the custom path during Load already
// sees this folder. A relative argument is resolved against the current directory.
MTFO.Managers.ConfigManager.CustomPath = Path.GetFullPath(args[0]);
new PluginSetup().Load();
StartMainGame.Boot();

// File.ReadLines and ReadStdin are both lazy, so each command runs as soon as its line is read.
var lines = args.Length > 1 ? File.ReadLines(args[1]) : ReadStdin();
// Lines are trimmed first, so blank lines are skipped, and so is any line whose first non-space
// character is '#'.
foreach (var line in lines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith('#')))
{
    Console.WriteLine($"--> {line}");
    // Nothing here catches exceptions, so a bad command ends the program. That covers a missing
    // word, an unparsable number and a search with no match.
    Host.Run(line);
    // Runs a zero-length frame after each command. Start, Update and due coroutines react to the
    // command, but Time.time does not move; only "wait" lets time pass.
    EngineLoop.Step(0f);
}
return 0;

static IEnumerable<string> ReadStdin()
{
    for (string line; (line = Console.ReadLine()) != null;) yield return line;
}

public static class Host
{
    /// <summary>
    /// Uses the invariant culture, so "1.5" parses the same under any system locale.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// Words 1 to 3 are the dimension, layer and local zone index, parsed as integers and cast to
    /// the game's enums. For example, "power 0 0 2 1" uses dimension 0, layer 0 and zone 2, then
    /// generator 1 of that zone.
    /// </summary>
    static LG_Zone Zone(string[] w) =>
        Builder.CurrentFloor.TryGetZoneByLocalIndex((eDimensionIndex)int.Parse(w[1]), (LG_LayerType)int.Parse(w[2]), (eLocalZoneIndex)int.Parse(w[3]), out var zone)
            ? zone : throw new ArgumentException("no such zone");

    public static void Run(string line)
    {
        // Empty entries are dropped, so repeated spaces between words do not shift the indexes.
        var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (w[0])
        {
            case "build": Builder.BuildLevel(uint.Parse(w[1])); break;
            case "enter": GameStateManager.ChangeState(eGameStateName.InLevel); break;
            case "wait": EngineLoop.Run(F(w[1])); break;
            // The words from the sixth on are joined with single spaces into the terminal input.
            // For example, "terminal 0 0 1 0 QUERY CELL" sends "QUERY CELL" to terminal 0.
            case "terminal": Zone(w).TerminalsSpawnedInZone[int.Parse(w[4])].m_command.EvaluateInput(string.Join(' ', w.Skip(5))); break;
            // Iterates over a copy, so changes made to ActiveInstances while scans finish cannot
            // break the loop.
            case "scan": foreach (var puzzle in ChainedPuzzleManager.ActiveInstances.ToList()) puzzle.ScanToEnd(); break;
            case "power": Zone(w).GetComponentsInZone<LG_PowerGenerator_Core>().ElementAt(int.Parse(w[4])).InsertPowerCell(); break;
            case "hsu": Zone(w).GetComponentsInZone<LG_HSUActivator_Core>().ElementAt(int.Parse(w[4])).InsertItem(); break;
            // The zone's source door must be a security door, or the cast throws. The word "hit"
            // as word 4 makes the attempt a hit; any other word makes it a miss.
            case "hack": ((LG_SecurityDoor)Zone(w).m_sourceGate.SpawnedDoor).m_locks.m_intHack.Hackable.Cast<LG_GenericHackable>().Attempt(w[4] == "hit"); break;
            // Picks the first enemy on an active object whose persistentID equals word 1; First
            // throws if there is none.
            case "kill": UnityEngine.Object.FindObjectsOfType<Enemies.EnemyAgent>().First(e => e.EnemyData.persistentID == uint.Parse(w[1])).Die(); break;
            // The JSON is cut from the raw line after "event " instead of being rebuilt from the
            // words, so its own spacing stays intact.
            case "event": WardenObjectiveManager.CheckAndExecuteEventsOnTrigger(InjectLib.JsonNETInjection.JsonInjector.Deserialize<WardenObjectiveEventData>(line[6..])); break;
            case "reactor":
                var reactor = UnityEngine.Object.FindObjectsOfType<LG_WardenObjective_Reactor>().First();
                // "startup" and "next" send those interactions to the first active reactor. Any
                // other word verifies, using word 2 as the code if given and otherwise the
                // reactor's current code.
                if (w[1] == "startup") reactor.AttemptInteract(eReactorInteraction.Initiate_startup);
                else if (w[1] == "next") reactor.AttemptInteract(eReactorInteraction.WaitForVerify_startup);
                else reactor.AttemptVerify(w.Length > 2 ? w[2] : reactor.CurrentVerifyCode);
                break;
            case "interact": WorldEventManager.Current.m_uniqueWorldEventObjectMap[w[1]].GetComponent<LG_InteractWorldEventTrigger>().Interact(PlayerManager.GetLocalPlayerAgent()); break;
            case "pickup": PlayerBackpackManager.LocalBackpack.AddPocketItem(uint.Parse(w[1]), int.Parse(w[2])); break;
            case "throw": Item.ThrowConsumable(uint.Parse(w[1]), new Vector3(F(w[2]), F(w[3]), F(w[4]))); break;
            // Any second word other than "store" reloads the checkpoint.
            case "checkpoint": if (w[1] == "store") CheckpointManager.StoreCheckpoint(); else CheckpointManager.ReloadCheckpoint(); break;
            // The payload is the words after the event name joined by single spaces, so a run of
            // spaces inside a JSON string collapses to one.
            case "receive": GTFO.API.NetworkAPI.Receive(w[1], string.Join(' ', w.Skip(2))); break;
            // The key name must match a KeyCode member exactly. The key is seen as held only
            // during the frame that follows the command.
            case "key": Input.Press(Enum.Parse<KeyCode>(w[1])); break;
            case "reinit": GameDataInit.ReInitialize(); break;
            case "win": GameStateManager.ChangeState(eGameStateName.ExpeditionSuccess); FocusStateManager.EnterMenu(eCM_MenuPage.CMP_ExpeditionSuccess, true); break;
            case "cleanup": Builder.OnLevelCleanup(); break;
            default: Console.WriteLine($"unknown command {w[0]}"); break;
        }
    }
}
