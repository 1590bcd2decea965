/*
 * Animation-event asset that adds a fixed number of hunt points through the shared hunt data
 * instance.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Items/Consumable/Gain Hunt Points")]
public class Data_AnimationEvent_Special_Consumable_GainHuntPoints : Data_AnimationEvent_Special
{
    #region Methods
    public override void Execute(CharacterHandler caster)
    {
        PlayerData_Hunt.instance.ModifyHuntPoints(huntPointsGained, false);
    }
    #endregion

    #region Properties
    /// <summary>
    /// Passed to ModifyHuntPoints together with a false flag.
    /// </summary>
    [SerializeField] int huntPointsGained = 1;
    #endregion
}
