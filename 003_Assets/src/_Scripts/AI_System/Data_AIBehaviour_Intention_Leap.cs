/*
 * Launches the character in a ballistic arc toward a chosen point, then lands it. OnStart plays
 * action_leap and starts a countdown. While that action stays current, OnUpdate waits
 * launchDelayTime, then picks a point by LeapTarget mode. It moves the character to the
 * "CharacterGhost" layer and applies an impulse from GetCatapultVelocity. Once the character has
 * been airborne and touches ground again, OnLand stops its motion, restores the layer, plays
 * action_land and may finish. In Target mode, a point outside the min/max distance cancels the
 * leap before launch.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/AI Behaviour/Intention/Leap")]
public class Data_AIBehaviour_Intention_Leap : Data_AIBehaviour_Intention
{
    [Space]
    [SerializeField] Data_Character_Action action_leap; // This is the action which will launch the character into the air.
    [SerializeField] Data_Character_Action action_land; // This action will execute when landing back on the ground.

    /// <summary>
    /// Target mode needs a current target. The random modes pick points relative to the character's
    /// own facing.
    /// </summary>
    [SerializeField] LeapTarget leapTarget = LeapTarget.Target;
    [Tooltip("Stops everything if the target gets too close before the launch.")]
    [SerializeField] float minimumLeapDistance = 2;
    [SerializeField] float maximumLeapDistance = 10;
    [SerializeField] float launchDelayTime = 0.5f; // Seconds it takes from execution the action to launch into the air.
    [Range(25, 75)] [SerializeField] float leapAngle = 45; // In degrees.
    [Tooltip("Immidiatley finishes the current Intention on land and allows a new Intention to take action.")]
    [SerializeField] bool finishIntentionOnLand = true;

    float delayCount;
    bool didLeap, leftGround;
    Vector3 targetPoint;
    Transform leapTargetTransform;
    bool didLand;

    public override void OnStart()
    {
        // Validation for null errors.
        if (leapTarget == LeapTarget.Target && (aiController.getAiKnowledge.currentTarget == null
            || aiController.getAiKnowledge.currentTarget.transform == null))
        {
            FinishIntention();
            return;
        }

        leapTargetTransform = aiController.getAiKnowledge.currentTarget != null ? aiController.getAiKnowledge.currentTarget.transform : null;
        characterHandler.ExecuteAction(action_leap, CharacterHandler.ActionExecutionParameters.FaceTargetInstant); // This action has to contain a recovery module.
        delayCount = launchDelayTime;
    }

    public override void OnUpdate()
    {
        if (didLand)
        {
            return;
        }

        // All logic runs only while action_leap is the current action. If another action replaces
        // it, the countdown pauses, or after launch, landing is no longer detected.
        if (characterHandler.getCurrentCharacterAction == action_leap)
        {
            if (!didLeap)
            {
                if (delayCount > 0)
                {
                    delayCount -= Time.deltaTime;
                    return;
                }
                // This catapults the character into the direction.
                characterHandler.gameObject.layer = LayerMask.NameToLayer("CharacterGhost"); // This way the character wont block the arch.

                // Stablish the target point.
                targetPoint = transform.position;
                if (leapTarget == LeapTarget.Target)
                {
                    // Aims one unit to the character's side of the target and one unit above it.
                    // Example: character at x=0 and target at x=5 give a point at x=4 and y =
                    // target y + 1.
                    targetPoint = leapTargetTransform.position + Vector3.right * (transform.position.x - leapTargetTransform.position.x < 0 ? -1 : 1) + Vector3.up;

                    // Distances are measured to the adjusted point. On cancel the layer is
                    // restored and the animator fades to Idle.
                    if (Vector3.Distance(transform.position, targetPoint) < minimumLeapDistance)
                    {
                        characterHandler.ResetCharacterLayer();
                        FinishIntention();
                        characterAnimator.CrossFade("Idle", 0.1f, 0);
                        return;
                    }

                    if (Vector3.Distance(transform.position, targetPoint) > maximumLeapDistance)
                    {
                        characterHandler.ResetCharacterLayer();
                        FinishIntention();
                        characterAnimator.CrossFade("Idle", 0.1f, 0);
                        return;
                    }
                }
                else if (leapTarget == LeapTarget.RandomAround)
                {
                    // Random.Range(0, 2) with ints returns 0 or 1, so the x sign is randomly -1 or
                    // 1. At facing 0, x becomes zero and the leap goes straight up.
                    targetPoint = transform.position + new Vector3((Random.Range(0, 2) * 2 - 1) * characterHandler.getFacingDirection * Random.Range(minimumLeapDistance, maximumLeapDistance), Random.Range(minimumLeapDistance, maximumLeapDistance));
                }
                else if (leapTarget == LeapTarget.RandomInFront)
                {
                    targetPoint = transform.position + new Vector3(characterHandler.getFacingDirection * Random.Range(minimumLeapDistance, maximumLeapDistance), Random.Range(minimumLeapDistance, maximumLeapDistance));
                }
                else if (leapTarget == LeapTarget.RandomBehind)
                {
                    targetPoint = transform.position + new Vector3(-1 * characterHandler.getFacingDirection * Random.Range(minimumLeapDistance, maximumLeapDistance), Random.Range(minimumLeapDistance, maximumLeapDistance));
                }

                // Set before the force is computed, so a failed launch never retries on later
                // frames.
                didLeap = true;

                Vector3 force = GetCatapultVelocity(targetPoint);
                // A zero-magnitude force means no launch, so the layer is restored and the
                // intention ends.
                if (force.magnitude > 0)
                {
                    rigidBody.AddForce(force, ForceMode.Impulse);
                }
                else // Validation.
                {
                    characterHandler.ResetCharacterLayer();
                    FinishIntention();
                }
                return;
            }

            // Check for fall down.
            if (!movementHandler.getOnGround)
            {
                leftGround = true;
            }

            if (leftGround)
            {
                if (movementHandler.getOnGround) // Check if landing.
                {
                    OnLand();
                }
            }
        }
    }

    void OnLand()
    {
        // Blocks all further OnUpdate work, since action_land may still leave action_leap checks
        // true.
        didLand = true;
        // Stop velocity.
        rigidBody.velocity = Vector3.zero;
        movementHandler.currentMovementVector = Vector3.zero;
        characterHandler.ResetCharacterLayer();

        characterHandler.ExecuteAction(action_land); // Play the land action.

        if (finishIntentionOnLand)
        {
            FinishIntention();
        }
    }

    public override void OnFinish()
    {

    }

    /// <summary>
    /// Aims the launch leapAngle above horizontal and returns speed × mass along that direction, so
    /// Impulse mode sets that speed. Horizontal distance d gets h / tan(angle) added, and speed is
    /// sqrt(d·g / sin 2·angle). Example: d=4, h=0, 45°, g=9.81 gives speed ≈ 6.26 along (1,1,0)
    /// normalized.
    /// </summary>
    Vector3 GetCatapultVelocity(Vector3 targetPosition)
    {
        Vector3 dir = targetPosition - transform.position;  // TARGET VECTOR
        float h = dir.y;                                    // VECTOR HEIGHT
        dir.y = 0;                                          // REMOVE HEIGHT
        float dist = dir.magnitude;                         // DISTANCE TO TARGE

        float a = leapAngle * Mathf.Deg2Rad;                // FLIGHT ANGLE CONVERTED TO RADIANS    
        dir.y = dist * Mathf.Tan(a);                        // SET DIRECTION VECTOR BASED OF OBJECT HEIGHT AND ANGLE
        dist += h / Mathf.Tan(a);                           // SET INITIAL DIRECTION/HEIGHT VECTOR

        // CALCULATE VELOCITY AND APPLY TO THROWN OBJECT
        return (Mathf.Sqrt(dist * Physics.gravity.magnitude / Mathf.Sin(2 * a))) * rigidBody.mass * dir.normalized;
    }

    public enum LeapTarget
    {
        Target,
        RandomAround,
        RandomBehind,
        RandomInFront
    }
}
