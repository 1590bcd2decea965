using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Prototype_CallEventOnTriggerEnter
/// 
/// Script that can be attached to an object with a trigger collider, and will invoke an event when the player (or another designated object) enters it.
/// This event can be setup to call a variety of actions.
/// </summary>
public class Prototype_CallEventOnTriggerEnter : Volume_Base
{
    /// <summary>
    /// Other objects, aside from the player, that will fire off this trigger's events when entering it.
    /// </summary>
    [SerializeField, Tooltip("Gameobjects that will fire the events, other than the player")] private List<GameObject> triggeringObjects = new List<GameObject>();

    /// <summary>
    /// Flag that determines if this trigger will allow the player to fire off its events when the player enters it.
    /// </summary>
    [SerializeField, Tooltip("Allow player to fire events in this trigger")] private bool allowPlayerTrigger = true;

    /// <summary>
    /// If how many seconds to delay the call of the events.
    /// </summary>
    [Header("This trigger uses a syncer.")]
    [Header("Use \"SimpleOnTriggerEvent\" if it's not needed.")]
    [SerializeField, Tooltip("How many seconds to delay the call of the events listed below.")] float eventExecutionDelay;

    [SerializeField, Tooltip("If true, the trigger will stop working after the first execution")] 
    private bool oneTimeUse = true;
    private bool isEventExecuted = false;

    [SerializeField, Tooltip("*Requires Syncer component*\nIf checked, this volume will keep on triggering per load after the inital trigger. Use this on world-affecting effects.")] bool syncTrigger;
    private Syncer syncer;

    public UnityEngine.Events.UnityEvent onEnterEvent;

    protected CharacterHandler playerCharacter;

    private void Start()
    {
        //Get player
        playerCharacter = Character_CustomModule_PlayerController.playerCharacter;

        //Get syncer
        syncer = GetComponent<Syncer>();

        // Syncer may already be loaded by the time Start runs. In that case flags are read at
        // once; otherwise reading waits for the ready callback. Start needs a Syncer on this
        // object and does not check for null.
        if (syncer.getIsLoaded == true)
        {
            OnSyncerReady();
        }
        else
        {
            syncer.OnSyncerReady(OnSyncerReady);
        }
    }

    private void OnSyncerReady()
    {
        if (syncTrigger == true)
        {
            // This key must match the one written in Triggered. A stored 1 means an earlier load
            // fired the trigger, so the events replay here without any delay.
            int triggered = syncer.GetFlagValue("Did Trigger");

            if (triggered == 1)
            {
                ExecuteEvent();
            }
        }
    }

    /// <summary>
    /// Character entering the volume.
    /// </summary>
    /// <param name="character"></param>
    protected override void OnCharacterEnter(CharacterHandler character)
    {
        // Ignore if this is a one-time use syncer triggered thing.
        if(isEventExecuted && oneTimeUse)
        {
            // A one-time trigger ignores every entry after its events have run, or after a delay
            // has been scheduled.
            return;
        }

        // Listed objects fire even when allowPlayerTrigger is off.
        if (triggeringObjects.Contains(character.gameObject))
        {
            Triggered();
        }
        else if (allowPlayerTrigger && character.getIsPlayer)
        {
            Triggered();
        }
    }

    /// <summary>
    /// General method executed whenever the trigger is triggered
    /// </summary>
    void Triggered()
    {
        // The flag is stored before the events run, so a delayed trigger is still recorded as
        // fired if the load changes during the wait.
        syncer.SetFlagValue("Did Trigger", 1);

        if(eventExecutionDelay > 0)
        {
            // Marked at once so a one-time trigger cannot schedule a second coroutine while this
            // one waits.
            isEventExecuted = true;
            StartCoroutine(DelayedExecution(eventExecutionDelay));
        }
        else
        {
            ExecuteEvent();
        }
    }

    IEnumerator DelayedExecution(float delay)
    {
        yield return new WaitForSeconds(delay);
        ExecuteEvent();
    }

    void ExecuteEvent()
    {
        onEnterEvent.Invoke();
        isEventExecuted = true;
    }
}
