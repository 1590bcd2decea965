/*
 * Base for equippable items: adds an optional talent requirement and the canBeEquipped check, and
 * reports the type string Equippable.
 */
using UnityEngine;

public class Data_Item_Equipable : Data_Item {

    [SerializeField][Tooltip("If assigned, the player could not equip this item unless he unlocked the defined talent.")]
    Data_Talent reqiredTalent;

    #region Getters
    public override string getItemType { get { return "Equippable"; } }
    public Data_Talent getReqiredTalent { get { return reqiredTalent; } }

    /// <summary>
    /// Fails when a required talent is set and the player has not yet acquired it. For weapon types
    /// it also fails unless hasAttributesRequired holds, so both conditions must pass.
    /// </summary>
    public bool canBeEquipped {
        get {
            
            if (reqiredTalent != null) {
                if (!PlayerData_Talents.instance.IsTalentAquired(reqiredTalent)) return false;
            }
            if(GetType().IsSubclassOf(typeof(Data_Item_Equipable_Weapon)) || GetType().IsAssignableFrom(typeof(Data_Item_Equipable_Weapon))) {

                if(!((Data_Item_Equipable_Weapon)this).hasAttributesRequired) return false;
            }
            return true;
        }
    }
    #endregion
}
