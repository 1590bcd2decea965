/*
 * Turns Unity UI pointer and navigation events into UnityEvents set in the inspector, so hovering
 * acts like selecting and clicking acts like submitting. Each handler first checks the Selectable
 * on the same object, if there is one, and does nothing while it is not interactable. IsSelected
 * records that onSelect fired without a matching onDeselect, so disabling the object can still
 * raise onDeselect.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIInteractionHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, IPointerClickHandler, ISubmitHandler, ICancelHandler
{
    private Selectable selectable;

    /// <summary>
    /// Blocks only submit and click; select, deselect and cancel still fire while the slot is
    /// locked.
    /// </summary>
    [SerializeField, Tooltip("Disables player interaction to this slot.")] 
    private bool isSlotLocked = false;

    [Space()]
    public UnityEvent onSubmit;
    public UnityEvent onCancel;
    [Space()]
    public UnityEvent onSelect;
    public UnityEvent onDeselect;

    private bool IsSelected;

    void Awake()
    {
        // Null when the object has no Selectable, in which case every handler skips the
        // interactable check.
        selectable = gameObject.GetComponent<Selectable>(); //Set the UI component placed on this gameObject component
    }

    public void OnSelect(BaseEventData eventData)
    {
        if(selectable != null)
        {
            if (!selectable.IsInteractable())
                return;
        }

        IsSelected = true;
        onSelect.Invoke();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (selectable != null)
        {
            if (!selectable.IsInteractable())
                return;
        }

        IsSelected = false;
        onDeselect.Invoke();
    }

    #region Input Events
    public void OnPointerEnter(PointerEventData eventData)
    {
        OnSelect(eventData);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OnDeselect(eventData);      
    }

    public void OnSubmit(BaseEventData eventData)
    {
        if (selectable != null)
        {
            if (!selectable.IsInteractable())
                return;
        }

        if (isSlotLocked)
            return;

        onSubmit.Invoke();       
    }

    public void OnCancel(BaseEventData eventData)
    {
        if (selectable != null)
        {
            if (!selectable.IsInteractable())
                return;
        }

        onCancel.Invoke();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        OnSubmit(eventData);
    }
    #endregion

    /// <summary>
    /// Raises onDeselect only when this object was selected, so listeners are not left showing a
    /// selection on a disabled object.
    /// </summary>
    public void OnDisable()
    {
        if (!IsSelected)
            return;

        IsSelected = false;
        onDeselect.Invoke();
    }
}
