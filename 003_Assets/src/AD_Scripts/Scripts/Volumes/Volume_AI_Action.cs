/*
 * Trigger volume that, when the player enters it, commands each listed AI controller to take the
 * player as its target, move to a state and execute an intention with a commit duration. Each of
 * these three steps is optional. doOnce limits this to the first entry. A positive executionDelay
 * defers the commands through a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class Volume_AI_Action : Volume_Base
{
    public List<AIController> affectedTargets = new List<AIController>();
    public bool doOnce = true;
    public float executionDelay = 0f;
    public Data_AIBehaviour_State changeState;
    public Data_AIBehaviour_Intention executeIntention;
    public Vector2 intentionCommitDuration = Vector2.zero;

    public bool setTargetToPlayer = true;
    bool didTrigger = false;

    protected override void OnCharacterEnter(CharacterHandler character)
    {
        base.OnCharacterEnter(character);

        // The base entry logic runs for every character, but only the player fires the action.
        if (!character.getIsPlayer)
            return;

        Fire();
    }

    void Start()
    {
        GetComponent<BoxCollider>().isTrigger = true;
    }

    void Fire()
    {
        // didTrigger is set before the delay starts, so with doOnce a re-entry during the wait
        // queues nothing. Without doOnce, every entry starts its own delayed action.
        if (didTrigger && doOnce)
        {
            return;
        }

        didTrigger = true;

        if (executionDelay > 0)
        {
            StartCoroutine(DelayedAction(executionDelay));
        }
        else
            PerformAction();
    }

    IEnumerator DelayedAction(float delay)
    {
        yield return new WaitForSeconds(delay);
        PerformAction();
    }

    void PerformAction()
    {
        foreach (AIController aiController in affectedTargets)
        {
            if (aiController == null || aiController.getAiKnowledge == null)
                continue;

            // The target is set before the state change and the intention, so both run with the
            // player already as the target.
            if(setTargetToPlayer)
                aiController.getAiKnowledge.currentTarget = Character_CustomModule_PlayerController.instance.getCharacter;

            if (changeState != null)
            {
                aiController.TransitToState(changeState);
            }

            if (executeIntention != null)
            {
                aiController.ExecuteIntention(executeIntention, intentionCommitDuration);
            }
        }
    }
}
