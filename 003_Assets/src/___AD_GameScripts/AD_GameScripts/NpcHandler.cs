/*
 * Runs a conversation with an NPC in Unity. On interaction it locks player input, zooms and
 * retargets the camera, can walk the player to the nearest bind point, and then plays the speech
 * lines of the current Dialog one at a time. Each line can animate or rotate the NPC, set global
 * flags and fire events. NPC lines scroll into the speech frame with punctuation pauses and jitter
 * ranges, while Kin lines go to the kin message board. The continue button either speeds up
 * writing or moves to the next line. After the last line, the dialog's finish action chooses the
 * next dialog, opens an options menu or exits, and the chosen dialog index is kept in the Syncer
 * under "Current Dialog Id".
 */
using System.Collections;
using System.Collections.Generic;
using System;
using I2.Loc;
using UnityEngine;
using TMPro;
using Com.LuisPedroFonseca.ProCamera2D;

/// <summary>
/// Init fetches the Syncer with GetComponent, and SetNewDialogID, GiveItem and the Disabled flag
/// methods write to it without checking it first, so the component must sit on this same
/// GameObject.
/// </summary>
[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(Syncer))]
public class NpcHandler : Interactable
{

    #region Variables

    /// <summary>
    /// When false, Init never subscribes to Syncer readiness and didSyncerLoaded stays false. No
    /// dialog id is then restored, and currentDialogId stays -1 until some caller runs
    /// SetNewDialogID.
    /// </summary>
    [SerializeField, Tooltip("If unchecked, you will have to set up the initial dialog by hand. The Shidra NPC does that to offer different dialog options throughout the game.")] bool autoSetup = true;
    /// <summary>
    /// Optional. When null, npcAnimator and npcTransform stay null, so every animation, rotation
    /// and movement step skips its work.
    /// </summary>
    [SerializeField, Space(20)] GameObject targetNpc;
    [SerializeField, Tooltip("Used to bind this mechanism to a specific NPC.")] Profile_NPC npcProfile;

    [Space]

    [SerializeField] Dialog[] dialog;
    [SerializeField, Tooltip("If checked, the camera will zoom towards the npc and the player.")] bool zoomCamera = true;
    [SerializeField, Tooltip("If checked, camera zoom will be reset on dialog over.")] bool removeZoomOnEnd = true;
    /// <summary>
    /// LockPlayer adds this transform and ReleasePlayer removes it, each evaluating the same
    /// expression. Changing it during a conversation means a different transform is removed from
    /// the camera than the one that was added.
    /// </summary>
    [SerializeField, Tooltip("If null, the transform of the npc will be the target.")] Transform cameraTarget;

    [SerializeField, Tooltip("If checked, the speech frame confinding the text will appear.")] bool showSpeechFrame = true;

    [SerializeField, Space, Tooltip("If checked, the player will be moved to the closest bind point available and rotated toward it's direction.")] bool bindCharacter = true;
    /// <summary>
    /// HandlePlayerBinding compares 3D distances from the player and picks the nearest point. An
    /// empty array makes it log an error and leave the player where they stand.
    /// </summary>
    [SerializeField, Tooltip("Use bind points to determine where the player will be standing at while interacting with this npc.\nThe closest point within the list will be chosen.\nBind points must be within the boundries of the trigger.")] Transform[] bindPoints;
    /// <summary>
    /// HandleNervepassActivation also uses index 0 as the point the player is pulled to.
    /// </summary>
    [Space, SerializeField, Tooltip("Use this to make use of the MoveToScriptPoint function, to make the NPC move to points.")] Transform[] scriptPoints;
    
    /// <summary>
    /// World units per second, applied with Time.deltaTime in HandleMovement.
    /// </summary>
    [SerializeField] float movementSpeed = 2;

    [SerializeField] TextMeshProUGUI speechTextComponent;
    [SerializeField] TextMeshProUGUI nameTextComponent;
    /// <summary>
    /// Reset to 280 x 30 before each NPC line, then resized to fit the measured text.
    /// </summary>
    [SerializeField] RectTransform textCanvas;
    [SerializeField] RectTransform[] frameTransforms;
    [SerializeField] CanvasGroup canvasGroup;
    /// <summary>
    /// Placed under each letter as it is revealed; the particle systems beneath it emit one
    /// particle per letter.
    /// </summary>
    [SerializeField] RectTransform ps_type_rectTransform;
    [SerializeField] LayerMask gizmos_bindPointGroundMask;

    [SerializeField] TextMeshProUGUI speechTextBubble;
    [SerializeField] RectTransform speechBubble;
    [SerializeField] CanvasGroup speechTextBubbleCanvasGroup;
    /// <summary>
    /// Its localPosition is set from each line's canvasOffset.
    /// </summary>
    [SerializeField] Transform canvasOffsetTransform;

    /// <summary>
    /// -1 means the floating bubble is idle, and HandleSpeechTextBubble returns at once. Any other
    /// value is the time at which fading out begins.
    /// </summary>
    float exitSpeechTextBubbleTime = -1;
    TextJitterHandler textJitterHandler;
    Vector3 targetPoint = Vector3.zero;
    RaycastHit gizmos_bindPointGroundHit;
    ParticleSystem[] particles;
    Animator npcAnimator;
    Transform npcTransform;
    Syncer syncer;
    bool doMove = false;
    /// <summary>
    /// Alpha change per second for the speech frame, so a full fade at 3 takes about a third of a
    /// second.
    /// </summary>
    float textFadeSpeed = 3;
    /// <summary>
    /// Characters added to floatIndexCount per second of deltaTime in ScrollTextIn.
    /// </summary>
    const float textScrollSpeed = 60;
    /// <summary>
    /// Set by HandleInput while text is scrolling. ScrollTextIn then skips punctuation pauses and
    /// runs several characters per frame, and it clears this flag when it finishes.
    /// </summary>
    bool accelerateScrollSpeed = false;

    int currentSpeechIndex = -1;
    /// <summary>
    /// Index into dialog, with -1 meaning no current dialog. It is restored from and saved to the
    /// Syncer flag "Current Dialog Id".
    /// </summary>
    int currentDialogId = -1;
    /// <summary>
    /// Pending alternative-speech choice of this instance. It is copied into the shared static
    /// index before this NPC reads its speech lines.
    /// </summary>
    int alternativeDialogOptionsIndex_toSet = -1;
    /// <summary>
    /// Time before which the continue button is ignored and a new chat start is held back. Each
    /// line, animation and release pushes it forward.
    /// </summary>
    float cancelChatUntilTime;

    public GameObject getTargetNpc { get { return targetNpc; } }
    public Profile_NPC getNpcProfile { get { return npcProfile; } }
    /// <summary>
    /// Builds a help text from the target animator's parameters, listing the names that contain
    /// "State: " or "Clip: " with that prefix removed and each followed by ", ". For example,
    /// parameters "State: Sit" and "Clip: Wave" give "States:\nSit, \n\nClips:\nWave, ". It returns
    /// an instruction text when the target or its animator is missing, and "No information found."
    /// when no parameter matches.
    /// </summary>
    string getNpcInfo
    {
        get
        {
            string info = "";
            if (targetNpc == null)
            {
                return "Set TargetNpc. A disabled one for kin-only dialogs is okay too.";
            }

            Animator animator = targetNpc.GetComponent<Animator>();
            if (animator == null)
            {
                return "Target Npc must have an animator.";
            }

            bool foundInfo = false;
            info += "States:\n";
            foreach (AnimatorControllerParameter parameter in animator.parameters)
            {
                if (parameter.name.Contains("State: "))
                {
                    info += parameter.name.Replace("State: ", "") + ", ";
                    foundInfo = true;
                }
            }

            info += "\n\nClips:\n";
            foreach (AnimatorControllerParameter parameter in animator.parameters)
            {
                if (parameter.name.Contains("Clip: "))
                {
                    info += parameter.name.Replace("Clip: ", "") + ", ";
                    foundInfo = true;
                }
            }

            if (!foundInfo)
            {
                info = "No information found.";
            }
            return info;
        }
    }
    /// <summary>
    /// Only replaces the array. currentDialogId is left as it was and then indexes into the new
    /// array.
    /// </summary>
    public Dialog[] setNewDialog { set { dialog = value; } }
    bool checkScriptPoints()
    {
        return scriptPoints.Length != 0;
    }
    /// <summary>
    /// True from LockPlayer until ReleasePlayer, that is, while the player is held in a
    /// conversation.
    /// </summary>
    public bool getIsActive { get { return isActive; } }

    /// <summary>
    /// Set by Rotate and cleared by HandleRotation once currentRotationY reaches targetRotationY.
    /// </summary>
    bool doRotate;
    float currentRotationY;
    float targetRotationY;
    /// <summary>
    /// Degrees per frame, because HandleRotation passes it to Mathf.MoveTowards without scaling by
    /// deltaTime.
    /// </summary>
    float rotationSpeed;


    /// <summary>
    /// These handles are non-null while their coroutines run. HandleInput and WaitForInactivity
    /// read them as "still writing" signals, so each coroutine sets its own handle back to null
    /// when it finishes.
    /// </summary>
    Coroutine speechUpdater;
    Coroutine textBubbleFaderCoroutine;
    Coroutine scrollTextInCoroutine;
    Coroutine characterBinderCoroutine;

