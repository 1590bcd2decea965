/*
 * Opens a door mechanism once. This happens either when the player stands in its trigger and holds
 * Interact while carrying all required keys, or when a synced "Did Open" flag is found set on
 * load. Activation plays sounds and the open animation, toggles linked objects, exits a camera
 * boundary, stores the flag and fires the event. The Animator on this object drives the prompt
 * tooltip through its Idle, PressTooltip and MissingKeys states.
 */
using UnityEngine;
using UnityEngine.Events;
using Com.LuisPedroFonseca.ProCamera2D;

[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(Syncer))]
public class DoorMechanismHandler : MonoBehaviour
{
	[SerializeField] private Data_Item[] keysRequired;
	[SerializeField] private bool destroysKeys = true;
	[SerializeField] private Transform enableOnActivision;
	[SerializeField] private Transform disableOnActivision;
	[SerializeField] private ProCamera2DTriggerBoundaries exitAndDisableCameraBoundary;
	[SerializeField] private Animator mechanismAnimator;
	[Space]
	[SerializeField] private EffectHandler.CommonSoundData onActivateSound = new EffectHandler.CommonSoundData();
	[SerializeField] private AudioSource playAudioWhenOpen;
	[SerializeField] private UnityEvent onActivateEvent;
	[SerializeField] private string statePlayedOnActivision = "Open";
	[SerializeField] private float stateCrossFadeDuration = 1f;

	private Animator interactionTooltipAnimator;
	private float tooltipCrossFadeDuration = 0.4f;
	private Syncer syncer;
	private bool isPlayerIn;
	private bool isActivated;

	private void Start()
	{
		interactionTooltipAnimator = GetComponent<Animator>();
		syncer = GetComponent<Syncer>();

		if (syncer.getIsLoaded) OnSyncerReady();
		else syncer.OnSyncerReady(OnSyncerReady);
	}

	private void Update()
	{
		if(isPlayerIn)
		{
			// Runs every frame while the axis is held. Calls after activation return early.
			if (RewiredInputAdapter.GetAxis("Interact") > 0.5f)
				TryToActivate();
		}
	}

	private void OnSyncerReady()
	{
		// Reapplies the opened state on load through the same steps as a fresh opening.
		if (syncer.GetFlagValue("Did Open") == 1)
			ActivateMechanism();
	}

	public void TryToActivate()
	{
		if (!isPlayerIn || isActivated)
			return;

		// Every key must be present. The first missing one shows the MissingKeys tooltip, and
		// nothing is taken.
		if(keysRequired.Length > 0)
		{
			foreach(Data_Item key in keysRequired)
			{
				if (!PlayerData.instance.getInventory.HasItem(key))
				{
					interactionTooltipAnimator.CrossFade("MissingKeys", tooltipCrossFadeDuration, 0);
					return;
				}
			}
		}

		if(destroysKeys)
		{
			// Removes one of each required key, and only after all of them were confirmed.
			foreach (Data_Item key in keysRequired)
				PlayerData.instance.getInventory.RemoveItem(key, 1);
		}

		ActivateMechanism();
	}

	public void ActivateMechanism()
	{
		// The guard makes activation run once, whether it comes from input or from the loaded
		// flag.
		if (isActivated)
			return;

		isActivated = true;

		if (playAudioWhenOpen != null)
			playAudioWhenOpen.Play();

		interactionTooltipAnimator.CrossFade("Idle", tooltipCrossFadeDuration, 0);
		mechanismAnimator.CrossFade(statePlayedOnActivision, stateCrossFadeDuration, 0);

		if (enableOnActivision != null)
			enableOnActivision.gameObject.SetActive(true);

		if (disableOnActivision != null)
			disableOnActivision.gameObject.SetActive(false);

		if (exitAndDisableCameraBoundary != null)
			exitAndDisableCameraBoundary.ExitAndDisableTrigger();

		EffectHandler.instance.PlayCommonSoundEffectAtPoint(transform.position, onActivateSound);

		// Stored so later loads reopen the door through OnSyncerReady.
		syncer.SetFlagValue("Did Open", 1);
		onActivateEvent.Invoke();
	}

	private void OnPlayerEnter()
	{
		isPlayerIn = true;

		if (!isActivated)
			interactionTooltipAnimator.CrossFade("PressTooltip", tooltipCrossFadeDuration, 0);
	}

	private void OnPlayerExit()
	{
		isPlayerIn = false;
		interactionTooltipAnimator.CrossFade("Idle", tooltipCrossFadeDuration, 0);
	}

	private void OnTriggerEnter(Collider col)
	{
		// Once activated, entering shows no prompt. Exits are still handled so that isPlayerIn
		// clears.
		if (isActivated)
			return;

		if (col.CompareTag("Character"))
		{
			CharacterHandler cHandler = col.transform.GetComponent<CharacterHandler>();
			if (cHandler != null)
			{
				// Only the player's character counts; other characters are ignored.
				if (Character_CustomModule_PlayerController.instance.getCharacter == cHandler)
					OnPlayerEnter();
			}
			else
				Debug.LogError("An collider flagged as Character has entered " + transform.name + " trigger volume but it has no CharacterHandler component. Dude what?");
		}
	}

	private void OnTriggerExit(Collider col)
	{
		if (col.CompareTag("Character"))
		{
			CharacterHandler cHandler = col.transform.GetComponent<CharacterHandler>();
			if (cHandler != null && Character_CustomModule_PlayerController.instance.getCharacter == cHandler)
				OnPlayerExit();
		}
	}
}
