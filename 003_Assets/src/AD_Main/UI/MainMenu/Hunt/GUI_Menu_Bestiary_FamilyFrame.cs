/*
 * Shows one creature family's slot in the bestiary or grow menu and forwards input to the matching
 * menu singleton. Refresh rebuilds it from hunt and talent data: hidden until the family is
 * exposed, then icon, frame style, notification badge, rank pips and armour-set highlights. It
 * runs when SetFamily assigns a family and on every talent acquisition while enabled. Grow frames
 * start and stop growing or refunding on left or right press and release; bestiary frames
 * highlight the grow note on left click or submit.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Selectable))]
public class GUI_Menu_Bestiary_FamilyFrame : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerClickHandler, ISubmitHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    [SerializeField] private bool isGrowFrame = false;
    /// <summary>
    /// Boss frames always use the hunt frame and never show rank pips.
    /// </summary>
    [SerializeField] private bool isBossFrame = false;
    [Space]

    [SerializeField] private Profile_Family family = null;
    [Space]

    [SerializeField] private GameObject graphicCarrier = null;
    [SerializeField] private GameObject slotGraphic = null;
    [SerializeField] private GameObject frame_generic = null;
    [SerializeField] private GameObject frame_hunt = null;

    [SerializeField] private Image familyIconImage = null;
    [SerializeField] private Transform isHighlightedTransform = null;

    [SerializeField] private GameObject ranksCarrier = null;
    [SerializeField] private GameObject notificationGameObject = null;
    [SerializeField] private Image[] ranks_full = null;
    [SerializeField] private GameObject[] ranks_empty = null;

    [Space]
    [SerializeField] private GameObject[] maxRankGraphics = null;
    [SerializeField] private GameObject[] fullSetEffects = null;

    private Selectable selectable;
    private bool didInit;
    private CharacterEquipmentHandler playerEquipmentHandler;

    public Profile_Family getFamily { get { return family; } }

    private void OnEnable()
    {
        // Subscribed only while enabled, so disabled frames are not refreshed by talent changes.
        PlayerData_Talents.instance.delegate_talentAcquisition += OnTalentAquired;
        isHighlightedTransform.gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        PlayerData_Talents.instance.delegate_talentAcquisition -= OnTalentAquired;
    }

    private void Refresh()
    {
        // The Selectable is fetched lazily here because Refresh can be reached through SetFamily
        // or the talent event; RequireComponent guarantees it exists.
        if (!didInit)
        {
            selectable = GetComponent<Selectable>();
            didInit = true;
        }

        if (PlayerData_Hunt.instance.IsFamilyExposed(family))
        {
            #region Hunt frame is revealed to the player
            if (!graphicCarrier.activeSelf)
            {
                // Initiate and show unlock graphic
                graphicCarrier.SetActive(true);
            }

            selectable.interactable = true;

            // Default frame is disabled as a talent frame will show up
            familyIconImage.sprite = family.getIcon;

            familyIconImage.transform.localScale = Vector3.one * family.getIconScale;
            familyIconImage.rectTransform.anchoredPosition = family.getIconPosition;

            // Exactly one of these two frames is active: the hunt frame for families with a talent
            // or for boss frames, the generic one otherwise.
            frame_generic.SetActive(family.linkedTalent == null && !isBossFrame);
            frame_hunt.SetActive(family.linkedTalent != null || (isBossFrame));

            notificationGameObject.SetActive(PlayerData_Hunt.instance.GetIsShowingNotification(family));

            if (family.linkedTalent != null)
            {
                // -1 means the talent is not acquired; ranks are zero-based, as the pip and
                // max-rank checks below show.
                int talentRank = PlayerData_Talents.instance.GetTalentRank(family.linkedTalent);

                // Don't show ranks if this is a boss frame, or if talent not aquired and enough hunts weren't done
                if (!isBossFrame && (talentRank > -1 || (talentRank == -1 && PlayerData_Hunt.instance.GetAbsorbCount(family) >= family.linkedTalent.getHuntsRequired)))
                {
                    // Reached for non-boss frames when the talent is owned, or unowned with
                    // absorbs at or above the hunts required. Example: 5 required, 5 absorbed,
                    // rank -1 shows the carrier but every pip stays hidden, since the loops below
                    // need rank != -1.
                    ranksCarrier.SetActive(true);

                    #region Set rank icons
                    for (int i = 0; i < ranks_empty.Length; i++)
                    {
                        // One empty slot per rank the talent has, capped by the array length;
                        // extra slots stay hidden.
                        ranks_empty[i].SetActive(talentRank != -1 && family.linkedTalent.getMaxRanks > i);
                    }

                    // All possible ranks of the family, even if not obtained
                    for (int i = 0; i < ranks_full.Length; i++)
                    {
                        // Every available rank gets a filled icon, tinted clear above the current
                        // rank. Example: 3 max ranks at rank 1 gives white, white, clear.
                        if (talentRank != -1 && family.linkedTalent.getMaxRanks > i)
                        {
                            ranks_full[i].gameObject.SetActive(true);
                            // Set the full icons to clear if current rank is not reached
                            ranks_full[i].color = (talentRank >= i) ? Color.white : Color.clear;
                        }
                        else
                        {
                            ranks_full[i].gameObject.SetActive(false);
                        }
                    }

                    foreach (var item in maxRankGraphics)
                    {
                        // Shown only at the last rank, max ranks minus one.
                        item.SetActive(talentRank == family.linkedTalent.getMaxRanks - 1);
                    }
                    #endregion
                }
                else
                {
                    ranksCarrier.SetActive(false);

                    foreach (var item in maxRankGraphics)
                    {
                        item.SetActive(false);
                    }
                }
                #region Set armor set effects

                foreach (var item in fullSetEffects)
                {
                    // Lit when the equipped armour set, if any, affects this talent, whether or
                    // not ranks are shown.
                    item.SetActive(Character_CustomModule_PlayerController.instance.getCurrentlyEquippedArmorSet != null && Character_CustomModule_PlayerController.instance.getCurrentlyEquippedArmorSet.AffectsTalent(family.linkedTalent));
                }
                #endregion
            }
            else
            {
                ranksCarrier.SetActive(false);

                foreach (var item in maxRankGraphics)
                {
                    item.SetActive(false);
                }

                foreach (var item in fullSetEffects)
                {
                    item.SetActive(false);
                }
            }
            #endregion
        }
        else
        {
            #region Default frame is revealed to the player
            // Only acts when the carrier is shown; a frame never exposed keeps its inspector
            // state, including interactable.
            if (graphicCarrier.activeSelf)
            {
                ///Previously unlocked but not anymore... unlikely.

                graphicCarrier.SetActive(false);
                frame_hunt.SetActive(false);
                selectable.interactable = false;

                foreach (var item in fullSetEffects)
                {
                    item.SetActive(false);
                }
            }
            #endregion
        }
    }

    private void OnTalentAquired(Data_Talent talent, int newRank, int oldRank)
    {
        // The talent and ranks are ignored; any acquisition refreshes every enabled frame.
        Refresh();
    }

    private void ShowInfo()
    {
        if (family == null) return;

        isHighlightedTransform.gameObject.SetActive(true);

        // If a notification was shown for the first time because of this, remove it
        if (notificationGameObject.activeSelf)
        {
            notificationGameObject.SetActive(false);
            PlayerData_Hunt.instance.ClearNotification(family);
        }

        // Only the grow menu's info is cleared again in HideInfo.
        if (isGrowFrame) GUI_Menu_GrowMenu.instance.ShowFamilyInfo(family);
        else GUI_Menu_BestiaryHandler.instance.ShowFamilyInfo(family);
    }

    private void HideInfo()
    {
        isHighlightedTransform.gameObject.SetActive(false);
        if (isGrowFrame) GUI_Menu_GrowMenu.instance.ClearFamilyInfo();
    }

    /// <summary>
    /// Navigation selection and mouse hover both show and hide info the same way.
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
        ShowInfo();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        HideInfo();
    }


    public void OnPointerEnter(PointerEventData eventData)
    {
        ShowInfo();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        HideInfo();
    }

    public void SetFamily(Profile_Family family)
    {
        this.family = family;
        // Refreshes at once so the frame matches the new family without waiting for a talent
        // event.
        Refresh();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (family == null) return;

        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // Grow frames ignore clicks; they act on press and release instead.
            if (!isGrowFrame) GUI_Menu_BestiaryHandler.instance.HighlightGrowNote();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (family == null) return;
        if (!isGrowFrame) return;

        // Each start here is ended by OnPointerUp with the same button.
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // Attempt to unlock and allocate talent points, or increment absorb count
            GUI_Menu_GrowMenu.instance.StartGrowingHunt();
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            // Attempt to return and refund talent points, or decrement absorb point
            GUI_Menu_GrowMenu.instance.StartRefundingHunt();
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (family == null) return;
        if (!isGrowFrame) return;

        if (eventData.button == PointerEventData.InputButton.Left)
        {
            GUI_Menu_GrowMenu.instance.StopGrowingHunt();
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            GUI_Menu_GrowMenu.instance.StopRefundingHunt();
        }
    }

    public void OnSubmit(BaseEventData eventData)
    {
        if (family == null) return;
        // Submit mirrors a bestiary frame's left click; grow frames ignore it.
        if (isGrowFrame) return;

        GUI_Menu_BestiaryHandler.instance.HighlightGrowNote();
    }
}
