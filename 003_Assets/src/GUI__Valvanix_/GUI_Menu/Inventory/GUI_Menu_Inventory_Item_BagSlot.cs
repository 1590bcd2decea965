/*
 * A bag slot variant of the inventory slot. It adds an equipped indicator and a cannot-equip
 * indicator, fades out while the player is busy, and right-click either spends currency or equips
 * the item. Hovering sends the item to the handler as an equipment highlight hint. The slot
 * subscribes to the inventory's equipment-change delegate only while it holds an item, tracked by
 * didRegisterDelegate, and each change reruns UpdateStatus.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GUI_Menu_Inventory_Item_BagSlot : GUI_Menu_Inventory_Item
{
    [SerializeField] private Transform isEquippedIndicator = null;
    [SerializeField] private Transform cantBeEquippedIndicator = null;
    [SerializeField] private CanvasGroup isUsedCanvasGroup = null;
    [SerializeField] private Animator consumableAutoUseEffectAnimator = null;

    private bool didRegisterDelegate;

    private bool isEquipped;
    private bool canEquip;
    private bool lacksRequirements;

    /// <summary>
    /// Used only to choose the shrink scale in UpdateStatus.
    /// </summary>
    private bool canBeEquipped => !isEquipped && canEquip && !GUI_Menu_InventoryHandler.instance.getIsPlayerBusy;

    #region Startup

    protected override void Start()
    {
        base.Start();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        UpdateStatus();
    }

    private void OnDestroy()
    {
        // Unsubscribes on destroy whatever the flag says, so a destroyed slot gets no further
        // equipment changes.
        inventoryData.delegate_equipmentChanged -= OnEquipChange;
    }

    #endregion

    private void OnEquipChange(PlayerData_Inventory.EquipmentSlot slot, PlayerData_Inventory.ItemMeta itemOnSlot)
    {
        // An empty slot has nothing to refresh.
        if (getItemMeta == null) return;

        UpdateStatus();
    }

    private void UpdateStatus()
    {
        lacksRequirements = false;

        //Set equip status
        isEquipped = itemMeta != null? itemMeta.getIsEquipped : false;
        isEquippedIndicator.gameObject.SetActive(isEquipped);
        
        //Determine if can be equipped
        if(itemMeta != null && (itemMeta.getItem.GetType().IsSubclassOf(typeof(Data_Item_Equipable)) || itemMeta.getItem.GetType().IsAssignableFrom(typeof(Data_Item_Equipable))))
        {
            canEquip = ((Data_Item_Equipable)itemMeta.getItem).canBeEquipped;

            lacksRequirements = canEquip;
        }
        else
        {
            canEquip = true;
        }

        cantBeEquippedIndicator.gameObject.SetActive(!canEquip);
        
        selectableComponent.interactable = !GUI_Menu_InventoryHandler.instance.getIsPlayerBusy;
        // While busy the slot fades to 0.1 alpha. For example, an item that is already equipped
        // makes canBeEquipped false and the slot shrinks to 0.87 scale.
        isUsedCanvasGroup.alpha = !GUI_Menu_InventoryHandler.instance.getIsPlayerBusy ? 1 : 0.1f;
        isUsedCanvasGroup.transform.localScale = Vector3.one * (canBeEquipped ? 1 : 0.87f);
    }

    protected override void OnSlotSet()
    {
        base.OnSlotSet();

        UpdateStatus();

        // The flag prevents a second subscription when SetSlot is called again on a filled slot.
        if (!didRegisterDelegate)
        {
            PlayerData_Inventory.instance.delegate_equipmentChanged += OnEquipChange;
            didRegisterDelegate = true;
        }
    }

    protected override void OnSlotClean()
    {
        base.OnSlotClean();

        UpdateStatus();

        if (didRegisterDelegate)
        {
            PlayerData_Inventory.instance.delegate_equipmentChanged -= OnEquipChange;
            didRegisterDelegate = false;
        }
    }

    #region Inputs

    protected override void OnRightClick()
    {
        //Right click = use currency or equip
        if(itemMeta != null && itemMeta.getItem != null && itemMeta.getItem.GetType() == typeof(Data_Item_Currency))
        {
            Data_Item_Currency c = (Data_Item_Currency)itemMeta.getItem;

            // Currency with 0 quantity is not spent, but the Submit animation still plays.
            if(itemMeta.quantity > 0)
            {
                ActivateCurrency(c);
            }

            frameAnimator.Play("Submit", -1, 0);
        }
        else
        {
            // The base call plays the animation and notifies the handler. After equipping, the
            // hover hint is cleared.
            base.OnRightClick();

            EquipItem();

            GUI_Menu_InventoryHandler.instance.SetEquipmentHighlightHint(null);
        }
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);

        GUI_Menu_InventoryHandler.instance.SetEquipmentHighlightHint(itemMeta != null ? itemMeta.getItem : null);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);

        GUI_Menu_InventoryHandler.instance.SetEquipmentHighlightHint(null);
    }

    #endregion

    public void EquipItem()
    {
        // Only an empty slot or an item that can't be equipped stops this; an item already
        // equipped is passed on to EquipItem.
        if (itemMeta == null || !canEquip) return;

        GUI_Menu_InventoryHandler.instance.PlayItemSEP(itemMeta.getItem);

        PlayerData_Inventory.instance.getEquippedItems.EquipItem(itemMeta);

        // Clearing the selection first makes the later reselection through UISelectionUtilities a
        // real change of selection.
        EventSystem.current.SetSelectedGameObject(null);
        UISelectionUtilities.instance.LateSelect(gameObject);
    }

    public void ActivateCurrency(Data_Item_Currency currency)
    {
        // Runs the currency's special event on the player character, removes one charge, and then
        // plays the auto-use effect.
        currency.getSpecialEvent.Execute(Character_CustomModule_PlayerController.playerCharacter);
        PlayerData_Inventory.instance.RemoveStackableharge(currency, 1);

        consumableAutoUseEffectAnimator.Play("Play", -1, 0);
    }
}
