/*
 * Lets the player character attach to a ladder or climbable wall inside a box trigger, climb it,
 * and leave through the top, the bottom, a jump, a dash, an action, a hit or death. Start caches
 * the player character and subscribes to its delegates, and the trigger callbacks track whether
 * that character is inside. Each Update reads the vertical axis and then, in a fixed order, tries
 * to start a climb, checks the exit conditions, writes animator parameters and moves the character
 * by values read back from the animator. StartClimbing takes control of the character (kinematic
 * body, canControl false, currentLadder set) and runs a coroutine that slides it onto the ladder
 * line; StopClimbing undoes that state. The upPoint and downPoint transforms, placed by
 * UpdatePointsPosition from the collider bounds, bound the climb.
 */
using System.Collections;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The BoxCollider is both the trigger that sets isPlayerIn and the box UpdatePointsPosition
/// measures to place the two points.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class LadderHandler : MonoBehaviour
{
    /// <summary>
    /// Cast to float into the animator's "Climb Type" parameter, so Ladder is sent as 0 and Wall as
    /// 1.
    /// </summary>
    private enum ClimbType
    {
        Ladder,
        Wall
    }

    /// <summary>
    /// Side of the top exit: Right and Left shift the exit target 0.4 units that way and set facing
    /// on stop, while Middle applies no offset.
    /// </summary>
    private enum Direction
    { Left, Middle, Right }

    /// <summary>
    /// Top bound of the climb; shown read-only because UpdatePointsPosition positions it.
    /// </summary>
    [Space]
    [Tooltip("The upper point of the ladder.")]
    [SerializeField]
    [ReadOnly]
    private Transform upPoint;

    /// <summary>
    /// Bottom bound of the climb, also positioned by UpdatePointsPosition.
    /// </summary>
    [Tooltip("The lower point of the ladder.")]
    [SerializeField]
    [ReadOnly]
    private Transform downPoint;

    /// <summary>
    /// When true, reaching upPoint ends the climb and plays the top exit; when false, the character
    /// is held just below it with reachedEdge = 1. It also picks the top offset in
    /// UpdatePointsPosition (-0.2 or -0.55).
    /// </summary>
    [Tooltip("True - player will climb up when reaching the top of the ladder")]
    [SerializeField]
    private bool endClimbOnTop = true;

    [Tooltip("The type of the climb, Duh.")]
    [SerializeField]
    private ClimbType climbType = ClimbType.Wall;

    [Tooltip("The direction of the ladder.")]
    [SerializeField]
    private Direction ladderDirection = Direction.Right;

    /// <summary>
    /// The slide AudioSource is only created when both slide clips are assigned.
    /// </summary>
    [SerializeField]
    private AudioClip slideClip_Wall;

    [SerializeField]
    private AudioClip slideClip_Ladder;

    /// <summary>
    /// Attach and detach profiles are chosen by climbType each time a climb starts or stops.
    /// </summary>
    [SerializeField]
    private Profile_SoundEffect AttachSEP_Wall;

    [SerializeField]
    private Profile_SoundEffect DetachSEP_Wall;

    [SerializeField]
    private Profile_SoundEffect AttachSEP_Ladder;

    [SerializeField]
    private Profile_SoundEffect DetachSEP_Ladder;

    [SerializeField]
    private AudioMixerGroup mixerGroup;

    /// <summary>
    /// Target volume while sliding down, and also the scale of the fade rate (3 × slideVolume per
    /// second): with 0.2, a fade from 0 to full takes about a third of a second.
    /// </summary>
    [SerializeField]
    private float slideVolume = 0.2f;

    private AudioSource slideAudioSource;

    /// <summary>
    /// Facing saved when a climb starts, since facing is set to 0 while climbing; it drives the
    /// graphic's yaw and is restored on some exits.
    /// </summary>
    private int previousFacingDirection;

    private CharacterHandler climberCharacter;
    private CharacterMovementHandler climberMovementHandler;
    private Animator climberAnimator;
    private Transform characterGraphic;
    private BoxCollider triggerCollider;
    /// <summary>
    /// isUsed is true from StartClimbing to StopClimbing, isPlayerIn follows the trigger, and
    /// isMovingCharacterToLadder covers the attach coroutine.
    /// </summary>
    private bool isUsed = false;
    private bool isPlayerIn = false;
    private bool isMovingCharacterToLadder = false;

    /// <summary>
    /// Speed in units per second of the backward step after a bottom exit; over 0.15 seconds that
    /// is about 0.225 units.
    /// </summary>
    private const float BACK_STOP_RANGE = 1.5f;

    /// <summary>
    /// Extra factor on climbing speed in ExecuteLadderMovement.
    /// </summary>
    private float movementSpeedMultiplier = 1.8f;
    /// <summary>
    /// These three are read only by the top exit coroutine; moveXMinimum acts as the cap on the
    /// horizontal acceleration factor.
    /// </summary>
    private float moveYSpeed = 2.5f;
    private float moveXAcceleration = 6f;
    private float moveXMinimum = 6f;
    /// <summary>
    /// StartClimbFromDirectionInput does nothing until Time.time passes this value.
    /// </summary>
    private float disableClimbingUntilTime;

    /// <summary>
    /// 1 when the top or an overhead obstacle is reached, -1 at the bottom, 0 otherwise; input in
    /// the same direction is zeroed.
    /// </summary>
    private int reachedEdge;

    /// <summary>
    /// Reduced each frame to its sign, so any non-zero axis counts as full input.
    /// </summary>
    private float verticalInputValue;

    private ProCamera2D proCamera;

    /// <summary>
    /// While in the future, HandleLadderMovement forces vertical input to 1.
    /// </summary>
    private float blockDirectionInputUntilTime;

    /// <summary>
    /// Side look input is ignored until this time; StartClimbing sets it 0.5 seconds ahead.
    /// </summary>
    private float blockSideLookTime;

    /// <summary>
    /// +1 climbs up and -1 down; it multiplies the per-frame displacement in ExecuteLadderMovement.
    /// </summary>
    private float movementDirection = 1f;

    /// <summary>
    /// Smoothed graphic rotation, carried between frames so the turn is lerped instead of snapped.
    /// </summary>
    private Vector3 previousPlayerAngle = Vector3.zero;

    /// <summary>
    /// The player character comes from a static on the player controller, so every ladder serves
    /// that one character.
    /// </summary>
    private void Start()
    {
        climberCharacter = Character_CustomModule_PlayerController.playerCharacter;
        climberMovementHandler = climberCharacter.getMovementHandler;
        characterGraphic = climberCharacter.getGraphicCarrier;
        triggerCollider = GetComponent<BoxCollider>();
        proCamera = ProCamera2D.Instance;

        // Subscriptions.
        climberCharacter.getDelegates.delegate_actionExecuted += OnCharacterExecuteAction;
        // Dashes only detach the character when it has a horizontal move order (see OnDash).
        climberCharacter.getDelegates.delegate_preDash += OnDash;
        Character_CustomModule_PlayerController.instance.delegate_playerInput += PlayerInput;

        // Slide sound setup.
        if (slideClip_Wall != null && slideClip_Ladder != null)
        {
            // A child object keeps the looping source at the ladder; it starts silent and
            // HandleSlideSound fades it in and out.
            GameObject asO = new GameObject("Slide Audio Source");
            asO.transform.parent = transform;
            asO.transform.localPosition = Vector3.zero;
            slideAudioSource = asO.AddComponent<AudioSource>();
            // The clip is picked once here, so changing climbType later does not swap it.
            if (climbType == ClimbType.Wall) slideAudioSource.clip = slideClip_Wall;
            else slideAudioSource.clip = slideClip_Ladder;
            slideAudioSource.spread = 180f;
            slideAudioSource.loop = true;
            slideAudioSource.volume = 0f;
            slideAudioSource.outputAudioMixerGroup = mixerGroup;
            slideAudioSource.Stop();
        }
    }

    /// <summary>
    /// Stops any active climb first so the character gets control back, then removes the
    /// subscriptions; both are null-checked against the controller or character being gone.
    /// </summary>
    private void OnDestroy()
    {
        if (isUsed) StopClimbing();
        if (Character_CustomModule_PlayerController.instance != null) Character_CustomModule_PlayerController.instance.delegate_playerInput -= PlayerInput;
        if (climberCharacter != null)
        {
            climberCharacter.getDelegates.delegate_actionExecuted -= OnCharacterExecuteAction;
            climberCharacter.getDelegates.delegate_preDash -= OnDash;
        }
    }

    /// <summary>
    /// The slide sound is handled before the early return so a fade-out can finish after the player
    /// leaves; the rest is skipped while outside or while the attach coroutine runs.
    /// </summary>
    private void Update()
    {
        HandleSlideSound();

        if (!isPlayerIn || moveCharacterToLadderRoutine != null) return;

        // Idle out anim if climbing.
        if (isUsed)
        {
            // If the animator settles into Idle with no transition in progress during a climb, the
            // climb pose "Left Stop" is forced back.
            if (climberCharacter.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                if (climberCharacter.getCharacterAnimator.GetAnimatorTransitionInfo(0).duration == 0) climberCharacter.getCharacterAnimator.Play("Left Stop");
            }
        }

        // Axis.
        verticalInputValue = RewiredInputAdapter.GetAxis("LookHeight");
        // Sign quantisation: 0.3 becomes 1, -0.01 becomes -1, and only an exact 0 stays 0.
        if (verticalInputValue > 0)
        {
            verticalInputValue = 1f;
        }
        else if (verticalInputValue < 0)
        {
            verticalInputValue = -1f;
        }

        // Start climbing if needed.
        StartClimbFromDirectionInput();

        // Ending if reached the edge.
        ClimbingEnders();

        // Handle.
        HandleLadderMovement();

        // Look direction while climbing.
        HandleLadderSideLook();

        // Move.
        ExecuteLadderMovement();
    }

    /// <summary>
    /// Plays the loop while climbing and aims its volume at slideVolume only when the damped
    /// "Movement Order" is below -0.5, that is while moving down; otherwise the volume eases to 0.
    /// </summary>
    private void HandleSlideSound()
    {
        if (slideAudioSource == null) return;
        if (isUsed)
        {
            if (!slideAudioSource.isPlaying) slideAudioSource.Play();

            // Volume.
            float volume = 0f;
            if (climberAnimator.GetFloat("Movement Order") < -0.5f) volume = slideVolume;

            // With slideVolume 0.2 at 60 frames per second, each step is 0.01.
            slideAudioSource.volume = Mathf.MoveTowards(slideAudioSource.volume, volume, 3f * Time.deltaTime * slideVolume);
        }
        else if (!isUsed)
        {
            // After the climb ends, the sound fades at the same rate and playback stops once
            // volume reaches zero.
            if (slideAudioSource.isPlaying && slideAudioSource.volume > 0f)
            {
                slideAudioSource.volume -= Time.deltaTime * 3f * slideVolume;
                if (slideAudioSource.volume <= 0f) slideAudioSource.Stop();
            }
        }
    }

    /// <summary>
    /// After the 0.5 second block from StartClimbing, a horizontal axis beyond ±0.75 is passed to
    /// "Look Direction" (damped over 0.1 s); smaller values damp it back to 0.
    /// </summary>
    private void HandleLadderSideLook()
    {
        if (!isUsed || climberAnimator == null) return;

        // Cant move out if blocked.
        if (Time.time < blockSideLookTime) return;

        float axis = RewiredInputAdapter.GetAxis("MoveDirection");
        if (axis > 0.75f || axis < -0.75f) climberAnimator.SetFloat("Look Direction", axis, 0.1f, Time.deltaTime);
        else climberAnimator.SetFloat("Look Direction", 0f, 0.1f, Time.deltaTime);
    }

    /// <summary>
    /// The body is kinematic while climbing, so the transform is moved directly; the animator's
    /// "Scripted Root Movement" gates and scales the motion, and 0 means no movement this frame.
    /// </summary>
    private void ExecuteLadderMovement()
    {
        if (!isUsed || climberAnimator == null) return;
        var value = climberAnimator.GetFloat("Scripted Root Movement");
        if (value == 0f) return;

        // Execution.
        climberCharacter.transform.position += Vector3.up * climberAnimator.GetFloat("Movement Speed") * value
            * climberCharacter.getCharacterData.movementModule.movementSpeed * movementDirection * movementSpeedMultiplier
            * Time.deltaTime;

        // "Raw Movement Speed" eases toward movementDirection at 10 per second, so a turn from -1
        // to 1 takes 0.2 seconds.
        climberAnimator.SetFloat("Raw Movement Speed", Mathf.MoveTowards(climberAnimator.GetFloat("Raw Movement Speed"), movementDirection, 10f * Time.deltaTime));
    }

    /// <summary>
    /// The graphic rotation below runs even when stunned or when input is off; everything after
    /// that needs control.
    /// </summary>
    private void HandleLadderMovement()
    {
        if (!isUsed) return;

        // Facing 1 targets a yaw of -180°, facing -1 targets 180°.
        Vector3 targetGraphicAngle = Vector3.up * -180f * previousFacingDirection;
        previousPlayerAngle = Vector3.Lerp(previousPlayerAngle, targetGraphicAngle, 30f * Time.deltaTime);
        characterGraphic.eulerAngles = previousPlayerAngle;

        // Stunned.
        if (climberCharacter.getIsStunned) return;

        // Player input checks.
        if (!Character_CustomModule_PlayerController.instance.inputActive) return;

        // Block input.
        if (Time.time < blockDirectionInputUntilTime) verticalInputValue = 1f;

        // Input toward a reached edge is cancelled: with reachedEdge 1 and input 1 the value
        // becomes 0, so the "Movement Speed" below is set to 0.
        if (reachedEdge != 0 && verticalInputValue == reachedEdge) verticalInputValue = 0f;

        // Damped over 0.1 seconds; HandleSlideSound reads this value to detect downward motion.
        climberAnimator.SetFloat("Movement Order", verticalInputValue, 0.1f, Time.deltaTime);

        // Up / down.
        // Clear out axis value
        if (verticalInputValue < 0.75f && verticalInputValue > -0.75f)
        {
            // Returning here leaves movementDirection and the camera offset as they were.
            climberCharacter.getCharacterAnimator.SetFloat("Movement Speed", 0f);
            return;
        }

        // Zero out values, just in case.
        verticalInputValue = verticalInputValue > 0 ? 1 : -1;

        // Sets the sign that ExecuteLadderMovement applies.
        movementDirection = verticalInputValue;

        // Camera offset.
        proCamera.SetCameraOffset(Vector2.up * -1.75f, "Ladder");

        // Obstacles check to message animator.
        if (verticalInputValue > 0 && Physics.Raycast(climberCharacter.transform.position, Vector3.up, climberCharacter.getCharacterCollider.height + 0.25f, GlobalParameters.instance.getFrontalGroundMask))
        {
            // Something solid within collider height + 0.25 above the character halts upward
            // animation.
            climberCharacter.getCharacterAnimator.SetFloat("Movement Speed", 0f);
            return;
        }

        // During the "Ladder Jump" state the motion is forced upward whatever the input.
        if (climberAnimator.GetCurrentAnimatorStateInfo(0).IsName("Ladder Jump"))
        {
            movementDirection = 1f;
        }

        climberAnimator.SetFloat("Movement Speed", 1f);
    }

    /// <summary>
    /// Starts a climb from input only if the character is farther than one collider height from the
    /// end it heads toward: with height 2, standing 1 unit below upPoint and pressing up does
    /// nothing.
    /// </summary>
    private void StartClimbFromDirectionInput()
    {
        // Already climbing.
        if (isUsed) return;

        // Not in ladder.
        if (!isPlayerIn) return;

        // Stunned.
        if (climberCharacter.getIsStunned) return;

        // Player input checks.
        if (!Character_CustomModule_PlayerController.instance.inputActive) return;

        // Block until player tounches top or down point of ladder.
        if (Time.time < disableClimbingUntilTime) return;

        // Proper climbing distance checking.
        // Ignore Y distance between top and down in case of the air, up and down point differences . . . 

        if (verticalInputValue > 0.5f && Mathf.Abs(climberCharacter.transform.position.y - upPoint.position.y) > climberCharacter.getCharacterCollider.height) StartClimbing(true);
        // Likewise, pressing down at the foot of the ladder does nothing, as the character is
        // within one height of downPoint.
        if (verticalInputValue < -0.5f && Mathf.Abs(climberCharacter.transform.position.y - downPoint.position.y) > climberCharacter.getCharacterCollider.height) StartClimbing(false);
    }

    /// <summary>
    /// Public entry point; it refuses when already climbing, when the character lacks control, or
    /// when it is on another ladder, then takes control of the character and starts the attach
    /// coroutine.
    /// </summary>
    public void StartClimbing(bool climbUp)
    {
        // Ladder is already in use.
        if (isUsed) return;

        // Character has no control.
        if (!climberCharacter.canControl) return;

        // Moving upwards on other ladder.
        if (climberMovementHandler.currentLadder != null) return;

        // Start Climbing.
        isUsed = true;

        // SEP.
        if (climbType == ClimbType.Wall) AttachSEP_Wall.Play();
        else AttachSEP_Ladder.Play();

        // Audio.
        if (slideAudioSource != null) slideAudioSource.volume = 0f;

        // Block looking slightly out of the ladder.
        blockSideLookTime = Time.time + 0.5f;

        // Hit and death handlers are added only for the length of a climb; StopClimbing removes
        // them.
        climberCharacter.getDelegates.delegate_combat_hitTaken += OnHitTaken;
        climberCharacter.getDelegates.delegate_onDeath += OnDeath;

        // Air casts, air dashes and the double jump are reset so they are available again when
        // leaving the ladder.
        Character_CustomModule_PlayerController.instance.ClearAirCastLimit();

        // Clear air casts.
        climberCharacter.ClearDisabledEventsUntilLand();

        climberCharacter.getDashHandler.ResetAirDashCount();
        Character_CustomModule_PlayerController.instance.ResetDoubleJump();

        // Saved before SetFacingDirection(0) overwrites it.
        previousFacingDirection = climberCharacter.getFacingDirection;
        climberCharacter.SetFacingDirection(0);
        // Setting currentLadder makes StartClimbing on any other ladder return early.
        climberMovementHandler.currentLadder = this;
        climberMovementHandler.ResetCurrentGround();
        climberMovementHandler.ResetEnterAirPoint();
        climberCharacter.moveOrderDirection = 0;
        climberCharacter.StopDashing();
        climberCharacter.canControl = false;
        climberCharacter.SetKinematic(true);
        // Interpolation is off because the transform is set every frame; StopClimbing turns it
        // back on only when airborne.
        climberCharacter.getRigidBody.interpolation = RigidbodyInterpolation.None;
        // Seeds the lerp from the graphic's current rotation so the turn starts from there.
        previousPlayerAngle = characterGraphic.eulerAngles;

        // climberAnimator stays null until the first climb, which is why several methods check it.
        climberAnimator = climberCharacter.getCharacterAnimator;
        climberAnimator.ResetTrigger("AnyState_Movement");
        climberAnimator.SetFloat("Climb Type", (float)climbType);
        climberAnimator.SetFloat("Raw Movement Speed", 0f);

        Character_CustomModule_PlayerController.instance.HideWeaponUntilControlResume(true);

        // Update skips its body while this handle is non-null.
        moveCharacterToLadderRoutine = StartCoroutine(MoveCharacterToLadder(climbUp));
    }

    /// <summary>
    /// Does nothing unless climbing, so each exit handler can call it without checking.
    /// </summary>
    public void StopClimbing()
    {
        if (!isUsed) return;

        // With no horizontal order on a side ladder the character faces the ladder's side (Right →
        // 1, Left → -1); otherwise the saved facing is restored instantly.
        if (climberMovementHandler.moveOrderDirection == 0 && ladderDirection != Direction.Middle)
        {
            // Being controlled as the direction the ladder attach is facing.
            int dir = ladderDirection == Direction.Right ? 1 : -1;
            if (climberCharacter.getFacingDirection != dir)
            {
                climberCharacter.SetFacingDirection(dir);
            }
        }
        else
        {
            // Reset facing direction.
            climberCharacter.SetFacingDirectionInstant(previousFacingDirection);

            if (previousFacingDirection == 1)
            {
                // With saved facing 1, the graphic's local yaw is set to 190°.
                climberCharacter.getGraphicCarrier.localEulerAngles = Vector3.up * 190f;
            }
        }

        // A stun is ended here when the character is dead or its stun duration reads -1.
        if (!climberCharacter.getIsAlive || climberCharacter.getStunDuration == -1f) climberCharacter.EndStun();

        // SEP.
        if (climbType == ClimbType.Wall) DetachSEP_Wall.Play();
        else DetachSEP_Ladder.Play();

        // Routine stop.
        if (moveCharacterToLadderRoutine != null)
        {
            // An interrupted attach releases the hard input block and restores the collisions the
            // coroutine would have restored itself.
            Character_CustomModule_PlayerController.instance.hardBlockInput = false;
            StopCoroutine(moveCharacterToLadderRoutine);
            moveCharacterToLadderRoutine = null;
            foreach (var c in nearbyLadderCols)
            {
                Physics.IgnoreCollision(climberCharacter.getCharacterCollider, c, false);
            }
        }

        // Interpolation is restored only when airborne.
        if (!climberCharacter.onGround) climberCharacter.getRigidBody.interpolation = RigidbodyInterpolation.Interpolate;
        // Called with no argument after the attach coroutine set this multiplier to 0.
        climberMovementHandler.SetOtherMovementSourcesMultiplier();

        climberMovementHandler.ResetEnterAirTime();

        climberMovementHandler.currentLadder = null;
        isUsed = false;
        climberCharacter.canControl = true;
        climberCharacter.SetKinematic(false);
        climberCharacter.getCharacterAnimator.CrossFade("Idle", 0.2f);
        climberAnimator.SetFloat("Look Direction", 0f);
        // A 0.5 second cooldown stops the same input from grabbing the ladder again at once.
        disableClimbingUntilTime = Time.time + 0.5f;
        proCamera.RemoveCameraOffset("Ladder");
        climberCharacter.blockAutoRotation = false;
        if (slideAudioSource != null) slideAudioSource.Stop();

        climberCharacter.getDelegates.delegate_combat_hitTaken -= OnHitTaken;
        climberCharacter.getDelegates.delegate_onDeath -= OnDeath;
    }

    /// <summary>
    /// Non-null only while the attach coroutine runs; it is nulled when the coroutine finishes or
    /// StopClimbing stops it.
    /// </summary>
    private Coroutine moveCharacterToLadderRoutine;
    /// <summary>
    /// Kept as a field so StopClimbing can restore collisions when the attach is cut short.
    /// </summary>
    private Collider[] nearbyLadderCols;

    /// <summary>
    /// Stuns the character and hard-blocks input, ignores collisions with ground colliders within 2
    /// units, and builds a target at the ladder's x and a clamped y. Each start path plays its own
    /// animation, then the character moves at 10 units per second until within 0.05, snaps, and
    /// swaps the open stun for a 0.1 second one.
    /// </summary>
    private IEnumerator MoveCharacterToLadder(bool climbUp)
    {
        isMovingCharacterToLadder = true;
        climberMovementHandler.SetOtherMovementSourcesMultiplier(0f);
        climberMovementHandler.currentMovementVector = Vector3.zero;
        climberCharacter.blockAutoRotation = true;
        climberCharacter.Stun();
        climberCharacter.SetKinematic(true);
        Character_CustomModule_PlayerController.instance.hardBlockInput = true;

        // Start ladder ignore collisions.
        Collider[] nearbyCols = nearbyLadderCols = Physics.OverlapSphere(transform.position, 2f, GlobalParameters.instance.getAllGroundMask);
        foreach (var c in nearbyCols)
        {
            Physics.IgnoreCollision(climberCharacter.getCharacterCollider, c);
        }

        Vector3 climbTargetPosition = new Vector3(transform.position.x, climberCharacter.transform.position.y);
        // Near the top the target drops below upPoint: with upPoint 10 and height 2, a character
        // at 8.5 (above 8) targets 8.5 - 2.8 = 5.7.
        if (climberCharacter.transform.position.y > upPoint.position.y - climberCharacter.getCharacterCollider.height) climbTargetPosition -= Vector3.up * (climberCharacter.getCharacterCollider.height + 0.8f);
        // A character below downPoint is raised to it.
        if (climberCharacter.transform.position.y < downPoint.position.y) climbTargetPosition += Vector3.up * (downPoint.position.y - climberCharacter.transform.position.y);

        climbTargetPosition = new Vector3(climbTargetPosition.x, climbTargetPosition.y, 0);

        if (climbUp)
        {
            climberCharacter.getCharacterAnimator.SetFloat("Movement Speed", 1f);
            climberCharacter.getCharacterAnimator.CrossFadeInFixedTime("Left Stop", 0.1f);

            // Allow player to slide slightly off ladder if landing close by for better controls.
            if (Time.time - climberMovementHandler.getEnterAirTime < 0.1f)
            {
                // Adds a 0.1 unit upward nudge when the character left the ground less than 0.1
                // seconds ago.
                climbTargetPosition += Vector3.up * 0.1f;
            }
        }

        else if (climberMovementHandler.getFlag_touchesGroundWithFeet)
        {
            // From the ground going down, only x is aligned for 0.15 seconds before the full move.
            climberCharacter.getCharacterAnimator.CrossFadeInFixedTime("Ladder Start Down", 0.15f);

            float wait = 0.15f;
            while (wait > 0f)
            {
                wait -= Time.deltaTime;
                climberCharacter.transform.position = new Vector3(Mathf.MoveTowards(climberCharacter.transform.position.x, climbTargetPosition.x, 10f * Time.deltaTime), climberCharacter.transform.position.y, 0f);
                yield return null;
            }
        }
        else
        {
            // Airborne downward start: a quick blend, then straight to the move loop.
            climberCharacter.getCharacterAnimator.CrossFadeInFixedTime("Right Stop", 0.03f);
        }

        while (true)
        {
            climberCharacter.transform.position = Vector3.MoveTowards(climberCharacter.transform.position, climbTargetPosition, 10f * Time.deltaTime);
            // MoveTowards lands exactly on the target, so the 0.05 check is reached on the final
            // step at the latest.
            if (Vector3.Distance(climberCharacter.transform.position, climbTargetPosition) < 0.05)
            {
                climberCharacter.transform.position = climbTargetPosition;
                // Ending the stun and applying Stun(0.1) leaves a short lockout after attaching.
                climberCharacter.EndStun();
                climberCharacter.Stun(0.1f);
                isMovingCharacterToLadder = false;
                Character_CustomModule_PlayerController.instance.hardBlockInput = false;

                // End ladder ignore collisions.
                foreach (var c in nearbyCols)
                {
                    Physics.IgnoreCollision(climberCharacter.getCharacterCollider, c, false);
                }

                // Clearing the handle lets Update resume the climbing logic next frame.
                moveCharacterToLadderRoutine = null;

                yield break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Checks the top first, then the bottom, then overhead obstacles, setting reachedEdge; the
    /// grounded back stop is checked after all three.
    /// </summary>
    private void ClimbingEnders()
    {
        // Ignore if not climbing.
        if (!isUsed) return;

        // Wait for moving the player to ladder.
        if (isMovingCharacterToLadder) return;

        // Going up
        if (climberCharacter.transform.position.y + climberCharacter.getCharacterCollider.height >= upPoint.position.y)
        {
            // Clamps to upPoint - height + 0.05, e.g. 8.05 for upPoint 10 and height 2; 8.05 + 2
            // still reaches 10, so this branch repeats each frame and keeps reachedEdge at 1.
            climberCharacter.transform.position = new Vector3(climberCharacter.transform.position.x, upPoint.position.y - climberCharacter.getCharacterCollider.height + 0.05f, climberCharacter.transform.position.z);

            if (endClimbOnTop)
            {
                StopClimbing();
                // StopClimbing runs first, and the exit coroutine then takes over with its own
                // stun and disabled collider.
                StartCoroutine(CharacterReachedLadderTopEdge());
            }
            else
                reachedEdge = 1;
            return;
        }

        // Going Down
        else if (climberCharacter.transform.position.y <= downPoint.position.y && verticalInputValue != 0f)
        {
            // The bottom is reached only while input is non-zero.
            reachedEdge = -1;

            // Raycast down to the floor.
            if (Physics.Raycast(transform.position + Vector3.up, Vector3.down, out RaycastHit hit, 1.5f, GlobalParameters.instance.getAllGroundMask))
            {
                climberCharacter.transform.position = new Vector3(climberCharacter.transform.position.x, hit.point.y, climberCharacter.transform.position.z);
            }
            else
            {
                climberCharacter.transform.position = new Vector3(climberCharacter.transform.position.x, downPoint.position.y, climberCharacter.transform.position.z);
            }

            climberCharacter.transform.position = new Vector3(climberCharacter.transform.position.x, downPoint.position.y, climberCharacter.transform.position.z);
        }
        else
        {
            // Check for anything blocking up to block the climb and set up ready states.
            if (verticalInputValue != -1f && Physics.Raycast(climberCharacter.transform.position, Vector3.up, 2f, GlobalParameters.instance.getFrontalGroundMask))
            {
                // Anything within 2 units above blocks upward motion unless down is held.
                reachedEdge = 1;
                climberCharacter.getCharacterAnimator.CrossFadeInFixedTime("Right Stop", 0.1f);
            }
            else
            {
                reachedEdge = 0;
            }
        }

        // Back stop from down.
        if (climberMovementHandler.getFlag_touchesGroundWithFeet)
        {
            // With feet on the ground, holding down or still moving down in the animator dismounts
            // backward with "Ladder End Bottom" and a 0.5 second stun.
            if (verticalInputValue < 0 || (climberAnimator.GetFloat("Scripted Root Movement") != 0f && movementDirection < 0))
            {
                StopClimbing();
                StartCoroutine(MoveCharacterBackwards());
                climberCharacter.getCharacterAnimator.CrossFadeInFixedTime("Ladder End Bottom", 0.1f);
                climberCharacter.Stun(0.5f);
            }
        }
    }

    /// <summary>
    /// Runs after StopClimbing has set facing, and pushes the character against it: 0.15 seconds at
    /// 1.5 units per second is about 0.225 units.
    /// </summary>
    private IEnumerator MoveCharacterBackwards()
    {
        float moveTime = 0.15f;
        while (moveTime > 0f)
        {
            climberCharacter.transform.position -= Vector3.right * BACK_STOP_RANGE * climberCharacter.getFacingDirection * Time.deltaTime;
            moveTime -= Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Any executed character action ends the climb.
    /// </summary>
    private void OnCharacterExecuteAction(Data_Character_Action action)
    {
        StopClimbing();
    }

    private void OnDash()
    {
        // A dash with no horizontal order keeps the character on the ladder.
        if (climberCharacter.moveOrderDirection == 0) return;
        StopClimbing();
    }

    private void OnDeath(CharacterHandler character)
    {
        StopClimbing();
    }

    private void OnHitTaken(HitParameters hitParams)
    {
        // Hits with neither stagger nor impact leave the climb alone; any other hit detaches and
        // blocks regrabbing for 0.5 seconds.
        if (hitParams.staggerPower == 0f && hitParams.hitImpact == Vector3.zero) return;

        StopClimbing();
        disableClimbingUntilTime = Time.time + 0.5f;
    }

    /// <summary>
    /// Only "Jump" is handled: with down held it drops off, when still and at no edge it plays a
    /// ladder jump upward, otherwise it performs a normal jump off.
    /// </summary>
    private void PlayerInput(string inputName)
    {
        if (!isUsed || isMovingCharacterToLadder) return;

        // The player has a request to jump.
        if (inputName == "Jump")
        {
            // Down.
            if (verticalInputValue < -0.5f)
            {
                climberCharacter.Stun(0.5f);
                StopClimbing();
                return;
            }

            // Ladder jump to if still.
            if (climberCharacter.moveOrderDirection == 0 && reachedEdge == 0)
            {
                // The ladder jump stays on the ladder, and movementDirection 1 keeps it moving up.
                climberAnimator.SetFloat("Raw Movement Speed", 1f);
                climberCharacter.getCharacterAnimator.Play("Ladder Jump");
                movementDirection = 1f;
                // This delay only affects StartClimbFromDirectionInput, which returns early while
                // climbing.
                disableClimbingUntilTime = Time.time + 0.65f;
            }

            // Regular jump otherwise.
            else
            {
                climberMovementHandler.Jump();
                StopClimbing();
                climberCharacter.getCharacterAnimator.Play("Jump Air");
                // Jumping off while moving right snaps the graphic to zero yaw.
                if (climberCharacter.moveOrderDirection == 1) climberCharacter.getGraphicCarrier.eulerAngles = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Holds blockAutoRotation for up to 0.5 seconds, re-setting it each frame; it exits without
    /// releasing if the character climbs again, and releases early on a horizontal order or a
    /// current action.
    /// </summary>
    private IEnumerator ResumeAutoRotationHandler()
    {
        float delay = 0.5f;
        while (delay > 0f)
        {
            climberCharacter.blockAutoRotation = true;
            delay -= Time.deltaTime;
            if (climberCharacter.getIsClimbing) yield break;

            if (!climberCharacter.blockAutoRotation || climberCharacter.moveOrderDirection != 0 || climberCharacter.getCurrentCharacterAction != null)
            {
                climberCharacter.blockAutoRotation = false;
                yield break;
            }
            yield return null;
        }
        if (!climberCharacter.getIsClimbing) climberCharacter.blockAutoRotation = false;
    }

    /// <summary>
    /// Runs after StopClimbing at the top: with collider off and a kinematic body, for 0.75 seconds
    /// it moves the character to upPoint, pushed 0.4 units toward the ladder's side and snapped to
    /// ground within 1 unit below, while turning the graphic. A dash ends the loop early; the body
    /// and collider are then restored.
    /// </summary>
    private IEnumerator CharacterReachedLadderTopEdge()
    {
        disableClimbingUntilTime = Time.time + 1f;
        climberCharacter.SetKinematic(true);
        climberCharacter.getCharacterCollider.enabled = false;
        climberCharacter.Stun(0.8f);

        Vector3 climbTargetPosition = upPoint.position;
        if (ladderDirection != Direction.Middle)
            climbTargetPosition += Vector3.right * .4f * (ladderDirection == Direction.Right ? 1 : -1);

        float distanceBooster = 0f;

        // Raycast down to the floor.
        if (Physics.Raycast(climbTargetPosition + Vector3.up, Vector3.down, out RaycastHit hit, 1f, GlobalParameters.instance.getAllGroundMask))
        {
            climbTargetPosition = new Vector3(climbTargetPosition.x, hit.point.y, climbTargetPosition.z);
            // Half the vertical distance from the ladder's origin to the ground hit adds to the
            // climb speed: 4 units gives 2 extra units per second.
            distanceBooster = Mathf.Abs(transform.position.y - hit.point.y) * 0.5f;
        }

        float xAccelerationFactor = 0f;

        climberCharacter.blockAutoRotation = true;

        float climbTime = 0.75f;

        float rotationDegrees = 270f;

        float climbSpeedMultiplier = 1f;
        float rotationSpeedMultiplier = 1f;

        float rotationDelay = 0f;

        if (ladderDirection == Direction.Middle)
        {
            climberCharacter.getCharacterAnimator.Play("Ladder End Top Middle");
            climberCharacter.getCharacterAnimator.Update(0f);
            // Middle ladders start the graphic at 270° and turn to 0 for saved facing 1, else 180.
            rotationDegrees = previousFacingDirection == 1 ? 0 : 180;
            characterGraphic.rotation = Quaternion.Euler(new Vector3(0f, 270f));

            climbSpeedMultiplier = 1.5f;
            rotationSpeedMultiplier = 0.45f;
            rotationDelay = 0.25f;
        }
        else
        {
            // Side ladders snap straight to 360° for facing 1 or -180° otherwise.
            rotationDegrees = climberCharacter.getFacingDirection == 1 ? 360 : -180;
            characterGraphic.rotation = Quaternion.Euler(new Vector3(0f, rotationDegrees));
            climberCharacter.getCharacterAnimator.CrossFadeInFixedTime("Ladder End Top Side", 0.25f);
        }

        while (climbTime > 0f && !climberCharacter.getIsDashing)
        {
            // The factor grows 6 per second up to 6; within 0.75 seconds x speed rises from 0.5 to
            // at most 5 units per second, times climbSpeedMultiplier.
            xAccelerationFactor = Mathf.Min(xAccelerationFactor + (moveXAcceleration * Time.deltaTime), moveXMinimum);
            float newX = Mathf.MoveTowards(climberCharacter.transform.position.x, climbTargetPosition.x, (0.5f + xAccelerationFactor) * climbSpeedMultiplier * Time.deltaTime);
            // Vertical speed is (2.5 + distanceBooster) × climbSpeedMultiplier.
            float newY = Mathf.MoveTowards(climberCharacter.transform.position.y, climbTargetPosition.y, (moveYSpeed + distanceBooster) * climbSpeedMultiplier * Time.deltaTime);

            if (!climberCharacter.getIsDashing)
                climberCharacter.transform.position = new Vector3(newX, newY);

            // Middle ladders wait 0.25 seconds, then turn at 0.45 of the side ladders' rate.
            if (rotationDelay <= 0f)
            {
                Quaternion to = Quaternion.Euler(new Vector3(0f, rotationDegrees));
                characterGraphic.rotation = Quaternion.Lerp(characterGraphic.rotation, to, 10f * rotationSpeedMultiplier * Time.deltaTime);
            }
            else
            {
                rotationDelay -= Time.deltaTime;
            }
            climbTime -= Time.deltaTime;
            yield return null;
        }
        climberCharacter.blockAutoRotation = false;
        climberCharacter.getCharacterCollider.enabled = true;
        climberCharacter.SetKinematic(false);
        // Re-checks trigger containment 0.05 above the feet, clearing isPlayerIn after a dash or
        // when outside the box.
        if (isPlayerIn && (climberCharacter.getIsDashing || !triggerCollider.bounds.Contains(climberCharacter.transform.position + (Vector3.up * 0.05f)))) isPlayerIn = false;
    }

    /// <summary>
    /// Only the player character's own collider, tagged "Character", counts.
    /// </summary>
    private void OnTriggerEnter(Collider col)
    {
        if (!col.CompareTag("Character")) return;

        // Player character entering.
        if (col == climberCharacter.getCharacterCollider)
        {
            isPlayerIn = true;
        }
    }

    private void OnTriggerExit(Collider col)
    {
        if (!col.CompareTag("Character")) return;

        // Player character exiting.
        if (col == climberCharacter.getCharacterCollider)
        {
            isPlayerIn = false;
        }
    }

    /// <summary>
    /// Places upPoint and downPoint at the collider's top and bottom edges in world units, nudged
    /// inward, and pulls the bottom down to ground found under the origin. E.g. y 0, center 2, size
    /// 4, scale 1: top 4 - 0.2 = 3.8, bottom 0.1.
    /// </summary>
    public void UpdatePointsPosition()
    {
        triggerCollider = GetComponent<BoxCollider>();

        // Final calculations.
        float topPosition = transform.position.y;
        float downPosition = transform.position.y;

        // Calculate up.
        topPosition += triggerCollider.center.y * transform.lossyScale.y;
        topPosition += (triggerCollider.size.y * 0.5f) * transform.lossyScale.y;
        topPosition += endClimbOnTop ? -0.2f : -0.55f;

        // Calculate down.
        downPosition += triggerCollider.center.y * transform.lossyScale.y;
        downPosition -= (triggerCollider.size.y * 0.5f) * transform.lossyScale.y;
        downPosition += +0.1f;

        // The ground mask comes from the asset loaded through Resources, not
        // GlobalParameters.instance.
        GlobalParameters gp = Resources.Load("Internal/Global Parameters") as GlobalParameters;
        // The ray starts at the transform origin, not the collider center, and reaches only as far
        // as the computed bottom.
        if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit, Mathf.Abs(transform.position.y - downPosition), gp.getFrontalGroundMask))
        {
            downPosition = hit.point.y - 0.1f;
        }

        // Update arrow positions.
        upPoint.position = new Vector3(transform.position.x, topPosition, transform.position.z);
        downPoint.position = new Vector3(transform.position.x, downPosition, transform.position.z);
    }
}
