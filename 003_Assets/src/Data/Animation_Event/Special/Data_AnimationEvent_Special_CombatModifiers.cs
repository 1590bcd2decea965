/*
 * Grants or removes a character's protection, hyperarmor and absorb-protection states when an
 * animation event fires. Execute either resumes absorb protection and stops, or works out a
 * duration and passes it to the caster's setters. The duration comes from a fixed value or from
 * the time left in the caster's current action. Removals run after any grants.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Combat Modifiers")]
public class Data_AnimationEvent_Special_CombatModifiers : Data_AnimationEvent_Special
{
    #region Methods
    public override void Execute(CharacterHandler caster)
    {
        // Resuming absorb protection is exclusive: no duration is computed and no other flag is
        // applied.
        if(resumesPullProtection)
        {
            caster.ResumeAbsorbProtection();
            return;
        }
            float duration = 0;

        if (durationBasedOn == DurationBasedOn.FixedValue)
        {
            duration = fixedDuration;
        }
        else if (durationBasedOn == DurationBasedOn.Animation)
        {
            // With no current action, or an action with an empty state name, no duration can be
            // measured, so nothing is granted or removed.
            Data_Character_Action action = caster.getCurrentCharacterAction;
            if (action == null)
                return;
            // Solid actions use the caster's action end time minus now. Otherwise the unplayed
            // fraction of the matching current or next animator state is scaled by its length,
            // e.g. a 2 s state at normalizedTime 0.25 leaves 2 × 0.75 = 1.5 s.
            if (action.getAnimationStateName == "")
                return;

            //If solid...
            if (action != null && action.getSolidActionLength > 0)
            {
                //If this action has started executing...
                duration = caster.getCurrentActionEndTime - Time.time;
            }
            else
            {
                //If the current animation or next animation are the one we are seeking to know the duration, get it.
                if (caster.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName(caster.getCurrentCharacterAction.getAnimationStateName))
                    duration = caster.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).length * (1f - caster.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime);
                else
                    duration = caster.getCharacterAnimator.GetNextAnimatorStateInfo(0).length * (1f - caster.getCharacterAnimator.GetNextAnimatorStateInfo(0).normalizedTime);
            }
        }

        // In Animation mode the give flags are ignored and each effect lasts duration times its
        // multiplier, e.g. 1.5 s × 0.5 = 0.75 s. A zero multiplier skips that effect.
        if (BasedOnAnimation())
        {
            if (protectionDurationMultiplier > 0)
                caster.SetProtection(duration * protectionDurationMultiplier);
            if (hyperArmorDurationMultiplier > 0)
                caster.SetHyperarmor(duration * hyperArmorDurationMultiplier);

            // Absorb-protection removal reuses the protection multiplier here and is skipped when
            // that multiplier is zero.
            if (removesPullProtection && protectionDurationMultiplier > 0)
                caster.RemoveAbsorbProtection(duration * protectionDurationMultiplier);
        }
        else
        {
            // In FixedValue mode the multipliers are ignored and the whole duration is used.
            if (givesProtection)
                caster.SetProtection(duration);
            if (givesHyperArmor)
                caster.SetHyperarmor(duration);

            // The pull-priority argument, 1 or 0, is passed only in this mode.
            if (removesPullProtection)
                caster.RemoveAbsorbProtection(duration, increasePullPriority ? 1 : 0);
        }
        if (removesProtection)
            caster.RemoveProtection();
        if (removesHyperArmor)
            caster.RemoveHyperarmor();
    }
    #endregion

    #region Properties
    /// <summary>
    /// Chooses both where the duration comes from and whether the multipliers or the give flags are
    /// read.
    /// </summary>
    [SerializeField] DurationBasedOn durationBasedOn = DurationBasedOn.Animation;
    /// <summary>
    /// Used only when durationBasedOn is FixedValue.
    /// </summary>
    [SerializeField] float fixedDuration = 1f;
    [SerializeField, Tooltip("While executing this action, the character be protected from all harm.")]
    [Range(0, 1)] float protectionDurationMultiplier = 0;
    [SerializeField, Tooltip("While executing this action, the character wont suffer from stagger or knockdown effects while having Hyperarmor. Duration is based on the animation's length")]
    [Range(0, 1)] float hyperArmorDurationMultiplier = 0;
    /// <summary>
    /// Read only in FixedValue mode.
    /// </summary>
    [SerializeField] bool givesProtection;
    [SerializeField] bool givesHyperArmor;

    [SerializeField]
    bool increasePullPriority = true;

    [Space]

    [SerializeField, Tooltip("If checked, the current absorb-protection status of this character will be removed.\nSet FixedDuration to -1 for absolute protection removal.")] bool removesPullProtection;
    [SerializeField] bool removesProtection;

    [SerializeField]
    bool removesHyperArmor;
    /// <summary>
    /// When set, Execute ignores every other setting.
    /// </summary>
    [SerializeField]
    bool resumesPullProtection;

    private enum DurationBasedOn { FixedValue, Animation }

    private bool BasedOnAnimation() => durationBasedOn == DurationBasedOn.Animation;
    #endregion
}
