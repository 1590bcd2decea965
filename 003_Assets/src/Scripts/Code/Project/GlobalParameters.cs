/*
 * Provides the game-wide settings asset as a ScriptableObject singleton, together with the
 * GlobalParameters partials for items, falling and toggles. The static instance loads the asset
 * from Resources on first access and caches it; each settings section is then reached through a
 * getter. Struct sections come back as copies, while class sections are shared objects whose
 * changes every reader sees. The lookup helpers scan serialized arrays or a dictionary for a key
 * and return a fallback on a miss. The class derives from Odin's SerializedScriptableObject so the
 * UI sound dictionary can be serialized, which Unity's own serializer does not do for Dictionary.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;

[CreateAssetMenu (menuName = "Internal/Global Parameters")]
public partial class GlobalParameters : SerializedScriptableObject
{
    /// <summary>
    /// Cache for the loaded asset; it is filled lazily by the instance getter.
    /// </summary>
    static GlobalParameters _instance;
    public static GlobalParameters instance
    {
        get
        {
            // Unity's overloaded == also treats an unloaded or destroyed asset as null, so in that
            // case the getter loads the asset again instead of returning a dead reference.
            if (_instance == null)
            {
                // The asset must sit at "Internal/Global Parameters" inside a Resources folder.
                // The CreateAssetMenu path only names the editor menu entry and does not place the
                // asset there. If loading fails or returns another type, the as-cast gives null,
                // instance returns null, and every later access tries to load again.
                _instance = Resources.Load("Internal/Global Parameters") as GlobalParameters;
            }
            return _instance;
        }
    }

    /// <summary>
    /// GeneralToggles is a struct, so getGeneralToggles returns a copy, and changing a field on
    /// that copy leaves the asset's toggles untouched.
    /// </summary>
    [SerializeField]
    GeneralToggles generalToggles;
    public GeneralToggles getGeneralToggles
    {
        get
        {
            return generalToggles;
        }
    }

    /// <summary>
    /// ItemParameters is a class, so the getter returns the live object stored in this asset.
    /// </summary>
    [Space(20)]
    [SerializeField]
    ItemParameters itemParameters;
    public ItemParameters getItemParameters
    {
        get
        {
            return itemParameters;
        }
    }

    [Space]
    [SerializeField]
    CombatParameters combatParameters;
    public CombatParameters getCombatParameters
    {
        get
        {
            return combatParameters;
        }
    }

    /// <summary>
    /// FallingParameters is a struct, so each read of getFallingParameters copies all of its
    /// floats.
    /// </summary>
    [Space]
    [SerializeField]
    FallingParameters fallingParameters;
    public FallingParameters getFallingParameters
    {
        get
        {
            return fallingParameters;
        }
    }

    [Space]
    [SerializeField]
    TextParameters textParameters;
    public TextParameters getTextParameters
    {
        get
        {
            return textParameters;
        }
    }

    /// <summary>
    /// Jitter and text settings. Shared global multipliers sit beside per-style entries looked up
    /// by JitterStyle.
    /// </summary>
    [System.Serializable]
    public class TextParameters
    {
        [SerializeField]
        JitterStyleSettings[] jitterStyleSettings;
        public JitterStyleSettings[] getJitterStyleSettings
        {
            get
            {
                return jitterStyleSettings;
            }
        }
        [SerializeField]
        float globalAngleMultiplier = 1f;
        public float getGlobalAngleMultiplier
        {
            get
            {
                return globalAngleMultiplier;
            }
        }
        [SerializeField]
        float globalSpeedMultiplier = 1.5f;
        public float getGlobalSpeedMultiplier
        {
            get
            {
                return globalSpeedMultiplier;
            }
        }
        [SerializeField]
        float globalCurveMultiplier = 3f;
        public float getGlobalCurveMultiplier
        {
            get
            {
                return globalCurveMultiplier;
            }
        }

        /// <summary>
        /// The integer values are explicit and none of them is 0, so default(JitterStyle) is not a
        /// named member.
        /// </summary>
        public enum JitterStyle
        {
            Playful = 15,
            Default = 20,
            Harsh = 30,
            Angry = 40,
            Pissedoff = 45,
        }
        [System.Serializable]
        public struct JitterStyleSettings
        {
            public JitterStyle style;
            public float angleMultiplier;
            public float curveMultiplier;
            public int jitterIntervals;
        }
        /// <summary>
        /// Returns the first entry whose style matches. Duplicates after it are ignored.
        /// </summary>
        public JitterStyleSettings GetJitterStyleSettings(JitterStyle style)
        {
            foreach (JitterStyleSettings current in jitterStyleSettings)
            {
                if (current.style == style)
                {
                    return current;
                }
            }
            // On a miss it returns a default struct: both multipliers are 0, jitterIntervals is 0,
            // and style is 0, which matches none of the named styles. For example, Angry with no
            // configured entry yields all zeros.
            return new JitterStyleSettings();
        }

        /// <summary>
        /// These getters return the raw localization term keys chosen through TermsPopup, not
        /// translated text.
        /// </summary>
        [Space]
        [SerializeField, I2.Loc.TermsPopup]
        string itemPreview_combustionDamageTerm;
        public string getItemPreview_combustionDamageTerm
        {
            get
            {
                return itemPreview_combustionDamageTerm;
            }
        }
        [SerializeField, I2.Loc.TermsPopup]
        string itemPreview_talentBufferBonusTerm;
        public string getItemPreview_talentBufferBonusTerm
        {
            get
            {
                return itemPreview_talentBufferBonusTerm;
            }
        }
        [SerializeField, I2.Loc.TermsPopup]
        string itemPreview_projectileDamageTerm;
        public string getItemPreview_projectileDamageTerm
        {
            get
            {
                return itemPreview_projectileDamageTerm;
            }
        }
    }

    [Space]
    [SerializeField]
    References references;
    public References getReferences
    {
        get
        {
            return references;
        }
    }

    /// <summary>
    /// References is a class, so methods such as SetCheckpointPosition change the object shared
    /// through getReferences.
    /// </summary>
    [System.Serializable]
    public class References
    {
        [SerializeField]
        Texture2D mouseCursorGraphic;
        public Texture2D getMouseCursorGraphic
        {
            get
            {
                return mouseCursorGraphic;
            }
        }

        /// <summary>
        /// A two-way table between AttributeEnum and Data_Attribute assets, searched in array order
        /// by GetAttributeData and GetAttributeEnum.
        /// </summary>
        [SerializeField]
        AttributeKeyValue[] attributes;
        public enum AttributeEnum
        {
            None,
            Health,
            Stamina,
            Strength,
            Dexterity,
            Intensity,
        }
        [System.Serializable]
        struct AttributeKeyValue
        {
            public AttributeEnum key;
            public Data_Attribute value;
        }
        /// <summary>
        /// Returns null for an unlisted attribute, None included unless it is listed.
        /// </summary>
        public Data_Attribute GetAttributeData(AttributeEnum attribute)
        {
            foreach (AttributeKeyValue current in attributes)
            {
                if (current.key == attribute)
                {
                    return current.value;
                }
            }
            return null;
        }
        /// <summary>
        /// The reverse lookup compares Data_Attribute references with Unity's ==. If one asset
        /// appears under two keys, the first key wins, and an unlisted or null asset gives None.
        /// </summary>
        public AttributeEnum GetAttributeEnum(Data_Attribute attributeData)
        {
            foreach (AttributeKeyValue current in attributes)
            {
                if (current.value == attributeData)
                {
                    return current.key;
                }
            }
            return AttributeEnum.None;
        }

        /// <summary>
        /// CheckpointData is a class, not a struct. That lets SetCheckpointPosition assign through
        /// the foreach variable and change the array element in place; a struct's foreach variable
        /// could not be assigned.
        /// </summary>
        [System.Serializable]
        class CheckpointData
        {
            [I2.Loc.TermsPopup]
            public string areaNameTerm;
            public Sprite areaSprite;
            public Vector3 checkpointPosition;
        }
        [SerializeField]
        CheckpointData[] checkpointsData;
        /// <summary>
        /// A null or empty term, and an unmatched term, both fall back to the first entry.
        /// checkpointsData therefore needs at least one element, or indexing [0] throws.
        /// </summary>
        public Sprite GetAreaImage(string areaTerm)
        {
            if (string.IsNullOrEmpty(areaTerm))
            {
                return checkpointsData[0].areaSprite;
            }
            foreach (CheckpointData current in checkpointsData)
            {
                if (current.areaNameTerm == areaTerm)
                {
                    return current.areaSprite;
                }
            }
            return checkpointsData[0].areaSprite;
        }
        /// <summary>
        /// Same lookup and same fallback to entry 0 as GetAreaImage, so it shares the rule that
        /// checkpointsData must not be empty.
        /// </summary>
        public Vector3 GetCheckpointPosition(string areaTerm)
        {
            if (string.IsNullOrEmpty(areaTerm))
            {
                return checkpointsData[0].checkpointPosition;
            }
            foreach (CheckpointData current in checkpointsData)
            {
                if (current.areaNameTerm == areaTerm)
                {
                    return current.checkpointPosition;
                }
            }
            return checkpointsData[0].checkpointPosition;
        }
        /// <summary>
        /// Unlike the getters, it has no fallback: an empty term or a term with no match returns
        /// without changing anything. The new position is written to the CheckpointData on the
        /// loaded asset, so every later GetCheckpointPosition call through instance sees it.
        /// </summary>
        public void SetCheckpointPosition(string areaTerm, Vector3 position)
        {
            if (string.IsNullOrEmpty(areaTerm))
            {
                return;
            }
            foreach (CheckpointData current in checkpointsData)
            {
                if (current.areaNameTerm == areaTerm)
                {
                    // Unity's Vector3 == is approximate: positions closer than about 1e-5 count as
                    // equal, so such a tiny change is not written.
                    if (current.checkpointPosition == position)
                    {
                        return;
                    }
                    current.checkpointPosition = position;
                    return;
                }
            }
        }

        [SerializeField]
        Material outlineMaterial;
        public Material getOutlineMaterial
        {
            get
            {
                return outlineMaterial;
            }
        }
    }

    [Space]
    [SerializeField, Tooltip("Camera shake events are based entirly on the usage of the script. It may multiply velocity or be a set value. The script desides.")] 
    CameraShakeParameters cameraShakeParameters;
    public CameraShakeParameters getCameraShakeParameters
    {
        get
        {
            return cameraShakeParameters;
        }
    }

    /// <summary>
    /// Maps ShakePreset values to EZCameraShake shake parameter objects configured in the
    /// inspector.
    /// </summary>
    [System.Serializable]
    public class CameraShakeParameters
    {
        [SerializeField]
        ShakeEvents[] shakeEvents;
        public ShakeEvents[] getShakeEvents
        {
            get
            {
                return shakeEvents;
            }
        }

        /// <summary>
        /// None takes the implicit value 0, and the other members have explicit values. A missing
        /// entry for any preset, None included, makes GetShakePreset return null.
        /// </summary>
        public enum ShakePreset
        {
            None,

            VeryWeak = 5,
            Weak = 10,
            Medium = 15,
            Strong = 20,
            VeryStrong = 25,
            VeryStrongPlus = 27,
            Massive = 30,

            Long_Weak = 35,
            Long_Medium = 40,
            Long_Strong = 45,
        }
        [System.Serializable]
        public class ShakeEvents
        {
            [SerializeField]
            ShakePreset shakePreset;
            public ShakePreset getShakePreset
            {
                get
                {
                    return shakePreset;
                }
            }

            [SerializeField]
            EZCameraShake.CameraShaker.ShakeParameters shakeParameters;
            public EZCameraShake.CameraShaker.ShakeParameters getShakeParameters
            {
                get
                {
                    return shakeParameters;
                }
            }
        }
        /// <summary>
        /// Returns the stored ShakeParameters object itself, not a copy, so changes made through it
        /// alter the preset for all callers. Callers must handle null for unconfigured presets.
        /// </summary>
        public EZCameraShake.CameraShaker.ShakeParameters GetShakePreset(ShakePreset preset)
        {
            foreach (ShakeEvents current in shakeEvents)
            {
                if (current.getShakePreset == preset)
                {
                    return current.getShakeParameters;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The getter returns the array itself, so its elements can be changed by whoever reads it.
    /// </summary>
    [Space]
    [SerializeField]
    CharacterScript_Character_IdleJointRotator.RotationPresetData[] rotationPresetDatas;
    public CharacterScript_Character_IdleJointRotator.RotationPresetData[] getRotationPresetDatas
    {
        get
        {
            return rotationPresetDatas;
        }
    }

    [Space]
    [SerializeField, Tooltip("A layermask containing all the possible character layers.")]
    LayerMask characterLayerMask;
    public LayerMask getCharacterLayerMask
    {
        get
        {
            return characterLayerMask;
        }
    }


    [SerializeField, Tooltip("A layermask of all the ground objects.")]
    LayerMask allGroundMask;
    public LayerMask getAllGroundMask
    {
        get
        {
            return allGroundMask;
        }
    }
    [SerializeField, Tooltip("A layermask of the ground without Passthrough Ground.")]
    LayerMask frontalGroundMask;
    public LayerMask getFrontalGroundMask
    {
        get
        {
            return frontalGroundMask;
        }
    }
    [Space]
    [SerializeField]
    Material damageFlashMaterial;
    public Material getMaterialFlashMaterials
    {
        get
        {
            return damageFlashMaterial;
        }
    }

    [Space]
    [SerializeField]
    SoundParameters soundParameters;
    public SoundParameters getSoundParameters
    {
        get
        {
            return soundParameters;
        }
    }

    /// <summary>
    /// Mixer groups, shared sound data, and a table from interaction sound type to prefab.
    /// </summary>
    [System.Serializable]
    public class SoundParameters
    {
        [SerializeField]
        AudioMixerGroup effectsMixerGroup;
        public AudioMixerGroup getEffectsMixerGroup
        {
            get
            {
                return effectsMixerGroup;
            }
        }
        [SerializeField]
        AudioMixerGroup musicMixerGroup;
        public AudioMixerGroup getMusicMixerGroup
        {
            get
            {
                return musicMixerGroup;
            }
        }
        [SerializeField]
        AudioMixerGroup ambianceMixerGroup;
        public AudioMixerGroup getAmbianceMixerGroup
        {
            get
            {
                return ambianceMixerGroup;
            }
        }

        [Space]
        [SerializeField]
        EffectHandler.CommonSoundData weaponSwap;
        public EffectHandler.CommonSoundData getWeaponSwap
        {
            get
            {
                return weaponSwap;
            }
        }
        [SerializeField]
        EffectHandler.CommonSoundData weaponRecoil;
        public EffectHandler.CommonSoundData getWeaponRecoil
        {
            get
            {
                return weaponRecoil;
            }
        }
        [SerializeField]
        EffectHandler.CommonSoundData materialDissolve;
        public EffectHandler.CommonSoundData getMaterialDissolve
        {
            get
            {
                return materialDissolve;
            }
        }

        /// <summary>
        /// Private struct, so the table is only reachable through GetInteractionSoundEventsPrefab.
        /// </summary>
        [System.Serializable]
        struct InteractionSoundEventsReference
        {
            public GUI_InteractionSoundEvent.SoundType type;
            public GameObject prefabReference;
        }
        [Space]
        [SerializeField]
        InteractionSoundEventsReference[] interactionSoundEventsReferences;
        /// <summary>
        /// Returns the prefab asset of the first matching entry without instantiating it, or null
        /// if the type is not listed.
        /// </summary>
        public GameObject GetInteractionSoundEventsPrefab(GUI_InteractionSoundEvent.SoundType type)
        {
            foreach (InteractionSoundEventsReference current in interactionSoundEventsReferences)
            {
                if (current.type == type)
                {
                    return current.prefabReference;
                }
            }
            return null;
        }
    }

    [Space]
    [SerializeField]
    CharacterModules characterModules;
    public CharacterModules getCharacterModules
    {
        get
        {
            return characterModules;
        }
    }

    [System.Serializable]
    public class CharacterModules
    {
        [SerializeField]
        GameObject movementModulePrefab;
        public GameObject getMovementModulePrefab
        {
            get
            {
                return movementModulePrefab;
            }
        }

        [SerializeField]
        GameObject edgeDistancerModule;
        public GameObject getEdgeDistancerModule
        {
            get
            {
                return edgeDistancerModule;
            }
        }

        [SerializeField]
        GameObject dashModulePrefab;
        public GameObject getDashModulePrefab
        {
            get
            {
                return dashModulePrefab;
            }
        }

        [SerializeField]
        GameObject climbModulePrefab;
        public GameObject getClimbModulePrefab
        {
            get
            {
                return climbModulePrefab;
            }
        }

        [SerializeField]
        GameObject healingModulePrefab;
        public GameObject getHealingModulePrefab
        {
            get
            {
                return healingModulePrefab;
            }
        }
    }

    [Space]
    [SerializeField]
    TMP_SpriteAsset generalInputAtlas;
    public TMP_SpriteAsset getGeneralInputAtlas
    {
        get
        {
            return generalInputAtlas;
        }
    }

    /// <summary>
    /// Pairs an input type with a sprite atlas and a list of controller GUID strings.
    /// </summary>
    [System.Serializable]
    public struct ControllerGuidGroup
    {
        [SerializeField]
        RewiredInputAdapter.InputType type;
        public RewiredInputAdapter.InputType getType
        {
            get
            {
                return type;
            }
        }
        [SerializeField]
        TMP_SpriteAsset graphicalInputAtlas;
        public TMP_SpriteAsset getGraphicalInputAtlas
        {
            get
            {
                return graphicalInputAtlas;
            }
        }
        [SerializeField]
        string[] guidIds;
        public string[] getGuidIds
        {
            get
            {
                return guidIds;
            }
        }
    }
    [SerializeField]
    ControllerGuidGroup[] controllerGuidGroups;
    public ControllerGuidGroup[] getControllerGuidGroups
    {
        get
        {
            return controllerGuidGroups;
        }
    }
    /// <summary>
    /// Returns generalInputAtlas, the same object as getGeneralInputAtlas.
    /// </summary>
    public TMP_SpriteAsset getCurrentSpriteAsset
    {
        get
        {
            return generalInputAtlas;
        }
    }
    /// <summary>
    /// Static, so it works without loading the asset. For example, "Damage" + getColon + "12" gives
    /// "Damage : 12" when the current language is French and "Damage: 12" otherwise.
    /// </summary>
    public static string getColon
    {
        get
        {
            // An exact, case-sensitive match on the language name. Any other name, including a
            // differently named French variant, gets ": ".
            if (I2.Loc.LocalizationManager.CurrentLanguage == "French")
            {
                return " : ";
            }
            return ": ";
        }
    }

    public enum UISepTypes
    {
        ChangePage = 10,
        ChangePanel = 20,

        MenuOpen = 30,
        MenuClose = 40,

        ButtonPress_Special = 50,
        ButtonPress_Simple = 60,
        ButtonSelect = 70,

        SliderDrag = 80,

        EquipConsumable = 90,
        EquipArmor = 100,
        EquipWeapon = 110,
        Unequip = 111,

        MapMarkerPanelOpen = 120,
        MapMarkerPanelClose = 130,
        MapMarkerCreate = 140,
        MapMarkerRemove = 150,
        MapZoomChange = 160,

        Inventory_ShowItemInfo = 170,
        Inventory_HideItemInfo = 180,
    }

    /// <summary>
    /// A Dictionary is kept here because SerializedScriptableObject lets Odin serialize it. The
    /// initializer means it is never null, even when no entries were saved.
    /// </summary>
    [SerializeField]
    Dictionary<UISepTypes, Profile_SoundEffect> uiSoundEffectProfiles = new Dictionary<UISepTypes, Profile_SoundEffect>();
    /// <summary>
    /// Plays the profile for a UI sound type and fails silently: it does nothing if the type has no
    /// key or if its value is null.
    /// </summary>
    public void PlayUISep(UISepTypes sepType)
    {
        if (!uiSoundEffectProfiles.ContainsKey(sepType))
        {
            return;
        }
        // A key can be present with a null profile, so this second check is needed before calling
        // Play.
        if (uiSoundEffectProfiles[sepType] == null)
        {
            return;
        }
        uiSoundEffectProfiles[sepType].Play();
    }
}
