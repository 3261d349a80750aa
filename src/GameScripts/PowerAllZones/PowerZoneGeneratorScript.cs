/*
 * Lets a power generator accept a cell and reacts once it is powered. On power it can report a
 * solve to the zone manager, and it can power the configured terminals and name them in a warden
 * intel message. Checkpoint hooks record whether the generator was still unpowered and, on reload,
 * set whether it can take a cell from that record. Setup must run first, because every other
 * method reads the core and config it stores.
 */
using LevelGeneration;
using UnityEngine;
using static UpdatedExtraSettings.ConfigFiles.Extras;
using UpdatedExtraSettings.Managers;
using UpdatedExtraSettings.Managers.PowerOnZones;

namespace UpdatedExtraSettings.GameScripts.PowerAllZones
{
    public class PowerZoneGeneratorScript : MonoBehaviour
    {
        private PowerZoneManager zoneManager;
        private PowerAllZonesGeneratorConfig configData;

        private LG_PowerGenerator_Core _core;

        private bool needsPowered;

        public void Setup(LG_PowerGenerator_Core core, PowerAllZonesGeneratorConfig config, PowerZoneManager manager)
        {
            _core = core;
            configData = config;
            zoneManager = manager;
            // Until a checkpoint is stored this stays false, so a reload before any store stops
            // the generator from taking a cell.
            needsPowered = false;
            core.SetCanTakePowerCell(true);
        }

        public void OnCheckpointReload()
        {
            // Applies the value saved at the last checkpoint: a generator that still needed power takes a cell.
            _core.SetCanTakePowerCell(needsPowered);
        }

        public void OnCheckpointStored()
        {
            // True for any replicated status other than Powered.
            needsPowered = _core.m_stateReplicator.m_currentState.status != ePowerGeneratorStatus.Powered;
        }

        public void OnPowered()
        {
            if (configData.isObjective) zoneManager.OnEventSolve();
            if (configData.PowerTerminal && configData.TerminalsToPower.Count > 0)
            {
                string terminalList = string.Empty;
                // With one terminal the name gets no separator; with several, each name gets a
                // trailing ", ", so terminals A and B give "A, B, ".
                if (configData.TerminalsToPower.Count == 1)
                {
                    var terminal = ExtraManager.GetTerminalFromIndex(configData.TerminalsToPower[0], configData.TerminalsToPower[0].GenTermIndex);
                    PowerZoneManager.ToggleTerminal(terminal, true);
                    terminalList += $"<color=orange>{terminal.PublicName}</color>";
                }
                else
                {
                    foreach (var index in configData.TerminalsToPower)
                    {
                        var terminal = ExtraManager.GetTerminalFromIndex(index, index.GenTermIndex);
                        PowerZoneManager.ToggleTerminal(terminal, true);
                        terminalList += $"<color=orange>{terminal.PublicName}</color>, ";
                    }
                }

                // The built name list fills the {0} slot of MessageOnPower.
                GuiManager.PlayerLayer.m_wardenIntel.ShowSubObjectiveMessage("", string.Format(configData.MessageOnPower, terminalList));
            }
        }
    }
}
