/*
 * Starts a parry or a block on the caster's combat handler when an animation event fires. Both
 * paths pass onDeflectAction on so it can run when something is deflected.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Items/Deflect")]
public class Data_AnimationEvent_Special_Deflect : Data_AnimationEvent_Special
{
    enum DeflectType { Block, Parry }
    enum BlockDirection { FacingDirection, BackDirection, BothSides }
    [SerializeField] DeflectType deflectType;
    [SerializeField] Data_Character_Action onDeflectAction;

    [SerializeField] private float length_default = 0.2f;
    [SerializeField][Tooltip("For Stadia and such.")] private float length_extended = 0.3f;
    [SerializeField] BlockDirection blockDirection;

    public override void Execute(CharacterHandler caster)
    {
        if (deflectType == DeflectType.Parry)
        {
            // The ParryTime modifier stretches the window by its percentage, so 0.2 with a value
            // of 50 gives 0.3. Values of zero or below leave it unchanged.
            float currentLength = length_default;
            if(caster.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.ParryTime) > 0f)
                currentLength *= 1f + caster.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.ParryTime) / 100f;

            caster.getCombatHandler.StartParryAction(currentLength, onDeflectAction);
        }
        else
        {
            // The block direction is an int: the facing direction, its negation for the back, or 0
            // for both sides.
            int blockType = 0;
            switch(blockDirection)
            {
                case BlockDirection.FacingDirection:
                    blockType = caster.getFacingDirection;
                    break;
                case BlockDirection.BackDirection:
                    blockType = caster.getFacingDirection * -1;
                    break;
                case BlockDirection.BothSides:
                    blockType = 0;
                    break;
            }
            // Blocks use the extended length only while the global toggle is on, and ignore the
            // ParryTime modifier.
            caster.getCombatHandler.StartBlocking(blockType, GlobalParameters.instance.getGeneralToggles.ExtendParryTimeframeActive ? length_extended : length_default, onDeflectAction);
        }
    }
}
