/*
 * Detects a ledge ahead of an airborne player who is moving sideways, and pulls the character up
 * onto it. Init caches references from the owner, and LateInit reads the movement and passthrough
 * handlers at the end of the frame; Update returns early until the movement handler is set.
 * HandleClimbing runs a chain of raycasts, and on success the ClimbHandler coroutine picks a
 * ClimbVariation by distance, plays its animation, stuns the character and moves it kinematically
 * toward the point. A jump during the climb ends it through OnJump.
 */
using System.Collections;
using UnityEngine;

public class CharacterClimbHandler : MonoBehaviour
{
    [Header("This module requires MovementHandler.")] 
    [Header("Currently, climbing is supported by the player only.")]
    [SerializeField] [Tooltip("How far to bring the player from the ledge.")] float climbDistance = 0.75f;
    [SerializeField] [Tooltip("The maximum distance from the base to detect ledges.")] float rayDistance = 0.4f;
    [SerializeField] float maximumClimbYVelocity = 5.5f;

    [Space]
    [SerializeField] ClimbVariation[] climbVariations;
    
    /// <summary>
    /// heightThreshold selects the variation by distance to the climb point, and stunTime is also
    /// how long the climb movement lasts. moveToClimbPointSpeed is the per-second lerp factor.
    /// </summary>
    [System.Serializable] class ClimbVariation
    {
        public string stateName;
        [Space]
        public float heightThreshold = 0.8f;
        [Space]
        public float blendTime = 0.15f;
        public float stunTime = 0.75f;
        public float moveToClimbPointSpeed = 6.75f;
    }

    float maximumClimbAngle;

    RaycastHit raycastHit;

    /// <summary>
    /// All casts share this five-slot buffer, so a cast with more hits keeps only five of them.
    /// </summary>
    RaycastHit[] nonAllocRaycast = new RaycastHit[5];

    CharacterHandler characterHandler;
    CharacterMovementHandler movementHandler;
    Animator characterAnimator;
    Rigidbody characterRigidbody;
    CapsuleCollider characterCollider;
    Transform characterTransform;
    
    LayerMask allGroundMask;
    LayerMask frontalGroundMask;

    Character_CustomModule_PassthroughHandler passthroughHandler;
    
    private bool _isClimbing;
    public bool isClimbing
    {
        get
        {
            return _isClimbing;
        }
        set
        {
            _isClimbing = value;
        }
    }

    float recentlyClimbedTime;

    /// <summary>
    /// True while climbing and for 0.25 s after a climb ends or a jump cancels it; a climb ending
    /// at 10.0 reads true until 10.25.
    /// </summary>
    public bool getRecentlyClimbed
    {
        get
        {
            if (isClimbing)
            {
                return true;
            }
            
            return Time.time - recentlyClimbedTime < 0.25f;
        }
    }

    public void Init(CharacterHandler owner)
    {
        characterHandler = owner;
        characterTransform = characterHandler.transform;
        characterAnimator = characterHandler.getCharacterAnimator;
        characterRigidbody = characterHandler.getRigidBody;
        characterCollider = characterHandler.getCharacterCollider;
        allGroundMask = GlobalParameters.instance.getAllGroundMask;
        frontalGroundMask = GlobalParameters.instance.getFrontalGroundMask;
        maximumClimbAngle = owner.getCharacterData.movementModule.maximumGroundAngle;
        StartCoroutine(LateInit());
    }

    IEnumerator LateInit()
    {
        yield return new WaitForEndOfFrame();
        movementHandler = characterHandler.getMovementHandler;
        passthroughHandler = characterHandler.getPassthroughHandler;
    }

    void Update()
    {
        if (movementHandler == null)
        {
            return;
        }

        if (!characterHandler.isNeedingCalculation)
        {
            return;
        }

        HandleClimbing();
    }

