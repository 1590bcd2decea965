/*
 * Simple item asset whose category is fixed to Category.Key.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Item/Simple/Key")]
public class Data_Item_Simple_Key : Data_Item_Simple
{
    public override Data_Item.Category getCategory { get { return Category.Key; } }
}
