/*
 * Animation-event asset that forwards execution to the default special event of the caster's
 * current simple consumable, then clears the consumable's graphic.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Items/Consumable/Activate Simple")]
public class Data_AnimationEvent_Special_Consumable_ActivateSimple : Data_AnimationEvent_Special
{
    /// <summary>
    /// The field exists only to display these headers in the inspector.
    /// </summary>
    [Header("This event will redirect the Execute function")]
    [Header("to the currently used consumable DefaultSpecialEvent.")]
    [SerializeField] EmptyStuct _;
    #region Methods
    public override void Execute(CharacterHandler caster)
    {
        // Both early returns leave the consumable graphic in place.
        if (caster.getCurrentConsumable == null)
            return;
        Data_Item_Consumable_Simple item = (Data_Item_Consumable_Simple)caster.getCurrentConsumable;

        if (item.getDefaultSpecialEvent == null)
            return;
        item.getDefaultSpecialEvent.Execute(caster);
        // Runs only after the item's event has executed.
        caster.getEquipmentHandler.CleanCurrentConsumableGraphic(true);
    }
    #endregion
}
