/*
 * Central scene service for visual and audio effects: a fixed pool of one-shot audio channels,
 * particle effects picked by ground material, character combat effects, hit particles, lightning
 * bolts, hint markers, a looping pull sound and a breath wave. Awake stores the static instance,
 * creates one shared particle system per environmental effect group loaded from Resources, and
 * builds the audio pool, so the static helpers and pooled playback work only after Awake has run.
 * Every sound request passes through PlayCommonSoundEffectAtPoint. That method resolves profile
 * redirection and delay, applies probability and cooldown gating, and then takes free pool
 * channels through PlayClipOnPoint. Update fades the pull sound in and out. The shared state is
 * the audioSources pool, the per-sound lastReproductionTime table and the environmentalData list.
 */
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;

public class EffectHandler : MonoBehaviour
{
    /// <summary>
    /// Each Awake overwrites this, so the handler that woke last is the one used. The static
    /// wrappers dereference it without a null check.
    /// </summary>
    public static EffectHandler instance = null;

    [SerializeField]
    private bool mainMenuHandler = false;

    [Space, SerializeField]
    private int audioChannelsAmount = 50;

    [Space(20), SerializeField]
    private GameObject hitEffectPrefab = null;
    [SerializeField]
    private GameObject lightningPrefab = null;
    [SerializeField]
    private CommonSoundData hitSound = null;
    [SerializeField]
    private CommonSoundData hitHyperArmorSound = null;
    [SerializeField]
    private CommonSoundData lightningSound = null;
    public CommonSoundData getHitHyperArmorSound => hitHyperArmorSound;

    /// <summary>
    /// For AbsorbManager script
    /// </summary>
    [SerializeField]
    private Transform absorbRadiusMarker = null;
    [SerializeField]
    private Transform absorbNotTargetedGraphic = null;
    [SerializeField]
    private Transform absorbTargetedGraphic = null;
    [SerializeField]
    private Transform absorbCursorMarker = null;
    [SerializeField]
    private Transform absorbDirectionMarker = null;
    [SerializeField]
    private Transform absorbDistanceMarker = null;
    [SerializeField]
    private GameObject[] absorbGraphics_off = null;
    [SerializeField]
    private GameObject[] absorbGraphics_on = null;
    [SerializeField]
    private Transform absorbMarkersCarrier = null;
    [SerializeField]
    private LineRenderer absorbLineTargeting = null;
    [SerializeField]
    private LineRenderer absorbLineDirection = null;
    [SerializeField]
    private ParticleSystem absorbMainTargetIndicatorPS = null;
    [SerializeField]
    private ParticleSystem absorbMainTargetUnleashPS = null;
    /// <summary>
    /// Read-only accessors, so other scripts can use these scene references but cannot reassign
    /// them.
    /// </summary>
    public Transform getAbsorbRadiusMarker => absorbRadiusMarker;
    public Transform getAbsorbNotTargetedGraphic => absorbNotTargetedGraphic;
    public Transform getAbsorbTargetedGraphic => absorbTargetedGraphic;
    public Transform getAbsorbCursorMarker => absorbCursorMarker;
    public Transform getAbsorbDirectionMarker => absorbDirectionMarker;
    public Transform getAbsorbDistanceMarker => absorbDistanceMarker;
    public GameObject[] getAbsorbGraphics_off => absorbGraphics_off;
    public GameObject[] getAbsorbGraphics_on => absorbGraphics_on;
    public Transform getAbsorbMarkersCarrier => absorbMarkersCarrier;
    public LineRenderer getAbsorbLineTargeting => absorbLineTargeting;
    public LineRenderer getAbsorbLineDirection => absorbLineDirection;
    public ParticleSystem getAbsorbMainTargetIndicatorPS => absorbMainTargetIndicatorPS;
    public ParticleSystem getAbsorbMainTargetUnleashPS => absorbMainTargetUnleashPS;

    /// <summary>
    /// For EffectsCarrier script
    /// </summary>
    [Space]
    [SerializeField]
    private Transform projectilesCarrier = null;
    [SerializeField]
    private Transform miscCarrier = null;
    [SerializeField]
    private ParticleSystem hitParticles = null;
    [SerializeField]
    private ParticleSystem hitParticles_heavy = null;
    [SerializeField]
    private GameObject hintPS_unparryable = null;
    [SerializeField]
    private GameObject hintPS_pullable = null;
    [SerializeField]
    private AudioSource pullableAudioSource = null;

    public Transform getProjectilesCarrier => projectilesCarrier;
    public Transform getMiscCarrier => miscCarrier;

    /// <summary>
    /// For other scripts
    /// </summary>
    [Space]
    [SerializeField]
    private ParticleSystem breathWavePS = null;
    /// <summary>
    /// Kept so that a new PlayBreathWave call can stop a wave that is still moving.
    /// BreathWaveRoutine clears it when the wave arrives.
    /// </summary>
    private Coroutine breathWaveRoutine = null;

