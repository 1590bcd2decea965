/*
 * Drives an enemy's bomb head through two phases: attached to its body, then as a loose physics
 * object. While attached, Update brightens the head, its light and its sliced parts as the AI's
 * target comes closer, and in non-instant mode it starts an inflation timer once the target is in
 * weapon reach. On the body's death, DetachAndLaunch reparents the head, turns on its physics and
 * starts a fuse that runs twice as fast. Touches, hits, absorbs and props then restart the fuse,
 * push the head, or call Explode. Explode raises an area event, flings the sliced parts and
 * destroys the head.
 */
using UnityEngine;
using System;
using System.Collections;


public class CharacterScript_BomberHead : MonoBehaviour, IAbsorbable, IHitable
{
    #region Public Interface
    public Transform GetAbsorbableTransform => absorbableTransform;
    public Material GetAbsorbableMaterial => absorbableRenderer.material;
    public GameObject[] GetAbsorbableAdditionals => absorbableAdditionals;
    public GameObject OnAbsorbableTargetableGraphic => onAbsorbableTargetableGraphic;
    public Transform GetHitableTransform => transform;
    public MarkerType GetMarkerType => MarkerType.Invisible;

    /// <summary>
    /// The head can be absorbed only in its detached phase, and only until Explode has run.
    /// </summary>
    public bool IsAbsorbEnabled => didDetach && !didExplode;
    public bool IsAbsorbProtected { get; set; }
    float IAbsorbable.GetAbsorbableRadius => 0.8f;
    public AbsorbableLockedDirection GetAbsorbableLockedDirection => AbsorbableLockedDirection.None;
    public float GetAbsorbableLockedAngle => 45f;
    public int GetAbsorbablePriority => 0;
    public float AbsorbableEmissionMultiplier { get; set; }
    public Vector3 GetAbsorbableMarkerOffset => Vector3.zero;
    #endregion

    #region Inspector Members
    [SerializeField, Space]
    [Tooltip("If checked, this bomber will instantly explode when its close enough to the target." +
        "Otherwise it will slowly inflate and then explode.")]
    private bool instantExplode = true;

    [Header("Inflation"), Space]
    [SerializeField] private float inflationDuration = 2.4f;
    /// <summary>
    /// Animator state that Update cross-fades into while the fuse is running.
    /// </summary>
    [SerializeField] private string inflationStateName = "Explode";

    /// <summary>
    /// Scales the red emission colour at full progress, so that at progress 1 it is red times 0.8.
    /// </summary>
    [SerializeField] private float inflationProgressEmission = 0.8f;
    [SerializeField] private float inflationProgressLightIntensity = 1.8f;
    [SerializeField] private Data_AnimationEvent_Area explosionAreaEvent;
    [SerializeField] private Light inflationLight;
    [SerializeField] private ParticlesOnProgress[] onInflationParticles;
    [SerializeField] private ParticleSystem ps_steam;

    /// <summary>
    /// The glow ramps from 0 at this distance up to 1 at glowOnDistanceEnd. Start must differ from
    /// End, or Update divides by zero.
    /// </summary>
    [SerializeField, Space] private float glowOnDistanceStart = 6f;
    [SerializeField] private float glowOnDistanceEnd = 3f;
    [SerializeField] private Renderer glowPngRenderer;

    [Header("Others"), Space] 
    [SerializeField] private Vector2 deathByDamageLaunchForce = new Vector2(5f, 2.25f);

    /// <summary>
    /// After Explode these are reparented out of the head, so they outlive its Destroy and are
    /// removed 3 seconds later.
    /// </summary>
    [SerializeField] private Transform[] slicedBodyParts;
    [SerializeField] private Renderer[] slicedBodyRenderers;
    [SerializeField] private float slicedBodyPartsLaunchForce = 4.5f;
    [SerializeField] private float slicedBodyEmissionMultiplier = 2f;

    [SerializeField] private Transform headBase;
    #endregion

    #region Absorbable Members
    [SerializeField] private Transform absorbableTransform;
    [SerializeField] private Renderer absorbableRenderer;
    [SerializeField] private GameObject[] absorbableAdditionals;
    [SerializeField] private GameObject onAbsorbableTargetableGraphic;
    #endregion

