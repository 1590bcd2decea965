/*
 * An equipment slot bound to a single EquipmentSlot value that mirrors whatever item the inventory
 * reports for that slot. OnEnable subscribes to equipment changes and pulls the slot's current
 * item at once, so the slot is correct again after being hidden. OnDisable and OnDestroy
 * unsubscribe. Right-clicking unequips the shown item.
 */
using UnityEngine;

public class GUI_Menu_Inventory_Item_EquipmentSlot : GUI_Menu_Inventory_Item
{
    [Space(20), SerializeField] private PlayerData_Inventory.EquipmentSlot equipmentSlot;

    [SerializeField] private Transform hintHighlightTransform = null;

    public PlayerData_Inventory.EquipmentSlot getEquipmentSlot => equipmentSlot;

    protected override void Start()
    {
        base.Start();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        inventoryData.delegate_equipmentChanged += OnEquipChange;

        PlayerData_Inventory.ItemMeta s = PlayerData_Inventory.instance.GetItemMetaFromSlot(getEquipmentSlot);
        // Refreshes right away, because changes that happened while the slot was disabled were not
        // received.
        OnEquipChange(getEquipmentSlot, s);
    }

    private void OnDisable()
    {
        inventoryData.delegate_equipmentChanged -= OnEquipChange;
    }

    private void OnDestroy()
    {
        inventoryData.delegate_equipmentChanged -= OnEquipChange;
    }

    private void OnEquipChange(PlayerData_Inventory.EquipmentSlot slot, PlayerData_Inventory.ItemMeta itemOnSlot)
    {
        // The delegate fires for every equipment slot, so changes to other slots are ignored.
        if (slot != equipmentSlot) return;

        if(itemOnSlot != null)
        {
            SetSlot(itemOnSlot);
        }
        else
        {
            CleanSlot();
        }
    }

    protected override void OnRightClick()
    {
        // The base call plays the Submit animation and notifies the handler before the unequip.
        base.OnRightClick();

        RemoveItem();
    }

    public void RemoveItem()
    {
        // An empty slot has nothing to unequip, so no sound plays either.
        if (itemMeta == null) return;

        GUI_Menu_InventoryHandler.instance.PlayItemUnequipSEP();

        PlayerData_Inventory.instance.getEquippedItems.UnequipItem(itemMeta);
    }

    /// <summary>
    /// Toggle the hint-highlight status of the equipment slot.
    /// It's based on whether any item that's highlighted could fit into this slot.
    /// </summary>
    public void SetHighlightHintStatus(bool isEnabled)
    {
        hintHighlightTransform.gameObject.SetActive(isEnabled);
    }
}
