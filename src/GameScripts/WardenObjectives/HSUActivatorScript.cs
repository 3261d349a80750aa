/*
 * Wraps an HSU activator core so it can serve as a reactor wave objective. Setup registers the
 * core in ResetManager.HSUActivatorScripts, where ReactorEventScript.Setup finds it by zone and
 * binds it through SetupFromReactorEvent. Setup must therefore run first, since binding reads
 * Core. Once bound, Update enables the insert interaction only during the assigned wave while the
 * core is idle. OnInsertComplete reports to the reactor script, activates an optional chained
 * puzzle, and can return the core to idle for another insert in the same wave.
 */
using ChainedPuzzles;
using LevelGeneration;
using static UpdatedExtraSettings.ConfigFiles.Extras;
using UpdatedExtraSettings.Managers;
using UpdatedExtraSettings.Patches;
using UpdatedExtraSettings.PluginInfo;

namespace UpdatedExtraSettings.GameScripts.WardenObjectives;

public class HSUActivatorScript : MonoBehaviour
{
    public LG_HSUActivator_Core Core;
    public ReactorEventScript EventScript;
    private ChainedPuzzleInstance chainedPuzzleOnActivate;
    public HSUActivatorPlacement HSUInfo;
    private LG_WardenObjective_Reactor _reactor => EventScript.Reactor!;

    private List<List<GameData.WardenObjectiveEventData>> eventsOnComplete = new();
    
    public int WaveNumberActive;
    public int Index;
    
    public void Setup(LG_HSUActivator_Core core, List<GameData.WardenObjectiveEventData>? events = null)
    {
        Core = core;
        ResetManager.HSUActivatorScripts.Add(this);
        PluginSetup.LogSource.LogDebug($"Adding script to {core.PublicName}");
    }

    public void OnCheckpoint()
    {
    }

    private void Update()
    {
        if(EventScript)
        {
            // While an insert is in progress or finished, the interaction is left as it is.
            if (Core.m_stateReplicator.m_currentState.status != eHSUActivatorStatus.Idle) return;
            // Insertion is possible only when the reactor's current wave count equals the wave
            // this activator was bound to.
            Core.m_insertHSUInteraction.SetActive(WaveNumberActive == _reactor.m_currentWaveCount);
        }
    }

    public void OnInsertComplete()
    {
        if (EventScript)
        {
            // The completion is reported before the chained puzzle starts. The reactor script may
            // queue it if verification has not yet begun.
            EventScript.OnEventComplete(Index, eventsOnComplete);
            if (chainedPuzzleOnActivate) chainedPuzzleOnActivate.AttemptInteract(eChainedPuzzleInteraction.Activate);

            // Resetting to Idle with isSequenceIncomplete lets Update re-enable insertion for the
            // same wave. Without this, the core stays non-idle and Update no longer touches it.
            if (HSUInfo.CanUseAgainForWave)
            {
                var currentState = Core.m_stateReplicator.State;
                currentState.status = eHSUActivatorStatus.Idle;
                currentState.isSequenceIncomplete = true;
                Core.SyncStatusChanged(ref currentState, true);
            }

            PluginSetup.LogSource.LogDebug($"HSUActivator activated for reactor");
            return;
        }
    }
    #region ChainedPuzzle Setup
    private void ConfigureChainedPuzzles(HSUActivatorPlacement placement)
    {
        if (placement.RequireItemInExitScan)
        {
            // The linked item is marked and required for the exit scan only after the extraction
            // sequence ends, not at insertion time.
            Core.m_sequencerExtractionDone.OnSequenceDone += new Action(() =>
            {
                Core.LinkedItemComingOut.m_navMarkerPlacer.SetMarkerVisible(true);
                WardenObjectiveManager.AddObjectiveItemAsRequiredForExitScan(true,
                    new iWardenObjectiveItem(Core.m_linkedItemComingOut.Pointer));
                PluginSetup.LogSource.LogDebug($"Requring item for exit scan");
            });
        }

        // A ChainedPuzzleID of 0 means no puzzle is created.
        if (placement.ChainedPuzzleID == 0) return;

        var block = GameData.GameDataBlockBase<GameData.ChainedPuzzleDataBlock>.GetBlock(placement.ChainedPuzzleID);
        var pos = placement.ScanPosition;
        // A zero ScanPosition falls back to the core's item-going-in alignment point.
        if (pos == Vector3.zeroVector)
            pos = Core.m_itemGoingInAlign.position;
        chainedPuzzleOnActivate = ChainedPuzzleManager.CreatePuzzleInstance(block, Core.SpawnNode.m_area, pos,
            Core.SpawnNode.m_area.gameObject.transform);
    }
    #endregion

    public void SetupFromReactorEvent(ReactorEventScript script, LG_WardenObjective_Reactor reactor, List<List<GameData.WardenObjectiveEventData>> events, int waveNumber, int index)
    {
        EventScript = script;
        WaveNumberActive = waveNumber;
        Index = index;
        eventsOnComplete = events;
        // The first ActivatorInfo entry in the same dimension, layer and zone is used. A matching
        // entry must exist, because First throws when none matches.
        HSUInfo = script.configData.ActivatorInfo.First(info => ExtraManager.DoesObjectiveMatch((Core.SpawnNode.m_dimension.DimensionIndex, Core.SpawnNode.LayerType, Core.SpawnNode.m_zone.LocalIndex), (info.ActivatorPlacement.DimensionIndex, info.ActivatorPlacement.Layer, info.ActivatorPlacement.ZoneIndex)));
        // The puzzle and exit-scan hook are configured on every bind call.
        ConfigureChainedPuzzles(HSUInfo);
        
        PluginSetup.LogSource.LogDebug($"Setting up {Core.PublicName} with {reactor.PublicName} for Wave {waveNumber}");
    }
}
