/*
 * Defines a timed modifier for a character: display data, stacking and uniqueness rules, visuals,
 * stat changes keyed by ModifierStatType, free-form scripted flags, and events that end it early.
 * Besides authored settings it carries runtime fields for duration, owned graphics, an original
 * profile reference and a stack counter. ProcessExitConditions with apply true subscribes to the
 * owner's character delegates, or the player parry delegate, for each enabled condition and
 * remembers the owner; when one fires, the owner's CharacterModifierHandler is asked to remove
 * this effect. A later call with false unsubscribes the same handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Sirenix.OdinInspector;

[ CreateAssetMenu( menuName = "Data/Profile/Modifier Effect")]
public class Profile_ModifierEffect : SerializedScriptableObject
{
    #region Enum Definitions
    public enum UniqueClass
    {
        None, WeaponEnchant, Defensive, StaminaRegen, ParryBreath
    }
    /// <summary>
    /// Each flag names an event that ends the modifier early; all default to false, so a default
    /// struct subscribes to nothing.
    /// </summary>
    [System.Serializable]
    public struct ExitConditions
    {
        [ SerializeField ] private bool OnTakingDamage;
        [ SerializeField ] private bool onDealingDamage;
        [ SerializeField ] private bool onWeaponChange;
        /// <summary>
        /// Hooked to the global player parry instance rather than the owner's delegates, so it only
        /// applies to effects on the player.
        /// </summary>
        [ Space ]
        [ SerializeField ] private bool playerOnly_onParryDone;

        public bool getOnTakingDamage => OnTakingDamage;
        public bool getOnDealingDamage => onDealingDamage;
        public bool getOnWeaponChange => onWeaponChange;
        public bool getPlayerOnly_OnParryDone => playerOnly_onParryDone;
    }
    #endregion


    #region Properties & Accessors
    [ SerializeField ] Sprite icon;

    [ SerializeField ] string effectName = "Effect Name";
    [ SerializeField ] Color timerBarColor = new Color(1f, 1f, 1f, 1f);

    [ Space ]
    [ SerializeField ] [ Tooltip("Use this to limit the character to 1 buff per class type." ) ] UniqueClass uniqueClass = UniqueClass.None;
    [ SerializeField ] [ Tooltip("If checked, this effect could re-apply to the same character multiple times.")] bool canStack = false;
    [ SerializeField ] int maxStackSize = -1;

    [ SerializeField ] [ Tooltip( "Set to false if you want this effect to be hidden.") ] bool isShown = true;
    [ SerializeField ] [ Tooltip( "Decide wether or not this effect counts as a positive or negative effect.") ] bool isPositive = true;
    [ SerializeField ] [ Tooltip( "If unchecked, this wont be removed on death.") ] bool removedOnDeath = true;

    [ Space ]
    [ SerializeField ] [ Tooltip( "Define a character effect prefab to play over the character's skinned mesh renderers.") ] GameObject characterEffect = null;
    [ SerializeField ] [ Tooltip( "Define a weapon enchantment graphic prefab for this modifier effect.") ] GameObject weaponEnchantPrefab = null;

    [ Space ]
    [ SerializeField ] [ Tooltip ("Control what stats are modified by how much here.") ]
    Dictionary< CharacterModifierHandler.ModifierStatType, float > modifiedStats = new Dictionary<CharacterModifierHandler.ModifierStatType, float>();
    [ SerializeField ] [ Tooltip("Special character adjustments can be done by defining a flag in here and creating it's functionality in CharacterModifierHandler.For the sake of sanity, scripted modifiers can be applied only once and do not stack between modifiers.") ] Dictionary<string, object> scriptedModifiers = new Dictionary<string, object>();

    [ Space ]
    [ SerializeField ] ExitConditions exitConditions;

    public Sprite getIcon => icon;
    public string getEffectName =>effectName;
    public Color getTimerBarColor => timerBarColor;

    public UniqueClass getUniqueClass => uniqueClass;
    public bool getCanStack => canStack;
    public int getMaxStackSize => maxStackSize;

    public bool getIsShown => isShown;
    public bool getIsPositive => isPositive;
    public bool getRemovedOnDeath => removedOnDeath;
    
    public GameObject getCharacterEffect => characterEffect;
    public GameObject getWeaponEnchantPrefab => weaponEnchantPrefab;

    public Dictionary<CharacterModifierHandler.ModifierStatType, float> getModifiedStats => modifiedStats;
    public Dictionary<string, object> getScriptedModifiers => scriptedModifiers;
    public ExitConditions getExitConditions => exitConditions;

    /// <summary>
    /// Runtime-only state hidden from the inspector: graphics spawned for this effect, its current
    /// and maximum duration, and the profile it came from.
    /// </summary>
    [ HideInInspector ] public List<GameObject> ownedGraphics = new List<GameObject>();

    [HideInInspector] public float currentDuration;
    [HideInInspector] public float maxDuration;
    [HideInInspector] public Profile_ModifierEffect originalProfile;

    /// <summary>
    /// Not serialized, so it starts at 0 on each load; IncreaseStacksCount adds the given amount as
    /// is, without consulting maxStackSize.
    /// </summary>
    int stacksCount = 0;
    public int getStacksCount => stacksCount;
    public void IncreaseStacksCount(int amount)
    {
        stacksCount += amount;
    }
    #endregion

    /// <summary>
    /// Stored on apply and used by every exit callback to remove this effect from that handler.
    /// </summary>
    private CharacterModifierHandler ownerModifierHandler;

    #region Exit Condition Enforcement
    public void ProcessExitConditions( CharacterModifierHandler ownerModifierHandler, bool apply )
    {
        if ( apply )
        {
            this.ownerModifierHandler = ownerModifierHandler;

            if ( exitConditions.getOnTakingDamage )
            {
                ownerModifierHandler.getCharacterDelegates.delegate_combat_onDamageTaken += ProcessExitConditions_TakeDamage;
            }
            if ( exitConditions.getOnDealingDamage)
            {
                ownerModifierHandler.getCharacterDelegates.delegate_combat_onDamageDone += ProcessExitConditions_DealDamage;
            }
            if ( exitConditions.getOnWeaponChange )
            {
                ownerModifierHandler.getCharacterDelegates.delegate_equipment_weaponChanged += ProcessExitConditions_OnWeaponChange;
            }
            if ( exitConditions.getPlayerOnly_OnParryDone )
            {
                Character_CustomModule_Player_Parry.instance.delegate_onParryRelease += ProcessExitConditions_OnParryDone;
            }
        }
        else
        {
            // In this branch the parameter shadows the field, so handlers are removed from the
            // handler passed in; it has to be the one given on apply for the earlier subscriptions
            // to be detached.
            if ( exitConditions.getOnTakingDamage )
            {
                ownerModifierHandler.getCharacterDelegates.delegate_combat_onDamageTaken -= ProcessExitConditions_TakeDamage;
            }
            if ( exitConditions.getOnDealingDamage)
            {
                ownerModifierHandler.getCharacterDelegates.delegate_combat_onDamageDone -= ProcessExitConditions_DealDamage;
            }
            if ( exitConditions.getOnWeaponChange )
            {
                ownerModifierHandler.getCharacterDelegates.delegate_equipment_weaponChanged -= ProcessExitConditions_OnWeaponChange;
            }
            if ( exitConditions.getPlayerOnly_OnParryDone )
            {
                Character_CustomModule_Player_Parry.instance.delegate_onParryRelease -= ProcessExitConditions_OnParryDone;
            }
        }
    }

    void ProcessExitConditions_TakeDamage( float damageAmount )
    {        
        // Zero or negative amounts are ignored, so a hit that deals no damage does not end the
        // effect.
        if ( damageAmount <= 0 )
        {
            return;
        }

        ownerModifierHandler.RemoveTimedModifier( this );
    }
    void ProcessExitConditions_DealDamage( float damageAmount )
    {
        // Same rule as taking damage: only a positive amount dealt removes the effect.
        if ( damageAmount <= 0 )
        {
            return;
        }

        ownerModifierHandler.RemoveTimedModifier( this );
    }
    void ProcessExitConditions_OnParryDone( CharacterHandler hitterCharacter )
    {
        // The hitting character is ignored; any parry release ends the effect.
        ownerModifierHandler.RemoveTimedModifier( this );
    }
    void ProcessExitConditions_OnWeaponChange()
    {
        ownerModifierHandler.RemoveTimedModifier( this );
    }

    #endregion
}
