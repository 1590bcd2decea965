/*
 * Fills a detail panel with an item's name, description, category icon and icon. It passes the
 * item on to the UIItemAttributes found among its children for the stat values. A null item blanks
 * every field and hides the attributes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIItemStatus : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI itemNameText;
    [SerializeField] private TextMeshProUGUI itemDescriptionText;
    [SerializeField] private Image categoryIcon;
    [SerializeField] private Image itemIcon;

    private UIItemAttributes attributesManager;

    private void Awake()
    {
        // Takes the first UIItemAttributes on this object or its children; both detail paths use
        // it.
        attributesManager = gameObject.GetComponentInChildren<UIItemAttributes>();
    }

    public void SetItem(UIItemSlot slot)
    {
        SetItem(slot.item.getItem);
    }

    public void SetItem(Data_Item item)
    {
        if (item != null)
            SetItemDetails(item);
        else
            EmptyDetails();
    }

    private void EmptyDetails()
    {
        itemIcon.enabled = false;
        attributesManager.HideAttributes();

        itemDescriptionText.text = "";
        categoryIcon.enabled = false;
        itemNameText.text = "";
    }

    private void SetItemDetails(Data_Item item)
    {
        itemNameText.text = item.getItemName;
        itemDescriptionText.text = item.getItemDescription;

        categoryIcon.sprite = Data_Item.GetCategorySprite(item.getCategory);
        categoryIcon.enabled = true;

        itemIcon.sprite = item.getIcon;
        itemIcon.enabled = true;

        attributesManager.SetItem(item);
    }
}
