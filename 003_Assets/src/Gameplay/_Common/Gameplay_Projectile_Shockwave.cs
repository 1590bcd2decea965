/*
 * A ground-hugging shockwave. Once launched with a velocity, it moves each frame and box-casts
 * down to snap its height to the ground. It stops when no ground lies within reach or when its
 * lifetime runs out. While eruptionPrefab is set, it spawns eruptions on a timer at its position,
 * even before launch. Stopping halts the particles, disables the damager and destroys the object.
 */
using UnityEngine;

public class Gameplay_Projectile_Shockwave : MonoBehaviour
{
    [SerializeField]
    private Vector3 shockwaveScale = new Vector3(0.3f, 0.5f, 0.3f);
    [SerializeField]
    private float maxGroundDistance = 1f;
    [SerializeField]
    private ParticleSystem shockwaveParticle;
    [SerializeField]
    private Transform damagerTransform;
    [SerializeField]
    private float eruptionInterval = 0.15f;
    [Space]
    [SerializeField]
    private GameObject eruptionPrefab;
    [SerializeField]
    private float eruptionLifetime = 10f;
    /// <summary>
    /// A value of -1 means eruptions are off; Start sets a real time only when eruptionPrefab is
    /// assigned.
    /// </summary>
    private float nextEruptionTime = -1f;


    private float lifetime = 0f;
    private Vector3 movementVelocity = Vector3.zero;
    private RaycastHit raycastHit;


    /// <summary>
    /// Write-only: forwards the multipliers to the Volume_DamageZone on damagerTransform, so that
    /// object must carry one.
    /// </summary>
    public CommonHitParameters.TargetSpecificMultipliers targetSpecificMultipliers
    {
        set
        {
            if (damagerTransform != null)
                damagerTransform.GetComponent<Volume_DamageZone>().hitParameters.SetNewtargetSpecificMultipliers(value);
        }
    }


    void Start()
    {
        if (eruptionPrefab != null)
            nextEruptionTime = Time.time + eruptionInterval;
    }

    private bool didStop = false;

    void Update()
    {
        if (didStop) return;

        if (movementVelocity != Vector3.zero)
        {
            transform.position += movementVelocity * Time.deltaTime;

            // The cast starts 0.4 plus half the box height above the object, so with the default
            // scale it starts 0.65 up and searches 1 unit down; a miss counts as a ledge and stops
            // the wave.
            if (Physics.BoxCast(transform.position + Vector3.up * (0.4f + shockwaveScale.y * 0.5f), shockwaveScale, Vector3.down, out raycastHit, Quaternion.identity, maxGroundDistance, GlobalParameters.instance.getAllGroundMask))
                transform.position = new Vector3(transform.position.x, raycastHit.point.y, transform.position.z);
            else
                StopShockwave();
        }


        if (nextEruptionTime != -1 && Time.time > nextEruptionTime)
        {
            Destroy(Instantiate(eruptionPrefab, transform.position, Quaternion.identity), eruptionLifetime);
            nextEruptionTime = Time.time + eruptionInterval;
        }


        // A lifetime of zero or less never times out; only a positive value counts down.
        if (lifetime > 0f)
        {
            lifetime -= Time.deltaTime;

            if (lifetime <= 0f)
                StopShockwave();
        }
    }

    void StopShockwave()
    {
        movementVelocity = Vector3.zero;

        if (shockwaveParticle != null)
            shockwaveParticle.Stop();

        if (damagerTransform != null)
            damagerTransform.gameObject.SetActive(false);


        // The delay of one particle duration lets already emitted particles play out before
        // removal.
        Destroy(gameObject, shockwaveParticle != null ? shockwaveParticle.main.duration : 0f);
        // This keeps Update from stopping again or spawning more eruptions during the delayed
        // destroy.
        didStop = true;
    }

    public void LaunchShockwave(Vector3 velocity, float lifetime)
    {
        movementVelocity = velocity;
        this.lifetime = lifetime;
    }
}
