// Stand-in for the game's computer terminals (LevelGeneration): the terminal, its command interpreter with
// the output queue, logs, and the uplink puzzle. Terminal lines and outputs print to the console.
using System.Runtime.CompilerServices;
using AIGraph;
using GameData;
using UnityEngine;

public static class SerialGenerator
{
    static readonly System.Random random = new(1);
    static readonly string[] words = { "ALPHA", "BRAVO", "DELTA", "ECHO", "FOXTROT", "KILO", "LIMA", "OSCAR", "SIERRA", "TANGO", "VICTOR", "ZULU" };
    public static string GetIpAddress() => $"{random.Next(10, 255)}.{random.Next(0, 255)}.{random.Next(0, 255)}.{random.Next(1, 255)}";
    public static string GetCodeWord() => words[random.Next(words.Length)] + random.Next(10, 99);
    public static string GetCodeWordPrefix() => ((char)('A' + random.Next(26))).ToString() + random.Next(10, 99);
}

namespace LevelGeneration
{
    public enum TERM_Command
    {
        None = 0,
        Help = 1,
        ReadLog = 5,
        ShowList = 6,
        UplinkConnect = 25,
        UplinkVerify = 26,
        UplinkConnectCORRUPTED = 27,
        UplinkConfirm = 28,
        ACTIVATE_REACTOR = 40,
        ReactorVerify = 41,
        TERMINAL_EXIT = 60,
    }

    public enum TERM_CommandRule { Normal, OnlyOnce, NoCommand, Disabled }

    public enum TerminalLineType { Normal, Warning, Fail, ProgressWait, SpinningWaitDone }

    public struct pComputerTerminalState
    {
        public Il2CppSystem.Collections.Generic.List<TERM_Command> UsedCommands;
        public TERM_Command[] RemovedCommands;
    }

    public class TerminalUplinkPuzzleRound : Il2CppSystem.Object
    {
        public int CorrectIndex;
        public string[] Prefixes;
        public string[] Codes;
    }

    public class TerminalUplinkPuzzle : Il2CppSystem.Object
    {
        public Il2CppSystem.Collections.Generic.List<TerminalUplinkPuzzleRound> m_rounds = new();
        public string TerminalUplinkIP;
        public int m_roundIndex;
        public int m_lastRoundIndexToUpdateGui;
        public Vector3 m_position;
        public bool IsCorrupted;
        public LG_ComputerTerminal m_terminal;
        public bool Connected;
        public bool Solved;
        public Il2CppSystem.Action OnPuzzleSolved;
        public TerminalUplinkPuzzleRound CurrentRound => m_rounds[m_roundIndex];
    }

    public class TextMeshProOnScreen : Behaviour { }

    public class FPItemHolder
    {
        public bool InTerminalTrigger;
    }

    public class LG_ComputerTerminal : MonoBehaviour
    {
        static int serials = 100;
        public string PublicName;
        public int m_serialNumber;
        public AIG_CourseNode SpawnNode;
        public LG_ComputerTerminalCommandInterpreter m_command;
        public StateReplicator<pComputerTerminalState> m_stateReplicator = new();
        public Transform m_wardenObjectiveSecurityScanAlign;
        public TerminalUplinkPuzzle UplinkPuzzle;
        public LG_ComputerTerminal CorruptedUplinkReceiver;
        public bool m_isWardenObjective;
        public ChainedPuzzles.ChainedPuzzleInstance m_chainPuzzleForWardenObjective;
        public TMPro.TextMeshPro m_text;
        public Player.PlayerAgent m_localInteractionSource;
        internal readonly Dictionary<string, TerminalLogFileData> logs = new(StringComparer.OrdinalIgnoreCase);
        internal readonly HashSet<TERM_Command> hidden = new();