    void HandleClimbing()
    {
        if (!characterHandler.getIsPlayer)
        {
            return;
        }

        if (movementHandler.getOnGround || movementHandler.getFlag_touchesGroundWithFeet)
        {
            if (!characterHandler.getIsDashing)
            {
                return;
            }
        }
        
        // Zero means no sideways order. The value is later used as the sign of every horizontal
        // offset.
        if (movementHandler.moveOrderDirection == 0)
        {
            return;
        }

        if (!characterHandler.canControl)
        {
            return;
        }
        
        if (Time.time < blockClimbUntilTime)
        {
            return;
        }
        
        // Rising faster than this limit (5.5 by default) prevents a climb from starting.
        if (characterRigidbody.velocity.y > maximumClimbYVelocity)
        {
            return;
        }

        if (characterHandler.getIsDashing)
        {
            return;
        }
        
        if (characterHandler.getIsClimbing)
        {
            return;
        }
        
        int moveDirection = movementHandler.moveOrderDirection;

        int nonAlloc;
        // Ground within rayDistance below the feet means the character is not hanging in the air,
        // so no climb starts.
        nonAlloc = Physics.RaycastNonAlloc(characterTransform.position, Vector2.down, nonAllocRaycast, rayDistance, frontalGroundMask);
        if (nonAlloc > 0)
        {
            return;
        }
        // Starts at head height, 0.3 behind along the move direction, and reaches 0.3 plus
        // rayDistance forward; a hit means a wall blocks the head, so the ledge is too high.
        nonAlloc = Physics.RaycastNonAlloc(characterTransform.position + Vector3.up * characterCollider.height - Vector3.right * 0.3f * moveDirection, Vector2.right * moveDirection, nonAllocRaycast, rayDistance + 0.3f, frontalGroundMask);
        if (nonAlloc > 0)
        {
            return;
        }
        
        // Blocks climbing when there is a ceiling within the collider height plus 0.6 above.
        nonAlloc = Physics.RaycastNonAlloc(characterTransform.position, Vector2.up, nonAllocRaycast, characterCollider.height + 0.6f, frontalGroundMask);
        if (nonAlloc > 0)
        {
            return;
        }
        
        // Casts down from height+1.2 above the feet and rayDistance ahead, over the same length,
        // so it stops at foot level. With height 2 and rayDistance 0.4, it starts 3.2 up and 0.4
        // ahead and scans 3.2 down.
        nonAlloc = Physics.RaycastNonAlloc(characterTransform.position + Vector3.up * (characterCollider.height + 1.2f) + Vector3.right * moveDirection * rayDistance, Vector2.down, nonAllocRaycast, characterCollider.height + 1.2f, allGroundMask);
        // A single pass of swaps leaves the nearest hit at index 0; the other entries stay
        // unsorted.
        for (int i = 1; i < nonAlloc; i++)
        {
            if (nonAllocRaycast[i].distance < nonAllocRaycast[0].distance)
            {
                RaycastHit nearest = nonAllocRaycast[i];
                nonAllocRaycast[i] = nonAllocRaycast[0];
                nonAllocRaycast[0] = nearest;
            }
        }
        if (nonAlloc == 0 || (passthroughHandler != null && passthroughHandler.getCurrentlyIgnoredGrounds.Contains(nonAllocRaycast[0].collider)))
        {
            return;
        }
        
        // Only surfaces flatter than the ground-angle limit count as ledges: with a limit of 45, a
        // top whose normal is tilted 30 degrees from up passes.
        if (Vector2.Angle(nonAllocRaycast[0].normal, Vector2.up) < maximumClimbAngle)
        {
            raycastHit = nonAllocRaycast[0];
            
            // Requires clear space above the ledge point for the collider height plus 0.2.
            nonAlloc = Physics.RaycastNonAlloc(raycastHit.point, Vector2.up, nonAllocRaycast, characterCollider.height + 0.2f, frontalGroundMask);
            if (nonAlloc > 0)
            {
                return;
            }
            
            // Casts only against the ledge collider, from climbDistance beyond the hit point and
            // just above head height, to find the standing point. A hit overwrites raycastHit.
            Ray ray = new Ray(new Vector3(raycastHit.point.x + climbDistance * moveDirection, characterTransform.position.y + characterCollider.height + 0.1f, characterTransform.position.z), Vector3.down);
            
            if (raycastHit.collider.Raycast(ray, out raycastHit, characterCollider.height))
            {
                if (raycastHit.collider.CompareTag("Unclimbable"))
                {
                    return;
                }

                // The final point is pushed 0.15 further in the facing direction.
                ClimbToPoint(raycastHit.point + Vector3.right * characterHandler.getFacingDirection * 0.15f, raycastHit.collider);
            }
        }
    }

    Coroutine climbRoutine;
    
