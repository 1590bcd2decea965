/*
 * Moves a spawned pickup toward the player character's head socket on every physics step and
 * collects it once it is close enough and a short random delay has passed. Start picks the target
 * and randomizes size, ramp speed and delay. Launch gives the initial velocity, which the homing
 * then bends toward the target. PickUp credits currency only for the CurrencyDrop type, plays
 * feedback and stops the movement.
 */
using UnityEngine;

public class Gameplay_CurrencyDrop : MonoBehaviour
{
    [Space]
    public float currencyAmount = 3;

    /// <summary>
    /// JustVisual runs the same flight and pickup feedback as CurrencyDrop but never touches the
    /// inventory.
    /// </summary>
    enum Type
    {
        JustVisual,
        CurrencyDrop
    };

    [SerializeField] Type type;

    [Space]
    [SerializeField] private float pickDistance = 0.3f, movementSpeed = 1, velocityStartupSpeed = 50;

    [SerializeField] private Vector3 launchVelocity = Vector3.zero;
    public Vector3 getLaunchVelocity { get { return launchVelocity; } }

    public EffectHandler.CommonSoundData onPickupSound;
    [SerializeField] private ParticleSystem playParticleOnPickup;
    [SerializeField] private Transform disableOnPickup;
    [SerializeField] private ParticleSystem[] stopPlayOnPick;
    /// <summary>
    /// Starts at 0 and ramps toward 50 at velocityStartupSpeed per second. It limits how fast the
    /// velocity may turn toward the target. At 50 per second and a 0.02 s step, it grows by 1 per
    /// step and reaches 50 after one second.
    /// </summary>
    private float speedChangeRate;


    bool alreadyPicked;

    #region Movement

    Vector3 automatic_currentVelocity;
    float automaticMovementSpeedBooster = 0.5f;
    Transform automatic_targetTransform;

    #endregion

    private void Start()
    {
        //adds slight randomness
        transform.localScale *= Random.Range(0.5f, 1.1f);

        automatic_targetTransform = Character_CustomModule_PlayerController.playerCharacter.getGraphicHandler.GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.Head).getSocketTransform;
        transform.tag = "Effect_AvoidBlackhole";

        //adds slight randomness
        velocityStartupSpeed *= Random.Range(0.75f, 1.25f);
        // Until this time passes the drop cannot be collected, even if it starts inside
        // pickDistance.
        pickupableTime = Time.time + Random.Range(0.5f, 1.35f);
    }

    void FixedUpdate()
    {
        if (alreadyPicked)
            return;

        HandleAutomaticMovement();
    }

    public void Launch(Vector3 launchVector)
    {
        automatic_currentVelocity = launchVector;

        if (Character_CustomModule_Player_Absorb.didRecentlyAbsorbUnleash)
        {
            // At 9000 the rate reaches its cap of 50 in a single step (9000 × 0.02 = 180), so the
            // drop homes in almost at once.
            velocityStartupSpeed = 9000;
            movementSpeed *= 2;
        }

    }

    private void HandleAutomaticMovement()
    {
        speedChangeRate = Mathf.MoveTowards(speedChangeRate, 50, Time.fixedDeltaTime * velocityStartupSpeed);

        Vector3 desiredVelocity = (automatic_targetTransform.position - transform.position).normalized * movementSpeed;
        automatic_currentVelocity = Vector3.MoveTowards(automatic_currentVelocity, desiredVelocity, speedChangeRate * Time.fixedDeltaTime);

        // The extra Lerp pulls a further fraction 0.1 × rate × dt toward the desired velocity,
        // which is 10 % per step at the cap with a 0.02 s step.
        automatic_currentVelocity = Vector3.Lerp(automatic_currentVelocity, desiredVelocity, speedChangeRate * 0.1f * Time.fixedDeltaTime);
        automaticMovementSpeedBooster += Time.fixedDeltaTime;

        transform.position += automatic_currentVelocity * Time.fixedDeltaTime;

        // Vector2.Distance ignores z. The distance covered in one step is added to pickDistance so
        // that a fast drop cannot pass the target between checks. For example, 0.3 + 5 units/s ×
        // 0.02 = 0.4.
        if (Time.time > pickupableTime && Vector2.Distance(transform.position, automatic_targetTransform.position) < pickDistance + (automatic_currentVelocity.magnitude * Time.fixedDeltaTime))
        {
            PickUp();
        }
    }

    float pickupableTime;

    public void PickUp()
    {
        if (type == Type.CurrencyDrop)
        {
            if(currencyAmount > 0)
            {
                PlayerData_Inventory.instance.ModifyCurrency((int)currencyAmount, true);
            }
        }

        EffectHandler.PlayCommonSoundEffectAtPosition(transform.position, onPickupSound);
        playParticleOnPickup.Play();
        disableOnPickup.gameObject.SetActive(false);
        foreach (ParticleSystem p in stopPlayOnPick)
            p.Stop();
        // The delay gives the pickup particles time to play. alreadyPicked stops FixedUpdate from
        // moving the drop or triggering PickUp again.
        Destroy(gameObject, 3);
        alreadyPicked = true;
    }
}
