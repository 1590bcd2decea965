/*
 * A reagent asset holding a reference to another item, set in the inspector and read-only to other
 * code.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Item/Simple/Reagent Alluring Ore")]
public class Data_Item_Simple_Reagent_AlluringOre : Data_Item_Simple
{
    [SerializeField]
    private Data_Item itemContained;
    public Data_Item getItemContained { get { return itemContained; } }
}
