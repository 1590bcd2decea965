/*
 * Turns stacks of a projectile-burst timed modifier, on characters the owner's weapon has hit,
 * into immediate damage hits. Start gets the weapon graphic handler, and Init waits until that
 * handler reports a character handler, which becomes the owner. Activate needs the owner to be set
 * first. It then waits one frame, checks each hit character's stacks, deals one hit per full group
 * of stacks, and clears the modifier.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Gameplay_Item_Shaper : MonoBehaviour
{
    [Header("Damage done on extraction per stack is the projectile damage multiplied by this value:")]
    [SerializeField]
    private float extractionDamageMultiplier = 0.5f;

    [Space]
    [SerializeField]
    private Profile_ModifierEffect me_projectilesBurst;
    [SerializeField]
    private Data_AnimationEvent_Special_LanternDeathProjectilesBurst burstHandler;
    [SerializeField]
    private Profile_CombatEffect cepPerExtraction;

    private WeaponGraphicHandler graphicHandler;
    private CharacterHandler owner;

    private void Start()
    {
        graphicHandler = GetComponent<WeaponGraphicHandler>();

        StartCoroutine(Init());
    }

    IEnumerator Init()
    {
        while (graphicHandler.getCharacterHandler == null) { yield return null; }

        owner = graphicHandler.getCharacterHandler;
    }

    public void Activate()
    {
        StartCoroutine(ActivateSafetyDelay());
    }

    IEnumerator ActivateSafetyDelay()
    {
        // The extraction runs one frame after Activate, so the hit list is read then and not at
        // call time.
        yield return null;

        if (owner.getWeaponHittedCharacters.Count == 0) { yield break; }

        foreach (CharacterHandler v in owner.getWeaponHittedCharacters)
        {
            if (v.getModifierHandler.HasTimedModifier(me_projectilesBurst) &&
                v.getModifierHandler.TimedModifierStacksCount(me_projectilesBurst) >= burstHandler.getShootAmountPerStacks)
            {
                // Integer division drops the remainder: 7 stacks with 3 per burst gives 2 hits.
                int numberOfProjectilesBurst = (v.getModifierHandler.TimedModifierStacksCount(me_projectilesBurst) / burstHandler.getShootAmountPerStacks);

                for (int i = 0; i < numberOfProjectilesBurst; i++)
                {
                    // Only x and y get a random offset of up to ±0.5 from the weapon tip. z stays
                    // at the tip's value.
                    Vector3 randomHitPoint = graphicHandler.getWeaponTipPosition + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f));

                    // Each hit deals the static projectile damage times the multiplier, for
                    // example 10 × 0.5 = 5.
                    v.TakeHit(new HitParameters(new HitParametersConstructorArg[]
                    {
                        new HitParametersConstructorArg(HitParametersConstructorEnum.HitPower, Data_AnimationEvent_Special_LanternDeathProjectilesBurst.getProjectileDamage * extractionDamageMultiplier),
                        new HitParametersConstructorArg(HitParametersConstructorEnum.HitPoint, randomHitPoint),
                        new HitParametersConstructorArg(HitParametersConstructorEnum.Hitter, owner)
                    }));

                    cepPerExtraction.PlayAtPosition(randomHitPoint);
                }

                // The whole modifier is removed, so leftover stacks (the 1 in the 7/3 example) are
                // lost too.
                v.getModifierHandler.RemoveTimedModifier(me_projectilesBurst);
            }
        }
    }
}
