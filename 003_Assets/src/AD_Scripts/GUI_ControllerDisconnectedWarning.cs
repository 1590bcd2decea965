/*
 * Shows a blocking warning whenever the input type switches to mouse, which is treated as the
 * controller going away. Opening it forces the control panel menu open, shows the cursor, focuses
 * the continue button and blocks input. A switch back to any other input type, or the continue
 * button, hides it and unblocks input. The global toggle is checked in both OnEnable and OnDisable
 * so the subscription is added and removed in pairs.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GUI_ControllerDisconnectedWarning : MonoBehaviour
{
    #region Static Fields
    /// <summary>
    /// Static so the state outlives this component; OnEnable reopens the warning if it was still
    /// up.
    /// </summary>
    private static bool isWarningActive;
    #endregion

    #region Private Fields
    [SerializeField] private GameObject warningGraphic;
    [SerializeField] private GameObject continueButton;
    #endregion

    #region Properties
    public static bool getIsWarningActive { get { return isWarningActive; } }
    #endregion

    #region Unity Callbacks
    void OnEnable()
    {
        if (!GlobalParameters.instance.getGeneralToggles.isControllerDisconnectedWarningActive)
            return;

        if (isWarningActive)
            OpenWarning();

        RewiredInputAdapter.delegate_OnInputTypeChange += OnControllerDisconnected;
    }
    void OnDisable()
    {
        if (!GlobalParameters.instance.getGeneralToggles.isControllerDisconnectedWarningActive)
            return;

        RewiredInputAdapter.delegate_OnInputTypeChange -= OnControllerDisconnected;
    }
    #endregion

    #region Public Functions
    void OnControllerDisconnected(RewiredInputAdapter.InputType newInputType)
    {
        if(newInputType == RewiredInputAdapter.InputType.Mouse)
        {
            OpenWarning();
        }
        else
        {
            CloseWarning();
        }
    }

    void OpenWarning()
    {
        isWarningActive = true;
        warningGraphic.SetActive(true);

        if(!GUI_ControlPanel.instance.getIsMenuOpen)
        {
            GUI_ControlPanel.instance.ToggleInventory();
        }

        RewiredInputAdapter.SetCursorVisiblity(true);
        UISelectionUtilities.instance.LateSelect(continueButton);

        RewiredInputAdapter.BlockInput(true);
    }

    void CloseWarning()
    {
        isWarningActive = false;
        warningGraphic.SetActive(false);

        RewiredInputAdapter.BlockInput(false);
    }

    public void ContinueButton()
    {
        CloseWarning();
    }
    #endregion
}
