/*
 * Listens for global flag changes from Start onward and invokes firedEvent each time this flag
 * changes to requiredValue.
 */
using UnityEngine;
using UnityEngine.Events;

public class Gameplay_EventOnSyncerFlagChange : MonoBehaviour
{
    [SerializeField] GlobalSyncerFlag flag;
    [SerializeField] int requiredValue;

    public UnityEvent firedEvent;

    void Start()
    {
        SyncHandler.instance.delegate_onGlobalSyncerFlagChange += OnSyncerFlagChange;
    }

    void OnSyncerFlagChange(string flagName, int flagValue)
    {
        // Flags are matched by the asset's name string.
        if (flagName == flag.name && flagValue == requiredValue)
        {
            firedEvent.Invoke();
        }
    }
}
