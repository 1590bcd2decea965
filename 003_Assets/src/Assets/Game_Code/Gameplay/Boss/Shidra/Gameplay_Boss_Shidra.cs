/*
 * Runs a three-phase boss encounter (fight, chase, last stand) by switching "carrier" GameObjects
 * on and off and steering the boss character's AI. Start reads a saved flag: a value of 2 shows
 * the defeated state and stops there. Otherwise HandleInit waits for the boss, the SyncHandler and
 * every puppet to finish initializing, then sets up either the intro (flag 0) or the phase chosen
 * by startingPhase. In the fight, an HP-change delegate triggers the puppet summon and later the
 * move to the chase. The chase coroutine drives a rising tide, and the last stand counts parries
 * until the boss is beaten. The public methods are entry points called from outside this class.
 */
using System.Collections;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class Gameplay_Boss_Shidra : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the most recently awoken instance is the one other code reaches.
    /// </summary>
    public static Gameplay_Boss_Shidra instance;
    /// <summary>
    /// Read only when shidraFlag is neither 0 nor 2. A value of 0 starts the fight, 1 starts the
    /// chase and 2 starts the last stand.
    /// </summary>
    [SerializeField][Range(0, 2)] private int startingPhase = 0;
    /// <summary>
    /// Passed to LastStand_StartPhase when startingPhase is 2. When true, the assault is skipped
    /// and the encounter goes straight to the closing dialog.
    /// </summary>
    [SerializeField] private bool lastStandAbsorbPhase = false;
    [Space(20)]
    [SerializeField] private CharacterHandler shidraCharacter = null;
    [SerializeField] private Animator shidraPositionAnimator = null;
    /// <summary>
    /// Saved encounter progress. A value of 0 plays the intro, 2 means the boss is already dead,
    /// and any other value starts at startingPhase.
    /// </summary>
    [Space] [SerializeField] private GlobalSyncerFlag shidraFlag = null;
    [SerializeField] private GlobalSyncerFlag gsf_showAttractionLine = null;

    [SerializeField] private Data_AIBehaviour_State inactiveState = null;
    [Space]
    [Header("Phase Carriers")]
    [SerializeField] private GameObject bossStatusCarrier_intro = null;
    [SerializeField] private GameObject bossStatusCarrier_fight = null;
    [SerializeField] private GameObject bossStatusCarrier_chase = null;
    [SerializeField] private GameObject bossStatusCarrier_lastStand = null;
    [SerializeField] private GameObject bossStatusCarrier_encounterwide = null;
    [SerializeField] private GameObject bossStatusCarrier_alive = null;
    [SerializeField] private GameObject bossStatusCarrier_dead = null;
    [SerializeField] private ProCamera2DTriggerBoundaries cameraBoundries = null;
    [Space]
    [Header("Fight Phase")]
    [SerializeField] private float fightPhaseEndsAfterPercentage = 0.25f;
    [Space]
    [SerializeField] private float fightSummonBellowHP = 0.5f;
    [SerializeField] private Data_AIBehaviour_State fightSummonState = null;
    [SerializeField] private Data_AIBehaviour_Intention fight_toChaseIntention = null;
    [SerializeField] private Data_AIBehaviour_Intention_TogglePractical fight_consecutive_initial = null;
    [SerializeField] private GameObject fight_consecutive_wakeVolume = null;
    [SerializeField] private CharacterHandler[] puppets = null;
    [SerializeField] private Transform[] puppetSpawnPoints = null;
    [SerializeField] private Data_AIBehaviour_Intention puppetWakeIntention = null;
    [SerializeField] private GameObject puppetsCameraVolume = null;
    [SerializeField] private Data_AIBehaviour_Intention puppetsSummonIntention = null;
    /// <summary>
    /// Seconds between automatic swaps of the puppets' two teleport points.
    /// </summary>
    [SerializeField] private float puppetsSideChangeInterval = 8f;
    [SerializeField] private Profile_SoundEffect sep_moveIntoForeground = null;
    [SerializeField] private AudioSource as_healing = null;
    [SerializeField] private ParticleSystem fight_retreatEffects = null;

    [Space]
    [Header("Chase Phase")]
    [SerializeField] private Animator chase_tideAnim = null;
    [SerializeField] private Transform chase_tideDistanceMeasurePoint = null;
    [SerializeField] private Animator chase_ShidraAnim = null;
    [SerializeField] private ParticleSystem pse_shidraChase = null;
    [SerializeField] private Animator chase_gemsAnimator = null;
    /// <summary>
    /// Multiplier on the tide's base rise per second in ChaseSequenceHandle.
    /// </summary>
    [SerializeField] private float chase_tideRiseSpeed = 1f;
    /// <summary>
    /// Multiplier on the extra tide rise, which grows with the square of how far the player is
    /// above the measure point. It can be changed mid-chase through SetDistanceAcceleration.
    /// </summary>
    [SerializeField] private float chase_distanceAcceleration = 1f;
    
    [Space]
    [Header("Last Stand Phase")]
    [SerializeField] private Data_AIBehaviour_Intention lastStand_enterIntention = null;
    [SerializeField] private Transform lastStand_shidraPoint = null;
    [SerializeField] private Profile_SoundEffect lastStand_lastArmBreakSep = null;
    [SerializeField] private AudioSource lastStand_bleedLoop1 = null;
    [SerializeField] private AudioSource lastStand_bleedLoop2 = null;
    [SerializeField] private AudioSource lastStand_weakened = null;
    [SerializeField] private GameObject lastStand_assaultOverDialogCarrier = null;
    [SerializeField] private Transform shidraAbsorb_headSocket = null;
    [SerializeField] private NpcHandler lastStandNpcHandler = null;
    [SerializeField] private Animator lastStandAnimator = null;
    [SerializeField] private Transform[] lastStandNpcElbows = null;

    [SerializeField] private GameObject lastStand_cameraVolume = null;
    [SerializeField] private ParticleSystem lastStand_headConsumeParticles = null;
    
    [Space]
    [SerializeField] private Effect_Volumed_Sound prefightMusic = null;
    [SerializeField] private MusicHandler.MusicData music_fight = null;
    [SerializeField] private MusicHandler.MusicData music_chase = null;
    [SerializeField] private MusicHandler.MusicData music_lastStand = null;
    
    [Space]
    [SerializeField] private bool testDamageBoss = false;
    
    /// <summary>
    /// Countdown shared by PuppetsSideChanger and Puppets_PlayerParried. A parry resets it so the
    /// automatic swap waits a full interval.
    /// </summary>
    private float puppets_changeSidesTimer = 0f;
    /// <summary>
    /// Counts puppet deaths for the current pair. CheckCanFinishHealPart sets it to -1 once the
    /// pair is cleared, so the same pair cannot finish twice.
    /// </summary>
    private int puppetsDeathCounter = 0;
    /// <summary>
    /// Offset into puppets for the next pair. Each summon uses two entries and then advances it by
    /// 2.
    /// </summary>
    private int currentPuppetSummonIndex = 0;
    private Coroutine puppetsSideChangerRoutine = null;
    /// <summary>
    /// Number of parries taken in the last stand, from 0 up to 4.
    /// </summary>
    private int lastStandState = 0;
    
    private bool didInit = false;
    /// <summary>
    /// Keeps the summon to a single time per fight, even though HP changes keep arriving.
    /// </summary>
    private bool didSummon = false;
    
    // Mono.
    private void Awake() { instance = this; }
    private void Start()
    {
        // The encounter-wide carrier starts off on every path. Only the battle start, the chase
        // start or the last-stand setup turn it on.
        bossStatusCarrier_encounterwide.SetActive(false);
        
        // If it has 2 (Dead) already, jump to end.
        if (shidraFlag.GetFlagValue() == 2)
        {
            bossStatusCarrier_intro.SetActive(false);
            bossStatusCarrier_fight.SetActive(false);
            bossStatusCarrier_chase.SetActive(false);
            bossStatusCarrier_lastStand.SetActive(false);
            
            prefightMusic.gameObject.SetActive(false);
            bossStatusCarrier_alive.SetActive(false);
            bossStatusCarrier_dead.SetActive(true);
                
            chase_gemsAnimator.gameObject.SetActive(false);
            shidraCharacter.gameObject.SetActive(false);

            return;
        }
        
        bossStatusCarrier_alive.SetActive(true);
        
        bossStatusCarrier_dead.SetActive(false);
        
        // Start up Shidra.
        StartCoroutine(HandleInit());
    }
    private void LateUpdate()
    {
        // Animation can write the elbow scales back each frame. LateUpdate runs after the
        // Animator, so zeroing them here keeps them hidden. It needs at least one entry in
        // lastStandNpcElbows.
        if (lastStandNpcElbows[0].gameObject.activeInHierarchy)
        {
            foreach (Transform T in lastStandNpcElbows) { T.localScale = Vector3.zero; }
        }
    }
    private IEnumerator HandleInit()
    {
        // Every later step touches the boss's AI or components, so nothing else runs until the
        // boss has finished initializing.
        while (!shidraCharacter.didInit)
        {
            yield return null;
        }

        didInit = true;
        
        while (!SyncHandler.instance.getIsReady)
        {
            yield return null;
        }

        // The fight carrier is switched on while the puppets are awaited, then set to the value
        // the chosen phase needs.
        if (!bossStatusCarrier_fight.activeSelf)
        {
            bossStatusCarrier_fight.SetActive(true);
        }
        
        // Disable puppets once they have been initialized.
        foreach (CharacterHandler T in puppets)
        {
            // Waits for each puppet to finish initializing before hiding it. Deactivating it
            // earlier could stop that initialization from completing.
            while (!T.didInit)
            {
                yield return null;
            }
            
            T.gameObject.SetActive(false);
        }
        
        // Fight.
        if (shidraFlag.GetFlagValue() == 0)
        {
            // Setup intro.
            shidraCharacter.gameObject.SetActive(false);
            bossStatusCarrier_intro.SetActive(true);
            bossStatusCarrier_fight.SetActive(false);
            bossStatusCarrier_chase.SetActive(false);
            bossStatusCarrier_lastStand.SetActive(false);
        }
        else
        {
            // Setup gameplay phase.
            shidraCharacter.gameObject.SetActive(startingPhase == 0 || startingPhase == 2);
            bossStatusCarrier_intro.SetActive(false);
            bossStatusCarrier_fight.SetActive(startingPhase == 0);
            bossStatusCarrier_chase.SetActive(startingPhase == 1);
            bossStatusCarrier_lastStand.SetActive(startingPhase == 2);
            
            // Setup phase.
            if (startingPhase == 0)
            {
                
                // The boss skips the intro and runs the consecutive-fight intention. The wake
                // volume then calls Fight_OnPlayerEnterConsecutiveFightVolume when the player
                // enters it.
                shidraCharacter.getAiController.ForceExecuteIntention(fight_consecutive_initial);
                fight_consecutive_wakeVolume.SetActive(true);
            }
            else if (startingPhase == 1)
            {
                bossStatusCarrier_encounterwide.SetActive(true);

                pse_shidraChase.Play();

                StartCoroutine(ChaseSequenceHandle());
            }
            else if (startingPhase == 2)
            {
                LastStand_StartPhase(lastStandAbsorbPhase);
            }
        }

        if (testDamageBoss)
        {
            StartCoroutine(TestDamageBossRoutine());
        }
    }
    private IEnumerator TestDamageBossRoutine()
    {
        // Only runs when testDamageBoss is set. After 5 seconds it lands a single hit with power
        // 2000 on the boss.
        yield return new WaitForSeconds(5);
        
        shidraCharacter.TakeHit(new HitParameters(new HitParametersConstructorArg[]
        {
            new HitParametersConstructorArg(HitParametersConstructorEnum.HitPower, 2000)
        }));
    }
    
    // Fight.
    public void Fight_OnBossBattleStart()
    {
        MusicHandler.instance.PlayMusic(music_fight, false);
        prefightMusic.gameObject.SetActive(false);
        SyncHandler.getGeneralData.engagedWithBoss = true;
        
        bossStatusCarrier_encounterwide.SetActive(true);
        
        // Subscribing here is what lets HP changes drive the summon and the chase transition.
        shidraCharacter.getDelegates.delegate_onHpChange += Fight_OnBossHpChange;
        
        // Enter boss hud.
        GUI_BossHud.instance.EnterBossHud(shidraCharacter);
    }
    /// <summary>
    /// The consecutive-fight entry point wakes the already-positioned boss and then runs the normal
    /// battle start.
    /// </summary>
    public void Fight_OnPlayerEnterConsecutiveFightVolume()
    {
        shidraCharacter.getAiController.WakeCall();
        
        Fight_OnBossBattleStart();
    }
    
    /// <summary>
    /// The summon check returns early, so a single HP change can trigger at most one step. For
    /// example, with max 1000 and current 400, the ratio 0.4 is below 0.5, so the summon fires. If
    /// that same hit dropped HP below the chase threshold, the chase waits for the next HP change.
    /// </summary>
    private void Fight_OnBossHpChange(float current, float max)
    {
        // Triggers the summoning of the puppets.
        if (!didSummon && (current / max) < fightSummonBellowHP)
        {
            didSummon = true;
            shidraCharacter.getAiController.TransitToState(fightSummonState);
            return;
        }
        
        // Transition to the chase when below.
        if ((current / max) < fightPhaseEndsAfterPercentage)
        {
            // StartCoroutine runs the coroutine up to its first yield, and that part unsubscribes
            // this handler. The transition therefore starts only once.
            StartCoroutine(FightToChase_HandleTransition());
        }
    }
    private IEnumerator FightToChase_HandleTransition()
    {
        // Clearing the target and blocking auto-targeting and queuing stops the boss from starting
        // new attacks. The coroutine then waits for the current action to finish before forcing
        // the retreat intention.
        shidraCharacter.getAiController.getAiKnowledge.currentTarget = null;
        shidraCharacter.getAiController.blockAutoTargeting = true;
        shidraCharacter.getAiController.BlockIntentionQueuing();
        shidraCharacter.getDelegates.delegate_onHpChange -= Fight_OnBossHpChange;
        
        while (shidraCharacter.getAiController.isTakingAction)
        {
            yield return null;
        }
        
        GUI_BossHud.instance.ExitBossHud();
        
        shidraCharacter.getAiController.ForceExecuteIntention(fight_toChaseIntention);

        // Waits for the retreat intention to finish before the boss is hidden and the carriers
        // switch to the chase.
        while (shidraCharacter.getAiController.isTakingAction)
        {
            yield return null;
        }
        
        // Shidra disappears.
        shidraCharacter.gameObject.SetActive(false);
        bossStatusCarrier_fight.SetActive(false);
        bossStatusCarrier_chase.SetActive(true);

        pse_shidraChase.Play();

        StartCoroutine(ChaseSequenceHandle());
    }
    
    // Chase.
    private IEnumerator ChaseSequenceHandle()
    {
        // Start music.
        if (Character_CustomModule_PlayerController.playerCharacter.getIsAlive) { MusicHandler.instance.PlayMusic(music_chase); }
        
        // Wait 1 Frame for checkpoint at start.
        yield return null;
        
        // Animation for tide rising.
        yield return new WaitForSeconds(chase_tideAnim.GetCurrentAnimatorStateInfo(0).length);
        // With the speed at 0, the Animator stops advancing on its own. The loop below then sets
        // the normalized time of "Rise" by hand each frame.
        chase_tideAnim.speed = 0;
        
        Transform playerTransform = Character_CustomModule_PlayerController.playerCharacter.transform;
        float tideProgress = 0;
        float initialAcceleration = 0;
        while (tideProgress < 1)
        {
            if (initialAcceleration < 1)
            {
                // initialAcceleration ramps up by 0.2 per second and is capped at 1, so the tide
                // reaches full rate after 5 seconds.
                initialAcceleration = Mathf.Min((initialAcceleration + 0.2f * Time.deltaTime), 1);
            }
            
            // At full acceleration with a rise speed of 1, the base rate is 0.008 per second. On
            // that alone, progress would take 125 seconds to reach 1.
            tideProgress += chase_tideRiseSpeed * 0.008f * initialAcceleration * Time.deltaTime;
            
            float playerDifference = Mathf.Max(playerTransform.position.y - chase_tideDistanceMeasurePoint.position.y, 0);
            if (playerDifference > 0)
            {
                // Accelerate 
                tideProgress += chase_distanceAcceleration * playerDifference * playerDifference * .003f * initialAcceleration * Time.deltaTime;
            }
            
            // Update animator.
            chase_tideAnim.Play("Rise", 0, tideProgress);
            
            // The loop ends once progress reaches 1. Moving on to the last stand happens
            // separately, through Chase_ReachTheTop.
            yield return null;
        }
    }
    public void SetDistanceAcceleration(float newValue)
    {
        chase_distanceAcceleration = newValue;
    }

    // Last Stand.
    public void Chase_ReachTheTop()
    {
        bossStatusCarrier_chase.SetActive(false);
        bossStatusCarrier_lastStand.SetActive(true);
        
        LastStand_StartPhase(false);
    }
    
    private void LastStand_StartPhase(bool accelerateLastStand)
    {
        // The accelerated path hides the boss and opens the closing dialog right away, without the
        // assault or the boss HUD.
        if (accelerateLastStand)
        {
            // Start music.
            if (Character_CustomModule_PlayerController.playerCharacter.getIsAlive) { MusicHandler.instance.PlayMusic(music_lastStand); }
            
            // Skip entire fight.
            shidraCharacter.gameObject.SetActive(false);
            
            lastStand_assaultOverDialogCarrier.SetActive(true);
            StartCoroutine(LastStand_LateStartDialog());
            
            return;
        }
        
        // Setup Shidra.
        bossStatusCarrier_encounterwide.SetActive(true);
        shidraCharacter.gameObject.SetActive(true);
        shidraPositionAnimator.transform.position = lastStand_shidraPoint.position;
        // After the boss is moved to the last-stand point, the position animator plays its
        // entrance.
        shidraPositionAnimator.Play("Enter Last Stand"); // Showcases Shidra.
        
        shidraCharacter.getAiController.TransitToState(inactiveState);
        shidraCharacter.getAiController.ForceExecuteIntention(lastStand_enterIntention);
        shidraCharacter.getDelegates.delegate_onParryHitTaken += LastStand_OnParryTaken;
        shidraCharacter.SetProtection(true);
        // A heal this large refills the boss to full. The four parry hits of a quarter of maximum
        // HP each then empty it exactly.
        shidraCharacter.TakeHeal(90000000f, false);
        
        GUI_BossHud.instance.EnterBossHud(shidraCharacter);
    }
    private void LastStand_OnParryTaken()
    {
        lastStandState += 1;
        
        shidraCharacter.getCombatHandler.StopHitFreeze();
        // Each parry deals a quarter of maximum HP. For example, with a maximum of 400, each parry
        // deals 100, and four parries deal 400.
        shidraCharacter.getCombatHandler.TakeDamage(shidraCharacter.getCharacterData.maximumHitPoints / 4f, false);
        
        // Parries 1 to 3 each play the next assault animation and shrink one elbow socket to zero
        // scale.
        if (lastStandState == 1)
        {
            shidraCharacter.getCharacterAnimator.Play("Last Stand Assault 2");
            shidraCharacter.GetGraphicSocket("Elbow Left Top").getSocketTransform.localScale = Vector3.zero;
            lastStand_bleedLoop1.Play();
        }
        else if (lastStandState == 2)
        {
            shidraCharacter.getCharacterAnimator.Play("Last Stand Assault 3");
            shidraCharacter.GetGraphicSocket("Elbow Right Bot").getSocketTransform.localScale = Vector3.zero;
            lastStand_bleedLoop2.Play();
            lastStand_weakened.Play();
        }
        else if (lastStandState == 3)
        {
            shidraCharacter.getCharacterAnimator.Play("Last Stand Assault 4");
            shidraCharacter.GetGraphicSocket("Elbow Left Bot").getSocketTransform.localScale = Vector3.zero;
        }
        else if (lastStandState == 4)
        {
            shidraCharacter.GetGraphicSocket("Elbow Right Top").getSocketTransform.localScale = Vector3.zero;
            
            // Unsubscribing on the fourth parry means lastStandState never goes past 4.
            shidraCharacter.getDelegates.delegate_onParryHitTaken -= LastStand_OnParryTaken;
            
            // Assault over.
            shidraCharacter.gameObject.SetActive(false);
            
            lastStand_assaultOverDialogCarrier.SetActive(true);
            
            lastStand_lastArmBreakSep.Play();
            
            StartCoroutine(LastStand_LateStartDialog());
            
            // Quit boss hud.
            GUI_BossHud.instance.ExitBossHud();

            // Without a MapMarkers instance, the attraction-line flag is set to 0 directly.
            if (MapMarkers.instance == null)
            {
                gsf_showAttractionLine.SetFlagValue(0);
            }
            else
            {
                MapMarkers.instance.HideSkyAttractionPoint();
            }
        }
    }
    private IEnumerator LastStand_LateStartDialog()
    {
        // Stop music.
        MusicHandler.instance.StopMusic(true, true);
        
        // Wait 1 frame. (In case other triggers happen at same time.)
        yield return new WaitForEndOfFrame();
        
        // The boundaries are reparented under this object before their trigger is exited and
        // disabled.
        cameraBoundries.transform.parent = transform;
        cameraBoundries.ExitAndDisableTrigger();
        
        // Disable boss status.
        bossStatusCarrier_encounterwide.SetActive(false);
        
        // Sets the last-stand NPC's dialog to ID 0 once the fight is over.
        lastStandNpcHandler.SetNewDialogID(0);
        
        lastStand_cameraVolume.SetActive(false);
    }
    public void LastStand_ShidraAbsorb_DestroyHead()
    {
        // Any emitter shaped on a skinned mesh is switched to a sphere before the head socket is
        // shrunk to zero. This keeps those emitters from depending on that mesh.
        foreach (ParticleSystem PSE in lastStand_headConsumeParticles.GetComponentsInChildren<ParticleSystem>())
        {
            ParticleSystem.ShapeModule PSM = PSE.shape;
            if (PSM.shapeType == ParticleSystemShapeType.SkinnedMeshRenderer)
            {
                PSM.shapeType = ParticleSystemShapeType.Sphere;
            }
        }

        shidraAbsorb_headSocket.localScale = Vector3.zero;
        
        bossStatusCarrier_dead.SetActive(true);
    }
    public void LastStand_ConsumeStart() { lastStandAnimator.CrossFadeInFixedTime("Consume", .5f); }
    public void LastStand_ConsumeEnd()
    {
        // Unlocks this checkpoint in the general save data.
        SyncHandler.getGeneralData.unlockedCheckpoints.Add("AreaTitle/Peak Of Creation");
    }
    
    // Fight - Puppets.
    public void SummonPuppets()
    {
        // The death count restarts with every summon, since CheckCanFinishHealPart looks for
        // exactly two deaths from the current pair.
        puppetsDeathCounter = 0;
        
        // While puppets are out, each player parry swaps their sides. CheckCanFinishHealPart
        // removes this subscription.
        Character_CustomModule_Player_Parry.instance.delegate_onParryStart += Puppets_PlayerParried;
        
        // Summon.
        for (int I = 0; I < 2; I++)
        {
            // Uses entries currentPuppetSummonIndex and currentPuppetSummonIndex + 1. This needs
            // enough puppets for every summon and at least two spawn points.
            puppets[I + currentPuppetSummonIndex].gameObject.SetActive(true);
            puppets[I + currentPuppetSummonIndex].transform.position = puppetSpawnPoints[I].position; // Move to spawn point.
            puppets[I + currentPuppetSummonIndex].getAiController.getAiKnowledge.currentTarget = Character_CustomModule_PlayerController.playerCharacter;
            puppets[I + currentPuppetSummonIndex].getAiController.ForceExecuteIntention(puppetWakeIntention);
            puppets[I + currentPuppetSummonIndex].getDelegates.delegate_onDeath += PuppetDied;
        }
        currentPuppetSummonIndex += 2;
        
        // Blocking the summon intention keeps the boss's AI from picking it again.
        shidraCharacter.getAiController.getSpecificAiParameters.blockedIntentions.Add(puppetsSummonIntention);
        
        // Enable puppets camera volume.
        puppetsCameraVolume.SetActive(true);
        
        // Start auto swapping puppet sides.
        puppetsSideChangerRoutine = StartCoroutine(PuppetsSideChanger());
    }
    private void Puppets_PlayerParried(CharacterHandler parriedCharacter)
    {
        // puppets[0]'s two teleport points are the reference pair. Each active puppet's points are
        // flipped to the other member of that pair.
        Transform leftPoint = puppets[0].getTeleportPoints[0];
        Transform rightPoint = puppets[0].getTeleportPoints[1];
        
        foreach (CharacterHandler T in puppets)
        {
            // Puppets that are missing or inactive are skipped, so only the summoned pair is
            // moved.
            if (T == null) { continue; }

            if (!T.gameObject.activeSelf) { continue; }
            
            T.getTeleportPoints[0] = T.getTeleportPoints[0] == leftPoint ? rightPoint : leftPoint;
            T.getTeleportPoints[1] = T.getTeleportPoints[1] == leftPoint ? rightPoint : leftPoint;
        }

        puppets_changeSidesTimer = puppetsSideChangeInterval;
    }
    public void PuppetDied(CharacterHandler character)
    {
        puppetsDeathCounter += 1;
    }
    public void CheckCanFinishHealPart()
    {
        // Completes only after both puppets of the current pair have died. It then wakes the boss,
        // removes the parry hook, turns off the camera volume and stops the side swapping.
        if (puppetsDeathCounter == 2)
        {
            // Setting the counter to -1 makes later calls fail the equality check.
            puppetsDeathCounter = -1;
            
            shidraCharacter.getAiController.WakeCall();
            
            Character_CustomModule_Player_Parry.instance.delegate_onParryStart -= Puppets_PlayerParried;
            
            puppetsCameraVolume.SetActive(false);
            
            StopCoroutine(puppetsSideChangerRoutine);
        }
    }
    private IEnumerator PuppetsSideChanger()
    {
        // Fixes the two reference points at start. Every swap toggles each active puppet between
        // these two points.
        Transform point1 = puppets[0].getTeleportPoints[0];
        Transform point2 = puppets[0].getTeleportPoints[1];
        
        while (true)
        {
            // The timer starts at 0, so the first swap happens as soon as the routine starts.
            // After that, swaps come every interval unless a parry resets the timer.
            while (puppets_changeSidesTimer > 0)
            {
                puppets_changeSidesTimer -= Time.deltaTime;

                yield return null;
            }
                
            foreach (CharacterHandler T in puppets)
            {
                if (!T.gameObject.activeSelf) { continue; }
                    
                T.getTeleportPoints[0] = T.getTeleportPoints[0] == point1 ? point2 : point1;
                T.getTeleportPoints[1] = T.getTeleportPoints[1] == point1 ? point2 : point1;
            }

            puppets_changeSidesTimer = puppetsSideChangeInterval;
        }
    }
    
    // Fight - Movement.
    public void ShidraFight_MoveToBackground()
    {
        // Moves the boss into the background and starts the healing audio.
        // ShidraFight_MoveToForeround reverses both.
        shidraPositionAnimator.Play("Summon Background Heal Enter"); // Showcases Shidra.
        
        as_healing.Play();
    }
    public void ShidraFight_MoveToForeround()
    {
        shidraPositionAnimator.Play("Summon Background Heal Exit");
        
        sep_moveIntoForeground.Play();
        as_healing.Stop();
    }
    
    // Chase.
    public void MoveGemsOut() { chase_gemsAnimator.Play("Move Out"); }
    
    // Fight.
    public void PlayRetreatEffects() { fight_retreatEffects.Play(); }
}
