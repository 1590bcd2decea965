/*
 * Animation-event asset that, when run, asks the caster to play a rim-style flash at the speed set
 * on the asset.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Play Flash")]
public class Data_AnimationEvent_Special_PlayFlash : Data_AnimationEvent_Special
{
    #region Methods
    public override void Execute(CharacterHandler caster)
    {
        caster.PlayFlash(CharacterGraphicHandler.FlashType.Rim, flashSpeed);
    }
    #endregion

    #region Properties

    [Header("Unparryable warning flash.")]
    [SerializeField] private float flashSpeed = 1f;

    #endregion
}
