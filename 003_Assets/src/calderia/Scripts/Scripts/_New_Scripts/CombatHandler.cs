/*
 * Turns an attack into damage, stagger and status effects on whatever it touches. AreaEvent finds
 * hitable colliders in a sphere, builds a fresh HitParameters for each from a CommonHitParameters
 * asset and the owner's stats, and passes it to HitTarget; HitCharacter is a direct path for a
 * known CharacterHandler. Both hit paths filter by side, scale hitPower with backstab,
 * target-specific and modifier multipliers, apply timed modifiers, throttle camera shake through a
 * shared static timestamp, and end with TakeHit on the target. HitParameters is changed in place
 * along the way, so a reused instance is scaled again on each call.
 */
using System;
using System.Collections.Generic;
using EZCameraShake;
using UnityEngine;




public class CombatHandler : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; if several components exist, the last one to wake is kept.
    /// </summary>
    public static CombatHandler instance;
    /// <summary>
    /// Time.time of the last camera shake, shared by HitTarget and HitCharacter so hits less than
    /// 0.01 seconds apart trigger only one shake. It starts at 0, so any hit after the first 0.01
    /// seconds of play can shake.
    /// </summary>
    static double lastHitShakeTime = 0;
    /// <summary>
    /// Character behind the current HitTarget call's hitable point, or null when the target is not
    /// a Gameplay_HitablePoint or passes to no character. It is static and overwritten on every
    /// HitTarget call, so it only holds meaning inside the call that set it.
    /// </summary>
    private static CharacterHandler hittedCharacter;
    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Applies one hit to any IHitable. Side filtering, backstab, weapon fallbacks for timed
    /// modifiers and the hit-done flag only run when the target is a Gameplay_HitablePoint that
    /// passes hits to a character. hitPower is scaled in this order: backstab, then target-specific
    /// multipliers, then the hitter's modifier multiplier. staggerPower gets only the
    /// target-specific multipliers. TakeHit then receives the changed parameters.
    /// </summary>
    public static void HitTarget(IHitable target, HitParameters hitParameters)
    {
        if (target is Gameplay_HitablePoint)
        {
            // Resolved before any filtering so the later modifier and hit-done steps can reuse it.
            hittedCharacter = ((Gameplay_HitablePoint)target).getPassHitCharacter;

            if (hittedCharacter != null && hitParameters.hitter != null)
            {
                CharacterHandler hitter = hitParameters.hitter;
                // Returns before any damage, shake or TakeHit for the hitter itself when self is
                // not allowed, or for a side the hit does not affect.
                if (IsSkipped(hittedCharacter, hitParameters))
                {
                    return;
                }

                // Hits between two non-player characters never shake the camera; this overwrites
                // the preset on the caller's own HitParameters object.
                if (hittedCharacter.getIsPlayer == false && hitter.getIsPlayer == false)
                {
                    hitParameters.feedbackShakePreset = GlobalParameters.CameraShakeParameters.ShakePreset.None;
                }


                // Backstab means the victim is not facing the hitter's position. The delegate
                // fires on every such hit, even when the hitter has no backstab bonus. Example:
                // BackstabDamage 50 gives 0.5, so hitPower 20 becomes 30.
                if (hittedCharacter.IsFacingTowardsPoint(hitParameters.hitter.transform.position) == false)
                {
                    float backstabDamageValue = hitParameters.hitter.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.BackstabDamage) / 100;
                    if (backstabDamageValue > 0)
                    {
                        hitParameters.hitPower *= 1 + backstabDamageValue;
                    }

                    hittedCharacter.getDelegates.delegate_combat_backstabTaken?.Invoke();
                }


            }
        }
        else
        {
            // Non-character targets clear the static field, which makes the modifier and hit-done
            // steps below skip.
            hittedCharacter = null;
        }

        // Props are filtered here, after the character checks, because a prop is not a
        // Gameplay_HitablePoint and so passed through those checks untouched.
        if (target is PropHandler && hitParameters.affectedTargets.getProps == false)
        {
            return;
        }

        // Target-specific scaling comes before the modifier multiplier, so the life steal below is
        // computed from the already scaled value.
        hitParameters.hitPower = CommonHitParameters.TargetSpecificMultipliers.GetMultipliedValueByTarget(hitParameters.hitPower, hitParameters.targetSpecificMultipliers, hitParameters.hitter, target);
        if (hitParameters.hitter != null)
        {
            // Percent modifiers are added into one multiplier rather than multiplied together.
            // Example: AllDamageDone 20, plus AllDamageDoneAtFullHP 10 at full health, plus
            // MeleeDamageDone 10 on a melee hit gives 1.4, so hitPower 10 becomes 14.
            float damageMultiplier = 1 + hitParameters.hitter.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.AllDamageDone) / 100;

            // The full-HP bonus needs current and maximum hit points to be exactly equal.
            if (hitParameters.hitter.getCharacterData.currentHitPoints == hitParameters.hitter.getCharacterData.maximumHitPoints)//if he is healthy
            {
                damageMultiplier += hitParameters.hitter.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.AllDamageDoneAtFullHP) / 100;
            }

            if (hitParameters.isMeleeHit)//apply melee damage modifier
            {
                damageMultiplier += hitParameters.hitter.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.MeleeDamageDone) / 100;


                // Healing uses the same product hitPower is about to take, times the LifeSteal
                // percent. It happens before TakeHit, whatever TakeHit then does with the hit.
                // Example: 10 × 1.4 × 5 / 100 heals 0.7.
                if (hitParameters.hitter.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.LifeSteal) > 0)//If has life steal, heal the hitter
                {
                    hitParameters.hitter.TakeHeal(hitParameters.hitPower * damageMultiplier * hitParameters.hitter.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.LifeSteal) / 100, true);
                }
            }



            // Applied after life steal, which multiplies by damageMultiplier itself rather than
            // reading the final hitPower.
            hitParameters.hitPower *= damageMultiplier;
        }


        //apply timed modifier effect
        if (hittedCharacter != null)
        {
            // Timed modifiers are skipped for protected characters and for hits that carry none.
            if (hittedCharacter.isProtected == false && hitParameters.timedCombatModifiers != null && hitParameters.timedCombatModifiers.Length > 0)
            {
                foreach (var modifier in hitParameters.timedCombatModifiers)
                {
                    // With a hitter, each entry is copied into a fresh applier, so the fallbacks
                    // below never write into the shared asset array.
                    if (hitParameters.hitter != null)
                    {
                        Profile_ModifierEffect modEffect;
                        CommonHitParameters.TimedCombatModifierApplier newModifierEffect = new CommonHitParameters.TimedCombatModifierApplier();

                        // When there is no equipped weapon either, modEffect stays null and the
                        // entry is skipped.
                        if (modifier.modifierEffect == null)//If modifier effect not loaded, load the default modifier effect of the hitter
                        {
                            modEffect = hitParameters.hitter.getCurrentWeaponEquipped != null ? hitParameters.hitter.getCurrentWeaponEquipped.getDefaultModifierEffect : null;
                            newModifierEffect.modifierEffect = modEffect;
                        }
                        else//If has modifier effect defined, then apply it
                        {
                            modEffect = modifier.modifierEffect;
                            newModifierEffect.modifierEffect = modifier.modifierEffect;
                        }

                        if (modEffect != null)
                        {
                            // Without an equipped weapon, a duration of 0 is passed on as 0.
                            if (modifier.duraiton == 0 && hitParameters.hitter.getCurrentWeaponEquipped != null)//If duration is not setted, then apply the hitter's weapon base duration.
                            {
                                newModifierEffect.duraiton = hitParameters.hitter.getCurrentWeaponEquipped.getBaseModifierEffectDuration;
                            }
                            else
                            {
                                newModifierEffect.duraiton = modifier.duraiton;
                            }

                            newModifierEffect.stacksAmount = modifier.stacksAmount;
                            // The third argument is 0 on every call from this class.
                            hittedCharacter.getModifierHandler.ApplyTimedModifier(newModifierEffect.modifierEffect, newModifierEffect.duraiton, 0, newModifierEffect.stacksAmount);
                        }
                    }
                    else//If there is no hitter, apply the modifier as defined
                    {
                        hittedCharacter.getModifierHandler.ApplyTimedModifier(modifier.modifierEffect, modifier.duraiton, 0, modifier.stacksAmount);
                    }
                }
            }
        }


        // Stagger gets no backstab or modifier bonus, only the target-specific multipliers.
        hitParameters.staggerPower = CommonHitParameters.TargetSpecificMultipliers.GetMultipliedValueByTarget(hitParameters.staggerPower, hitParameters.targetSpecificMultipliers, hitParameters.hitter, target);
        if (hitParameters.feedbackShakePreset != GlobalParameters.CameraShakeParameters.ShakePreset.None)//shake
        {
            // An area hit that strikes several targets in one frame shakes once, because Time.time
            // does not advance within a frame and the difference stays 0.
            if (Time.time - lastHitShakeTime > 0.01f)
            {
                CameraShaker.Instance.ShakeOnce(hitParameters.feedbackShakePreset, target.GetHitableTransform.position);
                lastHitShakeTime = Time.time;
            }
        }

        // TakeHit receives the parameters after all of the scaling above.
        target.TakeHit(hitParameters);

        if ((hitParameters.hitter != null && hittedCharacter != null))//Call hit done
        {
            // The hitter is flagged only when the hit character's recorded last-hit time equals
            // the current Time.time, that is, when a hit was recorded for it during this frame.
            if (hittedCharacter.getCombatHandler.getLastHitTakenTime == Time.time)
            {
                hitParameters.hitter.getCombatHandler.FlagHitDone();
            }
        }
    }
    /// <summary>
    /// Direct hit on a known character, with no hitable-point lookup. Unlike HitTarget, it always
    /// refuses a character hitting itself, whatever getSelf says. It also has no backstab delegate,
    /// prop filter or hit-done flag. Timed modifiers are applied exactly as defined, with no weapon
    /// fallback for a missing effect or a zero duration.
    /// </summary>
    public static void HitCharacter(CharacterHandler target, HitParameters hitParameters)
    {
        if (target == null)
        {
            // A null target does nothing: no shake, no modifiers and no TakeHit.
            return;
        }

        if (hitParameters.hitter != null)
        {
            CharacterHandler hitter = hitParameters.hitter;
            if ((target == hitter))
            {
                return;
            }

            // Side filtering only happens when there is a hitter; without one, every character is
            // hit.
            if (CanHitTarget(hitParameters.affectedTargets, hitter.getIsPlayer, target.getIsPlayer) == false)
            {
                return;
            }

            if (target.getIsPlayer == false && hitter.getIsPlayer == false)//Disable shake if none of the characters is the player
            {
                hitParameters.feedbackShakePreset = GlobalParameters.CameraShakeParameters.ShakePreset.None;
            }


            float backstabDamageValue = hitParameters.hitter.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.BackstabDamage) / 100;
            // Facing is checked only when the hitter has a positive backstab bonus.
            if (backstabDamageValue > 0 && target.IsFacingTowardsPoint(hitParameters.hitter.transform.position) == false)
            {
                hitParameters.hitPower *= 1 + backstabDamageValue;
            }
        }

        hitParameters.hitPower = CommonHitParameters.TargetSpecificMultipliers.GetMultipliedValueByTarget(hitParameters.hitPower, hitParameters.targetSpecificMultipliers, hitParameters.hitter, target);
        // Same additive multiplier and melee life steal as in HitTarget, computed after the
        // target-specific scaling.
        if (hitParameters.hitter != null)
        {
            float damageMultiplier = 1 + hitParameters.hitter.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.AllDamageDone) / 100;

            if (hitParameters.hitter.getCharacterData.currentHitPoints == hitParameters.hitter.getCharacterData.maximumHitPoints)//if he is healthy
            {
                damageMultiplier += hitParameters.hitter.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.AllDamageDoneAtFullHP) / 100;
            }

            if (hitParameters.isMeleeHit)//apply melee damage modifier
            {
                damageMultiplier += hitParameters.hitter.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.MeleeDamageDone) / 100;


                if (hitParameters.hitter.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.LifeSteal) > 0)//If has life steal, heal the hitter
                {
                    hitParameters.hitter.TakeHeal(hitParameters.hitPower * damageMultiplier * hitParameters.hitter.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.LifeSteal) / 100, true);
                }
            }



            hitParameters.hitPower *= damageMultiplier;
        }


        //apply timed modifier effect
        if (target != null)
        {
            // Entries are applied in array order, and protected characters receive none of them.
            if (target.isProtected == false && hitParameters.timedCombatModifiers != null && hitParameters.timedCombatModifiers.Length > 0)
            {
                foreach (var modifier in hitParameters.timedCombatModifiers)
                {
                    //Apply modifier
                    target.getModifierHandler.ApplyTimedModifier(modifier.modifierEffect, modifier.duraiton, 0, modifier.stacksAmount);
                }
            }
        }


        // As in HitTarget, stagger gets only the target-specific multipliers.
        hitParameters.staggerPower = CommonHitParameters.TargetSpecificMultipliers.GetMultipliedValueByTarget(hitParameters.staggerPower, hitParameters.targetSpecificMultipliers, hitParameters.hitter, target);
        if (hitParameters.feedbackShakePreset != GlobalParameters.CameraShakeParameters.ShakePreset.None)//shake
        {
            if (Time.time - lastHitShakeTime > 0.01f)
            {
                CameraShaker.Instance.ShakeOnce(hitParameters.feedbackShakePreset, target.transform.position);
                lastHitShakeTime = Time.time;
            }
        }

        target.TakeHit(hitParameters);
    }

    // A character that HitTarget leaves alone: the hitter itself, unless the hit affects self, or one whose side the hit doesn't affect.
    static bool IsSkipped(CharacterHandler hittedCharacter, HitParameters hitParameters)
    {
        // Reads hitParameters.hitter.getIsPlayer, so the hitter must be non-null; both callers
        // check that first.
        return (hitParameters.affectedTargets.getSelf == false && hittedCharacter == hitParameters.hitter)
            || CanHitTarget(hitParameters.affectedTargets, hitParameters.hitter.getIsPlayer, hittedCharacter.getIsPlayer) == false;
    }

    /// <summary>
    /// A target on the same side (player with player, or non-player with non-player) needs
    /// getAllies, and one on the opposite side needs getEnemies. The first test is true when allies
    /// are off or the sides differ, and the second when enemies are off or the sides match. When
    /// both are true, the hit is refused. Example: a player hitting a non-player with getEnemies
    /// false is refused, and getAllies has no effect. A character counts as its own ally.
    /// </summary>
    public static bool CanHitTarget(AffectTargets affectedTargets, bool hitterIsPlayer, bool hittedIsPlayer)
    {
        if (affectedTargets.getAllies == false | (hitterIsPlayer != hittedIsPlayer))
        {
            if (affectedTargets.getEnemies == false | (hitterIsPlayer == hittedIsPlayer))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Area attack centred on areaPoint. It plays the event's effect, then hits each IHitable
    /// collider inside getEffectRadius, trigger colliders included. Every target gets its own
    /// HitParameters, so the in-place scaling in HitTarget never carries from one target to the
    /// next. With owner null, values come raw from the event, HitTarget does no side filtering, and
    /// the hit limit counts every target.
    /// </summary>
    public static void AreaEvent(Vector3 areaPoint, Data_AnimationEvent_Area areaEvent, CharacterHandler owner = null)
    {
        // The effect faces direction 1 when there is no owner.
        EffectHandler.instance.PlayCombatEffect(areaEvent.getCombatEffectData, areaPoint, null, owner != null ? owner.getFacingDirection : 1, true);
        int hitCount = 0;
        // Characters already hit by this event, so a character with several hitable points inside
        // the sphere is hit once, at whichever point the overlap returns first.
        List<CharacterHandler> characterHited = new List<CharacterHandler>();


        // Layer mask -1 selects every layer.
        var cols = Physics.OverlapSphere(areaPoint, areaEvent.getEffectRadius, -1, QueryTriggerInteraction.Collide);

        foreach (var col in cols)
        {
            IHitable hitable = col.GetComponent<IHitable>();
            if (hitable != null)
            {
                Transform hitable_t = col.transform;
                // Only colliders tagged CharacterHitablePoint take part in deduplication.
                if (hitable_t != null && hitable_t.CompareTag("CharacterHitablePoint"))
                {
                    Gameplay_HitablePoint passHitter = hitable_t.GetComponent<Gameplay_HitablePoint>();
                    if (passHitter.getPassHitCharacter != null)
                    {
                        if (characterHited.Contains(passHitter.getPassHitCharacter))
                        {
                            continue;
                        }
                        // Recorded before the prop and side checks, so a character that HitTarget
                        // refuses still blocks its other points.
                        characterHited.Add(passHitter.getPassHitCharacter);
                    }

                }

                // Prop-tagged colliders are skipped here unless the event affects props; HitTarget
                // also checks that flag for PropHandler targets.
                if ((areaEvent.getAffectTargets.getProps == true) || (hitable_t.CompareTag("Prop") == false))
                {
                    //Hit power and stagger
                    //Set parameters
                    float direction = (hitable_t.position.x - areaPoint.x) >= 0 ? 1 : -1;
                    HitParameters hp = new HitParameters();
                    // Default angle is the normalized centre-to-collider vector; a collider
                    // exactly at the centre gives a zero vector.
                    hp.hitAngle = ((col.transform.position) - areaPoint).normalized;

                    if (owner != null)
                    {
                        hp.hitter = owner;
                        // In raw mode the multipliers are used as absolute power and stagger.
                        // Otherwise power scales the owner's physical attack power and stagger
                        // scales the weapon's stagger power, so stagger stays 0 with no weapon.
                        // Example: attack power 40 and multiplier 1.5 give 60.
                        if (areaEvent.getHitParameters.getMultipliersAreRawValues)
                        {
                            hp.hitPower = areaEvent.getHitParameters.getHitPowerMultiplier;
                            hp.staggerPower = areaEvent.getHitParameters.getHitStaggerMultiplier;
                        }
                        else
                        {
                            hp.hitPower = owner.getCharacterData.getCurrentPhysicalAttackPower * areaEvent.getHitParameters.getHitPowerMultiplier;
                            if (owner.getCurrentWeaponEquipped != null)
                            {
                                hp.staggerPower = owner.getCurrentWeaponEquipped.getStaggerPower * areaEvent.getHitParameters.getHitStaggerMultiplier;
                            }
                        }


                        var originPoint = owner.GetOriginPointVector(areaEvent.getOriginPoint, areaEvent.getRequiresGround, areaEvent.getGroundDistance);
                        // The hit point is the target's position moved at most 1 unit toward the
                        // owner's origin point.
                        hp.hitPoint = Vector3.MoveTowards(hitable_t.position, originPoint, 1f);

                        // The asset stores a Vector2, so z starts at 0. Outside raw mode it is
                        // scaled by the owner's impact power. Its x is then signed by the owner's
                        // facing or by which side of the centre the target lies on.
                        Vector3 t_impactVector = areaEvent.getHitParameters.getImpactVector;

                        if (areaEvent.getHitParameters.getMultipliersAreRawValues == false)
                        {
                            t_impactVector *= owner.getCharacterData.getCurrentImpactPower;
                        }

                        if (areaEvent.getImpactTowardsFacingDirection)
                        {
                            t_impactVector = new Vector3(owner.getFacingDirection * t_impactVector.x, t_impactVector.y, t_impactVector.z);
                        }
                        else
                        {
                            t_impactVector = new Vector3(direction * t_impactVector.x, t_impactVector.y, t_impactVector.z);
                        }
                        hp.hitImpact = t_impactVector;                        

                        // The owner-based angle flips x and z by the owner's facing and replaces
                        // the centre-to-target angle set earlier.
                        if(areaEvent.getHitAngleBaseOnOwner)
                        {
                            Vector3 t_hitAngle = areaEvent.getHitParameters.getHitAngle;
                            t_hitAngle = new Vector3(t_hitAngle.x * owner.getFacingDirection, t_hitAngle.y, t_hitAngle.z * owner.getFacingDirection);
                            hp.hitAngle = t_hitAngle;
                        }

                        if (owner.getCurrentWeaponEquipped != null)
                        {
                            hp.isHeavyHit = owner.getCurrentWeaponEquipped.isHeavy;
                        }

                        hp.crushingHitPoint = owner.getCrushTeleportPoint;

                    }
                    else
                    {
                        // Without an owner, the event's multipliers are always taken as raw
                        // values, the impact is signed only by the target's side, and stagger
                        // comes straight from the asset.
                        hp.hitPower = areaEvent.getHitParameters.getHitPowerMultiplier;
                        hp.staggerPower = areaEvent.getHitParameters.getHitStaggerMultiplier;
                        Vector3 _impactVector = areaEvent.getHitParameters.getImpactVector;
                        _impactVector = new Vector3(direction * _impactVector.x, _impactVector.y, _impactVector.z);
                        hp.hitImpact = _impactVector;
                        hp.hitPoint = Vector3.MoveTowards(hitable_t.position, areaPoint, 1);
                    }

                    hp.targetSpecificMultipliers = areaEvent.getHitParameters.getTargetSpecificMultipliers;
                    // Notes are copied into the new list, so later changes to hp.hitNotes leave
                    // the asset's list alone.
                    hp.hitNotes.AddRange(areaEvent.getHitParameters.getHitNotes);
                    // This is the asset's own array; HitTarget copies each entry before applying
                    // weapon fallbacks.
                    hp.timedCombatModifiers = areaEvent.getHitParameters.getModifierEffects;
                    hp.absoluteImpact = areaEvent.getHitParameters.getAbsoluteImpact;
                    hp.airComboLaunch = areaEvent.getHitParameters.getAirComboLaunch;
                    hp.affectedTargets = areaEvent.getAffectTargets;
                    hp.ignoreProtection = areaEvent.getHitParameters.getIgnoreProtection;
                    hp.givesShortProtection = areaEvent.getHitParameters.getGivesShortProtection;
                    hp.playHitEffect = areaEvent.getHitParameters.getPlayHitEffect;
                    hp.feedbackShakePreset = areaEvent.getHitParameters.getHitShake;
                    hp.isCrushingHit = areaEvent.getHitParameters.getCrushingHit;
                    hp.hitSound = areaEvent.getHitParameters.getHitSound;
                    // Action multipliers are applied last, on top of raw or attack-power values.
                    // Example: power 60 with an action power multiplier of 0.5 becomes 30.
                    if (owner != null && owner.getCurrentCharacterAction != null) // Apply the current character action power and stagger multipliers
                    {
                        hp.hitPower *= owner.getCurrentCharacterAction.getPowerMultiplier;
                        hp.staggerPower *= owner.getCurrentCharacterAction.getStaggerMultiplier;
                    }

                    HitTarget(hitable, hp);


                    // The limit counts targets after they are hit. Characters that IsSkipped
                    // rejects do not count, but props and other hitables do, whatever TakeHit did
                    // with them. Example: with a limit of 2, the method returns right after the
                    // second counted target, and later colliders are not hit.
                    if (areaEvent.getHitParameters.getDoLimitHitsAmount)
                    {
                        CharacterHandler skippedCharacter = hitable is Gameplay_HitablePoint ? ((Gameplay_HitablePoint)hitable).getPassHitCharacter : null;
                        if (owner != null && skippedCharacter != null && IsSkipped(skippedCharacter, hp))
                        {
                            continue;
                        }
                        hitCount++;
                        if (hitCount >= areaEvent.getHitParameters.getLimitHitsAmount)
                        {
                            return;
                        }
                    }

                }
            }
        }
    }
}




/// <summary>
/// Inspector-edited description of a hit, which AreaEvent reads to build one HitParameters per
/// target. Values are exposed through get properties, and a few have setters for changes at
/// runtime.
/// </summary>
[System.Serializable]
public class CommonHitParameters
{
    /// <summary>
    /// Multiplies the owner's physical attack power, or is used as the absolute hit power in raw
    /// mode or when there is no owner.
    /// </summary>
    [Header("Damage")]
    [SerializeField] private float hitPowerMultiplier = 1;
    public float getHitPowerMultiplier { get => hitPowerMultiplier; }
    public void SetHitPowerMultiplier(float newValue)
    {
        hitPowerMultiplier = newValue;
    }


    /// <summary>
    /// Multiplies the equipped weapon's stagger power, or is used as the absolute stagger in raw
    /// mode or when there is no owner.
    /// </summary>
    [SerializeField] private float hitStaggerMultiplier = 1;
    public float getHitStaggerMultiplier { get => hitStaggerMultiplier; }
    public void SetStaggerPowerMultiplier(float newValue)
    {
        hitStaggerMultiplier = newValue;
    }



    [Tooltip("Hit Power and Stagger multipliers to be used against specific types of targets.")]
    [Space]
    [SerializeField] private TargetSpecificMultipliers targetSpecificMultipliers;
    public TargetSpecificMultipliers getTargetSpecificMultipliers { get => targetSpecificMultipliers; }


    [Space]
    [SerializeField] private List<string> hitNotes = new List<string>();
    public List<string> getHitNotes { get { return hitNotes; } }


    /// <summary>
    /// Entries may leave modifierEffect null or duraiton 0 to take the hitter's weapon defaults,
    /// which only HitTarget does when there is a hitter.
    /// </summary>
    [Space]
    [SerializeField] private TimedCombatModifierApplier[] modifierEffects;
    public TimedCombatModifierApplier[] getModifierEffects { get => modifierEffects; }

    #region OPTIONS
    [Header("Options")]
    [Space]
    [Tooltip("If checked, The amount of targets affected by this hit will be limited.")]
    [SerializeField] private bool doLimitHitsAmount = false;
    public bool getDoLimitHitsAmount
    {
        get => doLimitHitsAmount;
    }


    /// <summary>
    /// Read only when doLimitHitsAmount is set; AreaEvent returns once this many targets have been
    /// counted.
    /// </summary>
    [Tooltip("Use this to limit the amount of targets affected by this hit.")]
    [Range(1, 10)]
    [SerializeField] int limitHitsAmount = 1;
    public int getLimitHitsAmount
    {
        get => limitHitsAmount;
    }

    [Space]
    [Tooltip("If checked, This will damage protected characters as well.")]
    [SerializeField] private bool ignoreProtection = false;
    public bool getIgnoreProtection
    {
        get => ignoreProtection;
    }


    /// <summary>
    /// Also stops AreaEvent from scaling the impact vector by the owner's impact power.
    /// </summary>
    [Tooltip("If checked, The damage done by this event will be the raw value of HitPowerMultiplier.")]
    [SerializeField] private bool multipliersAreRawValues = false;
    public bool getMultipliersAreRawValues
    {
        get => multipliersAreRawValues;
    }


    [Tooltip("If checked, Damaged characters will gain protection for a short amount of time (0.15 + hit freeze duration seconds).\nUse this for attacks that contain more than 1 animation hit event but you want only 1 of those to hit.")]
    [SerializeField] private bool givesShortProtection = false;
    public bool getGivesShortProtection
    {
        get => givesShortProtection;
    }


    [Tooltip("If unchecked, the hitted target wont play any hit indication. INACTIVE: Every damage source plays an effect consistently on hit.")]
    [SerializeField] private bool playHitEffect = true;
    public bool getPlayHitEffect
    {
        get => playHitEffect;
    }
    /// <summary>
    /// HitTarget and HitCharacter replace this with None when neither side of the hit is the
    /// player.
    /// </summary>
    [SerializeField] private GlobalParameters.CameraShakeParameters.ShakePreset hitShake = GlobalParameters.CameraShakeParameters.ShakePreset.Weak;
    public GlobalParameters.CameraShakeParameters.ShakePreset getHitShake { get => hitShake; }



    [Tooltip("If checked and this attack hits the player, The player will be reformed to the attacking character's defined crushTeleportPoint under CharacterBase/Misc/.\nIf no point is defined by the attacker, the player will reform on the last checkpoint available.")]
    [SerializeField] bool crushingHit = false;
    public bool getCrushingHit { get => crushingHit; }

    [SerializeField]
    private EffectHandler.CommonSoundData hitSound = new EffectHandler.CommonSoundData();
    public EffectHandler.CommonSoundData getHitSound { get => hitSound; }

    #endregion

    #region MOVEMENT
    [Header("Movement")]
    [Space]
    [Tooltip("Freezes target's rigidbody velocity before impacting.")]
    [SerializeField] private bool absoluteImpact = false;
    public bool getAbsoluteImpact { get => absoluteImpact; }

    [Tooltip("Freezes the velocity of the target when it starts to descend. For launching combos.")]
    [SerializeField] private bool airComboLaunch = false;
    public bool getAirComboLaunch { get => airComboLaunch; }
    #endregion


    /// <summary>
    /// AreaEvent multiplies x by +1 or -1 for each target, so a positive x points away from the
    /// centre or along the owner's facing, and a negative x points the other way.
    /// </summary>
    [Tooltip("Impulse velocity added to the target's rigidbody.")]
    [SerializeField] private Vector2 impactVector = Vector2.zero;
    public Vector2 getImpactVector { get => impactVector; }



    [Tooltip("The angle of the hit so blood and body parts will splatter according to it. \nMain difference between hitAngle and impactVector is that hitAngle does not affect anything directly.\nIt only gives other functionalities a way to know towards what direction the last attack faced.\nAn attack can have a direction without knocking back it's target.\nExample: The Bomber's head will fly towards the direction of the last attack taken when it dies.\nExample: Setting the Y axis to 1 means that the attack comes from down to up and -1 means from up to down.")]
    [SerializeField] private Vector3 hitAngle = new Vector3(1, 0, 0);
    public Vector3 getHitAngle { get => hitAngle; }



    public void SetNewtargetSpecificMultipliers(TargetSpecificMultipliers newValue)
    {
        targetSpecificMultipliers = newValue;
    }
    /// <summary>
    /// One timed modifier entry. The null-effect and zero-duration fallbacks are handled only by
    /// HitTarget when there is a hitter; HitCharacter and hits without a hitter pass the values on
    /// unchanged.
    /// </summary>
    [System.Serializable]
    public class TimedCombatModifierApplier
    {
        public Profile_ModifierEffect modifierEffect;
        public float duraiton = 10;
        public int stacksAmount = 1;
    }
    /// <summary>
    /// Per-target scaling for power and stagger; a multiplier of 1 leaves the value unchanged.
    /// </summary>
    [System.Serializable]
    public class TargetSpecificMultipliers
    {
        /// <summary>
        /// enemies or allies is chosen by comparing getIsPlayer of the hitter and the target; props
        /// applies to PropHandler targets.
        /// </summary>
        [SerializeField] float enemies = 1f;
        [SerializeField] float allies = 1f;
        [SerializeField] float props = 1f;
        [SerializeField] private CharacterTypesMultiplier[] characterTypeMultipliers;

        public float getEnemies { get => enemies; }
        public float getAllies { get => allies; }
        public float getProps { get => props; }
        public CharacterTypesMultiplier[] getCharacterTypeMultipliers { get => characterTypeMultipliers; }

        /// <summary>
        /// Returns value unscaled when multipliers or its characterTypeMultipliers array is null,
        /// which ignores enemies, allies and props as well. Props are multiplied by props.
        /// Characters use an additive sum, m = 1 + (allies or enemies − 1) + (multiplier − 1) for
        /// each type entry matching the target's original data. Example: enemies 1.5 with one
        /// matching entry of 2 gives m = 2.5, so 10 becomes 25, not the 30 a product would give.
        /// </summary>
        public static float GetMultipliedValueByTarget(float value, TargetSpecificMultipliers multipliers, object hitter, object target)
        {
            if (multipliers == null || multipliers.getCharacterTypeMultipliers == null)
            {
                return value;
            }
            if (target is PropHandler)
            {
                value *= multipliers.getProps;
            }
            else if (target is Gameplay_HitablePoint)
            {
                // Looks for CharacterHandler on the point's hitable transform, not on
                // getPassHitCharacter; if there is none, the value comes back unscaled.
                var _hittedCharacter = ((Gameplay_HitablePoint)target).GetHitableTransform.GetComponent<CharacterHandler>();

                if (_hittedCharacter != null)
                {
                    target = _hittedCharacter;
                }
                else
                {
                    return value;
                }
            }


            if (target is CharacterHandler)
            {
                CharacterHandler _hittedCharacter = (CharacterHandler)target;
                float m = 1;
                // With no character hitter, player targets take the allies factor and all others
                // the enemies factor.
                if (hitter is CharacterHandler)
                {
                    CharacterHandler _hitterCharacter = (CharacterHandler)hitter;
                    if (_hitterCharacter.getIsPlayer == _hittedCharacter.getIsPlayer)
                    {
                        m += multipliers.getAllies - 1;
                    }
                    else if (_hitterCharacter.getIsPlayer != _hittedCharacter.getIsPlayer)
                    {
                        m += multipliers.getEnemies - 1;
                    }
                }
                else
                {
                    if (_hittedCharacter.getIsPlayer)
                    {
                        m += multipliers.getAllies - 1;
                    }
                    else
                    {
                        m += multipliers.getEnemies - 1;
                    }
                }

                // A Data_Character listed in several entries, or twice in one entry, adds its
                // bonus each time.
                if (multipliers.getCharacterTypeMultipliers.Length > 0)
                {
                    foreach (var specificMult in multipliers.getCharacterTypeMultipliers)
                    {
                        foreach (Data_Character character in specificMult.getCharacterTypes)
                        {
                            if (character == _hittedCharacter.getOriginalData)
                            {
                                m += specificMult.getMultiplier - 1;
                            }
                        }
                    }
                }

                value *= m;
            }

            return value;
        }

        /// <summary>
        /// Bonus for characters whose getOriginalData is one of characterTypes.
        /// </summary>
        [System.Serializable]
        public struct CharacterTypesMultiplier
        {
            [SerializeField] private float multiplier;
            [SerializeField] private Data_Character[] characterTypes;

            public float getMultiplier { get => multiplier; }
            public Data_Character[] getCharacterTypes { get => characterTypes; }
        }
    }
}

/// <summary>
/// Mutable data for one hit, filled by AreaEvent or by the key/value constructor and passed to
/// TakeHit. HitTarget and HitCharacter rewrite hitPower, staggerPower and feedbackShakePreset in
/// place, so an instance passed twice is scaled twice.
/// </summary>
public class HitParameters
{
    /// <summary>
    /// Null for hits with no attacker; that turns off side filtering, backstab, modifier bonuses,
    /// life steal and weapon fallbacks.
    /// </summary>
    public CharacterHandler hitter;
    public AffectTargets affectedTargets = new AffectTargets();
    public float hitPower;
    public float staggerPower;
    public float freezeDuration;
    public Vector3 hitAngle = Vector3.zero;
    public Vector3 hitImpact = Vector3.zero;
    public Vector3 hitPoint = Vector3.zero;
    public Vector3 pullPosition = Vector3.zero; //if pull parameter then pull this targets here
    public CommonHitParameters.TargetSpecificMultipliers targetSpecificMultipliers;
    public CommonHitParameters.TimedCombatModifierApplier[] timedCombatModifiers;
    public int weaponIndex;
    public bool absoluteImpact;
    public bool airComboLaunch;
    public bool persistantPull;
    public bool canBeParried;
    public bool parryRequiresFacing;
    public bool ignoreProtection;
    public bool givesShortProtection;
    public bool isHeavyHit;
    public bool isMeleeHit;
    public bool playHitEffect = true;
    public bool isCrushingHit;
    public Vector3 crushingHitPoint = Vector3.zero;
    public EffectHandler.CommonSoundData hitSound;

    public List<string> hitNotes = new List<string>();
    public Dictionary<Profile_ModifierEffect, float> modifierEffects = new Dictionary<Profile_ModifierEffect, float>();

    public GlobalParameters.CameraShakeParameters.ShakePreset feedbackShakePreset;
    public HitParameters() { }

    /// <summary>
    /// Reads key/value pairs in order. A repeated key keeps its last value, keys that are not given
    /// keep the field defaults, and keys with no case are ignored. Values are unboxed with direct
    /// casts, so each must be exactly the type its field expects; for example, a boxed double for
    /// StaggerPower throws InvalidCastException.
    /// </summary>
    public HitParameters(params HitParametersConstructorArg[] hitParams)
    {
        for (int i = 0; i < hitParams.Length; i++)
        {
            switch (hitParams[i].key)
            {
                case HitParametersConstructorEnum.Hitter:
                    {
                        hitter = (CharacterHandler)hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.AffectedTargets:
                    {
                        affectedTargets = (AffectTargets)hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.HitPower:
                    {
                        // Convert.ToInt32 rounds a floating value to the nearest integer, with
                        // ties going to the even one, so 12.6 becomes 13 and 12.5 becomes 12
                        // before being stored as a float.
                        hitPower = Convert.ToInt32(hitParams[i].value);
                        break;
                    }
                case HitParametersConstructorEnum.StaggerPower:
                    {
                        staggerPower = (float)hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.FreezeDuration:
                    {
                        freezeDuration = (float)hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.TargetSpecificMultipliers:
                    {
                        targetSpecificMultipliers = (CommonHitParameters.TargetSpecificMultipliers)hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.TimedCombatModifiers:
                    {
                        timedCombatModifiers = (CommonHitParameters.TimedCombatModifierApplier[])hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.WeaponIndex:
                    {
                        weaponIndex = (int)hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.AbsoluteImpact:
                    {
                        absoluteImpact = (bool)hitParams[i].value;
                        break;
                    }
                // This key sets airComboLaunch.
                case HitParametersConstructorEnum.FreezeForceOnDescend:
                    {
                        airComboLaunch = (bool)hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.PersistantPull:
                    {
                        persistantPull = (bool)hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.CanBeParried:
                    {
                        canBeParried = (bool)hitParams[i].value;
                        break;
                    }
                // Clears canBeParried and uses its value as the hit power, rounded the same way as
                // HitPower; a later CanBeParried entry can set canBeParried again.
                case HitParametersConstructorEnum.IgnoreParry:
                    {
                        canBeParried = false;
                        hitPower = Convert.ToInt32(hitParams[i].value);
                        break;
                    }
                case HitParametersConstructorEnum.ParryRequiresFacing:
                    {
                        parryRequiresFacing = (bool)hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.IgnoreProtection:
                    {
                        ignoreProtection = (bool)hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.GivesShortProtection:
                    {
                        givesShortProtection = (bool)hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.HitAngle:
                    {
                        hitAngle = (Vector3)hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.HitImpact:
                    {
                        hitImpact = (Vector3)hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.HitPoint:
                    {
                        hitPoint = (Vector3)hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.PullPosition:
                    {
                        pullPosition = (Vector3)hitParams[i].value;
                        break;
                    }
                // This key carries a bool that sets isHeavyHit.
                case HitParametersConstructorEnum.WeaponWeight:
                    {
                        isHeavyHit = (bool)hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.MeleeHit:
                    {
                        isMeleeHit = (bool)hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.PlayHitEffect:
                    {
                        playHitEffect = (bool)hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.CrushingHit:
                    {
                        isCrushingHit = (bool)hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.CrushingHitPoint:
                    {
                        crushingHitPoint = (Vector3)hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.HitSound:
                    {
                        hitSound = (EffectHandler.CommonSoundData)hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.FeedbackShake:
                    {
                        feedbackShakePreset = (GlobalParameters.CameraShakeParameters.ShakePreset)hitParams[i].value;
                        break;
                    }
                case HitParametersConstructorEnum.HitNotes:
                    {
                        // The list is copied, so later edits to the caller's list do not reach
                        // this hit.
                        hitNotes = new List<string>((List<string>)hitParams[i].value);
                        break;
                    }
            }
        }
    }
}
