/*
 * Animation-event asset that kills the caster through its Kill method.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Items/Consumable/Kill Consumer")]
public class Data_AnimationEvent_Special_Consumable_KillConsumer : Data_AnimationEvent_Special
{
    #region Methods
    public override void Execute(CharacterHandler caster)
    {
        caster.Kill();
    }
    #endregion
}
