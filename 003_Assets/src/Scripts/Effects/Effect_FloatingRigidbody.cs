/*
 * Makes a rigidbody drift around an anchor. Awake leaves a probe object at the starting spot under
 * the original parent, and Start moves this object under a shared carrier and back onto the probe.
 * Update picks random target points near the probe and pushes the body away when the player comes
 * close. FixedUpdate damps the velocity and steers toward the target. The object destroys itself
 * once the probe is gone, and SetActive switches between gravity-free floating and falling.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Effect_FloatingRigidbody : MonoBehaviour
{
    [SerializeField] private bool isActive = true;

    [Space]
    [SerializeField] private float spreadDistance = 0.2f;
    [SerializeField] private float movementSpeed = 0.3f;
    [SerializeField] private float distanceSpeedMultiplier = 30f;

    [SerializeField] private float minimumDistanceToPlayer = 1f;

    private float lastTargetPositionRefreshCount;
    private Rigidbody rigidBody;
    private GameObject probe;
    private Vector3 targetPoint;
    private string desiredParentName = "Floating Rigidbodies Carrier";

    private Renderer graphicRenderer;

    private Transform playerTransform;
    
    private float distanceToTarget;
    private float targetPositionRefreshRate = 2f;

    public Rigidbody getRigidbody {
        get {
            return rigidBody;
        }
    }

    private void Awake()
    {
        // The probe stays under the original parent, so moving that parent moves the anchor, and
        // destroying it ends this object through AutoDestroy.
        probe = new GameObject(transform.name + " Probe");
        probe.transform.position = transform.position;
        probe.transform.parent = transform.parent;
    }
    private void Start()
    {
        rigidBody = GetComponent<Rigidbody>();
        graphicRenderer = GetComponent<Renderer>();

        playerTransform = Character_CustomModule_PlayerController.playerCharacter.transform;

        if(EffectHandler.instance != null) {
            if(EffectHandler.instance.transform.Find(desiredParentName) == null) {
                GameObject newParent = new GameObject(desiredParentName);
                newParent.transform.parent = EffectHandler.instance.transform;
            }
            // Find runs again, so the carrier created just above, or one made by an earlier
            // object, is the one used.
            transform.parent = EffectHandler.instance.transform.Find(desiredParentName);
        }
        else {
            GameObject newParent = new GameObject(desiredParentName);
            transform.parent = newParent.transform;
        }

        transform.position = probe.transform.position;
        SetActive(isActive);
    }
    void Update()
    {
        // Off-screen objects are not updated, so they do not auto-destroy until seen. FixedUpdate
        // still steers toward the last target.
        if(graphicRenderer != null && !graphicRenderer.isVisible) {
            return;
        }
        if(AutoDestroy()) {
            return;
        }
        if(!isActive) {
            return;
        }

        // refresh the distance each frame
        distanceToTarget = Vector3.Distance(transform.position, probe.transform.position);

        RefreshTargetPosition();
        MoveAwayFromPlayer();
    }

    void FixedUpdate()
    {
        HandleMovement();
    }

    void RefreshTargetPosition()
    {
        // handle refreshing the target position over time
        if(lastTargetPositionRefreshCount > 0f) {
            // The timer drains faster the farther the body is from the probe, at no less than 1
            // per second. At distance 0.6 it drains 3 per second, so the 2 s interval lasts about
            // 0.67 s.
            lastTargetPositionRefreshCount -= Mathf.Max(distanceToTarget * 5f, 1f) * Time.deltaTime; 
        }
        else {
            // Each axis offset is between 0 and spreadDistance, and all three share one sign.
            // Targets therefore lie only in the all-positive or all-negative octant around the
            // probe.
            targetPoint = probe.transform.position + new Vector3(Random.value, Random.value, Random.value) * (Random.value > 0.5f ? -spreadDistance : spreadDistance);
            lastTargetPositionRefreshCount = targetPositionRefreshRate;
        }
    }

    void MoveAwayFromPlayer()
    {
        if (minimumDistanceToPlayer <= 0f) {
            return;
        }

        if (Vector3.Distance(transform.position, playerTransform.position + Vector3.up) > minimumDistanceToPlayer) {
            return;
        }

        // The push is measured from the player's feet, but the range check above is measured from
        // one unit above them. It grows with that offset, scaled by minimumDistanceToPlayer * 10
        // per second.
        rigidBody.velocity = rigidBody.velocity + ((transform.position - playerTransform.position) * minimumDistanceToPlayer * 10f * Time.deltaTime);
        rigidBody.AddTorque(Vector3.one * Random.value * 0.2f, ForceMode.VelocityChange);
    }

    void HandleMovement()
    {
        if(!isActive)
            return;

        // Multiplying by 0.95 every physics step damps the drift. The steering then adds
        // movementSpeed * max(distance * 30, 1) per second. At distance 0.1 that is 0.3 * 3 = 0.9
        // per second.
        rigidBody.velocity *= 0.95f;
        Vector3 directionVector = (targetPoint - transform.position).normalized;
        rigidBody.velocity += directionVector * movementSpeed * Mathf.Max(distanceToTarget * distanceSpeedMultiplier, 1f) * Time.fixedDeltaTime;
        // Using the velocity as torque makes the body tumble along with its motion.
        rigidBody.AddTorque(rigidBody.velocity, ForceMode.VelocityChange);
    }
    private bool AutoDestroy()
    {
        if(probe == null) {
            Destroy(gameObject);
            return true;
        }
        return false;
    }

    public void SetActive(bool value)
    {
        // Relies on rigidBody, which Start assigns, so it cannot run before Start.
        isActive = value;

        if(isActive) {
            rigidBody.useGravity = false;
            // Scaling the impulse by mass gives the same upward velocity change of 2 whatever the
            // body weighs.
            rigidBody.AddForce(Vector3.up * 2f * rigidBody.mass, ForceMode.Impulse);
            rigidBody.AddTorque(Vector3.up * 25f * rigidBody.mass, ForceMode.Impulse);
        }
        else {
            rigidBody.useGravity = true;
            rigidBody.velocity = new Vector3(0f, 0.5f, 0f);
        }
    }
}
