/*
 * Menu-creatable throwable consumable. It holds the projectile prefab, the socket that carries it,
 * whether to aim at the closest enemy in front, a fallback throw distance and the projectile's
 * launch parameters.
 */
using I2.Loc;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Item/Consumable/Throwable")]
public class Data_Item_Consumable_Throwable : Data_Item_Consumable {

    [Space]
    [SerializeField]
    ProjectileHandler throwProjectile;
    [SerializeField][Tooltip("The socket at which the graphic will be held.")]
    CharacterGraphicHandler.CommonSocketNames graphicSocket;
    [SerializeField][Tooltip("If checked, catapult projectiles will be aimed towards the closest enemy in front.")]
    bool findTarget = true;
    [SerializeField]
    float noTargetThrowingDistance = 4.5f;
    [SerializeField]
    ProjectileHandler.LaunchParameters launchParameters;

    #region Getters
    public ProjectileHandler getThrowProjectile { get { return throwProjectile; } }
    public CharacterGraphicHandler.CommonSocketNames getGraphicSocket { get { return graphicSocket; } }
    public bool getFindTarget { get { return findTarget; } }
    public float getNoTargetThrowingDistance { get { return noTargetThrowingDistance; } }
    public ProjectileHandler.LaunchParameters getLaunchParameters { get { return launchParameters; } }
    #endregion
}
