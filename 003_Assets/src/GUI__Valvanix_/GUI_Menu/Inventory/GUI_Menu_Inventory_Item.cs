/*
 * A UI inventory slot that shows one item's icon, stack count and status frames, and passes
 * pointer, selection and submit events on to the inventory handler singleton. SetSlot fills the
 * visuals from an item meta, and CleanSlot shows the empty state. Each of them ends by calling a
 * virtual hook (OnSlotSet or OnSlotClean) that subclasses override to add their own state. Awake
 * caches the inventory singleton and the required Selectable, and later calls rely on both. While
 * the handler is in selector mode, clicks and submits skip their normal handling and hand this
 * slot to FinishSelectorMode as the chosen target.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Selectable))]
public class GUI_Menu_Inventory_Item : MonoBehaviour, IPointerClickHandler, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler, ISubmitHandler
{
    /// <summary>
    /// When true, selecting or hovering this slot leaves the handler's item preview alone, both
    /// when the slot gains focus and when it loses it.
    /// </summary>
    [SerializeField] private bool isSelectorSlot = false;

    [SerializeField] protected Image itemIcon = null;
    [SerializeField] protected TextMeshProUGUI quantityText = null;
    [SerializeField] protected Animator frameAnimator = null;

    //STATUS
    [Space, SerializeField] protected Transform statusTransform_used = null;
    [SerializeField] protected Transform statusTransform_empty = null;
    [SerializeField] protected Transform isHighlightedTransform = null;
    [SerializeField] protected Transform isSelectedTransform = null;

    //CHARGE
    [Space, SerializeField] private Color noChargesTextColor;
    [SerializeField] private Color noChargesIconColor;

    protected bool isHighlighted = false;
    /// <summary>
    /// A null value marks the slot as empty. SetSlot assigns it and CleanSlot clears it, and
    /// subclasses check it before they act on an item.
    /// </summary>
    protected PlayerData_Inventory.ItemMeta itemMeta = null;
    protected PlayerData_Inventory inventoryData;
    protected Selectable selectableComponent;

    public bool getIsSelectorSlot => isSelectorSlot;
    public PlayerData_Inventory.ItemMeta getItemMeta => itemMeta;

    protected virtual void Awake()
    {
        inventoryData = PlayerData_Inventory.instance;
        selectableComponent = GetComponent<Selectable>();
    }

    protected virtual void Start()
    {

    }

    protected virtual void OnEnable()
    {
        // Makes the selected frame match whether this object is the EventSystem's current
        // selection at the moment it becomes active.
        ToggleSelectedTransform(EventSystem.current.currentSelectedGameObject == gameObject);
    }

    /// <summary>
    /// Sets the slot using a full meta represetantation of an item from the inventory.
    /// </summary>
    public void SetSlot(PlayerData_Inventory.ItemMeta itemMeta)
    {
        // A null meta clears the slot, so callers can pass a lookup result straight in without
        // checking it first.
        if (itemMeta == null)
        {
            CleanSlot();
            return;
        }
        
        statusTransform_empty.gameObject.SetActive(false);
        statusTransform_used.gameObject.SetActive(true);

        this.itemMeta = itemMeta;

        itemIcon.sprite = itemMeta.getItem.getIcon;

        // IsSubclassOf excludes Data_Item_Stackable itself, so only types derived from it show a
        // count.
        if(itemMeta.getItem.GetType().IsSubclassOf(typeof(Data_Item_Stackable)))
        {
            quantityText.gameObject.SetActive(true);
            quantityText.text = itemMeta.quantity + "";
            // A quantity of 0 or less still shows the number but tints both the text and the icon
            // with the no-charges colours. For example, quantity 0 shows "0" in
            // noChargesTextColor.
            quantityText.color = itemMeta.quantity > 0 ? Color.white : noChargesTextColor;
            itemIcon.color = itemMeta.quantity > 0 ? Color.white : noChargesIconColor;
        }
        else
        {
            quantityText.gameObject.SetActive(false);
            itemIcon.color = Color.white;
        }

        // The slot stays non-interactable while the player is busy, and OnPointerClick checks this
        // before doing anything else.
        selectableComponent.interactable = !GUI_Menu_InventoryHandler.instance.getIsPlayerBusy;

        OnSlotSet();
    }

    public void CleanSlot()
    {
        statusTransform_empty.gameObject.SetActive(true);
        statusTransform_used.gameObject.SetActive(false);
        itemMeta = null;
        OnSlotClean();
    }

    /// <summary>
    /// Use this function to mark a slot as highlighted, a hint for the player.
    /// </summary>
    public void ToggleHighlight(bool value)
    {
        // The flag is only stored for subclasses; here the indicator object is the only visible
        // effect.
        isHighlighted = value;
        isHighlightedTransform.gameObject.SetActive(value);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A non-interactable slot also ignores clicks made in selector mode.
        if (!selectableComponent.IsInteractable()) return;


        // In selector mode any mouse button completes the selection with this slot, before the
        // left/right dispatch runs.
        if (GUI_Menu_InventoryHandler.instance.isInSelectorMode)
        {
            GUI_Menu_InventoryHandler.instance.FinishSelectorMode(this);
            return;
        }

        // Buttons other than left and right do nothing.
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnLeftClick();
        }else if(eventData.button == PointerEventData.InputButton.Right)
        {
            OnRightClick();
        }
    }

    private void ToggleSelectedTransform(bool isEnabled)
    {
        isSelectedTransform.gameObject.SetActive(isEnabled);
    }

    protected virtual void OnLeftClick()
    {
        GUI_Menu_InventoryHandler.instance.OnLeftClick(this);
    }

    protected virtual void OnRightClick()
    {
        // Restarts the "Submit" state from normalized time 0, so repeated clicks replay the
        // animation.
        frameAnimator.Play("Submit", -1, 0);
        GUI_Menu_InventoryHandler.instance.OnRightClick(this);
    }

    protected virtual void OnSlotSet() { }

    protected virtual void OnSlotClean() { }

    #region EventSystemHandlers

    /// <summary>
    /// Controller or keyboard focus and pointer hover share the same frame and preview behaviour,
    /// so both look like selection.
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
        ToggleSelectedTransform(true);

        //Update the preview/info box/whatever other functionality the inventory slot needs to communicate with its parent
        if (!isSelectorSlot)
        {
            // itemMeta may be null here, in which case an empty slot sends null to the preview.
            GUI_Menu_InventoryHandler.instance.SetItemPreview(itemMeta);
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        ToggleSelectedTransform(false);
        
        if (!isSelectorSlot)
        {
            GUI_Menu_InventoryHandler.instance.HideItemPreview();
        }
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        ToggleSelectedTransform(true);

        //Update the preview/info box/whatever other functionality the inventory slot needs to communicate with its parent
        if (!isSelectorSlot)
        {
            GUI_Menu_InventoryHandler.instance.SetItemPreview(itemMeta);
        }
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        ToggleSelectedTransform(false);

        if (!isSelectorSlot)
        {
            GUI_Menu_InventoryHandler.instance.HideItemPreview();
        }
    }

    public void OnSubmit(BaseEventData eventData)
    {
        // Selector mode takes priority over the controller check, so a submit finishes the
        // selection even without a controller.
        if (GUI_Menu_InventoryHandler.instance.isInSelectorMode)
        {
            GUI_Menu_InventoryHandler.instance.FinishSelectorMode(this);
            return;
        }

        //Only react to the Submit button if it's a controller, since that's how the player will interact with it
        if(RewiredInputAdapter.isControllerConnected)
        {
            if(itemMeta != null)
            {
                // Consumable subclasses open the consumable selector. A weapon opens the weapon
                // selector only while the secondary weapon slot holds an item. Armor matches its
                // exact type. Anything else falls through to OnRightClick.
                if (itemMeta.getItem.GetType().IsSubclassOf(typeof(Data_Item_Consumable)))
                {
                    GUI_Menu_InventoryHandler.instance.OpenSelectorMode(this, GUI_Menu_InventoryHandler.SelectorType.Consumables);
                }
                else if (itemMeta.getItem.GetType().IsSubclassOf(typeof(Data_Item_Equipable_Weapon)) && PlayerData_Inventory.instance.getEquippedItems.getSecondaryWeapon.getItemMeta != null)
                {
                    GUI_Menu_InventoryHandler.instance.OpenSelectorMode(this, GUI_Menu_InventoryHandler.SelectorType.Weapons);
                }
                else if (itemMeta.getItem.GetType() == typeof(Data_Item_Equipable_Armor_Chest))
                {
                    GUI_Menu_InventoryHandler.instance.OpenSelectorMode(this, GUI_Menu_InventoryHandler.SelectorType.Chest);
                }
                else if (itemMeta.getItem.GetType() == typeof(Data_Item_Equipable_Armor_Legs))
                {
                    GUI_Menu_InventoryHandler.instance.OpenSelectorMode(this, GUI_Menu_InventoryHandler.SelectorType.Legs);
                }
                else if (itemMeta.getItem.GetType() == typeof(Data_Item_Equipable_Armor_Hands))
                {
                    GUI_Menu_InventoryHandler.instance.OpenSelectorMode(this, GUI_Menu_InventoryHandler.SelectorType.Hands);
                }
                else
                {
                    OnRightClick();
                }
            }
        }
    }

    #endregion
}
