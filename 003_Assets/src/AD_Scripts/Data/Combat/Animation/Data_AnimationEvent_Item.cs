/*
 * Stores the settings for one melee hit animation event as a ScriptableObject asset made from the
 * Create menu under Data/Animation Event/Item. Every field is private and serialized, so designers
 * edit it in the inspector while runtime code reads it only through the get-prefixed
 * expression-bodied properties, none of which has a setter. The nested SwingEffect class groups
 * the visual swing prefab settings and is stored inline as part of the same asset. One asset is
 * shared by every character that references it, so it holds configuration only and no per-hit
 * state.
 */
using UnityEngine;


[CreateAssetMenu(menuName = "Data/Animation Event/Item")]
public class Data_AnimationEvent_Item : ScriptableObject
{
    [Space(10f)]
    [Header("_____________________________________________________________________________________________________________________________________________")]
    [Space(15f)]
    [Header("Melee Paramters")]
    [SerializeField] private float hitDuration = 0.2f;
    /// <summary>
    /// Defaults to -1, one of the two special values its tooltip names, rather than to a literal
    /// duration in seconds.
    /// </summary>
    [SerializeField, Tooltip("Set -1 for hitDuration length, or 0 for no trail effect at all.")] private float swingTrailDuration = -1f;
    [SerializeField, Tooltip("If set to true, enemies in the front of the character will get hit as soon as possible.\nUse this mainly for quick attacks, where the weapon collider might miss targets.")] private bool autoHitFront = true;
    [SerializeField, Tooltip("If set, enemy characters can parry this attack.")] private bool canBeParried = true;
    [SerializeField, Tooltip("If set, enemy characters will have to be facing towards the attacker using this event to parry it.")] private bool parryRequiresFacing = true;
    /// <summary>
    /// Defaults to false, while canBeParried and parryRequiresFacing both default to true.
    /// </summary>
    [SerializeField, Tooltip("If checked, this attack can always be parried no matter what. Use this with caution.")] private bool canAlwaysBeParried = false;
    [SerializeField, Tooltip("If defined, parry blocking this AE will result in a different parry animation.")] private string overrideParryBlockState = "";
    /// <summary>
    /// Defaults to -1 and is read together with overrideParryBlockState; see
    /// showOverrideParryBlockDuration below.
    /// </summary>
    [SerializeField] private float overrideParryBlockStateDuration = -1f;
    /// <summary>
    /// True when overrideParryBlockState holds any text other than the empty default; being a
    /// private expression-bodied property, it is not serialized and only this class can read it.
    /// </summary>
    bool showOverrideParryBlockDuration => overrideParryBlockState != "";

    [SerializeField, Tooltip("Define a Combat Effect profile to be play over the casting character.")] private Profile_CombatEffect effectData;
    [SerializeField, Tooltip("If set to true, the weaponPulseEffect ParticleSystem defined in the currently equipped weapon will play.")] private bool playWeaponPulse = false;
    [SerializeField]
    private bool overrideOriginPoint = false;
    [SerializeField]
    private Data_AnimationEvent_Area.OriginPoint newOriginPoint;
    [SerializeField, Tooltip("If not set to -1, only the weapon at the defined index will be affected by this event. Count starts at 0. \nWeapon index are defined under the weapon's WeaponGraphics array.")]
    private int[] weaponIndexes;

    [SerializeField, Tooltip("Check this for air combos so the hit will keep the target in the air.")] private bool pullY = false;
    [Space]
    [Header("Position Pulling")]
    [SerializeField, Tooltip("How much the hitted target is pulled away from the hit.")] private float pullDistanceMultiplier = 1f;
    [SerializeField, Tooltip("Pull will work on those targets if checked:\n\t-Behind the attacker.\n\t-Knocked down.\n\t-From ground to air based on Y pulling.")] private bool persistantPull;
    [Space]
    [SerializeField] private AffectTargets affectTargets;
    [SerializeField] private CommonHitParameters hitParameters;

    [Space]
    [SerializeField] EffectHandler.CommonSoundData commonSoundData = new EffectHandler.CommonSoundData();
    [SerializeField] EffectHandler.CommonSoundData hitSound = new EffectHandler.CommonSoundData();
    [Space]
    [SerializeField] SwingEffect swingEffect;

    /// <summary>
    /// A plain serializable class, so Unity stores it inline inside this asset rather than as a
    /// separate asset; like the outer class it exposes its settings only through read-only getters.
    /// </summary>
    [System.Serializable]
    public class SwingEffect
    {
        [SerializeField] GameObject swingPrefab;
        /// <summary>
        /// Default offset is one unit along X and half a unit up, with no Z offset.
        /// </summary>
        [SerializeField] Vector3 offset = new Vector3(1f, .5f, 0f);
        [Space]
        [SerializeField, Tooltip("If checked, the swing prefab will parent under the invoker of this event.")] bool attachToCaster = false;
        /// <summary>
        /// Defaults to Vector3.one, a scale of one on every axis.
        /// </summary>
        [SerializeField] Vector3 scale = Vector3.one;
        [Space]
        [SerializeField] float animationSpeed = 1f;

        [Space]
        [SerializeField, Tooltip("If set to right, the Z scale of the swing effect will be multiplied by -1.")] SwingDirection swingDirection = SwingDirection.Left;
        [SerializeField] Vector3 rotation = Vector3.zero;
        /// <summary>
        /// Paired with leftRotation below as an alternative to rotation; both rotations default to
        /// Vector3.zero.
        /// </summary>
        [SerializeField] bool alternateLeftRotation = false;
        [SerializeField] Vector3 leftRotation = Vector3.zero;

        public GameObject getSwingPrefab => swingPrefab;
        public bool getAttachToCaster => attachToCaster;
        public Vector3 getOffset => offset;
        public Vector3 getScale => scale;
        public float getAnimationSpeed => animationSpeed;

        public SwingDirection getSwingDirection => swingDirection;
        public Vector3 getRotation => rotation;
        public bool getAlternateLeftRotation => alternateLeftRotation;
        public Vector3 getLeftRotation => leftRotation;

        public enum SwingDirection { Left, Right };
    }

    public bool getPlayWeaponPulse => playWeaponPulse;
    public Profile_CombatEffect getEffectData => effectData;
    public bool getOverrideOriginPoint => overrideOriginPoint;
    public Data_AnimationEvent_Area.OriginPoint getNewOriginPoint => newOriginPoint;
    public float getHitDuration => hitDuration;
    public int[] getWeaponIndexes => weaponIndexes;

    public float getSwingTrailDuration => swingTrailDuration;
    public bool getAutoHitFront => autoHitFront;

    public bool getCanBeParried => canBeParried;
    public bool getParryRequiresFacing => parryRequiresFacing;
    public bool getCanAlwaysBeParried => canAlwaysBeParried;
    public string getOverrideParryBlockState => overrideParryBlockState;
    public float getOverrideParryBlockStateDuration => overrideParryBlockStateDuration;
    public AffectTargets getAffectTargets => affectTargets;
    public CommonHitParameters getHitParameters => hitParameters;
    public float getPullDistanceMultiplier => pullDistanceMultiplier;
    public bool getPullY => pullY;
    public bool getPersistantPull => persistantPull;
    public SwingEffect getSwingEffect => swingEffect;
    public EffectHandler.CommonSoundData getCommonSoundData => commonSoundData;
    public EffectHandler.CommonSoundData getHitSound => hitSound;
}
