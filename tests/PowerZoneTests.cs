/*
 * Drives the power-zone objective through levels 60 and 61 of a single config: the drop shutdown,
 * the objective text, each kind of zone task, the TogglePowerZone event, layer completion and
 * checkpoint reload. Every test first calls Drop, which rewrites PowerZones.json, rebuilds the
 * level and waits past the shutdown. So each test starts from a fresh drop, and AmountCompleted
 * reflects only its own commands.
 */
using System.Text.RegularExpressions;
using UpdatedExtraSettings.Managers.PowerOnZones;
using Xunit;

public class PowerZoneTests
{
    /// <summary>
    /// Level 60 has four zones. Zone 0 uses a plain terminal task that fires AllLightsOn. Zone 1
    /// uses command verification on a second terminal and disables its security doors. Zone 2 uses
    /// code verification with slow lights. Zone 3 uses an objective generator that powers a
    /// terminal. Five terminals are excluded from the shutdown. Level 61 shows its header slowly,
    /// has a non-objective generator in zone 1 and a zone 2 with no task.
    /// </summary>
    const string Config = """
        [{ "LevelID": 60, "internalEnabled": true, "ObjectiveHeader": "Restore power ({0}/{1})", "SubObjectiveText": "{0} of {1} zones",
           "OnDrop": { "TimeTillShutdown": 1, "ExcludedTerminals": [ { "ZoneIndex": 0 }, { "ZoneIndex": 1 }, { "ZoneIndex": 1, "GenTermIndex": 1 }, { "ZoneIndex": 2 }, { "ZoneIndex": 2, "GenTermIndex": 1 } ] },
           "ZoneInfo": [
            { "TargetZone": { "ZoneIndex": 0 }, "GeneratorPlacements": [], "EventsOnZonePowered": [ { "Type": "AllLightsOn" } ],
              "TerminalPlacements": [ { "TerminalPlacement": { "ZoneIndex": 0 }, "TerminalCommandInfo": { "TerminalCommand": "POWER_ZONE", "ChainedPuzzleID": 60 } } ] },
            { "TargetZone": { "ZoneIndex": 1 }, "GeneratorPlacements": [], "DisableConnectedSecurityDoors": true, "DoorsToTarget": [ { "ZoneIndex": 1 } ],
              "TerminalPlacements": [ { "VerificationType": 1, "TerminalPlacement": { "ZoneIndex": 1 }, "VerificationTerminalPlacement": { "ZoneIndex": 1, "GenTermIndex": 1 },
                "TerminalCommandInfo": { "TerminalCommand": "POWER_ZONE", "ChainedPuzzleID": 60 },
                "VerificationCommandInfo": { "TerminalCommand": "VERIFY_POWER", "TerminalCommandSlot": 41, "ChainedPuzzleID": 60 } } ] },
            { "TargetZone": { "ZoneIndex": 2 }, "GeneratorPlacements": [], "SlowLights": true, "TimeBetweenLights": 0.5,
              "TerminalPlacements": [ { "VerificationType": 2, "TerminalPlacement": { "ZoneIndex": 2 }, "VerificationTerminalPlacement": { "ZoneIndex": 2, "GenTermIndex": 1 },
                "TerminalCommandInfo": { "TerminalCommand": "POWER_ZONE", "ChainedPuzzleID": 60 },
                "VerificationCommandInfo": { "TerminalCommand": "ENTER_CODE", "TerminalCommandSlot": 41, "ChainedPuzzleID": 60 } } ] },
            { "TargetZone": { "ZoneIndex": 3 }, "TerminalPlacements": [],
              "GeneratorPlacements": [ { "GeneratorPlacement": { "ZoneIndex": 3 }, "isObjective": true, "PowerTerminal": true, "TerminalsToPower": [ { "ZoneIndex": 3 } ] } ] } ] },
         { "LevelID": 61, "internalEnabled": true, "ObjectiveHeader": "Power ({0}/{1})", "SubObjectiveText": "", "DisplayObjectiveSlowly": true, "TimeToDisplay": 1,
           "OnDrop": { "TimeTillShutdown": 1, "ExcludedTerminals": [] },
           "ZoneInfo": [
            { "TargetZone": { "ZoneIndex": 1 }, "TerminalPlacements": [],
              "GeneratorPlacements": [ { "GeneratorPlacement": { "ZoneIndex": 1 }, "PowerTerminal": true, "TerminalsToPower": [ { "ZoneIndex": 1 } ], "MessageOnPower": "{0} IS BACK" } ] },
            { "TargetZone": { "ZoneIndex": 2 }, "TerminalPlacements": [], "GeneratorPlacements": [] } ] }]
        """;

