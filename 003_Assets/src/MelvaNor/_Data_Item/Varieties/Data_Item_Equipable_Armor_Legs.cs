/*
 * Menu-creatable leg armor with independent flags for hiding the left and right legs.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Item/Equipable/Armor/Legs")]
public class Data_Item_Equipable_Armor_Legs : Data_Item_Equipable_Armor {

    [Space(20)]
    [SerializeField]
    bool hideLegLeft;
    [SerializeField]
    bool hideLegRight;

    #region Getters
    public bool getHideLegLeft { get { return hideLegLeft; } }
    public bool getHideLegRight { get { return hideLegRight; } }
    #endregion
}
