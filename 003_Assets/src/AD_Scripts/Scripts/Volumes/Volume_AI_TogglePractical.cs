/*
 * Puts a set of AI characters into a toggle-practical intention once they are ready, and wakes
 * them when the player's collider enters the trigger box. OnEnable (or Start) launches LateStart.
 * LateStart waits for targets to initialize, forces setup on the rest, pauses 0.1 seconds and then
 * calls SleepCall. SleepCall gives idle targets the sleep intention and registers this volume with
 * it. WakeCall resumes those intentions, restores auto-rotation and switches the volume off.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class Volume_AI_TogglePractical : MonoBehaviour 
{
    public List<AIController> affectedTargets = new List<AIController>();
    public Data_AIBehaviour_Intention_TogglePractical sleepIntention;
    [SerializeField] bool sleepCallOnStart = true;
    [SerializeField] Vector3 newRotation = Vector3.zero;
    [SerializeField] bool blocksAutoRotation;



    private bool didWake;
    private bool didStartup;
    private Coroutine startupCoroutine;

    void Start()
    {
        // Without an intention or any target there is nothing to toggle, so the whole object is
        // deactivated.
        if(sleepIntention == null || affectedTargets.Count == 0)
        {
            Debug.LogError($"Sleep Volume is not set up properly.");
            gameObject.SetActive(false);
            return;
        }
        GetComponent<BoxCollider>().isTrigger = true;

        // OnEnable runs before Start and stores its coroutine handle, so this check keeps
        // LateStart from being started a second time.
        if (sleepCallOnStart && startupCoroutine == null)
        {
            StartCoroutine(LateStart());
        }
    }

    private void OnEnable()
    {
        if (sleepCallOnStart && !didStartup && startupCoroutine == null)
        {
            if (startupCoroutine != null)
            {
                StopCoroutine(startupCoroutine);
            }
            startupCoroutine = StartCoroutine(LateStart());
        }
    }

    void OnDisable()
    {
        // Clearing the handle lets OnEnable start LateStart again if the volume is re-enabled
        // before startup finished.
        if (startupCoroutine != null)
        {
            StopCoroutine(startupCoroutine);
            startupCoroutine = null;
        }
    }

    IEnumerator LateStart()
    {
        bool wakeAllTargets = false;
        // The flag turns true as soon as one target is active and initialized, not all of them;
        // each pass that finds none waits one frame.
        while(!wakeAllTargets)
        {
            foreach (AIController target in affectedTargets)
            {
                if (target == null)
                    continue;

                if (!target.gameObject.activeSelf)
                        continue;    

                if (target.getCharacterHandler == null || !target.getCharacterHandler.didInit)
                    continue;

                wakeAllTargets = true;
            }

            yield return null;
        }
        
        // Manually call the Setups for AI characters since they're not loaded yet.
        foreach (AIController target in affectedTargets)
        {
            if (target == null)
                continue;

            if (target.getCharacterHandler == null)
                continue;

            if (!target.getCharacterHandler.didInit)
            {
                target.getCharacterHandler.SetupCharacter();
            }
        }

        yield return new WaitForSeconds(0.1f);

        startupCoroutine = null;
        SleepCall();
    }

    public void SleepCall()
    {
        didWake = false;
        didStartup = true;
        foreach(AIController target in affectedTargets)
        {
            if (target == null) continue;
            if (!target.gameObject.activeSelf) continue;
            
            // Only targets with no current intention are put to sleep, and the intention they then
            // hold is told about this volume; a target that is already busy keeps its intention.
            if(target.getCurrentIntention == null)
            {
                target.ExecuteIntention(sleepIntention, Vector2.one * -1);
                ((Data_AIBehaviour_Intention_TogglePractical)target.getCurrentIntention).RegisterToggleVolume(this);

                if (blocksAutoRotation)
                {
                    target.getCharacterHandler.blockAutoRotation = true;
                    target.transform.eulerAngles = newRotation;
                }
            }
        }
    }

    public void WakeCall()
    {
        if (didWake)
            return;

        foreach(AIController target in affectedTargets)
        {
            if (target == null) continue;

            Data_AIBehaviour_Intention currentIntention = target.getCurrentIntention;
            if (currentIntention != null)
            {
                // This is an exact type comparison, so intentions of a derived type are not
                // resumed.
                if (currentIntention.GetType() == typeof(Data_AIBehaviour_Intention_TogglePractical))
                {
                    ((Data_AIBehaviour_Intention_TogglePractical)currentIntention).Resume();
                }
            }

            if (blocksAutoRotation)
            {
                target.getCharacterHandler.blockAutoRotation = false;
            }
        }

        // Deactivate
        GetComponent<BoxCollider>().enabled = false;
        // With the collider and component disabled, later player entries do not wake the targets
        // again.
        enabled = false;
    }

    void OnTriggerEnter(Collider col)
    {
        if (!col.CompareTag("Character"))
            return;

        if (didWake) 
            return;

        // Only the player's own collider wakes the targets; other characters with the same tag are
        // ignored.
        if (col != Character_CustomModule_PlayerController.playerCharacter.getCharacterCollider)
            return;

        WakeCall();
    }
}
