/*
 * Tracks the power state of one level zone and switches the zone's equipment off and back on.
 * Setup collects the zone's terminals, lights, weak-door button panels and gates, registers with
 * PowerZoneObjectiveManager.Current, and then attaches a terminal or generator script at each
 * configured placement, adding to the number of completions the zone needs. Solved events arrive
 * through OnEventSolve, and when the count reaches that number the zone notifies the objective
 * manager, fires its configured warden events and runs ToggleMode to power everything back on.
 * ToggleMode runs as a coroutine on the zone and switches terminals, door buttons, lights, chosen
 * security doors and a local sound in a fixed order. Setup must run before the other instance
 * members, because it fills the lists, config and index they read.
 */
using GameData;
using GTFO.API.Resources;
using Globals;
using LevelGeneration;
using Player;
using System;
using System.Collections.Generic;
using UpdatedExtraSettings.ConfigFiles;
using static UpdatedExtraSettings.ConfigFiles.Extras;
using UpdatedExtraSettings.GameScripts.PowerAllZones;
using UpdatedExtraSettings.PluginInfo;
using UpdatedExtraSettings.Patches;
using UnityEngine;
using Agents;
using UpdatedExtraSettings.Patches.ActionClasses;
using Il2CppInterop.Runtime.Runtime;
using System.Collections;
using BepInEx.Unity.IL2CPP.Utils;

namespace UpdatedExtraSettings.Managers.PowerOnZones
{
    public class PowerZoneManager
    {
        /// <summary>
        /// Holds one script per configured terminal placement; checkpoint store and reload are
        /// forwarded to each of them.
        /// </summary>
        private List<PowerZoneTerminalScript> terminalScripts = new List<PowerZoneTerminalScript>();

        /// <summary>
        /// Holds one script per configured generator placement, including generators that do not
        /// count toward eventCompletionsNeeded.
        /// </summary>
        private List<PowerZoneGeneratorScript> generatorScripts = new List<PowerZoneGeneratorScript>();

        public LG_Zone TargetZone;

        /// <summary>
        /// Key under which this manager is registered with the objective manager, built in Setup
        /// from the zone's dimension, layer type and local index.
        /// </summary>
        public GlobalZoneIndex zoneIndex;

        /// <summary>
        /// Setup replaces this with the zone's spawned terminal list, so ToggleMode switches every
        /// terminal in the zone, not only those that carry a script.
        /// </summary>
        Il2CppSystem.Collections.Generic.List<LG_ComputerTerminal> terminalsInZone = new Il2CppSystem.Collections.Generic.List<LG_ComputerTerminal>();

        List<LG_Light> lightsInZone = new List<LG_Light>();

        /// <summary>
        /// Pairs each weak-door button with the GameObject of its animation, so the button and its
        /// visible panel are toggled together.
        /// </summary>
        List<(GameObject, LG_DoorButton)> buttonsInZone = new List<(GameObject, LG_DoorButton)>();

        List<LG_Gate> gatesInZone = new List<LG_Gate>();

        PowerZoneConfig configData;

        /// <summary>
        /// Counts solved events toward eventCompletionsNeeded; on checkpoint reload it is restored
        /// from amountCompletedOnCheckpoint.
        /// </summary>
        int amountCompleted;

        int amountCompletedOnCheckpoint;

        /// <summary>
        /// Becomes true once the completion target is reached; after that OnEventSolve ignores
        /// further calls.
        /// </summary>
        bool isPowered;

        bool isPoweredAtCheckpoint;

        /// <summary>
        /// Rises by one for each terminal placement and for each generator marked isObjective. For
        /// example, two terminals, one objective generator and one plain generator give 3.
        /// </summary>
        int eventCompletionsNeeded;

