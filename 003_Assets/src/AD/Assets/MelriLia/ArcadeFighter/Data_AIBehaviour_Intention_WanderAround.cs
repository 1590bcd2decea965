/*
 * An AI intention that wanders around the character's starting position. Every wanderCheckTimer
 * seconds it rolls against wanderFrequency. On success it picks a random point inside
 * wanderDistance horizontally and wanderHeight vertically, snaps that point to the ground for
 * ground characters, and orders the controller to move there, sometimes with a random speed
 * multiplier. A walk ends when the controller stops moving to its point or the mover is blocked,
 * and the timer then restarts. Each update first tries the overriding intentions and finally
 * checks the exit conditions.
 */
using UnityEngine;

[UnityEngine.CreateAssetMenu(menuName = "Data/AI Behaviour/Intention/Wander Around")]
public class Data_AIBehaviour_Intention_WanderAround : Data_AIBehaviour_Intention
{
    [UnityEngine.Space]
    [UnityEngine.Header("Wander around the AI's starting position.")]
    public Vector2 wanderDistance = new Vector2(-4, 4);

    [UnityEngine.Tooltip("How high will it go if its an airborne character.")]
    public Vector2 wanderHeight = new Vector2();

    [UnityEngine.Tooltip("Controls how often does the AI wander around per check timer (see below) while under this intention.")]
    [UnityEngine.Range(0,1)]
    public float wanderFrequency = 0.3f;

    [UnityEngine.Tooltip("An interval which orders the AI to move. Value of 0.25 will cause the AI to wander approximately 1 time per 4 ticks.")]
    public float wanderCheckTimer = 3f;

    [UnityEngine.Tooltip("Makes the character to sometimes move at different speeds until the end of the intention.")]
    public Data_AIBehaviour_Intention_MoveToTarget.RandomMovementSpeed[] randomMovementSpeeds;

    [UnityEngine.Space]
    [UnityEngine.SerializeField] private Data_AIBehaviour_State.ConditionsSet[] exitConditions;

    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("Fire these intentions when their conditions are met.")]
    private Data_AIBehaviour_State.StateIntention[] overridingIntentions;



    private Vector3 targetPosition = new Vector3();
    private bool isWandering = false;
    private float lastWanderOrderCheckTime = 0;
    /// <summary>
    /// Holds the multiplier last written under "Intention Movement"; 0 means none is set, so
    /// OnFinish can tell whether to remove it.
    /// </summary>
    private float speedMultiplier = 0;

    private float lastOverrideAttemptTime = 0;

    /// <summary>
    /// Limits how often GetNewTargetPoint calls itself to redraw a point that lies too close.
    /// OnUpdate resets it to 10 every frame.
    /// </summary>
    private int targetPointRecursionLimit = 10;

    public override string getEditorIcon => "WowIcons/BTNINV_Boots_09.jpg";


    bool isCloseToTargetPoint
    {
        get
        {
            // Vector2 conversion drops z, so only x and y distance is compared with the collider
            // radius.
            var dist = Vector2.Distance(transform.position, targetPosition);
            return dist < colliderRadius;
        }
    }

    public override void OnStart()
    {
        isWandering = false;
        lastWanderOrderCheckTime = 0;
    }
    public override void OnUpdate()
    {
        // Overrider
        if (overridingIntentions.Length > 0 && Time.time - lastOverrideAttemptTime > 0.1f)
        {
            lastOverrideAttemptTime = Time.time;
            if (aiController.ExecuteRandomStateIntentionFromArray(overridingIntentions))
                return;
        }

        // Wandering
        targetPointRecursionLimit = 10;

        if (!isWandering)
        {
            if (Time.time - lastWanderOrderCheckTime > wanderCheckTimer)
            {
                lastWanderOrderCheckTime = Time.time;
                if (UnityEngine.Random.value <= wanderFrequency)
                    GetNewTargetPoint();
            }
        }
        else
        {
            if (!aiController.getIsMovingToTargetPoint || movementHandler.isObstacled)
            {
                isWandering = false;
                aiController.StopMovement();
                // Restarting the timer here means the next roll waits a full interval after the
                // walk ends.
                lastWanderOrderCheckTime = Time.time;
            }
        }


        // Exits condition
        if (exitConditions.Length != 0 && aiController.CheckConditionSets(exitConditions))
        {
            FinishIntention();
        }


    }

    public override void OnFinish()
    {
        if (speedMultiplier != 0)
        {
            movementHandler.speedMultipliers.Remove("Intention Movement");
        }
    }

    void GetNewTargetPoint()
    {
        targetPosition = aiController.getAiKnowledge.startingPosition + Vector3.right * Random.Range(wanderDistance.x, wanderDistance.y);

        targetPosition += Vector3.up * Random.Range(wanderHeight.x, wanderHeight.y);

        if (aiController.getCharacterHandler.getCharacterData.classification == Data_Character.Classification.Ground)
        {
            // Casts a thin box 20 units down from the chosen point against ground layers and keeps
            // the AI's own z. If nothing is hit, the point becomes the current position, which is
            // close by and so triggers a redraw below.
            if (Physics.BoxCast(targetPosition, new Vector3(colliderRadius / 2f, 0.1f, colliderRadius / 2f), Vector3.down, out RaycastHit hit, Quaternion.identity, 20, (int)GlobalParameters.instance.getAllGroundMask))
            {
                targetPosition = new Vector3(hit.point.x, hit.point.y, aiController.transform.position.z);
            }
            else
            {
                targetPosition = aiController.transform.position;
            }
        }

        // After 10 redraws the close point is accepted and the character is ordered toward it
        // anyway.
        if (isCloseToTargetPoint && targetPointRecursionLimit > 0)
        {
            targetPointRecursionLimit--;
            GetNewTargetPoint();
            return;
        }

        isWandering = true;
        aiController.MoveToTargetPoint(targetPosition);


        var rand = 0f;
        // Every entry is rolled in order, and the last one that passes wins. Example: with entries
        // (0.5, ×1.5) and (0.2, ×0.7), if both pass the multiplier is 0.7; if neither passes it
        // stays 0 and any earlier multiplier is removed.
        foreach (var item in randomMovementSpeeds)
        {
            if (Random.value < item.probability)
                rand = item.speedMultiplier;
        }



        if (rand != 0f)
        {
            movementHandler.speedMultipliers["Intention Movement"] = rand;
            speedMultiplier = rand;
        }
        else
        {
            movementHandler.speedMultipliers.Remove("Intention Movement");
            speedMultiplier = 0;
        }
    }


}
