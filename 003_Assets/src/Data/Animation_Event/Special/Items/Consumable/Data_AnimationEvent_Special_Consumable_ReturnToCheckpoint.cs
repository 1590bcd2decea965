/*
 * Animation-event asset that stuns the caster and then loads the last checkpoint.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Items/Consumable/Return To Checkpoint")]
public class Data_AnimationEvent_Special_Consumable_ReturnToCheckpoint : Data_AnimationEvent_Special
{
    #region Methods
    public override void Execute(CharacterHandler caster)
    {
        // An existing stun is left alone rather than replaced.
        if (!caster.getIsStunned)
            caster.Stun(3f);
        LevelManager.instance.LoadLastCheckpoint();
    }
    #endregion
}
