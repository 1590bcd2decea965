using UnityEngine;
using UnityEngine.UI;
using TMPro;

//  Project    :   Archaic Demon
//  Class      :   GUI_Menu_AttributesHandler
//  Purpose    :   Handles states between the player's stats vs. the ranks they're currently into, and provides options for upgrading more.
public class GUI_Menu_AttributesHandler : MonoBehaviour
{
    public static GUI_Menu_AttributesHandler instance;

    [SerializeField] private TextMeshProUGUI textLevel                         = null;
    [SerializeField] private TextMeshProUGUI textCurrentCurrencyAmount         = null;
    [SerializeField] private TextMeshProUGUI textTrainCurrencyCost             = null;


    //  Handle updates
    private void Update()
    {
        HandleInput();
    }

    //  Listen to data updates
    private void OnEnable()
    {
        PlayerData_Attributes.instance.delegate_onLevelChange += OnLevelChange;

        Refresh();
    }

    private void OnDisable()
    {
        PlayerData_Attributes.instance.delegate_onLevelChange -= OnLevelChange;
    }


    //  Handles input
    void HandleInput()
    {
        if (RewiredInputAdapter.GetButtonDown("Cancel"))
        {
            GUI_ControlPanel.instance.CloseMenu();
        }
    }


    //  Updates the major UI aspects here
    public void Refresh()
    {
        int playerAttributeLevel = PlayerData_Attributes.instance.getLevel;

        textLevel.text                 = "" + playerAttributeLevel;
        textCurrentCurrencyAmount.text = "" + PlayerData_Inventory.instance.getCurrencyAmount;
        textTrainCurrencyCost.text     = "/ " + PlayerData_Attributes.instance.getTrainCurrencyCost;
    }

    //  Refresh on updates
    private void OnLevelChange(int newExpAmount)
    {
        Refresh();
    }
}
