/*
 * Applies the serialized modifier effect to the caster as a timed modifier lasting duration
 * seconds, five by default.
 */
using UnityEngine;


[CreateAssetMenu(menuName = "Data/Animation Event/Special/Combat/Give Modifier Effect")]
public class Data_AnimationEvent_Special_GiveModifierEffect : Data_AnimationEvent_Special
{
    [SerializeField] float duration = 5f;
    [SerializeField] Profile_ModifierEffect effect;

    public override void Execute(CharacterHandler caster)
    {
        caster.getModifierHandler.ApplyTimedModifier(effect, duration);
    }
}
