/*
 * Object with plain hit points that takes hit power as damage and, at zero or below, fires its
 * kill events and destroys itself; heals are refused.
 */
using UnityEngine;
using UnityEngine.Events;

public class Gameplay_SimpleKillable : MonoBehaviour, IHitable
{
    
    [SerializeField] private bool canBeHitByPlayerOnly;
    [SerializeField] private float hp = 30f;
    
    public UnityEvent onKillEvents;

    new public Transform GetHitableTransform => transform;

    public void Kill()
    {
        onKillEvents.Invoke();
        Destroy(gameObject);
    }

    public void TakeHeal(float healAmount)
    {
        print("cannot be healed!");
    }

    public void TakeHit(HitParameters hitParameters)
    {
        // A hit with no hitter still lands even when only the player may hit.
        if (canBeHitByPlayerOnly && hitParameters.hitter != null && !hitParameters.hitter.getIsPlayer)
        {
            return;
        }
        
        hp -= hitParameters.hitPower;
        
        if(hp <= 0)
        Kill();
    }

}