    #region Private Members
    /// <summary>
    /// Start clones this once from the first sliced renderer and shares it across all of them, so
    /// one SetFloat lights every part without touching the source material.
    /// </summary>
    private Material slicedPartsMaterial;
    /// <summary>
    /// Non-null only while a player-touch fuse is pending. It blocks a second fuse, and TakeHit
    /// clears it to cancel the blast.
    /// </summary>
    private Coroutine fuseDelayCoroutine;

    private Material glowPngMaterial;
    /// <summary>
    /// Captured before Start zeroes the alpha. Update scales the glow from this value rather than
    /// from the current alpha.
    /// </summary>
    private float glowPngBaseAlpha;
    private float lastTimeDetectedAnimationPlayed;

    /// <summary>
    /// Set to 2 on detach. This doubles progress and halves the fuse: with 2.4 seconds of
    /// inflation, the head explodes after 1.2 seconds.
    /// </summary>
    private float chargeProgressMultiplier = 1f;
    private AIController aiController;
    private CharacterHandler characterHandler;
    private CharacterMovementHandler movementHandler;
    private Rigidbody rigidBody;
    private Collider headCollider;
    private Animator headAnimator;
    private CharacterHandler currentTarget;

    private bool didDetach = false;
    /// <summary>
    /// Stays 0 until detach. The 0.1 and 0.2 second grace checks measure from it.
    /// </summary>
    private float detachTime;

    private bool didTrigger = false;
    private Material mainMaterial;

    private bool isStartedToExplode;
    private bool didExplode;
    private float startedToExplodeTime;
    private Vector3 lastImpactTaken;

    /// <summary>
    /// One entry per inflation threshold. A particle plays while fuse progress is at or above its
    /// progress value and stops below it.
    /// </summary>
    [Serializable]
    private struct ParticlesOnProgress
    {
        [Range(0f, 1f)] public float progress;
        public ParticleSystem particle;
    }
    #endregion

    #region Unity Callbacks
    /// <summary>
    /// Without a parent AIController the component disables itself before any setup, so Update and
    /// the other handlers that need setup never run on an uninitialised head.
    /// </summary>
    private void Start()
    {
        aiController = gameObject.GetComponentInParent<AIController>();
        if (aiController == null)
        {
            enabled = false;
            return;
        }

        inflationLight.intensity = 0f;
        rigidBody = GetComponent<Rigidbody>();
        // While attached, the head is kinematic and its collider is a trigger, so it rides the
        // body and reports only OnTriggerEnter. DetachAndLaunch reverses both settings.
        rigidBody.isKinematic = true;

        headCollider = GetComponent<SphereCollider>();
        headCollider.isTrigger = true;

        characterHandler = aiController.getCharacterHandler;
        movementHandler = characterHandler.getMovementHandler;

        characterHandler.getDelegates.delegate_combat_onImpactTaken += UpdateLastImpactTaken;

        mainMaterial = headBase.GetComponent<MeshRenderer>().material;

        glowPngMaterial = glowPngRenderer.material;
        glowPngBaseAlpha = glowPngMaterial.GetColor("_TintColor").a;

        headAnimator = GetComponent<Animator>();

        characterHandler.getDelegates.delegate_onDeath += OnDeath;

        if (ps_steam != null)
            ps_steam.enableEmission = false;

        // Setup Material
        if (glowPngMaterial != null)
        {
            Color glowPNGBaseColor = glowPngMaterial.GetColor("_TintColor");
            glowPngMaterial.SetColor("_TintColor", new Color(glowPNGBaseColor.r, glowPNGBaseColor.g, glowPNGBaseColor.b, 0f));
        }

        // Every renderer in slicedBodyRenderers is expected to share this one clone. An empty
        // array throws here.
        slicedPartsMaterial = Instantiate(slicedBodyRenderers[0].sharedMaterial);
        foreach (var r in slicedBodyRenderers)
            r.sharedMaterial = slicedPartsMaterial;
        slicedPartsMaterial.SetFloat("_EmissiveStrength", 0f);

        // Registers the head with the player's absorb module.
        AbsorbInit();
    }

