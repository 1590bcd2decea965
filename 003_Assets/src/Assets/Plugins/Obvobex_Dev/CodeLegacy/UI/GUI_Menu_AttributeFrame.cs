/*
 * Shows one attribute's rank in a menu and spends currency to raise it when the frame is
 * left-clicked or submitted. On enable it subscribes to rank-change notifications and refreshes;
 * on disable it unsubscribes and hides the highlight. Refresh shows the rank minus a preview count
 * taken from the grow menu. It then switches between the maxed and available states, which decide
 * whether the frame is interactable and so whether clicks and submits go through. Hovering and
 * selection only toggle the highlight.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class GUI_Menu_AttributeFrame : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, ISubmitHandler
{
    [SerializeField]
    private Data_Attribute attribute;

    [Space]
    [SerializeField]
    private bool canPress = true;
    [SerializeField]
    private GameObject status_maxed = null;
    [Space]
    [SerializeField]
    private Image attributeIcon;
    [SerializeField]
    private TextMeshProUGUI rankText;

    [Space]
    [SerializeField]
    private GameObject highlightGameobject;
    [SerializeField]
    private GameObject canTrainIndicator;

    /// <summary>
    /// Static, so the 0.16 second press cooldown is shared by every attribute frame rather than
    /// kept per frame.
    /// </summary>
    private static float lastRankUpTime = 0f;
    private Animator anim;
    private Selectable selectableComponent;

    void Awake()
    {
        if (attribute == null)
        {
            // Frames with no attribute are hidden, since the icon setup and Refresh both read it.
            base.gameObject.SetActive(false);
        }
    }

    void OnEnable()
    {
        // Components are cached once, on the first enable. The frame starts non-interactable until
        // Refresh allows presses.
        if (selectableComponent == null)
        {
            selectableComponent = GetComponent<Selectable>();
            selectableComponent.interactable = false;
            anim = GetComponent<Animator>();
            attributeIcon.sprite = attribute.getIcon;
        }

        // Paired with the removal in OnDisable, so re-enabling the frame never adds the handler
        // twice.
        PlayerData_Attributes.instance.delegate_onAttributeRankChange += OnAttributeChange;
        Refresh();
    }

    void OnDisable()
    {
        PlayerData_Attributes.instance.delegate_onAttributeRankChange -= OnAttributeChange;
        highlightGameobject.SetActive(false);
    }

    private void Refresh()
    {
        int rank = PlayerData_Attributes.instance.GetAttributeRank(attribute);

        int preview = GUI_Menu_GrowMenu.instance.GetPreviewAttributeCount(attribute);
        // Example: a rank of 5 with a preview of 2 shows "3 (+2)", with the added part in green. A
        // preview of 0 shows only "3".
        rank -= preview;
        rankText.text = rank + (preview == 0 ? "" : " <color=green>(+" + preview + ")</color>");

        // The maxed check uses the full rank, not the rank minus the preview.
        if (PlayerData_Attributes.instance.GetAttributeRank(attribute) == attribute.getMaximumRank)
        {
            SetMaxed();
        }
        else
        {
            SetAvailable();
        }
    }

    private void OnAttributeChange(Data_Attribute attribute, int newRank)
    {
        Refresh();
    }

    private void SetAvailable()
    {
        status_maxed.SetActive(false);

        // Only this branch ever makes the frame interactable, so with canPress false clicks and
        // submits are always ignored.
        if (canPress == true)
        {
            if (PlayerData_Inventory.instance.getCurrencyAmount >= PlayerData_Attributes.instance.getTrainCurrencyCost)
                canTrainIndicator.SetActive(true);
            else
                canTrainIndicator.SetActive(false);

            selectableComponent.interactable = true;
        }
    }

    private void SetMaxed()
    {
        status_maxed.SetActive(true);
        canTrainIndicator.SetActive(false);
        selectableComponent.interactable = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!selectableComponent.IsInteractable())
        {
            return;
        }

        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnLeftClick();
        }
    }

    private void OnLeftClick()
    {
        // A press within 0.16 seconds of the last rank-up on any frame is dropped.
        if (Time.time - lastRankUpTime < 0.16f)
            return;

        if (PlayerData_Inventory.instance.getCurrencyAmount < PlayerData_Attributes.instance.getTrainCurrencyCost)
        {
            return;
        }

        lastRankUpTime = Time.time;
        anim.Play("Press");

        // The cost is deducted before the rank is raised, and the text and state are refreshed
        // afterwards.
        PlayerData_Inventory.instance.ModifyCurrency(-PlayerData_Attributes.instance.getTrainCurrencyCost);
        PlayerData_Attributes.instance.IncreaseAttributeRank(attribute);
        Refresh();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        highlightGameobject.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        highlightGameobject.SetActive(false);
    }

    public void OnSelect(BaseEventData eventData)
    {
        highlightGameobject.SetActive(true);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        highlightGameobject.SetActive(false);
    }

    public void OnSubmit(BaseEventData eventData)
    {
        if (!selectableComponent.IsInteractable())
        {
            return;
        }

        OnLeftClick();
    }
}
