/*
 * Shows a list of localized dialog choices and reports the chosen index through a callback.
 * OpenDialogOptions fills the text slots, selects the first enabled choice, takes the player's
 * hard input block if nothing holds it, fades the HUD out and starts a coroutine that reads
 * Scroll, Submit and Cancel each frame. SelectOption ends that coroutine and undoes only the HUD
 * fade and input block this class applied, then calls the callback once. The grow menu methods
 * toggle a separate panel and hand back to the current checkpoint's dialog.
 */
using Rewired;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class GUI_DialogOptionsHandler : MonoBehaviour
{
    public static GUI_DialogOptionsHandler instance;

    #region Fields
    [SerializeField] private RectTransform selectionCursor;
    [SerializeField] private RectTransform selectionLegend;
    [SerializeField] private TextMeshProUGUI[] optionTexts;
    [SerializeField] private Color disabledTextColor;

    [Space]
    [SerializeField] private GameObject growMenu;

    private Color defaultTextColor;

    private Animator animator;

    private System.Action<int> onOptionSelectedCallback;
    private int currentlySelectedOption;
    private int optionsCount;
    private bool[] isTextEnabledArray;
    private string waitForButtonRelease = "";
    private bool didFadeHudOut, isActive, resumeControl;
    private Coroutine controlCoroutine;
    private Player rewired;
    /// <summary>
    /// Read before being replaced in OpenDialogOptions, so the value passed on one call decides
    /// whether the next dialog fades the HUD out; it starts true.
    /// </summary>
    private bool resetSettingsOnDialogOver = true;
    #endregion

    #region Properties
    public bool getIsActive { get { return isActive; } }
    /// <summary>
    /// One choice: term is a localization key, and a disabled choice is greyed and skipped when
    /// scrolling.
    /// </summary>
    [System.Serializable]
    public class TextOptions
    {
        public string term = "Talk";
        public bool isEnabled = true;
        public TextOptions(string text)
        {
            term = text;
            isEnabled = true;
        }
        public TextOptions(string text, bool isEnabled)
        {
            term = text;
            this.isEnabled = isEnabled;
        }
    }
    #endregion

    #region Unity Callbacks
    private void Awake()
    {
        instance = this;

        animator = GetComponent<Animator>();

        // The first slot's colour at startup becomes the colour for enabled choices.
        defaultTextColor = optionTexts[0].color;
    }
    #endregion

    #region Public Methods
    public void OpenDialogOptions(TextOptions[] options, System.Action<int> callback, bool doResetSettingsOnDialogOver = true)
    {
        isActive = true;
        onOptionSelectedCallback = callback;

        animator.Play("Fade In");



        // Example: 5 options with 4 slots gives 4; the fifth option is never shown or selectable.
        optionsCount = options.Length <= optionTexts.Length ? options.Length : optionTexts.Length;
        isTextEnabledArray = new bool[optionsCount];
        for (int i = 0; i < optionTexts.Length; i++)
        {
            if (options.Length > i)
            {
                optionTexts[i].gameObject.SetActive(true);
                optionTexts[i].text = I2.Loc.LocalizationManager.GetTermTranslation(options[i].term);
                isTextEnabledArray[i] = options[i].isEnabled;
                optionTexts[i].color = options[i].isEnabled ? defaultTextColor : disabledTextColor;
            }
            else
                optionTexts[i].gameObject.SetActive(false);
        }

        // Starting at -1 and scrolling down lands on the first enabled choice; if none is enabled,
        // the index stays -1.
        currentlySelectedOption = -1;
        Scroll(false);

        // resumeControl records whether this dialog set the block, so SelectOption only releases a
        // block it took itself.
        if (Character_CustomModule_PlayerController.instance.hardBlockInput)
        {
            resumeControl = false;
        }
        else
        {
            Character_CustomModule_PlayerController.instance.hardBlockInput = true;
            resumeControl = true;
        }

        if (resetSettingsOnDialogOver && GUIHandler.instance.isHudIn)
        {
            didFadeHudOut = true;
            GUIHandler.instance.FadeHudOut();
        }

        resetSettingsOnDialogOver = doResetSettingsOnDialogOver;

        controlCoroutine = StartCoroutine(HandleDialogInput());
    }

    /// <summary>
    /// Runs until SelectOption clears isActive; within a frame the buttons are checked in a fixed
    /// order.
    /// </summary>
    private IEnumerator HandleDialogInput()
    {

        // Delay options selection so last keypress can be released
        while (ReInput.players.SystemPlayer.GetAnyButton())
            yield return null;

        while (isActive)
        {
            if (RewiredInputAdapter.GetButtonDown("ScrollUp"))
                Scroll(true);
            if (RewiredInputAdapter.GetButtonDown("ScrollDown"))
                Scroll(false);
            if (RewiredInputAdapter.GetButtonDown("Submit"))
                SelectOption();
            if (RewiredInputAdapter.GetButtonDown("Cancel"))
                Cancel();

            yield return null;
        }

        controlCoroutine = null;
    }

    /// <summary>
    /// Treats the last shown choice as the cancel answer, enabled or not; with 3 options it reports
    /// 2.
    /// </summary>
    private void Cancel()
    {
        currentlySelectedOption = optionsCount - 1;
        SelectOption();
    }

    /// <summary>
    /// Walks one step at a time from the current index, skipping disabled choices, and stops at
    /// either end without wrapping. Example: enabled [yes, no, yes] at 0, scrolling down tests 1,
    /// skips it and selects 2; if nothing enabled is found, the selection is unchanged.
    /// </summary>
    private void Scroll(bool up)
    {
        int selectedIndex = currentlySelectedOption + (up ? -1 : 1);
        int finalIndex = -1;

        while(selectedIndex >= 0 && selectedIndex < optionsCount)
        {
            if(isTextEnabledArray[selectedIndex])
            {
                finalIndex = selectedIndex;
                break;
            }


            selectedIndex += up ? -1 : 1;
        }

        if(finalIndex != -1)
        {
            SelectIndex(finalIndex);
        }
    }

    private void SelectIndex(int index)
    {
        currentlySelectedOption = index;

        // The cursor keeps its x and takes the chosen text's y; the legend copies the cursor's
        // position.
        selectionCursor.anchoredPosition = new Vector2(selectionCursor.anchoredPosition.x, optionTexts[currentlySelectedOption].rectTransform.anchoredPosition.y);
        selectionLegend.anchoredPosition = selectionCursor.anchoredPosition;
    }

    /// <summary>
    /// Input handling stops before anything else, and the callback is dropped after its one call.
    /// </summary>
    private void SelectOption()
    {
        isActive = false;
        if(controlCoroutine != null)
        {
            StopCoroutine(controlCoroutine);
            controlCoroutine = null;
        }

        

        animator.Play("Fade Out");
        
        if (didFadeHudOut)
        {
            GUIHandler.instance.FadeHudIn();
            didFadeHudOut = false;
        }

        if (resumeControl)
        {
            StartCoroutine(ResumeControlDelay());
        }

        if (onOptionSelectedCallback != null)
        {
            // Receives -1 if Submit was pressed while no choice was enabled.
            onOptionSelectedCallback(currentlySelectedOption);
            onOptionSelectedCallback = null;
        }
    }

    IEnumerator ResumeControlDelay()
    {
        // WaitForSeconds uses scaled time, so this one-second delay stretches or stalls with
        // Time.timeScale.
        yield return new WaitForSeconds(1f);

        Character_CustomModule_PlayerController.instance.hardBlockInput = false;
    }

    /// <summary>
    /// Sets didFadeHudOut, and CloseGrowMenu does not fade the HUD back in, so the HUD returns on
    /// the next SelectOption.
    /// </summary>
    public void OpenGrowMenu()
    {
        growMenu.gameObject.SetActive(true);

        RewiredInputAdapter.SetCursorVisiblity(true);
        Character_CustomModule_PlayerController.instance.hardBlockInput = true;

        didFadeHudOut = true;
        GUIHandler.instance.FadeHudOut();
    }

    public void CloseGrowMenu()
    {
        growMenu.gameObject.SetActive(false);
        
        RewiredInputAdapter.SetCursorVisiblity(false);
        Character_CustomModule_PlayerController.instance.hardBlockInput = false;

        // Closing returns to the current checkpoint's dialog when that checkpoint can be found.
        CheckpointAltar checkpoint = CheckpointAltar.GetCheckpointById(SyncHandler.getGeneralData.getCurrentCheckpointID);
        if (checkpoint != null)
        {
            checkpoint.OpenDialogMenu();
        }
    }
    #endregion

}
