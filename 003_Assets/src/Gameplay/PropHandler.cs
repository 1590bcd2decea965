/*
 * Runs a destructible scene prop. TakeHit filters incoming hits by the side they come from,
 * subtracts hit power from hitPoints, plays sound and hit effects, fires the UnityEvent and
 * delegate broadcasts, and calls Kill once hitPoints reaches zero. Kill runs at most once per
 * prop: it turns child rigidbodies into loose debris, pushed either by the last recorded shockwave
 * or by the hit's impact direction, grants currency, and then disables the prop's collider and
 * absorb. Absorb callbacks route into Kill or TakeHit depending on onAbsorbDamage. A coroutine
 * started in OnEnable shows or hides a child object by camera distance, using the camera transform
 * cached in Start.
 */
using UnityEngine;
using EZCameraShake;
using UnityEngine.Events;
using System.Collections;

public class PropHandler : MonoBehaviour, IHitable
{
    /// <summary>
    /// Selects which hits TakeHit accepts while the invincible mode value is below 2; None rejects
    /// every hit, and Left, Right and Up accept only player hitters on the matching side.
    /// </summary>
    private enum DamageableFromDirection
    {
        Any = 0,
        Left = 1,
        Right = 2,
        Up = 3,
        None = 4,
    }

    /// <summary>
    /// Holds the current health as well as the starting value; Start copies it into maxHitPoints
    /// before any damage is taken.
    /// </summary>
    [SerializeField]
    protected float hitPoints = 50;
    [SerializeField]
    protected int currencyDropped = 1;
    [Space]
    [SerializeField]
    [Tooltip("If flagged, this prop cant die by normal means.")]
    private bool isIndestructible;
    [SerializeField]
    private bool canBeHitByPlayerProjectiles;
    [SerializeField]
    private bool canBeHitByEnemyProjectiles = false;
    [SerializeField]
    private DamageableFromDirection damageableFromDirection;
    [SerializeField]
    [Tooltip("If checked, objects like bombs will explode on contact with this prop.")]
    private bool triggersCollisionSensetiveFuses = false;
    [SerializeField]
    private ParticleSystem onAbsorbTargetedParticle;
    [SerializeField]
    private ParticleSystem onAbsorbUnleashedParticle;
    [SerializeField]
    [Tooltip("Set target float in this prop's animator value to 1 as long as this absorbable is locked uppon.")]
    private string onAbsorbTargetedAnimatorFloat;
    [SerializeField]
    private MarkerType absorbMarkerType;
    [Space]
    [SerializeField]
    private bool isAbsorbEnabled = true;
    [SerializeField]
    private float absorbableRadius = 0.5f;
    [SerializeField]
    private Vector3 absorbableMarkerOffset = new Vector3(0, .5f, 0);
    /// <summary>
    /// OnAbsorb only compares this field against -1, which makes the prop ignore absorbs; no other
    /// value is read in this class.
    /// </summary>
    [SerializeField]
    [Tooltip("Absorbing this prop below the level threshold wont affect it. " +
    "\nSet to -1 to make this prop ignore absorbs.")]
    private int absorbLevelThreshold = 2;
    /// <summary>
    /// With -1, OnAbsorb calls Kill directly instead of building a hit, so even a prop with high
    /// hitPoints is destroyed in one absorb.
    /// </summary>
    [SerializeField]
    [Tooltip("How much damage will this prop will take on absorb recieved. Set to -1 for full HP hit.")]
    private float onAbsorbDamage = -1;
    [SerializeField]
    [Tooltip("How much impact will be applied to the broken pieces of this prop when it is destroyed by an absorb effect.")]
    private float onAbsorbImpact = .5f;


