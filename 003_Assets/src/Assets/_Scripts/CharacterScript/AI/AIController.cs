/*
 * Runs an AI-controlled character each frame. It senses the player by hearing and sight, keeps a
 * knowledge record of its target, picks states and intentions from data assets, and turns them
 * into movement orders on the character handler. Init must be called before Update does anything:
 * it captures the starting position, writes per-instance overrides into the character data,
 * subscribes to damage and target-change callbacks, and enters the starting state. Each Update
 * then refreshes knowledge, ticks the running intention, checks leash rules and state transitions
 * on a 0.1 s throttle, and runs or queues state intentions. It finishes with return-to-origin,
 * point movement, cooldown expiry and facing. Intentions run as instantiated copies of assets, and
 * FinishCurrentIntention destroys the copy unless it fires leads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class AIController : MonoBehaviour
{

    #region parameters

    /// <summary>
    /// Per-instance overrides edited in the inspector. Init reads them once and writes the
    /// non-default ones into the character data, so later reads of that data already see the
    /// override.
    /// </summary>
    [SerializeField] SpecificAiParameters specificAiParameters;
    /// <summary>
    /// Serializable so Unity draws it inline on the component. A value of -1 (0 for the leash
    /// offset) keeps the value from the character data.
    /// </summary>
    [Serializable]
    public class SpecificAiParameters
    {
        [Tooltip("New state the ai will start in. Use this for diversity.")]
        public Data_AIBehaviour_State overridesStartingState;
        [Tooltip("Set to 0 for default.")]
        [SerializeField] float leashOffset = 0f;
        public float getNewHitpoints                => newHitpoints;
        public bool getRequiresLineOfSight          => requiresLineOfSight;
        public float getNewSightRange               => newSightRange;
        public float getOutOfCombatHearingRange     => outOfCombatHearingRange;
        public float getNewSoftLeashingDistance     => newSoftLeashingDistance;
        public float getNewHardLeashDistance        => newHardLeashDistance;
        public float getLeashOffset                 => leashOffset;

        [Space()]
        public Data_AIBehaviour_Intention executeIntentionOnStart;
        /// <summary>
        /// Min/max commit range used with executeIntentionOnStart. ExecuteStateIntention picks a
        /// random commit between x and y, so the zero default ends the commitment at once.
        /// </summary>
        public Vector2 intentionCommitTime          = Vector2.zero;

        [Tooltip("Intentions this specific ai is not allowed to execute.")]
        public List<Data_AIBehaviour_Intention> blockedIntentions   = new List<Data_AIBehaviour_Intention>();

        [Space()]
        [Tooltip("Gives the character new Hit Points amount. Set to -1 for no effect.")]
        [SerializeField] float newHitpoints = -1f;
        [Space()]
        [SerializeField, Tooltip("Uncheck this if that AI character dont need line of sight to perform it's actions.\nThis is useful for static characters that are placed behind cover (Like hands inside of walls).")] bool requiresLineOfSight = true;
        [Tooltip("Set to -1 for default sight range.")]
        [SerializeField] float newSightRange = -1f;
        [Tooltip("Heaing range of the ai while out of combat (has no target). Set to -1 for default hearing range.")]
        [SerializeField] float outOfCombatHearingRange = -1f;

        [Space()]
        [Tooltip("Set to -1 for default.")]
        [SerializeField] float newSoftLeashingDistance = -1f;
        [Tooltip("Set to -1 for default.")]
        [SerializeField] float newHardLeashDistance = -1f;
    }

    /// <summary>
    /// The AI's view of its target, refreshed by UpdateAiKnowledge. Every target change goes
    /// through the currentTarget setter, which handles the side effects.
    /// </summary>
    [Serializable]
    public class AiKnowledge
    {
        /// <summary>
        /// Back-reference the setter uses to reach the controller's delegate, character handler and
        /// leash flag.
        /// </summary>
        private AIController owner;
        public Vector3 startingPosition;
        private CharacterHandler _currentTarget;
        public bool canHearTarget;
        public bool canSeeTarget;
        public float distanceToTarget;
        public float angleToTarget;
        /// <summary>
        /// Set to Time.time each time the target is cleared through the setter.
        /// </summary>
        public float targetLoseTime;
        public Vector3 shootTargetPoint = Vector3.zero;

        public AiKnowledge(AIController owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Assigning the same target does nothing. Any real change fires delegate_targetChanged,
        /// records the lose time on clear, hides the UI and flags the encounter when a boss
        /// acquires a target, clears the owner's leash flag, and raises eventOnTargetAquire when
        /// the new value is non-null.
        /// </summary>
        public CharacterHandler currentTarget
        {
            get => _currentTarget;
            set
            {
                if (_currentTarget == value)
                    return;

                // Invoked before _currentTarget is assigned, so a handler that reads currentTarget
                // still gets the previous target.
                owner.delegate_targetChanged?.Invoke(value);

                if (value == null)
                {
                    targetLoseTime = Time.time;
                }
                else if (owner.characterHandler.getIsBoss)
                {
                    // engaging a boss hides its character ui and flags the encounter
                    owner.getCharacterHandler.ToggleUI(false);
                    SyncHandler.getGeneralData.engagedWithBoss = true;
                }

                _currentTarget = value;

                // Any change clears didLeash, including a change to null. Leash clears the target
                // first and sets didLeash afterwards, so its own clear does not undo the flag.
                if (owner.didLeash)
                    owner.didLeash = false;

                // Raised after assignment, so listeners already see the new target.
                if (value != null)
                    owner.characterHandler.eventOnTargetAquire.Invoke();
            }
        }
    }

    [Space()]
    [Header("Fires when character wakes from an impractical intention.")]
    public UnityEvent onWakeEvent;

    /// <summary>
    /// Starts far in the past so the 1.5 s and 6 s post-leash windows in UpdateAiKnowledge do not
    /// block the first acquisition. UpdateAiKnowledge resets it to this value once those windows
    /// are passed.
    /// </summary>
    private float leashTime = -9000f;

    private Data_AIBehaviour_State currentState = null;
    /// <summary>
    /// Holds an Instantiate copy of an intention asset, not the asset itself. That is why
    /// ExecuteStateIntention strips "(Clone)" when comparing names, and why cooldowns are keyed by
    /// the asset instead.
    /// </summary>
    private Data_AIBehaviour_Intention currentIntention = null;
    private Data_AIBehaviour_State.StateIntention currentStateIntention = null;
    private AiKnowledge aiKnowledge = null;
    [SerializeField, Header("Special parameters for this specific AI.")] bool _showAiGizmos = true;
    [Tooltip("If this is unchecked, this AI wont return to it's origin point by default. Use this for characters you dont want to leash.")]
    public bool autoReturnToOriginPoint = true;
    /// <summary>
    /// Set by Leash. Cleared by the target setter, ReturnToOriginPointCheck and Update's leash
    /// evaluation. While it is true, Update skips state-intention selection and only the follow-up
    /// queue check can run.
    /// </summary>
    private bool didLeash = false;
    /// <summary>
    /// While set, hearing only acquires the target inside a third of the hearing range. Any hearing
    /// pass that does not acquire through that inner range clears it.
    /// </summary>
    private bool blockedHearingByLeashing = false;
    /// <summary>
    /// Update skips leash evaluation until Time.time passes this value.
    /// </summary>
    private float blockLeashingUntilTime = 0f;
    /// <summary>
    /// The target's distance from the starting position at the moment of leashing.
    /// UpdateAiKnowledge compares it with later distances to hold off reacquisition for 6 s.
    /// </summary>
    private float onLeashTargetDistance = 0f;
    private bool blockIntentionQueuing = false;
    /// <summary>
    /// A state intention waiting for Update's next selection tick. It is cleared on that tick
    /// whether or not it ran.
    /// </summary>
    private Data_AIBehaviour_State.StateIntention queuedStateIntention = null;
    /// <summary>
    /// Set to -1 each time the free selection path runs, so the first follow-up check after the AI
    /// becomes committed or leashed is not delayed. After that it limits CheckForIntentionQueue to
    /// once every 2 s.
    /// </summary>
    private float lastTimeForControlLossFollowupCheck = 0f;

    //movement
    private float pauseMovementUntilTime = 0f;

    // debug stuff
    public bool showAiGizmos => _showAiGizmos;
    /// <summary>
    /// Socket transform fetched by name in Init.
    /// </summary>
    private Transform aiDebugPoint;

    /// <summary>
    /// Stops FinishCurrentIntention from finishing the same intention twice. ExecuteStateIntention
    /// resets it for each new intention.
    /// </summary>
    private bool didFinishCurrentIntention = false;

    #endregion

    #region basic behaviour coditions

    public SpecificAiParameters getSpecificAiParameters     => specificAiParameters;
    public Data_AIBehaviour_State getCurrentState           => currentState;
    public Data_AIBehaviour_Intention getCurrentIntention   => currentIntention;
    public Data_Character_Action getCurrentAction           => characterHandler.getCurrentCharacterAction;
    public Data_AIBehaviour_State.StateIntention getCurrentStateIntention => currentStateIntention;
    public AiKnowledge getAiKnowledge                       => aiKnowledge;
    public float setPauseMovementUntilTime { set => pauseMovementUntilTime = value; }

    /// <summary>
    /// Checks only the x axis. With a starting x of 10, no offset and a soft distance of 5, x = 14
    /// gives 4 &lt;= 5 (true) and x = 16 gives 6 (false).
    /// </summary>
    public bool isTransformOnSoftLeashRange(Transform targetTransform) => Mathf.Abs(targetTransform.position.x - specificAiParameters.getLeashOffset - aiKnowledge.startingPosition.x) <= characterData.aiParameters.softLeashDistance;

    /// <summary>
    /// With a target, three cases count as in range regardless of position: a hit taken within 3 s,
    /// a target within half the character width plus 1, or a target nearer the origin than this AI.
    /// Otherwise it is an x-only check against soft plus hard distance; soft 5 and hard 3 allow up
    /// to 8 units from the start.
    /// </summary>
    private bool isOnHardLeashRange
    {
        get
        {
            // extend leash range duriing combat
            if (aiKnowledge.currentTarget != null)
            {
                // return true if hit taken recently
                if (Time.time - characterHandler.getCombatHandler.getLastHitTakenTime < 3f)
                    return true;

                // return true if target is too close 
                if (aiKnowledge.distanceToTarget < (characterData.othersModule.characterWidth / 2f) + 1f)
                    return true;

                // return true if target is closer to origin point than this character
                if (Vector3.Distance(aiKnowledge.currentTarget.transform.position, aiKnowledge.startingPosition) < Vector3.Distance(transform.position, aiKnowledge.startingPosition))
                    return true;
            }

            return Mathf.Abs(transform.position.x - specificAiParameters.getLeashOffset - aiKnowledge.startingPosition.x) <= characterData.aiParameters.softLeashDistance + characterData.aiParameters.hardLeashDistance;
        }
    }


    /// <summary>
    /// True only when ledge leashing is enabled, a target exists, a ledge was reached within the
    /// last 4 s, the target is outside weapon reach, and the target lies on the side of the last
    /// move order. That combination means the AI was pushing toward a target past a ledge.
    /// </summary>
    private bool isTargetBeyondALedge
    {
        get
        {
            if (!characterData.aiParameters.leashOnLedge)
                return false;

            if (aiKnowledge.currentTarget == null)
                return false;

            if (Time.time - movementHandler.getLastLedgeReachTime > 4f)
                return false;

            if (aiKnowledge.distanceToTarget < characterHandler.getWeaponReachRange)
                return false;

            // A target at exactly the same x counts as direction 1.
            if ((aiKnowledge.currentTarget.transform.position.x - transform.position.x < 0 ? -1 : 1) != movementHandler.getLastMoveOrderDirection)
                return false;

            return true;
        }
    }

    /// <summary>
    /// Uses the out-of-combat range only when one is set and there is no target. The floor means a
    /// configured 0.2 still hears out to 0.75.
    /// </summary>
    public float getHearingRange
    {
        get
        {
            float range = characterData.aiParameters.hearingRange;
            if (specificAiParameters.getOutOfCombatHearingRange != -1f && aiKnowledge.currentTarget == null)
            {
                // if ai has a dedicated out of combat hearing range, use it
                range = specificAiParameters.getOutOfCombatHearingRange;
            }

            return Mathf.Max(range, 0.75f);
        }
    }
    /// <summary>
    /// Init may already have replaced this data value with the per-instance sight range.
    /// </summary>
    public float getSightRange => characterData.aiParameters.sightRange;
    public bool isFacingTowardsTarget
    {
        get
        {
            if (aiKnowledge.currentTarget == null)
                return false;

            // A target to the right maps to 1 and one to the left maps to -1. An equal x maps to
            // -1, which is then compared with the facing direction.
            return ((transform.position.x - aiKnowledge.currentTarget.transform.position.x < 0) ? 1 : -1) == characterHandler.getFacingDirection;
        }
    }
    private float colliderRadius => characterHandler.getCharacterCollider.radius;

    #endregion

    CharacterHandler characterHandler;
    public CharacterHandler getCharacterHandler => characterHandler;
    /// <summary>
    /// Compared with the condition float by the CustomFlagValue condition, and bumped by
    /// IncreaseCustomFlagValue.
    /// </summary>
    int _customFlagValue = 0;
    public int customFlagValue { get => _customFlagValue; set => _customFlagValue = value; }
    CharacterMovementHandler movementHandler;
    CharacterCombatHandler combatHandler;
    Data_Character characterData;

    CharacterHandler playerCharacter;
    CharacterClimbHandler climbHandler => characterHandler.getClimbHandler;

    // movement behaviour variables

    bool isMovingToTargetPoint = false;
    public bool getIsMovingToTargetPoint => isMovingToTargetPoint;

    /// <summary>
    /// Absolute time at which the timed commitment ends. -1 means there is no time limit, so
    /// isCommited stays true while an action or intention exists.
    /// </summary>
    float actionCommitDuration = 0f; // used for preventing any other actions while performing an action
    float _actionLength = 0f; // used for preventing any other actions while performing an action
    /// <summary>
    /// The getter returns seconds left, which go negative once the time has passed. The setter
    /// takes seconds from now, except -1, which removes the time limit. At t = 10, setting 2 stores
    /// 12, and reading at t = 11 gives 1.
    /// </summary>
    public float commitTime
    {
        get => actionCommitDuration - Time.time;
        set
        {
            if (value == -1)
            {
                actionCommitDuration = -1f;
                return;
            }
            actionCommitDuration = Time.time + value;
        }
    }
    /// <summary>
    /// Checks run in order. It is committed before Init and while stunned, even with nothing
    /// running. It is free with no action and no intention, free once a timed commitment has
    /// passed, and committed otherwise.
    /// </summary>
    public bool isCommited
    {
        get
        {
            if (!didInit)
                return true;
            if (characterHandler.getIsStunned)
                return true;

                // if there is neither an current performing action nor an intention performing
                if (getCurrentAction == null && currentIntention == null)
                {
                    return false;
                }

            // if there is a time commitment
            if (actionCommitDuration != -1 && Time.time > actionCommitDuration)
            {
                return false;
            }

            // return true because its commited
            return true;
        }
    }

    /// <summary>
    /// Same absolute-time scheme as commitTime: the getter gives seconds left and the setter takes
    /// seconds from now. FreezeAi extends it.
    /// </summary>
    public float actionLength
    {
        get
        {
            return _actionLength - Time.time;
        }
        set 
        { 
            _actionLength = Time.time + value; 
        }
    }
    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this is false when both action and intention are null,
    /// or when no action length remains.
    /// </summary>
    public bool isTakingAction
    {
        get
        {
            if (getCurrentAction == null && currentIntention == null || actionLength <= 0)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// While set, UpdateAiKnowledge returns at once. Distance, angle, sight and hearing then all
    /// stay at their last values.
    /// </summary>
    bool _blockAutoTargeting = false;
    public bool blockAutoTargeting { get => _blockAutoTargeting; set => _blockAutoTargeting = value;}

    /// <summary>
    /// Set when CheckForIntentionQueue queues an intention flagged onQueueHyperarmor.
    /// ExecuteStateIntention resets it.
    /// </summary>
    bool hyperarmorUntilIntention = false;
    public bool getHyperarmorUntilIntention => hyperarmorUntilIntention;

    private bool _didInit = false;
    /// <summary>
    /// UpdateAiKnowledge ignores the first 1.5 s after Init.
    /// </summary>
    private float initTime = 0f;
    public bool didInit => _didInit;

    /// <summary>
    /// When false, Update's selection tick still performs state transitions but neither runs the
    /// queued intention nor picks random ones.
    /// </summary>
    private bool _autoExecuteStateIntentions = true;
    public bool autoExecuteStateIntentions { get => _autoExecuteStateIntentions; set => _autoExecuteStateIntentions = value; }

    /// <summary>
    /// Update returns before any processing until this time, including movement, cooldown expiry
    /// and facing.
    /// </summary>
    private float freezeAiTime = 0f;
    /// <summary>
    /// Throttles state checks to every 0.1 s. FinishCurrentIntention sets it to 0 so the next free
    /// frame checks at once.
    /// </summary>
    private float lastCheckTime = 0f; // state transition

    #region high level

    /// <summary>
    /// Only the character and combat handlers are cached here. Init fetches the movement handler
    /// and character data, so those stay null until Init runs.
    /// </summary>
    private void Awake()
    {
        characterHandler = GetComponent<CharacterHandler>();
        combatHandler = characterHandler.getCombatHandler;
    }

    /// <summary>
    /// Returns early when already leashed, or when already walking to within 0.1 of the starting
    /// position. Otherwise it records the target's distance from the origin, clears the target,
    /// stops movement and drops the intention without leads. If the data defines
    /// onLeashShiftToStart, that intention runs and didLeash is cleared again; otherwise
    /// ReturnToOriginPointCheck walks the AI home on a later frame.
    /// </summary>
    public void Leash()
    {
        // leashing fires every frame lol this should only fire once!
        if (didLeash)
            return;

        if(getIsMovingToTargetPoint && Vector3.Distance(targetPoint, aiKnowledge.startingPosition) < 0.1f)
        {
            // do not leash while in the process of leashing
            return;
        }

        // save distance to target on leash
        if (aiKnowledge.currentTarget != null)
            onLeashTargetDistance = Vector3.Distance(aiKnowledge.currentTarget.transform.position, aiKnowledge.startingPosition);

        // important
        aiKnowledge.currentTarget = null;

        /* destroy any performing intention, we want this character to reset his behaviour */
        StopMovement();
        // Leads are not fired, so the intention is destroyed and the state machine starts fresh
        // after the leash.
        FinishCurrentIntention(firingLeads: false);

        // Blocks UpdateAiKnowledge for 1.5 s and opens the 6 s reacquisition window.
        leashTime = Time.time;
        didLeash = true;

        // The flag stays set until a hearing pass inside a third of the range, or any pass that
        // does not hear, clears it.
        if (aiKnowledge.canHearTarget)
        {
            // dont let character return to area he hears target during initial reaction
            blockedHearingByLeashing = true;
        }

        // execute intention upon leashing if the ai has one
        if (characterData.aiParameters.onLeashShiftToStart != null)
        {
            // ExecuteIntention returns null while isCommited holds, for example when a character
            // action is still running. In that case nothing replaces the leash walk.
            ExecuteIntention(characterData.aiParameters.onLeashShiftToStart);
            didLeash = false;
        }

        return;
    }

    /// <summary>
    /// The order matters: knowledge is refreshed before the intention and state logic read it, and
    /// movement is applied after they have issued their orders this frame.
    /// </summary>
    private void Update()
    {
        // ai calculations
        if (!characterHandler.isNeedingCalculation)
            return;

        if (!didInit)
            return;

        // While frozen nothing below runs, including movement handling and cooldown expiry.
        if (Time.time < freezeAiTime)
            return;

        // update knowledge
        UpdateAiKnowledge();

        // update intention
        if (currentIntention != null)
            currentIntention.IntentionUpdate();

        // update state
        if (currentState != null)
        {
            // state intention selection (if unlocked)
            if(!isCommited && !combatHandler.isHitFrozen && !didLeash)
            {
                // Marks the AI as free, so the 2 s follow-up timer in the branch below fires at
                // once the next time the AI becomes committed.
                lastTimeForControlLossFollowupCheck = -1;

                // leashing problem, target still in extended range, but ai did not re try to gain sight on it after leash condition is no longer valid, so no sight/hearing check

                // mitigated by this solution, check for sight or hearing on leash target, if conditions that do not require leashing are happening, reset the leash!
                if (aiKnowledge.currentTarget != null && movementHandler != null && Time.time > blockLeashingUntilTime)
                {
                    // Leash decisions: outside soft but inside hard range, leash only if the
                    // target is past sight range or beyond a ledge; outside hard range, always
                    // leash; inside soft range, leash only for a target beyond a ledge; otherwise
                    // clear didLeash. For example, with start x = 0, soft 5, hard 3 and no combat
                    // overrides, x = 6 is the middle band and x = 9 leashes.
                    if (!isTransformOnSoftLeashRange(transform) && isOnHardLeashRange)
                    {
                        // leashing conditions, and target in sight or in hearing range

                        if(aiKnowledge.distanceToTarget > getSightRange || isTargetBeyondALedge)
                            Leash();
                    }
                    else if(!isOnHardLeashRange)
                    {                       
                        // leashing conditions, and target not in sight/hearing
                        Leash();
                    }
                    else if (isTargetBeyondALedge)
                    {
                        Leash();
                    }
                    else
                    {
                        didLeash = false;
                    }
                }

                // required parameters
                // 1. there is no active state already
                // 2. the ai is not leashing (it would mess up leashing movements)

                // if there is no active state
                // execute the first available state
                // resembles some sort of Idle behaviour
                if (Time.time - lastCheckTime > 0.1f)
                {
                    lastCheckTime = Time.time;

                    // we prioritize state transits to queued intentions
                    if (currentIntention == null)
                    {
                        // Transitions only happen with no intention running, and the first state
                        // whose rule passes wins, in rule order. The return skips the rest of this
                        // frame's Update, including movement and facing.
                        Data_AIBehaviour_State[] transitableStates = GetTransitableStates(currentState);
                        if (transitableStates.Length != 0)
                        {
                            TransitToState(transitableStates[0]);
                            return;
                        }
                    }

                    // Intentions are only picked within hard leash range or with a target within
                    // 2.5 plus the character width. A width of 1 allows 3.5 units.
                    if (autoExecuteStateIntentions &&  (isOnHardLeashRange || (aiKnowledge.currentTarget != null && aiKnowledge.distanceToTarget <= 2.5f + characterData.othersModule.characterWidth)))
                    {
                        // A queued intention takes precedence over random selection. It is cleared
                        // after this tick even if its cooldown stopped it from running.
                        if(queuedStateIntention != null && queuedStateIntention.aiIntention != null)
                        {
                            // only retake queued action if not in cooldown
                            if (!IsIntentionOnCooldown(queuedStateIntention.aiIntention))
                            {
                                // Leads are fired here, so a current intention with leads can keep
                                // control and this call returns null.
                                ExecuteStateIntention(queuedStateIntention, true);
                            }

                            queuedStateIntention = null;
                        }
                        else
                        {
                            // Shuffles the state's intentions and runs the first one that passes
                            // its checks.
                            ExecuteRandomStateIntentionFromArray(currentState.actions);
                        }
                    }
                }
            }
            else if (Time.time - lastTimeForControlLossFollowupCheck > 2)
            {
                if (!characterHandler.getCharacterData.aiParameters.queueIntentionsWhileDisabled
                    || (currentIntention == null && !characterHandler.canControl && !combatHandler.isHitFrozen))
                {
                    lastTimeForControlLossFollowupCheck = Time.time;
                    CheckForIntentionQueue();
                }
            }
        }

        // These run on every frame that gets past the early returns above, unless a state
        // transition returned first.
        ReturnToOriginPointCheck();
        HandleMovement();
        UpdateIntentionsCooldowns();
        AutoFaceTowardsTarget();
    }

    #endregion

    /// <summary>
    /// Runs once; later calls return at once. It expects the player controller singleton to exist,
    /// because the player is the only target candidate UpdateAiKnowledge considers.
    /// </summary>
    public void Init()
    {
        if (_didInit)
            return;

        _didInit = true;

        initTime = Time.time;

        // The starting position is taken at Init time, not at Awake, so the leash center is
        // wherever the character stands when Init is called.
        aiKnowledge = new AiKnowledge(this)
        {
            startingPosition = transform.position,
        };

        // Cached here and used as the only target candidate in UpdateAiKnowledge and as the facing
        // target after damage or arrival.
        playerCharacter = Character_CustomModule_PlayerController.instance.getCharacter;

        // starting state
        characterHandler = GetComponent<CharacterHandler>();
        movementHandler = characterHandler.getMovementHandler;
        characterData = characterHandler.getCharacterData;

        // override starting hitpoints
        if (specificAiParameters.getNewHitpoints != -1)
        {
            // need to modify hp from characterHandler since characterInit was already called
            characterHandler.getCharacterData.maximumHitPoints = specificAiParameters.getNewHitpoints;
        }

        // Changed in the character data, so getSightRange returns the override from here on.
        if (specificAiParameters.getNewSightRange != -1f)
        {
            characterHandler.getCharacterData.aiParameters.sightRange = specificAiParameters.getNewSightRange;
        }

        // Values of 0 or less are ignored for both leash distances, unlike the -1 checks above.
        if (specificAiParameters.getNewSoftLeashingDistance > 0)
        {
            characterHandler.getCharacterData.aiParameters.softLeashDistance = specificAiParameters.getNewSoftLeashingDistance;
        }
        if (specificAiParameters.getNewHardLeashDistance > 0)
        {
            characterHandler.getCharacterData.aiParameters.hardLeashDistance = specificAiParameters.getNewHardLeashDistance;
        }
        

        // take damage events
        characterHandler.getDelegates.delegate_combat_onDamageTaken += OnTakeDamage;

        // changed target events
        delegate_targetChanged += OnTargetChanged;

        // Precedence: the per-instance override, then the data's starting state, else an error is
        // logged and currentState stays null, which makes Update skip its state block.
        if (specificAiParameters.overridesStartingState != null)
        {
            TransitToState(specificAiParameters.overridesStartingState);
        }
        else if (characterHandler.getCharacterData.aiStartingState != null)
        {
            TransitToState(characterHandler.getCharacterData.aiStartingState);
        }
        else
        {
            Debug.LogError($"{characterHandler.getCharacterData.characterName} AI has no starting state!");
        }

        // If the starting state has an on-enter intention, it starts at the end of the frame
        // through ExecuteStateIntention. That call finishes whatever is running, this start
        // intention included.
        if (specificAiParameters.executeIntentionOnStart != null)
            ExecuteIntention(specificAiParameters.executeIntentionOnStart, specificAiParameters.intentionCommitTime);

        // Looked up by socket name on the character's graphics.
        aiDebugPoint = characterHandler.GetGraphicSocket("Ai Debug Point").getSocketTransform;
    }

    /// <summary>
    /// Walks home only when enabled, not already moving, not committed, not a boss, more than 2
    /// units from the start, and either leashed or without a target. Because MoveToTargetPoint sets
    /// isMovingToTargetPoint, later frames return at the second check until the movement stops.
    /// </summary>
    void ReturnToOriginPointCheck()
    {
        if (!autoReturnToOriginPoint)
            return;

        if (isMovingToTargetPoint || isCommited)
            return;

        if (characterHandler.getIsBoss)
            return;

        // cant return to origin point while holding a target
        if (!didLeash && aiKnowledge.currentTarget != null)
            return;

        // return to starting position
        if (Vector3.Distance(transform.position, aiKnowledge.startingPosition) < 2)
        {
            return;
        }

        // The setter clears didLeash only when the target actually changes, so the next line also
        // covers the case where the target was already null.
        aiKnowledge.currentTarget = null;

        didLeash = false;

        // The data intention takes over the return instead of a straight walk.
        if (characterData.aiParameters.onLeashShiftToStart != null)
        {
            ExecuteIntention(characterData.aiParameters.onLeashShiftToStart);
            return;
        }

        characterHandler.FaceTowardsPoint(aiKnowledge.startingPosition);
        MoveToTargetPoint(aiKnowledge.startingPosition);
    }

    /// <summary>
    /// Registered on delegate_targetChanged in Init. It plays a sound only on acquiring a target,
    /// not on losing one.
    /// </summary>
    void OnTargetChanged(CharacterHandler newTarget)
    {
        if (newTarget != null && characterData.soundModule.targetAquired != null)
        {
            EffectHandler.instance.PlayCommonSoundEffectAtPoint(transform.position, characterData.soundModule.targetAquired);
        }
    }

    /// <summary>
    /// Turns toward the target only when the state allows it, nothing is running, a target exists
    /// and the character can be controlled. The intention and action checks keep it from overriding
    /// their own facing.
    /// </summary>
    private void AutoFaceTowardsTarget()
    {
        if (!currentState.autoTurnTowardsTarget)
            return;

        if (getCurrentIntention != null)
            return;

        if (getCurrentAction != null)
            return;

        if (aiKnowledge.currentTarget == null)
            return;

        if (!characterHandler.canControl)
            return;

        characterHandler.FaceTowardsTransform(aiKnowledge.currentTarget.transform);
    }

    /// <summary>
    /// An untargeted, practical AI turns toward the player character rather than toward whoever
    /// dealt the damage. A leashed AI also lifts its hearing block and, if walking home, stops and
    /// faces the player.
    /// </summary>
    private void OnTakeDamage(float damageAmount)
    {
        if (aiKnowledge.currentTarget == null && characterHandler.getIsPractial)
        {
            characterHandler.FaceTowardsTransform(playerCharacter.transform, false);
        }

        if (didLeash)
        {
            // taking damage cancels leashing and instantly attempts to attack target
            BlockLeashing(3f);
            blockedHearingByLeashing = false;
            if (isMovingToTargetPoint)
            {
                StopMovement();
                characterHandler.FaceTowardsTransform(playerCharacter.transform, false);
            }
        }
    }

    #region intention related

    /// <summary>
    /// Maps intention assets, not their clones, to the absolute time their cooldown ends.
    /// </summary>
    private Dictionary<Data_AIBehaviour_Intention, float> intentionsOnCooldown = new Dictionary<Data_AIBehaviour_Intention, float>();
    /// <summary>
    /// Keeps the later expiry. At t = 10 with an entry ending at 15, adding 3 (ending at 13) keeps
    /// 15, and adding 8 (ending at 18) replaces it.
    /// </summary>
    public void AddIntentionCooldown(Data_AIBehaviour_Intention intention, float cooldown)
    {
        cooldown = Time.time + cooldown;
        if (!intentionsOnCooldown.ContainsKey(intention))
        {
            intentionsOnCooldown.Add(intention, cooldown);
        }
        else
        {
            if (intentionsOnCooldown[intention] < cooldown)
                intentionsOnCooldown[intention] = cooldown;
        }
    }
    /// <summary>
    /// Removes at most one expired entry per call. The break is required because changing a
    /// dictionary ends its enumeration, so several expired entries clear over successive frames.
    /// </summary>
    void UpdateIntentionsCooldowns()
    {
        foreach (KeyValuePair<Data_AIBehaviour_Intention, float> kvp in intentionsOnCooldown)
        {
            if (Time.time > kvp.Value)
            {
                intentionsOnCooldown.Remove(kvp.Key);
                break;
            }
        }
    }

    #endregion

    #region state related

    /// <summary>
    /// Collects, in rule order, the target states of the current state's transition rules whose
    /// weapon requirement and condition sets pass. It returns null for a null argument and an empty
    /// array when nothing passes.
    /// </summary>
    public Data_AIBehaviour_State[] GetTransitableStates(Data_AIBehaviour_State fromState)
    {
        if (fromState == null)
        {
            Debug.LogError("You try to transit from a null state.");
            return null;
        }

        List<Data_AIBehaviour_State> result = new List<Data_AIBehaviour_State>();
        foreach (Data_AIBehaviour_State.TransitionRules transit in currentState.transitionRules)
        {
            if (transit.targetState == null)
            {
                Debug.Log(characterHandler.getCharacterData.characterName + " tries to transit into a null state.");
                continue;
            }

            // skip states that require a specific weapon to enter if that weapon is not currently equipped
            if (transit.requiredWeapon != null && transit.requiredWeapon != characterHandler.getCurrentWeaponEquipped)
                continue;

            if (CheckConditionSets(transit.transitionConditionsSets))
            {
                result.Add(transit.targetState);
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// An OR of ANDs: any set whose conditions all pass makes it true. A null or empty array
    /// passes, but a set with no conditions is skipped, so an array holding only empty sets returns
    /// false. For sets [A,B] and [C], with A true, B false and C true, the result is true.
    /// </summary>
    public bool CheckConditionSets(Data_AIBehaviour_State.ConditionsSet[] sets)
    {
        if (sets == null || sets.Length == 0)
            return true;

        // if any set is true, return true
        // if all sets are false, return false
        foreach (Data_AIBehaviour_State.ConditionsSet set in sets)
        {


            if (set.conditions.Length == 0)
                continue;

            bool setResult = true;

            // if any condition is false, the all condition set is false, set shall be true only if all condition in that set are true
            foreach (Data_AIBehaviour_State.ConditionsSet.Condition condition in set.conditions)
            {
                if (!CheckCondition(condition.condition, condition.floatValue, condition.boolValue))
                {
                    setResult = false;
                    break;
                }
            }

            if (setResult)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The condition-only overload passes true as the bool, while the float overload passes false.
    /// A bool-compared condition called through the float overload therefore tests for false.
    /// </summary>
    public bool CheckCondition(Data_AIBehaviour_State.ConditionType condition)
    {
        return CheckCondition(condition, 0, true);
    }

    public bool CheckCondition(Data_AIBehaviour_State.ConditionType condition, float conditionFloat)
    {
        return CheckCondition(condition, conditionFloat, false);
    }
    public bool CheckCondition(Data_AIBehaviour_State.ConditionType condition, bool conditionBool)
    {
        return CheckCondition(condition, 0, conditionBool);
    }
    /// <summary>
    /// The first switch answers conditions about this character and returns directly. Target-based
    /// conditions are only evaluated in the second switch when a target exists, and every unmatched
    /// case returns false.
    /// </summary>
    public bool CheckCondition(Data_AIBehaviour_State.ConditionType condition, float conditionFloat, bool conditionBool)
    {
        switch (condition)
        {
            case Data_AIBehaviour_State.ConditionType.HPPercentageIsLower:
                // Compares HP as a fraction with a percentage. 30 of 120 HP gives 0.25, which is
                // lower than 30/100 = 0.3, so a value of 30 returns true.
                return characterHandler.getCharacterData.currentHitPoints / characterHandler.getCharacterData.maximumHitPoints < conditionFloat / 100;

            case Data_AIBehaviour_State.ConditionType.HPPercentageIsHigher:
                return characterHandler.getCharacterData.currentHitPoints / characterHandler.getCharacterData.maximumHitPoints > conditionFloat / 100;

            case Data_AIBehaviour_State.ConditionType.HasTarget:
                return (aiKnowledge.currentTarget != null ? true : false) == conditionBool;

            case Data_AIBehaviour_State.ConditionType.OnGround:
                return characterHandler.onGround == conditionBool;

            case Data_AIBehaviour_State.ConditionType.OnAir:
                // The inverse of OnGround for the same bool.
                return characterHandler.onGround != conditionBool;

            case Data_AIBehaviour_State.ConditionType.LedgeInFront:
                if (movementHandler == null)
                    return false;

                return movementHandler.getFlag_ledgeInFront == conditionBool;

            case Data_AIBehaviour_State.ConditionType.LedgeInBack:
                if (movementHandler == null)
                    return false;

                return movementHandler.getFlag_ledgeInBack == conditionBool;

            case Data_AIBehaviour_State.ConditionType.LedgeInDistanceEX:

                // Chooses which ground layers count: all grounds for characters that interact with
                // pass-through ground, frontal ground otherwise.
                LayerMask GroundLayerMask = characterData.movementModule.interactingWithPassthroughGrounds ? GlobalParameters.instance.getAllGroundMask : GlobalParameters.instance.getFrontalGroundMask;

                // Casts a 0.2-unit box down 1.5 units from one unit above a point conditionFloat
                // ahead in the facing direction. It is true when no ground is hit there.
                return !Physics.BoxCast(characterHandler.transform.position + Vector3.up + Vector3.right * characterHandler.getFacingDirection * conditionFloat, Vector3.one * .1f, Vector3.down, Quaternion.identity, 1.5f, GroundLayerMask);

            case Data_AIBehaviour_State.ConditionType.NoLedgeInDistanceEX:

                LayerMask _GroundLayerMask = characterData.movementModule.interactingWithPassthroughGrounds ? GlobalParameters.instance.getAllGroundMask : GlobalParameters.instance.getFrontalGroundMask;

                // The same probe as LedgeInDistanceEX with the result inverted.
                return Physics.BoxCast(characterHandler.transform.position + Vector3.up + Vector3.right * characterHandler.getFacingDirection * conditionFloat, Vector3.one * .1f, Vector3.down, Quaternion.identity, 1.5f, _GroundLayerMask);

            case Data_AIBehaviour_State.ConditionType.MoveSpeedLarger:
                if (movementHandler == null)
                    return false;

                return movementHandler.currentMovementVector.magnitude > conditionFloat;

            case Data_AIBehaviour_State.ConditionType.MoveSpeedSmaller:
                if (movementHandler == null)
                    return false;

                return movementHandler.currentMovementVector.magnitude < conditionFloat;

            case Data_AIBehaviour_State.ConditionType.TimeInStateLarger:
                // enterCurrentStateTime is set at the end of TransitToState.
                return Time.time - enterCurrentStateTime > conditionFloat;

            case Data_AIBehaviour_State.ConditionType.TimeInStateSmaller:
                return Time.time - enterCurrentStateTime < conditionFloat;

            case Data_AIBehaviour_State.ConditionType.IncomingAttack:

                // Returns a value cached for 0.2 s, not a fresh scan.
                return SpecialConditionCheck_IncomingAttack();

            case Data_AIBehaviour_State.ConditionType.TimeInIntentionLarger:
                // startIntentionTime is set after IntentionStart in ExecuteStateIntention.
                return Time.time - startIntentionTime > conditionFloat;
                
            case Data_AIBehaviour_State.ConditionType.TimeInIntentionSmaller:
                return Time.time - startIntentionTime < conditionFloat;

            case Data_AIBehaviour_State.ConditionType.IsAtStartingPoint:
                // < binds tighter than ==, so this compares "closer than one character width to
                // the start" with the bool.
                return Vector3.Distance(transform.position, aiKnowledge.startingPosition) < characterData.othersModule.characterWidth == conditionBool;
                
            case Data_AIBehaviour_State.ConditionType.WallInFront:
                if (movementHandler == null)
                    return false;

                return movementHandler.getFlag_wallInFront == conditionBool;

            case Data_AIBehaviour_State.ConditionType.WallInFrontIsGhost:
                if (movementHandler == null || movementHandler.getMovementFlag_wallInFront_collider == null)
                    return false;

                return movementHandler.getMovementFlag_wallInFront_collider.gameObject.layer == LayerMask.NameToLayer("Default (Ignore Ghost)");

            case Data_AIBehaviour_State.ConditionType.WallInBackEX:
                if (movementHandler == null)
                    return false;

                return movementHandler.getFlag_wallInBack == conditionBool;

            case Data_AIBehaviour_State.ConditionType.FacingRight:
                // A non-directional character passes FacingRight whatever the bool is.
                if (!characterData.othersModule.isDirectional)
                    return true;

                return (characterHandler.getFacingDirection == 1) == conditionBool;

            case Data_AIBehaviour_State.ConditionType.CustomFlagValue:
                // Compares the int flag with the float, so a flag of 2 matches a value of 2.0
                // only.
                return customFlagValue == conditionFloat;

            case Data_AIBehaviour_State.ConditionType.LocalPosXLarger:
                return transform.localPosition.x > conditionFloat;

            case Data_AIBehaviour_State.ConditionType.LocalPosXSmaller:
                return transform.localPosition.x < conditionFloat;

            case Data_AIBehaviour_State.ConditionType.LocalPosXAbsLarger:
                return Mathf.Abs(transform.localPosition.x) > conditionFloat;

            case Data_AIBehaviour_State.ConditionType.LocalPosXAbsSmaller:
                return Mathf.Abs(transform.localPosition.x) < conditionFloat;

            case Data_AIBehaviour_State.ConditionType.DistanceToFirstTPPointSmaller:
                // Guards the [0] access below when the character has no teleport points.
                if (characterHandler.getTeleportPoints.Length == 0)
                    return false;

                return Vector3.Distance(transform.position, characterHandler.getTeleportPoints[0].position) < conditionFloat;

            case Data_AIBehaviour_State.ConditionType.DistanceToFirstTPPointLarger:
                if (characterHandler.getTeleportPoints.Length == 0)
                    return false;

                return Vector3.Distance(transform.position, characterHandler.getTeleportPoints[0].position) > conditionFloat;

            default:
                break;
        }

        if (getAiKnowledge.currentTarget != null)
        {
            switch (condition)
            {
                // non target based
                case Data_AIBehaviour_State.ConditionType.HPPercentageIsHigher:
                    break;
                case Data_AIBehaviour_State.ConditionType.HPPercentageIsLower:
                    break;

                case Data_AIBehaviour_State.ConditionType.IsAtStartingPoint:
                    break;
                case Data_AIBehaviour_State.ConditionType.WallInFront:
                    break;
                case Data_AIBehaviour_State.ConditionType.FacingRight:
                    break;
                case Data_AIBehaviour_State.ConditionType.WallInFrontIsGhost:
                    break;
                case Data_AIBehaviour_State.ConditionType.WallInBackEX:
                    break;

                case Data_AIBehaviour_State.ConditionType.TargetIsInHearingRange:
                    // Evaluated from the flags UpdateAiKnowledge wrote this frame.
                    return aiKnowledge.canHearTarget == conditionBool;

                case Data_AIBehaviour_State.ConditionType.TargetIsInSight:
                    return aiKnowledge.canSeeTarget == conditionBool;


                case Data_AIBehaviour_State.ConditionType.FacingTowardsTarget:
                    return characterHandler.IsFacingTowardsPoint(aiKnowledge.currentTarget.transform.position) == conditionBool;

                case Data_AIBehaviour_State.ConditionType.TargetDistanceLarger:

                    // A positive value is used as the distance. 0 uses weapon reach, and a
                    // negative value adds its magnitude to reach: reach 2 with -1.5 checks against
                    // 3.5.
                    float _checkLargerDistance = (conditionFloat <= 0) ? characterHandler.getWeaponReachRange : conditionFloat;
                    _checkLargerDistance += (conditionFloat < 0) ? Mathf.Abs(conditionFloat) : 0;
                    return aiKnowledge.distanceToTarget > _checkLargerDistance;

                case Data_AIBehaviour_State.ConditionType.TargetDistanceSmaller:

                    // Same threshold rule as TargetDistanceLarger. With reach 2 and a value of 0,
                    // true below 2.
                    float _checkSmallerDistance = (conditionFloat <= 0) ? characterHandler.getWeaponReachRange : conditionFloat;
                    _checkSmallerDistance += (conditionFloat < 0) ? Mathf.Abs(conditionFloat) : 0;
                    return aiKnowledge.distanceToTarget < _checkSmallerDistance;

                case Data_AIBehaviour_State.ConditionType.TargetYHigherThan:
                    return aiKnowledge.currentTarget.transform.position.y - transform.position.y > conditionFloat;

                case Data_AIBehaviour_State.ConditionType.TargetYLowerThan:
                    return aiKnowledge.currentTarget.transform.position.y - transform.position.y < conditionFloat;

                case Data_AIBehaviour_State.ConditionType.TargetInWeaponReach:
                    return (aiKnowledge.distanceToTarget <= characterHandler.getWeaponReachRange) == conditionBool;

                case Data_AIBehaviour_State.ConditionType.TargetXDistanceHigher:
                    return Mathf.Abs(aiKnowledge.currentTarget.transform.position.x - transform.position.x) > conditionFloat;

                case Data_AIBehaviour_State.ConditionType.TargetXDistanceLower:
                    return Mathf.Abs(aiKnowledge.currentTarget.transform.position.x - transform.position.x) < conditionFloat;

                case Data_AIBehaviour_State.ConditionType.TargetXHigherThanAiX:
                    return (aiKnowledge.currentTarget.transform.position.x > transform.position.x) == conditionBool;

                case Data_AIBehaviour_State.ConditionType.TargetInFront:
                    // == is evaluated left to right: first facing against the target's side, then
                    // that result against the bool.
                    return characterHandler.getFacingDirection == ((transform.position.x - getAiKnowledge.currentTarget.transform.position.x < 0) ? 1 : -1) == conditionBool;

                case Data_AIBehaviour_State.ConditionType.RecentlyGotHit:
                    // A boss counts hits within the last 10 s as recent; other characters use 2 s.
                    return Time.time - characterHandler.getCombatHandler.getLastHitTakenTime < (characterHandler.getIsBoss ? 10: 2) == conditionBool;

                case Data_AIBehaviour_State.ConditionType.RecentlyGotInterrupted:
                    return Time.time - characterHandler.getCombatHandler.getLastInterruptTakenTime < 2f == conditionBool;

                case Data_AIBehaviour_State.ConditionType.RecentlyGotParried:
                    return Time.time - characterHandler.getCombatHandler.lastParryTakenTime < 2f == conditionBool;

                case Data_AIBehaviour_State.ConditionType.RecentlyDidHit:
                    return Time.time - characterHandler.getCombatHandler.getLastHitDoneTime < 2f == conditionBool;

                case Data_AIBehaviour_State.ConditionType.TargetAngleLarger:
                    // Set by UpdateAiKnowledge as an unsigned angle between 0 and 180. It is
                    // forced to 0 when the target is within 0.5.
                    return aiKnowledge.angleToTarget > conditionFloat;

                case Data_AIBehaviour_State.ConditionType.TargetAngleSmaller:
                    return aiKnowledge.angleToTarget < conditionFloat;

                case Data_AIBehaviour_State.ConditionType.TargetOnGround:
                    // Ignores the condition bool and returns the target's ground flag directly.
                    return aiKnowledge.currentTarget.onGround;

                default:
                    break;
            }
        }

        return false;
    }

    /// <summary>
    /// Cache for the IncomingAttack condition, so repeated checks inside 0.2 s reuse one physics
    /// scan.
    /// </summary>
    float SCC_IncomingAttack_nextUpdateTime = 0f;
    bool SCC_IncomingAttack_lastValue = false;
    /// <summary>
    /// Scans an 8 x 2 x 6 box centered one unit above the character. It looks for a character on
    /// the other side (player against non-player) that is performing an offensive action while
    /// facing this AI. The first match sets the cached value to true.
    /// </summary>
    private bool SpecialConditionCheck_IncomingAttack()
    {
        if (Time.time < SCC_IncomingAttack_nextUpdateTime)
            return SCC_IncomingAttack_lastValue;

        SCC_IncomingAttack_nextUpdateTime = Time.time + 0.2f;
        SCC_IncomingAttack_lastValue = false;

        Collider[] surroundingColliders = Physics.OverlapBox(transform.position + Vector3.up, new Vector3(4, 1, 3), Quaternion.identity, GlobalParameters.instance.getCharacterLayerMask);

        if (surroundingColliders.Length != 0)
        {
            foreach (Collider col in surroundingColliders)
            {
                CharacterHandler character = col.GetComponent<CharacterHandler>();
                if (character == null)
                    continue;

                // only target enemies
                if (character.getIsPlayer == characterHandler.getIsPlayer)
                    continue;

                if (character.getCurrentCharacterAction == null)
                    continue;

                if (!character.getCurrentCharacterAction.getOffensiveAction)
                    continue;

                // make sure ai is not facing towards the same direction as the attack (backstab it)
                if (character.getFacingDirection != ((character.transform.position.x - characterHandler.transform.position.x < 0) ? 1 : -1))
                    continue;

                SCC_IncomingAttack_lastValue = true;

                break;
            }
        }

        return SCC_IncomingAttack_lastValue;
    }

    /// <summary>
    /// Read by the TimeInState conditions.
    /// </summary>
    float enterCurrentStateTime = 0;

    /// <summary>
    /// Ignores null and the state already active. Each module is replaced by the state's override
    /// or reset to default, and a combat override refills HP to maximum. It then plays the enter
    /// sound, schedules the on-enter intention, sets the animator phase, stamps the entry time and
    /// notifies listeners.
    /// </summary>
    public void TransitToState(Data_AIBehaviour_State state)
    {
        if (state == null || state == currentState)
            return;

        // sets the current state of the ai to be this one
        currentState = state;

        // OVERRIDE MODULES
        if (state.overrideModules.overridesCombatModule)
        {
            // The state's combat module is copied into a new module and bound to this character.
            characterHandler.getCharacterData.combatModule = new Data_Character.CombatModule(state.overrideModules.newCombatModule);
            characterHandler.getCharacterData.combatModule.setCharacter = characterHandler;

            // reset hp
            characterHandler.getCharacterData.currentHitPoints = characterHandler.getCharacterData.maximumHitPoints;
        }
        else
        {
            characterHandler.getCharacterData.ResetModule(Data_Character.Module.Combat);
        }

        if (state.overrideModules.overridesMovementModule)
            characterHandler.getCharacterData.movementModule = new Data_Character.MovementModule(state.overrideModules.newMovementModule);
        else
            characterHandler.getCharacterData.ResetModule(Data_Character.Module.Movement);

        if (state.overrideModules.overrideOthersModule)
            characterHandler.getCharacterData.othersModule = new Data_Character.OthersModule(state.overrideModules.newOthersModule);
        else
            characterHandler.getCharacterData.ResetModule(Data_Character.Module.Others);

        EffectHandler.PlayCommonSoundEffectAtPosition(transform.position, state.onEnterSound, characterHandler);

        // execute the intention that this state contians
        if (state.onEnterAction.aiIntention != null && state.onEnterAction.isEnabled && StateIntentionMatchBasicConditions(state.onEnterAction))
        {
            // The basic checks, including the random frequency roll and cooldown, run now, but the
            // intention starts at the end of the frame without firing leads.
            StartCoroutine(TransitToState_LateExecuteIntentions(state.onEnterAction));
        }

        // sets animator specialized phase as defiend in the state envelop, if there is any
        characterHandler.SetAnimatorSpecialPhase(state.animatorSpecialPhase, 0, state.instantAnimatorPhase ? 0 : 1);

        // Stamped after the modules and animator are set, so TimeInState conditions count from
        // here.
        enterCurrentStateTime = Time.time;

        // Raised last, so listeners see the new state and modules already in place.
        delegate_stateChanged?.Invoke(currentState);
    }

    #endregion


    /// <summary>
    /// Waits for the end of the frame before starting the intention.
    /// </summary>
    IEnumerator TransitToState_LateExecuteIntentions(Data_AIBehaviour_State.StateIntention stateIntentions)
    {
        yield return new WaitForEndOfFrame();

        ExecuteStateIntention(stateIntentions, false);
    }

    /// <summary>
    /// Disallows the AI to queue any state intentions until ResumeIntentionQueueing is called.
    /// </summary>
    public void BlockIntentionQueuing()
    {
        // Also drops an intention already queued, so nothing queued before the block runs later.
        blockIntentionQueuing = true;
        queuedStateIntention = null;
    }

    /// <summary>
    /// Allows the ai to queue intentions.
    /// </summary>
    public void ResumeIntentionQueuing()
    {
        blockIntentionQueuing = false;
    }

    #region global conditions for queues and state intentions

    /// <summary>
    /// Checks run in order: a null intention logs an error and fails, then cooldown (unless
    /// ignored), enabled flag, a random frequency roll, the per-instance blocked list, the required
    /// weapon and the condition sets. The enum's integer value is used as a percentage, so a value
    /// of 70 passes when the roll is at most 70. The roll is redrawn on every call.
    /// </summary>
    private bool StateIntentionMatchBasicConditions(Data_AIBehaviour_State.StateIntention si)
    {
        if (si.aiIntention == null)
        {
            Debug.LogError($"{transform.name} AiController: {currentState} has a null StateIntention, delete it.");
            return false;
        }

        // check cooldown
        if (!si.ignoresCooldown && intentionsOnCooldown.ContainsKey(si.aiIntention))
            return false;

        if (!si.isEnabled)
            return false;

        // check frequency
        if (UnityEngine.Random.value * 100f > (int)si.pickFrequency)
            return false;

        // check for intentions blocked in this specific ai
        if (specificAiParameters.blockedIntentions.Contains(si.aiIntention))
            return false;

        // skip intentions that require a specific weapon and if that weapon is not itself equipped
        if (si.requiredWeapon != null && characterHandler.getCurrentWeaponEquipped != si.requiredWeapon)
            return false;

        // check for conditions
        if (!CheckConditionSets(si.conditions))
            return false;

        return true;
    }

    /// <summary>
    /// Walks the state's intentions in their stored order, with no shuffle, and queues the first
    /// one that may queue and passes its checks. If any intention in the state is solo, only solo
    /// ones qualify. A new pick overwrites the previous queued intention.
    /// </summary>
    private void CheckForIntentionQueue()
    {
        if (blockIntentionQueuing)
            return;

        bool soloDetected = false;

        foreach (Data_AIBehaviour_State.StateIntention si in currentState.actions)
        {
            if (si.isSolo)
            {
                soloDetected = true;
                break;
            }
        }

        foreach (Data_AIBehaviour_State.StateIntention si in currentState.actions)
        {
            if (!si.canQueue)
                continue;

            if (!StateIntentionMatchBasicConditions(si))
                continue;

            // skip other intentions that are not solo if there is a solo
            if (soloDetected && !si.isSolo)
                continue;

            // Overwrites any earlier queued intention.
            queuedStateIntention = si;

            // only earlies one will be counted
            if (!si.onQueueHyperarmor)
            {
                break;
            }
            hyperarmorUntilIntention = true;

            break;
        }
    }

    #endregion


    #region control of actions

    List<Data_AIBehaviour_State.StateIntention> randomIntentionsArray;
    /// <summary>
    /// Shuffles a copy of the array, then makes three passes: non-absolute entries, then
    /// AbsoluteFirst, then AbsoluteSecond. The first entry that passes its checks (and the solo
    /// filter) is executed and the method returns, so later passes only run when nothing earlier
    /// qualified.
    /// </summary>
    public bool ExecuteRandomStateIntentionFromArray(Data_AIBehaviour_State.StateIntention[] actionsArray, bool firingLeads = true)
    {
        if (actionsArray.Length == 0)
            return false;

        randomIntentionsArray = new List<Data_AIBehaviour_State.StateIntention>(actionsArray);
        // Fisher–Yates shuffle: each index from the end down to 1 swaps with a random index from 0
        // to itself. The integer Random.Range excludes its max, hence k + 1.
        for (int k = randomIntentionsArray.Count - 1; k > 0; k--)
        {
            int r = UnityEngine.Random.Range(0, k + 1);
            Data_AIBehaviour_State.StateIntention tmp = randomIntentionsArray[k];
            randomIntentionsArray[k] = randomIntentionsArray[r];
            randomIntentionsArray[r] = tmp;
        }

        // used for skipping other intentions if there is an solo
        bool soloDetected = false;

        foreach (Data_AIBehaviour_State.StateIntention si in randomIntentionsArray)
        {
            if(si.isSolo)
            {
                soloDetected = true;
                break;
            }
        }

        // For example, if a normal entry fails its checks and an AbsoluteFirst entry passes, pass
        // 0 finds nothing and pass 1 runs the AbsoluteFirst entry.
        for (int i = 0; i < 3; i++)
        {
            foreach (Data_AIBehaviour_State.StateIntention si in randomIntentionsArray)
            {
                // prioritize absolute picks last
                if (i == 0 && (si.pickFrequency == Data_AIBehaviour_State.StateIntention.PickFrequency.AbsoluteFirst || si.pickFrequency == Data_AIBehaviour_State.StateIntention.PickFrequency.AbsoluteSecond))
                    continue;

                // priortize absolute pick second
                if (i == 1 && si.pickFrequency != Data_AIBehaviour_State.StateIntention.PickFrequency.AbsoluteFirst)
                    continue;

                // prioritize absolute pick first
                if (i == 2 && si.pickFrequency != Data_AIBehaviour_State.StateIntention.PickFrequency.AbsoluteSecond)
                    continue;

                // perform basic checks first and additional global checks
                if (!StateIntentionMatchBasicConditions(si))
                    continue;

                // skip other intentions that are not solo if there is a solo
                if (soloDetected && !si.isSolo)
                    continue;

                // Only the first passing entry is tried. If ExecuteStateIntention returns null, no
                // other entry is tried and the result is false.
                return ExecuteStateIntention(si, firingLeads) != null;
            }
        }

        return false;
    }

    /// <summary>
    /// Refuses before Init or while stunned. A shell without an intention only extends the
    /// commitment. Otherwise it finishes the current intention, returning early if that intention
    /// handed over to leads, then instantiates the asset, sets commitment and cooldown, starts it
    /// and notifies listeners.
    /// </summary>
    public Data_AIBehaviour_Intention ExecuteStateIntention(Data_AIBehaviour_State.StateIntention stateIntention, bool firingLeads)
    {
        if (!didInit)
            return null;

        if (characterHandler.getIsStunned)
            return null;

        // if the state intention has no intention, just add it to the commited time
        if (stateIntention.aiIntention == null)
        {
            // Only lengthens the commitment. With 0.2 s left and a range of (1,2), a value between
            // 1 and 2 is drawn; with 1.5 s left it stays as it is.
            if (commitTime < stateIntention.commitmentTime.x)
                commitTime = UnityEngine.Random.Range(stateIntention.commitmentTime.x, stateIntention.commitmentTime.y);
            return null;
        }

        if (currentIntention != null)
        {
            // Read before finishing, because FinishCurrentIntention may destroy the intention.
            bool __hadLeads = currentIntention.hasLeads;
            FinishCurrentIntention(firingLeads: firingLeads);

            // When leads were requested and the old intention has leads, the new intention is not
            // started and null is returned.
            if (firingLeads && __hadLeads) // firing lead still holds the initial behaviour, break execution
                return null;
        }

        didFinishCurrentIntention = false;

        // reset hyperarmor
        hyperarmorUntilIntention = false;

        // Compares the asset's name with the clone's name minus "(Clone)". Re-running the same
        // intention keeps the current movement; any other intention, or none running, stops it.
        if (currentIntention == null || (currentIntention != null && stateIntention.aiIntention.name != currentIntention.name.Replace("(Clone)", "")))
        {
            StopMovement();
        }

        // Read from the asset before instantiating. The array is handed to the new copy only when
        // the asset's getAreaCooldown is set.
        Data_AIBehaviour_Intention.AreaCooldown[] cooldownsCopy = stateIntention.aiIntention.getAreaCooldownsApplied;

        currentIntention = Instantiate(stateIntention.aiIntention);

        /* consume cooldown copies if the parent intention ones are the actual cd holder instead */
        if(stateIntention.aiIntention.getAreaCooldown)
            currentIntention.ApplyNewAreaCooldowns(cooldownsCopy);

        // A fresh random commitment is drawn each time an intention starts.
        commitTime = UnityEngine.Random.Range(stateIntention.commitmentTime.x, stateIntention.commitmentTime.y);

        // The cooldown is keyed by the asset, so the clone's later destruction does not affect it.
        AddIntentionCooldown(stateIntention.aiIntention, stateIntention.cooldown);

        // this is just for feedback
        currentStateIntention = stateIntention;

        // The intention gets this controller so it can issue movement and read knowledge.
        currentIntention.IntentionStart(this);

        startIntentionTime = Time.time;

        // Raised after the intention has started, along with whether leads were requested.
        delegate_StateIntentionExecuted?.Invoke(stateIntention, firingLeads);
        return currentIntention;
    }

    /// <summary>
    /// Same as ExecuteIntention with a one-second commitment, without returning the intention.
    /// </summary>
    public void ExecuteIntentionVoid(Data_AIBehaviour_Intention intention)
    {
        ExecuteIntention(intention, Vector2.one);
    }

    public Data_AIBehaviour_Intention ExecuteIntention(Data_AIBehaviour_Intention intention)
    {
        return ExecuteIntention(intention, Vector2.one);
    }

    /// <summary>
    /// Clearing everything first removes the conditions isCommited checks, so ExecuteIntention is
    /// not refused because of the previous activity.
    /// </summary>
    public void ForceExecuteIntention(Data_AIBehaviour_Intention intention)
    {
        // STOP WHATEVER ITS DOING
        ForceStopAllActions();

        ExecuteIntention(intention, Vector2.one);
    }

    public void ForceStopAllActions()
    {
        // The intention is dropped without leads, the stun is ended, the timed commitment is set
        // to end now, and the character action is finished.
        FinishCurrentIntention(firingLeads: false);
        characterHandler.EndStun();
        commitTime = 0;
        characterHandler.FinishCurrentAction();
    }    

    /// <summary>
    /// Read by the TimeInIntention conditions.
    /// </summary>
    private float startIntentionTime = 0;

    /// <summary>
    /// Refuses while committed. It wraps the intention in a StateIntention shell marked
    /// AbsoluteFirst and runs it with leads requested, so a running intention with leads can still
    /// keep control.
    /// </summary>
    public Data_AIBehaviour_Intention ExecuteIntention(Data_AIBehaviour_Intention intention, Vector2 commitmentTime)
    {
        if (!didInit)
            return null;

        if (isCommited)
            return null;

        // use state intection shell for keep consinstency
        Data_AIBehaviour_State.StateIntention  stateIntention = new Data_AIBehaviour_State.StateIntention
        {
            aiIntention = intention,
            commitmentTime = commitmentTime,
            pickFrequency = Data_AIBehaviour_State.StateIntention.PickFrequency.AbsoluteFirst,
        };

        // The shell goes through the same path as state-picked intentions, so the cooldown and
        // commitment are handled in one place.
        return ExecuteStateIntention(stateIntention, true);

    }

    /// <summary>
    /// Executes the intention once current one ends?
    /// </summary>
    /// <param name="intention"></param>
    public void QueueIntention(Data_AIBehaviour_Intention intention)
    {
        // The Vector3 converts to a Vector2 of one, giving a one-second commitment. The shell
        // replaces any queued intention and runs at Update's next selection tick if the selection
        // gate holds and it is not on cooldown. blockIntentionQueuing does not stop this method.
        Data_AIBehaviour_State.StateIntention stateIntention = new Data_AIBehaviour_State.StateIntention
        {
            aiIntention = intention,
            commitmentTime = Vector3.one,
            pickFrequency = Data_AIBehaviour_State.StateIntention.PickFrequency.AbsoluteFirst,
        };

        queuedStateIntention = stateIntention;
    }

    /// <summary>
    /// Returns true when leads were fired, in which case the intention object stays current. It
    /// returns false when nothing was running, when the intention was already finished, or after
    /// destroying it.
    /// </summary>
    public bool FinishCurrentIntention(bool firingLeads = false)
    {
        if (currentIntention == null)
            return false;

        // After an intention hands over to its leads, it stays current but later finishes return
        // false until ExecuteStateIntention starts a new intention.
        if (didFinishCurrentIntention)
            return false;

        didFinishCurrentIntention = true;

        // With lastCheckTime at 0, the next free Update runs its state checks without waiting for
        // the 0.1 s throttle.
        lastCheckTime = 0f; // forces state to update as soon as its state commitment expires and its leads are finished

        // when we finish an intention we start the action commit
        // so the next intention, could start imediatly after this one finishes
        actionCommitDuration = Time.time;

        // OnFinish runs before leads are fired and before destruction.
        currentIntention.OnFinish();
        bool leading = false;

        if (firingLeads)
        {
            // fire leads if exists
            leading = currentIntention.FireLeads();
        }

        // Only a finished intention without leads is destroyed and cleared; only then does
        // delegate_intentionOver fire.
        if (!leading)
        {
            // if there are no leads, destroy the intention
            Destroy(currentIntention);
            currentIntention = null;
            delegate_intentionOver?.Invoke();
        }

        return leading;
    }

    #endregion

    public delegate void Delegate_StateChanged(Data_AIBehaviour_State newState);
    /// <summary>
    /// Raised at the end of TransitToState.
    /// </summary>
    public Delegate_StateChanged delegate_stateChanged;

    public delegate void Delegate_StateIntentionExecuted(Data_AIBehaviour_State.StateIntention stateIntention, bool firingLeads);
    /// <summary>
    /// Raised by ExecuteStateIntention after a new intention has started.
    /// </summary>
    public Delegate_StateIntentionExecuted delegate_StateIntentionExecuted;

    public delegate void Delegate_TargetChanged(CharacterHandler newTarget);
    /// <summary>
    /// Raised by the knowledge setter before the new target is stored.
    /// </summary>
    public Delegate_TargetChanged delegate_targetChanged;

    /// <summary>
    /// Raised only when an intention is destroyed, not when it hands over to leads.
    /// </summary>
    public Delegate_Simple delegate_intentionOver;



    /// <summary>
    /// A reported sound makes an idle, controllable, untargeted AI walk toward it. It is ignored
    /// before Init, with a target, without control, or while committed.
    /// </summary>
    public void HearedSoundFromPoint(Vector3 point)
    {
        if (!_didInit)
            return;

        if (aiKnowledge.currentTarget != null)
            return;

        if (!characterHandler.canControl)
            return;

        if (isCommited)
            return;

        MoveToTargetPoint(point);
    }

    Vector3 movementStartingPoint = Vector3.zero;
    Vector3 targetPoint = Vector3.zero;

    /// <summary>
    /// Flattens the point onto this character's z plane. Ground characters measure only x distance,
    /// and a point within 0.1 is ignored. The start point is recorded so HandleMovement can detect
    /// overshoot.
    /// </summary>
    public void MoveToTargetPoint(Vector3 point)
    {
        /* we use z pos to determinate target point, but for 2d movement intentions, this can happen..., this is causing a trigonometry error...*/
        if (point.z != transform.position.z)
            point = new Vector3(point.x, point.y, transform.position.z);


        // new charater classification dependant distance estimator, 2d = x axis
        float __remainingDistance = characterHandler.getCharacterData.classification == Data_Character.Classification.Ground ? Mathf.Abs(transform.position.x - point.x) : Vector3.Distance(transform.position, point);
             
        if (__remainingDistance < 0.1f)
            return;

        targetPoint = point;
        isMovingToTargetPoint = true;
        movementStartingPoint = transform.position;
    }

    /// <summary>
    /// Zeroes both move orders. HandleMovement then does nothing until MoveToTargetPoint is called
    /// again.
    /// </summary>
    public void StopMovement()
    {
        characterHandler.moveOrderDirection = 0;
        characterHandler.moveOrderHeight = 0;
        isMovingToTargetPoint = false;
    }

    /// <summary>
    /// Each frame it turns the target point into move orders. Vertical direction has a dead zone of
    /// one fixed step of movement: speed 5 with a 0.02 s fixed step ignores height differences of
    /// 0.1 or less. Non-ground characters also stop and damp on any axis they have overshot.
    /// </summary>
    private void HandleMovement()
    {
        if (movementHandler == null)
            return;

        if (!isMovingToTargetPoint || !characterHandler.canControl)
            return;

        // During a pause, point movement is cancelled rather than held, so it does not resume when
        // the pause ends.
        if (Time.time < pauseMovementUntilTime)
        {
            if (isMovingToTargetPoint)
                StopMovement();
            return;
        }

        // new charater classification dependant distance estimator, 2d = x axis
        float __remainingDistance = characterHandler.getCharacterData.classification == Data_Character.Classification.Ground ? Mathf.Abs(transform.position.x - targetPoint.x) : Vector3.Distance(transform.position, targetPoint);

        // 3d target point direction
        int _pointDirection_x = targetPoint.x - transform.position.x > 0 ? 1 : -1;
        // 2d target point direction, includes maximal fallback movement speed condition for pixelatic movement on close positions
        int _pointDirection_y = Mathf.Abs(targetPoint.y - transform.position.y) > characterData.movementModule.movementSpeed * Time.fixedDeltaTime ? targetPoint.y - transform.position.y > 0 ? 1 : -1 : 0;


        // breaks horizontal movement
        if (characterHandler.getCharacterData.classification != Data_Character.Classification.Ground)
        {
            // If it didn't intersect, just break
            if ((transform.position.x > targetPoint.x && movementStartingPoint.x < targetPoint.x) || (transform.position.x < targetPoint.x && movementStartingPoint.x > targetPoint.x))
            {
                // The AI has crossed the target on x when it and its starting point lie on
                // opposite sides of it. The x order is zeroed and x velocity damped to 60%.
                _pointDirection_x = 0;

                Vector3 ___stopOver = movementHandler.getRigidbody.velocity;
                movementHandler.getRigidbody.velocity = new Vector3(___stopOver.x * 0.6f, ___stopOver.y, ___stopOver.z); // prevent unexpected character movement
            }

            // breaks vertical movement
            //If it didn't intersect, just break
            if ((transform.position.y > targetPoint.y && movementStartingPoint.y < targetPoint.y) || (transform.position.y < targetPoint.y && movementStartingPoint.y > targetPoint.y))
            {
                // The same overshoot test and 60% damping on the y axis.
                _pointDirection_y = 0;                

                Vector3 ___stopOver = movementHandler.getRigidbody.velocity;
                movementHandler.getRigidbody.velocity = new Vector3(___stopOver.x, ___stopOver.y * 0.6f, ___stopOver.z); // prevent unexpected character movement
            }
        }


        // The same 0.1 arrival distance as MoveToTargetPoint, measured on x only for ground
        // characters.
        if (__remainingDistance > 0.1f)
        {

            // Reaching a ledge while facing the target point stops movement, finishes the
            // intention with leads, zeroes the movement vector and stuns the character for one
            // second.
            if (movementHandler.getFlag_ledgeInFront && characterHandler.IsFacingTowardsPoint(targetPoint))
            {
                // quickstop movement...
                StopMovement();
                FinishCurrentIntention(firingLeads: true);
                movementHandler.currentMovementVector = Vector3.zero;
                characterHandler.Stun(1f);
                return;
            }

            // 3d animation state else, bypasses animator problem where it doesnt play animations properly because animator stats not properly supporting it
            if (characterHandler.canControl)
            {
                // The crossfade starts only when a Movement state exists and neither the current
                // nor the next animator state is Movement, so it does not restart every frame.
                if (characterHandler.getCharacterAnimator.HasState(0, Animator.StringToHash("Movement")))
                {
                    if (!characterHandler.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Movement"))
                    {
                        if (!characterHandler.getCharacterAnimator.GetNextAnimatorStateInfo(0).IsName("Movement"))
                        {
                            // used to limit the crossfade command to avoid reseting the animation time...
                            characterHandler.getCharacterAnimator.CrossFade("Movement", 0.2f, 0);
                        }
                    }
                }
            }

            // Ground characters get only the horizontal order; other classifications also get the
            // height order.
            characterHandler.moveOrderDirection = _pointDirection_x;

            // only use elevation movement in relevant classifications
            if (characterData.classification != Data_Character.Classification.Ground)
                characterHandler.moveOrderHeight = _pointDirection_y;
        }
        else
        {
            // go idle
            if (isMovingToTargetPoint)
            {
                // On arrival the AI stops and turns toward the player character.
                StopMovement();
                characterHandler.FaceTowardsTransform(playerCharacter.transform, false);
            }
        }
    }

    /// <summary>
    /// Each call starts its own timer that clears the flag when it ends, so overlapping calls are
    /// released by the first timer to finish. A 5 s block at t = 0 followed by a 1 s block at t = 1
    /// ends at t = 2.
    /// </summary>
    public void BlockAutoTargetingForDuration(float duration)
    {
        _blockAutoTargeting = true;
        StartCoroutine(HandleBlockAutoTargetingForDuration(duration));
    }

    IEnumerator HandleBlockAutoTargetingForDuration(float duration)
    {
        yield return new WaitForSeconds(duration);
        _blockAutoTargeting = false;
    }

    /// <summary>
    /// -1 means there is contact now. Otherwise it holds the time sight and hearing were both first
    /// lost.
    /// </summary>
    private float lastTargetContactTime = -1f;

    // ai acquires target knowledge
    private void UpdateAiKnowledge()
    {
        // Considers only the player. It clears dead targets, skips a reforming or long-falling
        // player, and computes distance and angle. It decides hearing, then sight, either of which
        // can acquire the target. Finally, for non-bosses that need contact, it drops the target
        // after 2 s with neither.
        if (_blockAutoTargeting)
            return;

        // Nothing is sensed for 1.5 s after a leash or after Init.
        if (Time.time - leashTime < 1.5f || Time.time - initTime < 1.5f)
            return;

        // remove current target if its not alive anymore
        if (aiKnowledge.currentTarget != null)
            if (!aiKnowledge.currentTarget.getIsAlive)
                aiKnowledge.currentTarget = null;

        // we could move this to player aquired target, since this is no longer a free roaming update
        CharacterHandler __target = playerCharacter;
        // A dead player stops all updates, so distance, angle and flags keep their last values.
        if (!__target.getIsAlive)
            return;

        // A player who is reforming cannot be newly acquired, but an existing target is kept here.
        if (aiKnowledge.currentTarget == null && __target == playerCharacter && Character_CustomModule_Player_ReformHandler.instance.getIsReforming)
            return;

        // player falling from a distance without height condition will block target acquisition
        if (aiKnowledge.currentTarget == null && !__target.onGround && Vector3.Distance(__target.transform.position, __target.getMovementHandler.getEnterAirPoint) > 6)
            return;

        // if there is a target, we dont interrupt the acquisition of a new target, we just update distance and state variables

        Vector3 _startingPoint = characterHandler.getSightPoint;
        // Aims at the target's mid-height. The raycast length below uses the horizontal distance
        // minus half the target's width, so the ray stops about at the target's edge.
        Vector3 _targetPoint = __target.transform.position + Vector3.up * __target.getCharacterData.othersModule.characterHeight / 2f;
        Vector3 _directionToPlayer = _targetPoint - _startingPoint;
        float _distanceToPlayer = Vector3.Distance(_startingPoint, __target.transform.position) - __target.getCharacterData.othersModule.characterWidth / 2f;
        RaycastHit _raycastHit;

        // angle is always an positive value
        aiKnowledge.angleToTarget = Vector3.Angle(__target.transform.position + Vector3.up * __target.getCharacterData.othersModule.characterHeight / 2f - transform.position, Vector3.right * characterHandler.getFacingDirection);

        // ignore leash time
        float distanceToTargetAdapted = Vector3.Distance(transform.position, __target.transform.position) - __target.getCharacterData.othersModule.characterWidth / 2f;

        // update hearing based leash determination based on recently measured delta
        if (Time.time - leashTime < 6f && onLeashTargetDistance - distanceToTargetAdapted < 2f && onLeashTargetDistance < Vector3.Distance(transform.position, aiKnowledge.startingPosition))
        {
            // Holds off reacquisition for 6 s after a leash. This applies while the AI-to-target
            // distance is not at least 2 smaller than the target's origin distance at leash time,
            // and that leash distance is below the AI's own distance from the start. For example,
            // a leash distance of 8, a current distance of 7 and an AI 10 units from the start
            // return here.
            return;
        }

        // Kinda hacky, but this works.
        // we use -9000f on leash time for NOT blocking initial acquisition, use 0 won instead
        leashTime = -9000f;

        // if characters are chasing each other, the one chasing will more prolly catched up. We add the player velocity to check from the correct DISTANCE_TO_TARGET DIFFERENCE_LEASH CONDITION (forward target visibility point)
        CharacterMovementHandler t = __target.getMovementHandler;
        // Adds 0.5 to the distance when the target moves away from the AI and subtracts 0.5 when
        // it moves toward it, which changes the range checks below.
        if (t != null)
        {
            if (t.moveOrderDirection != 0)
            {
                // direction of target, from ai
                int targetDirection = transform.position.x < __target.transform.position.x ? 1 : -1;

                if (targetDirection == 1 && t.moveOrderDirection == 1 || (targetDirection == -1 && t.moveOrderDirection == -1))
                {
                    // if ai is chasing the target, the target is running from ai = good for the target, bad for the ai.
                    distanceToTargetAdapted += 0.5f;
                }
                if (targetDirection == 1 && t.moveOrderDirection == -1 || (targetDirection == -1 && t.moveOrderDirection == 1))
                {
                    // an other way, where ai is being blocked or waiting for the target, the target will get an bad attribute
                    distanceToTargetAdapted -= 0.5f;
                }
            }
        }


        // Every later range test and condition reads this adjusted distance.
        aiKnowledge.distanceToTarget = distanceToTargetAdapted;

        if (Time.time - leashTime > 1.5f)
        {

            // Within hearing range, the AI hears the target when hearing needs no line of sight or
            // a ray against all ground is unobstructed. With hearing blocked by a leash, only a
            // third of the range counts: 9 becomes 3.
            if (aiKnowledge.distanceToTarget < getHearingRange)
            {
                // either dont require los to hear, or require LOS and have LOS, or BLOCKED is not active and distance it quite far (its pretty much close)
                if (!characterData.aiParameters.hearingRequiresLineOfSight || !Physics.Raycast(_startingPoint, _directionToPlayer, out _raycastHit, _distanceToPlayer, GlobalParameters.instance.getAllGroundMask))
                {
                    if (!blockedHearingByLeashing || aiKnowledge.distanceToTarget < getHearingRange * 0.33f)
                    {
                        aiKnowledge.currentTarget = __target;
                        aiKnowledge.canHearTarget = true;

                        blockedHearingByLeashing = false;
                    }
                }
                else
                {
                    // A blocked line of sight also lifts the leash hearing block.
                    aiKnowledge.canHearTarget = false;
                    blockedHearingByLeashing = false;
                }
            }
            else
            {
                aiKnowledge.canHearTarget = false;
                blockedHearingByLeashing = false;
            }
        }

        // is on target or at a close range
        if (aiKnowledge.distanceToTarget < 0.5f)
        {
            // Sight is decided by the first matching case. Within 0.5 the target is always seen. A
            // held target within soft leash distance of the start is seen unless a required line
            // of sight is blocked. Otherwise the target must be inside sight range, within range
            // times sightHeightMultiplier vertically (10 and 0.5 allow 5), on the facing side, and
            // unobstructed.
            aiKnowledge.canSeeTarget = true;
            aiKnowledge.angleToTarget = 0;
        }
        else if (aiKnowledge.currentTarget != null && Vector3.Distance(aiKnowledge.startingPosition, aiKnowledge.currentTarget.transform.position) < characterHandler.getCharacterData.aiParameters.softLeashDistance &&
            (!specificAiParameters.getRequiresLineOfSight || !Physics.Raycast(_startingPoint, _directionToPlayer, out _raycastHit, _distanceToPlayer, GlobalParameters.instance.getFrontalGroundMask)))
        {
            // mantain target sight while the target is close to startingPoint
            aiKnowledge.canSeeTarget = true;
        }
        else if (_distanceToPlayer < getSightRange && Mathf.Abs(__target.transform.position.y - transform.position.y) < getSightRange * characterData.aiParameters.sightHeightMultiplier)
        {
            // is inside sight range

            // mantain as long as its within sight and there is no obstruction

            // for a target to be within field of view, he must be in fornt
            // calculate wether the target is in front compared to ai
            int _targetDirection = __target.transform.position.x - transform.position.x > 0 ? 1 : -1;
            // if the target is located torwards ai's facing direction
            if (characterHandler.getFacingDirection != 0 && _targetDirection != characterHandler.getFacingDirection)
            {
                // A facing direction of 0 skips this side test.
                aiKnowledge.canSeeTarget = false;
            }
            else if (!specificAiParameters.getRequiresLineOfSight || !Physics.Raycast(_startingPoint, _directionToPlayer, out _raycastHit, _distanceToPlayer, GlobalParameters.instance.getFrontalGroundMask))
            {
                // Unlike the near-start case above, sight here can acquire a new target.
                aiKnowledge.currentTarget = __target;
                aiKnowledge.canSeeTarget = true;
            }
            else
            {
                // dont detect sigth
                aiKnowledge.canSeeTarget = false;
            }
        }
        else
        {
            // is NOT inside sight range
            aiKnowledge.canSeeTarget = false;
        }

        // dissapear from the minds of ai
        // maybe instantly forget about player/target upon losing him in combat, or have a timer based approach with a turn off/grace variant
        if (!characterHandler.getIsBoss && characterData.aiParameters.targetingRequresSightOrHearing)
        {
            // - both cant sight/hear
            // - leash active

            if (!aiKnowledge.canSeeTarget && !aiKnowledge.canHearTarget)
            {
                // if cant see or hear lastTargetContactTime timer is counted
                if (lastTargetContactTime == -1f)
                    lastTargetContactTime = Time.time;
                else
                    if (Time.time - lastTargetContactTime > 2)
                    {
                        // Only non-bosses whose data requires sight or hearing forget the target,
                        // after 2 s with neither.
                        aiKnowledge.currentTarget = null;
                    }
            }
            else
            {
                // Any contact resets the loss timer.
                lastTargetContactTime = -1;
            }

            // dont target player while its reforming
            // we override targeting condition. for it to not be dependant of sight/hearing only while reforming, or after hes started falling without an height condition
            if (aiKnowledge.currentTarget == playerCharacter)
            {
                // A reforming player, or one that has fallen more than 6 units from where it left
                // the ground, is dropped and the loss timer is reset.
                if (Character_CustomModule_Player_ReformHandler.instance.getIsReforming || (!__target.onGround && Vector3.Distance(__target.transform.position, __target.getMovementHandler.getEnterAirPoint) > 6))
                {
                    lastTargetContactTime = -1;
                    aiKnowledge.currentTarget = null;
                }
            }
        }
    }

    /// <summary>
    /// Stops Update for the duration. A committed AI also gets the same duration added to its
    /// commitment and action length, so 1 s left with a 3 s freeze becomes 4 s left.
    /// </summary>
    public void FreezeAi(float duration)
    {
        freezeAiTime = Time.time + duration;

        if (isCommited)
        {
            commitTime += duration;
            actionLength += duration;
        }
    }

    #region extra

    /// <summary>
    /// Cooldowns are keyed by intention asset, so passing a running clone returns false.
    /// </summary>
    public bool IsIntentionOnCooldown(Data_AIBehaviour_Intention intention)
    {
        foreach (KeyValuePair<Data_AIBehaviour_Intention, float> kvp in intentionsOnCooldown)
        {
            if (kvp.Key == intention)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Sets current ai target as the current player, if any.
    /// </summary>
    public void SetTargetToPlayer()
    {
        // Goes through the knowledge setter, so the target-change delegate and acquire event fire
        // as usual.
        aiKnowledge.currentTarget = Character_CustomModule_PlayerController.playerCharacter;
    }

    /// <summary>
    /// Intention version of the wakeup call of Animal AP
    /// </summary>
    public void WakeCall()
    {
        // Only an intention whose exact type is Data_AIBehaviour_Intention_TogglePractical is
        // resumed. GetType equality does not match subclasses.
        if (currentIntention != null)
        {
            if (currentIntention.GetType() == typeof(Data_AIBehaviour_Intention_TogglePractical))
            {
                Data_AIBehaviour_Intention_TogglePractical e = (Data_AIBehaviour_Intention_TogglePractical)currentIntention;
                e.Resume();
            }
        }
    }

    /// <summary>
    /// True only while the current intention's exact type is
    /// Data_AIBehaviour_Intention_TogglePractical.
    /// </summary>
    public bool isSleeping
    {
        get
        {
            if (currentIntention != null)
            {
                if (currentIntention.GetType() == typeof(Data_AIBehaviour_Intention_TogglePractical))
                {
                    return true;
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Starts far in the past, so anything measuring time since waking sees a long interval before
    /// the first wake.
    /// </summary>
    float wakeUpTime = -9000f;
    public float getWakeUpTime => wakeUpTime;

    /// <summary>
    /// Stamps the wake time before invoking onWakeEvent, so listeners can read the new value.
    /// </summary>
    public void UpdateWakeUpTime()
    {
        wakeUpTime = Time.time;
        onWakeEvent.Invoke();
    }

    public void BlockLeashing(float duration)
    {
    }

    /// <summary>
    /// Matched by the CustomFlagValue condition on the next state check.
    /// </summary>
    public void IncreaseCustomFlagValue()
    {
        customFlagValue++;
    }

    #endregion
}
