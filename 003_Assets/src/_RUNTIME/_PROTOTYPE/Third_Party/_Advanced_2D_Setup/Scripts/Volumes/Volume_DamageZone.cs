/*
 * Tracks characters inside a trigger volume and hits them with settings built from the configured
 * CommonHitParameters, at most once per damageInterval for each character. The enter and exit
 * callbacks add, count or flag entries in toDamageObjects. LateUpdate walks that list, drops
 * entries that are flagged, no longer counted or no longer overlapping, and hits the rest.
 * HitObject turns the serialized settings into a fresh HitParameters, orients the impact from the
 * owner or the zone, and briefly listens to the target's damage-taken delegate so onHitEvent
 * fires. HitCharacter and FlagAsHit let other code hit through the zone while sharing the same
 * cooldown.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;





[RequireComponent(typeof(Collider))]

public class Volume_DamageZone : Volume_Base
{

    /// <summary>
    /// One record per tracked character, holding when it was last hit and whether it should still
    /// be tracked.
    /// </summary>
    [System.Serializable] private class ToDamageObject
    {
        public CharacterHandler target;
        public float damageTime;
        public bool deleteOnNextTick;
        /// <summary>
        /// Each enter not yet matched by an exit adds one to this count; at zero or below, the
        /// entry is removed on its next due tick.
        /// </summary>
        public int relevancyCount = 1;


        public ToDamageObject(CharacterHandler target)
        {
            this.target = target;
            // Time.time minus -9000 exceeds any practical interval, so a new entry is due on its
            // first LateUpdate pass.
            this.damageTime = -9000f;
        }
    }

    [Tooltip("While this is check, hitted objects will be pushed against this transform's position.")]
    public bool impactBackwards;
    [Tooltip("If this is checked, entering hitables will be damaged instantly. Otherwise they will be damaged on the next damageInterval.")]
    public bool instantDamage = true;
    [Tooltip("Only targets standing on the ground could be damaged by this volume?\nUse this for smashers and elevators reaching peacks.")]
    public bool damagesGroundedOnly;
    [SerializeField] EffectHandler.CommonSoundData soundOnEnterVolume;
    [Space(), Tooltip("Character responsible for this Damage Zone. This can be left null.")]
    public CharacterHandler owner;
    [Tooltip("What side is this Damage Zone on?")]
    public bool isPlayer;
    [Tooltip("Enemies: Everyone Else, Allies: Player")]
    public AffectTargets targets;
    [Tooltip("Time between damage deals.")]
    public float damageInterval = 0.5f;
    [Tooltip("If checked, hitables damage cooldown will be reset when they exit this volume.")]
    public bool resetTimerOnExit = true;
    public CommonHitParameters hitParameters;
    public bool hasOnHitEvent;
    [SerializeField] bool invokeHitEventOnDestroy;
    public UnityEvent onHitEvent;

    [Space(), SerializeField] Transform[] teleportPoints;

    List<ToDamageObject> toDamageObjects = new List<ToDamageObject>();

    //Cached:
    BoxCollider col;
    /// <summary>
    /// These two fields let TargetTakenDamage unsubscribe from the character that HitObject
    /// subscribed to.
    /// </summary>
    CharacterHandler hittedCharacter;
    bool didAddDamageTakenDelegate;





    protected override void LateUpdate()
    {
        base.LateUpdate();

        // Removal is checked only once an entry's interval has elapsed, so a character that has
        // left stays listed until then. For example, with damageInterval 0.5 and a last hit at
        // 2.0, nothing happens until Time.time passes 2.5.
        for (int i = 0; i < toDamageObjects.Count; i++)
        {
            if (Time.time - toDamageObjects[i].damageTime > damageInterval)
            {
                if (toDamageObjects[i].deleteOnNextTick || toDamageObjects[i].relevancyCount <= 0 || !volumeCollider.bounds.Intersects(toDamageObjects[i].target.getCharacterCollider.bounds))
                {
                    toDamageObjects.RemoveAt(i);
                    // Stepping back keeps the loop on the element that shifted into slot i.
                    i--;
                    continue;
                }

                // The time is stamped even when protection blocks the hit, so a protected
                // character waits a full interval before the next attempt.
                toDamageObjects[i].damageTime = Time.time;
                if (!toDamageObjects[i].target.isProtected || hitParameters.getIgnoreProtection)
                    HitObject(toDamageObjects[i].target);
            }
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        toDamageObjects.Clear();
    }

    private void OnDestroy()
    {
        if (hasOnHitEvent && invokeHitEventOnDestroy)
        {
            onHitEvent.Invoke();
        }
    }





    protected override void OnCharacterEnter(CharacterHandler character)
    {
        base.OnCharacterEnter(character);

        if (targets.CanAffectTransform(isPlayer, character.transform))
        {
            for (int i = 0; i < toDamageObjects.Count; i++)
            {
                // A matching entry means the character came back before it was removed. Clearing
                // the flag or raising the count keeps its cooldown, and skips the sound and the
                // instant hit.
                if (toDamageObjects[i].target == character)
                {
                    if (toDamageObjects[i].deleteOnNextTick) toDamageObjects[i].deleteOnNextTick = false;
                    else toDamageObjects[i].relevancyCount++;
                    return;
                }
            }

            toDamageObjects.Add(new ToDamageObject(character));

            EffectHandler.instance.PlayCommonSoundEffectAtPoint(character.transform.position, soundOnEnterVolume);

            // Grounded-only zones skip the instant hit. The new entry's old damageTime makes
            // LateUpdate hit it on its first pass, where HitObject checks onGround.
            if (instantDamage && !damagesGroundedOnly)
            {
                // This is equivalent to "not protected, or protection ignored".
                if (!character.isProtected || character.isProtected && hitParameters.getIgnoreProtection)
                {
                    toDamageObjects[toDamageObjects.Count - 1].damageTime = Time.time;
                    HitObject(character);
                }
            }
        }
    }

    protected override void OnCharacterExit(CharacterHandler character)
    {
        base.OnCharacterExit(character);
        if (!gameObject.activeSelf)
            return;

        for (int i = 0; i < toDamageObjects.Count; i++)
        {
            if (toDamageObjects[i].target == character)
            {
                // Either path leads to removal on the next due tick unless OnCharacterEnter
                // restores the entry first.
                if (resetTimerOnExit) toDamageObjects[i].relevancyCount--;
                else toDamageObjects[i].deleteOnNextTick = true;
                return;
            }
        }
    }





    public void HitCharacter(CharacterHandler target, List<string> hitNotes = null)
    {
        // Stamping first makes the periodic tick wait a full interval before it hits this target
        // again.
        FlagAsHit(target);
        HitObject(target, hitNotes);
    }

    public void FlagAsHit(CharacterHandler target)
    {
        for (int i = 0; i < toDamageObjects.Count; i++)
        {
            if (toDamageObjects[i].target == target)
            {
                toDamageObjects[i].damageTime = Time.time;
                return;
            }
        }

        // The new entry is dropped on its next due tick if the target's collider does not overlap
        // the volume.
        var obj = new ToDamageObject(target);
        obj.damageTime = Time.time;
        toDamageObjects.Add(obj);
    }



    void HitObject(CharacterHandler target, List<string> hitNotes = null)
    {
        if (target == null)
            return;

        // This local shadows the field of the same name, which is reached through this.
        HitParameters hitParameters = new HitParameters();



        if (owner != null)
            hitParameters.hitter = owner;

        hitParameters.hitPower = this.hitParameters.getHitPowerMultiplier;
        hitParameters.staggerPower = this.hitParameters.getHitStaggerMultiplier;
        hitParameters.hitImpact = this.hitParameters.getImpactVector;
        hitParameters.targetSpecificMultipliers = this.hitParameters.getTargetSpecificMultipliers;
        hitParameters.hitNotes.AddRange(this.hitParameters.getHitNotes);
        hitParameters.timedCombatModifiers = this.hitParameters.getModifierEffects;
        hitParameters.ignoreProtection = this.hitParameters.getIgnoreProtection;
        hitParameters.absoluteImpact = this.hitParameters.getAbsoluteImpact;
        hitParameters.airComboLaunch = this.hitParameters.getAirComboLaunch;
        hitParameters.hitAngle = this.hitParameters.getHitAngle;

        // Caller-supplied notes replace the configured notes rather than adding to them.
        if (hitNotes != null)
            hitParameters.hitNotes = hitNotes;



        if (owner != null)
        {
            // For example, a hit power multiplier of 2 and an attack power of 10 give a hitPower
            // of 20.
            hitParameters.hitPower = hitParameters.hitPower * owner.getCharacterData.getCurrentPhysicalAttackPower;

            if (!impactBackwards)
            {
                hitParameters.hitImpact = this.hitParameters.getImpactVector * owner.getCharacterData.getCurrentImpactPower;

                float impactDir = owner.getFacingDirection;
                // With no facing direction, the sign comes from where the owner stands. With the
                // owner at x 5 and the zone at x 3, the difference is 2, which is greater than 0,
                // so the impact points toward negative x.
                if (impactDir == 0) impactDir = owner.transform.position.x - transform.position.x > 0f ? -1 : 1;

                hitParameters.hitImpact = new Vector3(hitParameters.hitImpact.x * impactDir, hitParameters.hitImpact.y, hitParameters.hitImpact.z);
            }
        }

        // When impactBackwards is set, the owner branch is skipped, so the impact keeps its
        // unscaled vector and only its x sign follows the target's side. A target to the right of
        // the zone gives +1.
        if (impactBackwards)
        {
            float sign = target.transform.position.x > transform.position.x ? 1f : -1f;
            hitParameters.hitImpact = new Vector3(hitParameters.hitImpact.x * sign, hitParameters.hitImpact.y, hitParameters.hitImpact.z);
        }



        if (this.hitParameters.getCrushingHit || damagesGroundedOnly)
        {
            // An airborne target gets no hit. The callers have already stamped damageTime, so it
            // waits another interval.
            if (damagesGroundedOnly && !target.onGround)
            {
                hitParameters = null;
                return;
            }

            if (this.hitParameters.getCrushingHit)
            {
                hitParameters.isCrushingHit = true;
                hitParameters.crushingHitPoint = GetClosestCrushTeleportPoint(target);

                for (int i = 0; i < toDamageObjects.Count; i++)
                {
                    if (toDamageObjects[i].target == target)
                    {
                        // Lowering the count lets a crushed character fall out of tracking on its
                        // next due tick.
                        toDamageObjects[i].relevancyCount--;
                        break;
                    }
                }
            }
        }



        hitParameters.playHitEffect = this.hitParameters.getPlayHitEffect;
        hitParameters.hitSound = this.hitParameters.getHitSound;

        hitParameters.givesShortProtection = this.hitParameters.getGivesShortProtection;

        didAddDamageTakenDelegate = false;
        hittedCharacter = target;

        if (target != null)
        {
            // Subscribing only around the HitCharacter call ties TargetTakenDamage to damage from
            // this hit. The flag records whether the handler has already unsubscribed itself.
            target.getDelegates.delegate_combat_onDamageTaken += TargetTakenDamage;
            didAddDamageTakenDelegate = true;
        }

        ExtensionMethods.HitCharacter(this, target, hitParameters);

        if (didAddDamageTakenDelegate)
            target.getDelegates.delegate_combat_onDamageTaken -= TargetTakenDamage;
    }

    void TargetTakenDamage(float damageAmount)
    {
        if (hasOnHitEvent)
        {
            onHitEvent.Invoke();

            // After the event has fired from a hit, OnDestroy does not fire it a second time.
            invokeHitEventOnDestroy = false;
        }

        if (didAddDamageTakenDelegate)
        {
            hittedCharacter.getDelegates.delegate_combat_onDamageTaken -= TargetTakenDamage;
            didAddDamageTakenDelegate = false;
        }
    }



    Vector3 GetClosestCrushTeleportPoint(CharacterHandler targetCharacter)
    {
        // Vector3.zero is also returned when every entry in the array is null.
        if (teleportPoints.Length == 0)
            return Vector3.zero;

        Vector3 closestPoint = Vector3.zero;
        // A value of -1 marks that no distance has been recorded yet.
        float lastDistance = -1f;

        foreach (var obj in teleportPoints)
        {
            if (obj == null)
                continue;

            // Distance is measured from the target's enter-air point, not from its current
            // position.
            var dis = Vector3.Distance(targetCharacter.getMovementHandler.getEnterAirPoint, obj.position);
            if (lastDistance == -1f || dis < lastDistance)
            {
                lastDistance = dis;
                closestPoint = obj.position;
            }
        }

        return closestPoint;
    }

    public void SetOwnerCharacter(CharacterHandler owner)
    {
        this.owner = owner;
        // The side used for target selection is copied from the owner.
        this.isPlayer = owner.getIsPlayer;
    }

    public void PerformerWaveDancerHit()
    {
        Gameplay_Boss_Performer.instance.DancerWaveHit();
    }

}
