/*
 * Drives one teleport point button. SetTeleportInfo checks the area term against the saved list of
 * unlocked checkpoints, switches the locked and unlocked visuals, and translates the label. It
 * sets the area image only when unlocked and makes the Selectable interactable only then. Hover
 * and selection events show or hide a highlight graphic. Click and submit pass the stored area
 * term to the teleport menu. Every event handler ignores input while the point is locked or not
 * interactable.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//  Namespace  :   -
//  Class      :   GUI_Menu_TeleportMenu_PointFrame
//  Docs       :   n/a
//  Purpose    :   Handles events for teleport point buttons in the teleport menu.
public class GUI_Menu_TeleportMenu_PointFrame : MonoBehaviour, IPointerClickHandler, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler, ISubmitHandler
{
    #region FIELDS

    [SerializeField] private GameObject isUnlockedCarrier                      = null;
    [SerializeField] private GameObject isLockedCarrier                        = null;
    [SerializeField] private TMPro.TextMeshProUGUI areaText                    = null;
    [SerializeField] private Image zoneImage                                   = null;
    [SerializeField] private GameObject onSelectedGraphic                      = null;
    [SerializeField] private Selectable selectableComponent                    = null;

    /// <summary>
    /// Area term stored by SetTeleportInfo and passed on when the point is chosen.
    /// </summary>
    private string area;
    private bool isUnlocked;

    #endregion

    #region UNITY METHODS 
    private void Awake()
    {
        // The highlight starts hidden and is hidden again on disable, so the frame never reappears
        // still highlighted.
        onSelectedGraphic.SetActive(false);
    }

    private void OnDisable()
    {
        onSelectedGraphic.SetActive(false);
    }

    #endregion

    #region CLASS METHODS 

    public void SetTeleportInfo(string areaTerm)
    {
        // A point counts as unlocked only when its exact term is in the saved list of unlocked
        // checkpoints.
        isUnlocked = SyncHandler.getGeneralData.unlockedCheckpoints.Contains(areaTerm);
        isUnlockedCarrier.SetActive(isUnlocked);
        isLockedCarrier.SetActive(!isUnlocked);
        areaText.text = LocalizationManager.GetTranslation(areaTerm);
        if (isUnlocked)
            zoneImage.sprite = GlobalParameters.instance.getReferences.GetAreaImage(areaTerm);
        selectableComponent.interactable = isUnlocked;
        area = areaTerm;
    }

    /// <summary>
    /// Selection and pointer-enter show the highlight; deselection and pointer-exit hide it.
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
        if (!isUnlocked)
            return;
        if (!selectableComponent.interactable)
            return;
        onSelectedGraphic.SetActive(true);
    }
    public void OnDeselect(BaseEventData eventData)
    {
        if (!isUnlocked)
            return;
        if (!selectableComponent.interactable)
            return;
        onSelectedGraphic.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!isUnlocked)
            return;
        if (!selectableComponent.interactable)
            return;
        onSelectedGraphic.SetActive(true);
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        if (!isUnlocked)
            return;
        if (!selectableComponent.interactable)
            return;
        onSelectedGraphic.SetActive(false);
    }

    /// <summary>
    /// Mouse click and submit input both forward the stored area term to the teleport menu.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (!isUnlocked)
            return;
        if (!selectableComponent.interactable)
            return;
        GUI_Menu_TeleportMenu.instance.TeleportPointSelected(area);
    }

    public void OnSubmit(BaseEventData eventData)
    {
        if (!isUnlocked)
            return;
        if (!selectableComponent.interactable)
            return;
        GUI_Menu_TeleportMenu.instance.TeleportPointSelected(area);
    }

    #endregion
}
