/*
 * Adds a power-zone command to a terminal and links it to a security scan and an optional
 * verification step. PowerZoneManager.OnEventSolve is called at the end. Setup creates the first
 * scan, registers the command, and wires the rest by VerificationType. With None, solving the scan
 * completes the event. With TerminalCommand, the scan unlocks a command on a second terminal, and
 * using that command starts a verification scan. With VerificationCode, the scan puts a code log
 * on a second terminal, and VerifyCode checks the code entered. Update polls command use each
 * frame, and only the master activates the puzzles.
 */
using Agents;
using BepInEx.Unity.IL2CPP.Utils;
using ChainedPuzzles;
using GameData;
using GTFO.API.Utilities;
using Il2CppInterop.Runtime.Injection;
using LevelGeneration;
using Player;
using SNetwork;
using UpdatedExtraSettings.ConfigFiles;
using UpdatedExtraSettings.Managers;
using UpdatedExtraSettings.Managers.PowerOnZones;
using UnityEngine;
using static UpdatedExtraSettings.ConfigFiles.Extras;

namespace UpdatedExtraSettings.GameScripts.PowerAllZones
{
    public class PowerZoneTerminalScript : MonoBehaviour
    {
        public PowerAllZonesTerminalConfig configData;
        PowerZoneManager zoneManager;
        LG_ComputerTerminal connectedTerminal;
        LG_ComputerTerminal verificationTerminal;
        public ChainedPuzzleInstance PuzzleToStart;
        public ChainedPuzzleInstance PuzzleToVerify;
        /// <summary>
        /// Set only in VerificationCode mode.
        /// </summary>
        string verificationCode;
        /// <summary>
        /// These flags make the polling in Update and VerificationCheck act only once per command.
        /// </summary>
        bool commandUsed = false;
        bool verificationCommandUsed = false;
        public void Setup(PowerAllZonesTerminalConfig config, LG_ComputerTerminal terminal, PowerZoneManager manager)
        {
            configData = config;
            connectedTerminal = terminal;
            zoneManager = manager;
            commandUsed = false;

            // A ChainedPuzzleID of 0 falls back to block 4. The verification puzzle below follows
            // the same rule.
            var TerminalPuzzle = GameDataBlockBase<ChainedPuzzleDataBlock>.GetBlock(config.TerminalCommandInfo.ChainedPuzzleID == 0 ? 4 : config.TerminalCommandInfo.ChainedPuzzleID);
            ChainedPuzzleDataBlock VerificationPuzzle = null;
            // The verification puzzle is looked up only when VerificationCommandInfo is present.
            // Otherwise it stays null.
            if (config.VerificationCommandInfo != null)
                VerificationPuzzle = GameDataBlockBase<ChainedPuzzleDataBlock>.GetBlock(config.VerificationCommandInfo.ChainedPuzzleID == 0 ? 4 : config.VerificationCommandInfo.ChainedPuzzleID);

            // The first scan is placed at this terminal's security scan align, in its spawn node's
            // area.
            PuzzleToStart = ChainedPuzzleManager.CreatePuzzleInstance(TerminalPuzzle, terminal.SpawnNode.m_area, terminal.m_wardenObjectiveSecurityScanAlign.position, terminal.m_wardenObjectiveSecurityScanAlign);

            // The command is registered with no handler. Update detects its use by polling the
            // slot.
            connectedTerminal.m_command.AddCommand(config.TerminalCommandInfo.TerminalCommandSlot, config.TerminalCommandInfo.TerminalCommand, config.TerminalCommandInfo.CommandDescription, TERM_CommandRule.OnlyOnce);

            switch (config.VerificationType)
            {
                case eVerificationType.None:
                    // With no verification, solving the first scan completes the event.
                    PuzzleToStart.OnPuzzleSolved += (Il2CppSystem.Action)(() =>
                    {
                        zoneManager.OnEventSolve();
                    });
                    break;
                case eVerificationType.TerminalCommand:
                    // A synced random number is drawn in the range 0 to the terminal count of the
                    // verification zone, so all clients choose the same terminal.
                    ExtraManager.SyncGenerateRandomNumber(0, ExtraManager.GetMaxTerminalsInZone(config.VerificationTerminalPlacement));
                        
                    // Random placement uses the synced number. Otherwise GenTermIndex picks the
                    // terminal.
                    int i = config.VerificationTerminalPlacement.Random ? ExtraManager.SyncedNumber : config.VerificationTerminalPlacement.GenTermIndex;
                    verificationTerminal = ExtraManager.GetTerminalFromIndex(config.VerificationTerminalPlacement, i);

                    // The verification command appears on the second terminal only after the first
                    // scan is solved. The connected terminal then names where to finish.
                    PuzzleToStart.OnPuzzleSolved += (Il2CppSystem.Action)(() =>
                    {
                        verificationTerminal.m_command.AddCommand(config.VerificationCommandInfo.TerminalCommandSlot, config.VerificationCommandInfo.TerminalCommand, config.VerificationCommandInfo.CommandDescription, TERM_CommandRule.OnlyOnce);
                        verificationTerminal.AddLine(TerminalLineType.Normal, "");
                        verificationTerminal.AddLine(TerminalLineType.Normal, $"<color=orange>VERIFICATION TERMINAL FOR {terminal.PublicName}</color>");

                        connectedTerminal.m_command.AddOutput(TerminalLineType.Normal, "");
                        connectedTerminal.m_command.AddOutput(TerminalLineType.ProgressWait, $"FINISH VERIFICATION FROM {verificationTerminal.PublicName}");
                    });

                    if (VerificationPuzzle != null)
                    {
                        // Here the verification scan is placed at the verification terminal.
                        // Solving it completes the event.
                        PuzzleToVerify = ChainedPuzzleManager.CreatePuzzleInstance(VerificationPuzzle, verificationTerminal.SpawnNode.m_area, verificationTerminal.m_wardenObjectiveSecurityScanAlign.position, verificationTerminal.m_wardenObjectiveSecurityScanAlign);

                        PuzzleToVerify.OnPuzzleSolved += (Il2CppSystem.Action)(() =>
                        {
                            zoneManager.OnEventSolve();
                        });
                    }
                    break;
                case eVerificationType.VerificationCode:
                    verificationCode = SerialGenerator.GetCodeWord();

                    ExtraManager.SyncGenerateRandomNumber(0, ExtraManager.GetMaxTerminalsInZone(config.VerificationTerminalPlacement));
                   
                    int terminalIndex = config.VerificationTerminalPlacement.Random ? ExtraManager.SyncedNumber : config.VerificationTerminalPlacement.GenTermIndex;
                    verificationTerminal = ExtraManager.GetTerminalFromIndex(config.VerificationTerminalPlacement, terminalIndex);

                    // In code mode the verification command is on the connected terminal itself.
                    // It uses the Normal rule rather than OnlyOnce, so it can be entered again
                    // after a wrong code.
                    connectedTerminal.m_command.AddCommand(config.VerificationCommandInfo.TerminalCommandSlot, config.VerificationCommandInfo.TerminalCommand, config.VerificationCommandInfo.CommandDescription, TERM_CommandRule.Normal);

                    if (VerificationPuzzle != null)
                    {
                        // In code mode the verification scan is placed at the connected terminal,
                        // not the verification terminal.
                        PuzzleToVerify = ChainedPuzzleManager.CreatePuzzleInstance(VerificationPuzzle, connectedTerminal.SpawnNode.m_area, connectedTerminal.m_wardenObjectiveSecurityScanAlign.position, connectedTerminal.m_wardenObjectiveSecurityScanAlign);
                        PuzzleToVerify.OnPuzzleSolved += (Il2CppSystem.Action)(() =>
                        {
                            zoneManager.OnEventSolve();
                        });
                    }

                    // After the first scan, a log named VERIFICATION_ plus the connected
                    // terminal's serial is added to the verification terminal. The log holds the
                    // code.
                    PuzzleToStart.OnPuzzleSolved += (Il2CppSystem.Action)(() =>
                    {
                        TerminalLogFileData tmpLog = new TerminalLogFileData()
                        {
                            FileName = $"VERIFICATION_{connectedTerminal.m_serialNumber}.LOG",
                            FileContent = new()
                            {
                                UntranslatedText = $"The verification code for {connectedTerminal.PublicName} is <color=orange>{verificationCode}</color>"
                            }
                        };

                        verificationTerminal.AddLocalLog(tmpLog, true);

                        connectedTerminal.m_command.AddOutput(TerminalLineType.ProgressWait, $"RETRIEVE THE VERIFICATION CODE FROM {verificationTerminal.PublicName}");
                    });
                    break;
                    
            }

        }

