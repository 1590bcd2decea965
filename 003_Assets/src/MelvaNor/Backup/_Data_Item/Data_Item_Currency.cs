/*
 * Stackable currency item that holds a special animation event. It reports the same Consumable
 * category and type string as consumables, so grouping by either value places it with them.
 */
using I2.Loc;
using Sirenix.OdinInspector;
using UnityEngine;

public class Data_Item_Currency : Data_Item_Stackable
{

    [SerializeField]
    Data_AnimationEvent_Special defaultSpecialEvent;


    public override Category getCategory { get { return Category.Consumable; } }
    public override string getItemType { get { return "Consumable"; } }
    public Data_AnimationEvent_Special getSpecialEvent { get { return defaultSpecialEvent; } }
}
