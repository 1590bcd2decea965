/*
 * Groups a chest, legs and hands piece into a named armor set with per-attribute percentage
 * modifiers and full-set bonuses. RegisterNewArmor fills the slot matching a piece's type, and
 * UpdateArmorReferences points held pieces back at this set. Data_Attribute reads
 * attributeModifiers for worn pieces, while AffectsTalent and GetTalentModifyAmount scan the
 * bonuses.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

[CreateAssetMenu(menuName = "Data/Item/Armor Set")]
public class Data_ArmorSet : SerializedScriptableObject
{
    [SerializeField]
    private string setName;
    [SerializeField, TermsPopup()]
    private string armorSetTerm;
    [Space]
    public Data_Item_Equipable_Armor_Chest armor_chest;
    public Data_Item_Equipable_Armor_Legs armor_legs;
    public Data_Item_Equipable_Armor_Hands armor_hands;

    /// <summary>
    /// Shows the localized armorSetTerm unless that term is empty or "-", then falls back to
    /// setName.
    /// </summary>
    public string getSetName
    {
        get
        {
            if (armorSetTerm!=""&&armorSetTerm!="-")
            {
                return LocalizationManager.GetTranslation(armorSetTerm);
            }
            return setName;
        }
    }

    /// <summary>
    /// Only pieces that are assigned and linked to another set get SetNewArmorSet, so pieces
    /// already linked here are left alone.
    /// </summary>
    private void UpdateArmorReferences()
    {
        if (armor_chest != null&&armor_chest.getArmorSet!=this)
        {
            armor_chest.SetNewArmorSet(this);
        }
        if (armor_legs != null && armor_legs.getArmorSet != this)
        {
            armor_legs.SetNewArmorSet(this);
        }
        if (armor_hands != null && armor_hands.getArmorSet != this)
        {
            armor_hands.SetNewArmorSet(this);
        }
    }
    /// <summary>
    /// A value of 20 means +20%: Data_Attribute divides it to 0.2 for each worn piece of this set,
    /// then weights it by that slot's multiplier.
    /// </summary>
    [SerializeField, Header("Percentage modifier to Attribute values.")]
    private Dictionary<Data_Attribute, float> attributeModifiers = new Dictionary<Data_Attribute, float>();
    public Dictionary<Data_Attribute, float> getAttributeModifiers { get { return attributeModifiers; } }

    [OdinSerialize, Space, Header("Full Set Bonuses")]
    private SetBonus[] setBonuses = new SetBonus[0];
    public SetBonus[] getSetBonuses { get { return setBonuses; } }
    /// <summary>
    /// Only TalentModifier bonuses are read in this class, through modifiedTalent and
    /// talentModifiedAmount; the other fields are exposed for other code.
    /// </summary>
    [System.Serializable]
    public class SetBonus
    {
        [SerializeField]
        private BonusType bonusType;
        [SerializeField]
        private Data_Talent modifiedTalent;
        [SerializeField]
        private float talentModifiedAmount;
        public string bonusText;
        [SerializeField, TermsPopup()]
        public string bonusTerm;

        [SerializeField]
        private List<Profile_ModifierEffect> affectedModifierEffects = new List<Profile_ModifierEffect>();

        [SerializeField]
        private Dictionary<CharacterModifierHandler.ModifierStatType, float> modifiedStats = new Dictionary<CharacterModifierHandler.ModifierStatType, float>();


        public enum BonusType { TalentModifier, StatsModifier}

        public BonusType getBonusType { get { return bonusType; } }
        public Data_Talent getModifiedTalent { get { return modifiedTalent; } }
        public List<Profile_ModifierEffect> getAffectedModifierEffects { get { return affectedModifierEffects; } }
        public float getTalentModifiedAmount { get { return talentModifiedAmount; } }

        public Dictionary<CharacterModifierHandler.ModifierStatType, float> getModifiedStats { get { return modifiedStats; } }
    }

    /// <summary>
    /// Sets the slot matching the piece's runtime type, replacing any earlier piece; other armor
    /// subtypes are ignored and the piece's own set link is not changed.
    /// </summary>
    public void RegisterNewArmor(Data_Item_Equipable_Armor armor)
    {
        if (armor is Data_Item_Equipable_Armor_Chest)
        {
            armor_chest = (Data_Item_Equipable_Armor_Chest)armor;
        }else if (armor is Data_Item_Equipable_Armor_Legs)
        {
            armor_legs = (Data_Item_Equipable_Armor_Legs)armor;
        }else if (armor is Data_Item_Equipable_Armor_Hands)
        {
            armor_hands = (Data_Item_Equipable_Armor_Hands)armor;
        }
    }

    /// <summary>
    /// True when any TalentModifier bonus names this talent.
    /// </summary>
    public bool AffectsTalent(Data_Talent talent)
    {
        foreach (var bonus in setBonuses)
        {
            if (bonus.getBonusType == SetBonus.BonusType.TalentModifier)
            {
                if (bonus.getModifiedTalent == talent)
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// First matching TalentModifier amount, or 0 when none matches, which looks the same as a zero
    /// bonus; AffectsTalent tells the two apart.
    /// </summary>
    public float GetTalentModifyAmount(Data_Talent talent)
    {
        foreach (var bonus in setBonuses)
        {
            if (bonus.getBonusType == SetBonus.BonusType.TalentModifier)
            {
                if (bonus.getModifiedTalent == talent)
                {
                    return bonus.getTalentModifiedAmount;
                }
            }
        }
        return 0f;
    }
}
