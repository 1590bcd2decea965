/*
 * Turns a boss head piece into a loose physics object. Until Activate runs, its collider is
 * switched by the owner's practical state. After Activate it is a free rigidbody: each frame it is
 * drawn toward a fixed z depth, and then either enables downward-facing collision faces once it
 * settles or turns kinematic when its velocity stays near zero. It also becomes a trigger while
 * the player hovers stuck above it. Hits shake it until hitpoints run out, and then Kill throws
 * out debris, shakes the camera, plays a sound and destroys the head.
 */
using System.Collections.Generic;
using EZCameraShake;
using UnityEngine;

public class CharacterScript_Boulderhead_Head : MonoBehaviour, IHitable
{
    [SerializeField]
    private float hitpoints = 40f;
    [Space]
    [SerializeField]
    private bool autoActivate;
    [SerializeField]
    private List<Data_AIBehaviour_Intention_TogglePractical> dontEnableColliderOnIntention = new List<Data_AIBehaviour_Intention_TogglePractical>();


    [Space]
    [SerializeField]
    private Transform collisionFacesParent;
    [SerializeField]
    private float deactivateThreshold = 0.25f;
    [SerializeField]
    private float deactivateSensetivity = 1f;
    [SerializeField]
    private float deactivateDecay = 3f;
    [SerializeField]
    private bool usingFaces = true;

    [SerializeField]
    private ParticleSystem ps_onDeath;
    [SerializeField]
    private Transform enableOnDeath;
    [SerializeField]
    private GameObject bigPieceCarrier;
    [SerializeField]
    private float bigPiecesForce = 6f;
    [SerializeField]
    private CameraShaker.ShakeParameters onDeathCameraShake = new CameraShaker.ShakeParameters(1f, 2f, 0.1f, 0.5f);
    [SerializeField]
    private EffectHandler.CommonSoundData onDestroySound = new EffectHandler.CommonSoundData();


    /// <summary>
    /// Character movement handlers told to ignore this collider as ground when the head froze. Each
    /// is released once it is more than 1 unit away.
    /// </summary>
    private List<CharacterMovementHandler> ignoredMovementHandlers = new List<CharacterMovementHandler>();


    private bool isActive;
    /// <summary>
    /// Set by UpdateSuitableFaces and cleared by DisableAllFaces, so a burst of movement disables
    /// the faces only once.
    /// </summary>
    private bool suitableFacesUpdated;
    private Rigidbody rb;
    private Collider col;
    private Animator animator;
    private Vector3 lastFramePosition;
    private float movementValue;
    private float activatedTime;
    private bool didFreeze;


    /// <summary>
    /// Time the airborne player has stayed at exactly the stored position. Vector3.zero in the
    /// stored position means nothing is stored.
    /// </summary>
    private float playerStuckMidAirDuration;
    private Vector3 playerStoreMidAirStorePosition;


    private CharacterHandler owner;
    private Transform playerTransform;
    public Transform GetHitableTransform => transform;


    private void Start()
    {
        rb = GetComponent<Rigidbody>();
        col = GetComponent<Collider>();
        animator = GetComponent<Animator>();
        playerTransform = Character_CustomModule_PlayerController.playerCharacter.transform;


        if (autoActivate)
        {
            Activate();
        }
        else
        {
            // The owner is only looked up when not auto-activating, so an auto-activated head
            // never subscribes to practical toggles.
            owner = GetComponentInParent<CharacterHandler>();
            if (owner != null)
            {
                owner.getDelegates.delegate_onTogglePractical += OnTogglePractical;
                // A non-practical owner never fires the toggle on its own at start, so the handler
                // is called once here to enable the collider.
                if (!owner.getIsPractial)
                    OnTogglePractical(false);
            }
        }
    }
    private void OnTogglePractical(bool isPractical)
    {
        if (dontEnableColliderOnIntention.Count > 0 && owner.getAiController.getCurrentIntention != null)
        {
            foreach (var item in dontEnableColliderOnIntention)
            {
                if (owner.getAiController.getCurrentIntention.GetType() == item.GetType())
                    return;
            }
        }

        // The collider is solid only while the owner is not practical. Collision with the owner's
        // own character collider is then ignored so the two do not push each other.
        col.enabled = !isPractical;

        if (col.enabled)
            Physics.IgnoreCollision(col, owner.getCharacterCollider);
    }
    private void Update()
    {
        if (!isActive) return;
        
        CorrectZAxis();

        if (usingFaces)
        {
            HandleCollisionFaces();
            FixFacesParentRotation();
        }
        else
        {
            FreezeOnLowVelocity();
        }

        DisableIfPlayerFloatsAbove();
    }

