/*
 * Plays one of several animated notifications when game events fire: a max breath change plays 0,
 * a map reveal 1 and gained hunt points 2, with the hunt text localized. Subscriptions are made by
 * a coroutine started in Start and removed in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class GUI_SpecialNotificationHandler : MonoBehaviour
{
    public static GUI_SpecialNotificationHandler instance;

    #region Private fields
    [SerializeField] private Animator[] notificationAnimators;

    [Space]
    [SerializeField, TermsPopup] private string huntPointTerm;
    [SerializeField, TermsPopup] private string huntPointsTerm;
    [SerializeField] private TextMeshProUGUI huntPointsText;

    [Space]
    [SerializeField] private Image huntCompleteIcon;
    [SerializeField, TermsPopup] private string huntCompleteTerm;
    [SerializeField] private TextMeshProUGUI huntCompleteText;
    #endregion

    #region Unity callbacks
    void Start ()
    {
        instance = this;

        StartCoroutine(DelayedDelegateRegistration());
    }

    void OnDestroy()
    {
        PlayerData_Hunt.instance.delegate_huntPointsGained -= HuntPointsGained;
        MapHandler.instance.delegate_onEnableMapReveal -= OnMapReveal;
        PlayerData_Attributes.instance.delegate_onMaxBreathChange -= MaxBreathIncreased;
    }

    IEnumerator DelayedDelegateRegistration()
    {
        while (Character_CustomModule_PlayerController.instance == null)
            yield return null;

        // Registration waits until the player controller exists and its movement handler reports a
        // nonzero last move direction, so events raised before that show nothing.
        while (Character_CustomModule_PlayerController.playerCharacter.getMovementHandler.getLastMoveOrderDirection == 0)
            yield return null;

        PlayerData_Hunt.instance.delegate_huntPointsGained += HuntPointsGained;
        MapHandler.instance.delegate_onEnableMapReveal += OnMapReveal;
        PlayerData_Attributes.instance.delegate_onMaxBreathChange += MaxBreathIncreased;
    }
    #endregion

    #region Public functions
    /// <summary>
    /// Resets every animator to Default, then restarts the chosen one from time 0 so a repeat plays
    /// from the start.
    /// </summary>
    public void PlayNotification(int index)
    {
        foreach(var notif in notificationAnimators)
        {
            notif.Play("Default");
        }

        notificationAnimators[index].Play("Play", -1, 0);
    }
    #endregion

    #region Notification callbacks

    #region Breath
    void MaxBreathIncreased(float newAmount)
    {
        // The new amount is not used.
        PlayNotification(0);
    }
    #endregion

    #region Hunt

    void HuntPointsGained(int pointsGained)
    {
        PlayNotification(2);

        // More than one point shows the count and the plural term, so 3 gives "3 " followed by
        // that term; one or fewer shows the singular term alone.
        if (pointsGained > 1)
        {
            huntPointsText.text = pointsGained + " " + LocalizationManager.GetTranslation(huntPointsTerm);
        }
        else
        {
            huntPointsText.text = LocalizationManager.GetTranslation(huntPointTerm);
        }
    }
    #endregion

    #region Map
    void OnMapReveal(string revealGroup)
    {
        PlayNotification(1);
    }
    #endregion

    #endregion
}
