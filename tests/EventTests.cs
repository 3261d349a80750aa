/*
 * Runs custom warden events on level 40 through the game's event command and checks the printed
 * log, menu focus, game state and player objects. OnLevel builds level 40 afresh and runs each
 * JSON event in order. Event runs one more event on the level already built, so the
 * add-then-remove tests keep their state between calls. Deserialization tests call Game.Start
 * first and read WardenObjectiveEventData through JsonInjector to check how the Type field and
 * extended data are parsed. A few tests add a second player agent by hand and take it out
 * afterwards.
 */
using GameData;
using Gear;
using InjectLib.JsonNETInjection;
using Player;
using UpdatedExtraSettings.PluginInfo;
using Xunit;

/// <summary>Custom warden events on level 40 (tests/data/events): read as game data, then executed.</summary>
public class EventTests
{
    /// <summary>
    /// Does no level setup, so it must follow OnLevel or Game.Level.
    /// </summary>
    static string Event(string json) => Game.Run("event " + json);

    static string OnLevel(params string[] events)
    {
        Game.Level(40);
        // Each JSON string is prefixed with the event command; all run in one Game.Run call and
        // their output comes back together.
        return Game.Run(events.Select(e => "event " + e).ToArray());
    }

    [Fact]
    public void ActivatePortalRetargetsAndOpensThePortal()
    {
        // Portal 1 is retargeted to Dimension_2, Zone_3 and opened, and the log names the new
        // target.
        var output = OnLevel("""{"Type":"ActivatePortal","LocalIndex":1,"ExtraData":{"PortalInfo":{"TargetDimensionIndex":"Dimension_2","TargetZoneIndex":"Zone_3"}}}""");
        Assert.Matches(@"\[Portal\] PORTAL_\d+ opens to Dimension_2 Zone_3", output);
    }

    [Fact]
    public void ToggleCameraShakeShakesTheCamera() =>
        Assert.Contains("[Camera] camera shakes for 3 s (amplitude 2, frequency 5, radius 10)",
            OnLevel("""{"Type":"ToggleCameraShake","ExtraData":{"CameraShakeInfo":{"Radius":10,"Duration":3,"Amplitude":2,"Frequency":5}}}"""));

    [Fact]
    public void FakeEndScreenShowsTheRebuiltSuccessPageThenReturnsToPlay()
    {
        // A fake end screen for 2 s: the success page is entered, and map and menu toggles are
        // blocked.
        var output = OnLevel("""{"Type":"ToggleFakeEndScreen","Enabled":true,"Duration":2}""");
        Assert.Contains("menu page CMP_ExpeditionSuccess entered", output);
        Assert.False(FocusStateManager.MapToggleAllowed || FocusStateManager.MenuToggleAllowed);
        // While it shows, the win command prints the rebuilt page with a ??? entry. After 2.5 s,
        // past the 2 s duration, focus returns to play, the toggles come back, and the real
        // success text shows.
        Assert.Contains("- ???", Game.Run("win"));
        output = Game.Run("wait 2.5");
        Assert.Contains("[Menu] focus FPS", output);
        Assert.True(FocusStateManager.MapToggleAllowed && FocusStateManager.MenuToggleAllowed);
        Assert.Contains("EXPEDITION SUCCESSFUL", Game.Run("win"));
    }

    [Fact]
    public void InstantLossFailsTheExpedition()
    {
        OnLevel("""{"Type":"InstantLoss"}""");
        Assert.Equal(eGameStateName.ExpeditionFail, GameStateManager.CurrentStateName);
    }

