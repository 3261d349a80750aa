/*
 * Drives a reactor's custom wave objectives from a ReactorPlacementConfig. Setup walks every wave
 * entry and attaches helper components to level objects: generator cores, HSU activators, uplink
 * terminals, and backdoor or gather terminals. Each object is picked either by a fixed index or by
 * a synced random number. When a helper finishes, it calls OnEventComplete, which counts
 * completions against AmountNeeded, has the master call the reactor's verify, and fires that
 * completion's warden events. Completions that arrive before the reactor is ready for verification
 * are queued and replayed later by Update through VerifyChecks. Setup must run first, because
 * Update reads Reactor and configData every frame.
 */
using BepInEx.Core.Logging.Interpolation;
using GameData;
using LevelGeneration;
using SNetwork;
using UpdatedExtraSettings.ConfigFiles;
using static UpdatedExtraSettings.ConfigFiles.Extras;
using UpdatedExtraSettings.GameScripts.ReactorEvents;
using UpdatedExtraSettings.Managers;
using UpdatedExtraSettings.PluginInfo;

namespace UpdatedExtraSettings.GameScripts;

public class ReactorEventScript : MonoBehaviour, ICheckpointEvent
{
    public LG_WardenObjective_Reactor? Reactor;
    public ReactorPlacementConfig configData;
    public List<TerminalBackdoorScript> BackdoorScripts = new();
    /// <summary>
    /// Helpers in GeneratorScripts and UplinkScripts are reset on both checkpoint calls.
    /// UplinkScript.Setup adds itself to UplinkScripts.
    /// </summary>
    public List<ReactorGenScript> GeneratorScripts = new();
    public List<UplinkScript> UplinkScripts = new();
    /// <summary>
    /// Seconds left before the malfunction explosion. It starts at config.ReactorMalfunctionTimer
    /// and only drains in Update while the reactor is Active_Idle.
    /// </summary>
    private float malfunctionTimer ;
    /// <summary>
    /// One-shot flag that turns the objective timer UI on during the first malfunction frame.
    /// </summary>
    private bool showTimer;
    private bool startMalfunction;
    /// <summary>
    /// One-shot flag, so the reactor lights are recoloured only once.
    /// </summary>
    private bool canChangeLights;
    /// <summary>
    /// Running count of completions toward the current wave's AmountNeeded. It returns to 0 when
    /// that amount is reached and on either checkpoint call.
    /// </summary>
    public int completedObjectives;

