/*
 * Drives the player's vertical camera peek and horizontal look-ahead each frame through
 * ProCamera2D. Update stops on a missing owner or a hard input block, then runs its steps in
 * order. HandleHeightLooking adds a "Look" camera offset once a held look input outlasts a delay,
 * and HandleLookReset removes it when the player moves, leaves the ground or releases the input.
 * HandleSmoothnessReset eases vertical smoothness back, HandleAnimator mirrors the input to an
 * animator float, and UpdateCameraTargetOffset slides the target's x offset toward the facing
 * side. didMoveCamera, cameraOrderTime and cameraControlDelay carry state between these steps.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

[CreateAssetMenu(menuName = "Data/Character/Custom Module/Player/Camera Height Controller")]
public class Character_CustomModule_Player_CameraHeightController : Character_CustomModule
{
    [SerializeField]
    private float tiltSensitivity = 4f;

    [SerializeField]
    private float cameraOffSetLowerLimit = 1f;
    [SerializeField]
    private float cameraOffSetUpperLimit = 4f;

    [SerializeField]
    private float cameraSmoothness = 0.1f;

    [SerializeField]
    private float responseDelayTime = 0.3f;

    public bool enableHeightSmoothnessControl = true;



    public static float getCameraTargetDefaultXOffset { get { return 0.75f; } }
    [SerializeField]
    private string animatorParam = "Look Height";
    private string lookInputName = "LookHeight";

    private int cameraTargetDirection = 1;
    private float lastAppliedDirection;

    private float cameraOffsetUpdateTime;

    /// <summary>
    /// -1 means no look input is pending; otherwise it holds the time the current held input began.
    /// </summary>
    private float cameraOrderTime = -1;

    private Character_CustomModule_PlayerController playerController;

    private ProCamera2D proCam;
    private Animator ownerAnimator;
    private CharacterMovementHandler movementHandler;

    private float cameraSmoothness_initial;
    private float cameraControlDelay;
    private bool didMoveCamera;

    /// <summary>
    /// Counters changed by SetLookHeightAbility; a direction is blocked only while its counter is
    /// below zero, so both directions start allowed at 0.
    /// </summary>
    private int enableLookHeight_up;
    private int enableLookHeight_down;

    /// <summary>
    /// Refreshed every frame the owner cannot control, so the responseDelayTime checks measure time
    /// since control came back.
    /// </summary>
    private float lastCharacterCanControlTime;

    protected override void Start()
    {
        proCam = ProCamera2D.Instance;
        movementHandler = _owner.getMovementHandler;
        ownerAnimator = _owner.getCharacterAnimator;
        // Kept so HandleSmoothnessReset can restore it after a look ends.
        cameraSmoothness_initial = proCam.VerticalFollowSmoothness;

        _owner.getDelegates.delegate_onFacingDirectionChange += OnNewFacingDirection;

        GUI_ControlPanel.instance.delegate_onGamePause += OnGamePause;
    }

    public override void Update()
    {
        if(_owner == null) { return; }

        // The controller singleton is fetched lazily and the frame ends there, so the steps below
        // start one frame later.
        if(playerController == null) { playerController = Character_CustomModule_PlayerController.instance;return; }
        if (playerController.hardBlockInput) { return; }

        if (_owner.canControl == false)
        {
            lastCharacterCanControlTime = Time.time;
        }

        HandleHeightLooking();
        HandleLookReset();
        HandleSmoothnessReset();
        HandleAnimator();

        UpdateCameraTargetOffset();
    }

    private void UpdateCameraTargetOffset()
    {
        if (Time.time < cameraOffsetUpdateTime && !movementHandler.isMoving) { return; }
        if (proCam.CameraTargets[0].TargetOffset.x == getCameraTargetDefaultXOffset * cameraTargetDirection) { return; }
        // Speed grows with time since the facing change and gets 4 extra while moving: 0.5 s after
        // a turn, standing still, the offset moves (0.5 + 1) * deltaTime per frame toward ±0.75.
        float moveSpeed = (Time.time - cameraOffsetUpdateTime + 1 + (movementHandler.isMoving ? 4 : 0)) * Time.deltaTime;
        if (moveSpeed < 0) { return; }
        proCam.CameraTargets[0].TargetOffset = new Vector2(Mathf.MoveTowards(proCam.CameraTargets[0].TargetOffset.x, getCameraTargetDefaultXOffset * cameraTargetDirection, moveSpeed), proCam.CameraTargets[0].TargetOffset.y);

    }

    private void OnNewFacingDirection(int newDirection)
    {
        cameraTargetDirection = newDirection;
        cameraOffsetUpdateTime = Time.time;
    }

    private void HandleAnimator()
    {
        if (!ownerAnimator.isActiveAndEnabled) { return; }

        float input = RewiredInputAdapter.GetAxis(lookInputName);

        // Dead zone: axis values within ±0.5 count as no input.
        if (input < 0.5f && input > -0.5f)
        {
            input = 0;
        }

        // A blocked direction returns early, leaving the animator's current value in place.
        if (input > 0 && enableLookHeight_up <0) { return; }

        if (input < 0 && enableLookHeight_down <0) { return; }

        // Shortly after regaining control, or while input is blocked or inactive, the animator is
        // driven back to neutral.
        if(Time.time - lastCharacterCanControlTime < responseDelayTime || playerController.hardBlockInput || !playerController.inputActive) { input = 0; }

        if (ownerAnimator.GetFloat(animatorParam) != input)
        {
            ownerAnimator.SetFloat(animatorParam, input);
        }
    }

    private void HandleLookReset()
    {
        if (didMoveCamera == false) { return; }

        // Any one condition ends the look; release is an exact zero check on the raw axis, not the
        // ±0.5 dead zone.
        if (_owner.getMovementHandler.isMoving || (RewiredInputAdapter.GetAxis(lookInputName) == 0) || _owner.getMovementHandler.getOnGround == false || Time.time - lastCharacterCanControlTime < responseDelayTime)
        {
            proCam.RemoveCameraOffset("Look");
            cameraControlDelay = 0; 
            // Zero smoothness snaps the camera back; HandleSmoothnessReset then eases it up to the
            // initial value at 0.6 per second.
            proCam.VerticalFollowSmoothness = 0f;
            didMoveCamera = false;
            cameraOrderTime = -1;
        }
    }

    private void HandleSmoothnessReset()
    {
        if(enableHeightSmoothnessControl == false) { return; }
        if(didMoveCamera == false && proCam.VerticalFollowSmoothness != cameraSmoothness_initial)
        {
            proCam.VerticalFollowSmoothness = Mathf.MoveTowards(proCam.VerticalFollowSmoothness, cameraSmoothness_initial, 0.6f * Time.deltaTime);
        }
        
    }

    private void HandleHeightLooking()
    {
        if(playerController.inputActive == false) { return; }
        if (Time.time - lastCharacterCanControlTime < responseDelayTime) { return; }
        if (_owner.getMovementHandler.isMoving || _owner.getMovementHandler.getOnGround == false) { return; }

        float input = RewiredInputAdapter.GetAxis(lookInputName);

        if (didMoveCamera == false)
        {
            if (input != 0)
            {
                if (cameraOrderTime == -1)
                {
                    cameraOrderTime = Time.time;
                }

                // The look input must be held for responseDelayTime before ramping begins.
                if (Time.time < cameraOrderTime + responseDelayTime) { return; }

            }
            else
            {
                if (cameraOrderTime != -1)
                {
                    cameraOrderTime = -1;
                }
            }
        }
        else
        {
            if(input == 0 && cameraOrderTime != -1)
            {
                cameraOrderTime = -1;
            }
        }


        if (input < 0.5f && input > -0.5f)
        {
            return;
        }

        if (input > 0 && enableLookHeight_up < 0) { return; }

        if (input < 0 && enableLookHeight_down < 0) { return; }

        // Ramps from 0 to 1; with full input and tiltSensitivity 4 it reaches 1 after 0.25 s. It
        // returns to 0 only when the look ends or the game pauses.
        cameraControlDelay = Mathf.Clamp(cameraControlDelay + (Mathf.Abs(input) * tiltSensitivity) * Time.deltaTime, 0, 1);
        // A new offset is applied on the first look or when the input value differs from the one
        // last applied.
        if (didMoveCamera == false || input != lastAppliedDirection)
        {
            if (cameraControlDelay == 1)
            {
                didMoveCamera = true;
                lastAppliedDirection = input;
                proCam.VerticalFollowSmoothness = cameraSmoothness;
                // Either direction sets an upward offset: cameraOffSetUpperLimit for positive
                // input, cameraOffSetLowerLimit for negative, each multiplied by Vector2.up.
                proCam.SetCameraOffset(Vector2.up * (input > 0 ? cameraOffSetUpperLimit : cameraOffSetLowerLimit), "Look");
            }
        }
    }



    public void SetLookHeightAbility(bool canLookUp, bool canLookDown)
    {
        // Each call moves each counter by one, so a false call must be matched by a true call to
        // lift the block.
        enableLookHeight_up += canLookUp ? 1 : -1;
        enableLookHeight_down += canLookDown ? 1 : -1;
    }


    private void OnGamePause(bool isPause)
    {
        // Only pausing resets; the counters return to 0 and any active look is dropped.
        if (isPause == false) { return; }

        enableLookHeight_up = 0;
        enableLookHeight_down = 0;
        proCam.RemoveCameraOffset("Look");
        cameraControlDelay = 0;
        proCam.VerticalFollowSmoothness = 0f;
        didMoveCamera = false;


    }
}
