/*
 * Upgrade menu window: opening shows it, hard-blocks the player controller's input and shows the
 * cursor when no joystick is connected; Cancel or a direct call closes it and runs the stored
 * callback.
 */
using UnityEngine;

public class GUI_Menu_UpgradeWindow : MonoBehaviour
{
    public static GUI_Menu_UpgradeWindow instance;

    [SerializeField] private GameObject graphicCarrier;

    private System.Action onUpgradeEndCallback;
    private bool isOpen;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        // Read through the adapter, so blocked adapter input stops Cancel closing.
        if (isOpen && RewiredInputAdapter.GetButtonDown("Cancel"))
        {
            CloseUpgradeMenu();
        }
    }

    public void OpenUpgradeMenu(System.Action onUpgradeOverCallback)
    {
        onUpgradeEndCallback = onUpgradeOverCallback;
        graphicCarrier.SetActive(true);
        Character_CustomModule_PlayerController.instance.hardBlockInput = true;
        if (!RewiredInputAdapter.isControllerConnected)
        {
            RewiredInputAdapter.SetCursorVisiblity(true);
        }
        isOpen = true;
    }

    public void CloseUpgradeMenu()
    {
        isOpen = false;
        graphicCarrier.SetActive(false);
        if (onUpgradeEndCallback != null)
        {
            onUpgradeEndCallback();
            // Cleared so a repeated close does not run it twice.
            onUpgradeEndCallback = null;
        }
    }
}
