/*
 * Runs named visual effect presets on a character, where each preset is an EffectData entry found
 * by its header string. PlayEffectName looks up the first entry with a matching header and applies
 * it in a fixed order: start particles, stop and clear particles, toggle objects, restart
 * animators and any animators linked to them, shake the camera, play a sound, and finally notify
 * onEffectName. StopEffectName and StopEffectParticles only halt that entry's play and additional
 * particles. The linkedAnimators table is shared by Start, PlayEffectData and the register
 * methods, and can be extended at runtime by index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharacterEffects : MonoBehaviour
{
    /// <summary>
    /// Pairs one source animator with the animators that replay whatever state PlayEffectData
    /// starts on the source.
    /// </summary>
    [Serializable]
    private class LinkedAnimator
    {
        public Animator sourceAnimator;
        public List<Animator> linkedAnimators = new List<Animator>();
    }
    /// <summary>
    /// One effect preset, matched by its header; any empty array or null field is skipped when the
    /// preset is played.
    /// </summary>
    [Serializable] public struct EffectData
    {
        [Serializable]
        public struct PlayAnimator
        {
            public Animator targetAnimator;
            [Tooltip("Play this state if it set to something. Otherwise, play the default stateToPlay.")]
            public string stateToPlay;
            [Tooltip("If checked, this animator's gameObject will be set to active on call and it's animator will be enabled.")]
            public bool setActive;
        }

        [SerializeField] private string header;
        public string getHeader { get { return header; } }

        public ParticleSystem playParticle;
        [Tooltip("This is a late addition to an already established system.")]
        public ParticleSystem[] additionalParticles;

        [Tooltip("Use this to force particles to stop play.")]
        public ParticleSystem[] stopParticles;

        [Tooltip("Use this to stop players from playing and kill every remaining destroy instantly.")]
        public ParticleSystem[] clearParticles;

        [Space]
        public GameObject[] enableGameObjects;
        public GameObject[] disableGameObjects;

        [Space]
        public PlayAnimator[] playAnimators;

        public EZCameraShake.CameraShaker.ShakeParameters cameraShake;
        public EffectHandler.CommonSoundData soundData;
    }


    /// <summary>
    /// Searched front to back, so when two entries share a header only the first is ever used.
    /// </summary>
    [SerializeField] private EffectData[] effectsData;

    [Space(20)]
    [SerializeField]
    [Tooltip("Used to pass an animator to all referenced animators.\nEXAMPLE: The player body limbs mimic the animation played over the chest.")] 
    private LinkedAnimator[] linkedAnimators;

    private CharacterGraphicHandler graphicHandler;

    public delegate void OnEffectName(EffectData effectData);
    /// <summary>
    /// Invoked as the last step of every play, including when no header matched and the data is
    /// default.
    /// </summary>
    public OnEffectName onEffectName;

    /// <summary>
    /// Every source and linked animator keeps its controller state when disabled, so effects that
    /// toggle their objects resume the same pose instead of resetting it.
    /// </summary>
    void Start()
    {
        graphicHandler = GetComponent<CharacterGraphicHandler>();

        if (linkedAnimators.Length > 0)
        {
            foreach(var relayAnimator in linkedAnimators)
            {
                relayAnimator.sourceAnimator.keepAnimatorControllerStateOnDisable = true;
                foreach(var animator in relayAnimator.linkedAnimators)
                {
                    animator.keepAnimatorControllerStateOnDisable = true;
                }
            }
        }
    }
    /// <summary>
    /// Same as PlayEffectName, kept as a second entry point with the same argument.
    /// </summary>
    public void EffectName(string headerName)
    {
        PlayEffectName(headerName);
    }

    public void PlayEffectName(string headerName)
    {
        PlayEffectData(GetEffectData(headerName));
    }

    /// <summary>
    /// Uses Unity's default Stop, so emission ends but live particles finish their lifetime;
    /// stopParticles, clearParticles, objects and animators are not touched.
    /// </summary>
    public void StopEffectName(string headerName)
    {
        EffectData effectData = GetEffectData(headerName);

        if (effectData.playParticle != null)
        {
            effectData.playParticle.Stop();
        }
        if (effectData.additionalParticles != null && effectData.additionalParticles.Length > 0)
        {
            foreach (ParticleSystem ps in effectData.additionalParticles)
            {
                ps.Stop();
            }
        }
    }

    /// <summary>
    /// Returns a struct copy, so editing the result does not change the stored preset.
    /// </summary>
    public EffectData GetEffectData(string headerName)
    {
        foreach(EffectData effectData in effectsData)
        {
            if (effectData.getHeader == headerName)
                return effectData;
        }

        // No match yields a default EffectData whose references and arrays are null, so playing it
        // changes nothing except invoking onEffectName.
        return new EffectData();
    }
    /// <summary>
    /// With instantlyClear false, emission stops and existing particles fade out; with true they
    /// are removed at once, children included in both cases.
    /// </summary>
    public void StopEffectParticles(string headerName, bool instantlyClear = false)
    {
        foreach(EffectData effectData in effectsData)
        {
            if (effectData.getHeader == headerName)
            {
                if (effectData.playParticle != null)
                {
                    effectData.playParticle.Stop(true,
                        instantlyClear ? ParticleSystemStopBehavior.StopEmittingAndClear : ParticleSystemStopBehavior.StopEmitting);
                }
                if (effectData.additionalParticles.Length > 0)
                {
                    foreach(ParticleSystem particle in effectData.additionalParticles)
                    {
                        particle.Stop(true, 
                            instantlyClear ? ParticleSystemStopBehavior.StopEmittingAndClear : ParticleSystemStopBehavior.StopEmitting);
                    }
                }
                return;
            }
        }
        return;
    }

    /// <summary>
    /// Steps run in order, so a system listed under both playParticle and stopParticles ends up
    /// stopped, and an object in both enable and disable lists ends inactive.
    /// </summary>
    private void PlayEffectData(EffectData effectData)
    {
        if (effectData.playParticle != null)
        {
            effectData.playParticle.Play();
        }
        if (effectData.additionalParticles != null && effectData.additionalParticles.Length > 0)
        {
            foreach (ParticleSystem particle in effectData.additionalParticles)
            {
                particle.Play();
            }
        }
        if (effectData.stopParticles != null && effectData.stopParticles.Length > 0)
        {
            foreach(ParticleSystem particle in effectData.stopParticles)
            {
                // The true argument also stops child systems, using the default stop-emitting
                // behavior.
                particle.Stop(true);
            }
        }
        if (effectData.clearParticles != null && effectData.clearParticles.Length > 0)
        {
            foreach(ParticleSystem particle in effectData.clearParticles)
            {
                // Unlike stopParticles, live particles vanish immediately.
                particle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }

        if (effectData.enableGameObjects != null && effectData.enableGameObjects.Length > 0)
        {
            foreach(GameObject go in effectData.enableGameObjects)
            {
                go.SetActive(true);
            }
        }
        if (effectData.disableGameObjects != null && effectData.disableGameObjects.Length > 0)
        {
            foreach (GameObject go in effectData.disableGameObjects)
            {
                go.SetActive(false);
            }
        }

        // Entries with no animator are skipped without stopping the loop.
        if (effectData.playAnimators != null && effectData.playAnimators.Length > 0)
        {
            foreach(EffectData.PlayAnimator pa in effectData.playAnimators)
            {
                if (pa.targetAnimator == null)
                    continue;

                if (pa.setActive)
                {
                    if (pa.targetAnimator.gameObject.activeSelf == false)
                        pa.targetAnimator.gameObject.SetActive(true);
                    if (pa.targetAnimator.enabled == false)
                        pa.targetAnimator.enabled = true;
                }
                // Restarts the state on layer 0 from normalized time 0, so replaying the same
                // effect always begins the animation again.
                pa.targetAnimator.Play(pa.stateToPlay, 0, 0f);

                // Every link entry whose source is this animator forwards the same state name,
                // restarting it from the beginning as well.
                if (linkedAnimators.Length > 0)
                {
                    foreach(LinkedAnimator linkedAnimator in linkedAnimators)
                    {
                        if (linkedAnimator.sourceAnimator == pa.targetAnimator)
                        {
                            foreach (Animator animator in linkedAnimator.linkedAnimators)
                            {
                                // Linked animators whose objects are inactive are skipped, so they
                                // do not follow this play.
                                if (animator.gameObject.activeSelf)
                                {
                                    if (pa.setActive)
                                    {
                                        if (animator.gameObject.activeSelf == false)
                                            animator.gameObject.SetActive(true);
                                        if (animator.enabled == false)
                                            animator.enabled = true;
                                    }
                                    animator.Play(pa.stateToPlay, 0, 0f);
                                }
                            }
                        }
                    }
                }
            }
        }

        if (effectData.cameraShake != null)
        {
            // Shakes at this character's position with no preset.
            EZCameraShake.CameraShaker.Instance.ShakeOnce(effectData.cameraShake, transform.position, false, GlobalParameters.CameraShakeParameters.ShakePreset.None);
        }

        if (effectData.soundData != null)
        {
            // The character handler is passed only when a CharacterGraphicHandler was found on
            // this object in Start; otherwise null is passed.
            EffectHandler.PlayCommonSoundEffectAtPosition(transform.position, effectData.soundData, graphicHandler != null ? graphicHandler.getCharacterHandler : null);
        }

        onEffectName?.Invoke(effectData);
    }

    /// <summary>
    /// An index outside the array is ignored; adding the same animator twice makes it play twice
    /// per effect.
    /// </summary>
    public void RegisterNewAnimatorLink(int index, Animator newLink)
    {
        if (index < 0 || index >= linkedAnimators.Length)
            return;

        linkedAnimators[index].linkedAnimators.Add(newLink);
    }
    /// <summary>
    /// Removes only the first occurrence, and an out-of-range index or absent animator does
    /// nothing.
    /// </summary>
    public void UnregisterAnimatorLink(int index, Animator newLink)
    {
        if (index < 0 || index >= linkedAnimators.Length)
            return;

        linkedAnimators[index].linkedAnimators.Remove(newLink);
    }
}
