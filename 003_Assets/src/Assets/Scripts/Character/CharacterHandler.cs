/*
 * Runs one character in the scene. It gathers the sibling logic components, then builds its
 * graphic, HP bar and optional movement, dash, climb, regen and custom modules. Other systems call
 * it to execute actions, stun, protect, pull, face, speak or kill. Awake calls SetupCharacter at
 * once for players, bosses and always-calculated characters; the rest are set up later by
 * CheckUpdateLegitimacy, once the main camera gets near. Most of Update, LateUpdate and the
 * getters need didInit to be true, because the animator and graphic handler only exist after
 * setup. Many timers share one convention: -1 means indefinite, and a timestamp in the past means
 * off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Com.LuisPedroFonseca.ProCamera2D;
using EZCameraShake;
using TMPro;

public class CharacterHandler : MonoBehaviour, IAbsorbable
{
    /// <summary>
    /// Exposed read-only through getVisualSeed; nothing else in this class reads it.
    /// </summary>
    [Range(0, 100)]
    [SerializeField] int visualSeed = 0;

    public int getVisualSeed { get { return visualSeed; } }

    /// <summary>
    /// Pairs an index with replacement graphic prefabs. This class only stores the array and hands
    /// it out through getOverridedVisualOptions.
    /// </summary>
    [System.Serializable]
    public struct OverrideVisualOptions
    {
        public int overrideIndex;
        public GameObject[] newGraphicalPrefabs;
    }

    [Tooltip("Overrides the display options on the graphic handler.")]
    [SerializeField] OverrideVisualOptions[] overridedVisualOptions;

    public OverrideVisualOptions[] getOverridedVisualOptions { get { return overridedVisualOptions; } }

    bool isEnabled = false;

    [SerializeField] private Data_Character characterData;
    public Data_Character getCharacterData { get { return characterData; } set { characterData = value; } }

    /// <summary>
    /// Any value other than exactly -1, including 0, replaces the data's onPullableEmission when
    /// SetPullableEmission(true) runs.
    /// </summary>
    [Tooltip("If this is not set to -1, this character will have this emission value on it's material once is pullable.")]
    [SerializeField] float newPullableEmission = -1;

    /// <summary>
    /// SetupCharacter uses newScale as graphicScaleMultiplier when it is above 0; otherwise it
    /// picks a random value between randomScale.x and randomScale.y. For example, with no override
    /// and randomScale (0.9, 1.1), a roll of 1.05 scales graphicCarrier to 1.05 and turns a
    /// characterWidth of 2 into 2.1.
    /// </summary>
    [Tooltip("Set to be bigger than 0 to override this character's common scale.")]
    [SerializeField] float newScale = 0;
    /// <summary>
    /// Stays 1 until SetupCharacter chooses the real multiplier.
    /// </summary>
    float graphicScaleMultiplier = 1;

    #region Rotation

    #region Variables

    [Space]
    [Tooltip("Another way to define the facing direction of this character.")]
    [SerializeField] StartingFacingDirection startingFacingDirection = StartingFacingDirection.Right;

    /// <summary>
    /// The enum values are cast straight to int and used as facingDirection, so Right gives 1 and
    /// Left gives -1.
    /// </summary>
    enum StartingFacingDirection
    {
        Right = 1,
        Left = -1
    }

    [SerializeField] private List<DropTable.Drop> overrideDropTable = new List<DropTable.Drop>();

    /// <summary>
    /// Needs both a nonzero rotation speed and a directional character. When this is false,
    /// SetFacingDirection and SetFacingDirectionInstant return without doing anything, and
    /// UpdateFacingDirectionRotation skips its lerp. For that reason Awake sets the carrier angle
    /// directly when the speed is 0.
    /// </summary>
    bool canRotate
    {
        get
        {
            if (characterData.othersModule.graphicRotationSpeed == 0)
            {
                return false;
            }

            if (!characterData.othersModule.isDirectional)
            {
                return false;
            }

            return true;
        }
    }

    #endregion
    #endregion

    #region Environment Interactions

    [Space]
    [Tooltip("If this not equals to zero, MoveToTarget ai intentions could use this value to decide where to move. \nUse this to spread flying characters around the player.")]
    [SerializeField] Vector3 baseOffset = Vector3.zero;
    public Vector3 getBaseOffset { get { return baseOffset; } }
    [Tooltip("This will set the initial rotation of the character until it finds a target.")]
    [SerializeField] Vector3 initialRotation = Vector3.zero;
    [Tooltip("Used to give baseOffset a random value.")]
    [SerializeField] float baseOffsetDeviation;
    public float getBaseOffsetDeviation { get { return baseOffsetDeviation; } }

    /// <summary>
    /// Switches many branches: players skip AI setup, absorb registration, modifier frames, the HUD
    /// toggle listener and the distance-based pausing, and they get an indefinite stun on death
    /// instead of drops.
    /// </summary>
    [SerializeField] private bool isPlayer = false;
    public bool getIsPlayer { get { return isPlayer; } }

    #endregion

    #region Modules

    /// <summary>
    /// A pool of UI frames. Awake hides every frame, AddNewModifierEffect reuses an inactive one,
    /// and when none is free it clones element 0. Cloning therefore needs at least one frame to be
    /// assigned.
    /// </summary>
    [Space]
    [SerializeField] List<UI_ModifierEffectsHandler_Frame> modifierEffectFrames = new List<UI_ModifierEffectsHandler_Frame>();

    #endregion

    #region Parents

    [SerializeField] private Transform graphicCarrier;
    public Transform getGraphicCarrier { get { return graphicCarrier; } }

    [SerializeField] private Transform uiCarrier;
    public Transform getUiCarrier { get { return uiCarrier; } }

    #endregion

    #region Delegates

    /// <summary>
    /// Fires when character inited and ready.
    /// </summary>
    [Space]
    [Header("Fires when character inited and ready.")]
    public UnityEvent eventOnReady = new UnityEvent();
    /// <summary>
    /// Fires when character is killed.
    /// </summary>
    [Space]
    [Header("Fires when character is killed.")]
    public UnityEvent eventOnDeath = new UnityEvent();
    /// <summary>
    /// Fires when character takes damage.
    /// </summary>
    [Space]
    [Header("Fires when character takes damage.")]
    public UnityEvent eventOnTakeDamage = new UnityEvent();
    /// <summary>
    /// Fires when character ai finds a target.
    /// </summary>
    [Header("Fires when character ai finds a target.")]
    public UnityEvent eventOnTargetAquire = new UnityEvent();
    /// <summary>
    /// Invoked from OnDisable every time the component is disabled, with no didInit check, unlike
    /// eventOnDestroy.
    /// </summary>
    public UnityEvent eventOnDisable = new UnityEvent();
    /// <summary>
    /// Fires when this is destroyed by scene load out.
    /// </summary>
    [Header("Fires when this is destroyed by scene load out.")]
    public UnityEvent eventOnDestroy = new UnityEvent();
    
    #endregion

    #region Prefabs
    #region Chat
    /// <summary>
    /// These three references back the speech bubble. WriteSpeechText shows and sizes it, and
    /// HandleSpeechText fades it in and out each frame.
    /// </summary>
    [Space]
    [SerializeField] TextMeshProUGUI speechText;
    [SerializeField] RectTransform speechBubble;
    [SerializeField] CanvasGroup speechTextCanvasGroup;
    #endregion

    [Space]
    [SerializeField] GameObject actionWarningPrefab;
    /// <summary>
    /// After setup, its orthographicSize comes from characterWidth, and LateUpdate keeps it centred
    /// on the mesh bounds horizontally.
    /// </summary>
    [SerializeField] Projector shadowBlob;

    [Tooltip("If defined, crushed targets will be teleported to this transform's point.")]
    [SerializeField] private Transform crushTeleportPoint;
    /// <summary>
    /// Returns Vector3.zero when no crush point is assigned.
    /// </summary>
    public Vector3 getCrushTeleportPoint { get { if (crushTeleportPoint == null) { return Vector3.zero; } return crushTeleportPoint.position; } }

    [Tooltip("Teleport ShiftMovement intentions will use this array if they are defined so.\nEXAMPLE: Lurker teleports between these points.")]
    [SerializeField] private Transform[] teleportPoints;
    public Transform[] getTeleportPoints { get { return teleportPoints; } }

    [Tooltip("Define 1 special teleport point that the AI will teleport to on a specific teleportation.Example: Master Apprentice teleports outside of the arena using it's specific teleport point.")]
    [SerializeField] private Transform[] specificTeleportPoints;
    public Transform[] getSpecificTeleportPoints { get { return specificTeleportPoints; } }

    [Tooltip("If defined, the parrier of this character will move towards that point.")]
    [SerializeField] private Transform parryPoint;
    public Transform getParryPoint { get { return parryPoint; } }

    /// <summary>
    /// The hp bar width drives every segment and parry-line position calculated in SetupCharacter
    /// and UpdateHPInterface.
    /// </summary>
    [Space]
    [SerializeField] private RectTransform hpBarRectTransform;
    public RectTransform getHpBarRectTransform { get { return hpBarRectTransform; } }
    [SerializeField] private Transform hpBarHuntGraphic;
    /// <summary>
    /// hpParrySegmentLine and the two segment-type RectTransforms act as templates. SetupCharacter
    /// clones them into the bar and then destroys the originals.
    /// </summary>
    [SerializeField] private Transform hpParrySegmentLine;
    [SerializeField] private RectTransform hpParrySegmentHighlighter;
    [SerializeField] private RectTransform hpSegmentType_breaksOnAbsorb;
    [SerializeField] private RectTransform hpSegmentType_absorbImmune;
    /// <summary>
    /// There is one entry per parry point, in parry-point order; the entry stays null for points of
    /// type Normal. Built in SetupCharacter and resized in UpdateHPInterface.
    /// </summary>
    RectTransform[] hpSegments;
    /// <summary>
    /// Holds one line per boundary between parry points, so it has one fewer element than there are
    /// parry points; it stays null when there is only one point.
    /// </summary>
    Transform[] parrySegmentLines;

    #endregion

    #region Logic Handlers

    /// <summary>
    /// Awake fetches delegates, equipment, combat, modifier, AI, rigidbody, collider and syncer
    /// from this GameObject. SetupCharacter instantiates movement, dash, climb and regen only when
    /// the data enables them, so those four can stay null, which is why several wrappers below
    /// check for null.
    /// </summary>
    GlobalParameters globalParameters;
    CharacterMovementHandler movementHandler; public CharacterMovementHandler getMovementHandler { get { return movementHandler; } }
    CharacterDashHandler dashHandler; public CharacterDashHandler getDashHandler { get { return dashHandler; } }
    CharacterRegenHandler regenHandler; public CharacterRegenHandler getRegenHandler { get { return regenHandler; } }
    CharacterClimbHandler climbHandler; public CharacterClimbHandler getClimbHandler { get { return climbHandler; } }
    Character_CustomModule_PassthroughHandler passthroughHandler; public Character_CustomModule_PassthroughHandler getPassthroughHandler { get { return passthroughHandler; } }
    CharacterCombatHandler combatHandler; public CharacterCombatHandler getCombatHandler { get { return combatHandler; } }
    CharacterModifierHandler modifierHandler; public CharacterModifierHandler getModifierHandler { get { return modifierHandler; } }
    CharacterDelegates delegates; public CharacterDelegates getDelegates { get { return delegates; } }
    CharacterEquipmentHandler equipmentHandler; public CharacterEquipmentHandler getEquipmentHandler { get { return equipmentHandler; } }
    public CharacterEquipmentHandler.EquippedItems getEquippedItems { get { return equipmentHandler.getEquippedItems; } }
    CharacterGraphicHandler characterGraphicHandler; public CharacterGraphicHandler getGraphicHandler { get { return characterGraphicHandler; } }
    AIController aiController; public AIController getAiController { get { return aiController; } }
    Rigidbody rigidBody; public Rigidbody getRigidBody { get { return rigidBody; } }
    CapsuleCollider characterCollider; public CapsuleCollider getCharacterCollider { get { return characterCollider; } }
    Syncer syncer; public Syncer getSyncer { get { return syncer; } }
    #endregion

    #region Get API
    public Animator getCharacterAnimator
    {
        // Before setup there is no graphic handler, so this returns null. Methods that call
        // SetFloat or Play on the result (Stun, EndStun, Revive, ExecuteAction) therefore expect
        // setup to have run.
        get
        {
            if(!didInit) {
                return null;
            }

            return characterGraphicHandler.getCharacterAnimator;
        }
    }
    /// <summary>
    /// Matches the exact runtime type only, so a subclass of T is not returned. It returns the
    /// first match in customModules, or null, which is also the result before setup fills the list.
    /// </summary>
    public T getCustomModule<T>() where T : Character_CustomModule
    {
        foreach (var module in customModules)
        {
            if (module.GetType() == typeof(T))
            {
                return (T)module;
            }
        }

        return null;
    }
    /// <summary>
    /// False before setup or when the graphic has no base mesh renderer; getCharacterBounds then
    /// returns an empty Bounds centred at the origin, which UpdateAdditionsPositionBaseOnMesh
    /// treats as "no bounds".
    /// </summary>
    public bool hasBounds { get { return characterGraphicHandler != null && characterGraphicHandler.getBaseMeshRenderer != null;  } }
    public Bounds getCharacterBounds { get { if (!hasBounds) { return new Bounds();  } return characterGraphicHandler. getBaseMeshRenderer.bounds; } }
    public bool HasGraphicSocket(string socket) => characterGraphicHandler.HasGraphicSocket(socket);
    public CharacterGraphicHandler.BodySocket GetGraphicSocket(string socket) => characterGraphicHandler.GetGraphicSocket(socket);
    private Transform GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames socket) { return getGraphicHandler.GetGraphicSocket(socket).getSocketTransform; }
    public List<WeaponGraphicHandler> getCurrentlyEquippedWeaponGraphicHandlers {  get { return equipmentHandler.getCurrentlyEquippedWeaponGraphicHandlers; } }
    public Vector3 getSightPoint { get { return characterGraphicHandler.getSightPoint; } }
    public Data_Item_Equipable_Weapon getCurrentWeaponEquipped { get { return equipmentHandler.getCurrentWeaponData; } }
    public Data_Item_Consumable getCurrentConsumable { get { return equipmentHandler.getCurrentConsumable; } }
    bool isInvincible;
    /// <summary>
    /// Setting it also updates the HUD indicator, but only for the player.
    /// </summary>
    public bool invincible { get { return isInvincible;  } set { isInvincible = value; if(isPlayer) { UI_PlayerHud.instance.ToggleInvincibleIndicator(value); } } }
    /// <summary>
    /// False before setup and while a combat grab holds the character. Kill then starts
    /// WaitingToKill instead of dying on the spot.
    /// </summary>
    bool canKillNormally { get { if (!didInit) { return false; } if (combatHandler.isBeingGrabbed) { return false; } return true; } }
    bool isWaitingToKill;
    /// <summary>
    /// True for 0.4 s after StopHitting actually cut off a weapon that was mid-hit. The -9000 start
    /// value and the -1 written by ClearStoppedHittingFlag both make Time.time minus the stamp at
    /// least 1, so the result is false.
    /// </summary>
    public bool recentlyForcedStopHittingTime { get { if (Time.time - forcedStopHittingTime < 0.4f) { return true;  } return false; } }
    float forcedStopHittingTime = -9000;
    /// <summary>
    /// Checked in this order: a player while the level manager is moving to a new position gives
    /// false, alwaysCalculate gives true, any other player gives true, and everyone else uses the
    /// distance-driven needsCalculation flag.
    /// </summary>
    public bool isNeedingCalculation { get { if (isPlayer && LevelManager.instance.getIsMovingToNewPosition) { return false; } if (alwaysCalculate) { return true; } if (isPlayer) { return true; } return needsCalculation; } }
    bool _needsCalculation = true;
    /// <summary>
    /// Does nothing when the value does not change, and before setup it only stores the flag. After
    /// setup, switching to false makes the rigidbody kinematic and sets the animator speed to 0,
    /// and it records each of these only if it actually changed it. Switching to true undoes just
    /// the recorded changes, so a rigidbody that was already kinematic stays kinematic when the
    /// character resumes.
    /// </summary>
    bool needsCalculation { get { return _needsCalculation; } set { if (value == _needsCalculation) { return; } if (didInit) { if (value) { if (needsCalculation_didDisableRigidbody) { needsCalculation_didDisableRigidbody = false; rigidBody.isKinematic = false; } if (needsCalculation_didFreezeAnimator) { needsCalculation_didFreezeAnimator = false; getCharacterAnimator.speed = 1; } } else { if (!rigidBody.isKinematic) { needsCalculation_didDisableRigidbody = true; rigidBody.isKinematic = true; } if (getCharacterAnimator.speed != 0) { needsCalculation_didFreezeAnimator = true; getCharacterAnimator.speed = 0; } } } _needsCalculation = value; } }
    public float getWeaponReachRange { get { return equipmentHandler.getWeaponReachRange; } }
    public float getGraphicScaleMultiplier { get { return graphicScaleMultiplier; } }
    [Space]
    [SerializeField]
    [Tooltip("If unchecked, this character can not die by any means.\n Use this for scripted deaths.")]
    public bool canDie = true;
    float deathTime;
    public float getDeathTime { get { return deathTime; } }
    /// <summary>
    /// This class never adds to this list; it hands it out by reference through
    /// getWeaponHittedCharacters.
    /// </summary>
    List<CharacterHandler> weaponHittedCharacters = new List<CharacterHandler>();
    List<CharacterHandler> lastWeaponHittedCharacters = new List<CharacterHandler>();
    public System.Collections.Generic.List<CharacterHandler> getWeaponHittedCharacters { get { return weaponHittedCharacters; } }
    /// <summary>
    /// Holds 1 for right, -1 for left and 0 for forward (set by FaceForward). getFacingDirection
    /// reports 0 for non-directional characters whatever this field holds.
    /// </summary>
    private int facingDirection = 1;
    public int getFacingDirection { get { if (!characterData.othersModule.isDirectional) { return 0; } return facingDirection; } }
    /// <summary>
    /// protectionTime of -1 means indefinite protection; otherwise protection lasts until that
    /// timestamp. The -9000 start value and RemoveProtection's 0 both lie in the past.
    /// </summary>
    public bool isProtected { get { if (protectionTime == -1) { return true; } if (Time.time < protectionTime) { return true; } return false; } }
    bool recoilsFromProtection = true;
    /// <summary>
    /// True for indefinite protection or when recoilsFromProtection is set; otherwise true only
    /// while more than 0.36 s of protection remains. For example, with protection until t=10.5, at
    /// t=10.0 it gives 10.36 &lt; 10.5, which is true, and at t=10.2 it gives 10.56, which is
    /// false.
    /// </summary>
    public bool getRecoilsFromProtection { get { if(protectionTime == -1 || recoilsFromProtection) { return true; } if(Time.time + 0.36f < protectionTime) { return true; } return false; } }
    float protectionTime = -9000;
    public bool getImpenetrableProtection { get { if (!isProtected) { return false; } return impenetrableProtection;  } }
    bool impenetrableProtection = false;// Getting damaged always recoil.
    float removedAbsorbProtectionTime = -9000;// Character is absorb immmune for that period.
    /// <summary>
    /// Remembers the last priority boost given by RemoveAbsorbProtection so ResumeAbsorbProtection
    /// can subtract it again.
    /// </summary>
    int timedPullPriorityChangeAmount = 0;
    public CharacterHandler getLastHitterCharacter { get { return combatHandler.getLastHitterCharacter; } }
    public Vector3 getLastHitTakenSwingAngle { get { return combatHandler.getLastHitTakenSwingAngle; } }
    public bool lastHitTakenIsHeavy { get { return combatHandler.getLastHitTakenIsHeavy; } }
    public bool didGetDamageOnAir { get { return combatHandler.didGetDamageOnAir; } }

    Gameplay_HitablePoint[] _characterHitablePoints;
    public Gameplay_HitablePoint[] characterHitablePoints { get { return _characterHitablePoints; } set { _characterHitablePoints = value; } }

    /// <summary>
    /// stunEndTime of -1 marks an indefinite stun. EndStun writes the current time, so the
    /// remaining duration drops to 0.
    /// </summary>
    bool isStunned; float stunEndTime;
    /// <summary>
    /// Does not read isStunned. A remaining duration that is positive or -1 counts as stunned, and
    /// so does damage taken in the air unless the data gives unbreakable poise. Right after EndStun
    /// the duration is 0, so the result is false unless that airborne condition holds.
    /// </summary>
    public bool getIsStunned { get { if(getStunDuration == -1 || getStunDuration > 0) { return true;  } if(didGetDamageOnAir && !characterData.combatModule.unbreakablePoise) { return true;  } return false; } }
    public float getStunDuration { get { if(stunEndTime == -1) { return -1; } return Mathf.Max(stunEndTime - Time.time, 0); } }
    /// <summary>
    /// Written by UpdateHPInterface. It can sit slightly above the real hit points, because values
    /// just past a parry-point boundary are raised to a minimum display level.
    /// </summary>
    float displayedHpAmount;
    public float getDisplayedHpAmount { get { return displayedHpAmount; } }
    /// <summary>
    /// The value that Update moves the animator's "Special Phase" float toward.
    /// </summary>
    float targetSpecialPhase;
    public float getAnimatorSpecialPhase { get { return targetSpecialPhase; } }
    #region Functions
    float lastLargeCharacterPassthroughIgnoringCheck;
    /// <summary>
    /// Only characters whose data does not interact with passthrough grounds run this, and at most
    /// once every 4 s. It finds "Passthrough Ground" colliders within 40 units and tells physics to
    /// ignore collisions between them and the capsule. The repeated scan catches platforms that
    /// have come into range; pairs already ignored are just set again.
    /// </summary>
    void PassthroughIgnoring()
    {
        if(characterData.movementModule.interactingWithPassthroughGrounds) {
            return;
        }

        if(Time.time - lastLargeCharacterPassthroughIgnoringCheck < 4) {
            return;
        }
        lastLargeCharacterPassthroughIgnoringCheck = Time.time;

        Collider[] colls = Physics.OverlapSphere(transform.position, 40, 1 << LayerMask.NameToLayer("Passthrough Ground"));
        foreach (Collider col in colls)
        {
            Physics.IgnoreCollision(characterCollider, col);
        }
    }
    // Is hard stun determines if the character is in a non-interruptable stun state. This will make most AI intentions to gain commit time. 
    // A general example of a hard stun might be a character taking a hit. And a soft- stun would be from stunning an enemy with a distract.
    bool isHardStun;
    /// <summary>
    /// Returns false unless a stun is active. Damage taken in the air while still airborne and
    /// stunned counts as hard, and so does being dead. Otherwise the flag from the last Stun or
    /// EndStun decides.
    /// </summary>
    public bool getIsHardStun
    {
        get
        {
            if (!isStunned) {
                return false;
            }

            if (!onGround && didGetDamageOnAir && getIsStunned) {
                return true;
            }

            if(!isAlive) {
                return true;
            }
            return isHardStun;
        }
    }
    /// <summary>
    /// Works as a counter. Setting canControl to false adds 1 and setting it to true subtracts 1,
    /// so each caller has to pair its calls. For example, two systems set false and the count is 2;
    /// one of them sets true and the count is 1, so control is still withheld. The getter also
    /// needs the character to be unstunned and alive.
    /// </summary>
    int controlHinders;
    public bool canControl
    {
        get
        {
            if (isStunned)
            {
                return false;
            }

            if (!getIsAlive) {
                return false;
            }

            if (controlHinders <= 0)
            {
                return true;
            }
            return false;
        }
        set { controlHinders += (value ? -1 : 1); }
    }
    /// <summary>
    /// Exposes the raw hinder count that canControl reads.
    /// </summary>
    public int asdasdas { get { return controlHinders; } }
    /// <summary>
    /// The movement wrappers return neutral values without a movement module. onGround reports true
    /// in that case, so branches meant only for airborne characters never run for them.
    /// </summary>
    public int moveOrderDirection { get { if (movementHandler == null) { return 0; } return movementHandler.moveOrderDirection; } set { if (movementHandler == null) { return; } movementHandler.moveOrderDirection = value; } }
    public int moveOrderHeight { get { if (movementHandler == null) { return 0; } return movementHandler.moveOrderHeight; } set { if (movementHandler == null) { return; } movementHandler.moveOrderHeight = value; } }
    public bool onGround { get { if(movementHandler == null) { return true; } return movementHandler.getOnGround; } }

    #endregion

    #endregion

    #region Actions

    Data_Character_Action currentAction;
    /// <summary>
    /// An action expires by time. Once currentActionEndTime has passed this returns null, even
    /// though the currentAction field still holds the last action.
    /// </summary>
    public Data_Character_Action getCurrentCharacterAction { get { if (Time.time > currentActionEndTime) { return null; } return currentAction; } }
    float currentActionEndTime;
    public float getCurrentActionEndTime { get { return currentActionEndTime; } }
    bool currentActionIsWeaponAction;
    /// <summary>
    /// Returns false once the action has expired, whatever flag ExecuteAction last stored.
    /// </summary>
    public bool getCurrentActionIsWeaponAction { get { if (getCurrentCharacterAction == null) { return false;  } return currentActionIsWeaponAction; } }

    /// <summary>
    /// Set by DisableOnReady when it is called before setup; SetupCharacter then deactivates the
    /// object at its end.
    /// </summary>
    bool disableOnReady = false;
    #endregion

    #region Public Variables

    [Tooltip("Leave this unchecked by default so the character wont calculate unnessesary things.")]
    [SerializeField] bool alwaysCalculate;
    [Tooltip("An addition to this transform's name.")]
    [SerializeField] string nameSuffix;

    /// <summary>
    /// Boss Characters do the following things:
    /// *Wont display the character ui.
    /// *Gain more focus from the camera.
    /// *Init instantly on load. *Cant take fall damage.*
    /// EXAMPLES:Evakrul, Raintrash, Caos etc...
    /// </summary>
    [Tooltip("Boss Characters do the following things:\n *Wont display the character ui.\n *Gain more focus from the camera.\n *Init instantly on load. *Cant take fall damage.*")]
    [SerializeField] bool isBoss;
    public bool getIsBoss { get { return isBoss; } }
    [Tooltip("Play the slow motion on boss death?")]
    [SerializeField] public bool playKillCinematicOnDeath = true;
    [SerializeField]
    [Tooltip("If checked, this character with not respawn if it was killed by a parry.")]
    public bool singleParryDeath;
    /// <summary>
    /// Unlocked from FireReadyEvent when the syncer's "Death Count" flag is above 0, and again when
    /// Kill runs.
    /// </summary>
    [SerializeField] Data_Achievement defeatAchievement;
    #endregion

    #region Private Variables
    public float getLastAnimationEventTime { get { return lastImportantAnimationEventTime; } }
    public bool isKnockedDown { get { return combatHandler.isKnockedDown; } }

    /// <summary>
    /// Blocks a second invocation of eventOnReady, since Awake may call FireReadyEvent directly or
    /// register it with the syncer.
    /// </summary>
    bool didFireReadyEvent = false;

    #endregion

    #region Action Execution
    bool isPractical = true;
    /// <summary>
    /// A dead character reports false here whatever the flag holds; TogglePractical changes the
    /// flag.
    /// </summary>
    public bool getIsPractial { get { if (!isAlive) { return false; } return isPractical; } }
    float lastImportantAnimationEventTime;
    /// <summary>
    /// Options read by ExecuteAction. None matches no check there.
    /// </summary>
    public enum ActionExecutionParameters { FaceTarget, FaceTargetInstant, CanInterruptCurrentAction, DontCleanWeapon, HideWeapon, IgnoreLossOfControl, WeaponAction, None}
    /// <summary>
    /// Holds single-use simple animation events already fired while airborne; OnLand clears it
    /// through ClearDisabledEventsUntilLand.
    /// </summary>
    List<Data_AnimationEvent_Simple> disabledUntilLanding = new List<Data_AnimationEvent_Simple>();
    #endregion

    #region Private Variables
    public bool getIsDashing { get { if(dashHandler == null) { return false;  } return dashHandler.getIsDashing; } }
    public float getLastDashTime { get { if(dashHandler == null) { return 0;  } return dashHandler.getLastDashTime; } }

    /// <summary>
    /// True when any of the three climb sources reports climbing: a ladder on the movement handler,
    /// the passthrough module or the climb handler.
    /// </summary>
    public bool getIsClimbing
    {
        get
        {
            if (movementHandler != null && movementHandler.currentLadder != null)
            {
                return true;
            }

            if (passthroughHandler != null && passthroughHandler.isClimbing)
            {
                return true;
            }

            if (climbHandler != null && climbHandler.isClimbing)
            {
                return true;
            }

            return false;
        }
    }
    bool isAlive = true; public bool getIsAlive { get { return isAlive; } }
    /// <summary>
    /// -1 means no check has run yet. The first check schedules the next one at a random offset of
    /// 0 to 0.25 s, and later checks every 0.25 s.
    /// </summary>
    private float checkUpdateLegitimacy_nextUpdateTime = -1;

    /// <summary>
    /// Returns true for indefinite hyperarmor (-1), for an AI whose controller asks for hyperarmor
    /// until its intention ends, or while the timed duration lasts. Non-player characters need an
    /// aiController for this getter.
    /// </summary>
    public bool hasHyperarmor { get { if (hyperarmorDuration == -1) { return true; } if(!isPlayer && aiController.getHyperarmorUntilIntention) { return true;  } if (Time.time < hyperarmorDuration) { return true; } return false; } }
    /// <summary>
    /// Poise regeneration is paused until this time; OnTakingPoiseDamage pushes it forward.
    /// </summary>
    float disablePoiseRegenUntilTime;
    float hyperarmorDuration = 0;

    /// <summary>
    /// Starts at 1, so the UI is visible. Every ToggleUI call adds or subtracts one, and the UI
    /// shows only while the count is above 0.
    /// </summary>
    int uiTogglesCount = 1;
    /// <summary>
    /// -1 means no speech bubble is active; otherwise it is the time the fade-out starts.
    /// </summary>
    float exitSpeechTextTime = -1;
    #endregion

    public bool didInit { get { return _didInit; } }
    private bool _didInit;

    #region Origins
    /// <summary>
    /// Keeps the serialized asset after SetupCharacter replaces characterData with a runtime copy.
    /// </summary>
    Data_Character originalData; public Data_Character getOriginalData { get { return originalData; } }
    bool _blockAutoRotation; public bool blockAutoRotation { get { return _blockAutoRotation; } set { _blockAutoRotation = value; } }
    /// <summary>
    /// Recorded once in Awake, before any movement happens.
    /// </summary>
    Vector3 originalCharacterPosition = Vector3.zero;
    public Vector3 getOriginalCharacterPosition { get { return originalCharacterPosition; } }
    #endregion

    #region Pull

    [SerializeField]
    [Tooltip("Constrain Z axis to 0.")]
    public bool constrainZ = true;
    [SerializeField]
    [Tooltip("If checked, transform position and rotation will be updated by the gizmos.")]
    public bool autoUpdateTransform = true;

    /// <summary>
    /// Set to this transform at the end of SetupCharacter, so it is null before setup.
    /// </summary>
    Transform absorbableTransform;
    [SerializeField] private Renderer absorbableRenderer;
    [SerializeField] GameObject[] absorbableAdditionals;

    [SerializeField] GameObject onAbsorbableTargetableGraphic;
    /// <summary>
    /// Taken from the graphic handler, or from this transform when the graphic has none. It is only
    /// assigned during setup, so GetAbsorbableMarkerOffset needs setup to have run.
    /// </summary>
    Transform pullPoint;
    public Transform GetAbsorbableTransform { get => absorbableTransform; }
    public Material GetAbsorbableMaterial { get => absorbableRenderer.material; }
    public GameObject[] GetAbsorbableAdditionals { get => absorbableAdditionals; }

    public GameObject OnAbsorbableTargetableGraphic { get => onAbsorbableTargetableGraphic; }
    public MarkerType GetMarkerType { get => MarkerType.Graphical; }

    /// <summary>
    /// Dead characters and the player can never be absorbed; everyone else follows the data's
    /// canBePulled.
    /// </summary>
    public bool IsAbsorbEnabled { get { if(!isAlive || isPlayer) { return false;  } return characterData.combatModule.canBePulled; } }

    /// <summary>
    /// The getter reports false while a RemoveAbsorbProtection window is open, and forever when
    /// that time is -1; otherwise it returns the data's isPullProtected. For example, after
    /// RemoveAbsorbProtection(2) at t=5, the getter is false until t=7. The setter writes into
    /// characterData, which after setup is the runtime copy.
    /// </summary>
    public bool IsAbsorbProtected
    {
        get { if (removedAbsorbProtectionTime == -1 || Time.time < removedAbsorbProtectionTime) { return false; } return characterData.combatModule.isPullProtected; }
        set { characterData.combatModule.isPullProtected = value; }
    }

    /// <summary>
    /// Turning it on also plays the pullable hint effect; turning it off only resets the emission.
    /// </summary>
    public void SetPullableEmission(bool isPullable)
    {
        if (isPullable)
        {
            characterGraphicHandler.SetPullableEmission(newPullableEmission != -1 ? newPullableEmission : characterData.combatModule.onPullableEmission);
            EffectHandler.instance.PlayHintEffect(this, EffectHandler.HintEffect.Pullable);
        }
        else
        {
            characterGraphicHandler.ResetPullableEmission();
        }
    }
    /// <summary>
    /// Scales the base mesh's bounds extent by pullMarkerSize, or uses pullMarkerSize alone without
    /// a mesh. For example, extents (1, 2, 0) have a magnitude of about 2.24, and with a size of
    /// 0.5 that gives a radius of about 1.12.
    /// </summary>
    float IAbsorbable.GetAbsorbableRadius { get { if (characterGraphicHandler.getBaseMeshRenderer != null) { return characterGraphicHandler.getBaseMeshRenderer.bounds.extents.magnitude * characterData.othersModule.pullMarkerSize;  } return characterData.othersModule.pullMarkerSize; } }

    public AbsorbableLockedDirection GetAbsorbableLockedDirection => AbsorbableLockedDirection.None;
    public float GetAbsorbableLockedAngle => 45;
    /// <summary>
    /// Starts at 15 and changes only through RemoveAbsorbProtection and ResumeAbsorbProtection.
    /// </summary>
    int pullPriority = 15;
    public int GetAbsorbablePriority { get { return pullPriority; } }
    public float AbsorbableEmissionMultiplier { get; set; }

    public Vector3 GetAbsorbableMarkerOffset { get { return pullPoint.position - transform.position; } }
    #endregion

    #region Modules
    /// <summary>
    /// Filled with instantiated copies of the data's custom modules during SetupCharacter and empty
    /// before it, so the module loops do nothing for characters not yet set up.
    /// </summary>
    private List<Character_CustomModule> customModules = new List<Character_CustomModule>();
    #endregion

    void Awake()
    {
        // An object without character data is destroyed right away, and Awake stops there.
        if (characterData == null)
        {
            DestroyImmediate(gameObject);
            return;
        }

        // Get references.
        delegates = GetComponent<CharacterDelegates>();
        equipmentHandler = GetComponent<CharacterEquipmentHandler>();
        combatHandler = GetComponent<CharacterCombatHandler>();
        modifierHandler = GetComponent<CharacterModifierHandler>();
        aiController = GetComponent<AIController>();
        rigidBody = GetComponent<Rigidbody>();
        characterCollider = GetComponent<CapsuleCollider>();
        globalParameters = GlobalParameters.instance;
        syncer = GetComponent<Syncer>();

        // Fires the ready event now if the syncer has already loaded; otherwise it registers
        // FireReadyEvent to run when the syncer is ready.
        if(syncer.getIsLoaded) {
            FireReadyEvent();
        } else {
            syncer.OnSyncerReady(FireReadyEvent);
        }

        // Only regular enemies show modifier frames, so only they listen to timed modifier
        // changes.
        if (!isBoss && !isPlayer) {
            modifierHandler.delegate_timedModifierEffectAdded += AddNewModifierEffect;
            modifierHandler.delegate_timedModifierEffectRefreshed += RefreshExistingModifierEffect;
            modifierHandler.delegate_timedModifierEffectRemoved += RemoveModifierEffect;
        }

        // Deactivate Modifier Effect Frames.
        foreach (var frame in modifierEffectFrames) {
            frame.gameObject.SetActive(false);
        }

        // Start as kinematic until setting things up.
        if (!rigidBody.isKinematic)
        {
            needsCalculation_didDisableRigidbody = true;
            rigidBody.isKinematic = true;
        }

        // Define the facing direction for directional characters.
        if (characterData.othersModule.graphicRotationSpeed == 0)
        {
            int sign = Mathf.Clamp((int)startingFacingDirection, -1, 1);
            facingDirection = sign;
            graphicCarrier.localEulerAngles = Vector3.up * ((sign == 1 ? 0 : sign == -1 ? 180 : 90) + characterData.othersModule.rotationOffset * sign);
        }
        else
        {
            SetFacingDirectionInstant((int)startingFacingDirection);
        }

        if (characterData != null)
        {
            // Players, always-calculated characters and bosses are set up right away; the rest
            // wait for CheckUpdateLegitimacy.
            if (isPlayer || alwaysCalculate || isBoss)
            {
                SetupCharacter();
            }
        }

        // Define original position.
        originalCharacterPosition = transform.position;

        // Setup delegate listeners.
        delegates.delegate_combat_onPoiseDamage += OnTakingPoiseDamage;

        // Listen to Hud Toggle events.
        if (!isPlayer && !isBoss)
        {
            // Only regular enemies follow the global HUD toggle, through ToggleUI.
            GUIHandler.instance.delegate_OnHudToggle += ToggleUI;
        }

        // Only a nonzero initialRotation starts the coroutine that holds the pose until the AI
        // finds a target.
        if (initialRotation != Vector3.zero) {
            StartCoroutine(InitialRotationHandler());
        }
    }

    void FireReadyEvent()
    {
        if(didFireReadyEvent) {
            return;
        }

        // The achievement check comes before the disabled check, so a character the syncer marks
        // as disabled can still unlock its defeat achievement here.
        if (syncer.GetFlagValue("Death Count") > 0 && defeatAchievement != null)
        {
            defeatAchievement.UnlockAchievement();
        }

        // A disabled character returns before the flag is set, so eventOnReady is not invoked for
        // it.
        if (syncer.getIsDisabled)
        {
            return;
        }

        didFireReadyEvent = true;
        eventOnReady.Invoke();
    }

    void Update()
    {
        // Runs before the didInit check because this call is what triggers setup for characters
        // set up lazily.
        CheckUpdateLegitimacy();

        if (!didInit)
        {
            return;
        }

        // Speech, persistent module updates and modifier frames keep running during hit freeze;
        // everything after the hit-freeze check pauses while it lasts.
        HandleSpeechText();

        PresistantUpdateCustomModules();

        UpdateModifierEffectFrames();

        if (combatHandler.isHitFrozen) {
            return;
        }

        // Moves the animator float toward the target at targetSpecialPhaseTransitionSpeed units
        // per second. For example, going from 0 to 1 at speed 1 takes 1 s, and at speed 4 it takes
        // 0.25 s.
        if (targetSpecialPhase != getCharacterAnimator.GetFloat("Special Phase"))
        {
            getCharacterAnimator.SetFloat("Special Phase", Mathf.MoveTowards(getCharacterAnimator.GetFloat("Special Phase"), targetSpecialPhase, targetSpecialPhaseTransitionSpeed * Time.deltaTime));
        }

        // A timed stun ends once its time has passed. If it came from damage taken in the air, it
        // is held until the character is on the ground.
        if (stunEndTime != -1 && isStunned)
        {
            if (Time.time > stunEndTime)
            {
                if (!didGetDamageOnAir || (didGetDamageOnAir && onGround))
                {
                    EndStun();
                }
            }
        }

        UpdateFacingDirectionRotation();

        UpdateCustomModules();

        PassthroughIgnoring();

        HandlePoiseRegeneration();

        UpdateAttachedAudioSources();
    }

    /// <summary>
    /// Runs after Update so the bounds used for the UI and shadow reflect this frame, then stores
    /// the position that UpdateAttachedAudioSources compares against next frame.
    /// </summary>
    void LateUpdate()
    {
        if (!didInit)
        {
            return;
        }

        UpdateAdditionsPositionBaseOnMesh();
        ConstrainZPosition();

        lastFramePosition = transform.position;
    }

    void OnDestroy()
    {
        // Custom modules are told about destruction even when setup never ran, but the list is
        // empty in that case.
        foreach (var module in customModules)
        {
            module.OnDestroy();
        }

        // Destroy notifications go out only for characters that finished setup.
        if(didInit) {
            delegates.delegate_onDestroy?.Invoke();
            eventOnDestroy.Invoke();
        }
    }

    void OnDisable()
    {
        eventOnDisable.Invoke();
    }

    /// <summary>
    /// Regular per-frame module update; it is skipped while hit-frozen, unlike the persistent pass
    /// below.
    /// </summary>
    void UpdateCustomModules()
    {
        if (customModules.Count == 0)
        {
            return;
        }

        foreach (var module in customModules)
        {
            module.Update();
        }
    }

    void PresistantUpdateCustomModules() {
        if (customModules.Count == 0)
        {
            return;
        }

        foreach (var module in customModules)
        {
            module.PersistentUpdate();
        }
    }

    /// <summary>
    /// Regeneration waits until the delay set by the last poise damage has passed, then adds
    /// poiseRegenSpeed per second while below the maximum. For example, with a delay of 1.5 s, a
    /// hit at t=10 blocks regeneration until t=11.5.
    /// </summary>
    void HandlePoiseRegeneration()
    {
        if (Time.time < disablePoiseRegenUntilTime)
        {
            return;
        }

        if (characterData.currentPoisePoints >= characterData.maximumPoisePoints)
        {
            return;
        }

        characterData.currentPoisePoints += characterData.combatModule.poiseRegenSpeed * Time.deltaTime;
    }

    /// <summary>
    /// Each poise hit restarts the regeneration delay from now.
    /// </summary>
    void OnTakingPoiseDamage() {
        disablePoiseRegenUntilTime = Time.time + characterData.combatModule.poiseRegenDelay;
    }

    /// <summary>
    /// Reads the currentAction field rather than the time-checked getter, so the last executed
    /// action sets the freeze even after it has expired. The enum value is cast to int and
    /// multiplied by 0.014, so a value of 10 gives 0.14 s of hit freeze.
    /// </summary>
    public void DidHitWithWeapon(CharacterHandler targetCharacter)
    {
        if (currentAction == null)
        {
            return;
        }

        float freezeDuration = (int)currentAction.getWeaponHitFreeze * 0.01f * 1.4f;
        combatHandler.HitFreeze(freezeDuration);
    }

    #region Overrides
    // Simply tells the combat handler to take one hit of very basic magnitudes.
    public void TakeSimpleHit() { TakeHit(new HitParameters(new HitParametersConstructorArg[] { new HitParametersConstructorArg(HitParametersConstructorEnum.HitPower, 1) })); }

    // Tells the combat handler to process a new hit to take damages/focus things.
    public void TakeHit(HitParameters hitParameters) { combatHandler.TakeHit(hitParameters, false); }
    /// <summary>
    /// Healing is handled by the combat handler, with the flash on by default.
    /// </summary>
    public void TakeHeal(float healAmount, bool playingFlash = true) { combatHandler.TakeHeal(healAmount, playingFlash); }

    #region Parry Point
    public float getTotalHpSegments
    {
        get
        {
            // Sums the parry points' hp values. These act as relative weights, not hit points; for
            // example, values 2, 1 and 1 give a total of 4.
            float totalValue = 0f;
            for (int i = 0; i < characterData.combatModule.getParryPointData.Length; i++)
            {
                totalValue += characterData.combatModule.getParryPointData[i].getHpValue;
            }

            return totalValue;
        }
    }

    /// <summary>
    /// Returns the opoint that coresponds to the current amount of hp.
    /// </summary>
    /// <returns></returns>
    public Data_Character.CombatModule.ParryPointData.PointType getCurrentHpSegmentType
    {
        get
        {
            // Walks down from full health, subtracting each point's share and returning the first
            // point whose lower edge the current percentage reaches. With weights 2, 1, 1, 60% hp
            // gives a first edge of 0.5, so point 0 is returned; 40% hp passes 0.5 and reaches
            // 0.25, so point 1 is returned. Normal is returned only if no edge is reached.
            float percent = characterData.currentHitPoints / characterData.maximumHitPoints;
            float totalSegments = getTotalHpSegments;
            float currentValue = 1f;
            for (int i = 0; i < characterData.combatModule.getParryPointData.Length; i++)
            {
                float value = characterData.combatModule.getParryPointData[i].getHpValue / totalSegments;
                currentValue -= value;
                if (percent >= currentValue)
                {
                    return characterData.combatModule.getParryPointData[i].getPointType;
                }
            }

            return Data_Character.CombatModule.ParryPointData.PointType.Normal;
        }
    }
    #endregion

    /// <summary>
    /// Does nothing without a movement module; otherwise all flags go to the movement handler's
    /// pull.
    /// </summary>
    public void PullPosition(Vector3 pullPosition, bool isPersistant = true, bool allowInversing = false, bool canPullAirborne = false, bool ignorePullImmunity = false, float speedMultiplier = 1f)
    {
        if (movementHandler == null)
        {
            return;
        }
        movementHandler.PullCharacter(pullPosition, isPersistant, allowInversing, canPullAirborne, ignorePullImmunity, speedMultiplier);
    }

    /// <summary>
    /// Stun() is an indefinite, absolute, hard stun; Stun(d) and Stun(d, absolute) pass hardStun
    /// true.
    /// </summary>
    public void Stun() { Stun(-1); }
    public void Stun(float duration) { Stun(duration, true); }
    public void Stun(float duration, bool absolute) { Stun(duration, absolute, true); }
    /// <summary>
    /// Rejects infinity. Duration -1 makes the stun indefinite. A non-absolute stun never replaces
    /// an indefinite stun and never shortens a longer one: stunned until t=5, a call at t=3 with
    /// duration 1 is ignored, but duration 3 extends it to t=6. isHardStun is assigned before that
    /// check, so an ignored call still changes it.
    /// </summary>
    public void Stun(float duration, bool absolute = false, bool hardStun = true)
    {
        if (duration == Mathf.Infinity)
        {
            Debug.LogError("You have tried to stun " + transform.name + " for infinity. Check your math.");
            return;
        }

        isHardStun = hardStun;
        if (duration == -1)
        {
            stunEndTime = -1;
            isStunned = true;
        }
        else
        {
            if (!absolute)
            {
                if(stunEndTime == -1 || isStunned &&
                    stunEndTime > Time.time + duration) {
                    return;
                }
            }

            stunEndTime = Time.time + duration;
            isStunned = true;
        }

        // An absolute hard stun also cuts the current action short so it cannot outlast the stun.
        // For example, an action ending at t=8 with Stun(1, true) at t=5 now ends at t=6.
        if (hardStun && absolute && currentActionEndTime > Time.time + duration)
        {
            currentActionEndTime = Time.time + duration;
        }

        StopHitting();

        getCharacterAnimator.SetBool("Is Busy", true);
        getCharacterAnimator.ResetTrigger("AnyState_Movement");

        // An AI commit time of -1 is left alone; otherwise it takes the stun duration, and the
        // current intention is finished either way.
        if (!isPlayer && aiController.commitTime != -1)
        {
            aiController.commitTime = duration;
        }

        aiController.FinishCurrentIntention();

        getEquipmentHandler.CleanCurrentConsumableGraphic();
    }

    public void EndStun()
    {
        // EndStun resets isHardStun to true for the next stun, and writing the current time into
        // stunEndTime makes getStunDuration return 0. Ending an indefinite stun also zeroes the AI
        // commit time.
        getCharacterAnimator.SetBool("Is Busy", false);
        isStunned = false;
        isHardStun = true;
        if (!isPlayer && stunEndTime == -1)
        {
            aiController.commitTime = 0;
        }
        stunEndTime = Time.time;
    }

    /// <summary>
    /// Restores full hp and the "Character" tag and returns the animator to Idle. It resets the
    /// fall start height so the revive position does not count as a fall.
    /// </summary>
    public void Revive()
    {
        isAlive = true;
        EndStun();

        characterData.currentHitPoints = characterData.maximumHitPoints;
        gameObject.tag = "Character";

        getCharacterAnimator.Play("Idle");
        getCharacterAnimator.SetFloat("On Ground", 1);

        if (getCurrentWeaponEquipped != null)
        {
            getCharacterAnimator.SetFloat("Weapon Phase", (int)getCurrentWeaponEquipped.weaponPhase);
        }

        if(movementHandler != null) {
            movementHandler.ResetFallStartHeight();
        }
    }

    /// <summary>
    /// Polls every frame until the grab ends and setup is done, then retries Kill. isWaitingToKill
    /// stops Kill from starting a second waiter meanwhile.
    /// </summary>
    IEnumerator WaitingToKill()
    {
        isWaitingToKill = true;
        while (!canKillNormally)
        {
            yield return null;
        }
        isWaitingToKill = false;
        Kill();
    }

    public void Kill() { Kill(false, false); }
    /// <summary>
    /// The guards run in order: characters that cannot die, a pending deferred kill, invincibility
    /// without penetration (hp is set to 1 and it stops), already dead, then deferral while a kill
    /// is not yet allowed.
    /// </summary>
    public void Kill(bool penetratingInvincibility = false, bool fastDeath = false)
    {
        if (!canDie)
        {
            return;
        }

        if(isWaitingToKill) {
            return;
        }

        if(!penetratingInvincibility && isInvincible) {
            characterData.currentHitPoints = 1;
            return;
        }

        if(!getIsAlive) {
            return;
        }

        if (!canKillNormally)
        {
            StartCoroutine(WaitingToKill());
            return;
        }

        if(isBoss) {
            SyncHandler.getGeneralData.engagedWithBoss = false;
        }

        deathTime = Time.time;

        // Marks the character dead early, so any Kill call coming back from the death delegates
        // and events below returns at the getIsAlive check.
        FlagAsDead();

        StopAllAudioSources();

        // Play Death Sound
        if(characterData.soundModule.death != null) {
            EffectHandler.PlayCommonSoundEffectAtPosition(transform.position, characterData.soundModule.death, null);
        }

        // For non-boss families, a parry kill raises the family's absorb count and any other kill
        // exposes the family.
        if (characterData.family != null && !characterData.family.getIsBoss)
        {
            if(combatHandler.lastDamageWasFromParry)
            {
                PlayerData_Hunt.instance.IncreaseAbsorbCount(characterData.family);
            }
            else
            {
                PlayerData_Hunt.instance.ExposeFamily(characterData.family);
            }
        }

        // A parry kill of a singleParryDeath character sets the syncer's "Disabled" flag. Parry
        // kills also grant the parry ardor bonus instead of the normal one.
        if (combatHandler.lastDamageWasFromParry)
        {
            if (singleParryDeath)
            {
                syncer.SetFlagValue("Disabled", 1);
            }
            Character_CustomModule_PlayerAttributesHandler.instance.ardor += Character_CustomModule_PlayerAttributesHandler.instance.getArdorGain_kill_parry;
        }
        else
        {
            Character_CustomModule_PlayerAttributesHandler.instance.ardor += Character_CustomModule_PlayerAttributesHandler.instance.getArdorGain_kill_normal;
        }

        foreach (WeaponGraphicHandler weaponGraphicHandler in getCurrentlyEquippedWeaponGraphicHandlers)
        {
            weaponGraphicHandler.StopHitting();
        }

        // The player is stunned indefinitely. Other characters leave the camera targets and hand
        // out their drops and rewards.
        if (isPlayer)
        {
            // Stun on hard stun and freeze animator in preparation for slideshow.
            Stun(-1);
        }
        else
        {
            ProCamera2D.Instance.RemoveCameraTarget(transform);

            // A non-empty override drop table replaces the data's table; drops spawn 0.5 units
            // above the character under the same parent.
            if (characterData.GetDropTable != null || overrideDropTable.Count > 0)
            {
                // Give Drop
                if (overrideDropTable.Count > 0)
                {
                    DropHandler.CreateDrop(overrideDropTable, transform.position + Vector3.up * 0.5f, transform.parent);
                }
                else
                {
                    DropHandler.CreateDrop(characterData.GetDropTable, transform.position + Vector3.up * 0.5f, transform.parent);
                }
            }

            // Give items instantly.
            if(characterData.getItemsGivenInstantly != null && characterData.getItemsGivenInstantly.Keys.Count > 0) {
                foreach(var keyval in characterData.getItemsGivenInstantly) {
                    PlayerData_Inventory.instance.GiveItem(keyval.Key, keyval.Value);
                }
            }

            if (characterData.getHuntPointsGiven > 0)
            {
                // Hunt points are credited and a currency-drop graphic is launched from the hp
                // bar's hunt icon, parented under the effect handler.
                PlayerData_Hunt.instance.ModifyHuntPoints(characterData.getHuntPointsGiven, false);
                GameObject huntPoint_go = Instantiate(GlobalParameters.instance.getCombatParameters.getHuntPointPrefab, hpBarHuntGraphic.transform.position, Quaternion.identity);
                huntPoint_go.transform.parent = EffectHandler.instance.transform;
                Gameplay_CurrencyDrop currencyDrop = huntPoint_go.GetComponent<Gameplay_CurrencyDrop>();
                currencyDrop.Launch(currencyDrop.getLaunchVelocity);
            }

            // The kill cinematic plays only when the player landed the last hit and the victim is
            // a boss or gives hunt points.
            if (playKillCinematicOnDeath && (getLastHitterCharacter == Character_CustomModule_PlayerController.playerCharacter))
            {
                if (isBoss || characterData.getHuntPointsGiven > 0)
                {
                    Gameplay_Cinematic_Kill.instance.PlayKillEffect(isBoss, transform.position + Vector3.up * characterCollider.height * 0.5f, false);
                }
            }
        }

        if(characterData.getCurrencyDropAmount > 0) {
            // Bosses give the plain amount. Otherwise the player's kill-mass modifier and the
            // ardor bonus multiply it: amount 100 with a 20% modifier gives 1.2, and ardor 10 at
            // 2% per point multiplies that by 1.2, so 144 is added after truncating to int.
            float finalMassGain = 1f;
            if (!isBoss)
            {
                finalMassGain = 1f + (Character_CustomModule_PlayerController.playerCharacter.modifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.MassGainedFromKilling) / 100);
                finalMassGain *= 1f + (Character_CustomModule_PlayerAttributesHandler.instance.ardor * Character_CustomModule_PlayerAttributesHandler.instance.getArdorMassGainBonusPerPoint/100);
            }
            PlayerData_Inventory.instance.ModifyCurrency((int)((float)characterData.getCurrencyDropAmount * finalMassGain), true);
        }

        if (defeatAchievement != null)
        {
            defeatAchievement.UnlockAchievement();
        }

        // The AI is disabled and motion and hp are zeroed before the death delegates run, so
        // listeners see a finished corpse.
        aiController.enabled = false;
        rigidBody.velocity = Vector3.zero;
        characterData.currentHitPoints = 0f;

        delegates.delegate_onDeath?.Invoke(this);

        if (getLastHitterCharacter != null)
        {
            getLastHitterCharacter.delegates.delegate_killCharacter?.Invoke(this);
        }

        Character_CustomModule_Player_TalentsHandler.instance.CharacterKilled(this);

        eventOnDeath.Invoke();

        // The syncer flag is written last, after every listener has run.
        syncer.FlagAsDead();
    }

    /// <summary>
    /// Stops every tracked attached source at once; entries are removed later by
    /// UpdateAttachedAudioSources once they stop playing.
    /// </summary>
    public void StopAllAudioSources()
    {
        if(audioSourceAttached.Count == 0) {
            return;
        }

        foreach(var audioSourceAttachment in audioSourceAttached) {
            audioSourceAttachment.source.Stop();
        }
    }

    /// <summary>
    /// Untagging removes the body from CompareTag("Character") checks. A pending delayed layer
    /// reset is cancelled so it cannot change the layer of the corpse.
    /// </summary>
    public void FlagAsDead()
    {
        isAlive = false;
        gameObject.tag = "Untagged";
        if(resetCharacterLayerDelayCoroutine != null) {
            StopCoroutine(resetCharacterLayerDelayCoroutine);
            resetCharacterLayerDelayCoroutine = null;
        }
    }

    // If called, the character will be abosorbed and removed from the scene.
    public void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint) {
        // Absorption outcomes go only through the character delegates; this class does not remove
        // itself here.
        delegates.delegate_onAbsorb?.Invoke(absorber, absorbPoint);
    }

    public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint) {
        delegates.delegate_onProtectedAbsorb?.Invoke(absorber, absorbPoint);
    }

    public void OnAbsorbTargeted(bool isTargeted) {
    }

    /// <summary>
    /// Called at the end of SetupCharacter; only non-players register with the absorb system.
    /// </summary>
    public void AbsorbInit() {
        if (!isPlayer) {
            Character_CustomModule_Player_Absorb.instance.AbsorbInit(this);
        }
    }

    /// <summary>
    /// Make the character impervious to force-stunning effects.
    /// </summary>
    public void SetHyperarmor()
    {
        SetHyperarmor(-1);
    }

    /// <summary>
    /// An active indefinite hyperarmor blocks every call until RemoveHyperarmor. Negative durations
    /// other than -1 are ignored, and a timed duration never shortens a longer one: with armour
    /// until t=12, a call at t=10 with duration 1 is ignored, while duration 3 moves the end to
    /// t=13.
    /// </summary>
    public void SetHyperarmor(float duration)
    {
        if (hyperarmorDuration == -1)
        {
            return;
        }

        if (duration == -1)
        {
            hyperarmorDuration = -1;
            return;
        }

        if (duration < 0)
        {
            return;
        }

        if (hyperarmorDuration - Time.time > duration)
        {
            return;
        }

        hyperarmorDuration = Time.time + duration;
    }

    public void RemoveHyperarmor()
    {
        // 0 is in the past, so this also clears an indefinite hyperarmor.
        hyperarmorDuration = 0;
    }
    /// <summary>
    /// Non-directional characters face every point. A point at exactly the same x counts as being
    /// on the left (-1).
    /// </summary>
    public bool IsFacingTowardsPoint(Vector3 point) { if (!characterData.othersModule.isDirectional) { return true; } int targetDirection = transform.position.x - point.x < 0 ? 1 : -1; return facingDirection == targetDirection; }

    /// <summary>
    /// Gives indefinite, impenetrable protection without the absolute flag. The -1 path stores only
    /// the impenetrable flag, and getRecoilsFromProtection returns true for -1 protection anyway.
    /// </summary>
    public void SetProtection() { SetProtection(-1, false, false, true); }
    public void SetProtection(bool recoilsOnHit) { SetProtection(-1, false, recoilsOnHit); }
    /// <summary>
    /// An indefinite protection can be replaced only by an absolute call. A non-absolute timed call
    /// never shortens a longer protection: protected until t=12, a call at t=10 with duration 1 is
    /// ignored, while duration 5 moves the end to t=15.
    /// </summary>
    public void SetProtection(float duration, bool absolute = false, bool recoilOnHit = true, bool impenetrable = false)
    {
        if (protectionTime == -1 && !absolute)
        {
            return;
        }

        if (duration == -1)
        {
            protectionTime = -1;
            impenetrableProtection = impenetrable;
            return;
        }

        if (protectionTime - Time.time > duration && !absolute)
        {
            return;
        }

        recoilsFromProtection = recoilOnHit;
        protectionTime = Time.time + duration;

        impenetrableProtection = impenetrable;
    }

    public void RemoveProtection()
    {
        // 0 is in the past, so this clears both timed and indefinite protection; the impenetrable
        // flag stays but is only read while protected.
        protectionTime = 0;
    }

    public void RemoveAbsorbProtection(float duration, int increasePullPriority = 0)
    {
        // A window that already lasts longer is kept unchanged.
        if (removedAbsorbProtectionTime - Time.time > duration)
        {
            return;
        }

        timedPullPriorityChangeAmount = increasePullPriority;
        // The priority boost is added and remembered so ResumeAbsorbProtection can take it back.
        pullPriority += increasePullPriority;
        removedAbsorbProtectionTime = Time.time + duration;

        // Parry points will be hidden. Show hp bar as compensation.
        combatHandler.ShowHPBar();
    }

    /// <summary>
    /// Removes the remembered priority boost and writes 0, a time in the past, so the data's pull
    /// protection applies again.
    /// </summary>
    public void ResumeAbsorbProtection()
    {
        // Undoing the timed pull priority gain.
        pullPriority -= timedPullPriorityChangeAmount;
        timedPullPriorityChangeAmount = 0;
        removedAbsorbProtectionTime = 0;
    }

    public void StopHitting()
    {
        // Every equipped weapon's animator is reset. The timestamp is only written when a weapon
        // was mid-hit, which feeds recentlyForcedStopHittingTime.
        foreach (var weaponGraphicHandler in getCurrentlyEquippedWeaponGraphicHandlers)
        {
            weaponGraphicHandler.ResetAnimator();

            if (weaponGraphicHandler.getIsHitting)
            {
                weaponGraphicHandler.StopHitting();
                forcedStopHittingTime = Time.time;
            }
        }
    }

    public void ClearStoppedHittingFlag()
    {
        forcedStopHittingTime = -1;
    }

    public bool ExecuteAction(Data_Character_Action action, params ActionExecutionParameters[] options)
    {
        // Abort if player is not ready.
        if (!didInit)
        {
            // Before setup there is no animator to play the action on.
            return false;
        }

        if (action == null)
        {
            Debug.LogError("You have tried to execute a null action. Nani?");
            return false;
        }

        // Without control, the action needs an override option. Reads the currentAction field,
        // which stays set after the action expires, so once any action has run, the
        // CanInterruptCurrentAction option is the one that counts.
        if (!canControl)
        {
            if (currentAction == null)
            {
                bool overrider = false;
                for (int i = 0; i < options.Length; i++)
                {
                    if (options[i] == ActionExecutionParameters.IgnoreLossOfControl)
                    {
                        overrider = true;
                        break;
                    }
                }

                if (!overrider)
                {
                    return false;
                }
            }
            else
            {
                bool overrider = false;
                for (int i = 0; i < options.Length; i++)
                {
                    if (options[i] == ActionExecutionParameters.CanInterruptCurrentAction)
                    {
                        overrider = true;
                        break;
                    }
                }

                if (!overrider)
                {
                    return false;
                }
            }
        }

        bool cleanStoppedHitting = true;
        bool hideWeapon = false;

        currentActionIsWeaponAction = false;

        // FaceTarget turns gradually and FaceTargetInstant snaps. Players turn toward their
        // movement input and AI characters toward the current target's x. A target at exactly the
        // same x counts as being on the left.
        for (int i = 0; i < options.Length; i++)
        {
            ActionExecutionParameters option = options[i];
            if (option == ActionExecutionParameters.FaceTarget)
            {
                if (isPlayer && movementHandler.moveOrderDirection != 0)
                {
                    SetFacingDirection(movementHandler.moveOrderDirection);
                }
                else if (!isPlayer && aiController.getAiKnowledge.currentTarget != null)
                {
                    SetFacingDirection((transform.position.x - aiController.getAiKnowledge.currentTarget.transform.position.x < 0 ? 1 : 0) == 1);
                }
            }
            else if (option == ActionExecutionParameters.FaceTargetInstant)
            {
                if (isPlayer && movementHandler.moveOrderDirection != 0)
                {
                    SetFacingDirectionInstant(movementHandler.moveOrderDirection);
                }
                else if (!isPlayer && aiController.getAiKnowledge.currentTarget != null)
                {
                    SetFacingDirectionInstant((transform.position.x - aiController.getAiKnowledge.currentTarget.transform.position.x < 0 ? 1 : 0) == 1);
                }
            }

            if (option == ActionExecutionParameters.HideWeapon)
            {
                hideWeapon = true;
            }

            if (option == ActionExecutionParameters.DontCleanWeapon)
            {
                cleanStoppedHitting = false;
            }

            if (option == ActionExecutionParameters.WeaponAction)
            {
                currentActionIsWeaponAction = true;
            }
        }

        // Unless DontCleanWeapon is passed, any hit still in progress from the previous swing is
        // stopped before the new action starts.
        if (cleanStoppedHitting)
        {
            foreach (WeaponGraphicHandler weaponGraphicHandler in getCurrentlyEquippedWeaponGraphicHandlers)
            {
                weaponGraphicHandler.StopHitting();
                weaponGraphicHandler.ResetAnimator();
            }
        }

        // The freeze left on the clock is read before it is stopped, so it can be applied again
        // after the new animation starts, unless the action resets freeze.
        float currentFreeze = combatHandler.getCurrentFreezeDuration;

        if (combatHandler.isHitFrozen)
        {
            combatHandler.StopHitFreeze();
        }

        delegates.delegate_actionExecuted?.Invoke(action);

        getCharacterAnimator.ResetTrigger("AnyState_Movement");

        // Picks a random speed in the action's range and multiplies it by the weapon's speed. For
        // example, a range of (0.9, 1.1) rolling 1.0 with a weapon multiplier of 1.2 sets "Attack
        // Speed" to 1.2.
        float playbackSpeedMultiplier = UnityEngine.Random.Range(action.getPlaybackSpeedMultiplier.x, action.getPlaybackSpeedMultiplier.y);

        if (getCurrentWeaponEquipped != null)
        {
            playbackSpeedMultiplier *= getCurrentWeaponEquipped.speedMultiplier;
        }

        getCharacterAnimator.SetFloat("Attack Speed", playbackSpeedMultiplier);

        float actionLength = 0f;
        // Plays the state straight away when there is no blend time, or when a player starts from
        // no active action; otherwise it cross-fades. Animator.Update(0f) makes the new state
        // readable at once, so its length comes from the current state after Play or the next
        // state during a cross-fade.
        if (action.getAnimationStateName != "")
        {
            if (action.getAnimationBlendSpeed <= 0 || isPlayer && getCurrentCharacterAction == null)
            {
                // Dont cross fade.
                getCharacterAnimator.Play(action.getAnimationStateName, 0, 0f);
                getCharacterAnimator.Update(0f);
                actionLength = getCharacterAnimator.GetCurrentAnimatorStateInfo(0).length;
            }
            else
            {
                // Cross Fade.
                getCharacterAnimator.CrossFadeInFixedTime(action.getAnimationStateName, action.getAnimationBlendSpeed);
                getCharacterAnimator.Update(0f);
                actionLength = getCharacterAnimator.GetNextAnimatorStateInfo(0).length;
            }
        }
        else
        {
            // Actions without an animation state use their fixed length.
            actionLength = action.getSolidActionLength;
        }

        // An infinite state length falls back to 2 seconds.
        if (float.IsInfinity(actionLength))
        {
            actionLength = 2;
        }
        currentAction = action;
        // The base length is the fixed length when it is not -1, otherwise the measured clip
        // length. The window's x and y scale it into the interrupt and stun lengths: 1.2 s with a
        // window of (0.5, 0.8) gives 0.6 s and 0.96 s.
        float currentActionInterruptLength = action.getSolidActionLength != -1 ? action.getSolidActionLength * action.getActionLengthWindow.x : (actionLength * action.getActionLengthWindow.x);
        float currentActionStunLength = action.getSolidActionLength != -1 ? action.getSolidActionLength * action.getActionLengthWindow.y : (actionLength * action.getActionLengthWindow.y);

        // The player is stunned absolutely for the interrupt length, which blocks manual input
        // meanwhile; the stun is hard unless the action is interruptable. AI characters instead
        // pick a commit time between the two lengths.
        if (isPlayer)
        {
            // This is used to block manual movement with asynchronous time.
            Stun(currentActionInterruptLength, true, !(action.getInterruptableAction));
        }
        else
        {
            float commitTime = UnityEngine.Random.Range(currentActionInterruptLength, currentActionStunLength);

            // Make sure commit time is higher than anything else.
            if (commitTime > aiController.commitTime)
            {
                aiController.commitTime = commitTime;
            }

            aiController.actionLength = commitTime;
        }

        // The action counts as current until the stun length ends.
        currentActionEndTime = Time.time + currentActionStunLength;

        if (hideWeapon)
        {
            HideWeaponForTime(currentActionInterruptLength);
        }

        if (movementHandler != null)
        {
            // The block lasts the stun length if the action blocks until its end, plus the extra
            // duration, and it only ever raises an existing block. For example, 0.96 + 0.2 gives
            // 1.16 s.
            float blockMovementDuration = (action.getBlocksMovementUntilActionEnd ? currentActionStunLength : 0) + action.getBlockMovementDuration;
            if (blockMovementDuration > 0 && movementHandler.blockNormalMovementDuration < blockMovementDuration)
            {
                movementHandler.blockNormalMovementDuration = blockMovementDuration;
            }

            // Clears pending move orders so input given before the action does not carry into it.
            movementHandler.moveOrderDirection = 0;
            movementHandler.moveOrderHeight = 0;
        }

        // With a delay of 0 the warning flashes now; otherwise a delayed flash fires only if this
        // action is still current when the delay ends.
        if (action.getPlayWarning)
        {
            if (action.getWarningDelayTime == 0)
            {
                PlayFlash(CharacterGraphicHandler.FlashType.Rim, action.getWarningSpeed);
            }
            else
            {
                PlayWarningDelayed(action.getWarningDelayTime, action);
            }
        }

        if (currentFreeze != 0 && !action.getResetsFreeze)
        {
            combatHandler.HitFreeze(currentFreeze);
        }

        // Only classification 0 keeps its momentum; every other classification stops dead when an
        // action starts.
        if ((int)characterData.classification != 0)
        {
            rigidBody.velocity = Vector3.zero;
        }

        combatHandler.ResetTimings();

        // Goes through the player controller's singleton, whichever character is executing the
        // action.
        if (action.getHideWeapon)
        {
            // Again, bad practice.
            Character_CustomModule_PlayerController.instance.HideWeaponUntilControlResume(true);
        }

        return true;
    }

    public void PlayFlash(CharacterGraphicHandler.FlashType flashType, float flashSpeed)
    {
        // Rim flashes red with the unparryable emission and hint; any other type plays the
        // pullable flash and hint.
        switch (flashType)
        {
            case CharacterGraphicHandler.FlashType.Rim:
                {
                    characterGraphicHandler.PlayRimFlash(Color.red, flashSpeed, 1f, 0.2f, characterData.combatModule.getUnparryableEmission);
                    EffectHandler.instance.PlayHintEffect(this, EffectHandler.HintEffect.Unparryable);
                    getGraphicHandler.OnUnparryableWarningFlash();
                    break;
                }
            default:
                {
                    characterGraphicHandler.PlayPullableEmissionFlash();
                    EffectHandler.instance.PlayHintEffect(this, EffectHandler.HintEffect.Pullable);
                    break;
                }
        }
    }

    Coroutine playWarningCoroutine;
    float playWarningDelayTime;
    /// <summary>
    /// Only one delayed warning runs at a time. A later call can shorten the remaining delay but
    /// never lengthen it, and the action given to the first call is the one checked. For example,
    /// with 0.5 s left, a call with 0.2 s brings it down to 0.2 s, and a call with 1 s is ignored.
    /// </summary>
    public void PlayWarningDelayed(float delay, Data_Character_Action action)
    {
        if (playWarningCoroutine != null)
        {
            if (delay < playWarningDelayTime)
            {
                playWarningDelayTime = delay;
            }
        }
        else
        {
            playWarningDelayTime = delay;
            playWarningCoroutine = StartCoroutine(PlayWarningCoroutine(action));
        }
    }

    IEnumerator PlayWarningCoroutine(Data_Character_Action action)
    {
        // Counts down with scaled deltaTime, so slow motion stretches the delay.
        while (playWarningDelayTime > 0)
        {
            playWarningDelayTime -= Time.deltaTime;
            yield return null;
        }

        playWarningCoroutine = null;
        // An action that was interrupted, replaced or expired in the meantime gets no flash.
        if (action != getCurrentCharacterAction)
        {
            yield break;
        }

        PlayFlash(CharacterGraphicHandler.FlashType.Rim, action.getWarningSpeed);
    }

    public void FinishCurrentAction()
    {
        if (getCurrentCharacterAction == null)
        {
            return;
        }

        // Setting the end time far in the past makes getCurrentCharacterAction return null at
        // once.
        currentActionEndTime = -9000;
        getCharacterAnimator.CrossFadeInFixedTime("Idle", 0.1f, 0);
        foreach (var weaponGraphicHandler in getCurrentlyEquippedWeaponGraphicHandlers)
        {
            weaponGraphicHandler.StopHitting();
            weaponGraphicHandler.ResetAnimator();
        }
    }

    public bool Dash()
    {
        if (dashHandler == null)
        {
            return false;
        }

        // The pre-dash delegate fires even if the dash handler then refuses.
        delegates.delegate_preDash?.Invoke();

        bool didDash = dashHandler.Dash();
        if (didDash)
        {
            // A successful dash cancels any movement block so the dash is not held back by it.
            movementHandler.blockNormalMovementDuration = 0;
            ControllerVibrationHandler.instance.VibrateControllerPreset(ControllerVibrationHandler.VibrationPresetEnum.Player_Dash);
        }

        return didDash;
    }

    public void StopDashing()
    {
        if (dashHandler == null)
        {
            return;
        }

        dashHandler.StopDashing();
    }

    /// <summary>
    /// Weapons are stopped even without a current action; the player also clears the controller's
    /// action flags.
    /// </summary>
    public void Interrupt()
    {
        foreach (WeaponGraphicHandler weaponGraphicHandler in getCurrentlyEquippedWeaponGraphicHandlers)
        {
            weaponGraphicHandler.StopHitting();
            weaponGraphicHandler.ResetAnimator();
        }

        if (getCurrentCharacterAction != null)
        {
            FinishCurrentAction();
        }

        if (isPlayer)
        {
            Character_CustomModule_PlayerController.instance.ClearActionFlags();
        }
    }

    public bool Jump()
    {
        if (movementHandler == null)
        {
            return false;
        }

        return movementHandler.Jump();
    }

    void UpdateFacingDirectionRotation()
    {
        // Auto-rotation is skipped while blocked, for example while InitialRotationHandler holds
        // the spawn pose.
        if (_blockAutoRotation)
        {
            return;
        }

        if (!canRotate)
        {
            return;
        }

        // Right aims at 0 degrees, left at 180 and forward at 90, plus rotationOffset times the
        // direction.
        float targetAngle = facingDirection == 1 ? 0 : facingDirection == -1 ? 180 : 90;
        targetAngle += characterData.othersModule.rotationOffset * facingDirection;
        Quaternion targetRotation = Quaternion.Euler(new Vector3(0, targetAngle));

        // The lerp factor is speed × deltaTime, scaled by 0.55 in the air when no action is
        // running and then by the movement speed multiplier. For example, speed 10 at 60 fps
        // closes about 17% of the remaining angle each frame, and Lerp clamps the factor at 1.
        float rotationStep = characterData.othersModule.graphicRotationSpeed * Time.deltaTime;
        if (!onGround && getCurrentCharacterAction == null)
        {
            rotationStep *= 0.55f;
        }

        if (movementHandler != null)
        {
            rotationStep *= movementHandler.getCurrentSpeedMultiplier;
        }

        graphicCarrier.rotation = Quaternion.Lerp(graphicCarrier.rotation, targetRotation, rotationStep);
    }

    public void SetFacingDirectionInstant(bool direction)
    {
        SetFacingDirectionInstant(direction ? 1 : -1);
    }

    /// <summary>
    /// Clamps the direction to -1..1 and snaps the carrier. If the direction is already current,
    /// SetFacingDirection returns early and no change delegate fires.
    /// </summary>
    public void SetFacingDirectionInstant(int direction)
    {
        if (!canRotate)
        {
            return;
        }

        direction = Mathf.Clamp(direction, -1, 1);
        graphicCarrier.localEulerAngles = Vector3.up * ((direction == 1 ? 0 : direction == -1 ? 180 : 90) + characterData.othersModule.rotationOffset * direction);
        SetFacingDirection(direction);
    }

    public void FaceTowardsTransform(Transform target, bool instant = false)
    {
        if (instant)
        {
            // True means the target lies to the right, which maps to 1; the non-instant path turns
            // gradually through FaceTowardsPoint.
            SetFacingDirectionInstant(transform.position.x - target.position.x < 0);
            return;
        }

        FaceTowardsPoint(target.position);
    }

    public void FaceAgainstTransform(Transform target, bool instant = false)
    {
        if (instant)
        {
            // The negated test turns the character away from the target.
            SetFacingDirectionInstant(!(transform.position.x - target.position.x < 0));
            return;
        }

        SetFacingDirection(!(transform.position.x - target.position.x < 0));
    }

    public void FaceTowardsPoint(Vector3 point)
    {
        SetFacingDirection(transform.position.x - point.x < 0);
    }

    /// <summary>
    /// Direction 0 gives 90 degrees with no offset, since rotationOffset × 0 is 0.
    /// </summary>
    public void FaceForward(bool instant)
    {
        if (instant)
        {
            SetFacingDirectionInstant(0);
            return;
        }

        SetFacingDirection(0);
    }

    public void SetFacingDirection(bool direction)
    {
        SetFacingDirection(direction ? 1 : -1);
    }

    /// <summary>
    /// Unlike the instant version, this does not clamp, and it only fires the change delegate when
    /// the direction actually changes on a character that can rotate.
    /// </summary>
    public void SetFacingDirection(int direction)
    {
        if (direction == facingDirection)
        {
            return;
        }

        if (!canRotate)
        {
            return;
        }

        facingDirection = direction;
        delegates.delegate_onFacingDirectionChange?.Invoke(direction);
    }

    float targetSpecialPhaseTransitionSpeed = 1;
    Coroutine specialPhaseDelayRoutine;
    /// <summary>
    /// A pending delayed change is cancelled first. A transition of 0 snaps the animator float;
    /// otherwise the value is used as the speed Update moves at, so a larger value finishes sooner.
    /// </summary>
    public void SetAnimatorSpecialPhase(float newPhase, float delay = 0, float transitionDuration = 1f)
    {
        if(specialPhaseDelayRoutine != null) {
            StopCoroutine(specialPhaseDelayRoutine);
            specialPhaseDelayRoutine = null;
        }

        if (delay <= 0)
        {
            if (transitionDuration == 0)
            {
                targetSpecialPhase = newPhase;
                getCharacterAnimator.SetFloat("Special Phase", newPhase);
            }
            else
            {
                targetSpecialPhase = newPhase;
                targetSpecialPhaseTransitionSpeed = transitionDuration;
            }
            return;
        }

        // With a delay, the same assignment runs later from the coroutine below.
        StartCoroutine(SetAnimatorSpecialPhaseDelay(newPhase, delay, transitionDuration));
    }

    IEnumerator SetAnimatorSpecialPhaseDelay(float newPhase, float delayTime, float transitionDuration)
    {
        yield return new WaitForSeconds(delayTime);

        if (transitionDuration == 0)
        {
            targetSpecialPhase = newPhase;
            getCharacterAnimator.SetFloat("Special Phase", newPhase);
        }
        else
        {
            targetSpecialPhase = newPhase;
            targetSpecialPhaseTransitionSpeed = transitionDuration;
        }

        specialPhaseDelayRoutine = null;
    }

    Coroutine resetCharacterLayerDelayCoroutine;
    /// <summary>
    /// Does nothing before setup. A delay only works on an active object, otherwise the reset
    /// happens at once, and a new delayed call replaces a pending one.
    /// </summary>
    public void ResetCharacterLayer(float delayTime = 0)
    {
        if (!didInit)
        {
            return;
        }

        if (delayTime > 0 && gameObject.activeInHierarchy)
        {
            if (resetCharacterLayerDelayCoroutine != null)
            {
                StopCoroutine(resetCharacterLayerDelayCoroutine);
            }
            resetCharacterLayerDelayCoroutine = StartCoroutine(ResetCharacterLayerDelay(delayTime));
            return;
        }

        // An object already on the Character layer is left alone, and an airborne character on
        // CharacterGhost keeps that layer; otherwise the layer follows the data's isGhost flag.
        if (gameObject.layer == LayerMask.NameToLayer("Character")) { return; }

        if (characterData.classification == Data_Character.Classification.Airborne &&
            gameObject.layer == LayerMask.NameToLayer("CharacterGhost"))
        {
            // Do nothing.
            return;
        }

        gameObject.layer = LayerMask.NameToLayer(characterData.movementModule.isGhost ? "CharacterGhost" : "Character");
    }
    IEnumerator ResetCharacterLayerDelay(float time)
    {
        yield return new WaitForSeconds(time);
        ResetCharacterLayer(0);
        resetCharacterLayerDelayCoroutine = null;
    }

    /// <summary>
    /// Landing makes single-use airborne animation events available again.
    /// </summary>
    void OnLand()
    {
        // Disable single use events until land.
        ClearDisabledEventsUntilLand();
    }
    void OnEnterAir()
    {
    }

    /// <summary>
    /// Clears the single use animation events disabled until the character lands.
    /// </summary>
    public void ClearDisabledEventsUntilLand()
    {
        disabledUntilLanding.Clear();
    }

    #endregion

    #region Privates

    #region Movement / Rigidbody Functions
    /// <summary>
    /// The shadow follows the bounds centre in x and z and keeps its height. The UI sits 0.5 plus
    /// uiYOffset above the top of the bounds: a centre y of 1, extents y of 1 and offset 0.2 give
    /// 2.7. Empty bounds, centred at zero, fall back to the transform position.
    /// </summary>
    void UpdateAdditionsPositionBaseOnMesh()
    {
        Bounds localTargetBounds = getCharacterBounds;

        shadowBlob.transform.position = new Vector3(localTargetBounds.center.x, shadowBlob.transform.position.y, localTargetBounds.center.z);

        if (localTargetBounds.center == Vector3.zero)
        {
            uiCarrier.position = transform.position + Vector3.up * (0.5f + characterData.othersModule.uiYOffset);
        }
        else
        {
            uiCarrier.position = localTargetBounds.center + Vector3.up * ((0.5f) + localTargetBounds.extents.y + characterData.othersModule.uiYOffset);
        }
    }

    /// <summary>
    /// Constructing the Vector3 from x and y alone sets z to 0.
    /// </summary>
    void ConstrainZPosition()
    {
        if (!constrainZ)
        {
            return;
        }

        if (transform.position.z != 0)
        {
            transform.position = new Vector3(transform.position.x, transform.position.y);
        }
    }

    // Responsible for turning off unneed things for the character and also resuming them when needed.
    void CheckUpdateLegitimacy()
    {
        // Players and always-calculated characters are never paused. After setup, having a target
        // or being an airborne classification-0 character keeps the character active every frame.
        if (!isPlayer)
        {
            if (!alwaysCalculate)
            {
                if (didInit)
                {
                    if (aiController.getAiKnowledge.currentTarget != null || ((int)characterData.classification == 0 && !onGround))
                    {
                        needsCalculation = true;
                        return;
                    }
                }

                // Other characters are checked every 0.25 s, with a random first offset to stagger
                // them. They are paused when their XY distance to the camera exceeds |camera z| +
                // 2 × radius + 3; for example, camera z -20 and radius 0.5 give a threshold of 24.
                // Coming within range also runs setup the first time.
                if (Time.time > checkUpdateLegitimacy_nextUpdateTime)
                {
                    if (checkUpdateLegitimacy_nextUpdateTime == -1)
                    {
                        checkUpdateLegitimacy_nextUpdateTime = Time.time + UnityEngine.Random.Range(0f, 0.25f);
                    }
                    else
                    {
                        checkUpdateLegitimacy_nextUpdateTime = Time.time + 0.25f;
                    }

                    float dist = Vector2.Distance(transform.position, new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y));

                    if (dist > Mathf.Abs(Camera.main.transform.position.z) + characterCollider.radius * 2 + 3)
                    {

                        needsCalculation = false;
                    }
                    else
                    {
                        needsCalculation = true;

                        if (!didInit)
                        {
                            SetupCharacter();
                        }
                    }
                }
            }
        }
    }

    #region Misc
    /// <summary>
    /// Stores the time of the latest important animation event, exposed as
    /// getLastAnimationEventTime.
    /// </summary>
    void OnImportantAnimationEventExecuted()
    {
        lastImportantAnimationEventTime = Time.time;
    }
    #endregion
    #endregion

    /// <summary>
    /// These flags record what the pause itself froze, so resuming undoes only that.
    /// </summary>
    bool needsCalculation_didDisableRigidbody;
    bool needsCalculation_didFreezeAnimator;

    #region Api
    #region Event Functions.
    /// <summary>
    /// Waits for setup, holds the graphic carrier at initialRotation with auto-rotation blocked,
    /// and releases it once the AI has a current target.
    /// </summary>
    IEnumerator InitialRotationHandler()
    {
        while(!didInit) {
            yield return null;
        }

        blockAutoRotation = true;

        graphicCarrier.eulerAngles = initialRotation;

        while(aiController.getAiKnowledge.currentTarget == null) {
            yield return null;
        }

        blockAutoRotation = false;
    }
    #endregion

    // To care.
    public void TogglePractical(bool practical)
    {
        // Stops AI movement and notifies listeners only when the value actually changes.
        if (isPractical == practical)
        {
            return;
        }
        isPractical = practical;

        aiController.StopMovement();
        delegates.delegate_onTogglePractical?.Invoke(isPractical);
    }

    public void ToggleUI(bool enabled)
    {
        // The counter changes even before setup, so HUD toggles made early still count.
        uiTogglesCount += enabled ? 1 : -1;

        if (uiCarrier == null || !didInit)
        {
            return;
        }

        // When the graphic does not allow character UI and the count is positive, this returns, so
        // such characters can only be hidden.
        if (uiTogglesCount > 0 && !characterGraphicHandler.getShowingCharacterUi)
        {
            return;
        }

        // If player enabled the UI but it should be hidden from it's forced state.
        if (enabled && GUIHandler.instance.getForcedUIHide)
        {
            // Dont display.
            return;
        }

        // The player's character UI is never shown.
        uiCarrier.gameObject.SetActive(isPlayer ? false : (uiTogglesCount > 0));
    }

    void HandleSpeechText()
    {
        // Does nothing while no bubble is active.
        if (exitSpeechTextTime == -1)
        {
            return;
        }

        // Keeps the bubble's local z at -100 times the character's z.
        if (speechTextCanvasGroup.transform.position.z != 0)
        {
            speechTextCanvasGroup.transform.localPosition = new Vector3(speechTextCanvasGroup.transform.localPosition.x, speechTextCanvasGroup.transform.localPosition.y, -transform.position.z * 100);
        }

        // Fades in at 2 alpha per second until the exit time, about 0.5 s to full, then fades out
        // at the same rate. At 0 it deactivates the bubble and marks it inactive with -1.
        if (Time.time < exitSpeechTextTime)
        {
            if (speechTextCanvasGroup.alpha < 1)
            {
                speechTextCanvasGroup.alpha = Mathf.Min(speechTextCanvasGroup.alpha + 2 * Time.deltaTime, 1);
            }
        }
        else
        {
            speechTextCanvasGroup.alpha -= 2 * Time.deltaTime;
            if (speechTextCanvasGroup.alpha <= 0)
            {
                exitSpeechTextTime = -1;
                speechTextCanvasGroup.gameObject.SetActive(false);
            }
        }
    }

    public void WriteSpeechText(string text, float duration)
    {
        // Empty text and inactive objects are ignored; a new text replaces the old one and
        // restarts the display time.
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // A freshly shown bubble starts transparent and fades in through HandleSpeechText.
        if (!speechTextCanvasGroup.gameObject.activeSelf)
        {
            speechTextCanvasGroup.gameObject.SetActive(true);
            speechTextCanvasGroup.alpha = 0;
        }

        speechText.SetText(text);

        exitSpeechTextTime = Time.time + duration;

        StartCoroutine(UpdateSpeechBubble());
    }

    IEnumerator UpdateSpeechBubble()
    {
        // Waits until the end of the frame so the text has been laid out before its bounds size
        // the bubble. Extents of (50, 10) give a bubble of 125 × 45.
        yield return new WaitForEndOfFrame();
        speechBubble.sizeDelta = new Vector2(speechText.bounds.extents.x * 2 + 25, speechText.bounds.extents.y * 2 + 25);
    }

    public void ExitSpeechText()
    {
        if (!speechTextCanvasGroup.gameObject.activeSelf)
        {
            return;
        }

        // A tiny delay makes HandleSpeechText start fading on the next frame.
        exitSpeechTextTime = Time.time + 0.01f;
    }

    public void SetupCharacter()
    {
        // Abort if already did the initiation.
        if (didInit)
        {
            return;
        }

        if (characterData == null)
        {
            Debug.LogError("You have tried to setup a character with invalid data.");
            return;
        }

        if (characterData.characterGraphicHandlerPrefab == null)
        {
            Debug.LogError("The Character named " + characterData.name + " has no graphic handler.");
            return;
        }

        // Set as soon as the checks pass, so any later call returns at the top and setup runs
        // once.
        _didInit = true;

        // Create and use the Data_Character data instance rather than having the base Data_Character we defined on the editor.
        originalData = characterData;
        // Works on a copy so runtime changes to hp, poise and scaled dimensions stay off the
        // shared asset; originalData keeps the asset.
        characterData = new Data_Character(characterData);
        characterData.name = characterData.characterName + " Data Instance";

        // Init data.
        characterData.Init(this);

        // Visual Graphic Initiation.
        // Setup scale
        if (newScale > 0)
        {
            graphicScaleMultiplier = newScale;
        }
        else
        {
            graphicScaleMultiplier = UnityEngine.Random.Range(characterData.othersModule.randomScale.x, characterData.othersModule.randomScale.y);
        }

        #region Graphics
        // Create character graphic.
        CharacterGraphicHandler graphicHandler = Instantiate(characterData.characterGraphicHandlerPrefab.gameObject, transform.position, transform.rotation).GetComponent<CharacterGraphicHandler>();
        graphicHandler.transform.parent = graphicCarrier;
        graphicHandler.transform.localPosition = Vector3.zero;
        graphicHandler.transform.localScale = Vector3.one;
        graphicHandler.name = "Character Graphic";

        characterGraphicHandler = graphicHandler.GetComponent<CharacterGraphicHandler>();
        characterGraphicHandler.delegate_onSimpleEvent += OnSimpleAnimationEvent;
        characterGraphicHandler.Init(this);

        // Disable ui if graphic carrier limits it. (Probably because of its model.)
        uiCarrier.gameObject.SetActive(uiTogglesCount > 0);
        if (!characterGraphicHandler.getShowingCharacterUi)
        {
            ToggleUI(false);
        }

        pullPoint = characterGraphicHandler.getPullPoint;
        if (pullPoint == null)
        {
            pullPoint = transform;
        }
        #endregion

        // Equip items and get equip handler.
        equipmentHandler.Init();

        // Setup RigidBody
        combatHandler.Init();

        modifierHandler.Init();
        // From here on, hp changes redraw the bar.
        delegates.delegate_onHpChange += UpdateHPInterface;

        #region Modules
        // Initiate Modules.

        #region Edge Distancer
        // Create the module if its needed.
        if (characterData.modulePackages.edgeDistancerModule)
        {
            GameObject edgeDistancer_go = Instantiate(globalParameters.getCharacterModules.getEdgeDistancerModule, transform.position, Quaternion.identity);
            edgeDistancer_go.transform.parent = transform;
            edgeDistancer_go.transform.localPosition = Vector3.zero;
            CharacterEdgeDistancerHandler edgeDistancer = (CharacterEdgeDistancerHandler)edgeDistancer_go.GetComponent<CharacterEdgeDistancerHandler>();
            edgeDistancer.Init(this);
        }
        #endregion

        #region Dash
        // Create the module if its needed.
        if (characterData.modulePackages.dashModule && (int)characterData.classification == 0)
        {
            GameObject dashHandler_go = Instantiate(globalParameters.getCharacterModules.getDashModulePrefab, transform.position, Quaternion.identity);
            dashHandler_go.transform.parent = transform;
            dashHandler = (CharacterDashHandler)dashHandler_go.GetComponent<CharacterDashHandler>();
            dashHandler.Init(this);
        }
        #endregion

        #region Movement
        // Create the module if its needed.
        if (characterData.modulePackages.movementModule)
        {
            GameObject movementHandler_go = Instantiate(globalParameters.getCharacterModules.getMovementModulePrefab, transform.position, Quaternion.identity);
            movementHandler_go.transform.parent = transform;
            movementHandler = (CharacterMovementHandler)movementHandler_go.GetComponent<CharacterMovementHandler>();
            movementHandler.Init(this);
            // Subscribe to land event.
            delegates.delegate_onEnterGround += OnLand;
            delegates.delegate_onEnterAir += OnEnterAir;
        }
        #endregion

        #region Climbing
        // Create the module if its needed.
        if (characterData.modulePackages.climbModule && (int)characterData.classification == 0)
        {
            GameObject climbModule_go = Instantiate(globalParameters.getCharacterModules.getClimbModulePrefab, transform.position, Quaternion.identity);
            climbModule_go.transform.parent = transform;
            climbHandler = climbModule_go.GetComponent<CharacterClimbHandler>();
            climbHandler.Init(this);
        }
        #endregion

        #region Healing
        // Create the module if its needed.
        if (characterData.modulePackages.healingModule)
        {
            GameObject regenModule_go = Instantiate(globalParameters.getCharacterModules.getHealingModulePrefab, transform.position, Quaternion.identity);
            regenModule_go.transform.parent = transform;
            regenHandler = regenModule_go.GetComponent<CharacterRegenHandler>();
            regenHandler.Init(this);
        }
        #endregion

        #region AI Controller Module
        // The player's AI controller is disabled; other characters initialise theirs.
        if (isPlayer)
        {
            aiController.enabled = false;
        }
        else
        {
            aiController.Init();
        }
        #endregion

        #region Custom
        // Create the module if its needed.
        if (characterData.modulePackages.customModules.Length != 0)
        {
            // Instantiate custom modules.
            foreach (var customModule in characterData.modulePackages.customModules)
            {
                if (customModule == null) { continue; }
                var instanticated_module = Instantiate(customModule);
                customModules.Add(instanticated_module);
            }

            // Run init quene.
            foreach (var customModule in customModules)
            {
                if (customModule == null) { continue; }
                customModule.Init(this);
            }
        }

        // Get references.
        passthroughHandler = getCustomModule<Character_CustomModule_PassthroughHandler>();
        #endregion
        #endregion

        #region Final Dimensions

        // Set Scale.
        graphicCarrier.localScale = Vector3.one * graphicScaleMultiplier;

        // Set dimensions
        characterData.othersModule.characterWidth *= graphicScaleMultiplier;
        characterData.othersModule.characterHeight *= graphicScaleMultiplier;

        // Initiate and scale shadow blob.
        shadowBlob.orthographicSize = 1.5f * characterData.othersModule.characterWidth * transform.localScale.magnitude;

        #endregion

        #region Physics Interactions.
        // A mass of 0 makes the rigidbody kinematic instead of setting the mass.
        if (characterData.othersModule.rigidbodyMass != 0)
        {
            rigidBody.mass = characterData.othersModule.rigidbodyMass;
        }
        else
        {
            rigidBody.isKinematic = true;
        }

        // Airborne characters ignore gravity and get their layer from the ghost flag.
        if (characterData.classification == Data_Character.Classification.Airborne)
        {
            rigidBody.useGravity = false;

            // Ghosts cant touch normal character, so they will cast their collision ray onto boundaries layer instead of the character's one.
            gameObject.layer = LayerMask.NameToLayer(characterData.movementModule.isGhost ? "CharacterGhost" : "Character");
        }
        #endregion

        #region UI
        // Set UI Scales
        hpBarHuntGraphic.gameObject.SetActive(characterData.getHuntPointsGiven > 0);
        if (isPlayer)
        {
            ToggleUI(false);
        }
        else
        {
            // Increase the length of the ui because we have enough room and its needed some times.
            Vector2 bar_length = new Vector2(((int)characterData.othersModule.hpBarLength), hpBarRectTransform.sizeDelta.y);
            if(characterData.getHuntPointsGiven > 0) {
                bar_length = new Vector2(150, bar_length.y * 1.3f);
            }
            hpBarRectTransform.sizeDelta = bar_length;

            // Without a mesh the UI is placed by the scaled height: height 2.1, offset 0.2 and an
            // average scale of 1.05 give about 2.42.
            if (characterGraphicHandler.getBaseMeshRenderer == null)
            {
                float avgScale = (graphicCarrier.localScale.x + graphicCarrier.localScale.y + graphicCarrier.localScale.z) / 3;
                uiCarrier.localPosition = Vector3.up * (characterData.othersModule.characterHeight + characterData.othersModule.uiYOffset) * avgScale;
            }
        }

        #region Hp Bar
        // Positions run from the bar's right end by cumulative share. With weights 2, 1, 1 on a
        // 100-wide bar, the boundary lines land at x=50 and x=25.
        if (characterData.getParryPoints > 0)
        {
            float segmentsTotal = getTotalHpSegments;
            float totalDistance = hpBarRectTransform.sizeDelta.x;
            float currentPercent;
            // Parry Segment Lines.
            if (characterData.getParryPoints > 1)
            {
                currentPercent = 0f;
                parrySegmentLines = new Transform[characterData.getParryPoints - 1];
                for (int i = 0; i < characterData.combatModule.getParryPointData.Length - 1; i++)
                {
                    currentPercent += characterData.combatModule.getParryPointData[i].getHpValue / segmentsTotal;

                    GameObject parrySegmentLine_go = Instantiate(hpParrySegmentLine.gameObject, hpParrySegmentLine.parent);
                    parrySegmentLine_go.GetComponent<RectTransform>().anchoredPosition = Vector2.right * (totalDistance - currentPercent * totalDistance);
                    if (i < parrySegmentLines.Length)
                    {
                        parrySegmentLines[i] = parrySegmentLine_go.transform;
                    }
                }
            }

            // Hp Segments
            hpSegments = new RectTransform[characterData.combatModule.getParryPointData.Length];
            currentPercent = 1f;
            for (int i = characterData.combatModule.getParryPointData.Length - 1; i >= 0; i--)
            {
                if (characterData.combatModule.getParryPointData[i].getPointType == Data_Character.CombatModule.ParryPointData.PointType.Normal)
                {
                    hpSegments[i] = null;
                }
                else
                {
                    GameObject parrySegment_go = null;
                    if (characterData.combatModule.getParryPointData[i].getPointType == Data_Character.CombatModule.ParryPointData.PointType.ParryImmune)
                    {
                        parrySegment_go = hpSegmentType_absorbImmune.gameObject;
                    }

                    RectTransform parrySegment = Instantiate(parrySegment_go, parrySegment_go.transform.parent).GetComponent<RectTransform>();
                    parrySegment.anchoredPosition = Vector2.right * (totalDistance - currentPercent * totalDistance);
                    hpSegments[i] = parrySegment;
                }

                currentPercent -= characterData.combatModule.getParryPointData[i].getHpValue / segmentsTotal;
            }
        }

        // Configure hp bar interface.
        Destroy(hpSegmentType_breaksOnAbsorb.gameObject);
        Destroy(hpSegmentType_absorbImmune.gameObject);
        UpdateHPInterface(characterData.currentHitPoints, characterData.maximumHitPoints);
        Destroy(hpParrySegmentLine.gameObject);
        #endregion
        #endregion

        getGraphicHandler.delegate_onImportantAnimationEvent += OnImportantAnimationEventExecuted;

        // The absorbable transform is set before AbsorbInit registers the character.
        absorbableTransform = transform;
        AbsorbInit();

        // Releases the kinematic state recorded in Awake, unless the character has been paused in
        // the meantime.
        if (needsCalculation)
        {
            if (needsCalculation_didDisableRigidbody)
            {
                needsCalculation_didDisableRigidbody = false;
                rigidBody.isKinematic = false;
            }
        }

        // A DisableOnReady request made before setup takes effect now.
        if (disableOnReady)
        {
            DisableOnReady();
        }


        // Coroutines cannot start on an inactive object, so the delayed snap only runs when
        // active.
        if (gameObject.activeSelf)
        {
            StartCoroutine(SpecialPhaseInitAcceleration());
        }
    }

    IEnumerator SpecialPhaseInitAcceleration()
    {
        // After 0.1 s the animator float jumps straight to the target instead of easing toward it.
        yield return new WaitForSeconds(0.1f);
        getCharacterAnimator.SetFloat("Special Phase", targetSpecialPhase);
    }

    public void DisableOnReady()
    {
        // Before setup, the request is stored and carried out at the end of SetupCharacter.
        if (!didInit)
        {
            disableOnReady = true;
            return;
        }

        gameObject.SetActive(false);
    }

    void UpdateHPInterface(float current, float max)
    {
        // Uses the data's maximum for the segment sizes and max for the final percentage.
        displayedHpAmount = current;

        float totalSegments = getTotalHpSegments;
        // Finds the segment holding the current hp, counting up from 0. If hp lies within the
        // bottom 7.5% of that segment, the display is raised to that level. With max 100 and
        // weights 2, 1, 1, the segments hold 50, 25 and 25 hp; hp 2 shows as 3.75, hp 51 as
        // 51.875, and hp 55 is unchanged.
        if (!isPlayer && characterData.combatModule.getParryPoints > 0)
        {
            float curValue = 0f;
            for (int i = 0; i < characterData.combatModule.getParryPointData.Length; i++)
            {
                float value = (characterData.combatModule.getParryPointData[i].getHpValue / getTotalHpSegments) * characterData.maximumHitPoints;

                if (characterData.currentHitPoints < curValue + value)
                {
                    float pointHp = curValue + value * 0.075f;
                    if (characterData.currentHitPoints < pointHp)
                    {
                        displayedHpAmount = pointHp;
                    }
                    break;
                }
                curValue += value;
            }

            if (parrySegmentLines != null && parrySegmentLines.Length > 0)
            {
                float percent = characterData.currentHitPoints / characterData.maximumHitPoints;
                float currentValue = 1f;
                for (int i = 0; i < characterData.combatModule.getParryPointData.Length - 1; i++)
                {
                    float value = characterData.combatModule.getParryPointData[i].getHpValue / totalSegments;
                    float finalValue = currentValue - value;
                    // Highlight on near.
                    if (percent > finalValue)
                    {
                        parrySegmentLines[i].localScale = new Vector3(3, 1, 1);
                        break;
                    }
                    else
                    {
                        parrySegmentLines[i].localScale = new Vector3(1.25f, 1, 1);
                        currentValue -= value;
                    }
                }
            }
        }

        float percentage = displayedHpAmount / max;

        // A bar without parry points only resizes the highlighter to the percentage and returns.
        if (characterData.getParryPoints == 0)
        {
            hpParrySegmentHighlighter.sizeDelta = new Vector3(hpBarRectTransform.sizeDelta.x * percentage, hpParrySegmentHighlighter.sizeDelta.y);
            return;
        }

        if (!didInit)
        {
            return;
        }

        float totalDistance = hpBarRectTransform.sizeDelta.x;
        float currentPercent = 1f;
        float targetedDistance = 0f;
        // Hp Segments
        if (hpSegments != null && hpSegments.Length > 0)
        {
            for (int i = 0; i < hpSegments.Length; i++)
            {
                float sizeValue = characterData.combatModule.getParryPointData[i].getHpValue / totalSegments;
                currentPercent -= sizeValue;

                if (hpSegments[i] == null)
                {
                    continue;
                }

                // Check if current percentage of our hp has reached this segment, if so, set the new size to this.
                if (percentage > currentPercent)
                {
                    targetedDistance = Mathf.Min(percentage - currentPercent, sizeValue) * totalDistance;
                }
                else
                {
                    targetedDistance = 0;
                }

                hpSegments[i].sizeDelta = new Vector3(targetedDistance, hpSegments[i].sizeDelta.y);
            }
        }
    }
    #endregion

    #region To Sort
    public Vector3 GetOriginPointVector(Data_AnimationEvent_Area.OriginPoint originPoint, bool requiresGround = false, float groundDistance = 1f)
    {
        // A missing socket or weapon tip leaves the point at the feet.
        Vector3 point = transform.position;
        switch (originPoint)
        {
            case Data_AnimationEvent_Area.OriginPoint.Feet: point = transform.position; break;
            case Data_AnimationEvent_Area.OriginPoint.LeftHand: if (GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.HandLeft) != null) { point = GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.HandLeft).position; } break;
            case Data_AnimationEvent_Area.OriginPoint.RightHand: if (GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.HandRight) != null) { point = GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.HandRight).position; } break;
            case Data_AnimationEvent_Area.OriginPoint.BetweenLeftAndRightHands: if ((GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.HandRight) != null) && (GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.HandLeft) != null)) { point = Vector3.Lerp(GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.HandRight).position, GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.HandLeft).position, 0.5f); } break;
            case Data_AnimationEvent_Area.OriginPoint.Head: if (GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.Head) != null) { point = GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.Head).position; } break;
            case Data_AnimationEvent_Area.OriginPoint.InFront:
                {
                    point = transform.position;
                    // InFront lies half the width ahead in the facing direction and 0.5 up; a
                    // facing of 0 keeps it centred.
                    point += Vector3.right * getFacingDirection * getCharacterData.othersModule.characterWidth / 2;
                    point += Vector3.up * 0.5f;
                    break;
                }
            case Data_AnimationEvent_Area.OriginPoint.WeaponTip:
                {
                    if (getCurrentlyEquippedWeaponGraphicHandlers.Count > 0 && getCurrentlyEquippedWeaponGraphicHandlers[0] != null)
                    {
                        Vector3 weaponTipPosition = getCurrentlyEquippedWeaponGraphicHandlers[0].getWeaponTipPosition;
                        // A tip position of Vector3.zero means the weapon reported no tip.
                        if (weaponTipPosition != Vector3.zero)
                        {
                            point = weaponTipPosition;
                        }
                    }
                    break;
                }
            case Data_AnimationEvent_Area.OriginPoint.RightLeg: if (GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.LegRight) != null) { point = GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.LegRight).position; } else { point = transform.position; } break;
            case Data_AnimationEvent_Area.OriginPoint.LeftLeg: if (GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.LegLeft) != null) { point = GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.LegLeft).position; } else { point = transform.position; } break;
        }

        // The ray starts 0.5 above the feet at the point's x and z and reaches down 0.5 +
        // groundDistance. A miss returns Vector3.zero, which callers get instead of the point.
        if (requiresGround)
        {
            RaycastHit hit;

            if (Physics.Raycast(new Vector3(point.x, transform.position.y + 0.5f, point.z), Vector3.down, out hit, 0.5f + groundDistance, GlobalParameters.instance.getAllGroundMask))
            {
                point = hit.point;
            }
            else
            {
                return Vector3.zero;
            }
        }

        return point;
    }

    /// <summary>
    /// Handles simple animation events from the character graphic handler.
    /// </summary>
    /// <param name="simpleEvent"></param>
    void OnSimpleAnimationEvent(Data_AnimationEvent_Simple simpleEvent)
    {
        // Return if this event requires to be used once and was already used.
        if (disabledUntilLanding.Contains(simpleEvent))
        {
            return;
        }

        // Worth to add or can this be used again after we leave the ground.
        if (simpleEvent.singleUseUntilLand && !onGround)
        {
            // A single-use event fired in the air is remembered until landing; on the ground it
            // can repeat.
            disabledUntilLanding.Add(simpleEvent);
        }

        #region Condition.

        // Each condition can stop the event. CurrentlyFrozen needs the combat handler waiting to
        // freeze the rigidbody, and LowOrUpwardsVelocity rejects falls faster than 4 units per
        // second. The enemy checks search a sphere of half the reach range, placed half the reach
        // ahead at mid height, for colliders tagged Character whose player flag differs from this
        // one.
        if (simpleEvent.eventCondition != Data_AnimationEvent_Simple.SetVelocityCondition.None)
        {
            if (simpleEvent.eventCondition == Data_AnimationEvent_Simple.SetVelocityCondition.CurrentlyFrozen)
            {
                if (!combatHandler.isWaitingToFreezeRigidbody)
                {
                    return;
                }
            }
            else if (simpleEvent.eventCondition == Data_AnimationEvent_Simple.SetVelocityCondition.LowOrUpwardsVelocity)
            {
                if (rigidBody.velocity.y < -4)
                {
                    return;
                }
            }
            else if (simpleEvent.eventCondition == Data_AnimationEvent_Simple.SetVelocityCondition.EnemyInFront
                || simpleEvent.eventCondition == Data_AnimationEvent_Simple.SetVelocityCondition.NoEnemyInFront)
            {
                Collider[] results = Physics.OverlapSphere(transform.position + Vector3.up * characterData.othersModule.characterHeight / 2 + Vector3.right * getFacingDirection * getWeaponReachRange / 2f, getWeaponReachRange * 0.5f);
                if (results.Length != 0)
                {
                    // Are there any characters?
                    bool foundCharacter = false;
                    foreach (Collider col in results)
                    {
                        if (col.CompareTag("Character"))
                        {
                            if(col.GetComponent<CharacterHandler>().getIsPlayer != isPlayer) {
                                foundCharacter = true;
                                break;
                            }
                        }
                    }

                    if(!foundCharacter && simpleEvent.eventCondition == Data_AnimationEvent_Simple.SetVelocityCondition.EnemyInFront) {
                        return;
                    }

                    if(foundCharacter && simpleEvent.eventCondition == Data_AnimationEvent_Simple.SetVelocityCondition.NoEnemyInFront) {
                        return;
                    }
                }
                else if (simpleEvent.eventCondition == Data_AnimationEvent_Simple.SetVelocityCondition.EnemyInFront)
                {
                    return;
                }
            }
            else if (simpleEvent.eventCondition == Data_AnimationEvent_Simple.SetVelocityCondition.NoWallInFront)
            {
                Collider[] results = Physics.OverlapSphere(transform.position + Vector3.up * characterData.othersModule.characterHeight / 2 + Vector3.right * getFacingDirection * getWeaponReachRange * 0.5f, getWeaponReachRange * 0.5f);
                if (results.Length != 0)
                {
                    foreach (Collider col in results)
                    {
                        // ORing the collider's layer bit into the mask leaves the mask unchanged
                        // only when that layer is already in it, so any frontal-ground collider
                        // blocks the event.
                        if ((globalParameters.getFrontalGroundMask | (1 << col.gameObject.layer)) == globalParameters.getFrontalGroundMask)
                        {
                            return;
                        }
                    }
                }
                else if (simpleEvent.eventCondition == Data_AnimationEvent_Simple.SetVelocityCondition.EnemyInFront)
                {
                    return;
                }
            }
        }
        #endregion

        #region Weapon Pulse
        if (simpleEvent.getPlayWeaponPulse)
        {
            foreach (WeaponGraphicHandler weaponGraphicHandler in getCurrentlyEquippedWeaponGraphicHandlers)
            {
                weaponGraphicHandler.PlayPulseEffect();
            }
        }
        #endregion

        #region Sound Effect
        if (simpleEvent.getCommonSoundData.getClips.Length != 0)
        {
            EffectHandler.PlayCommonSoundEffectAtPosition(transform.position, simpleEvent.getCommonSoundData, this);
        }
        #endregion

        #region Effect Attachment
        WeaponGraphicHandler wgh = null;

        if(getCurrentlyEquippedWeaponGraphicHandlers.Count > 0) {
            wgh = getCurrentlyEquippedWeaponGraphicHandlers[0];
        }
        // Camera shake runs when the combat effect played or when the shake is not tied to an
        // effect, and only when both magnitude and roughness are nonzero.
        if (EffectHandler.instance.PlayCharacterCombatEffect(simpleEvent.getCombatEffectData, this,  wgh,  simpleEvent.getOverrideOriginPoint, simpleEvent.getNewOriginPoint, simpleEvent.getDontRequireGround) != null || !simpleEvent.getIsEffectBasedShake)
        {
            if (simpleEvent.getCameraShake.magnitude != 0f && simpleEvent.getCameraShake.roughness != 0f)
                CameraShaker.Instance.ShakeOnce(simpleEvent.getCameraShake, transform.position);
        }
        #endregion

        #region Movement Modifications
        if (movementHandler != null)
        {
            // Velocity changes apply only when the event bypasses eligibility or the movement
            // handler allows a flight velocity change.
            if (simpleEvent.getBypassEligibility || movementHandler.changeFlightVelocityEligible)
            {
                if (simpleEvent.setVelocity != Vector2.zero)
                {
                    if (simpleEvent.removeKinematic)
                    {
                        // This will remove the kinematic even if it wasnt defined. Only for special cases.
                        rigidBody.isKinematic = false;
                    }
                    if (combatHandler.isFreezingRigidbody)
                    {
                        combatHandler.UnfreezeRigidbody();
                    }

                    // A running pull would override the new velocity, so it is stopped first. The
                    // x component is mirrored by facing: setVelocity (5, 3) facing left gives (-5,
                    // 3), and with flexible velocity on a classification 0 character rising at 6
                    // it becomes (-5, 6).
                    movementHandler.StopPullingPosition();
                    Vector3 targetVel = new Vector3(simpleEvent.setVelocity.x * facingDirection, simpleEvent.setVelocity.y);
                    if (((int)characterData.classification == 0 && simpleEvent.getFlexibleVelocity))
                    {
                        if (rigidBody.velocity.y > targetVel.y)
                        {
                            targetVel = new Vector3(targetVel.x, rigidBody.velocity.y);
                        }
                    }
                    rigidBody.velocity = targetVel;
                    // Strong vertical launches above 6 grant 0.5 s of fall-damage immunity.
                    if (Mathf.Abs(simpleEvent.setVelocity.y) > 6)
                    {
                        movementHandler.SetFallDamageImmunity(0.5f);
                    }
                }

                if (simpleEvent.freezesVelocity)
                {
                    combatHandler.FreezeRigidbody(simpleEvent.getFreezeDropRate);
                }
            }

        }
        #endregion

        #region Action Modifications
        // Stun(float) runs as an absolute, hard stun for the event's value.
        if (simpleEvent.stunCharacter != 0)
        {
            Stun(simpleEvent.stunCharacter);
        }

        // Movement blocking here can only raise an existing block.
        if (simpleEvent.blockMovement != 0f && movementHandler != null && movementHandler.blockNormalMovementDuration < simpleEvent.blockMovement)
        {
            movementHandler.blockNormalMovementDuration = simpleEvent.blockMovement;
        }

        if (!isPlayer && simpleEvent.getFaceTarget)
        {
            if (aiController.getAiKnowledge.currentTarget != null)
            {
                FaceTowardsPoint(aiController.getAiKnowledge.currentTarget.transform.position);
            }
        }

        if (simpleEvent.getPullCharacter != 0)
        {
            // Pull inversion is dropped when a ray along the facing direction within reach hits a
            // character whose data allows spreading. The pull goes to a point getPullCharacter
            // units ahead, ignoring pull immunity and allowing airborne pulls.
            bool pullInversion = simpleEvent.getAllowPullInversion;

            RaycastHit pullResultHit;
            if(pullInversion && Physics.Raycast(transform.position + Vector3.up * 0.5f, Vector3.right * facingDirection, out pullResultHit, getWeaponReachRange, 1 << globalParameters.getCharacterLayerMask, QueryTriggerInteraction.Collide)) {
                // Is there a character there?
                CharacterHandler hitCharacter = pullResultHit.transform.GetComponent<CharacterHandler>();
                if(hitCharacter != null && hitCharacter.characterData.othersModule.canBeSpread) {
                    pullInversion = false;
                }
            }

            PullPosition(transform.position + Vector3.right * facingDirection * simpleEvent.getPullCharacter, true, pullInversion, true, true, simpleEvent.getPullSpeedMultiplier);
        }
        #endregion
    }

    public void EquipItem(Data_Item_Equipable item, PlayerData_Inventory.EquipmentSlot slot)
    {
        equipmentHandler.EquipItem(item, slot);
    }

    public void UnequipSlot(PlayerData_Inventory.EquipmentSlot slot)
    {
        equipmentHandler.UnequipSlot(slot);
    }

    #region Audio
    /// <summary>
    /// Stores the offset from the character taken at attach time and an expiry set by the clip's
    /// length, so the source's clip has to be set when it is attached.
    /// </summary>
    struct AudioSourceAttachment
    {
        public AudioSource source;
        public Vector3 offset;
        public float removeAtTime;

        public AudioSourceAttachment(AudioSource source, Vector3 offset)
        {
            this.source = source;
            this.offset = offset;
            this.removeAtTime = Time.time + source.clip.length;
        }
    }
    List<AudioSourceAttachment> audioSourceAttached = new List<AudioSourceAttachment>();
    /// <summary>
    /// The offset is measured once here, and the source then follows the character at that offset.
    /// </summary>
    public void AttachAudioSource(AudioSource source)
    {
        UnityEngine.Vector3 offset = source.transform.position - transform.position;

        audioSourceAttached.Add(new AudioSourceAttachment(source, offset));
    }

    Vector3 lastFramePosition;
    void UpdateAttachedAudioSources()
    {
        // Sources only follow when a movement module exists and the character moved since last
        // frame.
        bool updateByMove = movementHandler != null && transform.position != lastFramePosition;

        for (int i = 0; i < audioSourceAttached.Count; i++)
        {
            if (Time.time >= audioSourceAttached[i].removeAtTime || !audioSourceAttached[i].source.isPlaying)
            {
                // Expired or stopped entries are removed; stepping i back rechecks the entry that
                // shifted into this slot.
                audioSourceAttached.RemoveAt(i);
                i--;
            }
            else if (updateByMove)
            {
                audioSourceAttached[i].source.transform.position = transform.position + audioSourceAttached[i].offset;
            }
        }
    }
    #endregion

    #region Character Effects Handling

    public void PlayCharacterEffect(string effectName)
    {
        // Effects play only if the graphic has an effects handler.
        if (characterGraphicHandler.getCharacterEffectsHandler != null)
        {
            characterGraphicHandler.getCharacterEffectsHandler.EffectName(effectName);
        }
    }
    #endregion

    #region Modifier Effects
    void UpdateModifierEffectFrames()
    {
        // Only regular enemies use frames, matching the delegates wired in Awake.
        if (isPlayer || isBoss)
        {
            return;
        }

        foreach (var frame in modifierEffectFrames)
        {
            if (frame.gameObject.activeSelf)
            {
                frame.UpdateCall();
            }
        }
    }

    void RefreshExistingModifierEffect(Profile_ModifierEffect modifierEffect, float currentDuration, float maxDuration, int stacksApplied)
    {
        foreach (var frame in modifierEffectFrames)
        {
            // Find a frame.
            if (frame.gameObject.activeSelf && frame.getEffect.originalProfile == modifierEffect)
            {
                frame.UpdateDurations(currentDuration, maxDuration);
                break;
            }
        }
    }

    void AddNewModifierEffect(Profile_ModifierEffect modifierEffect, float currentDuration, float maxDuration, int stacksApplied)
    {
        // Effects not marked as shown get no frame.
        if(!modifierEffect.getIsShown) {
            return;
        }

        // Find a frame to write this modifier on.
        foreach (var frame in modifierEffectFrames)
        {
            if (!frame.gameObject.activeSelf)
            {
                frame.gameObject.SetActive(true);
                frame.SetEffect(modifierEffect, currentDuration, maxDuration);
                return;
            }
        }

        // Create a new frame.
        var lastFrame = modifierEffectFrames[0];
        var newFrame = Instantiate(lastFrame.gameObject, lastFrame.transform.parent).GetComponent<UI_ModifierEffectsHandler_Frame>();
        newFrame.SetEffect(modifierEffect, currentDuration, maxDuration);

        modifierEffectFrames.Add(newFrame);

        uiCarrier.gameObject.SetActive(isPlayer ? false : (uiTogglesCount > 0));
    }

    public void RemoveModifierEffect(Profile_ModifierEffect modifierEffect)
    {
        if(!modifierEffect.getIsShown) {
            return;
        }

        UI_ModifierEffectsHandler_Frame frame = null;
        // Of the frames showing this effect, the one with the lowest current duration under 9000
        // is removed.
        float highestDuration = 9000;
        // Find a frame to write this modifier on.
        foreach (var f in modifierEffectFrames)
        {
            if (f.getEffect == modifierEffect && highestDuration > f.getCurrentDuration)
            {
                highestDuration = f.getCurrentDuration;
                frame = f;
            }
        }

        if (frame != null)
        {
            frame.gameObject.SetActive(false);
            // The hidden frame is moved past the active frames after it in the list, stopping at
            // the first inactive one, so the visible frames close up without a gap.
            bool foundframe = false;
            for (int i = 0; i < modifierEffectFrames.Count; i++)
            {
                if (foundframe)
                {
                    if (!modifierEffectFrames[i].gameObject.activeSelf)
                    {
                        break;
                    }

                    frame.transform.SetSiblingIndex(modifierEffectFrames[i].transform.GetSiblingIndex());
                    continue;
                }

                if (modifierEffectFrames[i] == frame)
                {
                    foundframe = true;
                }
            }
        }
    }

    #endregion

    #region Consumables
    public bool UseConsumable(Data_Item_Consumable consumable)
    {
        return getEquipmentHandler.UseConsumable(consumable);
    }
    #endregion


    public void HideWeaponForTime(float duration)
    {
        foreach (WeaponGraphicHandler wgh in getCurrentlyEquippedWeaponGraphicHandlers)
        {
            wgh.HideWeaponForTime(duration);
        }
    }

    /// <summary>
    /// Passes -1 to hide the weapons and 0 to show them.
    /// </summary>
    public void HideWeapon(bool isHidden)
    {
        foreach (WeaponGraphicHandler wgh in getCurrentlyEquippedWeaponGraphicHandlers)
        {
            wgh.HideWeaponForTime(isHidden ? -1 : 0);
        }

    }

    /// <summary>
    /// Changes the rigidbody directly, without updating the flags the needsCalculation pause uses.
    /// </summary>
    public void SetKinematic(bool isKinematic)
    {
        rigidBody.isKinematic = isKinematic;
    }
    #endregion
    #endregion
}
