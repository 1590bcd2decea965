/*
 * Menu-creatable melee weapon asset that adds a prefab for swing particles.
 */
using I2.Loc;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Item/Equipable/Weapon/Melee")]
public class Data_Item_Equipable_Weapon_Melee : Data_Item_Equipable_Weapon {

    [Space]
    public GameObject swingParticlePrefab;
}
