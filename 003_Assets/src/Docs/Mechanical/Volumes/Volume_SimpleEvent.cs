/*
 * Fires onStartEvent after a start delay, first waiting for an attached Syncer to load. It fires
 * simpleEvent after an enter delay when the player enters, optionally waiting until the player can
 * be controlled and is on the ground. A single-use volume then flags its Syncer as disabled and
 * deactivates itself. exitEvent fires at once on player exit.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class Volume_SimpleEvent : Volume_Base
{
    [SpaceAttribute]
    [SerializeField]
    private float startExecutionDelay;
    [SerializeField]
    private UnityEvent onStartEvent;
    [SerializeField]
    private float enterExecutionDelay;
    [SerializeField]
    private bool waitForOnControlable;
    [SerializeField]
    private bool waitForOnGround;

    [SpaceAttribute]
    [SerializeField]
    private UnityEvent simpleEvent;
    [SerializeField]
    private UnityEvent exitEvent;

    [SerializeField]
    private bool singleUse = true;

    void Start()
    {
		Syncer syncer = GetComponent<Syncer>();
		
		if (syncer == null)
		{
			StartCoroutine(DelayedExecution(startExecutionDelay, onStartEvent, false));
			return;
		}

		if (syncer.getIsLoaded)
		{
			OnSyncerReady();
			return;
		}

		syncer.OnSyncerReady(new Action(OnSyncerReady));
    }

	void OnSyncerReady()
	{
		// Coroutines cannot start on an inactive object, so a Syncer callback that arrives while
		// the volume is hidden skips the start event.
		if (gameObject.activeInHierarchy)
			StartCoroutine(DelayedExecution(startExecutionDelay, onStartEvent, false));
	}

	protected override void OnCharacterEnter(CharacterHandler character)
    {
        if (character.getIsPlayer)
        {
	        ExecuteEnterEvent();
        }

    }

    protected override void OnCharacterExit(CharacterHandler character)
    {
        if (character.getIsPlayer)
        {
            exitEvent.Invoke();
        }
    }

    public void ExecuteEnterEvent()
    {
	    StartCoroutine(DelayedExecution(enterExecutionDelay, simpleEvent, true));
    }

    IEnumerator DelayedExecution(float delay, UnityEngine.Events.UnityEvent unityEvent, bool isEnterEvent)
    {
	    if (delay > 0f)
	    {
		    yield return new WaitForSeconds(delay);
	    }

	    if (isEnterEvent)
	    {
		    while (waitForOnControlable && Character_CustomModule_PlayerController.playerCharacter.canControl == false)
		    {
			    yield return null;

			    // A reform that begins during either wait abandons the run without invoking the
			    // event, and the volume stays active.
			    if (Character_CustomModule_Player_ReformHandler.instance.getIsReforming)
				    yield break;
		    }

		    while (waitForOnGround && Character_CustomModule_PlayerController.playerCharacter.onGround == false)
		    {
			    yield return null;

			    if (Character_CustomModule_Player_ReformHandler.instance.getIsReforming)
				    yield break;
		    }
	    }

	    unityEvent.Invoke();


	    if (isEnterEvent && singleUse)
	    {
		    var sync = GetComponent<Syncer>();
		    if (sync != null)
			    sync.SetFlagValue("Disabled");

		    // Deactivating also stops any other pending delayed runs on this object, so repeated
		    // entries during the delay fire simpleEvent only once.
		    this.gameObject.SetActive(false);	
	    }
    }

}
