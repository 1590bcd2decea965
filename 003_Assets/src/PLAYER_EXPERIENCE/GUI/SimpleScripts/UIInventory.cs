/*
 * Fills the child item slots with the player's inventory, showing either all items or only one
 * category, and updates the header icon and title to match. Setting the category property is the
 * path that filters: it updates the graphics, collects the matching items and hands them to
 * SetItemList, which fills the slots in order and empties the rest.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIInventory : MonoBehaviour
{
    private UIItemSlot[] slots;
    private Data_Item.Category _category;

    [SerializeField] private UIInventoryGraphicHandler graphics;

    public Data_Item.Category category
    {
        set
        {
            _category = value;
            graphics.SetCategory(value);

            var itemsInThis = PlayerData_Inventory.instance.getItemMetas.FindAll(item => item.getItem.getCategory == category); //Get all itens from that cateogry
            SetItemList(itemsInThis);
        }

        get { return _category; }
    }

    void Awake()
    {
        // Collected once, in hierarchy order, and that order decides which slot shows which item.
        slots = GetComponentsInChildren<UIItemSlot>(); //Set all the slots in the children
    }

    public void ShowAllItems()
    {
        SetItemList(PlayerData_Inventory.instance.getItemMetas);

        graphics.ClearCategory();
    }

    public void SetInventoryFilter(int category)
    {
        // -1 means no filter and shows the whole bag with the category header cleared.
        if (category == -1 || category > System.Enum.GetValues(typeof(Data_Item.Category)).Length)
        {
            SetItemList(PlayerData_Inventory.instance.getItemMetas);

            graphics.ClearCategory();

            return;
        }

        // Casts the number to a category and filters again through the property setter.
        SetInventoryFilter((Data_Item.Category)category);
    }

    public void SetInventoryFilter(Data_Item.Category category)
    {
        this.category = category;
    }

    /// <summary>
    /// Items beyond the slot count are not shown. With 5 items and 8 slots, slots 0 to 4 get items
    /// and slots 5 to 7 are set to null, which clears their graphics.
    /// </summary>
    public void SetItemList(List<PlayerData_Inventory.ItemMeta> items)
    {
        for (int i = 0; i < items.Count; i++)
        {
            if (i >= slots.Length)
                break;

            slots[i].item = items[i]; //Give every UIItemSlot a new ItemData
        }

        for (int i = items.Count; i < slots.Length; i++)
        {
            slots[i].item = null; //Clear the last UIItemSlots that doesn't have items
        }
    }

    [System.Serializable]
    private class UIInventoryGraphicHandler
    {
        [SerializeField] private Image categoryIcon;
        [SerializeField] private TextMeshProUGUI title;

        public void SetCategory(Data_Item.Category category)
        {
            categoryIcon.enabled = true;
            categoryIcon.sprite = Data_Item.GetCategorySprite(category);

            // Makes the title plural by adding "s", so Weapon shows as Weapons.
            title.text = category.ToString() + "s";
        }

        public void ClearCategory()
        {
            categoryIcon.enabled = false;

            title.text = "Bag";
        }
    }
}