    private void Update()
    {
        if((currentTarget = aiController.getAiKnowledge.currentTarget) != null)
        {
            float distance = Vector3.Distance(transform.position, currentTarget.transform.position);
            // Linear remap: with start 6 and end 3, a distance of 4.5 gives 1 - 1.5/3 = 0.5. A
            // distance of 3 or less clamps to 1, and 6 or more clamps to 0.
            float glow = 1f - (distance - glowOnDistanceEnd) / (glowOnDistanceStart - glowOnDistanceEnd);
            glow = Mathf.Clamp(glow, 0, 1f);

            if (glow > 0f)
            {
                if (ps_steam != null)
                {
                    if (glow > 0.6f)
                        ps_steam.enableEmission = true;
                    else
                        ps_steam.enableEmission = false;
                }

                // Throttles the Detected animation to at most once every 2 seconds while the
                // target is in glow range.
                if (Time.time - lastTimeDetectedAnimationPlayed > 2f)
                {
                    headAnimator.Play("Detected");
                    lastTimeDetectedAnimationPlayed = Time.time;
                }

                inflationLight.intensity = glow * inflationProgressLightIntensity;
                slicedPartsMaterial.SetFloat("_EmissiveStrength", slicedBodyEmissionMultiplier * glow);
            }
            else
            {
                if (ps_steam != null)
                    ps_steam.enableEmission = false;
                inflationLight.intensity = 0f;
                slicedPartsMaterial.SetFloat("_EmissiveStrength", 0f);
            }

            if (glowPngMaterial != null)
            {
                Color glowPNGBaseColor = glowPngMaterial.GetColor("_TintColor");
                glowPngMaterial.SetColor("_TintColor", new Color(glowPNGBaseColor.r, glowPNGBaseColor.g, glowPNGBaseColor.b, glow * glowPngBaseAlpha));
            }

            mainMaterial.SetColor("_EmissionColor", Color.red * glow);
        }


        // In instant mode this block runs only after detach has started the fuse. In the other
        // mode it also polls the AI condition to start the fuse.
        if (!instantExplode || (instantExplode && isStartedToExplode))
        {
            if (!isStartedToExplode)
                if (aiController.CheckCondition(Data_AIBehaviour_State.ConditionType.TargetInWeaponReach))
                    StartExploding();

            if (isStartedToExplode)
            {
                // Example with a 2.4 second duration and multiplier 1: after 1.2 seconds progress
                // is 0.5, so the body's speed multiplier becomes 1 - 0.25 = 0.75. These values
                // overwrite the proximity glow set above in the same frame.
                float progress = (Time.time - startedToExplodeTime) / inflationDuration;
                progress *= chargeProgressMultiplier;

                // The entry is added once and then updated each frame. Nothing in this class
                // removes it.
                if (!movementHandler.speedMultipliers.ContainsKey("Bomber Slowdown"))
                    movementHandler.speedMultipliers.Add("Bomber Slowdown", 0f);
                movementHandler.speedMultipliers["Bomber Slowdown"] = 1f - (progress / 2f);

                mainMaterial.SetColor("_EmissionColor", Color.red * inflationProgressEmission * progress);
                inflationLight.intensity = progress * inflationProgressLightIntensity;
                slicedPartsMaterial.SetFloat("_EmissiveStrength", slicedBodyEmissionMultiplier * progress);

                for (int i = 0; i < onInflationParticles.Length; ++i)
                {
                    if (onInflationParticles[i].progress <= progress)
                        onInflationParticles[i].particle.Play();
                    else onInflationParticles[i].particle.Stop();
                }

                // The head cross-fades only when inflation is neither the current nor the next
                // state, so the 0.25 second fade is not restarted every frame.
                if (!headAnimator.GetCurrentAnimatorStateInfo(0).IsName(inflationStateName))
                    if(!headAnimator.GetNextAnimatorStateInfo(0).IsName(inflationStateName)) 
                        headAnimator.CrossFadeInFixedTime(inflationStateName, 0.25f);
            }

            // Since progress is elapsed time times the multiplier divided by the duration, this
            // fires on the first frame where progress exceeds 1.
            if (isStartedToExplode && Time.time - startedToExplodeTime > (inflationDuration / chargeProgressMultiplier))
                Explode();
        }
    }

