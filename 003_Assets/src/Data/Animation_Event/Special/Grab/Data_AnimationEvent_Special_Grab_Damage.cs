/*
 * Animation-event asset that damages the character the caster is holding. Damage is the caster's
 * current physical attack power times a multiplier. A hit effect is played on the target, facing
 * away from the caster, followed by the damage sound.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Grab/Damage Target")]
public class Data_AnimationEvent_Special_Grab_Damage : Data_AnimationEvent_Special
{
    #region Methods
    public override void Execute(CharacterHandler caster)
    {
        CharacterHandler target = caster.getCombatHandler.getCurrentlyGrabbedCharacter;
        if (target == null)
            return;
        //Reset the point, since the grab move is special and does not attack from faraway.
        target.getCombatHandler.lastHitTakenPoint = Vector3.zero;
        // Example: attack power 20 and multiplier 1.5 deal 30.
        target.getCombatHandler.TakeDamage(caster.getCharacterData.getCurrentPhysicalAttackPower * damageMultiplier, false);
        // 1 when the caster is left of the target and -1 otherwise, so the effect points away from
        // the caster.
        int facingDir = caster.transform.position.x - target.transform.position.x < 0 ? 1 : -1;
        Vector3 offset = Vector3.zero;
        // Only the offset's x is mirrored by the facing; a zero offset stays zero.
        if (target.getCharacterData.othersModule.hitEffectOffset != Vector3.zero)
            offset = new Vector3(target.getCharacterData.othersModule.hitEffectOffset.x * facingDir, target.getCharacterData.othersModule.hitEffectOffset.y, target.getCharacterData.othersModule.hitEffectOffset.z);
        target.getGraphicHandler.PlayHitEffect(target.transform.position, facingDir, offset, false, "On Hit Effect", false);
        EffectHandler.PlayCommonSoundEffectAtPosition(caster.transform.position, damageSound, caster);
    }
    #endregion

    #region Properties
    [SerializeField] float damageMultiplier = 1f;
    [SerializeField] EffectHandler.CommonSoundData damageSound = new EffectHandler.CommonSoundData();

    #endregion
}