    [Space]
    [SerializeField]
    private Transform hitPointLocation;
    [SerializeField]
    private GameObject disableOnCameraFar;
    [SerializeField]
    private Animator propAnimator;
    [SerializeField]
    private bool detachAndDestroyRigidbodiesOnDeath = true;
    [SerializeField]
    private string playStateOnDamage = "Take Damage";
    [SerializeField]
    private string playStateOnShockwave = "Shake";
    /// <summary>
    /// At death, enableOnDestroy is activated and moved to this prop's parent, and disableOnDestroy
    /// is hidden.
    /// </summary>
    [SerializeField]
    private Transform enableOnDestroy, disableOnDestroy;
    /// <summary>
    /// Seconds before the enableOnDestroy object and every freed rigidbody object are destroyed;
    /// zero or below keeps them in the scene.
    /// </summary>
    [SerializeField]
    private float postDeathEffectsLifetime = 20;


    [Space]
    [SerializeField]
    private EffectHandler.CommonSoundData onTakeHitSound;
    [SerializeField]
    private EffectHandler.CommonSoundData onDestroySound;
    [Space]
    [SerializeField]
    private EZCameraShake.CameraShaker.ShakeParameters onDestroyCameraShake;


    [Space(20)]
    public UnityEvent onTakeDamage;
    public UnityEvent onDestroy;
    public Delegate_Simple delegate_onDeath;
    public Delegate_Float delegate_onDamageTaken;
    public Delegate_Vector3 delegate_onImpactTaken;


    //Privates
    private Transform cameraTransform;
    private Vector3 lastHitTakenAngle = Vector3.zero;
    private float maxHitPoints;
    /// <summary>
    /// Stays at this large placeholder until the toggling coroutine takes its first measurement.
    /// </summary>
    private float distanceToCamera = 9000;
    private bool isDead;
    private Coroutine handleTogglingCoroutine;
    /// <summary>
    /// Kill reads this when it has no impact direction; a default struct with power 0 means no
    /// shockwave has been recorded.
    /// </summary>
    private ShockwaveEffectHandler.ShockwaveParameters lastShockwaveTaken;
    private Syncer syncer;


    //Getters
    public bool getCanBeHitByPlayerProjectiles { get { return canBeHitByPlayerProjectiles; } }
    public bool getCanBeHitByEnemyProjectiles { get { return canBeHitByEnemyProjectiles; } }
    public bool getTriggersCollisionSensetiveFuses { get { return triggersCollisionSensetiveFuses; } }
    public bool IsAbsorbEnabled { get { return isAbsorbEnabled; } }
    private float GetAbsorbableRadius { get { return absorbableRadius; } }
    /// <summary>
    /// Fixed values: props expose no locked direction, a 45 degree locked angle and priority 0.
    /// </summary>
    public AbsorbableLockedDirection GetAbsorbableLockedDirection { get { return AbsorbableLockedDirection.None; } }
    public float GetAbsorbableLockedAngle { get { return 45; } }
    public int GetAbsorbablePriority { get { return 0; } }
    public Vector3 GetAbsorbableMarkerOffset { get { return absorbableMarkerOffset; } }
    public Vector3 getLastHitTakenAngle { get { return lastHitTakenAngle; } }
    public Transform GetHitableTransform { get { return transform; } }
    public Transform GetAbsorbableTransform { get { return transform; } }
    public bool IsAbsorbProtected { get; set; }
    public MarkerType GetMarkerType => absorbMarkerType;
    public Syncer getSyncer { get { return syncer; } }


    /// <summary>
    /// Camera.main must exist when this runs, because the toggling coroutine reads cameraTransform
    /// on every pass.
    /// </summary>
    protected virtual void Start()
    {
        maxHitPoints = hitPoints;
        transform.tag = "Prop";

        cameraTransform = Camera.main.transform;

        syncer = GetComponent<Syncer>();
    }


    #region Toggling
    private void OnEnable()
    {
        // The handle is kept so OnDisable can stop the loop; without a disableOnCameraFar object
        // nothing is started.
        if (disableOnCameraFar != null)
            handleTogglingCoroutine = StartCoroutine(HandleToggling());
    }

