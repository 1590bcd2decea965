/*
 * Simple item asset with its category fixed as Category.Special.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Item/Simple/Special")]
public class Data_Item_Simple_Special : Data_Item_Simple
{
    public override Data_Item.Category getCategory { get { return Category.Special; } }
}
