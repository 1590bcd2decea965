/*
 * Base for trigger-volume interactables. It tracks the player's collider entering and leaving,
 * registers itself with InteractionHandler so a prompt appears, and runs the subclass's OnInteract
 * when InteractCommand passes its checks. Interaction can be immediate or delayed by a coroutine,
 * can fire automatically on entry or on landing, and can be limited to once per visit until the
 * player leaves. The canInteract property ties enabling to the trigger collider and to the enter
 * and exit bookkeeping.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public abstract class Interactable : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Wait time before this interactable gets the Actiavate command after it's being interacted with.\n Use this for animtion timings.\n You can use OnInteractionDelayStart to fire functions immidiately.")]
    protected float interactionDelay = 1;
    [SerializeField]
    [Tooltip("The point at which the interaction tooltip will appear. Leave null for default.")]
    protected Transform interactionTooltipPoint;
    [SerializeField]
    [Tooltip("If checked, this interactable will be activated instantly on reach.")]
    protected bool autoActivate;
    [SerializeField]
    [Tooltip("If checked, this interactable will activate as soon as the player lands.")]
    protected bool activateOnLanding;
    [SerializeField]
    [Tooltip("If checked, the character using this interactable will have to take distance before interacting again.")]
    protected bool singleInteractionPerVisit = true;
    [SerializeField]
    [Tooltip("If checked, only grounded characters could interact with this.")]
    protected bool groundOnly = true;
    [SerializeField]
    [Tooltip("If checked, the weapon of the player will be hidden uppon interacting with this object.")]
    protected bool hideWeapon = true;
    [SerializeField]
    private Data_Character_Action interactionAction;

    /// <summary>
    /// The collider on this object, made a trigger in Awake.
    /// </summary>
    private Collider triggerCollider;
    /// <summary>
    /// The player's collider currently inside; only one is tracked, and null means nobody is
    /// inside.
    /// </summary>
    private Collider enteredCollider;

    /// <summary>
    /// Non-null while a delayed interaction is pending, so repeated commands don't stack delays.
    /// </summary>
    private Coroutine interactionDelayCoroutine;

    /// <summary>
    /// Set after a once-per-visit interaction; cleared by registering again or by exiting.
    /// </summary>
    private bool blockInteractionUntilExit = false;

    [Space()]
    protected bool _canInteract = true;
    protected bool isPlayerInVolume = false;

    /// <summary>
    /// Called when the player/character interacts with this volume
    /// </summary>
    protected abstract void OnInteract();

    private bool showActivateOnLanding { get => groundOnly && autoActivate; }
    /// <summary>
    /// Setting false disables the trigger and runs the exit path for anyone inside. Setting true on
    /// an active object re-enters a tracked player, or otherwise removes any handler entry for
    /// this.
    /// </summary>
    protected bool canInteract
    {
        get
        {
            return this._canInteract;
        }
        set
        {
            this._canInteract = value;
            this.triggerCollider.enabled = value;
            if (!value)
            {
                if (this.enteredCollider != null)
                    this.PlayerExited();
                this.enteredCollider = null;
            }

            if (value && this.gameObject.activeSelf)
            {
                if (this.enteredCollider != null)
                    this.PlayerEntered();
                else
                    InteractionHandler.instance.RemoveInteractable(this);
            }
        }
    }

    /// <summary>
    /// Function called when player enters this volume
    /// </summary>
    protected virtual void OnPlayerEnter()
    {
    }
    /// <summary>
    /// Function called when player leaves this volume
    /// </summary>
    protected virtual void OnPlayerExit()
    {
    }
    /// <summary>
    /// Called when the interaction delay starts, before the OnInteract()
    /// </summary>
    protected virtual void OnInteractionDelayStart()
    {
    }
    protected virtual void Awake()
    {

        triggerCollider = this.GetComponent<Collider>();
        triggerCollider.isTrigger = true;
    }
    protected virtual void OnDestroy()
    {
        if (this.enteredCollider != null)
        {
            this.PlayerExited();
        }
    }

    protected virtual void OnDisable()
    {
        // Drops the handle so a later InteractCommand can start a new delay.
        this.interactionDelayCoroutine = null;
        if (this.enteredCollider != null)
        {
            this.PlayerExited();
        }
    }

    public void InteractCommand(bool forceInteraction = false)
    {
        // Forced interactions skip the once-per-visit block, the ground check, canInteract and the
        // character action.
        if (!forceInteraction)
        {
            if (this.blockInteractionUntilExit) return;
            // Airborne player: with autoActivate and activateOnLanding set, retry after landing;
            // otherwise the command is ignored.
            if (this.groundOnly && !Character_CustomModule_PlayerController.playerCharacter.onGround)
            {
                if (this.autoActivate && this.activateOnLanding)
                    StartCoroutine(ActivateOnLanding());
                return;
            }
            if (!this.canInteract)
                return;
            // A configured action must succeed on the player character, or nothing happens.
            if (this.interactionAction != null && !Character_CustomModule_PlayerController.playerCharacter.ExecuteAction(this.interactionAction))
                return;
        }

        if (hideWeapon)
            Character_CustomModule_PlayerController.instance.HideWeaponUntilControlResume();
        if (Character_CustomModule_PlayerController.playerCharacter.getIsDashing)
        {
            Character_CustomModule_PlayerController.playerCharacter.StopDashing();
        }

        // A delay already pending is neither restarted nor doubled.
        if (this.interactionDelay > 0)
        {
            if (this.interactionDelayCoroutine == null)
                this.interactionDelayCoroutine = StartCoroutine(this.InteractionDelayHandler(this.interactionDelay));
        }
        else
        {
            OnInteract();
        }

        // Removes the prompt and ignores further commands until the player exits or registers
        // again.
        if (this.singleInteractionPerVisit)
        {
            InteractionHandler.instance.RemoveInteractable(this);
            this.blockInteractionUntilExit = true;
        }
    }

    private IEnumerator InteractionDelayHandler(float delayTime)
    {
        OnInteractionDelayStart();
        yield return new WaitForSeconds(delayTime);
        OnInteract();
        this.interactionDelayCoroutine = null;
    }

    protected void PlayerEntered()
    {
        // Entering does nothing while interaction is disabled.
        if (!canInteract)
            return;
        isPlayerInVolume = true;
        RegisterInteractable();
        OnPlayerEnter();
        if (this.autoActivate)
            InteractCommand();
    }

    protected void RegisterInteractable()
    {
        Vector3 point = this.transform.position;
        if (interactionTooltipPoint != null)
            point = interactionTooltipPoint.position;

        // The prompt is anchored at the tooltip point when one is set, else at this transform, and
        // shows the current Interact button name.
        InteractionHandler.instance.AddInteractable(this, point, RewiredInputAdapter.GetInputButtonName(RewiredInputAdapter.InputActions.Interact));
        this.blockInteractionUntilExit = false;
    }

    protected void PlayerExited()
    {
        isPlayerInVolume = false;
        this.enteredCollider = null;
        InteractionHandler.instance.RemoveInteractable(this);
        OnPlayerExit();
        this.blockInteractionUntilExit = false;
    }

    protected virtual void OnTriggerEnter(Collider col)
    {
        // Only the first qualifying collider is tracked until it exits.
        if (this.enteredCollider != null) return;

        if (col.CompareTag("Character"))
        {
            CharacterHandler _charHandler = col.transform.GetComponent<CharacterHandler>();
            // Must be the player character itself, not just any collider tagged Character.
            if (_charHandler != null && _charHandler == Character_CustomModule_PlayerController.playerCharacter)
            {
                this.enteredCollider = col;
                PlayerEntered();
            }
        }
    }
    protected virtual void OnTriggerExit(Collider col)
    {
        if (col == this.enteredCollider)
        {
            PlayerExited();
        }
    }

    public void SetCanInteract(bool value)
    {
        this.canInteract = value;
    }

    private IEnumerator ActivateOnLanding()
    {
        while (!Character_CustomModule_PlayerController.playerCharacter.onGround)
        {
            yield return null;
        }
        // Interacts only if the player is still in the volume after landing.
        if (this.isPlayerInVolume)
            InteractCommand();
    }
}
