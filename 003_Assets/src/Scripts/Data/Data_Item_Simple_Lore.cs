/*
 * Simple item asset that always reports Category.Lore, whatever its data.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Item/Simple/Lore")]
public class Data_Item_Simple_Lore : Data_Item_Simple
{
    public override Data_Item.Category getCategory { get { return Category.Lore; } }
}
