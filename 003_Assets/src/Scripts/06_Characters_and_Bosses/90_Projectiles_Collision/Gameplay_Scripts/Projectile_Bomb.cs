/*
 * On each hit reported by the sibling ProjectileHandler, raises the configured area event at the
 * projectile's position, credited to the handler's owner.
 */
using UnityEngine;

[RequireComponent(typeof(ProjectileHandler))]
public class Projectile_Bomb : MonoBehaviour
{
    [SerializeField] private Data_AnimationEvent_Area area;

    private ProjectileHandler projectileHandler; 
    
    private void Start()
    {
        projectileHandler = GetComponent<ProjectileHandler>();
        projectileHandler.delegate_onHit += OnHit;
    }

    private void OnHit(IHitable target)
    {
        CombatHandler.AreaEvent(transform.position, area, projectileHandler.owner);
    }
}
