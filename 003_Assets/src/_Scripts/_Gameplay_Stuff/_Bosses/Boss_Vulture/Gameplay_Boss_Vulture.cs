/*
 * Runs a boss fight against a vulture and its summoned snakes, choosing at Start between the live
 * fight and its defeated aftermath from a saved global flag. In the live path it waits for the
 * characters to initialize, and the vulture's first non-null target moves phase 0 to phase 1. The
 * vulture's HP falling to 1 or below starts phase 2. From phase 2 the AI controller's
 * customFlagValue is shared state with the vulture's AI, and public methods summon, burrow and
 * unburrow snakes and drop rocks and boulders. Snake damage is scaled and forwarded to the
 * vulture, and after the last snake wave the next hit on the vulture ends the encounter and saves
 * its defeat and x position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Gameplay_Boss_Vulture : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it holds whichever instance ran Awake last.
    /// </summary>
    public static Gameplay_Boss_Vulture instance;

    /// <summary>
    /// 0 plays the intro and waits for a target, 2 jumps into phase 2 after half a second, and 1
    /// takes neither branch in Setup_IsAlive.
    /// </summary>
    [SerializeField, Range(0,2)]
    private int startingPhase;
    [SerializeField]
    private float phase2HpAmount = 2160;
    [SerializeField]
    private float snakeDamageTransferalMultiplier = 3;
    [Space(), SerializeField, Tooltip("What scenes should be loaded durning the boss encounter. Those scenes will automatically stream back in when the encounter ends.")]
    private List<string> encounterScenes = new List<string>();
    [SerializeField]
    private float cameraInfluenceAmount = .3f;
    [SerializeField]
    private Vector2 fallingBoulder_fallSpeed = new Vector2(.5f, 2);
    [SerializeField]
    private Vector2 fallingBoulders_creationAmount = new Vector2(2, 5);
    [SerializeField]
    private Vector2 fallingBoulders_creationInterval = new Vector2(.5f, 2f);

    /// <summary>
    /// Filled from the children of snakesCarrier in Setup_IsAlive; the defeated path never fills
    /// it.
    /// </summary>
    private CharacterHandler[] snakes;
    private int currentPhase;

    [Space(), SerializeField]
    private int[] snakesEnterAmountSequence;
    [SerializeField]
    private Transform snakesCarrier;
    [SerializeField]
    private Data_AIBehaviour_Intention snakeUnburrowIntention;
    [SerializeField]
    private Data_AIBehaviour_Intention snakeBurrowInPlaceIntention;

    [Space(), SerializeField]
    private CharacterHandler vultureCharacter;
    [SerializeField]
    private Data_AIBehaviour_Intention introIntention;
    [SerializeField]
    private Data_AIBehaviour_Intention phase2EnterIntention;
    [SerializeField]
    private Data_AIBehaviour_Intention defeatWhimperIntention;
    [SerializeField]
    private Data_AIBehaviour_Intention defeatIntention;
    [SerializeField]
    private Data_AIBehaviour_Intention defeatLoopIntention;
    [SerializeField]
    private Data_AIBehaviour_Intention flightIntention;
    [SerializeField]
    private GlobalSyncerFlag vultureGlobalFlag;
    [SerializeField]
    private GlobalSyncerFlag vulturePosXGlobalFlag;
    [SerializeField]
    private Profile_Family vultureFamily;

    private bool inWhimperState;
    private CharacterScript_Vulture vultureHandler;
    public int getCurrentPhase { get { return currentPhase; } }
    private AIController vultureAiController;

    /// <summary>
    /// Count of summoned snakes still alive; it rises in SummonSnakes and falls in SnakeDied, and
    /// reaching zero ends a wave.
    /// </summary>
    private int snakesSummonedAmount;
    private int currentSnakeEnterSequence;
    /// <summary>
    /// Remaining damage that snakes may pass to the vulture in the current wave, reset on each
    /// summon.
    /// </summary>
    private float maxSnakeDamageTransferal;

    [Space(), SerializeField]
    private GameObject isAliveContent;
    [SerializeField]
    private Transform arenaColliderCarrier;
    [SerializeField]
    private Com.LuisPedroFonseca.ProCamera2D.ProCamera2DTriggerBoundaries cameraBoundry;
    [SerializeField]
    private GameObject specialDistancingVolume;
    [SerializeField]
    private GameObject pullableToothCarrier;
    [SerializeField]
    private Prototype_PullableTooth pullableTooth;
    [SerializeField]
    private ParticleSystem pullableToothPS;
    [SerializeField]
    private CutsceneHandler absorbCutsceneHandler;
    [SerializeField]
    private GameObject vultureHead;
    /// <summary>
    /// Local head position recorded when phase 2 starts, used by headInPlace.
    /// </summary>
    private Vector3 headDropPoint = Vector3.zero;
    /// <summary>
    /// False while the head is still within 1 unit of its drop point and more than 1 unit off local
    /// x = 0; otherwise true only when the absorb cutscene sits within 7.5 units of local x = 0.
    /// For example, a head dropped at local x 3 reads false until it has moved about 1 unit toward
    /// x = 0.
    /// </summary>
    private bool headInPlace { get { return Vector3.Distance(vultureHead.transform.localPosition, headDropPoint) < 1 && Mathf.Abs(vultureHead.transform.localPosition.x) > 1 ? false : Mathf.Abs(absorbCutsceneHandler.transform.localPosition.x) < 7.5f; } }

    [Space(), SerializeField]
    private ParticleSystem[] roofParticles;
    [SerializeField]
    private Vector2 roofParticlesPlayCount;
    [SerializeField]
    private ParticleSystem fallingRocksParticle;
    [Space(), SerializeField]
    private GameObject fallingBoulder_prefab;
    [SerializeField]
    private Vector3 fallingBoulder_creationPointMin;
    [SerializeField]
    private Vector3 fallingBoulder_creationPointMax;
    /// <summary>
    /// Handle of the running boulder coroutine, so a new drop can stop the previous one instead of
    /// running alongside it.
    /// </summary>
    private Coroutine fallingBouldersHandler;

    [Space(), SerializeField]
    private ParticleSystem beacon_toothParticles;
    [SerializeField]
    private GameObject beacon_gameObject;

    [Space(), SerializeField]
    private Effect_Volumed_Sound prefightMusic;
    [SerializeField]
    private MusicHandler.MusicData[] phasesMusic;
    [SerializeField]
    private AudioSource beaconIdleOffHolder;
    [SerializeField]
    private AudioSource toothMunchingAudio;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // A flag value of 0 means the vulture is not yet defeated; FinishBossEncounter sets it to
        // 1.
        if (SyncHandler.GetGlobalFlagValue(vultureGlobalFlag) == 0)
        {
            StartCoroutine(Setup_IsAlive());
        }
        else
        {
            StartCoroutine(Setup_IsDead());
        }
    }
    
    private void OnEnable()
    {
        // Lowers the tooth and turns off absorbing whenever the component is enabled while the
        // boss is undefeated.
        if (SyncHandler.GetGlobalFlagValue(vultureGlobalFlag) == 0)
        {
            TogglePullableTooth(false);

            if (startingPhase == 0)
            {
                pullableTooth.PullOut(false);
            }
        }
    }

    private IEnumerator Setup_IsAlive()
    {
        // Waits at least one frame, then until the vulture reports didInit, before touching its AI
        // and graphics.
        yield return null;
        while (!vultureCharacter.didInit)
        {
            yield return null;
        }

        isAliveContent.SetActive(true);
        absorbCutsceneHandler.gameObject.SetActive(false);
        vultureHead.SetActive(false);
        toothMunchingAudio.Play();
        beaconIdleOffHolder.gameObject.SetActive(false);

        vultureAiController = vultureCharacter.getAiController;
        snakes = snakesCarrier.GetComponentsInChildren<CharacterHandler>();
        vultureHandler = vultureCharacter.getGraphicHandler.GetComponent<CharacterScript_Vulture>();

        yield return null; // wait to let other characters subscribe to this event due to loading shenannigans

        // If a target already exists, the handler runs at once, because the delegate would not
        // fire for it.
        if (vultureCharacter.getAiController.getAiKnowledge.currentTarget == null)
        {
            vultureCharacter.getAiController.delegate_targetChanged += OnBossTargetChanged;
        }
        else
        {
            OnBossTargetChanged(vultureCharacter.getAiController.getAiKnowledge.currentTarget);
        }


        // Phase 2 is triggered from this HP listener; EnterWhimperState removes it again.
        vultureCharacter.getDelegates.delegate_onHpChange += BossHpChange;
        currentPhase = startingPhase;

        // Each snake is waited on until initialized and then hidden, so snakes stay inactive until
        // SummonSnakes activates them.
        foreach (CharacterHandler snake in snakes)
        {
            while (!snake.didInit)
            {
                yield return null;
            }

            snake.gameObject.SetActive(false);
        }

        // Value 0 makes SummonSnakes return early until EnterPhase2Sequence sets it to 1.
        vultureAiController.customFlagValue = 0;
        beacon_gameObject.SetActive(false);

        if (startingPhase == 0)
        {
            beacon_toothParticles.Play();
            vultureCharacter.transform.localPosition = new Vector3(-2, 0);
            vultureCharacter.getAiController.ForceExecuteIntention(introIntention);
            pullableTooth.PullOut(false);
        }
        else if (startingPhase == 2)
        {
            // Half a second passes before the current intention is ended and phase 2 is forced.
            yield return new WaitForSeconds(.5f);
            vultureCharacter.getAiController.FinishCurrentIntention(false);
            StartCoroutine(EnterPhase2Sequence());
        }
    }

    /// <summary>
    /// Rebuilds the defeated state: arena content and snakes are turned off, the camera bounds are
    /// released and the vulture loops its defeat pose.
    /// </summary>
    private IEnumerator Setup_IsDead()
    {
        while (!vultureCharacter.didInit)
        {
            yield return null;
        }

        prefightMusic.gameObject.SetActive(false);
        vultureHandler = vultureCharacter.getGraphicHandler.GetComponent<CharacterScript_Vulture>();
        cameraBoundry.RestoreOnTriggerExit = true;
        cameraBoundry.ExitAndDisableTrigger();
        pullableToothCarrier.SetActive(false);
        snakesCarrier.gameObject.SetActive(false);

        cameraBoundry.RestoreOnTriggerExit = true;

        cameraBoundry.ExitAndDisableTrigger();

        isAliveContent.SetActive(false);
        vultureHandler.DestroyHead();
        vultureHandler.DestroyLeg();
        vultureCharacter.FaceForward(true);
        vultureCharacter.getAiController.ExecuteIntentionVoid(defeatLoopIntention);
        // The beacon shows only after exactly one absorb of the vulture family, and the head only
        // while none has happened.
        beacon_gameObject.SetActive(PlayerData_Hunt.instance.GetAbsorbCount(vultureFamily) == 1);
        vultureHead.SetActive(PlayerData_Hunt.instance.GetAbsorbCount(vultureFamily) == 0);

        // Restores the x position saved by FinishBossEncounter, which was truncated to an int
        // there.
        if (SyncHandler.HasGlobalFlag(vulturePosXGlobalFlag))
        {
            vultureCharacter.transform.position = new Vector3(SyncHandler.GetGlobalFlagValue(vulturePosXGlobalFlag), vultureCharacter.transform.position.y, vultureCharacter.transform.position.z);
        }
    }

    private void BossHpChange(float current, float max)
    {
        // Both checks are needed: currentPhase becomes 2 at the start of EnterPhase2Sequence, so
        // further HP changes cannot restart it.
        if (currentPhase < 2 && current <= 1)
        {
            StartCoroutine(EnterPhase2Sequence());
        }
    }

    private void OnBossTargetChanged(CharacterHandler newTarget)
    {
        // A null target is ignored and the handler stays subscribed, waiting for a real target.
        if (newTarget == null)
        {
            return;
        }

        // Only the first engagement from phase 0 switches music, retracts the tooth, moves to
        // phase 1 and heals the boss.
        if (currentPhase == 0)
        {
            MusicHandler.instance.PlayMusic(phasesMusic[0], false);
            prefightMusic.gameObject.SetActive(false);
            pullableToothPS.Stop();
            currentPhase = 1;
            pullableTooth.ReturnNow();
            StartCoroutine(LateHeal());
        }

        // Unsubscribing makes the camera, HUD and arena setup below run once; removing a delegate
        // that was never added is a no-op in C#.
        vultureCharacter.getAiController.delegate_targetChanged -= OnBossTargetChanged;
        GUI_BossHud.instance.EnterBossHud(vultureCharacter);

        cameraBoundry.gameObject.SetActive(true);
        arenaColliderCarrier.gameObject.SetActive(true);
        LevelManager.instance.SetEncounterScenes(encounterScenes);
        Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.AddCameraTarget(vultureHandler.getCameraTarget, cameraInfluenceAmount, 0, 0, new Vector2(), 0, false, false);
        beacon_toothParticles.Stop();
        toothMunchingAudio.Stop();
    }

    /// <summary>
    /// Waits 0.1 s and then heals by a fixed 9000, after the maximum HP may have been changed.
    /// </summary>
    private IEnumerator LateHeal()
    {
        yield return new WaitForSeconds(.1f);
        vultureCharacter.TakeHeal(9000f);
    }

    private IEnumerator EnterPhase2Sequence()
    {
        // Set first so BossHpChange's guard stops a second run.
        currentPhase = 2;
        Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.RemoveCameraTarget(vultureHandler.getCameraTarget);
        MusicHandler.instance.PlayMusic(phasesMusic[1]);
        TogglePullableTooth(false);
        vultureCharacter.getCharacterData.maximumHitPoints = phase2HpAmount;
        StartCoroutine(LateHeal());
        // Value 1 lets SummonSnakes run and marks phase 2 for the AI.
        vultureAiController.customFlagValue = 1;
        vultureAiController.ForceExecuteIntention(phase2EnterIntention);
        vultureCharacter.getCharacterData.combatModule.canBePulled = false;
        vultureHead.SetActive(true);
        // The head is placed at the head socket's x with z fixed at 1, and the absorb cutscene is
        // lined up with it before its drop point is recorded.
        vultureHead.transform.position = new Vector3(vultureCharacter.GetGraphicSocket("Head").getSocketTransform.position.x, vultureHead.transform.position.y, 1);

        absorbCutsceneHandler.transform.position = new Vector3(vultureHead.transform.position.x, absorbCutsceneHandler.transform.position.y, 0);
        headDropPoint = vultureHead.transform.localPosition;

        if (!headInPlace)
        {
            StartCoroutine(FixHeadPosition());
        }

        yield return null;
    }

    /// <summary>
    /// Each frame moves the head toward local Vector3.forward, first by 0.15 units per second and
    /// then by a small lerp step, keeping the cutscene's x on the head until headInPlace is true.
    /// </summary>
    private IEnumerator FixHeadPosition()
    {
        while(!headInPlace)
        {
            vultureHead.transform.localPosition = Vector3.MoveTowards(vultureHead.transform.localPosition, Vector3.forward, .15f * Time.deltaTime);
            vultureHead.transform.localPosition = Vector3.Lerp(vultureHead.transform.localPosition, Vector3.forward, .3f * Time.deltaTime);
            absorbCutsceneHandler.transform.localPosition = new Vector3(vultureHead.transform.localPosition.x, absorbCutsceneHandler.transform.localPosition.y, absorbCutsceneHandler.transform.localPosition.z);
            yield return null;
        }
    }

    /// <summary>
    /// Ends the live fight: it shows the absorb cutscene, stops the music, HUD and camera hooks,
    /// and saves the state that Setup_IsDead reads on the next load.
    /// </summary>
    private void FinishBossEncounter()
    {
        absorbCutsceneHandler.gameObject.SetActive(true);
        MusicHandler.instance.StopMusic();
        GUI_BossHud.instance.ExitBossHud();
        cameraBoundry.RestoreOnTriggerExit = true;
        cameraBoundry.ExitAndDisableTrigger();
        pullableToothPS.gameObject.SetActive(false);
        LevelManager.instance.ClearEncounterScenes(true);
        Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.RemoveCameraTarget(vultureHandler.getCameraTarget);
        // The cast truncates toward zero, so an x of -12.7 is saved as -12.
        vulturePosXGlobalFlag.SetFlagValue((int)vultureCharacter.transform.position.x);
        vultureGlobalFlag.SetFlagValue(1);
        beaconIdleOffHolder.gameObject.SetActive(true);
        SpecialDistancing_Off();
        isAliveContent.SetActive(false);
    }

    /// <summary>
    /// Enabled puts the tooth at local zero with particles playing; disabled returns it and parks
    /// it 0.15 units lower with particles stopped.
    /// </summary>
    public void TogglePullableTooth(bool enabled)
    {
        pullableTooth.IsAbsorbEnabled = enabled;
        
        if (enabled)
        {
            pullableTooth.transform.localPosition = Vector3.zero;
            pullableToothPS.Play();
        }
        else
        {
            pullableTooth.ReturnNow();
            pullableTooth.transform.localPosition = Vector3.up * -.15f;
            pullableToothPS.Stop();
        }
    }

    /// <summary>
    /// Activates the next wave of live snakes and aims them at the player, setting up damage
    /// forwarding and death tracking for each.
    /// </summary>
    public void SummonSnakes()
    {
        if (vultureAiController.customFlagValue == 0)
        {
            return;
        }

        // amount counts down as snakes are placed; the array entry keeps the wave size N.
        int amount = snakesEnterAmountSequence[currentSnakeEnterSequence];

        for (int i = 0; i < snakes.Length; i++)
        {
            if (snakes[i].getIsAlive)
            {
                snakes[i].gameObject.SetActive(true);
                // The offset is facing × (2·amount − N) × 1.5, so for N = 3 facing right the
                // snakes land at +4.5, +1.5 and −1.5, 3 units apart.
                snakes[i].transform.position = vultureCharacter.transform.position + Vector3.right * (vultureCharacter.getFacingDirection * (amount * 2 - snakesEnterAmountSequence[currentSnakeEnterSequence]) * 1.5f);
                snakes[i].getAiController.getAiKnowledge.currentTarget = Character_CustomModule_PlayerController.playerCharacter;
                snakes[i].getAiController.ForceExecuteIntention(snakeUnburrowIntention);
                snakes[i].getDelegates.delegate_combat_onDamageTaken += SnakeDamageTaken;
                snakes[i].getDelegates.delegate_onDeath += SnakeDied;
                snakesSummonedAmount++;
                amount--;

                // The loop ends once the wave is full; if fewer snakes are alive, it ends with
                // fewer summoned.
                if (amount == 0)
                {
                    break;
                }
            }
        }

        // Budget is live summoned count × the first snake's max HP × multiplier; 3 snakes of 100
        // HP with multiplier 3 give 900.
        maxSnakeDamageTransferal = snakesSummonedAmount * snakes[0].getCharacterData.maximumHitPoints * snakeDamageTransferalMultiplier;

        // Value 2 marks snakes as out; the wave index then moves on.
        vultureAiController.customFlagValue = 2;
        currentSnakeEnterSequence++;
        PlayFallingRocks();
    }

    /// <summary>
    /// Unhooks a dead snake; when the wave is empty it either reopens summoning or, after the last
    /// wave, starts the whimper state.
    /// </summary>
    public void SnakeDied(CharacterHandler snake)
    {
        snake.getDelegates.delegate_onDeath -= SnakeDied;
        snake.getDelegates.delegate_combat_onDamageTaken -= SnakeDamageTaken;
        snakesSummonedAmount--;

        if (snakesSummonedAmount == 0)
        {
            vultureAiController.customFlagValue = 3;

            // Because the index was already advanced, this is true when exactly one wave remains;
            // with 3 waves, flight is blocked after the second wave dies.
            if (currentSnakeEnterSequence == snakesEnterAmountSequence.Length - 1)
            {
                vultureAiController.getSpecificAiParameters.blockedIntentions.Add(flightIntention); // block before stopping, coroutines are delayed
            }

            // With 3 waves, indices 1 and 2 return to flag 1, and index 3 leads to the whimper
            // state.
            if (currentSnakeEnterSequence != snakesEnterAmountSequence.Length)
            {
                vultureAiController.customFlagValue = 1;
            }
            else
            {
                vultureAiController.customFlagValue = 3;
                EnterWhimperState();
            }
        }
    }

    /// <summary>
    /// Pins the vulture at 1 HP without the phase listener, protects it briefly and waits for one
    /// hit to finish the fight.
    /// </summary>
    private void EnterWhimperState()
    {
        inWhimperState = true;
        vultureCharacter.getCharacterData.othersModule.graphicRotationSpeed = 5;
        vultureCharacter.getDelegates.delegate_onHpChange -= BossHpChange;
        vultureCharacter.getCharacterData.currentHitPoints = 1;
        vultureCharacter.SetProtection(1.5f, false, true, false);
        vultureCharacter.getAiController.ForceExecuteIntention(defeatWhimperIntention);
        vultureCharacter.getAiController.blockAutoTargeting = true;
        vultureCharacter.getDelegates.delegate_combat_hitTaken += OnHitTakenInWhimperState;
        pullableToothPS.gameObject.SetActive(false);
    }

    private void OnHitTakenInWhimperState(HitParameters hitParams)
    {
        // Unsubscribing first makes this finishing sequence run for one hit only.
        vultureCharacter.getDelegates.delegate_combat_hitTaken -= OnHitTakenInWhimperState;
        vultureCharacter.getAiController.ForceExecuteIntention(defeatIntention);
        Gameplay_Cinematic_Kill.instance.PlayKillEffect(true, vultureHead.transform.position, true);
        StartCoroutine(LateFaceForward());
        FinishBossEncounter();
    }

    private IEnumerator LateFaceForward()
    {
        yield return null; // on death we need to wait a frame for the rotation to work properly
        vultureCharacter.FaceForward(false);
    }

    /// <summary>
    /// A 20 damage hit with multiplier 3 forwards 60 and leaves a 900 budget at 840; once the
    /// budget reaches 0, hits forward 0.
    /// </summary>
    private void SnakeDamageTaken(float originalDamage)
    {
        float damage = originalDamage * snakeDamageTransferalMultiplier;

        if (damage >= maxSnakeDamageTransferal)
            damage = maxSnakeDamageTransferal;

        maxSnakeDamageTransferal -= damage;
        vultureCharacter.getCombatHandler.TakeDamage(damage);
    }
    
    /// <summary>
    /// Returns 0 once every wave has been used, instead of reading past the array.
    /// </summary>
    public int GetNextSnakesSummonAmount()
    {
        if (currentSnakeEnterSequence >= snakesEnterAmountSequence.Length)
        {
            return 0;
        }

        return snakesEnterAmountSequence[currentSnakeEnterSequence];
    }

    /// <summary>
    /// Plays the rocks particle and six times the usual roof particle count.
    /// </summary>
    public void PlayFallingRocks()
    {
        fallingRocksParticle.Play();
        PlayRoofParticles(6);
    }

    public void PlayRoofParticles(int multiplier)
    {
        // The loop limit is drawn from the range and truncated on each check, then multiplied; a
        // randomly chosen roof particle plays each pass, and repeats are possible.
        for (int i = 0; i < (int)Random.Range(roofParticlesPlayCount.x, roofParticlesPlayCount.y) * multiplier; i++)
        {
            roofParticles[Random.Range(0, roofParticles.Length)].Play();
        }
    }

    public void DropFallingBoulders()
    {
        // Truncation means the upper bound is reached only on an exact draw, and a result of 0
        // skips the drop.
        int amount = (int)Random.Range(fallingBoulders_creationAmount.x, fallingBoulders_creationAmount.y);

        if(amount == 0)
            return;

        // Stopping the earlier run discards any boulders it had not dropped yet.
        if (fallingBouldersHandler != null)
            StopCoroutine(fallingBouldersHandler);

        fallingBouldersHandler = StartCoroutine(FallingBouldersHandler(amount));
    }

    private IEnumerator FallingBouldersHandler(int amount)
    {
        // Drops one boulder at once, then waits a random interval before each next one, and clears
        // the handle when done.
        while (amount > 0)
        {
            CreateFallingBoulder();
            amount--;
            yield return new WaitForSeconds(Random.Range(fallingBoulders_creationInterval.x, fallingBoulders_creationInterval.y));
        }

        fallingBouldersHandler = null;
    }

    private void CreateFallingBoulder()
    {
        // Picks a random point inside the box from fallingBoulder_creationPointMin to
        // fallingBoulder_creationPointMax, drawing each axis on its own.
        Vector3 target = new Vector3(Random.Range(fallingBoulder_creationPointMin.x, fallingBoulder_creationPointMax.x), Random.Range(fallingBoulder_creationPointMin.y, fallingBoulder_creationPointMax.y), Random.Range(fallingBoulder_creationPointMin.z, fallingBoulder_creationPointMax.z));
        GameObject obj = Instantiate(fallingBoulder_prefab, target, Quaternion.identity);
        obj.transform.parent = EffectHandler.instance.getProjectilesCarrier;
        // Sets the vulture as owner on any component that has SetOwnerCharacter; without one the
        // message is ignored.
        obj.SendMessage("SetOwnerCharacter", vultureCharacter, SendMessageOptions.DontRequireReceiver);
        ProjectileHandler handler = obj.GetComponent<ProjectileHandler>();
        handler.LaunchProjectile( Vector3.down * Random.Range(fallingBoulder_fallSpeed.x, fallingBoulder_fallSpeed.y), ProjectileHandler.LaunchParameters.ProjectileFlightMethod.Straight);
    }

    /// <summary>
    /// In phase 2 this also gives the camera the vulture as a target again; SpecialDistancing_Off
    /// removes it.
    /// </summary>
    public void SpecialDistancing_On()
    {
        specialDistancingVolume.SetActive(true);

        if (currentPhase == 2)
        {
            Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.AddCameraTarget(vultureHandler.getCameraTarget, cameraInfluenceAmount, 0, 0, new Vector2(), 0, false, false);
        }
    }

    public void SpecialDistancing_Off()
    {
        specialDistancingVolume.SetActive(false);

        if (currentPhase == 2)
        {
            Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.RemoveCameraTarget(vultureHandler.getCameraTarget);
        }
    }

    /// <summary>
    /// Only active snakes are affected; each ends its current intention before being forced to
    /// burrow in place.
    /// </summary>
    public void BurrowSnakes()
    {
        foreach (CharacterHandler snake in snakes)
        {
            if (snake.gameObject.activeSelf)
            {
                snake.getAiController.FinishCurrentIntention(false);
                snake.getAiController.ForceExecuteIntention(snakeBurrowInPlaceIntention);
            }
        }
    }

    public void UnburrowSnakes()
    {
        foreach (CharacterHandler snake in snakes)
        {
            if (snake.gameObject.activeSelf)
            {
                // Only a current intention whose exact type is
                // Data_AIBehaviour_Intention_TogglePractical is resumed; subclasses and other
                // intentions are skipped.
                if (snake.getAiController.getCurrentIntention == null || snake.getAiController.getCurrentIntention.GetType() != typeof(Data_AIBehaviour_Intention_TogglePractical))
                {
                    continue;
                }

                ((Data_AIBehaviour_Intention_TogglePractical)snake.getAiController.getCurrentIntention).Resume();
            }
        }
    }
}
