/*
 * Inspector-authored description of a combat visual: which particle prefab to spawn, how long and
 * how fast it plays, its scale, where it is placed relative to the caster, and the camera shake,
 * sound and optional shockwave that go with it. The object only stores these settings behind
 * read-only getters. Each Play method hands the whole profile to
 * EffectHandler.instance.PlayCombatEffect, which does the spawning, so EffectHandler must exist
 * before any of them is called; the variants differ only in the position and parent transform they
 * pass.
 */
using UnityEngine;
using EZCameraShake;

[ CreateAssetMenu( menuName = "Data/Profile/Combat Effect")]
public class Profile_CombatEffect : ScriptableObject
{
    [ SerializeField ] [ Tooltip( "If toggeled, the effect will spawn only on the ground below the origin point.")] private bool requiresGround = false;
    [ SerializeField ] [ Tooltip( "Maximum ground distance from the effect origin.")] private float groundDistance = 0.5f;

    [ Space ]
    [ SerializeField ] [ Tooltip("The prefab of the particle system to be played.") ] private GameObject effectPrefab;
    /// <summary>
    /// -1 selects the root particle system's own duration instead of a fixed time.
    /// </summary>
    [ SerializeField ] [ Tooltip("How long in seconds before the effect is destroyed. \nSet to -1 for the duration of the root particle system.") ] private float particleLifetime = -1;
    [ SerializeField ] [ Tooltip("How long in seconds before the effect is destroyed. \nSet to -1 for the duration of the root particle system.") ] private float particlePlaybackSpeed = -1;
    [ Space ]
    [ SerializeField ] [ Tooltip("Scale multiplier for the particle system's transform.")] private Vector3 scale = Vector3.one;

    [ Space ]
    [ SerializeField ] [ Tooltip ( "The point which the effect will be created at.")] private Data_AnimationEvent_Area.OriginPoint effectOriginPoint = Data_AnimationEvent_Area.OriginPoint.Feet;
    [ SerializeField ] [ Tooltip("If this is checked, the effect will get an additional offset based on the casting character's width and weapon reach range (Affected by facing direction).") ] private bool offsetByBasics = false;
    [ SerializeField ] [ Tooltip("Additional position offset for the effect.\nThis is affected by the facing direction of the casting character.") ] private Vector3 additionalOffset = Vector3.zero;
    [ SerializeField ] [ Tooltip("If this is checked, the effect's parent will be set to the origin point.") ] private bool parentToSocket = false;
    /// <summary>
    /// Socket name exposed through getSocketName, next to the parentToSocket option.
    /// </summary>
    [ SerializeField ] string socketName;

    [ Space ]
    [ SerializeField ] CameraShaker.ShakeParameters cameraShake = new CameraShaker.ShakeParameters( 1f, 2f, 0f, 0f );

    [ Space ]
    [ SerializeField ] EffectHandler.CommonSoundData commonSoundData = new EffectHandler.CommonSoundData();

    [ Space ]
    [ SerializeField ] [ Tooltip( "Does this event creates a shockwave?") ] bool createShockwave = false;
    /// <summary>
    /// Only matters when createShockwave is set.
    /// </summary>
    [ SerializeField ] [ Tooltip( "If this is checked, the Shockwave effect will only occur when the particle effect does.") ] bool isEffectBasedShockwave = true;
    [ SerializeField ] [ Tooltip( "How far the shockwave goes") ] float shockwaveRadius = 2;
    [ SerializeField ] [ Tooltip( "How hard it affects rigidbodies in range (also used for sound mechanic)") ] float shockwavePower = 1;



    #region Public Interface
    public bool getRequiresGround => requiresGround;
    public float getGroundDistance => groundDistance;
    public GameObject getEffectPrefab => effectPrefab;
    public float getParticleLifetime => particleLifetime;
    public float getParticlePlaybackSpeed => particlePlaybackSpeed;
    public Vector3 getScale => scale;
    public Data_AnimationEvent_Area.OriginPoint getEffectOriginPoint => effectOriginPoint;
    public bool getOffsetByBasics => offsetByBasics;
    public Vector3 getAdditionalOffset => additionalOffset;
    public bool getParentToSocket => parentToSocket;
    public string getSocketName => socketName;
    public CameraShaker.ShakeParameters getCameraShake => cameraShake;
    public EffectHandler.CommonSoundData getCommonSoundData => commonSoundData;
    public bool getCreateShockwave => createShockwave;
    public bool getIsEffectBasedShockwave => isEffectBasedShockwave;
    public float getShockwaveRadius => shockwaveRadius;
    public float getShockwavePower => shockwavePower;

    public void PlayAtPosition(Vector3 position)
    {
        EffectHandler.instance.PlayCombatEffect(this, position, null, 1, true);
    }

    public void PlayAtPlayer()
    {
        // Reads the player character's current position, so a player character must exist when
        // this runs.
        EffectHandler.instance.PlayCombatEffect(this, Character_CustomModule_PlayerController.playerCharacter.transform.position, null, 1, true);
    }

    public void PlayAtCamera()
    {
        // Spawns at the CameraZoomer's position, so the effect appears wherever the camera
        // currently is.
        EffectHandler.instance.PlayCombatEffect(this, CameraZoomer.instance.transform.position, null, 1, true);
    }

    public void PlayInParent( Vector3 position, Transform parent)
    {
        EffectHandler.instance.PlayCombatEffect( this, position, parent, 1, true );
    }

    public void PlayInGraphicHandler(Vector3 position, CharacterHandler parentCharacter)
    {
        // Parents to the graphic handler by default and switches to its Chest socket when that
        // socket has a transform; the spawn position is still the graphic handler's position plus
        // the offset, e.g. offset (0,1,0) lands one unit above the graphic handler root, not above
        // the socket.
        Transform parentTransform = parentCharacter.getGraphicHandler.transform;
        if (parentCharacter.getGraphicHandler.GetGraphicSocket("Chest").getSocketTransform != null)
        {
            parentTransform = parentCharacter.getGraphicHandler.GetGraphicSocket("Chest").getSocketTransform;
        }    
        EffectHandler.instance.PlayCombatEffect(this, parentCharacter.getGraphicHandler.transform.position + position, parentTransform, 1, true);
    }
    #endregion
}
