/*
 * An interactable that runs a UnityEvent when used, either at once or after a delay, and
 * optionally slides the player horizontally onto a standing point. With a delay, instantEvent
 * fires immediately and interactionEvent fires later. An optional Syncer stores a "Did Trigger"
 * flag; on load, when syncTrigger is set, the event is replayed. Repeat use is limited through
 * canInteract, either permanently or for a cooldown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Gameplay_EventOnInteract : Interactable
{
    //True if delay must be more than 0
    bool showInstantEvent => eventExecutionDelay > 0;

    [Tooltip("How many seconds to delay the call of the events listed below.")]
    [SerializeField] float eventExecutionDelay;

    [Tooltip("Check if you want this interactable to activate only once.")]
    [Space(20)]
    [SerializeField] bool singleInteraction = true;
    /// <summary>
    /// Read only when singleInteraction is off; 0 leaves the interactable usable right after it
    /// fires.
    /// </summary>
    [SerializeField] float interactionCooldown = 2;

    [Tooltip("*Requires Syncer component*\nIf checked, this volume will keep on triggering per load after the inital trigger. Use this on world-affecting effects.")]
    [SerializeField] bool syncTrigger;

    [SerializeField] UnityEvent interactionEvent;
    [Tooltip("This invokes immidiately on interaction and is not affected by the eventExecutionDelay param.")]
    [SerializeField] UnityEvent instantEvent;

    [SerializeField] Transform playerStandingPoint;


    Syncer syncer;

    /// <summary>
    /// Handles the syncer now if it has already loaded, otherwise registers a callback for when it
    /// does.
    /// </summary>
    private void Start()
    {

        syncer = GetComponent<Syncer>();
        if (syncer != null)
        {
            if (syncer.getIsLoaded)
            {
                OnSyncerReady();
            }
            else
            {
                syncer.OnSyncerReady(OnSyncerReady);
            }
        }

    }

    /// <summary>
    /// The replay calls ExecuteEvent directly, so on load the delay and instantEvent are skipped.
    /// </summary>
    void OnSyncerReady()
    {
        if (syncTrigger)
        {
            //Did trigger 
            if (syncer.GetFlagValue("Did Trigger") == 1)
            {
                ExecuteEvent();
            }
        }
    }

    protected override void OnInteract()
    {
        Triggered();

        if (playerStandingPoint != null)
        {
            StartCoroutine(PullPlayerToPoint());
        }

    }

    /// <summary>
    /// The flag is written before any delay, so it is recorded even if the delayed execution has
    /// not run yet.
    /// </summary>
    void Triggered()
    {
        if (syncer != null)
        {
            syncer.SetFlagValue("Did Trigger", 1);
        }

        if (eventExecutionDelay <= 0)
        {
            ExecuteEvent();
        }
        else
        {
            if (singleInteraction)
            {
                canInteract = false;
            }
            // instantEvent fires only on this delayed path; with a delay of 0 it is never invoked.
            instantEvent.Invoke();
            StartCoroutine(DelayedExecution(eventExecutionDelay));
        }
    }

    /// <summary>
    /// Moves in 3D at 10 units per second but stops on x distance alone; from 2 units away it takes
    /// about 0.2 s.
    /// </summary>
    IEnumerator PullPlayerToPoint()
    {
        Transform playerTransform = Character_CustomModule_PlayerController.playerCharacter.transform;
        while (Mathf.Abs(playerTransform.position.x - playerStandingPoint.position.x) > 0.1f)
        {
            playerTransform.position = Vector3.MoveTowards(playerTransform.position, playerStandingPoint.position, 10 * Time.deltaTime);
            yield return null;
        }
    }

    IEnumerator DelayedExecution(float delay)
    {
        yield return new WaitForSeconds(delay);
        ExecuteEvent();
    }

    void ExecuteEvent()
    {
        if (syncer != null)
        {
            syncer.SetFlagValue("Did Trigger", 1);
        }

        // Interaction is locked before the event is invoked, so a listener that triggers this
        // object again finds it unavailable.
        if (singleInteraction)
        {
            canInteract = false;
        }
        else if (interactionCooldown > 0)
        {
            // With the default 2, the interactable stays locked for two seconds before
            // ReEnableInteraction restores it.
            canInteract = false;
            StartCoroutine(ReEnableInteraction(interactionCooldown));
        }

        interactionEvent.Invoke();
    }

    IEnumerator ReEnableInteraction(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        canInteract = true;
    }
}
