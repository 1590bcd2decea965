/*
 * Walks the character back to the position recorded as its original one. OnStart captures the
 * current facing, rolls an optional speed multiplier and may set a random time limit. OnUpdate
 * checks the limit, tries overriding intentions at most every 0.1 s, checks exit conditions and
 * calls MoveToTargetPoint every frame. Within colliderRadius it stops and either runs an onReach
 * intention or finishes. OnFinish stuns the character for pauseTimeOnReach and restores the
 * starting facing however the intention ended.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/AI Behaviour/Intention/Move To Starting Point")]
public class Data_AIBehaviour_Intention_MoveToStartingPoint : Data_AIBehaviour_Intention
{
    /// <summary>
    /// Applied in OnFinish as a stun whenever positive, including finishes by time limit or exit
    /// conditions, not only on reaching.
    /// </summary>
    [SerializeField] float pauseTimeOnReach = 2;
    [Space]
    [SerializeField] [Tooltip("Stop moving after some time to let the AI refresh it's intentions.")] bool limitMovementTime;
    [SerializeField] Vector2 stopMovementAfter = new Vector2(1, 2);

    [Space]
    [Tooltip("Makes the character to sometimes move at different speeds until the end of the intention.")]
    public RandomMovementSpeed[] randomMovementSpeeds;

    [SerializeField] Data_AIBehaviour_State.ConditionsSet[] exitConditions;

    [SerializeField] [Tooltip("Fire these intentions when the AI reaches it's target position.")] Data_AIBehaviour_State.StateIntention[] onReachIntentions;

    [SerializeField] [Tooltip("Fire these intentions when their conditions are met.")] Data_AIBehaviour_State.StateIntention[] overridingIntentions;

    Vector3 targetPosition = Vector3.zero;
    float speedMultiplier;
    float stopMovementAtTime;
    float lastOverrideAttemptTime;

    int startingFacingDirection;

    public override string getEditorIcon => "WowIcons/BTNINV_Boots_09.jpg";

    /// <summary>
    /// Uses full 3D distance, unlike the Move intention's 2D check.
    /// </summary>
    bool isCloseToTargetPoint => Vector3.Distance(transform.position, targetPosition) < colliderRadius;

    public override void OnStart()
    {
        startingFacingDirection = characterHandler.getFacingDirection;

        foreach (RandomMovementSpeed randomSpeed in randomMovementSpeeds)
        {
            if (Random.value < randomSpeed.probability)
            {
                speedMultiplier = randomSpeed.speedMultiplier;
            }
        }

        if (speedMultiplier != 0)
        {
            movementHandler.speedMultipliers.Add("Intention Movement", speedMultiplier);
        }

        // -1 keeps the AI committed until OnFinish sets 0.01.
        aiController.commitTime = -1; // Until finish.

        if (limitMovementTime)
        {
            stopMovementAtTime = Time.time + Random.Range(stopMovementAfter.x, stopMovementAfter.y);
        }

        // Target position.
        targetPosition = characterHandler.getOriginalCharacterPosition;
    }

    public override void OnUpdate()
    {
        if (limitMovementTime)
        {
            if (Time.time > stopMovementAtTime)
            {
                FinishIntention();
                return;
            }
        }

        if (overridingIntentions.Length != 0 && Time.time - lastOverrideAttemptTime > 0.1f) // Execute the override.
        {
            lastOverrideAttemptTime = Time.time;
            // Execute the override, if its true.
            if (aiController.ExecuteRandomStateIntentionFromArray(overridingIntentions))
            {
                return;
            }
        }

        if (exitConditions.Length != 0 && aiController.CheckConditionSets(exitConditions))// Conditions check to see if we must exit.
        {
            FinishIntention();
            return;
        }

        aiController.MoveToTargetPoint(targetPosition);

        if (isCloseToTargetPoint)
        {
            aiController.StopMovement();
            // Execute the on reach state intention from array.
            if (aiController.ExecuteRandomStateIntentionFromArray(onReachIntentions))
            {
                return;
            }
            else
            {
                FinishIntention();
            }
        }
    }

    public override void OnFinish()
    {
        if (speedMultiplier != 0)
        {
            movementHandler.speedMultipliers.Remove("Intention Movement");
        }

        aiController.StopMovement();
        aiController.commitTime = 0.01f; // Meaning instantly.

        if (pauseTimeOnReach > 0)
        {
            characterHandler.Stun(pauseTimeOnReach);
        }

        // The character looks at the direction before the movement.
        characterHandler.SetFacingDirection(startingFacingDirection);
    }

    [System.Serializable]
    public class RandomMovementSpeed
    {
        [Range(0.05f, 1)] public float probability = 0.3f;
        public float speedMultiplier = 1;
    }
}
