/*
 * Steers an AI character toward its current target's position plus an offset, re-aiming every
 * update until it gets close, runs out of time, meets an exit condition or hands over to another
 * intention. OnStart picks the offset once, may apply a random speed multiplier under the key
 * "Intention Movement", sets commitTime to -1 and may switch off the character's spreading flags.
 * OnFinish removes that key, restores only the flags it switched off and sets commitTime to 0.01.
 * OnUpdate checks the time limit, the y bounce, overriding intentions, exit conditions, then
 * movement and arrival, and last a ground-only wall and ledge check.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/AI Behaviour/Intention/Move To Target")]
public class Data_AIBehaviour_Intention_MoveToTarget : Data_AIBehaviour_Intention
{
    /// <summary>
    /// When set, OnUpdate prints the target position at three points so a character's goal can be
    /// traced frame by frame.
    /// </summary>
    [Space(20), SerializeField] private bool debug_printStuckInfo;

    private Vector3 targetPosition = Vector3.zero;
    /// <summary>
    /// Added to the target's position on every update; chosen in OnStart, after which only its y
    /// part is replaced by the bounce toggle.
    /// </summary>
    private Vector3 randomOffsetFactor;
    private Transform targetTransform;
    private float speedMultiplier;
    /// <summary>
    /// Absolute Time.time after which OnUpdate ends the intention; only read when limitMovementTime
    /// is set.
    /// </summary>
    private float stopMovementAtTime;
    /// <summary>
    /// Limits overriding-intention checks to one every 0.1 seconds.
    /// </summary>
    private float lastOverrideAttemptTime;
    /// <summary>
    /// Track which spreading flags this intention itself switched off, so OnFinish turns back on
    /// only those and leaves flags that were already false alone.
    /// </summary>
    private bool didRemoveCanBeSpread, didRemoveCanSpreadOthers;

    [Space, SerializeField, Tooltip("Stop moving after some time to let the AI refresh it's intentions.")]
    private bool limitMovementTime = true;
    /// <summary>
    /// Min (x) and max (y) seconds for the random run time; (1, 2) ends the move between 1 and 2
    /// seconds after OnStart.
    /// </summary>
    [SerializeField] private Vector2 stopMovementAfter = new Vector2(1, 2);
    [SerializeField, Tooltip("If checked, this character wont spread other characters and wont be spread by others while executing this intention.")] private bool removeSpreading;
    [SerializeField] private float targetSpeedMultiplier = 1;
    [SerializeField, Tooltip("If checked, this character will aim to reach a position modified by its target's current movement speed.")] private bool conciderTargetSpeed;
    [Space, SerializeField, Tooltip("If checked, the ai executing this intention will use the CharacterHandler's baseOffset instead of this intention's offset.")] 
    private bool usingBaseOffset = true;
    [Tooltip("Random x position offset around the target location.")] public Vector2 randomOffsetX;
    [Tooltip("If checked, the random x offset will have 50% chance to be flipped.")] public bool flipXOffset = true;
    /// <summary>
    /// Negates the x offset when this character is left of its target; only applied when the offset
    /// comes from this asset's ranges.
    /// </summary>
    [Tooltip("")] public bool flipOnNegativeDirection;
    [Tooltip("Random y position offset around the target location. Used mostly for flying characters.")] public Vector2 randomOffsetY;
    [Tooltip("If checked, the random y offset will have 50% chance to be flipped.")] public bool flipYOffset;
    public bool bounceYOverTime;
    float nextBounceYInterval;
    /// <summary>
    /// Alternates each bounce so the y offset swaps between randomOffsetY.x and randomOffsetY.y
    /// every bounceYInterval seconds.
    /// </summary>
    bool bounceYOverTimeValue;
    public float bounceYInterval = 0.75f;

    [Tooltip("Stop on fixed distance if set to higher than 0.")] public float stopOnFixedDistance;
    [Space] public bool stopOnWeaponReach = true;
    [Space, Tooltip("Makes the character to sometimes move at different speeds until the end of the intention.")] public RandomMovementSpeed[] randomMovementSpeeds;
    [System.Serializable]
    public class RandomMovementSpeed
    {
        [Range(0.05f, 1)] public float probability = 0.3f;
        public float speedMultiplier = 1.0f;
    }

    public bool stopOnWallInFront = true;
    [SerializeField] private Data_AIBehaviour_State.ConditionsSet[] exitConditions;
    [SerializeField, Tooltip("Fire these intentions when the AI reaches it's target position.")] private Data_AIBehaviour_State.StateIntention[] onReachIntentions;
    [SerializeField, Tooltip("Fire these intentions when their conditions are met.")] private Data_AIBehaviour_State.StateIntention[] overridingIntentions;

    public override string getEditorIcon => "WowIcons/BTNAbility_Hunter_SniperShot-S.jpg";

    /// <summary>
    /// Ground characters compare only horizontal distance, against weapon reach or, with
    /// stopOnWeaponReach off, against stopOnFixedDistance. Other classifications use 2D distance
    /// against colliderRadius plus stopOnFixedDistance if positive, else weapon reach, so
    /// stopOnWeaponReach has no effect for them. Example: radius 0.5, fixed distance 0 and reach 2
    /// count as close within 2.5 units.
    /// </summary>
    private bool isCloseToTargetPoint
    {
        get
        {
            if (characterData.classification == Data_Character.Classification.Ground)
                return Mathf.Abs(transform.position.x - targetPosition.x) < (stopOnWeaponReach ? characterHandler.getWeaponReachRange : stopOnFixedDistance);
            else
                return Vector3.Distance((Vector2)transform.position, (Vector2)targetPosition) < colliderRadius + (stopOnFixedDistance > 0 ? stopOnFixedDistance : characterHandler.getWeaponReachRange);
        }
    }

    public override void OnStart()
    {
        // With no target there is nothing to follow, so the intention ends before any offset,
        // speed or spreading change is made.
        if (aiController.getAiKnowledge.currentTarget == null)
        {
            FinishIntention();
            return;
        }

        targetTransform = aiController.getAiKnowledge.currentTarget.transform;

        // A non-zero base offset from the CharacterHandler takes priority, jittered on x and y by
        // up to plus or minus the deviation; otherwise the offset is rolled from this asset's
        // ranges.
        if (usingBaseOffset && characterHandler.getBaseOffset != Vector3.zero)
        {
            randomOffsetFactor = characterHandler.getBaseOffset;

            float deviation = characterHandler.getBaseOffsetDeviation;
            if (deviation != 0)
                randomOffsetFactor += new Vector3(UnityEngine.Random.Range(-deviation, deviation), UnityEngine.Random.Range(-deviation, deviation));
        }

        else
        {
            // Each axis takes a value from its range and, if its flip flag is set, is negated
            // about half the time; randomOffsetX (1, 3) can yield 2 or -2.
            randomOffsetFactor = new Vector3(UnityEngine.Random.Range(randomOffsetX.x, randomOffsetX.y) * (flipXOffset && UnityEngine.Random.value > 0.5f ? -1 : 1),
                        UnityEngine.Random.Range(randomOffsetY.x, randomOffsetY.y) * (flipYOffset && UnityEngine.Random.value > 0.5f ? -1 : 1));

            if (flipOnNegativeDirection && transform.position.x - targetTransform.position.x < 0)
                randomOffsetFactor = new Vector3(randomOffsetFactor.x * -1, randomOffsetFactor.y, randomOffsetFactor.z);
        }
        targetPosition = targetTransform.position + randomOffsetFactor;

        if (bounceYOverTime)
            nextBounceYInterval = Time.time + bounceYInterval;

        // Entries are rolled in order and each success overwrites the last, so the final entry
        // whose roll passes sets the multiplier.
        foreach (var item in randomMovementSpeeds)
        {
            if (UnityEngine.Random.value < item.probability)
                speedMultiplier = item.speedMultiplier;
        }
        // Only a non-zero multiplier is registered, and OnFinish removes the key under the same
        // check.
        if (speedMultiplier != 0)
            movementHandler.speedMultipliers.Add("Intention Movement", speedMultiplier);

        aiController.commitTime = -1;

        if (limitMovementTime)
            stopMovementAtTime = Time.time + UnityEngine.Random.Range(stopMovementAfter.x, stopMovementAfter.y);

        if (removeSpreading)
        {
            if (characterData.othersModule.canBeSpread)
            {
                characterData.othersModule.canBeSpread = false;
                didRemoveCanBeSpread = true;
            }
            if (characterData.othersModule.canSpreadOthers)
            {
                characterData.othersModule.canSpreadOthers = false;
                didRemoveCanSpreadOthers = true;
            }
        }
    }

    public override void OnUpdate()
    {
        if (debug_printStuckInfo)
            print("- " + targetPosition);

        // Checked first, so a timed-out move ends even when the target is still far away.
        if (limitMovementTime && Time.time > stopMovementAtTime)
        {
            FinishIntention();
            return;
        }

        if (bounceYOverTime && Time.time > nextBounceYInterval)
        {
            nextBounceYInterval = Time.time + bounceYInterval;
            bounceYOverTimeValue = !bounceYOverTimeValue;
            randomOffsetFactor = new Vector3(randomOffsetFactor.x, bounceYOverTimeValue ? randomOffsetY.x : randomOffsetY.y, randomOffsetFactor.z);
        }

        if (overridingIntentions.Length > 0 && Time.time - lastOverrideAttemptTime > 0.1f)
        {
            lastOverrideAttemptTime = Time.time;
            // If an overriding intention starts, this update stops here without moving.
            if (aiController.ExecuteRandomStateIntentionFromArray(overridingIntentions, false))
                return;
        }

        if (exitConditions.Length > 0 && aiController.CheckConditionSets(exitConditions))
        {
            FinishIntention();
            return;
        }

        if (debug_printStuckInfo)
            print("---" + targetPosition);

        if (aiController.getAiKnowledge.currentTarget != null)
        {
            // Recomputed every update so the goal follows a moving target.
            targetPosition = targetTransform.position + randomOffsetFactor;

            if (conciderTargetSpeed && aiKnowledge.currentTarget.getMovementHandler != null)
            {
                // Leads the target along x; movement x 0.5, velocity x 4 and multiplier 1 shift
                // the goal by 0.5*20 + 4*0.3 = 11.2 units.
                targetPosition += Vector3.right * aiKnowledge.currentTarget.getMovementHandler.currentMovementVector.x * 20 * targetSpeedMultiplier;
                targetPosition += Vector3.right * aiKnowledge.currentTarget.getRigidBody.velocity.x * 0.3f * targetSpeedMultiplier;
            }

            if (debug_printStuckInfo)
                print("ordering movement " + targetPosition);

            // Movement is ordered before the arrival test, so on arrival the StopMovement below
            // cancels it in the same update.
            aiController.MoveToTargetPoint(targetPosition);

            if (isCloseToTargetPoint)
            {
                aiController.StopMovement();
                // If an on-reach intention starts, the update returns without finishing this one.
                if (aiController.ExecuteRandomStateIntentionFromArray(onReachIntentions, false))
                    return;
                FinishIntention();
            }
        }
        else
            FinishIntention();

        // Ground only: while facing the goal, a wall or ledge ahead, or not standing on ground,
        // stops and ends the move.
        if (characterHandler.getCharacterData.classification == Data_Character.Classification.Ground)
        {
            if (stopOnWallInFront)
            {
                if (characterHandler.IsFacingTowardsPoint(targetPosition))
                {
                    if (movementHandler.getFlag_wallInFront || movementHandler.getFlag_ledgeInFront || !movementHandler.getOnGround)
                    {
                        aiController.StopMovement();
                        FinishIntention();
                    }
                }
            }
        }
    }

    public override void OnFinish()
    {
        // Same non-zero check as OnStart, so the key is removed only when it was added.
        if (speedMultiplier != 0)
            movementHandler.speedMultipliers.Remove("Intention Movement");

        aiController.StopMovement();
        aiController.commitTime = 0.01f;

        if (removeSpreading)
        {
            if (didRemoveCanBeSpread)
                characterData.othersModule.canBeSpread = true;
            if (didRemoveCanSpreadOthers)
                characterData.othersModule.canSpreadOthers = true;
        }
    }
}