    // Global variables
    private bool isPullSoundEnabled = false;
    /// <summary>
    /// Taken from the source's inspector volume in Awake, before HandlePullSound first changes it,
    /// and used as the fade-in target. It stays 0 on a main menu handler.
    /// </summary>
    private float pullSoundVolume; // Maximum volume for pullable sound
    /// <summary>
    /// Filled once by InitAudioSources. PlayClipOnPoint, SetAudioPause and
    /// StopAllCurrentAudioSources all iterate it, so they need Awake to have run first.
    /// </summary>
    private AudioSource[] audioSources;
    /// <summary>
    /// Cached from Camera.main in Awake. It is used for the z coordinate of pooled sources, for the
    /// distance-based cutoff and as the play point for menu sounds.
    /// </summary>
    private Transform cameraTransform;


    /// <summary>
    /// Assets in Resources load order. GetEffectGroup scans them in this order and stops at the
    /// first match.
    /// </summary>
    private List<Data_EnvironmentalData> environmentalData = new List<Data_EnvironmentalData>();
    private void Awake()
    {
        instance = this;
        // Camera.main must already exist when this handler wakes, or this line throws.
        cameraTransform = UnityEngine.Camera.main.transform;

        // Holds one instance per effect group. That instance is shared by every later call for the
        // group, so two overlapping calls move and restart the same particle system.
        GameObject effectsCarrier = new GameObject("Environmental Effects Carrier");
        effectsCarrier.transform.position = transform.position;
        effectsCarrier.transform.parent = transform;
        Data_EnvironmentalData[] environmentalDatas = Resources.LoadAll<Data_EnvironmentalData>("Mechanics/Environmental Data");
        foreach(Data_EnvironmentalData d in environmentalDatas)
        {
            if(d != null)
            {
                environmentalData.Add(d);
                foreach(Data_EnvironmentalData.EffectGroup g in d.getEffects)
                {
                    if(g.getEffectPrefab != null)
                    {
                        GameObject obj = GameObject.Instantiate(g.getEffectPrefab, effectsCarrier.transform.position, Quaternion.identity);
                        obj.transform.parent = effectsCarrier.transform;
                        // Stored on the group object that GetEffectGroup later returns. It stays
                        // null when the prefab has no ParticleSystem on its root.
                        g.effectParticleSystem = obj.GetComponent<ParticleSystem>();
                    }
                }
            }
        }

        if (!mainMenuHandler)
            pullSoundVolume = pullableAudioSource.volume;

        // Must complete before any sound is played, because every pooled playback path walks
        // audioSources.
        InitAudioSources();

        // Subscribed only if a LevelManager exists when this handler wakes.
        if (LevelManager.instance != null)
            LevelManager.instance.onReloadGame += OnGameReload;
    }

    private void Update()
    {
        if (mainMenuHandler) return;

        // Handlers
        HandlePullSound();
    }

    private void OnGameReload()
    {
        // Destroy takes effect at the end of the frame, so the children stay enumerable while this
        // loop removes them.
        foreach(Transform projectile in projectilesCarrier)
        {
            Destroy(projectile.gameObject);
        }
    }

    /// <summary>
    /// Runs every frame outside the menu. While enabled, a stopped source restarts at volume 0 and
    /// rises by 1 per second. While disabled, the volume falls by 2 per second. For example, with a
    /// target of 0.6 the fade-in takes 0.6 s and the fade-out takes 0.3 s.
    /// </summary>
    void HandlePullSound()
    {
        if(isPullSoundEnabled)
        {
            if (!pullableAudioSource.isPlaying)
            {
                pullableAudioSource.volume = 0;
                pullableAudioSource.Play();
            }
            if (pullableAudioSource.volume != pullSoundVolume)
            {
                pullableAudioSource.volume = Mathf.MoveTowards(pullableAudioSource.volume, pullSoundVolume, 1 * Time.deltaTime);
            }
        }
        else
        {
            if(pullableAudioSource.volume != 0)
            {
                pullableAudioSource.volume = Mathf.MoveTowards(pullableAudioSource.volume, 0, 2 * Time.deltaTime);
                // The source is stopped only once the volume is exactly 0, so the fade-out is
                // heard in full and a restart begins from silence.
                if(pullableAudioSource.volume == 0)
                {
                    pullableAudioSource.Stop();
                }
            }
        }
    }