    private void OnDisable()
    {
        if (handleTogglingCoroutine != null)
        {
            StopCoroutine(handleTogglingCoroutine);
            handleTogglingCoroutine = null;
        }
    }

    private IEnumerator HandleToggling()
    {
        // The random first wait spreads out the distance checks of props that are enabled in the
        // same frame.
        yield return new WaitForSeconds(Random.Range(0f, 0.25f));

        while (true)
        {
            distanceToCamera = Vector3.Distance(transform.position, cameraTransform.position);

            // The threshold is 30 units and the check repeats every 0.3 seconds. At exactly 30
            // neither branch runs, so the current state is kept.
            if (distanceToCamera > 30 && disableOnCameraFar.activeSelf)
                disableOnCameraFar.SetActive(false);
            else if (distanceToCamera < 30 && !disableOnCameraFar.activeSelf)
                disableOnCameraFar.SetActive(true);

            yield return new WaitForSeconds(.3f);
        }
    }
    #endregion


    public void ToggleIndestructible(bool value)
    {
        isIndestructible = value;
    }


    #region Hits
    //HIT CALLBACKS
    public void TakeHit(HitParameters hitParameters)
    {
        // The direction filter applies only while the invincible mode value is below 2; at 2 or
        // above, hits from any direction go through.
        if (GameHandler.instance.getInvinsibleModeValue < 2)
            //DAMAGEABLE FROM DIRECTION CHECK
            switch (damageableFromDirection)
            {
                case DamageableFromDirection.None: return;

                case DamageableFromDirection.Any: break;

                case DamageableFromDirection.Left:
                case DamageableFromDirection.Right:

                    // The Left and Right sides need a player hitter, so hits from non-player
                    // characters and hits with no hitter are ignored.
                    if (hitParameters.hitter == null || hitParameters.hitter.getIsPlayer == false) return;


                    Vector3 hitterPosition = hitParameters.hitter.transform.position;


                    // Example: with the prop at x=0 and Left selected, a player at x=1 is
                    // rejected. A melee swing from the wrong side still makes the attacker take
                    // recoil.
                    if (damageableFromDirection == DamageableFromDirection.Left && hitterPosition.x > transform.position.x
                    || damageableFromDirection == DamageableFromDirection.Right && hitterPosition.x < transform.position.x)
                    {
                        if (hitParameters.isMeleeHit)
                            hitParameters.hitter.getCombatHandler.TakeRecoil();//Taking the recoil from hiting this prop

                        return;
                    }
                    break;

                case DamageableFromDirection.Up:

                    // Up needs a player standing at or above the prop, and a hit angle that points
                    // downward.
                    if (hitParameters.hitter == null || hitParameters.hitter.getIsPlayer == false || hitParameters.hitter.transform.position.y < transform.position.y) return;
                    if (hitParameters.hitAngle.y >= 0) return;
                    break;
            }




        // Zero power falls back to 20. A default 50 HP prop then goes 30, 10, -10 and dies on the
        // third such hit.
        if (hitParameters.hitPower == 0) hitParameters.hitPower = 20;

        // A set hitPointLocation overrides where the hit effect appears, whatever point the hitter
        // reported.
        if (hitPointLocation != null)
            hitParameters.hitPoint = hitPointLocation.position;


        // An indestructible prop still plays its sound and fires its broadcasts, but its hitPoints
        // never drop, so hits alone can't kill it.
        if (isIndestructible == false)
        {
            hitPoints -= hitParameters.hitPower;

            EffectHandler.instance.PlayHitEffect(hitParameters.hitPoint, GlobalParameters.instance.getCombatParameters.IsMatchingHeavyHitEffectThreshold(hitParameters.freezeDuration));
        }


        EffectHandler.instance.PlayCommonSoundEffectAtPoint(transform.position, onTakeHitSound);


        //BROADCAST
        onTakeDamage.Invoke();

        lastHitTakenAngle = hitParameters.hitAngle;

        // The delegates receive the raw impact and power, before the impact is rescaled below.
        delegate_onImpactTaken?.Invoke(hitParameters.hitImpact);
        delegate_onDamageTaken?.Invoke(hitParameters.hitPower);



        Vector3 impactDirection = hitParameters.hitAngle;

        // Example: hitAngle (1,0,0) with hitImpact (4,2,0) gives (2,0,0). With zero impact, the
        // same angle gives the default (2,2,0).
        if (hitParameters.hitImpact != Vector3.zero)
            impactDirection = new Vector3(impactDirection.x * hitParameters.hitImpact.x * .5f, impactDirection.y * hitParameters.hitImpact.y * .5f, impactDirection.z * hitParameters.hitImpact.z * .5f);
        else//Set default values
            impactDirection = new Vector3(impactDirection.x * 2, impactDirection.y + 2, impactDirection.z);


        // The hitter is passed on so Kill can shake the camera only for kills made by the player.
        if (hitPoints <= 0)
            Kill(impactDirection, false, hitParameters.hitter);
        else
        {
            // Layer -1 with normalized time 0 restarts the damage state even if it is already
            // playing.
            if (propAnimator != null) propAnimator.Play(playStateOnDamage, -1, 0);
        }
    }


