/*
 * Toggles an inventory item's equipped state from a UI selection: HandleEquiping equips an
 * unequipped item or unequips an equipped one. The static index is set through SetSelectedIndex
 * and chooses the target slot, so it should be set before HandleEquiping runs.
 */
using UnityEngine;

public class UIEquipingHandler : MonoBehaviour
{
    /// <summary>
    /// Static, so the static handlers can read it; its value is shared by every instance and stays
    /// until changed.
    /// </summary>
    public static int index = 0;

    public void SetSelectedIndex(int newIndex) { index = newIndex; }

    public static void HandleEquiping(PlayerData_Inventory.ItemMeta item)
    {
        if(!item.getIsEquipped)
        {
            EquipItemInSelection(item);
        }
        else
        {
            UnequipItemInSelection(item);
        }
    }

    private static void EquipItemInSelection(PlayerData_Inventory.ItemMeta item)
    {
        var equippedItems = PlayerData_Inventory.instance.getEquippedItems;
        switch (item.getItem.getCategory)
        {
            case Data_Item.Category.Weapon:
                // Index 0 selects MainWeapon and any other value selects SecondWeapon; for
                // example, index 1 equips into SecondWeapon.
                equippedItems.EquipItem(item, index == 0 ? PlayerData_Inventory.EquipmentSlot.MainWeapon : PlayerData_Inventory.EquipmentSlot.SecondWeapon);
                break;
            case Data_Item.Category.Consumable:
                // Index picks a loadout consumable entry whose slot receives the item, so it must
                // lie within that collection's range.
                equippedItems.EquipItem(item, equippedItems.getLoadoutConsumables[index].getSlot);
                break;
            default:
                // Other categories pass no slot.
                equippedItems.EquipItem(item);
                break;
        }
    }

    private static void UnequipItemInSelection(PlayerData_Inventory.ItemMeta item)
    {
        switch (item.getItem.getCategory)
        {
            case Data_Item.Category.Weapon:
                var itemToEquip = PlayerData_Inventory.instance.getEquippedItems.getMainWeapon.getItemMeta;
                PlayerData_Inventory.instance.getEquippedItems.UnequipItem(item);
                break;
        }
    }
}
