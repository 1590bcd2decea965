/*
 * Consumable item asset: adds charge-use flags, a flag that bars use during some game events, and
 * the character action it runs. It reports the Consumable category and type string.
 */
using I2.Loc;
using Sirenix.OdinInspector;
using UnityEngine;

public class Data_Item_Consumable : Data_Item_Stackable {

    [SerializeField][Tooltip("If checked, this item will lose a charge uppon useage. Uncheck this for items to have endless charges.")]
    bool consumedOnUse = true;
    [SerializeField][Tooltip("If checked and ConsumedOnUse is checked, this consumable will lose a charge as soon and the action is executed. " +
        "Otherwise, the consumable will lose a charge on the first animation event fired.")]
    bool removesAChargeInstantly;
    [SerializeField]
    [Tooltip("If this is check then this consumable wont be useable on certain events throught the game (like epilogue).")]
    bool mobilityConsumable;

    [Space]
    [SerializeField]
    Data_Character_Action action;

    #region Getters
    public override Data_Item.Category getCategory { get { return Data_Item.Category.Consumable; } }
    public override string getItemType { get { return "Consumable"; } }
    public bool getConsumedOnUse { get { return consumedOnUse; } }
    public bool getRemovesAChargeInstantly { get { return removesAChargeInstantly; } }
    public bool getMobilityConsumable { get { return mobilityConsumable; } }

    public Data_Character_Action getAction { get { return action; } }
    #endregion
}
