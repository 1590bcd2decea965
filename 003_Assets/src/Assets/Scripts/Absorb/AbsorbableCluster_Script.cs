using UnityEngine;
using UnityEngine.Events;

#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// AbsorbableCluster_Script
/// 
/// Script that defines the base behaviour for clusters.
/// These are collections of elements that will break apart and spawn items when absorbed.
/// </summary>
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(SphereCollider))]
public class AbsorbableCluster_Script : MonoBehaviour, IAbsorbable, IHitable
{
    #region FIELDS - SERIALIZED
    [SerializeField] Rigidbody[] breakingParts;

    /// <summary>
    /// Objects to be set inactive on absorb.
    /// </summary>
    [SerializeField] GameObject[] setInactiveOnPull;

    /// <summary>
    /// UnityEvent for non-code designers to call extra methods on absorption.
    /// </summary>
    [SerializeField] UnityEvent eventOnPull;

    [SerializeField] Effect_DissolvingChildrenHandler dissolveHandler;

    [Space]
    Animator animator;
    #endregion

    #region FIELDS - PRIVATE
    private bool hasBeenAbsorbed;

    [SerializeField] Renderer absorbableRenderer;
    [SerializeField] GameObject[] absorbableAdditionals;
    [SerializeField] GameObject onAbsorbableTargetableGraphic;
    private float radius;
    #endregion

    #region PROPERTIES - INTERFACE IMPLEMENTATIONS
    public bool IsAbsorbEnabled { get; set; } = true;
    public bool IsAbsorbProtected { get; set; }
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
    public float GetAbsorbableRadius
    {
        get
        {
            return radius;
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

    public Transform GetHitableTransform
    {
        get
        {
            return transform;
        }
    }
    #endregion

    #region UNITY CALLS
    protected virtual void Start()
    {
        radius = GetComponent<SphereCollider>().radius;
        animator = GetComponent<Animator>();

        AbsorbInit();
    }
    #endregion

    #region INTERFACE IMPLEMENTATIONS - ABSORBABLE

    /// <summary>
    /// Only proceeds if the object hasn't been absorbed yet.
    /// </summary>
    /// <param name="absorber"></param>
    /// <param name="absorbPoint"></param>
    public void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        if (!hasBeenAbsorbed)
        {
            EffectHandler.instance.PlayHitEffect(transform.position, false);
            OnAbsorbEffects(absorbPoint);
            ReleaseContent(absorbPoint);

            hasBeenAbsorbed = true;
            IsAbsorbEnabled = false;
            Character_CustomModule_Player_Absorb.UpdateAbsorbableVisual(this, GetAbsorbableMaterial, absorbableAdditionals, IsAbsorbEnabled, IsAbsorbProtected);
        }
    }

    public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {

    }

    public void OnAbsorbTargeted(bool isTargeted)
    {
        animator.SetBool("isTargeted", isTargeted);
    }
    #endregion

    /// <summary>
    /// ovveride this method in children to release content
    /// </summary>
    /// <param name="absorbPoint"></param>
    public virtual void ReleaseContent(Vector3 absorbPoint)
    {
    }

    public void AbsorbInit()
    {
        Character_CustomModule_Player_Absorb.instance.AbsorbInit(this as IAbsorbable);
    }

    private void OnAbsorbEffects(Vector3 absorbPoint)
    {
        if (breakingParts.Length != 0)
        {
            foreach (Rigidbody rb in breakingParts)
            {
                rb.gameObject.layer = LayerMask.NameToLayer("Effects");
                rb.isKinematic = false;

                Vector3 force;

                if (!Character_CustomModule_Player_Absorb.didRecentlyAbsorbUnleash)
                {
                    // Sound and FX
                    if (Random.value > 0.35f)
                    {
                        EffectHandler.PlayEnvironmentalEffectAtPosition(null, Data_EnvironmentalData.EffectType.DebrisWreck, rb.transform.position);
                    }
                    else if (Random.value > 0.4f)
                    {
                        Data_EnvironmentalData.EffectGroup effectGroup = EffectHandler.instance.GetEffectGroup(null, Data_EnvironmentalData.EffectType.StepUp);
                        if (effectGroup != null && effectGroup.effectParticleSystem != null)
                        {
                            GameObject ps = Instantiate(effectGroup.effectParticleSystem.gameObject);
                            ps.transform.position = rb.transform.position;
                            ps.transform.parent = rb.transform;
                            ParticleSystem psObj = ps.GetComponent<ParticleSystem>();
                            psObj.Play();
                            Destroy(ps, psObj.main.duration);
                        }
                    }
                }

                force = Vector3.right * Random.Range(-1f, 1);
                force += (absorbPoint - transform.position).normalized * Random.Range(1f, 1.5f);
                force = new Vector3(force.x, force.y * Random.Range(0.75f, 1.25f), force.z);

                rb.AddForce(force, ForceMode.Impulse);
                rb.AddTorque(force * Random.Range(-1, 1) * 40, ForceMode.Impulse);

                if (transform.parent != null && transform.parent.gameObject.activeSelf)
                {
                    rb.transform.parent = transform.parent;
                }
                else
                {
                    rb.transform.parent = null;
                }

                //Test for draining such as artifact or sample
                Gameplay_Drainable drainable = rb.GetComponent<Gameplay_Drainable>();
                if (drainable != null) drainable.EnableDrainingOnLowVelocity();
            }
        }
        
        if (dissolveHandler != null)
        {
            dissolveHandler.StartDissolving();
        }

        if (setInactiveOnPull.Length != 0)
        {
            foreach (GameObject g in setInactiveOnPull)
            {
                g.SetActive(false);
            }

        }

        eventOnPull.Invoke();
    }

    /// <summary>
    /// Default take hit implementation. Calls Kill().
    /// </summary>
    /// <param name="hitParameters"></param>
    public void TakeHit(HitParameters hitParameters)
    {
        Kill();
    }

    public void TakeHeal(float healAmount)
    {

    }

    /// <summary>
    /// Default kill implementation. Call OnAbsorb() on death.
    /// </summary>
    public void Kill()
    {
        OnAbsorb(Character_CustomModule_PlayerController.playerCharacter, Character_CustomModule_PlayerController.playerCharacter.getCrushTeleportPoint);
    }
}
