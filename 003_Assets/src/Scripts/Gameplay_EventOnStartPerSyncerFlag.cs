/*
 * Invokes eventsOnStart once, as soon as this object's Syncer has loaded, if the named local flag
 * equals value.
 */
using UnityEngine;
using UnityEngine.Events;

public class Gameplay_EventOnStartPerSyncerFlag : MonoBehaviour
{
    [SerializeField] string flag;
    [SerializeField] int value;

    Syncer syncer;

    [SerializeField] UnityEvent eventsOnStart;

    void Start()
    {
        syncer = GetComponent<Syncer>();
        // Without a Syncer on the same object, the events never fire.
        if (syncer)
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

    void OnSyncerReady()
    {
        if (syncer.GetFlagValue(flag) == value)
        {
            eventsOnStart.Invoke();
        }
    }
}
