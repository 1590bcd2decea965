/*
 * Runs a staged scene when the player's character collider enters this trigger. After timed waits
 * it plays "Enter" on one animator and launches a first group of rigidbodies. It then plays
 * "Enter" on the hands carrier and launches a second group. Each launched body gets a particle
 * effect attached to it.
 */
using System;
using System.Collections;
using UnityEngine;

public class TEMP_AmalShow : MonoBehaviour
{
    public Animator amalAnimator, handsCarrierAnimator;
    public Timings[] timings;
    public Transform launchPoint;
    public Rigidbody[] launchFirstGroup, launchSecondGroup;
    public float launchPowerFirst = 6f, launchPowerSecond=6f;

    /// <summary>
    /// Each entry by that collider starts a new, independent sequence.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (other == Character_CustomModule_PlayerController.playerCharacter.getCharacterCollider)
        {
            StartTheShow();
        }
    }

    void StartTheShow()
    {
        StartCoroutine(Handler());
    }


    /// <summary>
    /// Reads timings[0], [1] and [2] in that order, so the array needs at least three entries. The
    /// closing yield just waits one frame before the coroutine ends.
    /// </summary>
    IEnumerator Handler()
    {
        int currentTiming = 0;

        yield return new WaitForSeconds(timings[currentTiming].wait);
        currentTiming++;
        amalAnimator.Play("Enter");


        yield return new WaitForSeconds(timings[currentTiming].wait);
        currentTiming++;

        Launch(launchFirstGroup, launchPowerFirst);

        yield return new WaitForSeconds(timings[currentTiming].wait);
        currentTiming++;

        handsCarrierAnimator.Play("Enter");
        Launch(launchSecondGroup, launchPowerSecond);

        yield return null;
    }

    /// <summary>
    /// For each body, clones the StepUp effect's particle system as a child at the body's position
    /// and destroys the clone after the system's main duration. It then makes the body
    /// non-kinematic and applies an explosion impulse from launchPoint.
    /// </summary>
    void Launch(Rigidbody[] launchGround,float launchPower)
    {
        foreach (Rigidbody c in launchGround)
        {
            Data_EnvironmentalData.EffectGroup effectGroup = EffectHandler.instance.GetEffectGroup(null, Data_EnvironmentalData.EffectType.StepUp);

            if (effectGroup != null && effectGroup.effectParticleSystem != null)
            {
                GameObject effectObject = Instantiate(effectGroup.effectParticleSystem.gameObject);
                effectObject.transform.position = c.transform.position;
                effectObject.transform.parent = c.transform;

                ParticleSystem effectParticleSystem = effectObject.GetComponent<ParticleSystem>();
                effectParticleSystem.Play();


                Destroy(effectObject, effectParticleSystem.main.duration);
            }

            c.isKinematic = false;
            // launchPower is used as both force and radius. The upward modifier is a random
            // integer from 1 to 4, because the int overload of Random.Range excludes its maximum.
            c.AddExplosionForce(launchPower , launchPoint.position, launchPower, UnityEngine.Random.Range(1, 5), ForceMode.Impulse);
        }
    }


    [Serializable]
    public struct Timings
    {
        public string header;
        public float wait;
    }
}
