/*
 * Drives a physics projectile through its life: it is prepared, launched, steered each frame, hits
 * something, reacts to the hit, and is then destroyed. LaunchProjectile arms the Rigidbody, and
 * Update runs homing, acceleration, speed limiting, aim assist and falloff on it while counting
 * down the lifetime. Trigger and collision events all go through HitCollider, which filters
 * targets, applies damage through IHitable and then hands over to HandlePostHitBehaviour. Setting
 * totalLifetime is how the projectile schedules its own destruction, and DestroyOnLifetimeOver
 * acts on it. Awake and OnEnable need the GlobalParameters and player parry singletons to exist,
 * because every projectile reacts to the player's parry start and release.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Expects a Rigidbody on the same GameObject; Awake caches it, and almost every method reads it
/// without a null check.
/// </summary>
public class ProjectileHandler : MonoBehaviour
{
    [SerializeField, Range(0f, 1f), Tooltip("Amount heal and breath to give based on a normal parry amount. Set to 1 for the amount to be 100% identical to parry, 0.5 for 50%...")]
    public float parryGainOnHeal;

    [Space, SerializeField]
    private bool enableHomingFactor = false;
    /// <summary>
    /// Used as a target speed in full homing and as a turn rate in units per second in partial
    /// homing; zero turns homing off in HandleHoming.
    /// </summary>
    [SerializeField, Tooltip("How much tilt towards the target will this projectile get over time.")]
    private float homingFactor = 0f;
    /// <summary>
    /// Only used in full homing, as the most the velocity may change per second toward the target.
    /// </summary>
    [SerializeField]
    private float homingAcceleration = 2f;
    /// <summary>
    /// In full homing, this upward push is added only while the target is on the other horizontal
    /// side and the new vertical speed is below half of this value's magnitude.
    /// </summary>
    [SerializeField, Tooltip("How much tilt towards the target will this projectile get over time.")]
    private float homingUpwardMultiplier = 2f;
    /// <summary>
    /// A value of -1 turns off the speed floor used in full homing.
    /// </summary>
    [SerializeField]
    private float minimumHomingVelocity = 0.3f;
    [SerializeField, Tooltip("If checked, the missle movement will be entirly overriten and redone to make the missle fully chase the target.")]
    private bool fullHoming;

    [Space, SerializeField]
    private float accelerationFactor = 0f;

    [SerializeField]
    private float velocityMagnitudeLimit = 0f;

    [Space, SerializeField]
    private float catapultAimAssist = 0f;
    [SerializeField]
    private float catapultAimAssistDistance = 5f;

    [SerializeField]
    private float straightFalloffDistance = -1f;
    [SerializeField]
    private float straightFalloffStrength = 1f;


    [SerializeField]
    private Profile_CombatEffect onHitCombatEffectProfile = null;
    [Space, SerializeField]
    private EffectHandler.CommonSoundData onHitSound = new EffectHandler.CommonSoundData();

    [SerializeField, Tooltip("Set to -1 for infinity.")]
    private float totalLifetime = 10;
    [SerializeField]
    private float postHitLifetime = 5;

    [SerializeField]
    private PostHitBehaviour postHitBehaviour = PostHitBehaviour.Destroy;
    [SerializeField]
    private bool postHitKinematic = false;

    [SerializeField, Tooltip("If checked and the projectile hits a character with an Impale Slot, the OnDeathTransform parent will be transfered to the target.")]
    private bool attachGraphicToTarget = true;

    /// <summary>
    /// If above zero and there is no destroy animation, the object is destroyed this many seconds
    /// after its lifetime ends instead of at once.
    /// </summary>
    [SerializeField]
    private float noAnimationLifetime = 0f;
    [Space, SerializeField]
    private string statePlayedStartup = "";
    [SerializeField]
    private string statePlayedOnDestroy = "";
    [SerializeField]
    private Animator projectileAnimator = null;

    [Space, SerializeField, Tooltip("By default, projectiles are affected by the physical power of the shooter and the weapon power of their weapon.")]
    private bool affectedByCharacterPower = true;
    [SerializeField, Tooltip("By default, projectiles are multiplied by the last Item Animation Event executed by the character.")]
    private bool affectedByLastAEItem = true;

    [SerializeField, Tooltip("Define the carrier of the colliders of this projectile.")]
    private Transform colliderTransform = null;

    [SerializeField]
    private AffectTargets hitableTargets;

    [SerializeField, Tooltip("If checked, onDeathTransform will be disabled on start.")]
    private bool autoDisableOnDeathTransform = true;
    /// <summary>
    /// Seconds before the detached death, ground-below and unparented particle objects are
    /// destroyed.
    /// </summary>
    [SerializeField]
    private float deathTransformLifetime = 10f;

    [SerializeField, Tooltip("Also destroys based on deathTransformLifetime.")]
    private Transform unparentAndStopOnDeath = null;

    [SerializeField]
    private float onHitUnparentLifetime = 3f;

    [SerializeField]
    private OnFlightBehaviour onFlightBehaviour;

    [Space, SerializeField]
    private Transform enableOnReleaseTransform = null;
    [SerializeField]
    private Transform disableOnReleaseTransform = null;

    [SerializeField]
    private Profile_SoundEffect playSEPonAwake = null;

    [Space, SerializeField]
    private Transform onDeathTransform = null;
    [SerializeField]
    private Transform onDeathTransform_groundBelow = null;

    [Space, SerializeField]
    private Transform onHitEnableTransform = null;
    [SerializeField]
    private Transform onHitDisableTransform = null;
    [SerializeField]
    private Transform onHitDestroyTarget = null;
    [SerializeField]
    private float onHitDestroyDelay = 0f;
    [SerializeField]
    private Transform onHitUnparentTarget = null;

    [Space]
    public bool canBeReflected = true;
    [Space, SerializeField]
    private Transform onReflectEnable = null;
    [SerializeField]
    private Transform onReflectDisable = null;

    /// <summary>
    /// Added to the homing target's position, so by default the projectile aims one unit above the
    /// target's pivot.
    /// </summary>
    private Vector3 homingTargetOffset = Vector3.up;
    private Vector3 initialVelocity = Vector3.zero;
    /// <summary>
    /// Time budget in seconds for the upward push in full homing; it is used up only while the
    /// projectile turns back toward a target on the other side.
    /// </summary>
    private float changeSideTime = 0.5f;
    /// <summary>
    /// Filled in Awake from the global frontal ground mask; Impale and PierceCharacters projectiles
    /// stick only to non-trigger colliders on these layers.
    /// </summary>
    private LayerMask stickableMask;

    private List<CharacterHandler> ignoredCharacters = new List<CharacterHandler>();

    /// <summary>
    /// Guards OnCollisionEnter and OnCollisionStay so a solid contact is handled once;
    /// LaunchProjectile clears it, and ImpaleCharacter sets it.
    /// </summary>
    private bool didHitWall = false;

    /// <summary>
    /// Set when a grounded player is hit by a reflectable projectile; the projectile freezes while
    /// the player gets a short window to react before the hit is resumed.
    /// </summary>
    private bool waitingForPlayerHit = false;
    private float waitingForPlayerHit_startTime = 0f;
    private Collider waitingForPlayerHit_collider;
    private Vector3 waitingForPlayerHit_collisionPoint;
    private Vector3 waitingForPlayerHit_storeVelocity;
    private CharacterCombatHandler waitingForPlayerHit_characterCombatHandler;

    private Vector3 launchPosition = Vector3.zero;
    private Transform homingTargetTransform;

    private bool didHitCharacter;

    /// <summary>
    /// Set only when a parry starts while this projectile is moving, so OnPlayerParryEnd deflects
    /// just the projectiles that parry froze.
    /// </summary>
    private bool affectedByParry;
    private bool didConsecutiveReflect;

    /// <summary>
    /// Lowest speed allowed in full homing; it rises to minimumHomingVelocity and never drops
    /// again.
    /// </summary>
    private float minimumMagnitude;

    private bool isImpaling = false;

    private Rigidbody rigidBody;
    private CharacterHandler toHitCharacter;

    /// <summary>
    /// Latches once falloff begins so the distance check is not repeated on later frames.
    /// </summary>
    private bool didStartFalloff = false;

    public delegate void Delegate_OnHit(IHitable target);
    public Delegate_OnHit delegate_onHit = null;

    public Delegate_Simple delegate_onLaunch = null;

    public enum ProjectileMode
    {
        ArmedNDangerous,
        Prepare
    }
    public enum PostHitBehaviour
    {
        Destroy,
        Linger,
        Impale,
        PierceCharacters,
        None,
        DestroyImmidiate
    }
    private enum OnFlightBehaviour
    {
        RotateWithTorque,
        PointToDirection,
        None
    }

    private bool didHit = false;
    private bool isLaunched = false;
    private float launchTime = 0;
    private bool didPlayEffect = false;

    /// <summary>
    /// Captured in Update before hit handling so the hit effect's facing and the stick raycast can
    /// use a direction from before the contact.
    /// </summary>
    private Vector3 lastFrameVelocity;

    #region Get-Set

    public float getLifetime
    {
        get
        {
            return totalLifetime;
        }
    }
    public void SetLifetime(float newLifetimeAmount)
    {
        totalLifetime = newLifetimeAmount;
    }

    public PostHitBehaviour setNewPostHitBehaviour
    {
        set
        {
            postHitBehaviour = value;
        }
    }

    public Transform getColliderTransform
    {
        get
        {
            return colliderTransform;
        }
    }
    
    public bool getAffectedByCharacterPower
    {
        get
        {
            return affectedByCharacterPower;
        }
    }
    public bool getAffectedByLastAEItem
    {
        get
        {
            return affectedByLastAEItem;
        }
    }

    /// <summary>
    /// True whenever homingFactor is positive.
    /// </summary>
    private bool showHomingParameters
    {
        get
        {
            return homingFactor > 0f;
        }
    }

    public bool getIsImpaling
    {
        get
        {
            return isImpaling;
        }
    }

    public Rigidbody getRigidbody
    {
        get
        {
            return rigidBody;
        }
    }

    #endregion

    #region Mode

    /// <summary>
    /// Prepare makes HitCollider ignore every contact; ArmedNDangerous lets hits through.
    /// </summary>
    ProjectileMode currentMode;
    #endregion

    #region Flight Method

    [Serializable]
    public class LaunchParameters
    {
        [Serializable]
        public enum ProjectileFlightMethod
        {
            Catapult,
            Straight
        }
        public ProjectileFlightMethod projectileFlightMethod;

        public float catapultShootAngle = 65;
        public float straightSpeed = 8;
    }

    ProjectileHandler.LaunchParameters.ProjectileFlightMethod currentFlightMethod;

    #endregion
    #region Unity Methods
    /// <summary>
    /// Only sets currentMode to Prepare; the Rigidbody becomes kinematic only when SetMode is
    /// called.
    /// </summary>
    void Awake()
    {
        rigidBody = GetComponent<Rigidbody>();
        currentMode = ProjectileMode.Prepare;

        stickableMask = GlobalParameters.instance.getFrontalGroundMask;

        // Hidden here so it can be shown later, after a hit, by SafeOnDeathTransformParenting.
        if (onDeathTransform != null && autoDisableOnDeathTransform)
            onDeathTransform.gameObject.SetActive(false);

        if (enableOnReleaseTransform != null)
            enableOnReleaseTransform.gameObject.SetActive(false);

        if (onReflectEnable != null)
            onReflectEnable.gameObject.SetActive(false);

        if (projectileAnimator != null && statePlayedStartup != "")
        {
            projectileAnimator.Play(statePlayedStartup);
        }
        if (playSEPonAwake != null)
        {
            playSEPonAwake.PlayAtOrigin(transform);
        }
    }

    private void OnEnable()
    {
        // Every enabled projectile subscribes, so every projectile in the scene reacts to any
        // player parry, wherever it is.
        Character_CustomModule_Player_Parry.instance.delegate_onParryStart += OnPlayerParryStart;
        Character_CustomModule_Player_Parry.instance.delegate_onParryRelease += OnPlayerParryEnd;
    }

    private void OnDisable()
    {
        ClearDelegates();
    }

    private void OnDestroy()
    {
        // Reparents the death graphic only after a real hit while the projectile is parented,
        // which happens after ImpaleCharacter; a projectile that reflected again skips this.
        if(didConsecutiveReflect == false)
            if (didHit && onDeathTransform != null)
                if (attachGraphicToTarget)
                    if (transform.parent != null)
                        EffectHandler.instance.StartCoroutine(SafeOnDeathTransformParenting(transform.parent));

        ClearDelegates();
    }
    /// <summary>
    /// Detaches the graphic first so it survives this object's destruction, then waits one frame
    /// before attaching it to the target. Unity's null comparison catches a target or graphic
    /// destroyed in the meantime; if the target parent is gone, the graphic is destroyed.
    /// </summary>
    IEnumerator SafeOnDeathTransformParenting(Transform targetParent)
    {
        onDeathTransform.parent = null;
        yield return null;
        if (onDeathTransform == null)
            yield break;

        if(targetParent == null)
        {
            Destroy(onDeathTransform.gameObject);
            yield break;
        }
        onDeathTransform.parent = targetParent;
        onDeathTransform.gameObject.SetActive(true);
        Destroy(onDeathTransform.gameObject, deathTransformLifetime);
    }
    /// <summary>
    /// Called from both OnDisable and OnDestroy; removing a handler that is not subscribed has no
    /// effect on C# delegates, so running it twice does no harm.
    /// </summary>
    void ClearDelegates()
    {
        Character_CustomModule_Player_Parry.instance.delegate_onParryStart -= OnPlayerParryStart;
        Character_CustomModule_Player_Parry.instance.delegate_onParryRelease -= OnPlayerParryEnd;
        // Only set by ImpaleCharacter, so the dash handler is removed only when the projectile
        // impaled someone.
        if(registeredDelegateOnCharacter != null)
            registeredDelegateOnCharacter.getDelegates.delegate_onDashExecution -= OnDash;
    }
    /// <summary>
    /// Order matters: the steering steps change velocity before lastFrameVelocity is stored, and
    /// the delayed player hit is resumed last so it can use that stored velocity.
    /// </summary>
    void Update()
    {
        LookatVelocityDirection();
        DestroyOnLifetimeOver();
        if (!didHit && currentMode == ProjectileHandler.ProjectileMode.ArmedNDangerous)
        {
            // Pulls an armed projectile back onto the z = 0 plane at 2 units per second; for
            // example a z of 1 reaches 0 in half a second.
            if (transform.position.z != 0)
            {
                transform.position = new Vector3(transform.position.x, transform.position.y, Mathf.MoveTowards(transform.position.z, 0, 2 * Time.deltaTime));
            }
        }

        // Acceleration and the speed cap also depend on this flag, not only homing.
        if (enableHomingFactor)
        {
            HandleHoming();
            HandleAcceleration();
            HandleVelocityLimitation();
        }

        CatapultAimAssist();
        HandleStraightFalloff();

        lastFrameVelocity = rigidBody.velocity;

        HandleWaitForPlayerHit();
    }
    /// <summary>
    /// Bends descending catapult shots toward a point half a unit above the player. With
    /// catapultAimAssistDistance 5 and the player 2 units away horizontally, the multiplier is 1 -
    /// 2/5 = 0.6. The added velocity scales with the current fall speed, so a faster drop bends
    /// harder.
    /// </summary>
    void CatapultAimAssist()
    {
        if (catapultAimAssist == 0)
            return;
        if (isLaunched == false)
            return;
        if (currentFlightMethod != LaunchParameters.ProjectileFlightMethod.Catapult)
            return;

        if(owner != null)
            if (owner.getIsPlayer)
                return;

        // Acts only once the arc is at its top or falling.
        if (rigidBody.velocity.y > 0)
            return;
        Vector3 targetPosition = Character_CustomModule_PlayerController.playerCharacter.transform.position;
        float xDistance = Mathf.Abs(targetPosition.x - transform.position.x);

        if (xDistance > catapultAimAssistDistance)
            return;


        float aimAssistMultiplier = 1 - (xDistance / catapultAimAssistDistance);

        Vector3 storeVelocity = rigidBody.velocity;
        rigidBody.velocity = rigidBody.velocity + ((targetPosition + Vector3.up * 0.5f) - transform.position).normalized * Mathf.Abs(storeVelocity.y) * catapultAimAssist * aimAssistMultiplier * Time.deltaTime;
    }
    void HandleAcceleration()
    {
        if (!enableHomingFactor)
            return;

        if (accelerationFactor <= 0f)
            return;
        if (!isLaunched)
            return;
        if (fullHoming)
            return;

        // A stopped projectile accelerates straight up, because a zero velocity has no direction.
        Vector3 accelerationDir = rigidBody.velocity.normalized == Vector3.zero ? Vector3.up : rigidBody.velocity.normalized;
        accelerationDir *= accelerationFactor * Time.deltaTime;
        rigidBody.velocity += accelerationDir;
    }
    void HandleVelocityLimitation()
    {
        if (!isLaunched) return;

        if (velocityMagnitudeLimit <= 0f)
            return;
        // Example: with limit 10, a velocity of (12, 5, 0), magnitude 13, is rescaled to 10 along
        // the same direction.
        if (rigidBody.velocity.magnitude < velocityMagnitudeLimit)
            return;

        rigidBody.velocity = rigidBody.velocity.normalized * velocityMagnitudeLimit;
    }
    /// <summary>
    /// Catapult shots never home here; they use CatapultAimAssist instead.
    /// </summary>
    void HandleHoming()
    {
        if (!enableHomingFactor)
            return;

        if (!isLaunched)
            return;
        if (didHit)
            return;
        if (homingTargetTransform == null)
            return;
        if (homingFactor == 0)
            return;
        if (currentFlightMethod == LaunchParameters.ProjectileFlightMethod.Catapult)
            return;


        Vector3 targetDirection = (homingTargetTransform.position + homingTargetOffset) - transform.position;
        Vector3 normalizedTargetDirection = targetDirection.normalized;


        // Full homing replaces the velocity and moves it toward a fixed speed of homingFactor in
        // the target's direction, at most homingAcceleration per second.
        if (fullHoming)
        {
            Vector3 newVelocity = Vector3.MoveTowards(rigidBody.velocity, normalizedTargetDirection * homingFactor, homingAcceleration * Time.deltaTime);

            if(changeSideTime > 0)
                if (newVelocity.y < Mathf.Abs(homingUpwardMultiplier) / 2f)
                    if((normalizedTargetDirection.x > 0 && rigidBody.velocity.x < 0) || (normalizedTargetDirection.x < 0 && rigidBody.velocity.x > 0))
                    {
                        newVelocity += Vector3.up * homingUpwardMultiplier * Time.deltaTime;
                        changeSideTime -= Time.deltaTime;
                    }

            // Example with minimumHomingVelocity 0.3: a first speed of 5 sets the floor to 0.3 and
            // it stays there; a first speed of 0.1 sets the floor to 0.1, and it is recomputed
            // each frame until it reaches 0.3.
            if(minimumHomingVelocity != -1)
            {
                if (minimumMagnitude < minimumHomingVelocity)
                {
                    minimumMagnitude = Mathf.Min(newVelocity.magnitude, minimumHomingVelocity);
                }
                if (newVelocity.magnitude < minimumMagnitude)
                {
                    newVelocity = newVelocity.normalized * minimumMagnitude;
                }
            }

            rigidBody.velocity = newVelocity;
        }
        else
        {
            // Partial homing acts only while the projectile already moves horizontally toward the
            // target. Moving toward the projection onto the target direction removes the sideways
            // part of the velocity, so the projectile also slows as it turns.
            Vector3 currentVelocity = rigidBody.velocity;

            if ((normalizedTargetDirection.x > 0 && currentVelocity.x > 0) || (normalizedTargetDirection.x < 0 && currentVelocity.x < 0))
            {
                rigidBody.velocity = Vector3.MoveTowards(currentVelocity, Vector3.Project(currentVelocity, normalizedTargetDirection), homingFactor * Time.deltaTime);
            }
        }
    }


    /// <summary>
    /// Clearing both fields turns off homing and also the acceleration and speed cap that depend on
    /// enableHomingFactor.
    /// </summary>
    public void DisableHoming()
    {
        enableHomingFactor = false;
        homingFactor = 0f;
    }

    CharacterHandler _owner;
    /// <summary>
    /// Writes the same backing field as the owner property setter.
    /// </summary>
    public void Init(CharacterHandler owner)
    {
        _owner = owner;
    }

    public void SetMode(ProjectileMode mode)
    {
        if (mode == ProjectileMode.Prepare)
        {
            rigidBody.isKinematic = true;
        }
        else if (mode == ProjectileMode.ArmedNDangerous)
        {
            rigidBody.isKinematic = false;
        }

        currentMode = mode;
    }
    /// <summary>
    /// Call after setup: mode, flight method, velocity and launch bookkeeping are all set here. The
    /// mode is switched before the NaN check, so a rejected launch is still armed when it is
    /// destroyed.
    /// </summary>
    public void LaunchProjectile(Vector3 velocity, LaunchParameters.ProjectileFlightMethod flightMethod)
    {
        SetMode(ProjectileMode.ArmedNDangerous);
        currentFlightMethod = flightMethod;

        if (float.IsNaN(velocity.x))
        {
            Destroy(gameObject);
            return;
        }

        if (enableOnReleaseTransform != null)
            enableOnReleaseTransform.gameObject.SetActive(true);
        if (disableOnReleaseTransform != null)
            disableOnReleaseTransform.gameObject.SetActive(false);


        // Cleared so the catapult impulse starts from rest; the resulting speed is velocity
        // divided by mass, for example an impulse of (4, 6, 0) on mass 2 gives (2, 3, 0).
        rigidBody.velocity = Vector3.zero;
        initialVelocity = velocity;

        if(flightMethod == LaunchParameters.ProjectileFlightMethod.Catapult)
        {
            rigidBody.useGravity = true;
            rigidBody.AddForce(velocity, ForceMode.Impulse);
        }
        else if(flightMethod == LaunchParameters.ProjectileFlightMethod.Straight)
        {
            rigidBody.useGravity = false;
            rigidBody.velocity = velocity;
            rigidBody.drag = 0;
        }

        // RotateWithTorque spins the projectile from half the launch vector, and None resets it to
        // no rotation.
        if (onFlightBehaviour == OnFlightBehaviour.RotateWithTorque)
            rigidBody.AddTorque(velocity / 2);
        else if (onFlightBehaviour == OnFlightBehaviour.None)
            transform.eulerAngles = Vector3.zero;

        isLaunched = true;
        launchTime = Time.time;
        launchPosition = transform.position;
        // Reset so a projectile launched again can hit walls and is not stuck waiting for a player
        // hit.
        waitingForPlayerHit = false;
        didHitWall = false;

        delegate_onLaunch?.Invoke();
    }
    /// <summary>
    /// After straightFalloffDistance, gravity is turned on and an extra downward velocity change is
    /// added each frame. ForceMode.VelocityChange ignores mass, so mass scales the drop: mass 2,
    /// strength 1 and a 0.02 s frame give 2·50·1·0.02 = 2 units per second lost per frame.
    /// </summary>
    void HandleStraightFalloff()
    {
        if (isLaunched == false)
            return;
        if (didHit)
            return;
        if (straightFalloffDistance == -1)
            return;
        if (currentFlightMethod != LaunchParameters.ProjectileFlightMethod.Straight)
            return;

        if (didStartFalloff == false)
        {
            if (Vector3.Distance(transform.position, launchPosition) < straightFalloffDistance)
                return;
        }

        if (rigidBody.useGravity == false)
        {
            didStartFalloff = true;
            rigidBody.useGravity = true;
        }

        rigidBody.AddForce(Vector3.down * rigidBody.mass * 50 * straightFalloffStrength * Time.deltaTime, ForceMode.VelocityChange);
    }
    /// <summary>
    /// Points the local up axis along the velocity only while the body is moving under physics and
    /// has not hit anything.
    /// </summary>
    void LookatVelocityDirection()
    {
        if (onFlightBehaviour == OnFlightBehaviour.PointToDirection)
            if (isLaunched)
                if (didHit == false)
                    if (rigidBody.isKinematic == false)
                        transform.up = rigidBody.velocity.normalized;
    }

    public void AbsorbDestroy()
    {
        Destroy(gameObject);
    }
    /// <summary>
    /// Makes the next DestroyOnLifetimeOver call destroy the object at once, skipping any destroy
    /// animation.
    /// </summary>
    public void ProperProjectileDestroy()
    {
        postHitBehaviour = ProjectileHandler.PostHitBehaviour.DestroyImmidiate;
        totalLifetime = 0.01f;
    }
    /// <summary>
    /// Example: after a hit sets the lifetime to 0.01, a 0.016 s frame brings it to -0.006, so it
    /// is set to -1 and destruction starts; later calls return early on -1.
    /// </summary>
    void DestroyOnLifetimeOver()
    {
        if (totalLifetime == -1)
            return;

        totalLifetime -= Time.deltaTime;
        if (totalLifetime <= 0f)
        {
            totalLifetime = -1;

            // Detached to the projectile's parent with its particles stopped, so the effect can
            // fade instead of vanishing with the projectile.
            if(unparentAndStopOnDeath != null)
            {
                unparentAndStopOnDeath.transform.parent = transform.parent;
                unparentAndStopOnDeath.localScale = Vector3.one;

                ParticleSystem particles = unparentAndStopOnDeath.GetComponent<ParticleSystem>();
                if (particles != null)
                    particles.Stop();

                Destroy(unparentAndStopOnDeath.gameObject, deathTransformLifetime);
            }

            if (postHitBehaviour == PostHitBehaviour.DestroyImmidiate)
                Destroy(gameObject);
            else
            {
                if(statePlayedOnDestroy == "" || projectileAnimator == null)
                {
                    if (noAnimationLifetime > 0)
                        Destroy(gameObject, noAnimationLifetime);
                    else
                        Destroy(gameObject);
                }
                else
                {
                    if (projectileAnimator != null)
                    {
                        projectileAnimator.Play(statePlayedOnDestroy);
                        // Updating with zero time applies the Play call now, so the state info
                        // read next is that of the destroy state; destruction is timed 0.1 s
                        // before that state ends.
                        projectileAnimator.Update(0);
                        Destroy(gameObject, projectileAnimator.GetCurrentAnimatorStateInfo(0).length - 0.1f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// LaunchProjectile overwrites launchTime, so this only skips the 0.06 s grace for
    /// non-character hits when called after launch.
    /// </summary>
    public void ArmInstantly()
    {
        launchTime = -1f;
    }

    /// <summary>
    /// Triggers only route props and character hit points to HitCollider; a prop must allow hits
    /// from the owner's side, and a prop hit needs a non-null owner.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (didHit)
            return;

        if (other.CompareTag("Prop"))
        {
            PropHandler propHandler = other.GetComponent<PropHandler>();
            if(propHandler != null)
            {
                if (owner != null)
                {
                    if ((owner.getIsPlayer && propHandler.getCanBeHitByPlayerProjectiles) || (owner.getIsPlayer == false && propHandler.getCanBeHitByEnemyProjectiles))
                        HitCollider(other, other.transform.position, false);
                }
            }
        }
        else if (other.CompareTag("CharacterHitablePoint"))
        {
            Gameplay_HitablePoint hitablePoint = other.GetComponent<Gameplay_HitablePoint>();
            // Skips the shooter's own hit points and any characters set with SetIgnoredHitables.
            if (hitablePoint.getPassHitCharacter != null)
                if (hitablePoint.getPassHitCharacter == _owner)
                    return;
            if (ignoredCharacters.Contains(hitablePoint.getPassHitCharacter))
                return;

            HitCollider(other, other.transform.position, false);
        }
    }
    private void OnCollisionEnter(Collision collision)
    {
        if (didHitWall)
            return;

        // didHitWall becomes true only when HitCollider accepts the contact, so a contact it
        // rejects can be retried while it stays in contact.
        didHitWall = HitCollider(collision.collider, transform.position, false);
    }
    private void OnCollisionStay(Collision collision)
    {
        if (didHitWall)
            return;

        didHitWall = HitCollider(collision.collider, transform.position, false);
    }

    /// <summary>
    /// Returns true once the contact is accepted. Damage, delegates and StopHitting run only on the
    /// first accepted hit, while later accepted contacts still reach HandlePostHitBehaviour. The
    /// resumed flag marks a call from HandleWaitForPlayerHit, which bypasses the waiting guard and
    /// the player reaction window.
    /// </summary>
    bool HitCollider(Collider hittedCollider, Vector3 collisionPoint, bool resumed)
    {
        if (currentMode == ProjectileMode.Prepare)
            return false;

        if (didConsecutiveReflect)
            return false;

        if (waitingForPlayerHit && !resumed)
            return false;

        if (ignoredColliders.Contains(hittedCollider))
            return false;

        bool toImpale = false;
        if (didHit == false)
        {
            if (hittedCollider.CompareTag("CharacterHitablePoint"))
            {
                Gameplay_HitablePoint hitablePoint = hittedCollider.GetComponent<Gameplay_HitablePoint>();
                if(hitablePoint != null)
                {
                    if (hitablePoint.getPassHitCharacter != null)
                    {
                        toHitCharacter = hitablePoint.getPassHitCharacter;

                        if (owner != null)
                            if (toHitCharacter == owner)
                                return false;
                        if (toHitCharacter.getIsAlive == false)
                            return false;

                        if (toHitCharacter.isProtected && toHitCharacter.getIsDashing)
                            return false;

                        if (CombatHandler.CanHitTarget(hitableTargets, _owner != null ? _owner.getIsPlayer : false, toHitCharacter.getIsPlayer) == false)
                            return false;

                        if(postHitBehaviour == PostHitBehaviour.Impale)
                        {
                            // On the first pass a reflectable projectile aimed at the player is
                            // not set to impale, so the player can still react before it sticks.
                            if(toHitCharacter.getIsPlayer == false || canBeReflected == false || (canBeReflected && toHitCharacter && resumed))
                                toImpale = true;
                        }

                        if (canBeReflected)
                        {
                            CharacterCombatHandler combatHandler = toHitCharacter.getCombatHandler;
                            // A target with its own projectile reaction, for example a reflect,
                            // gets the projectile first and can cancel the hit.
                            if (combatHandler.hasOnProjectileHitBehaviour)
                            {
                                combatHandler.FireOnProjectileHitBehaviour(this);
                                if (combatHandler.onProjectileHitBehaviour_blocksHitting)
                                    return false;
                            }
                            else
                            {
                                // A grounded player hit by a reflectable projectile freezes it and
                                // stores its state; HandleWaitForPlayerHit later either resumes
                                // this hit or lets the player's reaction take over.
                                if (toHitCharacter.getIsPlayer && !resumed && toHitCharacter.onGround)
                                {
                                    waitingForPlayerHit = true;
                                    waitingForPlayerHit_startTime = Time.time;
                                    waitingForPlayerHit_characterCombatHandler = combatHandler;
                                    waitingForPlayerHit_collider = hittedCollider;
                                    waitingForPlayerHit_collisionPoint = collisionPoint;
                                    waitingForPlayerHit_storeVelocity = rigidBody.velocity;
                                    rigidBody.isKinematic = true;

                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Any hit that is not on a character hit point is ignored for the first 0.06 s
                // after launch, so the projectile does not collide with things at its spawn point.
                if (Time.time - launchTime < 0.06f)
                    return false;
            }


            rigidBody.useGravity = true;
            // Moved to the Effects layer once it has hit.
            gameObject.layer = LayerMask.NameToLayer("Effects");

            IHitable hitable = hittedCollider.gameObject.GetComponent<IHitable>();
            if (hitable != null)
            {
                // Damage is sent only if at least one power is non-zero; both the impact direction
                // and the hit angle come from the current velocity.
                if (hitPower != 0 || staggerPower != 0 || impactPower != 0)
                {
                    HitParameters hitParameters = new HitParameters();
                    hitParameters.hitter = _owner;
                    hitParameters.hitPower = hitPower;
                    hitParameters.staggerPower = staggerPower;
                    hitParameters.hitImpact = rigidBody.velocity.normalized * impactPower;
                    hitParameters.affectedTargets = hitableTargets;
                    hitParameters.hitAngle = rigidBody.velocity.normalized;
                    hitParameters.givesShortProtection = givesShortProtection;
                    hitParameters.playHitEffect = true;

                    this.HitTarget(hitable, hitParameters);
                    // Stored so the same collider is rejected by the early check on later
                    // contacts.
                    ignoredColliders.Add(hittedCollider);
                }
            }
            // Invoked even when the hit object has no IHitable component, in which case listeners
            // receive null.
            delegate_onHit?.Invoke(hitable);


            StopHitting();
        }

        if (!didPlayEffect)
        {
            didPlayEffect = true;

            // Played only once per projectile; it faces the side given by the last frame's
            // horizontal velocity, 1 for right and -1 otherwise.
            EffectHandler.instance.PlayCombatEffect(onHitCombatEffectProfile, collisionPoint, null, lastFrameVelocity.x > 0 ? 1: -1, true);
        }

        if (toImpale)
            ImpaleCharacter(toHitCharacter, collisionPoint);

        HandlePostHitBehaviour(hittedCollider, collisionPoint);

        return true;
    }

    /// <summary>
    /// Marks the projectile as spent and swaps its hit visuals; it is also called when a parry
    /// starts, without any target. The ground raycast starts 0.3 units above the projectile and
    /// looks 3 units down to place the ground effect on the surface found.
    /// </summary>
    public void StopHitting()
    {
        didHit = true;

        if (onHitDisableTransform != null)
            onHitDisableTransform.gameObject.SetActive(false);
        if (onHitEnableTransform != null)
            onHitEnableTransform.gameObject.SetActive(true);
        if (onHitDestroyTarget != null)
            Destroy(onHitDestroyTarget.gameObject, onHitDestroyDelay);
        if(onHitUnparentTarget != null)
        {
            onHitUnparentTarget.parent = transform.parent;
            Destroy(onHitUnparentTarget.gameObject, onHitUnparentLifetime);
        }

        RaycastHit hitResult;
        if (onDeathTransform_groundBelow != null && Physics.Raycast(transform.position + Vector3.up * 0.3f, Vector3.down, out hitResult, 3, GlobalParameters.instance.getAllGroundMask))
        {
            if (!onDeathTransform_groundBelow.gameObject.activeSelf)
                onDeathTransform_groundBelow.gameObject.SetActive(true);
            onDeathTransform_groundBelow.transform.position = hitResult.point;
            onDeathTransform_groundBelow.transform.parent = hitResult.transform;
            Destroy(onDeathTransform_groundBelow.gameObject, deathTransformLifetime);
        }
    }
    /// <summary>
    /// Sets the next lifetime according to postHitBehaviour. Pierce and Impale projectiles that hit
    /// a character or prop return early, so only solid terrain makes them stick.
    /// </summary>
    void HandlePostHitBehaviour(Collider hittedCollider, Vector3 collisionPoint)
    {
        if (postHitBehaviour == PostHitBehaviour.None)
            return;
        if (!gameObject.activeInHierarchy)
            return;

        if (hittedCollider.CompareTag("CharacterHitablePoint") || hittedCollider.CompareTag("Prop"))
        {
            didHitCharacter = true;

            if (postHitBehaviour == PostHitBehaviour.PierceCharacters)
                return;
            else if (postHitBehaviour == PostHitBehaviour.Impale)
                return;
        }

        EffectHandler.PlayCommonSoundEffectAtPosition(transform.position, onHitSound);
        // A lifetime of 0.01 means destruction on the next lifetime check; when the hit is not on
        // a character, an impulse of 20% of the velocity is added first.
        if (postHitBehaviour == PostHitBehaviour.Destroy || postHitBehaviour == PostHitBehaviour.DestroyImmidiate)
        {
            totalLifetime = 0.01f;
            if (!didHitCharacter)
                rigidBody.AddForce(rigidBody.velocity * 0.2f, ForceMode.Impulse);
        }
        else if (postHitBehaviour == PostHitBehaviour.Linger)
        {
            totalLifetime = postHitLifetime;
            // Lingering projectiles keep 10% of their speed for postHitLifetime seconds.
            rigidBody.velocity *= 0.1f;
        }
        else if (postHitBehaviour == PostHitBehaviour.Impale || postHitBehaviour == PostHitBehaviour.PierceCharacters)
        {
            
            if (hittedCollider.isTrigger == false)
                if (stickableMask == (stickableMask | (1 << hittedCollider.gameObject.layer)))
                {
                    totalLifetime = postHitLifetime;
                    rigidBody.velocity = Vector3.zero;

                    RaycastHit hitResult;
                    // The stick point is searched along the pre-contact direction for up to 3
                    // units; without a hit, the projectile only stops and keeps physics on.
                    if (Physics.Raycast(transform.position, lastFrameVelocity.normalized, out hitResult, 3, GlobalParameters.instance.getAllGroundMask))
                    {
                        rigidBody.isKinematic = true;
                        StartCoroutine(MoveProjectileToStickPoint(lastFrameVelocity.magnitude, hitResult.point));
                    }
                }
        }
        if(postHitKinematic)
            rigidBody.isKinematic = true;
    }

    /// <summary>
    /// Filled on every damaging hit and by SetIgnoredColliders; HitCollider rejects any collider in
    /// it.
    /// </summary>
    List<Collider> ignoredColliders = new List<Collider>();

    /// <summary>
    /// Attaches to the nearest impale socket on the character's body, with 9000 as the starting
    /// distance; with no socket, the projectile is destroyed instead.
    /// </summary>
    void ImpaleCharacter(CharacterHandler targetCharacter, Vector3 collisionPoint)
    {
        if (targetCharacter.getIsAlive == false)
            return;

        Transform closestSocketTransform = null;
        float closestSocketDistance = 9000f;
        foreach (CharacterGraphicHandler.BodySocket socket in targetCharacter.getGraphicHandler.getBodySockets)
        {
            if (socket.getIsImpaleSlot)
            {
                float currentDistance = Vector3.Distance(collisionPoint, socket.getSocketTransform.position);
                if (currentDistance < closestSocketDistance)
                {
                    closestSocketTransform = socket.getSocketTransform;
                    closestSocketDistance = currentDistance;
                }
            }
        }

        if (closestSocketTransform == null)
        {
            ProperProjectileDestroy();
            return;
        }

        rigidBody.isKinematic = true;

        didHitWall = true;

        // The world rotation is saved and restored so reparenting does not change how the
        // projectile is turned.
        Quaternion storeRotation = transform.rotation;
        transform.parent = closestSocketTransform;
        // A socket on the character's root would leave the projectile at the feet, so it is lifted
        // by half the collider height.
        if (closestSocketTransform == targetCharacter.transform)
            transform.localPosition = transform.localPosition + Vector3.up * targetCharacter.getCharacterCollider.height * 0.5f;
        else
            transform.localPosition = Vector3.zero;
        transform.rotation = storeRotation;
        totalLifetime = postHitLifetime;

        // Stored so ClearDelegates can remove this handler if the projectile is disabled or
        // destroyed before the character dashes.
        targetCharacter.getDelegates.delegate_onDashExecution += OnDash;
        registeredDelegateOnCharacter = targetCharacter;
        isImpaling = true;
    }

    /// <summary>
    /// A dash knocks the impaled projectile loose: it is moved under the EffectHandler, its physics
    /// is turned back on, and it gets a small upward pop and a spin.
    /// </summary>
    private void OnDash()
    {
        registeredDelegateOnCharacter.getDelegates.delegate_onDashExecution -= OnDash;

        transform.parent = EffectHandler.instance.transform;
        rigidBody.isKinematic = false;
        rigidBody.AddForce(Vector3.up * 0.6f, ForceMode.Impulse); rigidBody.AddTorque(Vector3.forward * 30, ForceMode.Impulse);
        isImpaling = false;
    }

    /// <summary>
    /// Slides the projectile toward the stick point at 6 units per second; building the target from
    /// x and y alone sets its z to 0.
    /// </summary>
    IEnumerator MoveProjectileToStickPoint(float velocity, Vector3 targetPoint)
    {
        rigidBody.isKinematic = true;
        targetPoint = new Vector3(targetPoint.x, targetPoint.y);

        while (Vector3.Distance(transform.position, targetPoint) > 0.01f)
        {
            transform.position = Vector3.MoveTowards(transform.position, targetPoint, 6 * Time.deltaTime);
            yield return null;
        }
    }
    /// <summary>
    /// Resumes a frozen player hit after 0.1 s, or sooner once the player's combat handler has a
    /// projectile reaction. The stored velocity is restored before HitCollider is called again with
    /// resumed true.
    /// </summary>
    void HandleWaitForPlayerHit()
    {
        if (waitingForPlayerHit == false)
            return;
        if (Time.time > waitingForPlayerHit_startTime + 0.1f)
            waitingForPlayerHit = false;
        else
        {
            if (waitingForPlayerHit_characterCombatHandler.hasOnProjectileHitBehaviour == false)
                return;

            waitingForPlayerHit = false;
        }

        rigidBody.isKinematic = false;
        rigidBody.velocity = waitingForPlayerHit_storeVelocity;
        HitCollider(waitingForPlayerHit_collider, waitingForPlayerHit_collisionPoint, true);
    }

    public void SetTarget(Transform target, Vector3 offset)
    {
        homingTargetTransform = target;
        homingTargetOffset = offset;
    }

    /// <summary>
    /// Freezes only projectiles that are moving under physics, so ones still in Prepare, already
    /// stuck or already frozen are left alone.
    /// </summary>
    void OnPlayerParryStart(CharacterHandler parriedCharacter)
    {
        if (rigidBody.isKinematic)
            return;

        affectedByParry = true;
        rigidBody.isKinematic = true;
        StopHitting();
    }
    void OnPlayerParryEnd(CharacterHandler parriedCharacter)
    {
        if (affectedByParry == false)
            return;

        rigidBody.isKinematic = false;
        rigidBody.useGravity = true;

        // The launch direction points from the player to the projectile. The impulse is 30 times
        // the mass, so the speed change is always 30 units per second; for example mass 0.5 gives
        // an impulse of 15.
        Vector3 parryDirection = (transform.position - Character_CustomModule_PlayerController.playerCharacter.transform.position).normalized;
        parryDirection = parryDirection * 30 * rigidBody.mass;

        DisableHoming();
        transform.up = parryDirection.normalized;
        rigidBody.AddForce(parryDirection, ForceMode.Impulse);
        rigidBody.AddTorque(parryDirection * 10, ForceMode.Impulse);
    }

    public void OnReflect()
    {
        if (onReflectDisable != null)
            onReflectDisable.gameObject.SetActive(false);
        if (onReflectEnable != null)
            onReflectEnable.gameObject.SetActive(true);
    }

    /// <summary>
    /// After this, HitCollider rejects every contact, and OnDestroy skips moving the death graphic.
    /// </summary>
    public void MarkAsConsecutiveReflected()
    {
        didConsecutiveReflect = true;
    }

    /// <summary>
    /// Replaces the list with a copy, so later changes to the caller's list have no effect here.
    /// </summary>
    public void SetIgnoredHitables(List<CharacterHandler> toIgnore)
    {
        ignoredCharacters = new List<CharacterHandler>(toIgnore);
    }
    /// <summary>
    /// Adds to the existing entries instead of replacing them.
    /// </summary>
    public void SetIgnoredColliders(List<Collider> toIgnore)
    {
        ignoredColliders.AddRange(toIgnore);
    }

    #region Hit Parameters

    /// <summary>
    /// HitCollider sends damage only when at least one of these three values is non-zero.
    /// </summary>
    public float hitPower = 1f;
    public float staggerPower = 1f;
    public float impactPower = 1f;
    public bool givesShortProtection = true;


    #endregion
    #region Absorbing Handling
    public int absorbLevel
    {
        get
        {
            return _absorbLevel;
        }
        set
        {
            _absorbLevel = value;
        }
    }
    private int _absorbLevel = 1;
    #endregion
    #region Owner
    public CharacterHandler owner
    {
        get
        {
            return _owner;
        }
        set
        {
            // Assigning the current owner again does nothing.
            if (_owner == value)
                return;
            _owner = value;
        }
    }

    CharacterHandler registeredDelegateOnCharacter;
    #endregion
    #region Getters
    public bool getDidHit
    {
        get
        {
            return didHit;
        }
    }
    public bool getIsLaunched
    {
        get
        {
            return isLaunched;
        }
    }

    #endregion
    #endregion
}
