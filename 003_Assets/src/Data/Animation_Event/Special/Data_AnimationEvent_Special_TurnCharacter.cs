/*
 * Animation-event asset that turns the caster according to boolean options with a fixed priority.
 * A defined direction wins, then facing toward or against the AI target, then toward or against
 * the transform's parent; with none set it flips the current facing. Missing targets or a missing
 * parent make the event do nothing.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Turn Character")]
public class Data_AnimationEvent_Special_TurnCharacter : Data_AnimationEvent_Special
{
    #region Methods
    public override void Execute(CharacterHandler caster)
    {
        // The target check is needed only when a target-based option will actually be used, since
        // definedDirection takes priority.
        if (!definedDirection)
        {
            if (towardsTarget || againstTarget)
            {
                if (caster.getAiController.getAiKnowledge.currentTarget == null)
                    return;
            }
        }

        // This guard runs even when definedDirection is set, so towardsParent on an unparented
        // caster blocks every turn.
        if (towardsParent && caster.transform.parent == null)
            return;

        if (definedDirection)
        {
            // turnRight is passed as the direction, so false makes the character face left.
            if (instantly)
                caster.SetFacingDirectionInstant(turnRight);
            else
                caster.SetFacingDirection(turnRight);
        }
        else
        {
            // Only the first enabled option in this chain is applied; later flags are ignored.
            if (towardsTarget)
                caster.FaceTowardsTransform(caster.getAiController.getAiKnowledge.currentTarget.transform, instantly);
            else if (againstTarget)
                caster.FaceAgainstTransform(caster.getAiController.getAiKnowledge.currentTarget.transform, instantly);
            else if (towardsParent)
                caster.FaceTowardsTransform(caster.transform.parent, instantly);
            else if (againstParent)
                caster.FaceAgainstTransform(caster.transform.parent, instantly);
            else if (instantly)
                caster.SetFacingDirectionInstant(caster.getFacingDirection * -1);
            else
                caster.SetFacingDirection(caster.getFacingDirection * -1);
        }
    }
    #endregion

    #region Properties

    [SerializeField, Tooltip("If checked, the character will turn instantly.")] bool instantly = true;
    [SerializeField, Tooltip("Check this to turn the character towards it's AI target.")] bool towardsTarget = false;
    [SerializeField, Tooltip("Check this to turn the character against it's AI target.")] bool againstTarget = false;
    [SerializeField, Tooltip("Check this to turn the character towards a defined direction (left or right)")] bool definedDirection;
    [SerializeField] bool towardsParent = false;
    [SerializeField] bool againstParent = false;
    [SerializeField] bool turnRight = true;

    #endregion
}