    /// <summary>
    /// A zero impact direction makes Kill push debris with the last recorded shockwave, if one
    /// exists.
    /// </summary>
    public void Kill()
    {
        Kill(Vector3.zero);
    }
    public void Kill(bool penetratingIndestructble)
    {
        Kill(Vector3.zero, penetratingIndestructble);
    }
    public void Kill(Vector3 impactDirection, bool penetratingIndestructble = false, CharacterHandler hitter = null)
    {
        // isDead makes the death sequence run once. Indestructible props die only when the caller
        // sets penetratingIndestructble.
        if (isDead) return;
        if (isIndestructible && penetratingIndestructble == false) return;

        // The flag is set before any effects or broadcasts, so a Kill call made from a listener
        // returns early.
        isDead = true;


        //Play death cam shake if player killed this prop
        if (hitter != null && hitter.getIsPlayer)
            CameraShaker.Instance.ShakeOnce(onDestroyCameraShake, transform.position, false);



        if (enableOnDestroy != null)
        {
            enableOnDestroy.gameObject.SetActive(true);

            if (postDeathEffectsLifetime > 0)
                Destroy(enableOnDestroy.gameObject, postDeathEffectsLifetime);
        }

        if (disableOnDestroy != null)
            disableOnDestroy.gameObject.SetActive(false);



        Gameplay_Drainable[] drainables = gameObject.GetComponentsInChildren<Gameplay_Drainable>();

        if (drainables.Length != 0)
            foreach (Gameplay_Drainable drainable in drainables)
                drainable.EnableDrainingOnLowVelocity();


        //Currency drop
        PlayerData_Inventory.instance.ModifyCurrency(currencyDropped, true);


        // This covers every rigidbody on this object and its children: each moves to the Effects
        // layer and is made non-kinematic so physics takes over.
        if (detachAndDestroyRigidbodiesOnDeath)
        {
            Rigidbody[] rbs = gameObject.GetComponentsInChildren<Rigidbody>();


            foreach (Rigidbody rb in rbs)
            {
                rb.gameObject.layer = LayerMask.NameToLayer("Effects");

                rb.isKinematic = false;


                // Debris effects are skipped while a recent absorb unleash is flagged. Otherwise
                // about 65% of pieces get a wreck effect, and of the rest a second roll above 0.4
                // spawns a step-up particle parented to the piece.
                if (!Character_CustomModule_Player_Absorb.didRecentlyAbsorbUnleash)
                    if (Random.value > 0.35f)//Wreck effect
                        EffectHandler.PlayEnvironmentalEffectAtPosition(null, Data_EnvironmentalData.EffectType.DebrisWreck, rb.transform.position);
                    else if (Random.value > 0.4f)//Step up effect
                    {
                        Data_EnvironmentalData.EffectGroup effectGroup = EffectHandler.instance.GetEffectGroup(null, Data_EnvironmentalData.EffectType.StepUp);

                        if (effectGroup != null && effectGroup.effectParticleSystem != null)
                        {
                            //Instantiate the found particle
                            GameObject particleInstance = Instantiate(effectGroup.effectParticleSystem.gameObject);
                            particleInstance.transform.position = rb.transform.position;
                            particleInstance.transform.parent = rb.transform;

                            ParticleSystem particleSystem = particleInstance.GetComponent<ParticleSystem>();
                            particleSystem.Play();

                            // The particle instance is destroyed after one full duration of its
                            // system.
                            Destroy(particleInstance, particleSystem.main.duration);
                        }
                    }


                // Example: a shockwave with power 2 and range 4 applies explosion force 120 at its
                // origin, with radius 12 and a random upward modifier.
                if (impactDirection == Vector3.zero && lastShockwaveTaken.power != 0)
                    rb.AddExplosionForce(lastShockwaveTaken.power * 60, lastShockwaveTaken.origin, lastShockwaveTaken.range * 3, Random.Range(.5f, 1.5f));
                else
                {
                    // The impulse is 45 to 75 percent of the impact direction, then changed by the
                    // independent random rolls below.
                    Vector3 impactForce = impactDirection * Random.Range(.45f, .75f);

                    //If direction is barely horizontal, fall back to the hitter's facing direction
                    if (Mathf.Abs(impactDirection.x) < 0.3f && hitter != null)
                        impactDirection = new Vector3(hitter.getFacingDirection * 0.5f, impactDirection.y, impactDirection.z);

                    // Each roll is separate: a 20% sideways push along the z axis, a 20% damping
                    // to 10–40 percent, and a 50% upward boost of a fifth of the current
                    // magnitude.
                    if (Random.value < 0.2f)//Add push
                        impactForce += Vector3.forward * Random.Range(-1, 1) * .5f;
                    if (Random.value < 0.2f)//Multiply
                        impactForce *= Random.Range(.1f, .4f);
                    if (Random.value < 0.5f)//Add extra vertical
                        impactForce += Vector3.up * impactForce.magnitude * .2f;

                    rb.AddForce(impactForce, ForceMode.Impulse);
                    rb.AddTorque(impactForce * Random.Range(-1, 1) * 5f, ForceMode.Impulse);
                }


                // Trigger colliders are made solid so the freed pieces rest on and bounce off the
                // level.
                Collider col = rb.GetComponent<Collider>();

                if (col != null)
                    col.isTrigger = false;

                // Pieces are reparented to this prop's parent only when that parent is active, so
                // they don't stay under the dead prop.
                if (transform.parent != null && transform.parent.gameObject.activeSelf)
                    rb.transform.parent = transform.parent;


                if (postDeathEffectsLifetime > 0)
                    Destroy(rb.gameObject, postDeathEffectsLifetime);
            }
        }


        // The activated death object leaves the prop's hierarchy as well, so it stays with the
        // prop's parent.
        if (enableOnDestroy != null)
            enableOnDestroy.parent = transform.parent;

        EffectHandler.PlayCommonSoundEffectAtPosition(transform.position, onDestroySound);



        //BROADCAST
        delegate_onDeath?.Invoke();
        onDestroy.Invoke();

        //Lastly, disable the original collider
        Collider thisAbsorbCollider = GetComponent<Collider>();
        // The collider is disabled only after every broadcast has run, so it is still enabled
        // while listeners react.
        if (thisAbsorbCollider != null)
            thisAbsorbCollider.enabled = false;

        //Finally, disable absorb on this prop
        isAbsorbEnabled = false;

        //Flag this object as dead within its syncer component (if its had one);
        if (syncer != null)
            syncer.FlagAsDead();
    }
    #endregion