    /// <summary>Builds and enters the level, then waits past the drop's shutdown.</summary>
    static string Drop(uint level)
    {
        // Writing the config on each call also resets any state an earlier test left.
        Game.Config("PowerZones.json", Config);
        // The wait of 4.5 seconds goes well past TimeTillShutdown of 1, so the zones are dark when
        // a test starts.
        return Game.Level(level) + Game.Run("wait 4.5");
    }

    /// <summary>
    /// Builds an event command for a zone's LocalIndex. With on=true and count=false it yields
    /// Enabled true and CountAsObjective false; counting is asked for separately from switching.
    /// </summary>
    static string PowerZoneEvent(int zone, bool on, bool count) =>
        "event {\"Type\": \"TogglePowerZone\", \"LocalIndex\": " + zone + ", \"Enabled\": " + (on ? "true" : "false")
        + ", \"ExtraData\": {\"PowerZoneInfo\": {\"CountAsObjective\": " + (count ? "true" : "false") + "}}}";

    [Fact]
    public void DropShowsTheObjectiveThenShutsTheZonesDownAndBringsExcludedTerminalsBack()
    {
        // Zone 3's terminal is not in ExcludedTerminals, so HELP there should meet the no-power
        // message. Zone 0's terminal is excluded and comes back.
        var output = Drop(60) + Game.Run("terminal 0 0 3 0 HELP", "terminal 0 0 0 0 HELP");

        // The header's {0} and {1} are filled with 0 and the zone count of 4, each wrapped in
        // orange, and the text is upper-cased.
        Assert.Contains("[Objective] [MAIN] RESTORE POWER (<color=orange>0</color>/<color=orange>4</color>)", output);
        Assert.Equal("<color=orange>0</color> OF <color=orange>4</color> ZONES", GuiManager.PlayerLayer.m_wardenObjective.m_progressionObjectives[0].m_text.text);
        var off = output.IndexOf("[Sound] LIGHTS_OFF_GLOBAL");
        // The shutdown sound must come after the level is entered, and zone lights go off after
        // that.
        Assert.True(off > output.IndexOf("[Game] state InLevel"), output);
        Assert.True(output.IndexOf("[Lights] ZONE_600 lights off") > off, output);
        // These lines come from zone 1's DisableConnectedSecurityDoors and zone 2's dark lights
        // and door buttons.
        Assert.Contains("[Interaction] Interact_OpenDoor not usable", output);
        Assert.Contains("[Door] WEAKDOOR_ZONE_602_GATE button 1 dark", output);
        Assert.Contains("[Lights] LIGHT_602_1 off", output);
        // Counts only the lines after the explosion sequence: the five excluded terminals come
        // back usable there, one per ExcludedTerminals entry.
        Assert.Equal(5, Regex.Matches(output[output.IndexOf("DISTANT_EXPLOSION_SEQUENCE")..], @"\[Interaction\] TERMINAL_\d+ usable").Count);
        Assert.Matches(@"TERMINAL_\d+\] has no power and cannot be used\n.*> HELP", output);
    }

    [Fact]
    public void DropTypesTheObjectiveOutWhenDisplayedSlowly()
    {
        // A frame a character: the formatted header takes about five seconds here.
        var output = Drop(61) + Game.Run("wait 1");

        // A header line holding just "P" followed by the typing sound shows the text is revealed
        // one character at a time.
        Assert.Contains("[Objective] [MAIN] P\n[Sound] TERMINAL_INPUT_1ST_PERSON", output);
        // The fully typed header is printed with its colour tags first, and then the plain form.
        Assert.Contains("[Objective] [MAIN] POWER (<color=orange>0</color>/<color=orange>2</color>)\n", output);
        Assert.Contains("[Objective] [MAIN] POWER (0/2)", output);
    }

