/*
 * Shows one talent in a grid slot: icon, localized name, bonus text for the current rank, rank
 * pips, and either the hunt-point cost of the next rank or a finished marker. SetTalent assigns
 * the talent and calls Refresh, and while enabled every talent-acquisition event refreshes it
 * again. A null talent shows the empty slot graphic and makes the slot non-interactable. Pointer
 * and selection events toggle the highlight, and click or submit plays the Press animation only
 * when Refresh found a further rank.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using I2.Loc;

[RequireComponent(typeof(Selectable))]
public class GUI_Menu_Grow_HuntFrame : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, IPointerClickHandler, ISubmitHandler
{

	[SerializeField] private Data_Talent talent;

	[Space(20)]
	[SerializeField] private GameObject graphicCarrier;
	[SerializeField] private GameObject slotGraphic;
	[SerializeField] private Image talentIconImage;

	[SerializeField] private GameObject isHighlightedGameObject;
	[SerializeField] private TextMeshProUGUI nameText;
	[SerializeField] private TextMeshProUGUI bonusText;

	[SerializeField] private GameObject upgradeCarrier;
	[SerializeField] private TextMeshProUGUI upgradeCostText;
	[SerializeField] private Color upgradeTextColor_canUpgrade;
	[SerializeField] private Color upgradeTextColor_canNotUpgrade;

	[SerializeField] private GameObject isFinishedCarrier;
	[SerializeField] private GameObject inProgressCarrier;

	[Space]
	[SerializeField] private Image[] rankImages;
	[SerializeField] private Sprite rankSprite_aquired;
	[SerializeField] private Sprite rankSprite_notAquired;

	private Selectable selectableComponent;
	private int currentTalentRank;
	private Animator anim;

	/// <summary>
	/// False until Refresh runs, so clicks before the first Refresh do nothing.
	/// </summary>
	private bool upgradeable;
	public Data_Talent getTalent { 
		get { return talent; } 
	}



	#region  === Awake/Destroy ============================================================ /

	/// <summary>
	/// Components are fetched on the first Refresh instead of in Awake.
	/// </summary>
	private bool didInit;

	private void OnEnable()
	{
		PlayerData_Talents.instance.delegate_talentAcquisition += OnTalentAquired;
	}

	private void OnDisable()
	{
		PlayerData_Talents.instance.delegate_talentAcquisition -= OnTalentAquired;
		// Cleared on disable so the slot does not reappear highlighted.
		isHighlightedGameObject.SetActive(false);
	}

	#endregion

	#region  === Content refresh ============================================================ /

	private void Refresh()
	{
		if (!didInit) {
			didInit = true;

			// Get comps
			anim = GetComponent<Animator>();
			selectableComponent = GetComponent<Selectable>();
		}

		if (talent != null) {
			// Graphics are swapped only when the slot changes between empty and filled.
			if (!graphicCarrier.activeSelf) {
				graphicCarrier.SetActive(true);
				slotGraphic.SetActive(false);
			}

			talentIconImage.sprite = talent.getUnlockedByFamily.getIcon;
			talentIconImage.transform.localScale = Vector3.one * talent.getUnlockedByFamily.getIconScale;
			talentIconImage.rectTransform.anchoredPosition = talent.getUnlockedByFamily.getIconPosition;

			// The rank behaves as zero-based: with 3 max ranks, rank 2 is finished, and rank 0
			// shows the cost stored at index 1.
			currentTalentRank = PlayerData_Talents.instance.GetTalentRank(talent);

			nameText.text = LocalizationManager.GetTermTranslation(talent.getUnlockedByFamily.getNameTerm);
			bonusText.text = talent.GetRankText(currentTalentRank);

			for (int i = 0; i < rankImages.Length; i++) {
				// Pips beyond max ranks are hidden, and pip i is lit when i ≤ rank; rank 1 of 3
				// lights pips 0 and 1.
				rankImages[i].gameObject.SetActive(talent.getMaxRanks > i);
				rankImages[i].sprite = currentTalentRank >= i ? rankSprite_aquired : rankSprite_notAquired;
			}

			if (currentTalentRank + 1 == talent.getMaxRanks) {
				upgradeCarrier.SetActive(false);
				isFinishedCarrier.SetActive(true);
				inProgressCarrier.SetActive(false);

				upgradeable = false;

			} else {
				upgradeCarrier.SetActive(true);
				isFinishedCarrier.SetActive(false);
				inProgressCarrier.SetActive(true);

				upgradeCostText.text = talent.getRanksData[currentTalentRank + 1].getHuntPointsRequired.ToString();

				// Colour only signals affordability; upgradeable stays true even when points are
				// short.
				if (PlayerData_Hunt.instance.getHuntPoints >= talent.getRanksData[currentTalentRank + 1].getHuntPointsRequired) {
					upgradeCostText.color = upgradeTextColor_canUpgrade;
				} else {
					upgradeCostText.color = upgradeTextColor_canNotUpgrade;
				}

				upgradeable = true;
			}

			selectableComponent.interactable = true;

		} else {
			selectableComponent.interactable = false;
			if (graphicCarrier.activeSelf) {
				graphicCarrier.SetActive(false);
				slotGraphic.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Refreshes on any acquisition, whichever talent it concerns.
	/// </summary>
	private void OnTalentAquired(Data_Talent talent, int newRank, int oldRank)
	{
		Refresh();
	}

	#endregion

	#region  === Inputs ============================================================ /

	public void OnPointerClick(PointerEventData eventData)
	{
		if (!upgradeable) {
			return;
		}

		// Only the left button triggers Press.
		if (eventData.button == PointerEventData.InputButton.Left) {
			OnLeftClick();
		}
	}

	private void OnLeftClick()
	{
		// anim is assigned on the first Refresh, and upgradeable can only become true there, so it
		// is set by the time this runs.
		anim.Play("Press");
	}

	public void OnSelect(BaseEventData eventData)
	{
		isHighlightedGameObject.SetActive(true);
	}

	public void OnDeselect(BaseEventData eventData)
	{
		isHighlightedGameObject.SetActive(false);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		isHighlightedGameObject.SetActive(true);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		isHighlightedGameObject.SetActive(false);
	}

    #endregion

    // ================================================================================== //

    #region  === External calls ============================================================ /

    public void SetTalent(Data_Talent talent)
	{
		// Refresh runs immediately, so the slot shows the new talent or the empty state at once.
		this.talent = talent;
		Refresh();
	}

    #endregion

    public void OnSubmit(BaseEventData eventData)
	{
		// Submit uses the same gate as a click but has no button check.
		if (!upgradeable) {
			return;
		}
		OnLeftClick();
	}
}
