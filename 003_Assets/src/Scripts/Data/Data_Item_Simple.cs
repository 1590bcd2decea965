/*
 * Adds nothing to Data_Item_Stackable; Key, Lore, Reagent and Special items derive from it.
 */
using UnityEngine;

public class Data_Item_Simple : Data_Item_Stackable
{
    
}
