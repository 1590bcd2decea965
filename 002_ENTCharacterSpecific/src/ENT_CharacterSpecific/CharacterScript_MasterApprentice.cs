/*
 * Runs a two-phase boss with three mechanics: teleport "flashes" rolled on actions and on hits
 * taken, a floating window where one hit deals fixed damage, and a physics-driven set of "dancing
 * weapons" pushed toward a target every physics step. Start only launches Init, which waits for
 * the graphic handler and then caches the character handler, effects, AI controller, player
 * transform and the arena parent. The public methods use these cached references, so they are
 * meant to run only after Init has finished. FixedUpdate picks the weapons' target and
 * UpdateDancingWeaponsPosition turns it into forces. dancingWeaponsTargetPosition is shared with
 * the launch coroutine and StoreDancingWeaponTargetPosition, and Vector3.zero in it means no
 * target.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// This nicely named set of code is for AD_Character_MasterApprentice enemy.
/// Named Master Apprentice, because it has 2 phases which are named as such and
/// it has functionality that was taken from most of other enemies.
/// </summary>
public class CharacterScript_MasterApprentice : MonoBehaviour
{
    /// <summary>
    /// HandleFlash checks the entries in array order and rolls each one on its own; the first
    /// success wins. With two entries at 0.5 each, the first runs 50% of the time, the second 25%,
    /// and none 25%.
    /// </summary>
    [System.Serializable]
    struct FlashIntentions
    {
        public float chance;
        public Data_AIBehaviour_Intention intention;
    }

    [Header("Teleport Flash")]
    [SerializeField] float flashChance_action = 0.5f;
    /// <summary>
    /// This is rolled only for a hit that lands more than one second after the previous
    /// non-floating hit, because every such hit moves the window forward.
    /// </summary>
    [SerializeField] float flashChance_hitTaken = 0.3f;
    [SerializeField] float flashDelay = 0.75f;
    /// <summary>
    /// The cooldown starts when HandleFlash begins, so it still applies if the flash is cancelled
    /// after the delay.
    /// </summary>
    [SerializeField] float flashCooldown = 6;
    [SerializeField] FlashIntentions[] flashIntentions;
    [SerializeField] Data_AIBehaviour_State flashState;
    /// <summary>
    /// The comparison is by runtime type, so any intention of this asset's class blocks a flash. It
    /// must be assigned, because GetType is called on it.
    /// </summary>
    [SerializeField] Data_AIBehaviour_Intention dontFlashOnIntention;
    [Space]
    [Header("Air Floating")]
    [SerializeField] float whileFloatingHit_damageAmount = 280;
    [SerializeField] Data_AIBehaviour_Intention whileFloatingHit_intention;
    [Space]
    [Header("Dancing Weapons")]
    [SerializeField] float dancingWeapons_accelerationSpeed;
    [SerializeField] float dancingWeapons_launchForce;
    [SerializeField] float dancingWeapons_launchDelayTime = 0.5f;
    [SerializeField] float dancingWeapons_launchSubEmittersVelocity = 10;
    /// <summary>
    /// The push equals the vector from a ray hit point back to the weapons, times this value. At
    /// the default of 6, a wall 0.5 away gives an acceleration of 3.
    /// </summary>
    [SerializeField] float dancingWeapons_wallOppositionForce = 6;

    [SerializeField] Data_Item_Equipable_Weapon dancingWeapons_aiWeapon;
    [SerializeField] GameObject dancingWeapons_prefab;
    [SerializeField] ParticleSystem ps_dancingWeaponsEffect;
    [SerializeField] GameObject dancingWeapons_retargetPSPrefab;
    [Space(20)]
    [Header("Others")]
    [SerializeField] Transform whipCarrier;
    [SerializeField] Data_Item_Equipable_Weapon aggressivePhaseWeapons;

    Animator whipAnimator;
    CharacterGraphicHandler graphicHandler;
    CharacterHandler characterHandler;
    CharacterEffects characterEffects;
    AIController aiController;
    Transform playerTransform;

    /// <summary>
    /// While true, FixedUpdate also keeps retargeting the weapons to the player's x.
    /// </summary>
    bool isFloatingVulnerable;
    float hitTakenFlashChanceTime;
    float flashCooldownTime;

    Rigidbody dancingWeaponsRigidbody;
    bool dancingWeaponsActive;
    Vector3 dancingWeaponsTargetPosition;
    float pauseDancingWeaponsMovementTillTime;
    /// <summary>
    /// When true, FixedUpdate makes the weapons home on the boss's x. DestroyDancingWeapons clears
    /// it.
    /// </summary>
    bool dancingWeaponsFollow;
    float dancingWeaponPositionY;
    ParticleSystem dancingWeapons_retargetPSInstance;
    /// <summary>
    /// These module structs are interfaces to the live particle systems, so writing to the cached
    /// copies changes the emitters.
    /// </summary>
    ParticleSystem.VelocityOverLifetimeModule[] dancingWeapons_subParticleModules;

    /// <summary>
    /// The character's parent. The spawned weapons and particles are parented to it, and its y is
    /// the height the weapons target.
    /// </summary>
    Transform arenaCarrier;
    LayerMask groundLayerMask;

    RaycastHit hit;
    Vector3 weaponsPosition;

    // Start is called before the first frame update
    void Start()
    {
        graphicHandler = GetComponent<CharacterGraphicHandler>();
        groundLayerMask = GlobalParameters.instance.getFrontalGroundMask;
        // this is a bit primitive, but works for what it is
        StartCoroutine(Init());
    }

    private void FixedUpdate()
    {
        // If both flags are set, the follow target wins because it is assigned second. Each target
        // keeps z at 0.
        if (isFloatingVulnerable)
        {
            dancingWeaponsTargetPosition = new Vector3(playerTransform.position.x, arenaCarrier.position.y);
        }
        if (dancingWeaponsFollow)
        {
            dancingWeaponsTargetPosition = new Vector3(characterHandler.transform.position.x, arenaCarrier.position.y);
        }

        UpdateDancingWeaponsPosition();
    }

    IEnumerator Init()
    {
        // Polls once per frame until the graphic handler reports that it has initialised.
        while (!graphicHandler.getDidInit)
        {
            yield return null;
        }

        characterHandler = graphicHandler.getCharacterHandler;
        characterEffects = graphicHandler.getCharacterEffectsHandler;
        aiController = characterHandler.getAiController;
        characterHandler.getDelegates.delegate_combat_hitTaken += Floating_OnHitTaken;

        playerTransform = Character_CustomModule_PlayerController.playerCharacter.transform;
        dancingWeaponPositionY = characterHandler.transform.parent.position.y;
        arenaCarrier = characterHandler.transform.parent;
    }

    private void UpdateDancingWeaponsPosition()
    {
        if (!dancingWeaponsActive)
        {
            return;
        }

        // A floating hit sets this pause to two seconds, which stops both the wall pushes and the
        // homing.
        if (Time.time < pauseDancingWeaponsMovementTillTime)
        {
            return;
        }

        weaponsPosition = dancingWeaponsRigidbody.transform.position;

        // Three one-unit rays, to the right, down and left, push the weapons away from nearby
        // ground. There is no upward ray.
        if (Physics.Raycast(weaponsPosition, Vector3.right, out hit, 1, (int)groundLayerMask))
        {
            dancingWeaponsRigidbody.AddForce((weaponsPosition - hit.point) * dancingWeapons_wallOppositionForce, ForceMode.Acceleration);
        }
        if (Physics.Raycast(weaponsPosition, Vector3.down, out hit, 1, (int)groundLayerMask))
        {
            dancingWeaponsRigidbody.AddForce((weaponsPosition - hit.point) * dancingWeapons_wallOppositionForce, ForceMode.Acceleration);
        }
        if (Physics.Raycast(weaponsPosition, Vector3.left, out hit, 1, (int)groundLayerMask))
        {
            dancingWeaponsRigidbody.AddForce((weaponsPosition - hit.point) * dancingWeapons_wallOppositionForce, ForceMode.Acceleration);
        }

        // A zero target skips the homing, as after an upward launch.
        if (dancingWeaponsTargetPosition == Vector3.zero)
        {
            return;
        }

        // This acts like a spring: an offset of 3 units gives an acceleration of 3 times
        // dancingWeapons_accelerationSpeed.
        dancingWeaponsRigidbody.AddForce((dancingWeaponsTargetPosition - dancingWeaponsRigidbody.transform.position) * dancingWeapons_accelerationSpeed, ForceMode.Acceleration);
    }

    // Whip, code for whip

    public void PlayWhipAnim(string anim)
    {
        // The whip's Animator is found on first use and then cached.
        if (whipAnimator == null)
        {
            whipAnimator = whipCarrier.GetComponentInChildren<Animator>();
        }
        whipAnimator.SetFloat("Attack Speed", 1);
        // Playing from normalized time 0 restarts the clip even if it is already running.
        whipAnimator.Play(anim, 0, 0);
    }

    // Floating vulnerability things

    public void ToggleFloatingVulnerabilityOn()
    {
        isFloatingVulnerable = true;
    }

    public void ToggleFloatingVulnerabilityOff()
    {
        isFloatingVulnerable = false;
    }

    void Floating_OnHitTaken(HitParameters hitParams)
    {
        if (isFloatingVulnerable)
        {
            // The flag is cleared first, so one floating window absorbs only one hit. This branch
            // also needs the dancing weapons to exist, because it zeroes their velocity.
            ToggleFloatingVulnerabilityOff();
            characterHandler.TakeHit(new HitParameters(new HitParametersConstructorArg(HitParametersConstructorEnum.IgnoreParry, whileFloatingHit_damageAmount)));
            characterHandler.EndStun();
            aiController.ForceExecuteIntention(whileFloatingHit_intention); // make sure nobody got too excited about floating time
            dancingWeaponsRigidbody.velocity = Vector3.zero; // so weapons don't go flying away
            pauseDancingWeaponsMovementTillTime = Time.time + 2;
        }
        else
        {
            // Flash Chance!
            if (Time.time > hitTakenFlashChanceTime && Random.value < flashChance_hitTaken)
            {
                Flash();
            }
            // Every non-floating hit pushes the next roll one second ahead. Hits at t=0, 0.8 and
            // 1.6 give a roll only at t=0.
            hitTakenFlashChanceTime = Time.time + 1;
        }
    }

    // Teleport flash related code

    public void FlashChance()
    {
        if (Random.value < flashChance_action)
        {
            Flash();
        }
    }

    public void Flash()
    {
        // Flashes happen only in flashState and never during the blocked intention type.
        if (aiController.getCurrentState != flashState || (aiController.getCurrentIntention != null && aiController.getCurrentIntention.GetType() == dontFlashOnIntention.GetType()))
        {
            return;
        }

        if (Time.time < flashCooldownTime)
        {
            return;
        }

        StartCoroutine(HandleFlash());
    }

    IEnumerator HandleFlash()
    {
        flashCooldownTime = Time.time + flashCooldown;

        characterEffects.EffectName("Flash");
        yield return new WaitForSeconds(flashDelay);

        // The conditions are checked again after the delay, because the boss may have died or
        // changed state during the wait.
        if (!characterHandler.getIsAlive || aiController.getCurrentState != flashState || (aiController.getCurrentIntention != null && aiController.getCurrentIntention.GetType() == dontFlashOnIntention.GetType()))
        {
            yield break;
        }

        characterHandler.EndStun();

        foreach (FlashIntentions flashIntention in flashIntentions)
        {
            if (Random.value < flashIntention.chance)
            {
                aiController.ForceExecuteIntention(flashIntention.intention);
                break;
            }
        }
    }

    // Dancing weapons related code

    public void CreateDancingWeapons()
    {
        // The AI weapon is equipped on every call, including when existing weapons are reused.
        characterHandler.getEquipmentHandler.EquipItem(dancingWeapons_aiWeapon);

        // The weapons and the retarget particle system are created once. Later calls reposition
        // and reactivate the same objects: the first spawn is one unit above the boss, reuse is at
        // the boss's exact position.
        if (dancingWeaponsRigidbody == null)
        {
            GameObject target = Instantiate(dancingWeapons_prefab, characterHandler.transform.position + Vector3.up, Quaternion.identity);
            target.transform.parent = arenaCarrier;
            dancingWeaponsRigidbody = target.GetComponent<Rigidbody>();

            target = Instantiate(dancingWeapons_retargetPSPrefab, transform.position + Vector3.up, Quaternion.identity);
            target.transform.parent = arenaCarrier;
            dancingWeapons_retargetPSInstance = target.GetComponent<ParticleSystem>();
            ParticleSystem[] subParticles = dancingWeapons_retargetPSInstance.GetComponentsInChildren<ParticleSystem>();
            dancingWeapons_subParticleModules = new ParticleSystem.VelocityOverLifetimeModule[subParticles.Length];
            for (int i = 0; i < subParticles.Length; i++)
            {
                dancingWeapons_subParticleModules[i] = subParticles[i].velocityOverLifetime;
            }
        }
        else
        {
            dancingWeaponsRigidbody.transform.position = characterHandler.transform.position;
            dancingWeaponsRigidbody.gameObject.SetActive(true);
        }

        // The impulse has magnitude dancingWeapons_launchForce in the direction of the player,
        // whatever the distance.
        dancingWeaponsRigidbody.AddForce((playerTransform.position - dancingWeaponsRigidbody.transform.position).normalized * dancingWeapons_launchForce, ForceMode.Impulse);
        ps_dancingWeaponsEffect.transform.position = dancingWeaponsRigidbody.transform.position;
        ps_dancingWeaponsEffect.Play();
        dancingWeaponsActive = true;
    }

    public void StoreDancingWeaponTargetPosition()
    {
        dancingWeaponsTargetPosition = new Vector3(playerTransform.position.x, arenaCarrier.position.y);
    }

    /// <summary>
    /// Deactivates the weapons rather than destroying them, so CreateDancingWeapons can reuse them.
    /// The effect plays at the last position.
    /// </summary>
    public void DestroyDancingWeapons()
    {
        if (dancingWeaponsRigidbody == null)
        {
            return;
        }

        dancingWeaponsActive = false;
        dancingWeaponsFollow = false;

        dancingWeaponsRigidbody.gameObject.SetActive(false);
        ps_dancingWeaponsEffect.transform.position = dancingWeaponsRigidbody.transform.position;
        ps_dancingWeaponsEffect.Play();
    }

    /// <summary>
    /// Shared by every launch coroutine, so overlapping launches overwrite each other's target.
    /// </summary>
    Vector3 targetPosition = Vector3.zero;
    public void OrderNewDancingWeaponsPosition_Target()
    {
        if (!dancingWeaponsActive)
        {
            return;
        }

        StartCoroutine(HandleDancingWeaponsLaunch(0));
    }

    public void OrderNewDancingWeaponsPosition_Upwards()
    {
        if (!dancingWeaponsActive)
        {
            return;
        }

        StartCoroutine(HandleDancingWeaponsLaunch(1));
    }

    IEnumerator HandleDancingWeaponsLaunch(int targetingScheme)
    {
        dancingWeapons_retargetPSInstance.transform.position = dancingWeaponsRigidbody.transform.position;
        targetPosition = Vector3.zero;
        if (targetingScheme == 0)
        {
            targetPosition = playerTransform.position + Vector3.up;
        }
        else if (targetingScheme == 1)
        {
            // The target is halfway to the player in x and 6 units up, with z unchanged. Weapons
            // at x=0 with the player at x=10 aim at x=5.
            targetPosition = dancingWeaponsRigidbody.transform.position + new Vector3((playerTransform.position.x - dancingWeaponsRigidbody.transform.position.x) / 2, 6);
        }

        float distance = Vector3.Distance(dancingWeaponsRigidbody.transform.position, targetPosition);
        for (int i = 0; i < dancingWeapons_subParticleModules.Length; i++)
        {
            // Sub-emitter speed grows with distance: a distance of 5 at the default of 10 sets z
            // to 50.
            dancingWeapons_subParticleModules[i].z = distance * dancingWeapons_launchSubEmittersVelocity;
        }
        dancingWeapons_retargetPSInstance.transform.LookAt(targetPosition);
        dancingWeapons_retargetPSInstance.Play();

        // The upward scheme waits half the delay, so 0.5 becomes 0.25 seconds.
        yield return new WaitForSeconds(dancingWeapons_launchDelayTime * (targetingScheme == 1 ? 0.5f : 1));

        // If DestroyDancingWeapons ran during the wait, the launch is cancelled.
        if (!dancingWeaponsActive)
        {
            yield break;
        }

        // After launch, the targeted scheme homes on the player's x at arena height. The upward
        // scheme clears the target, so only the impulse and the wall pushes act.
        if (targetingScheme == 0)
        {
            dancingWeaponsTargetPosition = new Vector3(playerTransform.position.x, arenaCarrier.position.y);
        }
        else
        {
            dancingWeaponsTargetPosition = Vector3.zero;
        }
        dancingWeaponsRigidbody.AddForce((targetPosition - dancingWeaponsRigidbody.transform.position).normalized * dancingWeapons_launchForce, ForceMode.Impulse);
    }

    // Hotfix moment!

    public void HotfixSetupLackOfSetup()
    {
        if (dancingWeaponsActive)
        {
            DestroyDancingWeapons();
        }

        // Equips the aggressive-phase weapon only if it is not already equipped.
        if (characterHandler.getCurrentWeaponEquipped != aggressivePhaseWeapons)
        {
            characterHandler.getEquipmentHandler.EquipItem(aggressivePhaseWeapons);
        }
    }

    public void HotfixFlashAttackPositioning()
    {
        // Places the boss above the player's x, 4.5 units over the arena parent, with z set to 0.
        characterHandler.transform.position = new Vector3(playerTransform.position.x, arenaCarrier.position.y + 4.5f);
    }
}
