/*
 * Plays a looping clip while an animator state is active, with optional fade in and out. On the
 * first state entry it builds an AudioSource object under the animator's grandparent and keeps it
 * for later entries. Fades run as coroutines on the character's CharacterGraphicHandler, because a
 * StateMachineBehaviour cannot start coroutines itself. The running coroutine is kept in a field
 * so that entering or exiting the state mid-fade can stop it and start a fade the other way from
 * the current volume.
 */
using UnityEngine;

public class AB_LoopSound : StateMachineBehaviour
{
    [SerializeField] private AudioClip loopClip;
    [SerializeField] private float volume = 0.3f;
    [SerializeField] private float pitch = 1f; 
    [SerializeField] [Tooltip("Set to 0 for instant fading.")] private float fadeTime;

    [SerializeField] [Tooltip("From how far can the camera hear this sound.")] private Vector2 distance = new Vector2(3, 6);
    
    /// <summary>
    /// Fade in progress, or null when none is running; a non-null value on enter means the new fade
    /// starts from the current volume.
    /// </summary>
    Coroutine updateVolumeRoutine;
    
    AudioSource loopSource;
    CharacterGraphicHandler graphicHandler;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The source is built once and reused on every later entry into this state.
        if (loopSource == null)
        {
            Transform ownerRoot = animator.transform.parent.parent;
            GameObject sourceObject = new GameObject("Loop Source: " + loopClip.name);
            sourceObject.transform.parent = ownerRoot;
            // Placed at the owner's x and y with a fixed z of -15.
            sourceObject.transform.position = new Vector3(ownerRoot.position.x, ownerRoot.position.y, -15);
            loopSource = sourceObject.AddComponent<AudioSource>();
            loopSource.clip = loopClip;
            loopSource.outputAudioMixerGroup = GlobalParameters.instance.getSoundParameters.getEffectsMixerGroup;
            loopSource.volume = volume;
            loopSource.pitch = pitch;
            // Fully 3D sound, so with linear rolloff the volume falls from full at distance.x to
            // silent at distance.y.
            loopSource.spatialBlend = 1;
            loopSource.spread = 120;
            loopSource.rolloffMode = AudioRolloffMode.Linear;
            loopSource.minDistance = distance.x;
            loopSource.maxDistance = distance.y;
            graphicHandler = animator.GetComponent<CharacterGraphicHandler>();
        }

        if (fadeTime > 0)
        {
            if (updateVolumeRoutine != null)
            {
                graphicHandler.StopCoroutine(updateVolumeRoutine);
            }
            else
            {
                // Starts from silence only when no fade is running, so a fade-out cut short
                // resumes upward without a jump.
                loopSource.volume = 0;
            }
            updateVolumeRoutine = graphicHandler.StartCoroutine(HandleAudioFading(volume));
        }

        if (!loopSource.isPlaying)
        {
            loopSource.Play();
        }
    }

    System.Collections.IEnumerator HandleAudioFading(float targetVolume)
    {
        while(loopSource.volume != targetVolume)
        {
            // Each step is a fixed share of the configured volume, so a full fade takes fadeTime
            // seconds; for example, volume 0.3 and fadeTime 0.5 gives 0.6 per second.
            loopSource.volume = Mathf.MoveTowards(loopSource.volume, targetVolume, volume / fadeTime * Time.deltaTime);
            yield return null;
        }

        // The source is stopped only after a fade-out has reached silence.
        if (targetVolume == 0)
        {
            loopSource.Stop();
        }

        updateVolumeRoutine = null;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (fadeTime > 0)
        {
            if (updateVolumeRoutine != null)
            {
                graphicHandler.StopCoroutine(updateVolumeRoutine);
            }
            // Fades to zero, and HandleAudioFading stops the source once the volume reaches zero.
            updateVolumeRoutine = graphicHandler.StartCoroutine(HandleAudioFading(0));
        }
        else
        {
            loopSource.Stop();
        }
    }
}