        /// <summary>
        /// Acts only in TerminalCommand mode and only once. When the slot on the verification
        /// terminal is used, the master starts the verification scan. Every client sets the flag.
        /// </summary>
        void VerificationCheck()
        {
            if (verificationTerminal && configData.VerificationType == eVerificationType.TerminalCommand)
            {
                if (!verificationCommandUsed)
                {
                    if (verificationTerminal.CommandIsUsed(configData.VerificationCommandInfo.TerminalCommandSlot))
                    {
                        // Activation is limited to the master.
                        if (SNet.IsMaster) PuzzleToVerify.AttemptInteract(eChainedPuzzleInteraction.Activate);
                        verificationCommandUsed = true;
                    }
                }
            }
        }

        private void Update()
        {
            VerificationCheck();

            // The first use of the command prints a fail line and an empty line. When that output
            // queue ends, the master starts the first scan.
            if (!commandUsed)
            {
                if (connectedTerminal.CommandIsUsed(configData.TerminalCommandInfo.TerminalCommandSlot))
                {
                    connectedTerminal.m_command.AddOutput(TerminalLineType.Fail, "BIOMETRIC SCAN NEEDED", 2f);
                    connectedTerminal.m_command.AddOutputEmptyLine();
                    // OnEndOfQueue is assigned with =, which replaces any handler already there.
                    connectedTerminal.m_command.OnEndOfQueue = (Il2CppSystem.Action)(() =>
                    {
                        if (SNet.IsMaster) PuzzleToStart.AttemptInteract(eChainedPuzzleInteraction.Activate);
                        PluginInfo.PluginSetup.LogSource.LogDebug("Starting ChainedPuzzle");
                    });
                    commandUsed = true;
                }
            }
        }

