/*
 * Animation-event asset that sends the configured message name to the caster's first equipped
 * weapon graphic.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Items/Activate")]
public class Data_AnimationEvent_Special_ActivateWeapon : Data_AnimationEvent_Special
{
    [Header("Sends a message to the first weapon graphic handler held by the caster.")]
    [SerializeField] string activateName;
    #region Methods
    public override void Execute(CharacterHandler caster)
    {
        WeaponGraphicHandler graphic = caster.getCurrentlyEquippedWeaponGraphicHandlers[0];
        // DontRequireReceiver suppresses the error when no component has a method with that name.
        graphic.SendMessage(activateName, SendMessageOptions.DontRequireReceiver);
    }
    #endregion
}
