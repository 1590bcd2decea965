/*
 * A Unity asset type, created from the Data menu, that describes a ranged weapon by its category,
 * projectile prefab and launch parameters.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Item/Equipable/Weapon/Ranged")]
public class Data_Item_Equipable_Weapon_Ranged : Data_Item_Equipable_Weapon
{
    [Space]
    public RangedWeaponCatagory catagory;
    public ProjectileHandler rangedWeaponProjectilePrefab;
    [SerializeField]
    private ProjectileHandler.LaunchParameters launchParameters;
    /// <summary>
    /// Getter only, so other code can read the inspector-set launch parameters but cannot assign
    /// them.
    /// </summary>
    public ProjectileHandler.LaunchParameters getLaunchParameters { get { return launchParameters; } }

    public enum RangedWeaponCatagory { Throw,Bow}
}
