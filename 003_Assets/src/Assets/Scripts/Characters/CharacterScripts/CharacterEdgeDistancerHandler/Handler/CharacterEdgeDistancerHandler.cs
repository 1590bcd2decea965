/*
 * Decides each frame whether edge distancing should run for a character, using the ledge flags
 * from its CharacterMovementHandler. Init must run first; Update retries fetching the movement
 * handler until it exists. Taking a hit pauses it for half a second, and after a stop it waits
 * until the player has moved.
 */
using UnityEngine;

public class CharacterEdgeDistancerHandler : MonoBehaviour
{
    [Header("NOTE: Requires MovementHandler to function.")]
    [Tooltip("Maximum distance the object is translated per frame. Lower values gives smoothier transitions")]
    [SerializeField]
    private float maxSpeed = 0.06f;
    [SerializeField]
    private bool debug_drawRays;
    private float speed;

    private CharacterHandler characterHandler;
    private CharacterMovementHandler movementHandler;
    private bool isInited;
    private bool isRightOnFloor;
    private bool isLeftOnFloor;

    private bool blockUntilMovement;
    private bool didMoveLastFrame;
    private Vector3 lastPosition;
    private float disableUntilTime;

    /// <summary>
    /// Caches both handlers. Only players subscribe to hits, and a second call adds a second
    /// subscription.
    /// </summary>
    public void Init(CharacterHandler character)
    {
        characterHandler = character;
        movementHandler = characterHandler.getMovementHandler;

        isInited = true;

        if(character.getIsPlayer)
            character.getDelegates.delegate_combat_hitTaken += OnHitTaken;
    }

    void OnHitTaken(HitParameters hitParameters)
    {
        // With a hit at 10.0 s, Update returns early until 10.5 s.
        disableUntilTime = Time.time + .5f;
    }

    void Update()
    {
        // The frame on which the handler is first found is skipped.
        if (movementHandler == null)
        {
            movementHandler = characterHandler.getMovementHandler;
            return;
        }

        if (!isInited)
            return;

        if (Time.time < disableUntilTime)
            return;

        if(blockUntilMovement)
        {
            // The position must move at least 0.05 units from lastPosition before this block
            // lifts.
            if (Vector3.Distance(characterHandler.transform.position, lastPosition) < .05f)
                return;
            
            blockUntilMovement = false;
        }

        if (characterHandler.onGround && !characterHandler.getIsClimbing)
        {
            // Players are checked only while standing still; other characters are checked every
            // frame.
            if ((characterHandler.getIsPlayer && !movementHandler.isMoving) || !characterHandler.getIsPlayer)
            {
                isRightOnFloor = !movementHandler.getFlag_ledgeInFront;
                isLeftOnFloor = !movementHandler.getFlag_ledgeInBack;

                // With a ledge on both sides there is no safe direction, so speed is zeroed.
                if (!isRightOnFloor && !isLeftOnFloor)
                {
                    speed = 0;
                    return;
                }
            }
        }

        if(characterHandler.getIsPlayer && !didMoveLastFrame && !blockUntilMovement)
        {
            // Records where the player stood, so the check above can wait for real movement.
            blockUntilMovement = true;
            lastPosition = characterHandler.transform.position;
        }

        // The flag lasts a single frame and is cleared after every full run.
        didMoveLastFrame = false;
    }
}
