/*
 * Applies the player's talent effects in response to combat events. Start sets the static instance
 * and subscribes to parry release, parry block, absorb, the owner's HP changes and kills, and
 * ardor changes. It then calls the ardor handler once so a tier is in place before the first
 * change arrives. The handlers ask PlayerData_Talents whether a talent is acquired and at what
 * rank, and that rank indexes this asset's per-rank arrays of effects or damage values. The damage
 * getters combine a per-rank raw value with Intensity attribute scaling and the player's
 * AllDamageDone modifier.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Character/Custom Module/Player/Talents Handler")]
public class Character_CustomModule_Player_TalentsHandler : Character_CustomModule
{
    /// <summary>
    /// Set in Start, so it is null until this module has started; a later Start overwrites it.
    /// </summary>
    public static Character_CustomModule_Player_TalentsHandler instance;

    [SerializeField] private Data_Talent talent_parryHeal;
    [SerializeField] private Data_Talent talent_parryStamina;
    [SerializeField] private Data_Talent talent_parryBlock_damage;
    [SerializeField] private Data_Talent talent_parryBlockStamina;
    [SerializeField] private Data_Talent talent_launchDamageBonus;
    public Data_Talent getTalent_parryBlock_damage { get { return talent_parryBlock_damage; } }
    public Data_Talent getTalent_launchDamageBonus { get { return talent_launchDamageBonus; } }
    [SerializeField] private Data_Talent talent_breathCloudDrop;
    [SerializeField] private GameObject talentObject_breathCloudDrop;
    [Space]
    [SerializeField] private Data_Talent talent_pullParryEffect;
    public Data_Talent getTalent_pullParryEffect { get { return talent_pullParryEffect; } }
    [Space]
    [SerializeField] private Data_Talent talent_pullDamageBuff;
    [SerializeField] private Profile_ModifierEffect[] talent_pullDamageBuffEffects;
    [SerializeField] private float talent_pullDamageBuffDuration = 3;
    [Space]
    [SerializeField] private Data_Talent talent_parryBlockBuff;
    [SerializeField, Tooltip("Buff per rank.")] private Profile_ModifierEffect[] talent_parryBlockBuff_modifierEffect;
    [SerializeField] private float talent_parryBlockBuff_duration;
    [Space]
    [SerializeField] private Data_Talent talent_parryBlockResonanceVulnerability;
    [SerializeField] private Profile_ModifierEffect talent_parryBlockResonanceVulnerabilityEffect;
    [SerializeField] private int talent_parryBlockResonanceVulnerability_stacksAmount;
    [SerializeField] private float talent_parryBlockResonanceVulnerability_duration;

    [Space]
    [SerializeField] private Data_Talent talent_contiguousStaminaRegenWhileHealing;
    public Data_Talent getTalent_contiguousStaminaRegenWhileHealing { get { return talent_contiguousStaminaRegenWhileHealing; } }
    [Space]
    [SerializeField] private Data_Talent talent_damageBuffOnLowHp;
    [SerializeField] private float talent_damageBuffOnLowHp_hpPercentageThreshold;
    [SerializeField, Tooltip("Buff per rank.")] private Profile_ModifierEffect[] talent_damageBuffOnLowHp_modifierEffects;
    [Space(20)]
    [SerializeField] private Data_Talent talent_ardorDropIncrease;
    public Data_Talent getTalent_ardorDropIncrease { get { return talent_ardorDropIncrease; } }
    [SerializeField] private Data_Talent talent_ardorDamageBonus;
    /// <summary>
    /// Keyed by talent rank; each list is indexed by the ardor tier (0, 1 or 2) that OnArdorChange
    /// picks.
    /// </summary>
    [SerializeField] private Dictionary<int, List<Profile_ModifierEffect>> ardorDamageBonusTM = new Dictionary<int, List<Profile_ModifierEffect>>();
    [Space(20)]
    [SerializeField, Header("Resonance damage values (Raw damage + Resonance sum value scaling)")] private Vector2[] damageAmounts_parryBlock;
    /// <summary>
    /// Parry-block damage for the player's rank of talent_parryBlock_damage; a rank of -1 means not
    /// acquired and gives 0. The rank indexes damageAmounts_parryBlock: x is raw damage and y
    /// scales the Intensity modifier value at the player's Intensity rank, then AllDamageDone adds
    /// its percentage. Example: x 10, y 2 and a modifier value of 5 give 20; with AllDamageDone at
    /// 25 the result is 20 × 1.25 = 25.
    /// </summary>
    public float getRepelDamage
    {
        get 
        {
            int step = PlayerData_Talents.instance.GetTalentRank(talent_parryBlock_damage);
            if (step == -1)
                return 0;

            Data_Attribute intensity = GlobalParameters.instance.getReferences.GetAttributeData(GlobalParameters.References.AttributeEnum.Intensity);
            int resonanceSumValue = PlayerData_Attributes.instance.GetAttributeRank(intensity);
            float baseValue = damageAmounts_parryBlock[step].x + ( intensity.GetModifierValue(resonanceSumValue) * damageAmounts_parryBlock[step].y);
            return baseValue * (1 + Character_CustomModule_PlayerController.playerCharacter.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.AllDamageDone) / 100);
        }
    }
    [SerializeField, Tooltip("Damage done on pulling a parry-protected target.\nX = Minimum damage.\nY = Scaling multiplier.\nZ = Breath restored multiplier.")] private Vector3[] damageAmounts_pullParams;
    /// <summary>
    /// Same formula as getRepelDamage, driven by the talent_pullParryEffect rank and
    /// damageAmounts_pullParams; the z component is not read here.
    /// </summary>
    public float getPullDamage
    {
        get 
        {
            int step = PlayerData_Talents.instance.GetTalentRank(talent_pullParryEffect);
            if (step == -1)
                return 0;

            Data_Attribute intensity = GlobalParameters.instance.getReferences.GetAttributeData(GlobalParameters.References.AttributeEnum.Intensity);
            int resonanceSumValue = PlayerData_Attributes.instance.GetAttributeRank(intensity);
            float baseValue = damageAmounts_pullParams[step].x + (intensity.GetModifierValue(resonanceSumValue) * damageAmounts_pullParams[step].y);
            return  baseValue * (1 + Character_CustomModule_PlayerController.playerCharacter.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.AllDamageDone)/100);
        }
    }
    [SerializeField] private Vector2[] damageAmounts_damagingEcho;
    public Vector2[] getDamageAmounts_damagingEcho { get { return damageAmounts_damagingEcho; } }
    /// <summary>
    /// Ardor tier whose bonus is currently applied; -1 means none, the same value OnArdorChange
    /// uses for no tier.
    /// </summary>
    private int currentArdorBonusDamageId = -1;
    /// <summary>
    /// The instance returned by ApplyTimedModifier, kept so the old tier's bonus can be removed
    /// when the tier changes.
    /// </summary>
    private Profile_ModifierEffect currentArdorDamageBonusTM;

    private float tempFloat;
    /// <summary>
    /// Non-null while the low-HP damage buff is active; OnHpChange uses it to apply the buff only
    /// once and to remove it when HP rises above the threshold.
    /// </summary>
    private Profile_ModifierEffect damageBuffOnLowHpBuffApplied;

    [SerializeField] Profile_ModifierEffect lanternBonusME;
    [SerializeField] float lanternBonusPerStack = 0.08f;

    [SerializeField, Space, Tooltip("This is used for the Eye Thrower talent. A percentage bonus based on rank and resonance sum value.\nHaving rank 3 unlocked and 45 resonance (not sum) will yeild a rough bonus of 120% from resonance alone." +
        "So if the talent passively gives 90% bonus at rank 3 and the resonance bonus yields 120%, then a reflected projectile will deal x3.1 (1 + .9 + 1.2) damage over all.")] 
    private float[] projectilesReflectionBonus;
    public float[] getProjectilesReflectionBonus { get { return projectilesReflectionBonus; } }

    /// <summary>
    /// One list reused for the weakpoint notes of each hit; it is cleared before each fill.
    /// </summary>
    List<string> hitNotes = new List<string>();

    /// <summary>
    /// Damage multiplier from lantern stacks on the target, 1 + stacks × lanternBonusPerStack, so 3
    /// stacks at 0.08 give 1.24. The parry-block and pull paths compute the same value inline.
    /// </summary>
    public float lanternBonusMEMultiplierAmount(CharacterHandler target) { return 1 + target.getModifierHandler.TimedModifierStacksCount(lanternBonusME) * lanternBonusPerStack; }
    public float getLanternBonusPerStack { get { return lanternBonusPerStack; } }



    protected override void Start()
    {
        instance = this;
        Character_CustomModule_Player_Parry.instance.delegate_onParryRelease += OnParryRelease;
        Character_CustomModule_Player_Parry.instance.delegate_onParryBlock += OnParryBlock;
        Character_CustomModule_Player_Absorb.instance.delegate_onAbsorbCharacter += OnAbsorbCharacter;
        owner.getDelegates.delegate_onHpChange += OnHpChange;
        owner.getDelegates.delegate_killCharacter += OnKillCharacter;

        Character_CustomModule_PlayerAttributesHandler.instance.delegate_onArdorChange += OnArdorChange;
        // Runs the handler once with the current values so the right ardor tier applies from the
        // start, not only after the first ardor change.
        OnArdorChange(Character_CustomModule_PlayerAttributesHandler.instance.ardor, Character_CustomModule_PlayerAttributesHandler.instance.getOverallMaxArdor);
    }

    public override void Update() { }



    /// <summary>
    /// Picks an ardor tier from current divided by maximum ardor: exactly full gives 2, at least
    /// 0.8 gives 1, at least 0.6 gives 0, and anything lower gives -1. For example, 85 of 100 is
    /// 0.85, which is tier 1. Nothing happens unless the talent has a rank.
    /// </summary>
    private void OnArdorChange(float currentArdor, float maxArdor)
    {
        int step = PlayerData_Talents.instance.GetTalentRank(talent_ardorDamageBonus);
        if (step >= 0)
        {
            int newStep = -1;
            if (currentArdor / maxArdor == 1)
                newStep = 2;
            else if (currentArdor / maxArdor >= 0.8f)
                newStep = 1;
            else if (currentArdor / maxArdor >= 0.6f)
                newStep = 0;

            // Modifiers are swapped only when the tier changes. The previous tier's bonus is
            // removed first so two tiers never stack, then the new effect is looked up by talent
            // rank and tier.
            if (newStep != currentArdorBonusDamageId)
            {
                if (currentArdorDamageBonusTM != null)
                    owner.getModifierHandler.RemoveTimedModifier(currentArdorDamageBonusTM);
                if (newStep != -1)
                    currentArdorDamageBonusTM = owner.getModifierHandler.ApplyTimedModifier(ardorDamageBonusTM[step][newStep]);
                else
                    currentArdorDamageBonusTM = null;

                currentArdorBonusDamageId = newStep;
            }

        }
    }

    void OnParryRelease(CharacterHandler parriedCharacter)
    {
        //parry heal
        if (PlayerData_Talents.instance.IsTalentAquired(talent_parryHeal))
        {
            // The rank modifier is a percentage of maximum HP; with 200 HP and a modifier of 10,
            // the heal is 20.
            owner.TakeHeal(owner.getCharacterData.maximumHitPoints * PlayerData_Talents.instance.GetCurrentTalentRankModifier(talent_parryHeal) / 100f);
        }
        //parry stamina
        if (PlayerData_Talents.instance.IsTalentAquired(talent_parryStamina))
        {
            float value = (Character_CustomModule_PlayerAttributesHandler.instance.getMaximumStaminaPoints * PlayerData_Talents.instance.GetCurrentTalentRankModifier(talent_parryStamina) / 100f);
            Character_CustomModule_PlayerAttributesHandler.instance.AdjustStamina(value, Character_CustomModule_PlayerAttributesHandler.RegenerationDelay.Fraction);
        }
        //parry block buff
        if (PlayerData_Talents.instance.IsTalentAquired(talent_parryBlockBuff))
        {
            // The talent rank indexes the per-rank buff array, so the array needs an entry for
            // every reachable rank.
            owner.getModifierHandler.ApplyTimedModifier(talent_parryBlockBuff_modifierEffect[PlayerData_Talents.instance.GetTalentRank(talent_parryBlockBuff)], talent_parryBlockBuff_duration, 0f);
        }
    }
    void OnParryBlock(CharacterHandler parriedCharacter)
    {
        //parry block stamina
        if (PlayerData_Talents.instance.IsTalentAquired(talent_parryBlockStamina))
        {
            float value = (Character_CustomModule_PlayerAttributesHandler.instance.getMaximumStaminaPoints * PlayerData_Talents.instance.GetCurrentTalentRankModifier(talent_parryBlockStamina) / 100f);
            Character_CustomModule_PlayerAttributesHandler.instance.AdjustStamina(value, Character_CustomModule_PlayerAttributesHandler.RegenerationDelay.Fraction);
        }
        //parry block buff
        if (PlayerData_Talents.instance.IsTalentAquired(talent_parryBlockBuff))
        {
            owner.getModifierHandler.ApplyTimedModifier(talent_parryBlockBuff_modifierEffect[PlayerData_Talents.instance.GetTalentRank(talent_parryBlockBuff)], talent_parryBlockBuff_duration, 0f);
        }
        //parry block target resonance reduction
        if (parriedCharacter != null && PlayerData_Talents.instance.IsTalentAquired(talent_parryBlockResonanceVulnerability))
        {
            // Adds the configured number of stacks of the vulnerability effect to the parried
            // character.
            parriedCharacter.getModifierHandler.ApplyTimedModifier(talent_parryBlockResonanceVulnerabilityEffect, talent_parryBlockResonanceVulnerability_duration, 0f, talent_parryBlockResonanceVulnerability_stacksAmount);
        }
        //parry block damage
        if (parriedCharacter != null && PlayerData_Talents.instance.IsTalentAquired(talent_parryBlock_damage))
        {
            float damage = getRepelDamage;
            damage *= 1 + parriedCharacter.getModifierHandler.TimedModifierStacksCount(lanternBonusME) * lanternBonusPerStack;

            hitNotes.Clear();
            // hitNotes was cleared first so notes from an earlier hit do not carry over. Notes are
            // added only while the target's weakpoint exists and is active in the hierarchy.
            if (parriedCharacter.getGraphicHandler.getWeakpoint != null && parriedCharacter.getGraphicHandler.getWeakpoint.gameObject.activeInHierarchy)
            {
                
                hitNotes.AddRange(parriedCharacter.getGraphicHandler.getWeakpoint.hitParamsNotes);
            }

            // The player character is passed as the hitter of this damage.
            HitParameters hitParams = new HitParameters(new HitParametersConstructorArg(HitParametersConstructorEnum.HitPower, damage),
                new HitParametersConstructorArg( HitParametersConstructorEnum.HitNotes, hitNotes),
                new HitParametersConstructorArg(HitParametersConstructorEnum.Hitter, Character_CustomModule_PlayerController.playerCharacter));
            parriedCharacter.TakeHit(hitParams);
        }
    }
    private void OnKillCharacter(CharacterHandler killedCharacter)
    {
        Talent_CreateBreathCloudDrop(killedCharacter);
    }
    void Talent_CreateBreathCloudDrop(CharacterHandler killedCharacter)
    {
    }
    /// <summary>
    /// Spawns the breath cloud object half a unit above a killed character when the talent is
    /// acquired, except when the last damage came from a parry. The object is parented under the
    /// effect handler's projectiles carrier.
    /// </summary>
    public void CharacterKilled(CharacterHandler killedCharacter)
    {
        if (!PlayerData_Talents.instance.IsTalentAquired(talent_breathCloudDrop))
            return;

        //if the death source was parry, return
        if (killedCharacter.getCombatHandler.lastDamageWasFromParry)
            return;

        GameObject beam = Instantiate(talentObject_breathCloudDrop, killedCharacter.transform.position + (Vector3.up * 0.5f), Quaternion.identity);
        beam.transform.parent = EffectHandler.instance.getProjectilesCarrier;
    }
    private void OnAbsorbCharacter(CharacterHandler targetCharacter)
    {
        //pull buff
        if (PlayerData_Talents.instance.IsTalentAquired(talent_pullDamageBuff))
        {
            owner.getModifierHandler.ApplyTimedModifier(talent_pullDamageBuffEffects[PlayerData_Talents.instance.GetTalentRank(talent_pullDamageBuff)], talent_pullDamageBuffDuration, 0f);
        }
        //on pull parry
        if (PlayerData_Talents.instance.IsTalentAquired(talent_pullParryEffect))
        {
            // A target in a parry-immune HP segment takes parry damage from its combat handler
            // instead of pull damage.
            if(targetCharacter.getCurrentHpSegmentType == Data_Character.CombatModule.ParryPointData.PointType.ParryImmune)
                targetCharacter.getCombatHandler.TakeParryDamage();
            else
            {
                float damage = getPullDamage;
                damage *= 1 + targetCharacter.getModifierHandler.TimedModifierStacksCount(lanternBonusME) * lanternBonusPerStack;

                hitNotes.Clear();
                if (targetCharacter.getGraphicHandler.getWeakpoint != null && targetCharacter.getGraphicHandler.getWeakpoint.gameObject.activeInHierarchy)
                {
                    hitNotes.AddRange(targetCharacter.getGraphicHandler.getWeakpoint.hitParamsNotes);
                }

                // The coroutine runs on the target, so it is tied to the target's lifetime.
                // hitNotes is the shared list itself, not a copy, so the hit carries whatever the
                // list holds when the delay ends.
                targetCharacter.StartCoroutine(PullDamageDelay(targetCharacter, damage, hitNotes));
            }

            // Breath is restored only while below the overall maximum. The amount is the pull
            // talent's passive modifier at the current rank, and a breath wave plays one unit
            // above the target.
            if (Character_CustomModule_PlayerAttributesHandler.instance.breath < Character_CustomModule_PlayerAttributesHandler.instance.getOverallMaxBreath)
            {

                EffectHandler.instance.PlayBreathWave(targetCharacter.transform.position + Vector3.up);
                Character_CustomModule_PlayerAttributesHandler.instance.breath += talent_pullParryEffect.GetPassiveModifierAmount(PlayerData_Talents.instance.GetTalentRank(talent_pullParryEffect));
            }
        }
    }

    /// <summary>
    /// Delays the pull hit by 0.15 seconds; unlike the parry-block hit, no hitter is passed.
    /// </summary>
    IEnumerator PullDamageDelay(CharacterHandler targetCharacter, float damageAmount, List<string> hitNotes)
    {

        yield return new WaitForSeconds(0.15f);

        HitParameters hitParams = new HitParameters(new HitParametersConstructorArg(HitParametersConstructorEnum.HitPower, damageAmount),
                new HitParametersConstructorArg(HitParametersConstructorEnum.HitNotes, hitNotes));
        targetCharacter.TakeHit(hitParams);
    }

    void OnHpChange(float current,float max)
    {
        // The HP ratio is compared against the threshold as a fraction. With a threshold of 0.3, a
        // player at 60 of 200 HP gets the buff and loses it once above 60; removal does not check
        // the talent.
        tempFloat = current / max;
        //break buff
        if (damageBuffOnLowHpBuffApplied != null && tempFloat > talent_damageBuffOnLowHp_hpPercentageThreshold)
        {
            owner.getModifierHandler.RemoveTimedModifier(damageBuffOnLowHpBuffApplied);
            damageBuffOnLowHpBuffApplied = null;
        }
        else if(damageBuffOnLowHpBuffApplied == null && tempFloat <= talent_damageBuffOnLowHp_hpPercentageThreshold && PlayerData_Talents.instance.IsTalentAquired(talent_damageBuffOnLowHp))
        {
            // The rank indexes the per-rank effects, and the chosen profile is kept so the buff is
            // applied only once until it is removed.
            damageBuffOnLowHpBuffApplied = talent_damageBuffOnLowHp_modifierEffects[PlayerData_Talents.instance.GetTalentRank(talent_damageBuffOnLowHp)];
            owner.getModifierHandler.ApplyTimedModifier(damageBuffOnLowHpBuffApplied);
        }
    }
}