        public void Setup(LG_Zone zone, PowerZoneConfig config)
        {
            TargetZone = zone;
            terminalsInZone = zone.TerminalsSpawnedInZone;
            configData = config;
            zoneIndex = new GlobalZoneIndex(zone.DimensionIndex, zone.Layer.m_type, zone.LocalIndex);
            // Lights are gathered from every course node in the zone, so slow light mode switches
            // them one node after another in that order.
            foreach (var node in zone.m_courseNodes)
            {
                foreach (var light in node.m_lightsInNode)
                    lightsInZone.Add(light);
            }
            foreach(var area in zone.m_areas)
            {
                foreach(var gate in area.m_gates)
                {
                    // Gates without a spawned door are skipped. The Unity bool conversion also
                    // rejects a gate object that has been destroyed.
                    if (gate && gate.SpawnedDoor != null)
                    {
                        gatesInZone.Add(gate);
                        // Only weak doors supply buttons. Gates with other door types are kept in
                        // gatesInZone but add nothing to buttonsInZone.
                        switch (gate.SpawnedDoor.DoorType)
                        {
                            case eLG_DoorType.Weak:
                                LG_WeakDoor bulkhead = gate.SpawnedDoor.TryCast<LG_WeakDoor>();
                                if (bulkhead)
                                {
                                    // Buttons at indexes 0 and 1 are read directly, one for each
                                    // side of the door, so m_buttons must hold at least two
                                    // entries.
                                    LG_DoorButton[] buttons = [bulkhead.m_buttons[0], bulkhead.m_buttons[1]];

                                    GameObject[] panels = [buttons[0].m_anim.gameObject, buttons[1].m_anim.gameObject];

                                    buttonsInZone.Add((panels[0], buttons[0]));
                                    buttonsInZone.Add((panels[1], buttons[1]));
                                }
                                break;
                        }
                    }
                }
            }

            // Dictionary.Add is used for registration, so setting up the same zone twice before
            // DeregisterZones throws on the duplicate index.
            PowerZoneObjectiveManager.Current.RegisterZone(this);

            if(config.TerminalPlacements.Count > 0)
            {
                foreach(var terminal in config.TerminalPlacements)
                {
                    eventCompletionsNeeded++;
                    // A synced random number is requested for every terminal placement, even when
                    // Random is false and the fixed GenTermIndex is used instead.
                    ExtraManager.SyncGenerateRandomNumber(0, ExtraManager.GetMaxTerminalsInZone(terminal.TerminalPlacement));
                    int placement = terminal.TerminalPlacement.Random ? ExtraManager.SyncedNumber : terminal.TerminalPlacement.GenTermIndex;
                    LG_ComputerTerminal target = ExtraManager.GetTerminalFromIndex(terminal.TerminalPlacement, placement);
                    // The script is added as a component on the chosen terminal's GameObject. It
                    // is then given the placement config, the terminal and this manager.
                    terminalScripts.Add(target.gameObject.AddComponent<PowerZoneTerminalScript>());
                    // [^1] is the script just added on the line above.
                    terminalScripts[^1].Setup(terminal, target, this);
                }
            }

            if(config.GeneratorPlacements.Count > 0)
            {
                foreach(var generator in config.GeneratorPlacements)
                {
                    // A non-objective generator still gets a script, but it does not raise the
                    // completion target.
                    if (generator.isObjective)
                        eventCompletionsNeeded++;
                    // The random range comes from the number of cores recorded for the placement's
                    // dimension, layer and zone. The dictionary indexer throws if that key was
                    // never recorded.
                    ExtraManager.SyncGenerateRandomNumber(0, Generator_Core_Setup_PF.GenInfo[(generator.GeneratorPlacement.DimensionIndex, generator.GeneratorPlacement.Layer, generator.GeneratorPlacement.ZoneIndex)].GenCores.Count);
                    int placement = generator.GeneratorPlacement.Random ? ExtraManager.SyncedNumber : generator.GeneratorPlacement.GenTermIndex;
                    LG_PowerGenerator_Core target = Generator_Core_Setup_PF.GetCoreByIndex(generator.GeneratorPlacement.DimensionIndex, generator.GeneratorPlacement.Layer, generator.GeneratorPlacement.ZoneIndex, placement);
                    generatorScripts.Add(target.gameObject.AddComponent<PowerZoneGeneratorScript>());
                    generatorScripts[^1].Setup(target, generator, this);
                }
            }
        }

        /// <summary>
        /// Saves the counter and powered flag, then has each attached script save its own state.
        /// OnCheckpointReload restores all of them.
        /// </summary>
        public void OnCheckpointStored()
        {
            amountCompletedOnCheckpoint = amountCompleted;
            isPoweredAtCheckpoint = isPowered;
            if (terminalScripts.Count > 0)
            {
                foreach(var terminal in terminalScripts)
                    terminal.OnCheckpointStored();
            }
            if(generatorScripts.Count > 0)
            {
                foreach (var generator in generatorScripts)
                    generator.OnCheckpointStored();
            }
        }

