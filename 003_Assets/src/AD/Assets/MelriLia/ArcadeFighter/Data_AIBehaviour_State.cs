/*
 * Data asset for one AI state. It lists the intentions an AI may pick in the state, the rules for
 * moving to other states, and what happens on entry: an intention, a sound, an animator phase
 * value, and optional movement, combat and others module overrides. It holds no behaviour beyond
 * the needFloat helper. Intentions and condition sets are read by the AI controller, which, as the
 * wander intention shows, picks from StateIntention arrays and checks ConditionsSet arrays.
 */
using UnityEngine;

/// <summary>
/// AI behaviour state data is a character's brains to react to different stimulus.
/// </summary>
[UnityEngine.CreateAssetMenu(menuName = "Data/AI Behaviour/State")]
public class Data_AIBehaviour_State : UnityEngine.ScriptableObject
{
    /// <summary>
    /// One pickable entry. It appears in actions, in onEnterAction, and in other intentions'
    /// override lists passed to ExecuteRandomStateIntentionFromArray.
    /// </summary>
    [System.Serializable]
    public class StateIntention
    {
        [UnityEngine.Tooltip("The AI wont automatically pick this intention which this is unchecked.")]
        public bool isEnabled = true;

        [UnityEngine.Tooltip("The AI wont automatically pick this intention which this is unchecked.")]
        public bool isSolo;
        /// <summary>
        /// Unity stores enum fields as their integer values, so these explicit numbers must stay
        /// fixed or existing assets will change their frequency.
        /// </summary>
        public enum PickFrequency
        {
            None = 0,
            VeryLow = 15,
            Low = 35,
            Medium = 55,
            High = 75,
            AbsoluteFirst = 100,
            AbsoluteSecond = 101
        }

        [UnityEngine.Tooltip("The odds of a StateIntention to be picked. Use AbsoluteFirst if you have two absolute intentions but want to prioritize one over another.")]
        public PickFrequency pickFrequency = PickFrequency.AbsoluteFirst;
        public Data_AIBehaviour_Intention aiIntention;
        /// <summary>
        /// Hidden from the inspector and defaulting to (1, 1), so assets keep that value unless it
        /// is set from code.
        /// </summary>
        [UnityEngine.HideInInspector] public Vector2 commitmentTime = new Vector2(1, 1);
        /// <summary>
        /// Seconds, limited to 0–60 in the inspector. It is skipped when ignoresCooldown is set.
        /// </summary>
        [UnityEngine.Range(0, 60)] public float cooldown = 0;

        [UnityEngine.Tooltip("If checked, the AI controller wont check wether this intention is in cooldown or not. This is useful for a certain specific condition-based executions.")]
        public bool ignoresCooldown = false;
        [UnityEngine.Tooltip("If checked, the AI controller could queue this intention on losing control and execute it once it can.")]
        public bool canQueue = false;
        [UnityEngine.Tooltip("Give hyperarmor to the character on intention queue.")]
        public bool onQueueHyperarmor = true;
        public Data_Item_Equipable_Weapon requiredWeapon;
        public ConditionsSet[] conditions;
    }

    [System.Serializable]
    public class TransitionRules
    {
        public Data_AIBehaviour_State targetState;

        [UnityEngine.Tooltip("Required weapon for that transition to happen. Leave null for no requirement.")]
        public Data_Item_Equipable_Weapon requiredWeapon;

        /// <summary>
        /// The array holds alternatives; the transition happens when any one set passes.
        /// </summary>
        [UnityEngine.Tooltip("Define multiple sets of transition conditions. Example: Enter panic state when a nearby ally died OR the creature is low on health. On of these condition sets needs to be OK for the transition to the targetState to occur.")]
        public ConditionsSet[] transitionConditionsSets;
    }

    /// <summary>
    /// Serialized by position, so inserting a member anywhere but the end shifts the stored
    /// condition of every existing asset.
    /// </summary>
    public enum ConditionType
    {
        TargetIsInSight,
        TargetIsInHearingRange,
        HPPercentageIsHigher,
        HPPercentageIsLower,
        TargetDistanceLarger,
        TargetDistanceSmaller,
        TargetInWeaponReach,
        TargetInFront,
        RecentlyGotHit,
        RecentlyGotInterrupted,
        TargetYHigherThan,
        TargetYLowerThan,
        TargetAngleLarger,
        TargetAngleSmaller,
        HasTarget,
        OnGround,
        OnAir,
        MoveSpeedLarger,
        MoveSpeedSmaller,
        TimeInStateLarger,
        TimeInStateSmaller,
        IncomingAttack,
        TimeInIntentionLarger,
        TimeInIntentionSmaller,
        LedgeInFront,
        LedgeInBack,
        LedgeInDistanceEX,
        NoLedgeInDistanceEX,
        TargetXDistanceHigher,
        TargetXDistanceLower,
        IsAtStartingPoint,
        WallInFront,
        TargetXHigherThanAiX,
        FacingTowardsTarget,
        RecentlyGotParried,
        FacingRight,
        WallInFrontIsGhost,
        TargetOnGround,
        WallInBackEX,
        RecentlyDidHit,
        CustomFlagValue,
        LocalPosXLarger,
        LocalPosXSmaller,
        LocalPosXAbsLarger,
        LocalPosXAbsSmaller,
        DistanceToFirstTPPointSmaller,
        DistanceToFirstTPPointLarger
    }

