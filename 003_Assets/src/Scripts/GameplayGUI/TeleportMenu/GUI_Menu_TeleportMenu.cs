/*
 * Shows the player's unlocked checkpoints as a paged list of frames and teleports the player to
 * the one they pick. Each time it is enabled, it reads the unlocked list from the saved general
 * data, goes back to the first page and fills the frames through Refresh. Paging input and the
 * controller page selectables go through PageButton, which wraps the page index and calls Refresh
 * again. Picking a point starts a coroutine that closes the menu, moves the player, records the
 * new current checkpoint and gives control back.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUI_Menu_TeleportMenu : MonoBehaviour
{
    #region References & Variables

    public static GUI_Menu_TeleportMenu instance;
    /// <summary>
    /// Holds area terms, one per unlocked checkpoint; OnEnable assigns it from the general data
    /// each time the menu opens.
    /// </summary>
    private List<string> unlockedPoints = new List<string>();

    //For paging and multiple pages display
    [SerializeField] private GUI_Menu_TeleportMenu_PointFrame[] pointFrames;

    //Cursor positions
    [Space]
    [SerializeField] private GameObject nextControllerPageSelectable;
    [SerializeField] private GameObject previousControllerPageSelectable;

    //Total pages
    [SerializeField] private RectTransform nextPageButton;
    [SerializeField] private Image[] pageCountSprites;
    [SerializeField] private Sprite pageIcon_current;
    [SerializeField] private Sprite pageIcon_other;

    //Page-count indicator
    [SerializeField] private TextMeshProUGUI pagesText;
    [SerializeField] private GameObject pagesCarrier;

    //Pagination and memory variables
    private int currentPage = 0;
    /// <summary>
    /// Set only by Refresh and never below 1; PageButton reads it, so Refresh must run first.
    /// </summary>
    private int totalPagesCount;

    #endregion

    #region Native Methods

    private void Awake()
    {
        instance = this;
    }

    private void OnEnable()
    {
        currentPage = 0;
        unlockedPoints = SyncHandler.getGeneralData.unlockedCheckpoints;
        Refresh();

        // Only non-keyboard input gets a preselected frame; if the selection utility does not
        // exist yet, the coroutine waits for it.
        if (RewiredInputAdapter.getCurrentInputType != RewiredInputAdapter.InputType.KeyboardMouse)
        {
            if (UISelectionUtilities.instance != null)
                SelectFrame(0);
            else
                StartCoroutine(EditorHotfix_LateSelect());
        }
    }

    private void Update()
    {
        HandleInput();
    }

    #endregion

    #region Methods

    private void HandleInput()
    {
        if (RewiredInputAdapter.GetButtonDown("NextCategory"))
            PageButton(true);

        if (RewiredInputAdapter.GetButtonDown("PreviousCategory"))
            PageButton(false);

        if (RewiredInputAdapter.GetButtonDown("Cancel"))
            GUI_CheckpointOptionsMenu.instance.ClosePanels();
    }

    public void Refresh()
    {
        //Set up pages
        totalPagesCount = Mathf.Max(Mathf.CeilToInt((float)unlockedPoints.Count / pointFrames.Length), 1);

        // If the list shrank so that the remembered page no longer exists, it goes back to the
        // first page.
        if(currentPage >= totalPagesCount)
            currentPage = 0;

        if (totalPagesCount > 1) //Has other pages
        {
            pagesCarrier.SetActive(true);

            for (int i = 0; i < pageCountSprites.Length; i++)
            {
                if(i < totalPagesCount)
                {
                    pageCountSprites[i].gameObject.SetActive(true);
                    pageCountSprites[i].sprite = i == currentPage ? pageIcon_current : pageIcon_other;
                }
                else
                {
                    pageCountSprites[i].gameObject.SetActive(false);
                }
            }

            // Moves the next button down 9 units per page icon; for 3 pages, y = -3*9 - 11 = -38.
            nextPageButton.anchoredPosition = new Vector2(0, totalPagesCount * -9 - 11);

            pagesText.text = currentPage + 1 + "/" + Mathf.Max(totalPagesCount, 1);

            nextControllerPageSelectable.SetActive(totalPagesCount > 0 && currentPage != totalPagesCount - 1);
            previousControllerPageSelectable.SetActive(currentPage > 0);
        }
        else
        {
            pagesCarrier.SetActive(false);
        }

        // These run for both branches; with a single page both end up inactive, because
        // currentPage 0 equals totalPagesCount - 1.
        nextControllerPageSelectable.SetActive(totalPagesCount > 0 && currentPage != totalPagesCount - 1);
        previousControllerPageSelectable.SetActive(currentPage > 0);

        int pointIndex;

        for (int i = 0; i < pointFrames.Length; i++)
        {
            // On page 1 with 3 frames, frame 2 shows index 5; an index past the end passes null.
            pointIndex = currentPage * pointFrames.Length + i;

            pointFrames[i].SetTeleportInfo(unlockedPoints.Count > pointIndex ? 
                unlockedPoints[pointIndex] : null);
        }
    }

    public void TeleportPointSelected(string areaTerm)
    {
        // The coroutine runs on the options menu object, so it depends on that object staying
        // active rather than this one.
        GUI_CheckpointOptionsMenu.instance.StartCoroutine(HandleTeleportation(areaTerm));
    }

    private IEnumerator HandleTeleportation(string areaTerm)
    {
        GUI_CheckpointOptionsMenu.instance.CloseMenu(false);

        yield return new WaitForSeconds(1f); //Wait for checkpoint and map doors to close

        Vector3 cpPosition = GlobalParameters.instance.getReferences.GetCheckpointPosition(areaTerm);
        LevelManager.instance.TeleportPlayerToPosition(cpPosition, false, false, true, false, -1);

        // Waits one frame at a time until the level manager reports that the move has finished.
        while (LevelManager.instance.getIsMovingToNewPosition)
            yield return null;

        // The altar closest to the target position becomes the current checkpoint, and both its id
        // and the position are saved to general data.
        CheckpointAltar cp = CheckpointAltar.GetClosestCheckpointToPoint(cpPosition);
        SyncHandler.getGeneralData.currentCheckpoint_id = cp.getCheckpointId;
        SyncHandler.getGeneralData.currentCheckpoint_position = (SyncHandler.SerializableVector3)cpPosition;
        cp.Activate(true, true);

        yield return new WaitForSeconds(0.5f);

        GUI_ControlPanel.instance.EnablePlayerMovements();
        cp.Leave();

        Character_CustomModule_PlayerController.instance.HideWeaponUntilControlResume(true);
    }

    public void PreviousPageControllerSelectableSelected()
    {
        PageButton(false);
        // Paging back puts the cursor on the last frame of the new page; paging forward puts it on
        // the first.
        SelectFrame(pointFrames.Length - 1);
    }

    public void NextPageControllerSelectableSelected()
    {
        PageButton(true);
        SelectFrame(0);
    }

    private void SelectFrame(int index)
    {
        UISelectionUtilities.instance.LateSelect(pointFrames[index].gameObject);
    }

    public void PageButton(bool next)
    {
        if (totalPagesCount <= 1)
            return;

        if (next)
        {
            // Wraps around: with 3 pages, next from page 2 gives 0, and previous from page 0 gives
            // 2.
            currentPage = (currentPage + 1) % totalPagesCount;
        }
        else
        {
            currentPage--;

            if (currentPage < 0)
                currentPage = totalPagesCount - 1;
        }

        SelectFrame(0);
        Refresh();

        GlobalParameters.instance.PlayUISep(GlobalParameters.UISepTypes.ChangePage);
    }

    /// <summary>
    /// Polls every frame until the selection utility exists, then selects the first frame.
    /// </summary>
    private IEnumerator EditorHotfix_LateSelect()
    {
        while (UISelectionUtilities.instance == null)
        {
            yield return null;
        }

        SelectFrame(0);
    }

    #endregion

}