    CharacterHandler playerCharacter;
    bool isActive = false;
    /// <summary>
    /// Set when a continue press is accepted. It is cleared on any frame without a press, or when
    /// the input type changes, so a held button advances only one line.
    /// </summary>
    bool blockInteractionUntilRelease = false;
    /// <summary>
    /// True while a trade or upgrade window is open. HandleInput ignores the continue button until
    /// TradeWaitCallback clears it.
    /// </summary>
    bool waitingForCallback = false;
    bool didSyncerLoaded = false;
    /// <summary>
    /// Invoked at the end of every ReleasePlayer call.
    /// </summary>
    public Delegate_Simple delegate_onPlayerRelease;
    bool didSetUpDialogID = false;
    /// <summary>
    /// SetNewDialogID calls Init and may run before Start, so this flag keeps setup from running
    /// twice.
    /// </summary>
    bool didInit = false;
    /// <summary>
    /// Flags recorded on the previous UpdateSyncerFlagLegend pass. They are used to remove this
    /// object's old usage text from those flags.
    /// </summary>
    List<SpeechData.SetSyncerFlag> pastSSF = new List<SpeechData.SetSyncerFlag>();

    #endregion


    #region Start

    void Start()
    {
        Init();
    }
    /// <summary>
    /// Caches the Syncer, the NPC animator and transform, the jitter handler, the particles and the
    /// player. It hides the speech UI and arranges for the saved dialog id to be restored. Every
    /// caller reaches the same state because repeat calls return early.
    /// </summary>
    void Init()
    {
        if (didInit) { return; }

        syncer = GetComponent<Syncer>();
        if (targetNpc != null)
        {
            npcAnimator = targetNpc.GetComponent<Animator>();
            npcTransform = targetNpc.transform;
            // Seeds the rotation tracker from the NPC's real local Y angle, because Rotate works
            // relative to currentRotationY.
            currentRotationY = npcTransform.localEulerAngles.y;
        }

        // speechTextComponent must carry a TextJitterHandler. UpdateSpeech and TextBubbleFader
        // call it without a null check.
        textJitterHandler = speechTextComponent.GetComponent<TextJitterHandler>();

        // Clear texts
        speechTextComponent.text = "";

        // Disable canvas group
        canvasGroup.alpha = 0;

        // Show speech frame
        for (int i = 0; i < frameTransforms.Length; i++)
        {
            frameTransforms[i].gameObject.SetActive(showSpeechFrame);
        }

        // Loads Particles
        particles = ps_type_rectTransform.GetComponentsInChildren<ParticleSystem>();
        playerCharacter = Character_CustomModule_PlayerController.playerCharacter;

        // If the Syncer has already loaded, the dialog id is restored now. Otherwise OnSyncerReady
        // runs later as the Syncer's callback.
        if (autoSetup)
        {
            if (syncer.getIsLoaded)
            {
                OnSyncerReady();
            }
            else
            {
                syncer.OnSyncerReady(OnSyncerReady);
            }
        }

        didInit = true;
    }

    #endregion


    #region Execution

    /// <summary>
    /// Runs every frame in a fixed order: NPC rotation, NPC movement, continue input, then the
    /// floating bubble fade.
    /// </summary>
    void Update()
    {
        HandleRotation();
        HandleMovement();
        HandleInput();
        HandleSpeechTextBubble();
    }

    #endregion


    #region Enable, Disable, onSyncerReady, setupDialog

    /// <summary>
    /// Re-subscribes to input-type changes and, through the immediate call, clears any leftover
    /// input block. OnSyncerReady marks the Syncer as loaded but returns early while the object is
    /// inactive, so an object enabled later restores its dialog id here, if none has been set yet.
    /// </summary>
    void OnEnable()
    {
        RewiredInputAdapter.delegate_OnInputTypeChange += OnInputTypeChange;
        OnInputTypeChange(RewiredInputAdapter.getCurrentInputType);

        if (didSyncerLoaded && currentDialogId == -1)
        {
            int id = syncer.GetFlagValue("Current Dialog Id");
            SetNewDialogID(id, false);
        }
    }
    /// <summary>
    /// If the object is disabled in the middle of a conversation, the player is released first so
    /// that input, controller map, protection and camera do not stay locked.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        if (isActive)
        {
            ReleasePlayer();
        }