        public void OnCheckpointReload()
        {
            amountCompleted = amountCompletedOnCheckpoint;
            isPowered = isPoweredAtCheckpoint;
            if (terminalScripts.Count > 0)
            {
                foreach (var terminal in terminalScripts)
                    terminal.OnCheckpointReload();
            }
            if (generatorScripts.Count > 0)
            {
                foreach (var generator in generatorScripts)
                    generator.OnCheckpointReload();
            }
        }

        /// <summary>
        /// Counts one solved event toward the target. With eventCompletionsNeeded 3, the third call
        /// powers the zone and later calls return at the isPowered check. With a target of 0, the
        /// first call makes the count 1, so the equality is never met.
        /// </summary>
        public void OnEventSolve()
        {
            if (isPowered)
                return;

            amountCompleted++;
            if(amountCompleted == eventCompletionsNeeded)
            {
                // The objective manager counts the zone first. Then the zone's own warden events
                // fire and the equipment comes back on.
                PowerZoneObjectiveManager.Current.OnZonePowered(this);
                if (configData.EventsOnZonePowered != null)
                    ExtraManager.CallWardenEventsFromList(configData.EventsOnZonePowered);
                // bypassSlowLights is true, so the lights come on at once through the environment
                // state manager rather than one at a time.
                StartToggleMode(isPowered: true, playSound: true, bypassSlowLights: true);
                isPowered = true;
            }
        }

        /// <summary>
        /// The coroutine is hosted on the zone object because this class is not a MonoBehaviour. It
        /// therefore runs only while that zone object is active.
        /// </summary>
        public void StartToggleMode(bool isPowered, bool playSound, bool bypassSlowLights)
        {
            TargetZone.StartCoroutine(ToggleMode(isPowered, playSound, bypassSlowLights));
        }

        /// <summary>
        /// Switches terminals and door buttons first, then the lights, then the targeted security
        /// doors, and last the sound. In slow light mode the doors and the sound wait for every
        /// light: 10 lights with TimeBetweenLights 0.5 delay them by 5 seconds. Otherwise the whole
        /// zone's light mode is set in a single environment state call.
        /// </summary>
        IEnumerator ToggleMode(bool isPowered, bool playSound, bool bypassSlowLights)
        {
            foreach(LG_ComputerTerminal terminal in terminalsInZone)
            {
                ToggleTerminal(terminal, isPowered);
            }

            foreach((GameObject, LG_DoorButton) buttons in buttonsInZone)
                ToggleDoorButton(buttons.Item2, buttons.Item1, isPowered);

            if(configData.SlowLights && !bypassSlowLights)
            {
                foreach(LG_Light light in lightsInZone)
                {
                    // The wait comes before each light, so even the first light is delayed by
                    // TimeBetweenLights.
                    yield return new WaitForSeconds(configData.TimeBetweenLights);
                    light.SetEnabled(isPowered);
                }
            }
            else
                EnvironmentStateManager.AttemptSetExpeditionLightModeInZone(zoneIndex, isPowered, default(pLightSequenceData));

            if(configData.DisableConnectedSecurityDoors)
            {
                foreach(Placements door in configData.DoorsToTarget)
                {
                    // Each placement in DoorsToTarget names a zone, and that zone's source gate,
                    // the door leading into it, is the one toggled.
                    ToggleSecurityDoor(ExtraManager.GetZone(door).m_sourceGate, isPowered);
                }
            }

            PlayerAgent localPlayer = PlayerManager.GetLocalPlayerAgent();
            // The sound plays only for the local player, only while they stand in this zone and
            // only when playSound is set. It is posted at the player's position.
            if (localPlayer.CourseNode.m_zone == TargetZone & playSound)
            {
                uint soundID = isPowered ? AK.EVENTS.LIGHTS_ON_INTENSITY_4 : AK.EVENTS.LIGHTS_OFF_GLOBAL;
                CellSound.Post(soundID, localPlayer.Position);
            }

            yield return null;
        }

