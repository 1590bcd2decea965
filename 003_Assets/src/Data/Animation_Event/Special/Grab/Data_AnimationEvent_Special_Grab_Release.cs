/*
 * Animation-event asset that releases the grabbed character with a launch velocity mirrored to the
 * caster's facing, passes the return time, and plays the release sound.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Grab/Release Target")]
public class Data_AnimationEvent_Special_Grab_Release : Data_AnimationEvent_Special
{
    #region Methods
    public override void Execute(CharacterHandler caster)
    {
        Vector3 vel;
        // Facing scales x, e.g. (5, 3) with facing -1 becomes (-5, 3); a facing of 0 uses the
        // velocity unchanged.
        if (caster.getFacingDirection != 0)
            vel = new Vector2(launchVelocity.x * caster.getFacingDirection, launchVelocity.y);
        else
            vel = launchVelocity;
        // returnTime is passed along with the velocity as the delay before the caster regains
        // control.
        caster.getCombatHandler.ReleaseGrabbedCharacter(vel, returnTime);
        EffectHandler.PlayCommonSoundEffectAtPosition(caster.transform.position, releaseSound, caster);
    }
    #endregion

    #region Properties

    [SerializeField] Vector2 launchVelocity = new Vector2(5, 3);
    [SerializeField, Tooltip("The time it takes the character to resume control after releasing it's target.")] float returnTime = 1.5f;
    [SerializeField] EffectHandler.CommonSoundData releaseSound = new EffectHandler.CommonSoundData();

    #endregion
}
