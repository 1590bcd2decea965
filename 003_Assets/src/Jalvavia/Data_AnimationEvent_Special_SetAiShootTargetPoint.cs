/*
 * An animation event that stores a target point at mid-height of the caster's current AI target in
 * the caster's AI knowledge.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Projectile/Set Ai Shoot Target Point")]
public class Data_AnimationEvent_Special_SetAiShootTargetPoint : Data_AnimationEvent_Special
{
    [Header("Use this to mark where the AI will shoot at.")]
    [Space]
    [Header("Call this event a few moments before the")]
    [Header("shooting to make the shooters feel better.")]
    [SerializeField] bool note;

    public override void Execute(CharacterHandler caster)
    {
        CharacterHandler target = caster.getAiController.getAiKnowledge.currentTarget;
        // With no target, the previously stored shoot point is left as it is.
        if(target == null) return;

        Vector3 targetPoint = target.transform.position;
        // Raises the point from the target's pivot by half its height. For example, a height of 2
        // gives a point 1 unit up.
        targetPoint += Vector3.up * target.getCharacterData.othersModule.characterHeight / 2f;

        caster.getAiController.getAiKnowledge.shootTargetPoint = targetPoint;
    }
}
