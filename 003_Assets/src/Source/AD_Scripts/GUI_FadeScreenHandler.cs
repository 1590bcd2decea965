/*
 * Drives the full-screen fade animator and tracks whether the screen counts as faded out.
 * FadeScreenOut marks it faded with no end time. FadeScreenIn sets the end to the Fade In state's
 * length from now, so getIsFadedOut stays true until that fade finishes. FadeScreenToBlack plays
 * its state without changing the flag.
 */
using UnityEngine;

public class GUI_FadeScreenHandler : MonoBehaviour 
{
    public static GUI_FadeScreenHandler instance;



    #region Public fields
    /// <summary>
    /// -1 keeps the saving tooltip off; from 0 it shows on the next two fade-outs, counting 0 to 2,
    /// and never after.
    /// </summary>
    public static int didShowSavingTooltip = -1;
    #endregion
    #region Private fields
    [SerializeField] private Animator screenFadeAnimator;
    [SerializeField] private GameObject loadingIndicator;
    [SerializeField] private GameObject savingTooltip;

    private float fadeOutTime;
    #endregion
    #region Properties

    /// <summary>
    /// -1 means faded out until the next FadeScreenIn; the initial 0 reads as not faded.
    /// </summary>
    public bool getIsFadedOut{ get { return (fadeOutTime == -1 || Time.time < fadeOutTime); } }
    #endregion



    #region Unity functions
    void Awake()
	{
        instance = this;
	}

    #endregion

    #region Public functions

    public void FadeScreenOut(bool instant = false, float speed = 1f, bool showLoadingIndicator = true)
    {
        screenFadeAnimator.speed = speed;
        StopAllCoroutines();
        loadingIndicator.SetActive(showLoadingIndicator);

        // Only shows the first times we save
        if (didShowSavingTooltip != -1 && didShowSavingTooltip < 2 )
        {
            didShowSavingTooltip++;
            savingTooltip.SetActive(true);
        }
        else
        {
            savingTooltip.SetActive(false);
        }

        // Starting at normalized time 1 jumps straight to the end of the fade.
        if (instant)
            screenFadeAnimator.Play("Fade Out", 0, 1f);
        else
            screenFadeAnimator.Play("Fade Out");


        // Force close game menus, so we dont get the fade out bug
        if (GUI_ControlPanel.instance != null)
            GUI_ControlPanel.instance.CloseMenu();

        fadeOutTime = -1;
    }

    public void FadeScreenIn(float speed = 1f)
    {
        screenFadeAnimator.speed = speed;
        screenFadeAnimator.Play("Fade In");

        // Update(0) switches to Fade In now, so the state info read next belongs to that state.
        screenFadeAnimator.Update(0);
        fadeOutTime = Time.time + screenFadeAnimator.GetCurrentAnimatorStateInfo(0).length;
    }

    public void FadeScreenToBlack(float speed = 1f)
    {
        screenFadeAnimator.speed = speed;
        screenFadeAnimator.Play("Fade To Black");
    }
    #endregion

}