    //Buffs
    public void TakeHeal(float healAmount)
    {

    }


    /// <summary>
    /// Every shockwave is recorded for a later Kill, whatever its power. Only positive power plays
    /// the shake state and, half the time, a debris burst at the collider.
    /// </summary>
    public void ShockwaveImpact(ShockwaveEffectHandler.ShockwaveParameters shockwave)
    {
        lastShockwaveTaken = shockwave;


        //Its an explosion
        if (shockwave.power > 0)
        {
            if (propAnimator != null)
                propAnimator.Play(playStateOnShockwave);


            if (Random.value > 0.5f)
            {
                Collider col = GetComponent<Collider>();

                if (col != null)
                {
                    Data_EnvironmentalData.EffectGroup effectGroup = null;

                    //Default Effect
                    if (col == null)
                        effectGroup = EffectHandler.instance.GetEffectGroup(null, Data_EnvironmentalData.EffectType.DebrisWreck);
                    else
                        effectGroup = EffectHandler.instance.GetEffectGroup(col.sharedMaterial, Data_EnvironmentalData.EffectType.DebrisWreck);

                    // Without an effect group or a particle system, the shockwave does nothing
                    // more after the shake state.
                    if (effectGroup == null || effectGroup.effectParticleSystem == null)
                        return;

                    //Instantiate the found particle
                    GameObject particleInstance = Instantiate(effectGroup.effectParticleSystem.gameObject);
                    // The burst is placed at the collider's center, moved back by its z extent,
                    // which is the face toward negative z.
                    particleInstance.transform.position = col.bounds.center - Vector3.forward * col.bounds.extents.z;
                    particleInstance.transform.parent = transform;

                    ParticleSystem particleSystem = particleInstance.GetComponent<ParticleSystem>();
                    particleSystem.Play();

                    Destroy(particleInstance, particleSystem.main.duration);
                }
            }
        }
    }


