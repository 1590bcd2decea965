/*
 * Animation-event asset that passes its configured flag to the caster's ToggleUI, so one asset
 * either shows or hides the character's UI.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Toggle UI Canvas")]
public class Data_AnimationEvent_Special_ToggleUICanvas : Data_AnimationEvent_Special
{
    #region Methods
    public override void Execute(CharacterHandler caster)
    {
        caster.ToggleUI(isEnabled);
    }
    #endregion

    #region Properties

    [SerializeField] bool isEnabled = true;

    #endregion
}
