/*
 * Drives one equipped weapon's visuals and melee hits for a character. Init subscribes OnHitStart
 * to the character graphic handler's item event. Each event that targets this weapon opens a hit
 * window: triggers switch on, trail and effects play, and hitEndTime is set. Update closes the
 * window through StopHitting once that time passes. During the window HitTarget (called from
 * HitAllInFront, or from outside) filters repeat, own-body and protected targets, builds a
 * HitParameters from the event data and character stats, and dispatches it. Update also re-shows a
 * carrier hidden by HideWeaponForTime and steps the renderer fade started by ToggleVisible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class WeaponGraphicHandler : MonoBehaviour
{
    /// <summary>
    /// Enabled only while a hit window is open (OnHitStart) and disabled in Start and StopHitting;
    /// moreHitTriggers follows the same cycle.
    /// </summary>
    [SerializeField] Transform hitTriggers;

    [SerializeField] Transform[] moreHitTriggers;

    /// <summary>
    /// Its child renderers, collected in Start, are what HandleVisible fades; HideWeaponForTime
    /// deactivates it and Update reactivates it.
    /// </summary>
    [SerializeField, Space] Transform graphicCarrier;


    [SerializeField, Space] Transform onSwingGraphic;

    [SerializeField] ParticleSystem onSwingParticle;

    [SerializeField] Transform weaponTipPoint;

    [SerializeField] ParticleSystem weaponPulseEffect;

    [SerializeField, Space] Animator weaponAnimator;

    public Transform getGraphicCarrier => graphicCarrier;
    public Animator getAnimator => weaponAnimator;
    public Transform getWeaponTipTransform => weaponTipPoint;
    /// <summary>
    /// With no tip assigned the tip is the weapon root, so getWeaponCenter is then also the root
    /// position.
    /// </summary>
    public Vector3 getWeaponTipPosition => weaponTipPoint == null ? transform.position : weaponTipPoint.position;
    public Vector3 getWeaponCenter => Vector3.Lerp(transform.position, getWeaponTipPosition, 0.5f);

    public CharacterHandler getCharacterHandler => characterHandler;
    /// <summary>
    /// Read from the character on each access rather than kept here; OnHitStart clears it and
    /// HitTarget uses it to hit each character at most once per event.
    /// </summary>
    private List<CharacterHandler> hittedCharacters => characterHandler.getWeaponHittedCharacters;
    private CharacterHandler characterHandler;
    private CharacterGraphicHandler characterGraphicHandler;

    /// <summary>
    /// Per-event duplicate guards, cleared in OnHitStart: one holds hitable targets, the other the
    /// transforms already processed.
    /// </summary>
    List<IHitable> hittedTargetsList = new List<IHitable>();
    List<Transform> hittedTransformList = new List<Transform>();

    float swingEndTime;
    /// <summary>
    /// Stays 0 outside a hit window, so Update calls StopHitting every frame, which then returns at
    /// once because isHitting is false.
    /// </summary>
    float hitEndTime;
    /// <summary>
    /// Set after each dispatched hit; HitVibration compares against it before it is updated, to
    /// space out vibrations.
    /// </summary>
    float lastHitTime;

    int weaponIndex;

    Data_AnimationEvent_Item currentAnimationHitEventData;

    public float getLastHitTime => lastHitTime;

    /// <summary>
    /// Guards Init against a second call and gates OnHitStart; ToggleActive also writes it as an
    /// on/off switch.
    /// </summary>
    bool didInit;
    public bool getDidInit => didInit;

    bool isHitting;
    /// <summary>
    /// Ensures DidHitWithWeapon is called at most once per hit event, however many targets are
    /// struck.
    /// </summary>
    bool didFireHit;
    public bool getIsHitting => isHitting;
    Data_Item_Equipable_Weapon weaponData;

    /// <summary>
    /// -1 means stay hidden. The default 0 means an inactive carrier is re-enabled on the first
    /// Update where Time.time is above 0.
    /// </summary>
    float turnOnWeaponTime = 0;

    /// <summary>
    /// Hides the swing graphic and all triggers so they show only during hit windows. Passing true
    /// to GetComponentsInChildren also collects renderers on inactive children, so those fade too.
    /// </summary>
    private void Start()
    {
        if (onSwingGraphic != null)
            onSwingGraphic.gameObject.SetActive(false);
        if (hitTriggers != null)
            hitTriggers.gameObject.SetActive(false);
        if (moreHitTriggers != null && moreHitTriggers.Length > 0)
        {
            foreach (Transform tr in moreHitTriggers)
            {
                tr.gameObject.SetActive(false);
            }
        }

        if (graphicCarrier != null)
        {
            weaponRenderers = graphicCarrier.GetComponentsInChildren<Renderer>(true);
        }

    }
    private void Update()
    {
        // When the character reports no calculation is needed, the whole update is skipped: hit
        // windows, trails, re-showing and fading all pause. Before Init, characterHandler is null
        // and the update runs.
        if (characterHandler != null && !characterHandler.isNeedingCalculation) return;

        if (Time.time >= swingEndTime && onSwingGraphic != null && onSwingGraphic.gameObject.activeSelf)
        {
            onSwingGraphic.gameObject.SetActive(false);
        }
        if (Time.time >= hitEndTime)
        {
            StopHitting();
        }

        // The -1 sentinel from HideWeaponForTime keeps this branch from re-enabling the carrier.
        if (graphicCarrier != null && !graphicCarrier.gameObject.activeSelf && turnOnWeaponTime != -1 && Time.time > turnOnWeaponTime)
        {
            graphicCarrier.gameObject.SetActive(true);
        }

        HandleVisible();
    }

    /// <summary>
    /// Only the first call takes effect. The subscription made here is the only route by which
    /// animation events reach OnHitStart; OnDestroy removes it.
    /// </summary>
    public void Init(CharacterHandler characterHandler, CharacterGraphicHandler graphicHandler, Data_Item_Equipable_Weapon weaponData, bool previewWeapon, int weaponIndex)
    {
        if (didInit) return;
        this.characterHandler = characterHandler;
        this.characterGraphicHandler = graphicHandler;
        this.characterGraphicHandler.delegate_onItemEvent += OnHitStart;
        this.weaponIndex = weaponIndex;
        didInit = true;

        this.weaponData = weaponData;
    }

    private void OnDestroy()
    {
        // When Init never ran there is no subscription to remove, so it returns.
        if (characterGraphicHandler == null) return;
        this.characterGraphicHandler.delegate_onItemEvent -= OnHitStart;
    }

    bool visible = true;
    /// <summary>
    /// Fade level from 0 (hidden) to 1 (fully shown), written into each material's _DissolveAmount.
    /// </summary>
    float visibleValue = 1;
    /// <summary>
    /// Sets only the target and speed; HandleVisible then moves visibleValue over the following
    /// frames. With no renderers the value snaps at once. Hiding with fadeSpeed 0 sets 0.01 so
    /// HandleVisible does not take its early return. It then computes 1/0 = infinity, and the clamp
    /// brings the value to 0 in one frame.
    /// </summary>
    public void ToggleVisible(bool visible, float fadeSpeed)
    {
        this.visible = visible;
        this.fadeSpeed = fadeSpeed;

        if (weaponRenderers == null || weaponRenderers.Length == 0)
        {
            if (!visible)
                visibleValue = 0;
            else visibleValue = 1;
        }

        if (!visible && fadeSpeed == 0)
        {
            visibleValue = 0.01f;
        }
    }

    private void HandleVisible()
    {
        // Nothing to do once the value has reached the target end.
        if (visible && visibleValue == 1 || !visible && visibleValue == 0) return;

        if (weaponRenderers == null || weaponRenderers.Length == 0) return;


        // Step per frame is deltaTime / fadeSpeed. For example fadeSpeed 0.5 and deltaTime 0.02
        // give 0.04 per frame, so a full fade takes 25 frames (0.5 s).
        visibleValue = Mathf.Clamp(visibleValue + (1f / fadeSpeed) * Time.deltaTime * (visible ? 1 : -1), 0, 1);

        bool hasDissolveProperty = false;

        foreach (Renderer item in weaponRenderers)
        {
            // Renderer.material gives each renderer its own material instance, so the value
            // changes this weapon only. Renderers without the property are only switched off once
            // the value reaches 0.
            if (item.material.HasProperty("_DissolveAmount"))
            {
                hasDissolveProperty = true;
                item.material.SetFloat("_DissolveAmount", visibleValue);
            }
            else
                item.forceRenderingOff = visibleValue == 0;
        }

        // Without any dissolve material a gradual fade cannot be seen, so the value snaps to the
        // target and every renderer is toggled together.
        if (!hasDissolveProperty)
        {
            visibleValue = visible ? 1 : 0;
            foreach (Renderer item in weaponRenderers)
                item.forceRenderingOff = !visible;
        }

    }

    float fadeSpeed;
    Renderer[] weaponRenderers;

    /// <summary>
    /// Closes the hit window. The early return keeps it idempotent, which matters because Update
    /// calls it each frame. Clearing currentAnimationHitEventData makes any later HitTarget call
    /// return immediately.
    /// </summary>
    public void StopHitting()
    {
        if (!isHitting) return;

        hitEndTime = 0;
        isHitting = false;

        if (hitTriggers != null) hitTriggers.gameObject.SetActive(false);
        if (moreHitTriggers != null && moreHitTriggers.Length > 0)
        {
            foreach (Transform item in moreHitTriggers)
            {
                item.gameObject.SetActive(false);
            }
        }

        currentAnimationHitEventData = null;

        characterHandler.getCombatHandler.ClearPreparedProjectile();

        // Puts the weapon animator back to its Default state, but only when the character has no
        // current action and the animator has such a state that is not already playing.
        if (characterHandler.getCurrentCharacterAction == null && weaponAnimator != null && weaponAnimator.HasState(0, Animator.StringToHash("Default")))
        {
            var animatorStateInfo = weaponAnimator.GetCurrentAnimatorStateInfo(0);
            if (!animatorStateInfo.IsName("Default"))
                ResetAnimator();
        }

        if (!characterHandler.getIsPlayer)
        {
            characterHandler.getAiController.getAiKnowledge.shootTargetPoint = Vector3.zero;
        }
    }

    /// <summary>
    /// false makes OnHitStart ignore events. true only re-opens that gate: it does not call Init,
    /// and Init would return early anyway.
    /// </summary>
    public void ToggleActive(bool isActive)
    {
        didInit = isActive;
    }

    public void PlayPulseEffect()
    {
        if (weaponPulseEffect == null)
            return;
        weaponPulseEffect.Play();
    }

    int targetsHitThisEventCount;

    /// <summary>
    /// Entry point for the graphic handler's item event; starts a hit window for this weapon.
    /// </summary>
    private void OnHitStart(Data_AnimationEvent_Item data)
    {
        if (!didInit || !characterHandler.gameObject.activeInHierarchy) return;

        // A null or empty index list lets every weapon pass. An index of -1, or one past the end
        // of the equipped list, also lets every weapon pass. Otherwise only the handler at that
        // index proceeds. Example: with indexes {1} and two equipped handlers, only handler [1]
        // continues; with {5}, both do.
        if (data.getWeaponIndexes != null && data.getWeaponIndexes.Length > 0)
        {
            bool passes = false;
            foreach (var item in data.getWeaponIndexes)
            {
                if (item == -1 || item >= characterHandler.getCurrentlyEquippedWeaponGraphicHandlers.Count)
                {
                    passes = true;
                    break;
                }
                else if (characterHandler.getCurrentlyEquippedWeaponGraphicHandlers[item] == this)
                {
                    passes = true;
                    break;
                }
            }
            if (!passes)
                return;
        }

        if (data.getPlayWeaponPulse)
        {
            PlayPulseEffect();
        }

        isHitting = true;
        didFireHit = false;

        currentAnimationHitEventData = data;

        // Resets the per-event dedupe state so targets hit by the previous event can be hit again.
        hittedTargetsList.Clear();
        hittedTransformList.Clear();
        targetsHitThisEventCount = 0;

        hitEndTime = Time.time + data.getHitDuration;
        hittedCharacters.Clear();

        if (hitTriggers != null) hitTriggers.gameObject.SetActive(true);
        if (moreHitTriggers != null && moreHitTriggers.Length > 0)
        {
            foreach (Transform item in moreHitTriggers)
            {
                item.gameObject.SetActive(true);
            }
        }

        // A trail duration of 0 means no trail. A negative value reuses the hit duration:
        // hitDuration 0.3 with trail -1 ends the trail 0.3 s after the event.
        if (data.getSwingTrailDuration != 0)
        {
            swingEndTime = Time.time + (data.getSwingTrailDuration < 0 ? data.getHitDuration : data.getSwingTrailDuration);
            if (onSwingGraphic != null) onSwingGraphic.gameObject.SetActive(true);
            if (onSwingParticle!=null)
                onSwingParticle.Play();
        }


        EffectHandler.instance.PlayCharacterCombatEffect(data.getEffectData, characterHandler, this, data.getOverrideOriginPoint, data.getNewOriginPoint);
        PlaySlashEffect(data.getSwingEffect);

        EffectHandler.PlayCommonSoundEffectAtPosition(transform.position, data.getCommonSoundData, characterHandler);
        
        
        // The character position is captured now, not after the 0.05 s delay of the coroutine.
        if (data.getAutoHitFront)
        {
            StartCoroutine(HitAllInFrontDelay(characterHandler.transform.position));
        }
    }
    IEnumerator HitAllInFrontDelay(Vector3 hitPosition)
    {
        yield return new WaitForSeconds(0.05f);
        HitAllInFront(hitPosition);
    }

    private void HitAllInFront(Vector3 hitPosition)
    {
        // The window may have closed during the delay.
        if (!isHitting) return;

        float hitVertical = 0.1f;
        if (characterHandler.getIsPlayer)
            hitVertical = 0.4f;

        // When facing is 0 it is taken from which side of the weapon the character stands on.
        int facingDir = characterHandler.getFacingDirection;
        if (facingDir == 0)
        {
            if (hitPosition.x - transform.position.x > 0)
                facingDir = -1;
            else
                facingDir = 1;
        }


        // The box center is pushed ahead by reach/2 - 0.1 and raised 0.5, and OverlapBox takes
        // half-extents. For reach 2 on the player: center 0.9 ahead, half-extents (1.2, 0.8, 5),
        // so x spans 0.3 behind to 2.1 ahead. Non-players get a vertical half of 0.2. All layers
        // are queried, triggers included.
        Vector3 point = hitPosition + new Vector3(facingDir * (characterHandler.getWeaponReachRange / 2 - 0.1f), .5f);
        Collider[] hits = Physics.OverlapBox(point, new Vector3(characterHandler.getWeaponReachRange / 2 + 0.2f, characterHandler.getWeaponReachRange * hitVertical, 5), Quaternion.identity, ~0, QueryTriggerInteraction.Collide);

        if (hits.Length > 0)
        {
            foreach (Collider hit in hits)
            {
                // Rechecked on every collider, so if the window closes while looping the remaining
                // colliders are skipped.
                if (!isHitting) return;

                IHitable getHitable = hit.GetComponent<IHitable>();
                if (getHitable != null)
                {
                    // The hit point uses the target's x, the tip's height (or the root's) plus
                    // 0.5, and the target's z minus 0.5.
                    Vector3 hitPoint = new Vector3(hit.transform.position.x, (weaponTipPoint != null ? weaponTipPoint.position.y : transform.position.y) + 0.5f, hit.transform.position.z - 0.5f);
                    // Casts from the box center toward the collider, stopping 0.1 short. If
                    // something on the frontal ground mask other than this collider lies between
                    // them, the target is skipped.
                    if (Physics.Raycast(point, hit.transform.position - point, out this.hit, Vector3.Distance(point, hit.transform.position) - 0.1f, GlobalParameters.instance.getFrontalGroundMask) && this.hit.collider != hit)
                        continue;

                    HitTarget(getHitable, hit.transform, hitPoint);
                }
            }
        }
    }

    /// <summary>
    /// Scratch output for the raycast above, named like the loop variable, hence the this. prefix
    /// there.
    /// </summary>
    RaycastHit hit;

    /// <summary>
    /// Checks run in this order: no open event; hit limit; own body; repeated target; redirect from
    /// a hitable point to its owner; repeated transform; repeated character; side filter;
    /// protection recoil. Transforms and characters are recorded before the side and protection
    /// checks, so a rejected target is not re-evaluated during the same event.
    /// </summary>
    public void HitTarget(IHitable target, Transform targetTransform, Vector3 hitPoint)
    {
        if (currentAnimationHitEventData == null) return;

        if (currentAnimationHitEventData.getHitParameters.getDoLimitHitsAmount)
        {
            // Only characters and hitable points count toward the per-event hit limit; props and
            // other hitables do not.
            if (target is CharacterHandler || target is Gameplay_HitablePoint)
            {
                if (targetsHitThisEventCount >= currentAnimationHitEventData.getHitParameters.getLimitHitsAmount)
                {
                    return;
                }
            }
        }

        if (targetTransform != null && targetTransform.IsChildOf(characterHandler.transform)) return;

        if (hittedTargetsList.Contains(target))
            return;

        HitParameters hitParams = new HitParameters();

        // A hitable point can pass the hit on to its character and to another hitable. Its hit
        // notes are carried along, and the substituted hitable is checked again for duplicates.
        if (targetTransform != null && targetTransform.CompareTag("CharacterHitablePoint"))
        {
            Gameplay_HitablePoint hitPoint_ = targetTransform.GetComponent<Gameplay_HitablePoint>();
            if (hitPoint_.getPassHitCharacter != null)
                targetTransform = hitPoint_.getPassHitCharacter.transform;
            if (hitPoint_.hitable != null)
            {
                target = hitPoint_.hitable;
			    hitParams.hitNotes.AddRange(hitPoint_.hitParamsNotes);

                if (hittedTargetsList.Contains(target))
                    return;
            }
        }

        if (targetTransform != null && hittedTransformList.Contains(targetTransform))
            return;

        if (targetTransform != null)
            hittedTransformList.Add(targetTransform);

        CharacterHandler characterOfHit = null;
        if (targetTransform != null)
            characterOfHit = targetTransform.GetComponent<CharacterHandler>();
        if (characterOfHit != null)
        {
            if (hittedCharacters.Contains(characterOfHit))
                return;
            hittedCharacters.Add(characterOfHit);

            if (!CombatHandler.CanHitTarget(currentAnimationHitEventData.getAffectTargets, characterHandler.getIsPlayer, characterOfHit.getIsPlayer)) return;


            // Striking a protected character that recoils (unless it is on the CharacterGhost
            // layer) recoils the attacker instead of landing the hit.
            if (characterOfHit.isProtected && characterOfHit.getRecoilsFromProtection && characterOfHit.gameObject.layer!= LayerMask.NameToLayer("CharacterGhost"))
            {
                characterHandler.getCombatHandler.TakeRecoil();
                return;
            }
        }

        hittedTargetsList.Add(target);

        if (!didFireHit)
            if (hitParams.hitPower > 0)
                if (!targetTransform.CompareTag("Prop"))
                {
                    if (characterOfHit == null || (characterOfHit != null && !characterOfHit.isProtected))
                    {
                        didFireHit = true;
                        characterHandler.DidHitWithWeapon(characterOfHit);
                    }
                }

        float facingDir = characterHandler.getFacingDirection;
        if (facingDir == 0)
        {
            facingDir = characterHandler.transform.position.x - targetTransform.position.x > 0 ? -1 : 1;
        }
        // Impact x is mirrored by facing, then everything is scaled by impact power. For example
        // (2, 1, 0) with facing -1 and power 1.5 becomes (-3, 1.5, 0).
        hitParams.hitImpact = (Vector3)currentAnimationHitEventData.getHitParameters.getImpactVector;
        hitParams.hitImpact = new Vector3(facingDir * hitParams.hitImpact.x, hitParams.hitImpact.y, hitParams.hitImpact.z);
        hitParams.hitImpact = hitParams.hitImpact * characterHandler.getCharacterData.getCurrentImpactPower;

        
        if (characterOfHit != null && currentAnimationHitEventData.getPullDistanceMultiplier != 0)
        {
            if (currentAnimationHitEventData.getHitParameters.getAbsoluteImpact)
                characterOfHit.getRigidBody.velocity = Vector3.zero;

            // For a pushable target, the pull point is the attacker position plus reach × facing ×
            // multiplier + 0.15 per target already listed, this one included. For reach 2, facing
            // 1 and multiplier 1, the first target gets +2.15 on x and the second +2.3.
            if (characterOfHit.getCharacterData.combatModule.canBePushed)
            {
                float dirToHit = targetTransform.position.x - characterHandler.transform.position.x;

                // Applies when the target is within 0.75, the pull is persistent, or the target
                // lies on the side the attacker faces.
                if (Vector3.Distance(characterHandler.transform.position, targetTransform.position) < 0.75f || currentAnimationHitEventData.getPersistantPull || (dirToHit > 0 && characterHandler.getFacingDirection > 0 || dirToHit < 0 && characterHandler.getFacingDirection < 0))
                {
                    hitParams.pullPosition = characterHandler.transform.position;
                    hitParams.pullPosition += Vector3.right * (characterHandler.getWeaponReachRange * characterHandler.getFacingDirection * currentAnimationHitEventData.getPullDistanceMultiplier + 0.15f * hittedTargetsList.Count);
                }
            }
            else if (characterHandler.getMovementHandler != null)
            {
                // For a target that cannot be pushed, the attacker is moved instead. The check
                // point is 0.75 × reach × multiplier back from the target toward the attacker,
                // with y set to 0. For reach 2 and multiplier 1, an attacker closer than 1.5 on x
                // is placed 1.5 away.
                Vector3 checkPoint = characterOfHit.transform.position;
                checkPoint += Vector3.left * characterHandler.getWeaponReachRange * characterHandler.getFacingDirection * currentAnimationHitEventData.getPullDistanceMultiplier * 0.75f;
                checkPoint = new Vector3(checkPoint.x, 0, checkPoint.z);

                float dirToHit = targetTransform.position.x - characterHandler.transform.position.x;

                if (dirToHit > 0 && characterHandler.transform.position.x > checkPoint.x || dirToHit < 0 && characterHandler.transform.position.x < checkPoint.x)
                {
                    characterHandler.PullPosition(checkPoint);
                }

            }

            // Flattens the pull point's height; this runs even when no pull point was set above.
            if (!currentAnimationHitEventData.getPullY)
                hitParams.pullPosition = new Vector3(hitParams.pullPosition.x, 0, hitParams.pullPosition.z);
        }

        EffectHandler.PlayCommonSoundEffectAtPosition(hitPoint, currentAnimationHitEventData.getHitSound, characterHandler);

        hitParams.hitAngle = currentAnimationHitEventData.getHitParameters.getHitAngle;
        // Angle x and z follow facing; with facing 0 both become 0.
        hitParams.hitAngle = new Vector3(hitParams.hitAngle.x * characterHandler.getFacingDirection, hitParams.hitAngle.y, hitParams.hitAngle.z * characterHandler.getFacingDirection);

        hitParams.isHeavyHit = weaponData.isHeavy;
        hitParams.isCrushingHit = currentAnimationHitEventData.getHitParameters.getCrushingHit;
        hitParams.hitSound = currentAnimationHitEventData.getHitParameters.getHitSound;

        hitParams.isMeleeHit = weaponData.getIsMelee;
        hitParams.crushingHitPoint = characterHandler.getCrushTeleportPoint;
        hitParams.hitter = characterHandler;

        // Raw mode uses the multipliers as final values. Otherwise they scale stats: attack power
        // 20 × 1.5 gives 30. The current action's multipliers are applied on top further down.
        if (currentAnimationHitEventData.getHitParameters.getMultipliersAreRawValues)
        {
            hitParams.hitPower = currentAnimationHitEventData.getHitParameters.getHitPowerMultiplier;
            hitParams.staggerPower = currentAnimationHitEventData.getHitParameters.getHitStaggerMultiplier;
        }
        else
        {
            hitParams.hitPower = characterHandler.getCharacterData.getCurrentPhysicalAttackPower  * currentAnimationHitEventData.getHitParameters.getHitPowerMultiplier;
            hitParams.staggerPower = characterHandler.getCurrentWeaponEquipped.getStaggerPower * currentAnimationHitEventData.getHitParameters.getHitStaggerMultiplier;
        }

        hitParams.weaponIndex = weaponIndex;

        hitParams.targetSpecificMultipliers = currentAnimationHitEventData.getHitParameters.getTargetSpecificMultipliers;
        hitParams.hitNotes.AddRange(currentAnimationHitEventData.getHitParameters.getHitNotes);
        hitParams.timedCombatModifiers = currentAnimationHitEventData.getHitParameters.getModifierEffects;
        hitParams.absoluteImpact = currentAnimationHitEventData.getHitParameters.getAbsoluteImpact;
        hitParams.airComboLaunch = currentAnimationHitEventData.getHitParameters.getAirComboLaunch;

        hitParams.hitPoint = hitPoint;

        hitParams.affectedTargets = currentAnimationHitEventData.getAffectTargets;
        hitParams.persistantPull = currentAnimationHitEventData.getPersistantPull;
        hitParams.ignoreProtection = currentAnimationHitEventData.getHitParameters.getIgnoreProtection;
        hitParams.givesShortProtection = currentAnimationHitEventData.getHitParameters.getGivesShortProtection;


        if (characterHandler != null && characterHandler.getCurrentCharacterAction != null)
        {
            hitParams.hitPower *= characterHandler.getCurrentCharacterAction.getPowerMultiplier;
            hitParams.staggerPower *= characterHandler.getCurrentCharacterAction.getStaggerMultiplier;
        }

        if (currentAnimationHitEventData.getCanBeParried)
        {
            // Parry needs the event to allow it, plus either the attacker's combat module allowing
            // it or the event forcing it.
            if (characterHandler.getCharacterData.combatModule.canBeParried || currentAnimationHitEventData.getCanAlwaysBeParried)
            {
                hitParams.canBeParried = true;
                hitParams.parryRequiresFacing = currentAnimationHitEventData.getParryRequiresFacing;
            }
        }

        hitParams.playHitEffect = currentAnimationHitEventData.getHitParameters.getPlayHitEffect;

        hitParams.feedbackShakePreset = currentAnimationHitEventData.getHitParameters.getHitShake;


        if (characterHandler.getCurrentCharacterAction != null)
            hitParams.freezeDuration = (int)characterHandler.getCurrentCharacterAction.getWeaponHitFreeze * 0.01f * 1.4f;

        // Dispatches the hit, then reports it with the same parameters to delegate_OnHit
        // subscribers.
        ExtensionMethods.HitTarget(this, target, hitParams);
        delegate_OnHit?.Invoke(target, hitParams, currentAnimationHitEventData);

        if (target is CharacterHandler || target is Gameplay_HitablePoint)
        {
            targetsHitThisEventCount++;
            // The character's weapon-hit delegate fires only for the first counted character or
            // point of each event.
            if (targetsHitThisEventCount == 1)
                characterHandler.getDelegates.delegate_onWeaponHit?.Invoke();
        }

        HitVibration();
        lastHitTime = Time.time;
    }

    void HitVibration()
    {
        // Hits within 0.1 s of the previous one do not vibrate again; lastHitTime is updated only
        // after this call.
        if (Time.time - lastHitTime < 0.1f) return;

        // Fast and very fast weapons vibrate lightly, medium ones medium, slow and very slow ones
        // heavily; any other speed gives none.
        if (weaponData.getWeaponSpeed == Data_Item_Equipable_Weapon.WeaponSpeed.VeryFast || weaponData.getWeaponSpeed == Data_Item_Equipable_Weapon.WeaponSpeed.Fast)
            ControllerVibrationHandler.instance.VibrateControllerPreset(ControllerVibrationHandler.VibrationPresetEnum.WeaponHit_Light);
        else if (weaponData.getWeaponSpeed == Data_Item_Equipable_Weapon.WeaponSpeed.Medium)
        {
            ControllerVibrationHandler.instance.VibrateControllerPreset(ControllerVibrationHandler.VibrationPresetEnum.WeaponHit_Medium);
        }
        else if (weaponData.getWeaponSpeed == Data_Item_Equipable_Weapon.WeaponSpeed.VerySlow || weaponData.getWeaponSpeed == Data_Item_Equipable_Weapon.WeaponSpeed.Slow)
            ControllerVibrationHandler.instance.VibrateControllerPreset(ControllerVibrationHandler.VibrationPresetEnum.WeaponHit_Heavy);

    }

    /// <summary>
    /// Hides the carrier; -1 keeps it hidden, otherwise Update re-shows it once time passes. A
    /// duration of 2 at time 10 re-shows it on the first frame after 12.
    /// </summary>
    public void HideWeaponForTime(float duration)
    {
        if (graphicCarrier == null)
            return;
        graphicCarrier.gameObject.SetActive(false);
        if (duration == -1)
        {
            turnOnWeaponTime = -1;
        }
        else turnOnWeaponTime = Time.time + duration;
    }

    public Delegate_OnHit delegate_OnHit;
    /// <summary>
    /// Called after each dispatched hit with the target, the final parameters and the triggering
    /// event.
    /// </summary>
    public delegate void Delegate_OnHit(IHitable target, HitParameters hitParams, Data_AnimationEvent_Item animEvent);

    string lastAnimationPlayed = "";
    /// <summary>
    /// Replays the last state at normalized time 1, so re-enabling shows that state's final pose
    /// rather than starting it over.
    /// </summary>
    private void OnEnable()
    {
        if (lastAnimationPlayed != "")
        {
            weaponAnimator.Play(lastAnimationPlayed, 0, 1f);
        }
    }

    public void PauseAnimator()
    {
        weaponAnimator.speed = 0;
    }
    public void ResumeAnimator()
    {
        weaponAnimator.speed = 1;
    }

    /// <summary>
    /// Speed is reset to 1 to undo PauseAnimator, and the character's Attack Speed is copied so the
    /// weapon clip keeps pace with the character. The state then plays from its start and is
    /// remembered for OnEnable.
    /// </summary>
    public void PlayState(string state)
    {
        if (weaponAnimator == null)
            return;

        weaponAnimator.speed = 1;
        weaponAnimator.Update(0);
        weaponAnimator.SetFloat("Attack Speed", characterHandler.getCharacterAnimator.GetFloat("Attack Speed"));
        weaponAnimator.Play(state, 0, 0);

        lastAnimationPlayed = state;
    }

    public void ResetAnimator()
    {
        PlayState("Default");
    }

    /// <summary>
    /// Spawns the swing prefab at the character with its offset mirrored by facing, parented to the
    /// caster or to the effect handler. A right swing flips z scale. Facing left uses the alternate
    /// rotation or negated angles, then negates the whole scale. The object is destroyed after its
    /// animator state length, its particle duration, or otherwise 5 seconds.
    /// </summary>
    void PlaySlashEffect(Data_AnimationEvent_Item.SwingEffect slashEffect)
    {
        if (slashEffect.getSwingPrefab == null)
            return;

        Vector3 offset = new Vector3(slashEffect.getOffset.x * characterHandler.getFacingDirection, slashEffect.getOffset.y, slashEffect.getOffset.z * characterHandler.getFacingDirection);

        GameObject instance = Instantiate(slashEffect.getSwingPrefab, characterHandler.transform.position + offset, Quaternion.Euler(slashEffect.getRotation));
        Transform tr = instance.transform;
        if (slashEffect.getAttachToCaster)
        {
            instance.transform.parent = characterHandler.transform;
        }
        else
        {
            instance.transform.parent = EffectHandler.instance.transform;
        }
        instance.transform.localScale = slashEffect.getScale;
        if (slashEffect.getSwingDirection == Data_AnimationEvent_Item.SwingEffect.SwingDirection.Right)
        {
            instance.transform.localScale = new Vector3(tr.localScale.x, tr.localScale.y, tr.localScale.z * -1);

        }

        if (characterHandler.getFacingDirection == -1)
        {
            if (slashEffect.getAlternateLeftRotation)
            {
                tr.rotation = Quaternion.Euler(slashEffect.getLeftRotation);

            }
            else
            {
                instance.transform.localEulerAngles *= -1;

            }
            instance.transform.localScale *= -1;

        }

        
        float destroyInSeconds = 5;

        Animator animator = instance.GetComponent<Animator>();

        if (animator != null)
        {
            if (slashEffect.getAnimationSpeed != 1)
            {
                animator.speed = slashEffect.getAnimationSpeed;
                // Update(0) applies the new speed before the state info is read for its length.
                animator.Update(0f);
            }
            destroyInSeconds = animator.GetCurrentAnimatorStateInfo(0).length;
        }
        else
        {
            var particle = instance.GetComponent<ParticleSystem>();
            if (particle != null)
                destroyInSeconds = particle.main.duration;
        }

        
        Destroy(instance, destroyInSeconds);
    }
}
