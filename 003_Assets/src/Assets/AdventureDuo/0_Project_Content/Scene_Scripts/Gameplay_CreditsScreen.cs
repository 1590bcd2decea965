/*
 * Runs the credits scene. While acceleration is allowed, holding any button speeds up the credits
 * animator, and releasing all buttons returns it to normal speed. Until gameFinished is set, menu,
 * inventory, cancel or Escape leave for the main menu. The option buttons play a closing animation
 * and then leave for the game or the main menu. Leaving fades the screen and music and then loads
 * the target scene.
 */
using UnityEngine;
using System.Collections;

public class Gameplay_CreditsScreen: MonoBehaviour
{
    /// <summary>
    /// The animator speed used while a button is held.
    /// </summary>
    [SerializeField] float accelerationSpeedup = 4f;
    bool enableAcceleration;
    [Space]
    [SerializeField] GameObject accelerationIndicator;
    [SerializeField] GameObject optionToSelect;
    [SerializeField] Animator creditsAnimator;
    [SerializeField] AudioSource music;

    int debugTimeScale;

    /// <summary>
    /// Static, so it keeps its value across scene loads. When true, the quick-exit inputs are
    /// ignored and only the option buttons leave.
    /// </summary>
    public static bool gameFinished;

    void Start()
    {
        RewiredInputAdapter.ChangeControllerMapMode(RewiredInputAdapter.ControllerMapMode.Gameplay, true);
    }

    void Update()
    {
        // Holding a button while acceleration is blocked keeps the current speed. Only releasing
        // all buttons resets it to 1.
        if(RewiredInputAdapter.GetAnyButton())
        {
            if(enableAcceleration)
            {
                creditsAnimator.speed = accelerationSpeedup;
                accelerationIndicator.gameObject.SetActive(true);
            }
        }
        else
        {
            creditsAnimator.speed = 1f;
            accelerationIndicator.gameObject.SetActive(false);
        }

        if(!gameFinished)
        {
            if(RewiredInputAdapter.GetButtonDown("Settings") || RewiredInputAdapter.GetButtonDown("Inventory") || RewiredInputAdapter.GetButtonDown("Cancel") || Input.GetKeyDown(KeyCode.Escape))
            {
                StartCoroutine(ExitCreditsScreen("Main Menu Scene"));
            }
        }
    }

    public void EnableAcceleration()
    {
        enableAcceleration = true;
    }

    public void BlockAcceleration()
    {
        enableAcceleration = false;
    }

    public void SelectOption()
    {
        RewiredInputAdapter.ChangeControllerMapMode(RewiredInputAdapter.ControllerMapMode.Menu, true);

        // The option is focused only when a controller is connected.
        if(RewiredInputAdapter.isControllerConnected)
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(optionToSelect);
        }
    }

    public void Button_ContinuePlaying()
    {
        creditsAnimator.Play("Options Menu Close");
        StartCoroutine(ExitCreditsScreen("Game"));
    }

    public void Button_ReturnToMainMenu()
    {
        creditsAnimator.Play("Options Menu Close");
        StartCoroutine(ExitCreditsScreen("Main Menu Scene"));
    }

    public void RolloutFinished()
    {
    }

    IEnumerator ExitCreditsScreen(string targetScene)
    {
        GUI_FadeScreenHandler.instance.FadeScreenOut(false, 1f, false);

        // Music fades by its starting volume per scaled second, so 0.8 drops at 0.8 per second and
        // lasts about one second at normal time scale. A starting volume of 0 skips the loop.
        float vol = music.volume;

        while (music.volume > 0f)
        {
            music.volume -= vol * Time.deltaTime;
            yield return null;
        }

        // Restores the gameplay control map before the next scene loads.
        RewiredInputAdapter.ChangeControllerMapMode(RewiredInputAdapter.ControllerMapMode.Gameplay, true);

        // Single mode unloads the current scenes when the target scene loads.
        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(targetScene, UnityEngine.SceneManagement.LoadSceneMode.Single);
    }
}
