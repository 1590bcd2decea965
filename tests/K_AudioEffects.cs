/*
 * Tests for the effect and audio hub, the music handler, the sound, music and ambience volumes,
 * ground-material effects and named character effects. Helpers build stereo clips, single-clip
 * sound data, particle prefabs and environmental data. Effects registers the environmental data
 * where the effect manager loads it by path and only then starts the world, so that setup order
 * matters. Most checks look for a clip on one of the pooled sources under the carrier named "Audio
 * Sources Carrier", or read private fields by reflection after running frames.
 */
using System.Linq;
using EZCameraShake;
using UnityEngine;
using Xunit;
using ShakePreset = GlobalParameters.CameraShakeParameters.ShakePreset;

public class K_AudioEffects
{
    /// <summary>
    /// Stereo at 44100 Hz, so length is seconds × 44100 samples: the default 60 seconds is
    /// 2,646,000, and a 2-second clip is 88,200.
    /// </summary>
    internal static AudioClip Clip(string name, float seconds = 60f) => AudioClip.Create(name, (int)(seconds * 44100), 2, 44100, false);

    /// <summary>
    /// Sound data holding a single clip, stored in the private clips field by reflection.
    /// </summary>
    internal static EffectHandler.CommonSoundData Sound(AudioClip clip)
    {
        var sound = new EffectHandler.CommonSoundData();
        SceneLoader.Set(sound, "clips", new[] { clip });
        return sound;
    }

    /// <summary>
    /// A particle prefab whose clones are found later by name, such as "Slam Dust(Clone)".
    /// </summary>
    internal static GameObject ParticlePrefab(string name)
    {
        var prefab = EngineLoop.CreatePrefab(name);
        prefab.AddComponent<ParticleSystem>();
        return prefab;
    }

    // The game's opening, with the ground-material data that its effect manager loads by path.
    internal static EffectHandler Effects(params Data_EnvironmentalData[] environment)
    {
        // Entry i is stored under "Mechanics/Environmental Data/" + i, so the first is read from
        // ".../0". This has to happen before the world starts, since the effect manager loads the
        // data at startup.
        for (int i = 0; i < environment.Length; i++) Resources.Register("Mechanics/Environmental Data/" + i, environment[i]);
        A_WaterRendering.World();
        return EffectHandler.instance;
    }

    /// <summary>
    /// The pooled sources are the AudioSource children of the carrier named "Audio Sources
    /// Carrier".
    /// </summary>
    static AudioSource[] Sources(EffectHandler effects) => effects.transform.Find("Audio Sources Carrier").GetComponentsInChildren<AudioSource>();

    [Fact]
    public void K1_EffectAndSoundHub()
    {
        EngineLoop.Reset();
        var effects = Effects();
        // The hub must start with a pool of 50 sources.
        Assert.Equal(50, Sources(effects).Length);
        var clip = Clip("Hit");

        effects.PlayCommonSoundEffectAtPoint(new Vector3(3, 2, 0), Sound(clip));
        // A sound at x = 100 must not take any pooled source, while the nearby one plays.
        effects.PlayCommonSoundEffectAtPoint(new Vector3(100, 0, 0), Sound(Clip("Far away")));
        var source = Sources(effects).Single(a => a.clip == clip);
        Assert.True(source.isPlaying);
        // The source is placed at the sound's x and y but at the main camera's z.
        Assert.Equal(new Vector3(3, 2, Camera.main.transform.position.z), source.transform.position);
        Assert.DoesNotContain(Sources(effects), a => a.clip && a.clip.name == "Far away");
        effects.SetAudioPause(true);
        // Pausing must stop every pooled source, and unpausing must resume the same source.
        Assert.DoesNotContain(Sources(effects), a => a.isPlaying);
        effects.SetAudioPause(false);
        Assert.True(source.isPlaying);

        effects.PlayHitEffect(new Vector3(1, 1, 0));
        var hit = (ParticleSystem)SceneLoader.Get(effects, "hitParticles");
        Assert.True(hit.isPlaying);
        // The hit particles are placed at the given x and y with z = -1.
        Assert.Equal(new Vector3(1, 1, -1), hit.transform.position);
    }

