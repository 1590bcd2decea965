/*
 * Reads player input each frame through the Rewired adapter and turns it into character commands:
 * movement, jumps and double jumps, dashes, parries, weapon actions, consumables, walking and menu
 * toggles. Update runs the per-frame chain: animator angle, flag expiry and walk first, then menu
 * toggles, then queued commands, weapon, jump and heal inputs, and movement. PersistentUpdate
 * reads parry and dash. Presses are edge-detected in HandleInput, and a press made while the
 * character cannot act is queued for 0.25 seconds and replayed by HandleActionQueue; dashes and
 * weapon swaps have their own retry windows. Weapon actions are picked by priority and gated by
 * action flags, which each executed action grants until a time derived from its length. Start must
 * run first, because it caches handlers, subscribes to character events, builds the input actions
 * and publishes the static instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using EZCameraShake;

[CreateAssetMenu(menuName = "Data/Character/Custom Module/Player/Controller")]
public class Character_CustomModule_PlayerController : Character_CustomModule
{
    /// <summary>
    /// Assigned at the end of Start and cleared in OnDestroy, so it is null before the controller
    /// has started.
    /// </summary>
    public static Character_CustomModule_PlayerController instance;

    #region Subclass Declarations

    public enum RegenerationDelay { Full, Half, Fraction, None }
    /// <summary>
    /// Signature of delegate_playerInput, which receives the input name whenever a press or a
    /// movement axis passes its threshold.
    /// </summary>
    public delegate void Delegate_PlayerInput(string inputName);

    [Space]
    [SerializeField] private CameraShaker.ShakeParameters cameraShake_onImpact;
    [SerializeField] private CameraShaker.ShakeParameters cameraShake_onHit;
    [SerializeField] private CameraShaker.ShakeParameters cameraShake_onLand;

    #endregion

    #region Inspector Declarations

    /// <summary>
    /// Returns null while no controller instance exists, so callers must check for null before the
    /// first Start or after destruction.
    /// </summary>
    public static CharacterHandler playerCharacter // SOLIDIFIED REFERENCE TO PLAYER CHARACTER
    {
        get
        {
            if (instance == null) return null;
            return instance.getCharacter;
        }
    }

    /// <summary>
    /// Starts far in the past so isParryInCooldown is false for the very first parry.
    /// </summary>
    private float lastParryCastTime = -9000;
    [Space(20), Header("Double Jump"), SerializeField] private Data_Talent doubleJump_requiredTalent;
    [SerializeField] private CameraShaker.ShakeParameters doubleJump_shake;
    [SerializeField] private float doubleJump_boostX = 1.3f;
    [SerializeField] private float doubleJump_boostY = 1.3f;
    [Space] [SerializeField] private Data_Talent walk_talentRequired;
    [SerializeField] private float walk_speedMultiplier = 0.3f;
    /// <summary>
    /// Greater than zero while at least one caller has blocked mobility consumables through
    /// BlockMobilityConsumables.
    /// </summary>
    public int getBlockMobilityConsumables { get => blockMobilityConsumables; }
    #endregion

    #region Inputs

    /// <summary>
    /// These strings are the Rewired action names read through RewiredInputAdapter.GetAxis; they
    /// also act as keys in currentInput, in the action queue and, for Walk, in the movement speed
    /// multipliers.
    /// </summary>
    public const string inputName_horizontal = "MoveDirection";
    public const string inputName_vertical = "LookHeight";
    public const string inputName_parryCommand = "Parry";
    public const string inputName_absorb = "Pull";
    public const string inputName_dash = "Dash";
    public const string inputName_weaponAction_main = "ActionMain";
    public const string inputName_weaponAction_second = "ActionSecond";
    public const string inputName_jump = "Jump";
    public const string inputName_walk = "Walk";
    public const string inputName_switchWeapon = "SwitchWeapon";
    public const string inputName_interact = "Interact";
    public const string inputName_heal = "Heal";
    public const string inputName_map = "Map";
    public const string inputName_inventory = "Inventory";
    public const string inputName_talentTree = "TalentTree";
    public const string inputName_settings = "Settings";
    public const string inputName_hideHUD = "HideHUD";

    #region Input Actions

    private System.Action controlAction_dash;
    private System.Action controlAction_weaponAction_main;
    private System.Action controlAction_weaponAction_second;
    private System.Action controlAction_jump;
    private System.Action controlAction_switchWeapon;
    private System.Action controlAction_interact;
    private System.Action controlAction_heal;
    private System.Action controlAction_parry;
    private System.Action controlAction_map;
    private System.Action controlAction_inventory;
    private System.Action controlAction_talentTree;
    private System.Action controlAction_settings;
    private System.Action controlAction_hideHud;

    #endregion

    #endregion

    #region Player Action Execution Queue

    /// <summary>
    /// How long, in seconds, a press made while the character cannot act stays queued before
    /// HandleActionQueue drops it.
    /// </summary>
    private const float actionQueueDuration = 0.25f;

    /// <summary>
    /// Name of the input whose action last ran; it is cleared when that input is released, and the
    /// long-press routine reads it to see whether the button is still held.
    /// </summary>
    private string executedActionInputName;

    /// <summary>
    /// Returns the queued input name only while an action is queued and fewer than 0.25 seconds
    /// have passed since it was queued; for example, an action queued at 10.0 is reported until
    /// 10.25, and after that an empty string is returned.
    /// </summary>
    public string getQueuedInputName
    {
        get
        {
            if (playerInputQueue_action != null && Time.time < playerInputQueue_time + actionQueueDuration) return playerInputQueue_name;
            return "";
        }
    }

    #endregion

    private bool walkMode;
    /// <summary>
    /// Counter rather than a flag, so several blockers can overlap and mobility consumables stay
    /// blocked until every block has been released.
    /// </summary>
    private int blockMobilityConsumables = 0;

    #region Handling Variables

    // Graphic Control
    [SerializeField] private float weaponFadeTime_visible = 0.1f;
    [SerializeField] private float weaponFadeTime_invisible = 0.35f;

    // Equipment Switching
    private float switchWeaponQueueTime = -1;


    // Universal Handling
    private float blockWeaponActionUntilTime;

    private bool _inputActive = true;
    private bool _hardBlockInput;
    /// <summary>
    /// Stamped when input is blocked or hard-blocked input is released; HandleInput ignores new
    /// presses for 0.3 seconds after this time.
    /// </summary>
    private float blockInputReleaseTime;
    [HideInInspector] public bool nextDeathIsQuick; // controls whether the quick death plays instead of the death screen
    /// <summary>
    /// When empty, the dead player's idle death loop uses the graphic handler's death animation
    /// instead.
    /// </summary>
    private string persistantDeathAnimation = "";

    /// <summary>
    /// Inputs currently held; a name stays here from its first frame above 0.5 until release, so an
    /// action fires once per press.
    /// </summary>
    private List<string> currentInput = new List<string>();

    // Movement
    private bool doubleJump_available = true;

    // Healing
    private string playerInputQueue_name = "";

    // Cast Preparation
    private float dashCommandQueue = -1;

    #endregion

    #region Delegates

    [HideInInspector] public Delegate_PlayerInput delegate_playerInput;
    public Delegate_Simple delegate_onFailedToActDueToLowStamina;

    #endregion

    #region Control Handlers

    public bool inputActive
    {
        get => _inputActive;
        // Disabling input also stops current movement and stamps the release time, which delays
        // later presses by 0.3 seconds in HandleInput.
        set
        {
            _inputActive = value;
            if (!value)
            {
                movementHandler.StopMovement();
                blockInputReleaseTime = Time.time;
            }
        }
    }
    public bool hardBlockInput
    {
        get => _hardBlockInput;
        // Only releasing the hard block stamps the release time, so presses in the first 0.3
        // seconds after release are ignored.
        set
        {
            _hardBlockInput = value;
            if (!value) blockInputReleaseTime = Time.time;
        }
    }
    /// <summary>
    /// For example, with the default 0.65 cooldown and a parry at 10.0, this is true until 10.65.
    /// </summary>
    public bool isParryInCooldown { get => Time.time - lastParryCastTime < parryCooldown; }
    #endregion

    #region Handlers

    private CharacterMovementHandler movementHandler;
    private CharacterRegenHandler regenHandler;
    private Character_CustomModule_PlayerAttributesHandler attributesHandler;
    private Character_CustomModule_Player_Parry playerParryHandler;
    private CharacterGraphicHandler graphicHandler;
    private Animator characterAnimator;

    #endregion

    #region Combat

    /// <summary>
    /// Action whose flags are current; set when an action actually starts and cleared with the
    /// flags.
    /// </summary>
    private Data_Item_Equipable_Weapon.ActionData currentActionData;
    /// <summary>
    /// Action selected by WeaponAction or the long-press lead that ExecuteAction and
    /// SetFlagOnActionExecute read.
    /// </summary>
    private Data_Item_Equipable_Weapon.ActionData queuedActionData;
    private System.Action playerInputQueue_action;
    private float playerInputQueue_time;
    /// <summary>
    /// Flags granted by the current action; HasFlag's default case matches required flags against
    /// this array.
    /// </summary>
    private string[] currentActionFlags = new string[0];
    [SerializeField] private float parryCooldown = 0.65f;
    public CharacterHandler getCharacter { get => _owner; }
    public Data_ArmorSet getCurrentlyEquippedArmorSet { get => owner.getEquipmentHandler.getCurrentlyEquippedArmorSet; }
    private bool lastActionWasMain;
    public bool getLastActionWasMain { get => lastActionWasMain; }
    /// <summary>
    /// Running long-press lead routine, if any, kept so a weapon recoil can stop it.
    /// </summary>
    private Coroutine longPressLeadCoroutine;
    /// <summary>
    /// Global multiplier applied to every weapon action's stamina cost, read once in Start.
    /// </summary>
    private float actionStaminaCostMultiplier = 1;

    #endregion

    #region Awake

    protected override void Start()
    {
        // A zero checkpoint position is treated as unset and leaves the character where the scene
        // placed it.
        if (checkpointPosition != Vector3.zero) _transform.position = checkpointPosition;

        movementHandler = _owner.getMovementHandler;
        regenHandler = _owner.getRegenHandler;
        characterAnimator = _owner.getCharacterAnimator;
        graphicHandler = _owner.getGraphicHandler;
        attributesHandler = owner.getCustomModule<Character_CustomModule_PlayerAttributesHandler>();

        UI_PlayerHud.instance.SetTargetCharacter(_owner);

        // The character event subscriptions feed camera shake, ardor, flag clearing, double-jump
        // reset and death handling.
        _owner.getDelegates.delegate_combat_onImpactTaken += Event_OnTakeImpact;
        owner.getDelegates.delegate_combat_hitTaken += Event_OnTakeHit;
        _owner.getDelegates.delegate_onStaggerTaken += ClearFlagsOnEvent;
        _owner.getDelegates.delegate_onDashExecution += OnDash;
        _owner.getDelegates.delegate_onHitFreeze += AddTimeToFlagOnHitFreeze;
        _owner.getDelegates.delegate_onEnterGround += Event_OnLand;
        _owner.getDelegates.delegate_onDeath += OnPlayerDied;
        _owner.getDelegates.delegate_onWeaponRecoil += OnWeaponRecoil;
        PlayerData_Inventory.instance.delegate_equipmentChanged += OnEquipmentChange;

        actionStaminaCostMultiplier = GlobalParameters.instance.getCombatParameters.getActionStaminaCostMultiplier;

        // Each control action is built once here as a lambda, so HandleInput can store it in the
        // queue and invoke it later.
        controlAction_weaponAction_main = () => WeaponAction(true);
        controlAction_weaponAction_second = () => WeaponAction(false);
        controlAction_dash = () => DashCommand();
        controlAction_parry = () => ParryCommand();
        controlAction_jump = () => Jump();
        controlAction_switchWeapon = () => SwapWeapons();
        controlAction_interact = () => InteractionHandler.instance.InteractCommand();
        controlAction_heal = () => StartHealingChannel();
        controlAction_map = () => PressedMap();
        controlAction_inventory = () => PressedInventory();
        controlAction_talentTree = () => PressedTalentTree();
        controlAction_settings = () => PressedSettings();
        controlAction_hideHud = () => PressedHideHUD();

        RewiredInputAdapter.ChangeControllerMapMode(RewiredInputAdapter.ControllerMapMode.Gameplay, true);

        // Set last, so playerCharacter only becomes non-null once every handler above is cached.
        instance = this;
    }

    #endregion

    #region Handling

    public override void Update() // Every frame passes through this section
    {
        // Everything below reads the owning character, so nothing runs without one.
        if (_owner == null) return;

        // These three run even while input is hard-blocked, so flags still expire and walk mode
        // can still switch off.
        UpdateAnimatorGroundAngle();
        CheckActionFlagsTime();
        UpdateWalk();

        if (hardBlockInput) return;

        // Menu toggles are not read while the screen is faded out, and they do not require
        // control, so they work during stuns.
        if (!GUI_FadeScreenHandler.instance.getIsFadedOut)
        {
            HandleInput(inputName_map, controlAction_map, false);
            HandleInput(inputName_inventory, controlAction_inventory, false);
            HandleInput(inputName_talentTree, controlAction_talentTree, false);
            HandleInput(inputName_settings, controlAction_settings, false);
            HandleInput(inputName_hideHUD, controlAction_hideHud, false);
        }

        // Gameplay commands, queued actions and movement need input to be active.
        if (!inputActive) return;

        HandleControllerActionBarSelection();
        HandleWeaponSwappingQueue();
        HandleDashCommandQueue();
        HandleActionQueue();
        ActionControl();
        UpdateMovement();

        // Once the dead player has been on the ground for more than one second, the death pose is
        // replayed each frame, using the persistent animation when one is set.
        if (!_owner.getIsAlive && movementHandler.getOnGround && Time.time - _owner.getDeathTime > 1) _owner.getCharacterAnimator.Play(persistantDeathAnimation == "" ? _owner.getGraphicHandler.getDeathAnimation : persistantDeathAnimation);
    }

    public override void PersistentUpdate()
    {
        base.PersistentUpdate();
        if (_owner == null) return;

        // Parry and dash pass false for requiresControl, so they run right away; their own methods
        // decide whether they can act or should retry.
        if (hardBlockInput || !inputActive) return;

        HandleInput(inputName_parryCommand, controlAction_parry, false);
        HandleInput(inputName_dash, controlAction_dash, false);
    }

    public override void OnDestroy()
    {
        instance = null;

        _owner.getDelegates.delegate_actionExecuted -= SetFlagOnActionExecute;
        PlayerData_Inventory.instance.delegate_equipmentChanged -= OnEquipmentChange;
    }

    /// <summary>
    /// An empty slot unequips it; an item whose type derives from Data_Item_Equipable is equipped
    /// into that slot; any other item is ignored.
    /// </summary>
    void OnEquipmentChange(PlayerData_Inventory.EquipmentSlot slot, PlayerData_Inventory.ItemMeta itemOnSlot)
    {
        if (itemOnSlot == null)
        {
            playerCharacter.UnequipSlot(slot);
            return;            
        }

        Data_Item item = itemOnSlot.getItem;

        if (item.GetType().IsSubclassOf(typeof(Data_Item_Equipable)))
        {
            playerCharacter.EquipItem((Data_Item_Equipable)item, slot);
            return;
        }
    }

    /// <summary>
    /// Uses the shorter fade time when showing and the longer one when hiding.
    /// </summary>
    private void SetWeaponVisibility(bool isVisible)
    {
        foreach (WeaponGraphicHandler weaponGraphic in _owner.getCurrentlyEquippedWeaponGraphicHandlers) weaponGraphic.ToggleVisible(isVisible, isVisible ? weaponFadeTime_visible : weaponFadeTime_invisible);
    }

    private Coroutine resumingWeaponVisibilityHandler;
    /// <summary>
    /// Restarts the resume routine on each call, so only the latest call decides when weapons come
    /// back.
    /// </summary>
    public void HideWeaponUntilControlResume(bool blockIdleJointRotation = true)
    {
        SetWeaponVisibility(false);
        if (resumingWeaponVisibilityHandler != null) owner.StopCoroutine(resumingWeaponVisibilityHandler);
        resumingWeaponVisibilityHandler = owner.StartCoroutine(ResumeWeaponVisiblityOnControl(blockIdleJointRotation));
    }

    /// <summary>
    /// Waits at least 0.5 seconds, then until the hard block is released and the player can
    /// control, before showing weapons and restoring idle joint rotation.
    /// </summary>
    IEnumerator ResumeWeaponVisiblityOnControl(bool blockIdleJointRotation)
    {
        if (blockIdleJointRotation) owner.getGraphicHandler.setBlockIdleJointRotation = true;
        yield return new WaitForSeconds(0.5f);
        while (hardBlockInput) yield return null;
        while (!playerCharacter.canControl) yield return null;
        SetWeaponVisibility(true);
        if (blockIdleJointRotation) owner.getGraphicHandler.setBlockIdleJointRotation = false;
    }

    private void UpdateAnimatorGroundAngle()
    {
        if (!characterAnimator.isActiveAndEnabled) return;

        float angle = 0;
        // The angle between the ground normal and the facing direction, minus 90, gives 0 on flat
        // ground and a positive value when the slope rises ahead. For example, a 20 degree uphill
        // normal is 110 degrees from the facing direction, which gives 20.
        if (movementHandler.getOnGround) angle = Vector3.Angle(movementHandler.getFlag_groundNormal, Vector3.right * _owner.getFacingDirection) - 90;
        // Damped over 0.5 seconds so the animator blends rather than snapping on uneven ground.
        characterAnimator.SetFloat("Ground Angle", angle, 0.5f, 2f * Time.deltaTime);
    }

    private void DashCommand()
    {
        // A failed dash keeps being retried by HandleDashCommandQueue: for 0.4 seconds when the
        // stun duration is -1, otherwise for 0.2 seconds.
        if (!_owner.Dash())
        {
            dashCommandQueue = Time.time + (getCharacter.getStunDuration == -1 ? 0.4f : 0.2f);
        }
    }

    private void AbsorbCommand()
    {
        // Read as a level, not a press, so absorb is requested every frame the pull axis is above
        // zero.
        if (RewiredInputAdapter.GetAxis(inputName_absorb) > 0) Character_CustomModule_Player_Absorb.instance.StartAbsorb();
    }

    private float clearFlagsTime;
    /// <summary>
    /// Set when an airborne action blocks further air actions; the main and second variants record
    /// which button acted in the air. All three are cleared on landing.
    /// </summary>
    private bool blockAirActions;
    private bool blockAirActions_main;
    private bool blockAirActions_second;
    public bool getAirCastLimited { get => blockAirActions; }

    private void CheckActionFlagsTime()
    {
        // A zero clearFlagsTime means no flags are waiting to expire.
        if (clearFlagsTime == 0 || Time.time < clearFlagsTime) return;

        ClearActionFlags();
    }

    /// <summary>
    /// A recoil drops the current flags and cancels any pending long-press follow-up.
    /// </summary>
    private void OnWeaponRecoil()
    {
        ClearActionFlags();
        if (longPressLeadCoroutine != null)
        {
            owner.StopCoroutine(longPressLeadCoroutine);
            longPressLeadCoroutine = null;
        }
    }

    private void PressedHideHUD()
    {
        GUIHandler.instance.ToggleHUD();
        UIMenu.CloseMenu();
    }

    private void PressedMap()
    {
        GUI_ControlPanel.instance.ToggleMap();
    }

    private void PressedInventory()
    {
        GUI_ControlPanel.instance.ToggleInventory();
    }

    private void PressedTalentTree()
    {
        GUI_ControlPanel.instance.ToggleTalentTree();
    }

    private void PressedSettings()
    {
        GUI_ControlPanel.instance.ToggleMenu();
    }

    private void HandleControllerActionBarSelection()
    {
        // Slots 2 and 3 exclude each other, and slots 1 and 4 are then checked separately, so one
        // frame can use two slots. Indices are zero-based, so bar 1 maps to index 0.
        if (RewiredInputAdapter.GetAxis("UseActionBar2") > 0.5f)
        {
            UseConsumableAtIndex(1);
        }
        else if (RewiredInputAdapter.GetAxis("UseActionBar3") > 0.5f)
        {
            UseConsumableAtIndex(2);
        }

        if (RewiredInputAdapter.GetAxis("UseActionBar1") > 0.5f)
        {
            UseConsumableAtIndex(0);
            return;
        }
        if (RewiredInputAdapter.GetAxis("UseActionBar4") > 0.5f)
        {
            UseConsumableAtIndex(3);
            return;
        }
    }

    /// <summary>
    /// Each true call must later be paired with a false call, or the counter stays positive and
    /// mobility consumables stay blocked.
    /// </summary>
    public void BlockMobilityConsumables(bool isBlocked)
    {
        blockMobilityConsumables += isBlocked ? 1 : -1;
    }

    private void UseConsumableAtIndex(int index)
    {
        // Consumables can only be used while grounded; empty slots, blocked mobility items and
        // items with no quantity left are ignored.
        if (!_owner.onGround) return;

        Data_Item_Consumable consumable = UI_ActionBarHandler.instance.GetConsumableAtIndex(index);
        if (blockMobilityConsumables > 0 && consumable != null && consumable.getMobilityConsumable) return;
        if (consumable == null) return;
        if (PlayerData_Inventory.instance.GetItemMeta(consumable).quantity <= 0) return;
        _owner.UseConsumable(consumable);
    }

    private void HandleWeaponSwappingQueue()
    {
        // Swaps once control returns, as long as no more than 0.8 seconds have passed since the
        // press was queued.
        if (switchWeaponQueueTime == -1) return; // there is no current switching weapon queue
        if (!_owner.canControl) return; // player can't act, don't swap
        if (Time.time < switchWeaponQueueTime + 0.8f) // if no more than 0.8 seconds have passed since the queueing, swap weapons
        {
            switchWeaponQueueTime = -1;
            SwapWeapons();
        }
    }

    private void HandleDashCommandQueue()
    {
        if (dashCommandQueue == -1) return;

        // Retries the dash every frame until it succeeds or its window passes.
        if (Time.time < dashCommandQueue)
        {
            if (owner.Dash()) dashCommandQueue = -1;
        }
        else dashCommandQueue = -1;
    }

    private void HandleActionQueue()
    {
        if (playerInputQueue_action == null) return; // If there is no queued action

        if (_owner.canControl) // If Character can control
        {
            // A queued delegate equal to Jump, as LateQueueAction stores, waits until the
            // character is grounded; other queued actions run as soon as control returns.
            if (playerInputQueue_action != Jump || (playerInputQueue_action == Jump && movementHandler.getOnGround)) // Unless the action is a jump and the character is not on ground
            {
                // Recording the input name lets the long-press routine follow a button whose
                // action was replayed from the queue.
                executedActionInputName = playerInputQueue_name;
                playerInputQueue_action(); // Invoke queued action
                playerInputQueue_action = null;
                return;
            }
        }
        // Queued actions expire 0.25 seconds after the press. For example, a press at 5.0 that
        // still cannot run at 5.26 is dropped.
        if (Time.time > playerInputQueue_time + actionQueueDuration) playerInputQueue_action = null; // Clear outdated action queues
    }

    public void ResetActionQueue()
    {
        owner.StartCoroutine(ResetActionQueueDelay());
    }

    IEnumerator ResetActionQueueDelay()
    {
        // Waits until the end of the frame so a press queued later in the same frame is cleared as
        // well.
        yield return new WaitForEndOfFrame();
        playerInputQueue_action = null;
    }

    private void Event_OnTakeImpact(Vector3 impact)
    {
        CameraShaker.Instance.ShakeOnce(cameraShake_onImpact, transform.position, false, GlobalParameters.CameraShakeParameters.ShakePreset.None);
    }

    private float ardorLastHitTakenTime;

    private void Event_OnTakeHit(HitParameters hitParameters)
    {
        // Hits with no power cause no shake, vibration or ardor.
        if (hitParameters.hitPower <= 0) return;
        CameraShaker.Instance.ShakeOnce(cameraShake_onHit, transform.position, false, GlobalParameters.CameraShakeParameters.ShakePreset.None);
        ControllerVibrationHandler.instance.VibrateControllerPreset(ControllerVibrationHandler.VibrationPresetEnum.Player_TakeHit);

        // Ardor from taking hits is granted at most once every 3 seconds, and only when the hit
        // has a hitter.
        if (Time.time - ardorLastHitTakenTime > 3)
        {
            if (hitParameters.hitter != null)
            {
                Character_CustomModule_PlayerAttributesHandler.instance.ardor += Character_CustomModule_PlayerAttributesHandler.instance.getArdorGain_takeHit;
                ardorLastHitTakenTime = Time.time;
            }
        }
    }

    private void Event_OnLand()
    {
        ClearAirCastLimit();
        doubleJump_available = true;

        // Check how hard the character hit the ground and play appropriate shake
        if (Time.time - movementHandler.getEnterAirTime <= 0.75f) return; // Just a frame already shakes the harded, so this is a way to make a soft floor impact.

        if (Mathf.Abs(movementHandler.getLastFrameVelocity.y) > 16)
            CameraShaker.Instance.ShakeOnce(cameraShake_onLand, transform.position, false, GlobalParameters.CameraShakeParameters.ShakePreset.None);

    }

    public void ResetDoubleJump()
    {
        doubleJump_available = true;
    }

    public void ClearAirCastLimit()
    {
        blockAirActions = false;
        blockAirActions_main = false;
        blockAirActions_second = false;
    }

    private void UpdateMovement()
    {
        if (hardBlockInput) return;

        float moveDirection = RewiredInputAdapter.GetAxis(inputName_horizontal);
        // Values inside the 0.5 dead zone count as no movement; beyond it only the sign is used,
        // so 0.7 and 1.0 both give 1.
        if (moveDirection > 0.5f || moveDirection < -0.5f)
        {
            _owner.moveOrderDirection = moveDirection > 0 ? 1 : -1;
            delegate_playerInput?.Invoke(inputName_horizontal);
        }
        else _owner.moveOrderDirection = 0;

        float lookHeight = RewiredInputAdapter.GetAxis(inputName_vertical);
        if (lookHeight > 0.5f || lookHeight < -0.5f)
        {
            // This branch is only reached when the magnitude is above 0.5, so the 0.4 thresholds
            // always give 1 or -1 here.
            _owner.moveOrderHeight = lookHeight > 0.4f ? 1 : lookHeight < -0.4f ? -1 : 0;
            delegate_playerInput?.Invoke(inputName_vertical);
        }
        else _owner.moveOrderHeight = 0;
    }

    private void ActionControl()
    {
        // Weapon, jump, interact and heal require control and are queued otherwise; weapon
        // switching passes false and handles its own queue in SwapWeapons.
        HandleInput(inputName_weaponAction_main, controlAction_weaponAction_main);
        HandleInput(inputName_weaponAction_second, controlAction_weaponAction_second);
        HandleInput(inputName_jump, controlAction_jump);
        HandleInput(inputName_switchWeapon, controlAction_switchWeapon, false);
        HandleInput(inputName_interact, controlAction_interact);
        HandleInput(inputName_heal, controlAction_heal);
        AbsorbCommand();
    }

    private void ParryCommand()
    {
        if (playerParryHandler == null)
            playerParryHandler = owner.getCustomModule<Character_CustomModule_Player_Parry>();

        // The checks run in order: cooldown, 0.4 seconds after a hit, indefinite stun, absorb (a
        // parry press pulls instead), grounded, hard-stun limits, and a busy parry handler.
        if (isParryInCooldown) return;
        if ((Time.time - playerCharacter.getCombatHandler.getLastHitTakenTime) < 0.4f) return;

        if (playerCharacter.getIsStunned && playerCharacter.getStunDuration == -1) return;

        if (Character_CustomModule_Player_Absorb.instance.isAbsorbActive)
        {
            Character_CustomModule_Player_Absorb.instance.PullIfPossible();
            return;
        }

        if (!owner.onGround) return;

        if (owner.getIsHardStun)
        {
            // During a hard stun the parry is refused if the player is dashing with more than 0.4
            // seconds of stun left, or is in a non-weapon stun with more than 0.3 seconds left.
            if ((owner.getIsDashing && owner.getStunDuration > 0.4f) || (!owner.getIsDashing && !owner.getCurrentActionIsWeaponAction && owner.getStunDuration > 0.3f)) return;
        }

        if (playerParryHandler != null && playerParryHandler.getIsBusy) return;

        lastParryCastTime = Time.time;
        // Clears any movement lock so the parry can start at once.
        movementHandler.blockNormalMovementDuration = 0;
        playerParryHandler.StartParry();
    }

    private void SwapWeapons()
    {
        if (_owner.canControl)
        {
            PlayerData_Inventory.instance.SwapWeapons();
            GlobalParameters.instance.getSoundParameters.getWeaponSwap.Play();
            // An active freeze longer than 0.2 seconds is replaced with a short one when weapons
            // are swapped.
            if (owner.getCombatHandler.getCurrentFreezeDuration > 0.2f) owner.getCombatHandler.FreezeRigidbody(2.25f, 0.2f);
        }
        else switchWeaponQueueTime = Time.time;
    }

    private void StartHealingChannel()
    {
        regenHandler.StartRegen();
    }

    #endregion

    #region Check For Action Inputs

    private void HandleInput(string inputName, System.Action methodName, bool requiresControl = true)
    {
        if (RewiredInputAdapter.GetAxis(inputName) > 0.5f) // If any amount of input is received during this frame, and...
        {
            if (!currentInput.Contains(inputName)) // ... the input is not already into current input list...
            {
                currentInput.Add(inputName); // ... add it to the list so it doesn't keep executing every update frame
                // Presses within 0.3 seconds of input being unblocked are still marked as held, so
                // they do not fire and do not fire later either.
                if (Time.time - blockInputReleaseTime > 0.3f) // ... and if not less than 0.3 seconds went into releasing block action...
                {
                    // Listeners hear every accepted press, including presses that only get queued.
                    delegate_playerInput?.Invoke(inputName);
                    if (_owner.canControl || !requiresControl) // ... if player can currently control, delegate action...
                    {
                        executedActionInputName = inputName;
                        methodName();
                    }
                    else  // ... but if he can't, store action into a queue when control comes back and end the method.
                    {
                        // Only one action can be queued; a newer queued press replaces the older
                        // one.
                        playerInputQueue_action = methodName;
                        playerInputQueue_name = inputName;
                        playerInputQueue_time = Time.time;
                    }
                }
            }
        }
        else if (RewiredInputAdapter.GetAxis(inputName) < 0.5f)
        {
            if (currentInput.Contains(inputName)) // When the input is released, remove it from current input list...
            {
                currentInput.Remove(inputName);
                // Releasing the button that ran the last action clears it, which the long-press
                // routine detects.
                if (executedActionInputName != "" && executedActionInputName == inputName) executedActionInputName = "";
            }
        }
    }

    /// <summary>
    /// Each entry in requiredActionFlags is an alternative, and '+' inside an entry joins flags
    /// that must all hold. For example, with entries "On Air+A" and "Enemy In Front", the result is
    /// true when the player is airborne with flag A, or when an enemy is ahead.
    /// </summary>
    private bool HasActionFlags(Data_Item_Equipable_Weapon.ActionData actionData)
    {
        if (actionData.requiredActionFlags.Length == 0) return true;

        bool returningValue = true;

        foreach (string requiredFlag in actionData.requiredActionFlags)
        {
            string[] requiredFlagSplit = requiredFlag.Split('+');

            bool hasCurrentFlag = true;
            foreach (string flag in requiredFlagSplit)
            {
                if (HasFlag(flag)) continue;

                hasCurrentFlag = false;
                break;
            }

            if (!hasCurrentFlag) continue;

            // At least one entry matched completely; the inverted variable is turned back into
            // true below.
            returningValue = false;
            break;
        }

        if (returningValue) return false;

        return true;
    }

    private void WeaponAction(bool mainAction)
    {
        // Presses are ignored during the 0.3 seconds after a double jump and when no main weapon
        // is equipped.
        if (Time.time < blockWeaponActionUntilTime) return;

        if (_owner.getEquippedItems.mainWeapon.itemData == null) return;

        // While absorb is active, the weapon press ends it instead, with a pull first for the main
        // button.
        if (Character_CustomModule_Player_Absorb.instance.isAbsorbActive)
        {
            if (mainAction) Character_CustomModule_Player_Absorb.instance.Pull();
            Character_CustomModule_Player_Absorb.instance.AbsorbEnd();
            return;
        }

        queuedActionData = null;

        if (blockAirActions) return;

        Data_Item_Equipable_Weapon currentlyEquippedWeapon = (Data_Item_Equipable_Weapon)_owner.getEquippedItems.mainWeapon.itemData;
        Data_Item_Equipable_Weapon.ActionData[] actions = mainAction ? currentlyEquippedWeapon.actionData_main : currentlyEquippedWeapon.actionData_second;
        if (actions == null) return;

        lastActionWasMain = mainAction;

        // Array.Sort reorders the weapon's own array in place, from highest to lowest
        // actionPriority, so the first eligible entry wins.
        System.Array.Sort(actions, (action1, action2) => action2.actionPriority.CompareTo(action1.actionPriority));

        foreach (Data_Item_Equipable_Weapon.ActionData action in actions)
        {
            if (!action.enabled) continue;

            // After an air action has used this button, an action is skipped when every one of its
            // required flags is exactly "On Air"; on the second button an action with no required
            // flags also counts, because 0 equals 0.
            if ((action.requiredActionFlags.Length > 0 && mainAction && blockAirActions_main) || (!mainAction && blockAirActions_second))
            {
                int airFlagsInMeta = 0;
                foreach (string requiredFlag in action.requiredActionFlags)
                {
                    if (!requiredFlag.Contains("On Air")) continue;
                    if (requiredFlag.Replace("On Air", "").Length != 0) continue;

                    airFlagsInMeta++;
                }

                if (airFlagsInMeta == action.requiredActionFlags.Length) continue;
            }

            // Actions that need direction input are only chosen while the horizontal axis is
            // non-zero.
            if(action.requiresDirectionInput == Data_Item_Equipable_Weapon.ActionData.RequiredDirectionInput.NotRequired || RewiredInputAdapter.GetAxis(inputName_horizontal) != 0)
            {
                if(action.requiredActionFlags.Length == 0 || HasActionFlags(action))
                {
                    queuedActionData = action;
                    break;
                }
            }
        }

        if (queuedActionData != null) ExecuteAction(mainAction);
    }

    private void ExecuteAction(bool mainAction)
    {
        Data_Item_Equipable_Weapon currentlyEquippedWeapon = (Data_Item_Equipable_Weapon)_owner.getEquippedItems.mainWeapon.itemData;

        // Cost is the action's base cost times the global and weapon multipliers. For example, 20
        // with a global 1 and a weapon 1.5 gives 30.
        float totalStaminaCost = queuedActionData.action.getStaminaCost * actionStaminaCostMultiplier;
        totalStaminaCost *= currentlyEquippedWeapon.staminaCostMultiplier;
        // StaminaCost returning false means the action is refused and low-stamina listeners are
        // notified.
        if (!attributesHandler.StaminaCost(totalStaminaCost, queuedActionData.action.getStaminaRegenDelay))
        {
            NotifyInsuficientStamina();
            return;
        }

        if (queuedActionData.action == null)
        {
            Debug.LogError("You have tried to execute a null action.");
            return;
        }

        // Ending Weapon Action unseathe if currently executing
        if (resumingWeaponVisibilityHandler != null)
        {
            owner.StopCoroutine(resumingWeaponVisibilityHandler);
            SetWeaponVisibility(true);
            owner.getGraphicHandler.setBlockIdleJointRotation = false;
        }

        // If the action starts now its flags are set right away; if not, the method is subscribed
        // to the character's action-executed event and sets the flags once the action actually
        // runs.
        if (_owner.ExecuteAction(queuedActionData.action,
            CharacterHandler.ActionExecutionParameters.FaceTarget,
            CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction,
            CharacterHandler.ActionExecutionParameters.WeaponAction))
        {
            SetFlagOnActionExecute(queuedActionData.action);
            // Auto-rotation only applies to offensive actions while the window set through
            // SetActionAutoRotationTime is still open.
            if (queuedActionData.action.getOffensiveAction) if (Time.time < nextActionAutoRotationTime) ActionAutoRotation();
        }
        else _owner.getDelegates.delegate_actionExecuted += SetFlagOnActionExecute;

        // Setting long press lead if present
        if (queuedActionData.action.getHasLongPressLead) longPressLeadCoroutine = owner.StartCoroutine(HandleLongPressLeadRoutine());

        // Blocking air actions if needed
        if (!owner.onGround)
        {
            // Starting an action in the air marks its button as used and, when the action asks for
            // it, blocks all further air actions until landing.
            if (queuedActionData.action.getBlocksAirActions) blockAirActions = true;
            if (mainAction) blockAirActions_main = true;
            else blockAirActions_second = true;
            AirWeaponActionFreeze();
        }
    }

    public void NotifyInsuficientStamina()
    {
        delegate_onFailedToActDueToLowStamina?.Invoke();
    }

    public void AirWeaponActionFreeze()
    {
        if (movementHandler.getOnGround) return;

        // No freeze once the fall is longer than the limit for the kind of action last used (main
        // action or action extension).
        if (owner.getMovementHandler.getFallDistance > (getLastActionWasMain == true ? GlobalParameters.instance.getFallingParameters.getMaxAirFreezeDistance_action : GlobalParameters.instance.getFallingParameters.getMaxAirFreezeDistance_actionExtension)) return;

        // Keeps 20% of horizontal speed and all vertical speed before the freeze.
        owner.getRigidBody.velocity = new Vector3(owner.getRigidBody.velocity.x * 0.2f, owner.getRigidBody.velocity.y, owner.getRigidBody.velocity.z);
        owner.getCombatHandler.FreezeRigidbody(0.8f, 1f);
    }

    private float nextActionAutoRotationTime = -1;

    /// <summary>
    /// A sphere of half the weapon reach, centred half a reach ahead at mid height, looks for a
    /// non-player character. Only if none is ahead does it check the same spot behind, turning
    /// around when something is there.
    /// </summary>
    private void ActionAutoRotation()
    {
        bool needsTurnAround = true;

        // Checking Ahead
        Collider[] nearbyTargets = Physics.OverlapSphere(transform.position + Vector3.up * playerCharacter.getCharacterData.othersModule.characterHeight / 2 + Vector3.right * playerCharacter.getFacingDirection * playerCharacter.getWeaponReachRange * 0.5f, playerCharacter.getWeaponReachRange * 0.5f, (int)GlobalParameters.instance.getCharacterLayerMask);
        if (nearbyTargets.Length != 0) foreach (Collider target in nearbyTargets) if (target.CompareTag("Character") && !target.GetComponent<CharacterHandler>().getIsPlayer)
                {
                    needsTurnAround = false;
                    break;
                }

        // Conditions
        if (needsTurnAround)
        {
            needsTurnAround = false;
            // Checking Behind
            Collider[] nearbyTargets2 = Physics.OverlapSphere(transform.position + Vector3.up * playerCharacter.getCharacterData.othersModule.characterHeight / 2 - Vector3.right * playerCharacter.getFacingDirection * playerCharacter.getWeaponReachRange * 0.5f, playerCharacter.getWeaponReachRange * 0.5f, (int)GlobalParameters.instance.getCharacterLayerMask);
            if (nearbyTargets2.Length != 0) foreach (Collider target in nearbyTargets2) if (target.CompareTag("Character") && !target.GetComponent<CharacterHandler>().getIsPlayer)
                    {
                        needsTurnAround = true;
                        break;
                    }

            // Rotation
            if (needsTurnAround) playerCharacter.SetFacingDirectionInstant(playerCharacter.getFacingDirection * -1);
        }

        // Closes the window, so each SetActionAutoRotationTime call allows at most one turn.
        nextActionAutoRotationTime = -1;
    }

    IEnumerator HandleLongPressLeadRoutine()
    {
        // The input name is restored after the delay, because releasing the button during the wait
        // clears executedActionInputName.
        string initialAction = executedActionInputName;
        yield return new WaitForSeconds(queuedActionData.action.getLongPressFireDelay);
        yield return new WaitForEndOfFrame();

        executedActionInputName = initialAction;

        bool didHotfix = false;
        // The lead fires only while the same button is still held and the current action offers a
        // lead whose flags hold. A failed check gets one more frame before the routine gives up.
        while (executedActionInputName == "" || RewiredInputAdapter.GetAxis(executedActionInputName) == 0 || owner.getCurrentCharacterAction == null || !owner.getCurrentCharacterAction.getHasLongPressLead || owner.getCurrentCharacterAction.getLongPressLead.action == null || !HasActionFlags(owner.getCurrentCharacterAction.getLongPressLead))
        {
            if (!didHotfix)
            {
                didHotfix = true;
                yield return null;
            }
            else
            {
                longPressLeadCoroutine = null;
                yield break;
            }
        }

        queuedActionData = owner.getCurrentCharacterAction.getLongPressLead;
        // The lead always runs through the main-action path, including its air-action bookkeeping.
        ExecuteAction(true);
        longPressLeadCoroutine = null;
    }

    #region Event-Based Flag Clearing

    private void SetFlagOnActionExecute(Data_Character_Action action)
    {
        // Unsubscribes first, so a subscription left by a deferred ExecuteAction fires only once.
        _owner.getDelegates.delegate_actionExecuted -= SetFlagOnActionExecute; // Hotfixing method if it was added as listener during desync to call this method for Character.

        currentActionData = queuedActionData;
        currentActionFlags = currentActionData.providedActionFlags;

        if (currentActionData.action.getSolidActionLength == -1)
        {
            // When the action has no fixed length (-1), the length comes from the animator: the
            // next state if it is already the action's state, otherwise the current one.
            clearFlagsTime = characterAnimator.GetNextAnimatorStateInfo(0).IsName(action.getAnimationStateName) ? characterAnimator.GetNextAnimatorStateInfo(0).length : characterAnimator.GetCurrentAnimatorStateInfo(0).length;
        }
        else clearFlagsTime = currentActionData.action.getSolidActionLength;

        // Flags expire after the action's length times the window's y value, plus 0.15 seconds.
        // For example, 0.8 times 0.5 started at 10.0 expires at 10.55.
        clearFlagsTime *= currentActionData.action.getActionLengthWindow.y;
        clearFlagsTime += Time.time;
        clearFlagsTime += 0.15f;

        // Weapon Animations
        foreach (WeaponGraphicHandler equippedWeaponGraphicHandler in _owner.getCurrentlyEquippedWeaponGraphicHandlers)
        {
            // Each weapon plays the action's weapon state, or returns to its "Default" state when
            // the action names none and the weapon's animator has one.
            if (currentActionData.action.getWeaponPlayState != "") equippedWeaponGraphicHandler.PlayState(currentActionData.action.getWeaponPlayState);
            else
            {
                Animator weaponAnimator = equippedWeaponGraphicHandler.getAnimator;
                if (weaponAnimator != null && weaponAnimator.HasState(0, Animator.StringToHash("Default"))) weaponAnimator.Play("Default");
            }
        }
    }

    public void ClearActionFlags()
    {
        // Clearing is skipped when there are no flags, so clearFlagsTime keeps its value in that
        // case.
        if (currentActionFlags == null || currentActionFlags.Length == 0) return;

        currentActionFlags = new string[0];
        currentActionData = null;
        clearFlagsTime = 0;
    }

    public void SetActionAutoRotationTime(float nextTime)
    {
        nextActionAutoRotationTime = nextTime;
    }

    private void ClearFlagsOnEvent(Vector3 impactVector)
    {
        ClearActionFlags();
    }

    /// <summary>
    /// A dash during an action pushes flag expiry back by the current stun duration.
    /// </summary>
    private void OnDash()
    {
        if (currentActionFlags == null || currentActionFlags.Length == 0) return;
        clearFlagsTime += owner.getStunDuration;
    }

    /// <summary>
    /// Hit freezes pause the action, so their duration is added to flag expiry.
    /// </summary>
    private void AddTimeToFlagOnHitFreeze(float duration)
    {
        if (currentActionFlags == null || currentActionFlags.Length == 0) return;
        clearFlagsTime += duration;
    }

    #endregion

    #region Curved Conditional Flags

    private bool HasFlag(string flag)
    {
        switch (flag)
        {
            case "On Air":
                // A fast fall (below -5) with ground within 0.75 below counts as not in the air,
                // so air-only actions are refused just before landing.
                if (!_owner.getMovementHandler.getOnGround && _owner.getRigidBody.velocity.y < -5 && Physics.Raycast(_transform.position, Vector3.down, 0.75f)) return false;
                else return !_owner.getMovementHandler.getOnGround;
            case "On Ground":
                return _owner.getMovementHandler.getOnGround;
            case "Is Stunned":
                return _owner.canControl;
            case "Post Hit Followup":
                // Needs a character within reach plus 1 in front, and every equipped weapon must
                // have hit something in the last second.
                if (!Physics.Raycast(playerCharacter.transform.position + Vector3.up * 0.5f, Vector3.right * playerCharacter.getFacingDirection, playerCharacter.getWeaponReachRange + 1, (int) GlobalParameters.instance.getCharacterLayerMask)) return false;
                foreach(WeaponGraphicHandler equippedWeaponGraphicHandler in _owner.getCurrentlyEquippedWeaponGraphicHandlers) if (Time.time - equippedWeaponGraphicHandler.getLastHitTime > 1) return false;
                return true;
            case "Enemy In Front":
                return Physics.BoxCast(playerCharacter.transform.position + Vector3.up * 0.5f, new Vector3(0.1f, 0.5f, 1), Vector3.right * playerCharacter.getFacingDirection, Quaternion.identity, playerCharacter.getWeaponReachRange + 1, (int) GlobalParameters.instance.getCharacterLayerMask);
            default:
                // Any other name is matched against the flags granted by the current action.
                if (currentActionFlags != null && currentActionFlags.Length > 0) foreach (string currentFlag in currentActionFlags) if (flag == currentFlag) return true;
                break;
        }

        return false;
    }

    #endregion

    #endregion

    #region Cast Method

    private void Jump()
    {
        // Holding down while standing on passthrough ground does not jump.
        if(_owner.moveOrderHeight < -0.5 && playerCharacter.getMovementHandler.getFlag_currentGroundTransform != null && playerCharacter.getMovementHandler.getFlag_currentGroundTransform.gameObject.layer == LayerMask.NameToLayer("Passthrough Ground")) return;

        if (_owner.Jump())
        {
            // A successful ground jump costs stamina without delaying regeneration.
            attributesHandler.AdjustStamina(-attributesHandler.getStaminaJumpCost, Character_CustomModule_PlayerAttributesHandler.RegenerationDelay.None, 0);
            ControllerVibrationHandler.instance.VibrateControllerPreset(ControllerVibrationHandler.VibrationPresetEnum.Player_Jump);
            return;
        }

        // The double jump needs the player airborne for more than 0.15 seconds, still holding the
        // charge, and having the talent; landing or ResetDoubleJump restores the charge.
        if (!owner.onGround && doubleJump_available && PlayerData_Talents.instance.IsTalentAquired(doubleJump_requiredTalent) && Time.time - movementHandler.getEnterAirTime > 0.15f)
        {
            DoubleJump();
            return;
        }

        // Otherwise, unless down is held, the jump is queued at the end of the frame so a press
        // just before landing still jumps once grounded, within 0.25 seconds.
        if (RewiredInputAdapter.GetAxis(inputName_vertical) >= 0) _owner.StartCoroutine(LateQueueAction(Jump, inputName_jump));
    }

    private void DoubleJump()
    {
        doubleJump_available = false;
        owner.StartCoroutine(DoubleJumpDelay());
    }

    /// <summary>
    /// Freezes and stops the body, faces the move direction, starts the animation on the next frame
    /// and launches after 0.125 seconds. Launch x is move direction times movement speed times
    /// boostX, so speed 6 with boost 1.3 gives 7.8; y is ground jump power times boostY.
    /// </summary>
    IEnumerator DoubleJumpDelay()
    {
        movementHandler.ResetEnterAirTime();
        movementHandler.ResetFallStartHeight();

        owner.getCombatHandler.FreezeRigidbody(1, 1f);
        if (movementHandler.moveOrderDirection != 0) owner.SetFacingDirectionInstant(movementHandler.moveOrderDirection >= 0 ? 1 : -1);
        owner.getRigidBody.velocity = Vector3.zero;

        blockWeaponActionUntilTime = Time.time + 0.3f;

        yield return null;
        owner.getCharacterAnimator.CrossFadeInFixedTime("Double Jump", 0.1f);

        yield return new WaitForSeconds(0.125f);
        owner.getCombatHandler.UnfreezeRigidbody();

        // Passes actionQueueDuration, 0.25, as the drag-change argument.
        movementHandler.ChangeDrag(actionQueueDuration, 0.5f);
        float xVelocity = movementHandler.moveOrderDirection * owner.getCharacterData.movementModule.movementSpeed * doubleJump_boostX;
        float yVelocity = owner.getCharacterData.movementModule.jumpPowerGround * doubleJump_boostY;
        owner.getRigidBody.velocity = new Vector2(xVelocity, yVelocity);
        CameraShaker.Instance.ShakeOnce(doubleJump_shake, transform.position, owner, GlobalParameters.CameraShakeParameters.ShakePreset.None);
        ControllerVibrationHandler.instance.VibrateControllerPreset(ControllerVibrationHandler.VibrationPresetEnum.Player_Jump);
    }

    IEnumerator LateQueueAction(System.Action action, string actionName)
    {
        yield return new WaitForEndOfFrame();
        playerInputQueue_action = action;
        playerInputQueue_name = actionName;
        playerInputQueue_time = Time.time;
    }

    #endregion

    #region Dead

    public static Vector3 checkpointPosition;

    /// <summary>
    /// The dead-vessel point is the last safe air-entry point after fall damage. Otherwise it is
    /// ground within 2.5 below the body unless that ground is on "Default (Unsafe)", and failing
    /// that the safe air-entry point snapped to ground within 1.
    /// </summary>
    private void OnPlayerDied(CharacterHandler character)
    {
        LayerMask everythingBesideSelf = GlobalParameters.instance.getFrontalGroundMask;

        Vector3 safeSpot = playerCharacter.transform.position;
        RaycastHit hit;

        if (playerCharacter.getMovementHandler.recentlyTakenFallDamage == true) safeSpot = playerCharacter.getMovementHandler.enterAirPoint_safe;
        else if (Physics.SphereCast(safeSpot + Vector3.up * 0.5f, 0.3f, Vector3.down, out hit, 2.5f, everythingBesideSelf) && hit.collider.gameObject.layer != LayerMask.NameToLayer("Default (Unsafe)")) safeSpot = hit.point;
        else
        {
            safeSpot = playerCharacter.getMovementHandler.enterAirPoint_safe;
            if (Physics.SphereCast(safeSpot + Vector3.up * 0.5f, 0.3f, Vector3.down, out hit, 1, GlobalParameters.instance.getAllGroundMask)) safeSpot = hit.point;
        }

        SyncHandler.getGeneralData.deadVessel_isActive = true;
        SyncHandler.getGeneralData.deadVessel_point = safeSpot;
        SyncHandler.getGeneralData.deadVessel_ardorAmount = attributesHandler.ardor;
        // With the talent, the stored ardor grows by the rank modifier as a percentage, truncated.
        // For example, 200 ardor and modifier 25 store 250.
        if (PlayerData_Talents.instance.IsTalentAquired(Character_CustomModule_Player_TalentsHandler.instance.getTalent_ardorDropIncrease))
            SyncHandler.getGeneralData.deadVessel_ardorAmount += (int)(SyncHandler.getGeneralData.deadVessel_ardorAmount * PlayerData_Talents.instance.GetCurrentTalentRankModifier(Character_CustomModule_Player_TalentsHandler.instance.getTalent_ardorDropIncrease) / 100f);
        attributesHandler.ardor = 0;

        PlayerData_Inventory.instance.AddToTotalTimesDied();

        // Menus stay blocked until OnPlayerRevive reopens them.
        GUI_ControlPanel.instance.blockMenuOpen = true;

        _owner.StartCoroutine(PlayerDiedProcess());
    }

    IEnumerator PlayerDiedProcess()
    {
        // A quick death waits 1 second and skips the death message; otherwise it waits 2 seconds.
        float waitTime = nextDeathIsQuick ? 1 : 2;
        if (!nextDeathIsQuick) UI_PlayerHud.instance.PlayPlayerDeathMessage();

        while (waitTime > 0)
        {
            waitTime -= Time.deltaTime;
            // Kept kinematic every frame of the wait, not once, so nothing moves the body before
            // the checkpoint loads.
            _owner.SetKinematic(true); // On some occasions, player was being moved during Cutscene (and assumed to be dead)
            yield return null;
        }

        LevelManager.instance.LoadLastCheckpoint();
    }

    public void OnPlayerRevive()
    {
        _owner.getCharacterCollider.enabled = true;
        _owner.SetKinematic(false);
        _owner.Revive();
        // The revived player is stunned and protected for 2 seconds each, and stamina and
        // attributes are restored.
        _owner.Stun(2);
        playerCharacter.SetProtection(2, false, true);
        persistantDeathAnimation = "";
        attributesHandler.RestoreStatus();

        SyncHandler.getGeneralData.engagedWithBoss = false;

        GUI_ControlPanel.instance.blockMenuOpen = false;
    }

    public void NewPersistantDeathAnimation(string animation = "")
    {
        persistantDeathAnimation = animation;
    }

    #endregion

    #region Walk

    private float walkHoldTime;
    private float blockWalkUntilTime;

    /// <summary>
    /// While the walk button is held on ground 0.2 seconds after landing, walk mode turns on. After
    /// release it continues while moving, with walkHoldTime at -1, so the next press turns it off
    /// and blocks walking for 0.5 seconds.
    /// </summary>
    private void UpdateWalk()
    {
        if (inputActive && !hardBlockInput && RewiredInputAdapter.GetAxis(inputName_walk) > 0 && owner.onGround && Time.time - owner.getMovementHandler.getEnterGroundTime > 0.2f && Time.time > blockWalkUntilTime)
        {
            SetWalkMode(true);
            if (walkHoldTime >= 0) walkHoldTime += Time.unscaledDeltaTime;
            else SetWalkMode(false);
        }
        else if (walkMode == true) walkHoldTime = -1;

        // Losing input, control, ground or movement direction always ends walk mode.
        if (walkMode == true) if (!inputActive || hardBlockInput || !owner.canControl || !owner.onGround || movementHandler.moveOrderDirection == 0) SetWalkMode(false);

        characterAnimator.SetFloat("Walk Mode", walkMode ? 1 : 0, 0.1f, Time.deltaTime);
    }

    private void SetWalkMode(bool value)
    {
        if (walkMode == value) return;
        // Without the talent, walk mode can neither turn on nor off.
        if (!PlayerData_Talents.instance.IsTalentAquired(walk_talentRequired)) return;

        walkMode = value;

        if (walkMode)
        {
            // The multiplier is keyed by the walk input name so the matching Remove drops only
            // this entry; walking also stops the character from triggering crumbling platforms.
            movementHandler.speedMultipliers.Add(inputName_walk, walk_speedMultiplier);
            owner.getCharacterData.othersModule.canTriggerCrumblingPlatforms = false;
        }
        else
        {
            movementHandler.speedMultipliers.Remove(inputName_walk);
            owner.getCharacterData.othersModule.canTriggerCrumblingPlatforms = true;
            walkHoldTime = 0;
            // Leaving walk mode blocks it from starting again for 0.5 seconds.
            blockWalkUntilTime = Time.time + 0.5f;
        }
    }

    #endregion
}
