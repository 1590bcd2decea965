/*
 * Fills one row of a talent's rank list: sets the tooltip text, bold and in the current-rank
 * colour when it is the current rank, and switches the acquired, not-acquired and current-rank
 * graphics.
 */
using UnityEngine;
using TMPro;

public class GUI_Menu_Bestiary_TalentRankInfo : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI tooltipText = null;
    [SerializeField] private GameObject isCurrentRankGraphic = null;
    [SerializeField] private GameObject aquiredRankGraphic = null;
    [SerializeField] private GameObject notAquiredRankGraphic = null;
    [SerializeField] private Color currentRankColor = Color.clear;
    [SerializeField] private Color notCurrentRankColor = Color.clear;

    public void UpdateInfo(string tooltip, bool isAquired, bool isCurrentRank)
    {
        // The text is optional; the three graphics must be assigned.
        if (tooltipText != null)
        {
            tooltipText.text = tooltip;
            tooltipText.fontStyle = isCurrentRank ? FontStyles.Bold : FontStyles.Normal;

            if (isCurrentRank) tooltipText.color = currentRankColor;
            else tooltipText.color = notCurrentRankColor;
        }

        aquiredRankGraphic.SetActive(isAquired);
        notAquiredRankGraphic.SetActive(!isAquired);
        isCurrentRankGraphic.SetActive(isCurrentRank);
    }
}
