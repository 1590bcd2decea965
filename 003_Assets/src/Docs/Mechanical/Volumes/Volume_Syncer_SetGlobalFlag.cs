/*
 * When the player enters, sets a global flag through SyncHandler to flagValue and invokes
 * onSetEvent, but only once the required Syncer has loaded; an earlier enter waits in a coroutine.
 * Unless repeating is set, the volume then deactivates itself and records "Disabled" on its
 * Syncer. Separately, it keeps this object's line in each flag's usage legend.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Syncer))]
public class Volume_Syncer_SetGlobalFlag : Volume_Base
{
	[SerializeField]
	public GlobalSyncerFlag flag;
	[SerializeField]
	public int flagValue;

	[Space]
	[SerializeField, Tooltip("Toggle this for repeated useage, once per volume enter.")]
	private bool repeating;

	[Space]
	[SerializeField]
	private UnityEvent onSetEvent;

	private Syncer syncer;
	private bool isReady;

	private GlobalSyncerFlag previousFlag;

	private string FlagInfo()
	{
		string info = "Indexes used: ";
		foreach (var item in flag.useageLegend)
		{
			info += item.Key + ", ";
		}
		return info;
	}

	private bool ShowFlagInfo() => flag != null && flag.useageLegend.Keys.Count > 0;

	private void Start()
	{
		syncer = GetComponent<Syncer>();

		if (syncer.getIsLoaded)
		{
			OnSyncerReady();
			return;
		}
		syncer.OnSyncerReady(new Action(OnSyncerReady));
	}

	void OnSyncerReady()
	{
		// Readiness is only set if the object is active when the Syncer finishes loading.
		if (gameObject.activeSelf)
			isReady = true;
	}

	protected override void OnCharacterEnter(CharacterHandler character)
	{
		if (character.getIsPlayer == false)
			return;

		if (isReady)
		{
			Fire();
			return;
		}

		StartCoroutine(WaitForReady());
	}

	System.Collections.IEnumerator WaitForReady()
	{
		while (isReady == false)
		{
			yield return null;
		}

		Fire();
	}

	void Fire()
	{
		SyncHandler.SetGlobalFlagValue(flag, flagValue);
		onSetEvent.Invoke();

		if (!repeating)
		{
			gameObject.SetActive(false);
			syncer.SetFlagValue("Disabled");
		}
	}

	void UpdateSyncerFlagLegend()
	{
		string info = "-Set by: " + gameObject.scene.name + "/" + transform.name + "\n";

		// If the flag changed, this object's line is removed from the old flag's legend; for the
		// current flag it is removed and then re-added, so it appears once.
		if (previousFlag != null && previousFlag != flag)
			SyncHandler.UpdateSyncerFlagUseageLegend_RemoveAllMatchingText(previousFlag, info);

		if (flag != null)
		{
			SyncHandler.UpdateSyncerFlagUseageLegend_RemoveAllMatchingText(flag, info);
			SyncHandler.UpdateSyncerFlagUseageLegend(flag, flagValue, info);
		}

		previousFlag = flag;
	}
}
