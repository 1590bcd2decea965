/*
 * Moves and turns the Whisper boss from its animator and AI events. Each frame the animator floats
 * "Dance Movement Curve" and "Dance Side" push it sideways, and in encounter phase 1 the
 * animator's "Target Side" eases toward targetSide. AI intention events, subscribed in Start, pick
 * targetSide from where the player stands, then either snap the animator float or leave it to that
 * easing. Enlarge grows the parent graphic carrier, then scales the character data's width and
 * height.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterScript_Whisper : MonoBehaviour
{
    [SerializeField] float danceMovementSpeed = 1;

    [Space]
    [SerializeField] float enlargeSize = 1.5f;
    [SerializeField] float enlargeSpeed = 0.4f;

    [SerializeField]
    [Tooltip("Character animator wont change side while executing those intentions.")]
    List<Data_AIBehaviour_Intention> cancelChangeSideIntentions = new List<Data_AIBehaviour_Intention>();
    [SerializeField]
    [Tooltip("Character animator will slowly change target side when executing an intention from that list.")]
    List<Data_AIBehaviour_Intention> gradualSideChangeIntentions = new List<Data_AIBehaviour_Intention>();

    CharacterHandler characterHandler;
    AIController aiController;
    Transform graphicCarrier;
    Data_Character characterData;
    Animator characterAnimator;
    Transform playerTransform;

    Gameplay_Boss_Whisper whisperEncounterHandler;

    /// <summary>
    /// Side to face the player: -1 when Whisper is right of the player, 1 otherwise; starts at 1.
    /// </summary>
    float targetSide = 1.0f;

    void Start()
    {
        graphicCarrier = transform.parent;
        characterHandler = GetComponent<CharacterGraphicHandler>().getCharacterHandler;
        aiController = characterHandler.getAiController;
        characterData = characterHandler.getCharacterData;
        characterAnimator = characterHandler.getCharacterAnimator;
        playerTransform = Character_CustomModule_PlayerController.playerCharacter.transform;
        whisperEncounterHandler = Gameplay_Boss_Whisper.instance;

        aiController.delegate_StateIntentionExecuted += IntentionExecuted;
    }
    
    void Update()
    {
        HandleDanceMovement();

        // At 4 units per second, a flip from -1 to 1 takes half a second.
        if (whisperEncounterHandler != null && whisperEncounterHandler.getCurrentPhase == 1)
            characterHandler.getCharacterAnimator.SetFloat("Target Side", Mathf.MoveTowards(characterHandler.getCharacterAnimator.GetFloat("Target Side"), targetSide, 4.0f * Time.deltaTime));
    }

    void HandleDanceMovement()
    {
        var curve = characterAnimator.GetFloat("Dance Movement Curve");
        // A zero curve means no dance motion this frame; otherwise speed is curve times side, e.g.
        // curve 2 and side -1 move 2 units per second left.
        if (curve == 0.0f)
            return;

        var dir = characterAnimator.GetFloat("Dance Side");
        transform.position += Vector3.right * curve * dir * Time.deltaTime;
    }
    public void Enlarge()
    {
        StartCoroutine(HandleEnlarging());
    }
    IEnumerator HandleEnlarging()
    {
        var targetScale = Vector3.one * enlargeSize;
        var initialScale = graphicCarrier.localScale.x;
        while (graphicCarrier.localScale != targetScale)
        {
            graphicCarrier.localScale = Vector3.MoveTowards(graphicCarrier.localScale, targetScale, enlargeSpeed * Time.deltaTime);
            yield return null;
        }

        // Both sizes grow by 1 plus the x scale gained: from 1 to 1.5 that is times 1.5, but from
        // 1.2 it is times 1.3. MoveTowards lands exactly on the target, so the loop above ends.
        characterData.othersModule.characterWidth *= 1 + (enlargeSize - initialScale);
        characterData.othersModule.characterHeight *= 1 + (enlargeSize - initialScale);
    }
    void IntentionExecuted(Data_AIBehaviour_State.StateIntention stateIntention, bool firingLeads)
    {
        // Null intentions, those in cancelChangeSideIntentions, phase 0 and a missing encounter
        // handler all leave the side unchanged.
        if (stateIntention.aiIntention == null || cancelChangeSideIntentions.Contains(stateIntention.aiIntention))
            return;

        if (whisperEncounterHandler == null || whisperEncounterHandler.getCurrentPhase == 0)
            return;

        var distance = characterHandler.transform.position.x - playerTransform.position.x;
        targetSide = distance > 0 ? -1 : 1;

        // Gradual intentions only set targetSide and rely on Update's easing; all others snap the
        // animator at once.
        if(!gradualSideChangeIntentions.Contains(stateIntention.aiIntention))
            characterHandler.getCharacterAnimator.SetFloat("Target Side", targetSide);
    }
}
