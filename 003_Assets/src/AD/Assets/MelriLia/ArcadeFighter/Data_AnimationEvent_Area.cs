/*
 * Read-only data for an area effect spawned around a character during an animation event. It
 * describes where the effect starts (a body origin plus an offset, optionally only on ground
 * within groundDistance), an optional shockwave, a combat effect that may use its own origin, and
 * the hit radius, angle options, affected targets and hit parameters. Every setting is serialized
 * privately and exposed through get-only properties, so consumers read the settings but cannot
 * change them.
 */
using UnityEngine;


/// <summary>
/// Spawns a combat effects around a character.
/// </summary>
[UnityEngine.CreateAssetMenu(menuName = "Data/Animation Event/Area")]
public class Data_AnimationEvent_Area : UnityEngine.ScriptableObject
{

    /// <summary>
    /// Serialized by index, so new origin points must be appended to keep existing assets pointing
    /// at the same body part.
    /// </summary>
    public enum OriginPoint
    {
        RightHand,
        LeftHand,
        Feet,
        BetweenLeftAndRightHands,
        Head,
        InFront,
        WeaponTip,
        RightLeg,
        LeftLeg,
    }
    [UnityEngine.Header("Basics")]
    [UnityEngine.SerializeField] private OriginPoint originPoint = OriginPoint.Feet;

    [UnityEngine.SerializeField] private Vector3 offset = new Vector3();


    [UnityEngine.Tooltip("If toggeled, the effect will spawn only on the ground below the origin point.")]
    [UnityEngine.SerializeField] private bool requiresGround = false;

    [UnityEngine.Tooltip("Maximum ground distance from the effect origin.")]
    [UnityEngine.SerializeField] private float groundDistance = .5f;


    [UnityEngine.Space(20)]
    [UnityEngine.Header("Shockwave")]
    [UnityEngine.Tooltip("Does it creates a shockwave?")]
    [UnityEngine.SerializeField] private bool createShockwave = false;

    [UnityEngine.Tooltip("If set to -1, this will take the Effect Radius and multiply it by 3.")]
    [UnityEngine.SerializeField] private float shockwaveRadius = -1;

    [UnityEngine.Tooltip("If set to -1, this will take the Effect Radius and multiply it by 6.")]
    [UnityEngine.SerializeField] private float shockwavePower = -1;


    [UnityEngine.Space(20)]
    [UnityEngine.Header("Effects")]
    [UnityEngine.SerializeField] private Profile_CombatEffect combatEffectData;

    [UnityEngine.SerializeField] private bool overrideOriginPoint = false;
    /// <summary>
    /// Meaningful only when overrideOriginPoint is checked.
    /// </summary>
    [UnityEngine.SerializeField] private OriginPoint newOriginPoint;

    [UnityEngine.Space(20)]
    [UnityEngine.Header("Hitting")]
    [UnityEngine.SerializeField] private float effectRadius = 1;

    [UnityEngine.Tooltip("If toggled, the angle of the hit will be based on the facing of the character.Otherwise, it will be base on the position of the hit.")]
    [UnityEngine.SerializeField] private bool hitAngleBaseOnOwner = true;

    [UnityEngine.Tooltip("If toggled, attacker's facing direction is taken into account.")]
    [UnityEngine.SerializeField] private bool impactTowardsFacingDirection = false;

    [UnityEngine.Space]
    [UnityEngine.SerializeField] private AffectTargets affectTargets;
    [UnityEngine.SerializeField]
    private CommonHitParameters hitParameters;



    /// <summary>
    /// Plain pass-through getters; there are no setters, so the asset's values change only through
    /// serialization.
    /// </summary>
    public OriginPoint getOriginPoint => originPoint;
    public Vector3 getOffset => offset;
    public bool getRequiresGround => requiresGround;
    public float getGroundDistance => groundDistance;
    public bool getCreateShockwave => createShockwave;
    public float getShockwaveRadius => shockwaveRadius;
    public float getShockwavePower => shockwavePower;
    public Profile_CombatEffect getCombatEffectData => combatEffectData;
    public bool getOverrideOriginPoint => overrideOriginPoint;
    public OriginPoint getNewOriginPoint => newOriginPoint;
    public float getEffectRadius => effectRadius;
    public bool getImpactTowardsFacingDirection => impactTowardsFacingDirection;
    public bool getHitAngleBaseOnOwner => hitAngleBaseOnOwner;
    public AffectTargets getAffectTargets => affectTargets;
    public CommonHitParameters getHitParameters { get => hitParameters; }
}