    /// <summary>
    /// The head collider is a trigger until detach, so solid contacts reach this only for the
    /// launched head. Ghost-layer characters and the head's own body are skipped.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.collider.CompareTag("CharacterHitablePoint"))
        {
            var character = collision.collider.GetComponent<Gameplay_HitablePoint>().getPassHitCharacter;

            // Ignore collision from ghosts.
            if (character.gameObject.layer == LayerMask.NameToLayer("CharacterGhost"))
                return;

            TouchedCharacter(character);
            return;
        }

        if(collision.collider.CompareTag("Character"))
        {
            var character = collision.collider.GetComponent<CharacterHandler>();
            if (character == characterHandler)
                return;

            if (character.gameObject.layer == LayerMask.NameToLayer("CharacterGhost"))
                return;

            TouchedCharacter(character);
            return;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // The check on didInit keeps the body's own hitable points from reacting before setup is
        // complete.
        if (characterHandler == null || !characterHandler.didInit)
            return;

        if (other.CompareTag("CharacterHitablePoint"))
        {
            var character = other.GetComponent<Gameplay_HitablePoint>().getPassHitCharacter;
            if (character == null || character == characterHandler)
                return;

            // Ignore collision from ghosts.
            if (character.gameObject.layer == LayerMask.NameToLayer("CharacterGhost"))
                return;

            // Before detach, only the player can set the head off. After detach, all contacts are
            // ignored for the first 0.1 seconds so the launch cannot blow it up at once.
            if ((!character.getIsPlayer && !didDetach)
                || (didDetach && Time.time - detachTime < 0.1f))
                return;

            // Ignore collision with player if it is in the air and moving towards the sky
            if (!didDetach && character.getIsPlayer && !character.onGround
                && character.getRigidBody.velocity.y > 0f)
                return;

            TouchedCharacter(character);
        }

        // Check collision with hitable-props
        if (other.CompareTag("Prop"))
        {
            var prop = other.GetComponent<PropHandler>();
            if (prop != null)
            {
                // Props that trigger collision-sensitive fuses explode the head at once, in either
                // phase.
                if (prop.getTriggersCollisionSensetiveFuses)
                    Explode();
            }
        }
    }
       
    #endregion

    /// <summary>
    /// Player contact starts a 0.1 second fuse that a hit can still cancel. Any other character
    /// makes the head explode at once. Before detach, detachTime is 0, so the 0.2 second check only
    /// needs that much time since the level started.
    /// </summary>
    private void TouchedCharacter(CharacterHandler character)
    {
        if (character.getIsPlayer)
        {
            if (Time.time > detachTime + 0.2f)
            {
                if (fuseDelayCoroutine != null)
                    return;

                fuseDelayCoroutine = StartCoroutine(FuseDelay());
            }
        }
        else
            Explode();
    }

    private IEnumerator FuseDelay()
    {
        yield return new WaitForSeconds(0.1f);
        Explode();
    }

    private void OnCollisionStay(Collision collision)
    {
        // Each physics step of sustained contact keeps 90 percent of the velocity, so a resting or
        // sliding head soon stops.
        rigidBody.velocity *= 0.9f;   
    }

    /// <summary>
    /// Explodes on a grounded, non-ghost target within weapon reach plus the target's collider
    /// radius, but only while this body is still alive.
    /// </summary>
    private void CheckDistanceToTargetAndExplode()
    {
        if (currentTarget == null)
            return;

        if (characterHandler.getCharacterData.currentHitPoints <= 0)
            return;

        // Ignore collision from ghosts.
        if (currentTarget.gameObject.layer == LayerMask.NameToLayer("CharacterGhost"))
            return;

        if (!currentTarget.onGround)
            return;

        if (aiController.getAiKnowledge.distanceToTarget < (characterHandler.getWeaponReachRange + currentTarget.getCharacterCollider.radius))
            Explode();
    }

