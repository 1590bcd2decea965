using UnityEngine;

public class UIEquipingHandler : MonoBehaviour
{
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
    }

    private static void UnequipItemInSelection(PlayerData_Inventory.ItemMeta item)
    {
        switch (item.getItem.getCategory)
        {
            case Data_Item.Category.Weapon:
                var itemToEquip = PlayerData_Inventory.instance.getEquippedItems.getMainWeapon.getItemMeta;
                EquipItemInSelection(item);
                break;
        }
    }
}
