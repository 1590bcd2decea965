/*
 * Lets a crab lose one claw per parry, on whichever side the player stands, and picks each grab
 * attack by whether that claw remains. Start hooks the character's parry-block and parry-hit
 * delegates to the same handler. That handler clears recoil notes on the hit points, hides the
 * claw socket and clears a per-side flag. The two grab methods later read those flags to choose
 * between the grab-catch special and the item event.
 */
using UnityEngine;

public class CharacterScript_Crab : MonoBehaviour
{
    [SerializeField] Gameplay_HitablePoint centerHitable;

    [Space]

    [SerializeField] Gameplay_HitablePoint rightHitable;
    [SerializeField] Transform rightSocket;

    [Space]

    [SerializeField] Gameplay_HitablePoint leftHitable;
    [SerializeField] Transform leftSocket;

    [Space]

    [SerializeField] Data_AnimationEvent_Special_Grab_Catch grabAttackEventLeft_grab;
    [SerializeField] Data_AnimationEvent_Item grabAttackEventLeft_item;

    [SerializeField] Data_AnimationEvent_Special_Grab_Catch grabAttackEventRight_grab;
    [SerializeField] Data_AnimationEvent_Item grabAttackEventRight_item;

    CharacterHandler characterHandler;
    CharacterGraphicHandler characterGraphicHandler;

    /// <summary>
    /// True until a parry on that side removes the claw; nothing here sets it back, so each claw is
    /// lost at most once.
    /// </summary>
    bool rightActive = true;
    bool leftActive = true;

    // Start is called before the first frame update
    void Start()
    {
        characterGraphicHandler = GetComponent<CharacterGraphicHandler>();
        characterHandler = characterGraphicHandler.getCharacterHandler;

        characterHandler.getDelegates.delegate_onParryBlock += OnParryTaken;
        characterHandler.getDelegates.delegate_onParryHitTaken += OnParryTaken;
    }

    // When parried
    private void OnParryTaken()
    {
        // Player x minus crab x: a positive value means right (+1). Zero or negative counts as
        // left (-1); for example, when both stand at x = 4, the left claw is taken.
        int side = Character_CustomModule_PlayerController.playerCharacter.transform.position.x - transform.position.x > 0 ? 1 : -1;

        Gameplay_HitablePoint targetHitable = null;
        Transform targetSocket = null;

        if (side > 0)
        {
            // A side already lost ignores further parries, so its notes and socket are changed
            // only on the first parry from that side.
            if (!rightActive)
            {
                return;
            }
            targetHitable = rightHitable;
            targetSocket = rightSocket;
            // Drops the center point's recoil note for this side once the claw on that side is
            // gone.
            centerHitable.hitParamsNotes.Remove("Recoil If Right");
            rightActive = false;
        }
        else
        {
            if (!leftActive)
            {
                return;
            }
            targetHitable = leftHitable;
            targetSocket = leftSocket;
            centerHitable.hitParamsNotes.Remove("Recoil If Left");
            leftActive = false;
        }

        targetHitable.hitParamsNotes.Remove("Recoil"); // enable general hit's effect
        targetSocket.gameObject.SetActive(false); // hide any claw left
    }

    // Utility functions

    public void GrabAttackLeft()
    {
        if (leftActive)
        {
            // While the claw is present, play the grab-catch special; after it is lost, fall back
            // to the item event instead.
            characterGraphicHandler.Special(grabAttackEventLeft_grab);
        }
        else
        {
            characterGraphicHandler.Item(grabAttackEventLeft_item);
        }
    }

    public void GrabAttackRight()
    {
        if (rightActive)
        {
            characterGraphicHandler.Special(grabAttackEventRight_grab);
        }
        else
        {
            characterGraphicHandler.Item(grabAttackEventRight_item);
        }
    }

    // End of utility functions
}
