/*
 * Drives one slot frame in the character selection menu. It shows a filled, empty or locked state
 * with localized level, area and play time text, and forwards hover, selection, click and submit
 * to the MainMenu_CharacterSelection singleton. Each event handler returns early unless the
 * selectable is interactable, so locked slots ignore input. characterIndex -1 and an empty file
 * name mark a slot without a character.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainMenu_CharacterSelection_Frame : MonoBehaviour, IPointerClickHandler, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler, ISubmitHandler
{
    [SerializeField] private GameObject isEmptryCarrier;
    [SerializeField] private GameObject isFilledCarrier;
    [SerializeField] private GameObject isLockedCarrier;
    [SerializeField] private TextMeshProUGUI levelText;
    [SerializeField] private TextMeshProUGUI areaText;
    [SerializeField] private TextMeshProUGUI playTimeText;
    [SerializeField] private Image zoneImage;
    [SerializeField] private GameObject onSelectedGraphic;

    /// <summary>
    /// Localization keys; singular or plural is chosen by whether the count equals 1.
    /// </summary>
    [TermsPopup("")]
    [SerializeField] private string levelTerm;
    [TermsPopup("")]
    [SerializeField] private string hourTerm;
    [TermsPopup("")]
    [SerializeField] private string minuteTerm;
    [TermsPopup("")]
    [SerializeField] private string hoursTerm;
    [TermsPopup("")]
    [SerializeField] private string minutesTerm;

    public string getCharacterFileName => characterFileName;
    private string characterFileName = "";
    private int characterIndex = -1;

    [SerializeField] private Selectable selectableComponent;
    /// <summary>
    /// Used for the area text when the saved area term is empty.
    /// </summary>
    [SerializeField, TermsPopup("")] private string firstAreaTerm;

    private void Awake()
    {
        // The highlight starts hidden and is hidden again on disable.
        onSelectedGraphic.SetActive(false);
    }
    private void OnDisable()
    {
        onSelectedGraphic.SetActive(false);
    }
    public void SetCharacterInfo(int atIndex, int charLevel, string areaTerm, Sprite areaImage, float playTime, string fileName)
    {
        characterIndex = atIndex;
        isFilledCarrier.SetActive(true);
        isEmptryCarrier.SetActive(false);
        isLockedCarrier.SetActive(false);

        levelText.text = LocalizationManager.GetTranslation(levelTerm) + " " + LocalizationManager.ReverseTextIfNessesary(charLevel + "");
        areaText.text = LocalizationManager.GetTranslation(areaTerm == "" ? firstAreaTerm : areaTerm);

        string playTimeResult = "";

        // Whole hours and leftover minutes, e.g. 3725 gives 1 and 2, shown as "1 hour, 2 minutes"
        // in translation; under one minute the text is empty.
        int hours  = (int)(playTime / 60 / 60);
        int minute = (int)(playTime / 60) - hours * 60;

        if (hours > 0)
        {
            playTimeResult = LocalizationManager.ReverseTextIfNessesary(hours + "") + " " + LocalizationManager.GetTranslation(hours == 1 ? hourTerm : hoursTerm);
        }
        // The comma appears only when both parts are shown, so exactly 3600 gives just the hour
        // part.
        if (hours > 0 && minute > 0)
        {
            playTimeResult += ", ";
        }
        if (minute > 0)
        {
            playTimeResult += LocalizationManager.ReverseTextIfNessesary(minute + "") + " " + LocalizationManager.GetTranslation(minute == 1 ? minuteTerm : minutesTerm);
        }

        playTimeText.text = playTimeResult;

        // A null sprite hides the zone image.
        if (areaImage != null)
        {
            zoneImage.gameObject.SetActive(true);
            zoneImage.sprite = areaImage;
        }
        else
        {
            zoneImage.gameObject.SetActive(false);
        }

        characterFileName = fileName;

        selectableComponent.interactable = true;
    }
    /// <summary>
    /// isSelectable chooses between the empty and locked visuals and sets interactability to match.
    /// </summary>
    public void SetEmpty(bool isSelectable)
    {
        characterIndex = -1;
        characterFileName = "";
        isFilledCarrier.SetActive(false);

        isEmptryCarrier.SetActive(isSelectable);
        isLockedCarrier.SetActive(!isSelectable);

        selectableComponent.interactable = isSelectable;
    }
    /// <summary>
    /// For an empty slot this passes -1.
    /// </summary>
    public void DeleteCharacter()
    {
        MainMenu_CharacterSelection.instance.DeleteCharacterIntention(characterIndex);
    }
    /// <summary>
    /// Selection and pointer enter both report this slot as selected and show the highlight.
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
        if (!selectableComponent.interactable) return;

        onSelectedGraphic.SetActive(true);
        MainMenu_CharacterSelection.instance.SelectCharacterFrame(characterIndex);
    }
    public void OnDeselect(BaseEventData eventData)
    {
        if (!selectableComponent.interactable) return;

        onSelectedGraphic.SetActive(false);
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!selectableComponent.interactable) return;

        MainMenu_CharacterSelection.instance.SelectCharacterFrame(characterIndex);
        onSelectedGraphic.SetActive(true);
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        if (!selectableComponent.interactable) return;

        onSelectedGraphic.SetActive(false);
    }
    /// <summary>
    /// Click and submit both pass the file name; an empty slot that is selectable passes an empty
    /// string.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (!selectableComponent.interactable) return;

        MainMenu_CharacterSelection.instance.ChooseCharacter(characterFileName);
    }
    public void OnSubmit(BaseEventData eventData)
    {
        if (!selectableComponent.interactable) return;

        MainMenu_CharacterSelection.instance.ChooseCharacter(characterFileName);
    }
    public void TryToDelete()
    {
        MainMenu_CharacterSelection.instance.DeleteCharacterIntention(characterIndex);
    }
}
