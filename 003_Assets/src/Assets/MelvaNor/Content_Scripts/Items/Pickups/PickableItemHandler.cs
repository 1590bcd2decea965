/*
 * A dropped item that rests on the ground, falls when nothing supports it, and goes into the
 * player's inventory when the player interacts with it or pulls it in. Start runs Init once and
 * registers the drop with the absorb module. Update checks for ground once per second and moves
 * the drop down while it is falling. Both the interaction path and the pull path end in Pickup,
 * which runs the HandlePickup coroutine. A player stagger or death during a pickup calls Release,
 * which puts the drop back where it was.
 */
using Sirenix.Serialization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PickableItemHandler : Interactable, IAbsorbable
{
    [Space(20)]
    [SerializeField] private Data_Item targetItem;
    [Min(1)]
    [SerializeField] private int amount = 1;
    [Space]
    [SerializeField]
    [Tooltip("How long the drop needs to stay on the floor before it shows the tooltip and can be picked up. The time is reseted if the drop falls")]
    private float enablePickDelay = 0.5f;
    [SerializeField]
    [Tooltip("How fast will this item fall while not on the ground. Falling items can not be picked up while falling.")]
    private float fallSpeed = 1.5f;
    [Space]
    [SerializeField] private Data_Talent pullRequiredTalent;
    [SerializeField] private Transform enableOnPickup;
    [SerializeField] private Transform[] enableTransformsOnPick;
    [Space(20)]
    [SerializeField] private Transform visual_normal;
    [SerializeField] private Transform pse_normal;
    [SerializeField] private ParticleSystem pse_onPickupBreak;
    [SerializeField] private ParticleSystem pse_onPull;

    [Space]
    [SerializeField] private UnityEvent simpleEvent;

    /// <summary>
    /// The first value is the wait before the drop attaches to the hand. The second is the wait
    /// while the player is stunned holding it. Instant pickups skip both waits.
    /// </summary>
    [SerializeField] private float pickupAnimationTiming_1st = 0.5f;
    [SerializeField] private float pickupAnimationTiming_2nd = 0.75f;

    /// <summary>
    /// HandlePickup captures the parent and position here so Release can restore them if the pickup
    /// is interrupted.
    /// </summary>
    private Transform previourParent;
    private Vector3 prePickupLocation = Vector3.zero;

    /// <summary>
    /// Non-null only while a pickup coroutine is running, and Release uses this as its guard.
    /// </summary>
    private Coroutine handlePickupCoroutine;

    private ParticleSystem[] particleSystems;
    private CharacterHandler playerCharacter;

    private RaycastHit hit;
    /// <summary>
    /// Seconds of falling without touching ground, reset to zero on landing.
    /// </summary>
    private float fallTime;
    private float nextGroundCheckTime;
    private bool isFalling;

    private bool didInit = false;
    /// <summary>
    /// While true, Update skips all ground checks and falling, so the drop stays wherever the
    /// pickup has parented it.
    /// </summary>
    private bool didPick = false;
    public bool canBePulled = true;

    /// <summary>
    /// Returns the transform of this specific interactable to be tagged
    /// </summary>
    public Transform GetAbsorbableTransform
    {
        get
        {
            return this.transform;
        }
    }

    [SerializeField]
    private Renderer absorbableRenderer;

    public Material GetAbsorbableMaterial
    {
        get
        {
            return absorbableRenderer.material;
        }
    }

    [SerializeField] private GameObject[] absorbableAdditionals;
    public GameObject[] GetAbsorbableAdditionals
    {
        get
        {
            return absorbableAdditionals;
        }
    }

    [SerializeField] private GameObject onAbsorbableTargetableGraphic;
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

    public bool IsAbsorbEnabled
    {
        get
        {
            // Reads the talent singleton on every query, so the result follows talent changes
            // without a refresh.
            return canBePulled && PlayerData_Talents.instance.IsTalentAquired(pullRequiredTalent);
        }
    }

    public bool IsAbsorbProtected { get; set; } = false;
    /// <summary>
    /// Implemented explicitly, so it is only reachable through an IAbsorbable reference.
    /// </summary>
    float IAbsorbable.GetAbsorbableRadius { get { return 0.5f; } }

    public AbsorbableLockedDirection GetAbsorbableLockedDirection
    {
        get
        {
            return AbsorbableLockedDirection.None;
        }
    }

    public float GetAbsorbableLockedAngle
    {
        get
        {
            return 45f;
        }
    }

    public int GetAbsorbablePriority
    {
        get
        {
            return 2;
        }
    }

    public float AbsorbableEmissionMultiplier { get; set; }

    public Vector3 GetAbsorbableMarkerOffset { get { return Vector3.zero; } }

    private void Start()
    {
        Init(targetItem);
        AbsorbInit();
    }

    private void Update()
    {
        if(!didPick)
        {
            if (Time.time > nextGroundCheckTime)
            {

                // The ray starts 0.25 above the pivot and is 0.75 long, so it finds ground up to
                // 0.5 below the pivot. A miss starts a fall and blocks interaction. A hit changes
                // nothing.
                if (!Physics.Raycast(transform.position + Vector3.up * 0.25f, Vector3.down, out hit, 0.75f, GlobalParameters.instance.getAllGroundMask))
                {
                    isFalling = true;
                    canInteract = false;
                }

                // Probe at most once per second; RecheckGrounds zeroes this to force a probe on
                // the next frame.
                nextGroundCheckTime = Time.time + 1f;
            }

            if (isFalling)
            {
                transform.position += Vector3.down * fallSpeed * Time.deltaTime;
                // While falling, the same probe runs every frame so the drop stops on the frame it
                // reaches ground.
                if (Physics.Raycast(transform.position + Vector3.up * 0.25f, Vector3.down, 0.75f, GlobalParameters.instance.getAllGroundMask))
                {
                    isFalling = false;
                    fallTime = 0;
                    // With the default 0.5 delay, the drop becomes interactable half a second
                    // after landing.
                    Invoke("EnableInteraction", enablePickDelay);
                }
                else
                {
                    fallTime += Time.deltaTime;
                    // With the default fallSpeed of 1.5, this is a drop of about 22.5 units before
                    // the item gives up and disables itself.
                    if (fallTime > 15f)
                    {
                        Disable();
                    }
                }
            }
        }
    }

    private void EnableInteraction()
    {
        canInteract = true;
    }

    public void Init(Data_Item item)
    {
        // Init runs only once. A spawner that calls Init before Start makes the later call from
        // Start do nothing. A null item deactivates the object instead of initializing it.
        if(didInit)
        {
            return;
        }
        if(item == null)
        {
            gameObject.SetActive(false);
            return;
        }

        visual_normal.gameObject.SetActive(true);
        // Cached so OnEnable can restart these effects after a Syncer-driven reactivation.
        particleSystems = visual_normal.gameObject.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem particleSystem in particleSystems)
        {
            particleSystem.Play();
        }

        playerCharacter = Character_CustomModule_PlayerController.playerCharacter;
        didInit = true;
    }

    private void OnEnable()
    {
        // On the first enable OnEnable runs before Start, so the array is still null; Init starts
        // the effects in that case.
        if (particleSystems != null)
        {
            foreach (ParticleSystem particleSystem in particleSystems)
            {
                particleSystem.Play();
            }
        }
    }

    public void Pickup(bool instant)
    {
        // These handlers let a stagger or death during the pickup undo it through Release.
        playerCharacter.getDelegates.delegate_onStaggerTaken += OnTakeStaggerWhilePickingUp;
        playerCharacter.getDelegates.delegate_onDeath += OnDieWhilePickingUp;
        handlePickupCoroutine = StartCoroutine(HandlePickup(instant));
    }

    private void OnDieWhilePickingUp(CharacterHandler character)
    {
        // Removes only its own subscription before undoing the pickup.
        playerCharacter.getDelegates.delegate_onDeath -= OnDieWhilePickingUp;
        Release();
    }

    private void OnTakeStaggerWhilePickingUp(Vector3 impactVector)
    {
        playerCharacter.getDelegates.delegate_onStaggerTaken -= OnTakeStaggerWhilePickingUp;

        Release();
    }

    private void Release()
    {
        // Does nothing once HandlePickup has finished, because the coroutine clears the handle at
        // its end.
        if(handlePickupCoroutine == null)
        {
            return;
        }
        PlayerExited();
        canInteract = true;
        // Clearing didPick lets Update resume ground checks from the restored position.
        didPick = false;
        transform.parent = previourParent;
        transform.position = prePickupLocation;
        transform.localEulerAngles = Vector3.zero;

        
        // Ends a hard stun left over from the pickup animation.
        if (playerCharacter.getIsHardStun)
        {
            playerCharacter.EndStun();
            playerCharacter.PlayCharacterEffect("Pickup End");
        }


        StopCoroutine(handlePickupCoroutine);
        handlePickupCoroutine = null;
    }

    private IEnumerator HandlePickup(bool instant)
    {
        canInteract = false;
        didPick = true;
        // Removed from InteractionHandler at once, so a second interaction cannot start another
        // pickup.
        InteractionHandler.instance.RemoveInteractable(this);

        previourParent = transform.parent;
        prePickupLocation = transform.position;

        //Animation stuff
        if(!instant)
        {
            yield return new WaitForSeconds(pickupAnimationTiming_1st);
        }
        // Snaps to the left-hand socket; a zero localPosition places the drop exactly on the
        // socket.
        transform.parent = playerCharacter.getGraphicHandler.GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.HandLeft).getSocketTransform;
        transform.localPosition = Vector3.zero;

        if (!instant)
        {
            playerCharacter.Stun();
            yield return new WaitForSeconds(pickupAnimationTiming_2nd);
            // A second stun call with explicit arguments, made after the hold wait and only on the
            // non-instant path.
            playerCharacter.Stun(0.55f, true, false);
        }

        // Leaves the hand and returns to its original parent, or to the scene root if there was
        // none.
        if (previourParent != null)
        {
            transform.parent = previourParent;
        }
        else
        {
            transform.parent = null;
        }
        transform.localEulerAngles = Vector3.zero;
        //Animation stuff

        PlayerData_Inventory.instance.GiveItem(targetItem, amount);
        // Runs after the inventory grant, so listeners see the item already given.
        simpleEvent.Invoke();
        ControllerVibrationHandler.instance.VibrateControllerPreset(ControllerVibrationHandler.VibrationPresetEnum.Item_Pickup);

        // Null entries in the array are skipped.
        if(enableTransformsOnPick.Length > 0)
        {
            foreach (Transform transformToBeEnabled in enableTransformsOnPick)
            {
                if(transformToBeEnabled != null)
                {
                    transformToBeEnabled.gameObject.SetActive(true);
                }
            }
        }

        // Reparented under EffectHandler so the burst outlives this object's Disable and is
        // destroyed 5 seconds later.
        pse_onPickupBreak.transform.parent = EffectHandler.instance.transform;
        pse_onPickupBreak.Play();
        Destroy(pse_onPickupBreak.gameObject, 5f);

        // The pull effect is detached only while it is still playing; otherwise it is disabled or
        // destroyed along with the drop.
        if(pse_onPull.isPlaying)
        {
            pse_onPull.transform.parent = EffectHandler.instance.transform;
            Destroy(pse_onPull.gameObject, 5f);
        }

        

        if (enableOnPickup != null)
        {
            enableOnPickup.gameObject.SetActive(true);
        }
        // Handlers are removed and the handle is cleared after Disable, so a later Release cannot
        // undo a finished pickup.
        Disable();
        playerCharacter.getDelegates.delegate_onStaggerTaken -= OnTakeStaggerWhilePickingUp;
        playerCharacter.getDelegates.delegate_onDeath -= OnDieWhilePickingUp;
        handlePickupCoroutine = null;
    }

    private void Disable()
    {
        Syncer syncer = GetComponent<Syncer>();

        // With an active Syncer, the drop is flagged "Disabled" and only deactivated. Without one
        // it is destroyed.
        if(syncer != null && syncer.enabled)
        {
            syncer.SetFlagValue("Disabled", 1);
            gameObject.SetActive(false);
        }
        else
        {
            Destroy(gameObject);
        }
        
    }

    /// <summary>
    /// Replaces the inspector item and amount, for example for a drop spawned from a stack.
    /// </summary>
    public void SetStack(ItemStack itemStack)
    {
        targetItem = itemStack.getItem;
        amount = itemStack.GetAmount;
        
    }

    protected override void OnInteract()
    {
        // Interaction always uses the animated path with both waits and the stun.
        Pickup(false);
    }

    public void OnAbsorbTargeted(bool isTargeted)
    {
        
    }

    public void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        pse_onPull.Play();
        StartCoroutine(HandlePickableAbsorb(absorbPoint));
    }

    public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        
    }

    public void AbsorbInit()
    {
        Character_CustomModule_Player_Absorb.instance.AbsorbInit(this);
    }

    private IEnumerator HandlePickableAbsorb(Vector3 absorbPoint)
    {
        // Each frame moves a fixed 6 units per second, then closes a fraction of 8 × deltaTime of
        // the remaining gap. For example, at a distance of 2 with a deltaTime of 0.02, the step to
        // 1.88 is followed by a step to about 1.58.
        while(Vector3.Distance(transform.position, absorbPoint) > 0.2f)
        {
            transform.position = Vector3.MoveTowards(transform.position, absorbPoint, 6f * Time.deltaTime);
            transform.position = Vector3.Lerp(transform.position, absorbPoint, 8f * Time.deltaTime);
            yield return null;
        }

        // Snaps onto the point and waits one frame, then picks up instantly without the animation
        // waits or the stun.
        transform.position = absorbPoint;
        yield return null;
        Pickup(true);
    }

    public void RecheckGrounds()
    {
        nextGroundCheckTime = 0f;
    }
}
