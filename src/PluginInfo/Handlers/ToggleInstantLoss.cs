/*
 * Moves the game straight into the state held in LossState when a warden event fires, ignoring all
 * of the event's data.
 */
using GameData;
using UnityEngine;
using UpdatedExtraSettings.ConfigFiles;

namespace UpdatedExtraSettings.PluginInfo.Handlers
{
    public class ToggleInstantLoss : ICustomEventHandler
    {
        private const eGameStateName LossState = (eGameStateName)15;

        public ToggleInstantLoss()
        {
            PluginSetup.LogSource.LogDebug($"{nameof(ToggleInstantLoss)} has been created");
        }
        public void Trigger(ExtendedWardenData data)
        {
            GameStateManager.ChangeState(LossState);
        }
    }
}
