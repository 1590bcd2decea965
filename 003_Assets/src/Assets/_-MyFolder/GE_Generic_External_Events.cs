/*
 * Runs a serialized UnityEvent, plus the subclass hook ExtraFlagFunctions, once the Syncer on this
 * object has loaded, but only if its stored flag equals 1. Start calls the handler now if loading
 * already finished, or else registers it as a callback. A missing flag is created as 0, and
 * EnableSyncerFlag sets it to 1.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Syncer))]
public class GE_Generic_External_Events : MonoBehaviour
{
	private string flag = "Event Enabled Flag";

	private Syncer syncer;

	[SerializeField]
	private UnityEvent ifFlagEnabled;

	private void Reset()
	{
		syncer = GetComponent<Syncer>();
	}

	private void Start()
	{
		if (!syncer)
		{
			syncer = GetComponent<Syncer>();
		}
		if (syncer.getIsLoaded)
		{
			OnSyncerReady();
			return;
		}
		syncer.OnSyncerReady(OnSyncerReady);
	}

	private void OnSyncerReady()
	{
		if (syncer.HasFlag(flag))
		{
			if (syncer.GetFlagValue(flag) == 1)
			{
				ifFlagEnabled.Invoke();
				ExtraFlagFunctions();
			}
		}
		else
		{
			syncer.SetFlagValue(flag, 0);
		}
	}

	public void EnableSyncerFlag()
	{
		syncer.SetFlagValue(flag, 1);
	}

	protected virtual void ExtraFlagFunctions()
	{
	}
}
