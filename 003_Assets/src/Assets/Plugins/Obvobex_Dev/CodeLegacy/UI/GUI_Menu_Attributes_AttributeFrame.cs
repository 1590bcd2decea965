/*
 * Shows one attribute's rank in a grow menu and turns clicks and submits into rank increase or
 * decrease requests on that menu. Refresh folds requests into one end-of-frame routine that reads
 * the stored rank and the menu's previewed amount, then marks the frame maxed or available. Only
 * the available path subscribes to rank-change events, which call Refresh again. Hovering and
 * selecting both highlight the frame and set the menu's preview attribute.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class GUI_Menu_Attributes_AttributeFrame : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, ISubmitHandler, IPointerClickHandler
{
    [SerializeField]
    private Data_Attribute attribute;

    [SerializeField]
    private bool canPress = true;
    [Space]
    [SerializeField]
    private TextMeshProUGUI attributeNameText;
    [SerializeField]
    private GameObject status_maxed;
    [SerializeField]
    private Image attributeIcon;
    [SerializeField]
    private TextMeshProUGUI rankText;
    [SerializeField]
    private TextMeshProUGUI previewAmountText;

    [SerializeField]
    private GameObject highlightGameobject;

    /// <summary>
    /// This field is static, so the 0.16 second click cooldown is shared by every attribute frame
    /// rather than kept per frame.
    /// </summary>
    private static float lastRankUpTime = 0f;
    private Animator anim;
    private Selectable selectableComponent;

    int attributeRank;
    int previewRank;
    Coroutine refreshDelay;

    void Awake()
    {
        if (attribute == null)
        {
            // Frames without an assigned attribute hide themselves, so the rest of the class can
            // assume attribute is set.
            base.gameObject.SetActive(false);
        }
    }

    void OnEnable()
    {
        // Components are cached once, and the frame stays non-interactable until the first refresh
        // decides whether it is maxed.
        if (selectableComponent == null)
        {
            selectableComponent = GetComponent<Selectable>();
            selectableComponent.interactable = false;
            anim = GetComponent<Animator>();
            attributeIcon.sprite = attribute.getLargeIcon;
        }
        Refresh();
    }

    void OnDisable()
    {
        PlayerData_Attributes.instance.delegate_onAttributeRankChange -= OnAttributeChange;
        highlightGameobject.SetActive(false);
        // Clearing the handle lets the next Refresh start a new routine even if the pending one
        // never finished.
        refreshDelay = null;
    }

    public void Refresh()
    {
        // While a refresh is pending, further calls do nothing, so several changes within one
        // frame produce a single update.
        if(refreshDelay == null)
            refreshDelay = StartCoroutine(RefreshRoutine());
    }

    private System.Collections.IEnumerator RefreshRoutine()
    {
        yield return new WaitForEndOfFrame();

        // Unsubscribing first keeps SetAvailable from adding its handler twice across repeated
        // refreshes.
        PlayerData_Attributes.instance.delegate_onAttributeRankChange -= OnAttributeChange;

        attributeRank = PlayerData_Attributes.instance.GetAttributeRank(attribute);
        previewRank = GUI_Menu_GrowMenu.instance == null ? 0 : GUI_Menu_GrowMenu.instance.GetPreviewAttributeCount(attribute);
        // The displayed rank leaves out previewed points; a stored rank of 5 with 2 previewed
        // shows "3" and "(+2)".
        attributeRank -= previewRank;
        rankText.text = "" + attributeRank;
        previewAmountText.text = previewRank == 0 ? "" : "(+" + previewRank + ")";

        // A frame counts as maxed only when nothing is previewed and the stored rank equals the
        // maximum.
        if (previewRank == 0 && PlayerData_Attributes.instance.GetAttributeRank(attribute) == attribute.getMaximumRank)
        {
            SetMaxed();
        }
        else
        {
            SetAvailable();
        }

        refreshDelay = null;
    }

    private void OnAttributeChange(Data_Attribute attribute, int newRank)
    {
        Refresh();
    }

    private void SetAvailable()
    {
        status_maxed.SetActive(false);
        attributeNameText.text = attribute.getAttributeName;

        if (canPress == true)
        {
            selectableComponent.interactable = true;
        }

        PlayerData_Attributes.instance.delegate_onAttributeRankChange += OnAttributeChange;
    }

    private void SetMaxed()
    {
        status_maxed.SetActive(true);
        selectableComponent.interactable = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!selectableComponent.IsInteractable()) return;

        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnLeftClick();
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            OnRightClick();
        }
    }

    private void OnLeftClick()
    {
        if (Time.time - lastRankUpTime < 0.16f)
            return;

        lastRankUpTime = Time.time;
        anim.Play("Press");

        // attributeRank plus previewRank gives back the rank read at the last refresh. With a
        // maximum of 10 and a rank of 10, no increase is requested, though the press animation and
        // cooldown still apply.
        if (attributeRank + previewRank >= attribute.getMaximumRank)
            return;

        GUI_Menu_GrowMenu.instance.AttributeButtonPress_Increase(attribute);
    }

    private void OnRightClick()
    {
        if (Time.time - lastRankUpTime < 0.16f)
            return;

        lastRankUpTime = Time.time;
        anim.Play("Press");
        GUI_Menu_GrowMenu.instance.AttributeButtonPress_Decrease(attribute);
    }

    private void Selected()
    {
        highlightGameobject.SetActive(true);
        GUI_Menu_GrowMenu.instance.SetPreviewAttribute(attribute);
    }

    private void Deselected()
    {
        highlightGameobject.SetActive(false);
        GUI_Menu_GrowMenu.instance.ClearPreviewAttribute();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Selected();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Deselected();
    }

    public void OnSelect(BaseEventData eventData)
    {
        Selected();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        Deselected();
    }

    public void OnSubmit(BaseEventData eventData)
    {
        if (!selectableComponent.IsInteractable())
        {
            return;
        }

        // With keyboard and mouse, submit does nothing here; other input types treat submit as a
        // left click.
        if (RewiredInputAdapter.getCurrentInputType == RewiredInputAdapter.InputType.KeyboardMouse)
            return;

        OnLeftClick();
    }
}
