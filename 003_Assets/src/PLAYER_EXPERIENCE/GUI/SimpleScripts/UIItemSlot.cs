/*
 * Shows one inventory entry as an icon, plus a quantity for consumables, and raises onItemChange
 * with the item's data each time an entry is assigned. Assigning null raises the event with null
 * and either shows the default sprite or hides the icon. UpdateStatus sends the current item to an
 * optional status panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A concrete subclass, so an event that carries a Data_Item can be serialized and wired up in the
/// inspector.
/// </summary>
[System.Serializable]
public class DataItemEvent : UnityEvent<Data_Item>
{

}

public class UIItemSlot : MonoBehaviour
{
    [SerializeField] private Image itemIcon;
    [Tooltip("Used when no item is inside. Disables the icon if this field is empty")]
    [SerializeField] private Sprite defaultSprite;
    [SerializeField] private TextMeshProUGUI ammount;
    [SerializeField] private UIItemStatus itemStatus;

    public DataItemEvent onItemChange;

    private PlayerData_Inventory.ItemMeta _item;
    public PlayerData_Inventory.ItemMeta item
    {
        set
        {
            _item = value;

            if (value != null)
            {
                // The event fires before the graphic refresh, so listeners run while the previous
                // icon is still drawn.
                onItemChange.Invoke(item.getItem);

                UpdateGraphic();
            }
            else
            {
                onItemChange.Invoke(null);
                EmptyGraphic();
            }
        }

        get { return _item; }
    }

    private void EmptyGraphic()
    {
        if(defaultSprite != null)
            itemIcon.sprite = defaultSprite;
        else    
            itemIcon.enabled = false;

        if(ammount != null)
            ammount.enabled = false;
    }

    public void UpdateStatus()
    {
        if (itemStatus != null)
        {
            if (item != null)
            {
                itemStatus.gameObject.SetActive(true);
                itemStatus.SetItem(item.getItem);
            }
            else
                itemStatus.gameObject.SetActive(false);
        }
    }

    private void UpdateGraphic()
    {
        itemIcon.enabled = true;
        itemIcon.sprite = item.getItem.getIcon;

        // The quantity shows only for consumables, and only when an amount text is assigned.
        if (item.getItem.getCategory == Data_Item.Category.Consumable && ammount != null)
        {
            ammount.enabled = true;
            ammount.text = item.quantity.ToString();

        }
        else
        {
            if (ammount != null)
                ammount.enabled = false;
        }
    }
}
