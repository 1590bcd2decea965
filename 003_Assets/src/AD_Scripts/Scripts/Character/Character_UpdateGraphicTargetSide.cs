/*
 * Keeps the animator's "Target Side" float pointing toward the AI's current target: -1 when the
 * character stands right of the target, 1 when it stands left. Start takes the character handler
 * from the sibling graphic handler, then the AI controller and animator from it, and subscribes
 * IntentionExecuted to the controller's intention-executed delegate. So aiController must be set
 * in Start before any intention runs. Each executed intention may recompute targetSide, instantly
 * or gradually and possibly reversed, depending on which inspector list holds it. Update then
 * eases the animator value toward targetSide.
 */
using System.Collections.Generic;
using UnityEngine;

public class Character_UpdateGraphicTargetSide : MonoBehaviour
{
    [SerializeField] float changeSideSpeed = 4f;

    [Space]
    [SerializeField] [Tooltip("Character animator wont change side while executing those intentions.")]
    List<Data_AIBehaviour_Intention> cancelChangeSideIntentions = new List<Data_AIBehaviour_Intention>();
    [SerializeField] [Tooltip("Character animator will slowly change target side when executing an intention from that list.")]
    List<Data_AIBehaviour_Intention> gradualSideChangeIntentions = new List<Data_AIBehaviour_Intention>();
    [SerializeField] [Tooltip("Character target side will be the opposite of it's actual side.")]
    List<Data_AIBehaviour_Intention> reverseSideIntentions = new List<Data_AIBehaviour_Intention>();

    CharacterHandler characterHandler;
    AIController aiController;
    Transform graphicCarrier;
    Animator characterAnimator;

    Transform targetTransform;

    /// <summary>
    /// Starts at 1, so before any target is known Update eases the animator toward the 1 side.
    /// </summary>
    float targetSide = 1f;

    void Start()
    {
        graphicCarrier = transform.parent;

        characterHandler = GetComponent<CharacterGraphicHandler>().getCharacterHandler;
        aiController = characterHandler.getAiController;
        characterAnimator = characterHandler.getCharacterAnimator;
        characterHandler.getAiController.delegate_StateIntentionExecuted += IntentionExecuted;
    }

    void Update()
    {
        // Moves at most changeSideSpeed units per second; with the default 4, a full flip from -1
        // to 1 takes 0.5 s. After an instant update the animator already holds targetSide, so this
        // step changes nothing.
        characterHandler.getCharacterAnimator.SetFloat("Target Side", Mathf.MoveTowards(characterHandler.getCharacterAnimator.GetFloat("Target Side"), targetSide, changeSideSpeed * Time.deltaTime));
    }

    void IntentionExecuted(Data_AIBehaviour_State.StateIntention stateIntention, bool firingLeads)
    {        
        // The cancel list is checked first, so an intention that is also in the gradual or reverse
        // lists still leaves targetSide unchanged.
        if (stateIntention.aiIntention == null || cancelChangeSideIntentions.Contains(stateIntention.aiIntention))
            return;

        bool instant = true;
        if (gradualSideChangeIntentions.Contains(stateIntention.aiIntention))
        {
            instant = false;
        }

        bool reverse = false;
        if (reverseSideIntentions != null && reverseSideIntentions.Count > 0)
        {
            if (reverseSideIntentions.Contains(stateIntention.aiIntention))
            {
                reverse = true;
            }
        }

        UpdateTargetSide(instant, reverse);
    }

    /// <summary>
    /// Instant and not reversed, for callers outside the intention delegate.
    /// </summary>
    public void UpdateTargetSide()
    {
        UpdateTargetSide(true, false);
    }

    public void UpdateTargetSide(bool instant, bool reverse)
    {
        // With no target, both targetSide and the animator keep their last values.
        if (aiController.getAiKnowledge.currentTarget == null)
            return;

        targetTransform = aiController.getAiKnowledge.currentTarget.transform;

        // Example: character at x = 5 and target at x = 2 gives 3 > 0, so targetSide is -1. Equal
        // x positions give 1.
        float finalInput = characterHandler.transform.position.x - targetTransform.position.x;
        targetSide = (finalInput > 0) ? -1 : 1;

        if(reverse)
        {
            targetSide *= -1;
        }

        // When not instant only targetSide changes, and Update blends the animator toward it over
        // the following frames.
        if (instant)
            characterHandler.getCharacterAnimator.SetFloat("Target Side", targetSide);
    }
}
