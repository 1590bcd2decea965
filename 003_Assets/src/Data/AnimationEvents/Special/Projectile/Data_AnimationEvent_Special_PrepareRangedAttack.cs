/*
 * Prepares a projectile at a graphic socket: the weapon's ranged projectile, or the held
 * consumable's throw projectile.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Projectile/Prepare Ranged Attack")]
public class Data_AnimationEvent_Special_PrepareRangedAttack : Data_AnimationEvent_Special
{
    [Header("Instantiates the character's ranged weapon projectile.")]
    [SerializeField] CharacterGraphicHandler.CommonSocketNames socket;

    public override void Execute(CharacterHandler caster)
    {
        if(caster.getCurrentConsumable == null)
            caster.getCombatHandler.PrepareWeaponRangedAttack(socket);
        else
        {
            // The held consumable must be a Data_Item_Consumable_Throwable, or this cast throws.
            caster.getCombatHandler.PrepareProjectile(((Data_Item_Consumable_Throwable)caster.getCurrentConsumable).getThrowProjectile, socket);
        }
    }
}