        internal static LG_ComputerTerminal Spawn(LG_Area area, AIG_CourseNode node)
        {
            var terminal = new GameObject("TERMINAL").AddComponent<LG_ComputerTerminal>();
            terminal.m_serialNumber = ++serials;
            terminal.name = terminal.PublicName = $"TERMINAL_{terminal.m_serialNumber}";
            terminal.transform.parent = area.transform;
            terminal.transform.position = area.transform.position;
            terminal.SpawnNode = node;
            terminal.m_wardenObjectiveSecurityScanAlign = new GameObject("SecurityScanAlign").transform;
            terminal.m_wardenObjectiveSecurityScanAlign.parent = terminal.transform;
            terminal.m_wardenObjectiveSecurityScanAlign.position = terminal.transform.position;
            terminal.m_text = terminal.gameObject.AddComponent<TMPro.TextMeshPro>();
            terminal.gameObject.AddComponent<Interact_ComputerTerminal>();
            terminal.m_stateReplicator.State = new pComputerTerminalState { UsedCommands = new(), RemovedCommands = new TERM_Command[10] };
            terminal.m_command = new LG_ComputerTerminalCommandInterpreter(terminal);
            return terminal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update() => m_command.PlayQueue(Time.deltaTime);

        public void AddLine(string line) => AddLine(TerminalLineType.Normal, line);
        public void AddLine(TerminalLineType type, string line) => Screen.Show(PublicName, type == TerminalLineType.Normal ? line : $"{type}: {line}");

        public void AddLocalLog(TerminalLogFileData log, bool local)
        {
            logs[log.FileName] = log;
            Screen.Show(PublicName, $"new log {log.FileName}");
        }

        public void RemoveLocalLog(string fileName)
        {
            if (logs.Remove(fileName)) Screen.Show(PublicName, $"log {fileName} removed");
        }

        public bool CommandIsUsed(TERM_Command cmd) => m_stateReplicator.m_currentState.UsedCommands.Contains(cmd);

        public void TrySyncSetCommandRule(TERM_Command cmd, TERM_CommandRule rule)
        {
            if (m_command.commands.TryGetValue(cmd, out var entry)) entry.Rule = rule;
        }

        public void TrySyncSetCommandShow(TERM_Command cmd)
        {
            hidden.Remove(cmd);
            Screen.Show(PublicName, $"command {m_command.NameOf(cmd)} shown");
        }

        public void TrySyncSetCommandHidden(TERM_Command cmd)
        {
            hidden.Add(cmd);
            Screen.Show(PublicName, $"command {m_command.NameOf(cmd)} hidden");
        }

        public void OnProximityExit() { }
        public void ExitFPSView() => Screen.Show(PublicName, "player leaves the terminal");
    }

    public class TerminalCommand
    {
        public string Name;
        public Localization.LocalizedText Description;
        public TERM_CommandRule Rule;
    }

    public class LG_ComputerTerminalCommandInterpreter
    {
        public LG_ComputerTerminal m_terminal;
        public Il2CppSystem.Action OnEndOfQueue;
        internal readonly Dictionary<TERM_Command, TerminalCommand> commands = new();
        readonly Queue<(TerminalLineType type, string text, float time)> queue = new();
        float waiting;

        public LG_ComputerTerminalCommandInterpreter(LG_ComputerTerminal terminal)
        {
            m_terminal = terminal;
            AddCommand(TERM_Command.Help, "HELP", new() { UntranslatedText = "Show the commands" }, TERM_CommandRule.Normal);
            AddCommand(TERM_Command.ShowList, "LOGS", new() { UntranslatedText = "List the logs" }, TERM_CommandRule.Normal);
            AddCommand(TERM_Command.ReadLog, "READ", new() { UntranslatedText = "Read a log" }, TERM_CommandRule.Normal);
        }

        internal string NameOf(TERM_Command cmd) => commands.TryGetValue(cmd, out var c) ? c.Name : cmd.ToString();

        public void AddCommand(TERM_Command cmd, string name, Localization.LocalizedText description, TERM_CommandRule rule = TERM_CommandRule.Normal) =>
            commands[cmd] = new TerminalCommand { Name = name, Description = description, Rule = rule };

        public void AddOutput(string line, bool spacing = true) => AddOutput(TerminalLineType.Normal, line);
        public void AddOutput(TerminalLineType type, string line, float time = 0f, TerminalSoundType sound = default, TerminalSoundType soundEnd = default) =>
            queue.Enqueue((type, line, time));
        public void AddOutputEmptyLine() => AddOutput(TerminalLineType.Normal, "");

        /// <summary>The queued output plays out over frames; its end invokes OnEndOfQueue.</summary>
        internal void PlayQueue(float deltaTime)
        {
            waiting -= deltaTime;
            bool played = false;
            while (waiting <= 0f && queue.Count > 0)
            {
                var (type, text, time) = queue.Dequeue();
                m_terminal.AddLine(type, text);
                waiting = time;
                played = true;
            }
            if (played && queue.Count == 0)
            {
                var onEnd = OnEndOfQueue;
                OnEndOfQueue = null;
                onEnd?.Invoke();
            }
        }

        bool IsAvailable(TERM_Command cmd) => !m_terminal.hidden.Contains(cmd) && !m_terminal.m_stateReplicator.m_currentState.RemovedCommands.Contains(cmd);

        /// <summary>A player types a line into the terminal.</summary>
        public void EvaluateInput(string inputLine)
        {
            if (!m_terminal.GetComponent<Interact_ComputerTerminal>().IsActive)
            {
                Screen.Show(m_terminal.PublicName, "has no power and cannot be used");
                return;
            }
            m_terminal.AddLine($"> {inputLine}");
            var words = inputLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string param1 = words.Length > 1 ? words[1] : "", param2 = words.Length > 2 ? words[2] : "";
            var found = commands.Where(c => words.Length > 0 && string.Equals(c.Value.Name, words[0], StringComparison.OrdinalIgnoreCase) && IsAvailable(c.Key)).ToList();
            if (found.Count == 0)
            {
                AddOutput(TerminalLineType.Fail, $"'{inputLine}' is not a valid command.");
                return;
            }
            var (cmd, command) = (found[0].Key, found[0].Value);
            var used = m_terminal.m_stateReplicator.m_currentState.UsedCommands;
            if (command.Rule == TERM_CommandRule.OnlyOnce)
            {
                if (used.Contains(cmd))
                {
                    AddOutput(TerminalLineType.Fail, $"{command.Name} can only be used once.");
                    return;
                }
                used.Add(cmd);
            }
            ReceiveCommand(cmd, inputLine, param1, param2);
        }