    [Fact]
    public void NavMarkerIsCreatedThenUpdatedByName()
    {
        // The second event names the same marker and asks to move it, without EnabledNavMarker.
        // The log shows the marker hidden, and only one Beacon40 exists, now at (5, 5, 5).
        var output = OnLevel("""{"Type":"CreateNavMarker","Position":{"x":1,"y":2,"z":3},"ExtraData":{"NavMarkerInfo":{"NavMarkerName":"Beacon40","EnabledNavMarker":true}}}""",
            """{"Type":"CreateNavMarker","Position":{"x":5,"y":5,"z":5},"ExtraData":{"NavMarkerInfo":{"NavMarkerName":"Beacon40","ChangeExistingMarkerPosition":true}}}""");
        Assert.Contains("nav marker Beacon40 shown at (1.00, 2.00, 3.00)", output);
        Assert.Contains("nav marker Beacon40 hidden", output);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<LevelGeneration.LG_WorldEventNavMarker>(), m => m.name == "Beacon40" && m.transform.position == new UnityEngine.Vector3(5, 5, 5));
    }

    [Fact]
    public void ToggleFadoutFadesOutWithTheBundledScreen() =>
        Assert.Contains("[Screen] fading out over 3 s", OnLevel("""{"Type":"ToggleFadout","Duration":3}"""));

    [Fact]
    public void StopPlayerMovementFreezesThenFreesThePlayer()
    {
        // Enabled false freezes the host, and Enabled true frees it.
        Assert.Contains("Host cannot move", OnLevel("""{"Type":"StopPlayerMovement","Enabled":false}"""));
        Assert.Contains("Host can move again", Event("""{"Type":"StopPlayerMovement","Enabled":true}"""));
    }

    [Fact]
    public void ProperSubtitleShowsTheText() =>
        Assert.Contains("[Subtitle] Something moves (4 s)", OnLevel("""{"Type":"ProperSubtitle","SoundSubtitle":"Something moves","Duration":4}"""));

    [Fact]
    public void SubObjectiveIsAddedUpdatedAndRemovedById()
    {
        // All three events share Duration 40, which the removal message reports as the
        // sub-objective's id. The 401 copy updates the text, and Enabled false removes the entry.
        const string sub = """{"Type":"ProperSubObjective","Enabled":true,"Duration":40,"CustomSubObjectiveHeader":"FIND THE CELL","CustomSubObjective":"Search ZONE_400"}""";
        Assert.Contains("[Objective] FIND THE CELL | Search ZONE_400", OnLevel(sub));
        Assert.Contains("FIND THE CELL | Search ZONE_401", Event(sub.Replace("400", "401")));
        Assert.Contains("sub-objective 40 removed", Event(sub.Replace("true", "false")));
    }

    [Fact]
    public void CleanupEnemiesDespawnsOrKillsOneByOne()
    {
        // Enabled true despawns all three enemies of the zone at once. With only a Duration, one
        // dies right away and the others follow later.
        var output = OnLevel("""{"Type":"CleanupEnemiesInZone","Enabled":true}""");
        Assert.Equal(3, output.Split('\n').Count(l => l.Contains("despawned")));
        output = OnLevel("""{"Type":"CleanupEnemiesInZone","Duration":1}""");
        Assert.Single(output.Split('\n'), l => l.Contains("died in ZONE_400"));
        // An enemy killed by a player during the wait is not looked for again; the rest still die.
        Assert.Equal(2, Game.Run("kill 41", "wait 2.5").Split('\n').Count(l => l.Contains("died in ZONE_400")));
    }

    [Fact]
    public void TerminalLogIsAddedThenRemoved()
    {
        // Adds NOTE_40.LOG to generated terminal 1. READ shows its content, and the same event
        // with Enabled false removes it.
        const string log = """{"Type":"AddLogToTerminal","Enabled":true,"GenTermIndex":1,"ExtraData":{"TerminalLogInfo":{"LogData":{"FileName":"NOTE_40.LOG","FileContent":"They are coming"}}}}""";
        Assert.Contains("new log NOTE_40.LOG", OnLevel(log));
        Assert.Contains("They are coming", Game.Run("terminal 0 0 0 1 READ NOTE_40.LOG", "wait 0.5"));
        Assert.Contains("log NOTE_40.LOG removed", Event(log.Replace("true", "false")));
    }

    [Fact]
    public void TerminalCommandIsHiddenThenShownAndHiddenOnTheReactorTerminal()
    {
        // The event names the command ShowList, which the terminal knows as LOGS. Hiding it makes
        // the terminal reject LOGS, and showing it puts it back in HELP.
        const string hide = """{"Type":"ToggleTerminalCommand","Enabled":false,"TerminalCommand":"ShowList"}""";
        Assert.Contains("command LOGS hidden", OnLevel(hide));
        Assert.Contains("'LOGS' is not a valid command", Game.Run("terminal 0 0 0 0 LOGS", "wait 0.5"));
        Assert.Contains("command LOGS shown", Event(hide.Replace("false", "true")));
        Assert.Contains("LOGS - List the logs", Game.Run("terminal 0 0 0 0 HELP", "wait 0.5"));
        // LocalIndex 1 with IsReactorTerminal set targets the reactor's terminal, where HELP is
        // hidden.
        Assert.Matches(@"\[TERMINAL_\d+\] command HELP hidden", Event("""{"Type":"ToggleTerminalCommand","LocalIndex":1,"IsReactorTerminal":true,"TerminalCommand":"Help"}"""));
    }

    [Fact]
    public void WarpSinglePlayerWarpsToTheDimension()
    {
        // RandomWarpPoint puts the host within 2 units of x 410 in Dimension_1.
        Assert.Contains("Host warped to Dimension_1", OnLevel("""{"Type":"WarpSinglePlayer","DimensionIndex":1,"ExtraData":{"SinglePlayerWarpInfo":{"RandomWarpPoint":true}}}"""));
        Assert.InRange(PlayerManager.GetLocalPlayerAgent().transform.position.x, 408f, 412f);
        // Without RandomWarpPoint, the player lands on a spawn point of the dimension's own level: its one area.
        Assert.Contains("Host warped to Dimension_1 at (410.00, 0.00, 0.00)", Event("""{"Type":"WarpSinglePlayer","DimensionIndex":1,"ExtraData":{"SinglePlayerWarpInfo":{}}}"""));
        // A random player is one of the alive ones: with the host dead, the second player goes.
        var second = new UnityEngine.GameObject("PlayerAgent_Second").AddComponent<PlayerAgent>();
        (second.Owner, second.CourseNode) = (new SNetwork.SNet_Player { NickName = "Second" }, PlayerManager.GetLocalPlayerAgent().CourseNode);
        // The second agent shares the host's course node. Setting the host's health to 0 leaves it
        // the only alive player, so RandomPlayer must pick it.
        PlayerManager.PlayerAgentsInLevel.Add(second);
        PlayerManager.GetLocalPlayerAgent().Damage.Health = 0;
        Assert.Contains("Second warped to Dimension_1", Event("""{"Type":"WarpSinglePlayer","DimensionIndex":1,"ExtraData":{"SinglePlayerWarpInfo":{"RandomPlayer":true}}}"""));
        PlayerManager.PlayerAgentsInLevel.Remove(second);
        UnityEngine.Object.Destroy(second.gameObject);
    }

    [Fact]
    public void EditPlayerInventoryChangesEquipsAndRemoves()
    {
        // An unfinished JSON prefix; each call closes it with its own fields and three braces.
        const string edit = """{"Type":"EditPlayerInventory","ExtraData":{"InventoryEditInfo":{"TargetSlot":"GearStandard",""";
        Game.Start();
        var pistol = GearManager.GetAllGearForSlot(InventorySlot.GearStandard)[0];
        Assert.Contains($"GearStandard is now {pistol} (equipped)", OnLevel(edit + "\"ChangeWeapon\":true}}}"));
        // With a condition on GearMelee, the melee change prints nothing about that slot. With the
        // condition on GearStandard instead, it goes through.
        Assert.DoesNotContain("GearMelee", Event(edit.Replace("GearStandard", "GearMelee") + "\"ChangeWeapon\":true,\"Conditions\":[{\"InventorySlot\":\"GearMelee\"}]}}}"));
        var hammer = GearManager.GetAllGearForSlot(InventorySlot.GearMelee)[0];
        Assert.Contains($"GearMelee is now {hammer} (equipped)", Event(edit.Replace("GearStandard", "GearMelee") + "\"ChangeWeapon\":true,\"Conditions\":[{\"InventorySlot\":\"GearStandard\"}]}}}"));
        // IsSinglePlayer with EquipSlot re-equips the standard weapon, and RemoveSlot then empties
        // the slot.
        Assert.Contains($"equipped GearStandard: {pistol}", Event(edit + "\"IsSinglePlayer\":true,\"EquipSlot\":true}}}"));
        Assert.Contains("GearStandard removed", Event(edit + "\"RemoveSlot\":true}}}"));
    }

    [Fact]
    public void TurnOffLightsInDimensionLeavesOtherDimensions()
    {
        // ZONE_400 and ZONE_401 go dark, while ZONE_410 gets no line at all.
        var output = OnLevel("""{"Type":"TurnOffLightsInDimension","DimensionIndex":0}""");
        Assert.Contains("ZONE_400 lights off", output);
        Assert.Contains("ZONE_401 lights off", output);
        Assert.DoesNotContain("ZONE_410", output);
    }

    [Fact]
    public void ToggleBlindPlayerCoversThenUncoversTheView()
    {
        // Enabled true covers the view with an opaque black image; Enabled false removes it.
        Assert.Contains("[View] the view is covered by a RGBA(0.000, 0.000, 0.000, 1.000) image", OnLevel("""{"Type":"ToggleBlindPlayer","Enabled":true}"""));
        Assert.Contains("[View] the view is uncovered", Event("""{"Type":"ToggleBlindPlayer","Enabled":false}"""));
    }

    [Fact]
    public void TypeIsReadByNameOrNumberAndUnknownNamesAreZero()
    {
        Game.Start();
        // Read takes the raw JSON for Type, either a quoted name or a bare number.
        WardenObjectiveEventData Read(string type) => JsonInjector.Deserialize<WardenObjectiveEventData>($$"""{"Type":{{type}}}""");
        // Names match regardless of case, and a number is read as the same custom type. Stock
        // names keep their stock value, and an unknown name gives None.
        Assert.Equal((eWardenObjectiveEventType)eCustomWardenEventType.ProperSubtitle, Read("\"propersubtitle\"").Type);
        Assert.Equal((eWardenObjectiveEventType)eCustomWardenEventType.ProperSubtitle, Read(((int)eCustomWardenEventType.ProperSubtitle).ToString()).Type);
        Assert.Equal(eWardenObjectiveEventType.AllLightsOff, Read("\"AllLightsOff\"").Type);
        Assert.Equal(eWardenObjectiveEventType.None, Read("\"NoSuchEvent40\"").Type);
    }

    [Fact]
    public void StockTypesGetNoExtendedData()
    {
        Game.Start();
        // A stock type keeps its ordinary fields such as Count, and TryGetData finds no extended
        // data on it.
        var stock = JsonInjector.Deserialize<WardenObjectiveEventData>("""{"Type":"AllLightsOff","Count":4}""");
        Assert.Equal(4, stock.Count);
        Assert.False(WardenEventExtensions.TryGetData(stock, out _));
    }

    [Fact]
    public void DelayIsCountedFromTheCurrentDuration()
    {
        Game.Level(40);
        // ExecuteEvent is given 2 as the current duration, so the 3 s Delay leaves 1 s. Nothing
        // shows at 0.8 s, and the subtitle has shown by 1.2 s.
        var e = JsonInjector.Deserialize<WardenObjectiveEventData>("""{"Type":"ProperSubtitle","SoundSubtitle":"Late","Duration":1,"Delay":3}""");
        Game.Capture(() => WorldEventManager.ExecuteEvent(e, 2f));
        Assert.DoesNotContain("Late", Game.Run("wait 0.8"));
        Assert.Contains("[Subtitle] Late", Game.Run("wait 0.4"));
    }

    [Fact]
    public void ConditionDecidesWhetherTheHandlerRuns()
    {
        const string sub = """{"Type":"ProperSubtitle","SoundSubtitle":"Conditional","Duration":1,"Condition":{"ConditionIndex":40,"IsTrue":true}}""";
        // The first event, of numeric type 25, carries condition 40 with IsTrue false or true. The
        // subtitle requires condition 40 to be true and only shows in the second case.
        Assert.DoesNotContain("Conditional", OnLevel("""{"Type":25,"Condition":{"ConditionIndex":40,"IsTrue":false}}""", sub));
        Assert.Contains("[Subtitle] Conditional", OnLevel("""{"Type":25,"Condition":{"ConditionIndex":40,"IsTrue":true}}""", sub));
    }

    [Fact]
    public void ConfigEventListRunsCustomHandlers()
    {
        // Level 40 hunts enemy 42 with one kill needed and no objective completion. The kill event
        // is a custom ProperSubtitle, so the config path must reach the custom handler.
        Game.Config("HuntEnemies.json", """
            [{ "LevelID": 40, "internalEnabled": true, "EnemyID": 42, "NumberOfKillsNeeded": 1, "CompleteObjective": false,
               "EventsOnKill": [{ "KillRequirement": 1, "Events": [{ "Type": "ProperSubtitle", "SoundSubtitle": "The hunter is down", "Duration": 3 }] }] }]
            """);
        Game.Level(40);
        var output = Game.Run("kill 42");
        // The config is emptied before the asserts, so a failing check does not leave it on for
        // other tests.
        Game.Config("HuntEnemies.json", "[]");
        Assert.Contains("[Subtitle] The hunter is down (3 s)", output);
    }
}
