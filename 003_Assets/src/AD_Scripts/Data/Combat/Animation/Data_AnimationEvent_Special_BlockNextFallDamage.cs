/*
 * Tells the caster's movement handler to block the next fall damage, and does nothing when the
 * caster has none.
 */
using UnityEngine;


[CreateAssetMenu(menuName = "Data/Animation Event/Special/Block Next Fall Damage")]
public class Data_AnimationEvent_Special_BlockNextFallDamage : Data_AnimationEvent_Special
{
    public override void Execute(CharacterHandler caster)
    {
        if (caster.getMovementHandler == null)
            return;

        caster.getMovementHandler.BlockNextFallDamage();
    }
}
