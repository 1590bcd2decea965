/*
 * Runs a bestiary menu with three panels: index 0 lists minion families, 1 minibosses and 2
 * bosses. Awake loads every Profile_Family asset once. OnEnable starts on panel 0, page 0, selects
 * the first grid frame and starts an input-polling coroutine. Refresh rebuilds the list of exposed
 * families for the current panel, sorts it by expose time and fills the frames. ShowFamilyInfo
 * fills the detail area for one chosen family. SetPanel and PageButton change the shared
 * currentPanel and currentPage fields and then call Refresh, and each hunt absorb-count change
 * also triggers Refresh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using I2.Loc;

//  Project    :   Archaic Demon
//  Class      :   GUI_Menu_BestiaryHandler
//  Purpose    :   Handles the navigation of the different pages of enemies and hunt points, including 
//                 the infomation for each one, displayed in a grid structure.
public class GUI_Menu_BestiaryHandler : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it points at the most recently awakened handler.
    /// </summary>
    public static GUI_Menu_BestiaryHandler instance;

    [SerializeField] private Image familyIconImage                             = null;
    [SerializeField] private Image familyIconImage_boss                        = null;
    [SerializeField] private TextMeshProUGUI familyNameText                    = null;
    [SerializeField] private TextMeshProUGUI familyDescText                    = null;
    [SerializeField] private GameObject huntProgressCarrier_progressBar        = null;
    [SerializeField] private GameObject huntProgressCarrier_inProgress         = null;
    [SerializeField] private GameObject huntProgressCarrier_done               = null;
    [SerializeField] private TextMeshProUGUI familyHuntProgress_progressText   = null;
    [SerializeField] private TextMeshProUGUI familyHuntProgress_growGainInfo   = null;
    [SerializeField] private GameObject familyHuntProgress_isFullGlow          = null;
    [SerializeField] private Image familyHuntProgress_fillBar                  = null;
    [SerializeField] private TextMeshProUGUI huntPointsText                    = null;
    [SerializeField] private TextMeshProUGUI advancedHuntPointsText            = null;
    [SerializeField] private TextMeshProUGUI refundPointsText                  = null;
    [SerializeField] private TextMeshProUGUI talentCurrentBenefitText          = null;
    [SerializeField] private UI_InputizeText benefitTextInputizer              = null;
    [SerializeField] private GameObject huntProgressCarrier                    = null;
    [SerializeField] private GameObject huntInformationCarrier                 = null;
    [SerializeField] private GameObject talentInfoCarrier                      = null;
    [SerializeField] private GameObject setBonusIndicatorCarrier               = null;
    [SerializeField] private TextMeshProUGUI setBonusText                      = null;
    /// <summary>
    /// I2 localization term key, chosen in the inspector; its translation prefixes the armor set
    /// bonus line.
    /// </summary>
    [SerializeField, I2.Loc.TermsPopup] private string setBonusTerm;

    /// <summary>
    /// One slot per talent rank; ShowFamilyInfo hides the slots at or beyond the talent's
    /// getMaxRanks.
    /// </summary>
    [SerializeField] private GUI_Menu_Bestiary_TalentRankInfo[] talentRankInfos         = null;
    /// <summary>
    /// The panel 0 grid; its length is the page size, and SelectFrame always indexes into this
    /// array whatever panel is shown.
    /// </summary>
    [SerializeField] private GUI_Menu_Bestiary_FamilyFrame[] familyFrames               = null;
    /// <summary>
    /// Miniboss and boss frames have no paging: only the first N discovered families of that class
    /// are shown.
    /// </summary>
    [SerializeField] private GUI_Menu_Bestiary_FamilyFrame[] familyFrames_miniboss      = null;
    [SerializeField] private GUI_Menu_Bestiary_FamilyFrame[] familyFrames_boss          = null;
    [SerializeField] private Animator highlightGrowNoteAnimator                         = null;
    [Space]
    [SerializeField] private RectTransform nextPageButton                               = null;
    [SerializeField] private Image[] pageCountSprites                                   = null;
    [SerializeField] private Sprite pageIcon_current                                    = null;
    [SerializeField] private Sprite pageIcon_other                                      = null;
    [SerializeField] private TextMeshProUGUI pagesText                                  = null;
    [SerializeField] private GameObject nextControllerPageSelectable                    = null;
    [SerializeField] private GameObject previousControllerPageSelectable                = null;
    [SerializeField] private GameObject pagesCarrier                                    = null;
    /// <summary>
    /// Each animator's "Is In" bool marks the active panel; the array length is also the wrap bound
    /// in SetPanel.
    /// </summary>
    [SerializeField] private Animator[] panelButtons                                    = null;
    [SerializeField] private GameObject panelCarrier_bestiary                           = null;
    [SerializeField] private GameObject panelCarrier_miniboss                           = null;
    [SerializeField] private GameObject panelCarrier_boss                               = null;
    [SerializeField] private GameObject categorySpecificInfo_normal                     = null;
    [SerializeField] private GameObject categorySpecificInfo_boss                       = null;
    private bool currentlyShownInfoIsOverview;

    /// <summary>
    /// Starts at -1 so the first OnEnable's SetPanel(0) is not skipped by SetPanel's same-panel
    /// early return.
    /// </summary>
    private int currentPanel = -1;

    //  INTERNAL VARIABLES
    private List<Profile_Family> discoveredFamilies = new List<Profile_Family>();
    /// <summary>
    /// Loaded once in Awake; Refresh filters this array on every call.
    /// </summary>
    private Profile_Family[] allFamilies;
    /// <summary>
    /// Zero-based page of the panel 0 grid, reset to 0 on enable and on every panel change.
    /// </summary>
    private int currentPage;
    /// <summary>
    /// Only recomputed by Refresh while panel 0 is shown; at least 1 after that.
    /// </summary>
    private int totalPagesCount;
    /// <summary>
    /// Unscaled time of the last accepted HighlightGrowNote call, used for its one-second throttle.
    /// </summary>
    private float lastHighlightTime;
    private Data_ArmorSet currentlyTargetedSet;




    //  On script load
    void Awake()
    {
        // The handler is exposed through the static instance as soon as it loads.
        instance = this;

        // Loads every Profile_Family asset under a Resources folder at Profiles/Family.
        allFamilies = Resources.LoadAll<Profile_Family>("Profiles/Family");
        // The detail area stays hidden until a family is shown.
        ClearFamilyInfo();
    }


    //  When we're active, update
    void OnEnable()
    {
        // Every absorb-count change rebuilds the whole grid through OnHuntUpdated.
        PlayerData_Hunt.instance.delegate_onAbsorbCountChange += OnHuntUpdated;
        currentPage = 0;
        // If the panel is already 0, SetPanel would return early, so Refresh is called directly
        // instead.
        if (currentPanel != 0)
            SetPanel(0);
        else
            Refresh();

        //  Add controller input
        if (UISelectionUtilities.instance != null)
            SelectFrame(0);
        else
            StartCoroutine(EditorHotfix_LateSelect());

        // Input is polled by this coroutine rather than by Update.
        StartCoroutine(UpdateRoutine());
    }

    //  Clean up
    void OnDisable()
    {
        PlayerData_Hunt.instance.delegate_onAbsorbCountChange -= OnHuntUpdated;
    }


    //  Every frame, check inputs
    IEnumerator UpdateRoutine()
    {
        // Waits 0.1 s of real time before the first check, then checks once per frame at end of
        // frame; realtime waits ignore Time.timeScale.
        yield return new WaitForSecondsRealtime(0.1f);
        while (true)
        {
            yield return new WaitForEndOfFrame();
            HandleInput();
        }
    }


    //   Handle important kepresses:
    void HandleInput()
    {
        // Both Cancel and TalentTree close the menu.
        if (RewiredInputAdapter.GetButtonDown("Cancel"))
        { 
            GUI_ControlPanel.instance.CloseMenu();
        }
        if (RewiredInputAdapter.GetButtonDown("TalentTree"))
        {
            GUI_ControlPanel.instance.CloseMenu();
        }
        if (RewiredInputAdapter.GetButtonDown("NextCategory"))
        {
            // Clamped rather than wrapped: on panel 2, this passes 2 again and SetPanel returns
            // early. The same holds for panel 0 below.
            SetPanel(Mathf.Min(currentPanel + 1, 2));
        }
        if (RewiredInputAdapter.GetButtonDown("PreviousCategory"))
        {
            SetPanel(Mathf.Max(currentPanel - 1, 0));
        }
    }

    //EDITOR NEEDS THIS
    IEnumerator EditorHotfix_LateSelect()
    {
        // Waits one frame at a time until the selection utility exists, then selects the first
        // frame.
        while (UISelectionUtilities.instance == null)
        {
            yield return null;
        }
        SelectFrame(0);
    }

    /// <summary>
    /// Shows name, description and icon for an exposed family; for unexposed families it clears the
    /// detail area instead. On panel 0 it also shows talent state: hunt progress when the talent
    /// has no rank yet, rank slots and set bonus when it has.
    /// </summary>
    public void ShowFamilyInfo(Profile_Family family)
    {
        // The normal info block shows on panel 0, and the boss block on panels 1 and 2.
        categorySpecificInfo_normal.SetActive(currentPanel == 0);
        categorySpecificInfo_boss.SetActive(currentPanel == 1 || currentPanel == 2);
        if (PlayerData_Hunt.instance.IsFamilyExposed(family))
        {
            
            familyNameText.text = LocalizationManager.GetTermTranslation(family.getNameTerm);
            familyDescText.text = LocalizationManager.GetTermTranslation(family.getDescTerm);

            if (currentPanel == 0)
            {
                familyIconImage.gameObject.SetActive(true);
                familyIconImage.sprite = family.getIcon;

                // Each family profile supplies its own preview scale and offset.
                familyIconImage.transform.localScale = Vector3.one * family.getFullPreviewScale;
                familyIconImage.rectTransform.anchoredPosition = family.getFullPreviewOffset;

                highlightGrowNoteAnimator.gameObject.SetActive(currentPanel == 0);

                // A family with no linked talent goes to the else branch, which hides all talent
                // info.
                Data_Talent familyTalent = family.linkedTalent;
                if (familyTalent != null)
                {
                    talentInfoCarrier.SetActive(true);
                    int trackedRank = PlayerData_Talents.instance.GetTalentRank(familyTalent);

                    // A rank of -1 is handled as no rank yet, so hunt progress is shown instead of
                    // rank info.
                    if (trackedRank == -1)
                    {
                        huntInformationCarrier.gameObject.SetActive(false);
                        huntProgressCarrier.gameObject.SetActive(true);
                        // With zero absorbs, the progress bar and the done marker are hidden.
                        if (family.getAbsorbCount > 0)
                        {
                            huntProgressCarrier_progressBar.SetActive(true);
                            // Example: 3 absorbs of 10 required gives 0.3. Image.fillAmount clamps
                            // values above 1, so extra absorbs still show a full bar.
                            familyHuntProgress_fillBar.fillAmount = (float)family.getAbsorbCount / (float)family.linkedTalent.getHuntsRequired;
                            // Done once absorbs reach the requirement; for example, 10 required
                            // and 12 absorbed gives -2, so it counts as done.
                            if (family.linkedTalent.getHuntsRequired - family.getAbsorbCount <= 0)
                            {
                                huntProgressCarrier_inProgress.SetActive(false);
                                huntProgressCarrier_done.SetActive(true);
                                familyHuntProgress_isFullGlow.SetActive(true);
                                familyHuntProgress_growGainInfo.gameObject.SetActive(true);
                                familyHuntProgress_growGainInfo.text = familyTalent.GetSummaryText();
                                // The inputizer is refreshed after the summary text is replaced.
                                familyHuntProgress_growGainInfo.GetComponent<UI_InputizeText>().Refresh();
                            }
                            else
                            {
                                huntProgressCarrier_inProgress.SetActive(true);
                                huntProgressCarrier_done.SetActive(false);
                                familyHuntProgress_isFullGlow.SetActive(false);
                                familyHuntProgress_growGainInfo.gameObject.SetActive(false);
                                // Example text: "3/10". Min keeps the left number from exceeding
                                // the requirement.
                                familyHuntProgress_progressText.text = Mathf.Min(family.getAbsorbCount, family.linkedTalent.getHuntsRequired) + "/" + family.linkedTalent.getHuntsRequired;
                            }
                        }
                        else
                        {
                            huntProgressCarrier_progressBar.SetActive(false);
                            huntProgressCarrier_done.SetActive(false);
                        }
                    }
                    else
                    {
                        huntProgressCarrier.gameObject.SetActive(false);
                        huntInformationCarrier.gameObject.SetActive(true);

                        // Example: with trackedRank 1 and getMaxRanks 3, slots 0 and 1 are marked
                        // reached, slot 1 is current, slot 2 is not reached, and any further slots
                        // are hidden.
                        for (int i = 0; i < talentRankInfos.Length; i++)
                        {
                            talentRankInfos[i].gameObject.SetActive(familyTalent.getMaxRanks > i);
                            talentRankInfos[i].UpdateInfo("", trackedRank >= i, trackedRank == i);
                        }
                        talentCurrentBenefitText.text = familyTalent.GetRankText(trackedRank);
                        benefitTextInputizer.Refresh();

                        // The equipped armor set is read each time; the bonus line shows only if
                        // that set affects this talent.
                        currentlyTargetedSet = Character_CustomModule_PlayerController.instance.getCurrentlyEquippedArmorSet;
                        if (currentlyTargetedSet != null && currentlyTargetedSet.AffectsTalent(familyTalent))
                        {
                            setBonusIndicatorCarrier.SetActive(true);
                            // Example: the translated term followed by " (+15%)" for a modify
                            // amount of 15.
                            setBonusText.text = LocalizationManager.GetTermTranslation(setBonusTerm) + " (+" + currentlyTargetedSet.GetTalentModifyAmount(familyTalent) + "%)";
                        }
                        else
                        {
                            setBonusIndicatorCarrier.SetActive(false);
                        }
                    }
                }
                else
                {
                    huntProgressCarrier.gameObject.SetActive(false);
                    huntInformationCarrier.gameObject.SetActive(true);
                    talentInfoCarrier.SetActive(false);
                }
            }
            else if (currentPanel == 1 || currentPanel == 2)
            {
                // Boss panels only set the icon; the name and description were already filled
                // above.
                familyIconImage_boss.gameObject.SetActive(true);
                familyIconImage_boss.sprite = family.getIcon;

                familyIconImage_boss.transform.localScale = Vector3.one * family.getFullPreviewScale;
                familyIconImage_boss.rectTransform.anchoredPosition = family.getFullPreviewOffset;
            }
        }
        else
        {
            ClearFamilyInfo();
        }
    }

    /// <summary>
    /// Hides both icons and both info carriers and blanks the texts; the category-specific blocks
    /// are left as they are.
    /// </summary>
    public void ClearFamilyInfo()
    {
        familyIconImage.gameObject.SetActive(false);
        familyIconImage_boss.gameObject.SetActive(false);
        huntProgressCarrier.gameObject.SetActive(false);
        huntInformationCarrier.gameObject.SetActive(false);
        familyNameText.text = "";
        familyDescText.text = "";
    }
    
    /// <summary>
    /// Shows only the current panel's carrier, then rebuilds the discovered list, page indicators,
    /// point counts and frame contents.
    /// </summary>
    private void Refresh()
    {
        panelCarrier_bestiary.SetActive(currentPanel == 0);
        panelCarrier_miniboss.SetActive(currentPanel == 1);
        panelCarrier_boss.SetActive(currentPanel == 2);

        discoveredFamilies.Clear();
        foreach (Profile_Family family in allFamilies)
        {
            if (PlayerData_Hunt.instance.IsFamilyExposed(family))
            {
                // Each clause means "not this panel, or the matching class", so only the clause
                // for the current panel filters; on panel 1, only Miniboss families are kept.
                if ((currentPanel != 0 || family.getClassification == Profile_Family.Classification.Minion)
                && (currentPanel != 1 || family.getClassification == Profile_Family.Classification.Miniboss)
                && (currentPanel != 2 || family.getClassification == Profile_Family.Classification.Boss))
                    discoveredFamilies.Add(family);
            }
        }
        // Ascending expose time puts the earliest-exposed family first.
        discoveredFamilies = discoveredFamilies.OrderBy(x => x.getFamilyExposeTime).ToList();

        if (currentPanel == 0)
        {
            // Example: 13 families and 6 frames gives ceil(2.17) = 3 pages; 0 families still gives
            // 1 page.
            totalPagesCount = Mathf.Max(Mathf.CeilToInt(discoveredFamilies.Count / (float)familyFrames.Length), 1);
            if (totalPagesCount > 1)
            {
                pagesCarrier.SetActive(true);
                // Icons past the page count are hidden, and the icon at currentPage gets the
                // current-page sprite.
                for (int i = 0; i < pageCountSprites.Length; i++)
                {
                    if (i < totalPagesCount)
                    {
                        pageCountSprites[i].gameObject.SetActive(true);
                        pageCountSprites[i].sprite = (i == currentPage) ? pageIcon_current : pageIcon_other;
                    }
                    else
                        pageCountSprites[i].gameObject.SetActive(false);
                }
                // Moves the button 10 units lower per page, plus 10; with 3 pages, y is -40.
                nextPageButton.anchoredPosition = new Vector2(0f, (totalPagesCount * -10) - 10);
                pagesText.text = (currentPage + 1) + "/" + Mathf.Max(totalPagesCount, 1);
                // The next-page selectable is hidden on the last page, and the previous-page one
                // on the first.
                nextControllerPageSelectable.SetActive(totalPagesCount > 0 && !(currentPage == totalPagesCount - 1));
                previousControllerPageSelectable.SetActive(currentPage > 0);
            }
            else
            {
                pagesCarrier.SetActive(false);
            }

            huntPointsText.text = "" + PlayerData_Hunt.instance.getHuntPoints;
            advancedHuntPointsText.text = "" + PlayerData_Hunt.instance.getAdvancedHuntPoints;
            refundPointsText.text = "" + PlayerData_Hunt.instance.getRefundPoints;
            for (int i = 0; i < familyFrames.Length; i++)
            {
                // Example: on page 1 with 6 frames, frame 2 takes list index 8; an index past the
                // list gives null, an empty frame.
                int frameIndex = currentPage * familyFrames.Length + i;
                familyFrames[i].SetFamily(discoveredFamilies.Count > frameIndex ? discoveredFamilies[frameIndex] : null);
            }
        }

        // Frames of hidden panels are still filled from the same list: panel 1 fills the miniboss
        // frames, and any other panel value fills the boss frames.
        if (currentPanel == 1)
        {
            for (int i = 0; i < familyFrames_miniboss.Length; i++)
            {
                familyFrames_miniboss[i].SetFamily(i < discoveredFamilies.Count ? discoveredFamilies[i] : null);
            }
        }
        else
        {
            for (int i = 0; i < familyFrames_boss.Length; i++)
            {
                familyFrames_boss[i].SetFamily(i < discoveredFamilies.Count ? discoveredFamilies[i] : null);
            }
        }

        for (int i = 0; i < panelButtons.Length; i++)
        {
            panelButtons[i].SetBool("Is In", i == currentPanel);
        }
    }

    /// <summary>
    /// Going back lands on the last grid frame, and going forward lands on the first.
    /// </summary>
    public void PreviousPageControllerSelectableSelected()
    {
        PageButton(false);
        SelectFrame(familyFrames.Length - 1);
    }
    public void NextPageControllerSelectableSelected()
    {
        PageButton(true);
        SelectFrame(0);
    }
    /// <summary>
    /// The detail area changes only when the frame holds a family; an empty frame keeps the
    /// previous info.
    /// </summary>
    private void SelectFrame(int index)
    {
        UISelectionUtilities.instance.LateSelect(familyFrames[index].gameObject);
        if (familyFrames[index].getFamily != null)
        {
            ShowFamilyInfo(familyFrames[index].getFamily);
        }
    }

    //  Whenever we update an enemy count for hunting:
    void OnHuntUpdated(Profile_Family family, int newHuntCount)
    {
        // The family and count arguments are not used; the grid is simply rebuilt.
        Refresh();
    }


    /// <summary>
    /// Pages wrap around. With 3 pages, next from page 2 gives 0 and previous from page 0 gives 2.
    /// With a single page, nothing happens, including the sound.
    /// </summary>
    public void PageButton(bool next)
    {
        if (totalPagesCount <= 1)
            return;

        if (next)
            currentPage = (currentPage + 1) % totalPagesCount;
        else
        {
            currentPage--;
            if (currentPage < 0)
                currentPage = totalPagesCount - 1;
        }

        GlobalParameters.instance.PlayUISep(GlobalParameters.UISepTypes.ChangePage);
        SelectFrame(0);
        Refresh();
    }



    public void SetPanel(int panelIndex)
    {
        // This check runs before remapping, so passing 9000 while on panel 0 still refreshes.
        if (panelIndex == currentPanel)
            return;

        if (panelIndex == 9000)
            panelIndex = 0;
        // Out-of-range indices wrap: values of panelButtons.Length or more become 0, and negative
        // values become the last panel.
        if (panelIndex >= panelButtons.Length)
            panelIndex = 0;
        else if (panelIndex < 0)
            panelIndex = panelButtons.Length - 1;

        currentPanel = panelIndex;
        currentPage = 0;
        Refresh();
    }

    //  Highlights the note that allows the player to grow talents (Their current talent point
    //  gain rate).
    public void HighlightGrowNote()
    {
        // Throttled to once per second of unscaled time; each accepted call restarts "Highlight"
        // from its start on layer 0.
        if (Time.unscaledTime - lastHighlightTime < 1f)
            return;
        lastHighlightTime = Time.unscaledTime;
        highlightGrowNoteAnimator.Play("Highlight", 0, 0f);
    }
}