    private void UpdateLastImpactTaken(Vector3 impact)
    {
        lastImpactTaken = impact;
    }

    private void StartExploding()
    {
        isStartedToExplode = true;
        startedToExplodeTime = Time.time;
    }

    /// <summary>
    /// The didExplode flag guards against re-entry. A live body is killed first. An attached head
    /// whose body is already dead is launched instead and returns without the blast.
    /// </summary>
    public void Explode()
    {
        if (didExplode)
            return;
        didExplode = true;

        if (characterHandler != null && characterHandler.getCharacterData.currentHitPoints > 0)
            characterHandler.Kill();
        else if (!didDetach)
        {
            DetachAndLaunch();
            return;
        }

        // The explosion area is centred on headBase and attributed to the player character.
        CombatHandler.AreaEvent(headBase.transform.position, explosionAreaEvent, Character_CustomModule_PlayerController.playerCharacter);

        slicedPartsMaterial.SetFloat("_EmissiveStrength", 0f);

        foreach (var b in slicedBodyParts)
        {
            var rBody = b.GetComponent<Rigidbody>();
            rBody.isKinematic = false;
            // Each part is pushed outward along its parent's local offset, so parts fly away from
            // the head's centre.
            rBody.AddForce(rBody.transform.parent.localPosition.normalized * slicedBodyPartsLaunchForce, ForceMode.Impulse);

            b.parent = EffectHandler.instance.transform;
            b.localScale = Vector3.one;
            Destroy(b.gameObject, 3f);
        }

        Destroy(gameObject);
    }

    private void OnDeath(CharacterHandler character)
    {
        DetachAndLaunch();
    }

    private void DetachAndLaunch()
    {
        didDetach = true;
        detachTime = Time.time;

        StartExploding();
        // Set after StartExploding resets the start time, so the doubled rate applies to the whole
        // fuse.
        chargeProgressMultiplier = 2f;

        // Reparenting under EffectHandler frees the head from the body's transform, so the body's
        // movement and removal no longer carry it.
        transform.parent = EffectHandler.instance.transform;
        transform.tag = "Untagged";
        gameObject.layer = LayerMask.NameToLayer("Projectile (Passthrough)");
        rigidBody.isKinematic = false;
        // Stops the now-solid head from colliding with its own body's collider.
        Physics.IgnoreCollision(headCollider, characterHandler.getCharacterCollider);
        headCollider.isTrigger = false;

        int launchXSide = 0;
        // The launch goes in the sign of the last hit's swing; the player's facing direction is
        // used only when that x is exactly 0. With force (5, 2.25) and a negative swing, the
        // impulse is (-5, 2.25).
        if (characterHandler.getLastHitTakenSwingAngle.x != 0f)
            launchXSide = characterHandler.getLastHitTakenSwingAngle.x > 0f ? 1 : -1; 
        else
            launchXSide = Character_CustomModule_PlayerController.playerCharacter.getFacingDirection;

        Vector3 launchForce = new Vector3(deathByDamageLaunchForce.x * launchXSide, deathByDamageLaunchForce.y);
        rigidBody.velocity = Vector3.zero;
        rigidBody.AddForce(launchForce, ForceMode.Impulse);
        // The integer Range gives a torque of 5 to 14, since the upper bound is exclusive.
        rigidBody.AddTorque(Vector3.up * UnityEngine.Random.Range(5, 15), ForceMode.Impulse);
    }

    #region Absorbable Implementation
    public void OnAbsorbTargeted(bool isTargeted)
    {
    }

    /// <summary>
    /// The head is launched toward the absorb point's side, since an absorb point right of the head
    /// gives plus x. A running fuse is restarted, which delays the blast.
    /// </summary>
    public void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        if (!didDetach)
            return;

        rigidBody.velocity = Vector3.zero;

        int launchXSide = (absorbPoint - transform.position).x > 0 ? 1 : -1;

