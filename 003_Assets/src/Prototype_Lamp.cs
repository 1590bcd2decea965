/*
 * A hanging lamp that the player's absorb pull can drop. It is held kinematic until OnAbsorb makes
 * it dynamic, knocks it downward with an impulse, plays the pull sound and flags its syncer. Every
 * collision calls Explode, which moves the impact point onto ground found just below, fires the
 * area event there, shows onCollisionShow at that point, leaves the flame to fade out and
 * deactivates the lamp.
 */
using UnityEngine;



public class Prototype_Lamp : MonoBehaviour, IAbsorbable
{
	
    [SerializeField]
    [Tooltip("SEP to play when pulled.")]
    private Profile_SoundEffect OnPullSEP;
    [SerializeField]
    private Data_AnimationEvent_Area onCollisionAreaEvent;
    [SerializeField]
    [Tooltip("Force to add to this lamp when it is pulled by the player.")]
    private float forceOnPull = 10f;

    [SerializeField]
    [Tooltip("Gameobject to show when lamp crashes. Should be a holder for the AOE effect + dmg zone.")]
    private Transform onCollisionShow;
    [SerializeField]
    [Tooltip("SEP to play when pulled.")]
    private Profile_SoundEffect OnCollisionSEP;
    /// <summary>
    /// Reparented to the lamp's parent during Explode so its remaining particles outlive the
    /// deactivated lamp.
    /// </summary>
    [SerializeField]
    private ParticleSystem ps_flame;
    [SerializeField]
    private Rigidbody rb;
    [SerializeField]
    private Syncer syncer;

    #region Custom Absorb
    [SerializeField]
    private float absorbableRadius = 0.5f;
    [SerializeField]
    private Renderer absorbableRenderer = null;
    [SerializeField]
    private GameObject[] absorbableAdditionals = null;
    [SerializeField]
    private GameObject onAbsorbableTargetableGraphic = null;

    public bool IsAbsorbEnabled { get; set; } = true;
    public bool IsAbsorbProtected { get; set; } = false;
    public float GetAbsorbableRadius => absorbableRadius;
    public AbsorbableLockedDirection GetAbsorbableLockedDirection => AbsorbableLockedDirection.None;
    public float GetAbsorbableLockedAngle => 90f;
    public int GetAbsorbablePriority => 1;
    public float AbsorbableEmissionMultiplier { get; set; }
    public Vector3 GetAbsorbableMarkerOffset => Vector3.zero;
    public Transform GetAbsorbableTransform => transform;
    public Material GetAbsorbableMaterial => absorbableRenderer.material;
    public GameObject[] GetAbsorbableAdditionals => absorbableAdditionals;
    public GameObject OnAbsorbableTargetableGraphic => onAbsorbableTargetableGraphic;
    public MarkerType GetMarkerType => MarkerType.Invisible;

    private void Start()
    {
        // Registers with the player's absorb module so the lamp can be targeted.
        AbsorbInit();

        //hack for jet carrot lamps
        if (!rb.isKinematic)
            rb.isKinematic = true;
    }

    private void OnCollisionEnter(Collision collision)
    {
        Explode();
    }

    private void Explode()
    {
        Vector3 pos = transform.position;
        // Casts from one unit above the lamp and 3 units down, so ground up to 2 units below it
        // becomes the impact point; otherwise the lamp's own position is used.
        if (Physics.Raycast(transform.position + Vector3.up, Vector3.down, out var hit, 3f, GlobalParameters.instance.getAllGroundMask))
            pos = hit.point;

        CombatHandler.AreaEvent(pos, onCollisionAreaEvent, null);
        onCollisionShow.gameObject.SetActive(true);
        OnCollisionSEP.PlayAtOrigin(ps_flame.transform);


        // When onCollisionShow has a parent, it is moved up one level of the hierarchy before
        // being placed at the impact point.
        if(onCollisionShow.parent == null)
            onCollisionShow.parent = onCollisionShow.parent;
        else
            onCollisionShow.parent = onCollisionShow.parent.parent;

        onCollisionShow.transform.position = pos;
        // Detaching, stopping emission and scheduling destruction after 5 seconds all happen
        // before the lamp is deactivated, so the flame fades out on its own.
        ps_flame.transform.parent = transform.parent;
        ps_flame.Stop();
        Destroy(ps_flame.gameObject, 5f);
        gameObject.SetActive(false);
    }

    #region ABSORB CONFIG

    public void AbsorbInit()
    {

        Character_CustomModule_Player_Absorb.instance.AbsorbInit(this);
    }

    public void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        // Releases the kinematic hold and knocks the lamp downward; its next collision triggers
        // Explode.
        rb.isKinematic = false;
        rb.AddForce(Vector3.down * forceOnPull, ForceMode.Impulse);
        OnPullSEP.PlayAtOrigin(transform);
        syncer.FlagAsDead();
    }

    public void OnAbsorbTargeted(bool isTargeted)
    {

    }

    public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {

    }
    #endregion

    #endregion ABSORB
}