    /// <summary>
    /// Builds the pool under a child carrier with linear 3D rolloff. PlayClipOnPoint overrides the
    /// blend, spread and distances on each play, so these values are only starting defaults.
    /// </summary>
    void InitAudioSources()
    {
        GameObject temp = new GameObject("Audio Sources Carrier");
        Transform audioSourcesCarrier = temp.transform;
        audioSourcesCarrier.transform.parent = transform;

        audioSources = new AudioSource[audioChannelsAmount];
        for (int i = 0; i < audioChannelsAmount; i++)
        {
            GameObject AS_obj = new GameObject("AudioSource Carrier " + i);
            AS_obj.transform.parent = audioSourcesCarrier;
            audioSources[i] = AS_obj.AddComponent<AudioSource>();

            // Can be changed on the fly
            audioSources[i].rolloffMode = AudioRolloffMode.Linear;
            audioSources[i].spatialBlend = 1; // Full 3D
            audioSources[i].spread = 120;
            audioSources[i].dopplerLevel = .1f;
        }
    }


    /// <summary>
    /// Reuses two single particle systems instead of spawning new ones, so a second hit of the same
    /// weight moves the effect away from the first one. The point is shifted one unit along
    /// negative z, and Play(true) also starts child systems.
    /// </summary>
    public void PlayHitEffect(Vector3 position, bool isHeavy = false)
    {
        if (isHeavy)
        {
            hitParticles_heavy.transform.position = position - Vector3.forward;
            hitParticles_heavy.Play(true);
        }
        else
        {
            hitParticles.transform.position = position - Vector3.forward;
            hitParticles.Play(true);
        }
    }
    /// <summary>
    /// A null material matches the first data entry that has no ground material. Otherwise the
    /// material names are compared after stripping " (Instance)" from the runtime copy, so "Stone
    /// (Instance)" matches an asset named "Stone". Within the matched data, the first group with
    /// the requested type wins. The result is null when no data or no group matches.
    /// </summary>
    public Data_EnvironmentalData.EffectGroup GetEffectGroup(PhysicMaterial groundMaterial, Data_EnvironmentalData.EffectType effectType)
    {
        Data_EnvironmentalData data = null;
        foreach (Data_EnvironmentalData d in environmentalData)
        {
            if (d.groundMaterial == null && groundMaterial == null)
            {
                data = d;
                break;
            }
            if (d.groundMaterial != null && groundMaterial != null)
            {
                if (d.groundMaterial.name == groundMaterial.name.Replace(" (Instance)", ""))
                {
                    data = d;
                    break;
                }
            }
        }
        if (data == null)
            return null;

        foreach (Data_EnvironmentalData.EffectGroup g in data.getEffects)
        {
            if (g.getEffectType == effectType)
                return g;
        }
        return null;
    }
    /// <summary>
    /// Normalizes the material, finds the group, shakes the camera, moves and plays the group's
    /// shared particle system, and plays its sound. Returns that shared system, which may be null,
    /// or null when no group matched.
    /// </summary>
    public ParticleSystem PlayEnvironmentalEffect(PhysicMaterial groundMaterial, Data_EnvironmentalData.EffectType effectType, Vector3 targetPosition)
    {
        if (groundMaterial != null)
        {
            // Default material has a similar name, which we don't want
            if (groundMaterial.name == "Default (Instance)" || groundMaterial.name == "Friction (Instance)")
                groundMaterial = null;
        }
        Data_EnvironmentalData.EffectGroup effect = GetEffectGroup(groundMaterial, effectType);
        if (effect == null)
            return null;

        ParticleSystem targetEffect = effect.effectParticleSystem;
        // The shake and the sound are still triggered when the group has no particle system.
        EZCameraShake.CameraShaker.Instance.ShakeOnce(effect.getShake, targetPosition);
        if (targetEffect != null)
        {
            targetEffect.transform.position = targetPosition;
            targetEffect.Play();
        }
        if (effect.getAudioData != null)
        {
            PlayCommonSoundEffectAtPoint(targetPosition, effect.getAudioData);
        }
        return targetEffect;
    }
    /// <summary>
    /// Static shortcut that discards the returned particle system.
    /// </summary>
    public static void PlayEnvironmentalEffectAtPosition(PhysicMaterial groundMaterial, Data_EnvironmentalData.EffectType effectType, Vector3 targetPosition)
    {
        instance.PlayEnvironmentalEffect(groundMaterial, effectType, targetPosition);
    }


