/*
 * Shows one options tab at a time from a list, hiding all the others whenever a new index is
 * chosen.
 */
using UnityEngine;
using System.Collections.Generic;

public class OptionsManager : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> option_tabs;

    private int activeTab;

    private void Start()
    {
        ChangeActiveTab(activeTab);
    }

    public void ChangeActiveTab(int index)
    {
        // An index equal to the current tab, or at or past the list count, is ignored.
        if (activeTab == index || index >= option_tabs.Count)
            return;

        for (int i = 0; i < option_tabs.Count; i++)
        {
            option_tabs[i].SetActive(false);
        }
        option_tabs[index].SetActive(true);
        activeTab = index;
    }
}
