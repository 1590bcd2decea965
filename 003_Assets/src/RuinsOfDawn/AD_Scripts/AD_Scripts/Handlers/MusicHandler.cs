using UnityEngine;

// Simple handler to handle the music and its noises. Needs the two audio sources to work
public class MusicHandler : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one referenced.
    /// </summary>
    public static MusicHandler instance;

    #region Variables
    [Space]
    [SerializeField] AudioSource musicSourceLoop;
    [SerializeField] AudioSource musicSourceAdditional;
    [SerializeField] float turnDownSpeed = 2f;
    [SerializeField] float turnUpSpeed = 0.2f;
    [SerializeField] float fadeInSpeed = 0.1f;
    [SerializeField] float fadeOutSpeed = 0.2f;
    public float volumeChangeSpeedMultiplier = 1f;
    
    private MusicData defaultMusicData = new MusicData();
    private MusicData queuedMusicData = new MusicData();
    private bool fadeAdditionalSourceOut = true;

    private CharacterHandler playerCharacter;

    private bool isMusicPlaying;
    private bool isGamePaused;
    
    private float musicBaseVolume;
    private float musicTargetVolume;
    private float volumeChangeSpeed = 0f;
    
    private bool queuedMusicIsDefault;
    
    private AudioClip closerMusic;
    #endregion
    
    #region Initializing
    private void Awake() 
    { 
        instance = this; 
        StartCoroutine (Init());
    }

    private System.Collections.IEnumerator Init()
    {
        // Polls every frame because the player controller may not exist yet during this Awake.
        while (Character_CustomModule_PlayerController.instance == null)
        {
            yield return null;
        }

        playerCharacter = Character_CustomModule_PlayerController.playerCharacter; 
        playerCharacter.getDelegates.delegate_onDeath += StopMusicOnPlayerDeath;
        Character_CustomModule_Player_Parry.instance.delegate_onParryStart += OnPlayerParryStart;
        Character_CustomModule_Player_Parry.instance.delegate_onParryRelease += OnPlayerParryRelease;
        GUI_ControlPanel.instance.delegate_onGamePause += OnGamePause;
    }

    private void OnDestroy()
    {
        Character_CustomModule_Player_Parry.instance.delegate_onParryStart -= OnPlayerParryStart;
        Character_CustomModule_Player_Parry.instance.delegate_onParryRelease -= OnPlayerParryRelease;
    }
    #endregion

    private float prepauseLoopVol;
    private float prepauseAddVol;

    private void OnGamePause(bool isPaused)
    {
        if(musicSourceLoop == null || musicSourceAdditional == null)
        {
            return;
        }

        isGamePaused = isPaused;

        //looping music is turned down instead of paused
        if(isPaused)
        {
            if(musicSourceLoop.loop)
            {
                // Saved so unpausing restores the exact pre-pause volumes. 0.2 keeps looping music
                // at 20% while paused.
                prepauseLoopVol = musicSourceLoop.volume;
                prepauseAddVol = musicSourceAdditional.volume;

                musicSourceLoop.volume *= 0.2f;
                musicSourceAdditional.volume *= 0.2f;
            }
            else
            {
                musicSourceAdditional.Pause();
                musicSourceLoop.Pause();
            }
        }
        else
        {
            // need to check LOOP since the ADDITIONAL is already fading out and will ALWAYS have it's volume adjusted from the beginning of the clips
            // and may cause it to fade out very quickly
            if (musicSourceLoop.loop)
            {
                musicSourceLoop.volume = prepauseLoopVol;
                musicSourceAdditional.volume = prepauseAddVol;
            }
            else
            {
                musicSourceAdditional.UnPause();
                musicSourceLoop.UnPause();
            }
        }
    }

    #region Updating
    private void Update()
    {
        if (!isMusicPlaying || isGamePaused)
        {
            return;
        }
        
        //if the additional source has a clip, then we need to play it and fade it out
        //this handles the openers
        if(musicSourceAdditional.clip != null)
        {
            //when the AS is fading out
            if(fadeAdditionalSourceOut)
            {
                musicSourceAdditional.volume = Mathf.MoveTowards(musicSourceAdditional.volume, 0f,
                volumeChangeSpeed * volumeChangeSpeedMultiplier * Time.deltaTime);
                
                //when the AS has faded out we want to make sure the LOOP is playing, we don't want to mix openers and loops
                if (musicSourceAdditional.volume == 0f ||!musicSourceAdditional.isPlaying)
                {
                    musicSourceAdditional.clip = null;
                    musicSourceAdditional.Stop();

                    //when the AS stops it might have something queued, we have to play that first
                    if (queuedMusicData.loop != null)
                    {
                        PlayMusic(queuedMusicData, queuedMusicIsDefault);
                    }
                    else
                    {
                        isMusicPlaying = false;
                    }
                }
            }
            
            //when the additional source is fading into the loop
            else
            {
                //time until AS finishes its clip playback
                float timeTillASClipEnd = musicSourceAdditional.clip.length - musicSourceAdditional.time; 

                // x volume of the AS when it has 0.5sec of its clip left
                // divide that by 0.5 and clamp at 0-1 to get the weight for both sources
                // fade AS using RHS value, loop using LHS.
                if (timeTillASClipEnd < 0.5f)
                {
                    //but the loop might not be playing, based it on the clip
                    if (!musicSourceLoop.isPlaying && musicSourceLoop.clip != null)
                    {
                        //check for not loop first, else it's a opener with no music after
                        if(musicSourceLoop.loop)
                        {
                            // The loop starts inside the last half second so the two clips overlap
                            // for the crossfade.
                            musicSourceLoop.Play();
                        }
                        else
                        {
                            // A non-looping track with an opener ends here, handing over to the
                            // closer and default music.
                            StopMusic(true, true);
                            return;
                        }
                    }
                    
                    
                    //compress a 0.5sec subclip of the openers as if we want to see them fade at the same time
                    float weightLoop = Mathf.Clamp((0.5f - timeTillASClipEnd) * 2f, 0f, 1f);
                    musicSourceAdditional.volume = musicBaseVolume * (1 - weightLoop);
                    musicSourceLoop.volume = musicBaseVolume * weightLoop;
                }
                
                //when the AS is done fading into the loop
                if (musicSourceAdditional.volume == 0f || !musicSourceAdditional.isPlaying)
                {
                    musicSourceAdditional.clip = null;
                    musicSourceAdditional.Stop();
                    
                    //when not queued, end music
                    if (musicSourceLoop.clip == null)
                    {
                        if (queuedMusicData.loop != null)
                        {
                            PlayMusic(queuedMusicData, queuedMusicIsDefault);
                        }
                        else
                        {
                            isMusicPlaying = false; 
                        }
                    }
                }
            }
        }

        //need the LOOP to not be playing two different tracks at the same time, only fade if the additional source is done
        if(musicSourceLoop.volume != musicTargetVolume && !musicSourceAdditional.isPlaying)
        {
            musicSourceLoop.volume = Mathf.MoveTowards(musicSourceLoop.volume, musicTargetVolume, 
                volumeChangeSpeed * Time.deltaTime);
            
            //when the loop finishes fading out, stop music and resume default if it recently switched
            if (musicSourceLoop.volume == 0f)
            {
                if (queuedMusicData.loop != null)
                {
                    PlayMusic(queuedMusicData, queuedMusicIsDefault);
                }
                else
                {
                    isMusicPlaying = false; 
                }
            }
        }
    }
    
    #endregion

    #region events
    
    private void StopMusicOnPlayerDeath(CharacterHandler character)
    {
        StopMusic(false, false);
        
        // These are set after StopMusic so they override its fade speed. The additional source
        // fades at 0.1 * 5 = 0.5 per second, but the loop fade in Update ignores the multiplier,
        // so a 0.5 loop takes about 5 seconds to go silent.
        volumeChangeSpeed = 0.1f;
        volumeChangeSpeedMultiplier = 5f;
    }

    private void OnPlayerParryStart(CharacterHandler parriedCharacter)
    {
        // Skipped when no music plays, so a parry cannot raise a stopped track.
        if(musicBaseVolume == 0f)
        {
            return; 
        }
        
        // For example, a base of 0.5 drops to 0.125 at 2 per second.
        ChangeMusicVolume(musicBaseVolume * .25f, turnDownSpeed);
    }

    private void OnPlayerParryRelease(CharacterHandler parriedCharacter)
    {
        if(musicBaseVolume == 0f)
        {
            return; 
        }
        ChangeMusicVolume(musicBaseVolume, turnUpSpeed);
    }

    public void DimMusic()
    {
        // Skipped while stopped or fading out, so dimming never brings music back.
        if (musicBaseVolume == 0 || musicTargetVolume == 0)
        {
            return;
        }
        
        StartCoroutine(HandleMusicDimming());
    }

    private System.Collections.IEnumerator HandleMusicDimming()
    {
        // Music drops to 70% for one second and then returns to base volume.
        ChangeMusicVolume(musicBaseVolume * 0.7f, 0.75f);

        yield return new WaitForSeconds(1f);
            
        ChangeMusicVolume(musicBaseVolume , 0.2f);
    }
    
    #endregion
    
    #region Playing Music
    public void PlayMusic (MusicData musicData, bool isDefaultMusic = false)
    {
        //No loop, no music
        if(musicData.loop == null)
        {
            return;
        }
        
        // if playing music already, queue new music, play last, adjust queue, and return
        if(musicSourceLoop.isPlaying && musicSourceLoop.volume > 0 ||
           musicSourceAdditional.isPlaying)
        {
            // Settings are copied, so later changes to the caller's data do not affect the queue.
            queuedMusicData.CopySettingsFrom(musicData);
            queuedMusicIsDefault = isDefaultMusic;
            
            // The fade-out speed comes from the incoming music's fadeOutSpeedMultiplier.
            ChangeMusicVolume(0, fadeOutSpeed * musicData.fadeOutSpeedMultiplier);
            return;
        }
        
        if(isDefaultMusic)
        {
            defaultMusicData.CopySettingsFrom(musicData);
        }
        
        musicSourceLoop.clip = musicData.loop;
        musicSourceAdditional.clip = musicData.opener;
        
        musicBaseVolume = musicData.volume;

        musicSourceLoop.pitch = musicData.pitch;
        musicSourceAdditional.pitch = musicData.pitch;

        musicSourceLoop.loop = musicData.isLooping;
        volumeChangeSpeedMultiplier = musicData.volumeChangeSpeedMultiplier;

        //lower LOOP volume in case it still lingers on 
        musicSourceLoop.volume = 0f;
        // An opener crossfades into the loop rather than fading out.
        fadeAdditionalSourceOut = false;
        closerMusic = musicData.closer;

        //clear this queued music when playing any music
        if(queuedMusicData.loop != null)
        {
            queuedMusicData.loop = null;
        }

        //if we need to play the opener, we have to stop the loop
        if(musicData.opener != null)
        {
            // The opener plays at full track volume. The loop stays stopped until Update starts it
            // near the opener's end.
            musicSourceAdditional.volume = musicData.volume;
            musicSourceLoop.Stop();
            musicSourceAdditional.Play();
        }
        else
        {
            musicSourceLoop.Play();
        }
        
        ChangeMusicVolume(musicData.volume, fadeInSpeed * musicData.volumeChangeSpeedMultiplier);
        isMusicPlaying = true;
    }

    private void ResumeDefaultMusic()
    {
        //if there is no music to resume, fade out
        if (defaultMusicData.loop == null)
        {
            ChangeMusicVolume(0f, fadeOutSpeed * defaultMusicData.fadeOutSpeedMultiplier);
            return;
        }
        
        PlayMusic(defaultMusicData, true);
        // Default music is resumed once, then forgotten. If PlayMusic queued it instead, the queue
        // holds its own copy.
        defaultMusicData.loop = null;
    }
    
    public void StopMusic(bool resumeDefault = true, bool playClosingClip = true)
    {
        // This returns early only when nothing is playing, a closer was asked for, and there is no
        // closer, queue or default to use.
        if (!isMusicPlaying)
        {
            if (playClosingClip)
            {
                if (closerMusic == null && queuedMusicData.loop == null && defaultMusicData.loop == null)
                {
                    return;
                }
            }
        }
        
        if (playClosingClip && closerMusic != null)
        {
            musicSourceAdditional.clip = closerMusic;
            musicSourceAdditional.volume = musicBaseVolume;
            musicSourceAdditional.Play();
            
            musicSourceLoop.Stop();
            musicSourceLoop.clip = null;

            // The closer is handled by the opener crossfade branch of Update.
            fadeAdditionalSourceOut = false;
        }
        else
        {
            fadeAdditionalSourceOut = true;
        }
        
        // A zero base volume makes parry and dimming ignore events while music is stopping.
        musicBaseVolume = 0;
        
        //if null, nothing to play, sets the music to be lowered in audio sources    
        if (resumeDefault)
        {
            ResumeDefaultMusic();
        }
        else
        {
            // Both are cleared so nothing restarts after the fade-out.
            queuedMusicData.loop = null;
            defaultMusicData.loop = null;
            ChangeMusicVolume(0, fadeOutSpeed * defaultMusicData.fadeOutSpeedMultiplier);
        }
    }
    #endregion
    
    private void ChangeMusicVolume(float newVolume, float changeSpeed)
    {
        musicTargetVolume = newVolume;
        // A zero speed would freeze MoveTowards, so it becomes 9000 per second, which reaches any
        // target in a single frame.
        volumeChangeSpeed = changeSpeed == 0 ? 9000 : changeSpeed;

        // Update only runs while isMusicPlaying is set, so a new nonzero target wakes it if a
        // source still sounds.
        if(!isMusicPlaying && newVolume != 0f)
        {
            if(musicSourceLoop.isPlaying || musicSourceAdditional.isPlaying)
            {
                isMusicPlaying = true;
            }
        }
    }

    [System.Serializable]
    public class MusicData
    {
        public AudioClip opener;
        public AudioClip loop;
        public AudioClip closer;
        
        [Range(0, 1f)] 
        [Space]
        public float volume = 0.5f;
        [Range(-3, 3f)] public float pitch = 1f;
        public float volumeChangeSpeedMultiplier = 3f;
        public float fadeOutSpeedMultiplier = 1f;
        public bool isLooping = true;

        /// <summary>
        /// Copies values rather than keeping a reference to copyFrom.
        /// </summary>
        public void CopySettingsFrom(MusicData copyFrom)
        {
            loop = copyFrom.loop;
            opener = copyFrom.opener;
            closer = copyFrom.closer;
            
            volume = copyFrom.volume;
            pitch = copyFrom.pitch;
            volumeChangeSpeedMultiplier = copyFrom.volumeChangeSpeedMultiplier;
            isLooping = copyFrom.isLooping;
        }
    }
}
