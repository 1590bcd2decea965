/*
 * Shows a prefab as a modal message. DisplayMessage fades in, instantiates the prefab under
 * contentCarrier, freezes and protects the player and starts the wait. After 1.5 seconds time is
 * paused and menu controls apply until the Jump or Cancel axis reaches 0.5. CloseMessage undoes
 * all of this, and for mouse input a second coroutine keeps the cursor shown until then.
 */
using UnityEngine;
using System.Collections;
using Rewired;

public class GUI_InteractiveMessageHandler : MonoBehaviour
{
    public static GUI_InteractiveMessageHandler instance;



    #region Private fields
    [SerializeField] private Animator messageAnimator;
    [SerializeField] private RectTransform contentCarrier;

    private GameObject currentlyDisplayedMessage;
    private Coroutine waitForInputCoroutine;
    #endregion

    #region Unity callbacks
    void Start()
    {
        instance = this;
    }
    #endregion
    #region Public functions
    public void DisplayMessage(GameObject messagePrefab)
    {
        if (messagePrefab == null)
            return;

        messageAnimator.Play("Fade In");
        
        Character_CustomModule_PlayerController.instance.hardBlockInput = true;
        Character_CustomModule_PlayerController.playerCharacter.getMovementHandler.StopMovement();
        Character_CustomModule_PlayerController.playerCharacter.SetProtection();
        waitForInputCoroutine = StartCoroutine(WaitForPlayerInput());

        if (RewiredInputAdapter.getCurrentInputType == RewiredInputAdapter.InputType.Mouse)
        {
            RewiredInputAdapter.SetCursorVisiblity(true);
            StartCoroutine(KeepCursorOn());
        }
            
        GameObject newGameObject = Instantiate(messagePrefab, contentCarrier);
        currentlyDisplayedMessage = newGameObject;
    }

    IEnumerator KeepCursorOn()
    {
        // Ends once CloseMessage clears waitForInputCoroutine.
        while(waitForInputCoroutine != null)
        {
            if (!Cursor.visible)
                RewiredInputAdapter.SetCursorVisiblity(true);

            yield return null;
        }
    }

    IEnumerator WaitForPlayerInput()
    {
        // This wait runs in scaled time before the pause, so input can't dismiss the message
        // during its first 1.5 seconds.
        yield return new WaitForSeconds(1.5f);

        Time.timeScale = 0f;
        RewiredInputAdapter.ChangeControllerMapMode(RewiredInputAdapter.ControllerMapMode.Menu);

        // WaitForEndOfFrame still fires with timeScale at 0, so polling keeps running during the
        // pause.
        while(RewiredInputAdapter.GetAxis("Jump") < 0.5f && RewiredInputAdapter.GetAxis("Cancel") < 0.5f)
        {
            yield return new WaitForEndOfFrame();
        }

        CloseMessage();
    }

    public void CloseMessage()
    {
        if(currentlyDisplayedMessage != null)
        {
            Destroy(currentlyDisplayedMessage);
        }

        Time.timeScale = 1f;
        RewiredInputAdapter.ChangeControllerMapMode(RewiredInputAdapter.ControllerMapMode.Gameplay);

        messageAnimator.Play("Fade Out");
        Character_CustomModule_PlayerController.instance.hardBlockInput = false;
        Character_CustomModule_PlayerController.playerCharacter.RemoveProtection();
        RewiredInputAdapter.SetCursorVisiblity(false);

        // When reached from WaitForPlayerInput this stops the running coroutine itself; clearing
        // the field also ends KeepCursorOn on its next frame.
        if (waitForInputCoroutine != null)
        {
            StopCoroutine(waitForInputCoroutine);
            waitForInputCoroutine = null;
        }
    }
    #endregion
}
