/*
 * Adds no members to Data_Item; Data_Item_Simple builds on it.
 */
using UnityEngine;

public class Data_Item_Stackable : Data_Item
{
    
}
