/*
 * A spline node the player can pull with the absorb ability: it is pulled away from the player's
 * side, held, shaken, then snapped back with a springy overshoot. OnAbsorb picks leftTopTarget or
 * rightBottomTarget from the player's position (y for Vertical, x for Horizontal), disables
 * absorbing, fires invokeOnPull and starts HandleMovement, after delayBeforePulling when that is
 * positive. HandleMovement eases node to the target, shakes it during the last second of
 * delayBeforeReturning, then accelerates it back to originPoint while JumpBooster lets a player
 * standing on objectSnapper gain an impulse by jumping. Finally NegateReturnAcceleration
 * overshoots past the origin and settles.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;




public class Prototype_NerveRootPullable : MonoBehaviour, IAbsorbable
{
    #region PRIVATE DATA

    [SerializeField]
    [Tooltip("Pull priority (higher is more important)")]
    private int pullPriority;
    [SerializeField]
    [Tooltip("Node in spline to move")]
    private Transform node;
    [SerializeField]
    [Tooltip("target position to move the node to when pulled. Left target when horizontal, top target when vertical.")]
    private Transform leftTopTarget;
    [SerializeField]
    [Tooltip("target position to move the node to when pulled. Right target when horizontal, bottom target when vertical.")]
    private Transform rightBottomTarget;
    [SerializeField]
    private float speed;
    [SerializeField]
    [Tooltip("If this is bigger than 0, will wait before launching the player.")]
    private float delayBeforePulling;
    [SerializeField]
    private UnityEvent invokeOnPull;
    [Space, Header("Audio")]
    [SerializeField]
    private Profile_SoundEffect SEP_OnPulled;
    [SerializeField]
    private Profile_SoundEffect SEP_OnShake;
    [SerializeField]
    private Profile_SoundEffect SEP_OnReturn;
    [Space]
    [SerializeField]
    private Gameplay_MovingPlatform_ObjectSnapper objectSnapper;
    [SerializeField]
    float jumpBoostPower = 5f;
    [SerializeField]
    float jumpBoostTimer = 0.9f;

    /// <summary>
    /// Set by OnPlayerJump and read by JumpBooster; stopPlayerJumpBoosting lets HandleMovement end
    /// the boost window once the return finishes.
    /// </summary>
    bool boostPlayerJump = false;
    bool stopPlayerJumpBoosting = false;
    /// <summary>
    /// Point the node eases toward; OnAbsorb sets it before any movement coroutine starts.
    /// </summary>
    Vector3 currentPullTarget;
    CharacterHandler player;
    int pullStage;

    enum Directionality
    {
        Vertical,
        Horizontal
    }

    [SerializeField]
    Directionality direction = Directionality.Horizontal;

    /// <summary>
    /// World position of node captured in Start; the return and overshoot phases all aim at it, so
    /// node must be at rest when Start runs.
    /// </summary>
    Vector3 originPoint;


    #region Movement

    [SerializeField]
    float delayBeforeReturning = 2f;
    bool shouldReturn = false;
    Vector3 moveVelocity = Vector3.zero;


    #endregion





    #region Absorb

    [SerializeField]
    private float absorbableRadius = 0.8f;
    [SerializeField]
    private Transform absorbTransform = null;
    [SerializeField]
    private Renderer absorbableRenderer = null;
    [SerializeField]
    private GameObject[] absorbableAdditionals = null;
    [SerializeField]
    private GameObject onAbsorbableTargetableGraphic = null;

    public bool IsAbsorbEnabled => isAbsorbEnabled;
    private bool isAbsorbEnabled = true;



    /// <summary>
    /// Explicit interface member, so the radius is only reachable through an IAbsorbable reference.
    /// </summary>
    float IAbsorbable.GetAbsorbableRadius => absorbableRadius;
    public AbsorbableLockedDirection GetAbsorbableLockedDirection => AbsorbableLockedDirection.None;
    public float GetAbsorbableLockedAngle => 35f;
    public int GetAbsorbablePriority => pullPriority;
    public float AbsorbableEmissionMultiplier { get; set; }
    public Vector3 GetAbsorbableMarkerOffset => Vector3.zero;
    /// <summary>
    /// Falls back to this object's transform when no absorbTransform is assigned.
    /// </summary>
    public Transform GetAbsorbableTransform => absorbTransform != null ? absorbTransform : transform;
    public Material GetAbsorbableMaterial => absorbableRenderer.material;
    public GameObject[] GetAbsorbableAdditionals => absorbableAdditionals;
    public GameObject OnAbsorbableTargetableGraphic => onAbsorbableTargetableGraphic;
    public bool IsAbsorbProtected { get; set; } = false;
    public MarkerType GetMarkerType => MarkerType.Invisible;

    #endregion

    #endregion PRIVATE DATA






    void Start()
    {
        player = Character_CustomModule_PlayerController.playerCharacter;
        originPoint = node.transform.position;

        AbsorbInit();
    }

    /// <summary>
    /// Used by OnAbsorb when delayBeforePulling is positive; the pull sound plays after the wait,
    /// not at the moment of absorbing.
    /// </summary>
    private IEnumerator DelayedHandleMovement()
    {
        yield return new WaitForSeconds(delayBeforePulling);
        SEP_OnPulled.PlayAtOrigin(transform);
        StartCoroutine(HandleMovement());
    }

    [SerializeField]
    float pulltowardsTargetSpeed = 6f;

    [SerializeField]
    Vector2 preReturnShakeDistance = new Vector2(0.1f, 0.05f);

    [SerializeField]
    float preReturnShakeSpeed = 40f;

    [SerializeField]
    float returnAccelerationSpeed = 12f;
    Coroutine negateReturnAccelerationCoroutine = null;
    [SerializeField]
    float negateAcceleration = 15f;

    IEnumerator HandleMovement()
    {
        // A new pull cancels a still-running overshoot so the two coroutines don't both write
        // node.position.
        if (negateReturnAccelerationCoroutine != null)
        {
            StopCoroutine(negateReturnAccelerationCoroutine);
            negateReturnAccelerationCoroutine = null;
        }

        while (true)
        {
            // Moves a fixed fraction of the remaining gap each frame, an ease-out: at 60 fps with
            // speed 6 that is 10 percent per frame. Lerp clamps the factor to 1, so a frame longer
            // than 1/6 s snaps straight to the target.
            node.position = Vector3.Lerp(node.position, currentPullTarget, pulltowardsTargetSpeed * Time.deltaTime);

            // The ease-out only approaches the target, so the loop exits within 0.01 units
            // instead.
            if (Vector3.Distance(node.position, currentPullTarget) <= 0.01f)
                break;

            yield return null;
        }

        #region Pre Return Sake
        if (delayBeforeReturning > 0)
        {
            // Shake sign: +1 when the target is right of the origin, otherwise -1, which includes
            // vertical pulls with equal x.
            int dir = (currentPullTarget.x > originPoint.x) ? 1 : -1;
            float waitTime = delayBeforeReturning;
            float startTime = Time.time;
            Vector3 pos = node.position;
            bool playShakeSound = true;

            while (waitTime > 0f)
            {
                waitTime -= Time.deltaTime;

                if (waitTime < 1f)
                {
                    // Amplitude grows with time spent in the last second and is capped at y: with
                    // the defaults 0.1 and 0.05, waitTime 0.7 gives 0.03 and anything at or below
                    // 0.5 gives 0.05.
                    float offset = Mathf.Min((1f - waitTime) * preReturnShakeDistance.x, preReturnShakeDistance.y);

                    if (playShakeSound)
                    {
                        SEP_OnShake.PlayAtOrigin(transform);
                        playShakeSound = false;
                    }

                    // Oscillates only on x around the position held at the target, at
                    // preReturnShakeSpeed radians per second; y and z stay fixed.
                    node.position = new Vector3(pos.x + (Mathf.Sin((Time.time - startTime) * preReturnShakeSpeed) * offset * dir),
                        pos.y, pos.z);
                }

                yield return null;
            }
        }
        #endregion

        #region Post Return Launch
        // Initial speed is three frames' worth of acceleration, and each loop frame then adds
        // returnAccelerationSpeed * deltaTime. At 60 fps it starts at 0.6 and reaches about 12.6
        // after one second.
        float pullBackSpeed = returnAccelerationSpeed * 3f * Time.deltaTime;
        // Unit direction from origin toward the pull target, flipped for the overshoot so the node
        // springs past the origin on the far side.
        Vector3 negateVector = (currentPullTarget - originPoint).normalized;

        // Runs alongside the return so a snapped player can jump off the moving node.
        StartCoroutine(JumpBooster());

        while (true)
        {
            pullBackSpeed += returnAccelerationSpeed * Time.deltaTime;
            Vector3 newTargetPosition = Vector3.MoveTowards(node.position, originPoint, pullBackSpeed * Time.deltaTime);
            node.position = newTargetPosition;

            if (Vector3.Distance(node.position, originPoint) <= 0.01f)
                break;

            yield return null;
        }

        // Ends the jump-boost window on JumpBooster's next frame.
        stopPlayerJumpBoosting = true;
        // Hands the final return speed to the overshoot and keeps the handle so a new pull can
        // stop it.
        negateReturnAccelerationCoroutine = StartCoroutine(NegateReturnAcceleration(pullBackSpeed, negateVector * -1f));

        // Pulling is re-enabled on reaching the origin, while the overshoot may still be running.
        isAbsorbEnabled = true;
        Character_CustomModule_Player_Absorb.UpdateAbsorbableVisual(this, GetAbsorbableMaterial, absorbableAdditionals, IsAbsorbEnabled, IsAbsorbProtected);
        #endregion
    }

    IEnumerator JumpBooster()
    {
        stopPlayerJumpBoosting = false;

        bool didBoostJump = false;
        bool registeredJumpDelegate = false;
        // Boost window length in seconds, counted down each frame.
        float boostTime = jumpBoostTimer;
        Vector2 platformMovementDirection = Vector2.zero;
        Vector3 lastNodePosition = Vector3.zero;

        while (boostTime > 0f)
        {
            // Vector3.zero marks the first frame, when there is no previous position; the
            // direction keeps only x and y of the node's frame-to-frame movement.
            if (lastNodePosition != Vector3.zero)
                platformMovementDirection = (node.position - lastNodePosition).normalized;

            lastNodePosition = node.position;

            if (!didBoostJump && objectSnapper != null)
            {
                // Subscribes to the player's jump once, on the first frame the player is snapped
                // to the platform.
                if (!registeredJumpDelegate && objectSnapper.isPlayerSnapped)
                {
                    player.getDelegates.delegate_onJump += OnPlayerJump;
                    registeredJumpDelegate = true;
                }

                // Leaving the platform after subscribing closes the window without a boost.
                if (registeredJumpDelegate && !objectSnapper.isPlayerSnapped)
                    break;

                if (registeredJumpDelegate && boostPlayerJump)
                {
                    // No boost while the node moves straight down; the window closes either way
                    // once a jump is seen.
                    if (platformMovementDirection != Vector2.down)
                    {
                        // Boosts only when the player gives no horizontal move order or moves the
                        // same way as the node horizontally; for example, moving left while the
                        // node goes right gets no impulse.
                        if (player.moveOrderDirection == 0 ||
                            player.moveOrderDirection > 0 && platformMovementDirection.x > 0f ||
                            player.moveOrderDirection < 0 && platformMovementDirection.x < 0f)
                        {
                            player.getRigidBody.AddForce(platformMovementDirection * jumpBoostPower, ForceMode.Impulse);
                            break;
                        }
                    }

                    break;
                }
            }

            boostTime -= Time.deltaTime;
            // Zeroes the remaining time so the loop ends, and clears the flag for the next return.
            if (stopPlayerJumpBoosting)
            {
                boostTime = 0f;
                stopPlayerJumpBoosting = false;
            }

            yield return null;
        }

        registeredJumpDelegate = false;
        boostPlayerJump = false;
        // Unsubscribing runs unconditionally; removing a handler that was never added leaves a C#
        // delegate unchanged.
        player.getDelegates.delegate_onJump -= OnPlayerJump;
    }

    void OnPlayerJump()
    {
        boostPlayerJump = true;
    }

    /// <summary>
    /// The speed decays toward zero at returnAccelerationSpeed * negateAcceleration per second (180
    /// with defaults) while the target sits negateVector * speed past the origin. For example, a
    /// start speed of 12 falls to 0 in about 0.067 s, after which the target is originPoint and the
    /// node creeps back at the 0.5 floor.
    /// </summary>
    IEnumerator NegateReturnAcceleration(float currentAcceleration, Vector3 negateVector)
    {
        while (true)
        {
            currentAcceleration = Mathf.MoveTowards(currentAcceleration, 0f, returnAccelerationSpeed *
                negateAcceleration * Time.deltaTime);

            node.position = Vector3.MoveTowards(node.position, originPoint + (negateVector * currentAcceleration),
                Mathf.Max(currentAcceleration, 0.5f) * Time.deltaTime);

            // The test follows the move, so the first step, taken from within 0.01 of the origin,
            // runs before any exit check.
            if (Vector3.Distance(node.position, originPoint) <= 0.01f)
                break;

            yield return null;
        }

        negateReturnAccelerationCoroutine = null;
    }

    /// <summary>
    /// Waits delayBeforeReturning, then points currentPullTarget at originPoint, sets shouldReturn
    /// and plays the return sound.
    /// </summary>
    IEnumerator ReturnToOrigin()
    {
        yield return new WaitForSeconds(delayBeforeReturning);
        currentPullTarget = originPoint;
        shouldReturn = true;
        SEP_OnReturn.PlayAtOrigin(transform);
    }



    #region ABSORB CONFIG
    public void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        // Distance in the XY plane only, since both positions convert to Vector2; a pull needs
        // more than 1.15 units.
        float dist = Vector2.Distance(player.transform.position, transform.position);

        switch (direction)
        {
            // Vertical: a player above pulls toward leftTopTarget, one below toward
            // rightBottomTarget.
            case Directionality.Vertical:
                #region Vertical / Absorb
                if (player.transform.position.y > transform.position.y && dist > 1.15f && leftTopTarget != null)
                {
                    currentPullTarget = leftTopTarget.position;
                    isAbsorbEnabled = false;
                    Character_CustomModule_Player_Absorb.UpdateAbsorbableVisual(this, GetAbsorbableMaterial, absorbableAdditionals, IsAbsorbEnabled, IsAbsorbProtected);
                    invokeOnPull.Invoke();

                    if (delayBeforePulling > 0f)
                        StartCoroutine(DelayedHandleMovement());
                    else
                    {
                        SEP_OnPulled.PlayAtOrigin(transform);
                        StartCoroutine(HandleMovement());
                    }
                }
                else if (player.transform.position.y < transform.position.y && dist > 1.15f && rightBottomTarget != null)
                {
                    currentPullTarget = rightBottomTarget.position;
                    isAbsorbEnabled = false;
                    Character_CustomModule_Player_Absorb.UpdateAbsorbableVisual(this, GetAbsorbableMaterial, absorbableAdditionals, IsAbsorbEnabled, IsAbsorbProtected);
                    invokeOnPull.Invoke();


                    if (delayBeforePulling > 0f)
                        StartCoroutine(DelayedHandleMovement());
                    else
                    {
                        SEP_OnPulled.PlayAtOrigin(transform);
                        StartCoroutine(HandleMovement());
                    }
                }
                #endregion
                break;

            // Horizontal: a player to the left pulls toward leftTopTarget, one to the right toward
            // rightBottomTarget.
            case Directionality.Horizontal:
                #region Horizontal / Absorb
                float distance = Vector3.Distance(player.transform.position, transform.position);

                if (player.transform.position.x < transform.position.x && dist > 1.15f && leftTopTarget != null)
                {
                    currentPullTarget = leftTopTarget.position;
                    isAbsorbEnabled = false;
                    Character_CustomModule_Player_Absorb.UpdateAbsorbableVisual(this, GetAbsorbableMaterial, absorbableAdditionals, IsAbsorbEnabled, IsAbsorbProtected);
                    invokeOnPull.Invoke();


                    if (delayBeforePulling > 0f)
                        StartCoroutine(DelayedHandleMovement());
                    else
                    {
                        SEP_OnPulled.PlayAtOrigin(transform);
                        StartCoroutine(HandleMovement());
                    }
                }
                else if (player.transform.position.x > transform.position.x && dist > 1.15f && rightBottomTarget != null)
                {
                    currentPullTarget = rightBottomTarget.position;
                    isAbsorbEnabled = false;
                    Character_CustomModule_Player_Absorb.UpdateAbsorbableVisual(this, GetAbsorbableMaterial, absorbableAdditionals, IsAbsorbEnabled, IsAbsorbProtected);
                    invokeOnPull.Invoke();

                    if (delayBeforePulling > 0f)
                        StartCoroutine(DelayedHandleMovement());
                    else
                    {
                        SEP_OnPulled.PlayAtOrigin(transform);
                        StartCoroutine(HandleMovement());
                    }
                }
                #endregion
                break;

            default:
                Debug.LogError("How did you get here?");
                break;
        }

        // When no branch matched (player too close, level with the node, or target unassigned),
        // isAbsorbEnabled stays true and nothing happens; otherwise the targetable graphic is
        // hidden.
        if (!isAbsorbEnabled && OnAbsorbableTargetableGraphic != null)
            OnAbsorbableTargetableGraphic.SetActive(false);
    }

    public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {

    }

    public void OnAbsorbTargeted(bool isTargeted)
    {

    }

    /// <summary>
    /// Registers with the player's absorb module; Start calls this after capturing originPoint.
    /// </summary>
    public void AbsorbInit()
    {
        Character_CustomModule_Player_Absorb.instance.AbsorbInit(this);
    }
    #endregion
}
