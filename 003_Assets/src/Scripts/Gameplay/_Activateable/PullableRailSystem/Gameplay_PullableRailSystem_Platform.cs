/*
 * A pullable platform on a rail. Absorb pulls are forwarded to the rail handler unless the
 * absorber is standing on the platform. Each frame, the platform's own movement spins a thread
 * transform, starts or stops a movement sound, and eases an axis carrier toward a horizontal or
 * vertical pose. The absorb-interface members expose serialized settings, and Start passes the
 * platform to the player absorb module's AbsorbInit.
 */
using UnityEngine;

public class Gameplay_PullableRailSystem_Platform : MonoBehaviour, IAbsorbable
{
    [SerializeField] private Gameplay_PullableRailSystem railHandler;
    [SerializeField] private Collider platformCollider;
    [SerializeField] [Tooltip("Pull priority (higher is more important)")] private int pullPriority;
    
    [SerializeField] private Renderer absorbableRenderer;
    [SerializeField] private GameObject[] absorbableAdditionals;
    [SerializeField] private GameObject onAbsorbableTargetableGraphic;

    private bool isAbsorbEnabled = true;
    
    [SerializeField] private float pullableRadius = 2f;
    [SerializeField] private float threadRotationSpeed = 2500f;
    
    [SerializeField] private Transform rotatingThread;
    private float rotationValue;

    [SerializeField] private Transform axisCarrier;

    [SerializeField] private AudioSource movementAudioSource;
    
    /// <summary>
    /// Horizontal is a -90° turn about Z (z = -sin 45°, w = cos 45°); vertical is the identity
    /// rotation.
    /// </summary>
    private Quaternion threadRot_horizontal = new Quaternion(0f, 0f, -0.7071068f, 0.7071068f);
    private Quaternion threadRot_vertical = new Quaternion(0f, 0f, 0f, 1f);
    
    private bool threadIsHorizontal = true;
    
    private Vector3 lastPosition;

    public Collider getPlatformCollider => platformCollider;

    #region IAbsorbable IMPLEMENTING

    public bool IsAbsorbEnabled => isAbsorbEnabled;

    float IAbsorbable.GetAbsorbableRadius => pullableRadius;
    public AbsorbableLockedDirection GetAbsorbableLockedDirection => AbsorbableLockedDirection.None;

    public float GetAbsorbableLockedAngle => 60f;

    public int GetAbsorbablePriority => pullPriority;

    public float AbsorbableEmissionMultiplier { get; set; }

    public Vector3 GetAbsorbableMarkerOffset => Vector3.zero;

    public Transform GetAbsorbableTransform => transform;
    public Material GetAbsorbableMaterial => absorbableRenderer.material;
    public GameObject[] GetAbsorbableAdditionals => absorbableAdditionals;

    public GameObject OnAbsorbableTargetableGraphic => onAbsorbableTargetableGraphic;

    public bool IsAbsorbProtected { get; set; }

    public MarkerType GetMarkerType => MarkerType.Invisible;

    #endregion

    private void Start()
    {
        lastPosition = transform.position;
        rotationValue = transform.localEulerAngles.x;

        AbsorbInit();
    }

    private void Update()
    {
        // Without a thread transform the whole update is skipped, including audio and the axis
        // carrier.
        if(rotatingThread == null)
            return;
        
        // The difference is taken from the previous frame's position, so only movement since then
        // counts.
        var dif = transform.position - lastPosition;
        if (dif != Vector3.zero)
        {
            // Angle is (dx + dy) * speed * deltaTime; for example, dx = 0.01 at deltaTime 0.016
            // gives 0.01 * 2500 * 0.016 = 0.4°. Z movement is ignored, and equal opposite x and y
            // moves cancel out.
            rotatingThread.Rotate(Vector3.right, (dif.x + dif.y) * threadRotationSpeed * Time.deltaTime);

            // Sound keeps playing while the platform moves and stops on the first frame without
            // movement.
            if (!movementAudioSource.isPlaying)
                movementAudioSource.Play();
        }
        else if(movementAudioSource.isPlaying)
            movementAudioSource.Stop();
        lastPosition = transform.position;
        
        // Lerp factor deltaTime * 10 closes about a sixth of the remaining angle per frame at 60
        // fps, so the carrier eases in rather than snapping.
        axisCarrier.rotation = Quaternion.Lerp(axisCarrier.rotation, threadIsHorizontal ? threadRot_horizontal : threadRot_vertical, Time.deltaTime * 10f);
    }

    public void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        // if absorbed by a character standing on the platform, ignore the pull
        
        if (absorber.getMovementHandler.getFlag_currentGroundTransform == platformCollider.transform) 
            return;
        
        // The pull target is the absorb point lowered by 0.5 units along world up.
        railHandler.GotPulled(
            absorbPoint 
            - Vector3.up * 0.5f 
        );
    }

    public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
    }

    public void OnAbsorbTargeted(bool isTargeted)
    {
    }

    public void AbsorbInit()
    {
        Character_CustomModule_Player_Absorb.instance.AbsorbInit(this);
    }

    public void SetThreadRotation(bool horizontal)
    {
        // Only the flag is set; Update applies the new pose gradually.
        threadIsHorizontal = horizontal;
    }
    
    public void SetAbsorbEnabled(bool enabled) => isAbsorbEnabled = enabled;
}
