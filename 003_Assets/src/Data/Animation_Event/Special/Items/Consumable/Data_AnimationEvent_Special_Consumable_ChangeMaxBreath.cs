/*
 * Animation-event asset that raises the player's maximum breath by a set amount through the shared
 * attributes instance.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Items/Consumable/Change Max Breath")]
public class Data_AnimationEvent_Special_Consumable_ChangeMaxBreath : Data_AnimationEvent_Special
{
    #region Methods
    public override void Execute(CharacterHandler caster)
    {
        PlayerData_Attributes.instance.IncreaseMaximumBreath(breathGranted);
    }
    #endregion

    #region Properties
    /// <summary>
    /// Amount passed unchanged to IncreaseMaximumBreath.
    /// </summary>
    [SerializeField] float breathGranted = 0.75f;
    #endregion
}
