/*
 * Runs one boss encounter whose setup depends on a saved global flag: 0 shows an NPC intro until
 * NpcIntroFinished is called, 1 starts a repeat fight once the boss has a target, and any other
 * value hides the boss. After a target is set, OnBossTargetChanged hooks the HP and AI-state
 * delegates and starts the HUD, camera, encounter scenes and music. Entering phase2State switches
 * the music. HP at or below 1, or startingPhase3, starts a timed third phase that kills the boss.
 * FinishBossEncounter then restores the arena, sets the flag to 2 and raises delegate_onFightOver.
 */
using System.Collections;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using EZCameraShake;
using UnityEngine;

public class Gameplay_Boss_Fidus : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so the last instance to wake wins; Gameplay_Boss_Fidus_DestroyOnOver reads it
    /// in OnEnable.
    /// </summary>
    public static Gameplay_Boss_Fidus instance;

    [SerializeField]
    [Tooltip("What scenes should be loaded durning the boss encounter. Those scenes will automatically stream back in when the encounter ends.")]
    List<string> encounterScenes = new List<string>();

    [SerializeField]
    private bool startingPhase3;

    [Space]

    [SerializeField]
    CharacterHandler fidusCharacter;

    [Space]

    [SerializeField]
    private GameObject enterPhase2Circle;
    [SerializeField]
    private GameObject[] enterPhase2Craters;
    [SerializeField]
    private ParticleSystem phase2_fallingBackgroundRocks;

    [SerializeField]
    private GameObject arenaBoundry_right;
    [SerializeField]
    private GameObject arenaBoundry_left;
    [SerializeField]
    private ParticleSystem arenaBoundryParticle_right;
    [SerializeField]
    private ParticleSystem arenaBoundryParticle_left;
    [SerializeField]
    private AudioSource[] arenaBoundry_fireSFX;
    [SerializeField]
    private GameObject arenaBoundryDamager_right;
    [SerializeField]
    private GameObject arenaBoundryDamager_left;
    [SerializeField]
    private GameObject elevatorSealCollider;

    [Space]

    [SerializeField]
    MusicHandler.MusicData[] phasesMusic;

    [SerializeField]
    private ProCamera2DTriggerBoundaries cameraBoundry;

    [Space]

    [SerializeField]
    private CutsceneHandler absorbCutsceneHandler;

    [SerializeField]
    private GameObject fidusNpcIntro;
    [SerializeField]
    Data_AIBehaviour_Intention introFinishedIntention;

    [SerializeField]
    GlobalSyncerFlag fidusGlobalFlag;
    [SerializeField]
    GlobalSyncerFlag fidusEncountersCountGlobalFlag;

    [Space]

    [SerializeField]
    private Data_AIBehaviour_State phase2State;
    [SerializeField]
    private Data_AIBehaviour_State phase3State;
    [SerializeField]
    private float phase3Duration = 15f;
    [SerializeField]
    private Animator arenaDarkenAnimator;
    [SerializeField]
    private Data_AnimationEvent_Special_CreateObjectAtPoint phase3CombustionEvent;
    [SerializeField]
    private Data_AnimationEvent_Area phase3CombustionAreaEvent;
    [SerializeField]
    private CameraShaker.ShakeParameters phase3CombustionShake;

    [Space]

    [SerializeField]
    private GameObject consecutivePracticalVolume;
    [SerializeField]
    private Transform consecutiveEncountersSpeechVolumesCarrier;
    [SerializeField]
    private Transform consecutiveEncountersSpeechDummy;

    [Space]

    [SerializeField]
    AudioSource phase3_smolderingLoop;

    /// <summary>
    /// Filled one frame after Start in LateStart, so OnBossTargetChanged and FinishBossEncounter
    /// depend on that frame having passed.
    /// </summary>
    CharacterScript_Fidus fidusHandler;
    bool didDropLamps;

    /// <summary>
    /// Set at the start of EnterPhase3Sequence; it stops BossHpChange from starting the sequence
    /// again and tells OnDestroy whether slow motion is still blocked.
    /// </summary>
    bool isPhase3;

    public Delegate_Simple delegate_onFightOver;

    private void Awake() {
        instance = this;
    }

    private void Start() {
        cameraBoundry.gameObject.SetActive(false);
        enterPhase2Circle.SetActive(false);
        foreach (GameObject craterPart in enterPhase2Craters) if (craterPart != null) craterPart.gameObject.SetActive(false);
        StartCoroutine(LateStart());
    }
    /// <summary>
    /// Waits one frame before reading the graphic handler and the flags, then picks one of three
    /// setups.
    /// </summary>
    IEnumerator LateStart() {
        yield return null;
        fidusHandler = fidusCharacter.getGraphicHandler.GetComponent<CharacterScript_Fidus>();

        consecutiveEncountersSpeechDummy.gameObject.SetActive(false);

        // Value 2, written by FinishBossEncounter, falls to the last branch, so a finished fight
        // stays hidden on later loads.
        if (SyncHandler.GetGlobalFlagValue(fidusGlobalFlag.name) == 0) StartCoroutine(Setup_NpcIntro());
        else if (SyncHandler.GetGlobalFlagValue(fidusGlobalFlag.name) == 1) StartCoroutine(Setup_ConsecutiveEncounter());
        else Setup_IsDead();
    }

    /// <summary>
    /// Phase 3 sets blockCombatSlowMotion to true, and only FinishBossEncounter clears it, so
    /// destroying this mid-phase while the boss lives would otherwise leave it set.
    /// </summary>
    private void OnDestroy() {
        if (isPhase3 && fidusCharacter.getIsAlive)
            Gameplay_Cinematic_Kill.instance.blockCombatSlowMotion = false;
    }

    /// <summary>
    /// Waits for the character's own init before deactivating it, so init is not cut short.
    /// </summary>
    IEnumerator Setup_NpcIntro() {
        while (!fidusCharacter.didInit) yield return null;

        arenaBoundry_right.SetActive(false);
        arenaBoundry_left.SetActive(false);
        absorbCutsceneHandler.gameObject.SetActive(false);
        fidusCharacter.gameObject.SetActive(false);

        consecutiveEncountersSpeechVolumesCarrier.gameObject.SetActive(false);
    }
    IEnumerator Setup_ConsecutiveEncounter() {
        while (!fidusCharacter.didInit) yield return null;

        consecutiveEncountersSpeechDummy.gameObject.SetActive(true);

        fidusNpcIntro.SetActive(false);
        absorbCutsceneHandler.gameObject.SetActive(false);

        // If there is no target yet, this waits for one; OnBossTargetChanged removes this
        // subscription once it gets a non-null target.
        if (fidusCharacter.getAiController.getAiKnowledge.currentTarget == null)
            fidusCharacter.getAiController.delegate_targetChanged += OnBossTargetChanged;
        else
            OnBossTargetChanged(fidusCharacter.getAiController.getAiKnowledge.currentTarget);

        // Converts the counter to a zero-based child index: a counter of 3 gives index 2, so only
        // child 2 is shown.
        int encounterCount = SyncHandler.GetGlobalFlagValue(fidusEncountersCountGlobalFlag) - 1;
        // Past the last child, the last one stays active: with 3 children and index 4, only child
        // 2 matches because 4 > 2.
        for (int i = 0; i < consecutiveEncountersSpeechVolumesCarrier.childCount; i++) {
            //I know i shouldn't code this way, but I'm lazy.
            consecutiveEncountersSpeechVolumesCarrier.GetChild(i).gameObject.SetActive(i == encounterCount || (i == consecutiveEncountersSpeechVolumesCarrier.childCount - 1 && encounterCount > i));
        }
        consecutivePracticalVolume.SetActive(true);

        // The speech dummy is shown for only 5 seconds.
        yield return new WaitForSeconds(5f);
        consecutiveEncountersSpeechDummy.gameObject.SetActive(false);
    }

    /// <summary>
    /// Swaps the intro NPC for the real boss at the same spot and starts the fight with the player
    /// as target. Setting the flag to 1 sends later loads down the repeat-encounter path.
    /// </summary>
    public void NpcIntroFinished() {
        fidusNpcIntro.SetActive(false);
        fidusCharacter.gameObject.SetActive(true);
        fidusCharacter.transform.position = fidusNpcIntro.transform.position;
        fidusCharacter.getAiController.ExecuteIntentionVoid(introFinishedIntention);
        fidusCharacter.getGraphicHandler.getCharacterEffectsHandler.EffectName("Intro Burn");

        OnBossTargetChanged(Character_CustomModule_PlayerController.playerCharacter);
        fidusGlobalFlag.SetFlagValue(1);
    }
    void Setup_IsDead() {
        arenaBoundry_right.SetActive(false);
        arenaBoundry_left.SetActive(false);
        fidusNpcIntro.SetActive(false);
        fidusCharacter.gameObject.SetActive(false);
    }

    /// <summary>
    /// The threshold is 1 rather than 0, so phase 3 starts before the boss would die; HP changes
    /// keep firing, and isPhase3 stops the sequence from restarting.
    /// </summary>
    void BossHpChange(float current, float max) {
        if (!isPhase3 && current <= 1) StartCoroutine(EnterPhase3Sequence());
    }

    /// <summary>
    /// A null target is ignored and leaves the targetChanged subscription in place. Each accepted
    /// call adds one to the saved encounter counter.
    /// </summary>
    void OnBossTargetChanged(CharacterHandler newTarget) {
        if (newTarget == null) return;

        fidusCharacter.getAiController.delegate_stateChanged += FidusStateChanged;

        SyncHandler.SetGlobalFlagValue(fidusEncountersCountGlobalFlag, SyncHandler.GetGlobalFlagValue(fidusEncountersCountGlobalFlag) + 1);

        fidusCharacter.getAiController.delegate_targetChanged -= OnBossTargetChanged;
        fidusCharacter.getDelegates.delegate_onHpChange += BossHpChange;
        GUI_BossHud.instance.EnterBossHud(fidusCharacter, false);
        cameraBoundry.gameObject.SetActive(true);
        LevelManager.instance.SetEncounterScenes(encounterScenes);

        // The same camera target is removed in FinishBossEncounter.
        ProCamera2D.Instance.AddCameraTarget(fidusHandler.getCameraTarget, 0.65f);
        // The elevator seal closes 2 seconds after the fight starts.
        StartCoroutine(EnableBossSealColliderDelay());

        // Skipping to phase 3 leaves out the first track; the sequence plays phasesMusic[2]
        // itself.
        if (startingPhase3) StartCoroutine(EnterPhase3Sequence());
        else MusicHandler.instance.PlayMusic(phasesMusic[0]);
    }
    IEnumerator EnableBossSealColliderDelay() {
        yield return new WaitForSeconds(2);
        elevatorSealCollider.SetActive(true);
    }

    /// <summary>
    /// Unsubscribes after the first entry into phase2State, so the second track starts only once.
    /// </summary>
    void FidusStateChanged(Data_AIBehaviour_State newState) {
        if (newState != phase2State) return;

        MusicHandler.instance.PlayMusic(phasesMusic[1]);
        fidusCharacter.getAiController.delegate_stateChanged -= FidusStateChanged;
    }

    /// <summary>
    /// Timeline: a 6 s wait, then burning and the timer bar, a 2 s wait, then a countdown of
    /// phase3Duration - 2.2 s. With the default 15, that countdown is 12.8 s, about 20.8 s in all,
    /// before the boss combusts and dies.
    /// </summary>
    IEnumerator EnterPhase3Sequence() {
        isPhase3 = true;

        fidusCharacter.SetProtection();

        DropArenaLamps();

        GUI_BossHud.instance.ExitBossHud();
        MusicHandler.instance.PlayMusic(phasesMusic[2]);

        arenaDarkenAnimator.gameObject.SetActive(true);

        fidusCharacter.getAiController.ForceStopAllActions();
        fidusCharacter.getAiController.TransitToState(phase3State);
        // Hides only the weapon in slot 0, over 1.5 s.
        fidusCharacter.getCurrentlyEquippedWeaponGraphicHandlers[0].ToggleVisible(false, 1.5f);
        yield return new WaitForSeconds(6);

        fidusCharacter.getCharacterData.combatModule.canBeParried = false;

        fidusHandler.StartBurning();
        GUI_BossHud.instance.EnterTimerBar("Fidus Timer");
        phase3_smolderingLoop.Play();

        Gameplay_Cinematic_Kill.instance.blockCombatSlowMotion = true;

        yield return new WaitForSeconds(2.0f);
        fidusCharacter.getCharacterData.maximumHitPoints = 9000;

        float timeLeft = phase3Duration - 2.2f;
        // Counts down with Time.deltaTime each frame instead of a single WaitForSeconds.
        while (timeLeft > 0) {
            timeLeft -= Time.deltaTime;
            yield return null;
        }
        fidusCharacter.Stun();

        fidusCharacter.getGraphicHandler.Special(phase3CombustionEvent);
        CombatHandler.AreaEvent(fidusCharacter.transform.position, phase3CombustionAreaEvent);
        CameraShaker.Instance.ShakeOnce(phase3CombustionShake, fidusCharacter.transform.position);

        GUI_BossHud.instance.ExitTimerBar();

        // canDie is set right before Kill, so phase 3 always ends in death whatever HP remains.
        fidusCharacter.canDie = true;
        fidusCharacter.Kill(true, false);
        arenaDarkenAnimator.Play("Enlighten");
        FinishBossEncounter();
    }

    /// <summary>
    /// Undoes what OnBossTargetChanged set up: HUD, camera bounds, seal, encounter scenes and
    /// camera target. It also silences the arena fire and records the boss as dead with flag value
    /// 2.
    /// </summary>
    void FinishBossEncounter() {
        phase3_smolderingLoop.Stop();
        absorbCutsceneHandler.gameObject.SetActive(true);
        // Only x follows the boss; the cutscene keeps its own y and z.
        absorbCutsceneHandler.transform.position = new Vector3(fidusCharacter.transform.position.x, absorbCutsceneHandler.transform.position.y, absorbCutsceneHandler.transform.position.z);
        Gameplay_Cinematic_Kill.instance.PlayKillEffect(true, fidusCharacter.transform.position + Vector3.up, true);

        GUI_BossHud.instance.ExitBossHud();

        // RestoreOnTriggerExit is set before the exit call, so leaving the trigger restores the
        // earlier camera bounds.
        cameraBoundry.RestoreOnTriggerExit = true;
        cameraBoundry.ExitAndDisableTrigger();

        arenaBoundryParticle_left.Stop();
        arenaBoundryParticle_right.Stop();
        foreach (AudioSource fireSFX in arenaBoundry_fireSFX) fireSFX.Stop();

        arenaBoundryDamager_right.SetActive(false);
        arenaBoundryDamager_left.SetActive(false);

        elevatorSealCollider.SetActive(false);

        LevelManager.instance.ClearEncounterScenes(true);

        ProCamera2D.Instance.RemoveCameraTarget(fidusHandler.getCameraTarget, 0);
        fidusGlobalFlag.SetFlagValue(2);

        // Subscribers such as Gameplay_Boss_Fidus_DestroyOnOver remove themselves here; with none,
        // nothing is invoked.
        delegate_onFightOver?.Invoke();

        Gameplay_Cinematic_Kill.instance.blockCombatSlowMotion = false;
    }

    /// <summary>
    /// Turns back on the boundaries that Setup_NpcIntro and Setup_IsDead hid.
    /// </summary>
    public void IgnireArenaBoundries() {
        arenaBoundry_right.SetActive(true);
        arenaBoundry_left.SetActive(true);
    }
    /// <summary>
    /// Runs at most once per instance, whether called from outside or from phase 3.
    /// </summary>
    public void DropArenaLamps() {
        if (didDropLamps) return;

        didDropLamps = true;
        phase2_fallingBackgroundRocks.Play();
    }

    public void EnterPhase2Circle() {
        enterPhase2Circle.gameObject.SetActive(true);
        // Placed 0.75 units toward the facing side and 1 unit up: facing -1 at x = 4 gives x =
        // 3.25.
        enterPhase2Circle.transform.position = fidusCharacter.transform.position + new Vector3(0.75f * fidusCharacter.getFacingDirection, 1, 0);
    }
    public void EnterPhase2Craters() {
        StartCoroutine(EnterPhase2CratersHandler());
    }

    /// <summary>
    /// Shows the craters one by one, 0.01–0.05 s apart, and destroys each after 5 s. Destroyed
    /// entries compare equal to null in Unity, so a later call skips them.
    /// </summary>
    IEnumerator EnterPhase2CratersHandler() {
        foreach (GameObject craterPart in enterPhase2Craters)
            if (craterPart != null) {
                craterPart.gameObject.SetActive(true);
                Destroy(craterPart, 5);
                yield return new WaitForSeconds(Random.Range(0.01f, 0.05f));
            }
    }
}