    /// <summary>
    /// Returns the pool source used, or null when the point is more than 60 m from the main camera
    /// or every channel is busy. The first channel found not playing is reused.
    /// </summary>
    private AudioSource PlayClipOnPoint(Vector3 point, AudioClip clip, float volume, float pitch, Vector2 distance, bool is3D, UnityEngine.Audio.AudioMixerGroup targetMixer = null)
    {
        // If more than 60m away, don't bother
        if (Vector3.Distance(point, Camera.main.transform.position) > 60f)
        {
            return null;
        }

        AudioSource targetAudioSource = null;
        foreach (AudioSource a in audioSources)
        {
            if (!a.isPlaying)
            {
                targetAudioSource = a;
                break;
            }
        }
        // Every channel is in use, so this sound is silently dropped.
        if (targetAudioSource == null)
            return null;

        if (targetMixer == null)
        {
            targetMixer = GlobalParameters.instance.getSoundParameters.getEffectsMixerGroup;
        }
        targetAudioSource.outputAudioMixerGroup = targetMixer;


        // The source takes the camera's z, so 3D attenuation depends only on the x/y distance from
        // the camera.
        targetAudioSource.transform.position = new Vector3(point.x, point.y, cameraTransform.position.z);

        targetAudioSource.clip = clip;
        targetAudioSource.volume = volume;
        targetAudioSource.pitch = pitch;
        targetAudioSource.minDistance = distance.x;
        targetAudioSource.maxDistance = distance.y;
        targetAudioSource.spatialBlend = is3D ? 1 : 0;

        // For 2D sounds the spread widens and both distances are set to 9000, which overrides the
        // distance passed in.
        if (is3D)
            targetAudioSource.spread = 120;
        else
        {
            targetAudioSource.spread = 180;
            targetAudioSource.maxDistance = 9000f;
            targetAudioSource.minDistance = 9000f;
        }

        targetAudioSource.Play();

        return targetAudioSource;
    }

