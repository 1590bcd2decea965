/*
 * Fills one row of a trade window's exchange list with either an item cost or a currency cost,
 * next to how much of it the player holds. SetItem and SetCurrency both read from the
 * PlayerData_Inventory singleton, write the icon, held count and required text, then toggle the
 * have and don't-have carriers and the currency darken overlay. Whichever of the two runs last
 * decides what the row shows.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUI_Menu_TradeWindow_Exchange_Item : MonoBehaviour
{
    //----------------------------------------------

    [SerializeField]    private Image               itemIcon;
    [SerializeField]    private TextMeshProUGUI     itemQuantity;
    [SerializeField]    private TextMeshProUGUI     requiredText;
    [SerializeField]    private GameObject          haveRequirementCarrier;
    [SerializeField]    private GameObject          dontHaveRequirementCarrier;
    [SerializeField]    private GameObject          currencyDarken;

    [Space]
    [SerializeField]    private Sprite              massIcon;
    [SerializeField]    [TermsPopup] private string massTerm;

    //----------------------------------------------

    public void SetItem(Data_Item item, int requiredAmount)
    {
        // A null item returns before anything is written, so the row keeps whatever an earlier
        // call displayed.
        if (item == null)
        {
            return;
        }

        // An item missing from the inventory counts as zero held, and its meta is never looked up.
        int itemQuantity = 0;
        if (PlayerData_Inventory.instance.HasItem(item) == true)
        {
            itemQuantity = PlayerData_Inventory.instance.GetItemMeta(item).quantity;
        }

        this.itemIcon.sprite    = item.getIcon;
        this.itemQuantity.text  = itemQuantity + "";

        this.requiredText.text  = LocalizationManager.ReverseTextIfNessesary("x" + requiredAmount) + " " + item.getItemName;

        // Equal counts as enough: holding 5 of a required 5 shows the have carrier, while holding
        // 3 shows the don't-have carrier.
        if (itemQuantity >= requiredAmount)
        {
            this.haveRequirementCarrier.SetActive(true);
            this.dontHaveRequirementCarrier.SetActive(false);
        }
        else
        {
            this.haveRequirementCarrier.SetActive(false);
            this.dontHaveRequirementCarrier.SetActive(true);
        }

        // The darken overlay is off for item rows and is turned on only by SetCurrency.
        this.currencyDarken.SetActive(false);
    }

    public void SetCurrency(int price)
    {
        this.itemIcon.sprite    = this.massIcon;
        this.requiredText.text  = LocalizationManager.ReverseTextIfNessesary(price + "") + " " + LocalizationManager.GetTranslation(this.massTerm);
        this.itemQuantity.text  = PlayerData_Inventory.instance.getCurrencyAmount + "";

        // The same rule holds as for items: a price of 100 against exactly 100 currency shows the
        // have carrier.
        if (price <= PlayerData_Inventory.instance.getCurrencyAmount)
        {
            this.haveRequirementCarrier.SetActive(true);
            this.dontHaveRequirementCarrier.SetActive(false);
        }
        else
        {
            this.haveRequirementCarrier.SetActive(false);
            this.dontHaveRequirementCarrier.SetActive(true);
        } 

        this.currencyDarken.SetActive(true);
    }

    //----------------------------------------------
}
