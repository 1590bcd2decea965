/*
 * Menu-creatable hand armor with separate flags for hiding the left and right hands, read through
 * matching getters.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Item/Equipable/Armor/Hands")]
public class Data_Item_Equipable_Armor_Hands : Data_Item_Equipable_Armor {
    [Space(20)]
    [SerializeField]
    bool hideHandLeft;
    [SerializeField]
    bool hideHandRight;

    #region Getters
    public bool getHideHandLeft { get { return hideHandLeft; } }
    public bool getHideHandRight { get { return hideHandRight; } }
    #endregion
}
