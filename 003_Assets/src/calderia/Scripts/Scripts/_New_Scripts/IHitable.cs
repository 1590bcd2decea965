/*
 * Contract for anything that can be hit, healed or killed and that exposes its transform.
 */
using UnityEngine;

public interface IHitable
{
    Transform GetHitableTransform { get; }

    void TakeHit(HitParameters hitParameters);
    void TakeHeal(float healAmount);
    void Kill();
}
