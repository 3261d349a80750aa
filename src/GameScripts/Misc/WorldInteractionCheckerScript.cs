/*
 * Controls a world interaction trigger based on pocket items carried by the team. If the config
 * asks for item checks, Update turns the trigger on only while all slotted players together hold
 * every listed item in the needed amount. When the trigger fires, the listed pocket items are
 * removed from the local backpack.
 */
using Agents;
using AIGraph;
using LevelGeneration;
using Player;
using SNetwork;
using System;
using UnityEngine;
using UpdatedExtraSettings.ConfigFiles;
using UpdatedExtraSettings.PluginInfo;
using static UpdatedExtraSettings.ConfigFiles.WorldInteractionTriggerConfig;
using System.Collections.Generic;

namespace UpdatedExtraSettings.GameScripts.Misc
{
    public class WorldInteractionCheckerScript : MonoBehaviour
    {
        LG_InteractWorldEventTrigger connectedTrigger;
        WorldInteractionTriggerConfig configData;

        /// <summary>
        /// Sums each item's count over all slotted players' backpacks and stops at the first item
        /// that falls short. For example, if 3 are needed and two players hold 1 and 2, the total
        /// is 3 and the check passes. An empty list returns true.
        /// </summary>
        public bool AllItemsAreRetrieved(List<ItemInfo> infos)
        {
            bool HasAllItems = true;
            foreach (var item in infos)
            {
                int itemCount = 0;
                foreach (var player in SNet.Slots.SlottedPlayers)
                {
                    var backpack = PlayerBackpackManager.GetBackpack(player);
                    itemCount += backpack.CountPocketItem(item.ItemID);
                }

                if (itemCount < item.AmountNeeded)
                {
                    HasAllItems = false;
                    break;
                }
            }
            return HasAllItems;
        }

        public void Setup(WorldInteractionTriggerConfig data)
        {
            configData = data;
            connectedTrigger = gameObject.GetComponent<LG_InteractWorldEventTrigger>();
            connectedTrigger.OnInteractionTriggered += (Il2CppSystem.Action<PlayerAgent>)((agent) => OnInteraction(agent));
            PluginSetup.LogSource.LogDebug("Settings up WorldInteractionChecker");

        }

        private void Update()
        {
            // Runs every frame, and only when CheckForItems is set.
            if (configData.CheckForItems)
            {
                connectedTrigger.SetActive(AllItemsAreRetrieved(configData.ItemsToCheckFor));
            }
        }
        /// <summary>
        /// Removes every copy of each listed item, not just AmountNeeded. It acts only on the local
        /// backpack.
        /// </summary>
        private void OnInteraction(PlayerAgent agent)
        {
            foreach (var item in configData.ItemsToCheckFor)
            {
                int amountToRemove = PlayerBackpackManager.LocalBackpack.CountPocketItem(item.ItemID);
                for (int i = 0; i < amountToRemove; i++)
                    PlayerBackpackManager.LocalBackpack.RemovePocketItem(item.ItemID);
            }

            // The GUI refreshes once, after all removals.
            PlayerBackpackManager.UpdatePocketItemGUI();
        }
    }
}