    public void Setup(LG_WardenObjective_Reactor reactor, ReactorPlacementConfig config)
    {
        Reactor = reactor;
        configData = config;
        malfunctionTimer = config.ReactorMalfunctionTimer;
        startMalfunction = config.Malfunction;
        showTimer = startMalfunction;
        canChangeLights = config.ChangeLights;
        // Registering here is what connects OnCheckPoint and OnCheckpointReload to checkpoint
        // handling.
        ResetManager.CheckpointEvents.Add(this);
        for (var x = 0; x < config.WaveInfo.Count; x++)
        {
            switch (config.WaveInfo[x].EventType)
            {
                case eReactorEventType.Generator:
                {
                    for (var y = 0; y < config.WaveInfo[x].GeneratorPlacements.Count; y++)
                    {
                        var placement = config.WaveInfo[x].GeneratorPlacements[y];
                        // A synced number is drawn for every placement, including fixed ones. Its
                        // range runs from 0 to the count of generator cores recorded for this
                        // dimension, layer and zone key.
                        ExtraManager.SyncGenerateRandomNumber(0,
                            Patches.Generator_Core_Setup_PF.GenInfo[
                                (placement.GenPlacement.DimensionIndex, placement.GenPlacement.Layer,
                                    placement.GenPlacement.ZoneIndex)].GenCores.Count);
                        
                        var genTermIndex = placement.GenPlacement.Random
                            ? ExtraManager.SyncedNumber
                            : placement.GenPlacement.GenTermIndex;
                        var generator = Patches.Generator_Core_Setup_PF.GetCoreByIndex(placement.GenPlacement.DimensionIndex,
                            placement.GenPlacement.Layer, placement.GenPlacement.ZoneIndex,
                            genTermIndex);
                        // The generator receives both the configured wave number and x, the
                        // position of this wave entry in WaveInfo. OnEventComplete later uses x to
                        // look up the entry.
                        generator.gameObject.AddComponent<ReactorGenScript>().Setup(generator, Reactor, this,
                            config.WaveInfo[x].WaveNumber, x, config.WaveInfo[x].GeneratorPlacements[y].EventsOnComplete);
                    }

                    break;
                }
                case eReactorEventType.InsertBigPickup:
                {
                    for (var y = 0; y < config.WaveInfo[x].HSUActivatorPlacements.Count; y++)
                    {
                        var placement = config.WaveInfo[x].HSUActivatorPlacements[y];
                        // Every registered activator in the matching zone is bound to this wave.
                        // If two placements name the same zone, the later SetupFromReactorEvent
                        // call overwrites the earlier one's events, wave and index.
                        foreach (var hsu in ResetManager.HSUActivatorScripts)
                        {
                            if (!ExtraManager.DoesObjectiveMatch(
                                    (hsu.Core.SpawnNode.m_dimension.DimensionIndex, hsu.Core.SpawnNode.LayerType, hsu.Core.SpawnNode.m_zone.LocalIndex),
                                    (placement.ActivatorPlacement.DimensionIndex, placement.ActivatorPlacement.Layer, placement.ActivatorPlacement.ZoneIndex)))
                                continue;
                            hsu.SetupFromReactorEvent(this, reactor, config.WaveInfo[x].HSUActivatorPlacements[y].EventsOnComplete, config.WaveInfo[x].WaveNumber, x);
                        }
                    }
                    
                    
                    break;
                }
                case eReactorEventType.TerminalUplink:
                {
                    for (var y = 0; y < config.WaveInfo[x].TerminalPlacements.Count; y++)
                    {
                        var placement = config.WaveInfo[x].TerminalPlacements[y];
                        ExtraManager.SyncGenerateRandomNumber(0, ExtraManager.GetMaxTerminalsInZone(placement.TerminalPlacement));
                        var termIndex = placement.TerminalPlacement.Random
                            ? ExtraManager.SyncedNumber
                            : placement.TerminalPlacement.GenTermIndex;
                        var terminal = ExtraManager.GetTerminalFromIndex(placement.TerminalPlacement, termIndex);
                        var script = terminal.gameObject.AddComponent<UplinkScript>();
                        script.Setup(terminal, placement.TerminalPlacement, placement.UplinkInfo,
                            config.WaveInfo[x].TerminalPlacements[y].EventsOnComplete, this, x, config.WaveInfo[x].WaveNumber);
                    }
                    break;
                }
                
                case eReactorEventType.BackdoorCommand:
                {
                    // Only the first terminal placement of a BackdoorCommand wave is used.
                    var placement = config.WaveInfo[x].TerminalPlacements[0];
                    // The setup mode is forced on the placement before it is handed to the
                    // backdoor script, whatever the config says.
                    placement.TerminalSetup = eTerminalSetup.BackdoorCommand;
                    ExtraManager.SyncGenerateRandomNumber(0, ExtraManager.GetMaxTerminalsInZone(placement.TerminalPlacement));
                    var termIndex = placement.TerminalPlacement.Random
                        ? ExtraManager.SyncedNumber
                        : placement.TerminalPlacement.GenTermIndex;
                    var terminal = ExtraManager.GetTerminalFromIndex(placement.TerminalPlacement, termIndex);
                    var script = terminal.gameObject.AddComponent<TerminalBackdoorScript>();
                    script.Setup(terminal, reactor, this, placement, config.WaveInfo[x].WaveNumber, x);
                    break;
                }
                case eReactorEventType.TerminalGather:
                {
                    for (var y = 0; y < config.WaveInfo[x].TerminalPlacements.Count; y++)
                    {
                    
                        var placement = config.WaveInfo[x].TerminalPlacements[y];
                        // Gather waves reuse TerminalBackdoorScript but force the TerminalGather
                        // mode on each placement.
                        placement.TerminalSetup = eTerminalSetup.TerminalGather;
                        ExtraManager.SyncGenerateRandomNumber(0, ExtraManager.GetMaxTerminalsInZone(placement.TerminalPlacement));
                        var termIndex = placement.TerminalPlacement.Random
                            ? ExtraManager.SyncedNumber
                            : placement.TerminalPlacement.GenTermIndex;
                        var terminal = ExtraManager.GetTerminalFromIndex(placement.TerminalPlacement, termIndex);
                        var script = terminal.gameObject.AddComponent<TerminalBackdoorScript>();
                        script.Setup(terminal, reactor, this, placement, config.WaveInfo[x].WaveNumber, x);
                    }

                    break;
                }
            }
        }
        PluginSetup.LogSource.LogDebug($"Setting up {Reactor.PublicName}");
    }
    /// <summary>
    /// Deferred OnEventComplete calls, replayed by VerifyChecks. OnCheckpointReload clears it, but
    /// OnCheckPoint leaves it intact.
    /// </summary>
    private Queue<Action> onVerifyDone = new ();