    /// <summary>
    /// Covers only the pull source and the pooled channels. Effects playing audio from their own
    /// prefabs are untouched.
    /// </summary>
    public void SetAudioPause(bool toPause)
    {
        if (toPause)
        {
            pullableAudioSource.Pause();
        }
        else
        {
            pullableAudioSource.UnPause();
        }
        foreach (AudioSource source in audioSources)
        {
            if (toPause)
            {
                source.Pause();
            }
            else
            {
                source.UnPause();
            }
        }
    }
    /// <summary>
    /// WaitForSeconds uses scaled time. The owner character is not passed on, so a delayed sound is
    /// never attached to a character.
    /// </summary>
    private IEnumerator PlayCommonSoundEffectAtPointDelayed(Vector3 point, CommonSoundData sound, float delayTime)
    {
        yield return new WaitForSeconds(delayTime);

        PlayCommonSoundEffectAtPoint(point, sound);
    }
    /// <summary>
    /// Uses the cached camera position as the play point, so the 2D distance to the camera is 0.
    /// </summary>
    public void PlayCommonSoundEffect(CommonSoundData sound, CharacterHandler ownerCharacter = null, float delayTime = 0f, bool canFollowup = true) // Mostly meant for menus
    {
        PlayCommonSoundEffectAtPoint(cameraTransform.position, sound, ownerCharacter, delayTime, canFollowup); // Might be buggy due to no respecting the DistanceBased setting
    }
    /// <summary>
    /// Last accepted play time of each sound asset, in unscaled seconds. Entries start at 0, so the
    /// first request passes once unscaledTime reaches minimumInterval. With an interval of 0.5 and
    /// a play at 10.0, a request at 10.3 is dropped and one at 10.6 plays.
    /// </summary>
    private Dictionary<CommonSoundData, float> lastReproductionTime = new Dictionary<CommonSoundData, float>();
    /// <summary>
    /// The steps run in order: profile redirection, with followup turned off to stop chaining; the
    /// delay, so gating is judged when the delayed call fires; frequency gating; the distance
    /// cutoff; and then the three clip groups, each on its own pool channel.
    /// </summary>
    public void PlayCommonSoundEffectAtPoint(Vector3 point, CommonSoundData sound, CharacterHandler ownerCharacter = null, float delayTime = 0f, bool canFollowup = true)
    {
        if(canFollowup && sound.getTargetProfile != null)
        {
            PlayCommonSoundEffectAtPoint(point, sound.getTargetProfile.getCommonSoundData, ownerCharacter, delayTime, false);
            return;
        }
        if (delayTime > 0)
        {
            StartCoroutine(PlayCommonSoundEffectAtPointDelayed(point, sound, delayTime));
            return;
        }

        switch (sound.getIntervalType)
        {
            case CommonSoundData.Frequency.Probability:
                // Random.value lies in [0, 1]. With a probability of 0.25 roughly a quarter of
                // requests play, and a probability of 1 always plays.
                if (UnityEngine.Random.value > sound.getProbability)
                    return;
                break;
            case CommonSoundData.Frequency.Cooldown:
                if (!lastReproductionTime.ContainsKey(sound))
                    lastReproductionTime.Add(sound, 0);

                if (Time.unscaledTime - lastReproductionTime[sound] < sound.getMinimumInterval)
                    return;
                else
                    lastReproductionTime[sound] = Time.unscaledTime;
                break;
            case CommonSoundData.Frequency.ProbabilityAndCooldown:
                if (!lastReproductionTime.ContainsKey(sound))
                    lastReproductionTime.Add(sound, 0);

                // A failed probability roll returns before the time is updated, so the cooldown
                // restarts only when the sound actually plays.
                if (UnityEngine.Random.value > sound.getProbability || Time.unscaledTime - lastReproductionTime[sound] < sound.getMinimumInterval)
                    return;
                else
                    lastReproductionTime[sound] = Time.unscaledTime;
                break;
            case CommonSoundData.Frequency.Constant:
                break;
        }

        // Applies only to 3D distance-based sounds. The x/y distance to the camera is compared
        // with the sound's maximum distance, distance.y.
        if (sound.getSpatialBlend == CommonSoundData.SpatialBlend.ThreeDimensional && sound.getDistanceBased)
        {
            if (Vector2.Distance(cameraTransform.position, point) > sound.getDistance.y)
                return;
        }


        AudioMixerGroup targetMixer = GlobalParameters.instance.getSoundParameters.getEffectsMixerGroup;
        // Declare a local Audiosource to attach to our character in case it loops
        AudioSource RelevantAudioSource = null; 
        
        // Random sound clip
        if (sound.getClips != null && sound.getClips.Length > 0)
        {
            int randomIndex = UnityEngine.Random.Range(0, sound.getClips.Length);
            // Each later play overwrites this, so the variable ends up holding whatever the last
            // PlayClipOnPoint call returned, including null.
            RelevantAudioSource = PlayClipOnPoint(
                point,
                sound.getClips[randomIndex],
                UnityEngine.Random.Range(sound.getVolumeRange.x, sound.getVolumeRange.y),
                UnityEngine.Random.Range(sound.getPitchRange.x, sound.getPitchRange.y),
                sound.getDistance,
                sound.getSpatialBlend == CommonSoundData.SpatialBlend.ThreeDimensional,
                targetMixer
            );
        }
        
        // More random clips (one from every pool)
        if(sound.getMoreRandomClips != null && sound.getMoreRandomClips.Length > 0)
        {
            foreach(CommonSoundData.MoreRandomClips moreRandomClips in sound.getMoreRandomClips)
            {
                // One random clip per pool. Each pool draws its own volume and pitch and takes its
                // own channel.
                if(moreRandomClips.clips.Length > 0)
                {
                    int randomIndex = UnityEngine.Random.Range(0, moreRandomClips.clips.Length);
                    RelevantAudioSource = PlayClipOnPoint(
                        point,
                        moreRandomClips.clips[randomIndex],
                        UnityEngine.Random.Range(sound.getVolumeRange.x, sound.getVolumeRange.y),
                        UnityEngine.Random.Range(sound.getPitchRange.x, sound.getPitchRange.y),
                        sound.getDistance,
                        sound.getSpatialBlend == CommonSoundData.SpatialBlend.ThreeDimensional,
                        targetMixer
                    );
                }
            }
        }
        
        // Constant clips (all of them)
        if (sound.getConstantClips != null && sound.getConstantClips.Length > 0)
        {
            // Every constant clip plays at once, each on a separate channel with its own random
            // volume and pitch.
            foreach(AudioClip clip in sound.getConstantClips)
            {
                // Check if the clip is null just in case
                if (clip == null)
                    continue;

                RelevantAudioSource = PlayClipOnPoint(
                    point,
                    clip,
                    UnityEngine.Random.Range(sound.getVolumeRange.x, sound.getVolumeRange.y),
                    UnityEngine.Random.Range(sound.getPitchRange.x, sound.getPitchRange.y),
                    sound.getDistance,
                    sound.getSpatialBlend == CommonSoundData.SpatialBlend.ThreeDimensional,
                    targetMixer
                );
            }
        }

        // If attached to a character, make sure that the Audiosource follows our character if looped
        if(RelevantAudioSource != null && RelevantAudioSource.clip != null && ownerCharacter != null)
        {
            ownerCharacter.AttachAudioSource(RelevantAudioSource);
        }
    }
    public static void PlayCommonSoundEffect(CommonSoundData sound)
    {
        instance.PlayCommonSoundEffect(sound, null, 0f, true);
    }
    public static void PlayCommonSoundEffectAtPosition(Vector3 point, CommonSoundData sound, CharacterHandler ownerCharacter = null)
    {
        instance.PlayCommonSoundEffectAtPoint(point, sound, ownerCharacter);
    }


    /// <summary>
    /// Points closer than 0.01 produce nothing. The bolt is parented to this handler, and the sound
    /// plays at the midpoint.
    /// </summary>
    public void LightningBetweenPoints(Vector3 position1, Vector3 position2)
    {
        if (Vector3.Distance(position1, position2) < .01f)
            return;

        GameObject bolt = Instantiate(lightningPrefab, position1, Quaternion.identity);
        bolt.transform.parent = transform;
        bolt.GetComponent<Effect_Lightning>().Play(position1, position2);
        PlayCommonSoundEffectAtPoint(Vector3.Lerp(position1, position2, 0.5f), lightningSound);
    }

