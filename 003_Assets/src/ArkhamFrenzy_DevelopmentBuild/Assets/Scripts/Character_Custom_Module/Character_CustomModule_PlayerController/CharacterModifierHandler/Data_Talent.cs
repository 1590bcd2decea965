/*
 * Defines a talent asset: its ID, the family that unlocks it, refund and hunt requirements, the
 * passive stat it modifies, localization terms for its bonus and summary text, and one RanksData
 * entry per rank. The length of the rank array sets the maximum rank, and a rank number is used
 * directly as an index into it. GetPassiveModifierAmount reads a rank's amount and, unless the raw
 * value is requested, scales it by a matching talent bonus from the player's equipped armor set.
 * GetRankText translates the bonus term for a rank and replaces each <n> tag with that rank's raw
 * amount, optionally followed by the next rank's amount.
 */
using UnityEngine;

[CreateAssetMenu(menuName = dataPath)]
public class Data_Talent : Sirenix.OdinInspector.SerializedScriptableObject
{
    const string dataPath = "Data/Talent Tree/Talent";

    [ReadOnly]
    [SerializeField]
    private string talentID = "";

    [Space]
    [SerializeField]
    private Profile_Family unlockedByFamily;

    [Space(20)]
    [SerializeField]
    private bool canRefund = true;

    [Space]
    [SerializeField]
    [I2.Loc.TermsPopup()]
    public string bonusTerm;

    [Multiline(4)]
    [SerializeField]
    public string bonusText = "";

    [SerializeField]
    [Tooltip("If checked, the symbol '%' will be added by the end of the <n> tag.")]
    private bool passiveModifierAmountIsPercent = true;

    [Space]
    [I2.Loc.TermsPopup()]
    [SerializeField]
    public string summaryTerm;

    [Multiline(2)]
    [Tooltip("Used to say in general what this talent do. Display in the Bestiary menu before growing the talent. Write it as 'What it does? It...'")]
    [SerializeField]
    public string summaryText = "";

    [Space]
    [SerializeField]
    private int huntsRequired = 1;

    [SerializeField]
    private CharacterModifierHandler.ModifierStatType passiveModifier;

    [SerializeField]
    private RanksData[] ranksData;

    #region Getters

    public string getTalentID { get => talentID; }

    public Profile_Family getUnlockedByFamily { get => unlockedByFamily; }

    public bool getCanRefund { get => canRefund; }

    public int getHuntsRequired { get => huntsRequired; }

    public CharacterModifierHandler.ModifierStatType getPassiveModifier { get => passiveModifier; }

    public RanksData[] getRanksData { get => ranksData; }

    public int getMaxRanks { get => getRanksData.Length; }

    #endregion Getters

    /// <summary>
    /// Filled lazily from the static player character on the first call that asks for a scaled
    /// value, then reused for every later call.
    /// </summary>
    CharacterEquipmentHandler equipmentHandler;

    /// <summary>
    /// The rank is not range-checked here, so it must be a valid index into ranksData. The first
    /// armor-set bonus that targets this asset decides the scaled result, and any later matching
    /// bonuses are ignored.
    /// </summary>
    public float GetPassiveModifierAmount(int rank, bool cleanValue = false)
    {
        if (cleanValue == false)
        {
            #region

            if (equipmentHandler == null)
            {
                equipmentHandler = Character_CustomModule_PlayerController.playerCharacter.getEquipmentHandler;
            }

            if (equipmentHandler.getCurrentlyEquippedArmorSet != null)
            {
                foreach (var element in equipmentHandler.getCurrentlyEquippedArmorSet.getSetBonuses)
                {
                    if (element.getBonusType == Data_ArmorSet.SetBonus.BonusType.TalentModifier)
                    {
                        if (element.getModifiedTalent == this)
                        {
                            return ranksData[rank].getPassiveModifierAmount * (1 + (element.getTalentModifiedAmount / 100));
                        }
                    }
                }
            }

            #endregion
        }
        {
            // Reached when a raw value is requested, when no armor set is equipped, or when no set
            // bonus targets this talent.
            return ranksData[rank].getPassiveModifierAmount;
        }
    }

    /// <summary>
    /// Points the family's linkedTalent back at this asset, and does nothing when no family is
    /// assigned.
    /// </summary>
    void UpdateFamilyTalentReference()
    {
        if (getUnlockedByFamily == null)
            return;

        getUnlockedByFamily.linkedTalent = this;
    }

    /// <summary>
    /// Only replaces the field. The family's linkedTalent back-reference is left unchanged.
    /// </summary>
    public void SetNewFamily(Profile_Family family)
    {
        this.unlockedByFamily = family;
    }

