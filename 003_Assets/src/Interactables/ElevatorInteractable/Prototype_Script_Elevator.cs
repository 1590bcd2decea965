/*
 * Moves the parent platform of this component between the positions in the floors list, and
 * handles the player who rides it. A trip starts from interaction, a lever call or a floor
 * request. Each of these launches the HandleElevatorMovement coroutine, which locks the player to
 * an optional snap point, plays the pre-movement animation and then calls MoveToFloor once per
 * frame until MoveToFloor reports arrival by clearing isMoving. MoveToFloor eases the platform
 * from floors[currentFloor] to the target using progress, so currentFloor holds the departure
 * floor until arrival. Raising isMoving can also start JumpBooster, which pushes a jumping rider
 * along the platform's direction. One mover routine runs at a time: a new request snaps the
 * platform to the old destination and restarts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class Prototype_Script_Elevator : Interactable
{
    [Space]
    [SerializeField]
    [Tooltip("List of the floors the elevator reaches and stops at")]
    public List<GameObject> floors;
    [Space(20)]
    [SerializeField]
    private bool interactable = true;
    [SerializeField]
    private List<GameObject> floorsCameraVolumes = new List<GameObject>();

    [SerializeField]
    private ParticleSystem particleOnMovement;
    [SerializeField]
    [Tooltip("Elevator speed")]
    public float speed = 4f;
    [SerializeField, Tooltip("Which floor to start on? Snaps the elevator to this floor position.")]
    public int startingFloor;
    [SerializeField]
    private EasingFunction.Ease ease = EasingFunction.Ease.EaseInOutQuad;
    private EasingFunction.Function func;

    [SerializeField, Tooltip("Animator to target for pre and post movement animations")]
    private Animator animator;
    [SerializeField, Tooltip("Name of Animaton to play before moving the elevator")]
    private string preMovementAnim;
    [SerializeField, Tooltip("Name of Animaton to play after the elevator reached its destination")]
    private string postMovementAnim;
    [SerializeField, Tooltip("Time to wait after starting the pre movement animation before actually moving the elevator")]
    private float preMovementAnimWaitTime = .2f;

    [SerializeField]
    private Transform playerSnapPoint;
    [SerializeField]
    private bool moveToSnapPoint;
    [SerializeField]
    private GameObject movingNextObject;
    [SerializeField]
    private GameObject movingPreviousObject;

    [SerializeField]
    private Gameplay_MovingPlatform_ObjectSnapper objectSnapper;

    [SerializeField]
    private float jumpBoostPower = 5f;

    [SerializeField]
    private ModularElevator modularElevator;

    [Space]
    [SerializeField]
    private AudioSource movementAudioSource;

    private float lastElevatorY; // used to calculate the elevator delta Y in the modular elevator
    private float elevatorYDelta;

    [Space(20)]
    [SerializeField]
    private UnityEvent onActivateEvent;
    [SerializeField]
    private UnityEvent onReachEvent;

    #region Variables
    private CharacterHandler playerCharacter;
    private GameObject elevatorPlatform;
    private bool _isMoving;
    [SerializeField]
    private Collider col;
    /// <summary>
    /// Floor the running mover routine heads for; if a new trip interrupts it, the platform is
    /// snapped here before the restart.
    /// </summary>
    private int destinationFloor;
    private int currentFloor;
    private float progress; // normalized progress from 0 to 1
    private float step;
    #endregion
    #region Delegates
    public Delegate_Simple delegate_moveStart;
    public Delegate_Simple delegate_moveEnd;
    #endregion
    #region Helper
    /// <summary>
    /// Handle of the active HandleElevatorMovement run; it is null when idle, which is how the
    /// start methods know whether a trip must be interrupted.
    /// </summary>
    private Coroutine elevatorMoverRoutine;
    private Coroutine jumpBoosterRoutine;

    /// <summary>
    /// Set by OnPlayerJump and consumed by JumpBooster, which clears it when it applies the impulse
    /// or exits.
    /// </summary>
    private bool boostPlayerJump;
    #endregion

    // update when a variable is changed in the editor
    private void UpdateFunc()
    {
        // Rebuilds func from ease only in play mode; Awake sets it once at startup in any case.
        if (Application.isPlaying)
        {
            func = EasingFunction.GetEasingFunction(ease);
        }
    }

    private bool isMoving
    {
        get
        { return _isMoving; }
        set
        {
            // Assigning the current value returns here, so the jump booster is considered only on
            // a false-to-true change.
            if(_isMoving == value)
                return;

            _isMoving = value;

            // call jump booster only when movement starts
            if(value && jumpBoosterRoutine == null)
            {
                // The booster starts when a snapper is assigned or the player stands on this
                // collider; this reads playerCharacter, which Start assigns.
                if(objectSnapper != null ||
                    playerCharacter.getMovementHandler.getFlag_currentGroundTransform == col.transform)
                {
                    jumpBoosterRoutine = StartCoroutine(JumpBooster());
                }
            }
        }
    }

    public bool getIsMoving
    { get { return isMoving; } }
    public int getCurrentFloor
    { get { return currentFloor; } }

    protected override void Awake()
    {
        base.Awake();

        func = EasingFunction.GetEasingFunction(ease);
        // The object that moves is the parent, not this one; this component travels with it.
        elevatorPlatform = transform.parent.gameObject;

        if (elevatorPlatform == null 
            || floors[startingFloor] == null ||
            floors[startingFloor].transform == null)
        {
            // A missing starting floor switches this object off and skips the rest of setup.
            gameObject.SetActive(false);
            return;
        }
            

        elevatorPlatform.transform.SetPositionAndRotation(
            floors[startingFloor].transform.position,
            elevatorPlatform.transform.rotation);

        if (col == null)
            col = GetComponent<Collider>();

        // Speed becomes a progress rate per second, not a distance: the default 4 becomes 0.004,
        // so progress in MoveToFloor climbs 0.004 per second unboosted or 0.024 boosted.
        speed = speed / 1000;
        step = speed * Time.deltaTime;

        if (!interactable)
        {
            canInteract = false;
        }

        // All camera volumes start off; HandleElevatorMovement later turns on only the one indexed
        // by the departure floor.
        if (floorsCameraVolumes.Count > 0)
        {
            foreach (GameObject volume in floorsCameraVolumes)
            {
                if (volume != null)
                    volume.SetActive(false);
            }
        }

        currentFloor = startingFloor;
    }

    void Start()
    {
        playerCharacter = Character_CustomModule_PlayerController.playerCharacter;
    }

    public void MoveNext()
    {
        // Stops at the last floor instead of wrapping, and moves without the sixfold boost.
        int destFloor = currentFloor + 1;

        if (destFloor < floors.Count)
        {
            StartMoveToFloor(destFloor, false);
        }
    }

    public void MovePrevious()
    {
        int destFloor = currentFloor - 1;

        // Below floor 0 nothing happens; this is also an unboosted trip.
        if (destFloor >= 0)
        {
            StartMoveToFloor(destFloor, false);
        }
    }

    private void MoveToFloor(int floorNum, bool boostSpeed)
    {
        // Arrival is decided by distance, not by progress reaching 1: once within 0.015 units, the
        // else branch finalizes the trip.
        if(Vector3.Distance( elevatorPlatform.transform.position, floors[floorNum].transform.position ) > 0.015f)
        {
            progress += speed * (boostSpeed ? 6 : 1) * Time.deltaTime;
            if (playerSnapPoint != null && playerCharacter.transform.parent == playerSnapPoint)
            {
                // Reset player position to 0 every frame.
                playerCharacter.transform.localPosition = Vector3.zero;
            }
            // The Lerp always starts from floors[currentFloor], so currentFloor must stay the
            // departure floor until the else branch updates it.
            elevatorPlatform.transform.position = Vector3.Lerp(floors[currentFloor].transform.position, floors[floorNum].transform.position, 
                func(0, 1, progress));

            if(modularElevator != null)
            {
                elevatorYDelta = transform.position.y - lastElevatorY;

                // The speed passed on is the negated vertical velocity: rising 0.1 units in a 0.02
                // second frame gives -5.
                modularElevator.movementSpeed = elevatorYDelta / -Time.deltaTime;
                lastElevatorY = transform.position.y;
            }
        }
        else
        {
            // Clearing isMoving ends the while loop in HandleElevatorMovement, and resetting
            // progress makes the next trip ease from its start.
            isMoving = false;
            currentFloor = floorNum;
            progress = 0;

            if (floorsCameraVolumes.Count > 0)
            {
                foreach (GameObject volume in floorsCameraVolumes)
                {
                    if (volume != null)
                        volume.SetActive(false);
                }
            }

            if(modularElevator != null)
            {
                modularElevator.movementSpeed = 0f;
            }

            onReachEvent.Invoke();

            if (animator != null)
            {
                animator.Play(postMovementAnim);
            }
        }
    }

    public void LeverCallElevator(int targetFloor)
    {
        // Rewrites currentFloor to the floor before targetFloor, wrapping, so that the
        // (currentFloor + 1) % floors.Count formula of a default trip lands on targetFloor. For
        // example, with 3 floors and target 0, currentFloor becomes 2 and the next trip's Lerp
        // starts from floors[2]. No coroutine is started here; isMoving is only raised.
        currentFloor = (targetFloor - 1 + floors.Count) % floors.Count;
        isMoving = true;
    }

    public void StartElevatorMovement()
    {
        onActivateEvent.Invoke();
        // An unfinished trip is cut short here. isMoving is cleared first because SetFloorInstant
        // ignores calls while moving; then the platform jumps to the old destination before the
        // coroutine stops.
        if(elevatorMoverRoutine != null)
        {
            progress = 0;
            isMoving = false;
            SetFloorInstant(destinationFloor);
            StopCoroutine(elevatorMoverRoutine);
        }
        // -1 marks a default trip, which heads to the next floor and wraps from the last floor
        // back to 0.
        elevatorMoverRoutine = StartCoroutine(HandleElevatorMovement(preMovementAnimWaitTime, true, -1, false));
    }

    public void StartMoveToFloor(int targetFloor)
    {
        // Requests from outside use the sixfold speed boost, while MoveNext and MovePrevious pass
        // false.
        StartMoveToFloor(targetFloor, true);
    }
    public void StartMoveToFloor(int targetFloor, bool boostSpeed)
    {
        onActivateEvent.Invoke();
        // Raising isMoving here can start the jump booster before the delay. If a trip is already
        // running, the block below clears isMoving so that SetFloorInstant acts.
        isMoving = true;
        if (elevatorMoverRoutine != null)
        {
            progress = 0;
            isMoving = false;
            SetFloorInstant(destinationFloor);
            StopCoroutine(elevatorMoverRoutine);
        }
        elevatorMoverRoutine = StartCoroutine(HandleElevatorMovement(preMovementAnimWaitTime, false, targetFloor, boostSpeed));
    }

    private IEnumerator HandleElevatorMovement(float delay, bool originalMovementHandling, int targetFloor = -1, bool boostSpeed = false)
    {
        if(floorsCameraVolumes.Count > 0)
        {
            foreach(GameObject volume in floorsCameraVolumes)
            {
                if (volume != null)
                    volume.SetActive(false);
            }
            // Camera volumes are indexed by floor number, so a non-empty list must have more than
            // currentFloor entries.
            if(floorsCameraVolumes[currentFloor] != null)
            {
                floorsCameraVolumes[currentFloor].SetActive(true);
            }
        }

        #region Snap player
        // snap behavior
        if (particleOnMovement != null)
            particleOnMovement.Play();

        // Parenting the player under the snap point moves the player into the elevator's scene, so
        // the player's scene is saved here and restored after the trip.
        Scene previousPlayerScene = playerCharacter.gameObject.scene;

        if (playerSnapPoint != null)
        {
            // disable player movement
            playerCharacter.getMovementHandler.StopMovement();
            playerCharacter.getMovementHandler.enabled = false;
            playerCharacter.StopDashing();
            playerCharacter.canControl = false;
            playerCharacter.SetKinematic(true);
            playerCharacter.SetProtection();

            // snap player to point
            playerCharacter.transform.parent = playerSnapPoint;

            Character_CustomModule_PlayerController.instance.hardBlockInput = true;
            
            if(moveToSnapPoint)
            {
                // Slides the player toward the point at 2 units per second, one step per frame,
                // until within 0.5 units, before the pre-movement animation starts.
                while(Vector3.Distance(playerCharacter.transform.position, playerSnapPoint.position) > 0.5f)
                {

                    playerCharacter.transform.position = Vector3.MoveTowards(playerCharacter.transform.position, playerSnapPoint.position, 2 * Time.deltaTime);
                    
                    yield return null;
                }
            }
        }
        #endregion

        if(delegate_moveStart != null)
            delegate_moveStart();

        if (animator != null)
        {
            animator.Play(preMovementAnim);
        }

        // The delay lets the pre-movement animation play before the platform moves.
        yield return new WaitForSeconds(delay);


        // handle movement audiosource
        if(movementAudioSource != null)
        {
            StartCoroutine(HandleMovementAudioSource());
        }

        // moving object activation toggle
        if (targetFloor != -1)
        {
            // Going up shows movingNextObject when it is assigned; every other case falls to
            // movingPreviousObject. Both are hidden again after arrival.
            if (targetFloor > currentFloor && movingNextObject != null)
            {
                movingNextObject.SetActive(true);
            }
            else if (movingPreviousObject != null)
            {
                movingPreviousObject.SetActive(true);
            }

            destinationFloor = targetFloor;
        }
        else
        {
            // For default trips this value is recorded only for interruption; the loop below
            // recomputes the same next floor each frame from currentFloor.
            destinationFloor = (currentFloor + 1) % floors.Count;
        }


        // Raised again because an interrupting call may have cleared it; MoveToFloor clears it on
        // arrival.
        isMoving = true;

        while (isMoving)
        {
            // Default trips derive the next floor from currentFloor, while explicit trips use
            // targetFloor.
            if (originalMovementHandling)
            {
                MoveToFloor((currentFloor + 1) % floors.Count, boostSpeed);
            }
            else
            {
                MoveToFloor(targetFloor, boostSpeed);
            }
            yield return null;
        }

        if (particleOnMovement != null)
            particleOnMovement.Stop();

        if (movingNextObject != null)
        {
            movingNextObject.SetActive(false);
        }
        if (movingPreviousObject != null)
        {
            movingPreviousObject.SetActive(false);
        }

        #region Unsnap player
        if (playerSnapPoint != null)
        {
            playerCharacter.RemoveProtection();
            // enable player movement
            playerCharacter.canControl = true;
            playerCharacter.SetKinematic(false);
            playerCharacter.getMovementHandler.enabled = true;
            playerCharacter.getMovementHandler.ResetFallStartHeight(); // player will take no fall damage after elevator movement

            Character_CustomModule_PlayerController.instance.hardBlockInput = false;

            // unsnap player
            playerCharacter.transform.parent = null;


            // Only a root object can be moved between scenes, which is why the player is
            // unparented just before this call.
            SceneManager.MoveGameObjectToScene(playerCharacter.gameObject, previousPlayerScene);
        }
        #endregion

        if (delegate_moveEnd != null)
            delegate_moveEnd();

        // Cleared so that the next start call does not treat this finished run as one to
        // interrupt.
        elevatorMoverRoutine = null;
    }

    IEnumerator HandleMovementAudioSource()
    {
        // Fades in by one volume unit per second, so it takes about one second to go from silence
        // to full volume.
        movementAudioSource.Play();
        movementAudioSource.volume = 0;
        while(movementAudioSource.volume < 1)
        {
            movementAudioSource.volume += Time.deltaTime;
            yield return null;
        }

        // Holds full volume until the trip ends or progress passes 0.95, then fades out over about
        // a second.
        while(isMoving && progress < .95f)
        {
            yield return null;
        }

        while (movementAudioSource.volume > 0)
        {
            movementAudioSource.volume -= Time.deltaTime;
            yield return null;
        }
        movementAudioSource.Stop();
    }

    /// <summary>
    /// Player interaction always starts a default next-floor trip, which wraps after the last
    /// floor.
    /// </summary>
    protected override void OnInteract()
    {
        StartElevatorMovement();
    }

    public void SetFloorInstant(int floor)
    {
        // Ignored while a trip is running or when the platform is already on that floor; otherwise
        // the platform jumps with no easing, animation or events.
        if(currentFloor == floor || getIsMoving)
        {
            return;
        }

        currentFloor = floor;
        elevatorPlatform.transform.position = floors[currentFloor].transform.position;
    }
    private IEnumerator JumpBooster()
    {
        bool didBoostJump = false;
        bool registeredJumpDelegate = false;

        Vector2 platformMovementDirection = Vector2.zero;

        Vector3 lastNodePosition = Vector3.zero;

        // wait while the player is in the air or standing on the elevator
        while (
                isMoving && 
                (
                    playerCharacter.getMovementHandler.getFlag_currentGroundTransform == null || 
                    playerCharacter.getMovementHandler.getFlag_currentGroundTransform 
                    == col.transform))
        {
            while (isMoving)
            {
                // Direction comes from the platform's movement between consecutive frames; on the
                // first frame there is no previous position, so the direction stays zero.
                if(lastNodePosition != Vector3.zero)
                {
                    platformMovementDirection = (elevatorPlatform.transform.position - lastNodePosition).normalized;
                }
                lastNodePosition = elevatorPlatform.transform.position;

                if (!didBoostJump)
                {
                    if(objectSnapper != null ||
                        playerCharacter.getMovementHandler.getFlag_currentGroundTransform == col.transform)
                    {
                        if (!registeredJumpDelegate)
                        {
                            // The jump delegate is hooked once: when the player is snapped to the
                            // snapper, or, with no snapper, when the player is grounded on this
                            // collider.
                            if ((objectSnapper != null && objectSnapper.isPlayerSnapped) ||
                                (objectSnapper == null && playerCharacter.getMovementHandler.getFlag_currentGroundTransform == col.transform))
                            {
                                Character_CustomModule_PlayerController.playerCharacter.getDelegates.delegate_onJump += OnPlayerJump;

                                registeredJumpDelegate = true;
                            }
                        }

                        // A jump seen after hooking is applied only after the end of the current
                        // frame.
                        if(registeredJumpDelegate && boostPlayerJump)
                        {
                            boostPlayerJump = false;

                            // final add force
                            
                            yield return new WaitForEndOfFrame();
                            // The impulse is the platform's unit direction times jumpBoostPower,
                            // so with the default 5 a platform rising straight up adds an upward
                            // impulse of 5.
                            Character_CustomModule_PlayerController.playerCharacter.getRigidBody.AddForce( platformMovementDirection *jumpBoostPower, ForceMode.Impulse );
                            break;
                        }
                        else if(registeredJumpDelegate)
                        {
                            // Once hooked, leaving the snapper or this collider ends the inner
                            // loop without a boost.
                            if ((objectSnapper != null && !objectSnapper.isPlayerSnapped) ||
                                (objectSnapper == null && playerCharacter.getMovementHandler.getFlag_currentGroundTransform != col.transform))
                            {
                                break;
                            }
                        }
                    }
                }

                yield return null;
            }

            yield return null;
        }

        // unregister event
        registeredJumpDelegate = false;
        boostPlayerJump = false;
        // The delegate is unhooked on every exit, and jumpBoosterRoutine is cleared so the
        // isMoving setter can start a new booster on the next trip.
        Character_CustomModule_PlayerController.playerCharacter.getDelegates.delegate_onJump -= OnPlayerJump;
        jumpBoosterRoutine = null;
    }

    private void OnPlayerJump()
    {
        // Only raises a flag; JumpBooster reads it on its next frame.
        boostPlayerJump = true;
    }
}
