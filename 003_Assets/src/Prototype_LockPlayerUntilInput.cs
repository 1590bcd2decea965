/*
 * Freezes the player from Start until any configured input axis is pushed past 0.5, then restores
 * control and fires the configured events. Start caches the player and starts LockHandler, which
 * stops movement and keeps hardBlockInput set while locked. Update polls the axes and calls
 * Release, which clears the lock, runs eventFired, and runs delayedEvent either at once or after
 * delayedEventTime seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;


public class Prototype_LockPlayerUntilInput : MonoBehaviour
{
    #region PRIVATE DATA
    [SerializeField]
    string[] desiredInput;
    [Space]
    [SerializeField]
    UnityEvent eventFired;

    [Space]
    [SerializeField]
    float delayedEventTime = 0f;
    [SerializeField]
    UnityEvent delayedEvent;

    private CharacterHandler playerCharacter;
    private bool isLocked = false;
    #endregion








    public void Start()
    {
        playerCharacter = Character_CustomModule_PlayerController.playerCharacter;
        Lock();
    }

    void Update()
    {
        // Polling only happens while locked, so Release runs once per lock.
        if(!isLocked)
            return;

        for(int i = 0; i < desiredInput.Length; i++)
        {
            if(RewiredInputAdapter.GetAxis(desiredInput[i]) > 0.5f)
            {
                Release();
                return;
            }
        }
    }

    void Lock()
    {
        StartCoroutine(LockHandler());
    }

    IEnumerator LockHandler()
    {
        isLocked = true;
        playerCharacter.getMovementHandler.StopMovement();
        // Re-asserts the block every frame, so any other code clearing hardBlockInput mid-lock is
        // overridden until Release.
        while (isLocked)
        {
            //! HARD BLOCK !
            if (!Character_CustomModule_PlayerController.instance.hardBlockInput)
                    Character_CustomModule_PlayerController.instance.hardBlockInput = true ;

            yield return null;
        }
        
    }
    void Release()
    {
        isLocked = false;
        Character_CustomModule_PlayerController.instance.hardBlockInput = false;

        if (eventFired != null)
            eventFired.Invoke();

        // An exact zero fires delayedEvent in the same frame; any other value goes through
        // WaitForSeconds.
        if (delayedEventTime == 0f)
            delayedEvent.Invoke();
        else
            StartCoroutine(DelayedEventCountdown());
        
    }

    IEnumerator DelayedEventCountdown()
    {
        yield return new WaitForSeconds(delayedEventTime);

        delayedEvent.Invoke();
    }





    #region WATERFALL CAVE SPECIFIC
    public void OrderPlayerToHeal()
    {
        playerCharacter.getRegenHandler.StartRegen();
        playerCharacter.Stun(2f);
    }
    #endregion

}