        RewiredInputAdapter.delegate_OnInputTypeChange -= OnInputTypeChange;
    }
    /// <summary>
    /// Runs at most once. didSyncerLoaded is set before the active check so that OnEnable can
    /// finish the restore for an inactive object, and an id already set by an outside call is kept.
    /// </summary>
    void OnSyncerReady()
    {
        if (didSyncerLoaded) { return; }
        didSyncerLoaded = true;

        if (!gameObject.activeSelf)
        {
            return;
        }

        if (currentDialogId != -1)
        {
            return;
        }

        int id = syncer.GetFlagValue("Current Dialog Id");
        // saveSyncer is false because the value has just been read from the Syncer and does not
        // need writing back.
        SetNewDialogID(id, false);
    }
    /// <summary>
    /// A change of input device clears the "wait for release" block, so the next press on the new
    /// device is accepted.
    /// </summary>
    void OnInputTypeChange(RewiredInputAdapter.InputType newType)
    {
        blockInteractionUntilRelease = false;
    }
    /// <summary>
    /// Looks up the first dialog whose dialogName matches; setting i to dialog.Length ends the
    /// loop. An unknown name leaves the current dialog untouched. A match is saved to the Syncer
    /// through the default saveSyncer.
    /// </summary>
    public void SetNewDialogID(string dialogName)
    {
        int dialogIndex = -1;
        for (int i = 0; i < dialog.Length; i++)
        {
            if (dialog[i].dialogName == dialogName)
            {
                dialogIndex = i;
                i = dialog.Length; // exit loop
            }
        }

        if (dialogIndex == -1) { return; }

        SetNewDialogID(dialogIndex);
    }
    /// <summary>
    /// Shared by every NpcHandler and read by Dialog.getSpeechData. -1 selects a dialog's default
    /// speechData; any other value selects that entry of alternativeSpeechOptions.
    /// </summary>
    static int alternativeDialogOptionsIndex = -1;
    /// <summary>
    /// Makes id the current dialog, optionally saves it, and with no dialogs or an id of -1 turns
    /// interaction off. A valid id fires onEnterDialogEvent unless the Syncer has the "Disabled"
    /// flag, and plays the enter animation. It then picks the first alternative option whose
    /// flagValue equals the global flag value. For example, a flag value of 2 with option values
    /// [1, 2] sets both indices to 1, so getSpeechData returns
    /// alternativeSpeechOptions[1].speechData.
    /// </summary>
    public void SetNewDialogID(int id, bool saveSyncer = true)
    {
        Init();

        currentDialogId = id;
        if (saveSyncer)
        {
            syncer.SetFlagValue("Current Dialog Id", currentDialogId);
        }

        // No more dialog
        if (dialog.Length == 0)
        {
            SetCanInteract(false);
            return;
        }

        if (currentDialogId > -1)
        {
            if (syncer != null && !syncer.HasFlag("Disabled"))
            {
                dialog[currentDialogId].onEnterDialogEvent.Invoke();
            }
            CurrentDialogEnterAnim();
        }
        else
        {
            SetCanInteract(false);
        }

        if (currentDialogId != -1)
        {
            if (dialog[currentDialogId] != null)
            {
                // Without an alternativeSpeechFlag, both alternative indices keep their earlier
                // values. With a flag but no matching option, both end up as -1.
                if (dialog[currentDialogId].alternativeSpeechFlag != null)
                {
                    alternativeDialogOptionsIndex_toSet = -1;
                    alternativeDialogOptionsIndex = -1;
                    for (int k = 0; k < dialog[currentDialogId].alternativeSpeechOptions.Length; k++)
                    {
                        if (dialog[currentDialogId].alternativeSpeechOptions[k].flagValue == SyncHandler.GetGlobalFlagValue(dialog[currentDialogId].alternativeSpeechFlag))
                        {
                            alternativeDialogOptionsIndex_toSet = k;
                            alternativeDialogOptionsIndex = k;
                            break;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Applies the current dialog's default State and Idle (each skipped when -1) and turns the NPC
    /// to the absolute initialRotation. For example, currentRotationY 90 and initialRotation 180
    /// give a Rotate amount of 90, which targets 180; an equal angle gives 0, which Rotate ignores.
    /// </summary>
    void CurrentDialogEnterAnim()
    {
        if (currentDialogId == -1) { return; }

        if (npcAnimator == null) { return; }

        // Keeps the animator's State and Idle values across a disable, so an NPC re-enabled later
        // resumes in the dialog's pose.
        npcAnimator.keepAnimatorControllerStateOnDisable = true;

        if (dialog[currentDialogId].dialogDefaultState != -1)
        {
            npcAnimator.SetInteger("State", dialog[currentDialogId].dialogDefaultState);
        }
        if (dialog[currentDialogId].dialogDefaultIdle != -1)
        {
            npcAnimator.SetFloat("Idle", dialog[currentDialogId].dialogDefaultIdle);
        }

        Rotate(-currentRotationY + dialog[currentDialogId].initialRotation, dialog[currentDialogId].initialRotationSpeed);

        if (dialog[currentDialogId].dialogEnterState != "")
        {
            npcAnimator.CrossFadeInFixedTime(dialog[currentDialogId].dialogEnterState, dialog[currentDialogId].dialogEnterStateBlend);
            // Update(0) applies the crossfade at once, so the state info is read in this same
            // call. Chat then stays blocked for the length of the layer-0 current state.
            npcAnimator.Update(0);

            cancelChatUntilTime = Time.time + npcAnimator.GetCurrentAnimatorStateInfo(0).length;
        }
    }

    #endregion


    #region WriteSpeech, onTextEnter, onTextExit

    /// <summary>
    /// Single entry point for showing a speech line; index -1 clears instead. It fades out the
    /// visible text, ends the dialog once index passes the last line, and otherwise starts a fresh
    /// UpdateSpeech for the stored index. For example, with three lines, WriteSpeech(3) calls
    /// FinishedDialogSpeech and leaves currentSpeechIndex at 2.
    /// </summary>
    void WriteSpeech(int index)
    {
        if (!gameObject.activeSelf) { return; }

        if (currentDialogId == -1) { return; }

        if (currentSpeechIndex == index) { return; }

        // The static index is shared with every other NPC, so it is reloaded from this instance's
        // pending value before getSpeechData is read.
        alternativeDialogOptionsIndex = alternativeDialogOptionsIndex_toSet;

        // Checks the text component's own color alpha, not the canvas group alpha that
        // TextBubbleFader animates.
        if (speechTextComponent.color.a > 0)
        {
            if (textBubbleFaderCoroutine != null)
            {
                StopCoroutine(textBubbleFaderCoroutine);
            }
            textBubbleFaderCoroutine = StartCoroutine(TextBubbleFader(false));
        }

        if (index != -1)
        {
            if (index >= dialog[currentDialogId].getSpeechData.Length)
            {
                FinishedDialogSpeech();
                return;
            }
        }

        currentSpeechIndex = index;

        // A running UpdateSpeech is stopped before the new one starts, so two lines never write
        // into the frame at once.
        if (speechUpdater != null)
        {
            StopCoroutine(speechUpdater);
        }

        if (gameObject.activeSelf)
        {
            if (index != -1)
            {
                speechUpdater = StartCoroutine(UpdateSpeech());
            }
        }
    }
    /// <summary>
    /// Ends the current dialog. Without an end state, it sets the default State and fires
    /// onEndDialogEvent, unless an options menu is open, and moves on at once. With an end state,
    /// it plays the state, blocks chat for the state's length and delays MoveToNextDialog by that
    /// length. Finally it picks the alternative-speech index again for whatever dialog
    /// currentDialogId names at that point.
    /// </summary>
    void FinishedDialogSpeech()
    {
        alternativeDialogOptionsIndex_toSet = -1;
        alternativeDialogOptionsIndex = -1;

        // Scripted animation to handle the npc after dialog ends
        if (dialog[currentDialogId].onEndDialogStateName != "")
        {
            // Stays 0 when there is no animator, so the delayed move to the next dialog waits zero
            // seconds.
            float state_duration = 0;
            if (npcAnimator != null)
            {
                // A blend of 0 plays the state directly and uses the current state's length. Any
                // other blend crossfades and uses the length of the next state, which is the one
                // fading in.
                if (dialog[currentDialogId].onEndDialogStateBlend == 0)
                {
                    npcAnimator.Play(dialog[currentDialogId].onEndDialogStateName);
                    npcAnimator.Update(0);
                    state_duration = npcAnimator.GetCurrentAnimatorStateInfo(0).length;
                }
                else
                {
                    npcAnimator.CrossFadeInFixedTime(dialog[currentDialogId].onEndDialogStateName, dialog[currentDialogId].onEndDialogStateBlend);
                    npcAnimator.Update(0);
                    state_duration = npcAnimator.GetNextAnimatorStateInfo(0).length;
                }
            }

            cancelChatUntilTime = Time.time + state_duration;
            StartCoroutine(MoveToNextDialogDelay(state_duration));

            // We need to delay the event here to make sure that the player won't be interacting with other objects while the npc still uses the old state
            if (!GUI_DialogOptionsHandler.instance.getIsActive)
            {
                // We only want to change the state if the options menu is not active
                if (npcAnimator != null && dialog[currentDialogId].dialogDefaultState != -1)
                {
                    npcAnimator.SetInteger("State", dialog[currentDialogId].dialogDefaultState);
                }
                dialog[currentDialogId].onEndDialogEvent.Invoke();
            }
        }
        else
        {
            if (!GUI_DialogOptionsHandler.instance.getIsActive)
            {
                // We only want to change the state if the options menu is not active
                if (npcAnimator != null && dialog[currentDialogId].dialogDefaultState != -1)
                {
                    npcAnimator.SetInteger("State", dialog[currentDialogId].dialogDefaultState);
                }
                dialog[currentDialogId].onEndDialogEvent.Invoke();
            }
            MoveToNextDialog();
        }

        // Alternative check for the new dialog, not to interfere in the current global flag check used on the updatespeech
        if (currentDialogId != -1 && dialog[currentDialogId].alternativeSpeechFlag != null)
        {
            for (int i = 0; i < dialog[currentDialogId].alternativeSpeechOptions.Length; i++)
            {
                if (dialog[currentDialogId].alternativeSpeechOptions[i].flagValue == SyncHandler.GetGlobalFlagValue(dialog[currentDialogId].alternativeSpeechFlag))
                {
                    alternativeDialogOptionsIndex_toSet = i;
                    alternativeDialogOptionsIndex = i;
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Pairs with FinishedDialogSpeech, which has already set cancelChatUntilTime to the same end,
    /// so the next dialog starts when the end animation stops blocking chat.
    /// </summary>
    IEnumerator MoveToNextDialogDelay(float duration)
    {
        yield return new WaitForSeconds(duration);
        MoveToNextDialog();
    }
    /// <summary>
    /// Carries out the finished dialog's onFinishAction. Scripted has no branch here, so the player
    /// stays locked and nothing further happens in this method.
    /// </summary>
    void MoveToNextDialog()
    {
        int dialogIndex = -1;

        // Find next dialogue to set
        if (dialog[currentDialogId].onFinishAction == Dialog.OnFinishAction.LeadToDialog)
        {
            for (int i = 0; i < dialog.Length; i++)
            {
                if (dialog[i].dialogName == dialog[currentDialogId].leadToDialogName)
                {
                    dialogIndex = i;
                    break;
                }
            }

            // An unknown leadToDialogName gives -1, which makes SetNewDialogID turn interaction
            // off. The new id is saved before ClearCurrentDialog runs.
            SetNewDialogID(dialogIndex);
            ClearCurrentDialog();

            // The NPC is offered for interaction again only if the new dialog still allows it and
            // has at least one line.
            if (canInteract && dialogIndex != -1 && dialog[dialogIndex].getSpeechData.Length > 0)
            {
                RegisterInteractable();
            }
        }
        else if (dialog[currentDialogId].onFinishAction == Dialog.OnFinishAction.DialogOptionsMenu)
        {
            // The player stays locked; DialogOptionsMenuResponse continues the conversation once
            // an option is chosen.
            OpenDialogOptions();
        }
        else if (dialog[currentDialogId].onFinishAction == Dialog.OnFinishAction.ExitDialog)
        {
            ClearCurrentDialog();

            // For ExitDialog, the interaction prompt comes back only while the player is still
            // inside the trigger volume.
            if (canInteract)
            {
                if (isPlayerInVolume)
                {
                    RegisterInteractable();
                }
            }
        }
        else if (dialog[currentDialogId].onFinishAction == Dialog.OnFinishAction.LeadToAndLaunchOptions)
        {
            for (int i = 0; i < dialog.Length; i++)
            {
                if (dialog[i].dialogName == dialog[currentDialogId].leadToDialogName)
                {
                    // currentDialogId is changed directly here, without saving it or firing enter
                    // events, so that the options of the target dialog are shown. If the name is
                    // not found, the current dialog's own options are checked instead.
                    currentDialogId = i;
                    dialogIndex = i;
                    break;
                }
            }

            if (dialog[currentDialogId].optionsMenuContent.Length != 0)
            {
                OpenDialogOptions();
            }
            else
            {
                SetNewDialogID(dialogIndex);
                ClearCurrentDialog();

                if (canInteract && dialogIndex != -1 && dialog[dialogIndex].getSpeechData.Length > 0)
                {
                    RegisterInteractable();
                }
            }
        }
    }
    /// <summary>
    /// Collects the option texts whose requiredFlag is null or currently equals requiredFlagValue,
    /// and hands them to the options menu with DialogOptionsMenuResponse as the callback.
    /// </summary>
    void OpenDialogOptions()
    {
        List<GUI_DialogOptionsHandler.TextOptions> textOption = new List<GUI_DialogOptionsHandler.TextOptions>();
        for (int i = 0; i < dialog[currentDialogId].optionsMenuContent.Length; i++)
        {
            if (dialog[currentDialogId].optionsMenuContent[i].requiredFlag == null || (dialog[currentDialogId].optionsMenuContent[i].requiredFlag.GetFlagValue() == dialog[currentDialogId].optionsMenuContent[i].requiredFlagValue))
            {
                textOption.Add(new GUI_DialogOptionsHandler.TextOptions(dialog[currentDialogId].optionsMenuContent[i].optionText));
            }
        }

        GUI_DialogOptionsHandler.instance.OpenDialogOptions(textOption.ToArray(), DialogOptionsMenuResponse);
    }
    /// <summary>
    /// chosenOption indexes the filtered list that was shown, so the same filter is rebuilt to turn
    /// it back into option text. For example, with options A (flag not met), B and C, the menu
    /// shows B and C, and choice 1 maps to "C". Every entry with that text then fires its
    /// callbackEvent and, when leadToDialog is set, starts that dialog.
    /// </summary>
    void DialogOptionsMenuResponse(int chosenOption)
    {
        ClearCurrentDialog();

        // Get order of options
        List<string> optionOrder = new List<string>();
        for (int i = 0; i < dialog[currentDialogId].optionsMenuContent.Length; i++)
        {
            if (dialog[currentDialogId].optionsMenuContent[i].requiredFlag == null || (dialog[currentDialogId].optionsMenuContent[i].requiredFlag.GetFlagValue() == dialog[currentDialogId].optionsMenuContent[i].requiredFlagValue))
            {
                optionOrder.Add(dialog[currentDialogId].optionsMenuContent[i].optionText);
            }
        }

        // Go through the dialogs
        for (int i = 0; i < dialog[currentDialogId].optionsMenuContent.Length; i++)
        {
            if (dialog[currentDialogId].optionsMenuContent[i].optionText == optionOrder[chosenOption])
            {
                // Performs callback event
                dialog[currentDialogId].optionsMenuContent[i].callbackEvent.Invoke();

                // Move to next dialog if possible
                string leadToDialog = dialog[currentDialogId].optionsMenuContent[i].leadToDialog;
                if (!string.IsNullOrEmpty(leadToDialog))
                {
                    StartDialog(leadToDialog);
                }
            }
        }
    }
    public void StartDialog(string dialogName)
    {
        int dialogIndex = -1;
        for (int i = 0; i < dialog.Length; i++)
        {
            if (dialog[i].dialogName == dialogName)
            {
                dialogIndex = i;
                i = dialog.Length;
            }
        }

        if (dialogIndex == -1) { return; }

        alternativeDialogOptionsIndex = alternativeDialogOptionsIndex_toSet;
        SetNewDialogID(dialogIndex);
        OnInteract();
    }
    /// <summary>
    /// Hides the speech, releases the player and keeps chat blocked for at least 0.5 s. A later
    /// block that is already set is left as it is.
    /// </summary>
    void ClearCurrentDialog()
    {
        ClearSpeechText();
        ReleasePlayer();

        if (Time.time > cancelChatUntilTime)
        {
            cancelChatUntilTime = Time.time + 0.5f;
        }
    }
    /// <summary>
    /// Coroutine that presents currentSpeechIndex. It waits for any fade, plays the first-line
    /// start animation, then animates the NPC and writes the text to the frame, or writes it to the
    /// kin board for Kin lines. It then applies the chat delay, speaker name, canvas offset, global
    /// flags and action event. The null written at the end is what HandleInput reads as "line
    /// finished".
    /// </summary>
    IEnumerator UpdateSpeech()
    {
        // Wait for the running fade to finish
        if (textBubbleFaderCoroutine != null)
        {
            // Yielding a Coroutine suspends this one until the fade-out has finished.
            yield return textBubbleFaderCoroutine;
        }

        // Scripted animation to precede the speech animations
        if (dialog[currentDialogId].onStartDialogStateName != "" && currentSpeechIndex == 0)
        {
            if (npcAnimator != null)
            {
                if (dialog[currentDialogId].onStartDialogStateBlend == 0)
                {
                    npcAnimator.Play(dialog[currentDialogId].onStartDialogStateName);
                    npcAnimator.Update(0);
                    yield return new WaitForSeconds(npcAnimator.GetCurrentAnimatorStateInfo(0).length);
                }
                else
                {
                    npcAnimator.CrossFadeInFixedTime(dialog[currentDialogId].onStartDialogStateName, dialog[currentDialogId].onStartDialogStateBlend);
                    npcAnimator.Update(0);
                    yield return new WaitForSeconds(npcAnimator.GetNextAnimatorStateInfo(0).length);
                }
            }
        }

        // Read through getSpeechData, so the shared alternative index chooses between default and
        // alternative lines.
        SpeechData targetSpeechData = dialog[currentDialogId].getSpeechData[currentSpeechIndex];

        EffectHandler.instance.PlayCommonSoundEffectAtPoint(transform.position, targetSpeechData.speechSound);

        // Process text lines
        if (targetSpeechData.speaker == SpeechData.Speaker.Npc)
        {
            GUI_KinMessageBoard.instance.ClearMessage();

            // Changes the speaker animator idle
            if (npcAnimator != null)
            {
                if (targetSpeechData.newAnimatorIdle && targetSpeechData.setAnimatorIdle != -1)
                {
                    npcAnimator.SetFloat("Idle", targetSpeechData.setAnimatorIdle);
                }
            }
            
            if (targetSpeechData.rotateNpc)
            {
                Rotate(targetSpeechData.rotationAmount, targetSpeechData.rotationSpeed);
            }

            // Process the request to animate the speaker
            if (targetSpeechData.animationType == SpeechData.AnimationType.Transition)
            {
                // Transition drives the animator's integer "State" parameter instead of naming a
                // state.
                if (npcAnimator != null)
                {
                    // target loop animation already being played, play idle
                    if (npcAnimator.GetInteger("State") == targetSpeechData.stateNumber)
                    {
                        npcAnimator.SetInteger("State", 0);
                        yield return null;
                    }

                    // Change speaker's animation state
                    npcAnimator.SetInteger("State", targetSpeechData.stateNumber);
                    yield return null;

                    if (targetSpeechData.waitForAnimation)
                    {
                        // A fullPathHash of 0 means no next state is queued, that is, the
                        // transition has completed.
                        while (npcAnimator.GetNextAnimatorStateInfo(0).fullPathHash != 0)
                        {
                            yield return null;
                        }
                    }
                }
            }
            else if (targetSpeechData.animationType == SpeechData.AnimationType.Play)
            {
                if (npcAnimator != null)
                {
                    if (targetSpeechData.stateName != "")
                    {
                        if (targetSpeechData.transitionDuration > 0)
                        {
                            npcAnimator.CrossFadeInFixedTime(targetSpeechData.stateName, targetSpeechData.transitionDuration);
                        }
                        else
                        {
                            npcAnimator.Play(targetSpeechData.stateName);
                        }

                        if (targetSpeechData.waitForAnimation)
                        {
                            if (targetSpeechData.stateName != "")
                            {
                                // Update(0) applies the Play or crossfade now, so the state
                                // lengths read below belong to the new state.
                                npcAnimator.Update(0);
                            }
                        }
                    }

                    if (targetSpeechData.setAnimatorState)
                    {
                        npcAnimator.SetInteger("State", targetSpeechData.newAnimatorState);
                    }

                    if (targetSpeechData.waitForAnimation)
                    {
                        // Waits for the state that is fading in when a crossfade was used,
                        // otherwise for the state that is now playing.
                        yield return new WaitForSeconds(targetSpeechData.transitionDuration > 0 ? npcAnimator.GetNextAnimatorStateInfo(0).length : npcAnimator.GetCurrentAnimatorStateInfo(0).length);
                    }
                }
            }

            // Update Dialog Text Canvas Size
            textCanvas.sizeDelta = new Vector2(280, 30);

            // Update text jitter
            List<TextJitterHandler.JitterData> jd = new List<TextJitterHandler.JitterData>();
            string cleanedText = LocalizationManager.GetTranslation(targetSpeechData.textTerm);
            // Falls back to the raw textLine when no translation comes back for textTerm.
            if (cleanedText == null)
            {
                cleanedText = targetSpeechData.textLine;
            }

            // ju counts <j> ranges, and addLength is the offset between positions in the tagged
            // text and positions of visible characters. openTag alternates, so the first <j> opens
            // a range and the next one closes it.
            int ju = 0;
            int addLength = 0;
            bool openTag = true;

            bool tagParserOpen = false;
            // Every character from a '<' through its '>' lowers addLength by one, so the ranges
            // index visible characters. For "Hi <j>wow<j>!", the first tag sits at 3 and gives
            // start 3; addLength is -3 after it, so the second tag at 9 gives end 6. That matches
            // "wow" at 3 to 5 in "Hi wow!". Other rich-text tags shift the indices the same way,
            // while only <j> is removed from the string.
            for (int i = 0; i < cleanedText.Length; i++)
            {
                // Tag article checker, to follow the indexes of the jitter
                if (!tagParserOpen && cleanedText[i] == '<')
                {
                    tagParserOpen = true;
                }
                else if (tagParserOpen && cleanedText[i] == '>')
                {
                    addLength--;
                    tagParserOpen = false;
                }

                if (cleanedText[i] == '<' && cleanedText.Length > i + 1 && cleanedText[i + 1] == 'j' && cleanedText.Length > i + 2 && cleanedText[i + 2] == '>')
                {
                    if (openTag)
                    {
                        // Each range takes the next style from jitterStyleOrder in turn, or the
                        // Default style once the list runs out.
                        jd.Add(new TextJitterHandler.JitterData(ju < targetSpeechData.jitterStyleOrder.Count ? targetSpeechData.jitterStyleOrder[ju] : GlobalParameters.TextParameters.JitterStyle.Default));
                        jd[ju].jitterStart = i + addLength;
                    }
                    else
                    {
                        jd[ju].jitterEnd = i + addLength;
                        ju++;
                    }
                    openTag = !openTag;
                }

                // Sum up fonts tags to extend jitter end index
                if (tagParserOpen)
                {
                    addLength -= 1;
                }
            }
            // Strip tags
            cleanedText = cleanedText.Replace("<j>", "");

            // Write Text
            speechTextComponent.text = cleanedText;
            // Every character is made visible for one laid-out frame so that the rendered size can
            // be measured.
            speechTextComponent.maxVisibleCharacters = speechTextComponent.text.Length;
            yield return null;     // needed due to the 4 lines above

            // Update Text Canvas UI Size
            Vector2 renderedValues = speechTextComponent.GetRenderedValues(false);
            // The width is capped at the preferred width plus 13, never above 265, and then raised
            // to at least 200, before padding of 45 x 30 is added. For example, rendered width 150
            // and preferred width 140 give a cap of 153, so 150 is kept, raised to 200, and the
            // canvas becomes 245 wide. A rendered width of 300 with a preferred width of 400 is
            // capped to 265, giving 310.
            float maxOffset = Mathf.Min(speechTextComponent.GetPreferredValues().x + 13, 265);
            if (maxOffset < renderedValues.x)
            {
                renderedValues = new Vector2(maxOffset, renderedValues.y);
            }
            if (renderedValues.x < 200)
            {
                renderedValues = new Vector2(200, renderedValues.y);
            }
            textCanvas.sizeDelta = renderedValues + new Vector2(45, 30);
            yield return null;

            // Start test jitter
            if (jd.Count > 0)
            {
                textJitterHandler.StartTextJitter(jd);
            }

            // Fade in Frame + Speech
            speechTextComponent.maxVisibleCharacters = 0;
            textBubbleFaderCoroutine = StartCoroutine(TextBubbleFader(true));
        }
        // Kin Text
        else if (targetSpeechData.speaker == SpeechData.Speaker.Kin)
        {
            // Kin lines use only the translation and never fall back to textLine.
            GUI_KinMessageBoard.instance.WriteMessage(LocalizationManager.GetTranslation(targetSpeechData.textTerm));
        }

        // Sets new cancel delay based on length of line
        cancelChatUntilTime = Time.time + 0.5f + targetSpeechData.additionalWait + targetSpeechData.eventDelay;

        // Sets name in the box
        if (npcProfile != null || targetSpeechData.overrideNpcProfileForLine != null)
        {
            nameTextComponent.text = LocalizationManager.GetTranslation(targetSpeechData.overrideNpcProfileForLine != null ? targetSpeechData.overrideNpcProfileForLine.getNameTerm : npcProfile.getNameTerm);
        }
        else
        {
            nameTextComponent.text = "---";
        }

        // Sets a new offset for the speech canvas
        canvasOffsetTransform.localPosition = targetSpeechData.canvasOffset;

        // Sets new game world variables
        if (targetSpeechData.setSyncerFlags.Length > 0)
        {
            foreach (SpeechData.SetSyncerFlag flagToSet in targetSpeechData.setSyncerFlags)
            {
                // Only flags that exist and have a non-empty name are written. They are global, so
                // other objects that read the flag see the value.
                if (flagToSet.flag != null && !string.IsNullOrEmpty(flagToSet.flag.name))
                {
                    SyncHandler.SetGlobalFlagValue(flagToSet.flag.name, flagToSet.flagValue);
                }
            }
        }

        // The delayed event is not kept in any field, so moving to another line or ending the
        // dialog does not cancel it.
        if (targetSpeechData.eventDelay > 0)
        {
            StartCoroutine(DelayedEvent(targetSpeechData.eventDelay, targetSpeechData.actionEvent));
        }
        else
        {
            targetSpeechData.actionEvent.Invoke();
        }

        speechUpdater = null;
    }
    IEnumerator DelayedEvent(float delayTime, UnityEngine.Events.UnityEvent unityEvent)
    {
        yield return new WaitForSeconds(delayTime);
        unityEvent.Invoke();
    }
    /// <summary>
    /// Moves the frame's alpha toward 1 or 0 at textFadeSpeed per second. A fade-in also starts
    /// ScrollTextIn if it is not already running. When a fade-out reaches 0, it stops scrolling,
    /// clears the text and stops the jitter. The handle is set to null at the end so that waiters
    /// know the fade is done.
    /// </summary>
    IEnumerator TextBubbleFader(bool fadeIn)
    {
        float targetAlpha = fadeIn ? 1 : 0;
        if (fadeIn && scrollTextInCoroutine == null)
        {
            scrollTextInCoroutine = StartCoroutine(ScrollTextIn());
        }

        while (canvasGroup.alpha != targetAlpha)
        {
            canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, targetAlpha, textFadeSpeed * Time.deltaTime);

            // Exit of canvas
            if (targetAlpha == 0 && canvasGroup.alpha == 0)
            {
                if (scrollTextInCoroutine != null)
                {
                    StopCoroutine(scrollTextInCoroutine);
                    scrollTextInCoroutine = null;
                }
                speechTextComponent.text = "";
                speechTextComponent.gameObject.SetActive(false);
                speechTextComponent.gameObject.SetActive(true);
                textJitterHandler.StopTextJitter();
            }

            yield return null;
        }

        textBubbleFaderCoroutine = null;
    }
    /// <summary>
    /// Reveals characters at textScrollSpeed, adds particles under letters and digits, and pauses
    /// on punctuation. At 60 fps without acceleration, each pass adds 60 × 1/60 = 1 to
    /// floatIndexCount and then yields twice, so about one character appears every two frames. Once
    /// accelerated, up to four passes run per frame and pauses are skipped.
    /// </summary>
    IEnumerator ScrollTextIn()
    {
        float floatIndexCount = 0;
        int lastPlayedIndex = -1;
        int nextYieldCount = 1;     // If this is zero, when you hit zero and your max visible characters have increases by one, a yield return null will be performed. This is to normalize this specific behaviour, running through multiple characters per frame. (By checking nextYieldCount == 0 in the while loops cycle, it is sure that every frame we will have a yield return null).

        while (lastPlayedIndex + 1 < speechTextComponent.textInfo.characterCount)
        {
            floatIndexCount += textScrollSpeed * Time.deltaTime;
            int intIndex = (int)floatIndexCount - 1;    // This is to make so that the intIndex will be zero at the first time of this while loop, initial value is -1
            speechTextComponent.maxVisibleCharacters = intIndex + 1;

            // Each visible index is handled once. Spaces fall through to the bookkeeping below
            // without particles or pauses.
            if (intIndex != lastPlayedIndex && intIndex < speechTextComponent.textInfo.characterInfo.Length && speechTextComponent.textInfo.characterInfo[intIndex].character != ' ')
            {
                char c = speechTextComponent.textInfo.characterInfo[intIndex].character;
                if (intIndex <= speechTextComponent.textInfo.characterInfo.Length)      // Sees if there is a next character to check for a time below one frame that will hit the 'return' statement in this if.
                {
                    if (intIndex + 1 < speechTextComponent.textInfo.characterInfo.Length)
                    {
                        char upcomingC = speechTextComponent.textInfo.characterInfo[intIndex + 1].character;
                        if (GetCharWaitTime(upcomingC) > 0)
                        {
                            // When the next character is punctuation with a pause, this one is
                            // passed over without particles or a wait. The loop repeats in the
                            // same frame, so the pause lands on the punctuation itself.
                            continue;
                        }
                    }

                    float toWait = GetCharWaitTime(c);

                    // Symbols and punctuation emit no particles. They are marked as played and
                    // wait only their own pause, from GetCharWaitTime.
                    if (!(char.IsLetterOrDigit(c)))
                    {
                        lastPlayedIndex = intIndex;

                        while (toWait > 0 && !accelerateScrollSpeed)
                        {
                            toWait -= Time.deltaTime;
                            yield return null;
                        }
                        continue;
                    }

                    // Places the particle emitter at the bottom centre of the glyph just revealed.
                    ps_type_rectTransform.anchoredPosition = new Vector3((speechTextComponent.textInfo.characterInfo[intIndex].bottomLeft.x + speechTextComponent.textInfo.characterInfo[intIndex].bottomRight.x) / 2,
                                                                         (speechTextComponent.textInfo.characterInfo[intIndex].bottomLeft.y));
                    for (int i = 0; i < particles.Length; i++)
                    {
                        particles[i].Emit(1);
                    }

                    while (toWait > 0 && !accelerateScrollSpeed)
                    {
                        toWait -= Time.deltaTime;
                        yield return null;
                    }
                }
            }

            lastPlayedIndex = intIndex;

            // nextYieldCount is 1 in normal speed, so a yield happens every pass. In accelerated
            // mode it is reset to 4, so four passes run before the frame ends.
            if (--nextYieldCount <= 0)
            {
                nextYieldCount = accelerateScrollSpeed ? 4 : 1;
                yield return null;
            }

            if (!accelerateScrollSpeed)
            {
                yield return null;
            }
        }

        // Acceleration applies to a single line only, so it is cleared for the next line.
        accelerateScrollSpeed = false;
        scrollTextInCoroutine = null;
    }
    /// <summary>
    /// Shows a floating bubble separate from the dialog frame for duration seconds. A hidden bubble
    /// is activated at alpha 0 so that HandleSpeechTextBubble can fade it in. Null or empty text,
    /// or an inactive object, is ignored.
    /// </summary>
    public void WriteSpeechBubbleText(string text, float duration)
    {
        if (string.IsNullOrEmpty(text)) { return; }
        if (!gameObject.activeSelf) { return; }

        if (!speechTextBubbleCanvasGroup.gameObject.activeSelf)
        {
            speechTextBubbleCanvasGroup.gameObject.SetActive(true);
            speechTextBubbleCanvasGroup.alpha = 0;
        }

        speechTextBubble.SetText(text);
        exitSpeechTextBubbleTime = Time.time + duration;

        StartCoroutine(UpdateSpeechTextBubble());
    }
    /// <summary>
    /// Waits until the end of the frame so the text bounds match the new text. The bubble is then
    /// sized to twice the extents plus 25; extents of (50, 10) give (125, 45).
    /// </summary>
    IEnumerator UpdateSpeechTextBubble()
    {
        yield return new WaitForEndOfFrame();

        speechBubble.sizeDelta = new Vector2(speechTextBubble.bounds.extents.x * 2 + 25, speechTextBubble.bounds.extents.y * 2 + 25);
    }
    /// <summary>
    /// Moves the exit time to just after now, so the next HandleSpeechTextBubble call starts fading
    /// the bubble out. OnInteract uses this to clear the bubble when a conversation begins.
    /// </summary>
    public void ExitSpeechTextBubble()
    {
        if (!speechTextBubbleCanvasGroup.gameObject.activeSelf) { return; }

        exitSpeechTextBubbleTime = Time.time + 0.01f;
    }
    /// <summary>
    /// While before exitSpeechTextBubbleTime, it fades the bubble in at 2 alpha per second,
    /// reaching full in half a second. After that time it fades out at the same rate, then
    /// deactivates the bubble and returns to the idle -1.
    /// </summary>
    void HandleSpeechTextBubble()
    {
        if (exitSpeechTextBubbleTime == -1) { return; }

        // When the bubble has a non-zero world z, its local z is set to -100 times this object's
        // world z.
        if (speechTextBubbleCanvasGroup.transform.position.z != 0)
        {
            speechTextBubbleCanvasGroup.transform.localPosition = new Vector3(speechTextBubbleCanvasGroup.transform.localPosition.x, speechTextBubbleCanvasGroup.transform.localPosition.y, -transform.position.z * 100);
        }
        
        // Is time still okay
        if (Time.time < exitSpeechTextBubbleTime)
        {
            // Is it faded in
            if (speechTextBubbleCanvasGroup.alpha < 1)
            {
                speechTextBubbleCanvasGroup.alpha = Mathf.Min(speechTextBubbleCanvasGroup.alpha + 2 * Time.deltaTime, 1);
            }
            return;
        }

        // Exit canvas
        speechTextBubbleCanvasGroup.alpha -= 2 * Time.deltaTime;
        if (speechTextBubbleCanvasGroup.alpha <= 0)
        {
            exitSpeechTextBubbleTime = -1;
            speechTextBubbleCanvasGroup.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Pause in seconds after a character: 0.7 for '.', '!' and '?', 0.5 for ',' and 0 for
    /// everything else. ScrollTextIn also treats any value above 0 as "pause belongs to this
    /// character".
    /// </summary>
    float GetCharWaitTime(char c)
    {
        if (c == '.' || c == '!' || c == '?')
        {
            return 0.7f;
        }
        else if (c == ',')
        {
            return 0.5f;
        }

        return 0;
    }

    #endregion


    #region Script

    /// <summary>
    /// Puts the player into conversation mode. It blocks movement input, switches the controller
    /// map to Menu, zooms, adds a camera target, protects and stops the player, and hides the
    /// interaction prompt. It can also walk the player to a bind point. Chat is blocked for 0.5 s,
    /// which OnInteract relies on.
    /// </summary>
    void LockPlayer()
    {
        // Disable player movement
        Character_CustomModule_PlayerController.instance.hardBlockInput = true;
        RewiredInputAdapter.ChangeControllerMapMode(RewiredInputAdapter.ControllerMapMode.Menu);

        isActive = true;

        // Change zoom into npc and player
        if (zoomCamera)
        {
            CameraZoomer.instance.SetNewZoom(1.5f, 0.75f, 1);
        }

        // Changes camera target
        ProCamera2D.Instance.AddCameraTarget((cameraTarget != null ? cameraTarget : transform), 1f, 0.6f, 2f);

        // Protect player from attacks
        playerCharacter.SetProtection();
        playerCharacter.getMovementHandler.StopMovement();

        // Remove interactable
        InteractionHandler.instance.RemoveInteractable(this);

        // Character set-up
        if (bindCharacter)
        {
            characterBinderCoroutine = StartCoroutine(HandlePlayerBinding());
        }

        // Extra delay
        cancelChatUntilTime = Time.time + 0.5f;

        // Show speech text frame
        if (!canvasGroup.gameObject.activeSelf)
        {
            canvasGroup.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// Reverses LockPlayer and stops the binding walk if it is still running. The interaction
    /// prompt is not restored here; MoveToNextDialog registers it again when appropriate.
    /// </summary>
    void ReleasePlayer()
    {
        // Enable player movement
        Character_CustomModule_PlayerController.instance.hardBlockInput = false;
        RewiredInputAdapter.ChangeControllerMapMode(RewiredInputAdapter.ControllerMapMode.Gameplay, true);

        // Remove protection to damage
        playerCharacter.RemoveProtection();

        // Return zoom to normal
        if (zoomCamera && removeZoomOnEnd)
        {
            CameraZoomer.instance.ResetZoom();
        }

        // Reset camera target to player
        ProCamera2D.Instance.RemoveCameraTarget((cameraTarget != null ? cameraTarget : transform), 2f);

        isActive = false;
        if (characterBinderCoroutine != null)
        {
            StopCoroutine(characterBinderCoroutine);
            characterBinderCoroutine = null;
        }

        // Listeners run after every part of the release has been applied.
        delegate_onPlayerRelease?.Invoke();
    }
    /// <summary>
    /// Releases the player if needed, clears the kin board and calls WriteSpeech(-1). That call
    /// fades the frame out and sets currentSpeechIndex to -1, so a later WriteSpeech(0) is not
    /// ignored as a repeat.
    /// </summary>
    void ClearSpeechText()
    {
        if (isActive)
        {
            ReleasePlayer();
        }

        GUI_KinMessageBoard.instance.ClearMessage();
        WriteSpeech(-1);
    }

    #endregion


    #region Trigger

    /// <summary>
    /// Starts a conversation. LockPlayer has just set cancelChatUntilTime half a second ahead, so
    /// the first line starts through DelayedChatStart once that time has passed.
    /// </summary>
    protected override void OnInteract()
    {
        LockPlayer();
        UIMessageHandler.instance.FadeOutCurrentMessage();
        ExitSpeechTextBubble();

        if (Time.time > cancelChatUntilTime)
        {
            WriteSpeech(0);
        }
        else
        {
            StartCoroutine(DelayedChatStart());
        }
    }
    IEnumerator DelayedChatStart()
    {
        while (Time.time < cancelChatUntilTime)
        {
            yield return null;
        }

        WriteSpeech(0);
    }
    /// <summary>
    /// Leaving the trigger clears leftover speech only when no conversation is running. A player
    /// walked away by the binding is not interrupted.
    /// </summary>
    protected override void OnPlayerExit()
    {
        base.OnPlayerExit();

        if (isActive)
        {
            return;
        }

        ClearSpeechText();
    }
    /// <summary>
    /// Continue button handling while a conversation is running and no options menu is open. A
    /// press that passes the block, trade-wait and delay checks advances to the next line, unless
    /// something is still being written; in that case it only speeds up the scroll or the kin
    /// board. Any frame without a press clears the release block.
    /// </summary>
    void HandleInput()
    {
        if (!isActive) { return; }

        // If options menu is active, exit here
        if (GUI_DialogOptionsHandler.instance.getIsActive) { return; }

        if (RewiredInputAdapter.GetButtonDown("ContinueDialog"))
        {
            if (blockInteractionUntilRelease)
            {
                return;
            }

            if (waitingForCallback)
            {
                return;
            }

            if (Time.time < cancelChatUntilTime)
            {
                return;
            }

            blockInteractionUntilRelease = true;

            // If currently writing
            if (speechUpdater != null || textBubbleFaderCoroutine != null || scrollTextInCoroutine != null || GUI_KinMessageBoard.instance.isWritingMessage)
            {
                if (scrollTextInCoroutine != null)
                {
                    accelerateScrollSpeed = true;
                }

                if (GUI_KinMessageBoard.instance.isWritingMessage)
                {
                    GUI_KinMessageBoard.instance.AccelerateTextScroll();
                }
            }
            else
            {
                WriteSpeech(currentSpeechIndex + 1);
            }
        }
        else
        {
            if (blockInteractionUntilRelease)
            {
                blockInteractionUntilRelease = false;
            }
        }
    }
    /// <summary>
    /// Gives the item once per Syncer. The "Item Given: " + raw name flag is checked for existence
    /// and then set to 1, so later calls for the same item return early.
    /// </summary>
    public void GiveItem(Data_Item item)
    {
        if (syncer.HasFlag("Item Given: " + item.getRawItemName)) { return; }
        
        PlayerData_Inventory.instance.GiveItem(item, 1);
        syncer.SetFlagValue("Item Given: " + item.getRawItemName, 1);
    }
    /// <summary>
    /// Gives one item on every call, with no flag check.
    /// </summary>
    public void GiveItemRepeatable(Data_Item item)
    {
        PlayerData_Inventory.instance.GiveItem(item, 1);
    }
    public void SetAutoActivate(bool value)
    {
        autoActivate = value;
    }
    /// <summary>
    /// Sets "Disabled", which stops SetNewDialogID from firing onEnterDialogEvent.
    /// </summary>
    public void FlagAskDontRespawn()
    {
        syncer.SetFlagValue("Disabled", 1);
    }
    public void SetInactiveAndDontRespawnInstant()
    {
        syncer.SetFlagValue("Disabled", 1);
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Sets "Disabled" and turns interaction off at once, then deactivates the object after the
    /// delay. The object stays active until the chat block has passed and nothing is being written,
    /// so the last line is finished first.
    /// </summary>
    public void SetInactiveAndDontRespawn(float disableDelay)
    {
        syncer.SetFlagValue("Disabled", 1);
        StartCoroutine(WaitForInactivity(disableDelay));
    }
    IEnumerator WaitForInactivity(float disableDelay)
    {
        SetCanInteract(false);

        yield return new WaitForSeconds(disableDelay);

        while (Time.time < cancelChatUntilTime)
        {
            yield return null;
        }

        while (speechUpdater != null || textBubbleFaderCoroutine != null || scrollTextInCoroutine != null || GUI_KinMessageBoard.instance.isWritingMessage)
        {
            yield return null;
        }

        gameObject.SetActive(false);
    }
    /// <summary>
    /// Picks the nearest bind point (only points within 9000 units are considered). It then walks
    /// the player along the x axis until within 0.3 units of it, giving a move order each frame,
    /// stops them, and turns them toward the NPC, or toward this object when there is no NPC.
    /// </summary>
    IEnumerator HandlePlayerBinding()
    {
        float closestDistance = 9000;
        Transform closestPoint = null;
        foreach (Transform t in bindPoints)
        {
            float newDistance = Vector3.Distance(playerCharacter.transform.position, t.position);
            if (newDistance < closestDistance)
            {
                closestDistance = newDistance;
                closestPoint = t;
            }
        }

        if (closestPoint == null)
        {
            Debug.LogError("No binding point found under " + transform.name + ":NpcHandler.");
            yield break;
        }

        // Walk to position in front of npc
        while (Mathf.Abs(playerCharacter.transform.position.x - closestPoint.position.x) > 0.3f)
        {
            playerCharacter.FaceTowardsPoint(closestPoint.position);
            playerCharacter.moveOrderDirection = playerCharacter.getFacingDirection;

            yield return null;
        }
        playerCharacter.getMovementHandler.StopMovement();

        // Face npc/interest point direction
        if (npcTransform != null)
        {
            playerCharacter.FaceTowardsTransform(npcTransform);
        }
        else
        {
            playerCharacter.FaceTowardsPoint(transform.position);
        }
    }

    #endregion


    #region Public Actions

    /// <summary>
    /// Uses a default speed of 5 degrees per frame.
    /// </summary>
    public void Rotate(float amount)
    {
        Rotate(amount, 5);
    }
    /// <summary>
    /// Sets the target relative to the current tracked angle. For example, currentRotationY 90 and
    /// amount -90 target 0. A call during a turn starts from the angle reached so far. An amount or
    /// speed of 0 is ignored.
    /// </summary>
    public void Rotate(float amount, float speed)
    {
        if (amount == 0) { return; }
        if (speed == 0) { return; }
        
        targetRotationY = currentRotationY + amount;
        rotationSpeed = speed;

        doRotate = true;
    }
    /// <summary>
    /// Indices outside scriptPoints are ignored. Otherwise HandleMovement moves the NPC there from
    /// the next frame on.
    /// </summary>
    public void MoveToScriptPoint(int index)
    {
        if (scriptPoints.Length <= index || index < 0) { return; }

        targetPoint = scriptPoints[index].position;
        doMove = true;
    }
    /// <summary>
    /// Advances the NPC's Y angle by rotationSpeed per frame, taking x and z from this object's
    /// transform. At speed 5, a 90-degree turn takes 18 frames. MoveTowards lands exactly on the
    /// target, which ends the turn.
    /// </summary>
    void HandleRotation()
    {
        if (!doRotate) { return; }

        if (npcTransform == null) { return; }

        currentRotationY = Mathf.MoveTowards(currentRotationY, targetRotationY, rotationSpeed);
        npcTransform.localEulerAngles = new Vector3(transform.localEulerAngles.x, currentRotationY, transform.localEulerAngles.z);

        if (currentRotationY == targetRotationY)
        {
            doRotate = false;
        }
    }
    /// <summary>
    /// Moves the NPC at movementSpeed units per second and stops within 0.05 units of the target.
    /// For example, 4 units at 2 units per second take about 2 s. The animator's "Is Moving" bool
    /// follows doMove on every moving frame.
    /// </summary>
    void HandleMovement()
    {
        if (!doMove) { return; }

        if (npcTransform == null) { return; }

        npcTransform.position = Vector3.MoveTowards(npcTransform.position, targetPoint, movementSpeed * Time.deltaTime);

        if (Vector3.Distance(npcTransform.position, targetPoint) <= 0.05f)
        {
            doMove = false;
        }

        npcAnimator.SetBool("Is Moving", doMove);
    }

    #endregion


    #region Editor Operations

    /// <summary>
    /// Unity calls this in the editor when inspector values change, which keeps the flag usage
    /// legend up to date.
    /// </summary>
    void OnValidate()
    {
        UpdateSyncerFlagLegend();
    }
    /// <summary>
    /// Records in each GlobalSyncerFlag's usage legend that this scene and object set it, using
    /// text like "-Set by: SceneName/ObjectName\n". It first removes that text from previously and
    /// currently used flags. It then adds an entry for every flag and value in every line, and
    /// stores those flags as pastSSF. The shared canSaveSSF is used up here, so the pass runs only
    /// after EnableUpdatingSSF sets it again.
    /// </summary>
    void UpdateSyncerFlagLegend()
    {
        if (!canSaveSSF) { return; }
        canSaveSSF = false;

        List<SpeechData.SetSyncerFlag> current_mySSFs = new List<SpeechData.SetSyncerFlag>();
        string coreCode = "-Set by: " + gameObject.scene.name + "/" + transform.name + "\n";

        // Saves the SSF of this script in a list
        foreach (Dialog d in dialog)
        {
            foreach (SpeechData sp in d.getSpeechData)
            {
                foreach (var item in pastSSF)
                {
                    SyncHandler.UpdateSyncerFlagUseageLegend_RemoveAllMatchingText(item.flag, coreCode);
                }
                if (sp.setSyncerFlags != null)
                {
                    foreach (var item in sp.setSyncerFlags)
                    {
                        if (!pastSSF.Contains(item))
                        {
                            SyncHandler.UpdateSyncerFlagUseageLegend_RemoveAllMatchingText(item.flag, coreCode);
                        }
                    }
                }
            }
        }

        foreach (Dialog d in dialog)
        {
            foreach (SpeechData sp in d.getSpeechData)
            {
                if (sp.setSyncerFlags != null)
                {
                    foreach (var item in sp.setSyncerFlags)
                    {
                        SyncHandler.UpdateSyncerFlagUseageLegend(item.flag, item.flagValue, coreCode);
                        current_mySSFs.Add(item);
                    }
                }
            }
        }
        
        pastSSF = current_mySSFs;
    }
    /// <summary>
    /// Static, so one rebuild by any NpcHandler uses it up for all instances.
    /// </summary>
    static bool canSaveSSF = true;

    #endregion


    #region Trade, Upgrades

    /// <summary>
    /// Fades the speech out, opens the trade window with this Syncer, and blocks the continue
    /// button. TradeWaitCallback resumes the dialog when the window closes.
    /// </summary>
    public void OpenTradeWindow(Profile_TradeTable tradeTable)
    {
        if (speechTextComponent.color.a > 0)
        {
            if (textBubbleFaderCoroutine != null)
            {
                StopCoroutine(textBubbleFaderCoroutine);
            }
            textBubbleFaderCoroutine = StartCoroutine(TextBubbleFader(false));
        }

        GUI_Menu_TradeWindow.instance.StartTrading(tradeTable, syncer, TradeWaitCallback);
        waitingForCallback = true;
    }
    /// <summary>
    /// Same flow as OpenTradeWindow, using the upgrade menu.
    /// </summary>
    public void OpenUpgradeWindow()
    {
        if (speechTextComponent.color.a > 0)
        {
            if (textBubbleFaderCoroutine != null)
            {
                StopCoroutine(textBubbleFaderCoroutine);
            }
            textBubbleFaderCoroutine = StartCoroutine(TextBubbleFader(false));
        }

        GUI_Menu_UpgradeWindow.instance.OpenUpgradeMenu(TradeWaitCallback);
        waitingForCallback = true;
    }
    /// <summary>
    /// Brings back the HUD, hides the cursor and blocks movement input again, because the
    /// conversation is still running. It then writes the line after the one that opened the window.
    /// </summary>
    void TradeWaitCallback()
    {
        GUIHandler.instance.FadeHudIn(true);
        RewiredInputAdapter.SetCursorVisiblity(false);
        Character_CustomModule_PlayerController.instance.hardBlockInput = true;
        waitingForCallback = false;

        WriteSpeech(currentSpeechIndex + 1);
    }

    #endregion


    #region Nervepass

    /// <summary>
    /// Replaces the Syncer used for dialog ids, flags and trade from now on; the saved dialog id is
    /// not read again.
    /// </summary>
    public void SetNewSyncer(Syncer newSyncer)
    {
        syncer = newSyncer;
    }
    /// <summary>
    /// Turns interaction off for 0.1 s and then back on.
    /// </summary>
    public void ClearInteractability()
    {
        SetCanInteract(false);
        StartCoroutine(ResumeCanInteract());
    }
    IEnumerator ResumeCanInteract()
    {
        yield return new WaitForSeconds(0.1f);
        SetCanInteract(true);
    }

    #endregion


    #region Nervepass

    public void NervepassActivate(int teleportPoint)
    {
        StartCoroutine(HandleNervepassActivation(teleportPoint));
    }
    /// <summary>
    /// Requires npcAnimator and at least one script point. It plays the "Devour" state, waits 0.85
    /// s, pulls the player toward scriptPoints[0] at 20 units per second until within 1 unit in
    /// x/y, then unblocks input and calls NervepassTeleport with the given point.
    /// </summary>
    IEnumerator HandleNervepassActivation(int teleportPoint)
    {
        Character_CustomModule_PlayerController.instance.hardBlockInput = true;
        npcAnimator.Play("Devour");

        yield return new WaitForSeconds(0.85f);

        Transform playerTransform = Character_CustomModule_PlayerController.playerCharacter.transform;
        while (Vector2.Distance(playerTransform.position, scriptPoints[0].position) > 1)
        {
            playerTransform.position = Vector3.MoveTowards(playerTransform.position, scriptPoints[0].position, 20 * Time.deltaTime);
            yield return null;
        }
        
        Character_CustomModule_PlayerController.instance.hardBlockInput = false;
        GameHandler.instance.NervepassTeleport(teleportPoint);
    }

    #endregion


    #region Quest Action

    /// <summary>
    /// Forwards the action to the cached player character.
    /// </summary>
    public void ExecuteActionOnPlayer(Data_Character_Action action)
    {
        playerCharacter.ExecuteAction(action);
    }

    #endregion


    #region Dialog and SpeechData

    /// <summary>
    /// Inspector data for one dialog: its lines and their alternatives, enter/start/end animations,
    /// rotation, events, and what happens when the last line ends.
    /// </summary>
    [System.Serializable]
    public class Dialog
    {
        /// <summary>
        /// Name lookups take the first dialog that matches, so later dialogs with the same name are
        /// never reached by name.
        /// </summary>
        public string dialogName = "Dialog";
        /// <summary>
        /// Read only by the LeadToDialog and LeadToAndLaunchOptions finish actions.
        /// </summary>
        public string leadToDialogName = "";

        [Space(5)]
        public OnFinishAction onFinishAction;
        public OptionsMenuContent[] optionsMenuContent;

        /// <summary>
        /// Crossfade length in seconds (fixed time) for dialogEnterState.
        /// </summary>
        public float dialogEnterStateBlend;
        [Tooltip("State to play on dialog enter.\nUse this to play a single animation clip when entering into this Dialog, like jumping inside to the scene.")]
        public string dialogEnterState = "";

        /// <summary>
        /// -1 leaves the State parameter untouched. The value is applied on dialog enter and again
        /// when the dialog ends.
        /// </summary>
        [Tooltip("Sets the State parameter of the animator to this value.\nUse this to play loop animations.")]
        public int dialogDefaultState;

        [Tooltip("Sets the Idle parameter of the animator to this value.\nIdle is the basic animation played when nothing else does and serves as a bridge across animation transitions.")]
        public float dialogDefaultIdle;

        /// <summary>
        /// Treated as an absolute angle: CurrentDialogEnterAnim subtracts the tracked angle before
        /// calling Rotate.
        /// </summary>
        [Space, Tooltip("Default rotation for the npc.\n0 = Facing to the background (back towards the player).\n180 = Facing against the background.\n90 = Facing right.\n270 = Facing left.")]
        public float initialRotation;
        [Tooltip("The speed at which the npc rotates towards the InitialRotation.")]
        public float initialRotationSpeed;

        [Space, Tooltip("An animation to play before starting the first speech line.\nEXAMPLE: Tutorial 4 Teddy, starts with his back turned towards the player and turns again using this before playing the greet animation.")]
        public string onStartDialogStateName = "";
        /// <summary>
        /// 0 plays the start state directly; any other value crossfades over that many seconds.
        /// </summary>
        public float onStartDialogStateBlend;

        [Tooltip("An animation to play after finishing this dialog.\nEXAMPLE: Tutorial 4 Teddy, jumps off after he gives a weapon to the player.")]
        public string onEndDialogStateName = "";
        /// <summary>
        /// 0 plays the end state directly; any other value crossfades over that many seconds.
        /// </summary>
        public float onEndDialogStateBlend;

        public UnityEngine.Events.UnityEvent onEnterDialogEvent;
        public UnityEngine.Events.UnityEvent onEndDialogEvent;

        [Space, SerializeField] SpeechData[] speechData;
        /// <summary>
        /// Global flag whose value selects an entry of alternativeSpeechOptions by its flagValue;
        /// null keeps the default lines.
        /// </summary>
        [Space(20)] public GlobalSyncerFlag alternativeSpeechFlag;
        public AlternativeSpeechDataOptions[] alternativeSpeechOptions;
        [System.Serializable]
        public struct AlternativeSpeechDataOptions
        {
            public int flagValue;
            public SpeechData[] speechData;
        }

        /// <summary>
        /// MoveToNextDialog handles every value except Scripted.
        /// </summary>
        public enum OnFinishAction
        {
            LeadToDialog,
            ExitDialog,
            DialogOptionsMenu,
            Scripted,
            LeadToAndLaunchOptions
        }
        /// <summary>
        /// Reports whether the finish action reads leadToDialogName.
        /// </summary>
        bool showLeadToDialogName
        {
            get
            {
                return onFinishAction == OnFinishAction.LeadToDialog || onFinishAction == OnFinishAction.LeadToAndLaunchOptions;
            }
        }
        /// <summary>
        /// Reports whether the finish action can open optionsMenuContent.
        /// </summary>
        bool showOptionsMenuContent
        {
            get
            {
                return onFinishAction == OnFinishAction.LeadToAndLaunchOptions || onFinishAction == OnFinishAction.DialogOptionsMenu;
            }
        }
        /// <summary>
        /// One menu option. optionText is the text shown, and it is also how the chosen option is
        /// matched back. requiredFlag null means the option is always shown.
        /// </summary>
        [System.Serializable]
        public struct OptionsMenuContent
        {
            [Space(5)]
            [TermsPopup] public string optionText;
            public UnityEngine.Events.UnityEvent callbackEvent;
            public string leadToDialog;
            public GlobalSyncerFlag requiredFlag;
            public int requiredFlagValue;
        }
        /// <summary>
        /// Returns the default lines when the shared static index is -1 or beyond this dialog's
        /// alternatives, and otherwise that alternative's lines. Because the index is static, the
        /// result depends on the last value any NpcHandler wrote to it.
        /// </summary>
        public SpeechData[] getSpeechData
        {
            get
            {
                if (alternativeDialogOptionsIndex == -1)
                {
                    return speechData;
                }
                if (alternativeSpeechOptions.Length <= alternativeDialogOptionsIndex)
                {
                    return speechData;
                }

                return alternativeSpeechOptions[alternativeDialogOptionsIndex].speechData;
            }
        }
    }

    /// <summary>
    /// Inspector data for one line: speaker, text term, animation, rotation, timing, flags to set,
    /// sound, jitter styles and events.
    /// </summary>
    [System.Serializable]
    public class SpeechData
    {
        [System.Serializable]
        public struct SetSyncerFlag
        {
            public GlobalSyncerFlag flag;
            public int flagValue;

            /// <summary>
            /// Lists the keys of the flag's usage legend, for example "Indexes used: 1, 2, ".
            /// </summary>
            string FlagInfo()
            {
                string stack = "Indexes used: ";
                foreach (var item in flag.useageLegend)
                {
                    stack += item.Key + ", ";
                }
                return stack;
            }
            bool ShowFlagInfo()
            {
                return flag != null && flag.useageLegend.Keys.Count > 0;
            }
        }

        /// <summary>
        /// Npc lines use the speech frame and animate the NPC. Kin lines go to the kin message
        /// board.
        /// </summary>
        [Space, Tooltip("Who this speech line belongs to?")]
        public Speaker speaker;

        [Space, TermsPopup]
        public string textTerm;
        [Space, SerializeField]
        bool createOrUpdateTerm;
        public void CreateOrUpdateTerm()
        {
            CreateOrUpdateTerm(true);
        }
        public void CreateOrUpdateTerm(bool save)
        {
        }

        /// <summary>
        /// Used when no translation comes back for textTerm, and also for the foldout title.
        /// </summary>
        public string textLine;

        /// <summary>
        /// Only the Play animation type reads setAnimatorState and newAnimatorState.
        /// </summary>
        [Tooltip("If checked, the npc animator will have it's State value changed.")]
        public bool setAnimatorState;
        public int newAnimatorState;

        /// <summary>
        /// Only the Transition animation type reads this value.
        /// </summary>
        [Tooltip("Sets a new State parameter value in the npc animator.\nSet to -1 for no effect.")]
        public int stateNumber;

        [Space]
        public string stateName;
        [Tooltip("Blend in duration of the animation")]
        public float transitionDuration = 0.2f;

        public bool newAnimatorIdle;
        /// <summary>
        /// Applied only when newAnimatorIdle is set and the value is not -1.
        /// </summary>
        [Tooltip("Use this to change the Idle parameter of the npc's animator.")]
        public float setAnimatorIdle;

        public bool rotateNpc;
        [Tooltip("Use this to rotate the npc towards directions.")]
        public float rotationAmount;
        /// <summary>
        /// Degrees per frame; at 0.5, a 90-degree turn takes 180 frames.
        /// </summary>
        public float rotationSpeed = 0.5f;

        [Space, Tooltip("If checked, the enterance of the text will be delayed until the current animation is finished. Use this in cases like an NPC needs to stand up first before talking.")]
        public bool waitForAnimation;

        /// <summary>
        /// Added to cancelChatUntilTime after the line is written.
        /// </summary>
        [Tooltip("Additional time to wait before entering the text.")]
        public float additionalWait;

        public Profile_NPC overrideNpcProfileForLine;

        /// <summary>
        /// None skips all NPC animation for the line.
        /// </summary>
        public AnimationType animationType = AnimationType.Play;


        public string headerText = "";
        /// <summary>
        /// Title shown for the line: headerText if set, otherwise the first 30 characters of
        /// textLine with each newline turned into three spaces. "..." is added when the line is
        /// longer than 30, and "New Group" is used when there is no textLine.
        /// </summary>
        public string getFoldoutGroupName
        {
            get
            {
                if (headerText != "")
                {
                    return headerText;
                }

                if (textLine == null)
                {
                    return "New Group";
                }

                string s = "";
                for (int i = 0; i < (textLine.Length > 30 ? 30 : textLine.Length); i++)
                {
                    if (textLine[i] == '\n')
                    {
                        s += "   ";
                    }
                    else
                    {
                        s += textLine[i];
                    }
                }
                if (textLine.Length > 30)
                {
                    s += "...";
                }
                return s;
            }
        }

        [Tooltip("Plays this sound on speech enter.")]
        public EffectHandler.CommonSoundData speechSound;

        [Space(5)]
        public SetSyncerFlag[] setSyncerFlags;

        /// <summary>
        /// Also added to cancelChatUntilTime, so the continue button stays blocked until the
        /// delayed event has fired.
        /// </summary>
        [Space, SerializeField, Tooltip("Time to wait before executing the ActionEvent.")] public float eventDelay;
        public UnityEngine.Events.UnityEvent actionEvent;

        [Space, Tooltip("Plays this sound on speech enter.")]
        public List<GlobalParameters.TextParameters.JitterStyle> jitterStyleOrder = new List<GlobalParameters.TextParameters.JitterStyle>();

        Color getTextColor
        {
            get
            {
                if (speaker == Speaker.Npc)
                {
                    return new Color(0.8f, 1, 0.8f);
                }
                else
                {
                    return new Color(1, 0.8f, 1);
                }
            }
        }
        /// <summary>
        /// Re-arms the shared flag so that the next OnValidate rebuilds the usage legend.
        /// </summary>
        void EnableUpdatingSSF()
        {
            canSaveSSF = true;
        }
        /// <summary>
        /// Local position given to canvasOffsetTransform when the line is shown.
        /// </summary>
        public Vector2 canvasOffset = Vector2.zero;

        public enum AnimationType
        {
            Transition,
            Play,
            None
        }

        public enum Speaker
        {
            Npc,
            Kin
        }
    }

    #endregion

}