    void ClimbToPoint(Vector3 climbPoint, Collider targetCollider)
    {
        climbRoutine = StartCoroutine(ClimbHandler(climbPoint, targetCollider));
    }

    IEnumerator ClimbHandler(Vector3 climbPoint, Collider targetCollider)
    {
        isClimbing = true;

        if (targetCollider.CompareTag("Snapper"))
        {
            characterHandler.getMovementHandler.SnapToPlatform(targetCollider.GetComponent<Gameplay_MovingPlatform_ObjectSnapper>());
        }
        
        characterHandler.SetFacingDirectionInstant(movementHandler.moveOrderDirection);

        // Full 3D distance to the point, not only the vertical difference.
        float heightDifference = Vector3.Distance(characterHandler.transform.position, climbPoint);
        ClimbVariation climbVariation = null;
        float currentHighestThreshold = -1;
        // The first entry is taken unconditionally, and any later one replaces it if its threshold
        // is higher and below the distance. With thresholds 0.8 and 1.5 and a distance of 1.2, the
        // 0.8 entry stays.
        foreach (var variation in climbVariations)
        {
            if (currentHighestThreshold == -1 || (heightDifference > variation.heightThreshold && variation.heightThreshold > currentHighestThreshold))
            {
                climbVariation = variation;
                currentHighestThreshold = variation.heightThreshold;
            }
        }

        // Reached only when climbVariations is empty.
        if (climbVariation == null)
        {
            Debug.LogError("dude wat?");
            yield break;
        }
        
        characterAnimator.CrossFadeInFixedTime(climbVariation.stateName, climbVariation.blendTime);
        // A zero-time Update applies the crossfade before any movement this frame.
        characterAnimator.Update(0);

        // The stun length doubles as the duration of the movement loop below.
        float climbDurationCurrent = climbVariation.stunTime;
        characterHandler.Stun(climbDurationCurrent);

        Character_CustomModule_PlayerController.instance.HideWeaponUntilControlResume(true);
        
        float moveToClimbPointSpeed = climbVariation.moveToClimbPointSpeed;
        Vector3 climbDeltaTarget = climbPoint - characterTransform.position;
        Vector3 climbedDelta = Vector3.zero;
        // A jump while climbing calls OnJump; the handler is removed again after the loop or
        // inside OnJump.
        characterHandler.getDelegates.delegate_onJump += OnJump;
        characterRigidbody.interpolation = RigidbodyInterpolation.None;
        do
        {
            // If the ledge collider is disabled mid-climb, the climb goes to Idle and ends early.
            if (!targetCollider.enabled)
            {
                characterAnimator.CrossFadeInFixedTime("Idle", 0.15f);
                break;
            }
            
            characterHandler.SetKinematic(true);
            
            // Each frame moves a fraction speed×deltaTime of the remaining offset; with 6.75 and
            // dt 0.02, that is 13.5% of what is left. The horizontal part is scaled by 0.75, and
            // the two-argument constructor sets z to 0.
            Vector3 step = Vector3.Lerp(climbedDelta, climbDeltaTarget, moveToClimbPointSpeed * Time.deltaTime) - climbedDelta;
            step = new Vector3(step.x * 0.75f, step.y);
            climbedDelta += step;
            characterTransform.position += step;
            yield return null;
            climbDurationCurrent -= Time.deltaTime;
        } while (climbDurationCurrent > 0);

        // Restores physics and puts the character in the grounded state once the loop ends.
        characterHandler.getDelegates.delegate_onJump -= OnJump;
        characterHandler.SetKinematic(false);
        movementHandler.EnterGround();
        
        isClimbing = false;
        recentlyClimbedTime = Time.time;
    }

    /// <summary>
    /// Stopping the coroutine skips the steps after its loop, so only the flag and the timestamp
    /// are set here.
    /// </summary>
    void OnJump()
    {
        characterHandler.getDelegates.delegate_onJump -= OnJump;
        StopCoroutine(climbRoutine);
        
        isClimbing = false;
        recentlyClimbedTime = Time.time;
    }

    float blockClimbUntilTime;
    /// <summary>
    /// Prevents new climbs for duration seconds from now; a later call replaces the earlier end
    /// time.
    /// </summary>
    public void BlockClimbDuration(float duration)
    {
        blockClimbUntilTime = Time.time + duration;
    }
}
