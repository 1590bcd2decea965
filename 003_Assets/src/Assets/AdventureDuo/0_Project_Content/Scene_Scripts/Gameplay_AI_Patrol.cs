/*
 * Drives an AI character's idle patrol. Each frame Update first finishes Init, which caches the AI
 * controller and its starting state, and it turns itself off when the character dies. It holds
 * still while the AI is busy or a pause is running. Each patrol leg may roll a random speed
 * multiplier. With two or more target points the character walks them in order and cycles.
 * Otherwise it walks one way until the movement handler reports a ledge, then turns. Reaching a
 * point removes the multiplier, may run one random action, sets the next pause and stops movement.
 */
using UnityEngine;

public class Gameplay_AI_Patrol: MonoBehaviour
{
    [SerializeField] CharacterHandler characterHandler;
    [Tooltip("Stop on fixed distance if set to higher than 0.")]
    [SerializeField] float stoppingDistance = 0.5f;
    /// <summary>
    /// x is the shortest and y the longest random pause, in seconds, used when no action runs at a
    /// point.
    /// </summary>
    [SerializeField] Vector2 pauseOnPoint = new Vector2(0.5f, 2f);
    [Tooltip("Makes the character to sometimes move at different speeds until the end of the intention.")]
    [Space]
    public RandomMovementSpeed[] randomMovementSpeeds;
    [SerializeField] ActionOnPoint[] actionsOnPoint;
    /// <summary>
    /// With fewer than two entries the list is not used and the back-and-forth mode runs.
    /// </summary>
    [SerializeField] Transform[] targetPoints;
    /// <summary>
    /// Only horizontal distance counts. Example: radius 0.4 and stoppingDistance 0.5 give a
    /// threshold of 0.7, so an x gap of 0.6 counts as arrived.
    /// </summary>
    bool isCloseToTargetPoint { get => Mathf.Abs(characterHandler.transform.position.x - targetPoints[currentTargetIndex].position.x) < characterHandler.getCharacterCollider.radius / 2 + stoppingDistance; }
    int currentTargetIndex;
    /// <summary>
    /// True walks right, false walks left.
    /// </summary>
    bool moveSide = true;

    AIController aiController;
    /// <summary>
    /// Patrol only runs while the AI is in this state.
    /// </summary>
    Data_AIBehaviour_State startingState;
    float lastOverrideAttemptTime;
    float nextMoveEnableTime;
    /// <summary>
    /// True from the start of a leg until the point is reached or the AI gets busy. While it is
    /// set, no new speed roll is made.
    /// </summary>
    bool didStartPatroling;

    public void Update()
    {
        if (!Init () )
        {
            return;
        }

        if ( !characterHandler.getIsAlive )
        {
            // Stays disabled, so a revived character would need this component re-enabled.
            this.enabled = false;
            return;
        }

        if ( IsTooBusyToPatrol () )
        {
            return;
        }

        if (Time.time < nextMoveEnableTime)
        {
            return;
        }

        ApplyMovementModifierIsJustStartedMoving ();
        HandleMovement ();
    }

    bool Init ()
    {
        if ( characterHandler == null )
        {
            Debug.LogError ( "Gameplay_AI_Patrol: Has no character target." );
            this.enabled = false;
            return false;
        }


        // Returns false until the character is initialised, so Update retries on each frame.
        if ( !characterHandler.didInit)
        {
            return false;
        }

        if ( aiController == null )
        {
            if ( characterHandler.getMovementHandler == null )
            {
                Debug.LogError ( "Gameplay_AI_Patrol: Target character has no MovementHandler module." );
                this.enabled = false;
                return false;
            }

            aiController = characterHandler.getAiController;
            startingState = characterHandler.getOriginalData.aiStartingState;
            // Stops the controller from returning to its origin by itself while this component
            // steers it.
            aiController.autoReturnToOriginPoint = false;
            // Returns false even after caching, so patrolling starts on the next Update.
            return false;
        }

        return true;
    }

    bool IsTooBusyToPatrol ()
    {
        if ( aiController.getCurrentIntention != null || aiController.getCurrentState != startingState || !characterHandler.canControl )
        {
            // This runs on every busy frame, so patrol resumes two seconds after the last busy
            // frame.
            nextMoveEnableTime = Time.time + 2f;

            if ( didStartPatroling )
            {
                didStartPatroling = false;
                // Drops the patrol multiplier so a new one is rolled when patrolling resumes.
                characterHandler.getMovementHandler.speedMultipliers.Remove ( "Patrol Movement" );
            }

            return true;
        }

        return false;
    }

    void ApplyMovementModifierIsJustStartedMoving ()
    {
        if ( didStartPatroling )
        {
            return;
        }

        didStartPatroling = true;

        // Example with entries 0.3 and 0.5: a roll under 0.3 uses the first multiplier. Otherwise
        // a second roll under 0.5 uses the second. Otherwise no multiplier is added, and no roll
        // is made again until the leg ends.
        foreach ( RandomMovementSpeed randomSpeed in randomMovementSpeeds )
        {
            if ( UnityEngine.Random.value < randomSpeed.probability )
            {
                characterHandler.getMovementHandler.speedMultipliers.Add ( "Patrol Movement", randomSpeed.speedMultiplier );
                return;
            }
        }
    }

    void HandleMovement ()
    {
        if ( targetPoints.Length > 1 )
        {
            aiController.MoveToTargetPoint ( targetPoints[currentTargetIndex].position );

            if ( isCloseToTargetPoint)
            {
                ReachTarget ();
                NextPoint ();
            }
        }
        else
        {
            // The target is always one unit ahead and is re-aimed every frame, so only the ledge
            // flag ends a leg here.
            aiController.MoveToTargetPoint ( characterHandler.transform.position + ( moveSide ? Vector3.right : Vector3.left ) );

            if ( characterHandler.getMovementHandler.getFlag_ledgeInFront )
            {
                ReachTarget ();
                moveSide = !moveSide;
            }
        }
    }

    void ReachTarget ()
    {
        bool didPerformedAction = false;

        if ( didStartPatroling )
        {
            didStartPatroling = false;
            characterHandler.getMovementHandler.speedMultipliers.Remove ( "Patrol Movement" );
        }

        if ( actionsOnPoint.Length > 0)
        {
            foreach ( ActionOnPoint action in actionsOnPoint )
            {
                // Only the first action whose roll succeeds is tried. If ExecuteAction returns
                // false, the random pause below replaces the end time.
                if ( UnityEngine.Random.value < action.probability )
                {
                    didPerformedAction = characterHandler.ExecuteAction ( action.action );
                    // Movement resumes when the action finishes.
                    nextMoveEnableTime = characterHandler.getCurrentActionEndTime;
                    break;
                }
            }
        }

        if( !didPerformedAction )
        {
            // Example: pauseOnPoint (0.5, 2) waits between 0.5 and 2 seconds.
            nextMoveEnableTime = Time.time + Random.Range ( pauseOnPoint.x, pauseOnPoint.y );
        }

        aiController.StopMovement ();
    }

    void NextPoint ()
    {
        // Wraps around: with three points the index goes 0, 1, 2, 0.
        currentTargetIndex = ( currentTargetIndex + 1 ) % targetPoints.Length;
    }

    [System.Serializable]
    public class RandomMovementSpeed
    {
        [Range ( 0.05f, 1f )]
        public float probability = 0.3f;
        public float speedMultiplier = 1f;
    }

    [System.Serializable]
    struct ActionOnPoint
    {
        public Data_Character_Action action;
        [Range ( 0f, 1f )]
        public float probability;
    }
}
