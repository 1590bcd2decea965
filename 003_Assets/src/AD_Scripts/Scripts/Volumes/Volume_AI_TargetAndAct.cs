/*
 * Trigger volume that, as the player enters and leaves, points the listed AI controllers at the
 * player and moves them between an entry state and an exit state. The player is cached in Start
 * from the player controller's static reference, and entry and exit events from other characters
 * are ignored. On entry, each valid controller gets the player as its target, may have
 * auto-targeting blocked, and moves to inState unless targetOnly is set. On exit, blocking is
 * lifted and, unless targetOnly is set, the controller moves to outState. The current target is
 * kept. A positive delay staggers the controllers one after another. TransitionByEvent applies the
 * same steps to all of them at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class Volume_AI_TargetAndAct : Volume_Base
{
    [SerializeField] [Tooltip("List of AI characters to affect.")]
    List<AIController> aiCharacters;
    [SerializeField] [Tooltip("Add a delay between each AI state transition.")]
    float delay;

    [Space]
    [SerializeField] [Tooltip("Should this volume Block autotargeting? Should be off when transitioning to Alert states and the like.")]
    bool blockAutoTargeting = true;

    CharacterHandler player;

    [SerializeField] [Tooltip("Should this volume just set the actors' target or also set states?")]
    bool targetOnly;
    [SerializeField] [Tooltip("State to go to when ENTERING the volume.")]
    Data_AIBehaviour_State inState;
    [SerializeField] [Tooltip("State to go to when LEAVING the volume.")]
    Data_AIBehaviour_State outState;

    void Start()
    {
        // On failure the error is logged and the component disabled. player is still cached.
        if (aiCharacters.Capacity == 0)
        {
            Debug.LogError("Target and Act Volume setup failed - AI Characters list is empty");
            enabled = false;
        }

        player = Character_CustomModule_PlayerController.playerCharacter;
    }

    public override string GetVolumeType()
    {
        return "Target and Act";
    }

    protected override void OnCharacterEnter(CharacterHandler character)
    {
        if (character == player)
        {
            if (delay <= 0)
            {
                foreach (AIController aiCharacter in aiCharacters)
                {
                    TransitionToInState(aiCharacter);
                }
            }
            else
            {
                // The i-th controller waits delay * i seconds. Example: with delay 0.5 and three
                // controllers, they act at 0, 0.5 and 1.0 seconds. The first still goes through a
                // coroutine.
                for (int i = 0; i < aiCharacters.Count; i++)
                {
                    StartCoroutine(DelayedExecution(true, aiCharacters[i], delay * i));
                }
            }
        }
    }

    void TransitionToInState(AIController character)
    {
        if (character == null) return;

        // Inactive, uninitialised or dead controllers are skipped. For staggered calls this check
        // runs only when each coroutine ends, so a controller that dies during the wait is
        // skipped.
        if(character.gameObject.activeSelf && character.didInit && character.getCharacterHandler.getIsAlive)
        {
            character.getAiKnowledge.currentTarget = player;

            // This only ever sets blocking. Clearing it is left to the exit path.
            if (blockAutoTargeting)
            {
                character.blockAutoTargeting = true;
            }

            if (!targetOnly && inState != null)
            {
                character.TransitToState(inState);
            }
        }
    }

    protected override void OnCharacterExit(CharacterHandler character)
    {
        if (character == player)
        {
            if (delay <= 0)
            {
                foreach (AIController aiCharacter in aiCharacters)
                {
                    TransitionToOutState(aiCharacter);
                }
            }
            else
            {
                for (int i = 0; i < aiCharacters.Count; i++)
                {
                    StartCoroutine(DelayedExecution(false, aiCharacters[i], delay * i));
                }
            }
        }
    }

    void TransitionToOutState(AIController character)
    {
        if (character == null) return;

        if(character.gameObject.activeSelf && character.didInit && character.getCharacterHandler.getIsAlive)
        {
            // Blocking is cleared whatever blockAutoTargeting is set to, which also undoes a block
            // set elsewhere.
            character.blockAutoTargeting = false;

            if (!targetOnly && outState != null)
            {
                character.TransitToState(outState);
            }
        }
    }

    IEnumerator DelayedExecution(bool transitionIn, AIController target, float totalDelay)
    {
        yield return new WaitForSeconds(totalDelay);

        if (transitionIn)
        {
            TransitionToInState(target);
        }
        else
        {
            TransitionToOutState(target);
        }
    }

    /// <summary>
    /// Uses no delay, and enter and exit are chosen by the caller instead of by trigger events.
    /// </summary>
    public void TransitionByEvent(bool transitionIn)
    {
        if (transitionIn)
        {
            foreach (AIController character in aiCharacters)
            {
                TransitionToInState(character);
            }
        }
        else
        {
            foreach (AIController character in aiCharacters)
            {
                TransitionToOutState(character);
            }
        }
    }
}
