/*
 * Moves the character once to a chosen ground point, either a teleport point by index or a random
 * horizontal offset. OnStart picks the point, rolls an optional speed multiplier and checks the
 * point with ValidatePoint. It then passes the point to aiController.MoveToTargetPoint a single
 * time. OnUpdate tries overriding intentions at most every 0.1 s and checks exit conditions. It
 * also finishes on reaching the point, after firing onReach intentions, or when the character
 * stops moving for stuckInPlaceTimer. OnFinish removes the multiplier, makes the commit end at
 * once and stops movement.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/AI Behaviour/Intention/Move")]
public class Data_AIBehaviour_Intention_Move : Data_AIBehaviour_Intention
{
    [Space]
    [SerializeField] int moveToTeleportPointAtIndex = -1;
    public Vector2 distanceRange = new Vector2(-4, 4);
    public bool finishIntentionOnReach = true;

    [Tooltip("Makes the character to sometimes move at different speeds until the end of the intention.")]
    public Data_AIBehaviour_Intention_MoveToTarget.RandomMovementSpeed[] randomMovementSpeeds;

    [SerializeField] Data_AIBehaviour_State.ConditionsSet[] exitConditions;
    [SerializeField] [Tooltip("Fire these intentions when the AI reaches it's target position.")] Data_AIBehaviour_State.StateIntention[] onReachIntentions;

    [SerializeField] [Tooltip("Fire these intentions when their conditions are met.")] Data_AIBehaviour_State.StateIntention[] overridingIntentions;

    /// <summary>
    /// Counts down whenever the character moves 0.01 units or less in a frame, and isn't reset when
    /// it moves again.
    /// </summary>
    [Tooltip("How long can the character be on the same spot before getting flagged as stuck and finishing this intention?")] [SerializeField] float stuckInPlaceTimer = 0.5f;
    float lastOverrideAttemptTime;
    Vector3 lastFramePosition;
    Vector3 targetPosition;
    float speedMultiplier;

    public override string getEditorIcon => "WowIcons/BTNINV_Boots_09.jpg";

    bool movesToTeleportPoint => !(moveToTeleportPointAtIndex == -1);

    public override void OnStart()
    {
        lastFramePosition = transform.position;// Start positioning.
        int direction = characterHandler.getFacingDirection;
        if (direction == 0)
        {
            // With no facing, the direction points toward the player character.
            direction = (transform.position.x - Character_CustomModule_PlayerController.playerCharacter.transform.position.x > 0 ? -1 : 1);
        }

        if (moveToTeleportPointAtIndex != -1) // Final position for the character to chase.
        {
            targetPosition = characterHandler.getTeleportPoints[moveToTeleportPointAtIndex].transform.position;
        }
        else
        {
            // The range is mirrored by direction, so with the symmetric default (-4, 4) the point
            // can land on either side.
            targetPosition = transform.position + Vector3.right * Random.Range(distanceRange.x * direction, distanceRange.y * direction);
        }

        // Each entry is rolled in order and the last success wins. If none succeed,
        // speedMultiplier stays as it was, and zero adds nothing.
        foreach (Data_AIBehaviour_Intention_MoveToTarget.RandomMovementSpeed randomSpeed in randomMovementSpeeds)
        {
            if (Random.value < randomSpeed.probability)
            {
                speedMultiplier = randomSpeed.speedMultiplier;
            }
        }

        if (speedMultiplier != 0)
        {
            // Removed in OnFinish under the same key.
            movementHandler.speedMultipliers.Add("Intention Movement", speedMultiplier);
        }

        // -1 keeps the AI committed until OnFinish resets it.
        aiController.commitTime = -1; // Until finish.

        if (!ValidatePoint())// Searches for a valid ground point around the target position.
        {
            FinishIntention();
            return;
        }

        aiController.MoveToTargetPoint(targetPosition);
    }

    bool ValidatePoint()
    {
        LayerMask layerSearchCheck = characterData.movementModule.interactingWithPassthroughGrounds ? GlobalParameters.instance.getAllGroundMask : GlobalParameters.instance.getFrontalGroundMask;
        if (Physics.Raycast(targetPosition, Vector3.down, 0.5f, layerSearchCheck))
        {
            return true;
        }
        else // The points is not valid, search around to see if any other position is valid.
        {
            Vector3 nextPoint = targetPosition;
            // From the target position, search in a zig zag to the front left and right until we find anything.
            int pointsSearchMaximum = 6;
            float count = 0;
            int nextDirection = 1;
            float pointDistance = characterHandler.getCharacterCollider.radius * 0.5f;
            while (count < pointsSearchMaximum)
            {
                bool rightPoint = Physics.Raycast(nextPoint + Vector3.up * 0.25f + Vector3.right * pointDistance, Vector3.down, 0.5f, layerSearchCheck);
                bool leftPoint = Physics.Raycast(nextPoint + Vector3.up * 0.25f - Vector3.right * pointDistance, Vector3.down, 0.5f, layerSearchCheck);
                bool fullPoint = rightPoint && leftPoint;

                if (fullPoint) // Found a point!
                {
                    targetPosition = nextPoint;
                    return true;
                }
                else
                {
                    nextPoint += Vector3.right * nextDirection * count * pointDistance;
                    nextDirection *= -1;
                }

                count++;
            }
        }
        return false;// Not found anything.
    }

    public override void OnUpdate()
    {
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

        // Check if reaching target.
        if (finishIntentionOnReach)
        {
            // Vector2.Distance drops z, so reaching depends only on x and y. There's no return, so
            // the stuck check still runs this frame.
            if (Vector2.Distance(transform.position, targetPosition) < colliderRadius)
            {
                aiController.ExecuteRandomStateIntentionFromArray(onReachIntentions);
                FinishIntention();
            }
        }

        // Applies even while overrides or MoveToTargetPoint are still starting the motion, so a
        // slow start can count as stuck.
        if (Vector3.Distance(transform.position, lastFramePosition) <= 0.01f)
        {
            stuckInPlaceTimer -= Time.deltaTime;
            if (stuckInPlaceTimer <= 0)
            {
                FinishIntention();
            }
        }

        lastFramePosition = transform.position;
    }

    public override void OnFinish()
    {
        if (speedMultiplier != 0)
        {
            movementHandler.speedMultipliers.Remove("Intention Movement");
        }

        aiController.commitTime = 0.01f; // Meaning instantly.
        aiController.StopMovement();
    }
}
