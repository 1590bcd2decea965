/*
 * Menu-creatable chest armor with a flag for hiding the wearer's chest.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Item/Equipable/Armor/Chest")]
public class Data_Item_Equipable_Armor_Chest : Data_Item_Equipable_Armor {

    [Space(20)]
    [SerializeField]
    bool hideChest;

    #region Getters
    public bool getHideChest { get { return hideChest; } }
    #endregion
}