    [System.Serializable]
    public class ConditionsSet
    {
        public Condition[] conditions;
        [System.Serializable]
        public struct Condition
        {
            public ConditionType condition;
            public float floatValue;
            /// <summary>
            /// Holds the threshold for the types listed in needFloat; for other types it is not
            /// listed as needed.
            /// </summary>
            public bool boolValue;

            /// <summary>
            /// Lists the condition types that read floatValue. A newly added threshold type is
            /// reported as needing a float only after it is added here.
            /// </summary>
            bool needFloat => condition == ConditionType.HPPercentageIsLower || condition == ConditionType.HPPercentageIsHigher
                    || condition == ConditionType.TargetAngleLarger || condition == ConditionType.TargetAngleSmaller
                    || condition == ConditionType.TargetDistanceLarger || condition == ConditionType.TargetDistanceSmaller
                    || condition == ConditionType.TargetYHigherThan || condition == ConditionType.TargetYLowerThan
                    || condition == ConditionType.MoveSpeedLarger || condition == ConditionType.MoveSpeedSmaller
                    || condition == ConditionType.TimeInStateLarger || condition == ConditionType.TimeInStateSmaller
                    || condition == ConditionType.TimeInIntentionLarger || condition == ConditionType.TimeInIntentionSmaller
                    || condition == ConditionType.LedgeInDistanceEX || condition == ConditionType.NoLedgeInDistanceEX
                    || condition == ConditionType.TargetXDistanceHigher || condition == ConditionType.TargetXDistanceLower
                    || condition == ConditionType.CustomFlagValue || condition == ConditionType.LocalPosXAbsLarger
                    || condition == ConditionType.LocalPosXAbsSmaller || condition == ConditionType.LocalPosXLarger
                    || condition == ConditionType.LocalPosXSmaller || condition == ConditionType.DistanceToFirstTPPointSmaller
                    || condition == ConditionType.DistanceToFirstTPPointLarger;
                    

        }
    }


    [System.Serializable]
    public struct OverrideModules
    {
        /// <summary>
        /// Each bool gates the module that follows it; an unchecked override leaves that module
        /// unused.
        /// </summary>
        public bool overridesMovementModule;
        public Data_Character.MovementModule newMovementModule;
        public bool overridesCombatModule;
        public Data_Character.CombatModule newCombatModule;
        public bool overrideOthersModule;
        public Data_Character.OthersModule newOthersModule;
    }

    /// <summary>
    /// Written to the animator's Special Phase float when the state applies.
    /// </summary>
    [UnityEngine.Tooltip("Sets the float parameter 'Special Phase' of character animator.")]
    public float animatorSpecialPhase;

    [UnityEngine.Tooltip("If set to false, the animator of this ai will move towards it's target state gradually.")]
    public bool instantAnimatorPhase;

    [UnityEngine.Tooltip("Action to run when entering this state.")]
    public StateIntention onEnterAction;

    [UnityEngine.Tooltip("Sound to be played when entering this state.")]
    public EffectHandler.CommonSoundData onEnterSound;

    [UnityEngine.Tooltip("Modules to be used when entering this state. Dont forget to check Overrides Module to activate the module.")]
    public OverrideModules overrideModules;

    [UnityEngine.Tooltip("Automatically turn towards the target if the AI can hear or see it.Uncheck this if you want a more free way to control it's facing direction.")]
    public bool autoTurnTowardsTarget = true;

    /// <summary>
    /// Each rule names a target state, an optional weapon requirement, and alternative condition
    /// sets.
    /// </summary>
    [UnityEngine.Tooltip("Transition to states and what conditions needs to be filled.")]
    public TransitionRules[] transitionRules;

    [UnityEngine.Tooltip("Intentions the Ai will take while under this state.")]
    public StateIntention[] actions;
}