        Vector3 launchForce = new Vector3(deathByDamageLaunchForce.x * launchXSide, deathByDamageLaunchForce.y);
        rigidBody.AddForce(launchForce, ForceMode.Impulse);
        rigidBody.AddTorque(Vector3.one * UnityEngine.Random.Range(5, 15), ForceMode.Impulse);

        StartCoroutine(OnAbsorbVelocityAdjustment());

        if(isStartedToExplode)
                startedToExplodeTime = Time.time;
    }

    public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
    }

    public void AbsorbInit()
    {
        Character_CustomModule_Player_Absorb.instance.AbsorbInit(this);
    }

    /// <summary>
    /// After one physics step, x velocity drops to 30 percent and y rises 3.5 times. Then y is
    /// damped by 0.9 per step, but the 0.4 second countdown only advances while y is below 0.5, so
    /// a fast rise is left alone.
    /// </summary>
    private IEnumerator OnAbsorbVelocityAdjustment()
    {
        // Let the impact move this object a little
        yield return new WaitForFixedUpdate();
        rigidBody.velocity = new Vector3(rigidBody.velocity.x * 0.3f, rigidBody.velocity.y * 3.5f);

        float slowdownDuration = 0.4f;
        while (slowdownDuration > 0f)
        {
            if(rigidBody.velocity.y < 0.5f)
            {
                rigidBody.velocity = new Vector3(rigidBody.velocity.x, rigidBody.velocity.y * 0.9f);
                slowdownDuration -= Time.fixedDeltaTime;
            }

            yield return new WaitForFixedUpdate();
        }
    }
    #endregion

    #region Hitable Interface
    /// <summary>
    /// A hit during the player-touch fuse cancels it, so hitting the head right after contact
    /// prevents that blast.
    /// </summary>
    public void TakeHit(HitParameters hitParameters)
    {
        // If its fusing, cancel fuse delay.
        if (fuseDelayCoroutine != null)
        {
            StopCoroutine(fuseDelayCoroutine);
            fuseDelayCoroutine = null;
        }

        // If hasn't detached yet, take normal damage.
        if(!didDetach)
        {
            // While attached, player hits are ignored. Non-player hits pass to the body only if
            // its last hit was more than 0.1 seconds ago.
            if(hitParameters.hitter != null && !hitParameters.hitter.getIsPlayer
                && (Time.time - characterHandler.getCombatHandler.getLastHitTakenTime) > 0.1f)
            {
                characterHandler.TakeHit(hitParameters);
                return;
            }
            return;
        }

        // Since it detached, act like a prop
        if (Time.time - detachTime < 0.1f)
            return;

        // Once detached, a hit from any non-player hitter detonates the head. Player or hitterless
        // hits knock it instead.
        if(didDetach && !didExplode && hitParameters.hitter != null && !hitParameters.hitter.getIsPlayer)
        {
            Explode();
            return;
        }

        int launchXSide = hitParameters.hitImpact.x > 0 ? 1 : -1;
        // With a CharacterHandler hitter, the head is pushed away from it, overriding the side
        // taken from hitImpact.
        if (hitParameters.hitter != null && hitParameters.hitter is CharacterHandler casted)
            launchXSide = (transform.position - casted.transform.position).x >= 0 ? 1 : -1;

        Vector3 launchForce = new Vector3(deathByDamageLaunchForce.x * launchXSide, deathByDamageLaunchForce.y);
        rigidBody.velocity = Vector3.zero;
        rigidBody.AddForce(launchForce, ForceMode.Impulse);
        rigidBody.AddTorque(Vector3.one * UnityEngine.Random.Range(5, 15), ForceMode.Impulse);

        StartCoroutine(OnAbsorbVelocityAdjustment());

        // Each knock restarts the fuse, so repeated hits keep the head in the air without it
        // exploding.
        if (isStartedToExplode)
            startedToExplodeTime = Time.time;

        EffectHandler.instance.PlayHitEffect(transform.position);
    }

    public void TakeHeal(float healAmount) { }

    public void Kill()
    {

    }
    #endregion

    /// <summary>
    /// Plays the given sound profile at the head's transform.
    /// </summary>
    public void Sound(Profile_SoundEffect profile)
    {
        profile.PlayAtOrigin(transform);
    }
}