    // The Game scene's music handler: its two sources.
    static (AudioSource loop, AudioSource additional) Music() =>
        ((AudioSource)SceneLoader.Get(MusicHandler.instance, "musicSourceLoop"), (AudioSource)SceneLoader.Get(MusicHandler.instance, "musicSourceAdditional"));

    [Fact]
    public void K2_MusicPlaybackAndTransitions()
    {
        EngineLoop.Reset();
        A_WaterRendering.World();
        var (loopSource, additionalSource) = Music();
        // One frame runs before music is requested.
        EngineLoop.Step();
        var area = new MusicHandler.MusicData { loop = Clip("Area Loop") };
        var boss = new MusicHandler.MusicData { loop = Clip("Boss Loop"), opener = Clip("Boss Opener", 2f) };

        MusicHandler.instance.PlayMusic(area, true);
        Assert.Same(area.loop, loopSource.clip);
        Assert.True(loopSource.isPlaying);
        EngineLoop.Run(60);
        // The area loop fades in, between 0.2 and 0.4 after 60 frames and at 0.5 after 120.
        Assert.InRange(loopSource.volume, 0.2f, 0.4f);
        EngineLoop.Run(60);
        Assert.Equal(0.5f, loopSource.volume, 3);

        MusicHandler.instance.PlayMusic(boss);
        // Without the second argument the new music does not cut in: the area loop is still
        // playing right after the call.
        Assert.Same(area.loop, loopSource.clip);
        EngineLoop.Run(160);
        // After 160 frames the opener plays on the additional source while the loop source already
        // holds the boss loop.
        Assert.Same(boss.opener, additionalSource.clip);
        Assert.True(additionalSource.isPlaying);
        Assert.Same(boss.loop, loopSource.clip);
        EngineLoop.Run(120);
        Assert.False(additionalSource.isPlaying);
        Assert.True(loopSource.isPlaying);
        Assert.Equal(0.5f, loopSource.volume, 3);

        GUI_ControlPanel.instance.OpenMenu(3);
        // Opening menu 3 must duck the music to 0.1, and closing it must restore 0.5.
        Assert.Equal(0.1f, loopSource.volume, 3);
        GUI_ControlPanel.instance.CloseMenu();
        Assert.Equal(0.5f, loopSource.volume, 3);

        MusicHandler.instance.StopMusic(true, false);
        EngineLoop.Run(160);
        // After the boss music stops, the test expects the area loop back on the loop source at
        // 0.5.
        Assert.Same(area.loop, loopSource.clip);
        EngineLoop.Run(110);
        Assert.Same(area.loop, loopSource.clip);
        Assert.Equal(0.5f, loopSource.volume, 3);
    }

    [Fact]
    public void K3_AreaMusicAndAmbientVolumes()
    {
        EngineLoop.Reset();
        A_WaterRendering.World();
        var (loopSource, _) = Music();
        var area = new MusicHandler.MusicData { loop = Clip("Caves") };
        var outer = A_WaterRendering.Volume<Volume_Music>(A_WaterRendering.Far, ("musicData", area));
        var inner = A_WaterRendering.Volume<Volume_Music>(A_WaterRendering.Far, ("musicData", area));
        A_WaterRendering.Enter(outer);
        // Both volumes share the same music data; entering the inner one while inside the outer
        // must keep the same loop.
        A_WaterRendering.Enter(inner);
        Assert.Same(area.loop, loopSource.clip);
        EngineLoop.Run(120);
        Assert.Equal(0.5f, loopSource.volume, 3);
        A_WaterRendering.Enter(inner, false);
        EngineLoop.Run(60);
        // Leaving only the inner volume keeps the music at full volume; leaving the outer one
        // fades it to 0 within 180 frames.
        Assert.Equal(0.5f, loopSource.volume, 3);
        A_WaterRendering.Enter(outer, false);
        EngineLoop.Run(180);
        Assert.Equal(0f, loopSource.volume);

        var drip = Clip("Drip");
        var periodic = A_WaterRendering.Volume<Volume_PeriodicSoundEffects>(A_WaterRendering.Far, ("playInterval", new Vector2(0.5f, 1f)), ("soundData", Sound(drip)));
        A_WaterRendering.Enter(periodic);
        // Entering the volume plays nothing at once; with an interval of 0.5 to 1, a drip must
        // play within 60 frames.
        Assert.DoesNotContain(Sources(EffectHandler.instance), a => a.clip == drip);
        EngineLoop.Run(60);
        var dripping = Sources(EffectHandler.instance).First(a => a.clip == drip && a.isPlaying);
        // Both positions convert to Vector2, dropping z, so only the x-y distance to the camera is
        // compared against 15.
        Assert.InRange(Vector2.Distance(dripping.transform.position, Camera.main.transform.position), 0f, 15f);

        var mixer = new UnityEngine.Audio.AudioMixer();
        var cave = mixer.FindSnapshot("Cave");
        var snapshot = A_WaterRendering.Volume<Volume_Sound_Snapshot>(A_WaterRendering.Far, ("snapshot", cave));
        A_WaterRendering.Enter(snapshot);
        Assert.Same(cave, mixer.currentSnapshot);
        // Entering the snapshot volume must switch the mixer to Cave with a transition time of
        // 5.5.
        Assert.Equal(5.5f, cave.transitionTime);
    }

