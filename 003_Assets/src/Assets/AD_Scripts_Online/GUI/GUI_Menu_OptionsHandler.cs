using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUI_Menu_OptionsHandler : MonoBehaviour
{
    public static GUI_Menu_OptionsHandler instance;

    [SerializeField] private GameObject[] menus;
    [SerializeField] private GameObject[] panels;
    private int currentPanel = -1;

    [Space]
    [SerializeField] private GameObject testOptionsButton;

    public bool blockCancelButton;
    private int currentMenu = 0;

    void Awake()
    {
        instance = this;
    }

    private void OnEnable()
    {
        // Go back to the first menu
        this.currentMenu = 0;
        OpenMenu(0);

        // Do test mode button
        testOptionsButton.SetActive(GlobalParameters.instance.getGeneralToggles.enableTestOptionsMenu && GameHandler.instance.testMode);

        // Update coroutine
        StartCoroutine(UpdateRoutine());
    }

    private void OnDisable()
    {
        this.blockCancelButton = false;
    }

    // Update coroutine.
    private IEnumerator UpdateRoutine()
    {
        while (true)
        {
            yield return new WaitForEndOfFrame();

            // Input handle.
            HandleInput();
        }
    }

    // Input handle.
    private void HandleInput()
    {
        // Cancel button.
        if (!this.blockCancelButton && RewiredInputAdapter.GetButtonDown("Cancel"))
        {
            // Is inside a panel. Close it.
            if (this.currentPanel != -1)
            {
                if (this.currentMenu == 0)
                    GUI_ControlPanel.instance.CloseMenu();
                else
                    ClosePanel();
            }
            // Is not inside a panel?
            else
            {
                // Is in second or greater menu, go back to previous menu.
                if (this.currentMenu > 0)
                {
                    OpenMenu(this.currentMenu - 1);
                }
                else // Is in first menu, close options menu.
                {
                    // Close this menu.
                    GUI_ControlPanel.instance.CloseMenu();
                }
            }
        }
    }

    public void OpenMenu(int index)
    {
        // Update menu index.
        this.currentMenu = index;

        // Close opened panels.
        if (this.currentPanel != -1)
        {
            this.panels[this.currentPanel].SetActive(false);
            this.currentPanel = -1;
        }

        // Update.
        for (int i = 0; i < this.menus.Length; i++)
        {
            this.menus[i].SetActive(i == this.currentMenu);
        }
    }
    public void OpenPanel(int index)
    {
        // Deactivate all the menus.
        for (int i = 0; i < this.menus.Length; i++)
        {
            this.menus[i].SetActive(false);
        }

        // Activate panel.
        this.panels[index].SetActive(true);
        this.currentPanel = index;
    }
    public void ClosePanel()
    {
        // Return to current menu.
        OpenMenu(this.currentMenu);
    }
}
