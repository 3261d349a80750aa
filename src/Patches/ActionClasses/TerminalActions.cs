/*
 * Hooks two checks onto every terminal command received. Each check returns early unless the
 * terminal carries its script component. A power-zone terminal passes the first parameter to
 * VerifyCode when the command and verification type match its config. A reactor backdoor terminal
 * acts only in the wave it is set for, and otherwise prints an error and unmarks the command.
 */
using FluffyUnderware.DevTools.Extensions;
using LevelGeneration;
using UpdatedExtraSettings.GameScripts.PowerAllZones;
using UpdatedExtraSettings.GameScripts.ReactorEvents;

namespace UpdatedExtraSettings.Patches.ActionClasses;

public class TerminalActions
{
    public static void SetupActions()
    {
        TerminalCommandInterpreter_RC_PF.OnCommandReceived += ReactorTerminalBackdoorCheck;
        TerminalCommandInterpreter_RC_PF.OnCommandReceived += PowerAllZonesTerminalCheck;
    }

    private static void PowerAllZonesTerminalCheck(TERM_Command cmd, string inputLine, string param1, string param2, LG_ComputerTerminalCommandInterpreter __instance)
    {
        PowerZoneTerminalScript script = __instance.m_terminal.GetComponent<PowerZoneTerminalScript>();

        if (!script) return;
        // Both the configured command slot and the verification-code type must match; other
        // verification types are not handled here.
        if (cmd != script.configData.VerificationCommandInfo.TerminalCommandSlot || script.configData.VerificationType != ConfigFiles.eVerificationType.VerificationCode) return;

        script.VerifyCode(param1);
    }

    private static void ReactorTerminalBackdoorCheck(TERM_Command cmd, string inputLine, string param1, string param2, LG_ComputerTerminalCommandInterpreter __instance)
    {
        TerminalBackdoorScript script = __instance.m_terminal.GetComponent<TerminalBackdoorScript>();

        if (!script) return;
        if (script.CommandSlot != cmd) return;

        // Example: a script with WaveNumberActive 2 acts only while the reactor's
        // m_currentWaveCount is 2; at wave 1 it takes the error branch.
        if (script.WaveNumberActive == script.Reactor.m_currentWaveCount)
        {
            switch (script.TerminalType)
            {
                case ConfigFiles.Extras.eTerminalSetup.BackdoorCommand:
                    script.StartChainedPuzzles();
                    break;

                case ConfigFiles.Extras.eTerminalSetup.TerminalGather:
                    script.OnTerminalGather();
                    break;
            }
        }
        else
        {
            __instance.AddOutput(TerminalLineType.ProgressWait, "//ERROR: INCORRECT SEQUENCE");
            // Removing the slot from UsedCommands keeps the command from being recorded as used
            // after a wrong-wave attempt.
            __instance.m_terminal.m_stateReplicator.m_currentState.UsedCommands.Remove(script.CommandSlot);
        }
    }
}