    #region Absorb
    /// <summary>
    /// Indestructible props and props with a threshold of -1 ignore absorbs. Example: an absorb
    /// point 2 units to the right with onAbsorbImpact 0.5 gives (0.5,0,0), and the insta-kill adds
    /// up to make (0.5,1,0).
    /// </summary>
    public void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        if (isIndestructible) return;
        if (absorbLevelThreshold == -1) return;


        Vector3 impactDirection = (absorbPoint - transform.position).normalized * onAbsorbImpact;

        //Insta-kill
        if (onAbsorbDamage == -1) Kill(impactDirection + Vector3.up);
        //Just taking hit
        else TakeHit(new HitParameters(new HitParametersConstructorArg(HitParametersConstructorEnum.HitPower, onAbsorbDamage),
                                       new HitParametersConstructorArg(HitParametersConstructorEnum.HitImpact, impactDirection)
                                       ));



        //PLAY EFFECTS
        if (onAbsorbUnleashedParticle != null)
            onAbsorbUnleashedParticle.Play();
    }
    public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
    }



    /// <summary>
    /// Starts or stops the targeting particle, and sets the animator float to 1 or 0; an empty
    /// float name skips the animator.
    /// </summary>
    public void OnAbsorbTargeted(bool isTargeted)
    {
        if (isTargeted)
        {
            if (onAbsorbTargetedParticle != null)
                onAbsorbTargetedParticle.Play();

            if (propAnimator != null && onAbsorbTargetedAnimatorFloat != "")
                propAnimator.SetFloat(onAbsorbTargetedAnimatorFloat, 1);
        }
        else
        {
            if (onAbsorbTargetedParticle != null)
                onAbsorbTargetedParticle.Stop();

            if (propAnimator != null && onAbsorbTargetedAnimatorFloat != "")
                propAnimator.SetFloat(onAbsorbTargetedAnimatorFloat, 0);
        }
    }
    #endregion
}
