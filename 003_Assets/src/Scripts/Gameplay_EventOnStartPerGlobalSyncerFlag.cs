/*
 * Invokes firedEvent once on Start if the global flag currently holds requiredValue.
 */
using UnityEngine;
using UnityEngine.Events;

public class Gameplay_EventOnStartPerGlobalSyncerFlag : MonoBehaviour
{
    [SerializeField] private GlobalSyncerFlag flag;
    [SerializeField] private int requiredValue;

    public UnityEvent firedEvent;

    void Start()
    {
        if (flag.GetFlagValue() == requiredValue)
        {
            firedEvent.Invoke();
        }
    }
}