    private void DisableIfPlayerFloatsAbove()
    {
        // An airborne player within 1.5 units who stays at the same position for 0.2 s makes the
        // collider a trigger, so the player drops through. Landing or moving away restores the
        // collider and clears the tracking.
        if (!Character_CustomModule_PlayerController.playerCharacter.onGround
                &&
            Vector3.Distance(transform.position, playerTransform.position) < 1.5f)
        {
            if (!col.isTrigger)
            {
                // Any change in the player's position restarts the timer, so time only builds up
                // while the player is held perfectly still.
                if (playerStoreMidAirStorePosition == Vector3.zero
                        ||
                    playerStoreMidAirStorePosition != playerTransform.position)
                {
                    playerStoreMidAirStorePosition = playerTransform.position;
                    playerStuckMidAirDuration = 0f;
                }

                playerStuckMidAirDuration += Time.deltaTime;

                if (playerStuckMidAirDuration >= 0.2f)
                {
                    col.isTrigger = true;
                }
            }
        }
        else
        {
            if (col.isTrigger)
            {
                playerStoreMidAirStorePosition = Vector3.zero;
                playerStuckMidAirDuration = 0f;
                col.isTrigger = false;
            }
        }
    }

    private float lastFreezeCheckTime;
    private void FreezeOnLowVelocity()
    {
        if (didFreeze)
        {
            if (ignoredMovementHandlers.Count > 0)
            {
                for (int i = 0; i < ignoredMovementHandlers.Count; i++)
                {
                    if (Vector3.Distance(transform.position, ignoredMovementHandlers[i].transform.position) > 1f)
                    {
                        ignoredMovementHandlers[i].IgnoreGround(col, false);
                        ignoredMovementHandlers.RemoveAt(i);
                        // Stepping back after RemoveAt keeps the loop from skipping the element
                        // that shifted into slot i.
                        i--;
                    }
                }
            }
        }
        else
        {
            // Freezing is checked only after 1.5 s since activation, and at most every 0.5 s.
            if (Time.time - activatedTime >= 1.5f
                    &&
                Time.time - lastFreezeCheckTime >= 0.5f)
            {
                lastFreezeCheckTime = Time.time;

                if (rb.velocity.magnitude <= 0.01f)
                {
                    didFreeze = true;
                    rb.isKinematic = true;
                    gameObject.layer = LayerMask.NameToLayer("Default (Ignore Ghost)");

                    // Characters within 1 unit would otherwise stand on the now kinematic head.
                    // They are made to ignore it as ground until they move away.
                    var hitColliders = Physics.OverlapSphere(transform.position, 1f, GlobalParameters.instance.getCharacterLayerMask);
                    if (hitColliders.Length > 0)
                    {
                        foreach (var item in hitColliders)
                        {
                            var chHandler = item.GetComponent<CharacterHandler>();

                            if (chHandler != null && chHandler.getMovementHandler != null)
                            {
                                ignoredMovementHandlers.Add(chHandler.getMovementHandler);
                                chHandler.getMovementHandler.IgnoreGround(col, true);
                            }
                        }
                    }
                }
            }
        }
    }


    private void FixFacesParentRotation()
    {
        // Resetting the world rotation each frame keeps the faces aligned with the world while the
        // head rolls.
        collisionFacesParent.eulerAngles = Vector3.zero;
    }
    private void CorrectZAxis()
    {
        // Only a gap over 0.05 is corrected, at no more than 1 unit per second. For example, z 1.0
        // toward 0.5 with deltaTime 0.02 gives 0.98.
        float targetAxis = usingFaces ? 0.5f : 0f;

        if (Mathf.Abs(transform.position.z - targetAxis) > 0.05f)
        {
            transform.position = new Vector3(transform.position.x, transform.position.y, Mathf.MoveTowards(transform.position.z, targetAxis, Time.deltaTime));
        }
    }
    private void HandleCollisionFaces()
    {
        // Motion raises the value and time drains it. At 60 fps, moving 0.1 units in a frame gives
        // +0.1 − 3×0.0167 ≈ +0.05, and a resting head falls to 0 within a third of a second.
        movementValue += (transform.position - lastFramePosition).magnitude * deactivateSensetivity;
        movementValue -= deactivateDecay * Time.deltaTime;
        movementValue = Mathf.Clamp(movementValue, 0f, 1f);

        lastFramePosition = transform.position;

        if (movementValue < deactivateThreshold)
        {
            UpdateSuitableFaces();
        }
        else if (movementValue > deactivateThreshold
                 &&
                 suitableFacesUpdated)
        {
            DisableAllFaces();
        }
    }
    private void DisableAllFaces()
    {
        suitableFacesUpdated = false;

        foreach (Transform face in collisionFacesParent)
        {
            face.gameObject.SetActive(false);
        }
    }
    private void UpdateSuitableFaces()
    {
        suitableFacesUpdated = true;

        foreach (Transform face in collisionFacesParent)
        {
            // Only faces whose forward axis points mostly down are active, within about 37° of
            // straight down. This gives the resting head a flat support under it.
            if (face.forward.y < -0.8f)
            {
                face.gameObject.SetActive(true);
            }
            else
            {
                face.gameObject.SetActive(false);
            }
        }
    }

