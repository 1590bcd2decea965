/*
 * Fills a preview panel for one item and builds the rich-text strings shown in it. SetItem first
 * writes the fields every item shares: icon, name with upgrade suffix, category and descriptions.
 * It then takes one of three branches: weapon, armor that belongs to a set, or any other item.
 * Each branch toggles the weapon and armor carriers so that at most one block stays visible. The
 * static helpers return TextMeshPro strings with color, sprite and size tags, and Clear hides the
 * icon and blanks the texts. The weapon, lantern and armor paths read the
 * GlobalParameters.instance, PlayerData_Inventory.instance, PlayerData_Attributes.instance and
 * talents-handler singletons, so those must exist before the panel is filled.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUI_Menu_ItemPreviewPanel : MonoBehaviour
{
    [SerializeField] private Image itemIcon;
    [SerializeField] private TextMeshProUGUI itemName;
    [SerializeField] private TextMeshProUGUI itemType;
    [SerializeField] private TextMeshProUGUI itemShortDesc;
    [SerializeField] private TextMeshProUGUI itemDesc;
    /// <summary>
    /// Shown for set armor and for non-equipment items, hidden for weapons and for armor without a
    /// set.
    /// </summary>
    [SerializeField] private GameObject itemDescSpacer;
    /// <summary>
    /// Toggled together with itemShortDescCarrier, so the gap disappears along with an empty short
    /// description.
    /// </summary>
    [SerializeField] private GameObject itemShortDescSpacer;
    [SerializeField] private GameObject itemShortDescCarrier;

    [Space]
    [SerializeField] private GameObject weaponDataCarrier;
    [SerializeField] private GameObject weaponDamageCarrier;
    [SerializeField] private GameObject weaponResonanceCarrier;
    [SerializeField] private TextMeshProUGUI weaponText_damage;
    [SerializeField] private TextMeshProUGUI weaponText_resonance;
    [SerializeField] private TextMeshProUGUI weaponText_speed;
    [SerializeField] private TextMeshProUGUI weaponText_scalings;
    /// <summary>
    /// Active only when the previewed weapon reports that its attribute requirements are not met.
    /// </summary>
    [SerializeField] private GameObject dontHaveAttributesHighlight;

    [Space]
    [SerializeField] private GameObject armorDataCarrier;
    /// <summary>
    /// Its height is recomputed in SetItem from the number of set bonuses.
    /// </summary>
    [SerializeField] private RectTransform armorDataCarrierRect;
    [SerializeField] private TextMeshProUGUI armor_attBonusText;
    [SerializeField] private TextMeshProUGUI armorSet_progressText;
    [SerializeField] private Color armorSet_fullColor;
    [SerializeField] private Color armorSet_partialColor;
    /// <summary>
    /// The full and partial graphics are switched as opposite groups, so exactly one group is
    /// visible for a set armor.
    /// </summary>
    [SerializeField] private GameObject[] armorSet_fullGraphics;
    [SerializeField] private GameObject[] armorSet_partialGraphics;
    /// <summary>
    /// The bonus-slot arrays are indexed 0 and 1 by SetItem, so each needs at least two entries.
    /// </summary>
    [SerializeField] private GameObject[] armorSetTrait_bonusCarrier;
    [SerializeField] private Image[] armorSetTrait_familyIcon;
    [SerializeField] private TextMeshProUGUI[] armorSetTrait_bonusText;

    [Space]
    [SerializeField] private GameObject[] armorSetStat_bonusCarrier;
    [SerializeField] private TextMeshProUGUI[] armorSetStat_bonusText;

    [Space]
    [SerializeField, TermsPopup] private string armorSetTraitBonusTerm;




    // Public functions

    public void SetItem(Data_Item item, int upgradeLevel = 0, bool upgradePreview = false)
    {
        // A null item returns before anything is touched, so the panel keeps whatever it showed
        // before.
        if (item == null) return;

        // -> Universal data

        // Icon
        itemIcon.gameObject.SetActive(true);
        // The icon is re-enabled here because Clear deactivates its GameObject.
        itemIcon.sprite = item.getIcon;

        //Name
        if (upgradeLevel > 0)
        {
            // Only the suffix goes through ReverseTextIfNessesary, not the item name; upgradeLevel
            // 3 gives the name followed by " +3".
            itemName.text = item.getItemName + " " + LocalizationManager.ReverseTextIfNessesary("+" + upgradeLevel);
        }
        else itemName.text = item.getItemName;

        // Type
        itemType.text = LocalizationManager.GetTranslation("Item/Categories/" + item.getItemType);

        // -> Item specific data

        // Short desc
        if (item.getItemShortDescription != "" && item.getItemShortDescription != null)
        {
            // The text is written only when a short description exists; when it is empty or null,
            // the old text stays but its carrier is hidden.
            itemShortDescCarrier.SetActive(true);
            itemShortDescSpacer.SetActive(true);
            itemShortDesc.text = item.getItemShortDescription;
        }
        else
        {
            itemShortDescCarrier.SetActive(false);
            itemShortDescSpacer.SetActive(false);
        }

        // Desc
        itemDesc.text = item.getItemDescription;


        // Weapon
        if (item.GetType().IsSubclassOf(typeof(Data_Item_Equipable_Weapon))
            || typeof(Data_Item_Equipable_Weapon).IsAssignableFrom(item.GetType()))
        {
            // Get data
            Data_Item_Equipable_Weapon weapon = (Data_Item_Equipable_Weapon)item;

            // Switch carriers
            weaponDataCarrier.SetActive(true);
            // Hiding the armor block and the description spacer keeps the armor layout from
            // showing under weapon data.
            armorDataCarrier.SetActive(false);
            itemDescSpacer.SetActive(false);


            // Damage / Resonance
            Data_Item_Equipable_Weapon.PowerType powerType = weapon.getPowerType;
            // Only Damage and ResonanceBonus are handled; any other power type leaves both
            // carriers as the previous item set them.
            switch (powerType)
            {
                case Data_Item_Equipable_Weapon.PowerType.Damage:

                    weaponDamageCarrier.SetActive(true);
                    weaponResonanceCarrier.SetActive(false);

                    // The int cast truncates, so a damage of 42.9 is shown as "42".
                    weaponText_damage.text = "" + (int)(CharacterEquipmentHandler.GetWeaponDamage(weapon, upgradeLevel, true));

                    if (upgradePreview)
                    {
                        // In upgrade preview the next level's value is appended in green, for
                        // example "42 (47)".
                        weaponText_damage.text += " <color=green>(" + (int)(CharacterEquipmentHandler.GetWeaponDamage(weapon, upgradeLevel + 1, true)) + ")</color>";
                    }

                    break;

                case Data_Item_Equipable_Weapon.PowerType.ResonanceBonus:

                    weaponResonanceCarrier.SetActive(true);
                    weaponDamageCarrier.SetActive(false);

                    // Resonance weapons use the same GetWeaponDamage call, and the value is read
                    // as a percentage.
                    weaponText_resonance.text = "" + (int)(CharacterEquipmentHandler.GetWeaponDamage(weapon, upgradeLevel, true)) + "%";

                    if (upgradePreview)
                    {
                        weaponText_resonance.text += " <color=green>(" + (int)(CharacterEquipmentHandler.GetWeaponDamage(weapon, upgradeLevel + 1, true)) + "%)</color>";
                    }

                    break;
            }


            // Speed
            weaponText_speed.text = GlobalParameters.instance.getItemParameters.getWeaponSpeedText(weapon.getWeaponSpeed);


            // Scalings
            weaponText_scalings.isRightToLeftText = (LocalizationManager.IsRight2Left && powerType != Data_Item_Equipable_Weapon.PowerType.Damage);
            // The right-to-left flag above is set only for non-Damage weapons while a
            // right-to-left language is active.
            weaponText_scalings.text = GenerateScalingText(weapon, upgradeLevel);


            // [Color check for attribute requirement]
            dontHaveAttributesHighlight.SetActive(!weapon.hasAttributesRequired);
        }

        // Armor with a set
        else if ((item.GetType().IsSubclassOf(typeof(Data_Item_Equipable_Armor))
            || typeof(Data_Item_Equipable_Armor).IsAssignableFrom(item.GetType()))
            && ((Data_Item_Equipable_Armor)item).getArmorSet != null)
        {
            // Get cast data
            Data_Item_Equipable_Armor armor = (Data_Item_Equipable_Armor)item;
            // The set is kept as a reference because equipped pieces are matched against it by
            // identity, not by name.
            Data_ArmorSet armorSet = armor.getArmorSet;

            // Do carriers
            armorDataCarrier.SetActive(true);
            weaponDataCarrier.SetActive(false);

            // After this, the carrier height becomes 30 plus 25 per set bonus; two bonuses give
            // 80.
            itemDescSpacer.SetActive(true);


            // Fix size of carrier
            armorDataCarrierRect.sizeDelta = new Vector2(armorDataCarrierRect.sizeDelta.x, 30 + 25 * armor.getArmorSet.getSetBonuses.Length);


            // Stats bonus
            armor_attBonusText.text = GenerateArmorStatsText(armor);
            


            // Calculate equipped armor set pieces
            int piecesEquipped = 0;

            // Chest
            PlayerData_Inventory.ItemMeta inventoryMeta = PlayerData_Inventory.instance.GetItemMetaFromSlot(PlayerData_Inventory.EquipmentSlot.Chest);
            // Chest, legs and hands are each checked once, so piecesEquipped ranges from 0 to 3.
            // The item in each occupied slot is cast to armor before its set is compared.
            if (inventoryMeta != null && ((Data_Item_Equipable_Armor)inventoryMeta.getItem).getArmorSet == armorSet) piecesEquipped++;

            // Legs
            inventoryMeta = PlayerData_Inventory.instance.GetItemMetaFromSlot(PlayerData_Inventory.EquipmentSlot.Legs);
            if (inventoryMeta != null && ((Data_Item_Equipable_Armor)inventoryMeta.getItem).getArmorSet == armorSet) piecesEquipped++;

            // Hands
            inventoryMeta = PlayerData_Inventory.instance.GetItemMetaFromSlot(PlayerData_Inventory.EquipmentSlot.Hands);
            if (inventoryMeta != null && ((Data_Item_Equipable_Armor)inventoryMeta.getItem).getArmorSet == armorSet) piecesEquipped++;

            // Full set equipped
            bool fullArmorSet = piecesEquipped == 3;



            // Set set progress text
            string setName = armorSet.getSetName;
            // An empty or null display name falls back to the asset name.
            if (setName == null || setName == "")
            {
                // Replace strips every "AS_" occurrence, so an asset named AS_X is shown as X.
                setName = armorSet.name.Replace("AS_", "");
            }
            // With two matching pieces the text reads "2/3 " followed by the set name.
            armorSet_progressText.text = piecesEquipped + "/3 " + setName;



            // Show on/off graphics for set
            armorSet_progressText.color = fullArmorSet ? armorSet_fullColor : armorSet_partialColor;
            // fullArmorSet is true only when all three slots hold pieces of this set.
            foreach (GameObject graph in armorSet_fullGraphics) graph.SetActive(fullArmorSet);
            foreach (GameObject graph in armorSet_partialGraphics) graph.SetActive(!fullArmorSet);


            // Set set bonus data
            for (int i = 0; i < 2; i++)
            {
                // No bonus here
                if (i >= armorSet.getSetBonuses.Length)
                {
                    // Only two bonus slots exist. A set with one bonus hides slot 1, and bonuses
                    // past index 1 are never shown.
                    armorSetTrait_bonusCarrier[i].SetActive(false);
                    armorSetStat_bonusCarrier[i].SetActive(false);
                    continue;
                }

                // It's a trait bonus
                if (armorSet.getSetBonuses[i].getBonusType == Data_ArmorSet.SetBonus.BonusType.TalentModifier)
                {
                    // Do the active objects
                    armorSetTrait_bonusCarrier[i].SetActive(true);
                    // A TalentModifier bonus shows the family icon of the modified talent, plus
                    // text such as the translated family name followed by " +10%".
                    armorSetStat_bonusCarrier[i].SetActive(false);

                    // Do icon
                    armorSetTrait_familyIcon[i].sprite = armorSet.getSetBonuses[i].getModifiedTalent.getUnlockedByFamily.getIcon;
                    // Scale and anchored position come from the talent family, so each family icon
                    // can be framed differently in the same slot.
                    armorSetTrait_familyIcon[i].transform.localScale = Vector3.one * armorSet.getSetBonuses[i].getModifiedTalent.getUnlockedByFamily.getIconScale;
                    armorSetTrait_familyIcon[i].rectTransform.anchoredPosition = armorSet.getSetBonuses[i].getModifiedTalent.getUnlockedByFamily.getIconPosition;

                    // Do text
                    armorSetTrait_bonusText[i].text = LocalizationManager.GetTranslation(armorSet.getSetBonuses[i].getModifiedTalent.getUnlockedByFamily.getNameTerm) + " +"
                        + armorSet.getSetBonuses[i].getTalentModifiedAmount + "%";
                }
                // It's a stat bonus
                else
                {
                    // Do the active objects
                    armorSetTrait_bonusCarrier[i].SetActive(false);
                    armorSetStat_bonusCarrier[i].SetActive(true);
                    // Any bonus type other than TalentModifier is shown as the translation of its
                    // bonusTerm.
                    armorSetStat_bonusText[i].text = LocalizationManager.GetTranslation(armorSet.getSetBonuses[i].bonusTerm);
                }
            }
        }
        else
        {
            // Do carriers
            weaponDataCarrier.SetActive(false);
            // Both carriers are hidden for every item that is neither a weapon nor set armor.
            armorDataCarrier.SetActive(false);

            // This check is still needed because armor without a set also lands in this branch.
            if (item.GetType().IsSubclassOf(typeof(Data_Item_Equipable_Armor))
                || typeof(Data_Item_Equipable_Armor).IsAssignableFrom(item.GetType()))
            {
                // An armor that has no set, this hides a spacer
                itemDescSpacer.SetActive(false);
            }
            else
            {
                // Non-equipment items keep the spacer between the description and the block below
                // it.
                itemDescSpacer.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Resets the panel to empty. The short-description carrier, its spacer and the set bonus slots
    /// keep their last state until the next SetItem.
    /// </summary>
    public void Clear()
    {
        // Icon
        this.itemIcon.gameObject.SetActive(false);

        // Name
        this.itemName.text = "";

        // Desc
        this.itemShortDesc.text = "";
        this.itemDesc.text = "";

        // Type
        this.itemType.text = "";


        // Weapon
        weaponDataCarrier.SetActive(false);
        // The description spacer is hidden here as well, so an empty panel shows no gap.
        itemDescSpacer.SetActive(false);


        // Armor
        armorDataCarrier.SetActive(false);
    }


    // Functions

    public static string GenerateScalingText(Data_Item_Equipable_Weapon weapon, int upgradeLevel)
    {
        // Stays empty for a lantern that matches none of the three known lanterns, and for a
        // weapon with no scalings.
        string final = "";



        // Handle lantern item text

        // Get data
        if (weapon.getWeaponType == GlobalParameters.ItemParameters.WeaponTypeEnum.Lantern)
        {
            // Combustion spark
            if (weapon == GlobalParameters.instance.getItemParameters.getLantern_combustion)
            {
                // Get damage texts
                string _10 = "10 " + LocalizationManager.GetTranslation(GlobalParameters.instance.getTextParameters.getItemPreview_combustionDamageTerm)
                    + " " + LocalizationManager.ReverseTextIfNessesary("" + (int)(Gameplay_Item_Lantern.GetCombustionDamage(10)));
                // Both lines show damage at 10 and 30 stacks. The Russian branch builds its own
                // text without ReverseTextIfNessesary and appends a fixed Russian suffix after
                // each number.
                string _30 = "30 " + LocalizationManager.GetTranslation(GlobalParameters.instance.getTextParameters.getItemPreview_combustionDamageTerm)
                    + " " + LocalizationManager.ReverseTextIfNessesary("" + (int)(Gameplay_Item_Lantern.GetCombustionDamage(30)));

                // Add both segments, fix for russian,
                if (LocalizationManager.CurrentLanguage == "Russian")
                    final = "10 " + LocalizationManager.GetTranslation(GlobalParameters.instance.getTextParameters.getItemPreview_combustionDamageTerm)
                        + " " + (int)(Gameplay_Item_Lantern.GetCombustionDamage(10)) + " ед. урона\n30 "
                        + LocalizationManager.GetTranslation(GlobalParameters.instance.getTextParameters.getItemPreview_combustionDamageTerm)
                        + " " + (int)(Gameplay_Item_Lantern.GetCombustionDamage(30)) + " ед. урона";
                else
                    final = _10 + "\n" + _30;
            }
            // Talent buffer
            else if (weapon == GlobalParameters.instance.getItemParameters.getLantern_talentBuffer)
            {
                // The per-stack bonus is a fraction, so 0.05 is shown as "+5", followed by the
                // translated bonus term.
                final = "+" + (Character_CustomModule_Player_TalentsHandler.instance.getLanternBonusPerStack * 100f)
                    + LocalizationManager.GetTranslation(GlobalParameters.instance.getTextParameters.getItemPreview_talentBufferBonusTerm);
            }
            // Projectile burst
            else if (weapon == GlobalParameters.instance.getItemParameters.getLantern_projectileBurst)
            {
                // The projectile damage is a static value truncated to int and does not depend on
                // upgradeLevel.
                final = LocalizationManager.GetTranslation(GlobalParameters.instance.getTextParameters.getItemPreview_projectileDamageTerm)
                    + " " + LocalizationManager.ReverseTextIfNessesary("" + (int)(Data_AnimationEvent_Special_LanternDeathProjectilesBurst.getProjectileDamage));
            }

            // Is rtl of course
            if (LocalizationManager.IsRight2Left) final = LocalizationManager.FixHebrew(final);
        }
        // Handle weapon items
        else
        {
            // No scalings
            if (weapon.attributeScaling == null || weapon.attributeScaling.Length == 0) return final;

            // putSpacer puts " | " only between shown entries. Entries skipped as NONE add no
            // separator, so two shown scalings give "A | B".
            bool putSpacer = false;

            // We have scalings, run over each of them
            foreach (Data_Item_Equipable_Weapon.AttributeScaling scaling in weapon.attributeScaling)
            {
                // This attribute has no scalings at all, skip
                if (scaling.getScalingFactor == GlobalParameters.ItemParameters.ScalingFactor.NONE) continue;

                // Put the spaces
                if (putSpacer) final += " | ";

                // Put the icon and text
                final += "<color=#" + (scaling.getAttribute.GetCurrentRank >= scaling.getRequirement ? "B0FF6D" : "FFADB0") + ">" + scaling.getRequirement + "</color>"
                    + "<sprite=" + scaling.getAttribute.getSpriteIndex + ">"
                    + "<color=#" + ColorUtility.ToHtmlStringRGB(GlobalParameters.instance.getItemParameters.GetScalingFactorColor(scaling.getScalingFactor)) + ">"
                    + "<b>" + scaling.getScalingFactor + "</b></color>"
                    + "<size=12>(+" + (int)GetBonusDamageFromScaling(scaling.getAttribute, PlayerData_Attributes.instance.GetAttributeRank(scaling.getAttribute), scaling.getScalingFactor, weapon.weaponPower, weapon.getPowerType, upgradeLevel) + ")</size>";

                // Add spaces
                putSpacer = true;
            }
        }



        // Lantern text has already been passed through FixHebrew when the language is
        // right-to-left.
        return final;
    }

    /// <summary>
    /// Multiplies the attribute scaling bonus by (1 + X). For ResonanceBonus weapons, X is the
    /// fixed lanternLanternUpgradeBonus, ignoring upgradeLevel. Otherwise X is getItemUpgradeBonus
    /// times upgradeLevel.
    /// </summary>
    public static float GetBonusDamageFromScaling(Data_Attribute attribute, int attributeRank, GlobalParameters.ItemParameters.ScalingFactor scalingFactor, float weaponPower, Data_Item_Equipable_Weapon.PowerType powerType, int upgradeLevel)
    {
        // Worked example: a scaling bonus of 10, an upgrade bonus of 0.1 and level 2 give 10 × 1.2
        // = 12.
        return CharacterEquipmentHandler.GetAttributeScalingBonus(attribute, attributeRank, scalingFactor, weaponPower) * (1f + (powerType == Data_Item_Equipable_Weapon.PowerType.ResonanceBonus ? GlobalParameters.instance.getItemParameters.lanternLanternUpgradeBonus : GlobalParameters.instance.getItemParameters.getItemUpgradeBonus * upgradeLevel));
    }


    /// <summary>
    /// Returns one entry per set attribute modifier, each scaled by the multiplier of the armor's
    /// slot. Armor without a set, or a set without modifiers, returns an empty string.
    /// </summary>
    public static string GenerateArmorStatsText(Data_Item_Equipable_Armor armor)
    {
        // Null check
        if (armor.getArmorSet == null) return "";


        // Return string
        string final = "";


        // Get multipliers
        float multiplier_chest = GlobalParameters.instance.getItemParameters.getArmorStats_valueMultiplier_chest;
        float multiplier_legs = GlobalParameters.instance.getItemParameters.getArmorStats_valueMultiplier_legs;
        // Any armor that is neither Chest nor Legs uses the hands multiplier.
        float multiplier_hands = GlobalParameters.instance.getItemParameters.getArmorStats_valueMultiplier_hands;



        // No modifiers, return empty string
        if (armor.getArmorSet.getAttributeModifiers == null || armor.getArmorSet.getAttributeModifiers.Keys.Count == 0) return "";


        // Run
        bool putSpacer = false;
        // The sign is written separately from the absolute value, so a value of 5 on a chest with
        // multiplier 1.5 gives "+7.5%". A value of zero gets "-".
        foreach (System.Collections.Generic.KeyValuePair<Data_Attribute, float> modifier in armor.getArmorSet.getAttributeModifiers)
        {
            // Put space
            if (putSpacer) final += " | ";

            // Put string
            final += "<sprite=" + modifier.Key.getSpriteIndex + ">"
                + (modifier.Value > 0 ? "+" : "-")
                + Mathf.Abs(modifier.Value) * (armor is Data_Item_Equipable_Armor_Chest ? multiplier_chest : (armor is Data_Item_Equipable_Armor_Legs ? multiplier_legs : multiplier_hands)) + "%";

            // Do space
            putSpacer = true;
        }



        // Entries are joined in the dictionary's enumeration order.
        return final;
    }
}
