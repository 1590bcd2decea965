/*
 * Holds the settings for a simple animation event asset, created under Data/Animation
 * Event/Simple, that drives caster movement and feedback: a gating condition, velocity setting and
 * freezing, stun and movement-block timers, a pull along the facing direction, and effects such as
 * a combat effect, camera shake, shockwave and sound. Fields are private and serialized for
 * inspector editing, and runtime code reads them through expression-bodied properties:
 * underscore-prefixed fields map to bare names such as setVelocity, the rest to get-prefixed
 * names. The asset is shared by every character that uses it, so it holds configuration only.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Simple")]
public class Data_AnimationEvent_Simple : ScriptableObject
{
    [SerializeField, Tooltip("Check this if you want this Simple event to be limited to 1-triggering until the character lands. This is useful for on-air attacks that can leave the player floating on the air indefinitely.")] bool _singleUseUntilLand = false;
    [Space]
    [SerializeField, Tooltip("Condition required to be met for the event actions to operate.")] SetVelocityCondition _eventCondition;

    [SerializeField, Tooltip("If checked and the character's current Y velocity is higher than the defined setVelocity Y value, then the velocity Y wont be applied.")] bool flexibleVelocity = true;
    /// <summary>
    /// A Vector2 with no initializer, so a new asset starts at (0, 0); per the tooltips,
    /// flexibleVelocity governs its Y component and bypassEligibility the eligibility check.
    /// </summary>
    [Space, SerializeField, Tooltip("Sets the velocity of the caster to the value. This depends on the MovementHandler.changeFlightVelocityEligible value of the character.")] Vector2 _setVelocity;
    [SerializeField, Tooltip("If checked, this event will change velocity even if its commonly blocked (by long distance dropping for example)")] bool bypassEligibility;
    [SerializeField] bool _removeKinematic = false;
    [SerializeField, Tooltip("Check this for longer stays on the air. It is used for actions like air launch attacks. This depends on the MovementHandler.changeFlightVelocityEligible value of the character.")] bool _freezesVelocity = false;
    /// <summary>
    /// Defaults to 1; -1 is the value its tooltip reserves for default behaviour.
    /// </summary>
    [SerializeField, Tooltip("Defines how fast freezed rigidbodies will drop. Set to -1 for default.")] float freezeDropRate = 1f;
    [Space]
    [SerializeField, Tooltip("Stun the character for the duration.")] float _stunCharacter = 0;
    [SerializeField, Tooltip("Blocks movement for a duration.")] float _blockMovement = 0;

    [Space]
    [SerializeField, Tooltip("How far will the character be pulled based on it's facing direction.")] float pullCharacter = 0;
    [SerializeField] float pullSpeedMultiplier = 1f;
    [SerializeField, Tooltip("Allow inversing in character pulling? If this is checked, the character will be pulled backwards if there is another Large size character in front of him. Disable this for presice actions like Loanching.")] bool allowPullInversion = true;
    [Space]
    [SerializeField, Tooltip("Turn the character towards the target?")] bool faceTarget = false;

    [Space(20f)]
    [Header("Effects")]
    [SerializeField, Tooltip("If set to true, the weaponPulseEffect ParticleSystem defined in the currently equipped weapon will play.")] bool playWeaponPulse = false;

    [Space]
    [SerializeField] Profile_CombatEffect combatEffectData;
    [SerializeField] bool overrideOriginPoint = false;
    [SerializeField] Data_AnimationEvent_Area.OriginPoint newOriginPoint;
    [SerializeField] bool dontRequireGround = false;
    [Space(20f)]
    [SerializeField, Tooltip("If this is checked, the shake effect will only occur when the combat effect does.")] bool isEffectBasedShake = true;
    /// <summary>
    /// Built with named arguments, amplitude 1 and frequency 2, as the starting shake for a new
    /// asset.
    /// </summary>
    [SerializeField] EZCameraShake.CameraShaker.ShakeParameters cameraShake = new EZCameraShake.CameraShaker.ShakeParameters(amplitude: 1f, frequency: 2f);
    [Space]
    [SerializeField, Tooltip("Does this event creates a shockwave?")] bool createShockwave;
    [SerializeField, Tooltip("If this is checked, the Shockwave effect will only occur when the particle effect does.")] bool isEffectBasedShockwave = true;
    /// <summary>
    /// Radius defaults to 2 units and power to 1.
    /// </summary>
    [SerializeField, Tooltip("How far the shockwave goes")] float shockwaveRadius = 2f;
    [SerializeField, Tooltip("How hard it affects rigidbodies in range (also used for sound mechanic)")] float shockwavePower = 1f;

    [Space(20f)]
    [SerializeField] EffectHandler.CommonSoundData commonSoundData;

    /// <summary>
    /// Six conditions; None is the first member and therefore the default for a new asset's
    /// _eventCondition.
    /// </summary>
    public enum SetVelocityCondition { None, EnemyInFront, NoEnemyInFront, LowOrUpwardsVelocity, CurrentlyFrozen, NoWallInFront }

    public bool singleUseUntilLand => _singleUseUntilLand;
    public SetVelocityCondition eventCondition => _eventCondition;
    public Vector2 setVelocity => _setVelocity;
    public bool getFlexibleVelocity => flexibleVelocity;
    public bool getBypassEligibility => bypassEligibility;
    public bool removeKinematic => _removeKinematic;
    public bool freezesVelocity => _freezesVelocity;
    public float getFreezeDropRate => freezeDropRate;
    public float stunCharacter => _stunCharacter;
    public float blockMovement => _blockMovement;
    public float getPullCharacter => pullCharacter;
    public float getPullSpeedMultiplier => pullSpeedMultiplier;
    public bool getAllowPullInversion => allowPullInversion;
    public bool getFaceTarget => faceTarget;

    public bool getPlayWeaponPulse => playWeaponPulse;
    public Profile_CombatEffect getCombatEffectData => combatEffectData;
    public bool getOverrideOriginPoint => overrideOriginPoint;
    public Data_AnimationEvent_Area.OriginPoint getNewOriginPoint => newOriginPoint;
    public bool getDontRequireGround => dontRequireGround;
    public bool getIsEffectBasedShake => isEffectBasedShake;
    public EZCameraShake.CameraShaker.ShakeParameters getCameraShake => cameraShake;
    public bool getCreateShockwave => createShockwave;
    public bool getIsEffectBasedShockwave => isEffectBasedShockwave;
    public float getShockwaveRadius => shockwaveRadius;
    public float getShockwavePower => shockwavePower;
    public EffectHandler.CommonSoundData getCommonSoundData => commonSoundData;
}
