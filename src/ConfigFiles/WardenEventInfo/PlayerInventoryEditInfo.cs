/*
 * Describes a player inventory edit: the target player index and slot, switches to remove, equip
 * or change the weapon, a gear ID and ammo, and pairs of slot and gear conditions. Conditions has
 * no initializer and starts null.
 */
using System.Collections.Generic;

namespace UpdatedExtraSettings.ConfigFiles.WardenEventInfo;

public class PlayerInventoryEditInfo
{
    public bool IsSinglePlayer { get; set; }
    public int PlayerIndex { get; set; }
    public bool RemoveSlot { get; set; }
    public bool EquipSlot { get; set; }
    public bool ChangeWeapon { get; set; }
    public int GearID { get; set; }
    public int Ammo { get; set; }
    public Player.InventorySlot TargetSlot { get; set; }
    public List<WeaponCondition> Conditions { get; set; }
}

public class WeaponCondition
{
    public Player.InventorySlot InventorySlot { get; set; }
    public int GearID { get; set; }
}
