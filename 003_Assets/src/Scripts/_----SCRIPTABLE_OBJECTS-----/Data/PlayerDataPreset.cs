/*
 * Asset that describes a complete starting state for the player: inventory and equipment,
 * attributes, hunt and talent progress, map markers and revealed groups, and lists of unlocked
 * checkpoints, visited areas and played intros. Every field is private and serialized and is
 * exposed through a read-only getter, and PlayerData.ApplyDataPreset reads these getters. Nested
 * serializable classes group each section, and some of them carry private helpers that clamp
 * values or choose a label and colour according to the entry's state.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using I2.Loc;

[CreateAssetMenu(menuName = "Internal/Player Data Preset")]
public class PlayerDataPreset : ScriptableObject
{

    [Header("-----Inventory-----")]
    [SerializeField] private Inventory inventory;

    [Space(20)]
    [Header("-----Attributes-----")]
    [SerializeField] private int startingMaxBreath = 3;
        
    [SerializeField] private int currentArdor = 20;
    [SerializeField] private int maximumArdor = 20;

    [SerializeField] private Attribute[] attributesList;


    [Space(20)]
    [Header("--------Hunt-------")]
    [SerializeField] private int huntPoints;
    /// <summary>
    /// The header lists the meaning of each Hunt entry's fields.
    /// </summary>
    [Header("Is Finished / Hunt or Rank count / Profile reference.")]
    [SerializeField] private Hunt[] huntData;

    [Space(20)]
    [Header("-------Map-------")]
    [SerializeField] private Map map;


    [Header("-------Misc-------")]
    [SerializeField] private int[] specialIntrosPlayed;
    /// <summary>
    /// TermsPopup lets you pick these strings from I2 Localization terms. They are appended to the
    /// general data's checkpoint and area lists.
    /// </summary>
    [SerializeField][TermsPopup()] private string[] unlockedCheckpoints;
    [SerializeField][TermsPopup()] private string[] visitedAreas;

    public Inventory getInventory { get { return inventory; } }
    public int getStartingMaxBreath { get { return startingMaxBreath; } }
    public int getCurrentArdor { get { return currentArdor; } }
    public int getMaximumArdor { get { return maximumArdor; } }
    public Attribute[] getAttributesList { get { return attributesList; } }
    public int getHuntPoints { get { return huntPoints; } }
    public Hunt[] getHuntData { get { return huntData; } }
    public Map getMap { get { return map; } }
    public int[] getSpecialIntrosPlayed { get { return specialIntrosPlayed; } }
    public string[] getUnlockedCheckpoints { get { return unlockedCheckpoints; } }
    public string[] getVisitedAreas { get { return visitedAreas; } }


    /// <summary>
    /// When isFinished is true, value is a talent rank; otherwise it is a hunt count.
    /// ApplyDataPreset treats a finished entry as having completed all the hunts its talent
    /// requires.
    /// </summary>
    [System.Serializable]
    public class Hunt
    {
        [SerializeField] private Profile_Family profile;
                
        public bool getIsFinished { get { return isFinished; } }
        public int getValue { get { return value; } }
        public Profile_Family getFamilyProfile { get { return profile; } }

        [SerializeField] private bool isFinished = true;
            
        [SerializeField] private int value = 1;

        private Color getTalentColor
        {
            get
            {
                if (isFinished)
                    return new Color(0.75f, 1f, 0.75f);
                else
                    return new Color(1, 1, 0.75f);
            }
        }
        /// <summary>
        /// An entry can only be finished if its family has a linked talent.
        /// </summary>
        private void validateIsFinished() { if (isFinished && profile.linkedTalent == null) { isFinished = false; } }
        private string intLabelText { get { if (isFinished) { return "Rank:"; } return "Count:"; } }
        private bool hasTalent { get { return profile != null && profile.linkedTalent != null; } }
        /// <summary>
        /// Take a finished entry whose talent has 4 ranks: a value of 7 is clamped to 4. Otherwise
        /// the value is clamped to the talent's required hunts, or to 999 when there is no talent,
        /// and isFinished is cleared. For example, with 5 hunts required, 9 becomes 5.
        /// </summary>
        private void validateValue()
        {
            if (isFinished && profile.linkedTalent != null)
                value = Mathf.Clamp(value, 1, profile.linkedTalent.getRanksData.Length);
            else
            {
                value = Mathf.Clamp(value, 0, profile.linkedTalent != null? profile.linkedTalent.getHuntsRequired : 999);
                isFinished = false;
            }
        }
    }

    /// <summary>
    /// Rank to assign to one attribute. The button helpers keep the value between 0 and 99, while
    /// the validator only caps it at 99.
    /// </summary>
    [System.Serializable]
    public class Attribute
    {
        [SerializeField] private Data_Attribute attribute;
        [SerializeField] private int value;

        public Data_Attribute getAttribute { get { return attribute; } } 
        public int getValue { get { return value; } }

        private void Button_Increase() { value = Mathf.Min(value + 1, 99); }
        private void Button_Decrease() { value = Mathf.Max(value - 1, 0); }
        private void NewValueValidator() { if (value > 99) value = 99; }
    }

    /// <summary>
    /// The weapon slots are typed as melee weapons. Each armor slot is typed by body part, although
    /// its getter returns the base armor type that ApplyDataPreset passes on.
    /// </summary>
    [System.Serializable]
    public class Inventory
    {
        [SerializeField] private int currencyAmount;

        [Space(20)]
        [SerializeField] private Data_Item_Equipable_Weapon_Melee mainWeapon;
        [SerializeField] private int mainWeaponUpgradeLevel;
        [SerializeField] private Data_Item_Equipable_Weapon_Melee secondWeapon;
        [SerializeField] private int secondWeaponUpgradeLevel;
        
        [Space]
        [SerializeField] private Data_Item_Equipable_Armor_Chest equippedOnChest;
        [SerializeField] private int chestUpgradeLevel;
        [SerializeField] private Data_Item_Equipable_Armor_Legs equippedOnLegs;
        [SerializeField] private int legsUpgradeLevel;
        [SerializeField] private Data_Item_Equipable_Armor_Hands equippedOnHands;
        [SerializeField] private int handsUpgradeLevel;

        [Space(20)]
        [SerializeField] private Item consumableOne;
        [SerializeField] private Item consumableTwo;
        [SerializeField] private Item consumableThree;
        [SerializeField] private Item consumableFour;

        [Space(20)]
        [SerializeField] private List<Item> itemsInInventory = new List<Item>();

        public int getCurrencyAmount { get { return currencyAmount; } }
        public Data_Item_Equipable_Weapon_Melee getMainWeapon { get { return mainWeapon; } }
        public int getMainWeaponUpgradeLevel { get { return mainWeaponUpgradeLevel; } }

        public Data_Item_Equipable_Weapon_Melee getSecondWeapon { get { return secondWeapon; } }
        public int getSecondWeaponUpgradeLevel { get { return secondWeaponUpgradeLevel; } }
        public Data_Item_Equipable_Armor getEquippedChest { get { return equippedOnChest; } }
        public int getChestUpgradeLevel { get { return chestUpgradeLevel; } }
        public Data_Item_Equipable_Armor getEquippedLegs { get { return equippedOnLegs; } }
        public int getLegsUpgradeLevel { get { return legsUpgradeLevel; } }
        public Data_Item_Equipable_Armor getEquippedHands { get { return equippedOnHands; } }
        public int getHandsUpgradeLevel { get { return handsUpgradeLevel; } }
        public Item getConsumableOne { get { return consumableOne; } }
        public Item getConsumableTwo { get { return consumableTwo; } }
        public Item getConsumableThree { get { return consumableThree; } }
        public Item getConsumableFour { get { return consumableFour; } }
        public List<Item> getItemsInInventory { get { return itemsInInventory; } }

        /// <summary>
        /// Quantity defaults to 1. The upgrade level is applied to the general inventory list but
        /// not to consumable slots.
        /// </summary>
        [System.Serializable]
        public class Item
        {
            [SerializeField] private Data_Item item;
            [SerializeField] private int upgradeLevel;
            [SerializeField] private int quantity = 1;


            public Data_Item getItem { get { return item; } }
            public int getQuantity { get { return quantity; } }
            public int getUpgradeLevel { get { return upgradeLevel; } }
        }
    }
    /// <summary>
    /// Each marker quantity defaults to 2 and is written to the matching custom marker entry. Each
    /// group name is passed to MapHandler.EnableMapReveal.
    /// </summary>
    [System.Serializable]
    public class Map
    {
        [SerializeField] private int customMarker1_Quantity = 2;
        [SerializeField] private int customMarker2_Quantity = 2;
        [SerializeField] private int customMarker3_Quantity = 2;

        [Space]
        [SerializeField] private string[] mapGroupsRevealed;

        public int getcustomMarker1 { get { return customMarker1_Quantity; } }
        public int getcustomMarker2 { get { return customMarker2_Quantity; } }
        public int getcustomMarker3 { get { return customMarker3_Quantity; } }
        public string[] getMapGroupsRevealed { get { return mapGroupsRevealed; } }
    }
}
