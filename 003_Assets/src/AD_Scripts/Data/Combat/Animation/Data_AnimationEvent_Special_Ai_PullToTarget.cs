/*
 * Pulls an AI-controlled caster toward its current target, choosing a destination point and
 * handing it to CharacterHandler.PullPosition. The point is the target's position moved by
 * pullOffset toward the caster, replaced by a push of outOfDistanceOffset along the facing
 * direction when the target is beyond distanceLimit or behind a caster that may not pull
 * backwards, and stretched to minimumPullDistance when it lies too close. An optional ghost-layer
 * event runs after the pull.
 */
using UnityEngine;


[CreateAssetMenu(menuName = "Data/Animation Event/Special/Combat/Ai/Pull To Target")]
public class Data_AnimationEvent_Special_Ai_PullToTarget : Data_AnimationEvent_Special
{
    [SerializeField, Tooltip("AI character wont be pulled towards it's target beyond that distance.")] float distanceLimit = 10f;
    [SerializeField, Tooltip("If the target of the AI is beyon the distance limit, how far will the AI's character be pushed forward instead?")] float outOfDistanceOffset = 3f;
    [SerializeField] float minimumPullDistance = 0f;
    [Space]
    [SerializeField, Tooltip("Turn the character towards the target?")] bool faceTowardsTarget = true;
    [SerializeField] bool mustFaceTarget = false;
    [SerializeField] float notFacingTargetPull_distance = -1f;
    [SerializeField, Tooltip("Pull the character based on the 'OutOfDistanceOffset' parameter if he is not facing target while 'MustFaceTarget' is checked.")] bool notFacingTargetPull = false;
    [SerializeField, Tooltip("X position offset based on the position of the target.")] float pullOffset = 1f;
    [SerializeField] bool canPullBackwards = true;
    [SerializeField] float pullSpeedMultiplier = 1f;
    [SerializeField, Tooltip("If checked, even immune characters will be pulled by this event.")] bool ignorePullImmunity;
    [Space]
    [SerializeField] Data_AnimationEvent_Special_CharacterGhostLayer ghostEvent;

    public override void Execute(CharacterHandler caster)
    {
        // Players and AI casters without a target are skipped, since the target's position is the
        // basis of every later step.
        if (caster.getIsPlayer)
            return;

        if (caster.getAiController.getAiKnowledge.currentTarget == null)
            return;

        var position = caster.getAiController.getAiKnowledge.currentTarget.transform.position;

        if (faceTowardsTarget)
            caster.FaceTowardsPoint(position);
        else if (mustFaceTarget)
        {
            if (!caster.IsFacingTowardsPoint(position))
            {
                if (notFacingTargetPull)
                {
                    // A notFacingTargetPull_distance of -1 falls back to outOfDistanceOffset.
                    caster.PullPosition(caster.transform.position + Vector3.right * (notFacingTargetPull_distance == -1 ? outOfDistanceOffset : notFacingTargetPull_distance) * caster.getFacingDirection, true, true, false, ignorePullImmunity, pullSpeedMultiplier);
                }
                return;
            }
        }

        // A distanceLimit of -1 disables the range check. Example: a target 12 units away with a
        // limit of 10 gives a point 3 units (outOfDistanceOffset) ahead of the caster.
        if (distanceLimit != -1f && Vector3.Distance(position, caster.transform.position) > distanceLimit)
        {
            position = caster.transform.position + Vector3.right * outOfDistanceOffset * caster.getFacingDirection;
        }
        else
        {
            // Caster at x 5, target at x 2: 5 - 2 > 0, so the point becomes x 3, one pullOffset
            // short of the target on the caster's side.
            position += Vector3.right * pullOffset * (caster.transform.position.x - position.x > 0f ? 1f : -1f);
            if (!canPullBackwards && caster.getFacingDirection != 0 && !caster.IsFacingTowardsPoint(position))
            {
                position = caster.transform.position + Vector3.right * outOfDistanceOffset * caster.getFacingDirection;
            }

        }

        // Vector3.Distance measures in 3D, so vertical separation also counts toward the minimum.
        if (minimumPullDistance > 0f && Vector3.Distance(caster.transform.position, position) < minimumPullDistance)
        {
            position = caster.transform.position + Vector3.right * minimumPullDistance * caster.getFacingDirection;
        }

        caster.PullPosition(position, true, true, false, ignorePullImmunity, pullSpeedMultiplier);

        if (ghostEvent != null)
            caster.getGraphicHandler.Special(ghostEvent);
    }
}
