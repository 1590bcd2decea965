/*
 * Menu-creatable head armor whose single flag, on by default, controls the wearer's head effects
 * socket while the item is equipped.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Item/Equipable/Armor/Head")]
public class Data_Item_Equipable_Armor_Head : Data_Item_Equipable_Armor {

    [Space(20)]
    [SerializeField] [Tooltip("If checked, the Head Effects sockaet of the wearer will be disabled when this item is equipped.")]
    bool hideHeadEffects = true;

    #region Getter
    public bool getHideHeadEffects { get { return hideHeadEffects; } }
    #endregion
}
