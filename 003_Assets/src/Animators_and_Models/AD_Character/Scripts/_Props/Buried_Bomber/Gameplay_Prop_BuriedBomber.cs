/*
 * Runs a bomb prop that stays attached to a parent PropHandler until an impact, an absorb or an
 * outside call detaches it. Once detached, it explodes a fixed time later or on contact. Each
 * frame, Update rescans for the nearest character at most twice a second. That distance drives an
 * animator parameter, a smoothed glow, steam particles and emission on the body and the
 * sliced-part materials. Prop impacts, absorbs and hits all reach Detach, which starts the timer
 * that didActivate reads and turns the bomb into a free, solid rigidbody. Explode fires the area
 * event at most once, guarded by didExplode and canExplode, and scatters the sliced parts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Gameplay_Prop_BuriedBomber : MonoBehaviour, IAbsorbable, IHitable
{
    /// <summary>
    /// True once Activate has set detachTime; -1 means the bomb was never activated.
    /// </summary>
    public bool didActivate => detachTime != -1;

    #region IAbsorbable  
    public Transform GetAbsorbableTransform => absorbableTransform;
    public Material GetAbsorbableMaterial => absorbableRenderer.material;
    public GameObject[] GetAbsorbableAdditionals => absorbableAdditionals;
    public GameObject OnAbsorbableTargetableGraphic => onAbsorbableTargetableGraphic;
    /// <summary>
    /// Implemented explicitly, so this radius is only reachable through an IAbsorbable reference.
    /// </summary>
    float IAbsorbable.GetAbsorbableRadius => 0.8f;
    public AbsorbableLockedDirection GetAbsorbableLockedDirection => AbsorbableLockedDirection.None;
    public float GetAbsorbableLockedAngle => 45;
    public int GetAbsorbablePriority => 0;
    public float AbsorbableEmissionMultiplier { get; set; }
    public Vector3 GetAbsorbableMarkerOffset => Vector3.zero;
    #endregion
    #region IHitable
    public Transform GetHitableTransform => transform;
    public MarkerType GetMarkerType => MarkerType.Invisible;
    #endregion

    #region Variables  
    [SerializeField]
    private Data_AnimationEvent_Area explosionAreaEvent;
    [SerializeField]
    private bool canExplode = true;
    [SerializeField]
    private bool usingLineOfSight;
    [SerializeField]
    private bool targetPlayerOnly;
    /// <summary>
    /// Update compares Time.time with detachTime plus this value. With the default 2, a bomb
    /// detached at t=10 explodes on the first frame after t=12.
    /// </summary>
    [TooltipAttribute("How long will be bomb hold before exploding after detaching?")]

    public float postDetachLifetime = 2;
    /// <summary>
    /// Glow is 0 at or beyond glowOnDistanceStart and 1 at or inside glowOnDistanceEnd. Distance is
    /// measured to one unit above the target's position.
    /// </summary>
    [SpaceAttribute()]
    [HeaderAttribute("Reaction over distance to target")]
    [SerializeField]
    private float glowOnDistanceStart = 6;
    [SerializeField]
    private float glowOnDistanceEnd = 3;
    [SpaceAttribute()]
    [HeaderAttribute("Others")]
    [SerializeField]
    private Vector2 absorbVelocityMultiplier = new Vector3(0.25f, 3, 0);
    [SerializeField]
    [TooltipAttribute("The angle this bomb will be launched over an enemy when absorbed.")]

    private float absorbLaunchAngle = 40;
    [SerializeField]
    [TooltipAttribute("The distance this will be thrown behind the absorber on absorb.")]

    private float absorbNoTargetDistance = 1.5f;
    [SerializeField]
    private ParticleSystem ps_steam;
    [SerializeField]
    private Renderer glowPngRenderer;
    [SerializeField]
    private Light glowLight;
    [SerializeField]
    private ParticleSystem psOnDeath;
    /// <summary>
    /// x is the horizontal impulse, multiplied by a direction of 1 or -1 (and by 1.5 more in
    /// TakeHit); y is the upward impulse.
    /// </summary>
    [SerializeField]
    private Vector2 deathByDamageLaunchForce = new Vector2(5, 2.25f);

    [SerializeField]
    private Transform[] slicedBodyParts;
    [SerializeField]
    private float slicedBodyPartsLaunchForce = 4.5f;
    [SerializeField]
    private float slicedBodyEmissionMultiplier = 2;
    [SerializeField]
    private Renderer[] slicedBodyRenderers;
    [SerializeField]
    private Transform headBase;
    /// <summary>
    /// didDetach and detachTime are set together, only in Activate.
    /// </summary>
    private bool didDetach;
    private float detachTime = -1;
    /// <summary>
    /// Smoothed glow in 0..1 that every visual effect reads.
    /// </summary>
    private float previousGlowValue;

    /// <summary>
    /// Absolute Time.time until which player contact is ignored. TakeHit sets it five seconds ahead
    /// when the player hits a detached bomb.
    /// </summary>
    private float ignorePlayerDuration;
    /// <summary>
    /// Only the sign of its x is read, to pick the launch direction in DetachAndLaunch.
    /// </summary>
    private Vector3 lastImpactTaken;
    private Material glowPngMaterial;
    private float glowPngBaseAlpha;
    private float glowLightBaseIntentsity;
    private Material slicedPartsMaterial;
    private Rigidbody rigidBody;
    private Collider bombCollider;

    private Animator animator;
    private Transform closestTarget;
    private Material mainMaterial;

    private PropHandler propHandler;
    private LayerMask charactersLayerMask;

    public Delegate_Simple delegate_onLaunch;
    public Delegate_Simple delegate_onExplode;



    #region IAbsorb
    [SerializeField]
    private Transform absorbableTransform;
    [SerializeField]
    private Renderer absorbableRenderer;
    [SerializeField]
    private GameObject[] absorbableAdditionals;
    [SerializeField]
    private GameObject onAbsorbableTargetableGraphic;
    public bool IsAbsorbEnabled => true;
    public bool IsAbsorbProtected { get; set; } = false;


    #endregion
    #endregion

    /// <summary>
    /// Caches components and materials that UpdateGlow and Explode use every frame. The rigidbody
    /// starts kinematic so the bomb stays put until Detach.
    /// </summary>
    private void Awake()
    {
        propHandler = GetComponentInParent<PropHandler>();
        if (propHandler != null)
        {
            propHandler.delegate_onImpactTaken += OnTakeImpact;
        }

        rigidBody = GetComponent<Rigidbody>();
        rigidBody.isKinematic = true;
        bombCollider = GetComponent<Collider>();

        animator = GetComponent<Animator>();
        // The animator sees the bomb as far from any target until UpdateGlow writes a real
        // distance.
        animator.SetFloat("Distance", 9000);

        // Renderer.material returns a per-renderer instance, so emission changes affect only this
        // bomb.
        mainMaterial = headBase.GetComponent<MeshRenderer>().material;

        glowPngMaterial = glowPngRenderer.material;
        // The authored alpha is saved before being zeroed below; later it scales the fade.
        glowPngBaseAlpha = glowPngMaterial.GetColor("_TintColor").a;
        glowLightBaseIntentsity = glowLight.intensity;

        charactersLayerMask = GlobalParameters.instance.getCharacterLayerMask;
        frontalGroundLayerMask = GlobalParameters.instance.getFrontalGroundMask;

        if (ps_steam != null)
        {
            ps_steam.enableEmission = false;
        }

        if (glowPngMaterial != null)
        {
            Color glowPngColor = glowPngMaterial.GetColor("_TintColor");
            glowPngMaterial.SetColor("_TintColor", new Color(glowPngColor.r, glowPngColor.g, glowPngColor.b, 0));
        }

        // Clones the first sliced renderer's material and shares the clone across all of them. One
        // SetFloat then drives every part without touching the shared asset. Needs at least one
        // entry in slicedBodyRenderers.
        slicedPartsMaterial = Instantiate(slicedBodyRenderers[0].sharedMaterial);
        foreach (Renderer slicedBodyRenderer in slicedBodyRenderers)
            slicedBodyRenderer.sharedMaterial = slicedPartsMaterial;
        slicedPartsMaterial.SetFloat("_EmissiveStrength", 0);

        // Registers this bomb with the player's absorb module so it can be targeted.
        AbsorbInit();
    }

    private void Update()
    {
        RefreshClosestTarget();
        UpdateGlow();

        // This is the timed explosion after detach. Explode's didExplode guard stops repeats on
        // later frames.
        if (didDetach && Time.time > detachTime + postDetachLifetime)
        {
            Explode();
        }
    }

    private void UpdateGlow()
    {
        // A non-positive start distance switches off all distance reactions, including the
        // animator parameter.
        if (glowOnDistanceStart <= 0)
            return;

        float distanceToTarget = 9000;
        if (closestTarget != null)
        {
            distanceToTarget = Vector3.Distance(transform.position, closestTarget.position + Vector3.up);
        }
        // A detached bomb is treated as at distance zero, so it reads as fully armed.
        if (didDetach)
        {
            distanceToTarget = 0;
        }

        animator.SetFloat("Distance", distanceToTarget);
        // With start 6 and end 3, distance 4.5 gives 1 - (4.5-3)/3 = 0.5. Distance 9 gives -1 and
        // distance 2 gives 1.33, and the clamp brings both into 0..1.
        float glow = 1 - (distanceToTarget - glowOnDistanceEnd) / (glowOnDistanceStart - glowOnDistanceEnd);
        glow = Mathf.Clamp(glow, 0, 1);
        if (didDetach)
            glow = 1;


        // Moves at most 5 per second, so a full fade from 0 to 1 takes 0.2 seconds.
        previousGlowValue = Mathf.MoveTowards(previousGlowValue, glow, 5 * Time.deltaTime);

        // Steam runs only while the smoothed glow is above 0.6 and is stopped otherwise.
        if (previousGlowValue > 0)
        {
            if (ps_steam != null)
                if (previousGlowValue > 0.6f)
                {
                    ps_steam.Play();
                }
                else
                {
                    ps_steam.Stop();
                }
        }
        else if (ps_steam != null && ps_steam.isPlaying)
            ps_steam.Stop();

        if (glowPngMaterial != null)
        {
            Color glowPngColor = glowPngMaterial.GetColor("_TintColor");
            // Alpha is the saved base alpha scaled by the glow, so glow 0.5 gives half the
            // authored alpha.
            glowPngMaterial.SetColor("_TintColor", new Color(glowPngColor.r, glowPngColor.g, glowPngColor.b, previousGlowValue * glowPngBaseAlpha));
        }

        if (glowLight != null)
        {
            glowLight.intensity = previousGlowValue * glowLightBaseIntentsity;
        }

        slicedPartsMaterial.SetFloat("_EmissiveStrength", slicedBodyEmissionMultiplier * previousGlowValue);

        mainMaterial.SetColor("_EmissionColor", Color.red * previousGlowValue);
    }

    private float refreshClosestTargetTime;
    /// <summary>
    /// Throttled to one scan every 0.5 s; between scans closestTarget keeps its last value. When
    /// canExplode is false, no scan runs and the previous target stays.
    /// </summary>
    private void RefreshClosestTarget()
    {
        if (!canExplode) return;
        if (Time.time - refreshClosestTargetTime < 0.5f)
            return;
        closestTarget = null;
        refreshClosestTargetTime = Time.time;
        // The query sphere is 2 units wider than the glow start range, so characters just outside
        // it are still found.
        Collider[] colliders = Physics.OverlapSphere(transform.position, glowOnDistanceStart + 2, charactersLayerMask);
        float shortestDistance = 9000;
        Transform closest = null;
        foreach (Collider c in colliders)
        {
            // With targetPlayerOnly set, every collider except the player's character collider is
            // skipped.
            if (targetPlayerOnly && c != Character_CustomModule_PlayerController.playerCharacter.getCharacterCollider)
                continue;
            // Both ends are lifted half a unit, so the distance and the sight ray start above the
            // pivots.
            Vector3 heightMode = transform.position + Vector3.up * 0.5f;
            Vector3 pos2 = c.transform.position + Vector3.up * 0.5f;
            float distance = Vector3.Distance(heightMode, pos2);
            if (distance < shortestDistance)
            {
                // When line of sight is required, a ground hit between the two points rejects this
                // candidate. Otherwise the nearer candidate replaces the current best.
                if (usingLineOfSight && Physics.Raycast(heightMode, pos2 - heightMode, out raycastHit, distance, frontalGroundLayerMask))
                { }
                else
                {
                    shortestDistance = distance;
                    closest = c.transform;
                }
            }
        }

        closestTarget = closest;
    }

    private LayerMask frontalGroundLayerMask;
    private RaycastHit raycastHit;
    private bool didExplode;
    /// <summary>
    /// Contact with a character's hitable point sets the bomb off, after ghost and player
    /// filtering.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (!canExplode) return;

        if (other.CompareTag("CharacterHitablePoint"))
        {
            CharacterHandler character = other.GetComponent<Gameplay_HitablePoint>().getPassHitCharacter;
            if (character == null)
                return;

            // Characters on the CharacterGhost layer count only if they are non-player AI whose
            // current intention is a TogglePractical with getTriggerBombs set.
            if (character.gameObject.layer == LayerMask.NameToLayer("CharacterGhost"))
            {
                if (character.getIsPlayer)
                    return;

                Data_AIBehaviour_Intention intention = character.getAiController.getCurrentIntention;
                if (intention == null || !(intention is Data_AIBehaviour_Intention_TogglePractical))
                    return;

                if (!((Data_AIBehaviour_Intention_TogglePractical)intention).getTriggerBombs)
                    return;
            }

            if (character.getIsPlayer)
            {
                // Inside the player ignore window, the collider is cycled so the overlap is
                // reported again later instead of triggering now.
                if (Time.time < ignorePlayerDuration)
                {
                    StartCoroutine(RefreshCollider(Time.time - ignorePlayerDuration));
                    return;
                }
                else
                {
                    // A player above the bomb and moving upward passes over it, and the collider
                    // is cycled after 0.5 s.
                    if (character.getRigidBody.velocity.y > 0 && transform.position.y < character.transform.position.y)
                    {
                        StartCoroutine(RefreshCollider(0.5f));
                        return;
                    }
                }

            }


            // Player contact starts the delayed fuse once; any other character explodes the bomb
            // at once.
            if (character.getIsPlayer && Time.time > ignorePlayerDuration)
            {
                if (fuseDelayCoroutine == null)
                    fuseDelayCoroutine = StartCoroutine(FuseDelay());
            }
            else
            {
                Explode();
            }
        }


        // After detaching, touching another prop flagged getTriggersCollisionSensetiveFuses sets
        // the bomb off. Its own parent prop is excluded.
        if (other.CompareTag("Prop"))
        {
            if (didDetach)
            {
                PropHandler prop = other.GetComponent<PropHandler>();
                if (prop != null && prop != propHandler && prop.getTriggersCollisionSensetiveFuses)
                {
                    Explode();

                }
            }
        }
    }

    Coroutine fuseDelayCoroutine;
    /// <summary>
    /// Waits 0.1 s, then explodes unless the bomb was activated within the last 0.3 s. For example,
    /// if activated at t=5.0 and checked at t=5.2, it does not explode. TakeHit stops this
    /// coroutine, so a hit within the 0.1 s prevents the blast.
    /// </summary>
    private IEnumerator FuseDelay()
    {
        yield return new WaitForSeconds(0.1f);
        if (detachTime == -1 || Time.time - detachTime > 0.3f)
        {
            Explode();
        }
    }

    /// <summary>
    /// Solid-contact counterpart of OnTriggerEnter, used once Detach has made the collider
    /// non-trigger. Here a player outside the ignore window explodes the bomb without the fuse
    /// delay.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (!canExplode) return;

        if (collision.collider.CompareTag("CharacterHitablePoint"))
        {
            CharacterHandler character = collision.collider.GetComponent<Gameplay_HitablePoint>().getPassHitCharacter;
            if (character == null)
                return;

            if (character.gameObject.layer == LayerMask.NameToLayer("CharacterGhost"))
            {
                if (character.getIsPlayer)
                    return;

                Data_AIBehaviour_Intention intention = character.getAiController.getCurrentIntention;
                if (intention == null || !(intention is Data_AIBehaviour_Intention_TogglePractical))
                    return;

                if (!((Data_AIBehaviour_Intention_TogglePractical)intention).getTriggerBombs)
                    return;
            }

            if (character.getIsPlayer && Time.time < ignorePlayerDuration)
                return;

            Explode();
        }


        // A character's own collider counts as well, except for ghosts.
        if (collision.collider.CompareTag("Character"))
        {
            CharacterHandler character = collision.collider.GetComponent<CharacterHandler>();

            if (character.gameObject.layer == LayerMask.NameToLayer("CharacterGhost"))
                return;

            if (character.getIsPlayer && Time.time < ignorePlayerDuration)
                return;

            Explode();
        }

        if (collision.collider.CompareTag("Prop"))
        {
            if (didDetach)
            {
                PropHandler prop = collision.collider.GetComponent<PropHandler>();
                if (prop != null && prop != propHandler && prop.getTriggersCollisionSensetiveFuses)
                {
                    Explode();
                }
            }
        }
    }

    /// <summary>
    /// Forces canExplode on first, so the guard in Explode cannot block this call.
    /// </summary>
    public void ExplodeNow()
    {
        canExplode = true;
        Explode();
    }

    public void Explode()
    {
        if (didExplode) return;
        if (!canExplode)
            return;
        didExplode = true;
        // Centered on headBase, passing the player character as the event's source.
        CombatHandler.AreaEvent(headBase.transform.position, explosionAreaEvent, Character_CustomModule_PlayerController.playerCharacter);

        // Unity destroys the object at the end of the frame, so the rest of this method still
        // runs.
        if (didDetach)
            Destroy(gameObject);

        slicedPartsMaterial.SetFloat("_EmissiveStrength", 0);

        // Sliced parts are reparented under EffectHandler so they outlive this object. Each
        // becomes a physics body with an impulse scaled by slicedBodyPartsLaunchForce and is
        // removed after 10 seconds.
        foreach (Transform part in slicedBodyParts)
        {
            Rigidbody rb = part.GetComponent<Rigidbody>();
            rb.isKinematic = false;
            rb.AddForce(new Vector3(Random.Range(-1, 1), Random.Range(-1, 1), Random.Range(-1, 1)) * slicedBodyPartsLaunchForce, ForceMode.Impulse);
            part.parent = EffectHandler.instance.transform;
            part.localScale = Vector3.one;
            part.GetComponent<Collider>().enabled = true;
        }

        foreach (Transform part in slicedBodyParts)
        {
            Destroy(part.gameObject, 10);
        }

        delegate_onExplode?.Invoke();
    }

    /// <summary>
    /// Direction is the sign of lastImpactTaken.x, or the player's facing direction when x is
    /// exactly 0. For example, x = -0.3 with the default force gives an impulse of (-5, 2.25).
    /// </summary>
    private void DetachAndLaunch()
    {
        Detach();

        int distance = 0;

        if (lastImpactTaken.x != 0)
            distance = lastImpactTaken.x >= 0 ? 1 : -1;
        else
            distance = Character_CustomModule_PlayerController.playerCharacter.getFacingDirection;



        Vector3 forceToAdd = new Vector3(deathByDamageLaunchForce.x * distance, deathByDamageLaunchForce.y);

        rigidBody.AddForce(forceToAdd, ForceMode.Impulse);
        // Random.Range on ints excludes the maximum, so each torque axis gets 5 to 14.
        rigidBody.AddTorque(Vector3.one * Random.Range(5, 15), ForceMode.Impulse);

        delegate_onLaunch?.Invoke();
    }

    /// <summary>
    /// Activate runs first to start the timer. The bomb then leaves the prop's hierarchy, becomes
    /// dynamic and solid, and stops listening for further prop impacts.
    /// </summary>
    public void Detach()
    {
        Activate();

        transform.parent = EffectHandler.instance.transform;
        rigidBody.isKinematic = false;
        bombCollider.isTrigger = false;

        if (propHandler != null)
        {
            propHandler.delegate_onImpactTaken -= OnTakeImpact;
        }
    }

    /// <summary>
    /// Starts the post-detach timer and the shake without unparenting or freeing the bomb. Called
    /// alone, it still leads to a timed explosion through Update.
    /// </summary>
    public void Activate()
    {
        didDetach = true;
        detachTime = Time.time;
        canExplode = true;

        animator.Play("Quick Shake");

        if (psOnDeath != null)
        {
            psOnDeath.Play();
        }

    }

    /// <summary>
    /// Ignores the passed vector and uses the prop's last hit angle instead; doubling keeps its
    /// sign.
    /// </summary>
    private void OnTakeImpact(Vector3 impact)
    {
        lastImpactTaken = propHandler.getLastHitTakenAngle * 2;
        DetachAndLaunch();
    }

    public void ConsumableDetach()
    {
        Detach();
    }

    #region Absorb
    /// <summary>
    /// A still-attached bomb is first launched as if hit, with its impact vector pointing toward
    /// the absorb point. The absorb throw then replaces its velocity after the next physics step.
    /// </summary>
    public void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        if (!didDetach)
        {
            lastImpactTaken = (absorbPoint - transform.position) + Vector3.up;
            DetachAndLaunch();
        }

        AbsorbLaunch(absorber, absorbPoint);

        StartCoroutine(RefreshCollider());
    }
    public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        return;
    }
    public void OnAbsorbTargeted(bool isTargeted)
    {
    }
    public void AbsorbInit()
    {
        Character_CustomModule_Player_Absorb.instance.AbsorbInit(this);
    }
    private void AbsorbLaunch(CharacterHandler absorber, Vector3 absorbPoint)
    {
        StartCoroutine(HandleAbsorbLaunch(absorber, absorbPoint));
    }
    /// <summary>
    /// Velocity is cleared, and the throw is computed after the next fixed update.
    /// </summary>
    private IEnumerator HandleAbsorbLaunch(CharacterHandler absorber, Vector3 absorbPoint)
    {
        rigidBody.velocity = Vector3.zero;
        yield return new WaitForFixedUpdate();

        float xDifference = transform.position.x - absorber.transform.position.x;
        // For a bomb at x=0 and an absorb point at x=3, the result is -1, so the grounded target
        // is x=1.75.
        int launchDirection = (absorbPoint.x - transform.position.x) > 0 ? -1 : 1;

        Vector3 throwVelocity = Vector3.zero;

        // When ground lies within one unit below, a catapult velocity at absorbLaunchAngle aims at
        // the parent prop's height. In the air, the bomb is thrown straight toward a point 2 units
        // from the absorb point at speed 8 plus the horizontal gap: bomb at 0 and absorb at 3 aim
        // at x=1 at speed 9.
        if (Physics.Raycast(transform.position + transform.up * 0.5f, Vector3.down, 1, GlobalParameters.instance.getAllGroundMask))
        {
            Vector3 centerBehind = new Vector3(absorbPoint.x + launchDirection * 1.25f, propHandler != null ? propHandler.transform.position.y : transform.position.y, absorbPoint.z);
            throwVelocity = CharacterCombatHandler.GetCatapultVelocity(transform.position, centerBehind, absorbLaunchAngle, rigidBody.mass);
        }
        else
        {
            Vector3 finalPosition = (absorbPoint + (Vector3.right * launchDirection * 2));
            float distanceFromIdealPosition = Mathf.Abs(finalPosition.x - transform.position.x);

            throwVelocity = (finalPosition - transform.position).normalized * (4f + 4 + distanceFromIdealPosition);
            // Dropping z keeps the throw in the x-y plane.
            throwVelocity = new Vector3(throwVelocity.x, throwVelocity.y);
        }

        // A near-zero result is replaced by a small upward impulse.
        if (throwVelocity.magnitude <= 0.05f)
            throwVelocity = Vector3.up * 1;

        rigidBody.velocity = Vector3.zero;
        rigidBody.AddForce(throwVelocity, ForceMode.Impulse);
    }



    #endregion

    /// <summary>
    /// Disabling the collider for two frames and re-enabling it makes current overlaps report fresh
    /// enter events.
    /// </summary>
    private IEnumerator RefreshCollider(float delay = 0)
    {
        if (delay > 0)
            yield return new WaitForSeconds(delay);
        bombCollider.enabled = false;
        yield return null;
        yield return null;
        bombCollider.enabled = true;
    }

    /// <summary>
    /// Any hit first cancels a pending fuse. Hits on an attached bomb, or within 0.1 s of
    /// detaching, are otherwise ignored. A non-player hitter explodes a detached bomb, while the
    /// player knocks it away and gains 5 s of contact immunity.
    /// </summary>
    public void TakeHit(HitParameters hitParameters)
    {
        if (fuseDelayCoroutine != null)
        {
            StopCoroutine(fuseDelayCoroutine);fuseDelayCoroutine = null;
        }

        if (!didDetach || Time.time - detachTime < 0.1f)
            return;


        if (didDetach && !didExplode && hitParameters.hitter != null && !hitParameters.hitter.getIsPlayer)
        {
            Explode();
            return;
        }


        if (hitParameters.hitter != null && hitParameters.hitter.getIsPlayer)
            ignorePlayerDuration = Time.time + 5;

        int facingDirection = hitParameters.hitImpact.x >= 0 ? 1 : -1;

        if (hitParameters.hitter != null && hitParameters.hitter != null)
        {
            CharacterHandler handler = hitParameters.hitter;
            // The bomb is pushed away from the hitter. A bomb at x=2 with a hitter at x=5 gives
            // -1, an impulse of (-7.5, 2.25) with the default force.
            facingDirection = (transform.position.x - handler.transform.position.x) >= 0 ? 1 : -1;
        }



        rigidBody.velocity = Vector3.zero;
        Vector3 forceToAdd = new Vector3(deathByDamageLaunchForce.x * facingDirection * 1.5f, deathByDamageLaunchForce.y);
        rigidBody.AddForce(forceToAdd, ForceMode.Impulse);

        EffectHandler.instance.PlayHitEffect(transform.position, false);

        // Coroutines cannot start on an inactive object, hence the check.
        if (gameObject.activeInHierarchy)
            StartCoroutine(RefreshCollider());
    }

    public void TakeHeal(float healAmount)
    {
        return;
    }
    public void Kill()
    {
        return;
    }

    [System.Serializable]
    struct ParticlesOnProgress
    {
        [Range(0, 1)]
        public float progress;
        public ParticleSystem particle;
    }

    /// <summary>
    /// The faint filled sphere marks the full-glow radius; the wire sphere marks where glow begins.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1, 1, 0, 0.05f);
        Gizmos.DrawSphere(transform.position, glowOnDistanceEnd);
        Gizmos.DrawWireSphere(transform.position, glowOnDistanceStart);
    }
}
