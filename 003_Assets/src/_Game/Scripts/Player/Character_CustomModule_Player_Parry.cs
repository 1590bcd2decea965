/*
 * Runs the player's parry as a custom character module. Start hooks the combat handler's parry
 * override and the parry-stance start and end delegates. StartParry enters the stance and fires
 * the event that flags the next hit for deflection. While in stance, a reflectable projectile is
 * absorbed: it is hidden and stored, more nearby projectiles are pulled in and merged into it, and
 * it is then fired back at its previous owner or at the nearest visible character. A blocked melee
 * hit goes through ParryOverrider to Parry_Block, which only stuns the attacker, or to Parry_Hit,
 * which pins both characters until ParryRelease pays out the rewards. ParryRelease is reached on
 * stagger, on absorb timeout, from the polling failsafe, or from outside callers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Character/Custom Module/Player/Parry")]
public class Character_CustomModule_Player_Parry : Character_CustomModule
{
    /// <summary>
    /// Assigned in Start, so it points at whichever module ran Start last and is null before any
    /// has.
    /// </summary>
    public static Character_CustomModule_Player_Parry instance;
    [Space]
    [SerializeField] private Data_Talent projectilesReflectResonanceBonusTalent;
    /// <summary>
    /// Scaled by the ParryBreathGained modifier in ParryRelease, and by the stored projectile's
    /// parryGainOnHeal in ReflectStoredProjectile.
    /// </summary>
    [SerializeField] private float onParryBreathGain = 0.75f;
    [Space]
    [SerializeField] private Data_Character_Action onReflectAction;
    [SerializeField] private Data_Character_Action onReflectAction_air;
    [SerializeField] private Data_AnimationEvent_Special_Deflect onParryBlockEvent;
    [Space]
    [SerializeField, Tooltip("The amount of health restored to the player (based on max hp) when he finishes a parry and having full shards meter.")] private float parryHealAmount = 0.2f;
    /// <summary>
    /// Charged in StartParry only when the player is stunned inside a character action, with a full
    /// regeneration delay.
    /// </summary>
    [SerializeField, Tooltip("Stamina it cost to interrupt an action mid-way to execute the parry.")] private float interruptingParryCost = 30f;
    [Space]
    [SerializeField] private string[] hideSocketsOnParry = null;
    [Space]
    [SerializeField] private float shockwaveRadius = 2.5f, shockwavePower = 1.5f;

    public Delegate_Simple delegate_onEnterParryStance;
    public Delegate_Character delegate_onParryRelease, delegate_onParryStart;
    public Delegate_Simple delegate_onReflectStart, delegate_onReflectEnd;
    public Delegate_Character delegate_onParryBlock;

    /// <summary>
    /// Static, so it is shared by every instance: set in Parry_Hit, cleared in ParryRelease and
    /// OnDestroy.
    /// </summary>
    private static bool isParrying;
    private bool[] didHideSockets;
    /// <summary>
    /// Attacker of the latest blocked or parried melee hit; it keeps that value after release and
    /// is skipped by PoiseDamageNearbies.
    /// </summary>
    private CharacterHandler parryHitterCharacter;
    private CharacterScript_Player_Blackhole blackholeHandler;
    private Character_CustomModule_PlayerAttributesHandler attributeHandler;
    /// <summary>
    /// The absorbed, deactivated projectile waiting to be reflected; non-null means busy and keeps
    /// other projectiles from being absorbed.
    /// </summary>
    private ProjectileHandler storedProjectile;
    /// <summary>
    /// The absorbed projectile's owner before the player took it over; this becomes the reflect
    /// target, or FindNewTargetForReflectedProjectile picks one if it is null.
    /// </summary>
    private CharacterHandler storedProjectilePreviousOwner;
    /// <summary>
    /// False only between Parry_Hit and ParryRelease; it guards against a second release and turns
    /// the failsafe on.
    /// </summary>
    private bool didRelease = true;

    /// <summary>
    /// Records whether Parry_Hit made the attacker kinematic, so that ParryRelease only undoes a
    /// change it made itself.
    /// </summary>
    private bool affectingTargetRigidbody;
    /// <summary>
    /// Pushed 0.1 s past each newly pulled projectile, which holds the reflect back while absorbs
    /// keep arriving.
    /// </summary>
    private float blockProjectileReflectUntilTime;
    private float nextFailsafeCheckTime;

    public float getOnParryBreathGain => onParryBreathGain;

    public static bool getIsParrying => isParrying;
    public bool getIsBusy => storedProjectile != null;
    /// <summary>
    /// Base heal fraction raised by the ParryHeal modifier percent; e.g. 0.2 with a modifier of 50
    /// gives 0.2 * 1.5 = 0.3, and the heal is max HP * 0.3 * the projectile's parryGainOnHeal.
    /// </summary>
    public float totalParryHealAmount => parryHealAmount * (1 + owner.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.ParryHeal) / 100f);

    /// <summary>
    /// Reads the blackhole and attribute singletons, so those must already exist; the extra parry
    /// collider starts off and is only enabled during a stance.
    /// </summary>
    protected override void Start()
    {
        instance = this;

        blackholeHandler = CharacterScript_Player_Blackhole.instance;
        attributeHandler = Character_CustomModule_PlayerAttributesHandler.instance;
        owner.getCombatHandler.delegate_overrideParryFunctionality += ParryOverrider;
        owner.getDelegates.delegate_onParryStance += OnParryStance;

        didHideSockets = new bool[hideSocketsOnParry.Length];

        owner.getDelegates.delegate_onParryStanceEnd += OnParryStanceOver;

        blackholeHandler.getExtraParryCollider.gameObject.SetActive(false);
    }

    public override void Update()
    {
        // Runs every frame, but the failsafe throttles itself to one check every 0.5 s.
        ParryReleaseFailsafe();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        // The flag is static, so it is cleared here to keep a destroyed module from leaving it
        // set.
        isParrying = false;
    }

    /// <summary>
    /// Covers the case where a parry hit never gets a release call. While didRelease is false, it
    /// checks every 0.5 s (at Time.time 10.2 with the next check due at 10.0, the next becomes
    /// 10.7) and forces ParryRelease once the combat handler no longer reports parrying.
    /// </summary>
    private void ParryReleaseFailsafe()
    {
        if (didRelease == false && Time.time > nextFailsafeCheckTime)
        {
            nextFailsafeCheckTime = Time.time + 0.5f;

            if (owner.getCombatHandler.getIsParrying == false)
            {
                ParryRelease();
            }
        }
    }

    private void OnParryStance()
    {
        // Sets this method as the projectile-hit handler for the stance; OnParryStanceOver clears
        // it again.
        owner.getCombatHandler.SetOnProjectileHitBehaviour(OnProjectileHitWhileStance, true);

        // Radius 2.5 at one unit above the feet, on the Projectile layer only, to catch
        // projectiles already overlapping the player when the stance starts.
        Collider[] hitColliders = Physics.OverlapSphere(transform.position + Vector3.up, 2.5f, 1 << LayerMask.NameToLayer("Projectile"));

        ProjectileHandler projectileHandler;
        foreach (Collider c in hitColliders)
        {
            projectileHandler = c.GetComponent<ProjectileHandler>();
            if (projectileHandler == null)
            {
                projectileHandler = c.GetComponentInParent<ProjectileHandler>();
            }

            // Takes only the first launched, reflectable match, because only one projectile can be
            // stored at a time.
            if (projectileHandler == null == false && projectileHandler.getIsLaunched && projectileHandler.canBeReflected)
            {
                // Deferred to the end of the frame instead of absorbing right away.
                owner.StartCoroutine(LateRadialProjectileAbsorb(projectileHandler));
                break;
            }
        }

        owner.StartCoroutine(TurnExtraParryCollider());
    }

    /// <summary>
    /// Keeps the extra collider active by polling every frame until the stance ends, then turns it
    /// off.
    /// </summary>
    private IEnumerator TurnExtraParryCollider()
    {
        blackholeHandler.getExtraParryCollider.gameObject.SetActive(true);

        while (owner.getCombatHandler.getIsOnParryStance)
        {
            yield return null;
        }

        blackholeHandler.getExtraParryCollider.gameObject.SetActive(false);
    }

    private IEnumerator LateRadialProjectileAbsorb(ProjectileHandler target)
    {
        //Artwork imposing frame delay is fine in this case
        yield return new WaitForEndOfFrame();

        OnProjectileHitWhileStance(target);
    }

    private void OnParryStanceOver()
    {
        owner.getCombatHandler.ClearOnProjectileHitBehaviour();
    }

    /// <summary>
    /// Entry point for absorbing a projectile. It is ignored if the projectile can't be reflected,
    /// if one is already stored, or if it has already hit. Otherwise the reflect action is played
    /// (ground or air variant, and it may interrupt), the projectile is hidden and taken over, and
    /// the absorb coroutine starts.
    /// </summary>
    public void OnProjectileHitWhileStance(ProjectileHandler hittingProjectile)
    {
        if (hittingProjectile.canBeReflected == false)
        {
            return;
        }

        if (storedProjectile != null)
        {
            return;
        }

        if (hittingProjectile.getDidHit)
        {
            return;
        }

        if (owner.onGround)
        {
            owner.ExecuteAction(onReflectAction, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction, CharacterHandler.ActionExecutionParameters.IgnoreLossOfControl);
        }
        else
        {
            owner.ExecuteAction(onReflectAction_air, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction, CharacterHandler.ActionExecutionParameters.IgnoreLossOfControl);
        }

        if (owner.onGround)
        {
            // Only on the ground does the player turn toward the projectile.
            owner.FaceTowardsTransform(hittingProjectile.transform, false);
        }

        // The previous owner has to be saved before owner is overwritten, because it is the
        // reflect target.
        storedProjectilePreviousOwner = hittingProjectile.owner;
        storedProjectile = hittingProjectile;
        hittingProjectile.owner = owner;

        hittingProjectile.gameObject.SetActive(false);

        owner.SetProtection(-1f, true, true, true);
        owner.StartCoroutine(RunAbsorbHandler());

        delegate_onReflectStart?.Invoke();

        if (hittingProjectile.parryGainOnHeal > 0)
        {
            // The HUD preview uses the same formula that ReflectStoredProjectile later heals with.
            UI_PlayerHud.instance.SetPredictedHeal("Parry Heal", owner.getCharacterData.maximumHitPoints * totalParryHealAmount * storedProjectile.parryGainOnHeal);
        }
    }

    /// <summary>
    /// Holds the stored projectile while pulling in more reflectable projectiles within 2 units of
    /// the fixed head point. Each frame spends the one-second budget, and each new catch resets it
    /// to 1 s. The loop ends once the projectile has been reflected or the budget runs out.
    /// </summary>
    private IEnumerator RunAbsorbHandler()
    {
        List<ProjectileHandler> pulledProjectiles = new List<ProjectileHandler>();

        Vector3 headPoint = transform.position + Vector3.up;
        // Original sizes are captured once so the growth cap and collider shrink are measured from
        // the size before any absorb.
        float originalScaleMagnitude = storedProjectile.transform.localScale.magnitude;
        Vector3 originalColliderScale = storedProjectile.getColliderTransform != null ? storedProjectile.getColliderTransform.localScale : Vector3.zero;

        owner.Stun();
        ControllerVibrationHandler.instance.VibrateControllerPreset(ControllerVibrationHandler.VibrationPresetEnum.Player_Absorb);

        float limitDuration = 1f;

        while (storedProjectile != null && limitDuration > 0)
        {
            limitDuration -= Time.deltaTime;

            ProjectileHandler projectileHandler;
            foreach (Collider c in Physics.OverlapSphere(headPoint, 2f, 1 << LayerMask.NameToLayer("Projectile")))
            {
                projectileHandler = c.GetComponent<ProjectileHandler>();
                if (projectileHandler == null)
                {
                    projectileHandler = c.GetComponentInParent<ProjectileHandler>();
                    if (projectileHandler == null)
                    {
                        continue;
                    }
                }

                if (projectileHandler.canBeReflected == false)
                {
                    continue;
                }

                // Pulled projectiles are moved to the Effects layer further down, so this check
                // keeps the same projectile from being processed again and ignores effect objects.
                if (projectileHandler.gameObject.layer == LayerMask.NameToLayer("Effects"))
                {
                    continue;
                }

                if (pulledProjectiles.Contains(projectileHandler))
                {
                    continue;
                }

                if (projectileHandler == null)
                {
                    Debug.LogError("A projectile without a ProjectileHandler? Nani!?   " + c.transform.name);
                    continue;
                }

                limitDuration = 1f;

                // The projectile is disarmed and made kinematic so the script can move it into the
                // player without it dealing damage or reacting to physics.
                projectileHandler.StopHitting();
                projectileHandler.MarkAsConsecutiveReflected();
                projectileHandler.setNewPostHitBehaviour = ProjectileHandler.PostHitBehaviour.None;
                projectileHandler.getRigidbody.isKinematic = true;
                projectileHandler.gameObject.layer = LayerMask.NameToLayer("Effects");

                if (projectileHandler.getColliderTransform != null)
                {
                    projectileHandler.getColliderTransform.gameObject.layer = LayerMask.NameToLayer("Effects");
                }

                pulledProjectiles.Add(projectileHandler);
                owner.getCharacterAnimator.CrossFadeInFixedTime("Parry Reflect", 0.05f);
                blockProjectileReflectUntilTime = Time.time + 0.1f;
                owner.FaceTowardsTransform(projectileHandler.transform, false);

                // Each absorb adds less, because it is divided by the current absorbLevel.
                // Starting from hitPower 10 at level 1, absorbing a 6 gives 16 at level 2, and
                // another 6 adds 3 to give 19.
                storedProjectile.hitPower += (projectileHandler.hitPower / storedProjectile.absorbLevel);
                storedProjectile.staggerPower += (projectileHandler.staggerPower / storedProjectile.absorbLevel);

                if (storedProjectile.impactPower == 0f)
                {
                    storedProjectile.impactPower = storedProjectile.staggerPower;
                }

                //Handle parry heal
                if (projectileHandler.parryGainOnHeal > 0)
                {
                    storedProjectile.parryGainOnHeal += projectileHandler.parryGainOnHeal / storedProjectile.absorbLevel;
                    UI_PlayerHud.instance.SetPredictedHeal("Parry Heal", owner.getCharacterData.maximumHitPoints * totalParryHealAmount * storedProjectile.parryGainOnHeal);
                }

                //Increase projectile size|scale
                Vector3 pendingScale = storedProjectile.transform.localScale * 1.15f;

                if (pendingScale.magnitude > originalScaleMagnitude * 1.6f)
                {
                    pendingScale = pendingScale.normalized * originalScaleMagnitude * 1.6f;
                }

                storedProjectile.transform.localScale = pendingScale;

                if (storedProjectile.getColliderTransform != null)
                {
                    // The collider shrinks by the absolute growth in magnitude, with 0.1 as the
                    // floor. A growth of 0.26 gives ×0.74; at the cap (about 2.771, a growth of
                    // about 1.039) the factor would drop below zero, so it is held at 0.1.
                    storedProjectile.getColliderTransform.localScale = originalColliderScale * Mathf.Max(1f - (pendingScale.magnitude - originalScaleMagnitude), 0.1f);
                }

                storedProjectile.absorbLevel++;
            }

            for (int i = 0; i < pulledProjectiles.Count; i++)
            {
                if (pulledProjectiles[i] == null)
                {
                    continue;
                }

                // Moves at 12 units per second toward the head point; once within 0.01 the
                // projectile is destroyed, and i is stepped back so removing it doesn't skip the
                // next one.
                pulledProjectiles[i].transform.position = Vector3.MoveTowards(pulledProjectiles[i].transform.position, headPoint, 12f * Time.deltaTime);

                if(Vector3.Distance(pulledProjectiles[i].transform.position, headPoint) <= 0.01f)
                {
                    pulledProjectiles[i].AbsorbDestroy();
                    pulledProjectiles.RemoveAt(i);
                    i--;
                }
            }

            // Reflect is attempted as soon as the player has control again, but
            // ReflectStoredProjectile still waits out the 0.1 s window after the last absorb.
            if (owner.canControl)
            {
                ReflectStoredProjectile();
            }

            yield return null;
        }

        if (limitDuration <= 0 && storedProjectile != null)
        {
            // On timeout the release runs, and it reflects the pending projectile first.
            ParryRelease();
        }

        owner.EndStun();
        owner.SetProtection(1f, true, true, false);

        // The increment expression leaves i at 0, so each pass handles and removes the first
        // element until the list is empty.
        for (int i = 0; i < pulledProjectiles.Count; i--, i++)
        {
            if (pulledProjectiles[i] != null)
            {
                pulledProjectiles[i].AbsorbDestroy();
            }

            pulledProjectiles.RemoveAt(i);
        }
    }

    /// <summary>
    /// Fires the stored projectile from the head socket. It pays the pending parry heal and breath
    /// first, then aims at the previous owner's head, at about 0.48 of their height when they have
    /// no head socket, or 10 units ahead when there is no target. The shot gets the damage
    /// multipliers, and clearing storedProjectile is what ends the absorb loop.
    /// </summary>
    public void ReflectStoredProjectile()
    {
        if (storedProjectile == null)
        {
            return;
        }

        //Reflect can't execute until after absorbing other projectiles for a certain amount of time
        if (Time.time < blockProjectileReflectUntilTime)
        {
            return;
        }

        //There is no stored previous owner, attempt to find one now
        if(storedProjectilePreviousOwner == null)
        {
            FindNewTargetForReflectedProjectile();
        }

        if(storedProjectile.parryGainOnHeal > 0)
        {
            owner.TakeHeal(owner.getCharacterData.maximumHitPoints * totalParryHealAmount * storedProjectile.parryGainOnHeal, true);

            // Breath is only compared with the maximum before the gain is added.
            if(attributeHandler.breath < PlayerData_Attributes.instance.getMaximumBreath)
            {
                attributeHandler.breath += onParryBreathGain * storedProjectile.parryGainOnHeal;
            }
        }

        storedProjectile.gameObject.SetActive(true);
        storedProjectile.transform.position = owner.getGraphicHandler.GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.Head).getSocketTransform.position;

        Vector3 targetPosition = Vector3.zero;

        if (storedProjectilePreviousOwner != null)
        {
            if (storedProjectilePreviousOwner.getGraphicHandler.HasGraphicSocket(CharacterGraphicHandler.CommonSocketNames.Head))
            {
                targetPosition = storedProjectilePreviousOwner.getGraphicHandler.GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.Head).getSocketTransform.position;
            }
            else
            {
                // 0.6 * 0.8 places the aim point at 48% of the target's character height.
                targetPosition = storedProjectilePreviousOwner.transform.position + (Vector3.up * 0.6f * storedProjectilePreviousOwner.getCharacterData.othersModule.characterHeight * 0.8f);
            }
        }
        else
        {
            targetPosition = transform.position + (Vector3.right * owner.getFacingDirection * 10f);
        }

        // Speed is 20 plus 2 per absorb level, capped at 8 extra: level 1 gives 22, and level 4 or
        // higher gives 28.
        Vector3 direction = (targetPosition - storedProjectile.transform.position).normalized * (20 + Mathf.Min(storedProjectile.absorbLevel * 2, 8));
        storedProjectile.DisableHoming();
        storedProjectile.LaunchProjectile(direction, ProjectileHandler.LaunchParameters.ProjectileFlightMethod.Straight);
        storedProjectile.ArmInstantly();
        storedProjectile.OnReflect();

        //Absorb Resonance Talent
        float totalModifier = 1f + _owner.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.ProjectileDamage) / 100f;

        if (PlayerData_Talents.instance.IsTalentAquired(projectilesReflectResonanceBonusTalent))
        {
            totalModifier += (projectilesReflectResonanceBonusTalent.GetPassiveModifierAmount(PlayerData_Talents.instance.GetTalentRank(projectilesReflectResonanceBonusTalent), false) / 100f);
        }

        storedProjectile.hitPower *= totalModifier;
        storedProjectile.staggerPower *= totalModifier;

        storedProjectile = null;

        // Turns the player to face the direction of the shot if they were facing away from it.
        if(owner.IsFacingTowardsPoint(targetPosition) == false)
        {
            owner.SetFacingDirectionInstant(targetPosition.x > transform.position.x ? 1 : -1);
        }

        delegate_onReflectEnd?.Invoke();
        UI_PlayerHud.instance.RemovePredictedHeal("Parry Heal");
    }

    /// <summary>
    /// Searches a box centred 10 units in the facing direction; the half extents are 10 × 5 × 10,
    /// so it spans roughly 0 to 20 units ahead. Only if no character qualifies does it search the
    /// same box behind the player.
    /// </summary>
    private bool FindNewTargetForReflectedProjectile()
    {
        bool returnValue = false;

        Collider[] characterColliders = Physics.OverlapBox(transform.position + (Vector3.right * owner.getFacingDirection * 10f), new Vector3(10, 5, 10), Quaternion.identity, GlobalParameters.instance.getCharacterLayerMask);
        returnValue = FindNewTargetForReflectedProjectile_CheckCharacters(characterColliders);

        if (returnValue == false)
        {
            characterColliders = Physics.OverlapBox(transform.position - (Vector3.right * owner.getFacingDirection * 10f), new Vector3(10, 5, 10), Quaternion.identity, GlobalParameters.instance.getCharacterLayerMask);
            returnValue = FindNewTargetForReflectedProjectile_CheckCharacters(characterColliders);
        }

        return returnValue;
    }

    /// <summary>
    /// Picks the nearest live, unprotected character other than the player that has a clear ray to
    /// it from the player's sight point, aimed at mid-height and tested against the frontal ground
    /// mask. The winner becomes storedProjectilePreviousOwner; 9000 is the starting distance to
    /// beat.
    /// </summary>
    private bool FindNewTargetForReflectedProjectile_CheckCharacters(Collider[] characterColliders)
    {
        float closestDistance = 9000f;
        CharacterHandler closestCharacter = null;

        CharacterHandler characterHandler;
        if(characterColliders.Length > 0)
        {
            foreach (Collider c in characterColliders)
            {
                if (c == owner.getCharacterCollider)
                {
                    continue;
                }

                characterHandler = c.GetComponent<CharacterHandler>();
                if (characterHandler == null)
                {
                    continue;
                }

                if (characterHandler.getIsAlive == false)
                {
                    continue;
                }

                if (characterHandler.isProtected)
                {
                    continue;
                }

                float distance = Vector3.Distance(transform.position, c.transform.position);
                if (distance < closestDistance)
                {
                    CharacterHandler result = c.GetComponent<CharacterHandler>();
                    Vector3 resultDirection = c.transform.position + (Vector3.up * result.getCharacterData.othersModule.characterHeight / 2f) - owner.getSightPoint;
                    if (Physics.Raycast(owner.getSightPoint, resultDirection, distance, GlobalParameters.instance.getFrontalGroundMask) == false)
                    {
                        closestDistance = distance;
                        closestCharacter = result;
                    }
                }
            }

            if (closestCharacter != null)
            {
                storedProjectilePreviousOwner = closestCharacter;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Stamps the attacker's last-parried time, then only blocks when the current HP segment is
    /// parry-immune or when the character has neither parry points nor parry damage; every other
    /// case gets the full parry sequence.
    /// </summary>
    private void ParryOverrider(CharacterHandler hitterCharacter)
    {
        hitterCharacter.getCombatHandler.lastParryTakenTime = Time.time;

        if (hitterCharacter.getCurrentHpSegmentType == Data_Character.CombatModule.ParryPointData.PointType.ParryImmune ||
            (hitterCharacter.getCharacterData.getParryPoints == 0 && hitterCharacter.getCharacterData.combatModule.getDamageOnParry == 0f))
        {
            Parry_Block(hitterCharacter);
        }
        else
        {
            Parry_Hit(hitterCharacter);
        }
    }

    /// <summary>
    /// Short deflect with no release sequence. The player stops, plays the armor animation, is
    /// stunned 0.5 s, gets protection and hides the weapon. The attacker is interrupted and
    /// stunned, and nearby enemies take poise damage.
    /// </summary>
    public void Parry_Block(CharacterHandler hitterCharacter)
    {
        _owner.StopHitting();

        parryHitterCharacter = hitterCharacter;

        _owner.getCharacterAnimator.Play("Parry Armor");
        _owner.Stun(0.5f);

        owner.SetProtection(.75f, false, true, false);

        Character_CustomModule_PlayerController.instance.HideWeaponUntilControlResume(true);

        ControllerVibrationHandler.instance.VibrateControllerPreset(ControllerVibrationHandler.VibrationPresetEnum.Player_Deflect);

        //Give hit feedback to the attacker
        if (hitterCharacter != null)
        {
            hitterCharacter.StopHitting();

            if (hitterCharacter.getMovementHandler != null)
            {
                hitterCharacter.getMovementHandler.StopPullingPosition();
            }

            // Animation choice: the item's override state when it is set and exists in the
            // animator, then "Parry Block", then "Stagger"; if none of these exists, the attacker
            // gets a flat 1.5 s stun.
            string anim = "Parry Block";
            float stunDuration = hitterCharacter.getGraphicHandler.getParryArmorDuration;

            //Use item based anim if any
            if(hitterCharacter.getGraphicHandler.getLastAE_Item != null && hitterCharacter.getGraphicHandler.getLastAE_Item.getOverrideParryBlockState != "" && hitterCharacter.getCharacterAnimator.HasState(0, Animator.StringToHash(hitterCharacter.getGraphicHandler.getLastAE_Item.getOverrideParryBlockState)))
            {
                anim = hitterCharacter.getGraphicHandler.getLastAE_Item.getOverrideParryBlockState;
                stunDuration = hitterCharacter.getGraphicHandler.getLastAE_Item.getOverrideParryBlockStateDuration;
            }

            //Fallback to stagger if for some reason neither is there
            if (hitterCharacter.getCharacterAnimator.HasState(0, Animator.StringToHash(anim)) == false)
            {
                anim = "Stagger";
            }

            //Execute anim on hitter
            if (hitterCharacter.getCharacterAnimator.HasState(0, Animator.StringToHash(anim)) == true)
            {
                //Interrupt animation
                hitterCharacter.getCombatHandler.StopHitFreeze();
                if (hitterCharacter.getGraphicHandler.getParryArmorAnimBlend > 0)
                {
                    hitterCharacter.getCharacterAnimator.CrossFadeInFixedTime(anim, 0.1f);
                    // Update(0) applies the crossfade at once, so the next-state info holds the
                    // target animation. A stun duration of -1 means use that animation's length.
                    hitterCharacter.getCharacterAnimator.Update(0f);

                    if (stunDuration == -1f)
                    {
                        hitterCharacter.Stun(hitterCharacter.getCharacterAnimator.GetNextAnimatorStateInfo(0).length);
                    }
                    else
                    {
                        hitterCharacter.Stun(stunDuration);
                    }
                }
                else
                {
                    // With no blend the state is played from the start; after Update(0) it is the
                    // current state, so its length is read from current-state info instead.
                    hitterCharacter.getCharacterAnimator.Play(anim, 0, 0f);
                    hitterCharacter.getCharacterAnimator.Update(0f);

                    if (stunDuration == -1f)
                    {
                        hitterCharacter.Stun(hitterCharacter.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).length);
                    }
                    else
                    {
                        hitterCharacter.Stun(stunDuration);
                    }

                    hitterCharacter.ClearStoppedHittingFlag();
                }
            }
            else
            {
                hitterCharacter.Stun(1.5f);
            }

            if (hitterCharacter.getGraphicHandler.getOnParryTurnTowardsParrier)
            {
                hitterCharacter.FaceTowardsTransform(transform, true);
            }

            //Show attacker's HP
            hitterCharacter.getCombatHandler.ShowHPBar();

            hitterCharacter.getDelegates.delegate_onParryBlock?.Invoke();
        }

        //Deal poise damage around player to other nearby enemies - If no stagger, execute hit freeze for the visual
        PoiseDamageNearbies();
        delegate_onParryBlock?.Invoke(hitterCharacter);
    }

    /// <summary>
    /// Full parry. After the combat handler's common parry logic, the player is pinned kinematic,
    /// and so is the attacker if it wasn't already. Stagger is wired to end the parry, effects and
    /// stamina pause start, and didRelease is cleared so the failsafe watches for a missing
    /// release.
    /// </summary>
    private void Parry_Hit(CharacterHandler hitterCharacter)
    {
        _owner.getCombatHandler.ExecuteCommonParryFunctionality(hitterCharacter);

        parryHitterCharacter = hitterCharacter;
        owner.SetKinematic(true);

        //Is the character not kinematic (not pinned down by other sources/characters) thus need to be moved ?
        if (hitterCharacter.getRigidBody.isKinematic == false)
        {
            affectingTargetRigidbody = true;
            hitterCharacter.SetKinematic(true);
        }
        else
        {
            affectingTargetRigidbody = false;
        }

        owner.SetProtection(2f, true, true, true);
        parryHitterCharacter.getCombatHandler.RecievedParry();

        if (hitterCharacter.getMovementHandler != null)
        {
            hitterCharacter.getMovementHandler.StopPullingPosition();
        }

        // Paired with the unsubscribe in ParryRelease; the didRelease guard means one release runs
        // for each Parry_Hit.
        _owner.getDelegates.delegate_onStaggerTaken += TakeStaggerWhileParrying;
        isParrying = true;

        Character_CustomModule_PlayerAttributesHandler.instance.PauseStaminaRegen(2f);

        owner.StopHitting();

        StartParryEffect();
        didRelease = false;

        delegate_onParryStart?.Invoke(hitterCharacter);
    }

    /// <summary>
    /// Ends the parry and pays out the rewards. A pending reflect is sent first. If no melee hitter
    /// has been recorded, it stops there; it also stops if already released. Otherwise it grants
    /// breath (e.g. 0.75 × 1.2 = 0.9 with a 20% modifier), deals the parry damage, damages the
    /// poise of nearby characters, restores the hidden sockets and unpins both characters.
    /// </summary>
    public void ParryRelease()
    {
        //Is there a reflect projectile pending ? If so, move on to send it now
        if (storedProjectile != null)
        {
            ReflectStoredProjectile();

            if (parryHitterCharacter == null)
            {
                return;
            }
        }

        if (didRelease)
        {
            return;
        }

        CameraZoomer.instance.AddZoom(-1.5f, 25f, 5f);
        blackholeHandler.Stop(0.5f);
        _owner.getDelegates.delegate_onStaggerTaken -= TakeStaggerWhileParrying;

        parryHitterCharacter.getCombatHandler.HideHPBar();
        UI_PlayerHud.instance.RemovePredictedHeal("Parry Heal");

        //Breath reward
        if (attributeHandler.breath < attributeHandler.getOverallMaxBreath)
        {
            attributeHandler.breath += onParryBreathGain * (1 + _owner.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.ParryBreathGained) / 100f);
        }

        parryHitterCharacter.getCombatHandler.TakeParryDamage();

        //Ardor reward
        if (parryHitterCharacter.getIsAlive)
        {
            Character_CustomModule_PlayerAttributesHandler.instance.ardor += Character_CustomModule_PlayerAttributesHandler.instance.getArdorGain_parry;
        }

        owner.getCombatHandler.ClearDeflectAction();

        PoiseDamageNearbies();
        ShockwaveEffectHandler.instance.CreateShockwave(_transform.position + (Vector3.up * 0.5f), shockwaveRadius, shockwavePower);

        for (int i = 0; i < hideSocketsOnParry.Length; i++)
        {
            // Only sockets that StartParryEffect actually hid are shown again, so sockets that
            // were already inactive stay hidden.
            if (didHideSockets[i])
            {
                _owner.getGraphicHandler.GetGraphicSocket(hideSocketsOnParry[i]).getSocketTransform.gameObject.SetActive(true);
            }
        }

        owner.SetKinematic(false);
        if (affectingTargetRigidbody)
        {
            parryHitterCharacter.getRigidBody.isKinematic = false;
        }

        isParrying = false;

        delegate_onParryRelease?.Invoke(parryHitterCharacter);
        // Set last so the early-return guard only closes once the whole release has run.
        didRelease = true;
    }

    /// <summary>
    /// Staggers other non-player characters within 2.5 units with 10 stagger, excluding the parried
    /// attacker and characters whose AI intention is the toggle-practical type. Characters with
    /// unbreakable poise only get a 0.15 s hit freeze as feedback. A ray of up to 15 units toward
    /// each one, from half a unit above the feet, skips any that terrain blocks.
    /// </summary>
    private void PoiseDamageNearbies()
    {
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, 2.5f, GlobalParameters.instance.getCharacterLayerMask);
        CharacterHandler character;

        foreach (Collider c in hitColliders)
        {
            character = c.GetComponent<CharacterHandler>();

            if (character == null)
            {
                continue;
            }

            if (character.getAiController.getCurrentIntention != null && character.getAiController.getCurrentIntention is Data_AIBehaviour_Intention_TogglePractical)
            {
                continue;
            }

            if (character == null == false && character.getIsPlayer == false && character != parryHitterCharacter && Physics.Raycast(transform.position + Vector3.up * 0.5f, c.transform.position - transform.position, 15f, GlobalParameters.instance.getFrontalGroundMask) == false)
            {
                if (character.getCharacterData.combatModule.unbreakablePoise)
                {
                    character.getCombatHandler.HitFreeze(0.15f);
                }
                else
                {
                    character.getCombatHandler.TakeStagger(10f, Vector3.zero, owner.getFacingDirection);
                }

                //Show damaged characters' HP
                character.getCombatHandler.ShowHPBar();
            }
        }
    }

    /// <summary>
    /// Plays the camera, blackhole and zoom effects and hides each listed socket that exists and is
    /// active, recording in didHideSockets whether each one was hidden.
    /// </summary>
    public void StartParryEffect()
    {
        Effect_SpecialCameraShaker.instance.PlayParryEffects();
        blackholeHandler.Play(2f, 1f);
        CameraZoomer.instance.AddZoom(1.5f, 16f, 3f);

        for (int i = 0; i < hideSocketsOnParry.Length; i++)
        {
            if (_owner.getGraphicHandler.HasGraphicSocket(hideSocketsOnParry[i]) == false)
            {
                didHideSockets[i] = false;
                continue;
            }

            CharacterGraphicHandler.BodySocket socket = _owner.getGraphicHandler.GetGraphicSocket(hideSocketsOnParry[i]);

            if (socket.getSocketTransform.gameObject.activeSelf)
            {
                socket.getSocketTransform.gameObject.SetActive(false);
                didHideSockets[i] = true;
            }
            else
            {
                didHideSockets[i] = false;
            }
        }
    }

    /// <summary>
    /// A stagger during a parry ends it early through the normal release, rewards included.
    /// </summary>
    private void TakeStaggerWhileParrying(Vector3 impactVector)
    {
        ParryRelease();
    }

    /// <summary>
    /// Enters the parry stance. It cancels a dash and any hit freeze. If the player is stunned
    /// mid-action, it interrupts that action for interruptingParryCost stamina. It then fires the
    /// deflect event, restarts the stance animation and stuns the player for 0.5 s.
    /// </summary>
    public void StartParry()
    {
        //Stop dashing
        if (owner.getIsDashing)
        {
            owner.StopDashing();
        }

        //Stop "death freeze"
        if (owner.getCombatHandler.isHitFrozen)
        {
            owner.getCombatHandler.StopHitFreeze();
        }

        //Is the character doing something that requires a lot of stamina to interrupt (like spiral strike) - Consume stamina to interrupt it as if we perfectly countered during the action
        if (owner.getIsStunned && owner.getCurrentCharacterAction != null)
        {
            owner.Interrupt();
            Character_CustomModule_PlayerAttributesHandler.instance.AdjustStamina(-interruptingParryCost, Character_CustomModule_PlayerAttributesHandler.RegenerationDelay.Full);
        }

        ShockwaveEffectHandler.instance.CreateShockwave(_transform.position + Vector3.up * 0.5f, shockwaveRadius, shockwavePower * 0.25f);

        //Execute parry action event - This is what flags a deflect sequence for the next hit
        onParryBlockEvent.Execute(owner);

        owner.getCharacterAnimator.Play("Parry Stance", 0, 0f);
        // Update(0) applies the stance animation in the same frame, before the stun and delegate
        // run.
        owner.getCharacterAnimator.Update(0f);

        owner.Stun(0.5f);

        delegate_onEnterParryStance?.Invoke();
    }
}
