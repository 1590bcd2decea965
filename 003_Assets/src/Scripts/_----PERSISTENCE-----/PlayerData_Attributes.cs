/*
 * Keeps the player's attribute ranks, level, attribute point counts and maximum breath in one
 * lazily created shared instance that is saved through Unity serialization. Each AttributeMeta
 * stores a rank plus an attribute ID, and its rank setter does all the bookkeeping: it shifts the
 * level by the rank difference, swaps the old rank's stat modifier for the new one, updates the
 * point counts and fires the delegates. The outer methods only find or create metas and assign
 * ranks. After a load, PostLoadInit must run so that modifiers are reapplied without counting the
 * level twice.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PlayerData_Attributes
{
    static PlayerData_Attributes _instance;
    /// <summary>
    /// Created on first access, so the rank setter's uses of instance always find an object.
    /// </summary>
    public static PlayerData_Attributes instance { get { if (_instance != null) { return _instance; } _instance = new PlayerData_Attributes(); return _instance; } }
    /// <summary>
    /// Fetched lazily from the player character. While no player controller exists, modifier
    /// changes are skipped but level and point counts still change.
    /// </summary>
    private static CharacterModifierHandler playerModifierHandler;

    [System.Serializable]
    public class AttributeMeta
    {
        /// <summary>
        /// Not serialized. It is restored from attributeID by getAttribute, and the rank setter
        /// reads this field directly.
        /// </summary>
        Data_Attribute attribute;

        [SerializeField] private int _rank;

        [SerializeField, HideInInspector, Tooltip("This will be used to find a reference to the attributes's scriptable object when loading a game.")]
        private string attributeID = "";

        bool blockNextModifierDeduction;

        /// <summary>
        /// attributeID is set before rank because assigning rank runs the full setter. For example,
        /// new rank 1 from 0 adds one level and one current attribute and applies the modifier.
        /// </summary>
        public AttributeMeta(Data_Attribute attribute, int rank) { 
            this.attribute = attribute; 
            attributeID = attribute.getAttributeID; 
            this.rank = rank; 
        }

        public Data_Attribute getAttribute
        {
            get {
                if (attribute != null) return attribute;
                attribute = Hashtable_Attributes.getHashtable.GetAttributeByID(attributeID);
                return attribute;
            }
        }
        public int rank
        {
            get { return _rank; }
            set
            {
                // An unchanged rank is ignored unless a block is pending, so PostLoadInit can
                // reapply a loaded rank equal to the stored one.
                if (_rank == value && !blockNextModifierDeduction)
                    return;

                // Remove old stats that the previous attribute level gave to the player
                if (!blockNextModifierDeduction)
                {
                    // For example, going from rank 2 to 5 raises the level by 3, and going from 5
                    // to 0 lowers it by 5.
                    int levelDifference = value - _rank;

                    // Level
                    instance.level += levelDifference;

                    if (instance.delegate_onLevelChange != null)
                        instance.delegate_onLevelChange(instance.level);

                    // Modifier
                    if (_rank != 0)
                    {
                        if (playerModifierHandler == null && Character_CustomModule_PlayerController.instance != null)
                            playerModifierHandler = Character_CustomModule_PlayerController.playerCharacter.getModifierHandler;

                        // rank still returns the old value here, so this removes the old rank's
                        // modifier before the new one is added.
                        if (playerModifierHandler != null && attribute.getModifierType != CharacterModifierHandler.ModifierStatType.None)
                            playerModifierHandler.ChangeModifierStat(attribute.getModifierType, -attribute.GetModifierValue(rank));

                        // Currently Used Attributes
                        instance.currentAttributes -= _rank;
                    }
                }
                // The block covers a single assignment only.
                if (blockNextModifierDeduction)
                    blockNextModifierDeduction = false;

                // Set the attribute level.
                _rank = value;

                // Apply the modifier given by the attribute's Level
                if (_rank != 0)
                {
                    if (playerModifierHandler == null && Character_CustomModule_PlayerController.instance != null)
                        playerModifierHandler = Character_CustomModule_PlayerController.playerCharacter.getModifierHandler;

                    if (playerModifierHandler != null && attribute.getModifierType != CharacterModifierHandler.ModifierStatType.None)
                        playerModifierHandler.ChangeModifierStat(attribute.getModifierType, attribute.GetModifierValue(rank));

                    // Currently Used Attributes
                    instance.currentAttributes += rank;
                    // totalAttributes is copied from currentAttributes only when the new rank is
                    // non-zero.
                    instance.totalAttributes = instance.currentAttributes;
                }

                // Inform Delegate
                if (instance.delegate_onAttributeRankChange != null)
                    instance.delegate_onAttributeRankChange(attribute, value);
            }
        }

        public void BlockNextModifierDeduction() { blockNextModifierDeduction = true; }
    }
    [SerializeField] private List<AttributeMeta> attributeMetas = new List<AttributeMeta>();
    /// <summary>
    /// These three counters lack SerializeField, so they are not saved. PostLoadInit rebuilds
    /// currentAttributes and reads the level from the sync data.
    /// </summary>
    int level;
    int currentAttributes;
    int totalAttributes;
    [SerializeField] float maximumBreath;

    public delegate void Delegate_OnAttributeRankChange(Data_Attribute attribute, int newRank);
    public Delegate_Int delegate_onLevelChange;
    public Delegate_Float delegate_onMaxBreathChange;
    public Delegate_OnAttributeRankChange delegate_onAttributeRankChange;

    public int getLevel { get { return level; } }
    public int getCurrentAttributes { get { return currentAttributes; } }
    public int getTotalAttributes { get { return totalAttributes; } }

    public float getMaximumBreath { get { return maximumBreath; } }

    /// <summary>
    /// Training is priced by the step above the current level and a refund by the step the level is
    /// at. At level 0 this gives a cost of 142 and a refund of 93.
    /// </summary>
    public int getTrainCurrencyCost { get { return GetTrainCostOfLevel(level + 1); } }
    public int getRefundCurrencyAmount { get { return GetTrainCostOfLevel(level); } }

    /// <summary>
    /// Returns f(level+1) − f(level) for the cubic f, so initialCost cancels out. For level 0:
    /// 129.48 − 36.44 = 93.04, rounded to 93. For level 1: 271.07 − 129.48 = 141.58, rounded to
    /// 142.
    /// </summary>
    public int GetTrainCostOfLevel(int level) // Uses a cubic polynomial
    {
        float aValue = 0.1183f;
        float bValue = 23.9176f;
        float cValue = 69.003f;
        float initialCost = 36.44387f;

        float value1 = level;
        float value2 = (level + 1);

        float result1 = (aValue * Mathf.Pow(value1, 3)) + (bValue * Mathf.Pow(value1, 2)) + (cValue * value1) + initialCost;
        float result2 = (aValue * Mathf.Pow(value2, 3)) + (bValue * Mathf.Pow(value2, 2)) + (cValue * value2) + initialCost;

        float cValue2 = 1f;

        return Mathf.RoundToInt((result2 - result1) * cValue2);
    }
    public void SetAttributeRank(Data_Attribute attribute, int newRank)
    {
        AttributeMeta attributeMeta = GetAttributeMeta(attribute);

        // Add new meta for this attribute
        if (attributeMeta == null)
        {
            attributeMeta = new AttributeMeta(attribute, newRank);
            attributeMetas.Add(attributeMeta);
            return;
        }
        attributeMeta.rank = newRank;
    }
    public void IncreaseAttributeRank(Data_Attribute attribute)
    {
        AttributeMeta attributeMeta = GetAttributeMeta(attribute);

        // Add new meta for this attribute
        if (attributeMeta == null)
        {
            attributeMetas.Add(new AttributeMeta(attribute, 1));
            return;
        }
        attributeMeta.rank++;
    }
    public void DecreaseAttributeRank(Data_Attribute attribute)
    {
        AttributeMeta attributeMeta = GetAttributeMeta(attribute);
        // Missing or zero ranks are left alone, so this path never goes below zero.
        if (attributeMeta == null || attributeMeta.rank == 0)
            return;

        attributeMeta.rank--;
    }
    public int GetAttributeRank(Data_Attribute attribute)
    {
        AttributeMeta attributeMeta = GetAttributeMeta(attribute);
        if (attributeMeta == null)
            return 0;

        return attributeMeta.rank;
    }
    
    /// <summary>
    /// A linear search that also resolves each meta's attribute from its ID as it passes.
    /// </summary>
    private AttributeMeta GetAttributeMeta(Data_Attribute attribute)
    {
        foreach (AttributeMeta attributeMeta in attributeMetas)
            if (attributeMeta.getAttribute == attribute)
                return attributeMeta;

        return null;
    }

    /// <summary>
    /// Unlike Reset, the metas stay in the list, and the setter lowers the level by each removed
    /// rank.
    /// </summary>
    public void ResetAllAttributes()
    {
        foreach (AttributeMeta attributeMeta in attributeMetas)
            attributeMeta.rank = 0;
    }

    public void IncreaseMaximumBreath(float amount)
    {
        // The new value is capped at the attributes handler's overall maximum but has no lower
        // bound. The delegate fires even when the cap leaves the value unchanged.
        maximumBreath = Mathf.Min((maximumBreath + amount), Character_CustomModule_PlayerAttributesHandler.instance.getOverallMaxBreath);

        if(delegate_onMaxBreathChange != null)
            delegate_onMaxBreathChange(maximumBreath);
    }
    public void PostLoadInit()
    {
        foreach (AttributeMeta attributeMeta in attributeMetas)
        {
            // The block skips the level change and the old-modifier removal, so the loaded rank
            // only reapplies its modifier and adds to currentAttributes.
            attributeMeta.BlockNextModifierDeduction();
            SetAttributeRank(attributeMeta.getAttribute, attributeMeta.rank);
        }
        // The level is overwritten last, because the loop above never changed it.
        level = SyncHandler.getGeneralData.playerStatus_level;
    }

    public void Reset()
    {
        maximumBreath = 0;
        // Setting each rank to 0 removes its modifier and lowers the level before the metas are
        // dropped.
        foreach (AttributeMeta meta in attributeMetas)
            SetAttributeRank(meta.getAttribute, 0);

        attributeMetas.Clear();

        level = 0;
        totalAttributes = 0;
        currentAttributes = 0;
    }
}
