/*
 * Runs one character's combat: taking hits and damage, hit freeze, poise and stagger, knockback,
 * knockdown and launch, holding the body mid-air, grabs, projectiles, parry and block stances, and
 * the floating HP bar. Init caches sibling handlers and subscribes to landing, damage and modifier
 * events. The update loops do nothing before Init, and Update skips its work during a hit freeze.
 * A hit enters through TakeHit, which applies its notes, the player's parry window and the parry,
 * protection and block checks, then damage, freeze, poise, impact, pull and launch. Shared state
 * includes the last-hit fields, one deflect action for parry and block, a buffered impact and one
 * prepared projectile.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static ProjectileHandler.LaunchParameters;
using static CharacterHandler.ActionExecutionParameters;
using Com.LuisPedroFonseca.ProCamera2D;
using static Data_EnvironmentalData;
using static CharacterModifierHandler;
using static Profile_ModifierEffect;
using static Character_CustomModule_Player_TalentsHandler;
using static CharacterGraphicHandler;
using static Data_Character;

/// <summary>
/// Sits next to a CharacterHandler, which Init finds with GetComponent. Most methods reach the
/// character's data, animator, rigidbody and AI controller through references cached there, so most
/// of them can't be used before Init has run.
/// </summary>
public class CharacterCombatHandler : MonoBehaviour
{
    #region Identifiers
    //HP
    [Tooltip("If set, this character wont die automatically from low hp.")]
    public bool autoDie = true;

    //HP Bar
    [SerializeField]
    private ParticleSystem hyperArmorEffect;
    /// <summary>
    /// Init points each child particle system that emits from a skinned mesh at the character's
    /// base mesh renderer. RecievedParry turns and plays it. When parry damage would use up the
    /// remaining hit points, TakeParryDamage moves it to the projectiles carrier and destroys it 5
    /// seconds later.
    /// </summary>
    [SerializeField]
    private ParticleSystem absorbEffect;
    /// <summary>
    /// Used only for a lethal parry, or when debug_alwaysPlayDeathAbsorbEffect is set.
    /// RecievedParry then enables it, gives it the base mesh's material, scales its emission by
    /// mesh size and reverses its horizontal velocity; otherwise it switches it off.
    /// </summary>
    [SerializeField]
    private ParticleSystemRenderer absorbMaterialsRenderer;

    /// <summary>
    /// Seconds the bar stays at full opacity after each ShowHPBar call, before
    /// HandleHPBarVisibility lowers its target to hpBarFadeOutOpacity.
    /// </summary>
    [Space]
    [SerializeField]
    private float hpBarStayTime = 3.5f;
    /// <summary>
    /// The fade only goes down to this value, so once shown the bar stays faintly visible.
    /// </summary>
    [SerializeField]
    private float hpBarFadeOutOpacity = 0.15f;
    /// <summary>
    /// Alpha units per second while the alpha is below its target; at 4 the bar goes from 0.15 to 1
    /// in about 0.21 s.
    /// </summary>
    [SerializeField]
    private float hpBarFadeInSpeed = 4f;
    /// <summary>
    /// Alpha units per second while fading down; at 0.2 the bar takes 4.25 s to go from 1 to 0.15.
    /// </summary>
    [SerializeField]
    private float hpBarFadeOutSpeed = 0.2f;
    /// <summary>
    /// ShowHPBar sets this fill straight to the new hit-point fraction.
    /// </summary>
    [Space]
    [SerializeField]
    private Image ui_hpFill;
    /// <summary>
    /// Trails ui_hpFill to show recent loss. ShowHPBar leaves it at the older value, and
    /// HandleHpBarDeltaDrain later slides it down and hides it once it meets the hp fill.
    /// </summary>
    [SerializeField]
    private Image ui_deltaFill;
    /// <summary>
    /// Its alpha is the bar's whole visibility; Init sets it to zero.
    /// </summary>
    [SerializeField]
    private CanvasGroup hpBarCanvasGroup;
    /// <summary>
    /// RecievedParry sizes and places this over the slice of the bar between the current hit points
    /// and the next parry-point threshold.
    /// </summary>
    [SerializeField]
    private RectTransform hpParrySegmentHighlighter;
    /// <summary>
    /// Its Flash state is replayed from the start on each parry received.
    /// </summary>
    [SerializeField]
    private Animator hpParrySegmentHighlighterAnimator;
    /// <summary>
    /// Read by GotParried. When the parried character has no parry state, this chooses a 1.2 s hit
    /// freeze with no stun instead of the heavier freeze-and-stun response.
    /// </summary>
    [SerializeField]
    [Tooltip("Used by characters with no parry animation for faster reaction.")]
    private bool lightParryIfNoAnimation;
    /// <summary>
    /// Forces the lethal-parry branch of RecievedParry's absorb visuals on every parry.
    /// </summary>
    [Space]
    [SerializeField]
    private bool debug_alwaysPlayDeathAbsorbEffect;
    /// <summary>
    /// When set, TakeDamage logs every amount after its multipliers.
    /// </summary>
    [SerializeField]
    private bool debug_printDamageSources;
    /// <summary>
    /// Target alpha that HandleHPBarVisibility moves toward: 1 while the bar is shown,
    /// hpBarFadeOutOpacity after the stay time, and 0 until the first ShowHPBar.
    /// </summary>
    float hpBarTargetAlpha;
    /// <summary>
    /// Time after which a fully shown bar starts fading. ShowHPBar sets it to now plus
    /// hpBarStayTime, and HideHPBar sets it to now plus 0.3 s.
    /// </summary>
    float hpBarFadeTime = -1f;
    /// <summary>
    /// Time before which the delta fill holds still; ShowHPBar sets and extends it.
    /// </summary>
    float hpBarDeltaDrainTime = -1f;

    //Blocking
    float blockEndTime = -1f;

    /// <summary>
    /// TakeHit sets this only for hits that pass every gate and carry power, impact or stagger.
    /// -9000 stands for never, and ResetTimings puts it back. The player's 0.05 s repeat-hit guard
    /// compares against it.
    /// </summary>
    float lastHitTakenTime = -9000f;
    /// <summary>
    /// Stamped by FlagHitDone and only read through getLastHitDoneTime.
    /// </summary>
    float lastHitDoneTime = -9000f;

    //Other
    CharacterHandler characterHandler;
    /// <summary>
    /// These references are copied from CharacterHandler in Init and are used by nearly every
    /// method after it; before Init they are null.
    /// </summary>
    Data_Character characterData;
    CharacterModifierHandler modifierHandler;
    CharacterDelegates delegates;
    CharacterGraphicHandler graphicHandler;
    Animator characterAnimator;
    Rigidbody rigidBody;
    AIController aiController;

    /// <summary>
    /// Read through CharacterHandler on every use rather than cached, and may be null.
    /// PullPosition, FreezeRigidbody and the onGround property check for that.
    /// </summary>
    CharacterMovementHandler movementHandler => characterHandler.getMovementHandler;

    /// <summary>
    /// Copied once in Init. It chooses between player and AI branches throughout: the parry delay
    /// window, the knock-animation path in TakeImpact, and which characters freeze on hits.
    /// </summary>
    bool isPlayer = false;

    //Stances
    CharacterHandler lastHitterCharacter;
    /// <summary>
    /// TakeHit writes lastHitterCharacter, this swing angle, the hit point and the heavy flag only
    /// after a hit has passed the parry, protection, block and zero-damage checks, so deflected
    /// hits leave them unchanged.
    /// </summary>
    Vector3 lastHitTakenSwingAngle;
    public CharacterHandler getLastHitterCharacter => lastHitterCharacter;
    public Vector3 getLastHitTakenSwingAngle => lastHitTakenSwingAngle;
    Vector3 _lastHitTakenPoint;
    /// <summary>
    /// TakeDamage places the damage number from this point when it isn't zero. Damage that arrives
    /// without a hit, such as parry damage, therefore shows at the point of the last hit taken.
    /// </summary>
    public Vector3 lastHitTakenPoint { get => _lastHitTakenPoint; set => _lastHitTakenPoint = value; }
    bool lastHitTakenIsHeavy;
    public bool getLastHitTakenIsHeavy => lastHitTakenIsHeavy;

    /// <summary>
    /// Single action slot shared by the parry and block stances. StartParryAction and StartBlocking
    /// each overwrite it, so the stance started last decides what runs on deflect.
    /// ExecuteCommonParryFunctionality and OnHitTakenWhileBlocking execute it, and
    /// ClearDeflectAction empties it.
    /// </summary>
    Data_Character_Action onDeflect = null;
    /// <summary>
    /// Returns the deflect action only while it is the character's running action, so getIsParrying
    /// means the parry response is playing, not merely that the stance is up. With no action set
    /// and none running, the comparison matches but still yields null.
    /// </summary>
    public Data_Character_Action getOnDeflectAction
    {
        get
        {
            if (characterHandler.getCurrentCharacterAction == onDeflect)
            {
                return onDeflect;
            }
            return null;
        }
    }

    /// <summary>
    /// True from StartParryAction until StopParrying; TakeHit only tries a parry while it is set.
    /// </summary>
    bool isOnParryStance;
    public bool getIsOnParryStance => isOnParryStance;
    public bool getIsParrying => getOnDeflectAction != null;

    /// <summary>
    /// Set by StartBlocking and cleared by StopBlocking, which HandleBlockDuration calls once the
    /// block's end time has passed.
    /// </summary>
    bool isBlocking;
    public bool getIsBlocking => isBlocking;
    /// <summary>
    /// Zero blocks hits from either side. 1 blocks only hitters to the right and -1 only hitters to
    /// the left, as CanBlockAttack works out from x positions.
    /// </summary>
    int blockingDirection;

    /// <summary>
    /// Signature of the single per-character hook that FireOnProjectileHitBehaviour calls.
    /// </summary>
    public delegate void Delegate_OnProjectileHitBehaviour(ProjectileHandler projectile);

    //Grab
    CharacterHandler grab_targetCharacter;
    /// <summary>
    /// The grabbed character stays non-null while this character holds another. GrabCharacter
    /// refuses a second grab until ReleaseGrabbedCharacter clears it.
    /// </summary>
    public CharacterHandler getCurrentlyGrabbedCharacter => grab_targetCharacter;

    /// <summary>
    /// GrabStart reparents this graphic carrier under the grabber's socket, and WhileOnGrabUpdate
    /// eases it to the socket origin.
    /// </summary>
    Transform graphicCarrier;

    /// <summary>
    /// Parent the carrier had before GrabStart; GrabEnd restores it.
    /// </summary>
    Transform grab_previousParent = null;

    /// <summary>
    /// Set by GrabStart and cleared at the end of GrabEnd. TakePoiseDamage ignores stagger while it
    /// is set, and TakeKnockdown treats it like being airborne.
    /// </summary>
    bool isGrabbed;
    public bool isBeingGrabbed => isGrabbed;

    public bool didGetDamageOnAir => tookHitOnAir;
    /// <summary>
    /// Set by TakeHit for ground-classified characters hit in the air with stagger or impact, and
    /// by TakeKnockdown's airborne branch; OnLand clears it. TakeStagger reads it to end a stun
    /// early.
    /// </summary>
    bool tookHitOnAir;

    //Impact
    public float getLastHitTakenTime => lastHitTakenTime;
    public float getLastHitDoneTime => lastHitDoneTime;

    /// <summary>
    /// True while rigidbodyFreezePower is below 1. During that time FixedUpdate keeps rewriting the
    /// vertical velocity and raises the power back toward 1.
    /// </summary>
    public bool isFreezingRigidbody
    {
        get
        {
            if(rigidbodyFreezePower < 1f)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Next value written to the animator's Stagger State. TakeStagger cycles it from 0 through
    /// getImpactStateRange so consecutive staggers use different variants.
    /// </summary>
    float lastImpactStatePlayed = 0;

    //Stagger
    float lastInterruptTakenTime = -9000f;
    /// <summary>
    /// The interrupt time is stamped by TakeStagger and LaunchCharacter; -9000 stands for never.
    /// </summary>
    public float getLastInterruptTakenTime => lastInterruptTakenTime;

    /// <summary>
    /// True for 0.18 s after a stagger or launch: a stagger at t = 10 reads true until t = 10.18.
    /// </summary>
    public bool justGotInterrupted => lastInterruptTakenTime != -9000f && Time.time - lastInterruptTakenTime < 0.18f;

    //Hitfreeze    
    float _lastParryTakenTime = -9000f;
    /// <summary>
    /// Other code stores a time here; ResetTimings sets it back to -9000.
    /// </summary>
    public float lastParryTakenTime { get => _lastParryTakenTime; set => _lastParryTakenTime = value; }

    /// <summary>
    /// Seconds left in the current hit freeze, counted down each frame by HandleHitFreeze.
    /// HitFreeze raises it when a longer freeze arrives during one.
    /// </summary>
    float currentFreezeDuration = 0f;
    /// <summary>
    /// Reports 0 when no freeze coroutine is running, whatever value the field holds.
    /// </summary>
    public float getCurrentFreezeDuration
    {
        get
        {
            if (!isHitFrozen) return 0f;
            return currentFreezeDuration;
        }
    }
    /// <summary>
    /// Tied to the coroutine handle. HandleHitFreeze clears it when it finishes, and StopHitFreeze
    /// clears it when the freeze is cut short.
    /// </summary>
    public bool isHitFrozen => handleHitFeezeCoroutine != null;

    //Knockbacks
    bool isBeingKnockedDown;
    /// <summary>
    /// Knockdown is set by TakeKnockdown and LaunchCharacter and cleared by HandleKnockdown after
    /// the rise, or by GrabStart.
    /// </summary>
    public bool isKnockedDown => isBeingKnockedDown;
    /// <summary>
    /// Rewritten by each TakeDamage call that gets past its zero-amount and death checks.
    /// </summary>
    bool _lastDamageWasFromParry;
    public bool lastDamageWasFromParry => _lastDamageWasFromParry;
    /// <summary>
    /// Weapon index of the last hit this character parried.
    /// </summary>
    int parriedWeaponIndex = 0;
    public int getParriedWeaponIndex => parriedWeaponIndex;

    /// <summary>
    /// A character without a movement handler always counts as grounded.
    /// </summary>
    bool onGround => movementHandler == null ? true : movementHandler.getOnGround;

    //Diving
    float freezeRigidbodyStartThreshold = 2f;
    /// <summary>
    /// Set by Freeze and reset to 1 by UnfreezeRigidbody. In FixedUpdate, higher values end a hold
    /// sooner and push the held vertical speed down harder; freezeRigidbodyStartThreshold above
    /// feeds the same formulas.
    /// </summary>
    float freezeRigidbodyDropRate = 1f;
    bool willFreezeRigidbody;
    /// <summary>
    /// 0 means fully held in the air and 1 means free. Freeze drops it to 0, and UnfreezeRigidbody
    /// sets it to 1 at once.
    /// </summary>
    float rigidbodyFreezePower;
    /// <summary>
    /// Reports 0, a full hold, while a freeze is still waiting for the body to stop rising.
    /// </summary>
    public float getRigidbodyFreezeMultiplier => waitToFreezeRigidbody == null ? rigidbodyFreezePower : 0f;
    /// <summary>
    /// Handle of WaitToFreezeRigidbody. FreezeRigidbody and UnfreezeRigidbody stop any running one
    /// first, and the coroutine clears the handle itself when it ends.
    /// </summary>
    Coroutine waitToFreezeRigidbody;
    public bool isWaitingToFreezeRigidbody => waitToFreezeRigidbody != null;

    //Coroutines
    Coroutine handleHitFeezeCoroutine;
    Coroutine delayedImpactCoroutine;

    /// <summary>
    /// Impact received while hit frozen, held until the freeze ends. The first one is stored as is,
    /// and each later one is averaged with it: (4, 0) then (2, 2) gives (3, 1).
    /// </summary>
    Vector3 delayedImpactForce = Vector3.zero;

    //Extra Parry Leeway    
    float parryEaseOfUseTimeframe = 0.1f;
    /// <summary>
    /// The latest hit handed to TakeHit, kept so TakeHitRightAfterParryStart can replay it.
    /// </summary>
    HitParameters lastHitParameters;
    /// <summary>
    /// Holds the DelayHitForPlayerHandler coroutine while a player hit is held back;
    /// StartParryAction checks it to see whether a hit is waiting.
    /// </summary>
    Coroutine hitFreezeCoroutine = null;

    /// <summary>
    /// Animators of the equipped weapons, captured at the start of a hit freeze. Their prior speeds
    /// are kept in previousWeaponAnimatorSpeeds at matching indices so they can be restored
    /// afterward.
    /// </summary>
    Animator[] weaponAnimators;
    float[] previousWeaponAnimatorSpeeds;

    //Launch
    bool isLaunched;
    /// <summary>
    /// When LaunchCharacter last ran; Update compares it against a 0.1 s gap.
    /// </summary>
    float launchedTime;
    public bool getIsLaunched => isLaunched;

    //Knockdown
    bool knockdown_DidLand;
    /// <summary>
    /// The landed flag, the knockdown start time and the countdown below drive HandleKnockdown's
    /// land, wait and rise sequence.
    /// </summary>
    float knockdownTime = -1f;
    /// <summary>
    /// Seconds to stay down before rising; TakeKnockdown and LaunchCharacter reset it to 0.5.
    /// </summary>
    float knockdownDuration = 0.5f;

    //Projectile Prep
    ProjectileHandler preparedProjectileHandler = null;

    /// <summary>
    /// Set by Init; Update and FixedUpdate return at once until it is true.
    /// </summary>
    bool isInited;

    /// <summary>
    /// When assigned, a successful parry calls this instead of ExecuteCommonParryFunctionality and
    /// then ends the stance.
    /// </summary>
    public CharacterDelegates.Delegate_OnBlockOrParry delegate_overrideParryFunctionality = null;
    #endregion

    #region Main
    /// <summary>
    /// Called when this handler class is instanciated by the CharacterHandler class.
    /// </summary>
    public void Init()
    {
        // Set first so the update loops start working on the next frame. Everything below reads
        // handlers and data that the CharacterHandler must already hold.
        isInited = true;

        characterHandler = GetComponent<CharacterHandler>();
        characterData = characterHandler.getCharacterData;
        modifierHandler = characterHandler.getModifierHandler;
        delegates = characterHandler.getDelegates;
        graphicHandler = characterHandler.getGraphicHandler;
        graphicCarrier = characterHandler.getGraphicCarrier;
        characterAnimator = characterHandler.getCharacterAnimator;
        rigidBody = characterHandler.getRigidBody;
        aiController = characterHandler.getAiController;

        isPlayer = characterHandler.getIsPlayer;

        // Landing clears the launched and hit-in-air flags through OnLand.
        characterHandler.getDelegates.delegate_onEnterGround += OnLand;
        // The bar starts hidden, and hpBarTargetAlpha is also 0 here, so it stays hidden until the
        // first ShowHPBar.
        hpBarCanvasGroup.alpha = 0f;

        // Any damage taken and any timed modifier effect added show the bar again; ShowHPBar
        // itself returns early for the player and bosses.
        characterHandler.getDelegates.delegate_combat_onDamageTaken += ToggleHPBarOnHitTaken;
        characterHandler.getModifierHandler.delegate_timedModifierEffectAdded += ToggleHPBarOnTME;

        if (isPlayer)
        {
            // The player's parry window is 0.2 s when the extended parry toggle is on, otherwise
            // 0.1 s. Non-players keep the 0.1 s default, but the delay branch in TakeHit never
            // runs for them.
            parryEaseOfUseTimeframe = GlobalParameters.instance.getGeneralToggles.ExtendParryTimeframeActive ? 0.20f : 0.1f;
        }
        else
        {
            // When the player starts a parry, every subscribed non-player other than the character
            // passed to the event freezes for 1 s. OnDisable removes this subscription.
            Character_CustomModule_Player_Parry.instance.delegate_onParryStart += FreezeOnPlayerAbsorb;
        }

        if (graphicHandler.getPlayingAbsorbEffects)
        {
            if (graphicHandler.getBaseMeshRenderer != null)
            {
                // ShapeModule is a struct view onto the live particle system, so assigning
                // skinnedMeshRenderer through the copy changes the system itself.
                var absorbEffectParticles = absorbEffect.gameObject.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem partSystem in absorbEffectParticles)
                {
                    if (partSystem.shape.shapeType == ParticleSystemShapeType.SkinnedMeshRenderer)
                    {
                        ParticleSystem.ShapeModule shape = partSystem.shape;
                        shape.skinnedMeshRenderer = graphicHandler.getBaseMeshRenderer;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Ends an active parry stance so delegate_onParryStanceEnd still fires, and destroys the
    /// prepared ProjectileHandler component.
    /// </summary>
    private void OnDestroy()
    {
        if (isOnParryStance)
        {
            StopParrying();
        }
        if (preparedProjectileHandler != null)
        {
            Destroy(preparedProjectileHandler);
        }
    }
    /// <summary>
    /// For non-players, removes the player-parry subscription made in Init, but only while the
    /// player controller instance still exists. It also ends any freeze so the animators run again
    /// if the object is re-enabled.
    /// </summary>
    private void OnDisable()
    {
        if (!isPlayer)
        {
            if (Character_CustomModule_PlayerController.instance != null)
            {
                Character_CustomModule_Player_Parry.instance.delegate_onParryStart -= FreezeOnPlayerAbsorb;
            }
        }

        if (isHitFrozen)
        {
            StopHitFreeze();
        }
    }
    /// <summary>
    /// Returns before all per-frame work while hit frozen, so HP bar fading, block expiry, delta
    /// drain, the knockdown timer and grab following all pause for the freeze.
    /// </summary>
    private void Update()
    {
        if (!isInited) return;
        if (isHitFrozen) return;

        if (willFreezeRigidbody)
        {
            if (onGround)
            {
                if (Time.time - launchedTime > 0.1f)
                {
                    willFreezeRigidbody = false;
                }
            }
            else
            {
                if (rigidBody.velocity.y <= freezeRigidbodyStartThreshold)
                {
                    FreezeRigidbody(1, 0);
                    willFreezeRigidbody = false;
                }
            }
        }

        // Order each frame: bar visibility, timed block expiry, delta drain, knockdown sequence,
        // then grab following.
        HandleHPBarVisibility();
        HandleBlockDuration();
        HandleHpBarDeltaDrain();
        HandleKnockdown();
        WhileOnGrabUpdate();
    }
    /// <summary>
    /// While frozen, raises rigidbodyFreezePower back to 1 and overwrites the vertical velocity
    /// each physics step. With threshold 2, drop rate 1 and a 0.02 s step, power rises 0.04 per
    /// step, so the hold lasts 25 steps. Vertical speed is capped at 0.5 until power reaches 0.5,
    /// then falls to -1 at power 1. Horizontal speed loses 10% each step.
    /// </summary>
    private void FixedUpdate()
    {
        if (!isInited) return;

        if (isFreezingRigidbody)
        {
            rigidbodyFreezePower = Mathf.Min(rigidbodyFreezePower + freezeRigidbodyStartThreshold * freezeRigidbodyDropRate * Time.fixedDeltaTime, 1f);
            Vector3 vel = new Vector3(rigidBody.velocity.x * 0.9f, Mathf.Min(freezeRigidbodyStartThreshold - rigidbodyFreezePower * freezeRigidbodyDropRate * 3f, 0.5f), rigidBody.velocity.z);
            rigidBody.velocity = vel;
        }
    }

    /// <summary>
    /// Ends a timed block once Time.time reaches blockEndTime. blockEndTime is -1 when no timed
    /// block is running, and StopBlocking restores that.
    /// </summary>
    private void HandleBlockDuration()
    {
        if (blockEndTime == -1) return;

        if (Time.time < blockEndTime) return;

        StopBlocking();
    }

    /// <summary>
    /// True while a player hit is held back for the parry window.
    /// </summary>
    bool delayingHitForPlayer;
    public bool getIsDelayingHitForPlayer => delayingHitForPlayer;

    /// <summary>
    /// Holds a parryable hit on the player for parryEaseOfUseTimeframe. The player and the hitter
    /// both freeze for that time, then DelayHitForPlayerHandler replays the hit. Zeroing the hit's
    /// freezeDuration means givesShortProtection later grants exactly 0.35 s, and PlayHitEffect
    /// judges heaviness from 0.
    /// </summary>
    private void DelayHitForPlayer(HitParameters hitParameters)
    {
        HitFreeze(parryEaseOfUseTimeframe);
        if (hitParameters.hitter != null)
        {
            hitParameters.hitter.getCombatHandler.HitFreeze(parryEaseOfUseTimeframe);
        }

        hitParameters.freezeDuration = 0f;
        hitFreezeCoroutine = StartCoroutine(DelayHitForPlayerHandler(hitParameters));
    }

    /// <summary>
    /// Waits out the window, then replays the same parameters with delayed set to true so TakeHit
    /// skips this delay branch. If a parry starts first, TakeHitRightAfterParryStart stops this
    /// coroutine and replays the hit itself.
    /// </summary>
    IEnumerator DelayHitForPlayerHandler(HitParameters hitParameters)
    {
        delayingHitForPlayer = true;

        yield return new WaitForSeconds(parryEaseOfUseTimeframe);
        delayingHitForPlayer = false;

        TakeHit(hitParameters, true);

        hitFreezeCoroutine = null;
    }

    /// <summary>
    /// Applies the hit's text notes before any gate. The loop reads Count on each pass, so Recoil
    /// notes added here are visited too and match nothing. Damage notes multiply: Damage 200% plus
    /// Damage 150% gives 3 times the power. Flash Head checks the power as already scaled by notes
    /// that come before it in the list.
    /// </summary>
    private void ProcessPreHitNotesAndCurveEvents(HitParameters hitParameters)
    {
        for (int i = 0; i < hitParameters.hitNotes.Count; i++)
        {
            string note = hitParameters.hitNotes[i];
            switch (note)
            {
                case "Recoil If Back":
                    // The hitter is behind this character.
                    if (hitParameters.hitter != null && !characterHandler.IsFacingTowardsPoint(hitParameters.hitter.transform.position))
                    {
                        hitParameters.hitNotes.Add("Recoil");
                    }
                    break;
                case "Recoil If Front":
                    if (hitParameters.hitter != null && characterHandler.IsFacingTowardsPoint(hitParameters.hitter.transform.position))
                    {
                        hitParameters.hitNotes.Add("Recoil");
                    }
                    break;
                case "Recoil If Above":
                    // Above means the hitter stands more than 0.2 higher, or the swing comes
                    // downward with angle y below -0.5.
                    if (hitParameters.hitter != null && (hitParameters.hitter.transform.position.y - transform.position.y > 0.2f || hitParameters.hitAngle.y < -0.5f))
                    {
                        hitParameters.hitNotes.Add("Recoil");
                    }
                    break;
                case "Recoil If Left":
                    // Left and Right compare only x positions; an equal x adds nothing.
                    if (hitParameters.hitter != null && hitParameters.hitter.transform.position.x < transform.position.x)
                    {
                        hitParameters.hitNotes.Add("Recoil");
                    }
                    break;
                case "Recoil If Right":
                    if (hitParameters.hitter != null && hitParameters.hitter.transform.position.x > transform.position.x)
                    {
                        hitParameters.hitNotes.Add("Recoil");
                    }
                    break;
                case "Damage 20%":
                    hitParameters.hitPower *= 0.2f;
                    break;
                case "Damage 150%":
                    hitParameters.hitPower *= 1.5f;
                    break;
                case "Damage 200%":
                    hitParameters.hitPower *= 2f;
                    break;
                case "Damage 250%":
                    hitParameters.hitPower *= 2.5f;
                    break;
                case "Damage 300%":
                    hitParameters.hitPower *= 3f;
                    break;
                case "Damage 500%":
                    hitParameters.hitPower *= 5f;
                    break;
                case "Damage 750%":
                    hitParameters.hitPower *= 7.5f;
                    break;
                case "Damage 1000%":
                    hitParameters.hitPower *= 10f;
                    break;
            }
            // Flashes the head renderer red only when the hit still deals damage. PlayHitEffect
            // later uses the same note to aim the hit effect at the head.
            if (note == "Flash Head")
            {
                if (hitParameters.hitPower > 0f)
                {
                    BodySocket socket = graphicHandler.GetGraphicSocket("Head Flash Renderer");
                    if (socket.getSocketTransform != null)
                    {
                        Renderer renderer = socket.getSocketTransform.GetComponent<Renderer>();
                        graphicHandler.PlayFlashEffect(Color.red, 0.05f, new List<Renderer>(1) { renderer });
                    }
                }
            }
        }

        // An animator Recoil Front value above 0.5 makes any hit from the front recoil, whatever
        // the notes say.
        if (characterAnimator.GetFloat("Recoil Front") > 0.5f)
        {
            if (hitParameters.hitter != null && characterHandler.IsFacingTowardsPoint(hitParameters.hitter.transform.position))
            {
                hitParameters.hitNotes.Add("Recoil");
            }
        }
    }

    /// <summary>
    /// Entry point for every hit; delayed is true when the player's held-back hit is replayed. The
    /// gates run in order, and each early return leaves damage untouched: boss target check, notes,
    /// melee recoil, CancelHit, the player's repeat guard, death, the player parry delay, parry,
    /// protection, block. Only after them come aggro, damage, freeze, stagger, impact, pull, launch
    /// and protection.
    /// </summary>
    public void TakeHit(HitParameters hitParameters, bool delayed = false)
    {
        // A boss with no current target ignores non-melee hits.
        if (characterHandler.getIsBoss)
        {
            if (!hitParameters.isMeleeHit)
            {
                if (aiController.getAiKnowledge.currentTarget == null)
                {
                    return;
                }
            }
        }
        // Stored before any gate so that a parry started during the delay window replays exactly
        // this hit.
        lastHitParameters = hitParameters;

        // Runs before the notes are applied, so listeners can still add or change notes.
        characterHandler.getDelegates.delegate_combat_preHitTaken_preNotes?.Invoke(hitParameters);

        ProcessPreHitNotesAndCurveEvents(hitParameters);

        //Recoil
        if (hitParameters.hitNotes.Contains("Recoil"))
        {
            // A Recoil note stops only a melee hit from a known hitter. The hitter recoils, this
            // character shows a flinch, and nothing else happens. Ranged hits with a Recoil note
            // carry on.
            if (hitParameters.hitter != null)
            {
                if (hitParameters.isMeleeHit)
                {
                    hitParameters.hitter.getCombatHandler.TakeRecoil();
                    graphicHandler.FlinchEffect(hitParameters.hitPoint, hitParameters.isHeavyHit);
                    return;
                }
            }
        }
        if (hitParameters.hitNotes.Contains("CancelHit"))
        {
            return;
        }

        //Spam block
        if (isPlayer)
        {
            // The player ignores non-crushing hits that arrive within 0.05 s of the last hit that
            // landed; a second hit 0.03 s after one that landed is dropped.
            if (!hitParameters.isCrushingHit)
            {
                if (Time.time - lastHitTakenTime < 0.05f)
                {
                    return;
                }
            }
        }

        if (!characterHandler.getIsAlive)
        {
            return;
        }


        // First pass only. A parryable hit on a player who is grounded, not hard-stunned, not
        // already in parry stance and not in parry cooldown is held back for the parry window
        // instead of landing now.
        if (isPlayer)
        {
            if (onGround && !characterHandler.getIsHardStun && !delayed && hitParameters.canBeParried && !isOnParryStance && !Character_CustomModule_PlayerController.instance.isParryInCooldown)
            {
                DelayHitForPlayer(hitParameters);
                return;
            }
        }

        // For a held-back hit this runs once, on its replay, because the first pass returned
        // above.
        characterHandler.getDelegates.delegate_combat_preHitTaken?.Invoke(hitParameters);

        //Parry
        if (isOnParryStance)
        {
            // If CanParryAttack refuses (not parryable, or hitter missing or dead), the hit goes
            // on to the protection and block checks.
            if (CanParryAttack(hitParameters))
            {
                OnHitTakenWhileParryStance(hitParameters.hitter, hitParameters.weaponIndex);
                return;
            }
        }

        //Protect state
        if (characterHandler.getImpenetrableProtection || characterHandler.isProtected && !hitParameters.ignoreProtection)
        {
            // In the condition above, && binds tighter than ||. Impenetrable protection stops
            // every hit, while ordinary protection gives way to ignoreProtection. Either way no
            // damage is dealt, and a dashing character raises delegate_combat_avoidDamage.
            if (characterHandler.getIsDashing)
            {
                delegates.delegate_combat_avoidDamage?.Invoke();
            }
            if (characterHandler.getRecoilsFromProtection)
            {
                // Characters on the CharacterGhost layer don't get the Recoil note.
                if (gameObject.layer != LayerMask.NameToLayer("CharacterGhost"))
                {
                    hitParameters.hitNotes.Add("Recoil");
                }
            }
            return;
        }

        //Block
        if (isBlocking)
        {
            // A block stops only hits whose hitter is a CharacterHandler on the blocked side.
            if (CanBlockAttack(hitParameters.hitter))
            {
                OnHitTakenWhileBlocking(hitParameters.hitter);
                return;
            }
        }

        // From here on, the hit counts as taken.
        characterHandler.getDelegates.delegate_combat_hitTaken?.Invoke(hitParameters);

        //Aggro
        if (!isPlayer)
        {
            // An untargeted practical AI hit by a known character sets its target to the player
            // character, which need not be the hitter, and turns to face it. If the hitter is more
            // than 4 units away, auto targeting and leashing are blocked for 3 s.
            if (aiController.getAiKnowledge.currentTarget == null)
            {
                if (characterHandler.getIsPractial)
                {
                    CharacterHandler newTarget = hitParameters.hitter;
                    if (newTarget != null && !aiController.blockAutoTargeting)
                    {
                        aiController.getAiKnowledge.currentTarget = Character_CustomModule_PlayerController.playerCharacter;
                        aiController.getAiKnowledge.canSeeTarget = true;
                        aiController.getAiKnowledge.canHearTarget = true;
                        if (Vector3.Distance(newTarget.transform.position, transform.position) > 4f && !aiController.blockAutoTargeting)
                        {
                            aiController.BlockAutoTargetingForDuration(3f);
                            aiController.BlockLeashing(3f);
                        }
                        characterHandler.FaceTowardsTransform(aiController.getAiKnowledge.currentTarget.transform);
                    }
                }
            }
        }

        //0 Damage Hit bypass    
        if (hitParameters.hitPower == 0 && hitParameters.hitImpact == Vector3.zero && hitParameters.staggerPower == 0)
        {
            // A hit with no power, impact or stagger stops here. It plays the hit effect only if
            // it carries timed modifiers, and it updates neither lastHitTakenTime nor any last-hit
            // field.
            if (hitParameters.timedCombatModifiers != null)
            {
                if (hitParameters.timedCombatModifiers.Length > 0)
                {
                    PlayHitEffect(hitParameters);
                }
            }
            return;
        }

        lastHitTakenTime = Time.time;

        // A launched character restarts its Launch pose on every further hit.
        if (isLaunched)
        {
            characterAnimator.CrossFadeInFixedTime("Launch", 0.06f);
        }

        // Players leave any mid-air hold as soon as a hit lands.
        if (isPlayer)
        {
            UnfreezeRigidbody();
        }

        // absoluteImpact zeroes the current velocity so the impact applied later starts from rest.
        // A player on the Character layer moves to CharacterGhost, and ResetCharacterLayer is
        // called right after.
        if (hitParameters.absoluteImpact)
        {
            UnfreezeRigidbody();
            rigidBody.velocity = Vector3.zero;

            if (characterHandler.getIsPlayer)
            {
                if (gameObject.layer == LayerMask.NameToLayer("Character"))
                {
                    gameObject.layer = LayerMask.NameToLayer("CharacterGhost");
                    characterHandler.ResetCharacterLayer();
                }
            }
        }
        else
        {
            if (hitParameters.hitter != null)
            {
                CharacterHandler hitter = hitParameters.hitter;
                if (hitter != null)
                {
                    // An AI hit while both it and its hitter are airborne, with impact not
                    // pointing down, is held in the air for 0.3 s once it stops rising.
                    if (!isPlayer)
                    {
                        if (!hitter.onGround && !characterHandler.onGround)
                        {
                            if (hitParameters.hitImpact.y >= 0)
                            {
                                FreezeRigidbody(1, 0.3f);
                            }
                        }
                    }
                }
            }
        }

        // Hyperarmor doesn't stop damage here; it plays a flash, the hyperArmorEffect particles
        // and a sound. TakeImpact, TakePoiseDamage and TakeKnockdown return early for it.
        if (characterHandler.hasHyperarmor)
        {
            graphicHandler.PlayFlashEffect(new Color(1, 1, 1, 0.6f), 0.1f);
            hyperArmorEffect.Play();
            EffectHandler.instance.PlayCommonSoundEffectAtPoint(transform.position, EffectHandler.instance.getHitHyperArmorSound);
        }

        characterHandler.StopDashing();

        //Air form
        if (characterData.classification == Data_Character.Classification.Ground)
        {
            // Ground-classified characters remember being hit in the air when the hit carries
            // stagger or impact; TakeStagger and TakeKnockdown read this flag.
            if (!characterHandler.onGround)
            {
                if (hitParameters.staggerPower != 0f || hitParameters.hitImpact != Vector3.zero)
                {
                    tookHitOnAir = true;
                }
            }
        }
        _lastHitTakenPoint = hitParameters.hitPoint;
        lastHitTakenSwingAngle = hitParameters.hitAngle;
        lastHitterCharacter = hitParameters.hitter;
        lastHitTakenIsHeavy = hitParameters.isHeavyHit;

        // Applies the AllDamageTaken modifier as a percentage: 25 gives 1.25 times the power, and
        // -40 gives 0.6 times.
        hitParameters.hitPower = hitParameters.hitPower *= (1f + modifierHandler.GetModifierValue(ModifierStatType.AllDamageTaken) / 100f);


        // A crushing hit on an AI deals a random 1000 to 2499 (the integer Range excludes its top)
        // plus the character's maximum hit points, before TakeDamage's own reductions.
        if (!isPlayer && hitParameters.isCrushingHit)
        {
            hitParameters.hitPower = UnityEngine.Random.Range(1000, 2500) + characterData.maximumHitPoints;
        }

        if (hitParameters.hitSound != null)
        {
            EffectHandler.instance.PlayCommonSoundEffectAtPoint(characterHandler.transform.position, hitParameters.hitSound);
        }
        // The hit effect plays when damage was applied or when the hit carries timed modifiers.
        if (TakeDamage(hitParameters.hitPower, false, hitParameters.hitNotes) || (hitParameters.timedCombatModifiers != null && hitParameters.timedCombatModifiers.Length > 0))
        {
            PlayHitEffect(hitParameters);
        }

        // A killing hit skips freeze, stagger, impact and everything after.
        if (!characterHandler.getIsAlive)
        {
            return;
        }

        // A crushing hit on the player ends here with a reform at crushingHitPoint, or at
        // movementHandler.enterAirPoint_safe when that point is zero. No freeze, stagger or
        // knockback follows.
        if (isPlayer)
        {
            if (hitParameters.isCrushingHit)
            {
                Vector3 crushingPoint = hitParameters.crushingHitPoint;
                if (crushingPoint == Vector3.zero)
                {
                    crushingPoint = movementHandler.enterAirPoint_safe;
                }

                Character_CustomModule_Player_ReformHandler.instance.ReformToPoint(crushingPoint);
                return;
            }
        }
        else    //Non players will freeze for this duration.
        {
            // Players get no hit freeze from this step.
            HitFreeze(hitParameters.freezeDuration);
        }


        // Clamp first, then the int cast truncates toward zero: impact x 3 gives 1, -0.4 gives 0,
        // and 0 falls back to the hitter's facing direction.
        int staggerSide = (int)Mathf.Clamp(hitParameters.hitImpact.x, -1, 1);
        if (staggerSide == 0)
        {
            if (hitParameters.hitter != null)
            {
                if (hitParameters.hitter != null)
                {
                    staggerSide = hitParameters.hitter.getFacingDirection;
                }
            }
        }
        SetLastStaggerSide(staggerSide);

        //Poise
        if (hitParameters.staggerPower != 0)
        {
            // Stagger power 0 skips poise. Impact is always passed on, and TakeImpact filters a
            // zero force itself.
            TakePoiseDamage(hitParameters.staggerPower, hitParameters.hitImpact, staggerSide);
        }
        TakeImpact(hitParameters.hitImpact);
        // Unless the pull is persistent, a grounded target keeps only the x of the pull, so (3, 2,
        // 0) becomes (3, 0, 0). Then, if the pull point lies between the attacker and the target
        // on x, x is zeroed too, giving (0, y).
        if (hitParameters.pullPosition != Vector3.zero)
        {
            if (!characterHandler.hasHyperarmor)
            {
                if (!hitParameters.airComboLaunch || hitParameters.airComboLaunch && characterData.combatModule.canBeLaunched)
                {
                    if (hitParameters.pullPosition.y != 0)
                    {
                        if (!hitParameters.persistantPull)
                        {
                            if (onGround)
                            {
                                hitParameters.pullPosition = new Vector3(hitParameters.pullPosition.x, 0, 0);
                            }
                        }
                    }

                    if (lastHitterCharacter != null)
                    {
                        if (!hitParameters.persistantPull)
                        {
                            if (lastHitterCharacter.transform.position.x < hitParameters.pullPosition.x && characterHandler.transform.position.x > hitParameters.pullPosition.x ||                                        //If attacker is at left of attack pull
                                    lastHitterCharacter.transform.position.x > hitParameters.pullPosition.x && characterHandler.transform.position.x < hitParameters.pullPosition.x)                                     //If attacker is at right of attack pull
                            {
                                hitParameters.pullPosition = new Vector3(0, hitParameters.pullPosition.y);
                            }
                        }
                    }
                    PullPosition(hitParameters.pullPosition, hitParameters.persistantPull, false);
                }
            }
        }

        // The target first turns toward its hitter; LaunchCharacter checks canBeLaunched again
        // itself.
        if (hitParameters.airComboLaunch)
        {
            if (characterData.combatModule.canBeLaunched)
            {
                if (hitParameters.hitter != null)
                {
                    characterHandler.FaceTowardsTransform(hitParameters.hitter.transform, true);
                }
                LaunchCharacter();
            }
        }

        // Short protection lasts 0.35 s plus the hit's freeze. A player's delayed hit had its
        // freeze zeroed, so it gets exactly 0.35 s.
        if (hitParameters.givesShortProtection)
        {
            characterHandler.SetProtection(0.35f + hitParameters.freezeDuration);
        }
    }

    /// <summary>
    /// Plays the hit-spark effect and tells the hitter how much power landed. The side comes from
    /// the swing: hit angle x at or above 0 gives 1, otherwise -1, and the character's
    /// hitEffectOffset is mirrored by it. A Flash Head hit with a head socket uses the socket
    /// position and side 0.
    /// </summary>
    void PlayHitEffect(HitParameters hitParameters)
    {
        int attackDirection = hitParameters.hitAngle.x >= 0f ? 1 : -1;
        Vector3 rotationOffset = Vector3.zero;
        bool isHeadHit = false;

        if (hitParameters.hitNotes.Contains("Flash Head"))
        {
            BodySocket socket = graphicHandler.GetGraphicSocket("Head Hit Point");
            if (socket.getSocketTransform != null)
            {
                rotationOffset = Vector3.zero;
                attackDirection = 0;
                isHeadHit = true;
                hitParameters.hitPoint = socket.getSocketTransform.position;
            }
        }
        else if (characterData.othersModule.hitEffectOffset != Vector3.zero)
        {
            rotationOffset = new Vector3(characterData.othersModule.hitEffectOffset.x * attackDirection, characterData.othersModule.hitEffectOffset.y, characterData.othersModule.hitEffectOffset.z);
        }

        // Keeps the effect no higher than 0.2 above the collider top; a collider height of 1.8
        // caps it at 2.0 above the character's origin.
        if (hitParameters.hitPoint.y - transform.position.y > characterHandler.getCharacterCollider.height + 0.2f)
        {
            hitParameters.hitPoint = new Vector3(hitParameters.hitPoint.x, transform.position.y + characterHandler.getCharacterCollider.height + 0.2f, hitParameters.hitPoint.z);
        }

        string effect = "On Hit Effect";
        // Players get the weak variant for hits with no stagger.
        if (isPlayer)
        {
            if (hitParameters.staggerPower == 0)
            {
                effect = "On Hit Effect (Weak)";
            }
        }
        // Whether the effect looks heavy or light is chosen by comparing the hit's freezeDuration
        // to a global threshold.
        graphicHandler.PlayHitEffect(hitParameters.hitPoint, attackDirection, rotationOffset, GlobalParameters.instance.getCombatParameters.IsMatchingHeavyHitEffectThreshold(hitParameters.freezeDuration), effect, isHeadHit);

        if (hitParameters.hitter != null)
        {
            // Reports hitPower, which by now includes notes and the AllDamageTaken modifier but
            // not TakeDamage's reductions.
            hitParameters.hitter.getDelegates.delegate_combat_onDamageDone?.Invoke(hitParameters.hitPower);
        }
    }

    /// <summary>
    /// Take damage realtime. Does not carry front delegates, nor uses hitparameters. Returns if damage was took.
    /// </summary>
    public bool TakeDamage(float damageAmount, bool parryDamage = false, List<string> hitNotes = null)
    {
        // Zero or negative damage only flashes the rim and returns false, with no delegates, death
        // check or damage number.
        if (damageAmount <= 0f)
        {
            graphicHandler.PlayRimFlash(Color.white, 1f, 8f, 0.5f, 1f);
            return false;
        }
        if (!characterHandler.getIsAlive)
        {
            return false;
        }

        // Combustion damage is scaled by the talent multiplier for this character and then by
        // resistance: 100 with a 1.5 multiplier and resistance 20 becomes 100 × 1.5 × 0.8 = 120.
        if (hitNotes != null)
        {
            if (hitNotes.Contains("Combustion"))
            {
                damageAmount *= Character_CustomModule_Player_TalentsHandler.instance.lanternBonusMEMultiplierAmount(characterHandler);
                damageAmount *= 1f - characterData.combatModule.resistance / 100f;
            }
        }

        // damageReduction is a percentage: 10 turns the 120 above into 108.
        if (characterData.combatModule.damageReduction != 0)
        {
            damageAmount *= (1f - characterData.combatModule.damageReduction / 100f);
        }
        _lastDamageWasFromParry = parryDamage;

        // Checks only that the player owns the launch talent and that this character is launched.
        if (isLaunched)
        {
            if (PlayerData_Talents.instance.IsTalentAquired(Character_CustomModule_Player_TalentsHandler.instance.getTalent_launchDamageBonus))
            {
                damageAmount *= 1f + Character_CustomModule_Player_TalentsHandler.instance.getTalent_launchDamageBonus.GetPassiveModifierAmount(PlayerData_Talents.instance.GetTalentRank(Character_CustomModule_Player_TalentsHandler.instance.getTalent_launchDamageBonus)) / 100f;
            }
        }

        if (debug_printDamageSources)
        {
            Debug.Log("DEBUG: " + characterHandler.gameObject + " took " + damageAmount + " damage.", characterHandler.gameObject);
        }

        // Nothing here clamps hit points, so they may go below zero.
        characterData.currentHitPoints -= damageAmount;

        // An AI currently targeting the player becomes a camera target, with different settings
        // for bosses. Characters flagged dontAffectCamera are left out.
        if (!characterHandler.getIsPlayer)
        {
            if (!characterData.othersModule.dontAffectCamera)
            {
                if (aiController.getAiKnowledge.currentTarget == Character_CustomModule_PlayerController.playerCharacter)
                {
                    if (characterHandler.getIsBoss)
                    {
                        ProCamera2D.Instance.AddCameraTarget(transform, 0.25f, 0.15f, 1f, Vector3.zero, 6f, false);
                    }
                    else
                    {
                        ProCamera2D.Instance.AddCameraTarget(transform, 0.1f, 0.05f, 1f, Vector3.zero, 4f, false, true);
                    }
                }
            }
        }

        if (characterData.soundModule.takeDamage != null)
        {
            EffectHandler.PlayCommonSoundEffectAtPosition(transform.position, characterData.soundModule.takeDamage, characterHandler);
        }

        // Listeners include ToggleHPBarOnHitTaken from Init, so every landed damage shows the bar
        // again.
        characterHandler.getDelegates.delegate_combat_onDamageTaken?.Invoke(damageAmount);
        characterHandler.eventOnTakeDamage.Invoke();

        // With autoDie false, the character stays alive at zero or below until something else
        // calls Kill.
        if (characterData.currentHitPoints <= 0 && autoDie)
        {
            characterHandler.Kill();
        }
        else
        {
            graphicHandler.PlayRimFlash(Color.white, 1, 8f, 0.5f, 1);
        }

        // The multipliers above can bring the amount to zero, for example with damageReduction
        // 100. In that case no number pops, but the call still returns true.
        if (damageAmount > 0)
        {
            Vector3 damagePopOffset = Vector3.zero;
            // The number appears 0.5 above the last hit point with up to 0.1 of sideways jitter,
            // or 1.75 above the graphic carrier when no hit point has been recorded.
            if (_lastHitTakenPoint != Vector3.zero)
            {
                damagePopOffset = _lastHitTakenPoint + Vector3.up * 0.5f + Vector3.right * UnityEngine.Random.Range(-0.1f, 0.1f);
            }
            else
            {
                damagePopOffset = characterHandler.getGraphicCarrier.position + Vector3.up * 1.75f + Vector3.right * UnityEngine.Random.Range(-0.1f, 0.1f);
            }
            CombatTextHandler.instance.PopDamageText(damagePopOffset, damageAmount, transform.GetInstanceID().ToString(), isPlayer);
        }

        return true;
    }

    public void StopFlashEffect()
    {
        graphicHandler.StopFlashEffect();
    }

    /// <summary>
    /// Player knockback. The player turns to face against the push, the Knock blend plays with the
    /// force as its parameters, and the stun lasts the clip length minus 0.1 s. Update(0) makes the
    /// new state's length readable in the same frame. Only the vertical part of the force reaches
    /// the body, as an impulse.
    /// </summary>
    private void TakeImpact_PlayerVersion(Vector3 force)
    {
        if (force.x != 0)
        {
            if (characterHandler.IsFacingTowardsPoint(characterHandler.transform.position + force))
            {
                characterHandler.SetFacingDirectionInstant(characterHandler.getFacingDirection * -1);
            }
        }

        characterAnimator.SetFloat("Knock_x", force.x);
        characterAnimator.SetFloat("Knock_y", force.y);
        characterAnimator.Play("Knock");
        characterAnimator.Update(0f);

        characterHandler.Stun(characterAnimator.GetCurrentAnimatorStateInfo(0).length - 0.1f, true);
        if (force.y != 0)
        {
            rigidBody.AddForce(Vector3.up * force.y, ForceMode.Impulse);
        }

        characterHandler.getDelegates.delegate_combat_onImpactTaken?.Invoke(force);
    }
    /// <summary>
    /// Direct impact.
    /// </summary>
    public void TakeImpact(Vector3 force)
    {
        // Unpushable characters, hyperarmor, a zero force and any character whose data has a
        // positive maximum poise all ignore impacts entirely.
        if (!characterData.combatModule.canBePushed)
            return;

        if (characterHandler.hasHyperarmor)
            return;

        if (force == Vector3.zero)
            return;

        if (characterData.combatModule.maximumPoisePoints > 0)
            return;

        // Characters that can't be launched lose only the upward part of the force; a downward
        // part stays.
        if (!characterData.combatModule.canBeLaunched)
        {
            if (force.y > 0f)
            {
                force = new Vector3(force.x, 0f, force.z);
            }
        }
        // During a hit freeze the force is buffered and applied by DelayedImpactHandler once the
        // freeze ends.
        if (isHitFrozen)
        {
            if (delayedImpactForce == Vector3.zero)
            {
                delayedImpactForce = force;
            }
            else
            {
                delayedImpactForce = (delayedImpactForce + force) / 2f;
            }
            if (delayedImpactCoroutine == null)
            {
                StartCoroutine(DelayedImpactHandler());
            }

            return;
        }

        // Players take the animation-driven path and skip the velocity handling below.
        if (isPlayer)
        {
            TakeImpact_PlayerVersion(force);
            return;
        }
        // TakeKnockdown gets the full force. The 0.75 scale for non-ground characters applies only
        // to the delegate and the velocity below.
        TakeKnockdown(force);
        if (characterData.classification != Data_Character.Classification.Ground)
        {
            force *= 0.75f;
        }

        characterHandler.getDelegates.delegate_combat_onImpactTaken?.Invoke(force);
        // An impact ends an active mid-air hold.
        if (isFreezingRigidbody)
        {
            if (rigidbodyFreezePower != 0)
            {
                UnfreezeRigidbody();
            }
        }
        // A horizontal push stronger than 1 cancels any position pull in progress.
        if (movementHandler != null && Mathf.Abs(force.x) > 1f)
        {
            movementHandler.StopPullingPosition();
        }
        // An airborne character hit with a purely horizontal force has its vertical speed set to
        // 3, so it rises while pushed.
        if (!onGround && force.y == 0f)
        {
            rigidBody.velocity = new Vector3(rigidBody.velocity.x, 3f);
        }

        // Forces with a magnitude above 4 flag the movement handler.
        if (movementHandler != null && force.magnitude > 4f)
        {
            movementHandler.FlagAsJustTookImpact();
        }

        // A vertical force above 6 in the air grants 0.5 s of fall-damage immunity.
        if (Mathf.Abs(force.y) > 6f &&
            !onGround)
        {
            movementHandler.SetFallDamageImmunity(0.5f);
        }

        // An upward force on a body at vertical rest first sets an upward speed of 0.1, then the
        // force is added on top.
        if (force.y > 0.1f && Mathf.Abs(rigidBody.velocity.y) < 0.1f)
        {
            rigidBody.velocity = new Vector3(rigidBody.velocity.x, 0.1f);
        }

        // Only x and y of the force are added; z is dropped.
        rigidBody.velocity += new Vector3(force.x, force.y);
    }

    /// <summary>
    /// For the player, the knock pose is set at once from the buffered force, so it shows during
    /// the freeze. The coroutine then waits out the freeze and calls TakeImpact again; no longer
    /// frozen, that call applies the force normally, and the buffer is cleared.
    /// </summary>
    IEnumerator DelayedImpactHandler()
    {
        if (isPlayer)
        {
            characterAnimator.SetFloat("Knock_x", delayedImpactForce.x);
            characterAnimator.SetFloat("Knock_y", delayedImpactForce.y);
            characterAnimator.Play("Knock");
            characterAnimator.Update(0f);
        }

        while (isHitFrozen)
        {
            yield return null;
        }

        TakeImpact(delayedImpactForce);
        delayedImpactForce = Vector3.zero;
        delayedImpactCoroutine = null;
    }

    /// <summary>
    /// Recoil effect.
    /// </summary>
    public void TakeRecoil()
    {
        // Only the player recoils: the attack stops, a 0.5 s stun and the recoil animation and
        // effect play. On the ground the player is pulled 0.75 back. In the air, if a hold is
        // still waiting for the apex, the player is bounced up at 2.5 and held with a 2.25 drop
        // rate.
        if (isPlayer)
        {
            characterHandler.StopHitting();
            characterHandler.Stun(0.5f);
            characterHandler.getCharacterAnimator.CrossFadeInFixedTime("Recoil", 0.05f);
            characterHandler.getGraphicHandler.getCharacterEffectsHandler.EffectName("Recoil");

            if (onGround)
            {
                movementHandler.PullCharacter(transform.position - Vector3.right * characterHandler.getFacingDirection * 0.75f, true);
            }
            else
            {
                if (isWaitingToFreezeRigidbody)
                {
                    rigidBody.velocity = Vector3.up * 2.5f;
                    FreezeRigidbody(2.25f);
                }
            }


            // Sparks and sound come from the right-hand socket.
            Vector3 poiseBreakVFXPoint = characterHandler.getGraphicHandler.GetGraphicSocket(CommonSocketNames.HandRight).getSocketTransform.position;
            EffectHandler.instance.PlayHitEffect(poiseBreakVFXPoint, false);
            EffectHandler.instance.PlayCommonSoundEffectAtPoint(transform.position, GlobalParameters.instance.getSoundParameters.getWeaponRecoil);

            delegates.delegate_onWeaponRecoil?.Invoke();
        }
    }

    /// <summary>
    /// Pull position.
    /// </summary>
    public void PullPosition(Vector3 pullPosition, bool isPersistant, bool allowInversing = false)
    {
        // Without a movement handler, pulls are ignored.
        if (movementHandler == null)
        {
            return;
        }

        movementHandler.PullCharacter(pullPosition, isPersistant, allowInversing);
    }

    /// <summary>
    /// Take poise damage.
    /// </summary>
    public void TakePoiseDamage(float staggerPower, Vector3 impactVector, float staggerDirection)
    {
        // Hyperarmor, unbreakable poise, being grabbed or being dead stop poise damage. Poise
        // falls by the stagger power, and a stagger triggers at zero or below. With poise 30 and
        // stagger 12, the third hit staggers (30, 18, 6, -6), and TakeStagger then refills poise.
        if (characterHandler.hasHyperarmor)
            return;

        if (characterData.combatModule.unbreakablePoise)
            return;

        if (isBeingGrabbed)
            return;

        if (!characterHandler.getIsAlive)
            return;

        characterData.currentPoisePoints -= staggerPower;

        characterHandler.getDelegates.delegate_combat_onPoiseDamage?.Invoke();

        if (characterData.currentPoisePoints <= 0)
        {
            TakeStagger(staggerPower, impactVector, staggerDirection);
        }
    }

    /// <summary>
    /// Interrupts the character. It ends the AI intention and the current action, stops attacks,
    /// zeroes velocity, ends parry and block, refills poise and destroys any prepared projectile,
    /// then plays a stagger or interrupt state and stuns for its length. Launched characters are
    /// not staggered. Passing -1 as staggerPower means the full threshold, which always picks
    /// Stagger.
    /// </summary>
    public void TakeStagger(float staggerPower, Vector3 impactVector, float staggerDirection)
    {
        if (characterData.combatModule.unbreakablePoise)
            return;

        if (isLaunched)
            return;

        if (staggerPower == -1)
        {
            staggerPower = characterData.combatModule.staggerThreshold;
        }

        aiController.FinishCurrentIntention();
        characterHandler.FinishCurrentAction();
        characterHandler.StopHitting();

        rigidBody.velocity = Vector3.zero;

        StopParrying();
        StopBlocking();

        characterData.currentPoisePoints = characterData.maximumPoisePoints;

        // A character that still has an action and was hit in the air without being knocked down
        // has its current stun ended before the new one is set.
        if (characterHandler.getCurrentCharacterAction != null)
        {
            if (!isKnockedDown)
            {
                if (didGetDamageOnAir)
                {
                    characterHandler.EndStun();
                }
            }
        }

        // With a range of 2, Stagger State values cycle 0, 1, 2, 0.
        if (graphicHandler.getImpactStateRange > 0)
        {
            characterAnimator.SetFloat("Stagger State", lastImpactStatePlayed);
            lastImpactStatePlayed = (lastImpactStatePlayed + 1) % ((float)graphicHandler.getImpactStateRange + 1);
        }

        // With autoTurnAgainstPoiseBreak set, a character facing the same way as the stagger
        // direction turns round.
        if (characterData.combatModule.autoTurnAgainstPoiseBreak)
        {
            if (characterHandler.getFacingDirection == (int)staggerDirection)
            {
                characterHandler.SetFacingDirectionInstant((int)staggerDirection * -1);
            }
        }

        if (preparedProjectileHandler != null)
        {
            Destroy(preparedProjectileHandler.gameObject);
            preparedProjectileHandler = null;
        }

        // Speed is forced to 1 so Update(0) lands in the new state and its length reads in real
        // seconds. A different previous speed is put back afterward.
        float currentAnimationSpeed = characterAnimator.speed;
        if (currentAnimationSpeed != 1)
        {
            characterAnimator.speed = 1f;
        }

        // Characters with an Interrupt state use it for stagger power below staggerThreshold and
        // Stagger otherwise; characters without one always use Stagger.
        bool hasInterruptState = characterAnimator.HasState(0, Animator.StringToHash("Interrupt"));

        if (!hasInterruptState ||
            hasInterruptState && staggerPower >= characterData.combatModule.staggerThreshold)
        {
            characterAnimator.Play("Stagger", 0, 0f);
        }
        else
        {
            characterAnimator.Play("Interrupt", 0, 0f);
        }
        characterAnimator.Update(0f);
        // The stun is skipped when getStunDuration is -1. Players are stunned for half the clip
        // length.
        if (characterHandler.getStunDuration != -1)
        {
            characterHandler.Stun(characterAnimator.GetCurrentAnimatorStateInfo(0).length * (characterHandler.getIsPlayer ? 0.5f : 1f), true);
        }

        if (currentAnimationSpeed != 1)
        {
            characterAnimator.speed = currentAnimationSpeed;
            characterAnimator.Update(0f);
        }

        if (movementHandler != null)
        {
            movementHandler.currentMovementVector = Vector3.zero;
            movementHandler.StopMovement();
        }

        characterHandler.getDelegates.delegate_onStaggerTaken?.Invoke(impactVector);
        // Stamped last, so justGotInterrupted only turns true after the delegate has run.
        lastInterruptTakenTime = Time.time;
    }
    #endregion

    #region Heal
    /// <summary>
    /// Adds healAmount to current hit points as given; bosses skip the yellow flash.
    /// </summary>
    public void TakeHeal(float healAmount, bool playingFlash = true)
    {
        characterData.currentHitPoints += healAmount;
        if (playingFlash)
        {
            if (!characterHandler.getIsBoss)
            {
                graphicHandler.PlayFlashEffect(Color.yellow * 0.7f, 0.03f);
            }
        }
    }
    #endregion

    #region Hit Freeze
    /// <summary>
    /// Subscribed for non-players in Init. When the player's parry starts, each subscribed
    /// character other than the one passed freezes for 1 s.
    /// </summary>
    private void FreezeOnPlayerAbsorb(CharacterHandler hitterCharacter)
    {
        if (hitterCharacter != characterHandler)
        {
            HitFreeze(1f);
        }
    }

    /// <summary>
    /// Returns early for a duration of zero or less, an inactive object or a dashing character. A
    /// running freeze is lengthened to the larger remaining time: 0.05 s left and a new 0.2 s
    /// leaves 0.2 s, while 0.3 s left and a new 0.1 s leaves 0.3 s. The delegate fires with the
    /// requested duration. These checks come before the death and freeze-immunity checks, so a
    /// running freeze can still grow.
    /// </summary>
    public void HitFreeze(float duration)
    {
        if(duration <= 0f)
        {
            return;
        }

        if(gameObject == null)
        {
            return;
        }
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (characterHandler.getIsDashing)
        {
            return;
        }

        if (isHitFrozen)
        {
            if (currentFreezeDuration < duration)
            {
                currentFreezeDuration = duration;
            }

            delegates.delegate_onHitFreeze?.Invoke(duration);
            return;
        }

        if (!characterHandler.getIsAlive)
        {
            return;
        }

        if (characterHandler.getCurrentCharacterAction != null)
        {
            if (characterHandler.getCurrentCharacterAction.getFreezeImmune)
            {
                return;
            }
        }

        currentFreezeDuration = duration;

        // An AI with a positive commitTime is paused for one frame longer than the freeze.
        if (!isPlayer)
        {
            if(aiController.commitTime > 0)
            {
                aiController.FreezeAi(duration + Time.deltaTime);
            }
        }

        if (handleHitFeezeCoroutine != null)
        {
            StopCoroutine(handleHitFeezeCoroutine);
        }

        handleHitFeezeCoroutine = StartCoroutine(HandleHitFreeze(duration));
        delegates.delegate_onHitFreeze?.Invoke(duration);
    }
    /// <summary>
    /// Converts a world side into one relative to facing: a hit from +1 while facing -1 writes -1
    /// to Stagger Side. A facing of 0 leaves the value unchanged.
    /// </summary>
    public void SetLastStaggerSide(int direction)
    {
        direction = (int)Mathf.Clamp(direction, -1, 1);

        if (characterHandler.getFacingDirection != 0)
        {
            direction *= characterHandler.getFacingDirection;
        }

        characterAnimator.SetFloat("Stagger Side", direction);
    }

    /// <summary>
    /// Freezes the character animator and every equipped weapon animator, counts down
    /// currentFreezeDuration, then releases them. Speeds left in the arrays from a previous freeze
    /// are restored first, and only then are the arrays rebuilt from the weapons equipped now.
    /// </summary>
    IEnumerator HandleHitFreeze(float duration)
    {
        characterAnimator.speed = 0f;
        if (weaponAnimators != null &&
            weaponAnimators.Length != 0)
        {
            for (int i = 0; i < weaponAnimators.Length; i++)
            {
                if (weaponAnimators[i] != null)
                {
                    weaponAnimators[i].speed = previousWeaponAnimatorSpeeds[i];
                }
            }
        }
        weaponAnimators = new Animator[characterHandler.getCurrentlyEquippedWeaponGraphicHandlers.Count];
        previousWeaponAnimatorSpeeds = new float[weaponAnimators.Length];
        if (characterHandler.getCurrentlyEquippedWeaponGraphicHandlers.Count > 0)
        {
            for (int i = 0; i < weaponAnimators.Length; i++)
            {
                if (characterHandler.getCurrentlyEquippedWeaponGraphicHandlers[i].getAnimator != null)
                {
                    weaponAnimators[i] = characterHandler.getCurrentlyEquippedWeaponGraphicHandlers[i].getAnimator;
                }

                if (weaponAnimators[i] != null)
                {
                    previousWeaponAnimatorSpeeds[i] = weaponAnimators[i].speed;
                    weaponAnimators[i].speed = 0f;
                }
            }
        }

        currentFreezeDuration = duration;

        while (currentFreezeDuration > 0f)
        {
            // The character animator is set back to 0 each frame, overriding anything that changes
            // its speed during the freeze.
            characterAnimator.speed = 0f;
            currentFreezeDuration -= Time.deltaTime;
            yield return null;
        }

        currentFreezeDuration = 0f;
        // The character animator returns to speed 1, not to the speed it had before; weapons get
        // their saved speeds back.
        characterAnimator.speed = 1f;
        if (weaponAnimators.Length != 0)
        {
            for (int i = 0; i < weaponAnimators.Length; i++)
            {
                if (weaponAnimators[i] != null)
                {
                    weaponAnimators[i].speed = previousWeaponAnimatorSpeeds[i];
                }
            }
        }
        handleHitFeezeCoroutine = null;
    }

    /// <summary>
    /// Cuts a freeze short with the same release as HandleHitFreeze, plus Update(0) so the pose
    /// moves at once. currentFreezeDuration keeps its value, but getCurrentFreezeDuration reports 0
    /// once the handle is cleared.
    /// </summary>
    public void StopHitFreeze()
    {
        if (!isHitFrozen)
        {
            return;
        }

        characterAnimator.speed = 1f;
        if (weaponAnimators != null &&
            weaponAnimators.Length != 0)
        {
            for (int i = 0; i < weaponAnimators.Length; i++)
            {
                if (weaponAnimators[i] != null)
                {
                    weaponAnimators[i].speed = previousWeaponAnimatorSpeeds[i];
                }
            }
        }

        characterAnimator.Update(0f);

        StopCoroutine(handleHitFeezeCoroutine);
        handleHitFeezeCoroutine = null;
    }
    #endregion

    #region Knockdown
    /// <summary>
    /// Works only while grounded and with no upward impact still buffered. Knockdown Land plays
    /// once 0.15 s have passed since the knockdown or once the body starts falling, and that frame
    /// returns. An airborne knockdown backdates its start by 0.15 s, so it lands on the first
    /// grounded frame.
    /// </summary>
    private void HandleKnockdown()
    {
        if (!isBeingKnockedDown) return;
        if (!characterHandler.getIsAlive) return;

        if (delayedImpactForce.y > 0) return;

        if (!onGround) return;

        if (!knockdown_DidLand)
        {
            if (Time.time - knockdownTime > 0.15f ||
                    rigidBody.velocity.y < 0f)
            {
                characterAnimator.Play("Knockdown Land");
                characterAnimator.Update(0f);
                knockdown_DidLand = true;
                EffectHandler.PlayEnvironmentalEffectAtPosition(movementHandler.getFlag_currentGroundMaterial, Data_EnvironmentalData.EffectType.StepLarge, transform.position);
                return;
            }
        }

        // When the 0.5 s countdown runs out, the character rises. With a Knockdown Rise state, the
        // stun is that clip's length times 0.8 for the player or plus 0.1 s for AI, so a 1 s rise
        // gives 0.8 s or 1.1 s.
        if (knockdownDuration > 0f)
        {
            knockdownDuration -= Time.deltaTime;
            if (knockdownDuration <= 0f)
            {
                if (characterAnimator.HasState(0, Animator.StringToHash("Knockdown Rise")))
                {
                    characterAnimator.CrossFadeInFixedTime("Knockdown Rise", 0.2f, 0);
                    characterAnimator.Update(0f);

                    characterHandler.EndStun();
                    float rocardaEmEvento = characterAnimator.GetNextAnimatorStateInfo(0).length;
                    if (isPlayer)
                    {
                        rocardaEmEvento = rocardaEmEvento * 0.8f;
                    }
                    else
                    {
                        rocardaEmEvento = rocardaEmEvento + 0.1f;
                    }
                    characterHandler.Stun(rocardaEmEvento);
                }
                else
                {
                    // Without a rise state, the stun is the rest of the current clip: a 2 s clip
                    // at normalized time 0.25 leaves 1.5 s.
                    characterHandler.EndStun();
                    characterHandler.Stun(characterAnimator.GetCurrentAnimatorStateInfo(0).length * (1f - characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime));
                }
            }
        }
        else
        {
            // After the countdown, the flag clears once the stun is under 0.3 s or Knockdown Rise
            // is neither playing nor next.
            if (isBeingKnockedDown)
            {
                if (characterHandler.getStunDuration < 0.3f ||
                        (!characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Knockdown Rise") &&
                        !characterAnimator.GetNextAnimatorStateInfo(0).IsName("Knockdown Rise")))
                {
                    isBeingKnockedDown = false;
                }
            }
        }
    }

    /// <summary>
    /// Only ground-classified, pushable characters without hyperarmor are knocked down. A hit
    /// before an earlier knockdown has landed just replays the air pose and keeps the timers.
    /// Otherwise an airborne, grabbed or upward-pushed character takes the air pose and is marked
    /// as hit in the air. A grounded one that isn't rising lands at once.
    /// </summary>
    public void TakeKnockdown(Vector3 force)
    {
        if (characterData.classification != Data_Character.Classification.Ground)
        {
            return;
        }

        if (!characterData.combatModule.canBePushed)
        {
            return;
        }

        if (characterHandler.hasHyperarmor)
            return;

        // This local shadows the field and is copied into it below.
        float knockdownDuration = 0.5f;

        if (isBeingKnockedDown && !knockdown_DidLand)
        {
            characterAnimator.CrossFadeInFixedTime("Knockdown Air", 0.05f);
            return;
        }
        if (!onGround || isBeingGrabbed || force.y > 0f)
        {
            tookHitOnAir = true;
            characterAnimator.CrossFadeInFixedTime("Knockdown Air", 0.1f);
        }
        else
        {
            if (rigidBody.velocity.y <= 0f &&
                    delayedImpactForce.y <= 0f)
            {
                characterAnimator.Play("Knockdown Land");
                characterAnimator.Update(0f);
                knockdown_DidLand = true;
                EffectHandler.PlayEnvironmentalEffectAtPosition(movementHandler.getFlag_currentGroundMaterial, Data_EnvironmentalData.EffectType.StepLarge, transform.position);
            }
        }

        this.knockdownDuration = knockdownDuration;

        // Stun() is called with no duration; the rise step in HandleKnockdown later ends it and
        // sets a new one.
        characterHandler.Stun();

        // Airborne knockdowns are backdated by 0.15 s so HandleKnockdown lands them on the first
        // grounded frame.
        knockdownTime = !onGround ? Time.time - 0.15f : Time.time;

        isBeingKnockedDown = true;
        knockdown_DidLand = false;
    }
    #endregion

    #region Launch
    
    /// <summary>
    /// A non-ground character standing on the ground only gets 3 added to its upward speed. Any
    /// other launchable character is marked launched and interrupted, held in the air with drop
    /// rate 1.2 once it stops rising, put in the Launch state and stunned. The knockdown sequence
    /// is armed, so HandleKnockdown handles the landing.
    /// </summary>
    public void LaunchCharacter()
    {
        if (!characterData.combatModule.canBeLaunched)
        {
            return;
        }

        if (characterData.classification != Data_Character.Classification.Ground)
        {
            if (onGround)
            {
                rigidBody.velocity = rigidBody.velocity += new Vector3(0f, 3f);
                return;
            }
        }

        launchedTime = Time.time;
        isLaunched = true;
        lastInterruptTakenTime = Time.time;

        // minAirTime is passed to FreezeRigidbody as its drop rate.
        float minAirTime = 1.2f;
        FreezeRigidbody(minAirTime);
        characterAnimator.Play("Launch");
        characterAnimator.SetFloat("Impact Side", -1);
        float knockdownDuration = 0.5f;
        this.knockdownDuration = knockdownDuration;
        characterHandler.Stun();

        // On the ground the start is backdated by currentFreezeDuration: a 0.1 s freeze leaves
        // 0.05 s of HandleKnockdown's 0.15 s landing wait.
        knockdownTime = !onGround ? Time.time - 0.15f : Time.time - currentFreezeDuration;

        isBeingKnockedDown = true;
        knockdown_DidLand = false;
    }
    #endregion

    #region Diving
    /// <summary>
    /// Freezes rigidbody once the Y of velocity reaches the indicated threshold.
    /// </summary>
    /// <param name="dropRate">The rate the Y of velocity will go down while frozen.</param>    
    public void FreezeRigidbody(float dropRate = 1f, float pauseMidAir = 0f)
    {
        // Keeps normal movement blocked for at least 0.25 s and replaces any hold still waiting. A
        // rising body, or any request with pauseMidAir, waits in WaitToFreezeRigidbody for the
        // apex; otherwise the hold starts now. Does nothing without a movement handler.
        if (movementHandler == null)
        {
            return;
        }
        if (movementHandler.blockNormalMovementDuration < 0.25f)
        {
            movementHandler.blockNormalMovementDuration = 0.25f;
        }

        if (waitToFreezeRigidbody != null)
        {
            StopCoroutine(waitToFreezeRigidbody);
            waitToFreezeRigidbody = null;
        }

        if (rigidBody.velocity.y > 0)
        {
            waitToFreezeRigidbody = StartCoroutine(WaitToFreezeRigidbody(dropRate, pauseMidAir));
        }
        else
        {
            if (pauseMidAir > 0f)
            {
                waitToFreezeRigidbody = StartCoroutine(WaitToFreezeRigidbody(dropRate, pauseMidAir));
            }
            else
            {
                Freeze(dropRate);
            }
        }
    }

    /// <summary>
    /// Waits while the body rises or reads as grounded, and cancels the hold if it is grounded
    /// after the first skipped frame. It then pins vertical speed at 0 every frame for pauseMidAir
    /// seconds, or for one frame when no pause is asked; after that FixedUpdate's recovery takes
    /// over.
    /// </summary>
    IEnumerator WaitToFreezeRigidbody(float dropRate, float pauseMidAir)
    {
        if (onGround)
        {
            yield return null;  //Wait a frame for onground to reset itself.
        }
        while (rigidBody.velocity.y > 0 || onGround)
        {
            if (onGround)   //If character lands before the freeze, cancel it.
            {
                waitToFreezeRigidbody = null;
                yield break;
            }
            yield return null;
        }

        float freezeDuration = pauseMidAir > 0f ? pauseMidAir : 0.01f;
        while (freezeDuration > 0f)
        {
            Freeze(dropRate);
            freezeDuration -= Time.deltaTime;
            yield return null;
        }

        waitToFreezeRigidbody = null;
    }

    /// <summary>
    /// Starts the hold: power goes to 0 so FixedUpdate begins its recovery at this drop rate, and
    /// vertical speed is zeroed.
    /// </summary>
    private void Freeze(float dropRate)
    {
        rigidbodyFreezePower = 0;
        freezeRigidbodyDropRate = dropRate;
        rigidBody.velocity = new Vector3(rigidBody.velocity.x, 0f, rigidBody.velocity.z);
    }

    /// <summary>
    /// Ends a hold at once and cancels one still waiting.
    /// </summary>
    public void UnfreezeRigidbody()
    {
        rigidbodyFreezePower = 1;
        freezeRigidbodyDropRate = 1f;

        if (waitToFreezeRigidbody != null)
        {
            StopCoroutine(waitToFreezeRigidbody);
            waitToFreezeRigidbody = null;
        }
    }

    /// <summary>
    /// Called through the enter-ground delegate subscribed in Init.
    /// </summary>
    private void OnLand()
    {
        isLaunched = false;
        tookHitOnAir = false;
    }
    #endregion

    #region Misc
    bool blockCommonParryFunctionality = false;
    public bool setBlockCommonParryFunctionality { set => blockCommonParryFunctionality = value; }

    /// <summary>
    /// While grabbed, eases the graphic carrier to the socket origin at 6 units/s and upright at
    /// 260 degrees/s. It also forces the Grabbed state unless Grabbed or Grabbed 1 is playing.
    /// </summary>
    private void WhileOnGrabUpdate()
    {
        if (!isGrabbed)
        {
            return;
        }

        graphicCarrier.localPosition = Vector3.MoveTowards(graphicCarrier.localPosition, Vector3.zero, 6 * Time.deltaTime);
        Quaternion desiredRotation = Quaternion.Euler(Vector3.zero);
        graphicCarrier.localRotation = Quaternion.RotateTowards(graphicCarrier.localRotation, desiredRotation, 260 * Time.deltaTime);
        if (!characterHandler.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Grabbed"))
        {
            if (!characterHandler.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Grabbed 1"))
            {
                characterHandler.getCharacterAnimator.Play("Grabbed");
            }
        }
    }

    /// <summary>
    /// Puts the hit, interrupt and parry timestamps back to never.
    /// </summary>
    public void ResetTimings()
    {
        lastHitTakenTime = -9000f;
        lastInterruptTakenTime = -9000f;
        lastParryTakenTime = -9000f;
    }

    /// <summary>
    /// Refused when already holding someone, when the target is protected (raising the target's
    /// avoid-damage delegate if this character is dashing), or while the player is reforming. On
    /// success the target's GrabStart runs, this character is stunned, protected, given hyperarmor
    /// and made kinematic, and a watcher coroutine starts.
    /// </summary>
    public bool GrabCharacter(CharacterHandler grabbedCharacter, Transform grabSocket)
    {
        if (grab_targetCharacter != null)
        {
            return false;
        }

        if (grabbedCharacter.isProtected && characterHandler.getIsDashing)
        {
            grabbedCharacter.getDelegates.delegate_combat_avoidDamage?.Invoke();
            return false;
        }
        
        if (grabbedCharacter.isProtected)
        {
            return false;
        }

        if (isPlayer)
        {
            if (Character_CustomModule_Player_ReformHandler.instance.getIsReforming)
            {
                return false;
            }
        }

        grab_targetCharacter = grabbedCharacter;
        characterHandler.Stun();

        grab_targetCharacter.getCombatHandler.GrabStart(grabSocket);

        characterHandler.SetProtection();
        characterHandler.SetHyperarmor();
        characterHandler.SetKinematic(true);

        StartCoroutine(HotfixGrabStuckCharacters());

        return true;
    }

    /// <summary>
    /// After 0.1 s, records this character's current action. As soon as that action changes while
    /// the grab lasts, it releases the grabbed character with a (1.5 × facing, 1.5) throw and a 1.5
    /// s recovery; it stops once the grab has ended.
    /// </summary>
    IEnumerator HotfixGrabStuckCharacters()
    {
        yield return new WaitForSeconds(0.1f);

        Data_Character_Action grabAction = characterHandler.getCurrentCharacterAction;
        while (grab_targetCharacter != null)
        {
            if (characterHandler.getCurrentCharacterAction != grabAction)
            {
                ReleaseGrabbedCharacter(new Vector3(1.5f * characterHandler.getFacingDirection, 1.5f), 1.5f);
                yield break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// The target's GrabEnd turns it toward this character (1 when this character is at or to the
    /// right of it). This character then loses protection, hyperarmor and kinematic state and is
    /// stunned again for returnTime.
    /// </summary>
    public void ReleaseGrabbedCharacter(Vector3 launchVelocity, float returnTime = 1.5f)
    {
        if (grab_targetCharacter == null)
        {
            return;
        }

        characterHandler.SetKinematic(false);
        int direction = transform.position.x - grab_targetCharacter.transform.position.x >= 0 ? 1 : -1;

        grab_targetCharacter.getCombatHandler.GrabEnd(launchVelocity, direction);
        grab_targetCharacter = null;
        characterHandler.RemoveProtection();
        characterHandler.RemoveHyperarmor();
        characterHandler.EndStun();
        characterHandler.Stun(returnTime);
    }

    /// <summary>
    /// Runs on the grabbed side. Root motion is turned off so the animation can't move the body;
    /// the current action ends, and the character is stunned, protected, given hyperarmor, stopped
    /// from attacking and made kinematic. Its carrier goes under the grabber's socket. A running
    /// knockdown is dropped, and for the player the camera follows the carrier and the weapon
    /// hides.
    /// </summary>
    public void GrabStart(Transform grabSocket)
    {
        isGrabbed = true;
        characterHandler.getCharacterAnimator.applyRootMotion = false;

        characterHandler.getCharacterAnimator.CrossFadeInFixedTime("Grabbed", 0.1f);
        characterHandler.getCharacterAnimator.Update(0f);

        characterHandler.FinishCurrentAction();
        characterHandler.Stun();
        characterHandler.SetProtection();
        characterHandler.SetHyperarmor();
        characterHandler.StopHitting();
        characterHandler.SetKinematic(true);

        Transform carrier = characterHandler.getGraphicCarrier;

        grab_previousParent = carrier.parent;
        carrier.parent = grabSocket;
        carrier.localEulerAngles = Vector3.zero;

        characterHandler.blockAutoRotation = true;

        if (isBeingKnockedDown)
        {
            isBeingKnockedDown = false;
            knockdown_DidLand = true;
        }

        if (isPlayer)
        {
            ProCamera2D.Instance.AddCameraTarget(carrier, 0.8f, 0.8f, 1f, Vector3.zero, 0);
            Character_CustomModule_PlayerController.instance.HideWeaponUntilControlResume(true);
        }
    }

    /// <summary>
    /// The transform jumps to the carrier's x and y, with z set to 0. The carrier returns to its
    /// old parent at local zero, and facing is set. A living character gets launchVelocity and a
    /// knockdown. Root motion comes back 0.1 s later.
    /// </summary>
    public void GrabEnd(Vector3 launchVelocity, int lookDirection)
    {
        if (!isGrabbed)
        {
            return;
        }

        characterHandler.RemoveProtection();
        characterHandler.RemoveHyperarmor();
        characterHandler.SetKinematic(false);

        Transform carrier = characterHandler.getGraphicCarrier;

        transform.position = new Vector3(carrier.position.x, carrier.position.y);
        carrier.parent = grab_previousParent;
        carrier.localPosition = Vector3.zero;
        characterHandler.SetFacingDirectionInstant(lookDirection);

        if (characterHandler.getIsAlive && characterHandler.getCharacterData.currentHitPoints > 0)
        {
            characterHandler.EndStun();

            rigidBody.velocity = launchVelocity;
            TakeKnockdown(launchVelocity);
        }
        characterHandler.blockAutoRotation = false;

        if (isPlayer)
        {
            ProCamera2D.Instance.RemoveCameraTarget(carrier);
        }

        StartCoroutine(DelayRootMotionReapply());

        isGrabbed = false;
    }

    /// <summary>
    /// Root motion returns 0.1 s after release.
    /// </summary>
    IEnumerator DelayRootMotionReapply()
    {
        yield return new WaitForSeconds(0.1f);
        characterHandler.getCharacterAnimator.applyRootMotion = true;
    }

    /// <summary>
    /// Launches the prepared projectile. Without a current action, the prepared one is destroyed
    /// and nothing fires. If none is prepared, one is made now from the current throwable
    /// consumable or the ranged weapon. Parameters come from the override, else the consumable,
    /// else the weapon. The target follows the player or AI rules, plus targetPositionOffset.
    /// </summary>
    public void Shoot(Vector2 targetPositionOffset, ProjectileHandler.LaunchParameters overrideLaunchParameters = null)
    {
        if (characterHandler.getCurrentCharacterAction == null)
        {
            if (preparedProjectileHandler != null)
            {
                Destroy(preparedProjectileHandler.gameObject);
            }
            return;
        }

        bool success = true;
        if (preparedProjectileHandler == null)
        {
            if (characterHandler.getCurrentConsumable != null)
            {
                Data_Item_Consumable_Throwable consumableAsThrowable = (Data_Item_Consumable_Throwable)characterHandler.getCurrentConsumable;
                success = PrepareProjectile(consumableAsThrowable.getThrowProjectile, consumableAsThrowable.getGraphicSocket);
            }
            else
            {
                success = PrepareWeaponRangedAttack();
            }
            if (!success)
            {
                return;
            }
        }

        ProjectileHandler.LaunchParameters launchParameters;
        Vector3 targetPosition;
        Vector3 initialSpeed = Vector3.zero;

        // Casts from the character's x at the projectile's height toward the facing side, as far
        // as the projectile sits. If something lies in that gap, the projectile is moved to the
        // hit point before launch.
        if (Physics.Raycast(new Vector3(transform.position.x, preparedProjectileHandler.transform.position.y), Vector3.right * characterHandler.getFacingDirection, out hit, Mathf.Abs(transform.position.x - preparedProjectileHandler.transform.position.x)))
        {
            preparedProjectileHandler.transform.position = hit.point;
        }

        if (overrideLaunchParameters != null)
        {
            launchParameters = overrideLaunchParameters;
        }
        else
        {
            if (characterHandler.getCurrentConsumable != null)
            {
                launchParameters = ((Data_Item_Consumable_Throwable)characterHandler.getCurrentConsumable).getLaunchParameters;
            }
            else
            {
                launchParameters = ((Data_Item_Equipable_Weapon_Ranged)characterHandler.getCurrentWeaponEquipped).getLaunchParameters;
            }
        }

        if (isPlayer)
        {
            targetPosition = GetTargetPositionForPlayer(launchParameters.projectileFlightMethod);
        }
        else
        {
            targetPosition = GetTargetPositionForAI();
        }

        targetPosition += (Vector3)targetPositionOffset;

        // Catapult uses the ballistic velocity from the character's position. Straight flies at
        // straightSpeed from the projectile toward the target, with z removed.
        if (launchParameters.projectileFlightMethod == ProjectileFlightMethod.Catapult)
        {
            initialSpeed = GetCatapultVelocity(transform.position, targetPosition, launchParameters.catapultShootAngle, preparedProjectileHandler.getRigidbody.mass);
        }
        if (launchParameters.projectileFlightMethod == ProjectileFlightMethod.Straight)
        {
            targetPosition += Vector3.up * Mathf.Abs(targetPosition.x - preparedProjectileHandler.transform.position.x) * 0f;
            initialSpeed = (targetPosition - preparedProjectileHandler.transform.position).normalized * launchParameters.straightSpeed;
            initialSpeed = new Vector3(initialSpeed.x, initialSpeed.y);
        }

        // Moved to the shared carrier so it no longer follows the hand, then released; the slot is
        // empty again.
        preparedProjectileHandler.transform.parent = EffectHandler.instance.getProjectilesCarrier;
        preparedProjectileHandler.LaunchProjectile(initialSpeed, launchParameters.projectileFlightMethod);
        preparedProjectileHandler = null;
    }

    /// <summary>
    /// For catapult flights that may auto-target, picks the nearest unprotected non-player inside a
    /// box centred 5 ahead and 1.25 up with half extents 4, 1.5, 1, covering 1 to 9 units ahead.
    /// Catapult consumables aim short by 20% of the distance, so a target 6 away is aimed 1.2
    /// nearer. With no target, it aims extraDistance ahead (5, or the consumable's throwing
    /// distance) at the projectile's height.
    /// </summary>
    private Vector3 GetTargetPositionForPlayer(ProjectileHandler.LaunchParameters.ProjectileFlightMethod flightMethod)
    {
        if (flightMethod == ProjectileFlightMethod.Catapult)
        {
            bool shouldFindTarget = true;
            if (characterHandler.getCurrentConsumable != null)
            {
                shouldFindTarget = ((Data_Item_Consumable_Throwable)characterHandler.getCurrentConsumable).getFindTarget;
            }

            if (shouldFindTarget)
            {
                Collider[] detectedCollider = Physics.OverlapBox(transform.position + new Vector3(characterHandler.getFacingDirection * 5, 1.25f), new Vector3(4f, 1.5f, 1f), Quaternion.identity, GlobalParameters.instance.getCharacterLayerMask);
                if (detectedCollider.Length > 0)
                {
                    float closestCharacterDistance = 9000f;
                    CharacterHandler targetCharacter = null;
                    foreach (Collider characterCollider in detectedCollider)
                    {
                        CharacterHandler cHandler = characterCollider.GetComponent<CharacterHandler>();
                        if (!cHandler.getIsPlayer)
                        {
                            //Do not target character with dash protection
                            if (cHandler.isProtected)
                            {
                                continue;
                            }

                            float distance = Vector3.Distance(cHandler.transform.position, transform.position);
                            if (distance < closestCharacterDistance)
                            {
                                closestCharacterDistance = distance;
                                targetCharacter = cHandler;
                            }
                        }
                    }

                    if (targetCharacter != null)
                    {
                        Vector3 offset = Vector3.zero;
                        if(characterHandler.getCurrentConsumable != null)
                        {
                            if(((Data_Item_Consumable_Throwable)characterHandler.getCurrentConsumable).getLaunchParameters.projectileFlightMethod == ProjectileFlightMethod.Catapult)
                            {
                                offset += Vector3.right * characterHandler.getFacingDirection * Vector3.Distance(transform.position, targetCharacter.transform.position) * -0.2f;
                            }
                        }

                        return targetCharacter.transform.position + offset;
                    }
                }
            }
        }

        float extraDistance = 5f;
        if(characterHandler.getCurrentConsumable != null)
        {
            extraDistance = ((Data_Item_Consumable_Throwable)characterHandler.getCurrentConsumable).getNoTargetThrowingDistance;
        }

        return new Vector3(transform.position.x, preparedProjectileHandler.transform.position.y, transform.position.z) + Vector3.right * characterHandler.getFacingDirection * extraDistance;
    }

    /// <summary>
    /// Aims 8 units ahead by default. If the AI is facing its current target, it aims at the
    /// knowledge's shootTargetPoint when set, otherwise at the target's middle, and hands that
    /// target and offset to the projectile. A random miss of up to ±shootingMissRate times the
    /// horizontal distance is added on x and y: a rate of 0.1 at 6 units gives up to ±0.6.
    /// </summary>
    private Vector3 GetTargetPositionForAI()
    {
        Vector3 targetPosition = transform.position + Vector3.right * characterHandler.getFacingDirection * 8f;

        if (characterHandler.getAiController.getAiKnowledge.currentTarget != null)
        {
            CharacterHandler targetCharacter = characterHandler.getAiController.getAiKnowledge.currentTarget;
            if (characterHandler.IsFacingTowardsPoint(targetCharacter.transform.position))
            {
                Vector3 updatedProjectileConfig_attackPositionOffset = Vector3.zero;

                if (characterHandler.getAiController.getAiKnowledge.shootTargetPoint != Vector3.zero)
                {
                    targetPosition = characterHandler.getAiController.getAiKnowledge.shootTargetPoint;
                }
                else
                {
                    targetPosition = targetCharacter.transform.position;
                    Vector3 heightOffset = Vector3.up * targetCharacter.getCharacterData.othersModule.characterHeight / 2f;
                    targetPosition += heightOffset;
                    updatedProjectileConfig_attackPositionOffset = heightOffset;
                }

                preparedProjectileHandler.SetTarget(targetCharacter.transform, updatedProjectileConfig_attackPositionOffset);
            }
        }

        float widthDifference = Mathf.Abs(transform.position.x - targetPosition.x);

        float xMissRange = characterHandler.getCharacterData.aiParameters.shootingMissRate;
        targetPosition += new Vector3(UnityEngine.Random.Range(-xMissRange, xMissRange), UnityEngine.Random.Range(-xMissRange, xMissRange)) * widthDifference;

        return targetPosition;
    }

    /// <summary>
    /// Ballistic launch velocity for a fixed elevation angle, adjusted for height difference and
    /// multiplied by projectileMass. From (0,0) to (10,0) at 45 degrees with gravity 9.81, speed is
    /// √(10 × 9.81 / 1) ≈ 9.9 along (0.71, 0.71), about (7, 7) for mass 1. When the root has no
    /// real value (NaN), the angle rises by 10 up to 85; at 85 it returns 5 straight up.
    /// </summary>
    public static Vector3 GetCatapultVelocity(Vector3 fromPosition, Vector3 towardsPosition, float angle, float projectileMass)
    {
        Vector3 direction = towardsPosition - fromPosition; // get target direction
        float yOffset = direction.y;    //store designed y height.
        direction.y = 0f;   //remove y
        float distance = direction.magnitude;
        float rad_angle = angle * Mathf.Deg2Rad;                //convert to rad
        direction.y = distance * Mathf.Tan(rad_angle);  // set direction to the elevation angle
        distance += yOffset / Mathf.Tan(rad_angle);    // Calculate the velocity magnitude  

        Vector3 velocity = Mathf.Sqrt(distance * Physics.gravity.magnitude / Mathf.Sin(2 * rad_angle)) * projectileMass * direction.normalized;

        if (float.IsNaN(velocity.x))
        {
            if (angle == 85)
            {
                return Vector3.up * 5f;
            }

            float newAngle = Mathf.Min(angle + 10f, 85f);
            velocity = GetCatapultVelocity(fromPosition, towardsPosition, newAngle, projectileMass);
        }

        return velocity;
    }

    /// <summary>
    /// Refuses a non-ranged weapon, logging an error, and a ranged weapon with no projectile
    /// prefab. Otherwise it prepares that prefab's projectile at the socket.
    /// </summary>
    public bool PrepareWeaponRangedAttack(CommonSocketNames socket = CommonSocketNames.HandRight)
    {
        if (!(characterHandler.getCurrentWeaponEquipped is Data_Item_Equipable_Weapon_Ranged))
        {
            Debug.LogError("You have tried to prepare a projectile with a non-ranged weapon.");
            return false;
        }

        Data_Item_Equipable_Weapon_Ranged rangedWeapon = (Data_Item_Equipable_Weapon_Ranged)characterHandler.getCurrentWeaponEquipped;
        if (rangedWeapon.rangedWeaponProjectilePrefab == null)
        {
            return false;
        }

        return PrepareProjectile(rangedWeapon.rangedWeaponProjectilePrefab.GetComponent<ProjectileHandler>(), socket);
    }

    /// <summary>
    /// Only one projectile is held at a time, so a second request fails. The copy is parented to
    /// the named socket, or to the character when the socket has no transform, zeroed locally,
    /// initialised for this character and put in Prepare mode. Weapon projectiles flagged as
    /// power-affected take the character's attack and impact power and the weapon's stagger, scaled
    /// by getLastAE_Item's multipliers when flagged.
    /// </summary>
    public bool PrepareProjectile(ProjectileHandler projectile, CommonSocketNames socket = CommonSocketNames.HandRight)
    {
        if (preparedProjectileHandler != null)
        {
            return false;
        }
        if (projectile == null)
        {
            return false;
        }

        GameObject projectileObject = Instantiate(projectile.gameObject, transform.position, Quaternion.identity);
        Transform attachedSocket = characterHandler.getGraphicHandler.GetGraphicSocket(socket).getSocketTransform;
        if (attachedSocket == null)
        {
            attachedSocket = transform;
        }
        projectileObject.transform.parent = attachedSocket;

        projectileObject.transform.localPosition = Vector3.zero;
        projectileObject.transform.localEulerAngles = Vector3.zero;

        ProjectileHandler preparedProjectile = projectileObject.GetComponent<ProjectileHandler>();
        if (preparedProjectile == null)
        {
            Debug.LogError("You have tried to prepare a projectile without handler. This is bad, mkay?");
            Destroy(projectileObject);
            return false;
        }
        preparedProjectile.Init(characterHandler);
        preparedProjectile.SetMode(ProjectileHandler.ProjectileMode.Prepare);

        if (characterHandler.getCurrentConsumable == null)
        {
            if (preparedProjectile.getAffectedByCharacterPower)
            {
                preparedProjectile.hitPower = characterHandler.getCharacterData.getCurrentPhysicalAttackPower;
                preparedProjectile.staggerPower = characterHandler.getCurrentWeaponEquipped.getStaggerPower;
                preparedProjectile.impactPower = characterHandler.getCharacterData.getCurrentImpactPower;
                if (preparedProjectile.getAffectedByLastAEItem)
                {
                    if (characterHandler.getGraphicHandler.getLastAE_Item != null)
                    {
                        preparedProjectile.hitPower *= characterHandler.getGraphicHandler.getLastAE_Item.getHitParameters.getHitPowerMultiplier;
                        preparedProjectile.staggerPower *= characterHandler.getGraphicHandler.getLastAE_Item.getHitParameters.getHitStaggerMultiplier;
                    }
                }
            }
        }
        preparedProjectileHandler = preparedProjectile;
        return true;
    }

    /// <summary>
    /// Destroys a held weapon projectile but keeps one that belongs to a consumable in use.
    /// </summary>
    public void ClearPreparedProjectile()
    {
        if (preparedProjectileHandler == null)
        {
            return;
        }

        if (characterHandler.getCurrentConsumable != null)
        {
            return;
        }

        Destroy(preparedProjectileHandler.gameObject);
        preparedProjectileHandler = null;
    }

    /// <summary>
    /// Response of the character whose attack was parried. With a parry state it plays that state
    /// and stuns for the clip's length or the override duration. Without one,
    /// lightParryIfNoAnimation gives only a 1.2 s freeze. Otherwise the attack and AI intention
    /// stop: a 1 s freeze and 2 s stun when snapping to idle, else a 2 s freeze and 4 s stun.
    /// </summary>
    public void GotParried()
    {
        if (characterHandler.getGraphicHandler.getParryStateName != "" &&
                characterAnimator.HasState(0, Animator.StringToHash(characterHandler.getGraphicHandler.getParryStateName)))
        {
            characterAnimator.speed = 1f;
            characterAnimator.Play(characterHandler.getGraphicHandler.getParryStateName);
            if (characterHandler.getGraphicHandler.getOverrideParryStateDuration == -1f)
            {
                // Update(0) runs first so the stun reads the parry clip's length, not the previous
                // state's.
                characterAnimator.Update(0f);
                characterHandler.Stun(characterAnimator.GetCurrentAnimatorStateInfo(0).length);
            }
            else
            {
                characterHandler.Stun(characterHandler.getGraphicHandler.getOverrideParryStateDuration);
            }
        }
        else
        {
            if (lightParryIfNoAnimation)
            {
                HitFreeze(1.2f);
            }
            else
            {
                aiController.FinishCurrentIntention();
                characterHandler.StopHitting();
                if (characterHandler.getGraphicHandler.getSnapIdleOnParryDamage)
                {
                    HitFreeze(1f);
                    characterHandler.Stun(2f);
                }
                else
                {
                    HitFreeze(2f);
                    characterHandler.Stun(4f);
                }
            }
        }

        if (!isPlayer)
        {
            if (!lightParryIfNoAnimation)
            {
                aiController.FinishCurrentIntention();
            }
        }
    }
    #endregion

    #region Stance Management
    /// <summary>
    /// If a player hit is being held back, it is replayed in the next frame inside the stance
    /// instead of starting the duration timer. In that branch the stance ends only when the hit is
    /// parried or StopParrying is called from another path.
    /// </summary>
    public void StartParryAction(float duration, Data_Character_Action onParry)
    {
        isOnParryStance = true;
        onDeflect = onParry;
        delegates.delegate_onParryStance?.Invoke();

        if(hitFreezeCoroutine != null)
        {
            StartCoroutine(TakeHitRightAfterParryStart());
        }
        else
        {
            StartCoroutine(ParryDurationTimer(duration));
        }
    }

    /// <summary>
    /// One frame later, if the held hit is still waiting, replays it as delayed and stops the
    /// waiting coroutine so the hit doesn't land a second time.
    /// </summary>
    IEnumerator TakeHitRightAfterParryStart()
    {
        yield return null;
        if (hitFreezeCoroutine != null)
        {
            TakeHit(lastHitParameters, true);
            StopCoroutine(hitFreezeCoroutine);
            hitFreezeCoroutine = null;
            if (delayingHitForPlayer)
            {
                delayingHitForPlayer = false;
            }
        }
    }

    /// <summary>
    /// Ends the stance after duration; StopParrying's guard makes this a no-op if the stance
    /// already ended.
    /// </summary>
    IEnumerator ParryDurationTimer(float duration)
    {
        yield return new WaitForSeconds(duration);
        StopParrying();
    }

    /// <summary>
    /// Records which weapon was parried, then runs either the override hook followed by
    /// StopParrying, or the common parry response.
    /// </summary>
    private void OnHitTakenWhileParryStance(CharacterHandler hitterCharacter, int parriedWeaponIndex)
    {
        this.parriedWeaponIndex = parriedWeaponIndex;
        if (delegate_overrideParryFunctionality != null)
        {
            delegate_overrideParryFunctionality(hitterCharacter);
            StopParrying();
        }
        else
        {
            ExecuteCommonParryFunctionality(hitterCharacter);
        }
    }

    /// <summary>
    /// Each part can be switched off. Position: velocity is zeroed and the character faces the
    /// hitter's face-towards socket, else the hitter's parry point, else the hitter itself; the
    /// hitter may turn back, and if its graphic handler asks, this character is pulled into place.
    /// Then come the hitter's GotParried and the deflect action, which may interrupt the current
    /// action and ignore loss of control, and the stance ends.
    /// </summary>
    public void ExecuteCommonParryFunctionality(CharacterHandler hitterCharacter, bool provokeParried = true, bool executeParryAction = true, bool controlPosition = true, bool playCinematic = true, bool playEffect = true)
    {
        #region Control Position
        if (controlPosition)
        {
            rigidBody.velocity = Vector3.zero;
            Vector3 pullPosition = Vector3.zero;
            CharacterGraphicHandler hitterGraphicHandler = hitterCharacter.getGraphicHandler;
            if (hitterGraphicHandler.getParryFaceTowardsSocketName != "" && hitterGraphicHandler.HasGraphicSocket(hitterGraphicHandler.getParryFaceTowardsSocketName))
            {
                Transform faceTowardsSocket = hitterGraphicHandler.GetGraphicSocket(hitterGraphicHandler.getParryFaceTowardsSocketName).getSocketTransform;
                characterHandler.FaceTowardsTransform(faceTowardsSocket);
                if (hitterCharacter.getGraphicHandler.getOnParryTurnTowardsParrier)
                {
                    hitterCharacter.FaceTowardsTransform(transform, true);
                }
                if (hitterCharacter.getGraphicHandler.getPullParryingCharacter)
                {
                    // Stands getParryDistanceFromSocket back from the socket on this character's
                    // side: facing +1, a socket at x 5 and distance 1.2 give x 3.8.
                    int direction = characterHandler.getFacingDirection;
                    float xPosition = 0f;
                    if (direction > 0)
                    {
                        xPosition = faceTowardsSocket.transform.position.x - hitterGraphicHandler.getParryDistanceFromSocket;
                    }
                    else
                    {
                        xPosition = faceTowardsSocket.transform.position.x + hitterGraphicHandler.getParryDistanceFromSocket;
                    }
                    pullPosition = new Vector3(xPosition, characterHandler.transform.position.y, characterHandler.transform.position.z);
                }
            }
            else
            {
                if (hitterCharacter.getParryPoint != null)
                {
                    characterHandler.FaceTowardsTransform(hitterCharacter.transform);
                    if (hitterCharacter.getGraphicHandler.getOnParryTurnTowardsParrier)
                    {
                        hitterCharacter.FaceTowardsTransform(transform, true);
                    }
                    if (hitterCharacter.getGraphicHandler.getPullParryingCharacter)
                    {
                        pullPosition = new Vector3(hitterCharacter.getParryPoint.position.x, characterHandler.transform.position.y, characterHandler.transform.position.z);
                    }
                }
                else
                {
                    characterHandler.FaceTowardsTransform(hitterCharacter.transform);
                    if (hitterCharacter.getGraphicHandler.getOnParryTurnTowardsParrier)
                    {
                        hitterCharacter.FaceTowardsTransform(transform, true);
                    }
                    if (hitterCharacter.getGraphicHandler.getPullParryingCharacter)
                    {
                        // Stands back from the hitter by twice each character's width plus 0.5.
                        // Facing +1, a hitter at x 10 and widths 0.4 and 0.5 give 10 - 0.8 - 1.0 -
                        // 0.5 = 7.7, keeping the hitter's z.
                        pullPosition = new Vector3(hitterCharacter.transform.position.x, characterHandler.transform.position.y, hitterCharacter.transform.position.z) - Vector3.right * characterHandler.getFacingDirection * characterHandler.getCharacterData.othersModule.characterWidth * 2f - Vector3.right * characterHandler.getFacingDirection * hitterCharacter.getCharacterData.othersModule.characterWidth * 2f - Vector3.right * characterHandler.getFacingDirection * 0.5f;
                    }
                }
            }
            if (hitterCharacter.getGraphicHandler.getPullParryingCharacter)
            {
                characterHandler.PullPosition(pullPosition, true, false, false, false, 1f);
            }
        }
        #endregion

        if (provokeParried)
        {
            hitterCharacter.getCombatHandler.GotParried();
        }

        if (executeParryAction)
        {
            if (onDeflect != null)
            {
                characterHandler.ExecuteAction(onDeflect, new[] { CanInterruptCurrentAction, IgnoreLossOfControl });
            }
        }
        StopParrying();
    }

    /// <summary>
    /// Returns when not in stance, so the end delegate fires once per stance.
    /// </summary>
    private void StopParrying()
    {
        if (!isOnParryStance)
        {
            return;
        }

        isOnParryStance = false;
        delegates.delegate_onParryStanceEnd?.Invoke();
    }

    /// <summary>
    /// A hit can be parried only when it is flagged parryable and its hitter exists and is alive.
    /// </summary>
    public bool CanParryAttack(HitParameters hitParameters)
    {
        if (!hitParameters.canBeParried)
        {
            return false;
        }
        if (hitParameters.hitter == null || !hitParameters.hitter.getIsAlive)
        {
            return false;
        }

        if (hitParameters.hitter == null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Only CharacterHandler hitters can be blocked. A hitter to the right gives direction 1, one
    /// to the left or at the same x gives -1, and it must match blockingDirection unless that is 0.
    /// </summary>
    bool CanBlockAttack(UnityEngine.Object hitter)
    {
        if (hitter == null || !isBlocking)
        {
            return false;
        }
        if (!(hitter is CharacterHandler))
        {
            return false;
        }

        CharacterHandler characterHitter = (CharacterHandler)hitter;

        if (blockingDirection != 0)
        {
            int direction = transform.position.x - characterHitter.transform.position.x < 0 ? 1 : -1;
            if (direction != blockingDirection)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Blocks until Time.time + blockDuration, so a duration of 0 ends at the next Update. It also
    /// replaces the deflect action.
    /// </summary>
    public void StartBlocking(int direction, float blockDuration, Data_Character_Action onBlockAction)
    {
        isBlocking = true;
        blockingDirection = direction;
        blockEndTime = Time.time + blockDuration;
        onDeflect = onBlockAction;
        delegates.delegate_onBlockStance?.Invoke();
    }

    public void StopBlocking()
    {
        if (!isBlocking)
        {
            return;
        }

        isBlocking = false;
        blockEndTime = -1f;
        delegates.delegate_onBlockStanceEnd?.Invoke();
    }

    /// <summary>
    /// A blocked hit runs the deflect action, allowed to interrupt the current one, and raises
    /// delegate_onBlock.
    /// </summary>
    private void OnHitTakenWhileBlocking(CharacterHandler hitterCharacter)
    {
        if (onDeflect != null)
        {
            characterHandler.ExecuteAction(onDeflect, new[] { CanInterruptCurrentAction });
        }

        delegates.delegate_onBlock?.Invoke(hitterCharacter);
    }

    /// <summary>
    /// Empties the action slot shared by parry and block.
    /// </summary>
    public void ClearDeflectAction()
    {
        onDeflect = null;
    }

    public void FlagHitDone()
    {
        lastHitDoneTime = Time.time;
    }
    #endregion

    #region HP PERCENTAGE BAR     
    /// <summary>
    /// A fully shown bar drops its target to the fade-out opacity after hpBarFadeTime. The alpha
    /// then moves toward its target at the fade-in speed when below it and at the fade-out speed
    /// when above.
    /// </summary>
    void HandleHPBarVisibility()
    {
        if (hpBarTargetAlpha == 1f)
        {
            if (Time.time > hpBarFadeTime)
            {
                hpBarTargetAlpha = hpBarFadeOutOpacity;
            }
        }
        if (hpBarCanvasGroup.alpha != hpBarTargetAlpha)
        {
            float fadeSpeed = hpBarCanvasGroup.alpha < hpBarTargetAlpha ? hpBarFadeInSpeed : hpBarFadeOutSpeed;
            hpBarCanvasGroup.alpha = Mathf.MoveTowards(hpBarCanvasGroup.alpha, hpBarTargetAlpha, fadeSpeed * Time.deltaTime);
        }
    }

    /// <summary>
    /// After hpBarDeltaDrainTime, slides the delta fill down at 3 per second until it meets the hp
    /// fill, then hides it; going from 0.8 to 0.5 takes 0.1 s.
    /// </summary>
    void HandleHpBarDeltaDrain()
    {
        if (Time.time < hpBarDeltaDrainTime)
        {
            return;
        }

        if (!ui_deltaFill.gameObject.activeSelf)
        {
            return;
        }

        ui_deltaFill.fillAmount = Mathf.MoveTowards(ui_deltaFill.fillAmount, ui_hpFill.fillAmount, 3f * Time.deltaTime);
        if(ui_deltaFill.fillAmount <= ui_hpFill.fillAmount)
        {
            ui_deltaFill.gameObject.SetActive(false);
        }
    }

    private void ToggleHPBarOnHitTaken(float damageAmount)
    {
        ShowHPBar();
    }

    private void ToggleHPBarOnTME(Profile_ModifierEffect modifierEffect, float currentDuration, float maxDuration, int stacksApplied)
    {
        ShowHPBar();
    }

    /// <summary>
    /// Called when character is hit while parrying.
    /// </summary>
    public void TakeParryDamage()
    {
        // Damage taken by a character whose attack was parried. With no parry points, or when the
        // current HP segment is parry immune, only the flat getDamageOnParry is dealt, and only if
        // positive. Otherwise the character loses enough to drop just below the next parry
        // threshold.
        delegates.delegate_onParryHitTaken?.Invoke();
        if (characterHandler.getGraphicHandler.getSnapIdleOnParryDamage)
        {
            characterAnimator.Play("Idle");
        }

        if (characterData.combatModule.getParryPoints == 0 || characterHandler.getCurrentHpSegmentType == Data_Character.CombatModule.ParryPointData.PointType.ParryImmune)
        {
            if (characterData.combatModule.getDamageOnParry > 0)
            {
                TakeDamage(characterData.combatModule.getDamageOnParry, true);
            }
            return;
        }

        // NextParryDamageAmount already includes 1, and one more is added here. With 110 of 200
        // hit points and the next threshold at 80, it returns 31 and 32 is dealt, leaving 78. When
        // the amount reaches the remaining hit points, the absorb effect is moved off the
        // character and the death is marked as coming from a parry.
        float hpToReduce = NextParryDamageAmount();
        if (hpToReduce > 0)
        {
            if (hpToReduce >= characterData.currentHitPoints)
            {
                absorbEffect.transform.parent = EffectHandler.instance.getProjectilesCarrier;
                Destroy(absorbEffect.gameObject, 5f);
                characterHandler.getGraphicHandler.MarkAsDiedFromParry();
            }
            TakeDamage(hpToReduce + 1, true);
            delegates.delegate_onParryDamageTaken?.Invoke(hpToReduce);
        }
    }


    /// <summary>
    /// Shows HP bar for a few moments.
    /// </summary>
    public void ShowHPBar()
    {
        // Shows the bar at full opacity for hpBarStayTime, except for the player, bosses and
        // characters with no bar length. The fill uses the displayed hit points as a fraction of
        // the maximum, clamped to 0..1.
        if (isPlayer || characterHandler.getIsBoss)
        {
            return;
        }

        if (characterData.othersModule.hpBarLength == Data_Character.OthersModule.HpBarLength.None)
        {
            return;
        }

        float currentHpPercentage = Mathf.Clamp(characterHandler.getDisplayedHpAmount / characterData.maximumHitPoints, 0f, 1f);
        // On a loss, the delta fill keeps the older value, raised to the hp fill if it had drained
        // lower. Its drain waits 0.75 s from now, or 0.5 s more if a wait is already running: hits
        // at t = 0 and t = 0.3 start the drain at 0.75 and then 1.25. With no loss it matches the
        // hp fill.
        if (ui_deltaFill.fillAmount > currentHpPercentage)
        {
            if (ui_deltaFill.fillAmount < ui_hpFill.fillAmount)
            {
                ui_deltaFill.fillAmount = ui_hpFill.fillAmount;
            }
            if (Time.time > hpBarDeltaDrainTime)
            {
                hpBarDeltaDrainTime = Time.time + 0.75f;
            }
            else
            {
                hpBarDeltaDrainTime = hpBarDeltaDrainTime + 0.5f;
            }
            if (!ui_deltaFill.gameObject.activeSelf)
            {
                ui_deltaFill.gameObject.SetActive(true);
            }
        }
        else
        {
            ui_deltaFill.fillAmount = ui_hpFill.fillAmount;
        }        

        ui_hpFill.fillAmount = currentHpPercentage;

        hpBarTargetAlpha = 1f;
        hpBarFadeTime = Time.time + hpBarStayTime;
    }

    /// <summary>
    /// Moves the fade start to 0.3 s from now; the bar still fades only to hpBarFadeOutOpacity.
    /// </summary>
    public void HideHPBar()
    {
        hpBarFadeTime = Time.time + 0.3f;
    }

    /// <summary>
    /// Absorb particles are turned to drift toward the facing direction, and the material burst
    /// plays only when the next parry damage would be lethal. Then GotParried runs, the bar is
    /// shown, and the highlighter marks the segment the next parry will remove.
    /// </summary>
    public void RecievedParry()
    {
        if(absorbEffect == null)
        {
            return;
        }

        if (graphicHandler.getPlayingAbsorbEffects)
        {
            if (graphicHandler.getBaseMeshRenderer != null)
            {
                var absorbEffectParticles = absorbEffect.gameObject.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem part in absorbEffectParticles)
                {
                    ParticleSystem.VelocityOverLifetimeModule vel = part.velocityOverLifetime;
                    ParticleSystem.MinMaxCurve velCurve = vel.x;
                    velCurve.constant = Mathf.Abs(velCurve.constant) * characterHandler.getFacingDirection;
                    vel.x = velCurve;
                }

                float parryDamageOnHit = NextParryDamageAmount();
                if (absorbMaterialsRenderer != null)
                {
                    if (characterData.currentHitPoints <= parryDamageOnHit || debug_alwaysPlayDeathAbsorbEffect)
                    {
                        absorbMaterialsRenderer.gameObject.SetActive(true);
                        absorbMaterialsRenderer.material = graphicHandler.getBaseMeshRenderer.material;
                        ParticleSystem part = absorbMaterialsRenderer.GetComponent<ParticleSystem>();

                        ParticleSystem.EmissionModule emi = part.emission;
                        // Emission scales with mesh size: bounds extents of length 1.5 give 60
                        // particles per second.
                        emi.rateOverTimeMultiplier = graphicHandler.getBaseMeshRenderer.bounds.extents.magnitude * 40;

                        ParticleSystem.VelocityOverLifetimeModule vel = part.velocityOverLifetime;
                        ParticleSystem.MinMaxCurve velCurve = vel.x;
                        velCurve.constant = velCurve.constant * -1f;
                        vel.x = velCurve;
                    }
                    else
                    {
                        absorbMaterialsRenderer.gameObject.SetActive(false);
                    }
                }

                absorbEffect.Play(true);
            }
        }
        GotParried();

        ShowHPBar();

        if (!hpParrySegmentHighlighter.gameObject.activeSelf)
        {
            hpParrySegmentHighlighter.gameObject.SetActive(true);
        }

        // Walks the parry points down from full. With point values 30, 30 and 40, totalHpSegments
        // 100 and hit points at 55%, the limits are 70% and then 40%. 40% is below 55%, so the
        // highlighter spans 15% of the bar width starting at 40%.
        float currentHpPercentage = characterData.currentHitPoints / characterData.maximumHitPoints;
        float totalHpSegments = characterHandler.getTotalHpSegments;
        float hpBarSizeDelta = characterHandler.getHpBarRectTransform.sizeDelta.x;

        float currentMinHpPercentageLimit = 1f;
        for (int i = 0; i < characterData.combatModule.getParryPointData.Length; i++)
        {
            float hpSegment = characterData.combatModule.getParryPointData[i].getHpValue / totalHpSegments;
            currentMinHpPercentageLimit -= hpSegment;
            if (currentMinHpPercentageLimit < currentHpPercentage)
            {
                hpParrySegmentHighlighter.sizeDelta = new Vector2((currentHpPercentage - currentMinHpPercentageLimit) * hpBarSizeDelta, hpParrySegmentHighlighter.sizeDelta.y);
                hpParrySegmentHighlighter.anchoredPosition = Vector2.right * currentMinHpPercentageLimit * hpBarSizeDelta;
                hpParrySegmentHighlighterAnimator.Play("Flash", 0, 0f);
                break;
            }
        }
    }

    /// <summary>
    /// Returns the hit points to lose to fall just below the next parry threshold, using the same
    /// walk as RecievedParry. With 110 of 200 (55%) and the thresholds above, 55% is not over 70%
    /// but is over 40%, so it returns 110 - 80 + 1 = 31. It returns 0 when hit points are at or
    /// below the last threshold.
    /// </summary>
    float NextParryDamageAmount()
    {
        //Calculate next absorb value        
        float currentHpPercentage = characterData.currentHitPoints / characterData.maximumHitPoints;
        float totalHpSegments = characterHandler.getTotalHpSegments;
        float currentMaxHpPercentageLimit = 1f;
        for (int i = 0; i < characterData.combatModule.getParryPointData.Length; i++)
        {
            float hpSegment = characterData.combatModule.getParryPointData[i].getHpValue / totalHpSegments;
            float hpValueOfLimitThreshold = currentMaxHpPercentageLimit - hpSegment;
            if (currentHpPercentage > hpValueOfLimitThreshold)
            {
                float valueToReduce = characterData.maximumHitPoints * hpValueOfLimitThreshold;
                return characterData.currentHitPoints - valueToReduce + 1;
            }
            currentMaxHpPercentageLimit -= hpSegment;
        }
        return 0;
    }
    #endregion

    #region Projectile On Hit
    /// <summary>
    /// Single hook slot: setting it replaces any earlier behaviour, and clearing it leaves the
    /// blocking flag as it was.
    /// </summary>
    Delegate_OnProjectileHitBehaviour delegate_OnProjectileHitBehaviour = null;
    bool _onProjectileHitBehaviour_blocksHitting = false;
    public bool hasOnProjectileHitBehaviour
    {
        get
        {
            if (delegate_OnProjectileHitBehaviour == null)
            {
                return false;
            }
            return true;
        }
    }
    public bool onProjectileHitBehaviour_blocksHitting => _onProjectileHitBehaviour_blocksHitting;
    /// <summary>
    /// Holds the result of Shoot's wall check.
    /// </summary>
    RaycastHit hit;
    public void SetOnProjectileHitBehaviour(Delegate_OnProjectileHitBehaviour behaviour, bool blocksHitting)
    {
        delegate_OnProjectileHitBehaviour = behaviour;
        _onProjectileHitBehaviour_blocksHitting = blocksHitting;
    }
    /// <summary>
    /// Runs the hook if one is set.
    /// </summary>
    public void FireOnProjectileHitBehaviour(ProjectileHandler firingProjectile)
    {
        if (delegate_OnProjectileHitBehaviour != null)
        {
            delegate_OnProjectileHitBehaviour(firingProjectile);
        }
    }
    public void ClearOnProjectileHitBehaviour()
    {
        delegate_OnProjectileHitBehaviour = null;
    }
    #endregion
}
