/*
 * Shows one talent as a node in the talent tree menu, switching its graphics among learned,
 * in-progress and undiscovered states, and sends hover and selection to a shared info panel. While
 * enabled it listens to PlayerData_Talents' acquisition delegate and recomputes its state on
 * enable and after each acquisition. Refresh also sets showScrolloverInfo, which gates only
 * pointer-enter.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Selectable))]
public class GUI_Menu_Tree_Talent : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
	#region General variables
	[SerializeField] private Data_Talent talent = null;
	#endregion

	#region General graphics
	[Space]
	[SerializeField] private GameObject graphicCarrier = null;
	[SerializeField] private GameObject status_inProgress = null;
	[SerializeField] private GameObject status_learned = null;
	#endregion

	#region Talent specific graphics
	[Space]
	[SerializeField] private Image talentIcon = null;
	[SerializeField] private Transform isHighlightedTransform;
	#endregion

	#region Animation variables
	private Animator anim;
	#endregion

	#region Info variables
	private bool showScrolloverInfo = false;
	#endregion

	private void Awake()
    {
        _ = talent != null;
        anim = gameObject.GetComponent<Animator>();
    }

    #region Refresh methods
    private void OnEnable()
    {
		// Subscribing here and unsubscribing in OnDisable means a hidden node is not refreshed and
		// is not kept in the singleton's delegate list.
		PlayerData_Talents.instance.delegate_talentAcquisition += OnTalentAquired;

		Refresh();
	}
	private void OnDisable()
	{
		PlayerData_Talents.instance.delegate_talentAcquisition -= OnTalentAquired;
	}

	/// <summary>
	/// The checks run in order: a learned talent wins even if its family has been absorbed.
	/// Otherwise an absorb count above zero means in progress. A talent with no unlocking family
	/// can only be learned or undiscovered.
	/// </summary>
	private void Refresh()
    {
		//If already learnt
		if (PlayerData_Talents.instance.IsTalentAquired(talent)) SetStatus_Learnt();
		//Was in progress
		else if (talent.getUnlockedByFamily != null && PlayerData_Hunt.instance.GetAbsorbCount(talent.getUnlockedByFamily) > 0) SetStatus_InProgress();
		//Never hunted
		else SetStatus_Undiscovered();
	}
	/// <summary>
	/// The talent parameter hides the field, but Refresh reads the field, so every node
	/// re-evaluates its own talent on any acquisition.
	/// </summary>
	private void OnTalentAquired(Data_Talent talent, int newRank, int oldRank)
	{
		Refresh();
	}

	private void SetStatus_InProgress()
	{
		graphicCarrier.SetActive(true);
		status_learned.SetActive(false);
		status_inProgress.SetActive(true);
		showScrolloverInfo = true;
	}
	private void SetStatus_Learnt()
	{
		graphicCarrier.SetActive(true);
		status_learned.SetActive(true);
		status_inProgress.SetActive(false);
		showScrolloverInfo = true;
	}
	private void SetStatus_Undiscovered()
	{
		// Hiding the carrier hides both status objects with it, so they are left untouched.
		graphicCarrier.SetActive(false);
		showScrolloverInfo = false;
	}
	#endregion

	public void OnPointerClick(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Left)
			OnClick();
	}

    private void OnClick()
    {

    }

	private void ShowInfo()
	{
        GUI_Menu_TreeHandler.instance.ShowTalentInfo(talent);
    }
	private void HideInfo()
	{
        GUI_Menu_TreeHandler.instance.ClearTalentInfo();
    }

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
		if (!showScrolloverInfo)
			return;

		ShowInfo();
	}
	/// <summary>
	/// Exit clears the panel even when enter returned early and showed nothing.
	/// </summary>
	public void OnPointerExit(PointerEventData eventData)
	{
		HideInfo();
	}
}
