/*
 * Absorbable target that fires a UnityEvent when the player's absorb pulls it. It registers with
 * the absorb module in Start. Enabling absorption raises the renderer's emission multiplier, and
 * disabling it restores the saved value. With singleUse on, the first pull disables it again.
 */
using UnityEngine;
using UnityEngine.Events;

public class Gameplay_SimplePullEvent : MonoBehaviour,IAbsorbable
{
    [SerializeField] private Renderer affectedRenderer;
    [SerializeField] private bool startsActive = true;
    [SerializeField] private bool singleUse = true;
    [SerializeField] private float materialEmission = 2;
    
    
    [Space(20),SerializeField] private UnityEvent onPullEvent;

    private bool _canAbsorb;
    /// <summary>
    /// -1 marks that no emission value has been saved yet, so a disable before any enable leaves
    /// the material untouched.
    /// </summary>
    private float previousEmissionMultiplier = -1;

    public bool IsAbsorbEnabled
    {
        get => _canAbsorb;
        set
        {
            if (value)
            {
                // Renderer.material gives this renderer its own material instance, so the emission
                // change doesn't affect other objects sharing the material.
                if (affectedRenderer != null && affectedRenderer.material.HasProperty("_EmissionMultiplier"))
                {
                    // Saving before writing lets a later disable restore the earlier value, for
                    // example 1 coming back after being raised to 2.
                    previousEmissionMultiplier = affectedRenderer.material.GetFloat("_EmissionMultiplier");
                    affectedRenderer.material.SetFloat("_EmissionMultiplier",materialEmission);
                }
               
                
            }
            else
            {
                if (affectedRenderer != null &&affectedRenderer.material.HasProperty("_EmissionMultiplier") &&previousEmissionMultiplier != -1)
                {
                    affectedRenderer.material.SetFloat("_EmissionMultiplier",previousEmissionMultiplier);
                }
            }

            _canAbsorb = value;
        }
    }
    
    public bool IsAbsorbProtected => false;
    public float GetAbsorbableRadius => 0.5f;
    public AbsorbableLockedDirection GetAbsorbableLockedDirection => AbsorbableLockedDirection.None;
    public float GetAbsorbableLockedAngle => 0;
    public int GetAbsorbablePriority => 5;
    public float AbsorbableEmissionMultiplier { get; set; }

    public Vector3 GetAbsorbableMarkerOffset => Vector3.zero;

    [SerializeField] private GameObject onAbsorbableTargetableGraphic;
    public Transform GetAbsorbableTransform => transform;

    public Material GetAbsorbableMaterial => affectedRenderer?.material;

    public GameObject[] GetAbsorbableAdditionals => null;

    public GameObject OnAbsorbableTargetableGraphic => onAbsorbableTargetableGraphic;

    [SerializeField] private MarkerType markerType;
    public MarkerType GetMarkerType => markerType;

    private void Start()
    {
        AbsorbInit();

        // With startsActive false, the disable branch runs first; with nothing saved yet, it
        // changes nothing on the material.
        IsAbsorbEnabled = startsActive;
    }
    
    public void AbsorbInit()
    {
        Character_CustomModule_Player_Absorb.instance.AbsorbInit(this);
    }
    
    public void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        onPullEvent.Invoke();
       
        
        // Multi-use targets stay enabled and can be pulled again, firing the event each time.
        if (singleUse)
        {
            IsAbsorbEnabled = false;
        }
    }

    public void OnAbsorbTargeted(bool isTargeted)
    {
    }

    public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
    }
}
