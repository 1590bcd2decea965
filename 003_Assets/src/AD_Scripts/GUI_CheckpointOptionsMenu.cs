/*
 * Runs the checkpoint menu. OpenMenu shows the graphic, blocks player movement, fills in the
 * localized area names and returns to the main view. It also shows the upgrade and teleport
 * buttons only when their talents have rank zero or above, and selects a starting button for
 * non-mouse input. OpenPanel swaps the main view for a sub-panel, except index 1, which hands
 * control to the upgrade window and comes back through UpgradeWaitCallback. Cancel closes the menu
 * only while it is active and no sub-panel is open, and CloseMenu by default frees movement and
 * leaves the current checkpoint.
 */
using Rewired;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class GUI_CheckpointOptionsMenu : MonoBehaviour
{
    #region Fields
    public static GUI_CheckpointOptionsMenu instance;
    
    [SerializeField] private GameObject	graphicCarrier;
    [SerializeField] private GameObject[] panelCarriers;
    [SerializeField] private Button[]	panelButtons;
    [SerializeField] private Button 	leaveButton;
    [SerializeField] private TextMeshProUGUI areaNameText, areaNameText_growPanel;
    [SerializeField] private GameObject menuCarrier;
    [SerializeField, TermsPopup] private string term_grow;

    [Space]
    [SerializeField] private Data_Talent talentRequired_upgrade;
    [SerializeField] private Data_Talent talentRequired_teleport;

    /// <summary>
    /// -1 means the main view is showing; any other value is the index passed to OpenPanel and
    /// makes HandleInput ignore Cancel.
    /// </summary>
    private int currentlyOpenPanel = -1;
    
    private Animator animator;
    /// <summary>
    /// Set by OpenMenu and cleared by CloseMenu; it makes a repeated call to either do nothing and
    /// stops Update from reading input while the menu is closed.
    /// </summary>
    private bool isActive;


    [System.Serializable]
    private struct Panel
    {
        public GameObject carrier;
        public GameObject[] enableOnActive;
        public GameObject[] disableOnActive;
        public GameObject selectOnActive;
    }


    #endregion

    #region Unity Callbacks
    
    private void Awake()
    {
        instance = this;

        animator = GetComponent<Animator>();
    }

    private void Update()
    {
        if (!isActive)
            return;

        HandleInput();
    }
    #endregion

    #region Public Functions

    private void HandleInput()
    {
        if (RewiredInputAdapter.GetButtonDown("Cancel") && currentlyOpenPanel == -1)
        {
            CloseMenu();
        }
    }

    public void OpenPanel(int index)
    {
        // ClosePanels resets the index to -1 and shows the main view, so both are overwritten
        // right after; for index 1 no entry of panelCarriers is touched.
        ClosePanels();

        currentlyOpenPanel = index;

        if (index == 1)
        {
            // "Upgrade" button - special case
            GUI_Menu_UpgradeWindow.instance.OpenUpgradeMenu(UpgradeWaitCallback);
        }
        else
        {
            panelCarriers[index].SetActive(true);
        }

        menuCarrier.SetActive(false);
    }

    public void ClosePanels()
    {
        foreach (var panel in panelCarriers)
        {
            if(panel != null)
            {
                if (panel.activeSelf)
                    panel.SetActive(false);
            }
        }

        currentlyOpenPanel = -1;

        menuCarrier.SetActive(true);
    }

    public void OpenMenu()
    {
        if (isActive)
            return;

        isActive = true;

        graphicCarrier.gameObject.SetActive(true);
        animator.Play("Fade In");

        GUI_ControlPanel.instance.DisablePlayerMovements();

        areaNameText.text = LocalizationManager.GetTranslation(SyncHandler.getGeneralData.currentAreaNameTerm);
        // Shows the grow term's translation, a spaced dash, then the area name just written to
        // areaNameText.
        areaNameText_growPanel.text = LocalizationManager.GetTranslation(term_grow) + " - " + areaNameText.text;

        ClosePanels();

        // Buttons 1 and 2 match OpenPanel's indexes for upgrade and teleport; a rank below zero
        // hides the button.
        panelButtons[1].gameObject.SetActive(PlayerData_Talents.instance.GetTalentRank(talentRequired_upgrade) >= 0);
        panelButtons[2].gameObject.SetActive(PlayerData_Talents.instance.GetTalentRank(talentRequired_teleport) >= 0);

        // Select cursor doesn't become visible if we don't have a selected object, so select manually
        if (EventSystem.current.currentSelectedGameObject == null && RewiredInputAdapter.getCurrentInputType != RewiredInputAdapter.InputType.Mouse)
        {
            // If the first button can't be used, focus falls back to the leave button.
            if (panelButtons[0].interactable)
            {
                UISelectionUtilities.instance.LateSelect(panelButtons[0].gameObject);
            }
            else
            {
                UISelectionUtilities.instance.LateSelect(leaveButton.gameObject);
            }
        }
    }

    /// <summary>
    /// With leaveCheckpoint false only the visuals close: movement stays disabled and the
    /// checkpoint is not left, so neither is restored here.
    /// </summary>
    public void CloseMenu(bool leaveCheckpoint = true)
    {
        if (!isActive)
            return;

        isActive = false;

        graphicCarrier.gameObject.SetActive(false);
        animator.Play("Fade Out");

        if (leaveCheckpoint)
        {
            GUI_ControlPanel.instance.EnablePlayerMovements();

            CheckpointAltar checkpoint = CheckpointAltar.GetCheckpointById(SyncHandler.getGeneralData.getCurrentCheckpointID);
            if (checkpoint != null)
            {
                checkpoint.Leave();
            }
            else
            {
                Debug.LogError("No checkpoint found after trying to close the checkpoint menu. What?");
            }
        }
    }

    /// <summary>
    /// Passed to the upgrade window as its way back: shows the main view again and lifts the hard
    /// input block, but leaves currentlyOpenPanel at 1 for one more frame.
    /// </summary>
    private void UpgradeWaitCallback()
    {
        menuCarrier.SetActive(true);
        
        // the character usually wakes up dazed from checkpoint
        GUIHandler.instance.FadeHudIn();
        Character_CustomModule_PlayerController.instance.hardBlockInput = false;

        // Release is slightly delayed to prevent quick engage on same buttonpress down as used for continuing
        StartCoroutine(LatePanelReset());
    }
    private IEnumerator LatePanelReset()
    {
        // Waiting one frame keeps HandleInput from seeing -1 on the frame the upgrade window
        // returns, so a Cancel on that frame can't close the whole menu.
        yield return null;
        currentlyOpenPanel = -1;
    }
    #endregion
}
