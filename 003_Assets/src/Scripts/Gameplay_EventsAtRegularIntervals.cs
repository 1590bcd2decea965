using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Cycles a state between on and off forever, invoking a warning event shortly before each switch
/// and the on or off event at the switch. Each enable restores the state first seen by Init and
/// restarts the cycle, after executionDelay if one is set. Each stage waits until an absolute
/// nextTransitionTime that is advanced by fixed amounts, so late frames do not add up to drift.
/// </summary>
public class Gameplay_EventsAtRegularIntervals : MonoBehaviour
{
    [SerializeField] bool isOn = false;

    [Space]
    [SerializeField]
    [Tooltip("How long to wait before starting this script?")]
    float executionDelay = 0;

    [Tooltip("Seconds to \"stay on\"")]
    [SerializeField] float timeOn = 3;

    [Tooltip("Seconds to \"stay off\"")]
    [SerializeField] float timeOff = 5;

    [Tooltip("How long before transitioning to ON should we play warning events?")]
    [SerializeField] float warningTime = 1f;

    [Tooltip("How long before transitioning to OFF should we play warning events?")]
    [SerializeField] float warningTimeOnToOff = 1f;

    [SerializeField] public UnityEvent invokeOnOn;
    [SerializeField] public UnityEvent invokeOnOff;
    [SerializeField] public UnityEvent invokeOnWarning;
    [SerializeField] public UnityEvent invokeOnWarningOnToOff;

    Transform playerTransform;



    void OnEnable()
    {
        // The player may not exist yet on the first enable, so Init is put off to the end of the
        // frame.
        if(Character_CustomModule_PlayerController.instance == null)
        {
            StartCoroutine(LateInit());
            return;
        }

        Init();
    }

    IEnumerator LateInit()
    {
        yield return new WaitForEndOfFrame();

        Init();
    }

    void Init()
    {
        if (!didInit)
        {

            playerTransform = Character_CustomModule_PlayerController.playerCharacter.transform;

            // Kept from the first Init so that every later enable starts from the same state.
            startsOn = isOn;

            didInit = true;
        }

        isOn = startsOn;

        if (executionDelay > 0)
        {
            StartCoroutine(DelayedExecution(executionDelay));
        }
        else
        {
            nextTransitionTime = Time.time;
            PerformToggle();
        }
    }

    float nextTransitionTime;

    bool startsOn;

    bool didInit;

    /// <summary>
    /// The current state decides which stage runs next, so an object that starts off fires its
    /// warning and then its on event first. Example with the default values, from t = 0 and off:
    /// warning at 4, on at 5, warning at 7, off at 8, warning at 12. If a warning time exceeds its
    /// stage time, that warning fires without waiting.
    /// </summary>
    IEnumerator ToggleStates()
    {
        if (isOn)
        {
            nextTransitionTime += timeOn - warningTimeOnToOff;

            while (Time.time < nextTransitionTime)
                yield return null;

            PerformWarningOnToOffActions();
            nextTransitionTime += warningTimeOnToOff;

            while (Time.time < nextTransitionTime)
                yield return null;

            PerformOffActions();

            isOn = false;
        }
        else
        {
            nextTransitionTime += timeOff - warningTime;

            while (Time.time < nextTransitionTime)
                yield return null;

            PerformWarningActions();
            nextTransitionTime += warningTime;

            while (Time.time < nextTransitionTime)
                yield return null;

            PerformOnActions();
            isOn = true;
        }

        // Each stage ends by starting a new coroutine for the next stage, so only one cycle runs
        // at a time.
        PerformToggle();
    }

    void PerformToggle()
    {
        StartCoroutine(ToggleStates());
    }

    IEnumerator DelayedExecution(float delay)
    {
        yield return new WaitForSeconds(delay);
        nextTransitionTime = Time.time;
        PerformToggle();
    }

    /// <summary>
    /// The four actions are virtual so that subclasses can replace or extend the events.
    /// </summary>
    protected virtual void PerformOffActions()
    {
        invokeOnOff.Invoke();
    }

    protected virtual void PerformWarningActions()
    {
        invokeOnWarning.Invoke();
    }

    protected virtual void PerformOnActions()
    {
        invokeOnOn.Invoke();
    }

    protected virtual void PerformWarningOnToOffActions()
    {
        invokeOnWarningOnToOff.Invoke();
    }

    public void ForceOff()
    {
        PerformOffActions();
        // Setting enabled to false does not stop coroutines in Unity, so they are stopped
        // explicitly. Enabling the component again restarts the cycle through OnEnable.
        StopAllCoroutines();
        enabled = false;
    }
}
