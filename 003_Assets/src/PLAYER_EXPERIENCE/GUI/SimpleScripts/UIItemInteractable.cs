/*
 * Keeps a slot's Selectable interactable only while the slot holds an item, by listening to the
 * slot's change event. Interacting with a consumable, weapon or armor item passes it on to the
 * equip handler.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(Selectable), typeof(UIItemSlot))]
public class UIItemInteractable : MonoBehaviour
{
    private Selectable selectable;
    private UIItemSlot itemSlot;

    void Awake()
    {
        selectable = GetComponent<Selectable>(); //Set the UI component placed on this gameObject component
        // Stays non-interactable until the slot reports an item.
        selectable.interactable = false;
        itemSlot = GetComponent<UIItemSlot>();

        itemSlot.onItemChange.AddListener(CheckItem);
    }

    public void CheckItem(Data_Item item)
    {
        if(item == null)
        {
            selectable.interactable = false;
            return;
        }

        selectable.interactable = true;
    }

    public void Interact()
    {
        // Reads itemSlot.item with no null check and depends on CheckItem keeping empty slots
        // non-interactable.
        switch (itemSlot.item.getItem.getCategory)
        {
            case Data_Item.Category.Consumable:
            case Data_Item.Category.Weapon:
            case Data_Item.Category.Armor: UIEquipingHandler.HandleEquiping(itemSlot.item); break;
            default:                        break;
        }
    }
}
