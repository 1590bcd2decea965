/*
 * Animation-event asset that grants currency through the inventory instance and plays the
 * crush-consumable vibration preset.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Items/Consumable/Shatter Mass (Currency)")]
public class Data_AnimationEvent_Special_Consumable_ShatterMass : Data_AnimationEvent_Special
{
    #region Methods
    public override void Execute(CharacterHandler caster)
    {
        // The amount comes from currencyGranted and is passed with a true flag.
        PlayerData_Inventory.instance.ModifyCurrency(currencyGranted, true);

        ControllerVibrationHandler.instance.VibrateControllerPreset(ControllerVibrationHandler.VibrationPresetEnum.Crush_Consumable);
    }
    #endregion

    #region Properties
    /// <summary>
    /// Default grant of 50.
    /// </summary>
    [SerializeField] int currencyGranted = 50;
    [Space]
    [SerializeField] int shardsAmount = 10;
    [SerializeField, Tooltip("The point where shards will be created at.")] CharacterGraphicHandler.CommonSocketNames graphicSocket = CharacterGraphicHandler.CommonSocketNames.HandLeft;
    [SerializeField] float velocityBurst = 10f;
    private bool showShardsInfo => shardsAmount > 0;
    #endregion
}
