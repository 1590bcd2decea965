/*
 * Regrows a bomb inside a PropHandler after the current one is launched. It listens to the child
 * bomb's delegate_onLaunch. A launch disables the prop collider and starts two timers that Update
 * polls. One plays the pre-creation particle and sound after particleStartDelay; the other
 * instantiates a fresh bomb after newBombCreationDelay. Each new bomb is subscribed in turn, so
 * the cycle repeats.
 */
using UnityEngine;

[RequireComponent(typeof(PropHandler))]
public class Gameplay_Prop_BuriedBomber_Respawner : MonoBehaviour
{

    [SpaceAttribute()]
    [SerializeField]
    private GameObject bombPrefab;
    [SerializeField]
    private Profile_SoundEffect whileClosedSEP;

    [SerializeField]
    private ParticleSystem precreationParticle;
    [SerializeField]
    private Profile_SoundEffect precreationSEP;

    [SerializeField]
    private ParticleSystem creationParticle;
    [SerializeField]
    private Profile_SoundEffect creationSEP;

    [SerializeField]
    float newBombCreationDelay = 3;
    [SerializeField]
    float particleStartDelay = 3;

    Collider propCollider;

    private Gameplay_Prop_BuriedBomber currentBomb;
    PropHandler propHandler;
    void Start()
    {
        propHandler = GetComponent<PropHandler>();
        // Requires a bomb child to exist at Start.
        currentBomb = GetComponentInChildren<Gameplay_Prop_BuriedBomber>();
        currentBomb.delegate_onLaunch += OnBombLaunch;
        propCollider = GetComponent<Collider>();
    }

    /// <summary>
    /// -1 marks a timer as not running; each fires once and resets itself.
    /// </summary>
    float bombLaunchTime = -1;
    float particleStartTime = -1;
    void Update()
    {
        if (bombLaunchTime != -1 && Time.time > bombLaunchTime + newBombCreationDelay)
        {
            bombLaunchTime = -1;
            CreateNewBomb();
        }

        if (particleStartTime != -1 && Time.time > particleStartTime + particleStartDelay)
        {
            particleStartTime = -1;
            precreationParticle.Play();
            precreationSEP.PlayAtOrigin(transform);
        }
    }

    void OnBombLaunch()
    {
        // Unsubscribing means a repeated launch event from the same bomb cannot restart the
        // timers.
        currentBomb.delegate_onLaunch -= OnBombLaunch;
        bombLaunchTime = Time.time;
        particleStartTime = Time.time;
        whileClosedSEP.PlayAtOrigin(transform);
        if (propCollider != null)
            propCollider.enabled = false;
    }

    private void CreateNewBomb()
    {
        // Parented here with an identity local transform. The prefab root must carry
        // Gameplay_Prop_BuriedBomber for the next subscription.
        GameObject bomb = Instantiate(bombPrefab, transform);
        bomb.transform.localPosition = Vector3.zero;
        bomb.transform.localEulerAngles = Vector3.zero;
        bomb.transform.localScale = Vector3.one;

        currentBomb = bomb.GetComponent<Gameplay_Prop_BuriedBomber>();
        currentBomb.delegate_onLaunch += OnBombLaunch;
        creationParticle.Play();
        creationSEP.PlayAtOrigin(transform);

        if (propCollider != null)
            propCollider.enabled = true;
    }
}
