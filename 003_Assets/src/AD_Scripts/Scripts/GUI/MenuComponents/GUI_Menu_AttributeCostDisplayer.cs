using TMPro;
using UnityEngine;

//  Project    :   Archaic Demon
//  Class      :   GUI_Menu_AttributeCostDisplayer
//  Purpose    :   Linked to a prefab that displays the current amount of soul points the player has, and the cost of training.
public class GUI_Menu_AttributeCostDisplayer : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI textCurrentCurrencyAmount = null;
    [SerializeField] private TextMeshProUGUI textTrainCurrencyCost     = null;

    //  Initialize
    private void OnEnable()
    {
        PlayerData_Attributes.instance.delegate_onLevelChange += OnLevelChange;
        OnLevelChange(0);
    }


    //  Clean up
    private void OnDisable()
    {
        PlayerData_Attributes.instance.delegate_onLevelChange -= OnLevelChange;
    }


    //  On level change, refresh the info
    private void OnLevelChange(int newExpAmount)
    {
        textCurrentCurrencyAmount.text = "" + PlayerData_Inventory.instance.getCurrencyAmount;
        textTrainCurrencyCost.text     = "/ " + PlayerData_Attributes.instance.getTrainCurrencyCost;
    }

}
