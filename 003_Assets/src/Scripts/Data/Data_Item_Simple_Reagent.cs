/*
 * Simple item asset reporting Category.Reagent, made from the Data/Item/Simple/Reagent menu.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Item/Simple/Reagent")]
public class Data_Item_Simple_Reagent : Data_Item_Simple
{
    public override Data_Item.Category getCategory { get { return Category.Reagent; } }
}
