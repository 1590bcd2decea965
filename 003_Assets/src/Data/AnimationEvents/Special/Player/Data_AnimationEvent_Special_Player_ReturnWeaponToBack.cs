/*
 * Animation event asset whose Execute ignores the caster and only calls print with a fixed
 * message, changing no character state.
 */
using UnityEngine;


[CreateAssetMenu(menuName = "Data/Animation Event/Special/Player/Return Weapon To Back")]
public class Data_AnimationEvent_Special_Player_ReturnWeaponToBack : Data_AnimationEvent_Special
{
    public override void Execute(CharacterHandler caster)
    {
        print("tried to hide weapon?");
    }
}