    [Fact]
    public void K4_SoundAndCombatEffectProfiles()
    {
        EngineLoop.Reset();
        var clip = Clip("Swoosh");
        var soundProfile = ScriptableObject.CreateInstance<Profile_SoundEffect>();
        SceneLoader.Set(soundProfile, "commonSoundData", Sound(clip));
        // No effect hub exists yet; the test only requires that this call does not throw or log.
        soundProfile.PlayAtPoint(Vector3.zero);

        var effects = Effects();
        soundProfile.PlayAtPoint(new Vector3(2, 0, 0));
        Assert.True(Sources(effects).Single(a => a.clip == clip).isPlaying);

        var combatProfile = ScriptableObject.CreateInstance<Profile_CombatEffect>();
        SceneLoader.Set(combatProfile, "effectPrefab", ParticlePrefab("Slam Dust"));
        combatProfile.PlayAtPosition(new Vector3(4, 1, 0));
        var dust = effects.GetComponentsInChildren<ParticleSystem>().Single(p => p.name == "Slam Dust(Clone)");
        Assert.Equal(new Vector3(4, 1, 0), dust.transform.position);
        Assert.True(dust.isPlaying);
        // A combat effect must also start a camera shake of magnitude 1.
        Assert.Contains(CameraShaker.Instance.ShakeInstances, s => s.Magnitude == 1f);
        EngineLoop.Run(320);
        // Comparing with == uses Unity's overloaded equality, which is true for a destroyed object
        // even though the C# reference is still set; Assert.Null would not see that.
        Assert.True(dust == null);
    }

    [Fact]
    public void K5_FootstepEffects()
    {
        EngineLoop.Reset();
        var stone = new PhysicMaterial { name = "Stone" };
        var data = Environment(stone, Data_EnvironmentalData.EffectType.StepNormal, ParticlePrefab("Stone Step"), Clip("Stone Step"));
        var effects = Effects(data);
        var ground = GameObject.Find("Ground").GetComponent<Collider>();
        ground.sharedMaterial = stone;
        var body = new GameObject("Character", typeof(Rigidbody));
        // A kinematic body with a foot child holding a 0.1-radius collider and the footstep
        // mechanic; it starts at y = 2 and settles for 20 frames before the step.
        body.GetComponent<Rigidbody>().isKinematic = true;
        var foot = new GameObject("Foot", typeof(SphereCollider), typeof(FootStepsMechanic));
        foot.GetComponent<SphereCollider>().radius = 0.1f;
        foot.transform.SetParent(body.transform);
        body.transform.position = new Vector3(5, 2, 0);
        EngineLoop.Run(20);

        // Lowering the body to y = 1.05 must set off a stone step within two frames.
        body.transform.position = new Vector3(5, 1.05f, 0);
        EngineLoop.Run(2);
        // The test reads the step particles back from the environmental data's first effect and
        // expects them placed at the foot's position.
        var step = data.getEffects[0].effectParticleSystem;
        Assert.True(step.isPlaying);
        Assert.Equal(new Vector3(5, 1.05f, 0), step.transform.position);
        Assert.True(Sources(effects).Single(a => a.clip == data.getEffects[0].getAudioData.getClips[0]).isPlaying);
    }

