using System.Collections.Generic;
using static UpdatedExtraSettings.ConfigFiles.Extras;

namespace UpdatedExtraSettings.ConfigFiles;

/// <summary>
/// One reactor wave's extra objective: which placements take part and what happens when the wave
/// ends.
/// </summary>
public class ReactorEventsConfig
{
    /// <summary>
    /// The wave number we want to spawn these terminals on
    /// </summary>
    public int WaveNumber { get; set; }

    public List<ReactorTerminalSettings> TerminalPlacements = new();
    public List<ReactorGenPlacement> GeneratorPlacements = new();
    public List<HSUPlacement> HSUActivatorPlacements = new();
    /// <summary>
    /// Determines wether at the end of the wave we want to send the verification code/generator/HSU interaction or not
    /// </summary>
    public bool AutoVerify { get; set; }
    /// <summary>
    /// We can make the game have a chance to spawn that causes you to lose the game if your code is not correct
    /// </summary>
    public bool EndGameOnVerifyFail { get; set; }
    /// <summary>
    /// Determines wether we will change the state of the reactor at the end of the wave or not 
    /// </summary>
    public bool GoToState { get; set; }
    /// <summary>
    /// The state we want to go to 
    /// </summary>
    public LevelGeneration.eReactorInteraction TargetState { get; set; } = LevelGeneration.eReactorInteraction.ErrorAlarm;
    /// <summary>
    /// The message that will display on all player's screens when the password is required
    /// </summary>
    public string GuiMessage { get; set; }
    /// <summary>
    /// Message that Warden will send when enough have been inserted
    /// </summary>
    public string CompletedObjectiveMessage { get; set; }
    /// <summary>
    /// Amount of terminal commands, generators, or HSU activators we are looking to get 
    /// </summary>
    public int AmountNeeded { get; set; }
    /// <summary>
    /// Chooses which placement list below is used; the constructor defaults it to Generator.
    /// </summary>
    public eReactorEventType EventType { get; set; }
    /// <summary>
    /// Every list starts with one default entry, so a fresh config is never empty.
    /// </summary>
    public ReactorEventsConfig()
    {
        WaveNumber = 0;
        AutoVerify = false;
        EndGameOnVerifyFail = false;
        GoToState = false;
        // Same value as the property initializer, so the default holds whichever sets it.
        TargetState = LevelGeneration.eReactorInteraction.ErrorAlarm;
        GuiMessage = "";
        AmountNeeded = 0;
        EventType = eReactorEventType.Generator;
        // Each of these lists starts with one default placement, and all of them hold zero
        // indexes.
        TerminalPlacements = new() { new() };
        GeneratorPlacements = new() { new() };
        HSUActivatorPlacements = new() { new() };
    }
}
