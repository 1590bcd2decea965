/*
 * Menu-creatable equippable accessory; it adds nothing and keeps the inherited Accessory category.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Item/Equipable/Accessory")]
public class Data_Item_Equipable_Accessory : Data_Item_Equipable {
}
