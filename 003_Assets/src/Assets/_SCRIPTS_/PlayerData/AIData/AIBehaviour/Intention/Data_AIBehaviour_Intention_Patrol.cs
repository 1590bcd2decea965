/*
 * A ScriptableObject intention that moves an AI character toward its current target, shifted by a
 * random offset. OnStart caches the target transform and rolls the offset, an optional speed
 * multiplier and an optional deadline. OnUpdate then runs in order each tick: the deadline check,
 * overriding intentions (tried at most every 0.1 s), exit conditions, and finally steering toward
 * the offset point. OnFinish undoes the "Intention Movement" speed entry that OnStart added and
 * resets commitTime.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/AI Behaviour/Intention/Patrol")]
public class Data_AIBehaviour_Intention_Patrol : Data_AIBehaviour_Intention
{
    private Vector3 targetPosition = Vector3.zero;
    private Vector3 randomOffsetFactor;
    private Transform targetTransform;
    private float speedMultiplier;
    private float stopMovementAtTime;
    private float lastOverrideAttemptTime;

    [Space, SerializeField, Tooltip("Stop moving after some time to let the AI refresh it's intentions.")]
    private bool limitMovementTime = true;
    [SerializeField] private Vector2 stopMovementAfter = new Vector2(1, 2);
    [Space, Tooltip("Random x position offset around the target location.")]
    public Vector2 randomOffsetX;
    [Tooltip("If checked, the random x offset will have 50% chance to be flipped.")] public bool flipXOffset = true;
    [Tooltip("Random y position offset around the target location. Used mostly for flying characters.")]
    public Vector2 randomOffsetY;
    [Tooltip("If checked, the random y offset will have 50% chance to be flipped.")] public bool flipYOffset;
    [Space] public bool stopOnExactPosition;
    [Tooltip("Stop on fixed distance if set to higher than 0.")] public float stopOnFixedDistance;
    public bool stopOnWeaponReach = true;
    [Space, Tooltip("Makes the character to sometimes move at different speeds until the end of the intention.")] public RandomMovementSpeed[] randomMovementSpeeds;
    [System.Serializable]
    public class RandomMovementSpeed
    {
        [Range(0.05f, 1)] public float probability = 0.3f;
        public float speedMultiplier = 1.0f;
    }

    [SerializeField] private Data_AIBehaviour_State.ConditionsSet[] exitConditions;
    [SerializeField, Tooltip("Fire these intentions when the AI reaches it's target position.")] private Data_AIBehaviour_State.StateIntention[] onReachIntentions;
    [SerializeField, Tooltip("Fire these intentions when their conditions are met.")] private Data_AIBehaviour_State.StateIntention[] overridingIntentions;

    public override string getEditorIcon => "WowIcons/BTNAbility_Hunter_SniperShot-S.jpg";

    /// <summary>
    /// Ground units compare the knowledge distance to the target itself, with weapon reach taking
    /// priority over the fixed distance. Flying units measure to the offset point, add
    /// colliderRadius, and let a fixed distance above 0 win over weapon reach. Example: radius 0.5
    /// and fixed distance 2 means a flyer is close under 2.5.
    /// </summary>
    private bool isCloseToTargetPoint
    {
        get
        {
            if (characterData.classification == Data_Character.Classification.Ground)
                return aiKnowledge.distanceToTarget < (stopOnExactPosition ? 0.1f : (stopOnWeaponReach ? characterHandler.getWeaponReachRange : stopOnFixedDistance));
            else
                return Vector3.Distance(aiController.transform.position, targetPosition) < (stopOnExactPosition ? 0.1f : colliderRadius + (stopOnFixedDistance > 0 ? stopOnFixedDistance : characterHandler.getWeaponReachRange));
        }
    }

    public override void OnStart()
    {
        if (aiController.getAiKnowledge.currentTarget == null)
        {
            FinishIntention();
            return;
        }

        // Each axis is picked between the vector's x and y and may be negated with a 50% chance,
        // so (1,3) can give 2 or -2. Z stays 0.
        randomOffsetFactor = new Vector3(
            UnityEngine.Random.Range(randomOffsetX.x, randomOffsetX.y) * (flipXOffset && UnityEngine.Random.value > 0.5f ? -1 : 1),
            UnityEngine.Random.Range(randomOffsetY.x, randomOffsetY.y) * (flipYOffset && UnityEngine.Random.value > 0.5f ? -1 : 1));

        // Every entry is rolled, and a later success overwrites an earlier one, so the last
        // successful roll sets the speed.
        foreach (var item in randomMovementSpeeds)
        {
            if (UnityEngine.Random.value < item.probability)
                speedMultiplier = item.speedMultiplier;
        }
        // Zero means no speed is applied; OnFinish uses the same test to remove the entry.
        if (speedMultiplier != 0)
            movementHandler.speedMultipliers.Add("Intention Movement", speedMultiplier);

        targetTransform = aiController.getAiKnowledge.currentTarget.transform;
        // Set to -1 while this intention runs; OnFinish sets it to 0.01.
        aiController.commitTime = -1;

        // Example: at Time.time 10 with stopMovementAfter (1,2), the deadline lands between 11 and
        // 12.
        if (limitMovementTime)
            stopMovementAtTime = Time.time + UnityEngine.Random.Range(stopMovementAfter.x, stopMovementAfter.y);
    }

    public override void OnUpdate()
    {
        if (limitMovementTime && Time.time > stopMovementAtTime)
        {
            FinishIntention();
            return;
        }

        // If an overriding intention starts, the rest of this tick is skipped.
        if (overridingIntentions.Length > 0 && Time.time - lastOverrideAttemptTime > 0.1f)
        {
            lastOverrideAttemptTime = Time.time;
            if (aiController.ExecuteRandomStateIntentionFromArray(overridingIntentions, false))
                return;
        }

        if (exitConditions.Length > 0)
        {
            if (aiController.CheckConditionSets(exitConditions))
            {
                FinishIntention();
                return;
            }
        }

        if (aiController.getAiKnowledge.currentTarget != null)
        {
            // The offset is re-added every tick, so the point follows a moving target.
            targetPosition = targetTransform.position + randomOffsetFactor;
            aiController.MoveToTargetPoint(targetPosition);

            if (isCloseToTargetPoint)
            {
                aiController.StopMovement();
                // A successful reach intention returns without finishing this one; otherwise the
                // intention ends.
                if (aiController.ExecuteRandomStateIntentionFromArray(onReachIntentions, false))
                    return;
                FinishIntention();
            }
        }
        else
            FinishIntention();
    }

    public override void OnFinish()
    {
        // Uses the same key that OnStart added, keeping the multiplier list balanced.
        if (speedMultiplier != 0)
            movementHandler.speedMultipliers.Remove("Intention Movement");

        aiController.StopMovement();
        aiController.commitTime = 0.01f;
    }
}