    [Fact]
    public void K6_NamedCharacterEffects()
    {
        EngineLoop.Reset();
        A_WaterRendering.World();
        var graphic = new GameObject("Character Graphic");
        // The graphic stays inactive until its effects data is set, so CharacterEffects sees the
        // finished list when it is activated.
        graphic.SetActive(false);
        var particle = new GameObject("Vessel Glow", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        var shown = new GameObject("Vessel");
        shown.SetActive(false);
        var animator = new GameObject("Vessel Animator", typeof(Animator)).GetComponent<Animator>();
        foreach (var part in new Component[] { particle, shown.transform, animator }) part.transform.SetParent(graphic.transform);
        // Held as object so the private header can be set by reflection. If EffectData is a
        // struct, the cast below copies the boxed value, header included.
        object vessel = new CharacterEffects.EffectData
        {
            playParticle = particle,
            enableGameObjects = new[] { shown },
            playAnimators = new[] { new CharacterEffects.EffectData.PlayAnimator { targetAnimator = animator, stateToPlay = "Open" } },
            cameraShake = new CameraShaker.ShakeParameters(0.5f, 2f),
            soundData = new EffectHandler.CommonSoundData(),
        };
        SceneLoader.Set(vessel, "header", "Vessel");
        var effects = graphic.AddComponent<CharacterEffects>();
        SceneLoader.Set(effects, "effectsData", new[] { (CharacterEffects.EffectData)vessel });
        graphic.SetActive(true);
        EngineLoop.Step();

        effects.PlayEffectName("Vessel");
        Assert.True(particle.isPlaying);
        Assert.True(shown.activeSelf);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Open"));
        Assert.Contains(CameraShaker.Instance.ShakeInstances, s => s.Magnitude == 0.5f);
        effects.StopEffectName("Vessel");
        Assert.False(particle.isPlaying);
        // The test only requires that an unknown name does not throw.
        effects.PlayEffectName("Nothing by that name");
    }

    /// <summary>
    /// Environmental data for one ground material with a single effect group of the given type,
    /// prefab, shake preset and one-clip sound.
    /// </summary>
    static Data_EnvironmentalData Environment(PhysicMaterial ground, Data_EnvironmentalData.EffectType type, GameObject prefab, AudioClip clip, ShakePreset shake = ShakePreset.None)
    {
        var data = ScriptableObject.CreateInstance<Data_EnvironmentalData>();
        data.groundMaterial = ground;
        var group = new Data_EnvironmentalData.EffectGroup();
        SceneLoader.Set(group, "type", type);
        SceneLoader.Set(group, "effectPrefab", prefab);
        SceneLoader.Set(group, "shake", shake);
        SceneLoader.Set(group, "audioData", Sound(clip));
        SceneLoader.Set(data, "effects", new[] { group });
        return data;
    }

    [Fact]
    public void K7_GroundMaterialEffectsData()
    {
        EngineLoop.Reset();
        var mud = new PhysicMaterial { name = "Mud" };
        var prefab = ParticlePrefab("Mud Slam");
        var data = Environment(mud, Data_EnvironmentalData.EffectType.Slam, prefab, Clip("Splash"), ShakePreset.Strong);
        var effects = Effects(data);

        // A runtime material named "Mud (Instance)" must match data made for "Mud", so the lookup
        // goes by name without Unity's instance suffix.
        var group = effects.GetEffectGroup(new PhysicMaterial { name = "Mud (Instance)" }, Data_EnvironmentalData.EffectType.Slam);
        Assert.Same(prefab, group.getEffectPrefab);
        // A type the data does not define gives a null group.
        Assert.Null(effects.GetEffectGroup(mud, Data_EnvironmentalData.EffectType.StepNormal));
        var played = effects.PlayEnvironmentalEffect(mud, Data_EnvironmentalData.EffectType.Slam, new Vector3(2, 0, 0));
        Assert.Equal("Mud Slam(Clone)", played.name);
        Assert.True(played.isPlaying);
        Assert.Equal(new Vector3(2, 0, 0), played.transform.position);
        // The Strong preset must add a camera shake of magnitude 3, while the group's Splash clip
        // plays on a pooled source.
        Assert.Contains(CameraShaker.Instance.ShakeInstances, s => s.Magnitude == 3f);
        Assert.True(Sources(effects).Single(a => a.clip && a.clip.name == "Splash").isPlaying);
    }
}