    [Fact]
    public void TerminalTaskWithoutVerificationPowersTheZoneAfterItsScan()
    {
        Drop(60);

        // The wait lets the POWER_ZONE command finish before the scan for chained puzzle 60 is
        // solved.
        var output = Game.Run("terminal 0 0 0 0 POWER_ZONE", "wait 3", "scan");

        Assert.Contains("BIOMETRIC SCAN NEEDED", output);
        Assert.Contains("[Warden intel] <color=orange>ZONE_600</color> HAS BEEN POWERED!", output);
        Assert.Contains("[Objective] [MAIN] RESTORE POWER (<color=orange>1</color>/<color=orange>4</color>)", output);
        // Zone 0's EventsOnZonePowered runs once the zone counts as powered.
        Assert.Contains("[Warden event] AllLightsOn", output);
        Assert.Contains("[Lights] ZONE_600 lights on", output);
        Assert.Contains("[Sound] LIGHTS_ON_INTENSITY_4", output);
    }

    [Fact]
    public void TerminalCommandVerificationAppearsOnTheSecondTerminalAfterTheFirstScan()
    {
        Drop(60);

        // Before the first scan, VERIFY_POWER is not yet a command on the second terminal of zone
        // 1.
        var early = Game.Run("terminal 0 0 1 1 VERIFY_POWER");
        var first = Game.Run("terminal 0 0 1 0 POWER_ZONE", "wait 3", "scan", "wait 1");
        var verify = Game.Run("terminal 0 0 1 1 VERIFY_POWER", "scan");

        Assert.Contains("'VERIFY_POWER' is not a valid command.", early);
        Assert.Matches(@"VERIFICATION TERMINAL FOR TERMINAL_\d+", first);
        Assert.Contains("FINISH VERIFICATION FROM", first);
        // With command verification, the first scan only moves the task to the second terminal and
        // powers nothing.
        Assert.DoesNotContain("HAS BEEN POWERED", first);
        Assert.Contains("[Scan] chained puzzle 60 started", verify);
        Assert.Contains("ZONE_601</color> HAS BEEN POWERED!", verify);
        // The door that was unusable after the drop becomes usable, because zone 1 disables its
        // connected security doors only while unpowered.
        Assert.Contains("[Interaction] Interact_OpenDoor usable", verify);
    }

    [Fact]
    public void VerificationCodeFromTheLogPowersTheZone()
    {
        Drop(60);

        var scanned = Game.Run("terminal 0 0 2 0 POWER_ZONE", "wait 3", "scan");
        // The scan writes a log with the code to the verification terminal (zone 2, terminal 1).
        // The test reads that log there and enters the code back on terminal 0.
        var log = Regex.Match(scanned, @"new log (VERIFICATION_\d+\.LOG)").Groups[1].Value;
        var read = Game.Run($"terminal 0 0 2 1 READ {log}");
        var code = Regex.Match(read, "is <color=orange>(\\w+)</color>").Groups[1].Value;
        // The wait of 6 seconds covers the code check before the biometric scan starts.
        var output = Game.Run($"terminal 0 0 2 0 ENTER_CODE {code}", "wait 6", "scan");

        Assert.Contains("RETRIEVE THE VERIFICATION CODE FROM", scanned);
        Assert.Contains("Verification code accepted", output);
        Assert.Contains("Starting biometric scan", output);
        Assert.Contains("ZONE_602</color> HAS BEEN POWERED!", output);
        Assert.Contains("[Door] WEAKDOOR_ZONE_602_GATE button 0 lit", output);
    }

    [Fact]
    public void WrongVerificationCodePrintsTheErrorAndDoesNotPower()
    {
        Drop(60);

        // The wrong code must leave the count at zero even after the wait of 11 seconds.
        var output = Game.Run("terminal 0 0 2 0 ENTER_CODE WRONG11", "wait 11");

        Assert.Contains("ERROR: INCORRECT CODE", output);
        Assert.Equal(3, Regex.Matches(output, "RETURNING TO ROOT").Count);
        Assert.DoesNotContain("HAS BEEN POWERED", output);
        Assert.Equal(0, PowerZoneObjectiveManager.Current.AmountCompleted);
    }