    public void Activate()
    {
        isActive = true;

        if (rb != null)
        {
            rb.isKinematic = false;
            // Impulse x is in −0.5..0.5, y is in 1.5..4.5 and z is 0. The torque's integer
            // Random.Range(-1, 1) yields −1 or 0.
            rb.AddForce(new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(0.5f, 1.5f) * 3f), ForceMode.Impulse);
            rb.AddTorque(new Vector3(Random.Range(-1, 1), Random.Range(0.5f, 1.5f) * 0.5f), ForceMode.Impulse);
        }

        if (col != null)
        {
            col.enabled = true;
        }

        DisableAllFaces();
        suitableFacesUpdated = false;


        // Moves the head to the Effects layer once it is a loose physics object.
        gameObject.layer = LayerMask.NameToLayer("Effects");


        activatedTime = Time.time;
        if (owner != null)
        {
            // Unsubscribes so later practical toggles no longer change the collider of the loose
            // head.
            owner.getDelegates.delegate_onTogglePractical -= OnTogglePractical;
        }
    }
    /// <summary>
    /// Stops physics on the head by making the rigidbody kinematic and switching the collider off.
    /// </summary>
    public void RBDE()
    {
        if (rb != null)
        {
            rb.isKinematic = true;
        }

        if (col != null)
        {
            col.enabled = false;
        }
    }

    public void TakeHit(HitParameters hitParameters)
    {
        // Hits count only once active and 0.5 s after activation. With 40 hitpoints and hitPower
        // 15, the third hit kills.
        if (!isActive || Time.time - activatedTime < 0.5f) return;

        hitpoints -= hitParameters.hitPower;
        if (hitpoints <= 0f)
        {
            Kill();
        }
        else
        {
            animator.Play("Shake");
            // The hit effect is placed one unit toward negative z from the head.
            EffectHandler.instance.PlayHitEffect(transform.position - Vector3.forward, false);
        }
    }
    public void TakeHeal(float healAmount) { }
    public void Kill()
    {
        // The particles and debris are reparented before Destroy(gameObject) so they outlive the
        // head.
        ps_onDeath.transform.parent = EffectHandler.instance.transform;

        bigPieceCarrier.SetActive(true);
        bigPieceCarrier.transform.parent = EffectHandler.instance.transform;
        Rigidbody[] rigidbodies = bigPieceCarrier.GetComponentsInChildren<Rigidbody>();
        for (int i = 0; i < rigidbodies.Length; i++)
        {
            Rigidbody bp = rigidbodies[i];

            // The integer Random.Range(-1, 1) makes the z component −bigPiecesForce or 0. Angular
            // velocity is that vector times 90.
            Vector3 force = new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(0f, 0.3f), Random.Range(-1, 1)) * bigPiecesForce;
            bp.velocity = force;
            bp.angularVelocity = force * 90f;

            // The tag is set on each debris body.
            bp.gameObject.tag = "Effect_BlockNextShockwave";
        }

        ps_onDeath.Play();

        Destroy(bigPieceCarrier, 30f);

        CameraShaker.Instance.ShakeOnce(onDeathCameraShake, transform.position);

        EffectHandler.PlayCommonSoundEffectAtPosition(transform.position, onDestroySound);
        // The particle object is removed after its main duration. The debris is removed after 30
        // s.
        Destroy(ps_onDeath.gameObject, ps_onDeath.main.duration);

        Destroy(gameObject);
    }
}
