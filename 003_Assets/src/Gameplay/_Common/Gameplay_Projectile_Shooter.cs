/*
 * Fires projectiles on a timer. After initialDelayTime, and then every shootInterval seconds while
 * enableShooting is set, it spawns the prefab at shootPoint. Each projectile is launched straight
 * along the shooter's local right axis at projectileSpeed and destroyed after projectileLifetime.
 * A missing prefab logs an error and removes the shooter.
 */
using UnityEngine;

public class Gameplay_Projectile_Shooter : MonoBehaviour
{
    [SerializeField]
    private GameObject projectilePrefab;
    [SerializeField]
    private Transform shootPoint;

    [Space]
    [SerializeField]
    private float projectileSpeed = 5f;
    [SerializeField]
    private float shootInterval = 2f;
    [SerializeField]
    private float initialDelayTime = 1f;
    [Space]
    [SerializeField]
    private float projectileLifetime = 6f;
    [SerializeField]
    private bool enableShooting = true;


    private float nextShootTime;

    void Start()
    {
        if (projectilePrefab == null)
        {
            Debug.LogError("Gameplay_Projectile_Shooter: " + transform.name + " prefab equals null.");
            Destroy(gameObject);
            return;
        }

        nextShootTime = Time.time + initialDelayTime;
    }

    void Update()
    {
        if (Time.time > nextShootTime && enableShooting)
        {
            // The next time counts from now, not from the previous schedule, so a late frame
            // pushes back every later shot.
            nextShootTime = Time.time + shootInterval;

            Shoot();
        }
    }


    private void Shoot()
    {
        GameObject projectileObj = Instantiate(projectilePrefab, shootPoint.position, Quaternion.identity);
        projectileObj.transform.parent = transform.parent;

        ProjectileHandler projectile = projectileObj.GetComponent<ProjectileHandler>();
        // This overrides the parent set just above; the prefab must carry a ProjectileHandler.
        projectile.transform.parent = EffectHandler.instance.getProjectilesCarrier;

        Vector3 force = transform.right * projectileSpeed;

        projectile.LaunchProjectile(force, ProjectileHandler.LaunchParameters.ProjectileFlightMethod.Straight);
        Destroy(projectileObj, projectileLifetime);
    }
}
