/*
 * Copies onto this object's AIController each state intention that the mimic target executes,
 * either right away or after mimicDelay seconds.
 */
using UnityEngine;


[RequireComponent ( typeof ( AIController ) )]

public class Gameplay_Character_AI_MimicIntentions: MonoBehaviour
{
    /// <summary>
    /// If left empty, the component does nothing.
    /// </summary>
    [SerializeField] AIController mimicTarget;
    /// <summary>
    /// Zero or less runs the intention in the same call. A positive value waits in scaled seconds
    /// through WaitForSeconds.
    /// </summary>
    [SerializeField] float mimicDelay;

    AIController aiController;

    void Start ()
    {
        if ( mimicTarget == null )
        {
            return;
        }

        aiController = GetComponent<AIController>();
        // Removed again in OnDestroy, so the target does not keep calling into a destroyed
        // component.
        mimicTarget.delegate_StateIntentionExecuted += OnStateIntentionExecuted;
    }

    private void OnDestroy ()
    {
        if ( mimicTarget != null )
        {
            mimicTarget.delegate_StateIntentionExecuted -= OnStateIntentionExecuted;
        }
    }

    void OnStateIntentionExecuted(Data_AIBehaviour_State.StateIntention stateIntention, bool firingLeads)
    {
        if (mimicDelay > 0f)
        {
            // Each intention gets its own coroutine, so several can be pending at once. Unity
            // stops them if this GameObject is deactivated.
            StartCoroutine(IntentionDelay(mimicDelay, stateIntention, firingLeads));
        }
        else
        {
            aiController.ExecuteStateIntention(stateIntention, firingLeads);
        }
    }

    System.Collections.IEnumerator IntentionDelay(float time, Data_AIBehaviour_State.StateIntention stateIntention, bool firingLeads)
    {
        yield return new WaitForSeconds(time);
        aiController.ExecuteStateIntention(stateIntention, firingLeads);
    }
}
