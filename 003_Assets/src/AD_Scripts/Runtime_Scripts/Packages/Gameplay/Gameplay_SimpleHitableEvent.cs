/*
 * Runs the configured UnityEvent when hit, optionally only once; heal and kill requests are
 * ignored.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Collider))]
public class Gameplay_SimpleHitableEvent : MonoBehaviour, IHitable
{
    [SerializeField] private bool singleUse;
    [SerializeField] private UnityEvent onHit;
    private bool hasBeenHit;
    
    new public Transform GetHitableTransform => transform;

    public void Kill()
    {
        
    }

    public void TakeHeal(float healAmount)
    {
    }

    public void TakeHit(HitParameters hitParameters)
    {
        // With singleUse, the first hit sets hasBeenHit and every later hit returns here.
        if (singleUse && hasBeenHit) return;
        hasBeenHit = true;
        onHit.Invoke();
    }

    public void RecoilPlayer()
    {
        Character_CustomModule_PlayerController.playerCharacter.getCombatHandler.TakeRecoil();
    }
}
