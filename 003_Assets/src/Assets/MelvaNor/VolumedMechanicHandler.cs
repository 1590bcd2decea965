/*
 * Collects influence values reported by volumed effects and applies the strongest value per
 * target: material alpha for fades, intensity for lights, volume of a looping ambient AudioSource
 * for sounds, and engagement plus carrier visibility for scenes. Effects push values through
 * UpdateInfluencer, which routes by runtime type and creates a per-target record the first time a
 * target is seen. Each frame, Update applies every category, then drops at most one zero-influence
 * record per category, then periodically purges destroyed keys. Scene handling runs at most once
 * per second and works with LevelManager. Original material alphas are cached so OnDestroy can
 * restore them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VolumedMechanicHandler : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last handler to wake is the one other code reaches through this field.
    /// </summary>
    public static VolumedMechanicHandler instance;
    /// <summary>
    /// These hold at most one key per category, set while the update loops enumerate the
    /// dictionaries and removed afterwards. Removing inside a foreach would throw. If several keys
    /// reach zero in one pass, only the last one enumerated is removed; the rest go in later
    /// frames.
    /// </summary>
    private Material removeAfterUpdate_fade;
    private Light removeAfterUpdate_light;
    private AudioClip removeAfterUpdate_sound;
    private string removeAfterUpdate_scene;
    private Effect_Volumed_Base removeAfterUpdate;

    private CharacterMovementHandler playerMovementHandler;

    private Dictionary<Material, FadeData> influencesDic_fade = new Dictionary<Material, FadeData>() { };
    /// <summary>
    /// Kept apart from the fade records and never cleared. A material that is dropped and later
    /// faded again gets its first recorded alpha as base, not the faded alpha it has at that
    /// moment.
    /// </summary>
    private Dictionary<Material, float> baseAlphas_fade = new Dictionary<Material, float>() { };
    private Dictionary<Light, LightData> influencesDic_light = new Dictionary<Light, LightData>() { };
    private Dictionary<AudioClip, SoundData> influencesDic_sound = new Dictionary<AudioClip, SoundData>() { };
    private Dictionary<string, SceneData> influencesDic_scene = new Dictionary<string, SceneData>() { };
    /// <summary>
    /// Objects that hold the AudioSources created for sound clips. The sound cleanup pass destroys
    /// any that no sound record still points to.
    /// </summary>
    private List<GameObject> audioGameObjects = new List<GameObject>() { };
    public bool affectsLight(Light light)
    { return influencesDic_light.ContainsKey(light); }

    /// <summary>
    /// Returns the live dictionary itself, so callers see and can change the handler's scene
    /// records.
    /// </summary>
    public Dictionary<string, SceneData> getinfluencesDic_scene
    { get { return influencesDic_scene; } }

    private float next_cleanup;

    /// <summary>
    /// Starting at 1 means the first scene pass cannot run before one second of game time.
    /// </summary>
    private float nextSceneUpdateTime = 1;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        next_cleanup = Time.time + 2;
        // Reads the player's movement handler and LevelManager's static instances, so both must
        // already exist when Start runs.
        playerMovementHandler = Character_CustomModule_PlayerController.playerCharacter.getMovementHandler;
        LevelManager.instance.onReloadGame += OnReloadGame;
    }

    /// <summary>
    /// Writes each cached base alpha back into its material, choosing _TintColor over _Color in the
    /// same order used at registration. Destroyed materials compare equal to null and are skipped.
    /// </summary>
    private void OnDestroy()
    {
        foreach (KeyValuePair<Material, float> pair in baseAlphas_fade)
        {
            if (pair.Key == null)
            { continue; }
            string prop = pair.Key.HasProperty("_TintColor") ? "_TintColor" : "_Color";
            if (!pair.Key.HasProperty(prop))
            { continue; }
            Color col = pair.Key.GetColor(prop);
            pair.Key.SetColor(prop, new Color(col.r, col.g, col.b, pair.Value));
        }
    }

    /// <summary>
    /// Values are applied before removal runs, so a target whose influence has dropped to zero gets
    /// alpha 0, a disabled light or volume 0 once before its record is dropped.
    /// </summary>
    private void Update()
    {
        UpdateFades();
        UpdateLights();
        UpdateSounds();
        UpdateScene();
        RemoveAfterUpdate();
        RemoveNullVolumedEffects();
    }

    /// <summary>
    /// Clearing didEngage makes the next scene pass with influence call AddEngagedScene again for
    /// each scene.
    /// </summary>
    private void OnReloadGame()
    {
        foreach (KeyValuePair<string, SceneData> pair in influencesDic_scene)
        {
            if (pair.Value.didEngage)
            {
                pair.Value.didEngage = false;
            }
        }
    }

    private void RemoveAfterUpdate()
    {
        if (removeAfterUpdate_fade != null)
        {
            influencesDic_fade.Remove(removeAfterUpdate_fade);
            removeAfterUpdate_fade = null;
        }

        if (removeAfterUpdate_sound != null)
        {
            influencesDic_sound.Remove(removeAfterUpdate_sound);
            removeAfterUpdate_sound = null;
        }

        if (removeAfterUpdate_light != null)
        {
            influencesDic_light.Remove(removeAfterUpdate_light);
            removeAfterUpdate_light = null;
        }

        if (removeAfterUpdate_scene != null)
        {
            influencesDic_scene.Remove(removeAfterUpdate_scene);
            removeAfterUpdate_scene = null;
        }
    }

    /// <summary>
    /// Update all material fade effects, Material fades are instantly affected
    /// </summary>
    private void UpdateFades()
    {
        // Destroyed materials stay in the dictionary as null keys until the fade cleanup pass
        // rebuilds it.
        foreach (KeyValuePair<Material, FadeData> mat in influencesDic_fade)
        {
            if (mat.Key == null)
            { continue; }
            Material matKey = mat.Key;

            // The result is the highest influence, not a sum. Because it starts at 0, negative
            // values are treated as 0.
            float stackCol = 0;

            foreach (KeyValuePair<Effect_Volumed_Fade, float> inf in influencesDic_fade[matKey].influencers)
            {
                if (inf.Value > stackCol)
                {
                    stackCol = inf.Value;
                }
            }

            if (matKey.GetColor(influencesDic_fade[matKey].colorPropertyName).a != stackCol)
            {
                Color baseCol = matKey.GetColor(influencesDic_fade[matKey].colorPropertyName);
                // Alpha is base alpha times the strongest influence. For example, influencers at
                // 0.3 and 0.8 with a base alpha of 0.5 give 0.5 × 0.8 = 0.4.
                matKey.SetColor(influencesDic_fade[matKey].colorPropertyName, new Color(baseCol.r, baseCol.g, baseCol.b, mat.Value.baseAlpha * stackCol));
            }

            // Alpha has just been set to baseAlpha × 0, so the material is fully transparent when
            // its record is queued for removal.
            if (stackCol == 0)
            {
                removeAfterUpdate_fade = mat.Key;
            }
        }
    }

    /// <summary>
    /// Update all Light effects, Light fades are instantly affected
    /// </summary>
    private void UpdateLights()
    {
        foreach (KeyValuePair<Light, LightData> lig in influencesDic_light)
        {
            if (lig.Key == null)
            { continue; }

            float stackCol = 0;

            foreach (KeyValuePair<Effect_Volumed_Light, float> inf in influencesDic_light[lig.Key].influencers)
            {
                if (inf.Value > stackCol)
                {
                    stackCol = inf.Value;
                }
            }

            if (stackCol > 0)
            {
                // For example, a base intensity of 2 with a strongest influence of 0.5 gives an
                // intensity of 1.
                lig.Key.intensity = lig.Value.baseIntensity * stackCol;

                if (!lig.Key.enabled)
                {
                    lig.Key.enabled = true;
                }
            }
            else
            {
                // The light is disabled with its intensity left unchanged, and its record is
                // queued for removal.
                removeAfterUpdate_light = lig.Key;

                if (lig.Key.enabled)
                {
                    lig.Key.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Update all Sound effects, Sound effects are instantly affected
    /// </summary>
    private void UpdateSounds()
    {
        foreach (KeyValuePair<AudioClip, SoundData> aud in influencesDic_sound)
        {
            if (aud.Key == null)
            { continue; }

            float stackCol = 0;

            foreach (KeyValuePair<Effect_Volumed_Sound, float> inf in influencesDic_sound[aud.Key].influencers)
            {
                if (inf.Value > stackCol)
                {
                    stackCol = inf.Value;
                }
            }

            if (aud.Value.source.volume != stackCol)
            {
                // Volume is the raw strongest influence, with no base value to scale it. An
                // influence of 0.6 plays the clip at 0.6.
                aud.Value.source.volume = stackCol;
            }

            if (stackCol == 0)
            {
                // Only the record is removed here. The looping AudioSource keeps existing until
                // the sound cleanup pass destroys its object.
                removeAfterUpdate_sound = aud.Key;
            }
        }
    }

    private void UpdateScene()
    {
        if (Time.time < nextSceneUpdateTime)
        { return; }
        // Returns without moving nextSceneUpdateTime forward, so the pass is tried again next
        // frame rather than one second later.
        if (LevelManager.instance.getIsMovingToNewPosition)
        {
            return;
        }
        nextSceneUpdateTime = Time.time + 1;
        bool _isInEncounter = LevelManager.instance.isInEncounter;

        foreach (KeyValuePair<string, SceneData> scene in influencesDic_scene)
        {
            float stackCol = 0;
            // highestInfluenceValue changes only when a higher value is found, so it keeps its old
            // value when every influence is 0. The scan stops as soon as a value of exactly 1 is
            // found.
            foreach (KeyValuePair<Effect_Volumed_Scene, float> inf in influencesDic_scene[scene.Key].influencers)
            {
                if (inf.Value > stackCol)
                {
                    stackCol = inf.Value;
                    scene.Value.highestInfluenceValue = stackCol;
                    if (stackCol == 1)
                    { break; }
                }
            }

            // At full influence, the first pass only engages the scene. Later passes manage the
            // carrier: during an encounter it is shown only if LevelManager reports the scene as
            // encountered, otherwise it is always shown.
            if (stackCol == 1)
            {
                if (!scene.Value.didEngage)
                {
                    scene.Value.didEngage = true;
                    LevelManager.instance.AddEngagedScene(scene.Key);
                }
                else if (scene.Value.sceneCarrier != null)
                {
                    if (_isInEncounter)
                    {
                        if (LevelManager.instance.IsSceneEncountered(scene.Key) && !scene.Value.sceneCarrier.activeSelf)
                        {
                            scene.Value.sceneCarrier.SetActive(true);
                        }
                        else if (!LevelManager.instance.IsSceneEncountered(scene.Key) && scene.Value.sceneCarrier.activeSelf)
                        {
                            scene.Value.sceneCarrier.SetActive(false);
                        }
                    }
                    else if (!scene.Value.sceneCarrier.activeSelf)
                    {
                        scene.Value.sceneCarrier.SetActive(true);
                    }
                }
            }
            else if (stackCol > 0)
            {
                if (!scene.Value.didEngage)
                {
                    scene.Value.didEngage = true;
                    LevelManager.instance.AddEngagedScene(scene.Key);
                }

                // With partial influence, an active carrier is hidden only when its scene is in
                // SyncHandler.syncedList and the player is on the ground.
                if (scene.Value.sceneCarrier != null && scene.Value.sceneCarrier.activeSelf && SyncHandler.syncedList.Contains(scene.Key) && playerMovementHandler.getOnGround)
                {
                    scene.Value.sceneCarrier.SetActive(false);
                }
            }
            else if (stackCol == 0)
            {
                // Before disengaging, checks whether any non-background influencer still covers
                // the player's safe air-entry point. If one does, the scene stays engaged and the
                // continue also skips queuing its removal.
                if (scene.Value.didEngage)
                {
                    toAbordDisengagement = false;
                    foreach (KeyValuePair<Effect_Volumed_Scene, float> inf in influencesDic_scene[scene.Key].influencers)
                    {
                        if (!inf.Key.getIsBackground && inf.Key.GetInfluenceOverPoint(playerMovementHandler.enterAirPoint_safe) > 0)
                        {
                            toAbordDisengagement = true;
                            break;
                        }
                    }
                    if (toAbordDisengagement)
                    { continue; }

                    scene.Value.didEngage = false;
                    LevelManager.instance.RemoveEngagedScene(scene.Key, scene.Value.sceneCarrier);
                }
                // Scenes that LevelManager lists as always loaded keep their record even at zero
                // influence. Only one scene is queued per pass, because each pass overwrites this
                // field.
                if (!LevelManager.instance.getAlwaysLoadedScenes.Contains(scene.Key))
                {
                    removeAfterUpdate_scene = scene.Key;
                }
            }
        }
    }

    /// <summary>
    /// Used as a per-scene flag inside UpdateScene and reset before each check.
    /// </summary>
    private bool toAbordDisengagement;

    /// <summary>
    /// Finds the record by the carrier's scene name and replaces any earlier carrier. It returns
    /// false when no scene influence has created a record for that scene yet.
    /// </summary>
    public bool RegisterNewSceneCarrier(GameObject carrier)
    {
        if (!influencesDic_scene.ContainsKey(carrier.scene.name))
        {
            return false;
        }

        influencesDic_scene[carrier.scene.name].sceneCarrier = carrier;
        return true;
    }

    /// <summary>
    /// Add new influencer to the system or update its influence
    /// </summary>
    /// <param name="influencer">Volumed effect that exerts the influence</param>
    /// <param name="influenceValue">How much it affects, can be different from its actual fade value</param>
    public void UpdateInfluencer(Effect_Volumed_Base influencer, float influenceValue)
    {
        if (influencer is Effect_Volumed_Fade)
        {
            UpdateInfluencer_Fade((Effect_Volumed_Fade)influencer, influenceValue);
        }
        else if (influencer is Effect_Volumed_Light)
        {
            UpdateInfluencer_Light((Effect_Volumed_Light)influencer, influenceValue);
        }
        else if (influencer is Effect_Volumed_Sound)
        {
            UpdateInfluencer_Sound((Effect_Volumed_Sound)influencer, influenceValue);
        }
        else if (influencer is Effect_Volumed_Scene)
        {
            UpdateInfluencer_Scene((Effect_Volumed_Scene)influencer, influenceValue);
        }
    }

    private void UpdateInfluencer_Fade(Effect_Volumed_Fade influencer, float influenceValue)
    {
        foreach (Material material in influencer.getAffectedMaterials)
        {
            if (material == null)
            { continue; }

            if (!influencesDic_fade.ContainsKey(material))
            {
                // A new record picks _TintColor if present, otherwise _Color. Its alpha is set to
                // the raw influenceValue, not scaled by base alpha, until UpdateFades rewrites it
                // next frame.
                influencesDic_fade.Add(material, new FadeData());

                if (material.HasProperty("_TintColor"))
                {
                    influencesDic_fade[material].colorPropertyName = "_TintColor";
                }
                else if (material.HasProperty("_Color"))
                {
                    influencesDic_fade[material].colorPropertyName = "_Color";
                }
                Color baseCol = material.GetColor(influencesDic_fade[material].colorPropertyName);
                // The base alpha is cached only the first time a material is ever seen.
                if (!baseAlphas_fade.ContainsKey(material))
                { baseAlphas_fade.Add(material, baseCol.a); }
                influencesDic_fade[material].baseAlpha = baseAlphas_fade[material];
                material.SetColor(influencesDic_fade[material].colorPropertyName, new Color(baseCol.r, baseCol.g, baseCol.b, influenceValue));
            }

            if (influencesDic_fade[material].influencers.ContainsKey(influencer))
            {
                influencesDic_fade[material].influencers[influencer] = influenceValue;
            }
            else
            {
                influencesDic_fade[material].influencers.Add(influencer, influenceValue);
            }
        }
    }

    private void UpdateInfluencer_Light(Effect_Volumed_Light influencer, float influenceValue)
    {
        for (int i = 0; i < influencer.getTargetLights.Length; i++)
        {
            Light lig = influencer.getTargetLights[i];

            if (lig == null)
            { continue; }

            if (!influencesDic_light.ContainsKey(lig))
            {
                influencesDic_light.Add(lig, new LightData());
                // getBaseIntensities is indexed in parallel with getTargetLights. The base
                // intensity comes from whichever influencer registers the light first, and the raw
                // influenceValue is used as intensity until UpdateLights runs.
                influencesDic_light[lig].baseIntensity = influencer.getBaseIntensities[i];
                lig.intensity = influenceValue;
            }

            if (influencesDic_light[lig].influencers.ContainsKey(influencer))
            {
                influencesDic_light[lig].influencers[influencer] = influenceValue;
            }
            else
            {
                influencesDic_light[lig].influencers.Add(influencer, influenceValue);
            }
        }
    }

    private void UpdateInfluencer_Sound(Effect_Volumed_Sound influencer, float influenceValue)
    {
        AudioClip audioClip = influencer.getSoundClip;
        // A clip gets a record and an AudioSource only once some influencer reports a value above
        // 0, so an influence of 0 for an unknown clip records nothing.
        if (!influencesDic_sound.ContainsKey(audioClip) && influenceValue > 0)
        {
            influencesDic_sound.Add(audioClip, new SoundData());
            GameObject newAmbientGO = new GameObject("Ambient Clip: " + audioClip.name);
            newAmbientGO.transform.parent = transform;
            AudioSource newSource = newAmbientGO.AddComponent<AudioSource>();
            newSource.clip = audioClip;
            newSource.loop = true;
            // The source is parented to the handler, loops, starts playing at volume 0 and routes
            // to the ambiance mixer group. UpdateSounds then sets its real volume.
            newSource.spread = 180;
            newSource.volume = 0;
            newSource.outputAudioMixerGroup = GlobalParameters.instance.getSoundParameters.getAmbianceMixerGroup;
            newSource.Play();
            influencesDic_sound[audioClip].source = newSource;
            audioGameObjects.Add(newAmbientGO);
        }
        if (influencesDic_sound.ContainsKey(audioClip))
        {
            if (influencesDic_sound[audioClip].influencers.ContainsKey(influencer))
            {
                influencesDic_sound[audioClip].influencers[influencer] = influenceValue;
            }
            else
            {
                influencesDic_sound[audioClip].influencers.Add(influencer, influenceValue);
            }
        }
    }

    private void UpdateInfluencer_Scene(Effect_Volumed_Scene influencer, float influenceValue)
    {
        // During an encounter, scene influences are not recorded, so scene values stay as they
        // were before it.
        if (LevelManager.instance.isInEncounter)
        { return; }

        string sceneName = influencer.getSceneName;
        if (!influencesDic_scene.ContainsKey(sceneName))
        {
            // A zero influence never creates a scene record.
            if (influenceValue == 0)
            { return; }
            influencesDic_scene.Add(sceneName, new SceneData());
        }
        if (influencesDic_scene[sceneName].influencers.ContainsKey(influencer))
        {
            influencesDic_scene[sceneName].influencers[influencer] = influenceValue;
        }
        else
        {
            influencesDic_scene[sceneName].influencers.Add(influencer, influenceValue);
            // If LevelManager already lists the scene as engaged, marking didEngage stops
            // UpdateScene from calling AddEngagedScene for it again.
            if (LevelManager.instance.getEngagedScenes.Contains(influencer.getSceneName))
            {
                influencesDic_scene[influencer.getSceneName].didEngage = true;
            }
        }
    }

    /// <summary>
    /// Cycles through 0, 1 and 2 to purge fade, light and sound in turn. One category is purged
    /// every two seconds, so each one is purged every six seconds.
    /// </summary>
    private int cleanupTarget;

    private void RemoveNullVolumedEffects()
    {
        if (Time.time < next_cleanup)
        { return; }
        next_cleanup = Time.time + 2;
        if (cleanupTarget == 0)
        {
            if (influencesDic_fade.Keys.Count > 0)
            {
                // The dictionary is rebuilt without destroyed keys, rather than removing entries
                // while enumerating it.
                Dictionary<Material, FadeData> newInfluenceFadeDic = new Dictionary<Material, FadeData>() { };
                foreach (KeyValuePair<Material, FadeData> influence in influencesDic_fade)
                {
                    if (influence.Key == null)
                    {
                        continue;
                    }

                    newInfluenceFadeDic.Add(influence.Key, influence.Value);
                }
                influencesDic_fade = newInfluenceFadeDic;
            }
        }
        else if (cleanupTarget == 1)
        {
            if (influencesDic_light.Keys.Count > 0)
            {
                Dictionary<Light, LightData> newInfluenceLightDic = new Dictionary<Light, LightData>() { };
                foreach (KeyValuePair<Light, LightData> influence in influencesDic_light)
                {
                    if (influence.Key == null)
                    {
                        continue;
                    }

                    newInfluenceLightDic.Add(influence.Key, influence.Value);
                }
                influencesDic_light = newInfluenceLightDic;
            }
        }
        else if (cleanupTarget == 2)
        {
            if (influencesDic_sound.Keys.Count > 0)
            {
                Dictionary<AudioClip, SoundData> newInfluenceSoundDic = new Dictionary<AudioClip, SoundData>() { };
                foreach (KeyValuePair<AudioClip, SoundData> influence in influencesDic_sound)
                {
                    if (influence.Key == null)
                    {
                        continue;
                    }

                    newInfluenceSoundDic.Add(influence.Key, influence.Value);
                }
                influencesDic_sound = newInfluenceSoundDic;
            }

            for (int i = 0; i < audioGameObjects.Count; i++)
            {
                bool isDeathTactic = true;

                if (influencesDic_sound.Keys.Count > 0)
                {
                    foreach (KeyValuePair<AudioClip, SoundData> influence in influencesDic_sound)
                    {
                        // An audio object survives only if some remaining sound record's source
                        // lives on it. This includes objects orphaned when a record was removed at
                        // zero volume; a later nonzero influence creates a fresh source.
                        if (influence.Value.source.gameObject == audioGameObjects[i])
                        {
                            isDeathTactic = false;
                            break;
                        }
                    }
                }

                if (isDeathTactic)
                {
                    Destroy(audioGameObjects[i]);
                    audioGameObjects.RemoveAt(i);
                    // Steps the index back after RemoveAt so the element that moved into slot i is
                    // not skipped.
                    i--;
                    continue;
                }
            }
        }

        cleanupTarget++;
        if (cleanupTarget > 2)
        { cleanupTarget = 0; }
    }

    private class FadeData
    {
        public float baseAlpha;
        public string colorPropertyName;
        /// <summary>
        /// Each effect maps to its latest reported value. Entries at 0 stay until the whole record
        /// is removed.
        /// </summary>
        public Dictionary<Effect_Volumed_Fade, float> influencers = new Dictionary<Effect_Volumed_Fade, float>() { };
    }

    private class LightData
    {
        public float baseIntensity;
        public Dictionary<Effect_Volumed_Light, float> influencers = new Dictionary<Effect_Volumed_Light, float>() { };
    }

    private class SoundData
    {
        public AudioSource source;
        public Dictionary<Effect_Volumed_Sound, float> influencers = new Dictionary<Effect_Volumed_Sound, float>() { };
    }

    /// <summary>
    /// Public because getinfluencesDic_scene exposes these records outside the handler.
    /// </summary>
    public class SceneData
    {
        /// <summary>
        /// Set once a scene is added to LevelManager's engaged scenes, and cleared when it is
        /// removed or the game reloads.
        /// </summary>
        public bool didEngage;
        public float highestInfluenceValue;
        public bool checkedForSceneCarrier;
        public GameObject sceneCarrier;
        public Dictionary<Effect_Volumed_Scene, float> influencers = new Dictionary<Effect_Volumed_Scene, float>() { };
    }
}
