/*
 * Plays a sound for the caster, using the first alternative whose weapon or timed-modifier
 * requirement matches and otherwise the default sound, through the EffectHandler singleton.
 */
using UnityEngine;


[CreateAssetMenu(menuName = "Data/Animation Event/Special/Dynamic Sound")]
public class Data_AnimationEvent_Special_DynamicSound : Data_AnimationEvent_Special
{
    [SerializeField] EffectHandler.CommonSoundData defaultSound;
    [Space]
    [SerializeField] AlternativeOptions[] alternativeOptions;

    public override void Execute(CharacterHandler caster)
    {
        var soundData = defaultSound;
        // Options are checked in array order and the loop breaks on the first match. Example: if
        // entry 0 needs a timed modifier the caster has and entry 1 needs the equipped weapon,
        // entry 0's sound plays.
        foreach (var alt in alternativeOptions)
        {
            // Each option tests only the requirement named by its basedOn value, and its other
            // required field is ignored.
            if (alt.basedOn == AlternativeOptions.BasedOn.Weapon && caster.getEquipmentHandler.getCurrentWeaponData == alt.requiredWeapon)
            {
                soundData = alt.overrideSound;
                break;
            }
            else if (alt.basedOn == AlternativeOptions.BasedOn.TimedModifierEffect && caster.getModifierHandler.HasTimedModifier(alt.requiredModifierEffect))
            {
                soundData = alt.overrideSound;
                break;
            }
        }

        EffectHandler.instance.PlayCommonSoundEffect(soundData, caster);
    }

    [System.Serializable]
    class AlternativeOptions
    {
        public BasedOn basedOn;
        public Data_Item_Equipable_Weapon requiredWeapon;
        public Profile_ModifierEffect requiredModifierEffect;
        public EffectHandler.CommonSoundData overrideSound;

        public enum BasedOn { Weapon, TimedModifierEffect}
    }
}
