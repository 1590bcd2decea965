/*
 * Runs a multi-phase boss fight built from one central character and two sets of up to six hand AI
 * controllers, one set for the head phases and one for the amal phases. Start reads a global flag
 * to decide whether the boss is alive, and HandleInit waits for the character and the SyncHandler
 * before entering the starting phase. A phase change restarts EnterPhaseSequence, which commits
 * both sides and plays that phase's on-enter items. Between sequences, Update tries the current
 * phase's attack sets in random order through ExecuteAttackSet, which commits the chosen side(s)
 * and sends intentions to hands, either at once or through a delay coroutine. The per-side
 * commitment times, the queued coordinated set, the cooldown map and currentPhase are the state
 * these paths share.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Gameplay_Boss_Amalgamation : MonoBehaviour {
    [System.Serializable]
    private class Phase {
        /// <summary>
        /// Selects which HandsReferences getCurrentHandsReferences returns while this phase is
        /// current.
        /// </summary>
        public enum HandsUsed {StatueHands, AmalHands}

        [Tooltip("Define which hands are being used in this phase.")]public HandsUsed handsUsed;

        public OnEnterPhase[] onEnterPhaseSequence;
        public AttackSet[] attackSets;

        /// <summary>
        /// Gives the same result as comparing handsUsed with StatueHands.
        /// </summary>
        public bool StatueHandsLegend() {
            if(handsUsed == HandsUsed.StatueHands) {
                return true;
            }
            return false;
        }

        public string headerText = "Phase";

        /// <summary>
        /// With -1 the phase has no requirement. Any other value makes EnterPhase pass straight on
        /// to the next phase unless targetFlag's global value equals it exactly.
        /// </summary>
        [Space]
        public int requiredFlagValue = -1;
        /// <summary>
        /// A fraction of maximum HP. With a max of 1000 and 0.5, OnBossHpChange advances once a
        /// processed HP value is 500 or lower while this phase is still ahead of currentPhase.
        /// </summary>
        [Space] [Range(0.0f, 1.0f)] public float hpThreshold = 0.5f;
        /// <summary>
        /// EnterPhaseSequence sets both sides' commitment times to the current time plus this
        /// value, so no attack set starts until it expires. This applies even on a quick enter.
        /// </summary>
        [Space] [Tooltip("How long will it take to execute this sequence? This will pause the side of the attack for the following duration.")] public float onEnterDuration = 5.0f;
        /// <summary>
        /// Checked in HandleAttackSetExecution; when false, nothing is picked, although an already
        /// queued set can still run.
        /// </summary>
        [Space] [Tooltip("The boss wont execute any attack set while this is unchecked.")] public bool enableAttackSets = true;

        /// <summary>
        /// One step of the on-enter sequence. The steps run in array order inside one coroutine,
        /// and each step waits its own waitTime before doing anything.
        /// </summary>
        [System.Serializable]
        public class OnEnterPhase {
            /// <summary>
            /// Skipped entirely when quickStart or the quickEnter argument is set.
            /// </summary>
            [Space] [Tooltip("Amount of time to wait before executing this OnEnter. Unlike the hands attack set's actions delays, OnEnter is sequenced one after another.")] public float waitTime;

            [Space] public UnityEvent otherActions;
            [Space] public Data_AIBehaviour_Intention amalIntention;
            public AnimationData[] animationData;
            /// <summary>
            /// These are executed with side 0, so every action aims at both sides. Entries with no
            /// aiIntention are skipped.
            /// </summary>
            public AttackSet.Action[] handsActions;

            [SerializeField] public string headerText = "Sequence Item";

            /// <summary>
            /// A crossFadeDuration of exactly 0 plays the state at once. Any other value
            /// cross-fades over that many seconds of fixed time.
            /// </summary>
            [System.Serializable]
            public struct AnimationData {
                [Tooltip("Target gameobject with animator to play an animation on. You can also target a CharacterHandler to play an animation on the character's graphic.")] public Animator targetAnimator;
                [Tooltip("The state to be played on the target.")] public string stateName;
                public float crossFadeDuration;
            }
        }

        [System.Serializable]
        public class AttackSet {
            /// <summary>
            /// LeftOrRight resolves to the side the player stands on, Opposite to the other side,
            /// and LeftAndRight to both sides (side 0).
            /// </summary>
            public enum AttackSide { Left, Right, LeftAndRight, LeftOrRight, Opposite }

            [SerializeField] public string headerText = "Attack Set";
            public bool enabled = true;
            /// <summary>
            /// If any set in the current phase has this checked, HandleAttackSetExecution skips
            /// every non-solo set in that phase.
            /// </summary>
            [Tooltip("While checked, only solo attack sets can be executed.")] public bool solo = false;

            [Space] [Tooltip("The side which the attack will occur at. Duration will be applied to this side only (both sides if so defined).")] public AttackSide attackSide = AttackSide.LeftOrRight;
            /// <summary>
            /// When checked, a LeftAndRight set waits in queuedAttackSet until both sides are free
            /// and every action's height is functional on both sides. When unchecked, a busy side
            /// downgrades the set to LeftOrRight.
            /// </summary>
            [Tooltip("If checked, attacks that are flagged as Left And Right will wait until both sides are free before executing.")] public bool coordinated = true;
            /// <summary>
            /// Evaluated by the boss AI's CheckConditionSets before any side check.
            /// </summary>
            public Data_AIBehaviour_State.ConditionsSet[] conditions;

            /// <summary>
            /// The enum value is cast to int and compared with Random.value * 100, so the integer
            /// acts as a percent chance of passing each check.
            /// </summary>
            [Space] [Header("Conditions")]
            public Data_AIBehaviour_State.StateIntention.PickFrequency pickFrequency = Data_AIBehaviour_State.StateIntention.PickFrequency.Medium;
            /// <summary>
            /// On execution the set is keyed into attackSetsOnCooldown with an expiry of the
            /// current time plus this value. It stays ineligible until UpdateAttackSetsCooldowns
            /// removes that key.
            /// </summary>
            [Range(0.0f, 30.0f)] [Tooltip("Once in how often can this action set be executed?")] public float cooldown;
            /// <summary>
            /// The sides the set runs on stay committed for this long after it starts. With 2.0, a
            /// Left set keeps the left side busy for two seconds.
            /// </summary>
            [Space] [Header("Timing")] [Range(0.0f, 20.0f)] [Tooltip("How long will it take to execute this action set? This will pause the side of the attack for the following duration.")] public float duration = 2.0f;
            [Space] [Header("Actions")] public Action[] actions;

            /// <summary>
            /// Builds an inspector label from flags, side code and the first letter of each
            /// action's HandHeight. A disabled solo set named Slam on Left with Bottom and Top
            /// actions gives " [D] [S] Slam (L) (BT)".
            /// </summary>
            private string header() {
                string whatSide = "";
                if(attackSide == AttackSide.Left) {
                    whatSide = "L";
                }else 
                if(attackSide == AttackSide.Right) {
                    whatSide = "R";
                }else
                if(attackSide == AttackSide.LeftAndRight) {
                    whatSide = "L&R";
                }else
                if(attackSide == AttackSide.LeftOrRight) {
                    whatSide = "L/R";
                }else
                if(attackSide == AttackSide.Opposite) {
                    whatSide = "O";
                }

                string actionsString = "";
                if(actions != null) {
                    foreach(Action actionInfo in actions) {
                        actionsString += actionInfo.targetHand.ToString()[0].ToString();
                    }
                }

                string disabledString = "";
                if(!enabled) {
                    disabledString += " [D]";
                }

                string soloString = "";
                if(solo) {
                    soloString += " [S]";
                }

                return disabledString + soloString + " " + headerText + " (" + whatSide + ") (" + actionsString + ")";
            }

            /// <summary>
            /// One hand order. A positive delay routes it through ExecuteActionDelay. Its
            /// conditions are checked when it actually fires, not when the set is picked.
            /// </summary>
            [System.Serializable]
            public struct Action {
                public float delay;
                public Data_AIBehaviour_State.ConditionsSet[] conditions;
                [Space] public HandHeight targetHand;
                public Data_AIBehaviour_Intention aiIntention;
            }
        }
    }

    /// <summary>
    /// Six optional hand slots. Every accessor here treats a null slot as absent rather than as an
    /// error.
    /// </summary>
    [System.Serializable]
    public struct HandsReferences {
        public AIController right_top;
        public AIController right_mid;
        public AIController right_bot;
        public AIController left_top;
        public AIController left_mid;
        public AIController left_bot;

        /// <summary>
        /// true selects the right-hand slots and false the left. The result is null when the slot
        /// is unset.
        /// </summary>
        public AIController GetHand(bool side, HandHeight height) {
            if(side == true) {
                if(height == HandHeight.Bottom) {
                    return right_bot;
                }else
                if(height == HandHeight.Middle) {
                    return right_mid;
                }else
                if(height == HandHeight.Top) {
                    return right_top;
                }
            }else {
                if(height == HandHeight.Bottom) {
                    return left_bot;
                }else
                if(height == HandHeight.Middle) {
                    return left_mid;
                }else
                if(height == HandHeight.Top) {
                    return left_top;
                }
            }

            return null;
        }

        /// <summary>
        /// Side 1 checks the right hand and -1 the left. With 0, the right branch runs first and
        /// returns for every HandHeight value, so the answer comes from the right hand alone. A
        /// hand counts as functional only if its slot is set, it woke at least 3 seconds ago, and
        /// its character reports getIsPractial.
        /// </summary>
        public bool HandIsFunctional(int side, HandHeight height) {
            if(side == 1 || side == 0) {
                if(height == HandHeight.Bottom) {
                    if(right_bot == null) return false;
                    // A hand that woke 2.5 seconds ago gives 2.5 < 3.0 and is reported as not
                    // functional.
                    if(Time.time - right_bot.getWakeUpTime < 3.0f) return false;
                    return right_bot.getCharacterHandler.getIsPractial;
                }else
                if(height == HandHeight.Middle) {
                    if(right_mid == null) return false;
                    if(Time.time - right_mid.getWakeUpTime < 3.0f) return false;
                    return right_mid.getCharacterHandler.getIsPractial;
                }else
                if(height == HandHeight.Top) {
                    if(right_top == null) return false;
                    if(Time.time - right_top.getWakeUpTime < 3.0f) return false;
                    return right_top.getCharacterHandler.getIsPractial;
                }
            }
            if(side == -1 || side == 0) {
                if(height == HandHeight.Bottom) {
                    if(left_bot == null) return false;
                    if(Time.time - left_bot.getWakeUpTime < 3.0f) return false;
                    return left_bot.getCharacterHandler.getIsPractial;
                }else
                if(height == HandHeight.Middle) {
                    if(left_mid == null) return false;
                    if(Time.time - left_mid.getWakeUpTime < 3.0f) return false;
                    return left_mid.getCharacterHandler.getIsPractial;
                }else
                if(height == HandHeight.Top) {
                    if(left_top == null) return false;
                    if(Time.time - left_top.getWakeUpTime < 3.0f) return false;
                    return left_top.getCharacterHandler.getIsPractial;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when all six slots pass CheckHandReadiness. Empty slots count as ready.
        /// </summary>
        public bool handsAreReady {
            get {
                if(!CheckHandReadiness(right_top)) {
                    return false;
                }
                if(!CheckHandReadiness(right_mid)) {
                    return false;
                }
                if(!CheckHandReadiness(right_bot)) {
                    return false;
                }
                if(!CheckHandReadiness(left_top)) {
                    return false;
                }
                if(!CheckHandReadiness(left_mid)) {
                    return false;
                }
                if(!CheckHandReadiness(left_bot)) {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// A set hand is ready once its character has finished init and 3 seconds have passed since
        /// its wake-up time.
        /// </summary>
        private bool CheckHandReadiness(AIController aiController) {
            if(aiController == null) {
                return true;
            }

            if(aiController.getCharacterHandler.didInit == false) {
                return false;
            }

            if(Time.time - aiController.getWakeUpTime < 3.0f) {
                return false;
            }

            return true;
        }
    }

    public enum HandHeight {Bottom, Middle, Top}

    /// <summary>
    /// Assigned in Awake, so the component that woke last is the one other code reaches.
    /// </summary>
    public static Gameplay_Boss_Amalgamation instance;

    /// <summary>
    /// Indexed by currentPhase everywhere. An index past the end makes EnterPhase do nothing.
    /// </summary>
    [SerializeField] private Phase[] phase;

    [Space(20)] [SerializeField] private CharacterHandler                     amalChar;
    /// <summary>
    /// 0 gives a normal start that waits for the first hit. Any other value fast-forwards through
    /// HandleStartingState.
    /// </summary>
    [SerializeField]                        private int                       startingPhase;
    /// <summary>
    /// Suppresses every on-enter waitTime for the whole fight, not only for one phase.
    /// </summary>
    [SerializeField]                        private bool                      quickStart = false;
    public CharacterHandler                                                  getCharacter {get {return amalChar;}}

    [Space]
    [SerializeField]                        private Effect_Volumed_Sound      prefightMusic;
    [SerializeField]                        private MusicHandler.MusicData[]  phasesMusic;
    /// <summary>
    /// Handed to LevelManager on the first HP change. DeathEscape clears them only if that engage
    /// has happened.
    /// </summary>
    [SerializeField, Tooltip("What scenes should be loaded durning the boss encounter. Those scenes will automatically stream back in when the encounter ends.")] private List<string> encounterScenes = new List<string>();
    /// <summary>
    /// Start counts the boss as alive only while the flag is below this value, so a flag equal to
    /// it already counts as dead. DeathEscape writes exactly this value.
    /// </summary>
    [SerializeField, Tooltip("If target flag's current value is higher than the value then this encounter's amal will be count as dead.")] private int isDeadFlagValue = 2;
    [SerializeField]                        private int                       additionalFlagKillValue = 2;
                                            /// <summary>
                                            /// Throttles OnBossHpChange to one processed call per
                                            /// 0.2 seconds. Starting at -1 lets the first call
                                            /// through.
                                            /// </summary>
                                            private float                     lastHpChangeTime = -1.0f;

    [Space]
    [SerializeField]                        private HandsReferences     hands_headPhase;
    [SerializeField]                        private HandsReferences     hands_amalPhase;
    public HandsReferences                                              getAmalHands {get {return hands_amalPhase;}}

    [SerializeField]                        private Material              brokenEyeMaterial;
    [SerializeField]                        private GlobalSyncerFlag      targetFlag;
    [SerializeField]                        private GlobalSyncerFlag      additionalFlag;
    /// <summary>
    /// A value of 1 adds 2000 max and current HP and 10 resistance to the boss, and 15 physical
    /// power to each of the six amal-phase hands.
    /// </summary>
    [SerializeField]                        private GlobalSyncerFlag      gsf_empoweredFlag;
    [SerializeField]                        private Transform             bossStatusCarrier_isAlive;
    [SerializeField]                        private Transform             bossStatusCarrier_isDead;
    [SerializeField]                        private Transform             bossStatusCarrier_loadedDead;
    [SerializeField]                        private Syncer                absorbCutsceneSyncer;

    [SerializeField]                        private Animator            dummyAmal;
    [SerializeField]                        private Animator            bodyAnimator;

    [SerializeField]                        private Profile_SoundEffect sep_jawDrop;
    [SerializeField]                        private Data_AIBehaviour_Intention      deathIntention;
    [SerializeField]                        private Data_AIBehaviour_Intention_TogglePractical statueHandsDigIn;

    /// <summary>
    /// When false, both side-free properties read false, which blocks new sets and also any queued
    /// set.
    /// </summary>
    private bool                                                        canExecuteAttackSets = true;

    /// <summary>
    /// Maps each attack set instance to the time its cooldown ends.
    /// </summary>
    private Dictionary<Phase.AttackSet, float>                          attackSetsOnCooldown = new Dictionary<Phase.AttackSet, float>();
    /// <summary>
    /// Hand combat handlers whose hit freeze pauses ExecuteActionDelay. EnterPhase rebuilds this
    /// list only when it holds 0 or 4 entries; otherwise it keeps its previous contents.
    /// </summary>
    private List<CharacterCombatHandler>                                handsCombatHandler = new List<CharacterCombatHandler>();

    /// <summary>
    /// The lowest HP already evaluated for phase thresholds. HandleInit sets it one above maximum
    /// so the first drop always counts.
    /// </summary>
    private float                                                       lowestCheckedHp;

    private AIController                    amalAi;
    private CharacterHandler                playerCharacter;

    /// <summary>
    /// A coordinated LeftAndRight set waiting for both sides. While it is set,
    /// HandleAttackSetExecution picks no new set.
    /// </summary>
    private Phase.AttackSet                 queuedAttackSet = null;
    /// <summary>
    /// A side counts as busy until Time.time passes its time.
    /// </summary>
    private float                           amalCommitmentTime_left = 0.0f;
    private float                           amalCommitmentTime_right = 0.0f;

    /// <summary>
    /// Both properties use a strict comparison and are forced to false while canExecuteAttackSets
    /// is off.
    /// </summary>
    private bool            leftSideIsFree      {get{if(canExecuteAttackSets == false) {return false;} return Time.time > amalCommitmentTime_left;}}
    private bool            rightSideIsFree     {get{if(canExecuteAttackSets == false) {return false;} return Time.time > amalCommitmentTime_right;}}

    /// <summary>
    /// True while HandleStartingState fast-forwards phases, so Update neither ticks cooldowns nor
    /// starts sets.
    /// </summary>
    private bool            blockUpdate = false;

    private int     p1_parryCount;
    private int     currentPhase;

    /// <summary>
    /// Non-null while an on-enter sequence runs. HandleAttackSetExecution returns early in that
    /// case, and HandleStartingState yields on it to wait for the sequence.
    /// </summary>
    private Coroutine   enterPhaseSequenceCoroutine;

    public int             getCurrentPhase {get {return currentPhase;}}
    /// <summary>
    /// Returns a copy of the struct, so the copy reflects whichever slots are assigned on the
    /// component at the time of the call.
    /// </summary>
    private HandsReferences getCurrentHandsReferences {
        get {
            if(phase[currentPhase].handsUsed == Phase.HandsUsed.AmalHands) {
                return hands_amalPhase;
            }else {
                return hands_headPhase;
            }
        }
    }

    private bool    didEngage = false;
    private bool    didInit = false;

    public bool     temp_eyeEnabled;

    // Unity ==========================================================
    private void Awake() {
        // Runs before Start, so other objects can reach the boss through instance in their own
        // Start.
        instance = this;
    }

    private void Start() {
        // Compares the global flag with isDeadFlagValue. A flag value of 1 (set by AmalEmerged) is
        // still below the default dead value of 2, so the boss remains alive.
        bool isAlive = SyncHandler.GetGlobalFlagValue(targetFlag.name) < isDeadFlagValue;

        // Exactly one of the alive or dead groups is active. When dead, the loaded-dead carrier is
        // shown alongside the dead one.
        bossStatusCarrier_isAlive.gameObject.SetActive(isAlive);
        bossStatusCarrier_isDead.gameObject.SetActive(!isAlive);
        bossStatusCarrier_loadedDead.gameObject.SetActive(!isAlive);

        if(isAlive == true) {
            absorbCutsceneSyncer.gameObject.SetActive(false);

            // The empowered bonus applies only when the boss is alive and the flag is exactly 1.
            if(gsf_empoweredFlag != null && gsf_empoweredFlag.GetFlagValue() == 1) {
                getCharacter.getCharacterData.maximumHitPoints += 2000.0f;
                getCharacter.getCharacterData.currentHitPoints += 2000.0f;

                getCharacter.getCharacterData.combatModule.resistance += 10.0f;

                hands_amalPhase.GetHand(false, HandHeight.Bottom).getCharacterHandler.getCharacterData.combatModule.physicalPower += 15.0f;
                hands_amalPhase.GetHand(false, HandHeight.Middle).getCharacterHandler.getCharacterData.combatModule.physicalPower += 15.0f;
                hands_amalPhase.GetHand(false, HandHeight.Top).getCharacterHandler.getCharacterData.combatModule.physicalPower += 15.0f;

                hands_amalPhase.GetHand(true, HandHeight.Bottom).getCharacterHandler.getCharacterData.combatModule.physicalPower += 15.0f;
                hands_amalPhase.GetHand(true, HandHeight.Middle).getCharacterHandler.getCharacterData.combatModule.physicalPower += 15.0f;
                hands_amalPhase.GetHand(true, HandHeight.Top).getCharacterHandler.getCharacterData.combatModule.physicalPower += 15.0f;
            }
        }else if(prefightMusic != null) {
            // When the boss is already dead, the pre-fight music is switched off and no init runs.
            prefightMusic.gameObject.SetActive(false);
        }


        // A dead boss never starts HandleInit, so didInit stays false and Update does nothing.
        if(isAlive == false) {
            return;
        }
        StartCoroutine(HandleInit());
    }

    /// <summary>
    /// The order matters: Update stays idle until didInit is set, the HP and hit listeners are
    /// hooked before any phase is entered, and the first phase waits for the SyncHandler so flag
    /// reads in EnterPhase are valid.
    /// </summary>
    IEnumerator HandleInit() {
        amalAi = amalChar.getAiController;
        playerCharacter = Character_CustomModule_PlayerController.playerCharacter;

        while(amalChar.didInit == false) {
            yield return null;
        }
        didInit = true;

        // Reads the maximum from combatModule, not from the character data used elsewhere, then
        // adds 1 so any first HP value is below it.
        lowestCheckedHp = amalChar.getCharacterData.combatModule.maximumHitPoints + 1.0f;

        amalAi.getCharacterHandler.getDelegates.delegate_onHpChange += OnBossHpChange;

        if(startingPhase == 0) {
            // Only a normal start listens for the first hit. OnTakeHit removes itself after one
            // call.
            amalChar.getDelegates.delegate_combat_hitTaken += OnTakeHit;
        }

        while(SyncHandler.instance.getIsReady == false) {
            yield return null;
        }

        if(startingPhase == 0) {
            EnterPhase(0);
        }else {
            StartCoroutine(HandleStartingState(true));
        }
    }

    /// <summary>
    /// Works only while the fight is still in phase 0. It replaces startingPhase and fast-forwards
    /// from the current phase without re-entering phase 0.
    /// </summary>
    public void VolumePhaseChange(int phase) {
        if(currentPhase != 0) {
            return;
        }

        startingPhase = phase;
        StartCoroutine(HandleStartingState(false));
    }

    /// <summary>
    /// Blocks Update, waits for the current hand set to be ready, then quick-enters each phase
    /// before startingPhase and enters startingPhase itself normally. With startingPhase 3 from
    /// phase 0, phases 1 and 2 are quick-entered and phase 3 plays with its waits.
    /// </summary>
    IEnumerator HandleStartingState(bool firstInit) { 
        blockUpdate = true;

        // The inner loop yields first, so at least one frame passes before readiness is checked
        // again.
        if(getCurrentHandsReferences.handsAreReady == false) {
            bool toCheckAiReadiness = true;
            while(toCheckAiReadiness == true) {
                yield return null;

                if(getCurrentHandsReferences.handsAreReady == true) {
                    toCheckAiReadiness = false;
                }
            }
        }

        // An initial start must enter phase 0 itself; a volume-driven change is already in phase
        // 0.
        if(firstInit == true) {
            EnterPhase(0, true);
            yield return enterPhaseSequenceCoroutine;
        }

        // Each quick entry raises currentPhase, or more than one step if a requiredFlagValue
        // mismatch skips phases. The loop stops once the next phase is startingPhase.
        while(currentPhase+1 < startingPhase) {
            EnterNextPhase(true);
            yield return enterPhaseSequenceCoroutine;
        }

        // Only this last entry honours the on-enter wait times.
        EnterNextPhase();
        yield return enterPhaseSequenceCoroutine;

        // Update resumes only after the final on-enter sequence has finished.
        blockUpdate = false;
    }

    /// <summary>
    /// Cooldowns are ticked before selection so that a set whose cooldown has just ended can be
    /// removed this frame.
    /// </summary>
    private void Update() {
        if(didInit == false || blockUpdate == true) {
            return;
        }

        UpdateAttackSetsCooldowns();
        HandleAttackSetExecution();
    }

    /// <summary>
    /// Picks at most one new set per frame. When something is queued, it instead waits for both
    /// sides to be free and then runs the queued set.
    /// </summary>
    private void HandleAttackSetExecution() {
        if(enterPhaseSequenceCoroutine != null) return;

        if(queuedAttackSet == null) {
            // New picks need at least one free side and no queued set.
            if(leftSideIsFree || rightSideIsFree) {
                if(phase[currentPhase].enableAttackSets == true) {
                    // Clone copies the array of references, so sorting the copy with a random
                    // comparison shuffles the try order without reordering the configured sets.
                    Phase.AttackSet[] attackSetsCopy = (Phase.AttackSet[])phase[currentPhase].attackSets.Clone();

                    System.Array.Sort(attackSetsCopy, delegate(Phase.AttackSet p1, Phase.AttackSet p2) {
                        return UnityEngine.Random.value > 0.5f ? 1 : -1;
                    });

                    // Detects whether any solo set exists before filtering, so that solo sets take
                    // precedence regardless of where they land in the shuffle.
                    bool soloIsPresent = false;
                    foreach(Phase.AttackSet attackSet in attackSetsCopy) {
                        if(attackSet.solo == true) {
                            soloIsPresent = true;
                            break;
                        }
                    }

                    foreach(Phase.AttackSet attackSet in attackSetsCopy) {
                        if(soloIsPresent == true) {
                            if(attackSet.solo == false) {
                                continue;
                            }
                        }

                        // Stops at the first set that executes, or as soon as a coordinated set
                        // has been queued by the call.
                        if(ExecuteAttackSet(attackSet) == true || queuedAttackSet != null) {
                            break;
                        }
                    }
                    // After a pick attempt, the queued set is not run in the same frame.
                    return;
                }
            }
        }

        // ExecuteAttackSet repeats all its checks, including the random pick. The queue is cleared
        // whatever it returns, so a queued set that fails a check is dropped.
        if(queuedAttackSet != null && leftSideIsFree && rightSideIsFree) {
            ExecuteAttackSet(queuedAttackSet);
            queuedAttackSet = null;
        }
    }

    /// <summary>
    /// Ignores indexes past the end. Otherwise sets currentPhase, possibly skips ahead on a flag
    /// mismatch, and restarts the on-enter sequence.
    /// </summary>
    public void EnterPhase(int phaseNumber, bool quickEnter = false) {
        if(phase.Length <= phaseNumber) {
            return;
        }

        // Assigned before the flag check so EnterNextPhase can chain from this index when the
        // phase is skipped.
        currentPhase = phaseNumber;

        // A mismatch recurses into the next phase, so several consecutive gated phases can be
        // skipped in one call.
        if(phase[currentPhase].requiredFlagValue != -1) {
            if(phase[currentPhase].requiredFlagValue != SyncHandler.GetGlobalFlagValue(targetFlag)) {
                EnterNextPhase();
                return;
            }
        }

        // Handlers are added only for assigned slots, in left then right order, bottom to top.
        if(handsCombatHandler.Count == 0 || handsCombatHandler.Count == 4) {
            handsCombatHandler.Clear();

            HandsReferences targetHands = getCurrentHandsReferences;

            if(targetHands.left_bot != null) {
                handsCombatHandler.Add(targetHands.left_bot.getCharacterHandler.getCombatHandler);
            }
            if(targetHands.left_mid != null) {
                handsCombatHandler.Add(targetHands.left_mid.getCharacterHandler.getCombatHandler);
            }
            if(targetHands.left_top != null) {
                handsCombatHandler.Add(targetHands.left_top.getCharacterHandler.getCombatHandler);
            }

            if(targetHands.right_bot != null) {
                handsCombatHandler.Add(targetHands.right_bot.getCharacterHandler.getCombatHandler);
            }
            if(targetHands.right_mid != null) {
                handsCombatHandler.Add(targetHands.right_mid.getCharacterHandler.getCombatHandler);
            }
            if(targetHands.right_top != null) {
                handsCombatHandler.Add(targetHands.right_top.getCharacterHandler.getCombatHandler);
            }
        }

        // Only one on-enter sequence runs at a time. Stopping the old one leaves its already
        // started action-delay coroutines running; they check the phase before firing.
        if(enterPhaseSequenceCoroutine != null) {
            StopCoroutine(enterPhaseSequenceCoroutine);
        }
        enterPhaseSequenceCoroutine = StartCoroutine(EnterPhaseSequence(quickEnter));
    }

    /// <summary>
    /// A one-shot listener. It unsubscribes first, then forwards the current HP so the first hit
    /// engages the boss and evaluates thresholds.
    /// </summary>
    private void OnTakeHit(HitParameters hitParams) {
        amalChar.getDelegates.delegate_combat_hitTaken -= OnTakeHit;
        OnBossHpChange(amalChar.getCharacterData.currentHitPoints, amalChar.getCharacterData.maximumHitPoints);
    }

    /// <summary>
    /// Waits for the hands to be ready unless this is the last phase, waits two more frames,
    /// commits both sides, then runs each on-enter item in order. It marks completion only by
    /// clearing enterPhaseSequenceCoroutine at the end.
    /// </summary>
    IEnumerator EnterPhaseSequence(bool quickEnter) {
        if(getCurrentHandsReferences.handsAreReady == false && currentPhase != phase.Length-1) {
            bool toCheckAiReadiness = true;
            while(toCheckAiReadiness == true) {
                yield return null;

                if(getCurrentHandsReferences.handsAreReady == true) {
                    toCheckAiReadiness = false;
                }
            }
        }

        yield return null;
        yield return null;

        // Both sides are busy for onEnterDuration from this point. The timer runs independently of
        // how long the steps below actually take.
        amalCommitmentTime_right = Time.time + phase[currentPhase].onEnterDuration;
        amalCommitmentTime_left =  Time.time + phase[currentPhase].onEnterDuration;

        Phase.OnEnterPhase[] waitActions = phase[currentPhase].onEnterPhaseSequence;
        foreach(Phase.OnEnterPhase onEnter in waitActions) {
            // Both the component-wide quickStart and the per-call quickEnter skip the waits.
            if(quickStart == false && quickEnter == false) {
                yield return new WaitForSeconds(onEnter.waitTime);
            }

            if(onEnter.amalIntention != null) {
                // The boss's running intention is finished before the new one is forced.
                amalChar.getAiController.FinishCurrentIntention(false);
                amalChar.getAiController.ForceExecuteIntention(onEnter.amalIntention);
            }

            foreach(Phase.OnEnterPhase.AnimationData animationData in onEnter.animationData) {
                if(animationData.targetAnimator == null) {
                    continue;
                }

                // Entries with no animator are skipped above, so a partly filled array is allowed.
                if(animationData.crossFadeDuration == 0.0f) {
                    animationData.targetAnimator.Play(animationData.stateName);
                }else {
                    animationData.targetAnimator.CrossFadeInFixedTime(animationData.stateName, animationData.crossFadeDuration);
                }
            }

            onEnter.otherActions.Invoke();

            // Delayed hand actions run in their own coroutines, so they can fire after later steps
            // or after the sequence ends.
            foreach(Phase.AttackSet.Action actionInfo in onEnter.handsActions) {
                if(actionInfo.aiIntention == null) {
                    continue;
                }

                if(actionInfo.delay > 0.0f) {
                    StartCoroutine(ExecuteActionDelay(0, actionInfo.targetHand, actionInfo, actionInfo.delay));
                }else {
                    ExecuteAction(0, actionInfo.targetHand, actionInfo);
                }
            }
        }

        // Reached only when the sequence completes. A sequence stopped by a new EnterPhase never
        // clears the field here, but the new sequence will.
        enterPhaseSequenceCoroutine = null;
    }

    /// <summary>
    /// Only adds one to the index. A skipped or out-of-range target is handled inside EnterPhase.
    /// </summary>
    public void EnterNextPhase(bool quickEnter = false) {
        EnterPhase(currentPhase+1, quickEnter);
    }

    /// <summary>
    /// Disabling makes both side-free checks fail, so no new or queued set can start. Running
    /// actions are not stopped.
    /// </summary>
    public void ToggleAmalFunctionality(bool isActive) {
        canExecuteAttackSets = isActive;
    }

    /// <summary>
    /// Removes at most one expired entry per frame and returns right away, because changing a
    /// Dictionary during foreach invalidates the enumerator. Three expired sets therefore clear
    /// over three frames.
    /// </summary>
    private void UpdateAttackSetsCooldowns() {
        foreach(KeyValuePair<Phase.AttackSet, float> kvp in attackSetsOnCooldown) {
            if(Time.time > kvp.Value) {
                attackSetsOnCooldown.Remove(kvp.Key);
                return;
            }
        }
    }

    /// <summary>
    /// Forces the intention on every assigned amal-phase hand without checking whether it is
    /// sleeping, unlike the head-phase variant.
    /// </summary>
    public void ExecuteIntentionOnCreaturePhaseHands(Data_AIBehaviour_Intention intention) {
        if(hands_amalPhase.left_bot != null) {
            hands_amalPhase.left_bot.ForceExecuteIntention(intention);
        }
        if(hands_amalPhase.left_mid != null) {
            hands_amalPhase.left_mid.ForceExecuteIntention(intention);
        }
        if(hands_amalPhase.left_top != null) {
            hands_amalPhase.left_top.ForceExecuteIntention(intention);
        }

        if(hands_amalPhase.right_bot != null) {
            hands_amalPhase.right_bot.ForceExecuteIntention(intention);
        }
        if(hands_amalPhase.right_mid != null) {
            hands_amalPhase.right_mid.ForceExecuteIntention(intention);
        }
        if(hands_amalPhase.right_top != null) {
            hands_amalPhase.right_top.ForceExecuteIntention(intention);
        }
    }

    /// <summary>
    /// Resumes the boss only when its current intention's runtime type is exactly TogglePractical.
    /// A subclass of that type is not matched by this comparison.
    /// </summary>
    public void SendWakeCallToBoss() {
        Data_AIBehaviour_Intention currentIntention = amalAi.getCurrentIntention;

        if(currentIntention != null) {
            if(currentIntention.GetType() == typeof(Data_AIBehaviour_Intention_TogglePractical)) {
                ((Data_AIBehaviour_Intention_TogglePractical)currentIntention).Resume();
            }
        }
    }

    /// <summary>
    /// Moves the boss's hit effect offset, knocks the player away from the boss, and writes 1 to
    /// the target flag.
    /// </summary>
    public void AmalEmerged() {
        amalChar.getCharacterData.othersModule.hitEffectOffset = Vector3.right * -0.25f;

        // A boss to the right of the player gives a positive difference and -1, so the impact of 4
        // units pushes the player left, away from the boss.
        float targetPlayerSide = transform.position.x - Character_CustomModule_PlayerController.playerCharacter.transform.position.x > 0.0f ? -1 : 1;

        Character_CustomModule_PlayerController.playerCharacter.getCombatHandler.TakeImpact(new Vector3(4.0f * targetPlayerSide, 0.0f));

        SyncHandler.SetGlobalFlagValue(targetFlag, 1);
    }

    public void RecoilPlayer() {
        Character_CustomModule_PlayerController.playerCharacter.getCombatHandler.TakeRecoil();
    }

    /// <summary>
    /// Overwrites both sides' commitment times, which can shorten a longer commitment already in
    /// place.
    /// </summary>
    public void CommitBothSidesForDuration(float duration) {
        amalCommitmentTime_right = Time.time + duration;
        amalCommitmentTime_left = Time.time + duration;
    }

    /// <summary>
    /// Heals by the full maximum, which refills HP from any level.
    /// </summary>
    public void HealBossToFullHp() {
        amalChar.TakeHeal(amalChar.getCharacterData.maximumHitPoints);
    }

    /// <summary>
    /// Collects the assigned hands of the current set and resumes any whose current intention is
    /// exactly TogglePractical.
    /// </summary>
    public void SendWakeCallToCurrentHands() {
        List<AIController> targetHands = new List<AIController>();
        HandsReferences referenceHands = getCurrentHandsReferences;

        if(referenceHands.right_top != null) {
            targetHands.Add(referenceHands.right_top);
        }
        if(referenceHands.right_mid != null) {
            targetHands.Add(referenceHands.right_mid);
        }
        if(referenceHands.right_bot != null) {
            targetHands.Add(referenceHands.right_bot);
        }
        
        if(referenceHands.left_top != null) {
            targetHands.Add(referenceHands.left_top);
        }
        if(referenceHands.left_mid != null) {
            targetHands.Add(referenceHands.left_mid);
        }
        if(referenceHands.left_bot != null) {
            targetHands.Add(referenceHands.left_bot);
        }

        foreach(AIController aiController in targetHands) {
            if(aiController == null) {
                continue;
            }
            Data_AIBehaviour_Intention currentIntention = aiController.getCurrentIntention;

            if(currentIntention != null) {
                if(currentIntention.GetType() == typeof(Data_AIBehaviour_Intention_TogglePractical)) {
                    ((Data_AIBehaviour_Intention_TogglePractical)currentIntention).Resume();
                }
            }
        }
    }

    /// <summary>
    /// Each call sends one head-phase middle hand to dig in: the right one when rightHandDied is
    /// true, otherwise the left. The second call advances the phase.
    /// </summary>
    public void Phase1_ParryCountIncrease(bool rightHandDied) {
        p1_parryCount++;

        if(rightHandDied == true) {
            StartCoroutine(OrderStatueHandIn(hands_headPhase.right_mid));
        }else {
            StartCoroutine(OrderStatueHandIn(hands_headPhase.left_mid));
        }

        // Tested with equality, so only the second call triggers the phase change and later calls
        // do not.
        if(p1_parryCount == 2) {
            EnterNextPhase();
        }
    }

    /// <summary>
    /// Waits until the hand is no longer committed before forcing the dig-in intention.
    /// </summary>
    IEnumerator OrderStatueHandIn(AIController hand) {
        while(hand.isCommited == true) {
            yield return null;
        }

        hand.ForceExecuteIntention(statueHandsDigIn);

        // The count is read after the wait. If a second parry arrived in the meantime it is
        // already 2 and the jaw drop is skipped.
        if(p1_parryCount == 1) {
            sep_jawDrop.Play();
            yield return new WaitForSeconds(1.5f);
            bodyAnimator.Play("Drop Jaw");
        }
    }

    public void PlayDummyAmalShrinkAnimation() {
        dummyAmal.CrossFade("Shrink", 0.15f);
    }

    /// <summary>
    /// Expects phase to be a valid index into phasesMusic. Hides active pre-fight music first.
    /// </summary>
    public void EnterPhaseMusic(int phase) {
        if(prefightMusic != null) {
            if(prefightMusic.gameObject.activeSelf == true) {
                prefightMusic.gameObject.SetActive(false);
            }
        }

        MusicHandler.instance.PlayMusic(phasesMusic[phase]);
    }

    public void ExitMusic() {
        MusicHandler.instance.StopMusic(true, true);
    }

    public void Sound(Profile_SoundEffect sound) {
        EffectHandler.instance.PlayCommonSoundEffectAtPoint(transform.position, sound.getCommonSoundData);
    }

    // HP and player HUD
    private void OnBossHpChange(float current, float max) {
        if(didEngage == false) {
            EngageBoss();
        }

        // Calls that fall inside the throttle window are dropped, not deferred.
        if(Time.time - lastHpChangeTime < 0.2f) {
            return;
        }
        lastHpChangeTime = Time.time;

        // Only a new lowest HP is evaluated. The stored value is floored at 1, so a kill at 0
        // still counts as a new low after a value of 1.
        if(current < lowestCheckedHp) {
            lowestCheckedHp = Mathf.Max(current, 1.0f);

            for(int p = 0; p < phase.Length; p++) {
                if(p <= currentPhase) continue;

                // Any later phase whose threshold is reached triggers, but only the next phase is
                // entered. With thresholds 0.7 and 0.4 for phases 1 and 2, max 1000 and HP 350
                // from phase 0, phase 1 is entered; phase 2 needs a later processed value below
                // 350.
                if(phase[p].hpThreshold * max >= current) {
                    EnterNextPhase();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Runs once because the caller checks didEngage.
    /// </summary>
    private void EngageBoss() {
        didEngage = true;
        LevelManager.instance.SetEncounterScenes(encounterScenes);
    }

    /// <summary>
    /// Marks the boss dead, disables its collider and hit points, swaps the eye material, plays
    /// death effects, and switches the amal hands to the death intention. It then writes the dead
    /// and kill flags.
    /// </summary>
    public void DeathEscape() {
        amalChar.FlagAsDead();
        amalChar.getCharacterCollider.enabled = false;

        amalChar.getGraphicHandler.GetGraphicSocket("Eye Mesh Transform").getSocketTransform.GetComponent<SkinnedMeshRenderer>().material = brokenEyeMaterial;
        amalChar.getGraphicHandler.GetComponent<CharacterEffects>().PlayEffectName("Death Escape");

        Gameplay_Cinematic_Kill.instance.PlayKillEffect(true, amalChar.getCombatHandler.lastHitTakenPoint, true);
        
        // Each hand's current intention is finished before the death intention is forced on it.
        if(hands_amalPhase.left_bot != null) {
            hands_amalPhase.left_bot.FinishCurrentIntention(false);
        }
        if(hands_amalPhase.left_mid != null) {
            hands_amalPhase.left_mid.FinishCurrentIntention(false);
        }
        if(hands_amalPhase.left_top != null) {
            hands_amalPhase.left_top.FinishCurrentIntention(false);
        }

        if(hands_amalPhase.right_bot != null) {
            hands_amalPhase.right_bot.FinishCurrentIntention(false);
        }
        if(hands_amalPhase.right_mid != null) {
            hands_amalPhase.right_mid.FinishCurrentIntention(false);
        }
        if(hands_amalPhase.right_top != null) {
            hands_amalPhase.right_top.FinishCurrentIntention(false);
        }

        // The death intention goes to the amal-phase set even when a head-phase set is current.
        ExecuteIntentionOnCreaturePhaseHands(deathIntention);

        Gameplay_HitablePoint[] hitablePoints = amalChar.GetComponentsInChildren<Gameplay_HitablePoint>();

        foreach(Gameplay_HitablePoint hitableP in hitablePoints) {
            hitableP.gameObject.SetActive(false);
        }

        // Writing isDeadFlagValue is what makes Start treat the boss as dead on the next load.
        SyncHandler.SetGlobalFlagValue(targetFlag, isDeadFlagValue);

        if(additionalFlag != null) {
            SyncHandler.SetGlobalFlagValue(additionalFlag, additionalFlagKillValue);
        }

        // Only an engaged encounter has registered scenes, so clearing is skipped otherwise.
        if(didEngage) {
            LevelManager.instance.ClearEncounterScenes();
        }
    }

    /// <summary>
    /// Shows the boss HUD and also points the boss AI at the player cached in HandleInit.
    /// </summary>
    public void EnterBossHPHud() {
        GUI_BossHud.instance.EnterBossHud(amalChar);
        amalChar.getAiController.getAiKnowledge.currentTarget = playerCharacter;
    }

    public void ExitBossHPHud() {
        GUI_BossHud.instance.ExitBossHud();
    }

    public void temp_enableEye() {
        temp_eyeEnabled = true;
    }

    public void EyePulledEvent() {
    }

    // Intentions
    public void ExecuteIntentionOnHeadPhaseHands(Data_AIBehaviour_Intention intention) {
        // Hands that are asleep are skipped, so a sleeping statue hand keeps its state.
        if(hands_headPhase.left_bot != null && hands_headPhase.left_bot.isSleeping == false) {
            hands_headPhase.left_bot.ForceExecuteIntention(intention);
        }
        if(hands_headPhase.left_mid != null && hands_headPhase.left_mid.isSleeping == false) {
            hands_headPhase.left_mid.ForceExecuteIntention(intention);
        }
        if(hands_headPhase.left_top != null && hands_headPhase.left_top.isSleeping == false) {
            hands_headPhase.left_top.ForceExecuteIntention(intention);
        }

        if(hands_headPhase.right_bot != null && hands_headPhase.right_bot.isSleeping == false) {
            hands_headPhase.right_bot.ForceExecuteIntention(intention);
        }
        if(hands_headPhase.right_mid != null && hands_headPhase.right_mid.isSleeping == false) {
            hands_headPhase.right_mid.ForceExecuteIntention(intention);
        }
        if(hands_headPhase.right_top != null && hands_headPhase.right_top.isSleeping == false) {
            hands_headPhase.right_top.ForceExecuteIntention(intention);
        }
    }

    /// <summary>
    /// Checks run in this order: enabled, random pick, cooldown, conditions, side availability,
    /// coordination, hand functionality. Only when all pass does the set commit its sides, start
    /// its cooldown and issue actions, and return true. A coordinated set may be queued while this
    /// still returns false.
    /// </summary>
    private bool ExecuteAttackSet(Phase.AttackSet attackSet) { // Called on every execution check.
        if(attackSet.enabled == false) {
            return false;
        }

        // With a frequency value of 40, a roll of 0.5 gives 50 > 40 and the set is skipped for
        // this check.
        if(UnityEngine.Random.value * 100.0f > (int)attackSet.pickFrequency) {
            return false;
        }

        // Each set instance can be on cooldown only once, so the Add below never meets a duplicate
        // key.
        if(attackSetsOnCooldown.ContainsKey(attackSet) == true) {
            return false;
        }

        // The boss AI evaluates the conditions, not the hands.
        if(amalAi.CheckConditionSets(attackSet.conditions) == false) {
            return false;
        }

        Phase.AttackSet.AttackSide attackSide = attackSet.attackSide;

        // Side checks
        if(attackSide == Phase.AttackSet.AttackSide.Left && !leftSideIsFree) {
            return false;
        }
        if(attackSide == Phase.AttackSet.AttackSide.Right && !rightSideIsFree) {
            return false;
        }

        // LeftOrRight needs the player's side to be free, and Opposite needs the far side to be
        // free.
        if(attackSide == Phase.AttackSet.AttackSide.LeftOrRight) {
            if(playerInOnTheRightSide == true && !rightSideIsFree) {
                return false;
            }
            if(playerInOnTheRightSide == false && !leftSideIsFree) {
                return false;
            }
        }else
        if(attackSide == Phase.AttackSet.AttackSide.Opposite) {
            if(playerInOnTheRightSide == true && !leftSideIsFree) {
                return false;
            }
            if(playerInOnTheRightSide == false && !rightSideIsFree) {
                return false;
            }
        }

        // Left and right override checks
        if(attackSide == Phase.AttackSet.AttackSide.LeftAndRight) {
            // Either side being busy queues the set. Queuing also happens when any action's height
            // is not functional on both sides.
            if(attackSet.coordinated == true) {
                if(!leftSideIsFree || !rightSideIsFree) {
                    queuedAttackSet = attackSet;
                    return false;
                }

                if(attackSet.actions != null) {
                    bool allHandsAreFunctional = true;

                    foreach(Phase.AttackSet.Action actionInfo in attackSet.actions) {
                        if(getCurrentHandsReferences.HandIsFunctional(1, actionInfo.targetHand)
                        && getCurrentHandsReferences.HandIsFunctional(-1, actionInfo.targetHand)) {

                        }else {
                            allHandsAreFunctional = false;
                            break;
                        }
                    }

                    // Queued sets are retried by HandleAttackSetExecution when both sides are
                    // free.
                    if(allHandsAreFunctional == false) {
                        queuedAttackSet = attackSet;
                        return false;
                    }
                }
            }else {
                // An uncoordinated set runs on the player's side alone while either side is busy.
                if(!leftSideIsFree || !rightSideIsFree) {
                    attackSide = Phase.AttackSet.AttackSide.LeftOrRight;
                }
            }
        }


        // Init pick sides
        int pickSide = 0;
        // LeftAndRight keeps pickSide 0, which means both sides in the code below.
        if(attackSide == Phase.AttackSet.AttackSide.Right) {
            pickSide = 1;
        }else
        if(attackSide == Phase.AttackSet.AttackSide.Left) {
            pickSide = -1;
        }else
        if(attackSide == Phase.AttackSet.AttackSide.LeftOrRight) {
            pickSide = playerInOnTheRightSide? 1 : -1;
        }else
        if(attackSide == Phase.AttackSet.AttackSide.Opposite) {
            pickSide = playerInOnTheRightSide? -1 : 1;
        }


        // Side hands checks
        // If no hand on the picked side is functional, then skip.
        bool canExecuteThisSet = false;
        // The set runs if at least one of its actions targets a functional hand on the picked
        // side. A set with no actions never runs.
        if(attackSet.actions != null) {
            foreach(Phase.AttackSet.Action actionInfo in attackSet.actions) {
                if(getCurrentHandsReferences.HandIsFunctional(pickSide, actionInfo.targetHand)) {
                    canExecuteThisSet = true;
                    break;
                }
            }
        }

        if(canExecuteThisSet == false) {
            return false;
        }


        // Execute set
        int sideMutliplier;
        // pickSide 1 gives right only, -1 left only, and 0 both.
        if(pickSide == 1 || pickSide == 0) {
            sideMutliplier = 1;
        }else {
            sideMutliplier = 0;
        }
        bool rightSided = sideMutliplier == 1;

        sideMutliplier = pickSide == 0 || pickSide == -1 ? 1 : 0;
        bool leftSided = sideMutliplier == 1;

        
        // Only the sides the set actually uses become busy for its duration.
        if(rightSided) {
            amalCommitmentTime_right = Time.time + attackSet.duration;
        }
        if(leftSided) {
            amalCommitmentTime_left =  Time.time + attackSet.duration;
        }
        // The cooldown starts when the set starts, not when its delayed actions finish.
        if(attackSetsOnCooldown.ContainsKey(attackSet) == false) {
            attackSetsOnCooldown.Add(attackSet, Time.time + attackSet.cooldown);
        }

        // Undelayed actions on non-functional hands are dropped. Delayed ones defer their
        // functional and condition checks to ExecuteActionDelay.
        foreach(Phase.AttackSet.Action actionInfo in attackSet.actions) {
            if(actionInfo.aiIntention == null) {
                continue;
            }

            if(actionInfo.delay == 0.0f && getCurrentHandsReferences.HandIsFunctional(pickSide, actionInfo.targetHand) == false) {
                continue;
            }

            if(actionInfo.delay > 0.0f || getCurrentHandsReferences.HandIsFunctional(pickSide, actionInfo.targetHand) == false) {
                StartCoroutine(ExecuteActionDelay(pickSide, actionInfo.targetHand, actionInfo, actionInfo.delay));
            }else {
                // Undelayed actions check their own conditions at once and are skipped when they
                // fail, without affecting the set's result.
                if(amalAi.CheckConditionSets(actionInfo.conditions) == false) {
                    continue;
                }

                ExecuteAction(pickSide, actionInfo.targetHand, actionInfo);
            }
        }

        return true;
    }

    /// <summary>
    /// The player must be strictly to the right of the boss. Equal x counts as the left side.
    /// </summary>
    private bool playerInOnTheRightSide {
        get {
            if(playerCharacter.transform.position.x > transform.position.x == false) {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Counts the delay down by frame time, pausing on any frame where a current hand's combat
    /// handler is hit-frozen. A 1.0 second delay with 0.3 seconds of freeze fires after about 1.3
    /// seconds.
    /// </summary>
    private IEnumerator ExecuteActionDelay(int side, HandHeight height, Phase.AttackSet.Action action, float delayDuration) {
        // The action is dropped if a phase change happens while it waits.
        int actionStartedAtPhase = currentPhase;

        while(delayDuration > 0.0f) {
            bool toCount = true;

            // One frozen hand pauses every pending delay, not only the delay for that hand.
            if(handsCombatHandler != null && handsCombatHandler.Count > 0) {
                foreach(CharacterCombatHandler combatHandler in handsCombatHandler) {
                    if(combatHandler.isHitFrozen == true) {
                        toCount = false;
                        break;
                    }
                }
            }

            if(toCount) {
                delayDuration -= Time.deltaTime;
            }

            yield return null;
        }

        // After the wait, the phase, the hand's functional state and the action's conditions are
        // all checked again before firing.
        if(actionStartedAtPhase != currentPhase) yield break;

        if(getCurrentHandsReferences.HandIsFunctional(side, action.targetHand) == false) {
            yield break;
        }

        if(amalAi.CheckConditionSets(action.conditions) == false) {
            yield break;
        }

        ExecuteAction(side, height, action);
    }

    /// <summary>
    /// Maps side to hands: 1 right, -1 left, 0 both, each at the given height.
    /// </summary>
    private void ExecuteAction(int side, HandHeight height, Phase.AttackSet.Action action) {
        int sideMutliplier;
        if(side == 1 || side == 0) {
            sideMutliplier = 1;
        }else {
            sideMutliplier = 0;
        }
        bool rightSided = sideMutliplier == 1;

        sideMutliplier = side == 0 || side == -1 ? 1 : 0;
        bool leftSided = sideMutliplier == 1;

        if(rightSided) {
            ExecuteActionOnHand(true, height, action);
        }
        if(leftSided) {
            ExecuteActionOnHand(false, height, action);
        }
    }

    private void ExecuteActionOnHand(bool side, HandHeight height, Phase.AttackSet.Action action) {
        AIController targetHand = getCurrentHandsReferences.GetHand(side, height);
        // Unset or non-practical hands are ignored silently. The 3-second wake check from
        // HandIsFunctional is not repeated here.
        if(targetHand == null || targetHand.getCharacterHandler.getIsPractial == false) {
            return;
        }

        targetHand.ForceExecuteIntention(action.aiIntention);
    }
}
