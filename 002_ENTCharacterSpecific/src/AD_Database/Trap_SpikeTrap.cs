/*
 * Runs a spike trap that flips between on and off, driving the Animator bool "trapActivated" and
 * setting the damage zone's interval once on first enable. In Automatic mode each change of state
 * schedules the next one, so the trap keeps cycling. In Trigger mode it stays off until the
 * player's collider enters, then turns on and later back off. The ToggleState coroutines share
 * nextTransitionTime as the running schedule.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Trap_SpikeTrap : MonoBehaviour
{
    [SerializeField]
    [Tooltip("How long will the trap stay ON when activated?")]
    float activeTime = 1.5f;
    [SerializeField]
    [Tooltip("How long will the trap stay OFF when deactivated? Unused in 'Trigger' mode.")]
    float inactiveTime = 2.0f;
    [SerializeField]
    [Tooltip("Should the trap activate automatically on time, or manually when overlapped?")]
    ActivationMode activationMode;

    [SerializeField]
    enum ActivationMode
    {
        Automatic,
        Trigger
    }

    Animator animator;
    /// <summary>
    /// Required: the first OnEnable writes damageInterval to it without a null check.
    /// </summary>
    [SerializeField]
    [Tooltip("Target DamageZone to override damage interval.")]
    Volume_DamageZone damageZone;
    

    [Space]

    [SerializeField]
    [Tooltip("How long to wait before starting the cycles for the first time?")]
    float delayTime;

    [Space]

    [SerializeField]
    [Tooltip("Remember to add an Animation Event \"ToggleGameObjectGroup\" to the on/off animations!")]
    List<GameObject> gameObjectsToToggle;

    [Space]

    [Header("Remember to add an Animation Event \"ToggleGameObjectGroup\" to the on/off animations!")]
    [SerializeField]
    [Tooltip("Should the trap start ON or OFF?")]
    bool isActivated = false;

    /// <summary>
    /// Keeps the Animator lookup and damage-interval setup to the first enable, so later re-enables
    /// only restart the cycle.
    /// </summary>
    bool didInit;
    float nextTransitionTime;

    void OnEnable()
    {
        nextTransitionTime = Time.time;
        if (!didInit)
        {
            didInit = true;
            animator = GetComponent<Animator>();
            
            animator.SetBool("trapActivated", isActivated);

            switch (activationMode)
            {
                case ActivationMode.Automatic:
                    // With the defaults, 1.5 + 2.0 gives one hit per 3.5 second cycle.
                    damageZone.damageInterval = activeTime + inactiveTime;
                    break;
                case ActivationMode.Trigger:
                    // With the default activeTime, this is 1.5 + 0.5 = 2.0 seconds.
                    damageZone.damageInterval = activeTime + 0.5f; // Trigger must have a smaller deactivation time so you don't pass through the trap easily
                    break;
                default:
                    break;

            }
        }

        // Each enable ends in a transition that inverts isActivated. A trap set to start OFF shows
        // OFF during any delay, then turns ON.
        if (delayTime > 0.0f)
        {
            StartCoroutine(DelayedStart());
        }
        else
        {
            nextTransitionTime = Time.time;
            TransitionToNewState();
        }
    }

    void TransitionToNewState()
    {
        if (isActivated)
        {
            isActivated = false;
            animator.SetBool("trapActivated", false);
        }
        else
        {
            isActivated = true;
            animator.SetBool("trapActivated", true);
        }

        switch (activationMode)
        {
            case ActivationMode.Automatic:
                CallToggleState();
                break;
            case ActivationMode.Trigger:
                // After a trigger activation, only the ON state schedules its own end. Once OFF,
                // the trap waits for OnTriggerEnter.
                if (isActivated)
                    CallToggleState();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Takes no arguments and is called by name from the animations' Animation Event. Objects
    /// follow isActivated as it is at that moment.
    /// </summary>
    void ToggleGameObjectGroup()
    {
        foreach (GameObject gameObject in gameObjectsToToggle)
        {
            gameObject.SetActive(isActivated);
        }
    }

    void CallToggleState()
    {
        switch (activationMode)
        {
            case ActivationMode.Automatic:
                if (isActivated)
                    StartCoroutine(ToggleState(activeTime));
                else
                    StartCoroutine(ToggleState(inactiveTime));
                break;
            case ActivationMode.Trigger:
                if (isActivated)
                    StartCoroutine(ToggleState(activeTime));
                else
                    StartCoroutine(ToggleState(0.1f));
                break;
            default:
                break;
        }
    }

    IEnumerator ToggleState(float waitTime)
    {
        // Adds to the previous deadline rather than to Time.time, so frame overshoot does not
        // build up across cycles.
        nextTransitionTime += waitTime;

        while (Time.time < nextTransitionTime)
        {
            yield return null;
        }

        TransitionToNewState();
    }

    IEnumerator DelayedStart()
    {
        yield return new WaitForSeconds(delayTime);
        // Restarts the schedule when the delay ends, so the first wait counts from then and not
        // from enable.
        nextTransitionTime = Time.time;
        TransitionToNewState();
    }

    void OnTriggerEnter(Collider other)
    {
        switch (activationMode)
        {
            case ActivationMode.Automatic:
                break;
            case ActivationMode.Trigger:
                // Only the player's collider counts, and only while the trap is off.
                if(other == Character_CustomModule_PlayerController.playerCharacter.getCharacterCollider && !isActivated)
                {
                    if (delayTime > 0.0f)
                    {
                        StartCoroutine(DelayedStart());
                    }
                    else
                    {
                        nextTransitionTime = Time.time;
                        CallToggleState();
                    }
                }
                break;
            default:
                break;
        }
    }
}
