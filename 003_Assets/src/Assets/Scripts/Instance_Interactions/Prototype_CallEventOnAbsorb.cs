using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Prototype_CallEventOnAbsorb
/// 
/// Script that can be attached to an object with a collider, and will invoke an event when the player absorbs the object.
/// This event can be setup to call a variety of actions.
/// </summary>
public class Prototype_CallEventOnAbsorb : MonoBehaviour, IAbsorbable
{
    #region FIELDS - Serialized

    /// <summary>
    /// The UnityEvent to invoke on absorbing.
    /// </summary>
    public UnityEvent onAbsorbEvent;

    /// <summary>
    /// Should this object start as absorb enabled? If false, something external has to set this object as absorb enabled.
    /// </summary>
    [SerializeField, Tooltip("Should this object start as absorb enabled? If false, something external has to set this object as absorb enabled.")] public bool startAbsorbEnabled = true;

    private bool absorbed;

    [SerializeField] Renderer absorbableRenderer;
    [SerializeField] GameObject[] absorbableAdditionals;
    [SerializeField] GameObject onAbsorbableTargetableGraphic;
    [SerializeField] private float absorbableRadius = 6f;
    #endregion

    #region PROPERTIES (INTERFACE IMPLEMENTATIONS)
    public bool IsAbsorbEnabled { get; set; } = true;
    public bool IsAbsorbProtected { get; set; }
    public float GetAbsorbableRadius
    {
        get
        {
            return absorbableRadius;
        }
    }
    public AbsorbableLockedDirection GetAbsorbableLockedDirection
    {
        get { return AbsorbableLockedDirection.None; }
    }

    public float GetAbsorbableLockedAngle
    {
        get { return 45; }
    }

    public int GetAbsorbablePriority
    {
        get { return 0; }
    }

    public float AbsorbableEmissionMultiplier { get; set; }

    public Vector3 GetAbsorbableMarkerOffset
    {
        get
        {
            return Vector3.zero;
        }
    }

    public Transform GetAbsorbableTransform
    {
        get
        {
            return transform;
        }
    }
    public Material GetAbsorbableMaterial
    {
        get
        {
            return absorbableRenderer.material;
        }
    }
    public GameObject[] GetAbsorbableAdditionals
    {
        get
        {
            return absorbableAdditionals;
        }
    }
    public GameObject OnAbsorbableTargetableGraphic
    {
        get
        {
            return onAbsorbableTargetableGraphic;
        }
    }
    public MarkerType GetMarkerType
    {
        get
        {
            return MarkerType.Invisible;
        }
    }
    #endregion
    #region UNITY CALLS
    protected virtual void Start()
    {
        AbsorbInit();
        IsAbsorbEnabled = startAbsorbEnabled;
    }
    #endregion

    #region INTERFACE IMPLEMENTATIONS

    /// <summary>
    /// Only proceeds if the object hasn't been absorbed yet.
    /// </summary>
    /// <param name="absorber"></param>
    /// <param name="absorbPoint"></param>
    public void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        PerformAbsorbActions();
    }

    private void PerformAbsorbActions()
    {
        if (!absorbed)
        {
            onAbsorbEvent.Invoke();
            absorbed = true;
        }
    }

    public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {

    }

    public void OnAbsorbTargeted(bool isTargeted)
    {

    }
    #endregion
    public void AbsorbInit()
    {
        Character_CustomModule_Player_Absorb.instance.AbsorbInit(this as IAbsorbable);
    }
}
