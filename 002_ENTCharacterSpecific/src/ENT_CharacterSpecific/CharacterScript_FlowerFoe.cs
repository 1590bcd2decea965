/*
 * Drives a burrowing enemy from animation events in one of three modes set in the inspector. In
 * Follow mode, Start subscribes to the AI's state-change delegate, and the burrow and unburrow
 * events switch AI states. The state handler then hides the UI and plays the burrow start effect
 * on entering burrowState, and restores both on any other state. In TeleportAway mode, burrowing
 * runs a teleport special. In TeleportIn mode, burrowing faces the current target and forces an
 * intention when none is running.
 */
using UnityEngine;

/// <summary>
/// Necessary for FlowerFoe to work.
/// It has its Burrow Behaviour set so that it behaves differently if it is set
/// to Teleport Away or Teleport In
/// </summary>
public class CharacterScript_FlowerFoe : MonoBehaviour
{
    enum OnBurrowBehaviour
    {
        Follow,
        TeleportAway,
        TeleportIn
    }
    [SerializeField] OnBurrowBehaviour onBurrowBehaviour;

    [Space]

    [SerializeField] Data_AIBehaviour_State unburrowState;
    [SerializeField] Data_AIBehaviour_State burrowState;
    [SerializeField] Data_AnimationEvent_Special_TeleportToPoint teleportAwayEvent;
    [SerializeField] Data_AIBehaviour_Intention teleportInIntention;

    CharacterGraphicHandler graphicHandler;
    AIController aiController;

    // Start is called before the first frame update
    void Start()
    {
        graphicHandler = GetComponent<CharacterGraphicHandler>();
        aiController = graphicHandler.getCharacterHandler.getAiController;

        // Only Follow mode listens for state changes, so in the teleport modes the UI and burrow
        // effects are never toggled by this script.
        if (onBurrowBehaviour == OnBurrowBehaviour.Follow)
        {
            aiController.delegate_stateChanged += OnStateChanged;
        }
    }

    private void OnStateChanged(Data_AIBehaviour_State newState)
    {
        if (newState == burrowState)
        {
            graphicHandler.getCharacterHandler.ToggleUI(false);
            graphicHandler.getCharacterEffectsHandler.EffectName("Burrow Start");
        }
        else
        {
            // Any state other than burrowState counts as unburrowed, including states unrelated to
            // burrowing.
            graphicHandler.getCharacterHandler.ToggleUI(true);
            graphicHandler.getCharacterEffectsHandler.EffectName("Burrow Stop");
        }
    }

    // Called from animation
    public void FlowerFoe_Burrow()
    {
        if (onBurrowBehaviour == OnBurrowBehaviour.Follow)
        {
            aiController.TransitToState(burrowState);
        }
        else if (onBurrowBehaviour == OnBurrowBehaviour.TeleportAway)
        {
            teleportAwayEvent.Execute(graphicHandler.getCharacterHandler);
        }

        // This check is separate from the chain above. A running intention skips it, so an ongoing
        // intention is not replaced by the teleport-in.
        if (onBurrowBehaviour == OnBurrowBehaviour.TeleportIn && aiController.getCurrentIntention == null)
        {
            // Without a target, facing is skipped but the intention is still forced.
            if (aiController.getAiKnowledge.currentTarget != null)
            {
                aiController.getCharacterHandler.FaceTowardsTransform(aiController.getAiKnowledge.currentTarget.transform);
            }
            aiController.ForceExecuteIntention(teleportInIntention);
        }
    }

    // Called from animation
    public void FlowerFoe_Unburrow()
    {
        // Only Follow mode reacts to unburrow; in the teleport modes this event does nothing.
        if (onBurrowBehaviour == OnBurrowBehaviour.Follow)
        {
            aiController.TransitToState(unburrowState);
        }
    }

    // End of custom functions
}
