/*
 * Hides a weapon graphic when an animation event fires: the caster's for a set time, or the
 * player's until control resumes.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Items/Toggle Weapon Visibility")]
public class Data_AnimationEvent_Special_ToggleWeaponVisibility : Data_AnimationEvent_Special
{
    [Header("Hides the weapon's graphic.")]
    [Header("Set to 0 hide until resuming control.")]
    [Space]
    [SerializeField] float invisibleTime = 1f;
    
	public override void Execute(CharacterHandler caster)
    {
        if(invisibleTime > 0f)
        {
            caster.HideWeaponForTime(invisibleTime);
        }
        else
        {
            // A zero or negative time always acts on the player controller, whoever the caster is.
            Character_CustomModule_PlayerController.instance.HideWeaponUntilControlResume(true);
        }
    }
}
