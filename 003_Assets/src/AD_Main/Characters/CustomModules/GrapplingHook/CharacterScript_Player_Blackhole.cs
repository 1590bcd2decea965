using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine.Events;

public class CharacterScript_Player_Blackhole : MonoBehaviour
{
    public static CharacterScript_Player_Blackhole instance;
    public Transform emitFromPoint;

    #region Effect Parameters

    [Space]

    // Strength
    [Header("Pulling Factor")]
    [SerializeField] private float PullRadius;
    [SerializeField] private float GravitationalPull;

    [SerializeField] private float MinRadius;
    [SerializeField] private float DistanceMultiplier;

    [SerializeField] private GameObject absorbForcefield = null;
    [SerializeField] private Transform absorbTargetingTransform = null;
    [SerializeField] private GameObject absorbTargetingPng = null;
    [SerializeField] private ParticleSystem absorbTargetingPS = null;

    [Space]

    [SerializeField] private EffectHandler.CommonSoundData absorbStartSound = null;
    [SerializeField] private EffectHandler.CommonSoundData absorbEndSound = null;
    [SerializeField] private AudioSource absorbLoopSource = null;

    /// <summary>
    /// A defensive collider used to allow the player to have a buffer of a few frames to parry before the attack lands.
    /// </summary>
    [Space]
    [SerializeField] private GameObject extraParryCollider = null;

    [SerializeField] private FootStepsMechanic[] footstepMechanics = null;

    #endregion


    #region Fields

    public LayerMask LayersToPull;
    private float strengthMultiplier = 1f;
    private bool isActive;

    /// <summary>
    /// Time at which this absorb mechanic will force stop.
    /// </summary>
    private float effectStopTime;
    private float absorbLoopVolume;
    #endregion


    #region Getters and Setters

    public Transform getAbsorbTargetingTransform { get { return absorbTargetingTransform; } }
    public GameObject getAbsorbTargetingPng { get { return absorbTargetingPng; } }
    public ParticleSystem getAbsorbTargetingPS { get { return absorbTargetingPS; } }
    public GameObject getExtraParryCollider { get { return extraParryCollider; } }

    #endregion



    void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        absorbLoopVolume = absorbLoopSource.volume;
        GUI_ControlPanel.instance.delegate_onGamePause += OnGamePause;
    }

    private void OnDestroy()
    {
        GUI_ControlPanel.instance.delegate_onGamePause -= OnGamePause;
    }

    // FixedUpdate is called once per tick
    void FixedUpdate()
    {
        HandleDuration();

        PullEffect();
    }

    #region Methods
    /// <summary>
    /// Called when the game is paused or unpaused.
    /// </summary>
    /// <param name="toPause"></param>
    private void OnGamePause(bool toPause)
    {
        if (toPause) absorbLoopSource.Pause();
        else absorbLoopSource.UnPause();
    }

    /// <summary>
    /// Method called every fixed update tick. Will retrieve all colliders that overlap with a sphere that has as dimensions the attributes of this component, and will apply force and torque to the rigidbodies of these colliders, if they do exist.
    /// </summary>
    private void PullEffect()
    {
        // No effect if not active
        if (!isActive) return;

        // Noise factor creates a "wave" like effect on the forcefield
        Vector3 pullPoint = emitFromPoint.position + new Vector3(Mathf.PerlinNoise(Time.time, Time.time) * 0.75f, 0);

        foreach (Collider overlappedCollider in Physics.OverlapSphere(emitFromPoint.position, PullRadius, LayersToPull))
        {
            // Objects that should be avoided by the blackhole are not affected
            if (overlappedCollider.CompareTag("Effect_AvoidBlackhole")) continue;

            // This blackhole has no effect on rigidbodyless objects
            Rigidbody overlappedRigidbody = overlappedCollider.GetComponent<Rigidbody>();
            if (overlappedRigidbody == null) continue;


            // Determine direction of pull, and how intense the applied force will be
            Vector3 pullVector = pullPoint - overlappedCollider.transform.position;

            // If too close to center of hole, no effect
            if (pullVector.magnitude < MinRadius) continue;

            float pullIntensityRatio = pullVector.sqrMagnitude * DistanceMultiplier + 1;

            overlappedRigidbody.AddForce(pullVector.normalized * (GravitationalPull / pullIntensityRatio) * strengthMultiplier * overlappedRigidbody.mass * Time.fixedDeltaTime);
            overlappedRigidbody.AddTorque(pullVector.normalized * (GravitationalPull / pullIntensityRatio) * strengthMultiplier * overlappedRigidbody.mass * 2 * Time.fixedDeltaTime);
        }
    }

    /// <summary>
    /// Deactivate this component once its duration has elapsed.
    /// </summary>
    private void HandleDuration()
    {
        if (!isActive || effectStopTime == -1) return;

        if (Time.time > effectStopTime) Stop();
    }

    public void Play(float duration, float force = 1)
    {
        isActive = true;
        effectStopTime = duration == -1 ? -1 : Time.time + duration;
        absorbForcefield.SetActive(true);
        strengthMultiplier = force;

        absorbLoopSource.volume = absorbLoopVolume;
        absorbLoopSource.Play();
        EffectHandler.PlayCommonSoundEffectAtPosition(transform.position, absorbStartSound);

        // In case a stop coroutine was taking place
        StopAllCoroutines();
    }

    /// <summary>
    /// Stop this blackhole mechanic.
    /// </summary>
    public void Stop(float delay = 0)
    {
        // If already deactivated or if cannot start coroutines
        if (!isActive || !gameObject.activeInHierarchy) return;

        if (delay > 0)
        {
            effectStopTime = Time.time + delay;
        }
        else
        {
            isActive = false;
            absorbForcefield.SetActive(false);
        }

        StartCoroutine(FadeAbsorbLoopOut());
        EffectHandler.PlayCommonSoundEffectAtPosition(transform.position, absorbEndSound);
    }

    private IEnumerator FadeAbsorbLoopOut()
    {
        while (absorbLoopSource.volume != 0)
        {
            absorbLoopSource.volume = Mathf.MoveTowards(absorbLoopSource.volume, 0, absorbLoopVolume * 3 * Time.deltaTime);
            yield return null;
        }
    }

    /// <summary>
    /// Toggle all footstep mechanics within reach of this blackhole.
    /// </summary>
    /// <param name="enabled"></param>
    public void ToggleFootstepMechanic(bool enabled)
    {
        foreach (var item in footstepMechanics)
        {
            item.enabled = enabled;
        }
    }
    #endregion
}