        public void OnCheckpointStored()
        {
        }

        public void OnCheckpointReload()
        {
            // Clearing this flag lets Update detect the command again after a checkpoint reload.
            commandUsed = false;
        }

        /// <summary>
        /// Compares the entered text to the code with exact string equality. A match with a
        /// verification puzzle starts that scan once the output ends. A match without one completes
        /// the event once the output ends. A mismatch only prints error lines, so the Normal-rule
        /// command can be tried again.
        /// </summary>
        public void VerifyCode(string param1)
        {
            if (param1 == verificationCode)
            {
                connectedTerminal.m_command.AddOutput(TerminalLineType.Warning, "Processing code. Please wait", 2f);
                connectedTerminal.m_command.AddOutput(TerminalLineType.Normal, "Verification code accepted", 2f);
                if (PuzzleToVerify)
                {
                    connectedTerminal.m_command.AddOutput(TerminalLineType.Warning, "Starting biometric scan", 2f);
                    connectedTerminal.m_command.AddOutputEmptyLine();

                    // Adds to OnEndOfQueue with +=, unlike Update. Each accepted entry adds
                    // another handler.
                    connectedTerminal.m_command.OnEndOfQueue += (Il2CppSystem.Action)(() =>
                    {
                        if (SNet.IsMaster) PuzzleToVerify.AttemptInteract(eChainedPuzzleInteraction.Activate);
                    });
                }
                else
                {
                    connectedTerminal.m_command.AddOutput(TerminalLineType.Normal, "Zone powered", 1f);
                    connectedTerminal.m_command.AddOutputEmptyLine();

                    connectedTerminal.m_command.OnEndOfQueue += (Il2CppSystem.Action)(() =>
                    {
                        zoneManager.OnEventSolve();
                    });
                }
            }
            else
            {
                connectedTerminal.m_command.AddOutput(TerminalLineType.Warning, "Processing code. Please wait", 2f);
                connectedTerminal.m_command.AddOutputEmptyLine();
                connectedTerminal.m_command.AddOutput(TerminalLineType.ProgressWait, "ERROR: INCORRECT CODE", 2f);
                connectedTerminal.m_command.AddOutput(TerminalLineType.Fail, "RETURNING TO ROOT", 2f);
                connectedTerminal.m_command.AddOutput(TerminalLineType.Fail, "RETURNING TO ROOT", 2f);
                connectedTerminal.m_command.AddOutput(TerminalLineType.Fail, "RETURNING TO ROOT", 2f);
                connectedTerminal.m_command.AddOutputEmptyLine();
            }
        }

    }
}
