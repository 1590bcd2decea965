/*
 * Turns the first hit reported by the sibling ProjectileHandler into an area explosion, either at
 * once or after delayTime through a coroutine. Explode raises the area event, optionally only
 * while the handler reports impaling, and destroys the projectile unless a delayed repeat is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ProjectileHandler))]
public class Projectile_ExplodeAfterHit : MonoBehaviour
{
    [SerializeField] private float delayTime;
    [SerializeField] private Data_AnimationEvent_Area areaEvent;
    [SerializeField] private bool repeat;
    [SerializeField] private bool damageOnlyWhileImpaled;

    private ProjectileHandler projectileHandler;
    
    private void Start()
    {
        projectileHandler = GetComponent<ProjectileHandler>();
        projectileHandler.delegate_onHit += OnHit;
    }

    private void OnHit(IHitable target)
    {
        projectileHandler.delegate_onHit -= OnHit; //Make sure to only explode once. If no repeat
        
        if(delayTime > 0)
        {
            StartCoroutine(Delay());
            return;
        }
        Explode();
    }
    
    private IEnumerator Delay()
    {
        // With repeat, loop stays 2 because only a value of 1 is cleared, so Explode runs every
        // delayTime for as long as the object lives; otherwise it runs once and the coroutine
        // ends.
        int loop = repeat ? 2 : 1;
        
        while (loop > 0)
        {
            yield return new WaitForSeconds(delayTime);
            Explode();
            
            if(loop == 1)
            {
                loop = 0;
            }
        }
    }
    
    private void Explode()
    {
        if(!damageOnlyWhileImpaled || (damageOnlyWhileImpaled && projectileHandler.getIsImpaling))
        {
            CombatHandler.AreaEvent(transform.position, areaEvent, projectileHandler.owner);
        }
        
        if(delayTime <= 0 || !repeat)
            projectileHandler.ProperProjectileDestroy();
    }
}
