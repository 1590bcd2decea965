/*
 * Builds a paged help viewer from the serialized help items, keeping only those whose talent
 * requirement and input-type filter pass when the component is enabled. OnEnable fills the
 * filtered list and shows page 0, then starts a coroutine that polls the page-change buttons every
 * frame. PageButton moves the shared current page index and ShowHelpItem redraws everything from
 * it, replacing the shown prefab instance.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUI_Menu_HelpMenu : MonoBehaviour
{
    [System.Serializable]
    class HelpItem
    {
        public GameObject interactiveMessagePrefab;
        public bool specificInputType;
        public RewiredInputAdapter.InputType specificInputType_type;
        public Data_Talent requiredTalent;
    }

    [SerializeField] private HelpItem[] helpItems;

    [Space]
    [SerializeField] private RectTransform nextPageButton;
    [SerializeField] private RectTransform lastPageButton;
    [SerializeField] private Image[] pageCountSprites;
    [SerializeField] private Sprite pageIcon_current;
    [SerializeField] private Sprite pageIcon_other;
    [SerializeField] private TextMeshProUGUI pagesText;

    [SerializeField] private Transform helpItemCarrier;
    [SerializeField, ReadOnly] private GameObject currentHelpItem;

    List<HelpItem> canShowItems = new List<HelpItem>();

    int currentPage;
    int totalPagesCount;

    /// <summary>
    /// The filter runs again on each enable, so newly acquired talents or a changed input device
    /// take effect the next time the menu opens.
    /// </summary>
    private void OnEnable()
    {
        canShowItems.Clear();
        for (int i = 0; i < helpItems.Length; i++)
        {
            var item = helpItems[i];
            if (item.requiredTalent)
                if (!PlayerData_Talents.instance.IsTalentAquired(item.requiredTalent))
                    continue;

            if (item.specificInputType)
                if (RewiredInputAdapter.getCurrentInputType != item.specificInputType_type)
                    continue;

            canShowItems.Add(item);
        }
        totalPagesCount = canShowItems.Count;
        ShowHelpItem(0);
        this.StartCoroutine(UpdateRoutine());
    }

    IEnumerator UpdateRoutine()
    {
        // Realtime wait, so the delay still elapses when time scale is zero.
        yield return new WaitForSecondsRealtime(0.1f);

        while (true)
        {
            yield return new WaitForEndOfFrame();
            HandleInput();
        }
    }

    void HandleInput()
    {
        if (RewiredInputAdapter.GetButtonDown("NextCategory"))
        {
            PageButton(true);
        }
        if (RewiredInputAdapter.GetButtonDown("PreviousCategory"))
        {
            PageButton(false);
        }
    }

    public void PageButton(bool next)
    {
        // With zero or one page, paging does nothing and plays no sound.
        if (totalPagesCount <= 1)
            return;

        if (next)
        {
            // Wraps forward, so with 3 pages, page 2 goes to 0; backward from 0 goes to 2.
            currentPage = (currentPage + 1) % totalPagesCount;
        }
        else
        {
            currentPage--;
            if (currentPage < 0)
            {
                currentPage = (totalPagesCount - 1);
            }
        }

        GlobalParameters.instance.PlayUISep(GlobalParameters.UISepTypes.ChangePage);

        ShowHelpItem(currentPage);
    }


    /// <summary>
    /// Only the first totalPagesCount dot images are shown, and the current one gets the
    /// highlighted sprite.
    /// </summary>
    void ShowHelpItem(int atIndex)
    {
        if (currentHelpItem != null)
            GameObject.Destroy(currentHelpItem);

        // With no showable items, nothing is instantiated.
        if (atIndex < canShowItems.Count)
            currentHelpItem = GameObject.Instantiate(canShowItems[atIndex].interactiveMessagePrefab, helpItemCarrier);
        currentPage = atIndex;

        for (int i = 0; i < pageCountSprites.Length; i++)
        {
            if (i < totalPagesCount)
            {
                pageCountSprites[i].gameObject.SetActive(true);
                pageCountSprites[i].sprite = i == currentPage ? pageIcon_current : pageIcon_other;
            }
            else
            {
                pageCountSprites[i].gameObject.SetActive(false);
            }
        }

        // The buttons move apart as pages grow. For example, 3 pages put next at y = -30 and last
        // at y = 30.
        nextPageButton.anchoredPosition = new Vector2(0, totalPagesCount * -5 - 15);
        lastPageButton.anchoredPosition = new Vector2(0, totalPagesCount * 5 + 15);

        // Max keeps the total at least 1, so an empty list reads "1/1".
        pagesText.text = (currentPage + 1) + "/" + Mathf.Max(totalPagesCount, 1);
    }
}
