/*
 * Drives a character's locomotion on each physics step. After Init wires it to its
 * CharacterHandler, FixedUpdate probes floor, walls and nearby characters into flag fields
 * (UpdateFlags), then applies animator root motion, forced pulls and crowd spreading. It then runs
 * either the ground or the airborne movement path, depending on the character's classification.
 * Ground characters switch between grounded and airborne through EnterAir and EnterGround, which
 * swap collider materials, fire delegates and, on landing, turn the fall measured from
 * fallStartHeight into damage, a stun or a reform. LateUpdate ticks the block timers and keeps
 * fallStartHeight current, while Update moves the player's transform on each rendered frame by the
 * displacement the fixed step computed. Several queries share the nonAllocRaycast buffer and the
 * raycastHit field, so each result must be read before the next cast overwrites it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterMovementHandler : MonoBehaviour
{
    #region Properties

    /// <summary>
    /// getCurrentSpeedMultiplier averages these values rather than multiplying them: entries 0.5
    /// and 1.5 give 1.0, and an empty dictionary gives 1. Assigning through the indexer to a key
    /// that already exists replaces its value instead of adding a second entry.
    /// </summary>
    public Dictionary<string, float> speedMultipliers = new Dictionary<string, float>();

    /// <summary>
    /// Assigned to the character collider as its shared material: EnterGround sets the on-ground
    /// one and EnterAir the on-air one.
    /// </summary>
    [SerializeField] PhysicMaterial colliderMaterial_onGround = default, colliderMaterial_onAir = default;

    private Transform graphicCarrier, characterTransform;
    private CharacterHandler characterHandler;
    /// <summary>
    /// Can be null; each use in UpdateFlags checks for null before reading its ignored-ground sets.
    /// </summary>
    private Character_CustomModule_PassthroughHandler passthroughHandler { get { return characterHandler.getPassthroughHandler; } }
    private Data_Character characterData;
    private Data_Character.MovementModule characterMovementModule { get { return characterData.movementModule; } }
    public CharacterHandler getCharacterHandler { get { return characterHandler; } }

    private Vector3 _currentMovementVector = Vector3.zero;
    /// <summary>
    /// Holds a displacement per fixed step (movementSpeed times the scaled fixed delta), not a
    /// velocity. Non-player ground characters add it to their position inside
    /// UpdateGroundCharacterMovement; the player adds it in Update, scaled by 50 times the frame
    /// time.
    /// </summary>
    public Vector3 currentMovementVector { get { return _currentMovementVector; } set { _currentMovementVector = value; } }

    private LadderHandler _currentLadder;
    public LadderHandler currentLadder
    {
        get { return _currentLadder; }
        set { _currentLadder = value; }
    }

    /// <summary>
    /// Invoked by ResetEnterAirPoint each time the air start point is recorded again, which
    /// includes every EnterAir.
    /// </summary>
    public Delegate_Simple delegate_onAirReset;

    /// <summary>
    /// Within 0.1 s of FlagAsJustTookImpact, a character moving upward reports not grounded even if
    /// onGround is still set, so callers don't treat the first steps of a launch as standing. Code
    /// inside this class reads onGround directly and skips this rule.
    /// </summary>
    private bool onGround; public bool getOnGround
    {
        get
        {
            if (Time.time - flag_justTookImpact < 0.1f && rigidBody.velocity.y > 0f)
            {
                return false;
            }

            return onGround;
        }
    }
    
    private int _moveOrderDirection, lastMoveOrderDirection;
    /// <summary>
    /// The setter reduces any value to -1, 0 or 1. While canStopMoving is false, a 0 is replaced by
    /// the last non-zero direction, so a locked character keeps going: with a last direction of 1,
    /// setting 0 leaves 1, and setting -7 gives -1. Only non-zero results update
    /// lastMoveOrderDirection.
    /// </summary>
    public int moveOrderDirection
    {
        get { return _moveOrderDirection; }
        set
        {
            if (!canStopMoving)
            {
                value = value == 0 ? lastMoveOrderDirection : value > 0 ? 1 : -1;
            }
            _moveOrderDirection = value == 0 ? 0 : value > 0 ? 1 : -1;
            if (value != 0)
            {
                lastMoveOrderDirection = _moveOrderDirection;
            }
        }
    }
    public int getLastMoveOrderDirection { get { return lastMoveOrderDirection; } }

    private int _canStopMoving = 0;
    /// <summary>
    /// Backed by a counter rather than a flag. Assigning false increments it, assigning true
    /// decrements it (never below 0), and movement can stop only when it is 0. Two false
    /// assignments therefore need two true assignments before moveOrderDirection accepts 0 again.
    /// </summary>
    public bool canStopMoving
    {
        get
        {
            if (_canStopMoving <= 0)
            {
                return true;
            }
            return false;
        }
        set
        {
            _canStopMoving += value ? -1 : 1;
            _canStopMoving = Mathf.Max(_canStopMoving, 0);
        }
    }

    private int _moveOrderHeight;
    /// <summary>
    /// Reduced to -1, 0 or 1. The airborne movement path reads it as vertical input, and Jump uses
    /// it to choose between a normal jump and the small drop-off hop on a ladder.
    /// </summary>
    public int moveOrderHeight
    {
        get { return _moveOrderHeight; }
        set { _moveOrderHeight = value == 0 ? 0 : value > 0 ? 1 : -1; }
    }

    /// <summary>
    /// Mean of all registered multipliers, or 1 when none are registered. Example: {"slow": 0.5,
    /// "buff": 1.25} gives 0.875.
    /// </summary>
    public float getCurrentSpeedMultiplier
    {
        get
        {
            if (speedMultipliers.Count == 0)
            {
                return 1f;
            }

            float totalGet = 0f;
            foreach (KeyValuePair<string, float> element in speedMultipliers)
            {
                totalGet += element.Value;
            }
            totalGet /= speedMultipliers.Count;
            return totalGet;
        }
    }

    /// <summary>
    /// False while climbing even when a direction is ordered, so ladder motion doesn't count as
    /// moving for checks such as HandleOnAirLedgeSnapping.
    /// </summary>
    public bool isMoving
    {
        get
        {
            if (characterHandler.getIsClimbing)
            {
                return false;
            }
            if (moveOrderDirection != 0)
            {
                return true;
            }
            return false;
        }
    }
    public bool isObstacled { get { if (!movementFlag_wallInFront) { return false; } return true; } }

    /// <summary>
    /// CapsuleCollider direction 1 is the Y axis. For an upright capsule the radius comes from
    /// characterWidth and the height from characterHeight; for any other axis the two are swapped.
    /// </summary>
    private float characterColliderRadius { get { if (characterCollider.direction != 1) { return characterData.othersModule.characterHeight; } return characterData.othersModule.characterWidth; } }
    private float characterColliderHeight { get { if (characterCollider.direction != 1) { return characterData.othersModule.characterWidth; } return characterData.othersModule.characterHeight; } }

    /// <summary>
    /// True for half a second after HandleLandingDamage applied a damaging landing.
    /// </summary>
    public bool recentlyTakenFallDamage { get { return Time.time - fallDamageTakeTime < 0.5f; } }

    private float flag_justTookImpact;

    public float lastJumpTime = 0f;
    private float fallDamageTakeTime;

    /// <summary>
    /// blockEoUAirJumpTillTime is an absolute time set by ResetEnterAirTime; Jump refuses the late
    /// airborne jump until that time has passed.
    /// </summary>
    private float enterAirTime, blockEoUAirJumpTillTime;
    public float getEnterAirTime { get { return enterAirTime; } }

    private Vector3 enterAirPoint;
    public Vector3 getEnterAirPoint { get { return enterAirPoint; } }

    private Vector3 _enterAirPoint_safe = Vector3.zero;
    /// <summary>
    /// A safeReformPoint assigned from outside takes precedence. Otherwise the last ground point
    /// stored by SetSafePoint or FindSafeEnterAirPoint is returned, which is Vector3.zero if none
    /// has been stored yet.
    /// </summary>
    public Vector3 enterAirPoint_safe { get { if (safeReformPoint != null) { return safeReformPoint.position; } return _enterAirPoint_safe; } }
    public Transform safeReformPoint;

    private float fallStartHeight;
    /// <summary>
    /// Counts only the drop below fallStartHeight. With a start of 10 and the character at 4 it
    /// returns 6; at 12 it returns 0. It is always 0 while onGround is set.
    /// </summary>
    public float getFallDistance
    {
        get
        {
            if (onGround)
            {
                return 0f;
            }
            return Mathf.Abs(Mathf.Min(characterTransform.position.y - fallStartHeight, 0f));
        }
    }

    /// <summary>
    /// Read as a gate by landing damage, ledge snapping, EnterGround and fall-start tracking; while
    /// it is true those steps are skipped.
    /// </summary>
    private bool isHandlingCriticalFall;
    public bool getIsHandlingCriticalFall { get { return isHandlingCriticalFall; } }

    private bool playerOnly_playedCriticalFallEffect;
    
    /// <summary>
    /// Non-ground classifications are always eligible. A ground character in the air loses
    /// eligibility once it is descending and has dropped at least 4 units below where it left the
    /// ground. Leaving at y 10 and falling through y 5.5 is a 4.5 drop, so the result is false.
    /// </summary>
    public bool changeFlightVelocityEligible
    {
        get
        {
            if (characterData.classification != Data_Character.Classification.Ground)
            {
                return true;
            }
            else
            {
                if (onGround)
                {
                    return true;
                }
                if (getRigidbody.velocity.y <= 0f && enterAirPoint.y - characterHandler.transform.position.y >= 4f)
                {
                    return false;
                }
                return true;
            }
        }
    }

    private float fallDamageImmunityTime;
    /// <summary>
    /// A fallDamageImmunityTime of -1 means permanent immunity. Any other value is the time the
    /// immunity ends, and the initial 0 is already in the past.
    /// </summary>
    public bool isImmuneToFallDamage
    {
        get
        {
            if (fallDamageImmunityTime == -1)
            {
                return true;
            }
            else if (fallDamageImmunityTime > Time.time)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The fixed step scaled by the time scale, so per-step distances shrink under slow motion: a
    /// 0.02 step at time scale 0.5 gives 0.01.
    /// </summary>
    private float rightFixedDltaTime { get { return Time.fixedDeltaTime * Time.timeScale; } }

    /// <summary>
    /// Five-slot hit buffer shared by the ledge, floor, wall and character casts. Hits beyond five
    /// are dropped, and slots past the returned count keep results from an earlier cast, which is
    /// why UpdateFlags clears the hit points first.
    /// </summary>
    private RaycastHit[] nonAllocRaycast = new RaycastHit[5];
    /// <summary>
    /// Colliders currently excluded through IgnoreGround. The list ensures each IgnoreCollision
    /// call is made once, and the wall checks use it to discount those colliders.
    /// </summary>
    private List<Collider> ignoredGround = new List<Collider>();
    private Vector3 lastFrameVelocity = Vector3.zero;
    public Vector3 getLastFrameVelocity { get { return lastFrameVelocity; } }
    /// <summary>
    /// Overlap buffer for SpreadCharacters. It is cleared before each query so the first null marks
    /// the end of the results.
    /// </summary>
    private Collider[] overlappingSpreadCharacters = new Collider[5];

    private float enterGroundTime;
    public float getEnterGroundTime { get { return enterGroundTime; } }

    private float otherMovementSourcesMultiplier = 1f;
    private float nextReformPointUpdateTime;
    private float originalDrag;
    private Vector3 movementFlag_groundNormal = Vector3.zero;
    /// <summary>
    /// Built in Init from GlobalParameters. interactingGround is either the all-ground mask or the
    /// frontal-ground mask, depending on the movement module.
    /// </summary>
    private LayerMask allGroundMask, frontalGroundMask, whileDashingMask, characterMask, interactingGround;
    private RaycastHit raycastHit;
    private PhysicMaterial movementFlag_currentGroundMaterial;
    /// <summary>
    /// Set far in the past so nothing reads as a recent ledge before the first check.
    /// </summary>
    private float lastLedgeReachTime = -9000f;
    private string spreadFromTag = "CharacterHitablePoint";
    private List<CharacterHandler> pushedByCharacters = new List<CharacterHandler>();
    private float lastSafePointSearchTime = -9000f;
    private Vector3 closestGroundPoint = Vector3.zero;
    private Rigidbody rigidBody;
    public Rigidbody getRigidbody { get { return rigidBody; } }
    private CapsuleCollider characterCollider;
    public CapsuleCollider getCharacterCollider { get { return characterCollider; } }
    private bool handlingCriticalFallReform;

    #region Movement

    #region Movement Flags

    /// <summary>
    /// UpdateFlags rewrites these flags on each FixedUpdate. The ledge values are the exception:
    /// their getters compute them on demand.
    /// </summary>
    bool movementFlag_touchesGroundWithFeet = false; public bool getFlag_touchesGroundWithFeet { get { return movementFlag_touchesGroundWithFeet; } }
    bool movementFlag_wallInFront = false; public bool getFlag_wallInFront { get { return movementFlag_wallInFront; } }
    Collider movementFlag_wallInFront_collider = default; public Collider getMovementFlag_wallInFront_collider { get { return movementFlag_wallInFront_collider; } }
    bool movementFlag_wallInBack = false; public bool getFlag_wallInBack { get { return movementFlag_wallInBack; } }
    bool movementFlag_characterInFront = false; public bool getFlag_characterInFront { get { return movementFlag_characterInFront; } }
    float movementFlag_groundAngle;
    public float getFlag_groundAngle { get { return movementFlag_groundAngle; } }
    Transform movementFlag_currentGroundTransform = default;

    public Vector3 getFlag_groundNormal { get { return movementFlag_groundNormal; } }
    public PhysicMaterial getFlag_currentGroundMaterial { get { return movementFlag_currentGroundMaterial; } }
    public Transform getFlag_currentGroundTransform { get { return movementFlag_currentGroundTransform; } }
    public float getLastLedgeReachTime { get { return lastLedgeReachTime; } }

    /// <summary>
    /// Reading this property can run a physics cast and update lastLedgeReachTime, so it is more
    /// than a plain getter. The cached answer is reused for 0.5 s while the transform hasn't moved,
    /// and for 0.03 s in any case. HandleRootMovement clears ledgeInFrontCheckTime to force a new
    /// cast.
    /// </summary>
    public bool getFlag_ledgeInFront
    {
        get
        {
            // lastLedgeCheckPosition is shared with getFlag_ledgeInBack, so a back check at the
            // same spot also refreshes the position used by this cache.
            if (transform.position == lastLedgeCheckPosition && Time.time - ledgeInFrontCheckTime < 0.5f)
            {
                return ledgeInFrontLastValue;
            }

            if (Time.time - ledgeInFrontCheckTime < 0.03f)
            {
                return ledgeInFrontLastValue;
            }

            // Airborne-classified characters, and ground characters currently in the air, never
            // report a ledge.
            if (characterData.classification != Data_Character.Classification.Ground)
            {
                return false;
            }
            if (!onGround)
            {
                return false;
            }

            // Characters that aren't directional look in the ordered direction when one is given,
            // and otherwise in their facing direction.
            int queryDirection = characterHandler.getFacingDirection;
            if (!characterData.othersModule.isDirectional)
            {
                if (moveOrderDirection != 0)
                {
                    queryDirection = moveOrderDirection;
                }
            }

            // A 0.2-unit box is swept 1.5 units down from 1 unit above the feet, placed (width +
            // 0.2) ahead; no hit means a ledge. With width 0.5 the probe is centred 0.7 ahead and
            // reaches 0.6 below the feet.
            ledgeInFrontLastValue = Physics.BoxCastNonAlloc(characterHandler.transform.position + Vector3.up + Vector3.right * queryDirection * (characterData.othersModule.characterWidth + 0.2f), Vector3.one * 0.1f, Vector3.down, nonAllocRaycast, Quaternion.identity, 1.5f, interactingGround) == 0;
            ledgeInFrontCheckTime = Time.time;
            if (ledgeInFrontLastValue)
            {
                // Records the time for getLastLedgeReachTime; only the front check does this.
                lastLedgeReachTime = Time.time;
            }
            lastLedgeCheckPosition = transform.position;
            return ledgeInFrontLastValue;
        }
    }

    public bool getFlag_ledgeInBack
    {
        get
        {
            if (transform.position == lastLedgeCheckPosition && Time.time - ledgeInBackCheckTime < 0.5f)
            {
                return ledgeInBackLastValue;
            }

            if (Time.time - ledgeInBackCheckTime < 0.03f)
            {
                return ledgeInBackLastValue;
            }

            if (characterData.classification != Data_Character.Classification.Ground)
            {
                return false;
            }
            if (!onGround)
            {
                return false;
            }

            // Mirrors the front probe behind the character. It always uses the facing direction
            // and never the move order.
            ledgeInBackLastValue = Physics.BoxCastNonAlloc(characterHandler.transform.position + Vector3.up + Vector3.left * characterHandler.getFacingDirection * (characterData.othersModule.characterWidth + 0.2f), Vector3.one * 0.1f, Vector3.down, nonAllocRaycast, Quaternion.identity, 1.5f, interactingGround) == 0;
            ledgeInBackCheckTime = Time.time;
            lastLedgeCheckPosition = transform.position;
            return ledgeInBackLastValue;
        }
    }

    float ledgeInFrontCheckTime;
    bool ledgeInFrontLastValue;

    float ledgeInBackCheckTime;
    bool ledgeInBackLastValue;

    Vector3 lastFramePosition = Vector3.zero, lastLedgeCheckPosition;

    /// <summary>
    /// Extra depth for the graphic: 0.5 while standing on passthrough ground. It resets to 0 only
    /// when the character moves on other ground, so it persists after stepping off while idle.
    /// </summary>
    private float graphicZPosition_basedOnGround = 0f;

    private float _blockZPositionUpdateUntilTime;
    /// <summary>
    /// Absolute time until which UpdateGraphicCarrierZPosition leaves the graphic's depth
    /// unchanged.
    /// </summary>
    public float blockZPositionUpdateUntilTime
    {
        get { return _blockZPositionUpdateUntilTime; }
        set { _blockZPositionUpdateUntilTime = value; }
    }

    /// <summary>
    /// pushToSide_x is the clamped -1/0/1 side SpreadCharacters pushes toward. pushXAccelerator
    /// ramps that push from 0 to full. pushXLastTime lets FixedUpdate reset the ramp after 0.3 s
    /// without a push.
    /// </summary>
    private int pushToSide_x;
    private float pushXAccelerator;
    private float pushXLastTime;
    /// <summary>
    /// Seconds left during which HandleRootMovement ignores root motion (dashing overrides it).
    /// LateUpdate counts it down and floors it at 0.
    /// </summary>
    private float blockRootMotionMovementTime;

    private float _blockNormalMovementDuration;
    /// <summary>
    /// Seconds remaining, counted down in LateUpdate and floored at 0. Movement code treats exactly
    /// 0 as unblocked. While it is above 0, facing stops changing and currentMovementVector brakes
    /// five times faster.
    /// </summary>
    public float blockNormalMovementDuration
    {
        get { return _blockNormalMovementDuration; }
        set { _blockNormalMovementDuration = value; }
    }

    /// <summary>
    /// Damping time passed to the animator's SetFloat, so velocity parameters blend instead of
    /// jumping.
    /// </summary>
    private float velocityParamChangeRate;
    #endregion
    #endregion
    #endregion

    /// <summary>
    /// Height above the ground below, written by MeasureDistanceToGround. It is 0 when grounded and
    /// capped at 6 when rising or when no ground is found.
    /// </summary>
    private float distanceFromGround;
    private bool isPlayer;
    #region Pulling Position
    
    /// <summary>
    /// Target of the current pull. All-zero means no pull, and a 0 in x or y means keep the current
    /// coordinate on that axis.
    /// </summary>
    private Vector3 pullPosition = Vector3.zero;
    /// <summary>
    /// HandlePullPosition counts this down; the pull ends when it reaches 0 even if the target
    /// hasn't been reached.
    /// </summary>
    private float pullDuration;
    private float pullSpeedMultiplier = 1f;

    #endregion

    private Vector3 preupdatePosition = Vector3.zero;

    /// <summary>
    /// Base depth of the graphic carrier for ground characters: 0 for the player, and a random
    /// offset within ±0.35 for every other character, so overlapping characters aren't drawn at one
    /// depth.
    /// </summary>
    private float initialZ;

    /// <summary>
    /// Moving platform the transform is currently snapped to. LateUpdate unsnaps it once that
    /// platform stops being the ground under the character, unless the character is climbing.
    /// </summary>
    private Gameplay_MovingPlatform_ObjectSnapper currentSnapperPlatform;

    #region Execution

    /// <summary>
    /// Caches the handler's components, builds the layer masks and subscribes
    /// StopPullingPositionFromImpact and OnTakeImpact to impact events. The fall start height is
    /// cleared last, so no landing damage is computed from a leftover height.
    /// </summary>
    public void Init(CharacterHandler owner)
    {
        gpInstance = GlobalParameters.instance;
        characterHandler = owner;
        characterData = owner.getCharacterData;
        rigidBody = characterHandler.getRigidBody;
        characterCollider = characterHandler.getCharacterCollider;
        characterAnimator = characterHandler.getCharacterAnimator;
        allGroundMask = gpInstance.getAllGroundMask;
        frontalGroundMask = gpInstance.getFrontalGroundMask;
        // Removes the "Default (Ignore Ghost)" layer bit from the frontal mask, so root motion
        // during a dash, and its ground checks, pass through that layer.
        whileDashingMask = frontalGroundMask & ~(1 << LayerMask.NameToLayer("Default (Ignore Ghost)"));

        characterMask = gpInstance.getCharacterLayerMask;

        // Characters that interact with passthrough grounds test against every ground layer; all
        // others test only against frontal ground.
        interactingGround = characterData.movementModule.interactingWithPassthroughGrounds ? allGroundMask : frontalGroundMask;

        characterHandler.getDelegates.delegate_combat_onImpactTaken += StopPullingPositionFromImpact;
        graphicCarrier = characterHandler.getGraphicCarrier;
        characterTransform = characterHandler.transform;

        isPlayer = owner.getIsPlayer;
        if (characterData.classification == Data_Character.Classification.Ground)
        {
            if (isPlayer)
            {
                initialZ = 0f;
            }
            else
            {
                initialZ = Random.Range(-0.35f, 0.35f);
            }
        }

        velocityParamChangeRate = characterHandler.getGraphicHandler.getAnimVelocityParamChangeRate;

        // Saved so HandleResumeDrag can ease any temporary drag back to it.
        originalDrag = rigidBody.drag;
        characterHandler.getDelegates.delegate_combat_onImpactTaken += OnTakeImpact;

        ResetFallStartHeight();
    }

    /// <summary>
    /// Sets the air timer to the enable time. For the next 0.15 s this falls inside Jump's late
    /// airborne window.
    /// </summary>
    private void OnEnable()
    {
        enterAirTime = Time.time;    
    }

    /// <summary>
    /// Runs after animation. It pushes velocity to the animator, ticks the block timers and the
    /// temporary movement multiplier, drops a platform snap the character has left, and refreshes
    /// fallStartHeight. Because of the guards, none of this (timers included) advances while time
    /// is nearly stopped or the character is hit-frozen.
    /// </summary>
    private void LateUpdate()
    {
        if (!characterHandler.didInit)
        {
            return;
        }

        if (!characterHandler.isNeedingCalculation)
        {
            return;
        }

        if (Time.timeScale < 0.01f)
        {
            return;
        }
        if (characterHandler.getCombatHandler.isHitFrozen)
        {
            return;
        }

        #region Animator
        if (characterAnimator.isActiveAndEnabled)
        {
            // Velocity parameters are damped by velocityParamChangeRate. Vertical velocity reads 0
            // while grounded, so walking on slopes doesn't show up as rising or falling.
            characterAnimator.SetFloat("Velocity Magnitude", rigidBody.velocity.magnitude, velocityParamChangeRate, Time.deltaTime);
            if (!onGround)
            {
                characterAnimator.SetFloat("Velocity Y", rigidBody.velocity.y, velocityParamChangeRate, Time.deltaTime);
            }
            else
            {
                characterAnimator.SetFloat("Velocity Y", 0f, velocityParamChangeRate, Time.deltaTime);
            }
            characterAnimator.SetFloat("Velocity X", rigidBody.velocity.x, velocityParamChangeRate, Time.deltaTime);

            if (isMoving)
            {
                // Written only while moving, so the parameter keeps its last value after the
                // character stops.
                characterAnimator.SetFloat("Raw Movement Speed", currentMovementVector.x);
            }
        }
        #endregion

        preupdatePosition = characterTransform.position;
        // Both countdowns use frame time and stop at exactly 0, the value the movement code checks
        // for.
        blockRootMotionMovementTime = Mathf.Max(blockRootMotionMovementTime - Time.deltaTime, 0f);
        _blockNormalMovementDuration = Mathf.Max(_blockNormalMovementDuration - Time.deltaTime, 0f);

        // When the duration set by SetOtherMovementSourcesMultiplier runs out, the multiplier
        // returns to 1. A duration of 0 never enters this branch, so that value stays until the
        // next call.
        if (otherMovementSourcesMultiplierDuration > 0f)
        {
            otherMovementSourcesMultiplierDuration -= Time.deltaTime;
            if (otherMovementSourcesMultiplierDuration <= 0f)
            {
                otherMovementSourcesMultiplier = 1f;
            }
        }

        if (currentSnapperPlatform != null)
        {
            // UpdateFlags rewrites the ground transform on each physics step, so leaving the
            // platform's collider for one step is enough to unsnap.
            if (currentSnapperPlatform.transform != movementFlag_currentGroundTransform)
            {
                if (!characterHandler.getIsClimbing)
                {
                    currentSnapperPlatform.UnsnapTransform(characterHandler.transform);
                    currentSnapperPlatform = null;
                }
            }
        }

        UpdateFallStartingHeight();
    }

    /// <summary>
    /// The player's ground movement is applied to the transform on every rendered frame as
    /// currentMovementVector times 50 times the frame time. With a 0.02 fixed step and speed 5 the
    /// vector is 0.1, which gives 5 units per second. Afterwards the feet are set onto frontal
    /// ground hit by a 1-unit downward ray from 1 unit up, so the player follows slopes.
    /// Hard-blocked input skips that ground snap.
    /// </summary>
    private void Update()
    {
        if (isPlayer && onGround && characterHandler.canControl && currentLadder == null && !characterData.movementModule.rootMovementOnly)
        {
            characterTransform.position = characterTransform.position + currentMovementVector * 50f * Time.deltaTime;

            if (!Character_CustomModule_PlayerController.instance.hardBlockInput)
            {
                if (Physics.Raycast(characterTransform.position + Vector3.up, Vector3.down, out raycastHit, 1f, frontalGroundMask))
                {
                    characterTransform.position = new Vector3(characterTransform.position.x, raycastHit.point.y, characterTransform.position.z);
                }
            }
        }
    }

    #region Behaviour

    /// <summary>
    /// Order matters. Flags are refreshed first because every later step reads them. Root motion is
    /// applied before the animator's local offset is cleared. Distance to ground is measured before
    /// the ground status check and ledge snapping use it. Hit freeze stops everything after the
    /// pull step.
    /// </summary>
    private void FixedUpdate()
    {
        if (!characterHandler.didInit)
        {
            return;
        }

        if (!characterHandler.isNeedingCalculation)
        {
            return;
        }

        if (Time.timeScale <= 0.01f)
        {
            return;
        }

        // Grounded bodies keep no downward speed, so gravity doesn't build up while standing.
        if (onGround)
        {
            if (rigidBody.velocity.y < 0f)
            {
                rigidBody.velocity = new Vector3(rigidBody.velocity.x, 0f, rigidBody.velocity.z);
            }
        }

        // A non-player standing still under control is put to sleep once its speed drops below
        // 0.01, so the physics engine stops simulating it until it is woken.
        if (!isPlayer)
        {
            if (!rigidBody.IsSleeping())
            {
                if (onGround && characterHandler.canControl)
                {
                    if (rigidBody.velocity.magnitude < 0.01f)
                    {
                        rigidBody.Sleep();
                    }
                }
            }
        }

        UpdateFlags();
        HandleRootMovement();

        // HandleRootMovement reads the animator child's local offset as root motion. Zeroing it
        // after each use keeps offsets from adding up across steps.
        if (characterAnimator.transform.localPosition != Vector3.zero)
        {
            characterAnimator.transform.localPosition = Vector3.zero;
        }

        HandlePullPosition();

        if (characterHandler.getCombatHandler.isHitFrozen)
        {
            return;
        }

        MeasureDistanceToGround();

        HandleResumeDrag();
        SpreadCharacters();

        UpdateGraphicCarrierZPosition();

        if (characterData.classification == Data_Character.Classification.Ground)
        {
            HandleAutoReformFromFall();
            UpdateGroundCharacterStatus();
            UpdateGroundCharacterMovement();
            HandleOnAirLedgeSnapping();
        }
        else if (characterData.classification == Data_Character.Classification.Airborne)
        {
            UpdateAirborneGroundStatus();
            UpdateAirborneMovement();
        }

        if (characterAnimator.isActiveAndEnabled)
        {
            characterAnimator.SetFloat("On Ground", onGround ? 1 : 0, 0.02f, rightFixedDltaTime);
            if (!characterHandler.getIsClimbing && isPlayer)
            {
                characterAnimator.SetFloat("Movement Order", Mathf.Abs(moveOrderDirection), 0.03f, rightFixedDltaTime);
            }
        }

        // Kept for EnterGround, which turns the last step's horizontal velocity into a knockdown
        // slide, and for getLastFrameVelocity.
        lastFrameVelocity = rigidBody.velocity;
        lastFramePosition = transform.position;

        // The push ramp resets when SpreadCharacters hasn't pushed for 0.3 s plus one frame.
        if (pushXAccelerator != 0f)
        {
            if (Time.time - pushXLastTime > 0.3f + Time.deltaTime)
            {
                pushXAccelerator = 0f;
            }
        }
    }

    /// <summary>
    /// Leaves the animator in a grounded, standing state, so enabling the component again doesn't
    /// start from stale movement values.
    /// </summary>
    private void OnDisable()
    {
        if (characterAnimator != null)
        {
            characterAnimator.SetFloat("Movement Order", 0f);
            characterAnimator.SetFloat("Movement Speed", 0f);
            characterAnimator.SetFloat("On Ground", 1f);
        }
    }

    private GlobalParameters gpInstance;

    /// <summary>
    /// Nudges a fast-falling character sideways onto ground it is about to miss. It acts only when
    /// falling faster than 5 units per second within 0.75 of the ground and, when under control,
    /// not moving on its own. Rays at ± characterWidth look for ground within 0.75 below. Only when
    /// exactly one side finds ground does the character slide toward closestGroundPoint.x, offset
    /// by width toward that side, at 1.33 times the fall speed: falling at 9 with a 0.02 step, it
    /// moves up to 0.24.
    /// </summary>
    private void HandleOnAirLedgeSnapping()
    {
        if (isHandlingCriticalFall)
        {
            return;
        }
        if (onGround || distanceFromGround > 0.75f || rigidBody.velocity.y > -5f)
        {
            return;
        }
        if (characterHandler.canControl)
        {
            if (isMoving)
            {
                return;
            }
        }


        bool rightTouchesGround = Physics.Raycast(characterTransform.position + Vector3.right * characterData.othersModule.characterWidth, Vector3.down, 0.75f, allGroundMask);
        bool leftTouchesGround = Physics.Raycast(characterTransform.position + Vector3.left * characterData.othersModule.characterWidth, Vector3.down, 0.75f, allGroundMask);

        if ((rightTouchesGround && leftTouchesGround) || (!rightTouchesGround && !leftTouchesGround))
        {
            return;
        }
        float dir = characterData.othersModule.characterWidth * (rightTouchesGround ? 1 : -1);

        float moveTowardsSpeed = Mathf.Abs(rigidBody.velocity.y) * 1.33f;
        float xPos = Mathf.MoveTowards(characterTransform.position.x, closestGroundPoint.x + dir, moveTowardsSpeed * rightFixedDltaTime);
        characterTransform.position = new Vector3(xPos, transform.position.y, transform.position.z);
    }

    /// <summary>
    /// Moves the character transform by the animator child's local offset. Outside a dash, a ledge
    /// ahead sets a -0.2 multiplier for 0.5 s, and a wall behind while facing away from the
    /// animator point sets -0.2 for 0.3 s; either turns forward root motion into a small backward
    /// step. The offset is mirrored by facing (0 counts as 1), scaled by animator speed and
    /// projected onto the ground plane.
    /// </summary>
    private void HandleRootMovement()
    {
        if (blockRootMotionMovementTime == 0f || characterHandler.getIsDashing)
        {
            if (characterAnimator.transform.localPosition != Vector3.zero)
            {
                float multiplier = 1f;
                if (!characterHandler.getIsDashing)
                {
                    // Zeroing the check time bypasses the ledge cache, so this reads a fresh cast.
                    ledgeInFrontCheckTime = 0f;
                    if (getFlag_ledgeInFront)
                    {
                        SetOtherMovementSourcesMultiplier(-0.2f, 0.5f);
                    }
                    if (getFlag_wallInBack)
                    {
                        if (!characterHandler.IsFacingTowardsPoint(characterAnimator.transform.position))
                        {
                            SetOtherMovementSourcesMultiplier(-0.2f, 0.3f);
                        }
                    }

                    // Dashing skips this multiplier, so root motion during a dash isn't reversed
                    // by ledges or walls.
                    multiplier = otherMovementSourcesMultiplier;
                }

                multiplier *= characterAnimator.speed;

                multiplier *= characterHandler.getFacingDirection == 0 ? 1 : characterHandler.getFacingDirection;

                Vector3 getDirection = (characterAnimator.transform.localPosition) * multiplier;

                getDirection = Vector3.ProjectOnPlane(getDirection, getFlag_groundNormal);

                // Horizontal motion is cut to a quarter when either of two rays hits. The first
                // runs along the motion from 1/height units up, with length equal to the motion
                // plus the radius. The second runs upward from half a unit ahead and counts only
                // if it hits a surface whose normal has |y| below 0.5.
                if (Physics.Raycast(transform.position + Vector3.up / characterColliderHeight, getDirection.normalized, out raycastHit, getDirection.magnitude + characterColliderRadius, characterHandler.getIsDashing ? whileDashingMask : interactingGround)
                    ||
                    Physics.Raycast(transform.position + Vector3.right * 0.5f * characterHandler.getFacingDirection, Vector3.up, out raycastHit, characterColliderHeight, characterHandler.getIsDashing ? whileDashingMask : interactingGround) && Mathf.Abs(raycastHit.normal.y) < 0.5f)
                {
                    getDirection = new Vector3(getDirection.x * 0.25f, getDirection.y, getDirection.z);
                }

                // Graphic scale is applied after the obstacle test, and the z component is dropped
                // so root motion never moves the character in depth.
                getDirection = getDirection * characterHandler.getGraphicScaleMultiplier;
                getDirection = new Vector3(getDirection.x, getDirection.y, 0f);
                // Motion is cancelled entirely when there is no ground within 1 unit below a point
                // half a unit above its end, so root motion never carries the character off a
                // ledge.
                if (!Physics.Raycast(transform.position + getDirection + Vector3.up * 0.5f, Vector3.down, 1f, characterHandler.getIsDashing ? whileDashingMask : interactingGround))
                {
                    getDirection = Vector3.zero;
                }

                characterTransform.position += getDirection;
            }
        }
    }

    /// <summary>
    /// Clears both block timers, so normal movement and root motion resume right after an impact.
    /// </summary>
    private void OnTakeImpact(Vector3 force)
    {
        blockRootMotionMovementTime = 0f;
        _blockNormalMovementDuration = 0f;
    }

    /// <summary>
    /// Skipped while the animator is inactive, which leaves distanceFromGround and
    /// closestGroundPoint at their previous values. Grounded gives 0 and rising gives 6 (rising
    /// wins if both apply), with closestGroundPoint set to the character's own position. Otherwise
    /// a sphere of radius characterWidth is cast 6 units down from just above the feet; a miss
    /// yields 6 and a zero ground point.
    /// </summary>
    private void MeasureDistanceToGround()
    {
        if (!characterAnimator.isActiveAndEnabled)
        {
            return;
        }

        bool flag = false;
        if (onGround)
        {
            distanceFromGround = 0f;
            flag = true;
        }
        if (rigidBody.velocity.y > 0f)
        {
            distanceFromGround = 6f;
            flag = true;
        }
        if (flag)
        {
            closestGroundPoint = characterTransform.position;
            characterAnimator.SetFloat("Distance From Ground", distanceFromGround);
            return;
        }
        if (Physics.SphereCast(characterTransform.position + Vector3.up * (characterData.othersModule.characterWidth + 0.1f), characterData.othersModule.characterWidth, Vector3.down, out raycastHit, 6f, allGroundMask))
        {
            closestGroundPoint = raycastHit.point;
            distanceFromGround = Mathf.Abs(characterTransform.position.y - raycastHit.point.y);
        }
        else
        {
            closestGroundPoint = Vector3.zero;
            distanceFromGround = 6f;
        }
        characterAnimator.SetFloat("Distance From Ground", distanceFromGround);
    }

    /// <summary>
    /// Forgets the current ground and its depth offset. If the character was grounded, it then
    /// switches to the airborne state through EnterAir.
    /// </summary>
    public void ResetCurrentGround()
    {
            movementFlag_currentGroundTransform = null;
            graphicZPosition_basedOnGround = 0f;
        if (!onGround)
        {
            return;
        }
        EnterAir();
    }

    /// <summary>
    /// Moves the graphic carrier's local z toward initialZ plus the ground-based offset at 3 units
    /// per scaled second, so going from 0 to 0.5 takes about 0.17 s. Only ground characters are
    /// handled, and nothing moves while blockZPositionUpdateUntilTime is in the future.
    /// </summary>
    private void UpdateGraphicCarrierZPosition()
    {
        if (characterData.classification != Data_Character.Classification.Ground)
        {
            return;
        }
        if (Time.time < _blockZPositionUpdateUntilTime)
        {
            return;
        }
        float targetZPosition = initialZ;
        // Passthrough ground pushes the graphic back by 0.5 unless the character is on a ladder.
        // On other ground the offset clears only once the character moves, so standing still keeps
        // the previous depth.
        if (movementFlag_currentGroundTransform != null && currentLadder == null && movementFlag_currentGroundTransform.gameObject.layer == LayerMask.NameToLayer("Passthrough Ground"))
        {
            graphicZPosition_basedOnGround = 0.5f;
        }
        else if (onGround)
        {
            if (currentMovementVector.magnitude > 0f)
            {
                graphicZPosition_basedOnGround = 0f;
            }
        }
        targetZPosition += graphicZPosition_basedOnGround;

        if (characterData.classification == Data_Character.Classification.Airborne)
        {
            targetZPosition -= 0.75f;
        }

        graphicCarrier.localPosition = new Vector3(graphicCarrier.localPosition.x, graphicCarrier.localPosition.y, Mathf.MoveTowards(graphicCarrier.localPosition.z, targetZPosition, 3f * rightFixedDltaTime));
    }

    /// <summary>
    /// Pushes this character sideways out of characters overlapping its capsule. The overlap uses
    /// 75% of the radius and only the "Default" layer, with triggers included; hits must carry the
    /// hitable-point tag and resolve to a CharacterHandler. Each qualifying character without a
    /// move order adds +1 or -1 depending on its side, and pushedByCharacters ensures each is
    /// counted once. The sum is clamped, so two characters on the left give +1, and one on each
    /// side cancel to 0.
    /// </summary>
    private void SpreadCharacters()
    {
        if (characterHandler.gameObject.layer == LayerMask.NameToLayer("CharacterGhost"))
        {
            return;
        }

        if (!characterData.othersModule.canBeSpread)
        {
            return;
        }

        if (!characterHandler.getIsPractial)
        {
            return;
        }

        // A non-player currently following an AI intention isn't spread.
        if (!isPlayer)
        {
            if (characterHandler.getAiController.getCurrentIntention != null)
            {
                return;
            }
        }

        pushToSide_x = 0;
        float verticalPushSpeed = 6f;
        bool canLand = true;

        // Clearing the buffer is what lets the null check below mark the end of this query's
        // results.
        for (int i = 0; i < overlappingSpreadCharacters.Length; i++)
        {
            overlappingSpreadCharacters[i] = null;
        }
        pushedByCharacters.Clear();

        if (Physics.OverlapCapsuleNonAlloc(characterTransform.position, characterTransform.position + Vector3.up * characterColliderHeight, characterColliderRadius * 0.75f, overlappingSpreadCharacters, 1 << LayerMask.NameToLayer("Default"), QueryTriggerInteraction.Collide) > 0)
        {
            foreach (Collider col in overlappingSpreadCharacters)
            {
                if (col == null)
                {
                    break;
                }

                CharacterHandler iteratingCharacterHandler = null;
                if (col.gameObject.layer == LayerMask.NameToLayer("Default"))
                {
                    if (!col.CompareTag(spreadFromTag))
                    {
                        continue;
                    }

                    iteratingCharacterHandler = col.GetComponent<Gameplay_HitablePoint>().getPassHitCharacter;
                }
                else
                {
                    iteratingCharacterHandler = col.GetComponent<CharacterHandler>();
                }
                if (isPlayer)
                {
                    // A dashing player passes through characters that allow dashing across,
                    // instead of being pushed by them.
                    if (iteratingCharacterHandler != null && characterHandler.getIsDashing && !iteratingCharacterHandler.getCharacterData.combatModule.canDashAcross)
                    {
                        continue;
                    }
                }

                if (iteratingCharacterHandler == null || iteratingCharacterHandler == characterHandler)
                {
                    continue;
                }
                // Between characters on the same side (both player or both not), the other
                // character pushes only if it can itself be spread.
                if (iteratingCharacterHandler.getIsPlayer == characterHandler.getIsPlayer)
                {
                    if (!iteratingCharacterHandler.getCharacterData.othersModule.canBeSpread)
                    {
                        continue;
                    }
                }
                if (iteratingCharacterHandler.isKnockedDown)
                {
                    continue;
                }
                // The player is pushed by any non-boss character, but by a boss only if that boss
                // can spread others. A non-player requires every pusher to be able to spread
                // others.
                if (isPlayer)
                {
                    if (iteratingCharacterHandler.getIsBoss)
                    {
                        if (!iteratingCharacterHandler.getCharacterData.othersModule.canSpreadOthers)
                        {
                            continue;
                        }
                    }
                }
                else
                {
                    if (!iteratingCharacterHandler.getCharacterData.othersModule.canSpreadOthers)
                    {
                        continue;
                    }
                }
                if (iteratingCharacterHandler.gameObject.layer == LayerMask.NameToLayer("CharacterGhost"))
                {
                    continue;
                }
                if (pushedByCharacters.Contains(iteratingCharacterHandler))
                {
                    continue;
                }

                pushedByCharacters.Add(iteratingCharacterHandler);

                // Only characters without a move order push; moving ones are passed over.
                if (iteratingCharacterHandler.moveOrderDirection == 0)
                {
                    pushToSide_x += characterTransform.position.x - iteratingCharacterHandler.transform.position.x > 0f ? 1 : -1;
                    int pushDirection = pushToSide_x > 0 ? 1 : -1;
                    // A non-player pushed against its own move direction pauses its AI movement
                    // for a random 0.5 to 1.5 s.
                    if (!characterHandler.getIsPlayer)
                    {
                        if (moveOrderDirection != 0)
                        {
                            if (pushDirection != moveOrderDirection)
                            {
                                characterHandler.getAiController.setPauseMovementUntilTime = Time.time + Random.Range(0.5f, 1.5f);
                            }
                        }
                    }
                    // Over a small character (width × 3 + height under 3, e.g. 0.4 and 1.5 give
                    // 2.7), an airborne character can't settle. Velocity cancelling is skipped and
                    // the push speed drops to 30%, from 6 to 1.8.
                    if (!onGround)
                    {
                        if (iteratingCharacterHandler.getCharacterData.othersModule.characterWidth * 3f + iteratingCharacterHandler.getCharacterData.othersModule.characterHeight < 3f)
                        {
                            canLand = false;
                            verticalPushSpeed *= 0.3f;
                        }
                    }
                }
            }
        }

        pushToSide_x = Mathf.Clamp(pushToSide_x, -1, 1);
        if (pushToSide_x != 0)
        {
            // During the first 0.15 s of a dash, no push is applied at all.
            if (characterHandler.getIsDashing)
            {
                if (Time.time - characterHandler.getDashHandler.getLastDashTime <= 0.15f)
                {
                    return;
                }
            }

            if (!characterHandler.getIsClimbing)
            {

                // The ramp grows 5 per second of step time toward the push side and is clamped to
                // ±1, so a full push takes 0.2 s and a change of side has to unwind the ramp
                // first.
                pushXAccelerator = Mathf.Clamp(pushXAccelerator + pushToSide_x * 5 * Time.deltaTime, -1f, 1f);
                pushXLastTime = Time.time;
                Vector3 moveVelocity = Vector3.right * verticalPushSpeed * pushToSide_x;
                if (characterHandler.getIsDashing)
                {
                    if (Time.time - characterHandler.getDashHandler.getLastDashTime < 0.25f)
                    {
                        // Between 0.15 and 0.25 s into a dash, a push opposite to the dash
                        // direction is flipped to point along the dash, and the ramp jumps to
                        // full.
                        if ((characterHandler.getDashHandler.getDashDirection >= 0 && moveVelocity.x < 0f) || (characterHandler.getDashHandler.getDashDirection < 0 && moveVelocity.x > 0f))
                        {
                            moveVelocity = new Vector3(moveVelocity.x * -1f, moveVelocity.y, moveVelocity.z);

                            pushXAccelerator = pushXAccelerator >= 0f ? 1 : -1;
                        }
                    }
                }

                // The final shift is 6 units per scaled second times the ramp: at ramp 0.5 and a
                // 0.02 step, that is 0.06 units.
                moveVelocity *= Mathf.Abs(pushXAccelerator);
                characterTransform.position = characterTransform.position + moveVelocity * rightFixedDltaTime;
                // The "Push" animation starts only when the shift exceeds 1 unit per second, the
                // state exists, and the animator is in Idle with no transition running.
                if (Mathf.Abs(moveVelocity.x) > 1f)
                {
                    if (characterAnimator.HasState(0, Animator.StringToHash("Push")))
                    {
                        if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                        {
                            if (characterAnimator.GetNextAnimatorStateInfo(0).length == 0f)
                            {
                                characterAnimator.CrossFadeInFixedTime("Push", 0.1f);
                            }
                        }
                    }
                }

                // While airborne, horizontal velocity opposing the push is zeroed so it doesn't
                // work against the push.
                if (canLand)
                {
                    if (!onGround)
                    {
                        if (moveVelocity.x > 0f)
                        {
                            if (rigidBody.velocity.x < 0f)
                            {
                                rigidBody.velocity = new Vector3(0f, rigidBody.velocity.y, rigidBody.velocity.z);
                            }
                        }
                        else if (moveVelocity.x < 0f)
                        {
                            if (rigidBody.velocity.x > 0f)
                            {
                                rigidBody.velocity = new Vector3(0f, rigidBody.velocity.y, rigidBody.velocity.z);
                            }
                        }
                    }
                }

                if (characterHandler.getCurrentActionEndTime > Time.time)
                {
                    blockRootMotionMovementTime = 0.25f;
                }
                // A player ordering movement against the push has normal movement blocked for 0.25
                // s, which also stops facing changes during that time.
                if (isPlayer && canLand)
                {
                    if (pushToSide_x > 0 && characterHandler.moveOrderDirection < 0)
                    {
                        _blockNormalMovementDuration = 0.25f;
                    }
                    else if (pushToSide_x < 0 && characterHandler.moveOrderDirection > 0)
                    {
                        _blockNormalMovementDuration = 0.25f;
                    }
                }
            }
        }
    }

    #region Extra
    
    private float resumeDragSpeed = 1f;
    /// <summary>
    /// Eases drag back to the value saved in Init at resumeDragSpeed per scaled second. Jump sets
    /// 0.25 with speed 0.5, so with an original drag of 1, recovery takes 1.5 s.
    /// </summary>
    private void HandleResumeDrag()
    {
        if (rigidBody.drag == originalDrag)
        {
            return;
        }
        rigidBody.drag = Mathf.MoveTowards(rigidBody.drag, originalDrag, resumeDragSpeed * rightFixedDltaTime);
    }

    #endregion

    #endregion

    /// <summary>
    /// Moves the character toward pullPosition with a Lerp fraction of 10 × pullSpeedMultiplier ×
    /// the scaled step (0.2 per step at a 0.02 step), so the remaining gap shrinks geometrically
    /// rather than at a fixed speed. The step direction is projected onto the ground. If frontal
    /// ground is in the way, the step stops half a radius short of the hit and 0.01 above it.
    /// </summary>
    private void HandlePullPosition()
    {
        if (!isBeingPulled)
        {
            return;
        }

        if (characterHandler.getCombatHandler.isHitFrozen)
        {
            return;
        }

        // Counted down before any movement, so an obstructed pull still expires after its
        // duration.
        pullDuration -= rightFixedDltaTime;

        Vector3 goTo = pullPosition;
        if (goTo.x == 0f)
        {
            goTo = new Vector3(characterTransform.position.x, goTo.y, goTo.z);
        }
        if (goTo.y == 0f)
        {
            goTo = new Vector3(goTo.x, characterTransform.position.y, goTo.z);
        }

        Vector3 stepPosition = Vector3.Lerp(characterTransform.position, goTo, 10f * pullSpeedMultiplier * rightFixedDltaTime);

        Vector3 pullDirection = ((stepPosition - characterTransform.position).normalized);

        pullDirection = Vector3.ProjectOnPlane(pullDirection, getFlag_groundNormal);

        if (Physics.Raycast(characterTransform.position + Vector3.up * 0.1f, pullDirection, out raycastHit, Vector3.Distance(goTo, stepPosition), frontalGroundMask))
        {
            stepPosition = raycastHit.point - (pullDirection * characterColliderRadius * 0.5f - Vector3.up * 0.01f);
        }

        // Grounded non-player ground characters that aren't rising stay on the floor: each step is
        // dropped onto ground found within 0.8 below it. If there is none, the pull is cancelled,
        // so a pull never drags them over an edge.
        if (!isPlayer && characterData.classification == Data_Character.Classification.Ground && onGround)
        {
            if (rigidBody.velocity.y <= 0f)
            {
                if (Physics.Raycast(stepPosition + Vector3.up * 0.2f, Vector3.down, out raycastHit, 1f, interactingGround))
                {
                    stepPosition = raycastHit.point;
                }
                else
                {
                    StopPullingPosition();
                    return;
                }
            }
        }

        characterTransform.position = stepPosition;

        // A grounded character that isn't launched has its velocity cleared, so physics doesn't
        // add to the scripted motion.
        if (onGround)
        {
            if (!characterHandler.getCombatHandler.getIsLaunched)
            {
                rigidBody.velocity = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Starts or replaces a pull toward targetPosition lasting 0.35 s divided by speedMultiplier
    /// (0.175 s at 2). Characters that can't be pushed ignore it unless ignorePullImmunity is set.
    /// Characters immune to non-persistent pulling always ignore it. A non-persistent pull is also
    /// dropped for a grounded, knocked-down character within 0.1 s of an impact.
    /// </summary>
    public void PullCharacter(Vector3 targetPosition, bool isPersistant, bool allowInversing = false, bool canPullAirborne = false, bool ignorePullImmunity = false, float speedMultiplier = 1f)
    {
        if (!characterData.combatModule.canBePushed && !ignorePullImmunity)
        {
            return;
        }
        if (characterData.combatModule.immuneToNonPersistantPulling)
        {
            return;
        }
        if (!isPersistant)
        {
            if (onGround)
            {
                if (characterHandler.isKnockedDown)
                {
                    if (Time.time - flag_justTookImpact <= 0.1f)
                    {
                        return;
                    }
                }
            }
        }

        float inverser;
        // With inversion allowed and a temporary movement multiplier active, the target is moved
        // to the other side at half its distance. From x 0 with a target of 4, the difference 4
        // becomes -6 and the target becomes -2.
        if (allowInversing)
        {
            if (otherMovementSourcesMultiplier != 1f)
            {
                float difference = targetPosition.x - characterTransform.position.x;
                difference *= -1.5f;
                targetPosition = targetPosition + Vector3.right * difference;
            }
        }

        // Side of the target along x; equal x positions count as -1. It sets the direction of the
        // horizontal obstacle ray below.
        inverser = (targetPosition - characterTransform.position).x > 0f ? 1 : -1;

        if (targetPosition.x == 0f)
        {
            targetPosition = new Vector3(characterTransform.position.x, targetPosition.y, targetPosition.z);
        }
        else
        {
            // On the ground, the target needs floor within 0.4 below its x (a ray from 0.1 up, 0.5
            // long). Failing that, the halfway point is tried; failing both, the pull keeps the
            // current x.
            if (onGround)
            {
                if (!Physics.Raycast(new Vector3(targetPosition.x, characterTransform.position.y + 0.1f, characterTransform.position.z), Vector3.down, 0.5f, allGroundMask))
                {
                    if (Physics.Raycast(new Vector3(Mathf.Lerp(characterTransform.position.x, targetPosition.x, 0.5f), characterTransform.position.y + 0.1f, characterTransform.position.z), Vector3.down, 0.5f, allGroundMask))
                    {
                        targetPosition = new Vector3(Mathf.Lerp(characterTransform.position.x, targetPosition.x, 0.5f), targetPosition.y, targetPosition.z);
                    }
                    else
                    {
                        targetPosition = new Vector3(characterTransform.position.x, targetPosition.y, targetPosition.z);
                    }
                }
            }
        }

        // For a purely horizontal pull, ground in the way stops the target half a width short of
        // the hit.
        if (targetPosition.y == 0f)
        {
            if (Physics.Raycast(characterTransform.position + Vector3.up * 0.1f, Vector3.right * inverser, out raycastHit, Mathf.Abs((targetPosition - characterTransform.position).x), allGroundMask))
            {
                targetPosition = raycastHit.point - Vector3.right * characterData.othersModule.characterWidth * 0.5f * inverser;
            }
        }

        pullSpeedMultiplier = speedMultiplier;
        pullPosition = targetPosition;

        pullDuration = 0.35f / pullSpeedMultiplier;
    }

    /// <summary>
    /// Registered on the impact delegate in Init. Only impacts stronger than 3 along x cancel a
    /// pull.
    /// </summary>
    public void StopPullingPositionFromImpact(Vector3 impact)
    {
        if (Mathf.Abs(impact.x) > 3f)
        {
            StopPullingPosition();
        }
    }

    public void StopPullingPosition()
    {
        pullPosition = Vector3.zero;
        pullDuration = 0f;
    }

    /// <summary>
    /// Both checks are needed: StopPullingPosition clears the target, while an expired duration
    /// ends the pull with the target left in place.
    /// </summary>
    public bool isBeingPulled
    {
        get
        {
            if (pullPosition == Vector3.zero)
            {
                return false;
            }

            if (pullDuration <= 0f)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Starts the 0.1 s window read by getOnGround and PullCharacter.
    /// </summary>
    public void FlagAsJustTookImpact()
    {
        flag_justTookImpact = Time.time;
    }


    /// <summary>
    /// Goes through the property setters, so while canStopMoving is false the horizontal order
    /// stays on the last direction.
    /// </summary>
    public void StopMovement()
    {
        moveOrderDirection = 0;
        moveOrderHeight = 0;
    }

    private Animator characterAnimator;

    /// <summary>
    /// A grounded character leaves the ground when its feet lose contact or the flattest surface
    /// under it is steeper than maximumGroundAngle. An airborne one lands only within 0.1 of the
    /// ground, on a found ground transform whose slope is no steeper than the maximum. Since
    /// MeasureDistanceToGround reports 6 while rising, landing can't happen on the way up.
    /// </summary>
    private void UpdateGroundCharacterStatus()
    {
        if (onGround)
        {
            if (!movementFlag_touchesGroundWithFeet || (movementFlag_touchesGroundWithFeet && movementFlag_groundAngle > characterMovementModule.maximumGroundAngle))
            {
                EnterAir();
            }
        }
        else
        {
            if (distanceFromGround < 0.1f)
            {
                if (movementFlag_currentGroundTransform != null)
                {
                    if (movementFlag_touchesGroundWithFeet)
                    {
                        if (movementFlag_groundAngle <= characterMovementModule.maximumGroundAngle)
                        {
                            EnterGround();
                        }
                    }
                }
            }
        }
    }    private void UpdateGroundCharacterMovement()
    {
        // Computes a target displacement and an acceleration, then moves currentMovementVector
        // toward the target. The base acceleration is movementAccelerationSpeed / 20, so 40 gives
        // 2 per second. Reversing on the ground triples it. When no steering applies, it is also
        // tripled toward a zero target, so blocked characters stop sooner.
        Vector3 targetingMovementVector = Vector3.zero;

        // Prepares the accelerationVelocity variable
        float accelerationVelocity = characterMovementModule.movementAccelerationSpeed / 20f;

        // Check if player can control the character
        if (characterHandler.canControl)
        {
            if (moveOrderDirection != 0)
            {
                // Ordered movement proceeds when there is no wall ahead, or when ordering away
                // from the direction the character faces.
                if (!movementFlag_wallInFront || (movementFlag_wallInFront && moveOrderDirection != characterHandler.getFacingDirection))
                {
                    // Facing follows the order only while normal movement isn't blocked.
                    if (blockNormalMovementDuration == 0f)
                    {
                        characterHandler.SetFacingDirection(moveOrderDirection);
                    }

                    // The move animation starts only after 0.2 s on the ground, and only when
                    // neither Movement nor Land is the current or next state. From Idle it
                    // cross-fades directly; otherwise it uses the any-state trigger. The trigger
                    // is reset whenever these conditions fail, so it doesn't stay set.
                    if (characterAnimator.isActiveAndEnabled && onGround && Time.time - enterGroundTime > 0.2f
                        && !characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Movement")
                        && !characterAnimator.GetNextAnimatorStateInfo(0).IsName("Movement")
                        && !characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Land")
                        && !characterAnimator.GetNextAnimatorStateInfo(0).IsName("Land"))
                    {
                        characterHandler.getDelegates.delegate_onMovementStart?.Invoke();
                        if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                        {
                            characterAnimator.CrossFadeInFixedTime("Movement", 0.1f);
                        }
                        else
                        {
                            characterAnimator.SetTrigger("AnyState_Movement");
                        }
                    }
                    else
                    {
                        characterAnimator.ResetTrigger("AnyState_Movement");
                    }

                    bool steeringApplied = false;
                    if (onGround && movementFlag_groundAngle < characterMovementModule.maximumGroundAngle && !movementFlag_wallInFront)
                    {
                        if (!isPlayer || (isPlayer && !movementFlag_characterInFront))
                        {
                            // Displacement per step is direction × movementSpeed × speed
                            // multiplier × scaled step, e.g. 1 × 5 × 1 × 0.02 = 0.1.
                            targetingMovementVector = Vector3.right * moveOrderDirection * characterMovementModule.movementSpeed * getCurrentSpeedMultiplier * rightFixedDltaTime;
                            accelerationVelocity *= getCurrentSpeedMultiplier;
                            if ((moveOrderDirection > 0 && currentMovementVector.x < 0f) || (moveOrderDirection < 0 && currentMovementVector.x > 0f))
                            {
                                accelerationVelocity = accelerationVelocity * 3f;
                            }
                            steeringApplied = true;
                        }
                    }
                    // Without foot contact, the rigidbody is steered instead. X velocity is lerped
                    // toward full speed, scaled by the combat freeze multiplier, but only while it
                    // is below that speed in the ordered direction, so faster velocities from
                    // launches are kept. The Vector2 assignment also sets z velocity to 0.
                    if (!steeringApplied && !movementFlag_touchesGroundWithFeet && blockNormalMovementDuration == 0f && !movementFlag_wallInFront)
                    {
                        if (!isPlayer || (isPlayer && !movementFlag_characterInFront))
                        {
                            float targettingVelocity = moveOrderDirection * characterMovementModule.movementSpeed;
                            if ((moveOrderDirection > 0 && rigidBody.velocity.x < targettingVelocity) || (moveOrderDirection < 0 && rigidBody.velocity.x > targettingVelocity))
                            {
                                rigidBody.velocity = new Vector2(Mathf.Lerp(rigidBody.velocity.x, moveOrderDirection * characterMovementModule.movementSpeed * characterHandler.getCombatHandler.getRigidbodyFreezeMultiplier, 10f * characterMovementModule.movementAccelerationSpeed * characterHandler.getCombatHandler.getRigidbodyFreezeMultiplier * rightFixedDltaTime), rigidBody.velocity.y);
                            }
                            steeringApplied = true;
                        }
                    }
                    if (!steeringApplied)
                    {
                        accelerationVelocity = accelerationVelocity * 3f;
                    }
                }
                else
                {
                    accelerationVelocity = characterMovementModule.movementBrakeSpeed;
                }
            }
            else
            {
                accelerationVelocity = characterMovementModule.movementBrakeSpeed;
            }

            // A player in the air with no order loses x velocity at twice
            // movementAccelerationSpeed per second, but only from 0.3 s after the last jump, so
            // the jump's own horizontal push isn't cut.
            if (isPlayer && !onGround && moveOrderDirection == 0 && characterHandler.canControl)
            {
                if (Time.time - lastJumpTime > 0.3f)
                {
                    rigidBody.velocity = new Vector2(Mathf.MoveTowards(rigidBody.velocity.x, 0f, 2f * characterMovementModule.movementAccelerationSpeed * rightFixedDltaTime), rigidBody.velocity.y);
                }
            }
        }
        else
        {
            // Without control, braking is doubled while a character action is running.
            accelerationVelocity = characterMovementModule.movementBrakeSpeed;
            if (characterHandler.getCurrentCharacterAction != null)
            {
                accelerationVelocity *= 2f;
            }
        }
        if (blockNormalMovementDuration == 0f)
        {
            currentMovementVector = Vector3.MoveTowards(currentMovementVector, targetingMovementVector, accelerationVelocity * rightFixedDltaTime);
        }
        else
        {
            // Blocked movement brakes to zero five times faster than the current acceleration.
            currentMovementVector = Vector3.MoveTowards(currentMovementVector, Vector3.zero, accelerationVelocity * 5f * rightFixedDltaTime);
        }
        // Projecting onto the ground plane gives slope walking a vertical part. Non-players move
        // here, while the player's transform moves in Update; root-motion-only characters don't
        // use this vector for position at all.
        if (onGround && !characterData.movementModule.rootMovementOnly)
        {
            currentMovementVector = Vector3.ProjectOnPlane(currentMovementVector, movementFlag_groundNormal);
            if (!isPlayer)
            {
                characterTransform.position += currentMovementVector;
            }
        }

        if (characterAnimator.isActiveAndEnabled)
        {
            // Movement Speed = |x| × 0.35 / fixed step, so 0.1 per 0.02 step gives 1.75.
            characterHandler.getCharacterAnimator.SetFloat("Movement Speed", Mathf.Abs(currentMovementVector.x) * 0.35f / Time.fixedDeltaTime);
        }
    }

    private float otherMovementSourcesMultiplierDuration;

    /// <summary>
    /// The defaults restore 1 with no expiry. A positive duration is counted down in LateUpdate and
    /// then resets the value to 1; a zero duration keeps the value until the next call. Negative
    /// values reverse root motion in HandleRootMovement, and any value other than 1 enables target
    /// inversion in PullCharacter.
    /// </summary>
    public void SetOtherMovementSourcesMultiplier(float newValue = 1f, float duration = 0f)
    {
        otherMovementSourcesMultiplier = newValue;
        otherMovementSourcesMultiplierDuration = duration;
    }

    
    /// <summary>
    /// Airborne-classified characters set onGround directly from foot contact, without EnterAir or
    /// EnterGround. They therefore get no collider material swap, no landing damage and no enter
    /// events.
    /// </summary>
    private void UpdateAirborneGroundStatus()
    {
        if (onGround)
        {
            if (!getFlag_touchesGroundWithFeet)
            {
                onGround = false;
                return;
            }
        }
        else
        {
            if (getFlag_touchesGroundWithFeet)
            {
                onGround = true;
                return;
            }
        }
    }


    /// <summary>
    /// Steers velocity directly on both axes toward order × movementSpeed × speed multiplier. The
    /// acceleration is multiplied by getCurrentSpeedMultiplier twice (once on its own line and once
    /// in the MoveTowards step), so a 0.5 multiplier quarters it. Without control, while blocked,
    /// or with no input, it brakes toward zero at movementBrakeSpeed.
    /// </summary>
    private void UpdateAirborneMovement()
    {
        // Stunned characters ignore input and drift to a stop at 2 × the speed multiplier per
        // scaled second.
        if (characterHandler.getIsStunned)
        {
            rigidBody.velocity = Vector3.MoveTowards(rigidBody.velocity, Vector3.zero, 2f * getCurrentSpeedMultiplier * rightFixedDltaTime);
            return;
        }

        Vector3 targettingMovement = Vector3.zero;

        float accelerationSpeed = 0f;

        if (characterHandler.canControl)
        {
            if (blockNormalMovementDuration == 0f)
            {
                accelerationSpeed = characterMovementModule.movementAccelerationSpeed;
                targettingMovement = new Vector3(moveOrderDirection * characterMovementModule.movementSpeed, moveOrderHeight * characterMovementModule.movementSpeed);
                targettingMovement *= getCurrentSpeedMultiplier;
            }
        }

        if (targettingMovement == Vector3.zero)
        {
            accelerationSpeed = characterMovementModule.movementBrakeSpeed;
        }
        accelerationSpeed *= getCurrentSpeedMultiplier;

        rigidBody.velocity = Vector3.MoveTowards(rigidBody.velocity, targettingMovement, accelerationSpeed * getCurrentSpeedMultiplier * rightFixedDltaTime);

        characterHandler.getCharacterAnimator.SetFloat("Movement Speed", Mathf.Abs(currentMovementVector.x) * 0.35f / Time.fixedDeltaTime);
    }

    #region Platforming

    #region Ground Ignorance

    /// <summary>
    /// Pairs each change to ignoredGround with one IgnoreCollision call, so repeated ignore or
    /// restore requests for the same collider have no further effect. UpdateFlags also stops
    /// counting ignored colliders as walls.
    /// </summary>
    public void IgnoreGround(Collider groundCollider, bool ignore)
    {
        if (ignore)
        {
            if (!ignoredGround.Contains(groundCollider))
            {
                ignoredGround.Add(groundCollider);
                Physics.IgnoreCollision(characterCollider, groundCollider, true);
            }
        }
        else
        {
            if (ignoredGround.Contains(groundCollider))
            {
                ignoredGround.Remove(groundCollider);
                Physics.IgnoreCollision(characterCollider, groundCollider, false);
            }
        }
    }


    #endregion

    /// <summary>
    /// Hands the transform to a moving platform's snapper. A null snapper is ignored, and the
    /// player doesn't snap while reforming or on a ladder. Switching platforms unsnaps from the old
    /// one first. The same snapper gets SnapTransform again, which UpdateFlags triggers on every
    /// step the character stands on ground tagged "Snapper".
    /// </summary>
    public void SnapToPlatform(Gameplay_MovingPlatform_ObjectSnapper snapper)
    {
        if (snapper == null)
        {
            return;
        }

        if (isPlayer)
        {
            if (Character_CustomModule_Player_ReformHandler.instance.getIsReforming)
            {
                return;
            }

            if (characterHandler.getMovementHandler.currentLadder != null)
            {
                return;
            }
        }

        if (currentSnapperPlatform != null)
        {
            if (currentSnapperPlatform != snapper)
            {
                currentSnapperPlatform.UnsnapTransform(characterHandler.transform);
            }
        }

        snapper.SnapTransform(characterTransform);
        currentSnapperPlatform = snapper;
    }

    /// <summary>
    /// Releases the transform from the current snapper, if there is one.
    /// </summary>
    public void UnsnapFromPlatform()
    {
        if (currentSnapperPlatform == null)
        {
            return;
        }
        currentSnapperPlatform.UnsnapTransform(characterHandler.transform);
    }

    #region Flag Updates
    /// <summary>
    /// Rebuilds the ground and wall flags from fresh casts. Ground state is reset to none (angle
    /// 90) before the floor cast, so a step with no hits reads as no ground. Hit points are zeroed
    /// first because the non-alloc cast leaves old entries in slots it doesn't fill, and the loop
    /// below skips zero points.
    /// </summary>
    private void UpdateFlags()
    {
        for (int i = 0; i < nonAllocRaycast.Length; i++)
        {
            nonAllocRaycast[i].point = Vector3.zero;
        }

        movementFlag_currentGroundTransform = null;
        movementFlag_currentGroundMaterial = null;
        movementFlag_touchesGroundWithFeet = false;
        movementFlag_groundAngle = 90f;

        // Kinematic bodies get their velocity cleared, so the velocity-based checks here and later
        // see them as still.
        if (rigidBody.isKinematic)
        {
            if (rigidBody.velocity.magnitude != 0f)
            {
                rigidBody.velocity = Vector3.zero;
            }
        }

        int count;
        
        // The box's bottom starts 0.3 above the feet and sweeps to 0.2 below them, plus this
        // step's vertical travel, so a fast fall can't pass through the floor between steps. At
        // -20 units per second and a 0.02 step, it reaches 0.4 further. Its half extents are 0.3
        // of the radius sideways and 0.1 vertically.
        count = Physics.BoxCastNonAlloc(characterTransform.position + Vector3.up * 0.4f, new Vector3(characterColliderRadius * 0.3f, 0.1f, characterColliderRadius * 0.3f), Vector3.down, nonAllocRaycast, Quaternion.identity, 0.5f + Mathf.Abs(rigidBody.velocity.y * rightFixedDltaTime), allGroundMask);
        if (count > 0)
        {
            // Floor contacts are ignored while rising faster than 0.5, so a jump doesn't land on
            // the floor it is leaving.
            if (rigidBody.velocity.y <= 0.5f)
            {
                foreach (RaycastHit touch in nonAllocRaycast)
                {
                    if (touch.transform == null)
                    {
                        continue;
                    }
                    if (touch.point == Vector3.zero)
                    {
                        continue;
                    }
                    if (touch.collider.gameObject.layer == LayerMask.NameToLayer("Character"))
                    {
                        continue;
                    }

                    // A layer is in the mask when setting its bit leaves the mask unchanged.
                    if (allGroundMask == (allGroundMask | (1 << touch.collider.gameObject.layer)))
                    {
                        // Grounds the passthrough handler is dropping through don't count as
                        // floor, and neither does any passthrough ground while the handler ignores
                        // all of them.
                        if (passthroughHandler != null)
                        {
                            if (passthroughHandler.getCurrentlyIgnoredGrounds.Contains(touch.collider))
                            {
                                continue;
                            }

                            if (touch.transform.gameObject.layer == LayerMask.NameToLayer("Passthrough Ground"))
                            {
                                if (passthroughHandler.getIsIgnoringAllPassthrough)
                                {
                                    continue;
                                }
                            }
                        }

                        // When falling faster than 0.1, the feet are put straight onto the hit
                        // point, so landings don't sink in.
                        if (rigidBody.velocity.y < -0.1f)
                        {
                            characterHandler.transform.position = new Vector3(characterHandler.transform.position.x, touch.point.y, characterHandler.transform.position.z);
                        }

                        movementFlag_touchesGroundWithFeet = true;
                        movementFlag_currentGroundMaterial = touch.collider.sharedMaterial;
                        movementFlag_currentGroundTransform = touch.collider.transform;
                        if (movementFlag_currentGroundTransform.CompareTag("Snapper"))
                        {
                            SnapToPlatform(touch.collider.GetComponent<Gameplay_MovingPlatform_ObjectSnapper>());
                        }

                        // A new reform point is stored at most every 0.5 s, and only after 0.5 s
                        // of standing (enterGroundTime is -1 while airborne). It is never stored
                        // during a critical-fall reform, and only on frontal ground outside the
                        // "Default (Unsafe)" layer.
                        if (enterGroundTime != -1f)
                        {
                            if (Time.time - enterGroundTime > 0.5f)
                            {
                                if (Time.time > nextReformPointUpdateTime)
                                {
                                    if (!handlingCriticalFallReform)
                                    {
                                        if (frontalGroundMask == (frontalGroundMask | (1 << touch.collider.gameObject.layer)))
                                        {
                                            if (touch.collider.gameObject.layer != LayerMask.NameToLayer("Default (Unsafe)"))
                                            {
                                                nextReformPointUpdateTime = Time.time + 0.5f;
                                                SetSafePoint();
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // With several hits, the flattest surface decides the ground angle and
                        // normal. The normal's z is dropped so projections stay in the movement
                        // plane.
                        float thisGroundAngle = Vector3.Angle(touch.normal, Vector3.up);
                        if (thisGroundAngle < movementFlag_groundAngle)
                        {
                            movementFlag_groundAngle = thisGroundAngle;
                            movementFlag_groundNormal = new Vector3(touch.normal.x, touch.normal.y, 0f);
                        }
                    }
                }
            }
        }

        // Checks for walls in front of and behind the character
        #region Wall(s) Checks

        Vector3 startPoint = characterTransform.position + Vector3.up * characterColliderHeight * 0.7f;
        // The box covers 0.4 to 1.0 of the capsule height and 1 unit of depth on either side, so
        // anything lower than 0.4 of the height doesn't read as a wall.
        Vector3 halfSize = new Vector3(0.1f, characterColliderHeight * 0.3f, 1f);
        
        // The forward cast reaches the radius plus 0.1 and tests frontal ground only.
        count = Physics.BoxCastNonAlloc(startPoint, halfSize, Vector3.right * characterHandler.getFacingDirection, nonAllocRaycast, Quaternion.identity, characterColliderRadius + 0.1f, frontalGroundMask);

        // Hits on passthrough ground while all passthrough is ignored, and on grounds the
        // passthrough handler ignores, are taken off the count here. Colliders in ignoredGround
        // are skipped here and taken off in the next loop instead.
        if (passthroughHandler != null)
        {
            for (int i = 0; i < nonAllocRaycast.Length; i++)
            {
                if (ignoredGround.Contains(nonAllocRaycast[i].collider))
                {
                    continue;
                }

                if (nonAllocRaycast[i].collider != null && nonAllocRaycast[i].collider.gameObject.layer == LayerMask.NameToLayer("Passthrough Ground") && passthroughHandler.getIsIgnoringAllPassthrough)
                {
                    count -= 1;
                    continue;
                }
                if (passthroughHandler.getCurrentlyIgnoredGrounds.Contains(nonAllocRaycast[i].collider))
                {
                    count -= 1;
                    continue;
                }
            }
        }
        if (ignoredGround.Count > 0)
        {
            for (int i = 0; i < nonAllocRaycast.Length; i++)
            {
                if (ignoredGround.Contains(nonAllocRaycast[i].collider))
                {
                    count -= 1;
                }
            }
        }

        if (count > 0)
        {
            // The first buffer slot is taken as the wall collider.
            movementFlag_wallInFront_collider = nonAllocRaycast[0].collider;
            bool isIgnoreGreasegun = movementFlag_wallInFront_collider.gameObject.layer == LayerMask.NameToLayer("Default (Ignore Ghost)");
            // A wall counts when the character faces the collider's transform. The exception is
            // the "Default (Ignore Ghost)" layer: it counts regardless of facing for any character
            // not on the "CharacterGhost" layer, so ghosted characters pass those walls.
            if ((characterHandler.IsFacingTowardsPoint(nonAllocRaycast[0].collider.transform.position) && !isIgnoreGreasegun) || (isIgnoreGreasegun && characterTransform.gameObject.layer != LayerMask.NameToLayer("CharacterGhost")))
            {
                movementFlag_wallInFront = true;
            }
            else
            {
                movementFlag_wallInFront = false;
            }
        }
        else
        {
            movementFlag_wallInFront = false;
            movementFlag_wallInFront_collider = null;
        }

        // The back cast reaches the radius plus 0.5 and runs only with extraRaycasts; otherwise
        // movementFlag_wallInBack keeps the value it last had.
        if (characterData.movementModule.extraRaycasts)
        {
            count = Physics.BoxCastNonAlloc(startPoint, halfSize, Vector3.left * characterHandler.getFacingDirection, nonAllocRaycast, Quaternion.identity, characterColliderRadius + 0.5f, frontalGroundMask);

            if (passthroughHandler != null)
            {
                for (int i = 0; i < nonAllocRaycast.Length; i++)
                {
                    if (ignoredGround.Contains(nonAllocRaycast[i].collider))
                    {
                        continue;
                    }

                    if (nonAllocRaycast[i].collider != null && nonAllocRaycast[i].collider.gameObject.layer == LayerMask.NameToLayer("Passthrough Ground") && passthroughHandler.getIsIgnoringAllPassthrough)
                    {
                        count -= 1;
                        continue;
                    }
                    if (passthroughHandler.getCurrentlyIgnoredGrounds.Contains(nonAllocRaycast[i].collider))
                    {
                        count -= 1;
                        continue;
                    }
                }
            }
            if (ignoredGround.Count > 0)
            {
                for (int i = 0; i < nonAllocRaycast.Length; i++)
                {
                    if (ignoredGround.Contains(nonAllocRaycast[i].collider))
                    {
                        count -= 1;
                    }
                }
            }
            if (count > 0)
            {
                bool isIgnoreGreasegun = nonAllocRaycast[0].collider.gameObject.layer == LayerMask.NameToLayer("Default (Ignore Ghost)");
                if (!isIgnoreGreasegun || (isIgnoreGreasegun && characterTransform.gameObject.layer != LayerMask.NameToLayer("CharacterGhost")))
                {
                    movementFlag_wallInBack = true;
                }
                else
                {
                    movementFlag_wallInBack = false;
                }
            }
            else
            {
                movementFlag_wallInBack = false;
            }
        }

        // The character-in-front cast uses the same box on the "Character" layer. The character's
        // own collider, and characters it isn't facing, are taken off the count.
        count = Physics.BoxCastNonAlloc(startPoint, halfSize, Vector3.right * characterHandler.getFacingDirection, nonAllocRaycast, Quaternion.identity, characterColliderRadius + 0.1f, 1 << LayerMask.NameToLayer("Character"));

        for (int i = 0; i < nonAllocRaycast.Length; i++)
        {
            if (nonAllocRaycast[i].collider != null && nonAllocRaycast[i].collider == getCharacterCollider)
            {
                count--;
            }
            else if (nonAllocRaycast[i].transform != null)
            {
                if (!characterHandler.IsFacingTowardsPoint(nonAllocRaycast[i].transform.position))
                {
                    count--;
                }
            }
        }

        if (count > 0)
        {
            movementFlag_characterInFront = true;
        }
        else
        {
            movementFlag_characterInFront = false;
        }

        #endregion

        // A non-player that can be spread and uses overlap root spreading may back off while an
        // action runs. This happens when a character is within half its weapon reach ahead and a
        // ray from the cast origin hits one of its own hitable point colliders. The multiplier is
        // -0.15 minus (reach - x distance), floored at -1: reach 2 at distance 1.5 gives -0.65 for
        // 0.25 s, which HandleRootMovement applies to root motion.
        if (!isPlayer)
        {
            if (characterData.othersModule.canBeSpread)
            {
                if (characterData.movementModule.overlapRootSpreading)
                {
                    if (Time.time < characterHandler.getCurrentActionEndTime)
                    {

                        Vector3 startPos = characterTransform.position + Vector3.up * characterColliderHeight / 2f;
                        float detectReach = characterHandler.getWeaponReachRange / 2f;

                        if (Physics.BoxCastNonAlloc(startPos, new Vector3(0.1f, characterColliderHeight * 0.3f, 0.1f), Vector3.right * characterHandler.getFacingDirection, nonAllocRaycast, Quaternion.identity, detectReach, gpInstance.getCharacterLayerMask) > 0)
                        {
                            bool fire = false;
                            Ray hitPointRay; RaycastHit hitPointRaycast;
                            foreach (Gameplay_HitablePoint hp in characterHandler.characterHitablePoints)
                            {
                                hitPointRay = new Ray(startPos, transform.position - hp.transform.position);

                                if (hp.getCollider.Raycast(hitPointRay, out hitPointRaycast, detectReach))
                                {
                                    fire = true;
                                    break;
                                }
                            }
                            

                            if (fire)
                            {
                                float multiToApply = Mathf.Max(-0.15f + (characterHandler.getWeaponReachRange - Mathf.Abs(characterTransform.position.x - nonAllocRaycast[0].transform.position.x)) * -1f, -1f);

                                SetOtherMovementSourcesMultiplier(multiToApply, 0.25f);
                            }
                        }
                    }
                }
            }
        }

        // The player's critical fall effect starts once the fall passes the damaging height. It
        // stops when the fall distance returns to 0, which happens on landing or on rising back
        // above the start height.
        if (isPlayer)
        {
            if (!playerOnly_playedCriticalFallEffect)
            {
                if (getFallDistance > gpInstance.getFallingParameters.getCriticalFall_damagingHeight)
                {
                    playerOnly_playedCriticalFallEffect = true;
                    characterHandler.getGraphicHandler.getCharacterEffectsHandler.PlayEffectName("Critical Fall Effects");
                }
            }
            if (playerOnly_playedCriticalFallEffect)
            {
                if (getFallDistance == 0f)
                {
                    playerOnly_playedCriticalFallEffect = false;
                    characterHandler.getGraphicHandler.getCharacterEffectsHandler.StopEffectName("Critical Fall Effects");
                }
            }
        }
    }
    #endregion
    /// <summary>
    /// Looks for a reform point near enterAirPoint, for the player only and at most every 0.5 s. It
    /// probes with rays from 0.25 above, 0.5 down, against frontal ground at x offsets 0, +0.25,
    /// -0.5, +0.75, -1.0 and +1.25. It stores the first hit outside "Default (Unsafe)"; if nothing
    /// is hit, the previous point stays.
    /// </summary>
    private void FindSafeEnterAirPoint()
    {
        if (!isPlayer)
        {
            return;
        }

        if (Time.time - lastSafePointSearchTime < 0.5f)
        {
            return;
        }

        lastSafePointSearchTime = Time.time;
        float castRadius = 6f;
        float counterRadius = 0f;
        int leftRightCastCycle = -1;
        float radiusMultiplierPerCast = 0.25f;

        Vector3 startPosition = enterAirPoint;

        while (counterRadius < castRadius)
        {
            if (Physics.Raycast(startPosition + Vector3.up * 0.25f, Vector3.down, out raycastHit, 0.5f, frontalGroundMask))
            {

                if (raycastHit.collider.gameObject.layer != LayerMask.NameToLayer("Default (Unsafe)"))
                {
                    _enterAirPoint_safe = raycastHit.point;
                    return;
                }
            }

            counterRadius += 1;
            leftRightCastCycle *= -1;
            startPosition = enterAirPoint + Vector3.right * leftRightCastCycle * counterRadius * radiusMultiplierPerCast;
        }
    }


    /// <summary>
    /// Switches a grounded character to airborne; calling it while already in the air does nothing.
    /// It records enterAirPoint, which also ends a critical fall and fires delegate_onAirReset, and
    /// then searches for a reform point. Animator.Update(0) refreshes state info without advancing
    /// time, so the Idle/Movement check below sees current states. A character still in Idle or
    /// Movement with no transition gets the Enter Air animation, drag 1.5 and a downward impulse of
    /// 4.5, plus a 0.1 s stun if it had a move order.
    /// </summary>
    private void EnterAir()
    {
        if (!onGround)
        {
            return;
        }

        onGround = false;

        movementFlag_groundAngle = 90f;

        characterCollider.sharedMaterial = colliderMaterial_onAir;

        enterAirTime = Time.time;
        // An enterGroundTime of -1 marks the character as airborne for the reform-point timer in
        // UpdateFlags.
        enterGroundTime = -1f;

        ResetEnterAirPoint();
        FindSafeEnterAirPoint();

        characterAnimator.Update(0f);

        if (isPlayer)
        {
            // Interpolation smooths the player's rigidbody motion in the air; EnterGround turns it
            // off again.
            rigidBody.interpolation = RigidbodyInterpolation.Interpolate;
        }

        if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle") || characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Movement"))
        {
            if (characterAnimator.GetNextAnimatorStateInfo(0).length == 0f)
            {
                if (moveOrderDirection != 0)
                {
                    characterHandler.Stun(0.1f, false, false);
                }

                characterAnimator.CrossFadeInFixedTime("Enter Air", 0.25f);
                ChangeDrag(1.5f);
                rigidBody.AddForce(Vector3.down * 4.5f, ForceMode.Impulse);
            }
        }

        // The step-up particle follows the character as a child and is destroyed after its main
        // duration; dashing skips it.
        if (movementFlag_currentGroundTransform != null)
        {
            if (!characterHandler.getIsDashing)
            {
                Data_EnvironmentalData.EffectGroup t = EffectHandler.instance.GetEffectGroup(movementFlag_currentGroundMaterial, Data_EnvironmentalData.EffectType.StepUp);
                if (t != null)
                {
                    if (t.effectParticleSystem != null)
                    {
                        GameObject g = Instantiate(t.effectParticleSystem.gameObject);
                        g.transform.position = transform.position;
                        g.transform.parent = transform;
                        ParticleSystem p = g.GetComponent<ParticleSystem>();
                        p.Play();

                        Destroy(g, p.main.duration);
                    }
                }
            }
        }

        characterHandler.getDelegates.delegate_onEnterAir?.Invoke();
    }

    /// <summary>
    /// Switches to grounded; it does nothing on a ladder. onGround is set only at the end, so
    /// HandleLandingDamage still reads a real fall distance (getFallDistance returns 0 while
    /// onGround is true). A living character not in a critical fall may play Land, which finishes
    /// any current action; a dead one plays its death animation. Velocity is then cleared. A
    /// knocked-down character gets an impulse from the last step's horizontal velocity, clamped to
    /// ±10 × mass, so it slides on landing.
    /// </summary>
    public void EnterGround()
    {
        if (currentLadder != null)
        {
            return;
        }

        enterGroundTime = Time.time;
        enterAirTime = -1f;

        if (characterHandler.getIsAlive && !isHandlingCriticalFall)
        {
            if ((characterHandler.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle") && characterHandler.getCharacterAnimator.GetNextAnimatorStateInfo(0).length == 0f)|| characterHandler.getCharacterAnimator.GetNextAnimatorStateInfo(0).IsName("Idle") || characterHandler.getCharacterAnimator.GetNextAnimatorStateInfo(0).IsName("Movement") || characterHandler.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Jump Ground Speed") || characterHandler.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Jump Ground Static") || characterHandler.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Jump From Dash") || (isPlayer && characterHandler.getCurrentCharacterAction != null && characterHandler.getCurrentCharacterAction.getCancelsOnLand))
            {
                if (Time.time - enterAirTime > 0.1f)
                {
                    if (characterHandler.getClimbHandler == null || !characterHandler.getClimbHandler.getRecentlyClimbed)
                    {
                        if (characterHandler.getCurrentCharacterAction != null)
                        {
                            characterHandler.FinishCurrentAction();
                            characterHandler.getCharacterAnimator.Play("Land");
                        }
                        else
                        {
                            characterHandler.getCharacterAnimator.CrossFadeInFixedTime("Land", 0.1f);
                        }
                        // A player landing with a direction held starts at full walking
                        // displacement instead of accelerating from 0.
                        if (isPlayer)
                        {
                            if (moveOrderDirection != 0)
                            {
                                currentMovementVector = Vector3.right * moveOrderDirection * characterMovementModule.movementSpeed * getCurrentSpeedMultiplier * rightFixedDltaTime;
                            }
                        }
                    }
                }
            }

            HandleLandingDamage();
        }
        else
        {
            characterHandler.getCharacterAnimator.Play(characterHandler.getGraphicHandler.getDeathAnimation);
        }

        rigidBody.velocity = Vector3.zero;

        if (isPlayer)
        {
            rigidBody.interpolation = RigidbodyInterpolation.None;
        }

        if (!characterHandler.canControl)
        {
            if (characterHandler.isKnockedDown)
            {
                Vector3 forward = new Vector3(Mathf.Clamp(lastFrameVelocity.x, rigidBody.mass * -10f, rigidBody.mass * 10f), 0f, lastFrameVelocity.z);
                rigidBody.AddForce(forward, ForceMode.Impulse);
            }
        }

        onGround = true;
        characterCollider.sharedMaterial = colliderMaterial_onGround;
        characterHandler.getDelegates.delegate_onEnterGround?.Invoke();
    }

    public void SetSafePoint()
    {
        _enterAirPoint_safe = characterTransform.position;
    }

    /// <summary>
    /// Turns the fall measured from fallStartHeight into damage. It is skipped during a critical
    /// fall, while the player reforms, for bosses, and when the start height is 0 (unset). The
    /// start height is cleared before any outcome, so each landing counts once. Falls at or under
    /// the threshold only play a soft-land effect. Longer falls play a slam and, unless
    /// BlockNextFallDamage set a one-time block, deal a fraction of maximum hit points that ignores
    /// protection.
    /// </summary>
    private void HandleLandingDamage()
    {
        if (isHandlingCriticalFall)
        {
            return;
        }

        if (isPlayer)
        {
            if (Character_CustomModule_Player_ReformHandler.instance.getIsReforming)
            {
                return;
            }
        }
        else
        {
            if (characterHandler.getIsBoss)
            {
                return;
            }
        }

        if (fallStartHeight == 0f)
        {
            return;
        }

        float fallDistance = getFallDistance;
        float failDistanceThreshold = isPlayer ? gpInstance.getFallingParameters.getCriticalFall_damagingHeight : gpInstance.getFallingParameters.getEnemyFallDistanceToDamage;
        fallStartHeight = 0f;
        if (fallDistance <= failDistanceThreshold)
        {
            if (!rigidBody.isKinematic)
            {
                EffectHandler.PlayEnvironmentalEffectAtPosition(movementFlag_currentGroundMaterial, Data_EnvironmentalData.EffectType.SoftLand, characterTransform.position + Vector3.up * 0.1f);
            }

            return;
        }

        EffectHandler.PlayEnvironmentalEffectAtPosition(movementFlag_currentGroundMaterial, Data_EnvironmentalData.EffectType.Slam, characterTransform.position + Vector3.up * 0.1f);
        if (blockNextFallDamage)
        {
            blockNextFallDamage = false;
            return;
        }

        float damageAmount;
        bool criticalFall = false;

        // Starts the 0.5 s window of recentlyTakenFallDamage.
        fallDamageTakeTime = Time.time;
        // Player tiers are checked from the highest down: the reforming height is critical and
        // reforms at enterAirPoint_safe, then damaging heights 3 and 2, then the base amount.
        // Enemies falling at least the kill distance take twice their maximum hit points, e.g. 20
        // for a maximum of 10.
        if (isPlayer)
        {
            if (fallDistance >= gpInstance.getFallingParameters.getCriticalFall_reformingHeight)
            {
                criticalFall = true;
                damageAmount = gpInstance.getFallingParameters.getCriticalFall_reformingHeight_damageAmount;
            }
            else
            {
                if (fallDistance >= gpInstance.getFallingParameters.getCriticalFall_damagingHeight3)
                {
                    damageAmount = gpInstance.getFallingParameters.getCriticalFall_damageHeight3_damageAmount;
                }
                else if (fallDistance >= gpInstance.getFallingParameters.getCriticalFall_damagingHeight2)
                {
                    damageAmount = gpInstance.getFallingParameters.getCriticalFall_damageHeight2_damageAmount;
                }
                else
                {
                    damageAmount = gpInstance.getFallingParameters.getCriticalFall_damageHeight_damageAmount;
                }
            }
        }
        else
        {
            if (fallDistance >= gpInstance.getFallingParameters.getEnemyFallDistanceToKill)
            {
                damageAmount = 2f;
            }
            else
            {
                damageAmount = gpInstance.getFallingParameters.getEnemyFallDamageAmount;
            }
        }

        // HitPower is maximumHitPoints × damageAmount, so each configured amount acts as a
        // fraction of maximum health.
        characterHandler.TakeHit(new HitParameters(
            new HitParametersConstructorArg(HitParametersConstructorEnum.HitPower, characterHandler.getCharacterData.maximumHitPoints * damageAmount),
            new HitParametersConstructorArg(HitParametersConstructorEnum.IgnoreProtection, true)));

        if (isPlayer)
        {
            if (criticalFall)
            {
                Character_CustomModule_Player_ReformHandler.instance.ReformToPoint(enterAirPoint_safe);
            }
            else
            {
                characterHandler.Stun(1.5f, true, false);
                if (isPlayer)
                {
                    characterHandler.getCharacterAnimator.Play("Crush Landing 2 Lay");
                }
                else
                {
                    characterHandler.getCharacterAnimator.Play("Knockdown Rise");
                }
            }
        }
        else
        {
            characterHandler.Stun(1.5f, true, false);
            if (isPlayer)
            {
                characterHandler.getCharacterAnimator.Play("Crush Landing 2 Lay");
            }
            else
            {
                characterHandler.getCharacterAnimator.Play("Knockdown Rise");
            }
        }

        // Reports the same amount that was passed to TakeHit.
        characterHandler.getDelegates.delegate_fallDamageTaken?.Invoke(characterHandler.getCharacterData.maximumHitPoints * damageAmount);
    }

    private bool blockNextFallDamage;
    /// <summary>
    /// One-time block: the next damaging landing still plays its slam effect but deals no damage,
    /// and the flag then clears.
    /// </summary>
    public void BlockNextFallDamage()
    {
        blockNextFallDamage = true;
    }

    /// <summary>
    /// Restarts the air timer and blocks the late airborne jump for 0.25 s. Jump's window ends 0.15
    /// s after enterAirTime, so no jump can go through that window until the air timer is set
    /// again.
    /// </summary>
    public void ResetEnterAirTime()
    {
        enterAirTime = Time.time;
        blockEoUAirJumpTillTime = Time.time + 0.25f;
    }

    /// <summary>
    /// Also ends a critical fall and notifies delegate_onAirReset listeners.
    /// </summary>
    public void ResetEnterAirPoint()
    {
        enterAirPoint = characterHandler.transform.position;
        StopCriticalFallIfActive();

        delegate_onAirReset?.Invoke();
    }

    /// <summary>
    /// 0 means unset; UpdateFallStartingHeight sets a new start on its next run, in mid-air if need
    /// be.
    /// </summary>
    public void ResetFallStartHeight()
    {
        fallStartHeight = 0f;
    }
    public void StopCriticalFallIfActive()
    {
        if (!isHandlingCriticalFall)
        {
            return;
        }
        isHandlingCriticalFall = false;
    }

    /// <summary>
    /// -1 gives permanent immunity. Any other duration counts from now, so 0 expires at once.
    /// </summary>
    public void SetFallDamageImmunity(float duration)
    {
        if (duration == -1)
        {
            fallDamageImmunityTime = -1;
            return;
        }
        fallDamageImmunityTime = Time.time + duration;
    }

    /// <summary>
    /// Ends a fall that has gone too far before landing. Once the drop below fallStartHeight
    /// exceeds the auto-reform distance, the player takes the reform-height damage and, if still
    /// alive, reforms at enterAirPoint_safe; any other character is killed. Kinematic, dead,
    /// grounded or reforming characters are skipped, as is an unset start height. Being above the
    /// start (a negative drop) never triggers it.
    /// </summary>
    private void HandleAutoReformFromFall()
    {
        if (fallStartHeight == 0f)
        {
            return;
        }

        if (onGround)
        {
            return;
        }
        if (!characterHandler.getIsAlive)
        {
            return;
        }
        if (rigidBody.isKinematic)
        {
            return;
        }

        if (isPlayer)
        {
            if (Character_CustomModule_Player_ReformHandler.instance.getIsReforming)
            {
                return;
            }
        }

        float delta = fallStartHeight - characterTransform.position.y;
        if (delta < 0f)
        {
            return;
        }
        if (delta <= gpInstance.getFallingParameters.getCriticalFall_autoReformFromDistance)
        {
            return;
        }

        if (isPlayer)
        {
            characterHandler.TakeHit(new HitParameters(
            new HitParametersConstructorArg(HitParametersConstructorEnum.HitPower, characterHandler.getCharacterData.maximumHitPoints * gpInstance.getFallingParameters.getCriticalFall_reformingHeight_damageAmount),
            new HitParametersConstructorArg(HitParametersConstructorEnum.IgnoreProtection, true)));

            if (characterHandler.getIsAlive)
            {
                Character_CustomModule_Player_ReformHandler.instance.ReformToPoint(enterAirPoint_safe);
            }
        }
        else
        {
            characterHandler.Kill();
        }
    }

    /// <summary>
    /// Runs in LateUpdate. While climbing or grounded, the start follows the current height each
    /// frame. In the air it keeps the takeoff height, or takes the current height once after a
    /// reset. A takeoff at y 5 that peaks at 8 and lands at y 1 therefore measures a 4-unit fall.
    /// </summary>
    private void UpdateFallStartingHeight()
    {
        if (isHandlingCriticalFall)
        {
            return;
        }

        if (characterHandler.getIsClimbing)
        {
            fallStartHeight = characterTransform.position.y;
        }

        if (onGround)
        {
            fallStartHeight = characterTransform.position.y;
        }
        else
        {
            if (fallStartHeight == 0f)
            {
                fallStartHeight = characterTransform.position.y;
            }
        }
    }
    #endregion

    #region Main Executers

    /// <summary>
    /// Sets drag immediately; HandleResumeDrag then eases it back to the original drag at speed
    /// units per scaled second.
    /// </summary>
    public void ChangeDrag(float newDrag, float speed = 1f)
    {
        rigidBody.drag = newDrag;
        resumeDragSpeed = speed;
    }

    /// <summary>
    /// Returns true when a jump starts. Jumps are at least 0.21 s apart and are allowed on the
    /// ground, on a ladder, or within 0.15 s of leaving the ground when that window isn't blocked.
    /// On a ladder, a downward order drops off with a small hop of 2 instead of a full jump.
    /// </summary>
    public bool Jump()
    {
        if (Time.time - lastJumpTime < 0.21f)
        {
            return false;
        }
        if (_blockNormalMovementDuration < 0f)
        {
            return false;
        }

        if (onGround || currentLadder != null || (!onGround && Time.time > blockEoUAirJumpTillTime && Time.time - enterAirTime < 0.15f))
        {
            if (onGround)
            {
                EffectHandler.PlayEnvironmentalEffectAtPosition(movementFlag_currentGroundMaterial, Data_EnvironmentalData.EffectType.JumpGround, characterTransform.position);
            }
            characterHandler.SetKinematic(false);
            
            // Vertical velocity is cleared so the jump height doesn't depend on the previous
            // falling speed; z velocity also becomes 0.
            rigidBody.velocity = new Vector3(rigidBody.velocity.x, 0f);

            if (currentLadder == null || (currentLadder != null && (moveOrderHeight >= 0)))
            {
                float x = 0f;
                float y = characterMovementModule.jumpPowerGround;
                // Against a wall, the jump goes straight up after a 0.05 step back from the wall.
                // Otherwise it carries 1.6 times the walking speed in the ordered direction.
                if (getFlag_wallInFront)
                {
                    characterHandler.transform.position = characterHandler.transform.position - Vector3.right * characterHandler.getFacingDirection * 0.05f;
                }
                else
                {
                    x = moveOrderDirection * characterMovementModule.movementSpeed * 1.6f;
                }
                rigidBody.velocity = new Vector2(x, y);
            }
            else
            {
                rigidBody.velocity = new Vector2(moveOrderDirection * characterMovementModule.movementSpeed, 2f);
            }

            if (moveOrderDirection == 0 || getFlag_wallInFront)
            {
                characterHandler.getCharacterAnimator.CrossFadeInFixedTime("Jump Ground Static", 0.1f);
            }
            else
            {
                // Coming out of a dash with a short transition, the dash jump plays only when 3.5
                // units above are clear of ground.
                if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Dash"))
                {
                    if (characterAnimator.GetNextAnimatorStateInfo(0).length < 0.3f)
                    {
                        if (!Physics.Raycast(this.transform.position, Vector3.up, 3.5f, allGroundMask))
                        {
                            characterHandler.getCharacterAnimator.CrossFadeInFixedTime("Jump From Dash", 0.1f);
                        }
                        else
                        {
                            characterHandler.getCharacterAnimator.CrossFadeInFixedTime("Jump Ground Speed", 0.1f);
                        }
                    }
                    else
                    {
                        characterHandler.getCharacterAnimator.CrossFadeInFixedTime("Jump Ground Speed", 0.1f);
                    }
                }
                else
                {
                    characterHandler.getCharacterAnimator.CrossFadeInFixedTime("Jump Ground Speed", 0.1f);
                }
            }

            lastJumpTime = Time.time;
            // Low drag for the jump, easing back at 0.5 per second. EnterAir does nothing if the
            // jump started while already airborne.
            ChangeDrag(0.25f, 0.5f);
            EnterAir();

            characterHandler.getDelegates.delegate_onJump?.Invoke();

            StartCoroutine(Hotfix_Jump_FixPlayerAnimation());

            return true;
        }
        return false;
    }

    /// <summary>
    /// Waits for the character to leave the ground, then for its vertical speed to stop being
    /// positive. If that rise lasted under 0.2 s while a jump animation is still current, it
    /// cross-fades to Idle, so a jump whose rise ended early doesn't keep its jump pose.
    /// </summary>
    private IEnumerator Hotfix_Jump_FixPlayerAnimation()
    {
        while (onGround)
        {
            yield return null;
        }

        float enterTime = Time.time;
        while (rigidBody.velocity.y > 0f)
        {
            yield return null;
        }

        if (Time.time - enterTime < 0.2f)
        {
            if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Jump Ground Speed") || characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Jump Ground Speed") || characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Jump From Dash"))
            {
                characterAnimator.CrossFadeInFixedTime("Idle", 0.2f);
            }
        }

    }
    #endregion
    #endregion
}