        /// <summary>The game's handling of a recognised command.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReceiveCommand(TERM_Command cmd, string inputLine, string param1, string param2)
        {
            switch (cmd)
            {
                case TERM_Command.Help:
                    foreach (var c in commands.Where(c => IsAvailable(c.Key))) AddOutput($"{c.Value.Name} - {c.Value.Description}");
                    break;
                case TERM_Command.ShowList:
                    foreach (var log in m_terminal.logs.Keys) AddOutput(log);
                    break;
                case TERM_Command.ReadLog:
                    AddOutput(m_terminal.logs.TryGetValue(param1, out var file) ? file.FileContent?.ToString() : $"No log named {param1}");
                    break;
                case TERM_Command.UplinkConnect: TerminalUplinkConnect(param1, param2); break;
                case TERM_Command.UplinkConnectCORRUPTED: TerminalCorruptedUplinkConnect(param1, param2); break;
                case TERM_Command.UplinkConfirm: TerminalCorruptedUplinkConfirm(param1, param2); break;
                case TERM_Command.UplinkVerify: TerminalUplinkVerify(param1, param2); break;
                default:
                    AddOutput(TerminalLineType.Normal, $"{NameOf(cmd)} executed");
                    break;
            }
        }

        bool CanConnect(string uplinkIp)
        {
            if (m_terminal.UplinkPuzzle?.TerminalUplinkIP == uplinkIp) return true;
            AddOutput(TerminalLineType.Fail, $"Could not connect to {uplinkIp}");
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TerminalUplinkConnect(string param1, string param2)
        {
            if (!CanConnect(param1)) return false;
            StartTerminalUplinkSequence(param1, false);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TerminalCorruptedUplinkConnect(string param1, string param2)
        {
            if (!CanConnect(param1)) return false;
            AddOutput(TerminalLineType.Warning, $"Connection corrupted: confirm on {m_terminal.CorruptedUplinkReceiver?.PublicName}");
            m_terminal.CorruptedUplinkReceiver?.m_command.AddCommand(TERM_Command.UplinkConfirm, "UPLINK_CONFIRM", new() { UntranslatedText = "Confirm the uplink" });
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TerminalCorruptedUplinkConfirm(string param1, string param2)
        {
            var sender = m_terminal.CorruptedUplinkReceiver;
            if (sender?.UplinkPuzzle == null) return false;
            sender.m_command.StartTerminalUplinkSequence(sender.UplinkPuzzle.TerminalUplinkIP, true);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartTerminalUplinkSequence(string uplinkIp, bool corrupted = false)
        {
            var puzzle = m_terminal.UplinkPuzzle;
            puzzle.Connected = true;
            puzzle.m_roundIndex = 0;
            AddOutput(TerminalLineType.SpinningWaitDone, $"Establishing uplink to {uplinkIp}", 2f);
            TerminalUplinkSequenceOutputs(m_terminal, corrupted);
        }

        /// <summary>Shows the current round's codes, on the receiver when the uplink is corrupted.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TerminalUplinkSequenceOutputs(LG_ComputerTerminal terminal, bool corrupted)
        {
            var puzzle = terminal.UplinkPuzzle;
            var round = puzzle.CurrentRound;
            var shownOn = corrupted && terminal.CorruptedUplinkReceiver ? terminal.CorruptedUplinkReceiver : terminal;
            shownOn.AddLine($"Uplink round {puzzle.m_roundIndex + 1}/{puzzle.m_rounds.Count}: verify the code for prefix {round.Prefixes[round.CorrectIndex]}");
            for (int i = 0; i < round.Codes.Length; i++) shownOn.AddLine($"  {round.Prefixes[i]}: {round.Codes[i]}");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TerminalUplinkVerify(string param1, string param2)
        {
            var puzzle = m_terminal.UplinkPuzzle;
            if (puzzle == null || !puzzle.Connected || puzzle.Solved) return false;
            var round = puzzle.CurrentRound;
            if (!string.Equals(param1, round.Codes[round.CorrectIndex], StringComparison.OrdinalIgnoreCase))
            {
                AddOutput(TerminalLineType.Fail, "Verification failed: wrong code");
                return false;
            }
            if (++puzzle.m_roundIndex < puzzle.m_rounds.Count)
            {
                AddOutput(TerminalLineType.Normal, "Code verified");
                TerminalUplinkSequenceOutputs(m_terminal, puzzle.IsCorrupted);
                return true;
            }
            puzzle.Solved = true;
            puzzle.m_roundIndex = puzzle.m_rounds.Count - 1;
            AddOutput(TerminalLineType.Normal, "Uplink established, all codes verified");
            puzzle.OnPuzzleSolved?.Invoke();
            return true;
        }
    }

    public enum TerminalSoundType { None }
}