    [Fact]
    public void ObjectiveGeneratorPowersItsZoneAndSwitchesTheListedTerminalOn()
    {
        Drop(60);

        // Zone 3's generator is isObjective and lists zone 3 in TerminalsToPower. So powering it
        // counts the zone and makes the terminal that refused HELP after the drop answer it.
        var output = Game.Run("power 0 0 3 0", "terminal 0 0 3 0 HELP");

        Assert.Contains("ZONE_603</color> HAS BEEN POWERED!", output);
        Assert.Matches(@"\[Warden intel\] POWER RESTORED TO <color=orange>TERMINAL_\d+</color>", output);
        Assert.Contains("HELP - Show the commands", output);
        Assert.Equal(1, PowerZoneObjectiveManager.Current.AmountCompleted);
    }

    [Fact]
    public void PlayerUpdateKeepsTheObjectiveTextCurrent()
    {
        Drop(60);

        var output = Game.Run("power 0 0 3 0");

        // The objective line shows plain numbers here, while the sub-objective keeps its orange
        // tags.
        Assert.Contains("[Objective] [MAIN] RESTORE POWER (1/4)", output);
        Assert.Contains("[Sub-objective] <color=orange>1</color> OF <color=orange>4</color> ZONES", output);
    }

    [Fact]
    public void TogglePowerZoneEventSwitchesAZoneAndCountsItWhenAsked()
    {
        Drop(61);

        // The zone is switched on and counted, then switched off without counting. The count stays
        // at 1, so switching a zone off does not take back its count.
        var on = Game.Run(PowerZoneEvent(2, true, true));
        var off = Game.Run(PowerZoneEvent(2, false, false));

        Assert.Contains("ZONE_612</color> HAS BEEN POWERED!", on);
        Assert.Contains("[Lights] ZONE_612 lights on", on);
        Assert.Contains("[Lights] ZONE_612 lights off", off);
        Assert.DoesNotContain("HAS BEEN POWERED", off);
        Assert.Equal(1, PowerZoneObjectiveManager.Current.AmountCompleted);
    }

    [Fact]
    public void ZoneWithoutAnObjectiveTaskIsNotPoweredByItsGenerator()
    {
        Drop(61);

        // Level 61's zone 1 generator is not isObjective. It only powers its terminal and prints
        // MessageOnPower with the terminal name in {0}.
        var output = Game.Run("power 0 0 1 0");

        Assert.Matches(@"\[Warden intel\] <color=orange>TERMINAL_\d+</color> IS BACK", output);
        Assert.DoesNotContain("HAS BEEN POWERED", output);
        Assert.Equal(0, PowerZoneObjectiveManager.Current.AmountCompleted);
    }

    [Fact]
    public void LayerCompletesOnExactlyTheNeededCount()
    {
        Drop(61);

        // Level 61 lists two zones, so the first counted zone must not complete the layer and the
        // second must.
        var first = Game.Run(PowerZoneEvent(1, true, true));
        var second = Game.Run(PowerZoneEvent(2, true, true));

        Assert.DoesNotContain("objective completed", first);
        Assert.Contains("[Objective] MainLayer objective completed (Event)", second);
    }

    [Fact]
    public void CheckpointReloadRestoresTheCountAndTheGeneratorState()
    {
        Drop(60);

        // A checkpoint is stored at 0/4 and reloaded, then zone 3 is powered to 1/4. The second
        // reload must bring the count back to 0 and print 0/4 after the reload message.
        var powered = Game.Run("checkpoint store", "checkpoint reload", "power 0 0 3 0");
        var output = Game.Run("checkpoint reload");

        Assert.Contains("[Warden intel] <color=orange>ZONE_603</color> HAS BEEN POWERED!", powered);
        Assert.Equal(0, PowerZoneObjectiveManager.Current.AmountCompleted);
        Assert.True(output.LastIndexOf("RESTORE POWER (0/4)") > output.IndexOf("checkpoint reloaded"), output);
    }
}
