/*
 * Keeps the character distanceKept units from its current target, on the side it is already on.
 * Each frame OnUpdate checks a random time limit, tries overriding intentions at most every 0.1 s
 * and checks exit conditions. It then recomputes the point and calls
 * aiController.MoveToTargetPoint. It finishes when the target is gone or, if enabled, at a wall or
 * ledge. OnStart may apply a speed multiplier and turn off spreading, and OnFinish restores only
 * what was changed.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/AI Behaviour/Intention/Move To Keep Distance")]
public class Data_AIBehaviour_Intention_MoveToKeepDistance : Data_AIBehaviour_Intention
{
    [Tooltip("If checked, this character wont spread other characters and wont be spread by others while executing this intention.")]
    [SerializeField] bool removeSpreading;
    [Space]
    [Tooltip("How far from it's target will the AI try to stay?")]
    public float distanceKept;

    [Space]
    [Tooltip("Stop moving after some time to let the AI refresh it's intentions.")] [SerializeField] bool limitMovementTime = true;
    /// <summary>
    /// Seconds, picked between x and y when the intention starts.
    /// </summary>
    [SerializeField] Vector2 stopMovementAfter = new Vector2(1, 2);

    [Space]
    [Tooltip("Makes the character to sometimes move at different speeds until the end of the intention.")]
    public RandomMovementSpeed[] randomMovementSpeeds;

    [Space]
    public bool stopsOnWallOrLedge = true;

    [SerializeField] Data_AIBehaviour_State.ConditionsSet[] exitConditions;

    [SerializeField] [Tooltip("Fire these intentions when their conditions are met.")] Data_AIBehaviour_State.StateIntention[] overridingIntentions;

    Vector3 targetPosition = Vector3.zero;
    Transform targetTransform;
    float speedMultiplier;
    float stopMovementAtTime;
    float lastOverrideAttemptTime;
    /// <summary>
    /// Record which spreading flags this intention turned off, so OnFinish doesn't enable a flag
    /// the character had off before.
    /// </summary>
    bool didRemoveCanBeSpread, didRemoveCanSpreadOthers;

    public override string getEditorIcon => "WowIcons/BTNAbility_Hunter_SniperShot-S.jpg";

    public override void OnStart()
    {
        // A missing target ends the intention before any speed multiplier or spreading change is
        // made.
        if (aiController.getAiKnowledge.currentTarget == null)
        {
            FinishIntention();
            return;
        }

        targetTransform = aiController.getAiKnowledge.currentTarget.transform;

        // Each entry is rolled in order and the last success wins; zero means no multiplier is
        // added.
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

        aiController.commitTime = -1; // Until finish.

        if (limitMovementTime)
        {
            stopMovementAtTime = Time.time + Random.Range(stopMovementAfter.x, stopMovementAfter.y);
        }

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
            if (aiController.ExecuteRandomStateIntentionFromArray(overridingIntentions)) // Execute the override, if its true.
            {
                return;
            }
        }

        if (exitConditions.Length != 0 && aiController.CheckConditionSets(exitConditions))// Conditions check to see if we must exit.
        {
            FinishIntention();
            return;
        }

        if (targetTransform != null)
        {
            targetPosition = targetTransform.position;
            // Example: character at x=3, target at x=0, distanceKept 4 gives direction 1, so the
            // point is x=4 and the character stays on the right. Equal x picks the left side.
            float direction = transform.position.x - targetPosition.x > 0 ? 1 : -1;
            targetPosition += Vector3.right * distanceKept * direction;

            aiController.MoveToTargetPoint(targetPosition);
        }
        else
        {
            // The stored transform becomes null when its object is destroyed, which ends the
            // intention.
            FinishIntention();
        }

        if (stopsOnWallOrLedge)
        {
            // Check for wall hitting/ledge.
            if (movementHandler.getFlag_wallInFront || movementHandler.getFlag_ledgeInFront)
            {
                aiController.StopMovement();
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

        if (removeSpreading)
        {
            if (didRemoveCanBeSpread)
            {
                characterData.othersModule.canBeSpread = true;
            }

            if (didRemoveCanSpreadOthers)
            {
                characterData.othersModule.canSpreadOthers = true;
            }
        }
    }

    [System.Serializable]
    public class RandomMovementSpeed
    {
        /// <summary>
        /// Chance per entry, rolled once in OnStart.
        /// </summary>
        [Range(0.05f, 1)] public float probability = 0.3f;
        public float speedMultiplier = 1;
    }
}
