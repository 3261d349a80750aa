/*
 * Applies a warden event's inventory edit to the local player. Trigger routes to one of two
 * EvaluateData overloads, which run three optional steps in order: clear the target slot, swap in
 * gear picked by index when every weapon condition matches, then equip the slot's item. The
 * overload that takes a player index acts only on the client whose local agent has that slot
 * index.
 */
using Gear;
using GTFO.API;
using Player;
using System.Collections.Generic;
using UpdatedExtraSettings.ConfigFiles.WardenEventInfo;

namespace UpdatedExtraSettings.PluginInfo
{
    public class EditPlayerInventoryEventHandler : ICustomEventHandler
    {
        public EditPlayerInventoryEventHandler()
        {
            PluginSetup.LogSource.LogDebug($"{nameof(EditPlayerInventoryEventHandler)} has been created");
        }
        void RefreshEquipment()
        {

        }

        void OnLevelCleanup()
        {

        }

        void RemoveSlot(InventorySlot slot) => PlayerBackpackManager.ClearLocalSlot(slot, true);

        /// <summary>
        /// The index selects from the slot's full gear list, so an index outside that list throws
        /// instead of returning a default.
        /// </summary>
        GearIDRange GetGearIDRange(InventorySlot slot, int index) => GearManager.GetAllGearForSlot(slot)[index];
        /// <summary>
        /// A null or empty list passes. Otherwise every condition must match the slot that it names.
        /// </summary>
        bool AreConditionsMet(List<WeaponCondition> conditions)
        {
            if (conditions == null)
                return true;
            List<bool> conditionsMet = new();
            if (conditions.Count == 0)
                return true;

            foreach (WeaponCondition condition in conditions)
                conditionsMet.Add(DoWeaponConditionsMatch(condition, condition.InventorySlot));
            // Each condition adds one result, so a single false fails the whole set: true, false,
            // true returns false.
            return !conditionsMet.Contains(false);
        }

        /// <summary>
        /// Example: a condition naming slot S with GearID 2 passes only when the local item in S
        /// has the same GearIDRange as entry 2 of S's gear list.
        /// </summary>
        bool DoWeaponConditionsMatch(WeaponCondition condition, InventorySlot slot) => GetGearIDRange(condition.InventorySlot, condition.GearID) == PlayerBackpackManager.GetLocalItem(slot).GearIDRange;

        void ChangeWeapon(InventorySlot slot, int id)
        {
            // Clearing first frees the slot for the spawned gear; the GUI refresh then redraws
            // every inventory slot for the local player.
            RemoveSlot(slot);
            PlayerBackpackManager.LocalBackpack.SpawnAndEquipGearAsync(slot, GetGearIDRange(slot, id));
            GuiManager.PlayerLayer.Inventory.UpdateAllSlots(PlayerManager.GetLocalPlayerAgent().Owner);
        }
        public void Trigger(ExtendedWardenData data)
        {
            PlayerInventoryEditInfo info = data.ExtraData.InventoryEditInfo;
            if (info.IsSinglePlayer)
                EvaluateData(info, info.PlayerIndex);
            else
                EvaluateData(info);
        }

        void EvaluateData(PlayerInventoryEditInfo data)
        {
            if (data.RemoveSlot)
                RemoveSlot(data.TargetSlot);
            if (data.ChangeWeapon && AreConditionsMet(data.Conditions))
                ChangeWeapon(data.TargetSlot, data.GearID);
            if (data.EquipSlot)
                PlayerBackpackManager.EquipLocalGear(PlayerBackpackManager.GetLocalItem(data.TargetSlot).GearIDRange);
        }

        void EvaluateData(PlayerInventoryEditInfo data, int playerIndex)
        {
            // A client whose local agent has another slot index returns here, so only the matching
            // player's inventory changes.
            if (!PlayerManager.GetLocalPlayerAgent().PlayerSlotIndex.Equals(playerIndex))
                return;
            if (data.RemoveSlot)
                RemoveSlot(data.TargetSlot);
            if (data.ChangeWeapon && AreConditionsMet(data.Conditions))
                ChangeWeapon(data.TargetSlot, data.GearID);
            if (data.EquipSlot)
                PlayerBackpackManager.EquipLocalGearAsync(data.TargetSlot, PlayerBackpackManager.GetLocalItem(data.TargetSlot).GearIDRange);
        }
    }
}
