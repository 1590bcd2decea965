/*
 * Drives the talent tree's info panel: a static instance lets other code call ShowTalentInfo on
 * the live panel, and ClearTalentInfo empties it. While enabled, the panel listens to the
 * acquisition delegate on PlayerData_Talents and clears itself whenever a talent is acquired, so
 * shown details never outlive a change in talent state.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class GUI_Menu_TreeHandler : MonoBehaviour
{
    //----------------------------------------------

    public static GUI_Menu_TreeHandler instance;

    //----------------------------------------------

    [SerializeField]    private Image           talentIcon;
    [SerializeField]    private TextMeshProUGUI talentNameText;
    [SerializeField]    private TextMeshProUGUI talentDescText;
    [SerializeField]    private TextMeshProUGUI talentProgressText;

    [Space]
    [SerializeField]    private GameObject      freeTalentPointsMessage;
    [SerializeField]    private GameObject      talentProgressDoneMark;

    [SerializeField]    private GameObject      noFreeTalentPointsMessage;
    [SerializeField]    private TextMeshProUGUI freeTalentPointsText;

    //----------------------------------------------

    private void Start()
    {
        // The instance is set in Start, so it stays null until this component's first Start has
        // run. Unity calls OnEnable before Start, so the first Refresh happens earlier.
        instance = this;

        this.ClearTalentInfo();
    }

    private void OnEnable()
    {
        // This pairs with the removal in OnDisable, so a disabled panel gets no acquisition
        // callbacks and the delegate keeps no handler from it.
        PlayerData_Talents.instance.delegate_talentAcquisition      += OnTalentAquired;

        this.Refresh();
    }

    private void OnDisable()
    {
        PlayerData_Talents.instance.delegate_talentAcquisition      -= OnTalentAquired;
    }

    //----------------------------------------------

    public void ShowTalentInfo(Data_Talent talent)
    {
        this.talentIcon.gameObject.SetActive(true);

        // The talent is read before any check, so it must not be null.
        Profile_Family currentlyUnlockedByFamily                            = talent.getUnlockedByFamily;
        int             currentlyUnlockedByFamilyFreePoints                 = 0;
        bool            currentlyUnlockedByFamilySomeoneIsProgressingFamily = currentlyUnlockedByFamily != null;

        // An acquired talent with an unlocking family shows the done mark, and an acquired talent
        // without one shows "---" as its progress instead.
        if (PlayerData_Talents.instance.IsTalentAquired(talent) == true)
        {
            if (talent.getUnlockedByFamily != null)
            {
                this.talentProgressDoneMark.gameObject.SetActive(true);
            }
            else
            {
                this.talentProgressText.text            = "---";
                this.talentProgressDoneMark.gameObject.SetActive(false);
            }
        }
        else
        {
            // An unacquired talent has its name and description hidden behind "???" and its
            // progress text cleared.
            this.talentNameText.text                    = "???";
            this.talentDescText.text                    = "???";

            if (currentlyUnlockedByFamilyFreePoints > 0)
            {
                this.talentProgressText.text            = "";
            }
            else
            {
                this.talentProgressText.text            = "";
            }

            this.talentProgressDoneMark.gameObject.SetActive(false);
        }
    }

    public void ClearTalentInfo()
    {
        this.talentIcon.gameObject.SetActive(false);

        this.talentNameText.text                        = "";
        this.talentDescText.text                        = "";
        this.talentProgressText.text                    = "";
        this.talentProgressDoneMark.gameObject.SetActive(false);
    }

    private void Refresh()
    {
        this.ClearTalentInfo();
    }

    /// <summary>
    /// The rank arguments are ignored: any acquisition clears the panel until ShowTalentInfo is
    /// called again.
    /// </summary>
    private void OnTalentAquired(Data_Talent talent, int newRank, int oldRank)
    {
        this.Refresh();
    }
}
