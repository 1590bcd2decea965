/*
 * Starts or stops the shield behaviour of the CharacterScript_AmalCreatureArm_Shield component on
 * the caster, depending on the serialized Functionality choice.
 */
using UnityEngine;


[CreateAssetMenu(menuName = "Data/Animation Event/Special/Character Specifics/Amal Arm")]
public class Data_AnimationEvent_Special_AmalArm : Data_AnimationEvent_Special
{
    [SerializeField] Functionality function;
    [SerializeField] float protectionDuration = 4f;

    public override void Execute(CharacterHandler caster)
    {
        if (function == Functionality.Protect)
        {
            var shield = caster.GetComponent<CharacterScript_AmalCreatureArm_Shield>();
            // Both branches look the component up on the caster itself, and they log an error
            // without acting when it is missing.
            if (shield == null)
            {
                Debug.LogError("The caster of this event must have an 'CharacterScript_AmalCreatureArm_Shield' scripted attached to himself.");
                return;
            }

            // Only the Protect branch uses protectionDuration, which defaults to 4.
            shield.StartProtectingAmal(protectionDuration);
        }
        else if (function == Functionality.StopProtect)
        {
            var shield = caster.GetComponent<CharacterScript_AmalCreatureArm_Shield>();
            if (shield == null)
            {
                Debug.LogError("The caster of this event must have an 'CharacterScript_AmalCreatureArm_Shield' scripted attached to himself.");
                return;
            }

            shield.StopProtectingAmal();
        }
    }

    /// <summary>
    /// A private enum; Protect is its first member and so the default for a new asset.
    /// </summary>
    enum Functionality { Protect, StopProtect }
}
