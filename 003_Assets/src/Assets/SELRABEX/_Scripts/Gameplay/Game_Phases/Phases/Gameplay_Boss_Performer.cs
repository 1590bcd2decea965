/*
 * Runs a two-phase boss encounter: a dance phase in which the player rides an elevator up through
 * three floors of hazard waves, then a fight phase against the same performer character, then a
 * scripted defeat and a later absorb state. Start reads a global flag and either runs the live
 * setup coroutine or jumps straight to the after-absorb layout. A bell pull starts the elevator
 * routine, which calls StartEncounter and then StartFightPhase. Setup_IsAlive can also call
 * StartFightPhase directly when the starting phase is 1. An HP delegate watches the boss: in phase
 * 0 it holds it at 20% health, and in phase 1 it starts the death routine. The currentPhase and
 * isEncounterActive fields are shared with LateUpdate, which moves the spotlights, clamps the boss
 * inside the scene bounds, and with OnDestroy, which restores camera and jump settings.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Gameplay_Boss_Performer : MonoBehaviour
{
    /// <summary>
    /// Static handle to the component, set in Awake; if several copies exist, the last one to wake
    /// wins.
    /// </summary>
    public static Gameplay_Boss_Performer instance;

    [SerializeField] bool testAbsorbCutscene;
    [SerializeField, Range(0, 1)] int startingPhase;

    [Space][SerializeField] GameObject bossEnvStatus_beforeAbsorb;
    [SerializeField] GameObject bossEnvStatus_afterAbsorb;

    [Space]
    [SerializeField] GameObject bossPhaseCarrier_core;
    [SerializeField] GameObject bossPhaseCarrier_fight;
    [SerializeField] GameObject bossPhaseCarrier_dance;
    [SerializeField] GameObject bossPhaseCarrier_defeat;
    [SerializeField] GameObject bossAbsorbCutsceneHandler;

    [Space, Header("Dance Phase")]
    [SerializeField] private Transform cameraTarget;
    [SerializeField] GameObject elevatorMovementCameraVolume;
    private Coroutine lockSmoothnessRoutine;
    /// <summary>
    /// Added to the player's ground jump power for a 1.4 second window near the end of each
    /// elevator ride, then taken away again.
    /// </summary>
    [SerializeField] private float elevatorMovementJumpBoost = 6;


    [Space]
    [SerializeField] Data_AIBehaviour_Intention_TogglePractical performerDancePhaseIntention;
    [SerializeField] Transform performerDancePhasePosition;

    [SerializeField] Data_Item_Equipable_Weapon performerDancePhaseWeapon;
    [SerializeField] Data_Item_Equipable_Weapon performerDancePhaseWeapon_over;

    enum DancePhaseEvent { Wave, SpikeShooters }
    /// <summary>
    /// Filled in Start from the children of danceWaveCarrier. The elevator routine removes one
    /// entry per floor, so no wave is picked twice.
    /// </summary>
    private List<GameObject> dancePhaseWaves = new List<GameObject>();
    /// <summary>
    /// Seconds the elevator stays on each floor after that floor's wave is activated.
    /// </summary>
    [SerializeField] float floorDuration = 15;

    [Space]
    [SerializeField] Animator bellAnimator;
    [SerializeField] private Animator elevatorAnimator;
    [SerializeField] private Profile_SoundEffect elevatorMovementSep;
    [SerializeField] private Transform danceWaveCarrier;
    [SerializeField] GameObject moveableElevatorContent;

    [Space, Header("Fight Phase")]
    [SerializeField] CharacterHandler performerCharacter;
    [SerializeField] private Transform arenaColliderCarrier;
    [SerializeField] private Transform sceneBoundry_leftCollider;
    [SerializeField] private Transform sceneBoundry_rightCollider;
    [SerializeField] private float performerMinimumHP = .5f;
    private Collider[] arenaPhysicalColliders;
    [SerializeField] ProCamera2DTriggerBoundaries cameraBoundry;

    [SerializeField] private Data_AIBehaviour_Intention defeatKneelIntention;
    [SerializeField] private Data_AIBehaviour_Intention defeatRetreatIntention;
    [SerializeField] private Data_AIBehaviour_State defeatState;
    [SerializeField] GameObject defeatCameraVolume;

    [Space]
    [SerializeField] Transform[] dancerCreationPoints;
    [SerializeField] Animator dancersWaveAnimator;
    [SerializeField] Transform dancersWaveCarrier;

    [Space]
    [SerializeField] private GlobalSyncerFlag performerGlobalFlag;
    [SerializeField] private NpcHandler npcHandler;

    [SerializeField] Light spotLight_performer;
    [SerializeField] Light spotlight_player;
    /// <summary>
    /// Counts calls to OnSwapStance; the first and second calls play crowd cheers, and later calls
    /// do nothing.
    /// </summary>
    private int stanceSwapCount;
    [Space][SerializeField] private Profile_SoundEffect crowdCheerSEP;
    [SerializeField] Effect_Volumed_Sound crowdSound;

    [SerializeField] MusicHandler.MusicData music_elevator;
    [SerializeField] MusicHandler.MusicData music_conductor;
    [SerializeField] MusicHandler.MusicData music_remains;

    public Transform[] getDancerCreationPoints { get { return dancerCreationPoints; } }
    public Collider[] getArenaPhysicalColliders { get { return arenaPhysicalColliders; } }

    //Script Activation
    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        cameraBoundry.gameObject.SetActive(false);
        arenaColliderCarrier.gameObject.SetActive(false);
        // Cached here and exposed through getArenaPhysicalColliders for other scripts.
        arenaPhysicalColliders = arenaColliderCarrier.GetComponentsInChildren<Collider>();
        performerHandler = performerCharacter.getGraphicHandler.GetComponent<CharacterScript_Performer>();

        npcHandler.gameObject.SetActive(false);

        playerTransform = Character_CustomModule_PlayerController.playerCharacter.transform;
        performerTransform = performerCharacter.transform;

        spotlightTransform_performer = spotLight_performer.transform;
        spotlightTransform_player = spotlight_player.transform;
        // The player light's inspector intensity is read before both lights are zeroed, so
        // StartEncounter can fade them back up to that value.
        baseSpotlightsIntensity = spotlight_player.intensity;
        targetSpotlightsIntensity = 0;
        spotlight_player.intensity = 0;
        spotLight_performer.intensity = 0;

        // Every dance wave starts hidden; the elevator routine turns on one per floor.
        danceWaveCarrier.localPosition = Vector3.zero;
        elevatorAnimator.enabled = false;
        foreach (Transform tr in danceWaveCarrier)
        {
            dancePhaseWaves.Add(tr.gameObject);
            tr.gameObject.SetActive(false);
        }

        // A flag value of zero runs the live setup; any other value goes straight to the
        // after-absorb layout and skips the fight.
        if (SyncHandler.GetGlobalFlagValue(performerGlobalFlag.name) == 0)
            StartCoroutine(Setup_IsAlive());
        else
            ActivateAfterAbsorbStatus();
    }

    private void OnDestroy()
    {
        // Covers the case where the object is destroyed during the 1.4 second boost window, so the
        // player does not keep the extra jump power.
        if (didAddJumpPower)
            Character_CustomModule_PlayerController.playerCharacter.getCharacterData.movementModule.jumpPowerGround -= elevatorMovementJumpBoost;

        // Camera settings changed by the elevator ride are only restored if the encounter was
        // started.
        if (isEncounterActive)
        {
            if (lockSmoothnessRoutine != null)
                StopCoroutine(lockSmoothnessRoutine);

            if (ProCamera2D.Instance != null)
                ProCamera2D.Instance.ResetSmoothness();

            Character_CustomModule_PlayerController.playerCharacter.getCustomModule<Character_CustomModule_Player_CameraHeightController>().enableHeightSmoothnessControl = true;
        }
    }

    private void LateUpdate()
    {
        // Runs in LateUpdate so both steps use positions after this frame's movement.
        UpdateSpotlightsPosition();
        HotfixBossPosition();
    }

    private float nextHotfixPositionTime;
    void HotfixBossPosition()
    {
        // The position check is skipped during the dance phase and otherwise runs at most every
        // half second.
        if (currentPhase == 0 || Time.time < nextHotfixPositionTime)
            return;

        nextHotfixPositionTime = Time.time + .5f;

        // A boss found past a boundary is placed 1 unit back inside it. For example, with the
        // right boundary at x = 20 and the boss at 21, the boss is moved to x = 19, keeping y and
        // z.
        if (performerCharacter.transform.position.x > sceneBoundry_rightCollider.position.x)
            performerCharacter.transform.position = new Vector3(sceneBoundry_rightCollider.position.x - 1, performerCharacter.transform.position.y, performerCharacter.transform.position.z);
        else if (performerCharacter.transform.position.x < sceneBoundry_leftCollider.position.x)
            performerCharacter.transform.position = new Vector3(sceneBoundry_leftCollider.position.x + 1, performerCharacter.transform.position.y, performerCharacter.transform.position.z);
    }

    //Setup
    int currentPhase;
    bool isEncounterActive;

    IEnumerator Setup_IsAlive()
    {
        bossEnvStatus_beforeAbsorb.SetActive(true);
        bossEnvStatus_afterAbsorb.SetActive(false);

        // Inspector test path: shows the defeat carrier and the absorb cutscene handler with the
        // boss kneeling and protected, then stops before any phase setup.
        if (testAbsorbCutscene)
        {
            bossPhaseCarrier_defeat.SetActive(true);
            bossPhaseCarrier_fight.SetActive(false);
            bossAbsorbCutsceneHandler.SetActive(true);

            performerCharacter.SetProtection();
            performerCharacter.getAiController.ForceExecuteIntention(defeatKneelIntention);
            performerCharacter.getAiController.blockAutoTargeting = true;
            yield break;
        }

        performerCharacter.getRigidBody.isKinematic = true;

        bossPhaseCarrier_defeat.SetActive(false);

        bossPhaseCarrier_core.SetActive(true);
        bossPhaseCarrier_fight.SetActive(false);
        bossPhaseCarrier_dance.SetActive(false);

        // The equipment, AI and animator calls below wait until the character reports itself
        // initialised.
        while (!performerCharacter.didInit)
            yield return null;

        currentPhase = startingPhase;

        // Phase 0 parks the boss, protected and kinematic, at the dance position with the dance
        // weapon and intention. The elevator starts 140 units below its resting local position,
        // because the ride animation brings it up.
        if (startingPhase == 0)
        {
            performerCharacter.getEquipmentHandler.EquipItem(performerDancePhaseWeapon, PlayerData_Inventory.EquipmentSlot.MainWeapon);
            performerCharacter.getAiController.ForceExecuteIntention(performerDancePhaseIntention);
            performerCharacter.getRigidBody.isKinematic = true;
            performerCharacter.getCharacterAnimator.applyRootMotion = false;

            performerCharacter.transform.position = performerDancePhasePosition.position;
            performerCharacter.SetProtection();

            elevatorAnimator.transform.localPosition = Vector3.up * -140;
        }
        else
        {
            // Setting the count to 1 before the call makes OnSwapStance raise it to 2, so only the
            // crowd cheer plays and the conductor music is skipped.
            stanceSwapCount = 1;
            OnSwapStance();

            bellAnimator.gameObject.SetActive(false);
            moveableElevatorContent.SetActive(false);
            elevatorAnimator.transform.localPosition = Vector3.zero;

            // With no target yet, the fight waits for the AI's target-changed delegate; otherwise
            // it starts at once.
            if (performerCharacter.getAiController.getAiKnowledge.currentTarget == null)
                performerCharacter.getAiController.delegate_targetChanged += OnBossTargetChanged;
            else
                OnBossTargetChanged(performerCharacter.getAiController.getAiKnowledge.currentTarget);
        }

        performerCharacter.getDelegates.delegate_onHpChange += BossHpChange;
    }

    /// <summary>
    /// In phase 0 the boss cannot fall below 20% health. For example, with max 1000 a hit that
    /// leaves 150 (ratio 0.15) sets HP back to 200. In phase 1, any HP of 1 or less starts the
    /// defeat sequence.
    /// </summary>
    void BossHpChange(float current, float max)
    {
        float xd = current / max;

        if (currentPhase == 0)
        {
            if (xd < .2f)
            {
                performerCharacter.getCharacterData.currentHitPoints = performerCharacter.getCharacterData.maximumHitPoints * .2f;
                return;
            }
        }
        else if (current <= 1)
            FinishBossEncounter();
    }

    // Intro
    public void BellPulled()
    {
        // Both coroutines run side by side, so the elevator music starts startMusicDelay seconds
        // after the bell, whatever the ride is doing.
        StartCoroutine(ElevatorPhaseRoutine());
        StartCoroutine(StartMusicDelay());
    }

    [SerializeField] float startMusicDelay = 4;
    IEnumerator StartMusicDelay()
    {
        yield return new WaitForSeconds(startMusicDelay);
        MusicHandler.instance.PlayMusic(music_elevator, false);
    }

    IEnumerator ElevatorPhaseRoutine()
    {
        // The player is stunned for 3 seconds while the bell rings; the dance carrier and the
        // encounter start 1.5 seconds later.
        SyncHandler.getGeneralData.engagedWithBoss = true;
        Character_CustomModule_PlayerController.playerCharacter.Stun(3);
        bellAnimator.Play("Ring");
        yield return new WaitForSeconds(1.5f);

        bossPhaseCarrier_dance.SetActive(true);
        StartEncounter();

        performerCharacter.RemoveProtection();
        performerCharacter.getCharacterAnimator.Play("Dance Phase Enter");
        // Raises AllDamageTaken by 50 for the ride; the matching -50 call after the last floor
        // cancels it.
        performerCharacter.getModifierHandler.ChangeModifierStat(CharacterModifierHandler.ModifierStatType.AllDamageTaken, 50);

        yield return new WaitForSeconds(2);
        elevatorMovementCameraVolume.SetActive(true);

        // For the ride the camera follows only cameraTarget, and LockSmoothness keeps vertical
        // smoothing off every frame until the routine stops it.
        ProCamera2D.Instance.RemoveAllCameraTargets(.5f);
        ProCamera2D.Instance.AddCameraTarget(cameraTarget, 1, 1, .5f);

        elevatorAnimator.enabled = true;

        lockSmoothnessRoutine = StartCoroutine(LockSmoothness());
        var heightController = Character_CustomModule_PlayerController.playerCharacter.getCustomModule<Character_CustomModule_Player_CameraHeightController>();
        heightController.enableHeightSmoothnessControl = false;

        // Floors 1 to 3 each take the ride clip length minus 0.5 seconds, then 1.4 seconds of jump
        // boost, then floorDuration. With a 6 second clip and the default 15, that is 5.5 + 1.4 +
        // 15 = 21.9 seconds per floor.
        for (int nextFloor = 1; nextFloor < 4; nextFloor++)
        {
            elevatorAnimator.Play("Go To Floor " + nextFloor);
            // Updating the animator with zero time makes the new state current, so the clip length
            // read just below belongs to this floor's ride and not to the previous state.
            elevatorAnimator.Update(0);
            elevatorMovementSep.PlayAtOrigin(elevatorAnimator.transform);

            // lastJumpTime is set to the same moment the wait below ends.
            Character_CustomModule_PlayerController.playerCharacter.getMovementHandler.lastJumpTime = Time.time + elevatorAnimator.GetCurrentAnimatorStateInfo(0).length - .5f;
            yield return new WaitForSeconds(elevatorAnimator.GetCurrentAnimatorStateInfo(0).length - .5f);

            Character_CustomModule_PlayerController.playerCharacter.getCharacterData.movementModule.jumpPowerGround += elevatorMovementJumpBoost;
            didAddJumpPower = true;

            yield return new WaitForSeconds(1.4f);
            Character_CustomModule_PlayerController.playerCharacter.getCharacterData.movementModule.jumpPowerGround -= elevatorMovementJumpBoost;
            didAddJumpPower = false;

            // A random remaining wave is shown and removed from the list, so the three floors get
            // three different waves.
            int wave = Random.Range(0, dancePhaseWaves.Count);
            dancePhaseWaves[wave].SetActive(true);
            dancePhaseWaves.RemoveAt(wave);

            yield return new WaitForSeconds(floorDuration);
        }

        // The last ride has no wave. The camera hands back to the player one second before its
        // clip ends, using the default x offset from the height controller.
        elevatorAnimator.Play("Go To Floor 4");
        elevatorAnimator.Update(0);

        Character_CustomModule_PlayerController.playerCharacter.getMovementHandler.lastJumpTime = Time.time + elevatorAnimator.GetCurrentAnimatorStateInfo(0).length;
        yield return new WaitForSeconds(elevatorAnimator.GetCurrentAnimatorStateInfo(0).length - 1);
        ProCamera2D.Instance.RemoveAllCameraTargets(2.5f);
        ProCamera2D.Instance.AddCameraTarget(Character_CustomModule_PlayerController.playerCharacter.transform, 1, 1, 2.5f, new Vector2(Character_CustomModule_Player_CameraHeightController.getCameraTargetDefaultXOffset, 0));

        elevatorMovementCameraVolume.SetActive(false);

        yield return new WaitForSeconds(1);
        // The performer's camera target is added with 0.3 horizontal and full vertical influence,
        // blended in over 4 seconds.
        ProCamera2D.Instance.AddCameraTarget(performerHandler.getCameraTarget, .3f, 1, 4);

        StopCoroutine(lockSmoothnessRoutine);
        ProCamera2D.Instance.ResetSmoothness();
        heightController.enableHeightSmoothnessControl = true;

        performerCharacter.SetFacingDirection(1);
        performerCharacter.getAiController.WakeCall();
        performerCharacter.getModifierHandler.ChangeModifierStat(CharacterModifierHandler.ModifierStatType.AllDamageTaken, -50);

        yield return new WaitForSeconds(2);

        // After 2 more seconds the boss gets the post-dance weapon and regains physics and root
        // motion; one second later the fight phase begins.
        performerCharacter.getEquipmentHandler.EquipItem(performerDancePhaseWeapon_over, PlayerData_Inventory.EquipmentSlot.MainWeapon);

        performerCharacter.getRigidBody.isKinematic = false;
        performerCharacter.getCharacterAnimator.applyRootMotion = true;

        yield return new WaitForSeconds(1);

        StartFightPhase();
    }

    bool didAddJumpPower;
    /// <summary>
    /// Runs until stopped, either at the end of the elevator routine or in OnDestroy.
    /// </summary>
    IEnumerator LockSmoothness()
    {
        while (true)
        {
            ProCamera2D.Instance.VerticalFollowSmoothness = 0;
            ProCamera2D.Instance.CancelSmoothnessSnap();
            yield return null;
        }
    }

    //Main
    void OnBossTargetChanged(CharacterHandler newTarget)
    {
        // Null targets are ignored. The handler removes itself on the first real target, so the
        // fight starts only once.
        if (newTarget == null)
            return;

        performerCharacter.getAiController.delegate_targetChanged -= OnBossTargetChanged;

        StartFightPhase();
        StartEncounter();
    }

    void StartFightPhase()
    {
        // Switching to phase 1 turns on the boundary clamp in LateUpdate and changes BossHpChange
        // from holding HP to watching for defeat.
        currentPhase = 1;

        ProCamera2D.Instance.AddCameraTarget(performerHandler.getCameraTarget, .3f);
        cameraBoundry.UseTopBoundary = true;
        bossPhaseCarrier_dance.SetActive(false);
        bossPhaseCarrier_fight.SetActive(true);
    }

    /// <summary>
    /// Shared by both start paths: it shows the boss HUD, enables the camera boundary and arena
    /// colliders, starts the spotlight fade-in, and marks the encounter active for OnDestroy and
    /// the spotlight update.
    /// </summary>
    void StartEncounter()
    {
        GUI_BossHud.instance.EnterBossHud(performerCharacter, false, "");

        cameraBoundry.gameObject.SetActive(true);
        arenaColliderCarrier.gameObject.SetActive(true);

        targetSpotlightsIntensity = baseSpotlightsIntensity;

        isEncounterActive = true;
    }

    void FinishBossEncounter()
    {
        StartCoroutine(HandleBossDeath());
    }

    IEnumerator HandleBossDeath()
    {
        // Defeat timeline: music, HUD and camera target are cleared at once; the NPC appears after
        // 2 seconds; the defeat layout replaces the fight after 3 more seconds, 5 seconds in
        // total.
        MusicHandler.instance.StopMusic(true, true);

        GUI_BossHud.instance.ExitBossHud();
        LevelManager.instance.ClearEncounterScenes(true);

        ProCamera2D.Instance.RemoveCameraTarget(performerHandler.getCameraTarget);

        targetSpotlightsIntensity = 0;

        defeatCameraVolume.SetActive(true);
        isEncounterActive = false;
        spotlightTransform_player.gameObject.SetActive(false);
        spotlightTransform_performer.gameObject.SetActive(false);

        performerCharacter.getAiController.TransitToState(defeatState);
        performerHandler.DisableDamagers();
        // A boss more than 4 units from the centre along local x kneels where it is; a boss closer
        // in runs the retreat intention.
        if (Mathf.Abs(performerCharacter.transform.localPosition.x) > 4)
            performerCharacter.getAiController.ForceExecuteIntention(defeatKneelIntention);
        else
            performerCharacter.getAiController.ForceExecuteIntention(defeatRetreatIntention);

        performerCharacter.SetProtection();
        performerCharacter.getAiController.blockAutoTargeting = true;

        yield return new WaitForSeconds(2);
        npcHandler.gameObject.SetActive(true);

        // The NPC is placed at the performer's current position and set to dialog 0.
        npcHandler.transform.position = performerHandler.transform.position;
        npcHandler.SetNewDialogID(0, false); 

        yield return new WaitForSeconds(3);
        performerHandler.DisableDancers();
        bossPhaseCarrier_defeat.SetActive(true);
        bossPhaseCarrier_fight.SetActive(false);
        // Restore-on-exit is set before the trigger is exited and disabled.
        cameraBoundry.RestoreOnTriggerExit = true;
        cameraBoundry.ExitAndDisableTrigger();
        arenaColliderCarrier.gameObject.SetActive(false);
        dancersWaveCarrier.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sends the dancer wave from the performer's side: rotation 0 when the performer is on the
    /// positive local x side, 180 otherwise. Children of dancersWaveCarrier take turns, one per
    /// call. With 3 children, the shown child goes 0, 1, 2, 0.
    /// </summary>
    public void PlayDancersWave()
    {
        int dir = performerCharacter.transform.localPosition.x > 0 ? 1 : -1;
        dancersWaveAnimator.transform.localEulerAngles = Vector3.up * (dir == 1 ? 0 : 180);
        // Each new wave starts at normal speed, undoing any speed-up from an earlier hit.
        dancersWaveAnimator.speed = 1;
        dancersWaveAnimator.Play("Dancers Wave Move");

        if (increaseDancerWaveSpeedRoutine != null)
        {
            StopCoroutine(increaseDancerWaveSpeedRoutine);
            increaseDancerWaveSpeedRoutine = null;
        }

        for (int i = 0; i < dancersWaveCarrier.childCount; i++)
            dancersWaveCarrier.GetChild(i).gameObject.SetActive(i == currentDancersWaveCounter);

        currentDancersWaveCounter = (currentDancersWaveCounter + 1) % (dancersWaveCarrier.childCount);
    }

    /// <summary>
    /// Ignored once the player is dead. Otherwise the wave starts speeding up, and the player is
    /// reformed at this component's own position.
    /// </summary>
    public void DancerWaveHit()
    {
        if (!Character_CustomModule_PlayerController.playerCharacter.getIsAlive)
            return;

        StartCoroutine(IncreaseDancerWaveSpeed());

        Character_CustomModule_Player_ReformHandler.instance.ReformToPoint(transform.position);
    }

    Coroutine increaseDancerWaveSpeedRoutine;
    IEnumerator IncreaseDancerWaveSpeed()
    {
        // Speed rises toward 3 at 3 units per second, so from speed 1 it reaches 3 in about 0.67
        // seconds. MoveTowards lands exactly on 3, which ends the loop.
        while(dancersWaveAnimator.speed != 3)
        {
            dancersWaveAnimator.speed = Mathf.MoveTowards(dancersWaveAnimator.speed, 3, 3 * Time.deltaTime);
            yield return null;
        }

        increaseDancerWaveSpeedRoutine = null;
    }

    CharacterScript_Performer performerHandler;
    int currentDancersWaveCounter;

    Transform playerTransform;
    Transform performerTransform;
    Transform spotlightTransform_performer;
    Transform spotlightTransform_player;
    [Space][SerializeField] float spotlightSpeed = 2;
    float baseSpotlightsIntensity;
    float targetSpotlightsIntensity;
    [SerializeField] float spotlightsFadeSpeed = 1;
    void UpdateSpotlightsPosition()
    {
        // Skipped while the encounter is inactive and the performer light is not yet at zero.
        // Otherwise each light eases toward its character's x only, keeping its own y and z.
        if (!isEncounterActive && spotLight_performer.intensity != 0)
            return;

        spotlightTransform_player.position = new Vector3(Mathf.Lerp(spotlightTransform_player.position.x, playerTransform.position.x, spotlightSpeed * Time.deltaTime), spotlightTransform_player.position.y, spotlightTransform_player.position.z);
        spotlightTransform_performer.position = new Vector3(Mathf.Lerp(spotlightTransform_performer.position.x, performerTransform.position.x, spotlightSpeed * Time.deltaTime), spotlightTransform_performer.position.y, spotlightTransform_performer.position.z);

        if (spotLight_performer.intensity != targetSpotlightsIntensity)
        {
            // Only the performer light is faded; the player light copies its value so the two
            // always match.
            spotLight_performer.intensity = Mathf.MoveTowards(spotLight_performer.intensity, targetSpotlightsIntensity, spotlightsFadeSpeed * Time.deltaTime);
            spotlight_player.intensity = spotLight_performer.intensity;
        }
    }

    /// <summary>
    /// The first stance swap cheers and starts the conductor music after a 0.45 second delay; the
    /// second swap only cheers.
    /// </summary>
    public void OnSwapStance()
    {
        stanceSwapCount++;

        if(stanceSwapCount == 1)
        {
            crowdCheerSEP.Play();
            StartCoroutine(PlayMusicDelay(music_conductor));
        }
        else if (stanceSwapCount == 2)
        {
            crowdCheerSEP.Play();

        }
    }

    IEnumerator PlayMusicDelay(MusicHandler.MusicData music)
    {
        yield return new WaitForSeconds(.45f);
        MusicHandler.instance.PlayMusic(music, false);
    }

    public void AbsorbSceneEnd()
    {
        // Writes this fixed value to the current checkpoint id before switching the scene to its
        // after-absorb layout.
        SyncHandler.getGeneralData.currentCheckpoint_id = -1337;
        ActivateAfterAbsorbStatus();
    }

    /// <summary>
    /// Also called from Start when the global flag is already set. It hides every phase carrier and
    /// each object in disableAfterAbsorb, leaving only the after-absorb environment.
    /// </summary>
    public void ActivateAfterAbsorbStatus()
    {
        bossEnvStatus_beforeAbsorb.SetActive(false);
        bossEnvStatus_afterAbsorb.SetActive(true);

        foreach (GameObject go in disableAfterAbsorb)
            go.SetActive(false);

        bossPhaseCarrier_defeat.SetActive(false);
        bossPhaseCarrier_core.SetActive(false);
        bossPhaseCarrier_fight.SetActive(false);
        bossPhaseCarrier_dance.SetActive(false);
    }

    [SerializeField] GameObject[] disableAfterAbsorb;

    /// <summary>
    /// Moves the player to the core carrier's height and keeps the player's x and z.
    /// </summary>
    public void TeleportPlayerBackUp()
    {
        playerTransform.position = new Vector3(playerTransform.position.x, bossPhaseCarrier_core.transform.position.y, playerTransform.position.z);
    }
}
