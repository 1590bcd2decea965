/*
 * Runs a menu with three linked areas: currency-paid attribute training, a paged grid of creature
 * families whose linked talents are grown or refunded with hunt points, and a stats panel that
 * summarises the player's numbers. Attribute increases are written to player data at once but
 * tracked as a pending preview, so Cancel, closing the menu or an attribute reset can roll them
 * back, while Confirm only records the spent total. Grow, refund and attribute reset are
 * hold-to-confirm actions. A Start method checks the preconditions and raises a flag, Update
 * advances a 0 to 1 progress value each frame, and at 1 the action runs and Refresh rebuilds the
 * page. Growing and refunding share one progress field.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class GUI_Menu_GrowMenu : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake and never cleared here, so it points at the most recently woken menu.
    /// </summary>
    public static GUI_Menu_GrowMenu instance;

    [SerializeField] private TextMeshProUGUI textLevel;
    [SerializeField] private TextMeshProUGUI textTrainCurrencyCost;
    [SerializeField] private TextMeshProUGUI possibleLevelsGainText;
    [SerializeField] private TextMeshProUGUI totalHuntPointsText;
    [SerializeField] private ParticleSystem pse_huntPointsHighlight;
    [SerializeField] private TextMeshProUGUI totalRefundPointsText;
    /// <summary>
    /// The length of this array is the page size. Refresh puts familyFrames.Length families on each
    /// page and computes the page count from it.
    /// </summary>
    [SerializeField] private GUI_Menu_Bestiary_FamilyFrame[] familyFrames;
    /// <summary>
    /// Refreshed together in Refresh_Attributes. SelectFrame(true, index) indexes into this array
    /// for controller focus.
    /// </summary>
    [SerializeField] private GUI_Menu_Attributes_AttributeFrame[] attributeFrames;
    /// <summary>
    /// Progress gained per second while a grow or refund is held. At the default of 1 a hold takes
    /// one second; at 0.5 it would take two.
    /// </summary>
    [SerializeField] private float huntHoldSpeed = 1f;
    [Space(20)]
    [Header("Stats Panel")]
    [SerializeField] private GameObject statsPanel;
    /// <summary>
    /// Shown by the first pending attribute increase and hidden again by ClearPreviewAttributes.
    /// </summary>
    [SerializeField] private GameObject staticIncreaseConfirmationDialog;
    [SerializeField] private TextMeshProUGUI statsPanel_text_level;
    [Space]
    [SerializeField] private TextMeshProUGUI statsPanel_text_summary_totalHealth;
    [Space]
    [SerializeField] private TextMeshProUGUI statsPanel_text_summary_breathHeal;
    [Space]
    [SerializeField] private TextMeshProUGUI statsPanel_text_summary_totalStamina;
    [Space]
    [SerializeField] private TextMeshProUGUI statsPanel_text_summary_regen;
    [Space]
    [SerializeField] private TextMeshProUGUI statsPanel_text_weapon_main_base;
    [Space]
    [SerializeField] private TextMeshProUGUI statsPanel_text_weapon_main_bonuses;
    [Space]
    [SerializeField] private TextMeshProUGUI statsPanel_text_weapon_second_base;
    [Space]
    [SerializeField] private TextMeshProUGUI statsPanel_text_weapon_second_bonuses;
    [Space]
    [SerializeField] private TextMeshProUGUI statsPanel_text_progress_massConsumed;
    [Space]
    [SerializeField] private TextMeshProUGUI statsPanel_text_progress_timesDied;
    [Space]
    [SerializeField] private TextMeshProUGUI statsPanel_text_progress_worldDiscovered;
    [Space]
    [SerializeField] private TextMeshProUGUI statsPanel_text_progress_huntPointsCollected;
    [Space]
    [SerializeField] private TextMeshProUGUI statsPanel_text_progress_greatPreyConsumed;
    [Space]
    [SerializeField] private TextMeshProUGUI statsPanel_text_progress_breathHeartsConsumed;
    [SerializeField] private TextMeshProUGUI statsPanel_text_misc_traitDamage_pull;
    [SerializeField] private TextMeshProUGUI statsPanel_text_misc_traitDamage_repel;
    [SerializeField] private TextMeshProUGUI statsPanel_text_misc_traitDamage_echo;
    /// <summary>
    /// Localization term keys that LocalizationManager.GetTermTranslation resolves while the stats,
    /// weapon and level-gain texts are built.
    /// </summary>
    [Space(15)]
    [SerializeField, TermsPopup]
    private string term_level;
    [Space]
    [SerializeField, TermsPopup]
    private string term_att_intensity;
    [Space]
    [SerializeField, TermsPopup]
    private string term_stat_totalHealth;
    [Space]
    [SerializeField, TermsPopup]
    private string term_stat_breathHeal;
    [Space]
    [SerializeField, TermsPopup]
    private string term_stat_totalStamina;
    [Space]
    [SerializeField, TermsPopup]
    private string term_stat_regen;
    [Space]
    [SerializeField, TermsPopup]
    private string term_stat_regenPerSec;
    [Space]
    [SerializeField, TermsPopup]
    private string term_weapons_unarmed;
    [Space]
    [SerializeField, TermsPopup]
    private string term_prog_massConsumed;
    [Space]
    [SerializeField, TermsPopup]
    private string term_prog_timesVesselLost;
    [Space]
    [SerializeField, TermsPopup]
    private string term_prog_worldDiscovered;
    [Space]
    [SerializeField, TermsPopup]
    private string term_prog_huntPointsCollected;
    [Space]
    [SerializeField, TermsPopup]
    private string term_prog_greatPreyConsumed;
    [Space]
    [SerializeField, TermsPopup]
    private string term_prog_breathHeartsConsumed;
    [Space]
    [SerializeField, TermsPopup]
    private string term_misc_traitDamage_pull;
    [Space]
    [SerializeField, TermsPopup]
    private string term_misc_traitDamage_repel;
    [Space]
    [SerializeField, TermsPopup]
    private string term_misc_traitDamage_echo;

    [Space(20)]
    [Header("Talent Info")]
    [SerializeField] private GameObject huntPanel;
    [SerializeField] private Image familyIconImage;
    [SerializeField] private TextMeshProUGUI familyNameText;
    [SerializeField] private TextMeshProUGUI talentCurrentBenefitText;
    [SerializeField] private UI_InputizeText benefitTextInputizer;
    /// <summary>
    /// Filled in parallel with talentRankInfos_expanded and indexed up to that array's length, so
    /// this array needs at least as many entries.
    /// </summary>
    [SerializeField] private GUI_Menu_Bestiary_TalentRankInfo[] talentRankInfos;
    [SerializeField] private GUI_Menu_Bestiary_TalentRankInfo[] talentRankInfos_expanded;
    [SerializeField] private GameObject hunt_info_tab_selectedGraphic_overview;
    [SerializeField] private GameObject hunt_info_tab_selectedGraphic_details;
    [SerializeField] private Animator hunt_overview_rankInfo_nextRankHighlight;
    [SerializeField] private Animator hunt_overview_rankInfo_currentRankHighlight;
    [SerializeField] private Animator hunt_overview_rankInfo_nextRankArrow;
    [SerializeField] private GameObject info_window_overviewCarrier;
    [SerializeField] private GameObject info_window_detailsCarrier;

    [SerializeField] private Image huntGrowGraphic_fillImage;
    [SerializeField] private CanvasGroup huntGrowGraphic_glowCanvasGroup;
    [SerializeField] private Animator huntGrowGraphic_costAnimator;
    [SerializeField] private Animator huntUpgradeEffectAnimator;
    [SerializeField] private TextMeshProUGUI huntGrowCostText;
    [SerializeField] private GameObject growButton_isMaxRankCarrier;
    [SerializeField] private GameObject growButton_upgradeCostCarrier;
    [SerializeField] private GameObject huntGrowTooltip;
    [SerializeField] private GameObject nextControllerPageSelectable;
    [SerializeField] private GameObject previousControllerPageSelectable;

    [SerializeField] private RectTransform nextPageButton;
    /// <summary>
    /// One icon per page. Pages beyond this array's length get no icon, and spare icons are hidden.
    /// </summary>
    [SerializeField] private Image[] pageCountSprites;
    [SerializeField] private Sprite pageIcon_current;
    [SerializeField] private Sprite pageIcon_other;
    [SerializeField] private TextMeshProUGUI pagesText;
    [SerializeField] private GameObject pagesCarrier;
    [SerializeField] private GameObject setBonusIndicatorCarrier;
    [SerializeField] private TextMeshProUGUI setBonusText;
    [SerializeField, TermsPopup] private string setBonusTerm;

    [Space]
    [SerializeField] private TextMeshProUGUI refundCostText;
    [SerializeField] private CanvasGroup refundCanvasGroup;
    [SerializeField] private GameObject refundTooltip;
    [SerializeField] private TextMeshProUGUI refundHuntAmountText;
    [SerializeField] private TextMeshProUGUI refundAHuntAmountText;
    [SerializeField] private GameObject refundHuntAmountCarrier;
    [SerializeField] private GameObject refundAHuntAmountCarrier;
    [SerializeField] private Image huntRefundGraphic_fillImage;
    [SerializeField] private CanvasGroup huntRefundGraphic_glowCanvasGroup;
    [SerializeField] private ParticleSystem huntRefundGraphic_pse;
    [SerializeField] private Animator huntRefundGraphic_costAnimator;
    [SerializeField] private Animator huntDegradeEffectAnimator;

    [SerializeField] private TextMeshProUGUI previewAttributeDescText;

    [SerializeField] private TextMeshProUGUI resetAttCostText;
    [SerializeField] private Image resetAttGraphic_fillImage;
    [SerializeField] private CanvasGroup resetAttGraphic_glowCanvasGroup;
    [SerializeField] private Animator resetAttGraphic_fillAnimator;
    [SerializeField] private Animator resetAttGraphic_costAnimator;
    [SerializeField] private Animator resetAttEffectAnimator;
    /// <summary>
    /// Reset progress gained per second. At 0.5 the reset button must be held for two seconds.
    /// </summary>
    [SerializeField, Space] private float resetAttHoldSpeed = 0.5f;

    [Space(20)]
    [SerializeField] private Profile_SoundEffect sep_onGrow;
    [SerializeField] private Profile_SoundEffect sep_onRefund;
    [SerializeField] private Profile_SoundEffect sep_onReset;
    [SerializeField] private AudioSource sound_growProgress;
    [SerializeField] private AudioSource sound_refundProgress;
    [SerializeField] private AudioSource sound_resetProgress;

    /// <summary>
    /// Number of pending (unconfirmed) increases per attribute. Used to work out the rank the
    /// attribute had before the preview.
    /// </summary>
    Dictionary<Data_Attribute, int> previewAttributesCount = new Dictionary<Data_Attribute, int>();
    /// <summary>
    /// Lets the stats summary find which pending attribute backs a given AttributeEnum. An entry is
    /// added only on the first pending increase of an attribute.
    /// </summary>
    Dictionary<GlobalParameters.References.AttributeEnum, Data_Attribute> previewAttributeEnums = new Dictionary<GlobalParameters.References.AttributeEnum, Data_Attribute>();
    /// <summary>
    /// One entry per pending increase, with repeats allowed, so cancelling can lower the rank once
    /// for each entry.
    /// </summary>
    List<Data_Attribute> previewAttributes = new List<Data_Attribute>();

    /// <summary>
    /// True from the first pending increase until ClearPreviewAttributes. While it is true, Cancel
    /// undoes increases instead of closing panels and an attribute reset cannot start.
    /// </summary>
    private bool isLevelupPending = false;
    /// <summary>
    /// Running currency total of the pending increases. Train cost is added on increase and the
    /// refund amount is subtracted on decrease. The total is handed back on cancel or added to the
    /// lifetime total on confirm.
    /// </summary>
    private int previewCurrency = 0;

    /// <summary>
    /// Zero-based index of the family page being shown. It is wrapped into range by Refresh and
    /// PageButton.
    /// </summary>
    private int currentPage = 0;
    private int totalPagesCount;

    private Profile_Family currentlyTargetedFamily;
    private bool isGrowingHunt;
    /// <summary>
    /// Latch raised when a controller hold starts grow. A completed grow turns isGrowingHunt off
    /// while the button is still down, and this latch stops the next frame from starting another
    /// grow until the Submit axis returns to zero.
    /// </summary>
    private bool cancelGrowingHuntFromInputUntilRelease;
    private bool isRefundingHunt;
    private bool cancelRefundingHuntFromInputUntilRelease;
    /// <summary>
    /// Shared by grow and refund. Both Start methods reset it to 0, and both Stop methods zero it.
    /// </summary>
    private float huntHoldProgress;
    private bool isResetingAttributes;
    private float resetAttProgress;
    /// <summary>
    /// Written only through SetResetButtonSelected. Controller input uses it to decide whether
    /// Submit drives the attribute reset.
    /// </summary>
    private bool isResetButtonSelected;
    private Data_ArmorSet currentlyTargetedSet;
    /// <summary>
    /// Hunt-point cost of the next rank of the shown talent. It is set in ShowFamilyInfo only when
    /// the talent is below max rank, and StartGrowingHunt compares against it.
    /// </summary>
    private int targetHuntGrowCost;
    /// <summary>
    /// Captured in OnEnable, so the stats panel shows the map progress from when the menu opened.
    /// </summary>
    private int mapRevealProgress;

    /// <summary>
    /// Time.time deadline for a delayed family-info clear. -1 means no clear is scheduled.
    /// </summary>
    private float clearFamilyTime = -1;


    /// <summary>
    /// Returns how many pending increases an attribute has. Attributes without an entry give 0
    /// instead of causing a dictionary lookup failure.
    /// </summary>
    public int GetPreviewAttributeCount(Data_Attribute attribute)
    {
        if (previewAttributesCount.ContainsKey(attribute))
        {
            return previewAttributesCount[attribute];
        }

        return 0;
    }

    /// <summary>
    /// Starts with the hunt panel hidden and the stats panel shown, with no family targeted.
    /// </summary>
    void Awake()
    {
        instance = this;

        ClearFamilyInfo(true);
    }

    /// <summary>
    /// Each opening starts on the first page, with an empty hover description and fresh preview
    /// bookkeeping. ClearPreviewAttributes here only resets the tracking; pending ranks from a
    /// previous opening are rolled back by OnDisable.
    /// </summary>
    void OnEnable()
    {
        currentPage = 0;
        mapRevealProgress = MapHandler.instance.GetMapRevealProgress();
        previewAttributeDescText.text = "";

        ClearPreviewAttributes();
        Refresh();

        // Controller and other non-mouse input needs a focused element, so the first attribute
        // frame is selected. If UISelectionUtilities has not been created yet, the coroutine waits
        // for it.
        if (RewiredInputAdapter.getCurrentInputType != RewiredInputAdapter.InputType.MouseKeyboard)
        {
            if (UISelectionUtilities.instance != null)
            {
                SelectFrame(true, 0);
            }
            else
            {
                StartCoroutine(EditorHotfix_LateSelect());
            }
        }
    }

    /// <summary>
    /// Leaving the menu with a non-zero pending total undoes those increases, restoring currency
    /// and ranks. It also releases the control-panel block and drops the family target at once.
    /// </summary>
    void OnDisable()
    {
        if (previewCurrency != 0)
        {
            CancelAttributesIncrease();
        }

        GUI_ControlPanel.instance.blockMenuOpen = false;

        ClearFamilyInfo(true);
    }

    /// <summary>
    /// Input is read first, so any Start or Stop it triggers takes effect before the hold progress
    /// advances in the same frame. The delayed family clear is processed after the actions.
    /// </summary>
    void Update()
    {
        HandleInput();

        HandleHuntGrow();
        HandleHuntRefund();
        HandleResetingAttributes();

        ClearFamilyInfoHandle();

        // The flag is written only when it is false, and it is kept true for every frame the menu
        // is enabled. OnDisable sets it back to false.
        if (!GUI_ControlPanel.instance.blockMenuOpen)
        {
            GUI_ControlPanel.instance.blockMenuOpen = true;
        }
    }

    /// <summary>
    /// Page switching responds to every input type. The hold actions below are driven from axes
    /// only when the input type is not mouse and keyboard; otherwise Start and Stop are reached
    /// through the public methods.
    /// </summary>
    void HandleInput()
    {
        if (RewiredInputAdapter.GetButtonDown("NextCategory"))
        {
            PageButton(true);
        }
        if (RewiredInputAdapter.GetButtonDown("PreviousCategory"))
        {
            PageButton(false);
        }

        if (RewiredInputAdapter.getCurrentInputType != RewiredInputAdapter.InputType.MouseKeyboard)
        {
            // Grow Interactions //
            if (currentlyTargetedFamily != null)
            {
                // Example: Submit pressed on a family. The first frame raises the latch and calls
                // StartGrowingHunt. When the grow completes the latch is still up, so holding on
                // does nothing. Releasing Submit, with the left mouse button also up, clears the
                // latch and stops any grow still running.
                if (!cancelGrowingHuntFromInputUntilRelease && !isGrowingHunt && (RewiredInputAdapter.GetAxis("Submit") > 0))
                {
                    cancelGrowingHuntFromInputUntilRelease = true;
                    StartGrowingHunt();
                }
                else if (RewiredInputAdapter.GetAxis("Submit") == 0 && !Input.GetMouseButton(0))
                {
                    // The release branch also requires the left mouse button to be up, so a grow
                    // held with the mouse is not stopped here.
                    if (isGrowingHunt)
                    {
                        StopGrowingHunt();
                        cancelGrowingHuntFromInputUntilRelease = false;
                    }
                    if (cancelGrowingHuntFromInputUntilRelease)
                    {
                        cancelGrowingHuntFromInputUntilRelease = false;
                    }
                }
                // Refund Interactions //
                if (!cancelRefundingHuntFromInputUntilRelease && !isRefundingHunt && (RewiredInputAdapter.GetAxis("Info") > 0))
                {
                    // Mirrors the grow handling, using the Info axis and the right mouse button,
                    // with its own latch.
                    cancelRefundingHuntFromInputUntilRelease = true;
                    StartRefundingHunt();
                }
                else if (RewiredInputAdapter.GetAxis("Info") == 0 && !Input.GetMouseButton(1))
                {
                    if (isRefundingHunt)
                    {
                        StopRefundingHunt();
                        cancelRefundingHuntFromInputUntilRelease = false;
                    }
                    if (cancelRefundingHuntFromInputUntilRelease)
                    {
                        cancelRefundingHuntFromInputUntilRelease = false;
                    }
                }
            }

            // Attributes Interactions //
            if (isResetButtonSelected)
            {
                // No latch here. If Submit stays held after a reset finishes,
                // StartResetingAttributes is called again each frame and its own guards decide
                // whether another reset begins.
                if (!isResetingAttributes && (RewiredInputAdapter.GetAxis("Submit") > 0))
                {
                    StartResetingAttributes();
                }
                else if (isResetingAttributes && RewiredInputAdapter.GetAxis("Submit") <= 0)
                {
                    StopResetingAttributes();
                }
            }
            else
            {
                // Moving the selection off the reset button aborts a hold that is in progress.
                if (isResetingAttributes)
                {
                    StopResetingAttributes();
                }
            }
        }

        if (RewiredInputAdapter.GetButtonDown("Cancel"))
        {
            if (isLevelupPending)
            {
                // Cancel first undoes pending increases. Panels close only on a later Cancel
                // press, when nothing is pending.
                CancelAttributesIncrease();
            }
            else
            {
                GUI_CheckpointOptionsMenu.instance.ClosePanels();
            }
        }
    }

    /// <summary>
    /// Polls once per frame until UISelectionUtilities exists, then selects the first attribute
    /// frame as OnEnable would have done.
    /// </summary>
    IEnumerator EditorHotfix_LateSelect()
    {
        while (UISelectionUtilities.instance == null)
        {
            yield return null;
        }

        SelectFrame(true, 0);
    }

    #region Setup

    /// <summary>
    /// Rebuilds the hunt side: point totals, the sorted family list, the page indicators and the
    /// frames for the current page. It also re-shows the targeted family so costs and ranks reflect
    /// the latest change. UpdateStatsPanel runs first, which also refreshes the attribute texts.
    /// </summary>
    void Refresh()
    {
        UpdateStatsPanel();

        totalHuntPointsText.text = "" + PlayerData_Hunt.instance.getHuntPoints;
        if (PlayerData_Hunt.instance.getHuntPoints > 0)
        {
            // The highlight effect plays while any hunt points are unspent and stops at zero.
            pse_huntPointsHighlight.Play();
        }
        else
        {
            pse_huntPointsHighlight.Stop();
        }
        totalRefundPointsText.text = "" + PlayerData_Hunt.instance.getRefundPoints;

        // A family is listed if its hunt has absorbed enough to meet the talent's requirement but
        // the talent is not yet acquired. A family is also listed if it unlocks any talent in the
        // talent metas and is not a boss. Contains keeps a family from being added twice.
        List<Profile_Family> sortedFamilies = new List<Profile_Family>();
        for (int i = 0; i < PlayerData_Hunt.instance.getHunts.Count; i++)
        {
            PlayerData_Hunt.Hunt currentHunt = PlayerData_Hunt.instance.getHunts[i];
            if (currentHunt != null && currentHunt.familyProfile != null && currentHunt.familyProfile.linkedTalent != null &&
                !PlayerData_Talents.instance.IsTalentAquired(currentHunt.familyProfile.linkedTalent))
            {
                if (currentHunt.absorbCount >= currentHunt.familyProfile.linkedTalent.getHuntsRequired)
                {
                    sortedFamilies.Add(currentHunt.familyProfile);
                }
            }
        }
        foreach (PlayerData_Talents.TalentMeta item in PlayerData_Talents.instance.getTalentMetas)
        {
            if (!item.getTalent.getUnlockedByFamily.getIsBoss)
            {
                if (!sortedFamilies.Contains(item.getTalent.getUnlockedByFamily))
                {
                    sortedFamilies.Add(item.getTalent.getUnlockedByFamily);
                }
            }
        }
        // Families are sorted by expose time, and the page count follows. Example: 7 families in 3
        // frames gives ceil(2.33) = 3 pages. An empty list gives ceil(0) = 0, raised to 1.
        sortedFamilies = sortedFamilies.OrderBy(x => x.getFamilyExposeTime).ToList();
        // Between 1 and should/max pages
        totalPagesCount = Mathf.Max(Mathf.CeilToInt(((float)sortedFamilies.Count) / familyFrames.Length), 1);
        // When the list shrinks, for example after a grow or refund, a page index past the end
        // falls back to the first page.
        if (currentPage >= totalPagesCount)
        {
            currentPage = 0;
        }
        if (totalPagesCount > 1)
        {
            pagesCarrier.SetActive(true);
            for (int i = 0; i < pageCountSprites.Length; i++)
            {
                if (i < totalPagesCount)
                {
                    pageCountSprites[i].gameObject.SetActive(true);

                    if (i == currentPage)
                    {
                        pageCountSprites[i].sprite = pageIcon_current;
                    }
                    else
                    {
                        pageCountSprites[i].sprite = pageIcon_other;
                    }
                }
                else
                {
                    pageCountSprites[i].gameObject.SetActive(false);
                }
            }
            // The next-page button moves down with the number of page icons. Example: 3 pages
            // gives y = 3 * -9 - 11 = -38.
            nextPageButton.anchoredPosition = new Vector2(0, totalPagesCount * -9 - 11);
            pagesText.text = "" + (currentPage + 1) + "/" + (Mathf.Max(totalPagesCount, 1));

            nextControllerPageSelectable.SetActive((totalPagesCount > 0 && currentPage != totalPagesCount - 1));
            previousControllerPageSelectable.SetActive(currentPage > 0);
        }
        else
        {
            pagesCarrier.SetActive(false);
        }
        // Also applied outside the branch. With a single page, currentPage 0 equals
        // totalPagesCount - 1, so both controller page selectables end up inactive.
        nextControllerPageSelectable.SetActive((totalPagesCount > 0 && currentPage != totalPagesCount - 1));
        previousControllerPageSelectable.SetActive(currentPage > 0);

        for (int i = 0; i < familyFrames.Length; i++)
        {
            // Example: page 1 with 3 frames and i = 2 gives list index 5. Frames past the end of
            // the list get null and show as empty.
            int index = (currentPage * familyFrames.Length) + i;
            familyFrames[i].SetFamily(sortedFamilies.Count > index ? sortedFamilies[index] : null);
        }

        if (currentlyTargetedFamily != null)
        {
            ShowFamilyInfo(currentlyTargetedFamily);
        }
    }

    /// <summary>
    /// Called only from UpdateStatsPanel. It rebuilds the level, the currency and reset cost texts,
    /// the affordable level-up count and every attribute frame.
    /// </summary>
    void Refresh_Attributes()
    {
        int currentLevel = PlayerData_Attributes.instance.getLevel;
        textLevel.text = "" + currentLevel;

        // Affordability compares owned currency with the current train cost. The text shows owned
        // / cost, in one colour when affordable and another when not.
        bool canTrain = PlayerData_Attributes.instance.getTrainCurrencyCost <= PlayerData_Inventory.instance.getCurrencyAmount;
        textTrainCurrencyCost.text = "<color=#" + ((canTrain) ? "B0FF6D" : "FFADB0") + ">" + PlayerData_Inventory.instance.getCurrencyAmount + "</color>" + "<size=10>" + " / " + PlayerData_Attributes.instance.getTrainCurrencyCost;

        // The reset cost is coloured by whether the refund points cover it.
        resetAttCostText.text = "<color=#" + (PlayerData_Hunt.instance.getRefundPoints >= Character_CustomModule_PlayerAttributesHandler.instance.getResetAttributesCost ? "FFFFFF" : "B7001A") + ">" + Character_CustomModule_PlayerAttributesHandler.instance.getResetAttributesCost + "</color>";

        if (canTrain)
        {
            // Simulates buying successive levels from the current one until a level's cost exceeds
            // what remains. Example: 250 currency at level 4, with costs 100 for level 5, 120 for
            // level 6 and 150 for level 7. Buying 5 leaves 150, buying 6 leaves 30, and 150 > 30
            // stops the loop, giving +2. The loop ends only once some level costs more than the
            // remaining currency.
            int canTrainLevelups = 0;
            int rest = PlayerData_Inventory.instance.getCurrencyAmount;
            int targetCost;
            int targetLevel = currentLevel;
            while (true)
            {
                targetLevel += 1;
                targetCost = PlayerData_Attributes.instance.GetTrainCostOfLevel(targetLevel);
                if (rest >= targetCost)
                {
                    canTrainLevelups += 1;
                    rest -= targetCost;
                }
                else
                {
                    break;
                }
            }
            possibleLevelsGainText.gameObject.SetActive(true);
            // In right-to-left languages the closing bracket comes first and the inner text is
            // reversed, so the "+N level" label reads correctly.
            if (LocalizationManager.IsRight2Left)
            {
                possibleLevelsGainText.text = LocalizationManager.getBracket_close + LocalizationManager.ReverseTextIfNessesary(LocalizationManager.GetTermTranslation(term_level) + " " + canTrainLevelups + "+") + LocalizationManager.getBracket_open;
            }
            else
            {
                possibleLevelsGainText.text = LocalizationManager.getBracket_open + "+" + canTrainLevelups + " " + LocalizationManager.GetTermTranslation(term_level) + LocalizationManager.getBracket_close;
            }
        }
        else
        {
            possibleLevelsGainText.gameObject.SetActive(false);
        }

        foreach (var item in attributeFrames)
        {
            item.Refresh();
        }
    }

    #endregion

    #region Attributes

    /// <summary>
    /// Shows the hovered attribute's name and description. ClearPreviewAttribute empties the text
    /// again.
    /// </summary>
    public void SetPreviewAttribute(Data_Attribute attribute)
    {
        previewAttributeDescText.text = attribute.getAttributeName + " - " + attribute.getDescription;
    }
    public void ClearPreviewAttribute()
    {
        previewAttributeDescText.text = "";
    }

    /// <summary>
    /// Spends currency and raises the rank immediately, and records the increase as pending so it
    /// can be undone. Returns without doing anything when currency is below the train cost.
    /// UpdateStatsPanel then shows the new values together with the green preview deltas.
    /// </summary>
    public void AttributeButtonPress_Increase(Data_Attribute attribute)
    {
        if (PlayerData_Inventory.instance.getCurrencyAmount < PlayerData_Attributes.instance.getTrainCurrencyCost)
        {
            return;
        }

        // The cost is read before ModifyCurrency and IncreaseAttributeRank run below, so the
        // amount recorded equals the amount charged.
        previewCurrency += PlayerData_Attributes.instance.getTrainCurrencyCost;
        previewAttributes.Add(attribute);
        // Count
        if (!previewAttributesCount.ContainsKey(attribute))
        {
            previewAttributesCount.Add(attribute, 1);
            // The enum map gets its entry only on an attribute's first pending increase; later
            // increases only bump the count.
            previewAttributeEnums.Add(GlobalParameters.instance.getReferences.GetAttributeEnum(attribute), attribute);
        }
        else
        {
            previewAttributesCount[attribute]++;
        }

        // The confirmation dialog opens once per batch of increases, not on every press.
        if (!isLevelupPending)
        {
            isLevelupPending = true;
            staticIncreaseConfirmationDialog.SetActive(true);
        }
        PlayerData_Inventory.instance.ModifyCurrency(-PlayerData_Attributes.instance.getTrainCurrencyCost);
        PlayerData_Attributes.instance.IncreaseAttributeRank(attribute);

        UpdateStatsPanel();
    }
    /// <summary>
    /// Only attributes that have a pending increase can be lowered, so ranks that are already
    /// confirmed cannot drop here. List.Remove drops a single occurrence, undoing one increase per
    /// press.
    /// </summary>
    public void AttributeButtonPress_Decrease(Data_Attribute attribute)
    {
        if (!previewAttributes.Contains(attribute))
        {
            return;
        }

        previewCurrency -= PlayerData_Attributes.instance.getRefundCurrencyAmount;
        previewAttributes.Remove(attribute);
        previewAttributesCount[attribute]--;

        PlayerData_Inventory.instance.ModifyCurrency(PlayerData_Attributes.instance.getRefundCurrencyAmount);
        PlayerData_Attributes.instance.DecreaseAttributeRank(attribute);

        // When the last pending increase is removed, all preview state is cleared and the dialog
        // closes. Until then, an attribute whose count reaches 0 keeps its dictionary entries.
        if (previewAttributes.Count == 0)
        {
            ClearPreviewAttributes();
        }

        UpdateStatsPanel();
    }

    /// <summary>
    /// Ranks and currency were already applied when the attributes were increased. Confirming only
    /// adds the spent total to the lifetime currency, drops the preview tracking and reports the
    /// resulting level to achievements.
    /// </summary>
    public void ConfirmAttributesIncrease()
    {
        PlayerData_Inventory.instance.EditTotalCurrencyEverAcquired(previewCurrency);

        ClearPreviewAttributes();
        UpdateStatsPanel();

        AchievementsManager.instance.GameEvent_LevelChange(PlayerData_Attributes.instance.getLevel);
    }
    /// <summary>
    /// Returns the pending currency and lowers the rank once per list entry. Example: pending [A,
    /// A, B] lowers A twice and B once.
    /// </summary>
    public void CancelAttributesIncrease()
    {
        PlayerData_Inventory.instance.ModifyCurrency(previewCurrency);

        foreach (var item in previewAttributes)
        {
            PlayerData_Attributes.instance.DecreaseAttributeRank(item);
        }

        ClearPreviewAttributes();
        UpdateStatsPanel();
    }

    /// <summary>
    /// Clears only the bookkeeping and the dialog. Ranks and currency are left untouched, so
    /// callers must undo or confirm first.
    /// </summary>
    private void ClearPreviewAttributes()
    {
        previewCurrency = 0;
        previewAttributes.Clear();
        previewAttributesCount.Clear();
        previewAttributeEnums.Clear();
        staticIncreaseConfirmationDialog.SetActive(false);
        isLevelupPending = false;
    }

    #endregion

    #region StatsPanel

    /// <summary>
    /// Refresh_Attributes runs first, so the level and cost texts update together with the summary.
    /// Each line is built as term + colon + value, with the value passed through
    /// ReverseTextIfNessesary for right-to-left layouts.
    /// </summary>
    private void UpdateStatsPanel()
    {
        Refresh_Attributes();

        statsPanel_text_level.text = LocalizationManager.GetTermTranslation(term_level) + " " + LocalizationManager.ReverseTextIfNessesary("" + PlayerData_Attributes.instance.getLevel);

        // Health and Stamina pass their enum so that a pending preview delta can be appended.
        // Breath heal and regen pass None and never show a delta.
        UpdateStatsPanel_Summary(statsPanel_text_summary_totalHealth, term_stat_totalHealth, "" + (int)(Character_CustomModule_PlayerController.playerCharacter.getCharacterData.maximumHitPoints), GlobalParameters.References.AttributeEnum.Health);
        UpdateStatsPanel_Summary(statsPanel_text_summary_breathHeal, term_stat_breathHeal, "" + (int)Character_CustomModule_PlayerController.playerCharacter.getRegenHandler.getTotalHealAmount, GlobalParameters.References.AttributeEnum.None);
        UpdateStatsPanel_Summary(statsPanel_text_summary_totalStamina, term_stat_totalStamina, "" + (int)Character_CustomModule_PlayerAttributesHandler.instance.getMaximumStaminaPoints, GlobalParameters.References.AttributeEnum.Stamina);
        // The per-second suffix is left off in right-to-left languages.
        UpdateStatsPanel_Summary(statsPanel_text_summary_regen, term_stat_regen, "" + (int)Character_CustomModule_PlayerAttributesHandler.instance.getStaminaRegenRate + (LocalizationManager.IsRight2Left ? "" : LocalizationManager.GetTermTranslation(term_stat_regenPerSec)), GlobalParameters.References.AttributeEnum.None);

        UpdateStatsPanel_Weapon(PlayerData_Inventory.instance.getEquippedItems.getMainWeapon.getItemMeta, statsPanel_text_weapon_main_base, statsPanel_text_weapon_main_bonuses);
        UpdateStatsPanel_Weapon(PlayerData_Inventory.instance.getEquippedItems.getSecondaryWeapon.getItemMeta, statsPanel_text_weapon_second_base, statsPanel_text_weapon_second_bonuses);

        // Uses the map progress captured in OnEnable and the lifetime counters held by the
        // inventory and SyncHandler.
        statsPanel_text_progress_massConsumed.text = LocalizationManager.GetTermTranslation(term_prog_massConsumed) + GlobalParameters.getColon + LocalizationManager.ReverseTextIfNessesary("" + PlayerData_Inventory.instance.getTotalCurrencyEverAcquired);
        statsPanel_text_progress_timesDied.text = LocalizationManager.GetTermTranslation(term_prog_timesVesselLost) + GlobalParameters.getColon + LocalizationManager.ReverseTextIfNessesary("" + PlayerData_Inventory.instance.getTotalTimesDied);
        statsPanel_text_progress_worldDiscovered.text = LocalizationManager.GetTermTranslation(term_prog_worldDiscovered) + GlobalParameters.getColon + LocalizationManager.ReverseTextIfNessesary("" + mapRevealProgress + "%");
        statsPanel_text_progress_greatPreyConsumed.text = LocalizationManager.GetTermTranslation(term_prog_greatPreyConsumed) + GlobalParameters.getColon + LocalizationManager.ReverseTextIfNessesary("" + SyncHandler.getGeneralData.count_greatPreyConsumed);
        statsPanel_text_progress_breathHeartsConsumed.text = LocalizationManager.GetTermTranslation(term_prog_breathHeartsConsumed) + GlobalParameters.getColon + LocalizationManager.ReverseTextIfNessesary("" + SyncHandler.getGeneralData.count_breathHeartsConsumed);
        statsPanel_text_progress_huntPointsCollected.text =
            LocalizationManager.GetTermTranslation(term_prog_huntPointsCollected)
            + GlobalParameters.getColon + LocalizationManager.ReverseTextIfNessesary("" + SyncHandler.getGeneralData.count_huntPointsCollected);

        UpdateMiscTexts();
    }
    /// <summary>
    /// Each trait damage line is visible only while its talent is acquired; otherwise the line is
    /// hidden and its text is left as it was.
    /// </summary>
    private void UpdateMiscTexts()
    {
        if (PlayerData_Talents.instance.IsTalentAquired(Character_CustomModule_Player_TalentsHandler.instance.getTalent_parryBlock_damage))
        {
            statsPanel_text_misc_traitDamage_repel.gameObject.SetActive(true);
            statsPanel_text_misc_traitDamage_repel.text = LocalizationManager.GetTermTranslation(term_misc_traitDamage_repel) + GlobalParameters.getColon + LocalizationManager.ReverseTextIfNessesary("" + (int)Character_CustomModule_Player_TalentsHandler.instance.getRepelDamage);
        }
        else
        {
            statsPanel_text_misc_traitDamage_repel.gameObject.SetActive(false);
        }
        if (PlayerData_Talents.instance.IsTalentAquired(Character_CustomModule_Player_TalentsHandler.instance.getTalent_pullParryEffect))
        {
            statsPanel_text_misc_traitDamage_pull.gameObject.SetActive(true);
            statsPanel_text_misc_traitDamage_pull.text = LocalizationManager.GetTermTranslation(term_misc_traitDamage_pull) + GlobalParameters.getColon + LocalizationManager.ReverseTextIfNessesary("" + (int)Character_CustomModule_Player_TalentsHandler.instance.getPullDamage);
        }
        else
        {
            statsPanel_text_misc_traitDamage_pull.gameObject.SetActive(false);
        }
        if (PlayerData_Talents.instance.IsTalentAquired(Gameplay_Talent_ClawhoundEcho.instance.getTalent_damagingEcho))
        {
            statsPanel_text_misc_traitDamage_echo.gameObject.SetActive(true);
            statsPanel_text_misc_traitDamage_echo.text = LocalizationManager.GetTermTranslation(term_misc_traitDamage_echo) + GlobalParameters.getColon + LocalizationManager.ReverseTextIfNessesary("" + (int)Gameplay_Talent_ClawhoundEcho.instance.getEchoDamage);
        }
        else
        {
            statsPanel_text_misc_traitDamage_echo.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Writes one summary line. If the line's attribute has pending increases, it appends the gain
    /// those increases produce.
    /// </summary>
    void UpdateStatsPanel_Summary(TextMeshProUGUI textMesh, string term, string shownValue, GlobalParameters.References.AttributeEnum previewAttribute)
    {
        textMesh.text = LocalizationManager.GetTermTranslation(term) + GlobalParameters.getColon + LocalizationManager.ReverseTextIfNessesary(shownValue);
        if (previewAttributeEnums.Keys.Count > 0)
        {
            if (previewAttributeEnums.ContainsKey(previewAttribute))
            {
                Data_Attribute attribute = previewAttributeEnums[previewAttribute];
                // The current rank already includes the pending increases, so subtracting the
                // pending count gives the rank before the preview. Example: rank 5 with 2 pending
                // gives trainedRank 3, and the delta is modifier(5) - modifier(3).
                int trainedRank = PlayerData_Attributes.instance.GetAttributeRank(attribute) - previewAttributesCount[attribute];
                float preDamageBonus = attribute.GetModifierValue(trainedRank);
                float postDamageBonus = attribute.GetModifierValue(trainedRank + previewAttributesCount[attribute]);

                float diff = postDamageBonus - preDamageBonus;
                // Health and stamina deltas are scaled by the character's percentage modifier for
                // that stat. Example: a delta of 20 with a +10 percent modifier becomes 20 * 1.1 =
                // 22.
                if (previewAttribute == GlobalParameters.References.AttributeEnum.Health)
                {
                    diff *= 1 + Character_CustomModule_PlayerController.playerCharacter.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.MaxHP_Percentage) / 100;
                }
                else if (previewAttribute == GlobalParameters.References.AttributeEnum.Stamina)
                {
                    diff *= 1 + Character_CustomModule_PlayerController.playerCharacter.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.MaxStamina_Percentage) / 100;
                }

                // Rounded to one decimal place, for example 12.345 becomes 12.3.
                textMesh.text += " <color=green>" + LocalizationManager.getBracket_open + "+" + (Mathf.Round(diff * 10) / 10) + LocalizationManager.getBracket_close + "</color>";
            }
        }
    }
    /// <summary>
    /// Writes the base damage line and the scaling line for one equipped weapon. A null meta or a
    /// meta without an item shows the unarmed term and empties the bonus line.
    /// </summary>
    void UpdateStatsPanel_Weapon(PlayerData_Inventory.ItemMeta weaponMeta, TextMeshProUGUI textMeshBase, TextMeshProUGUI textMeshBonus)
    {
        if (weaponMeta != null && weaponMeta.getItem != null)
        {
            int baseDamage = (int)CharacterEquipmentHandler.GetWeaponDamage((Data_Item_Equipable_Weapon)weaponMeta.getItem, weaponMeta.getUpgradeLevel, true);
            // Resonance-bonus weapons show their power as "+N%" followed by the intensity term. A
            // base damage of 0 or less leaves the number out.
            bool isResonanceBonus = ((Data_Item_Equipable_Weapon)weaponMeta.getItem).getPowerType == Data_Item_Equipable_Weapon.PowerType.ResonanceBonus;
            textMeshBase.text = weaponMeta.getItem.getItemName + (weaponMeta.getUpgradeLevel > 0 ? " " + LocalizationManager.getBracket_open + "+" + weaponMeta.getUpgradeLevel + LocalizationManager.getBracket_close : "") + GlobalParameters.getColon + (isResonanceBonus ? "+" : "") + (baseDamage > 0 ? "" + baseDamage : "") + (isResonanceBonus ? "%" : "");
            if (isResonanceBonus)
            {
                textMeshBase.text += " " + LocalizationManager.GetTermTranslation(term_att_intensity);
            }
            // The bonus line is set right-to-left only in right-to-left languages and only when
            // the weapon's power type is not the enum default.
            textMeshBonus.isRightToLeftText = LocalizationManager.IsRight2Left && ((Data_Item_Equipable_Weapon)weaponMeta.getItem).getPowerType != default(Data_Item_Equipable_Weapon.PowerType);
            textMeshBonus.text = GUI_Menu_ItemPreviewPanel.GenerateScalingText((Data_Item_Equipable_Weapon)weaponMeta.getItem, weaponMeta.getUpgradeLevel);
            if (previewAttributeEnums.Keys.Count > 0)
            {
                Data_Item_Equipable_Weapon data = (Data_Item_Equipable_Weapon)weaponMeta.getItem;
                float totalDiff = 0;
                // For each scaling attribute with pending increases, compares the bonus damage at
                // the pre-preview rank with the bonus at the current rank. Each difference is
                // rounded to one decimal before summing, and the total is shown only when it is
                // positive.
                foreach (var item in data.attributeScaling)
                {
                    // The Unity object truth test skips scaling entries that have no attribute
                    // assigned.
                    if (item.getAttribute && previewAttributesCount.ContainsKey(item.getAttribute))
                    {
                        float preDamageBonus = GUI_Menu_ItemPreviewPanel.GetBonusDamageFromScaling(item.getAttribute, PlayerData_Attributes.instance.GetAttributeRank(item.getAttribute) - previewAttributesCount[item.getAttribute], item.getScalingFactor, data.weaponPower, data.getPowerType, weaponMeta.getUpgradeLevel);
                        float postDamageBonus = GUI_Menu_ItemPreviewPanel.GetBonusDamageFromScaling(item.getAttribute, PlayerData_Attributes.instance.GetAttributeRank(item.getAttribute), item.getScalingFactor, data.weaponPower, data.getPowerType, weaponMeta.getUpgradeLevel);
                        totalDiff += Mathf.Round((postDamageBonus - preDamageBonus) * 10) / 10;
                    }
                }
                if (totalDiff > 0)
                {
                    textMeshBase.text += " <color=green>" + LocalizationManager.getBracket_open + "+" + totalDiff + LocalizationManager.getBracket_close + "</color>";
                }
            }
            // FixHebrew runs once over the finished base line, after the preview suffix has been
            // added.
            textMeshBase.text = LocalizationManager.FixHebrew(textMeshBase.text);
        }
        else
        {
            textMeshBase.text = LocalizationManager.GetTermTranslation(term_weapons_unarmed);
            textMeshBonus.text = "";
        }
    }

    #endregion

    #region Hunt

    /// <summary>
    /// Example: at speed 1 and 60 fps, progress reaches 1 after about 60 frames. On completion
    /// StopGrowingHunt runs first; because progress is already 1 it leaves the progress sound
    /// playing. The rank then rises and Refresh rebuilds the page.
    /// </summary>
    void HandleHuntGrow()
    {
        if (!isGrowingHunt)
        {
            return;
        }

        huntHoldProgress = Mathf.Min(huntHoldProgress + huntHoldSpeed * Time.deltaTime, 1);
        huntGrowGraphic_fillImage.fillAmount = huntHoldProgress;
        huntGrowGraphic_glowCanvasGroup.alpha = huntHoldProgress;

        if (huntHoldProgress >= 1)
        {
            StopGrowingHunt();
            LevelupCurrentFamilyTalent();
            Refresh();
        }
    }
    void LevelupCurrentFamilyTalent()
    {
        if (currentlyTargetedFamily == null)
        {
            return;
        }

        // Rank -1 means not acquired, so the first grow sets rank 0. The points deducted come from
        // the new rank's entry, the same index ShowFamilyInfo used for targetHuntGrowCost.
        int talentRank = PlayerData_Talents.instance.GetTalentRank(currentlyTargetedFamily.linkedTalent) + 1;
        PlayerData_Talents.instance.SetTalentRank(currentlyTargetedFamily.linkedTalent, talentRank);
        PlayerData_Hunt.instance.ModifyHuntPoints(-currentlyTargetedFamily.linkedTalent.getRanksData[talentRank].getHuntPointsRequired);

        huntUpgradeEffectAnimator.Play("Play", 0, 0);

        sep_onGrow.Play();
    }

    /// <summary>
    /// Refund uses the shared progress and speed, but its fill and glow drain from full toward
    /// empty as progress rises.
    /// </summary>
    void HandleHuntRefund()
    {
        if (!isRefundingHunt)
        {
            return;
        }

        huntHoldProgress = Mathf.Min(huntHoldProgress + huntHoldSpeed * Time.deltaTime, 1);
        huntRefundGraphic_fillImage.fillAmount = 1 - huntHoldProgress;
        huntRefundGraphic_glowCanvasGroup.alpha = 1 - huntHoldProgress;

        if (huntHoldProgress >= 1)
        {
            StopRefundingHunt();
            RefundCurrentFamilyTalent();
            Refresh();
        }
    }
    /// <summary>
    /// Removes the whole talent at once. All ranks are returned, not just the top one.
    /// </summary>
    void RefundCurrentFamilyTalent()
    {
        if (currentlyTargetedFamily == null)
        {
            return;
        }

        int refundAmount = 0;
        // Sums the costs of ranks 0 through the current rank. Example: current rank 2 with rank
        // costs 1, 2 and 3 returns 6 hunt points.
        for (int i = 0; i < PlayerData_Talents.instance.GetTalentRank(currentlyTargetedFamily.linkedTalent) + 1; i++)
        {
            refundAmount += currentlyTargetedFamily.linkedTalent.getRanksData[i].getHuntPointsRequired;
        }
        PlayerData_Hunt.instance.ModifyHuntPoints(refundAmount, true);

        // Setting the rank to -1 marks the talent as not acquired. One refund point item is then
        // consumed.
        PlayerData_Talents.instance.SetTalentRank(currentlyTargetedFamily.linkedTalent, -1);

        PlayerData_Inventory.instance.RemoveItem(GlobalParameters.instance.getItemParameters.getRefundPointItem, 1);

        huntDegradeEffectAnimator.Play("Play", 0, 0);

        sep_onRefund.Play();
    }

    #endregion

    #region Controller Input

    /// <summary>
    /// Going back lands on the last frame of the new page, and going forward lands on the first, so
    /// controller focus continues from the edge it crossed.
    /// </summary>
    public void PreviousPageControllerSelectableSelected()
    {
        PageButton(false);
        SelectFrame(false, familyFrames.Length - 1);
    }
    public void NextPageControllerSelectableSelected()
    {
        PageButton(true);
        SelectFrame(false, 0);
    }

    /// <summary>
    /// The flag picks the attribute frames or the family frames. A non-empty family frame also
    /// opens that family's details.
    /// </summary>
    void SelectFrame(bool attribute, int index)
    {
        UISelectionUtilities.instance.LateSelect(attribute ? attributeFrames[index].gameObject : familyFrames[index].gameObject);

        // If this is a hunt frame and is not empty, show details
        if (!attribute && familyFrames[index].getFamily != null)
        {
            ShowFamilyInfo(familyFrames[index].getFamily);
        }
    }

    #endregion

    #region Hunt Functions

    /// <summary>
    /// Does nothing with one page. Otherwise the page wraps in both directions; with 3 pages, next
    /// from 2 goes to 0 and previous from 0 goes to 2. After that the first frame is selected, the
    /// page is rebuilt and the page sound plays.
    /// </summary>
    public void PageButton(bool next)
    {
        if (totalPagesCount <= 1)
        {
            return;
        }

        if (next)
        {
            currentPage = (currentPage + 1) % totalPagesCount;
        }
        else
        {
            currentPage--;
            if (currentPage < 0)
            {
                currentPage = totalPagesCount - 1;
            }
        }

        SelectFrame(false, 0);

        Refresh();

        GlobalParameters.instance.PlayUISep(GlobalParameters.UISepTypes.ChangePage);
    }

    /// <summary>
    /// Switches to the hunt panel and fills it for one family: name, icon, benefit text, set bonus,
    /// grow cost, refund info and rank markers. Setting clearFamilyTime to -1 cancels any delayed
    /// clear still pending.
    /// </summary>
    public void ShowFamilyInfo(Profile_Family family)
    {
        huntPanel.SetActive(true);
        statsPanel.SetActive(false);

        clearFamilyTime = -1;
        currentlyTargetedFamily = family;

        familyNameText.text = LocalizationManager.GetTermTranslation(family.getNameTerm);
        familyIconImage.sprite = family.getIcon;

        Data_Talent talent = family.linkedTalent;
        int currentRank = PlayerData_Talents.instance.GetTalentRank(talent);
        // Ranks run from -1 (not acquired) to getMaxRanks - 1. With 3 max ranks, rank 2 counts as
        // maxed.
        bool is_maxRank = currentRank == talent.getMaxRanks - 1;

        if (!is_maxRank)
        {
            targetHuntGrowCost = family.linkedTalent.getRanksData[PlayerData_Talents.instance.GetTalentRank(currentlyTargetedFamily.linkedTalent) + 1].getHuntPointsRequired;
        }

        // A talent that is not acquired shows its rank 0 text as a highlighted preview, and the
        // grow tooltip stays visible.
        if (currentRank == -1)
        {
            huntGrowTooltip.SetActive(true);
            talentCurrentBenefitText.text = "<color=#FFAF1A>" + talent.GetRankText(0, false) + "</color>";
        }
        else
        {
            talentCurrentBenefitText.text = talent.GetRankText(currentRank, true);
            if (!is_maxRank)
            {
                huntGrowTooltip.SetActive(true);
            }
            else
            {
                huntGrowTooltip.SetActive(false);
            }
        }
        benefitTextInputizer.Refresh();

        currentlyTargetedSet = Character_CustomModule_PlayerController.instance.getCurrentlyEquippedArmorSet;
        if (currentlyTargetedSet != null && currentlyTargetedSet.AffectsTalent(talent))
        {
            setBonusIndicatorCarrier.SetActive(true);
            setBonusText.text = LocalizationManager.GetTermTranslation(setBonusTerm) + " (+" + currentlyTargetedSet.GetTalentModifyAmount(talent) + "%)";
        }
        else
        {
            setBonusIndicatorCarrier.SetActive(false);
        }

        growButton_isMaxRankCarrier.SetActive(is_maxRank);
        growButton_upgradeCostCarrier.SetActive(!is_maxRank);
        if (!is_maxRank)
        {
            // The cost is coloured by whether the current hunt points cover it.
            huntGrowCostText.text = "<color=#" + (PlayerData_Hunt.instance.getHuntPoints >= targetHuntGrowCost ? "E7753E" : "B7001A") + ">" + targetHuntGrowCost + "</color>";
        }

        // Refund is offered only for refundable talents that are already acquired. It shows the
        // refund point cost and the total hunt points that RefundCurrentFamilyTalent would return.
        if (talent.getCanRefund && currentRank >= 0)
        {
            refundTooltip.SetActive(true);
            refundCanvasGroup.alpha = 1;
            refundCostText.text = "<color=#" + (PlayerData_Hunt.instance.getRefundPoints > 0 ? "E7753E" : "B7001A") + ">1</color>";
            refundHuntAmountCarrier.SetActive(true);
            int amount = 0;
            for (int i = 0; i < currentRank + 1; i++)
            {
                amount += talent.getRanksData[i].getHuntPointsRequired;
            }
            refundHuntAmountText.text = "" + amount;
            // From rank 3 upward an extra line showing 1 is displayed; below that it is hidden.
            if (currentRank > 2)
            {
                refundAHuntAmountCarrier.SetActive(true);
                refundAHuntAmountText.text = "" + 1;
            }
            else
            {
                refundAHuntAmountCarrier.SetActive(false);
            }
        }
        else
        {
            refundCanvasGroup.alpha = 0.5f;
            refundTooltip.SetActive(false);
            refundCostText.text = "<color=#E7753E>1</color>";
            refundHuntAmountCarrier.SetActive(false);
            refundAHuntAmountCarrier.SetActive(false);
        }

        // Ranks beyond the talent's maximum are hidden. The compact rows get empty text and the
        // expanded rows get the rank text, and each row is also told whether that rank is reached
        // and whether it is the current one.
        for (int i = 0; i < talentRankInfos_expanded.Length; i++)
        {
            talentRankInfos[i].gameObject.SetActive(talent.getMaxRanks > i);
            talentRankInfos_expanded[i].gameObject.SetActive(talent.getMaxRanks > i);

            if (talent.getMaxRanks > i)
            {
                talentRankInfos[i].UpdateInfo("", currentRank >= i, currentRank == i);
                talentRankInfos_expanded[i].UpdateInfo(talent.GetRankText(i, false), currentRank >= i, currentRank == i);
            }
        }

        // Highlight placement runs in a coroutine, so the marker positions are set after a short
        // wait instead of inside this call.
        StartCoroutine(LateUpdateRankInfoGraphics(currentRank, is_maxRank, talent));
    }
    /// <summary>
    /// Restarts the highlight animations that are currently visible, waits 0.1 s, then places the
    /// current-rank highlight, the next-rank highlight and the arrow on the rank rows. A maxed
    /// talent hides the next-rank markers.
    /// </summary>
    private IEnumerator LateUpdateRankInfoGraphics(int talentRank, bool talentIsMaxRank, Data_Talent talent)
    {
        if (hunt_overview_rankInfo_currentRankHighlight.gameObject.activeSelf)
        {
            hunt_overview_rankInfo_currentRankHighlight.Play("Play", 0, 0);
        }
        if (hunt_overview_rankInfo_nextRankHighlight.gameObject.activeSelf)
        {
            hunt_overview_rankInfo_nextRankHighlight.Play("Play", 0, 0);
        }
        if (hunt_overview_rankInfo_nextRankArrow.gameObject.activeSelf)
        {
            hunt_overview_rankInfo_nextRankArrow.Play("Play", 0, 0);
        }

        // WaitForSeconds uses scaled time. The positions are read from talentRankInfos only after
        // this wait, not in the same frame as the SetActive calls in ShowFamilyInfo.
        yield return new WaitForSeconds(0.1f);

        // Not acquired: there is no current marker, the next marker sits on rank 0 and the arrow
        // is 30 units to its left.
        if (talentRank == -1)
        {
            hunt_overview_rankInfo_currentRankHighlight.gameObject.SetActive(false);

            hunt_overview_rankInfo_nextRankHighlight.gameObject.SetActive(true);
            hunt_overview_rankInfo_nextRankHighlight.transform.position = talentRankInfos[0].transform.position;
            hunt_overview_rankInfo_nextRankArrow.gameObject.SetActive(true);
            hunt_overview_rankInfo_nextRankArrow.transform.position = talentRankInfos[0].transform.position - Vector3.right * 30;
        }
        else
        {
            // Acquired: the current marker sits on the current rank. When not maxed, the next
            // marker sits on rank + 1 and the arrow is 30 units to the right of the current rank.
            hunt_overview_rankInfo_currentRankHighlight.gameObject.SetActive(true);
            hunt_overview_rankInfo_currentRankHighlight.transform.position = talentRankInfos[talentRank].transform.position;

            if (!talentIsMaxRank)
            {
                hunt_overview_rankInfo_nextRankHighlight.gameObject.SetActive(true);
                hunt_overview_rankInfo_nextRankHighlight.transform.position = talentRankInfos[talentRank + 1].transform.position;
                hunt_overview_rankInfo_nextRankArrow.gameObject.SetActive(true);
                hunt_overview_rankInfo_nextRankArrow.transform.position = talentRankInfos[talentRank].transform.position + Vector3.right * 30;
            }
            else
            {
                hunt_overview_rankInfo_nextRankHighlight.gameObject.SetActive(false);
                hunt_overview_rankInfo_nextRankArrow.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Instant mode drops the target and swaps back to the stats panel at once. Otherwise a clear
    /// is scheduled 0.2 s ahead, and a ShowFamilyInfo call within that window cancels it, so moving
    /// between frames does not flash the stats panel.
    /// </summary>
    public void ClearFamilyInfo(bool instant = false)
    {
        if (instant)
        {
            currentlyTargetedFamily = null;

            huntPanel.SetActive(false);
            statsPanel.SetActive(true);
        }
        else
        {
            clearFamilyTime = Time.time + 0.2f;
        }
    }
    /// <summary>
    /// Polled every Update. Once the scheduled time has passed, it does the same work as an instant
    /// clear and disarms itself.
    /// </summary>
    private void ClearFamilyInfoHandle()
    {
        if (clearFamilyTime == -1)
        {
            return;
        }
        if (Time.time > clearFamilyTime)
        {
            clearFamilyTime = -1;
            currentlyTargetedFamily = null;

            huntPanel.SetActive(false);
            statsPanel.SetActive(true);
        }
    }

    #endregion

    #region Grow Miscellaneous

    /// <summary>
    /// Checks before a grow hold starts. Nothing happens without a target, and the cost warning
    /// plays when the talent is maxed or the points are below targetHuntGrowCost. On success the
    /// fill and glow are reset to 0, shown, and the progress sound starts.
    /// </summary>
    public void StartGrowingHunt()
    {
        if (isGrowingHunt || currentlyTargetedFamily == null)
        {
            return;
        }

        // If maxed out
        if (PlayerData_Talents.instance.GetTalentRank(currentlyTargetedFamily.linkedTalent) == currentlyTargetedFamily.linkedTalent.getMaxRanks - 1)
        {
            huntGrowGraphic_costAnimator.Play("Warning", 0, 0);
            return;
        }

        // If not enough grow points
        if (PlayerData_Hunt.instance.getHuntPoints < targetHuntGrowCost)
        {
            huntGrowGraphic_costAnimator.Play("Warning", 0, 0);
            return;
        }

        isGrowingHunt = true;
        huntHoldProgress = 0;

        huntGrowGraphic_fillImage.fillAmount = 0;
        huntGrowGraphic_glowCanvasGroup.alpha = 0;
        huntGrowGraphic_fillImage.gameObject.SetActive(true);
        huntGrowGraphic_glowCanvasGroup.gameObject.SetActive(true);

        sound_growProgress.Play();
    }
    /// <summary>
    /// The progress sound is stopped only when the hold ends early. On completion progress is 1, so
    /// the sound keeps playing alongside the grow effect.
    /// </summary>
    public void StopGrowingHunt()
    {
        if (!isGrowingHunt)
        {
            return;
        }

        if (huntHoldProgress < 1)
        {
            sound_growProgress.Stop();
        }

        isGrowingHunt = false;
        huntHoldProgress = 0;

        huntGrowGraphic_fillImage.gameObject.SetActive(false);
        huntGrowGraphic_glowCanvasGroup.gameObject.SetActive(false);
    }

    #endregion

    #region Refund Miscellaneous

    /// <summary>
    /// Returns silently when the talent is not acquired or cannot be refunded. The cost warning
    /// plays when no refund points remain; one point is spent per refund.
    /// </summary>
    public void StartRefundingHunt()
    {
        if (isRefundingHunt)
        {
            return;
        }

        if (PlayerData_Talents.instance.GetTalentRank(currentlyTargetedFamily.linkedTalent) == -1 || !currentlyTargetedFamily.linkedTalent.getCanRefund)
        {
            return;
        }

        // Check if we have enough refund points
        if (PlayerData_Hunt.instance.getRefundPoints == 0)
        {
            huntRefundGraphic_costAnimator.Play("Warning", 0, 0);
            return;
        }

        isRefundingHunt = true;
        huntHoldProgress = 0;
        huntRefundGraphic_pse.gameObject.SetActive(true);

        huntRefundGraphic_fillImage.fillAmount = 0;
        huntRefundGraphic_glowCanvasGroup.alpha = 0;
        huntRefundGraphic_fillImage.gameObject.SetActive(true);
        huntRefundGraphic_glowCanvasGroup.gameObject.SetActive(true);

        sound_refundProgress.Play();
    }
    public void StopRefundingHunt()
    {
        if (!isRefundingHunt)
        {
            return;
        }

        huntRefundGraphic_pse.gameObject.SetActive(false);
        // As with grow, the sound is cut only if the hold ended before completion.
        if (huntHoldProgress < 1)
        {
            sound_refundProgress.Stop();
        }

        isRefundingHunt = false;
        huntHoldProgress = 0;

        huntRefundGraphic_fillImage.gameObject.SetActive(false);
        huntRefundGraphic_glowCanvasGroup.gameObject.SetActive(false);
    }

    #endregion

    #region Attributes

    /// <summary>
    /// A reset cannot start while attribute increases are pending, at level 0 or without enough
    /// refund points; the last case also plays the cost warning.
    /// </summary>
    public void StartResetingAttributes()
    {
        if (isResetingAttributes || isLevelupPending)
        {
            return;
        }

        // If level is 0 (unused attributes)
        if (PlayerData_Attributes.instance.getLevel == 0)
        {
            return;
        }

        // Check if we have enough refund points
        if (PlayerData_Hunt.instance.getRefundPoints < Character_CustomModule_PlayerAttributesHandler.instance.getResetAttributesCost)
        {
            resetAttGraphic_costAnimator.Play("Warning", 0, 0);
            return;
        }

        isResetingAttributes = true;
        resetAttProgress = 0;

        resetAttGraphic_fillImage.fillAmount = 0;
        resetAttGraphic_glowCanvasGroup.alpha = 0;
        resetAttGraphic_fillImage.gameObject.SetActive(true);
        resetAttGraphic_glowCanvasGroup.gameObject.SetActive(true);

        resetAttGraphic_fillAnimator.Play("Play");

        sound_resetProgress.Play();
    }
    /// <summary>
    /// Aborting before completion stops the sound. The fill animator always cross-fades back to
    /// Idle over 0.1 s.
    /// </summary>
    public void StopResetingAttributes()
    {
        if (!isResetingAttributes)
        {
            return;
        }

        if (resetAttProgress < 1)
        {
            sound_resetProgress.Stop();
        }

        isResetingAttributes = false;
        resetAttProgress = 0;

        resetAttGraphic_fillImage.gameObject.SetActive(false);
        resetAttGraphic_glowCanvasGroup.gameObject.SetActive(false);

        resetAttGraphic_fillAnimator.CrossFadeInFixedTime("Idle", 0.1f);
    }
    /// <summary>
    /// At the default speed of 0.5 the hold takes two seconds. On completion the hold is stopped
    /// first, then the reset runs and the page is rebuilt.
    /// </summary>
    private void HandleResetingAttributes()
    {
        if (!isResetingAttributes)
        {
            return;
        }

        resetAttProgress = Mathf.Min(resetAttProgress + resetAttHoldSpeed * Time.deltaTime, 1);
        resetAttGraphic_fillImage.fillAmount = resetAttProgress;
        resetAttGraphic_glowCanvasGroup.alpha = resetAttProgress;

        if (resetAttProgress >= 1)
        {
            StopResetingAttributes();
            ResetAttributesAction();
            Refresh();
        }
    }
    private void ResetAttributesAction()
    {
        // Pending increases are undone first, so the refund below covers only committed levels.
        if (isLevelupPending)
        {
            CancelAttributesIncrease();
        }

        int finalCost = 0;
        // Refunds the train cost of every level from 1 to the current level. Example: at level 3
        // the refund is cost(1) + cost(2) + cost(3).
        for (int i = 1; i < PlayerData_Attributes.instance.getLevel + 1; i++)
        {
            finalCost += PlayerData_Attributes.instance.GetTrainCostOfLevel(i);
        }

        // Both weapon slots are unequipped before the attributes reset.
        PlayerData_Inventory.instance.getEquippedItems.UnequipSlot(PlayerData_Inventory.EquipmentSlot.MainWeapon);
        PlayerData_Inventory.instance.getEquippedItems.UnequipSlot(PlayerData_Inventory.EquipmentSlot.SecondWeapon);

        PlayerData_Inventory.instance.ModifyCurrency(finalCost);
        // Removes as many refund point items as the reset cost, which StartResetingAttributes
        // already checked against the available points.
        PlayerData_Inventory.instance.RemoveItem(GlobalParameters.instance.getItemParameters.getRefundPointItem, Character_CustomModule_PlayerAttributesHandler.instance.getResetAttributesCost);

        PlayerData_Attributes.instance.ResetAllAttributes();

        resetAttEffectAnimator.Play("Play", 0, 0);
        sep_onReset.Play();
    }
    /// <summary>
    /// Records whether the reset button has focus. HandleInput reads this flag to drive the reset
    /// from Submit, or to abort the reset when focus leaves.
    /// </summary>
    public void SetResetButtonSelected(bool isSelected)
    {
        isResetButtonSelected = isSelected;
    }

    #endregion
}