        /// <summary>
        /// Changes how a security or apex door looks and can be used: indicator lights, emissive
        /// materials and the lock interaction that is currently offered. Other door types, and a
        /// missing gate, are left untouched.
        /// </summary>
        public static void ToggleSecurityDoor(LG_Gate gate, bool isPowered)
        {
            if (!gate)
                return;

            bool bigDoor = gate.SpawnedDoor.DoorType == eLG_DoorType.Apex;

            switch (gate.SpawnedDoor.DoorType)
            {
                case eLG_DoorType.Security:
                case eLG_DoorType.Apex:
                    LG_SecurityDoor securityDoor = gate.SpawnedDoor.TryCast<LG_SecurityDoor>();
                    LG_SecurityDoor_Locks doorLocks = securityDoor.m_locks.TryCast<LG_SecurityDoor_Locks>();

                    LG_SecurityDoor_Anim doorAnim = securityDoor.m_anim.Cast<LG_SecurityDoor_Anim>();

                    // Each branch finds its parts by fixed child indexes and child names, so it
                    // depends on the exact layout of that door prefab's hierarchy.
                    switch (securityDoor.m_securityDoorType)
                    {
                        case eSecurityDoorType.Security:
                            Transform crossing = securityDoor.gameObject.transform.FindChild("crossing");
                            Transform secDoor = crossing.GetChild(0);

                            Transform doorCrossing = secDoor.GetChild(0);

                            crossing.FindChild("Lighting holder")
                              .GetChild(0)
                              .GetChild(3)
                              .gameObject.SetActive(isPowered);

                            Transform anim = doorCrossing.GetChild(0);

                            GameObject ChainActiveState = null;

                            // The indicator that is switched depends on the chained puzzle. Child
                            // 1 is used for an unsolved puzzle without an alarm, child 2 for an
                            // unsolved alarm puzzle, and child 3 when there is no puzzle or it is
                            // already solved.
                            if (doorLocks.ChainedPuzzleToSolve && !doorLocks.ChainedPuzzleToSolve.IsSolved)
                            {
                                if (doorLocks.ChainedPuzzleToSolve.Data.TriggerAlarmOnActivate)
                                    ChainActiveState = anim.GetChild(2).gameObject;
                                else
                                    ChainActiveState = anim.GetChild(1).gameObject;
                            }
                            else
                                ChainActiveState = anim.GetChild(3).gameObject;

                            ChainActiveState.SetActive(isPowered);
                            anim.FindChild("InteractionInterface").GetChild(4).GetComponent<MeshRenderer>().material.SetKeywordEnabled("_EMISSION", isPowered);

                            doorCrossing.GetChild(1).gameObject.GetComponent<MeshRenderer>().material.SetKeywordEnabled("ENABLE_EMISSIVE", isPowered);
                            break;
                        case eSecurityDoorType.Apex:
                            Transform bulkheadCrossing = securityDoor.gameObject.transform.FindChild("crossing");
                            Transform bulkhead = bulkheadCrossing.GetChild(0);

                            Transform bulkheadDoor = bulkhead.GetChild(0);

                            bulkheadCrossing.FindChild("Lighting holder")
                              .GetChild(0)
                              .GetChild(3)
                              .gameObject.SetActive(isPowered);

                            Transform bulkheadAnim_Right = bulkheadDoor.GetChild(0).GetChild(0);
                            Transform bulkheadAnim_Left = bulkheadDoor.GetChild(1).GetChild(0);
                            Transform bulkheadAnim_Center = bulkheadDoor.GetChild(2).GetChild(0);

                            bulkheadAnim_Right.GetChild(3).GetComponent<MeshRenderer>().material.SetKeywordEnabled("_EMISSION", isPowered);
                            bulkheadAnim_Left.GetChild(3).GetComponent<MeshRenderer>().material.SetKeywordEnabled("_EMISSION", isPowered);
                            bulkheadAnim_Center.GetChild(3).GetComponent<MeshRenderer>().material.SetKeywordEnabled("_EMISSION", isPowered);

                            bulkheadDoor.GetChild(0).GetChild(4).GetComponent<MeshRenderer>().material.SetKeywordEnabled("_EMISSION", isPowered);
                            bulkheadDoor.GetChild(1).GetChild(4).GetComponent<MeshRenderer>().material.SetKeywordEnabled("_EMISSION", isPowered);
                            bulkheadDoor.GetChild(2).GetChild(4).GetComponent<MeshRenderer>().material.SetKeywordEnabled("_EMISSION", isPowered);
                            break;
                        case eSecurityDoorType.Bulkhead:
                            // Bulkhead doors split on the GameObject name. Names containing "main"
                            // use the 8x8 layout. All others use the crossing and DoorBladeCuller
                            // layout, and the lock pin renderers from the door animation.
                            if (securityDoor.gameObject.name.Contains("main"))
                            {
                                Transform bulkhead8x8 = securityDoor.transform.GetChild(1);

                                Transform bulkhead8x8_Anim = bulkhead8x8.GetChild(0).GetChild(0);

                                bulkhead8x8.FindChild("Lighting holder")
                                  .GetChild(0)
                                  .GetChild(3).gameObject.SetActive(isPowered);

                                bulkhead8x8_Anim.GetChild(1).GetComponent<MeshRenderer>().material.SetKeywordEnabled("ENABLE_EMISSIVE", isPowered);
                                bulkhead8x8_Anim.GetChild(0).GetChild(10).GetChild(0).GetChild(1).gameObject.SetActive(isPowered);
                            }
                            else
                            {
                                Transform alarmCrossing = securityDoor.transform.FindChild("crossing");
                                Transform alarmDoorCuller = alarmCrossing.FindChild("DoorBladeCuller");
                                Transform alarmDoorModel = securityDoor.gameObject.name.Contains("8x4") ? alarmDoorCuller.FindChild("Bulkhead_Door_8x4") : alarmDoorCuller.FindChild("Bulkhead_Door_4x4");

                                alarmDoorCuller.GetComponentInChildren<LG_SpotLightAmbient>().gameObject.SetActive(isPowered);

                                alarmCrossing.FindChild("BulkheadDoor_Hazard_Screen").FindChild("hazard_screen").GetChild(1).gameObject.SetActive(isPowered);
                                foreach(Renderer pin in doorAnim.m_bulkheadLockPins)
                                    pin.material.SetKeywordEnabled("ENABLE_EMISSIVE", isPowered);
                            }
                            break;
                    }

                    // Only the interaction that matches the door's current sync status is toggled.
                    // Any other status leaves the lock interactions as they are.
                    switch (securityDoor.m_sync.GetCurrentSyncState().status)
                    {
                        case eDoorStatus.Closed_LockedWithKeyItem:
                            doorLocks.m_intUseKeyItem.SetActive(isPowered);
                            break;
                        case eDoorStatus.Closed_LockedWithChainedPuzzle:
                        case eDoorStatus.Closed_LockedWithChainedPuzzle_Alarm:
                        case eDoorStatus.Unlocked:
                            doorLocks.m_intOpenDoor.SetActive(isPowered);
                            break;
                        case eDoorStatus.Closed_LockedWithPowerGenerator:
                        case eDoorStatus.Closed_LockedWithBulkheadDC:
                        case eDoorStatus.Closed_LockedWithNoKey:
                            doorLocks.m_intCustomMessage.SetActive(isPowered);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Disables the button component and hides its panel object. Neither argument is
        /// null-checked, so both must exist.
        /// </summary>
        public static void ToggleDoorButton(LG_DoorButton button, GameObject panel, bool isPowered)
        {
            button.enabled = isPowered;
            panel.SetActive(isPowered);
        }

        /// <summary>
        /// Powers a terminal on or off. It forces a proximity exit first, then toggles the
        /// interaction, the screen renderer and the text, each only if it is present. On power-off,
        /// a local player still inside the terminal trigger is also pulled out of the terminal
        /// view.
        /// </summary>
        public static void ToggleTerminal(LG_ComputerTerminal terminal, bool isPowered)
        {
            terminal.OnProximityExit();

            // includeInactive is needed because powering off deactivates this interaction, and
            // powering back on must still be able to find it.
            Interact_ComputerTerminal terminalInteract = terminal.GetComponentInChildren<Interact_ComputerTerminal>(includeInactive: true);
            if(terminalInteract)
            {
                terminalInteract.enabled = isPowered;
                terminalInteract.SetActive(isPowered);
            }

            GUIX_VirtualSceneLink virtualSceneLink = terminal.GetComponent<GUIX_VirtualSceneLink>();
            if (virtualSceneLink && virtualSceneLink.m_virtualScene)
            {
                virtualSceneLink.m_virtualScene.screenRenderer.enabled = isPowered;
                virtualSceneLink.m_virtualScene.screenRenderer.gameObject.SetActive(isPowered);
            }

            if (terminal.m_text)
                terminal.m_text.enabled = isPowered;

            // Powering on ends here, because only power-off has to remove a player who is using
            // the terminal.
            if (isPowered)
                return;

            PlayerAgent localInteractionSource = terminal.m_localInteractionSource;
            if (localInteractionSource && localInteractionSource.FPItemHolder.InTerminalTrigger)
                terminal.ExitFPSView();
        }
    }
}