    public void OnCheckPoint()
    {
        completedObjectives = 0;
        if (GeneratorScripts.Count > 0)
        {
            for (int i = 0; i < GeneratorScripts.Count; i++)
            {
                GeneratorScripts[i].OnCheckPoint();
            }
        }
        
        if (UplinkScripts.Count > 0)
        {
            for (int i = 0; i < UplinkScripts.Count; i++)
            {
                UplinkScripts[i].OnCheckpoint();
            }
        }
    }

    /// <summary>
    /// Called by helpers with their wave entry index and their own event lists. The counting branch
    /// picks an event list by completion order, not by which helper finished.
    /// </summary>
    public void OnEventComplete(int waveIndex, List<List<WardenObjectiveEventData>> wardenEvents)
    {
        // A completion outside the verification phase is wrapped in a closure and queued with its
        // arguments. If it replays while the reactor is still not ready, it queues itself again.
        if (!Reactor.ReadyForVerification)
        {
            Action currentAction = new (() => {OnEventComplete(waveIndex, wardenEvents);});
            onVerifyDone.Enqueue(currentAction);
            GuiManager.PlayerLayer.m_wardenIntel.ShowSubObjectiveMessage(string.Empty, "<color=red>WARNING: EVENT WAS COMPLETED OUT OF SEQUENCE!</color>", false, 200f, 2f);
            GuiManager.PlayerLayer.m_wardenIntel.ShowSubObjectiveMessage(string.Empty, "<color=red>EVENT WILL TRIGGER DURING NEXT VERIFICATION!</color>", false, 200f, 2f);
            PluginSetup.LogSource.LogWarning("WARNING: EVENT WAS COMPLETED BEFORE VERIFICATION PHASE! QUEUEING ACTIVATION");
            return;
        }
        var termEvents = configData.WaveInfo[waveIndex].EventType;
        switch (termEvents)
        {
            case eReactorEventType.Generator:
            case eReactorEventType.TerminalUplink:
            case eReactorEventType.TerminalGather:
            case eReactorEventType.InsertBigPickup:
            {
                completedObjectives++;
                // eventIndex is taken before any reset. With AmountNeeded 3, the third completion
                // gives count 3 and eventIndex 2, then verifies, resets the count to 0, and still
                // fires list 2.
                var eventIndex = completedObjectives - 1;
                // CompletedObjectiveMessage is formatted with {0} as the count and {1} as
                // AmountNeeded. For example, "{0}/{1} done" becomes "1/3 done".
                var format = string.Format(configData.WaveInfo[waveIndex].CompletedObjectiveMessage, completedObjectives, configData.WaveInfo[waveIndex].AmountNeeded);
                GuiManager.PlayerLayer.m_wardenIntel.ShowSubObjectiveMessage(string.Empty, format, false, 200f, 4f);
                // The check is exact equality. With an AmountNeeded of 0 or less, the count never
                // matches and no verify is triggered here.
                if(completedObjectives == configData.WaveInfo[waveIndex].AmountNeeded)
                {
                    // Only the master issues the verify call. Every client still shows the message
                    // and runs the events.
                    if (SNet.IsMaster)
                        Reactor.OnTerminalStartupSequenceVerify();
                    completedObjectives = 0;
                }
                
                // If the helper supplied fewer event lists than completions so far, nothing fires
                // for this one.
                if (wardenEvents.Count > eventIndex)
                    wardenEvents[eventIndex].CallWardenEventsFromList();
                break;
            }
            case eReactorEventType.BackdoorCommand:
            {
                // A single backdoor completion verifies the wave straight away and runs only the
                // first event list. The message is shown unformatted.
                GuiManager.PlayerLayer.m_wardenIntel.ShowSubObjectiveMessage(string.Empty, configData.WaveInfo[waveIndex].CompletedObjectiveMessage, false, 200f, 4f);
                if (SNet.IsMaster)
                    Reactor.OnTerminalStartupSequenceVerify();
                if (wardenEvents.Count > 0)
                    wardenEvents[0].CallWardenEventsFromList();
                break;
            }
        }
    }

