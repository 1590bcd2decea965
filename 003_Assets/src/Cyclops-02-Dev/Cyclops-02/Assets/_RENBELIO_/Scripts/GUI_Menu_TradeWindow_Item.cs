/*
 * Shows one slot of the trade window. SetItem fills it with an item, a price and a stock count,
 * and while the slot is enabled it keeps its price label and icon tint in step with the player's
 * currency and inventory through events. Hover and selection report the item to the trade window's
 * preview. Left-click or submit hands the slot, its offer and its stock to the trade window's
 * purchase flow. A stock of -1 means unlimited, and a slot with no item cannot be selected and
 * ignores clicks and submits.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class GUI_Menu_TradeWindow_Item : MonoBehaviour, IPointerClickHandler, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler, ISubmitHandler
{
    //----------------------------------------------
    
    [SerializeField]    private Image           itemIcon;
    [SerializeField]    private TextMeshProUGUI itemQuantity;
    [SerializeField]    private TextMeshProUGUI itemPrice;
    [SerializeField]    private GameObject      isSelectedGraphic;
    [SerializeField]    private GameObject      cantBeEquippedIndicator;

    //----------------------------------------------

    private Selectable          selectableComponent;
    /// <summary>
    /// Used by the trade window to focus this slot again after its prompt closes.
    /// </summary>
    public Selectable           getSelectableComponent                  { get { return this.selectableComponent; } }

    private Data_Item           item;
    public Data_Item            getItem                                 { get { return this.item; } }

    private int                 frameIndex;
    private int                 currentQuantity;
    /// <summary>
    /// -1 counts as unlimited and any positive count allows a purchase, while 0 blocks it.
    /// </summary>
    bool                        hasQuantity                             { get { return currentQuantity > 0 || currentQuantity == -1; } }

    /// <summary>
    /// Copied from the item in SetItem and meaningful only while item is non-null.
    /// </summary>
    private int                 purchasePrice;

    private Profile_TradeTable.TradeOffer currentTradeOffer;

    //----------------------------------------------

    private void Awake()
    {
        // Cached once, because SetItem toggles its interactability.
        this.selectableComponent = GetComponent<Selectable>();
    }

    private void OnEnable()
    {
        // Refreshes at once, since the balance may have changed while the slot was disabled.
        // OnDisable removes both handlers, one of them from a static event.
        this.OnCurrencyUpdated(PlayerData_Inventory.instance.getCurrencyAmount);
        PlayerData_Inventory.instance.delegate_currencyChanged      += OnCurrencyUpdated;
        PlayerData_Inventory.delegate_itemStatusChanged             += OnItemStatusChanged;
    }

    private void OnDisable()
    {
        PlayerData_Inventory.instance.delegate_currencyChanged      -= OnCurrencyUpdated;
        PlayerData_Inventory.delegate_itemStatusChanged             -= OnItemStatusChanged;
    }

    //----------------------------------------------

    public void SetItem(Data_Item item, int frameIndex, int quantity, Profile_TradeTable.TradeOffer tradeOffer)
    {
        this.item                   = item;
        // A slot with no item cannot be selected or navigated to.
        this.selectableComponent.interactable
                                    = item != null;

        if (item != null)
        {
            this.purchasePrice                  = item.getPriceValue;

            this.itemIcon.gameObject.SetActive(true);
            this.itemIcon.sprite                = item.getIcon;

            // The price label shows only when the exchange list exists and is empty. Items with
            // exchange costs show their full cost in the window's preview.
            if (item.getExchangeItems != null && item.getExchangeItems.Count == 0)
            {
                this.itemPrice.gameObject.SetActive(true);
                this.itemPrice.text             = purchasePrice + "";
                // Dim red when the price is higher than the balance, grey otherwise.
                // OnCurrencyUpdated repeats this when the balance changes.
                this.itemPrice.color            = purchasePrice > PlayerData_Inventory.instance.getCurrencyAmount
                                                    ? new Color(0.55f, 0.10f, 0.10f, 0.65f)
                                                    : new Color(0.65f, 0.65f, 0.65f, 0.65f);
            }
            else
            {
                this.itemPrice.gameObject.SetActive(false);
            }

            // Both checks match Data_Item_Equipable or any type derived from it. The indicator
            // then shows when the item cannot be equipped.
            if (item.GetType().IsSubclassOf(typeof(Data_Item_Equipable)) == true
               || typeof(Data_Item_Equipable).IsAssignableFrom(item.GetType()) == true)
            {
                this.cantBeEquippedIndicator.SetActive(((Data_Item_Equipable)item).canBeEquipped == false);
            }
            else
            {
                this.cantBeEquippedIndicator.SetActive(false);
            }

            this.currentQuantity                = quantity;
            this.UpdateQuantityText();
            this.UpdateIconColor();
        }
        else
        {
            this.itemIcon.gameObject.SetActive(false);
            this.itemPrice.gameObject.SetActive(false);
            this.itemQuantity.gameObject.SetActive(false);

            this.cantBeEquippedIndicator.SetActive(false);
        }

        // Stored for empty slots too, so a slot never keeps an earlier item's offer or index.
        this.currentTradeOffer              = tradeOffer;
        this.frameIndex                     = frameIndex;
    }

    public void ReduceQuantityCount()
    {
        // Unlimited stock never decreases. Limited stock can reach 0, which turns the count red
        // and blocks StartPurchasing.
        if (this.currentQuantity == -1)
        {
            return;
        }

        this.currentQuantity--;

        this.UpdateQuantityText();
        this.UpdateIconColor();
    }

    //----------------------------------------------

    private void UpdateQuantityText()
    {
        // Unlimited stock hides the count entirely.
        if (this.currentQuantity == -1)
        {
            this.itemQuantity.gameObject.SetActive(false);
            return;
        }

        this.itemQuantity.gameObject.SetActive(true);
        this.itemQuantity.text = currentQuantity + "";
        this.itemQuantity.color = this.hasQuantity
                                    ? new Color(0.65f, 0.65f, 0.65f, 0.65f)
                                    : new Color(0.55f, 0.10f, 0.10f, 0.65f);
    }

    /// <summary>
    /// Reads item directly, so it is reached only with an item set: from SetItem's filled branch,
    /// from ReduceQuantityCount, and from handlers that return early on null.
    /// </summary>
    private void UpdateIconColor()
    {
        // The icon stays bright only when stock remains, the balance covers the price and every
        // exchange item is held in the required amount. For example, a price of 10 with 8 currency
        // dims it.
        bool itemIsAvailable = this.hasQuantity == true && PlayerData_Inventory.instance.getCurrencyAmount >= this.purchasePrice;
        if (item.getExchangeItems != null && item.getExchangeItems.Count > 0)
        {
            foreach (KeyValuePair<Data_Item, int> exchangeItem in item.getExchangeItems)
            {
                if (PlayerData_Inventory.instance.HasItem(exchangeItem.Key) == false
                        || PlayerData_Inventory.instance.GetItemMeta(exchangeItem.Key).quantity < exchangeItem.Value)
                {
                    itemIsAvailable = false;
                    break;
                }
            }
        }

        this.itemIcon.color = itemIsAvailable == true
                                ? Color.white
                                : new Color(0.30f, 0.25f, 0.25f, 1.00f);
    }

    //----------------------------------------------

    private void StartPurchasing()
    {
        // Out-of-stock slots do nothing. Whether the player can pay is checked by the trade
        // window.
        if (this.hasQuantity == false)
        {
            return;
        }

        GUI_Menu_TradeWindow.instance.StartPurchasingItem(this, this.item, this.frameIndex, this.currentTradeOffer, this.currentQuantity);
    }

    private void OnCurrencyUpdated(int newAmount)
    {
        if (this.item == null)
        {
            return;
        }

        this.itemPrice.text = purchasePrice + "";
        this.itemPrice.color = purchasePrice > newAmount
                                ? new Color(0.55f, 0.10f, 0.10f, 0.65f)
                                : new Color(0.65f, 0.65f, 0.65f, 0.65f);

        this.UpdateIconColor();
    }

    /// <summary>
    /// Any inventory change can affect exchange-item availability, so every change re-tints the
    /// icon, whichever item changed.
    /// </summary>
    private void OnItemStatusChanged(Data_Item itemChanged, int newAmount, int deltaAmount)
    {
        if (this.item == null)
        {
            return;
        }

        this.UpdateIconColor();
    }

    //----------------------------------------------

    public void OnPointerClick(PointerEventData eventData)
    {
        if (this.item == null)
        {
            return;
        }

        // Only the left mouse button starts a purchase.
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            this.StartPurchasing();
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        this.isSelectedGraphic.SetActive(true);
        GUI_Menu_TradeWindow.instance.UpdateItemPreview(this.item);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        this.isSelectedGraphic.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        this.isSelectedGraphic.SetActive(true);
        GUI_Menu_TradeWindow.instance.UpdateItemPreview(this.item);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        this.isSelectedGraphic.SetActive(false);
        // Moving the pointer away clears the preview, while losing selection only hides the
        // highlight.
        GUI_Menu_TradeWindow.instance.UpdateItemPreview(null);
    }

    public void OnSubmit(BaseEventData eventData)
    {
        if (this.item == null)
        {
            return;
        }

        this.StartPurchasing();
    }
}