    public string GetRankText(int rank, bool upgradeText = false)
    {
        // An empty bonusTerm yields empty text even if the ranks define overrides.
        if (bonusTerm == "") return "";

        // Out-of-range ranks are pinned to the valid range, for example rank 5 with 3 ranks
        // becomes 2.
        rank = Mathf.Clamp(rank, 0, getMaxRanks - 1);

        // When the next rank has a real override, that whole translated override is returned in
        // the upgrade color. No <n> substitution is done and the current rank's text is not shown.
        // The value "-" counts as no override.
        if (upgradeText && rank + 1 < getMaxRanks)
        {
            if (ranksData[rank + 1].bonusTermOverride != "" && ranksData[rank + 1].bonusTermOverride != "-")
            {
                return upgradeTextColorCode + I2.Loc.LocalizationManager.GetTermTranslation(ranksData[rank + 1].bonusTermOverride) + "</color>";
            }
        }

        string newCombinedText = bonusTerm;

        if (ranksData[rank].bonusTermOverride != "" && ranksData[rank].bonusTermOverride != "-")
        {
            newCombinedText = ranksData[rank].bonusTermOverride;
        }

        newCombinedText = I2.Loc.LocalizationManager.GetTermTranslation(newCombinedText);

        if (newCombinedText == null || newCombinedText == "")
            return "";

        // The text is edited as a character list so each three-character <n> tag can be removed
        // and the number inserted in its place.
        var newLine = new System.Collections.Generic.List<char>(newCombinedText);

        for (int i = 0; i < newLine.Count; i++)
        {
            // The length checks stop the look-ahead from reading past the end of the text.
            if (newLine[i] == '<' && newLine.Count > i + 1 && newLine[i + 1] == 'n'
                                  && newLine.Count > i + 2 && newLine[i + 2] == '>')
            {
                newLine.RemoveRange(i, 3);

                // The raw amount is used, so armor-set bonuses never appear in this text.
                var newValue = GetPassiveModifierAmount(rank, true) + (passiveModifierAmountIsPercent ? "%" : "");

                // For right-to-left languages the number's characters are reversed, so "12%" is
                // inserted as "%21".
                if (I2.Loc.LocalizationManager.IsRight2Left)
                {
                    var charArray = newValue.ToCharArray();
                    System.Array.Reverse(charArray);
                    newValue = new string(charArray);
                }

                newLine.InsertRange(i, newValue);

                // Moves the index past the inserted number so its characters are not scanned as
                // part of a tag.
                i += newValue.Length;

                if (upgradeText && rank + 1 < getMaxRanks)
                {
                    newValue = GetPassiveModifierAmount(rank + 1, true) + (passiveModifierAmountIsPercent ? "%" : "");

                    if (I2.Loc.LocalizationManager.IsRight2Left)
                    {
                        var charArray = newValue.ToCharArray();
                        System.Array.Reverse(charArray);
                        newValue = new string(charArray);
                    }

                    // With 5 at this rank and 10 at the next, in percent mode the output reads
                    // "5%", then the upgrade color, the bracketed "10%" and a closing color tag.
                    newValue = upgradeTextColorCode + I2.Loc.LocalizationManager.getBracket_open + newValue;
                    newValue += I2.Loc.LocalizationManager.getBracket_close + "</color>";

                    newLine.InsertRange(i, newValue);
                    i += newValue.Length;
                }
            }
        }

        return new string(newLine.ToArray());
    }

    public string GetSummaryText()
    {
        if (summaryTerm == "") return "";

        return I2.Loc.LocalizationManager.GetTermTranslation(summaryTerm);
    }

    /// <summary>
    /// Rich-text color tag used to highlight next-rank upgrade values.
    /// </summary>
    public const string upgradeTextColorCode = "<color=#FFAF1A>";

    [UnityEngine.Space(20)]
    [SerializeField]
    [Multiline(3)]
    [Tooltip(
            "Write dev notes about this talent here. It wont be exposed anywhere.")]
    string devNote;

    /// <summary>
    /// One entry per talent rank, where the entry at index 0 holds rank 0.
    /// </summary>
    [System.Serializable]
    public class RanksData
    {
        [SerializeField]
        private int huntPointsRequired;

        /// <summary>
        /// An empty string or "-" means no override, and the talent's bonusTerm is used instead.
        /// </summary>
        [I2.Loc.TermsPopup()]
        [SerializeField]
        [Tooltip("Overrides the bonusTerm value. This does not support the <n> tag.")]
        public string bonusTermOverride;

        [SerializeField]
        [Multiline(4)]
        [Tooltip("Overrides the bonusTerm value. This does not support the <n> tag.")]
        public string bonusTextOverride = "";

        [Space]
        [SerializeField]
        private float passiveModifierAmount;

        [Space]
        [SerializeField]
        private Character_CustomModule_PlayerAttributesHandler.EventBasedModifierEffect[] eventBasedModifierEffects;

        #region Getters

        public int getHuntPointsRequired { get => huntPointsRequired; }

        public float getPassiveModifierAmount { get => passiveModifierAmount; }

        public Character_CustomModule_PlayerAttributesHandler.EventBasedModifierEffect[] getEventBasedModifierEffect { get => eventBasedModifierEffects; }

        #endregion Getters
    }
}