    /// <summary>
    /// Works out where a character's effect starts. The override wins over the profile's origin,
    /// and WeaponTip falls back to InFront when there is no tip transform. A zero result from the
    /// character counts as no valid point when ground is required. Offsets are mirrored by the
    /// facing direction.
    /// </summary>
    public GameObject PlayCharacterCombatEffect(Profile_CombatEffect combatEffect, CharacterHandler caster, WeaponGraphicHandler triggeringWeapon = null, bool overrideOriginPoint = false, Data_AnimationEvent_Area.OriginPoint newOriginPoint = Data_AnimationEvent_Area.OriginPoint.Feet, bool dontRequireGround = false) // Not specific for projectiles
    {
        if(combatEffect == null)
            return null;

        bool requireGround = combatEffect.getRequiresGround;
        if(dontRequireGround)
        {
            requireGround = false;
        }
        Vector3 originPoint = Vector3.zero;
        Data_AnimationEvent_Area.OriginPoint e_originPoint = overrideOriginPoint ? newOriginPoint : combatEffect.getEffectOriginPoint;
        if(e_originPoint == Data_AnimationEvent_Area.OriginPoint.WeaponTip)
        {
            if(triggeringWeapon == null || triggeringWeapon.getWeaponTipTransform == null)
            {
                e_originPoint = Data_AnimationEvent_Area.OriginPoint.InFront;
            }
        }
        originPoint = caster.GetOriginPointVector(e_originPoint, requireGround, combatEffect.getGroundDistance);
        // Vector3.zero is read here as the caster finding no ground.
        if (requireGround && originPoint == Vector3.zero)
            return null;

        Transform parent = null;

        int dir = 1;
        if(combatEffect.getEffectPrefab != null)
        {
            Data_Character castCharData = caster.getCharacterData;
            if(castCharData != null) // Always included, but for safety check
            {
                // A facing value of 0 is treated as 1, which faces positive x.
                dir = caster.getFacingDirection != 0 ? caster.getFacingDirection : 1;
            }

            originPoint += new Vector3(combatEffect.getAdditionalOffset.x * dir, combatEffect.getAdditionalOffset.y, combatEffect.getAdditionalOffset.z);

            if (combatEffect.getOffsetByBasics && castCharData != null)
                originPoint += new Vector3(((castCharData.othersModule.characterWidth / 2f) + (caster.getWeaponReachRange / 2f)) * dir, castCharData.othersModule.characterHeight / 2f);

            if(combatEffect.getParentToSocket)
            {
                if (caster.HasGraphicSocket(combatEffect.getSocketName))
                {
                    parent = caster.GetGraphicSocket(combatEffect.getSocketName).getSocketTransform;
                }
            }
        }

        // applyOffset is false because the additional offset was already added above, and adding
        // it again would double it.
        return PlayCombatEffect(combatEffect, originPoint, parent, dir, false);
    }

    /// <summary>
    /// A point at exactly Vector3.zero is rejected, so no effect can play at the world origin.
    /// Shake, sound and shockwave still run when the profile has no prefab.
    /// </summary>
    public GameObject PlayCombatEffect(Profile_CombatEffect combatEffect, Vector3 point, Transform parent = null, int direction = 1, bool applyOffset = true) // Not specific for projectiles
    {
        if (combatEffect == null)
            return null;

        if (point == Vector3.zero)
            return null;


        GameObject createdEffect = null;
        if (combatEffect.getEffectPrefab)
        {
            createdEffect = GameObject.Instantiate(combatEffect.getEffectPrefab);
            createdEffect.transform.parent = parent != null ? parent : transform;
            createdEffect.transform.position = point;

            Vector3 offset = combatEffect.getAdditionalOffset;
            if (applyOffset && offset.magnitude > 0f)
                createdEffect.transform.position += new Vector3(offset.x * direction, offset.y, offset.z);

            // Set after parenting, so the scale is relative to the parent socket or this handler.
            createdEffect.transform.localScale = combatEffect.getScale;

            ParticleSystem effectPS = createdEffect.GetComponent<ParticleSystem>();
            // -1 keeps the prefab's own speeds. Otherwise the root and every child system get the
            // given speed, and the root is included again by GetComponentsInChildren.
            if (combatEffect.getParticlePlaybackSpeed != -1)
            {
                var ps = effectPS.main;
                ps.simulationSpeed = combatEffect.getParticlePlaybackSpeed;
                foreach (ParticleSystem eps in createdEffect.GetComponentsInChildren<ParticleSystem>())
                {
                    ps = eps.main;
                    ps.simulationSpeed = combatEffect.getParticlePlaybackSpeed;
                }
            }
            effectPS.Play();


            // A lifetime of -1 means the effect is destroyed after the root system's main
            // duration.
            Destroy(createdEffect, combatEffect.getParticleLifetime == -1 ? effectPS.main.duration : combatEffect.getParticleLifetime);
        }

        EZCameraShake.CameraShaker.Instance.ShakeOnce(combatEffect.getCameraShake, point);

        if (combatEffect.getCommonSoundData != null)
        {
            PlayCommonSoundEffectAtPosition(point, combatEffect.getCommonSoundData);
        }

        if (combatEffect.getCreateShockwave)
        {
            // A shockwave that does not depend on the effect always fires. One that depends on the
            // effect fires only when a prefab was spawned, and then starts at that instance's
            // position. Either way it is raised 0.5 units.
            if (!combatEffect.getIsEffectBasedShockwave || (combatEffect.getIsEffectBasedShockwave && createdEffect != null))
            {
                Vector3 shockwaveBasePos = point;
                if (createdEffect != null && combatEffect.getIsEffectBasedShockwave)
                {
                    shockwaveBasePos = createdEffect.transform.position;
                }

                shockwaveBasePos += Vector3.up * .5f;
                ShockwaveEffectHandler.instance.CreateShockwave(shockwaveBasePos, combatEffect.getShockwaveRadius, combatEffect.getShockwavePower);
            }
        }

        return createdEffect;
    }


