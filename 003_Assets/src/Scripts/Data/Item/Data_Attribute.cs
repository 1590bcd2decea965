/*
 * Defines one attribute as an asset: ID, localized name and description, icons with a default
 * fallback, and the modifier stat it drives. GetModifierValue turns a rank, the player's current
 * one by default, into a value by summing piecewise rates from modifiersThresholdValues, then
 * multiplies by a weapon resonance factor; for MaxHP_Flat the worn armor sets' percentages join
 * that factor. These reads go through the PlayerData_Attributes, PlayerData_Inventory and
 * GlobalParameters singletons.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Attribute")]
public class Data_Attribute : SerializedScriptableObject
{
    [ReadOnly, SerializeField]
    private string attributeID = "";
    public string getAttributeID { get { return attributeID; } }
    [Space]
    [SerializeField, I2.Loc.TermsPopup()]
    private string attributeNameTerm;
    public string getAttributeName { get { return I2.Loc.LocalizationManager.GetTermTranslation(attributeNameTerm); } }


    [SerializeField, I2.Loc.TermsPopup()]
    private string descriptionTerm;
    public string getDescription { get { return I2.Loc.LocalizationManager.GetTermTranslation(descriptionTerm); } }

    [SerializeField]
    private Sprite icon;
    public Sprite getIcon { get { return icon != null ? icon : GlobalParameters.instance.getItemParameters.getDefaultItemIcon; } }
    [SerializeField]
    private Sprite largeIcon;
    public Sprite getLargeIcon { get { return largeIcon != null ? largeIcon : GlobalParameters.instance.getItemParameters.getDefaultItemIcon; } }
    [SerializeField, Tooltip("The index of the sprite in the Common Text Icons icon atlas.")]
    private int spriteIndex;
    public int getSpriteIndex { get { return spriteIndex; } }
    [Space]
    [SerializeField]
    private CharacterModifierHandler.ModifierStatType modifierType;
    public CharacterModifierHandler.ModifierStatType getModifierType { get { return modifierType; } }

    /// <summary>
    /// Keys are rank thresholds, values per-rank amounts; the summing loop relies on
    /// SortedDictionary keeping keys ascending.
    /// </summary>
    [Space]
    [SerializeField]
    private SortedDictionary<int, float> modifiersThresholdValues = new SortedDictionary<int, float>();
    [SerializeField, Tooltip("If checked, this attribute value returned will be multiplied by (1 + weapon power / 100) if the currently equipped weapon's power type is resonance bonus.")]
    private bool benefitsWeaponResonanceBonus;

    public int getMaximumRank { get { return 99; } }

    public int GetCurrentRank { get { return PlayerData_Attributes.instance.GetAttributeRank(this); } }

    /// <summary>
    /// -1 means not yet read; GetArmorModifierAmount loads all three from GlobalParameters on first
    /// use.
    /// </summary>
    private float armorChestMultiplier = -1;
    private float armorLegsMultiplier = -1;
    private float armorHandsMultiplier = -1;

    /// <summary>
    /// Scratch fields, overwritten on each lookup.
    /// </summary>
    private PlayerData_Inventory.ItemMeta itemMeta;
    private Data_Item_Equipable_Armor armor;

    private float lastReturnedValue;
    private int lastCheckedRank;
    public float GetModifierValue()
    {
        return GetModifierValue(PlayerData_Attributes.instance.GetAttributeRank(this));
    }
    public float GetModifierValue(int attributeRank)
    {
        // Rank 0 gives 0 before the inventory or GlobalParameters is touched; ranks above 99 are
        // clamped below.
        if (attributeRank == 0) return 0;
        if (lastCheckedRank == attributeRank&& !benefitsWeaponResonanceBonus) return lastReturnedValue;
        if (attributeRank > getMaximumRank)
        {
            attributeRank = getMaximumRank;
        }
        lastReturnedValue = 0;
        int lastRank = 0;
        float resonanceBonusMultiplier;
        // Each threshold up to the rank adds its rate times the ranks since the previous
        // threshold. With {10: 2, 20: 1} and rank 15, key 10 adds 10 × 2 = 20 and key 20 adds (15
        // − 10) × 1 = 5, total 25. Ranks above the highest key add nothing, and an empty table
        // gives 0.
        foreach (var thresholdValue in modifiersThresholdValues)
        {
            if (attributeRank > thresholdValue.Key)
            {
                lastReturnedValue += (thresholdValue.Key - lastRank) * thresholdValue.Value;
                lastRank = thresholdValue.Key;
            }
            else
            {
                lastReturnedValue += (attributeRank - lastRank) * thresholdValue.Value;
                break;
            }
        }
        // Stays 1 unless the main weapon's power type is ResonanceBonus; then the player
        // character's current physical attack power of 50 makes it 1.5.
        resonanceBonusMultiplier = 1;
        if (benefitsWeaponResonanceBonus)
        {
            itemMeta = PlayerData_Inventory.instance.GetItemMetaFromSlot(PlayerData_Inventory.EquipmentSlot.MainWeapon);
            if (itemMeta != null && ((Data_Item_Equipable_Weapon)itemMeta.getItem).getPowerType == Data_Item_Equipable_Weapon.PowerType.ResonanceBonus)
            {
                resonanceBonusMultiplier += Character_CustomModule_PlayerController.playerCharacter.getCharacterData.getCurrentPhysicalAttackPower / 100f;
            }
        }
        // Armor percentages add to the multiplier rather than apply on their own: base 25,
        // multiplier 1 and armor 0.2 give 25 × 1.2 = 30.
        if (modifierType == CharacterModifierHandler.ModifierStatType.MaxHP_Flat)
        {
            lastReturnedValue *= resonanceBonusMultiplier + GetArmorModifierAmount();
        }
        else
        {
            lastReturnedValue *= resonanceBonusMultiplier;
        }

        return lastReturnedValue;
    }

    /// <summary>
    /// Each worn piece's set percentage, as a fraction, weighted by its slot multiplier; empty
    /// slots add 0.
    /// </summary>
    public float GetArmorModifierAmount()
    {
        if (armorChestMultiplier == -1)
        {
            armorChestMultiplier = GlobalParameters.instance.getItemParameters.getArmorStats_valueMultiplier_chest;
            armorLegsMultiplier = GlobalParameters.instance.getItemParameters.getArmorStats_valueMultiplier_legs;
            armorHandsMultiplier = GlobalParameters.instance.getItemParameters.getArmorStats_valueMultiplier_hands;
        }
        float returnValue = 0;
        returnValue += GetArmorPieceModifierAmount(PlayerData_Inventory.EquipmentSlot.Chest) * armorChestMultiplier;
        returnValue += GetArmorPieceModifierAmount(PlayerData_Inventory.EquipmentSlot.Legs) * armorLegsMultiplier;
        returnValue += GetArmorPieceModifierAmount(PlayerData_Inventory.EquipmentSlot.Hands) * armorHandsMultiplier;
        return returnValue;
    }


    /// <summary>
    /// 0 for an empty slot, a piece with no set, or a set without this attribute; otherwise the
    /// set's value over 100.
    /// </summary>
    private float GetArmorPieceModifierAmount(PlayerData_Inventory.EquipmentSlot slot)
    {
        itemMeta = PlayerData_Inventory.instance.GetItemMetaFromSlot(slot);
        if (itemMeta != null)
        {
            armor = ((Data_Item_Equipable_Armor)itemMeta.getItem);
            if (armor.getArmorSet != null && armor.getArmorSet.getAttributeModifiers.ContainsKey(this))
            {
                return armor.getArmorSet.getAttributeModifiers[this] / 100f;
            }
        }
        return 0;
    }

}
