/*
 * Fades an object out through its material's _DissolveAmount when the player absorbs it, by a
 * direct absorb, a parry release within range or a manual call. Start registers the object with
 * the absorb module and subscribes to the parry module's release delegate. Every entry point
 * funnels into PerformAbsorbActions, which uses startFade as a one-shot latch. On the first call
 * it plays the absorbed particles, turns the holder toward the player, disables further absorbing
 * and starts the fade that Update advances each frame. Before that, targeting only toggles a
 * particle effect.
 */
using UnityEngine;
/// <summary>
/// Prototype_DissolveOnAbsorb
/// 
/// Script used to dissolve an object when the player pulls it.
/// Object must have a collider.
/// </summary>

public class Prototype_DissolveOnAbsorb : MonoBehaviour, IAbsorbable
{
    #region FIELDS - Serialized
    [SerializeField] private Renderer absorbableRenderer;

    [SpaceAttribute, Tooltip("Speed multiplier for dissolve."), SerializeField]
    private float fadeSpeed = 1f;
    [SerializeField, Tooltip("Alpha to move towards (0 - transparent)")]
    private float minAlpha = 0f;
    [SerializeField, Tooltip("At this alpha, turn the gameobject off")]
    private float alphaSetActiveLimit = 0.05f;

    [SpaceAttribute]
    [SerializeField] private ParticleSystem absorbedParticle;
    [SerializeField] private ParticleSystem targetedParticle;
    [SerializeField] private GameObject holder;
    [SerializeField] private UnityEngine.Events.UnityEvent invokeOnAbsorb;

    [SerializeField, Tooltip("Maximum distance to be affected by the player parry/absorb")] private float absorbableRadius = 6f;
    #endregion

    #region FIELDS - Private
    private CharacterHandler playerCharacter;
    private bool startFade;

    [SerializeField] GameObject[] absorbableAdditionals;
    [SerializeField] GameObject onAbsorbableTargetableGraphic;
    #endregion

    #region PROPERTIES (INTERFACE IMPLEMENTATIONS)
    public bool IsAbsorbEnabled { get; set; } = true;
    public bool IsAbsorbProtected { get; set; }

    /// <summary>
    /// Renderer.material returns this renderer's own material instance, so dissolve changes made
    /// through this getter affect only this object.
    /// </summary>
    public Material GetAbsorbableMaterial
    {
        get
        {
            return absorbableRenderer.material;
        }
    }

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
    void Start()
    {
        playerCharacter = Character_CustomModule_PlayerController.playerCharacter;

        targetedParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        // Every parry release from the player reaches this object. ParryOnAbsorb filters by
        // distance alone, so this path needs no absorb targeting.
        Character_CustomModule_Player_Parry.instance.delegate_onParryRelease += ParryOnAbsorb;

        AbsorbInit();
    }

    void ParryOnAbsorb(CharacterHandler parriedCharacter)
    {
        // Compares the player's position against absorbableRadius, the same value reported as
        // GetAbsorbableRadius.
        if((Vector3.Distance(playerCharacter.transform.position, transform.position) <= absorbableRadius))
        {
            PerformAbsorbActions();
        }
    }


    void Update()
    {
        if (startFade)
        {
            // Lerp moves the value a fraction fadeSpeed * deltaTime of the remaining gap each
            // frame. For example, with value 1, minAlpha 0, fadeSpeed 1 and a 0.02 s frame, it
            // becomes 0.98, so it approaches minAlpha without reaching it.
            GetAbsorbableMaterial.SetFloat("_DissolveAmount", Mathf.Lerp(GetAbsorbableMaterial.GetFloat("_DissolveAmount"), minAlpha, fadeSpeed * Time.deltaTime));
            // Once the value is at or under alphaSetActiveLimit, it is snapped to 0, which ends
            // the slow tail of the lerp.
            if (GetAbsorbableMaterial.GetFloat("_DissolveAmount") <= alphaSetActiveLimit)
            {
                GetAbsorbableMaterial.SetFloat("_DissolveAmount", 0);
            }
        }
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

    /// <summary>
    /// Manual absorb call, typically cue from an animation event.
    /// </summary>
    public void ManualAbsorbCall()
    {
        PerformAbsorbActions();
    }

    /// <summary>
    /// Perform the main absorb actions.
    /// </summary>
    private void PerformAbsorbActions()
    {
        // startFade doubles as the already-absorbed latch, so any later absorb, parry or manual
        // call returns here.
        if (startFade) return;

        absorbedParticle.gameObject.SetActive(true);
        // Turns the holder toward the player's position at the moment of absorption.
        holder.transform.LookAt(playerCharacter.transform);
        absorbedParticle.Play();
        targetedParticle.Stop(true);
        startFade = true;

        if(null != invokeOnAbsorb)
        {
            invokeOnAbsorb.Invoke();
        }
        
        // Absorb is disabled before the shared visual update so that update receives the new false
        // state.
        IsAbsorbEnabled = false;

        Character_CustomModule_Player_Absorb.UpdateAbsorbableVisual(this, GetAbsorbableMaterial, absorbableAdditionals, IsAbsorbEnabled, IsAbsorbProtected);

    }

    public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {

    }

    public void OnAbsorbTargeted(bool isTargeted)
    {
        // Once the fade has started, targeting changes are ignored and the targeted particles stay
        // stopped.
        if (!startFade)
        {
            if (isTargeted)
            {
                holder.transform.LookAt(playerCharacter.transform);

                if (!targetedParticle.isPlaying)
                {
                    targetedParticle.Play();
                }
            }
            else
            {
                targetedParticle.Stop(true);
            }
        }
    }
    #endregion

    public void AbsorbInit()
    {
        Character_CustomModule_Player_Absorb.instance.AbsorbInit(this as IAbsorbable);
    }
}
