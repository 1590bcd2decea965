/*
 * Runs a rebinding menu on top of Rewired. A button calls OpenKeybindSelector, which stores the
 * target action, map, pole and button, locks the main menu and shows the selector. Polling only
 * begins after WaitForKeyNeutrilize sees no input held. The HandleUpdate coroutine then polls the
 * keyboard or the active joystick every frame, depending on the current input type. The first
 * accepted press closes the selector, replaces the element map and refreshes the button. A
 * duplicate-binding check follows one frame later.
 */
using UnityEngine;
using Rewired;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;

public class GUI_Menu_ControlMapper : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it is null until this component's first Start has run.
    /// </summary>
    public static GUI_Menu_ControlMapper instance;

    /// <summary>
    /// Looked up on every access, so joystick polling always targets whichever controller the
    /// adapter reports as active at that moment.
    /// </summary>
    Controller currentController { get => RewiredInputAdapter.instance.getCurrentlyActiveController; }

    [SerializeField] GameObject keybindSelector;
    [SerializeField] TextMeshProUGUI keybindSelector_actionName;
    [SerializeField] TextMeshProUGUI keybindSelector_waitingText;
    [Space]
    [SerializeField] CanvasGroup mainContentCanvasGroup;
    [SerializeField] GameObject firstSelectedObject;
    [SerializeField] Transform[] showOnlyOnKeyboard;

    [Space]
    [SerializeField] GUI_Menu_ControlMapper_ActionInputButton[] allKeybindsButtons;
    [SerializeField] GameObject duplicateBindingWarning;

    [Space]
    [SerializeField] UnityEvent onClose;

    /// <summary>
    /// Stays false while the selector is waiting for held input to be released. This keeps the
    /// press that opened the selector from being captured as the new binding.
    /// </summary>
    bool isPollingForInput;

    /// <summary>
    /// Set together in OpenKeybindSelector and read by both poll methods when an assignment is
    /// made.
    /// </summary>
    InputAction targetAction;
    ActionElementMap targetActionElementMap;
    ControllerMap targetControllerMap;
    GUI_Menu_ControlMapper_ActionInputButton targetButton;
    Pole targetPole;

    ControllerPollingInfo currentPollingInfo;

    /// <summary>
    /// Invoked at the end of RestoreDefaults so subscribers can react to the reloaded maps.
    /// </summary>
    public delegate void Delegate_OnRestoreDefaultControls(); public Delegate_OnRestoreDefaultControls delegate_OnRestoreDefaultControls;

    /// <summary>
    /// Uses unscaled time, so the dot animation still advances while Time.timeScale is zero.
    /// </summary>
    float nextWaitTextUpdateTime;

    private void Start()
    {
        instance = this;
    }

    /// <summary>
    /// Started on every enable. The duplicate check repeats one frame after the immediate one in
    /// OnEnable, then the loop polls and animates each frame.
    /// </summary>
    IEnumerator HandleUpdate()
    {
        yield return null;
        CheckForDuplicates();

        while (true)
        {
            HandleInputPolling();
            UpdateWaitingText();
            yield return null;
        }
    }

    private void OnEnable()
    {
        UISelectionUtilities.instance.LateSelect(firstSelectedObject);
        duplicateBindingWarning.SetActive(false);

        // True only for the keyboard input type; keyboard-only elements are hidden for every other
        // type.
        bool isMouse = RewiredInputAdapter.getCurrentInputType == RewiredInputAdapter.InputType.Keyboard;
        foreach (var toShowOnlyOnKeyboard in showOnlyOnKeyboard)
        {
            toShowOnlyOnKeyboard.gameObject.SetActive(isMouse);
        }


        CheckForDuplicates();
        StartCoroutine(HandleUpdate());
    }

    private void OnDisable()
    {
        onClose.Invoke();
    }

    /// <summary>
    /// Skips saving when Rewired is not ready or has no user data store.
    /// </summary>
    public void Save()
    {
        if (ReInput.isReady && ReInput.userDataStore != null) ReInput.userDataStore.Save();
    }

    void UpdateWaitingText()
    {
        // Steps through "." to ".." to "..." and back to "." every 0.5 s; any other text is left
        // unchanged.
        if (!isPollingForInput || Time.unscaledTime < nextWaitTextUpdateTime) return;
        nextWaitTextUpdateTime = Time.unscaledTime + .5f;

        if (keybindSelector_waitingText.text == ".")
        {
            keybindSelector_waitingText.text = "..";
            return;
        }
        if (keybindSelector_waitingText.text == ".." )
        {
            keybindSelector_waitingText.text = "...";
            return;
        }
        if (keybindSelector_waitingText.text == "...")
        {
            keybindSelector_waitingText.text = ".";
            return;
        }
    }

    void HandleInputPolling()
    {
        if (!isPollingForInput) return;

        if (RewiredInputAdapter.getCurrentInputType == RewiredInputAdapter.InputType.Keyboard)
        {
            PollKeyboardForAssignment();
        }
        else
        {
            PollControllerForAssignment();
        }
    }

    public void OpenKeybindSelector(InputAction action, ActionElementMap actionMap, ControllerMap controllerMap, Pole pole, GUI_Menu_ControlMapper_ActionInputButton button)
    {
        // isPollingForInput stays false until this coroutine finds every key or joystick element
        // released.
        StartCoroutine(WaitForKeyNeutrilize());

        RewiredInputAdapter.ChangeControllerMapMode(RewiredInputAdapter.ControllerMapMode.None, true);
        mainContentCanvasGroup.interactable = false;
        keybindSelector.SetActive(true);

        if (action != null)
        {
            // Button actions show their descriptive name; axis actions show the positive or
            // negative name that matches the pole.
            keybindSelector_actionName.text = action.type == InputActionType.Button ? action.descriptiveName : (pole == Pole.Positive ? action.positiveDescriptiveName : action.negativeDescriptiveName);
        }

        targetAction = action;
        targetActionElementMap = actionMap;
        targetControllerMap = controllerMap;
        targetButton = button;
        targetPole = pole;
    }

    /// <summary>
    /// Rechecks every 0.1 s of real time until a check finds nothing held.
    /// </summary>
    IEnumerator WaitForKeyNeutrilize()
    {
        while (true)
        {
            bool someIsDown = false;
            if (RewiredInputAdapter.getCurrentInputType == RewiredInputAdapter.InputType.Keyboard)
            {
                foreach (var pollInfo in ReInput.controllers.Keyboard.PollForAllKeys())
                {
                    if (pollInfo.success)
                    {
                        someIsDown = true;
                        break;
                    }
                }
            }
            else if (ReInput.controllers.polling.PollControllerForFirstElement(ControllerType.Joystick, currentController.id).success)
            {
                someIsDown = true;
            }

            if (!someIsDown) break;
            yield return new WaitForSecondsRealtime(.1f);
        }

        isPollingForInput = true;
        yield break;
    }

    void CloseKeybindSelector()
    {
        isPollingForInput = false;
        RewiredInputAdapter.SetControllerModeOnNoPoll(RewiredInputAdapter.ControllerMapMode.Menu);
        mainContentCanvasGroup.interactable = true;
        keybindSelector.SetActive(false);

        // Delayed by a frame because the poll methods call targetButton.Refresh after this
        // returns. The check then compares the new input names.
        StartCoroutine(CheckForDuplicatesDelayed());
    }

    IEnumerator CheckForDuplicatesDelayed()
    {
        yield return null;
        CheckForDuplicates();
    }

    /// <summary>
    /// Only active buttons are compared, and "-" is never collected. For example, names A, -, -
    /// give no warning, while A, -, A does.
    /// </summary>
    void CheckForDuplicates()
    {
        bool hasDuplicate = false;

        System.Collections.Generic.List<string> collectedInputNames = new System.Collections.Generic.List<string>();
        foreach (var button in allKeybindsButtons)
        {
            if (!button.gameObject.activeSelf) continue;
            if (collectedInputNames.Contains(button.getInputName))
            {
                hasDuplicate = true;
                break;
            }
            else if (button.getInputName != "-")
            {
                collectedInputNames.Add(button.getInputName);
            }
        }

        duplicateBindingWarning.SetActive(hasDuplicate);
    }

    void PollKeyboardForAssignment()
    {
        // Reset each frame so success is false when no key qualifies.
        currentPollingInfo = new ControllerPollingInfo();

        foreach (var pollInfo in ReInput.controllers.Keyboard.PollForAllKeys())
        {
            // AltGr is never taken as a binding.
            if(pollInfo.keyboardKey != KeyCode.AltGr)
            {
                currentPollingInfo = pollInfo;
            }
        }

        if (!currentPollingInfo.success) return;

        CloseKeybindSelector();
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);

        // Escape closes the selector without changing the binding.
        if (currentPollingInfo.keyboardKey == KeyCode.Escape) return;

        // Overwrites the existing element map in place with the new key and no modifier keys.
        targetControllerMap.ReplaceElementMap(targetActionElementMap.id, targetAction.id, targetPole, currentPollingInfo.keyboardKey, ModifierKeyFlags.None);
        targetButton.Refresh();
    }

    void PollControllerForAssignment()
    {
        currentPollingInfo = ReInput.controllers.polling.PollControllerForFirstElementDown(ControllerType.Joystick, currentController.id);
        if (currentPollingInfo.success)
        {
            CloseKeybindSelector();
            // The pressed element's axis pole picks the axis range, and the old map's invert
            // setting is kept.
            targetControllerMap.ReplaceElementMap(targetActionElementMap.id, targetAction.id, targetPole, currentPollingInfo.elementIdentifierId, currentPollingInfo.elementType, currentPollingInfo.axisPole == Pole.Negative ? AxisRange.Negative : AxisRange.Positive, targetActionElementMap.invert);
            targetButton.Refresh();
        }
    }

    /// <summary>
    /// The keyboard gets its default maps, and each joystick of the system player gets the enabled
    /// "Gameplay"/"Default" map.
    /// </summary>
    public void RestoreDefaults()
    {
        ReInput.players.SystemPlayer.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
        foreach (var j in ReInput.players.SystemPlayer.controllers.Joysticks)
        {
            ReInput.players.SystemPlayer.controllers.maps.LoadMap(ControllerType.Joystick, j.id, "Gameplay", "Default", enabled:true);
        }

        delegate_OnRestoreDefaultControls?.Invoke();
    }
}
