/*
 * Platform that the player can pull from the background into the foreground. At Start it plays
 * "Exit" and registers with the player's absorb module. OnAbsorb brings it forward, blocks further
 * pulls and fires invokeOnPulled. ResetTimer then waits timeInForeground, fires invokeOnReturn,
 * plays "Exit" and re-enables pulling only after that clip's length. The IAbsorbable members
 * mostly return serialized fields or fixed values.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// This class is to allow the platform to be pulled and then resumed, but only have one direction and other configuration
/// </summary>
public class Gameplay_BackgroundPlatform_Pullable : MonoBehaviour, IAbsorbable
{
    #region Exposed Variables
    [Space]
    [SerializeField] private Animator platformAnimator;
    [SerializeField] private Transform pullableTransform;
    [SerializeField] private ParticleSystem ps_onEnter;
    [SerializeField] private ParticleSystem ps_onExit;
    [SerializeField] 
    [Tooltip("How long will the platfor remain in the foreground before pulling back?")]
    private float timeInForeground = 3;


    [Space]
    [SerializeField] private UnityEvent invokeOnPulled;
    [SerializeField] private UnityEvent invokeOnReturn;

    [SerializeField] private AbsorbableLockedDirection pullDirection = AbsorbableLockedDirection.Up;
    [SerializeField] private float pullAngle = 360;
    [SerializeField] private Transform absorbableGraphicCarrier_enabled;
    [SerializeField] private Transform absorbableGraphicCarrier_disabled;
    [SerializeField] private Renderer absorbableRenderer;
    [SerializeField] private GameObject[] absorbableAdditionals;
    [SerializeField] private GameObject onAbsorbableTargetableGraphic;
    /// <summary>
    /// The property starts at 6 and is overwritten from absorbableRadius in Start, so before Start
    /// it reads 6 whatever the field holds.
    /// </summary>
    [SerializeField] private float absorbableRadius = 6f; public float GetAbsorbableRadius { get; set; } = 6f;
    #endregion
    #region Variables
    private bool _absorable = true;
    /// <summary>
    /// The setter keeps the two graphic carriers in step with the flag, and both must be assigned.
    /// The backing field starts true without the setter running, so the carriers are first synced
    /// on the first assignment.
    /// </summary>
    public bool IsAbsorbEnabled
    {
        get
        {
            return _absorable;
        }
        set
        {
            _absorable = value;
            absorbableGraphicCarrier_enabled.gameObject.SetActive(value);
            absorbableGraphicCarrier_disabled.gameObject.SetActive(!value);
        }
    }
    public bool IsAbsorbProtected { get; set; } = false;
    #endregion

    #region Interface Implementation

    public AbsorbableLockedDirection GetAbsorbableLockedDirection
    {
        get { return pullDirection; }
    }

    public float GetAbsorbableLockedAngle
    {
        get { return pullAngle; }
    }

    public int GetAbsorbablePriority
    {
        // Fixed priority of 5; the pickup item reports 2.
        get { return 5; }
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
            return pullableTransform;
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

    public void OnAbsorbTargeted(bool isTargeted)
    {
        
    }

    public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        
    }
    #endregion

    #region Main Methods
    private void Start()
    {
        // Makes the platform start in its background pose.
        platformAnimator.Play("Exit");

        AbsorbInit();

        GetAbsorbableRadius = absorbableRadius;
    }

    #endregion

    #region Custom Methods

    public void AbsorbInit()
    {
        Character_CustomModule_Player_Absorb.instance.AbsorbInit(this);
    }

    public void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        ps_onEnter.Play();
        platformAnimator.Play("Enter");
        // Cleared right away so the platform cannot be pulled again while it is forward or
        // returning.
        IsAbsorbEnabled = false;
        invokeOnPulled.Invoke();
        StartCoroutine(ResetTimer());
    }

    private IEnumerator ResetTimer()
    {
        yield return new WaitForSeconds(timeInForeground);

        invokeOnReturn.Invoke();
        ps_onExit.Play();
        platformAnimator.Play("Exit");
        // Animator.Play takes effect on the next animator update; Update(0f) applies it now, so
        // the next line reads the "Exit" state and not the previous one.
        platformAnimator.Update(0f);

        // Waits the length of the current state on layer 0, which is "Exit" after the forced
        // update.
        yield return new WaitForSeconds(platformAnimator.GetCurrentAnimatorStateInfo(0).length);

        // Goes through the setter, so the enabled graphic comes back only when the platform has
        // finished returning.
        IsAbsorbEnabled = true;
    }
    #endregion
}
