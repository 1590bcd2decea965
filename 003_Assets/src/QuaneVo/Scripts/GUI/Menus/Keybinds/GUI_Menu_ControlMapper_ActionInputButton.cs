/*
 * Shows which Rewired controller element is bound to one named action in a keybind menu row, and
 * opens the rebinding selector when the row is clicked. Refresh walks the system player's
 * controller maps, keeps only those that fit the current input type, and takes the match that
 * comes after a set number of earlier matches with the same action and pole. Start subscribes to
 * input-type changes and to the control mapper's restore-defaults event, and both rerun Refresh.
 * ButtonPressed hands the found action, element map, controller map and pole to the control
 * mapper.
 */
using Rewired;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUI_Menu_ControlMapper_ActionInputButton : MonoBehaviour
{
    enum DisabledOnControllerType
    {
        None,
        Joystick,
        Keyboard
    }

    [SerializeField] string actionName;
    /// <summary>
    /// How many matching element maps to pass over before taking one: 0 takes the first match, 1
    /// the second.
    /// </summary>
    [SerializeField] int skipElements;
    [SerializeField] Pole pole;
    [SerializeField] bool isAlt;
    [SerializeField] DisabledOnControllerType disabledOnControllerType;
    /// <summary>
    /// While keyboard input is active, only controller maps of this type are searched.
    /// </summary>
    [SerializeField] ControllerType keyboardMapType = ControllerType.Keyboard;

    [Space]
    [SerializeField] [TermsPopup("")] string actionTerm;

    [Space]
    [SerializeField] TextMeshProUGUI actionNameText;
    [SerializeField] TextMeshProUGUI inputNameText;
    [SerializeField] UI_InputizeText inputizer;
    [SerializeField] Button controlButton;
    [SerializeField] GameObject isDisabledGraphic;

    string inputName;
    public string getInputName
    {
        get => inputName;
    }

    InputAction targetAction;
    ActionElementMap targetMap;
    ControllerMap currentControllerMap;

    private void Start()
    {
        RewiredInputAdapter.delegate_OnInputTypeChange += InputTypeChanged;
        GUI_Menu_ControlMapper.instance.delegate_OnRestoreDefaultControls += OnRestoreDefaults;

        Refresh();
    }

    public void Refresh()
    {
        // Resetting first means that when nothing matches, the row shows "-" and ButtonPressed
        // does nothing.
        inputNameText.text = "-";
        inputName = "-";
        targetAction = null;
        targetMap = null;

        int skippedElements = 0;

        foreach (ControllerMap controllerMap in ReInput.players.SystemPlayer.controllers.maps.GetAllMaps())
        {
            // Until a match overwrites it, this remembers the first joystick map seen, before any
            // filtering, and keeps it across later refreshes.
            if (currentControllerMap == null)
                if (controllerMap.controllerType == ControllerType.Joystick) currentControllerMap = controllerMap;

            // Keyboard input keeps only keyboard and mouse maps, and then only those of
            // keyboardMapType; any other input type drops keyboard, mouse and custom maps.
            if (RewiredInputAdapter.getCurrentInputType == RewiredInputAdapter.InputType.Keyboard && controllerMap.controllerType != ControllerType.Keyboard && controllerMap.controllerType != ControllerType.Mouse) continue;
            if (RewiredInputAdapter.getCurrentInputType != RewiredInputAdapter.InputType.Keyboard && (controllerMap.controllerType == ControllerType.Keyboard || controllerMap.controllerType == ControllerType.Mouse || controllerMap.controllerType == ControllerType.Custom)) continue;
            if (RewiredInputAdapter.getCurrentInputType == RewiredInputAdapter.InputType.Keyboard && keyboardMapType != controllerMap.controllerType) continue;

            foreach (ActionElementMap actionMap in controllerMap.AllMaps)
            {
                InputAction targetAction = ReInput.mapping.GetAction(actionMap.actionId);
                if (targetAction != null && targetAction.name != actionName) continue;
                if (actionMap.axisContribution != pole) continue;
                // The counter only rises for elements that passed the name and pole checks, and it
                // carries across maps.
                if (skippedElements != skipElements)
                {
                    skippedElements++;
                    continue;
                }

                inputName = actionMap.elementIdentifierName.Replace("+", "");
                // Keyboard input always shows plain text; other input types look up a sprite
                // index, and -1 falls back to text.
                int hashIndex = RewiredInputAdapter.getCurrentInputType == RewiredInputAdapter.InputType.Keyboard ? -1 : InputIconsHashtable.getHashtable.GetIconIndex(inputName);

                if (inputName == "None") inputName = "-";
                inputNameText.text = hashIndex == -1 ? inputName : "<size=18><sprite=" + hashIndex + ">";

                this.targetAction = targetAction;
                this.targetMap = actionMap;
                this.currentControllerMap = controllerMap;
                break;
            }

            // The search ends at the first map that produced a match.
            if (this.targetMap != null) break;
        }

        if (disabledOnControllerType != DisabledOnControllerType.None)
        {
            // Keyboard rows are disabled during keyboard input and Joystick rows during any other
            // input; returning early keeps the found binding but blocks clicks.
            if(disabledOnControllerType == DisabledOnControllerType.Keyboard && RewiredInputAdapter.getCurrentInputType == RewiredInputAdapter.InputType.Keyboard || disabledOnControllerType == DisabledOnControllerType.Joystick && RewiredInputAdapter.getCurrentInputType != RewiredInputAdapter.InputType.Keyboard)
            {
                controlButton.interactable = false;
                isDisabledGraphic.SetActive(true);
                return;
            }
            else
            {
                controlButton.interactable = true;
                isDisabledGraphic.SetActive(false);
            }
        }
        else if(!controlButton.interactable)
        {
            controlButton.interactable = true;
        }
    }

    public void ButtonPressed()
    {
        // Does nothing when Refresh found no binding for this row.
        if (targetMap == null) return;
        GUI_Menu_ControlMapper.instance.OpenKeybindSelector(targetAction, targetMap, currentControllerMap, pole, this);
    }

    void OnRestoreDefaults()
    {
        Refresh();
    }

    void InputTypeChanged(RewiredInputAdapter.InputType newInputType)
    {
        Refresh();
    }
}