    private void Update()
    {
        // Nothing runs while the reactor is idle or outside the InLevel state.
        if (Reactor.m_currentState.status == eReactorStatus.Inactive_Idle || GameStateManager.CurrentStateName != eGameStateName.InLevel) return;
        foreach (var x in configData.WaveInfo)
        {
            // Every wave entry whose WaveNumber equals the reactor's current wave count is handled
            // each frame, so duplicate entries for one wave all run.
            if (x.WaveNumber == Reactor.m_currentWaveCount)
            {
                // AttemptInteract is repeated on every frame that this wave is current.
                if(x.GoToState)
                    Reactor.AttemptInteract(x.TargetState);
                VerifyChecks(x.EventType, x);
                // The flag is set after VerifyChecks, so queued completions replay one frame late.
                // If the reactor first reports ready on frame N, frame N shows the GUI and sets
                // the flag, and frame N+1 replays the queue.
                canTriggerVerifyAction = Reactor.ReadyForVerification && onVerifyDone.Count > 0;
                // VerifyFailChecks runs on every frame that verifyFailed stays set.
                if (Reactor.m_currentState.verifyFailed)
                    VerifyFailChecks(x);
            }
        }

        // The malfunction countdown below only runs while the reactor is Active_Idle and the
        // malfunction has not yet fired.
        if (Reactor.m_currentState.status != eReactorStatus.Active_Idle || !startMalfunction) return;
        // The compound assignment yields the new value. With 10 seconds left and a deltaTime of
        // 0.016, both the field and timerText become 9.984.
        var timerText = malfunctionTimer -= 1 * Time.deltaTime;
        GuiManager.PlayerLayer.m_objectiveTimer.UpdateTimerTitle(configData.ReactorMalfunctionGUI);
        GuiManager.PlayerLayer.m_objectiveTimer.UpdateTimerText(timerText, timerText, Color.yellow);
        if (showTimer)
        {
            GuiManager.PlayerLayer.m_objectiveTimer.SetTimerActive(true);
            GuiManager.PlayerLayer.m_objectiveTimer.SetTimerTextEnabled(true);
            showTimer = false;
        }
        if (canChangeLights)
        {
            foreach (var pointer in Reactor.m_lightCollection.collectedLights)
            {
                pointer.light.ChangeColor(configData.lightOptions.LightColor);
                pointer.light.ChangeIntensity(configData.lightOptions.LightIntensity);
            }
            canChangeLights = false;
        }
        // Blink mode is reapplied every frame, unlike the one-time colour and intensity change.
        Reactor.m_lightCollection.UpdateRandomMode(configData.lightOptions.LightBlink);
        if (malfunctionTimer <= 0)
        {
            // When time runs out, the local player takes 100 explosion damage at the reactor's
            // position. Clearing startMalfunction stops the countdown, and nothing in this class
            // re-arms it.
            Player.PlayerManager.Current.m_localPlayerAgentInLevel.Damage.ExplosionDamage(100f, Reactor.transform.position, default);
            startMalfunction = false;
        }
    }

