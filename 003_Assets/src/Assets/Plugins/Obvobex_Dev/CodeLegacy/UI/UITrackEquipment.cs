/*
 * Shows, in an item slot, whatever the player has equipped in one chosen equipment position. On
 * Start it reads that position from the player's equipped items. It assigns the result through the
 * equipedItem property, whose setter also pushes the item into the UIItemSlot on the same object.
 */
using UnityEngine;

/// <summary>
/// The setter writes into slot.item, so this component depends on a UIItemSlot being present.
/// </summary>
[RequireComponent(typeof(UIItemSlot))]
public class UITrackEquipment : MonoBehaviour
{
    private PlayerData_Inventory.ItemMeta _equipedItem;

    private UIItemSlot slot;
    [SerializeField]
    private Slot mySlot = Slot.Consumable_UP;

    [System.Serializable]
    public enum Slot { Consumable_UP, Consumable_RIGHT, Consumable_LEFT, Consumable_DOWN, MainWeapon, SecondaryWeapon, Head, Chest, Legs }

    public PlayerData_Inventory.ItemMeta equipedItem
    {
        get
        {
            return _equipedItem;
        }
        private set
        {
            _equipedItem = value;
            slot.item = _equipedItem;
        }
    }

    void Awake()
    {
        // Fetched in Awake so that slot is already set when Start's assignment runs the setter.
        slot = GetComponent<UIItemSlot>();
    }

    private void Start()
    {
        LoadEquippedItem();
    }

    /// <summary>
    /// Takes a string that it ignores and reloads, giving a reload entry point that accepts a
    /// string parameter.
    /// </summary>
    private void LoadEquippedItem(string noUse)
    {
        LoadEquippedItem();
    }

    void LoadEquippedItem()
    {
        switch (mySlot)
        {
            case Slot.Consumable_DOWN:
            case Slot.Consumable_LEFT:
            case Slot.Consumable_RIGHT:
            case Slot.Consumable_UP:
                // Example: Consumable_LEFT casts to 2 and reads the third loadout consumable. An
                // entry with no item meta leaves the slot holding null.
                if (PlayerData.instance.getInventory.getEquippedItems.getLoadoutConsumables[(int)mySlot].getItemMeta != null)
                {
                    equipedItem = PlayerData.instance.getInventory.getEquippedItems.getLoadoutConsumables[(int)mySlot].getItemMeta;
                }
                else
                {
                    equipedItem = null;
                }
                break;
            case Slot.Chest:
                equipedItem = PlayerData.instance.getInventory.getEquippedItems.getChest.getItemMeta;
                break;
            case Slot.Legs:
                equipedItem = PlayerData.instance.getInventory.getEquippedItems.getLegs.getItemMeta;
                break;
            case Slot.Head:
                equipedItem = PlayerData.instance.getInventory.getEquippedItems.getHead.getItemMeta;
                break;
            case Slot.MainWeapon:
                equipedItem = PlayerData.instance.getInventory.getEquippedItems.getMainWeapon.getItemMeta;
                break;
            case Slot.SecondaryWeapon:
                equipedItem = PlayerData.instance.getInventory.getEquippedItems.getSecondaryWeapon.getItemMeta;
                break;
        }
    }
}
