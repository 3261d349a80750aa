/*
 * Turns the local player's movement on or off by activating or deactivating the GameObjects that
 * hold its PlayerLocomotion and PlayerCharacterController, following the event's Enabled flag. If
 * both components sit on one GameObject, the second call sets that same object again.
 */
using Player;
using UnityEngine;
using UpdatedExtraSettings.ConfigFiles;

namespace UpdatedExtraSettings.PluginInfo.Handlers
{
    public class TogglePlayerMovement : ICustomEventHandler
    {
        public TogglePlayerMovement()
        {
            PluginSetup.LogSource.LogDebug($"{nameof(TogglePlayerMovement)} has been created");
        }
        public void Trigger(ExtendedWardenData data)
        {
            var agent = PlayerManager.GetLocalPlayerAgent();

            PlayerLocomotion locom = agent.Locomotion;
            locom.gameObject.SetActive(data.Enabled);

            PlayerCharacterController move = agent.GetComponent<PlayerCharacterController>();
            move.gameObject.SetActive(data.Enabled);
        }
    }
}
