/*
 * Prepares the caster's ranged weapon attack at the right-hand socket when the event fires.
 */
using UnityEngine;


[CreateAssetMenu(menuName = "Data/Animation Event/Special/Attach Object")]
public class Data_AnimationEvent_Special_AttachObject : Data_AnimationEvent_Special
{
    [Header("Instantiates the character's ranged weapon projectile.")]
    [SerializeField] EmptyStuct _;

    public override void Execute(CharacterHandler caster)
    {
        caster.getCombatHandler.PrepareWeaponRangedAttack(CharacterGraphicHandler.CommonSocketNames.HandRight);
    }
}