    /// <summary>
    /// Only moves the source and raises the flag. The flag stays set until StopPullableSound, and
    /// the fading is done in HandlePullSound.
    /// </summary>
    public void PlayPullableSoundAtPoint(Vector2 point)
    {
        pullableAudioSource.transform.position = new Vector3(point.x, point.y, -15); // -15 to force sound from main camera
        isPullSoundEnabled = true;
    }
    public void StopPullableSound()
    {
        isPullSoundEnabled = false;
    }

    public enum HintEffect
    {
        Unparryable,
        Pullable
    }
    /// <summary>
    /// Anchors the hint to the Chest socket first, then to the Head socket, and otherwise to the
    /// root at 85 % of the character height. A height of 2 puts it 1.7 units up. The marker is
    /// scaled by the magnitude of randomScale times hintScaleMultiplier and is destroyed after 5
    /// seconds.
    /// </summary>
    public void PlayHintEffect(CharacterHandler character, HintEffect hintEffect)
    {
        Transform parent = null;
        Vector3 targetPos = Vector3.zero;
        if (character.getGraphicHandler.HasGraphicSocket("Chest"))
        {
            parent = character.getGraphicHandler.GetGraphicSocket("Chest").getSocketTransform;
            targetPos = character.getGraphicHandler.GetGraphicSocket("Chest").getSocketTransform.position;
        }
        else if (character.getGraphicHandler.HasGraphicSocket("Head"))
        {
            parent = character.getGraphicHandler.GetGraphicSocket("Head").getSocketTransform;
            targetPos = character.getGraphicHandler.GetGraphicSocket("Head").getSocketTransform.position;
        }
        else
        {
            parent = character.transform;
            targetPos = character.transform.position + Vector3.up * character.getCharacterData.othersModule.characterHeight * .85f;
        }


        GameObject ps_object = Instantiate((hintEffect ==  HintEffect.Unparryable ? hintPS_unparryable : hintPS_pullable).gameObject, targetPos, Quaternion.identity);
        ps_object.transform.localScale = Vector3.one * character.getCharacterData.othersModule.randomScale.magnitude * character.getCharacterData.othersModule.hintScaleMultiplier;
        // Assigning the parent through this property keeps the world position chosen above.
        ps_object.transform.parent = parent;
        ps_object.GetComponent<ParticleSystem>().Play();

        Destroy(ps_object, 5f);
    }

    /// <summary>
    /// A single shared system. Calling again restarts it from the new starting point.
    /// </summary>
    public void PlayBreathWave(Vector3 startingPoint)
    {
        breathWavePS.transform.position = startingPoint;
        if (breathWaveRoutine != null)
        {
            StopCoroutine(breathWaveRoutine);
        }
        breathWaveRoutine = StartCoroutine(BreathWaveRoutine());
    }
    private IEnumerator BreathWaveRoutine()
    {
        breathWavePS.Play();
        // Runs until the wave is within 0.1 of a point one unit above the player, moving 15 units
        // per second toward where the player is now. A still player 6 units away is reached in
        // about 0.4 s.
        while (Vector3.Distance(breathWavePS.transform.position, Character_CustomModule_PlayerController.playerCharacter.transform.position + Vector3.up) > .1f)
        {
            breathWavePS.transform.position = Vector3.MoveTowards(breathWavePS.transform.position, Character_CustomModule_PlayerController.playerCharacter.transform.position + Vector3.up, 15 * Time.deltaTime);

            yield return null;
        }
        breathWavePS.Stop();
        breathWaveRoutine = null;
    }

