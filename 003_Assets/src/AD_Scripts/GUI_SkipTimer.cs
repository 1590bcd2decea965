/*
 * A hold-to-skip gauge. Each CanSkip call adds 0.4 times the unscaled frame time, so calling it
 * every frame fills the gauge in about 2.5 seconds. It returns true only on the call that fills
 * it, then false until Update has faded the gauge out, reset it and hidden it; all timing is
 * unscaled, so it works with the game paused.
 */
using UnityEngine;

using UnityEngine.UI;

public class GUI_SkipTimer : MonoBehaviour
{
    public static GUI_SkipTimer instance;


    #region Private fields
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Image fillImage;


    /// <summary>
    /// filledTime holds the time of the last CanSkip call; -9000 means long ago so Update fades
    /// out, and it is set back there once the gauge is full.
    /// </summary>
    private float fillProgress, filledTime = -9000f;
    private bool blockFilling;
    #endregion

    #region Unity functions
    void Start()
    {
        instance = this;
    }

    void Update()
    {
        // Alpha moves 5 per second, so a full fade takes 0.2 seconds; a gap under 0.5 seconds
        // between calls keeps the gauge and its progress.
        if(canvasGroup.alpha < 1f && Time.unscaledTime - filledTime < 0.5f)
        {
            canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, 1f, 5f * Time.unscaledDeltaTime);
        }
        else if(canvasGroup.alpha > 0f && Time.unscaledTime - filledTime > 0.5f)
        {
            canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, 0f, 5f * Time.unscaledDeltaTime);

            if (canvasGroup.alpha == 0f)
            {
                fillProgress = 0f;
                blockFilling = false;
                canvasGroup.gameObject.SetActive(false);
            }
        }
    }
    #endregion

    #region Public functions
    public bool CanSkip()
    {
        if (blockFilling)
            return false;

        if (!canvasGroup.gameObject.activeSelf)
            canvasGroup.gameObject.SetActive(true);

        filledTime = Time.unscaledTime;

        fillProgress += 0.4f * Time.unscaledDeltaTime;
        fillImage.fillAmount = fillProgress;

        if(fillProgress >= 1)
        {
            blockFilling = true;
            filledTime = -9000f;
        }

        return fillProgress >= 1;
    }
    #endregion
}
