/*
 * Plays the boss's scripted physical effects and attaches two shield hit points to characters'
 * right hands. Both kinds of data come from serializable structs filled in the inspector. Playing
 * a set fires its particles, starts a dissolve, knocks rigidbodies away from a fixed point over
 * several waves, shakes the camera and plays a sound. PlaySet's index must lie within the
 * effectSets array.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Gameplay_Boss_AmalEffects : MonoBehaviour 
{
    [SerializeField] private CharacterHandler amalCharacter;
    [SerializeField] private Transform knockFromPoint;

    [Space]
    [SerializeField] private Shield[] shields;

    [Space]
    [SerializeField] private EffectSet[] effectSets;


    public void AttachStatuePieces()
    {
        // Only the first two shield entries are handled, so the array needs at least two; any
        // extra entries are ignored.
        for (int i = 0; i < 2; i++)
        {
            shields[i].shieldHitable.transform.parent = shields[i].attachCharacter.getGraphicHandler.GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.HandRight).getSocketTransform;
            shields[i].shieldHitable.transform.localPosition = shields[i].shield_position;
            shields[i].shieldHitable.transform.localEulerAngles = shields[i].shield_rotation;
            shields[i].shieldHitable.transform.localScale = shields[i].shield_scale;
            // The arm script is initialised after the shield is placed, so it receives the shield
            // already sitting in the hand.
            shields[i].attachCharacter.GetComponent<CharacterScript_AmalCreatureArm_Shield>().Init(shields[i].shieldHitable);
        }
    }

    public void PlaySet(int index)
    {
        PlayEffectSet(effectSets[index]);
    }

    private void PlayEffectSet(EffectSet effectSet)
    {
        // A set whose dissolve target is inactive is skipped entirely: no particles, knock, shake
        // or sound.
        if(effectSet.dissolveTarget != null && !effectSet.dissolveTarget.gameObject.activeSelf) return;

        for (int i = 0; i < effectSet.playParticles.Length; i++)
        {
            effectSet.playParticles[i].Play();
        }
        if(effectSet.dissolveTarget != null)
        {
            effectSet.dissolveTarget.StartDissolving();
        }
        StartCoroutine(HandleKnocking(effectSet));
        EZCameraShake.CameraShaker.Instance.ShakeOnce(effectSet.cameraShake, this.transform.position);
        EffectHandler.PlayCommonSoundEffectAtPosition(transform.position, effectSet.commonSoundData, amalCharacter);
    }

    private IEnumerator HandleKnocking(EffectSet effectSet)
    {
        int knocksLeft = 3;
        // This counter is shared across all waves. For example, with four entries of which one is
        // null, the first wave uses three, and the second wave uses the last one on its first
        // non-null body.
        int effectsCount = effectSet.knockRigidbodies.Length;

        while (knocksLeft > 0)
        {
            knocksLeft --;
            foreach (Rigidbody rigidBody in effectSet.knockRigidbodies)
            {
                if (rigidBody == null)
                {
                    continue;
                }
                if (effectsCount > 0)
                {
                    effectsCount -= 1;
                    Data_EnvironmentalData.EffectGroup effectGroup = EffectHandler.instance.GetEffectGroup(null, Data_EnvironmentalData.EffectType.StepUp);
                    if (effectGroup != null && effectGroup.effectParticleSystem != null)
                    {
                        GameObject go = GameObject.Instantiate(effectGroup.effectParticleSystem.gameObject);
                        go.transform.position = rigidBody.transform.position;
                        go.transform.parent = rigidBody.transform;
                        ParticleSystem ps = go.GetComponent<ParticleSystem>();
                        ps.Play();
                        // The spawned copy removes itself once its main duration has passed.
                        GameObject.Destroy(go, ps.main.duration);
                    }
                    // Turning off kinematic mode lets the explosion force below move the body.
                    rigidBody.isKinematic = false;
                }

                // Radius 10; the integer Random.Range gives an upward modifier from 1 to 4, picked
                // again for each body in each wave.
                rigidBody.AddExplosionForce(effectSet.knockForce, knockFromPoint.position, 10, Random.Range(1, 5), ForceMode.Impulse);
            }
            // Three waves in total, 0.1 seconds apart.
            yield return new WaitForSeconds(0.1f);
        }
    }

    [System.Serializable] private struct EffectSet
    {
        public ParticleSystem[] playParticles;
        [Space]
        public Effect_DissolvingChildrenHandler dissolveTarget;
        public Rigidbody[] knockRigidbodies;
        public float knockForce;
        [Space]
        public EZCameraShake.CameraShaker.ShakeParameters cameraShake;
        [Space]
        public EffectHandler.CommonSoundData commonSoundData;
    }
    [System.Serializable] private struct Shield 
    {
        public Gameplay_HitablePoint shieldHitable;
        public CharacterHandler attachCharacter;

        public Vector3 shield_position;
        public Vector3 shield_rotation;
        public Vector3 shield_scale;
    }
}