    /// <summary>
    /// Stops only the pooled channels. The pull source is left alone.
    /// </summary>
    public void StopAllCurrentAudioSources()
    {
        foreach(AudioSource source in audioSources)
        {
            if(source.isPlaying)
            {
                source.Stop();
            }
        }
    }


    /// <summary>
    /// Serializable description of one sound event, read by PlayCommonSoundEffectAtPoint. When
    /// targetProfile is set and followup is allowed, the profile's data is played instead of these
    /// fields.
    /// </summary>
    [Serializable]
    public class CommonSoundData
    {
        /// <summary>
        /// Lets previously saved data stored under the old field name load into this field.
        /// </summary>
        [FormerlySerializedAs("TEMP_usingSoundEvent"), SerializeField]
        private Profile_SoundEffect targetProfile = null;

        [SerializeField]
        private float minimumInterval = 0f; // Only if interval type is picked.

        [SerializeField]
        private AudioClip[] clips = null;

        [SerializeField, Tooltip("A random clip will be played from every pool within this array.")]
        private MoreRandomClips[] moreRandomClips = null;

        [Space, SerializeField]
        private AudioClip[] constantClips = null;

        [Space, SerializeField]
        private SpatialBlend spatialBlend = SpatialBlend.ThreeDimensional;

        [SerializeField, Tooltip("If checked, this effect wont play if further away than the distance limit.")]
        private bool distanceBased = false;

        [Space, SerializeField]
        private Frequency intervalType = Frequency.Constant;

        /// <summary>
        /// Compared with Random.value, so 1 always passes and 0 passes only when the roll is
        /// exactly 0.
        /// </summary>
        [SerializeField]
        private float probability = 1;

        [Space(20), SerializeField]
        private Vector2 volumeRange = new Vector2(1f, 1f);

        [SerializeField]
        private Vector2 pitchRange = new Vector2(1f, 1f);

        // x = Min, y = Max
        [SerializeField, Tooltip("From how far can the camera hear this sound.")]
        private Vector2 distance = new Vector2(3f, 6f); // Only if SpatialBlend is 3D


        public Profile_SoundEffect getTargetProfile => targetProfile;
        public Frequency getIntervalType => intervalType;
        public float getProbability => probability;
        /// <summary>
        /// True for the interval types that read probability.
        /// </summary>
        private bool ShowProbabilityParam => intervalType == Frequency.Probability || 
                                             intervalType == Frequency.ProbabilityAndCooldown;
        public float getMinimumInterval => minimumInterval;
        /// <summary>
        /// True for the interval types that read minimumInterval.
        /// </summary>
        private bool ShowIntervalParam => intervalType == Frequency.Cooldown || 
                                          intervalType == Frequency.ProbabilityAndCooldown;

        /// <summary>
        /// A null array is returned as an empty one. Only getMoreRandomClips can still return null.
        /// </summary>
        public AudioClip[] getClips => clips == null ? new AudioClip[0] : clips;
        public MoreRandomClips[] getMoreRandomClips => moreRandomClips;
        public AudioClip[] getConstantClips => constantClips == null ? new AudioClip[0] : constantClips;
        public Vector2 getVolumeRange => volumeRange;
        public Vector2 getPitchRange => pitchRange;
        public SpatialBlend getSpatialBlend => spatialBlend;
        public Vector2 getDistance => distance;
        public bool getDistanceBased => distanceBased;

        #region Logic

        private bool usingProfile => targetProfile != null;

        public CommonSoundData()
        {
            probability = 1; // Constructor isn't always used for class when default values
            volumeRange = new Vector2(1, 1);
            pitchRange = new Vector2(1f, 1f);
        }

        /// <summary>
        /// Plays at the player's position, and does nothing while no player character exists.
        /// </summary>
        public void Play()
        {
            if (Character_CustomModule_PlayerController.playerCharacter == null)
                return;

            EffectHandler.instance.PlayCommonSoundEffectAtPoint(Character_CustomModule_PlayerController.playerCharacter.transform.position, this);
        }
        /// <summary>
        /// Replaces the array reference, so later plays use the new set.
        /// </summary>
        public void SetConstantClip(AudioClip[] clips)
        {
            constantClips = clips;
        }
        #endregion

        #region Structs and enums

        public enum SpatialBlend
        {
            ThreeDimensional,
            TwoDimensional
        }
        /// <summary>
        /// Constant skips every gate. The other values gate by a random roll, by minimumInterval,
        /// or by both.
        /// </summary>
        public enum Frequency
        {
            Probability,
            Cooldown,
            ProbabilityAndCooldown,
            Constant
        }

        [Serializable]
        public struct MoreRandomClips
        {
            /// <summary>
            /// Exactly one clip from this array is picked each time the sound plays.
            /// </summary>
            public AudioClip[] clips;
        }
        #endregion
    }
}
