/*
 * Makes an AI character charge horizontally, and is a data asset whose fields also hold the state
 * of the current rush. OnStart either plays a pre-charge action or starts the rush at once, and
 * OnUpdate switches to rushing once the AI is no longer taking an action. StartRushing saves the
 * character's movement speed and acceleration and replaces them; HandleRushing then checks each
 * frame for stop conditions, damages targets in its path and plays heavy-step effects. Most stops
 * go through EndRushingPlayingAction, which sets a delay that OnUpdate counts down before calling
 * FinishIntention. OnFinish then restores the saved speeds, the animator special phase and the
 * spread flag.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/AI Behaviour/Intention/Rush")]
public class Data_AIBehaviour_Intention_Rush : Data_AIBehaviour_Intention {

    [Space]
    [Header("Orders the AI to charge towards direction until hitting something.")]
    [Space(10)]

    [SerializeField] private float rushMovementSpeed = 10;
    [SerializeField] private float rushAccelerationSpeed = 10;

    /// <summary>
    /// A value of -1 skips the distance check in HandleRushing; any other value is compared with
    /// the straight-line distance from rushingStartPoint.
    /// </summary>
    [SerializeField][Tooltip("Set to -1 for infinity.")] private float maximumRushDistance = 10;

    /// <summary>
    /// Measured with Time.time from rushStartTime, so it keeps elapsing while the character is
    /// hit-frozen.
    /// </summary>
    [SerializeField] private float maximumRushTime = 3f;
    /// <summary>
    /// When a stop action is played, zero or less makes the end delay follow the animation length.
    /// With no stop action, -1 becomes 1 second, and any other value is clamped to at least 0.01 s.
    /// </summary>
    [SerializeField] private float waitOnFinish = -1;

    [Space]

    [SerializeField] private bool instantFaceTowardsTarget = true;
    [SerializeField][Tooltip("The speed at which the character starts to run from. Its an instant boost that is applied on rushing start.")]
    private float rushStartSpeed;
    [SerializeField][Tooltip("Stops rushing before dropping from a ledge?")] 
    private bool stopsBeforeLedge = true;

    [SerializeField][Tooltip("Orders the AI to stop if it's current target is behind him.")] 
    private bool stopIfTargetIsBehind;
    /// <summary>
    /// Counted down by frame time, and only while the target is behind; once it reaches zero, the
    /// next frame with the target behind ends the rush.
    /// </summary>
    [SerializeField]private float stopDelay;
    [SerializeField]
    [Tooltip("Flag which targets will cause this intention to stop when reaching close.")]
    private AffectTargets stopOnTargets;

    [SerializeField][Tooltip("Turn the caster towards the target when he stops charging?")] 
    private bool turnTowardsTargetOnStop;

    [SerializeField][Tooltip("Stop before a wall?")]
    private bool stopsBeforeWalls;
    /// <summary>
    /// Length of the forward box cast used when stopsBeforeWalls is set; any ground-mask hit within
    /// it ends the rush.
    /// </summary>
    [SerializeField] private float stopBeforeWallDistance = 3f;

    [Space]

    [SerializeField][Tooltip("If not -1, the Special Phase parameter of the character's animator will be changed to the value until the end of the Intention.")] 
    private int specialPhase = -1;
    [SerializeField][Tooltip("Apply the special phase value to the animator of the character after a certian amount of time. This is used to retain a smooth animation blend movement to the start action.")]
    private float specialPhaseApplyDelay;
    [SerializeField][Tooltip("If unchecked, the special phase status of the animator wont be reset. Uncheck this if you want to take control over it.")] 
    private bool resetSpecialPhase = true;
    [SerializeField][Tooltip("How long after the action end will the applied phase linger.")]
    private float specialPhaseRemoveDelay = 0.5f;
    [SerializeField][Tooltip("The speed in time it takes to transition into the targeted state.")]
    private float specialPhaseTransitionSpeed;

    [Space]

    [SerializeField][Tooltip("Will this character be knocked down on bumping a wall?")]
    private bool wallKnockdown = true;
    [SerializeField] private GameObject wallBumpEffectPrefab;
    [SerializeField] private EZCameraShake.CameraShaker.ShakeParameters wallBumpShake = new EZCameraShake.CameraShaker.ShakeParameters(1f, 2f, 0.05f, 0.4f);

    [Space][SerializeField] private bool heavyStepsEffect = true;
    /// <summary>
    /// The x offset is multiplied by the facing direction, so the effect mirrors when the character
    /// faces left.
    /// </summary>
    [SerializeField] private Vector2 heavyStepsOffset = new Vector3(0f, 0.1f);
    [SerializeField] private EZCameraShake.CameraShaker.ShakeParameters heavyStepsShake = new EZCameraShake.CameraShaker.ShakeParameters(2f, 2f, 0f, 0.1f);

    [Space]

    [SerializeField][Tooltip("Should this character damage others along it's path?")]
    private bool damagingSteps;
    [Space]
    [SerializeField][Tooltip("The size of the hit of the charging character.")]
    private Vector2 hitSize = Vector2.one;
    [SerializeField] private AffectTargets hitTargets;
    [SerializeField][Tooltip("How far will the hitSize move towards the character's facing direction to find hitable targets.")]
    private float hitDistance = 1.2f;
    [SerializeField] private CommonHitParameters hitParameters;

    [Space]

    [SerializeField] private float showaveRange = 2f;
    [SerializeField] private float shockwavePower = 5f;

    [Space]

    [SerializeField] private Data_EnvironmentalData.EffectType effect_bumpWall;

    [SerializeField] private Data_Character_Action action_preCharge;
    [SerializeField] private Data_Character_Action action_bumpWall;
    [SerializeField] private Data_Character_Action action_bumpTarget;
    [SerializeField] private Data_Character_Action action_bumpNothing;

    /// <summary>
    /// Set only if OnStart disabled canBeSpread, so OnFinish re-enables it only when this intention
    /// turned it off.
    /// </summary>
    private bool cancelledPushByOthers;
    /// <summary>
    /// Above zero, the rush has ended and OnUpdate only counts this down to FinishIntention.
    /// </summary>
    private float finishIntentionDelay;

    /// <summary>
    /// Kept at -1 until StartRushing runs, so OnFinish restores the speeds only if a rush began.
    /// </summary>
    private float storeMovementSpeed = -1;
    private float storeAccelerationRate = -1;

    private int rushDirection;

    private Vector3 rushingStartPoint = Vector3.zero;
    private float lastHeavyStepTime;
    private float rushStartTime;
    /// <summary>
    /// Root transforms already damaged, so a target caught by the cast on several frames takes
    /// damage once.
    /// </summary>
    private List<Transform> hittedTargets = new List<Transform>();

    private enum ActionType { PreRush, Rushing }
    private ActionType currentActionType;
    /// <summary>
    /// -1 means no previous phase was stored.
    /// </summary>
    private float storePreviousSpeciaPhase = -1;

    public override string getEditorIcon
    {
        get
        {
            return "WowIcons/BTNAbility_Rogue_Sprint.jpg";
        }
    }

    public override void OnStart()
    {
        // Cached ground mask, shared by the stop-before-wall cast and the solid-collision test in
        // HandleRushing.
        commonGroundLayermask = GlobalParameters.instance.getFrontalGroundMask;

        // With a pre-charge action, the rush starts later, from OnUpdate, once
        // aiController.isTakingAction is false.
        if (action_preCharge != null)
        {
            characterHandler.ExecuteAction(action_preCharge,
                instantFaceTowardsTarget ? CharacterHandler.ActionExecutionParameters.FaceTargetInstant : CharacterHandler.ActionExecutionParameters.None,
                CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction);
            currentActionType = ActionType.PreRush;
        }
        else
        {
            StartRushing();
        }

        if (specialPhase != -1)
        {
            storePreviousSpeciaPhase = characterHandler.getAnimatorSpecialPhase;

            characterHandler.SetAnimatorSpecialPhase(specialPhase, specialPhaseApplyDelay, specialPhaseTransitionSpeed);
        }

        // Stops other characters from spreading this one apart while it charges.
        if (characterData.othersModule.canBeSpread)
        {
            characterData.othersModule.canBeSpread = false;
            cancelledPushByOthers = true;
        }

        aiController.commitTime = -1;
    }

    private LayerMask commonGroundLayermask;

    public override void OnUpdate()
    {
        // Once a stop has been decided, nothing else runs until the delay expires.
        if (finishIntentionDelay > 0)
        {
            finishIntentionDelay -= Time.deltaTime;

            if (finishIntentionDelay <= 0)
            {
                FinishIntention();
            }

            return;
        }

        // Rush checks pause while the character is hit-frozen.
        if (characterHandler.getCombatHandler.isHitFrozen)
        {
            return;
        }

        if (currentActionType == ActionType.PreRush && !aiController.isTakingAction)
        {
            StartRushing();
        }

        if(currentActionType == ActionType.Rushing)
        {
            HandleRushing();
        }
    }

    private void StartRushing()
    {
        rushingStartPoint = transform.position;
        rushStartTime = Time.time;

        // With a facing of 0 and a target, the direction is the sign of the x gap; a gap of
        // exactly 0 gives -1. With no target it stays 0.
        rushDirection = characterHandler.getFacingDirection;

        if(rushDirection == 0 && aiKnowledge.currentTarget != null)
        {
            rushDirection = (aiKnowledge.currentTarget.transform.position.x - transform.position.x) > 0 ? 1 : -1;
        }

        movementHandler.moveOrderDirection = rushDirection;

        // Saved before being overwritten so OnFinish can restore the character's own values.
        storeMovementSpeed = characterData.movementModule.movementSpeed;
        storeAccelerationRate = characterData.movementModule.movementAccelerationSpeed;

        characterData.movementModule.movementSpeed = rushMovementSpeed;
        characterData.movementModule.movementAccelerationSpeed = rushAccelerationSpeed;

        movementHandler.currentMovementVector = Vector3.right * rushDirection * (rushStartSpeed * Time.fixedDeltaTime);

        currentActionType = ActionType.Rushing;
    }

    private void HandleRushing()
    {
        // Checked first, so turning away from the target stops the rush even when a wall or hit is
        // also present this frame.
        if(stopIfTargetIsBehind && aiKnowledge.currentTarget != null && !aiController.isFacingTowardsTarget)
        {
            if(stopDelay > 0)
            {
                stopDelay -= Time.deltaTime;
            }
            else
            {
                EndRushingPlayingAction(action_bumpNothing);
                return;
            }
        }

        // Unlike most stops, this also zeroes the movement vector, so momentum doesn't carry the
        // character over the edge.
        if(stopsBeforeLedge && movementHandler.getFlag_ledgeInFront)
        {
            EndRushingPlayingAction(action_bumpNothing);
            movementHandler.currentMovementVector = Vector3.zero;
            return;
        }

        float width = characterData.othersModule.characterWidth;
        float height = characterData.othersModule.characterHeight;

        //There's a special wall stop mode
        if (stopsBeforeWalls)
        {

            // The box is centred at half the character's height, uses the character width for x
            // and z and 0.35 of its height for y, and is swept along the rush direction.
            RaycastHit[] groundCast = Physics.BoxCastAll(transform.position + (Vector3.up * (characterData.othersModule.characterHeight * 0.5f)), new Vector3(width ,height * 0.35f, width)
                , Vector3.right * rushDirection, Quaternion.identity, stopBeforeWallDistance, commonGroundLayermask);

            if (groundCast.Length > 0)
            {
                EndRushingPlayingAction(action_bumpNothing);
                return;
            }
        }

        // Casts against every layer and includes triggers, so hurtboxes and solid geometry both
        // turn up in the same hit list.
        RaycastHit[] hits = Physics.BoxCastAll(transform.position + (Vector3.up * (hitSize.y + 0.1f)), new Vector3(hitSize.x , hitSize.y / 2, width)
            , Vector3.right * rushDirection, Quaternion.identity, hitDistance, ~0, QueryTriggerInteraction.Collide);

        bool hittedTarget = false;

        foreach (RaycastHit hit in hits)
        {
            // Stop targets are tested before damage, so a stop target ends the rush before any
            // later hit in the same cast is processed.
            if (stopOnTargets.CanAffectTransform(characterHandler, hit.transform.root))
            {
                EndRushingPlayingAction(action_bumpTarget);
                return;
            }

            if (damagingSteps && !hittedTargets.Contains(hit.collider.transform.root))
            {
                if (hitTargets.CanAffectTransform(characterHandler, hit.transform.root))
                {
                    IHitable target = hit.collider.GetComponent<IHitable>();
                    // Set once the target filter passes, even when the collider carries no
                    // IHitable component.
                    hittedTarget = true;

                    if (target != null)
                    {
                        hittedTargets.Add(hit.transform.root);

                        // For example, an impact vector of (2,1,0) × stagger power 1 × impact
                        // power 1.5 gives (3,1.5,0), and rushing left (-1) flips it to (-3,1.5,0).
                        Vector3 impactVector = (characterHandler.getCurrentWeaponEquipped.getStaggerPower * hitParameters.getImpactVector) * characterHandler.getCharacterData.getCurrentImpactPower;
                        impactVector = new Vector3(impactVector.x * rushDirection, impactVector.y, impactVector.z);

                        HitParameters parameters = new HitParameters();

                        parameters.hitter = characterHandler;
                        parameters.hitPower = characterHandler.getCharacterData.getCurrentPhysicalAttackPower * hitParameters.getHitPowerMultiplier;
                        parameters.staggerPower = characterHandler.getCurrentWeaponEquipped.getStaggerPower * hitParameters.getHitStaggerMultiplier;

                        parameters.hitImpact = impactVector;

                        parameters.absoluteImpact = hitParameters.getAbsoluteImpact;

                        parameters.airComboLaunch = hitParameters.getAirComboLaunch;

                        parameters.hitAngle = Vector3.right * rushDirection;
                        parameters.affectedTargets = hitTargets;

                        CombatHandler.HitTarget(target, parameters);
                    }
                }
            }
        }

        // Second pass: a solid, non-own collider on a ground-mask layer, or any such collider
        // while the wall flag is set, counts as a wall bump.
        foreach (RaycastHit hit in hits)
        {
            // OR-ing the layer bit into the mask leaves the mask unchanged only if that bit was
            // already set: layer 8 adds 256, which a mask already containing it absorbs.
            if (!hit.collider.isTrigger && hit.collider != characterHandler.getCharacterCollider && ((commonGroundLayermask == (commonGroundLayermask | (1 << hit.collider.gameObject.layer))) || movementHandler.getFlag_wallInFront))
            {
                // If this frame already damaged a target, the bump counts as a target bump, not a
                // wall.
                if (action_bumpTarget != null && hittedTarget)
                {
                    EndRushingPlayingAction(action_bumpTarget);
                    return;
                }

                // Unity reports a point of zero for colliders already overlapping when the sweep
                // starts, so those hits produce no wall effect.
                if (hit.point != Vector3.zero)
                {
                    EffectHandler.PlayEnvironmentalEffectAtPosition(hit.collider.sharedMaterial, effect_bumpWall, hit.point);

                    // The knockdown path finishes the intention at once, skipping the stop action
                    // and the end delay.
                    if (wallKnockdown)
                    {
                        characterHandler.getCombatHandler.TakeKnockdown(Vector3.zero);
                        movementHandler.currentMovementVector = Vector3.zero;

                        if (wallBumpEffectPrefab != null)
                        {
                            GameObject effect = Instantiate(wallBumpEffectPrefab, hit.point, Quaternion.identity);
                            effect.transform.parent = EffectHandler.instance.transform;
                            // The spawned effect is destroyed after 10 seconds.
                            Destroy(effect.gameObject, 10f);

                            ParticleSystem system = effect.GetComponent<ParticleSystem>();

                            if (system != null)
                            {
                                system.Play();
                            }
                        }

                        EZCameraShake.CameraShaker.Instance.ShakeOnce(wallBumpShake, transform.position, false, GlobalParameters.CameraShakeParameters.ShakePreset.None);

                        FinishIntention();
                        return;
                    }

                    EndRushingPlayingAction(action_bumpWall);
                    return;
                }
            }
        }

        // Exceeding the distance starts the stop but doesn't return, so the time-limit test below
        // still runs this frame.
        if (maximumRushDistance != -1)
        {
            if (Vector3.Distance(transform.position, rushingStartPoint) > maximumRushDistance)
            {
                EndRushingPlayingAction(action_bumpNothing);
            }
        }

        if (Time.time > rushStartTime + maximumRushTime)
        {
            EndRushingPlayingAction(action_bumpNothing);
            return;
        }

        // Heavy-step effects, camera shake and the shockwave fire at most once every 0.25 seconds.
        if (heavyStepsEffect && Time.time - lastHeavyStepTime > 0.25f)
        {
            EffectHandler.PlayEnvironmentalEffectAtPosition(movementHandler.getFlag_currentGroundMaterial,
                Data_EnvironmentalData.EffectType.StepCrushing, transform.position + new Vector3(heavyStepsOffset.x * characterHandler.getFacingDirection, heavyStepsOffset.y));

            EZCameraShake.CameraShaker.Instance.ShakeOnce(heavyStepsShake, transform.position);

            ShockwaveEffectHandler.instance.CreateShockwave(transform.position, showaveRange, shockwavePower);

            lastHeavyStepTime = Time.time;
        }
    }

    private void EndRushingPlayingAction(Data_Character_Action action)
    {
        movementHandler.StopMovement();

        if(action != null)
        {
            characterHandler.ExecuteAction(action);

            // The delay follows layer 0 of the animator. When the action blends in, the next
            // state's length is used, because the current state is still the one being blended
            // out.
            if(waitOnFinish <= 0)
            {
                if(action.getAnimationBlendSpeed > 0)
                {
                    finishIntentionDelay = characterAnimator.GetNextAnimatorStateInfo(0).length;
                }
                else
                {
                    finishIntentionDelay = characterAnimator.GetCurrentAnimatorStateInfo(0).length;
                }
            }
            else
            {
                // Here waitOnFinish is positive, so the delay is that value, with a floor of 0.01
                // s.
                finishIntentionDelay = Mathf.Max(waitOnFinish == -1 ? 1 : waitOnFinish, 0.01f);
            }
        }
        else
        {
            // With no stop action, the character can turn to face its target before waiting out
            // the delay.
            if(turnTowardsTargetOnStop && aiController.getAiKnowledge.currentTarget != null)
            {
                characterHandler.FaceTowardsTransform(aiController.getAiKnowledge.currentTarget.transform, false);
            }

            finishIntentionDelay = Mathf.Max(waitOnFinish == -1 ? 1 : waitOnFinish, 0.01f);
        }
    }

    public override void OnFinish()
    {
        // Keeps 30% of the rush momentum as the character leaves the intention.
        movementHandler.currentMovementVector *= 0.3f;

        if (storeMovementSpeed != -1)
        {
            characterData.movementModule.movementSpeed = storeMovementSpeed;
            characterData.movementModule.movementAccelerationSpeed = storeAccelerationRate;
        }

        // Restored with the remove delay, so the special phase lingers briefly after the rush.
        if(resetSpecialPhase && storePreviousSpeciaPhase != -1)
        {
            characterHandler.SetAnimatorSpecialPhase(storePreviousSpeciaPhase, specialPhaseRemoveDelay, specialPhaseTransitionSpeed);
        }

        if (cancelledPushByOthers)
        {
            characterData.othersModule.canBeSpread = true;
        }
    }
}
