/*
 * Tracks the player's stamina, breath and ardor, and rebuilds maximum hit points and maximum
 * stamina whenever modifiers, armor or talents change. Each attribute is set through a clamping
 * property that passes the new current and maximum values to a change delegate. Spending stamina
 * sets a pause timer, and Update regenerates stamina once that timer has run out. Max HP and max
 * stamina both go through the same steps: base value, flat modifier, attribute score scaled by
 * armor set bonuses, then percentage modifier, while keeping the current fraction. Talent ranks
 * swap passive modifier amounts and fill a list of event-triggered timed modifiers, which combat
 * and movement events apply through FireEventType.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static CharacterModifierHandler;

[CreateAssetMenu(menuName = "Data/Character/Custom Module/Player/Attributes Handler")]
public class Character_CustomModule_PlayerAttributesHandler : Character_CustomModule
{
    /// <summary>
    /// Assigned in Start, so it points at whichever instance started last; other classes reach this
    /// module through it.
    /// </summary>
    public static Character_CustomModule_PlayerAttributesHandler instance;

    // -------------------------

    [Header("Attributes")]

    [SerializeField] int resetAttributesCost = 5;

    [Header("Breath")]

    [Space]

    [SerializeField] int overallMaxBreath = 9;
    /// <summary>
    /// Assigned to breath in Start, so it is clamped to PlayerData_Attributes' maximum breath
    /// before anyone sees it.
    /// </summary>
    [SerializeField] int startingBreathPoints;

    [Header("Stamina")]

    [SerializeField] Stat staminaRegenRate = new Stat(25f);
    /// <summary>
    /// Base pause before regeneration resumes after spending, scaled by the RegenerationDelay
    /// multiplier in AdjustStamina: Full gives 1.2s, Half 0.6s, Fraction 0.24s.
    /// </summary>
    [SerializeField] Stat staminaRegenDelay = new Stat(1.2f);
    /// <summary>
    /// Floor applied by AdjustStamina, so a cost larger than the remaining stamina can push it
    /// below zero but not under this value; the property setter alone only floors at -9000.
    /// </summary>
    [SerializeField] float minimumAllowedStamina = -10f;

    [Space(10f)]
    [Tooltip("Set to -1 for inifinity")] 
    [SerializeField] Stat _maximumStaminaPoints;
    /// <summary>
    /// Starts at 0, and UpdatePlayerStamina in Start keeps that zero fraction, so stamina begins
    /// empty and fills through regeneration.
    /// </summary>
    float _currentStaminaPoints = 0f;

    [Header("Stamina Costs")]

    [SerializeField, Space] float staminaJumpCost = 10f;
    [SerializeField] float staminaDashCost = 30f;
    [SerializeField] float staminaDashBackCost = 20f;
    [SerializeField] float staminaDashRequirement = 20f;//Minimum stamina required to attempt to DashBack
    [SerializeField] float staminaCancelDashCost = 15f;//Added on top of the dash cost when hitting cancel dash during dash

    [Header("Ardor")]

    [Space, SerializeField] float ardorMassGainBonusPerPoint = 2f;//Increashe audience mass gain by the given amount for each point in ardor
    /// <summary>
    /// Upper clamp for the ardor setter and the maximum reported to delegate_onArdorChange.
    /// </summary>
    [SerializeField] int ardor_maxAmount = 100;
    [SerializeField] int ardorMaxIncrease_miniboss = 5;
    [SerializeField] int ardorGain_kill_normal = 3;
    [SerializeField] int ardorGain_kill_parry = 5;
    /// <summary>
    /// Negative, so callers that add it to ardor lower the total.
    /// </summary>
    [SerializeField] int ardorGain_takeHit = -2;
    [SerializeField] int ardorGain_parry = 2;

    public int getResetAttributesCost { get { return resetAttributesCost; } }
    public int getOverallMaxBreath { get { return overallMaxBreath; } }
    public float getMaximumStaminaPoints { get { return _maximumStaminaPoints.currentValue; } }
    /// <summary>
    /// Every write is clamped to the range -9000 to the current maximum and reports both values to
    /// delegate_onStaminaChange, including the writes made by regeneration each frame.
    /// </summary>
    public float currentStaminaPoints
    {
        get { return _currentStaminaPoints; }
        set
        {
            _currentStaminaPoints = Mathf.Clamp(value, -9000f, getMaximumStaminaPoints);
            delegate_onStaminaChange?.Invoke(_currentStaminaPoints, _maximumStaminaPoints.currentValue);
        }
    }
    public float getStaminaRegenRate { get { return staminaRegenRate.currentValue; } }
    public float getStaminaJumpCost { get { return staminaJumpCost; } }
    public float getStaminaDashCost { get { return staminaDashCost; } }
    public float getStaminaDashBackCost { get { return staminaDashBackCost; } }
    public float getStaminaDashRequirement { get { return staminaDashRequirement; } }
    public float getStaminaCancelDashCost { get { return staminaCancelDashCost; } }
    public float getArdorMassGainBonusPerPoint { get { return ardorMassGainBonusPerPoint; } }
    public int getOverallMaxArdor { get { return ardor_maxAmount; } }
    public int getArdorMaxIncrease_miniboss { get { return ardorMaxIncrease_miniboss; } }
    public int getArdorGain_kill_normal { get { return ardorGain_kill_normal; } }
    public int getArdorGain_kill_parry { get { return ardorGain_kill_parry; } }
    public int getArdorGain_takeHit { get { return ardorGain_takeHit; } }
    public int getArdorGain_parry { get { return ardorGain_parry; } }
    /// <summary>
    /// Clamped against PlayerData_Attributes' maximum breath, but listeners receive
    /// overallMaxBreath as the maximum.
    /// </summary>
    public float breath
    {
        get { return currentBreath; }
        set
        {
            currentBreath = Mathf.Clamp(value, 0f, PlayerData_Attributes.instance.getMaximumBreath);
            delegate_onBreathChange?.Invoke(currentBreath, getOverallMaxBreath);
        }
    }
    /// <summary>
    /// The value is the new total, not a gain: any positive total gets the ArdorGained modifier
    /// added and truncated, so setting 40 with a modifier of 3.7 stores 43 before clamping to 0 to
    /// ardor_maxAmount.
    /// </summary>
    public int ardor
    {
        get { return currentArdor; }
        set 
        {
            if(value > 0)//Bonus if value being set is positive
                value += (int)Character_CustomModule_PlayerController.playerCharacter.getModifierHandler.GetModifierValue(ModifierStatType.ArdorGained);

            currentArdor = Mathf.Clamp(value, 0, ardor_maxAmount);
            delegate_onArdorChange?.Invoke(currentArdor, ardor_maxAmount);
        }
    }

    // -------------------------

    [System.Serializable]
    public struct Stat
    {
        public float currentValue;
        float originalValue;

        public Stat(float value)
        {
            currentValue = value; originalValue = value;
        }

        public float getOriginalValue { get { return originalValue; } }
    }

    // -------------------------

    float currentBreath;
    int currentArdor;

    /// <summary>
    /// These three references are cached in Start and are null before it runs.
    /// </summary>
    CharacterModifierHandler modifierHandler;
    CharacterDelegates delegates;
    Data_Character originalPlayerData;

    /// <summary>
    /// Each delegate is invoked with the current and maximum value from the matching property
    /// setter.
    /// </summary>
    [HideInInspector] public CharacterDelegates.Delegate_OnAttributeChange delegate_onBreathChange;
    [HideInInspector] public CharacterDelegates.Delegate_OnAttributeChange delegate_onStaminaChange;
    [HideInInspector] public CharacterDelegates.Delegate_OnAttributeChange delegate_onArdorChange;
        
    // -------------------------

    Data_Character currentPlayerData { get { return owner.getCharacterData; } }

    Data_Attribute attribute_health;
    Data_Attribute attribute_stamina;

    /// <summary>
    /// Counts down in HandleStaminaRegeneration; AdjustStamina and PauseStaminaRegen overwrite it
    /// rather than add to it.
    /// </summary>
    float staminaRegenPauseDuration;

    /// <summary>
    /// Reused by GetArmorModifierAmount on every call.
    /// </summary>
    PlayerData_Inventory.ItemMeta itemMeta;
    Data_Item_Equipable_Armor armor;

    /// <summary>
    /// -1 marks the three slot multipliers as not yet read; only the chest value is checked,
    /// because all three are loaded together.
    /// </summary>
    float armorChestMultiplier = -1f;
    float armorLegsMultiplier = -1f;
    float armorHandsMultiplier = -1f;

    /// <summary>
    /// Full, Half and Fraction scale staminaRegenDelay by 1, 0.5 and 0.2; None leaves the current
    /// pause untouched.
    /// </summary>
    public enum RegenerationDelay { Full, Half, Fraction, None}
    /// <summary>
    /// Returns the equipped armor set's modifier for the attribute as a fraction, so 15 becomes
    /// 0.15. Returns 0 when the slot is empty, the armor has no set, or the set lacks the
    /// attribute. The item is cast to armor without a check.
    /// </summary>
    float GetArmorModifierAmount(PlayerData_Inventory.EquipmentSlot slot, Data_Attribute attribute)
    {
        itemMeta = PlayerData_Inventory.instance.GetItemMetaFromSlot(slot);
        if (itemMeta != null)
        {
            armor = (Data_Item_Equipable_Armor)itemMeta.getItem;
            if (armor.getArmorSet != null && armor.getArmorSet.getAttributeModifiers.ContainsKey(attribute))
                return armor.getArmorSet.getAttributeModifiers[attribute] / 100f;//Get percentage value
        }

        return 0f;
    }

    // -------------------------

    protected override void Start()
    {
        instance = this;

        delegates = _owner.getDelegates;
        modifierHandler = _owner.getModifierHandler;
        originalPlayerData = owner.getOriginalData;

        // Runs before the event registrations and already fires delegate_onBreathChange.
        breath = startingBreathPoints;
        
        // ----------- Event Registers
        modifierHandler.delegate_ModifierValueChanged += OnModifierChange;
        owner.getDelegates.delegate_equipment_armorChanged += OnArmorChange;
        PlayerData_Talents.instance.delegate_talentAcquisition += OnTalentAcquire;

        // Rebuilt so that originalValue matches the inspector's current value, because
        // UpdatePlayerStamina scales from getOriginalValue.
        _maximumStaminaPoints = new Stat(_maximumStaminaPoints.currentValue);
        // Computed only after the references above are cached, since both updates read
        // modifierHandler and owner data.
        UpdatePlayerHitPoints();
        UpdatePlayerStamina();
        // Started on the owner, which is the MonoBehaviour that can run coroutines.
        _owner.StartCoroutine(RegisterTalentEvents());
    }
    public override void OnDestroy()
    {
        base.OnDestroy();

        // Detaches from the talent singleton so it stops calling OnTalentAcquire on this module.
        PlayerData_Talents.instance.delegate_talentAcquisition -= OnTalentAcquire;
    }
    public override void Update()
    {
        if (_owner == null)
            return;

        HandleStaminaRegeneration();
    }
    void HandleStaminaRegeneration()
    {
        // While paused, the timer counts down and the method returns, unless healing is active and
        // the matching talent is acquired; the empty branch lets that case fall through to
        // regeneration.
        if(staminaRegenPauseDuration > 0f)
        {
            staminaRegenPauseDuration -= Time.deltaTime;

            //Keep regenerating during the pause only while healing with the matching talent acquired
            if (owner.getRegenHandler.getIsRegenActive && PlayerData_Talents.instance.IsTalentAquired(Character_CustomModule_Player_TalentsHandler.instance.getTalent_contiguousStaminaRegenWhileHealing))
            { }
            else
                return;
        }

        // Skipping at full stamina avoids invoking the change delegate every frame.
        if (currentStaminaPoints == getMaximumStaminaPoints)
            return;

        // With a rate of 25 and a deltaTime of 0.02 this adds 0.5 stamina in that frame.
        currentStaminaPoints = Mathf.Clamp(currentStaminaPoints + staminaRegenRate.currentValue * Time.deltaTime, -9000f, getMaximumStaminaPoints);
    }
    public bool StaminaCost(float requiredAmount) => StaminaCost(requiredAmount, RegenerationDelay.Full, 0f);
    public bool StaminaCost(float requiredAmount, float extraRegenerationDelayTime) => StaminaCost(requiredAmount, RegenerationDelay.Full, extraRegenerationDelayTime);
    /// <summary>
    /// Infinite stamina, a zero or negative cost, or invincibility succeed without spending
    /// anything. Otherwise it fails only at 5 stamina or less. Above that it charges the full cost
    /// even when it exceeds what is left: 8 stamina minus a 30 dash gives max(-22, -10) = -10, and
    /// the call still returns true.
    /// </summary>
    public bool StaminaCost(float requiredAmount, RegenerationDelay regenerationDelay, float extraRegenerationDelayTime = 0f)
    {
        if (getMaximumStaminaPoints == -1f)//Infinite stamina
            return true;

        if (requiredAmount <= 0f)
            return true;

        if(_owner.invincible)
            return true;

        if(currentStaminaPoints <= 5f)
            return false;

        AdjustStamina(-requiredAmount, regenerationDelay, extraRegenerationDelayTime);
        return true;
    }
    /// <summary>
    /// Any nonzero amount, gains included, restarts the regeneration pause unless the delay is
    /// None. Half with a 1.2s delay plus 0.3 extra gives a pause of 0.9s.
    /// </summary>
    public void AdjustStamina(float amount, RegenerationDelay regenerationDelay = RegenerationDelay.Full, float extraRegenerationDelayTime = 0f)
    {
        if (amount == 0f)
            return;

        currentStaminaPoints = Mathf.Max(currentStaminaPoints + amount, minimumAllowedStamina);

        float _multiplier = 0f;
        if (regenerationDelay == RegenerationDelay.Full)
            _multiplier = 1f;
        else if (regenerationDelay == RegenerationDelay.Half)
            _multiplier = 0.5f;
        else if (regenerationDelay == RegenerationDelay.Fraction)
            _multiplier = 0.2f;

        if (regenerationDelay != RegenerationDelay.None)
            staminaRegenPauseDuration = staminaRegenDelay.currentValue * _multiplier + extraRegenerationDelayTime;
    }
    /// <summary>
    /// Replaces any pause already running, even a longer one.
    /// </summary>
    public void PauseStaminaRegen(float duration)
    {
        staminaRegenPauseDuration = duration;
    }
    public void RestoreStatus()
    {
        // Heals by the current maximum hit points, which fully restores HP.
        owner.TakeHeal(owner.getCharacterData.maximumHitPoints, true);

        // Integer division, so an overall maximum of 9 gives 4; breath is raised only when it is
        // below that, never lowered.
        float x = getOverallMaxBreath / 2;//Only restore half breath
        if (breath < x)
            breath = x;
    }

    /// <summary>
    /// Recomputes only the stat that the changed modifier type affects; other modifier types are
    /// ignored here.
    /// </summary>
    void OnModifierChange(ModifierStatType modifierType, float newValue)
    {
        if (modifierType == ModifierStatType.MaxHP_Flat || modifierType == ModifierStatType.MaxHP_Percentage)
            UpdatePlayerHitPoints();
        else if (modifierType == ModifierStatType.MaxStamina_Flat || modifierType == ModifierStatType.MaxStamina_Percentage)
            UpdatePlayerStamina();
        else if (modifierType == ModifierStatType.StaminaRegen)
            staminaRegenRate.currentValue = staminaRegenRate.getOriginalValue * (1f + modifierHandler.GetModifierValue(ModifierStatType.StaminaRegen) / 100f);
    }
    void OnArmorChange() => RefreshAllStats();
    /// <summary>
    /// Called on armor change, and public so other code can force the whole rebuild.
    /// </summary>
    public void RefreshAllStats()
    {
        UpdatePlayerHitPoints();
        UpdatePlayerStamina();
        
        //Refresh other scores
        staminaRegenRate.currentValue = staminaRegenRate.getOriginalValue * (1f + modifierHandler.GetModifierValue(ModifierStatType.StaminaRegen) / 100f);
    }
    /// <summary>
    /// Keeps the HP fraction across the change. Example: base 100, flat +10, health score 20, chest
    /// set +15% with chest multiplier 1 gives a multiplier of 1.15. That adds 23 - 20 = 3, for 113;
    /// a +10% modifier makes 124.3, and a player at half health ends at 62.15.
    /// </summary>
    void UpdatePlayerHitPoints()
    {
        float hpPercentage = owner.getCharacterData.currentHitPoints / owner.getCharacterData.maximumHitPoints;

        float originalMaxHealth = originalPlayerData.maximumHitPoints;
        originalMaxHealth += modifierHandler.GetModifierValue(ModifierStatType.MaxHP_Flat);

        if(attribute_health == null)
            attribute_health = GlobalParameters.instance.getReferences.GetAttributeData(GlobalParameters.References.AttributeEnum.Health);
        float currentHealthScore = attribute_health.GetModifierValue();
        float multiplier = 1f;

        if (armorChestMultiplier == -1f)
        {
            armorChestMultiplier = GlobalParameters.instance.getItemParameters.getArmorStats_valueMultiplier_chest;
            armorLegsMultiplier = GlobalParameters.instance.getItemParameters.getArmorStats_valueMultiplier_legs;
            armorHandsMultiplier = GlobalParameters.instance.getItemParameters.getArmorStats_valueMultiplier_hands;
        }

        multiplier += GetArmorModifierAmount(PlayerData_Inventory.EquipmentSlot.Chest, attribute_health) * armorChestMultiplier;
        multiplier += GetArmorModifierAmount(PlayerData_Inventory.EquipmentSlot.Legs, attribute_health) * armorLegsMultiplier;
        multiplier += GetArmorModifierAmount(PlayerData_Inventory.EquipmentSlot.Hands, attribute_health) * armorHandsMultiplier;

        float currentHealthChange = currentHealthScore * multiplier;
        // Only the armor-scaled excess of the attribute score is added, so armor amplifies the
        // score's share and not the whole maximum.
        originalMaxHealth += currentHealthChange - currentHealthScore;

        originalMaxHealth *= 1f + modifierHandler.GetModifierValue(ModifierStatType.MaxHP_Percentage) / 100f;

        currentPlayerData.maximumHitPoints = originalMaxHealth;

        currentPlayerData.currentHitPoints = originalMaxHealth * hpPercentage;
        delegates.delegate_onHpChange?.Invoke(currentPlayerData.currentHitPoints, currentPlayerData.maximumHitPoints);
    }
    void UpdatePlayerStamina()
    {
        // The fraction is taken before the maximum changes, so the stamina ratio stays the same
        // across the rebuild.
        float p = currentStaminaPoints / _maximumStaminaPoints.currentValue;

        float originalMaxStamina = _maximumStaminaPoints.getOriginalValue;
        originalMaxStamina += modifierHandler.GetModifierValue(ModifierStatType.MaxStamina_Flat);

        if (attribute_stamina == null)
            attribute_stamina = GlobalParameters.instance.getReferences.GetAttributeData(GlobalParameters.References.AttributeEnum.Stamina);
        // Holds the stamina attribute's score; it follows the same steps as the health calculation
        // above.
        float currentHealthScore = attribute_stamina.GetModifierValue();
        float multiplier = 1f;

        if (armorChestMultiplier == -1f)
        {
            armorChestMultiplier = GlobalParameters.instance.getItemParameters.getArmorStats_valueMultiplier_chest;
            armorLegsMultiplier = GlobalParameters.instance.getItemParameters.getArmorStats_valueMultiplier_legs;
            armorHandsMultiplier = GlobalParameters.instance.getItemParameters.getArmorStats_valueMultiplier_hands;
        }

        multiplier += GetArmorModifierAmount(PlayerData_Inventory.EquipmentSlot.Chest, attribute_stamina) * armorChestMultiplier;
        multiplier += GetArmorModifierAmount(PlayerData_Inventory.EquipmentSlot.Legs, attribute_stamina) * armorLegsMultiplier;
        multiplier += GetArmorModifierAmount(PlayerData_Inventory.EquipmentSlot.Hands, attribute_stamina) * armorHandsMultiplier;

        float currentStaminaChange = currentHealthScore * multiplier;
        originalMaxStamina += currentStaminaChange - currentHealthScore;

        originalMaxStamina *= 1f + modifierHandler.GetModifierValue(ModifierStatType.MaxStamina_Percentage) / 100f;

        _maximumStaminaPoints.currentValue = originalMaxStamina;

        // Written through the property, so it is clamped and fires delegate_onStaminaChange; the
        // maximum itself has no separate event.
        currentStaminaPoints = originalMaxStamina * p;
    }

    // ------------ Talent Modifier Effects

    [System.Serializable]
    public struct EventBasedModifierEffect
    {
        [SerializeField] TalentEventType eventType;

        [Space, SerializeField] Profile_ModifierEffect modifierEffect;
        [SerializeField] float duration;

        public TalentEventType getEventType { get { return eventType; } }
        public Profile_ModifierEffect getModifierEffect { get { return modifierEffect; } }
        public float getDuration { get { return duration; } }
    }
    /// <summary>
    /// A rank of -1 means none. The old rank's passive amount is removed by adding its negative,
    /// then the new rank's amount is added, so going from rank 1 to rank 2 leaves only the
    /// difference applied. Event effects are swapped the same way.
    /// </summary>
    public void OnTalentAcquire(Data_Talent talent, int newRank, int oldRank)
    {
        if (talent.getPassiveModifier != ModifierStatType.None)
        {
            if (oldRank != -1)//Had old rank
                modifierHandler.ChangeModifierStat(talent.getPassiveModifier, talent.GetPassiveModifierAmount(oldRank, false) * -1f);

            if (newRank != -1)//Has new rank
                modifierHandler.ChangeModifierStat(talent.getPassiveModifier, talent.GetPassiveModifierAmount(newRank, false));
        }


        // List.Remove deletes the first value-equal entry, so an effect shared by several talents
        // is removed once per call.
        if (oldRank != -1 && talent.getRanksData[oldRank].getEventBasedModifierEffect.Length != 0)
            foreach (EventBasedModifierEffect v in talent.getRanksData[oldRank].getEventBasedModifierEffect)
                eventBasedModifierEffects.Remove(v);

        if (newRank != -1 && talent.getRanksData[newRank].getEventBasedModifierEffect.Length != 0)
            foreach (EventBasedModifierEffect v in talent.getRanksData[newRank].getEventBasedModifierEffect)
                eventBasedModifierEffects.Add(v);
    }

    /// <summary>
    /// May hold duplicates, and each one applies its modifier separately.
    /// </summary>
    List<EventBasedModifierEffect> eventBasedModifierEffects = new List<EventBasedModifierEffect>();
    IEnumerator RegisterTalentEvents()
    {
        // Hooks are attached only after the first frame ends, so
        // Character_CustomModule_Player_Parry.instance is read then rather than during Start.
        yield return new WaitForEndOfFrame();

        // These handlers are anonymous lambdas and each maps one owner or parry callback to a
        // TalentEventType.
        delegates.delegate_combat_onDamageTaken += (action) => FireEventType(TalentEventType.TakeDamage);
        delegates.delegate_combat_onDamageDone += (action) => FireEventType(TalentEventType.DealDamage);
        delegates.delegate_combat_avoidDamage += () => FireEventType(TalentEventType.AvoidDamage);
        delegates.delegate_combat_hitTaken += (action) => FireEventType(TalentEventType.TakeHit);
        delegates.delegate_combat_onImpactTaken += (action) => FireEventType(TalentEventType.TakeImpact);
        delegates.delegate_onStaggerTaken += (action) => FireEventType(TalentEventType.TakeStagger);
        delegates.delegate_onEnterGround += () => FireEventType(TalentEventType.EnterGround);
        delegates.delegate_onEnterAir += () => FireEventType(TalentEventType.EnterAir);
        delegates.delegate_onDashExecution += () => FireEventType(TalentEventType.Dash);
        delegates.delegate_onWeaponRecoil += () => FireEventType(TalentEventType.WeaponRecoil);
        delegates.delegate_onParryStance += () => FireEventType(TalentEventType.ParryStance);

        Character_CustomModule_Player_Parry parry = Character_CustomModule_Player_Parry.instance;
        parry.delegate_onParryRelease += (action) => FireEventType(TalentEventType.ParryDeflect);
        parry.delegate_onReflectEnd += () => FireEventType(TalentEventType.ParryReflect);
        parry.delegate_onParryBlock += (action) => FireEventType(TalentEventType.ParryBlock);
    }
    public enum TalentEventType { TakeDamage, DealDamage, AvoidDamage, TakeHit, TakeImpact, TakeStagger, EnterGround, EnterAir, Dash, WeaponRecoil, ParryStance, ParryDeflect, ParryReflect, ParryBlock }
    /// <summary>
    /// Each list entry whose event matches causes one ApplyTimedModifier call; the early return
    /// skips the loop when no talent has added effects.
    /// </summary>
    void FireEventType(TalentEventType eventType)
    {
        if (eventBasedModifierEffects.Count == 0)
            return;

        foreach (EventBasedModifierEffect v in eventBasedModifierEffects)
            if (v.getEventType == eventType)
                modifierHandler.ApplyTimedModifier(v.getModifierEffect, v.getDuration);
    }
}
