/*
 * Releases the caster's parry through its Character_CustomModule_Player_Parry module when this
 * event fires.
 */
using UnityEngine;


[CreateAssetMenu(menuName = "Data/Animation Event/Special/Player/Parry Drain")]
public class Data_AnimationEvent_Special_Player_ParryDrain : Data_AnimationEvent_Special
{
    public override void Execute(CharacterHandler caster)
    {
        caster.getCustomModule<Character_CustomModule_Player_Parry>().ParryRelease();
    }
}