    /// <summary>
    /// Set by Update only after a frame in which the reactor was ready with queued actions. It
    /// gates replay to the following frame.
    /// </summary>
    private bool canTriggerVerifyAction;
    private void VerifyChecks(eReactorEventType eventType, ReactorEventsConfig data)
    {
        // Outside the verification phase there is nothing to show or replay.
        if (!Reactor.ReadyForVerification) return;
        if (onVerifyDone.Count > 0 && canTriggerVerifyAction)
        {
            // Each queued completion is replayed once; one that queues itself again waits for a
            // later verification phase.
            for (int i = onVerifyDone.Count; i > 0; i--)
            {
                Action currentAction = onVerifyDone.Dequeue();
                currentAction?.Invoke();
            }
            // Cleared after a replay pass. Any action that re-queued itself waits for Update to
            // set the flag again.
            canTriggerVerifyAction = false;
        }
        else
        {
            // AutoVerify repeats the message and the master's verify call on every ready frame
            // that is not a replay frame.
            if (data.AutoVerify)
            {
                GuiManager.PlayerLayer.m_wardenIntel.ShowSubObjectiveMessage(
                    string.Empty, data.CompletedObjectiveMessage, false, 200f, 4f);
                if (SNet.IsMaster)
                    Reactor.OnTerminalStartupSequenceVerify();
            }
    
            switch (eventType)
            {
                case eReactorEventType.Generator:
                case eReactorEventType.TerminalUplink:
                case eReactorEventType.TerminalGather:
                case eReactorEventType.InsertBigPickup:
                {
                    // Reactor GUI text uses the same {0} count and {1} AmountNeeded format as the
                    // completion message.
                    var verifyMessage = string.Format(data.GuiMessage, completedObjectives, data.AmountNeeded);
                    Reactor.SetGUIMessage(true, verifyMessage, ePUIMessageStyle.Timer, true, string.Empty, string.Empty);
                    break;
                }
                case eReactorEventType.BackdoorCommand:
                {
                    Reactor.SetGUIMessage(true, data.GuiMessage, ePUIMessageStyle.Timer, true, string.Empty, string.Empty);
                    break;
                }
            }
        }
        
    }

    /// <summary>
    /// Called from Update on every frame the reactor reports a failed verification.
    /// </summary>
    private void VerifyFailChecks(ReactorEventsConfig data)
    {
        if (GameStateManager.CurrentStateName != eGameStateName.InLevel) return;
        // This applies 100 explosion damage to the local player at the default position, not at
        // the reactor.
        if (data.EndGameOnVerifyFail)
            Player.PlayerManager.Current.m_localPlayerAgentInLevel.Damage.ExplosionDamage(100f, default, default);
    }
    /// <summary>
    /// Same reset as OnCheckPoint: counts go to 0 and generators and uplinks are reset too;
    /// completions queued before the reload are dropped.
    /// </summary>
    public void OnCheckpointReload()
    {
        completedObjectives = 0;
        onVerifyDone.Clear();
        if (GeneratorScripts.Count > 0)
        {
            for (int i = 0; i < GeneratorScripts.Count; i++)
            {
                GeneratorScripts[i].OnCheckPoint();
            }
        }
        
        if (UplinkScripts.Count > 0)
        {
            for (int i = 0; i < UplinkScripts.Count; i++)
            {
                UplinkScripts[i].OnCheckpoint();
            }
        }
    }

    /// <summary>
    /// Storing a checkpoint needs no action from this class.
    /// </summary>
    public void OnCheckpointStored()
    {
        
    }
}
