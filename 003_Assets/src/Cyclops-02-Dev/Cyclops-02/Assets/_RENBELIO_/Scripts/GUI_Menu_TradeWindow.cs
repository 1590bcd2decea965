/*
 * Runs a shop window. StartTrading builds the list of offers from a trade table, fills the fixed
 * item frames and opens the window. Frames call back into UpdateItemPreview on hover or selection,
 * and into StartPurchasingItem on click or submit. StartPurchasingItem checks that the player can
 * pay, remembers the frame, offer and quantity, and opens a confirmation prompt while the main
 * window stops taking input. ConfirmPurchase or CancelPurchase then closes the prompt. Purchases
 * of limited offers are counted in global flags keyed by the table's name term and offer ID, and
 * StartTrading uses those counts to work out the remaining stock.
 */
using I2.Loc;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUI_Menu_TradeWindow : MonoBehaviour
{
    //----------------------------------------------

    public static GUI_Menu_TradeWindow instance;

    //----------------------------------------------

    [Header("Trade Window")]
    [SerializeField]    private TextMeshProUGUI                 vendorNameText;
    [SerializeField]    private TextMeshProUGUI                 currencyAmountText;
    /// <summary>
    /// A fixed pool filled by index in StartTrading. Offers past its length are not shown, and
    /// StartTrading reads frame 0, so at least one frame must be assigned.
    /// </summary>
    [SerializeField]    private GUI_Menu_TradeWindow_Item[]     itemFrames;

    [Space]
    [Header("Item Preview")]
    [SerializeField]    private GUI_Menu_ItemPreviewPanel       itemPreviewPanel;

    [Space]
    [Header("Confirmation Prompt")]
    [SerializeField]    private GameObject                      confirmationPromptCarrier;
    [SerializeField]    private TextMeshProUGUI                 confirmationPrompt_text;
    [SerializeField]    private TextMeshProUGUI                 confirmationPrompt_agreeButtonText;
    /// <summary>
    /// I2 localization term keys, translated each time the prompt opens.
    /// </summary>
    [TermsPopup]
    [SerializeField]    private string                          confirmationPrompt_termPurchase;
    [TermsPopup]
    [SerializeField]    private string                          confirmationPrompt_termAgree;
    [SerializeField]    private Image                           confirmationPrompt_icon;
    [SerializeField]    private Button                          confirmationPrompt_confirmButton;

    [Space(20)]
    [SerializeField]    private CanvasGroup                     tradeWindowCanvasGroup;
    [SerializeField]    private GameObject                      graphicCarrier;

    [Space]
    [SerializeField]    private RectTransform                   exchangeCarrier;
    /// <summary>
    /// Slots for the preview's cost line. When the item has a price, slot 0 shows currency and the
    /// exchange items follow, so the array needs one more slot than the largest exchange list.
    /// </summary>
    [SerializeField]    private GUI_Menu_TradeWindow_Exchange_Item[]
        exchangeItems;
    
    //----------------------------------------------

    private Profile_TradeTable              tradeTable;

    /// <summary>
    /// Set by StartPurchasingItem and read by ConfirmPurchase and CloseConfirmationPrompt, so those
    /// can only run after a purchase has started.
    /// </summary>
    private GUI_Menu_TradeWindow_Item        currentlyProcessedItemFrame;
    private Profile_TradeTable.TradeOffer   currentTradeOffer;
    /// <summary>
    /// The frame's stock when the purchase started. A value of -1 means unlimited, and only
    /// positive values make ConfirmPurchase count the purchase in a global flag.
    /// </summary>
    private int                             currentTradeOfferQuantity;

    /// <summary>
    /// Gates Update, so Cancel is handled only while the window is open.
    /// </summary>
    private bool                            isTrading;

    /// <summary>
    /// Cached so UpdateItemPreview can skip rebuilding when the same item is hovered or selected
    /// again.
    /// </summary>
    private Data_Item                       currentlyPreviewedItem;

    /// <summary>
    /// A one-shot callback passed to StartTrading. EndTrading invokes it and then clears it.
    /// </summary>
    private System.Action                   onTradeEndCallback;

    //----------------------------------------------

    private void Start()
    {
        instance = this;

        // If the scene starts with the window visible, it is closed through EndTrading, so the
        // listener, callback and trading flag start out reset.
        if (this.graphicCarrier.gameObject.activeSelf == true)
        {
            this.EndTrading();
        }
    }

    private void Update()
    {
        if (this.isTrading == false)
        {
            return;
        }

        // Cancel backs out one level: with the prompt open it closes only the prompt, otherwise it
        // closes the whole window.
        if (RewiredInputAdapter.GetButtonDown("Cancel"))
        {
            if (this.confirmationPromptCarrier.activeSelf == true)
            {
                this.CancelPurchase(); 
            }
            else
            {
                this.EndTrading();
            }
        }
    }

    //----------------------------------------------

    private void OnCurrencyUpdated(int newAmount)
    {
        this.currencyAmountText.text = newAmount + "";
    }

    //----------------------------------------------

    public void StartTrading(Profile_TradeTable tradeTable, Syncer tradingSyncer, System.Action onTradeOverCallback = null)
    {
        // Shows the balance at once and then follows its changes. EndTrading removes this handler.
        this.OnCurrencyUpdated(PlayerData_Inventory.instance.getCurrencyAmount);
        PlayerData_Inventory.instance.delegate_currencyChanged += OnCurrencyUpdated;

        this.graphicCarrier.gameObject.SetActive(true);

        // Clears the preview and the cached item left from an earlier session.
        this.UpdateItemPreview(null);

        //--------------------------------

        this.tradeTable = tradeTable;

        // Parallel lists: tradeOffers[i] and quantities[i] describe the same entry, and i is also
        // the frame index that entry gets.
        List<Profile_TradeTable.TradeOffer> tradeOffers = new List<Profile_TradeTable.TradeOffer>();
        List<int>                           quantities  = new List<int>();

        // When the table can crack alluring ores and the player holds any, a generated ore offer
        // goes first, with the player's ore count as its quantity.
        if (tradeTable.getCanCrackAlluringOres == true)
        {
            int playerAlluringOreCount = PlayerData_Inventory.instance.GetAlluringOresCount();
            if (playerAlluringOreCount > 0)
            {
                tradeOffers.Add(new Profile_TradeTable.TradeOffer(playerAlluringOreCount));
                quantities.Add(playerAlluringOreCount);
            }
        }

        tradeOffers.AddRange(tradeTable.getTradeOffers);
        // Starts at quantities.Count, which skips the ore entry that already has its quantity, so
        // each table offer gets its configured quantity.
        for (int i = quantities.Count; i < tradeOffers.Count; i++)
        {
            quantities.Add(tradeOffers[i].getQuantity);
        }

        if (tradeTable.getConditionedTradeOffer.Length > 0)
        {
            foreach (Profile_TradeTable.ConditionedTradeOffer conditionedOffer in tradeTable.getConditionedTradeOffer)
            {
                // && binds tighter than ||, so each check type pairs only with its own comparison.
                // For example, HigherThan with a flag of 3 and a value of 2 passes, while EqualsTo
                // with the same numbers fails.
                if (conditionedOffer.getFlagCheckType == Profile_TradeTable.ConditionedTradeOffer.CheckType.EqualsTo
                        && SyncHandler.GetGlobalFlagValue(conditionedOffer.getFlag) == conditionedOffer.getFlagValue
                   || conditionedOffer.getFlagCheckType == Profile_TradeTable.ConditionedTradeOffer.CheckType.HigherThan
                        && SyncHandler.GetGlobalFlagValue(conditionedOffer.getFlag) > conditionedOffer.getFlagValue
                   || conditionedOffer.getFlagCheckType == Profile_TradeTable.ConditionedTradeOffer.CheckType.LesserThan
                        && SyncHandler.GetGlobalFlagValue(conditionedOffer.getFlag) < conditionedOffer.getFlagValue)
                {
                    foreach (Profile_TradeTable.TradeOffer conditionedOfferItem in conditionedOffer.getTradeOffers)
                    {
                        // A conditioned item that matches an existing entry's item adds to that
                        // entry's quantity instead of taking a new frame. For example, a base
                        // offer of 3 and a matching conditioned offer of 2 give 5. Items with no
                        // match are appended.
                        bool addedQuantityToExistingOffer = false;
                        for (int i = 0; i < tradeOffers.Count; i++)
                        {
                            if (tradeOffers[i].getItem == conditionedOfferItem.getItem)
                            {
                                quantities[i] += conditionedOfferItem.getQuantity;
                                addedQuantityToExistingOffer = true;
                                break;
                            }
                        }
                        
                        if (addedQuantityToExistingOffer == false)
                        {
                            tradeOffers.Add(conditionedOfferItem);
                            quantities.Add(conditionedOfferItem.getQuantity);
                        }
                    }
                }
            }
        }

        for (int i = 0; i < this.itemFrames.Length; i++)
        {
            // Frames past the end of the list, and non-ore offers with no item, are cleared. The
            // index is unchanged, so such an offer leaves an empty frame in its place.
            if (tradeOffers.Count <= i || (tradeOffers[i].getIsAlluringOre == false && tradeOffers[i].getItem == null))
            {
                this.itemFrames[i].SetItem(null, 0, 0, null);
            }
            else
            {
                // -1 marks unlimited stock for the frame and stays so for offers flagged infinite.
                int quantityAvailable = -1;

                if (tradeOffers[i].getIsAlluringOre == true)
                {
                    // The ore offer shows the shared reference ore with the player's ore count and
                    // is not tracked by a purchase flag.
                    this.itemFrames[i].SetItem(GlobalParameters.instance.getItemParameters.getReferenceAlluringOre, i, quantities[i], tradeOffers[i]);
                }
                else
                {
                    if (tradeOffers[i].getInfiniteQuantity == false)
                    {
                        // Remaining stock is the merged quantity minus the purchases recorded for
                        // this offer ID, floored at 0. For example, 5 offered and 2 bought shows
                        // 3, and 7 bought shows 0.
                        quantityAvailable = Mathf.Max(quantities[i] - SyncHandler.GetGlobalFlagValue(tradeTable.getNameTerm + ": Purchased: " + tradeOffers[i].getOfferID), 0);
                    }

                    this.itemFrames[i].SetItem(tradeOffers[i].getItem, i, quantityAvailable, tradeOffers[i]);
                }
            }
        }

        Character_CustomModule_PlayerController.instance.hardBlockInput = true;

        // With a controller, frame 0 is previewed and, unless the input is the keyboard, also
        // focused. Without one, the cursor is shown and nothing is previewed until the pointer
        // hovers a frame.
        if (RewiredInputAdapter.isControllerConnected == true)
        {
            if (RewiredInputAdapter.getCurrentInputType != RewiredInputAdapter.InputType.Keyboard)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(this.itemFrames[0].gameObject);
            }

            this.UpdateItemPreview(this.itemFrames[0].getItem);
        }
        else
        {
            RewiredInputAdapter.SetCursorVisiblity(true);
            this.UpdateItemPreview(null);
        }

        // Set last, so Update handles Cancel only once the window is fully set up.
        this.onTradeEndCallback = onTradeOverCallback;
        this.isTrading = true;
    }

    public void EndTrading()
    {
        // The window is hidden before the callback runs, and the callback is cleared so a second
        // EndTrading does not fire it again.
        PlayerData_Inventory.instance.delegate_currencyChanged -= OnCurrencyUpdated;

        this.graphicCarrier.gameObject.SetActive(false);

        if (this.onTradeEndCallback != null)
        {
            this.onTradeEndCallback();
            this.onTradeEndCallback = null;
        }

        this.isTrading = false;
    }

    //----------------------------------------------

    public void UpdateItemPreview(Data_Item targetItem)
    {
        // A repeated hover or selection of the same item returns early. Null always passes
        // through, so clearing is never skipped.
        if (targetItem != null && this.currentlyPreviewedItem == targetItem)
        {
            return;
        }

        this.currentlyPreviewedItem = targetItem;
        if (targetItem != null)
        {
            this.itemPreviewPanel.SetItem(targetItem);

            if (targetItem.getExchangeItems != null && targetItem.getExchangeItems.Count > 0)
            {
                this.exchangeCarrier.gameObject.SetActive(true);

                // Counts the visible slots, including one for currency when the item has a price.
                int requiredExchangesAmount = targetItem.getExchangeItems.Count;
                if (targetItem.getPriceValue > 0)
                {
                    requiredExchangesAmount++;
                }

                // The carrier's height steps with the slot count: 1–2 slots give 85, 3–4 give 120,
                // 5–6 give 153 and 7 or more give 185. For example, 3 exchange items plus a price
                // make 4 slots and give 120.
                if (requiredExchangesAmount > 6)
                {
                    this.exchangeCarrier.sizeDelta = new Vector2(this.exchangeCarrier.sizeDelta.x, 148f * 1.25f);
                }
                else if (requiredExchangesAmount > 4)
                {
                    this.exchangeCarrier.sizeDelta = new Vector2(this.exchangeCarrier.sizeDelta.x, 122.4f * 1.25f);
                }
                else if (requiredExchangesAmount > 2)
                {
                    this.exchangeCarrier.sizeDelta = new Vector2(this.exchangeCarrier.sizeDelta.x, 120f);
                }
                else
                {
                    this.exchangeCarrier.sizeDelta = new Vector2(this.exchangeCarrier.sizeDelta.x, 85f);
                }

                // One slot per exchange item is shown. With a price, the slot at index Count is
                // also turned on below, so currency fills slot 0 and the items shift up by one.
                for (int i = 0; i < this.exchangeItems.Length; i++)
                {
                    this.exchangeItems[i].gameObject.SetActive(i < targetItem.getExchangeItems.Count);
                }

                int currentItemIndex = 0;

                if (targetItem.getPriceValue > 0)
                {
                    this.exchangeItems[currentItemIndex].SetCurrency(targetItem.getPriceValue);
                    currentItemIndex++;
                    this.exchangeItems[targetItem.getExchangeItems.Count].gameObject.SetActive(true);
                }

                foreach (KeyValuePair<Data_Item, int> exchangeItem in targetItem.getExchangeItems)
                {
                    this.exchangeItems[currentItemIndex].SetItem(exchangeItem.Key, exchangeItem.Value);
                    currentItemIndex++;
                }
            }
            else
            {
                this.exchangeCarrier.gameObject.SetActive(false);
            }
        }
        else
        {
            this.itemPreviewPanel.Clear();

            this.exchangeCarrier.gameObject.SetActive(false);
        }
    }

    //----------------------------------------------

    public void StartPurchasingItem(GUI_Menu_TradeWindow_Item itemFrame, Data_Item item, int frameIndex, Profile_TradeTable.TradeOffer tradeOffer, int quantity)
    {
        // Returns without opening the prompt when the player lacks the currency or holds too few
        // of any exchange item.
        if (PlayerData_Inventory.instance.getCurrencyAmount < itemFrame.getItem.getPriceValue)
        {
            return;
        }


        if (item.getExchangeItems != null && item.getExchangeItems.Count > 0)
        {
            foreach (KeyValuePair<Data_Item, int> exchangeItem in item.getExchangeItems)
            {
                if (PlayerData_Inventory.instance.HasItem(exchangeItem.Key) == false
                        || PlayerData_Inventory.instance.GetItemMeta(exchangeItem.Key).quantity < exchangeItem.Value)
                {
                    return;
                }
            }
        }

        // Kept for ConfirmPurchase, which acts on them once the player agrees.
        this.currentlyProcessedItemFrame    = itemFrame;
        this.currentTradeOffer              = tradeOffer;
        this.currentTradeOfferQuantity      = quantity;

        this.confirmationPromptCarrier.SetActive(true);

        this.confirmationPrompt_icon.sprite = itemFrame.getItem.getIcon;
        this.confirmationPrompt_text.text   = LocalizationManager.GetTermTranslation(this.confirmationPrompt_termPurchase)
                                                + " <color=orange>" + itemFrame.getItem.getItemName + "<color=white>?";

        // The price goes on the agree button only for purchases paid purely in currency. The
        // number passes through ReverseTextIfNessesary and sits between the localized brackets,
        // followed by an inline sprite tag.
        if (itemFrame.getItem.getPriceValue > 0 && itemFrame.getItem.getExchangeItems.Count == 0)
        {
            this.confirmationPrompt_agreeButtonText.text    = LocalizationManager.GetTermTranslation(this.confirmationPrompt_termAgree)
                                                                + " " + LocalizationManager.getBracket_open + LocalizationManager.ReverseTextIfNessesary(itemFrame.getItem.getPriceValue + "")
                                                                + "<sprite=1>" + LocalizationManager.getBracket_close;
        }
        else
        {
            this.confirmationPrompt_agreeButtonText.text    = LocalizationManager.GetTermTranslation(this.confirmationPrompt_termAgree);
        }

        if (RewiredInputAdapter.getCurrentInputType != RewiredInputAdapter.InputType.Keyboard)
        {
            this.confirmationPrompt_confirmButton.Select();
        }
            
        // Only the prompt takes input while it is open. CloseConfirmationPrompt turns interaction
        // back on.
        this.tradeWindowCanvasGroup.interactable            = false;
    }

    public void ConfirmPurchase()
    {
        // The frame's shown stock drops first. Unlimited frames ignore this call.
        this.currentlyProcessedItemFrame.ReduceQuantityCount();

        Data_Item itemToBuy = this.currentlyProcessedItemFrame.getItem;
        // For the ore offer the frame holds only the reference ore, so the player's next ore is
        // used instead. Its contained item is given and one ore is removed.
        if (typeof(Data_Item_Simple_Reagent_AlluringOre).IsAssignableFrom(itemToBuy.GetType()))
        {
            Data_Item_Simple_Reagent_AlluringOre reagent = (Data_Item_Simple_Reagent_AlluringOre)PlayerData_Inventory.instance.GetNextAlluringOreMeta().getItem;
            PlayerData_Inventory.instance.GiveItem(reagent.getItemContained, 1);
            PlayerData_Inventory.instance.RemoveItem(reagent, 1);
        }
        else
        {
            // Only limited offers are counted. Unlimited frames carry -1.
            if (this.currentTradeOfferQuantity > 0)
            {
                string purchasedFlag = this.tradeTable.getNameTerm + ": Purchased: " + this.currentTradeOffer.getOfferID;
                SyncHandler.SetGlobalFlagValue(purchasedFlag, SyncHandler.GetGlobalFlagValue(purchasedFlag) + 1);
            }

            PlayerData_Inventory.instance.GiveItem(itemToBuy, 1);

            if (itemToBuy.getExchangeItems != null && itemToBuy.getExchangeItems.Count > 0)
            {
                foreach (KeyValuePair<Data_Item, int> exchangeItem in itemToBuy.getExchangeItems)
                {
                    PlayerData_Inventory.instance.RemoveItem(exchangeItem.Key, exchangeItem.Value);
                }
            }
        }

        // Currency is deducted on both paths, so a price of 0 leaves the balance unchanged.
        PlayerData_Inventory.instance.ModifyCurrency(-itemToBuy.getPriceValue);

        this.CloseConfirmationPrompt();
        this.UpdateItemPreview(itemToBuy);
    }

    public void CancelPurchase()
    {
        this.CloseConfirmationPrompt();
    }

    private void CloseConfirmationPrompt()
    {
        this.confirmationPromptCarrier.SetActive(false);
        this.tradeWindowCanvasGroup.interactable = true;
        // Focus goes back to the frame that started the purchase, so controller navigation resumes
        // there.
        this.currentlyProcessedItemFrame.getSelectableComponent.Select();
    }
}
