/*
 * Implements a tooth that the player's absorb ability can pull out: it plays a pull-out animation,
 * can rescale a tarfall transform to block it, fires events, and later retracts. OnAbsorb or
 * PullOut sets moveOut and shouldMove, and the next Update runs MoveToTarget once. That plays the
 * animation state and, when automatic return is on, starts ReturnToOrigin. The coroutine waits,
 * shakes, then clears moveOut and sets shouldMove, so the next Update runs the retract branch.
 * That branch restores the tarfall scale and re-enables absorbing after a delay, while ReturnNow
 * forces the retract path and cancels any pending automatic return.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Prototype_PullableTooth : MonoBehaviour, IAbsorbable
{
    [SerializeField]
    private AbsorbableLockedDirection pullDirection = AbsorbableLockedDirection.Up;
    [SerializeField]
    private float pullAngle = 45f;

    [SerializeField, Tooltip("How far the tooth is pulled out? It's always pulled in its local Y axis.")]
    private float pullDistance = 1f;

    [SerializeField, Tooltip("How long does the tooth stay out before being going back in?")]
    private float stayTime = 5f;
    [SerializeField, Tooltip("How long before going in does the tooth shake?")]
    private float shakeTime = 1f;

    [Space, SerializeField]
    private string pullOutStateName;
    [SerializeField]
    private string retractedStateName;

    [SerializeField]
    private bool reenableOnRetract = true;

    [Space, SerializeField, Tooltip("Events to invoke when the tooth is pulled OUT")]
    private UnityEvent invokeOnPull;
    /// <summary>
    /// Stops invokeOnPull from firing again on repeated pull-outs until ReturnToOrigin, ReturnNow
    /// or OnDisable clears it.
    /// </summary>
    bool invokeOnPullDoneOnce;
    [SerializeField, Tooltip("Events to invoke when the tooth is out completely")]
    private UnityEvent invokeOnPullComplete;

    [SerializeField, Tooltip("Tarfall to block with this tooth. Can be null.")]
    private Transform targetTarfall;
    Vector3 tarfallOriginalScale;
    [SerializeField, Tooltip("Events to invoke when the tooth is pulled OUT")]
    private Vector3 tarfallBlockedScale;

    [SerializeField]
    private float invokeOnRetractedDelay = 0;
    [SerializeField, Tooltip("Events to invoke when the tooth is pulled OUT")]
    private UnityEvent invokeOnRetracted;
    /// <summary>
    /// Set only by DelayedInvokeOnRetracted, and cleared on each retract request and in OnDisable.
    /// </summary>
    bool invokeOnRetractedDoneOnce;

    private Transform graphicHolder;
    private Animator animator;
    /// <summary>
    /// shouldMove is a one-shot request that the next Update consumes, and moveOut picks which
    /// branch MoveToTarget runs.
    /// </summary>
    private bool shouldMove;
    private bool moveOut;
    Vector3 graphicOriginPosition;
    Vector3 graphicModifiedPosition;

    #region Absorb
    private bool isAbsorbEnabled = true;
    [SerializeField]
    float absorbRadius = 1.4f;
    /// <summary>
    /// PullOut sets this from its argument; when it is false, MoveToTarget starts no ReturnToOrigin
    /// and the tooth stays out until ReturnNow.
    /// </summary>
    private bool doReturnAutomatically = true;

    #region Interface Parameter
    public bool IsAbsorbEnabled
    {
        get
        {
            return isAbsorbEnabled;
        }
        set
        {
            isAbsorbEnabled = value;
        }
    }
    public bool IsAbsorbProtected { get; set; }
    public float GetAbsorbableRadius
    {
        get
        {
            return absorbRadius;
        }
    }
    public AbsorbableLockedDirection GetAbsorbableLockedDirection
    {
        get
        {
            return pullDirection;
        }
    }
    public float GetAbsorbableLockedAngle
    {
        get
        {
            return pullAngle;
        }
    }
    [SerializeField]
    int absorbPriority;
    public int GetAbsorbablePriority
    {
        get
        {
            return absorbPriority;
        }
    }
    public float AbsorbableEmissionMultiplier { get; set; }

    public Vector3 GetAbsorbableMarkerOffset
    {
        get
        {
            return Vector3.zero;
        }
    }

    [SerializeField]
    Transform absorbableTransform;
    public Transform GetAbsorbableTransform
    {
        get
        {
            if (absorbableTransform != null)
                return absorbableTransform;
            else
                return transform;
        }
    }

    [SerializeField]
    Renderer absorbableRenderer;
    public Material GetAbsorbableMaterial
    {
        get
        {
            return absorbableRenderer.material;
        }
    }

    [SerializeField]
    GameObject[] absorbableAdditionals;
    public GameObject[] GetAbsorbableAdditionals
    {
        get
        {
            return absorbableAdditionals;
        }
    }

    [SerializeField]
    GameObject onAbsorbableTargetableGraphic;
    public GameObject OnAbsorbableTargetableGraphic
    {
        get
        {
            return onAbsorbableTargetableGraphic;
        }
    }

    public MarkerType GetMarkerType
    {
        get
        {
            return MarkerType.Invisible;
        }
    }
    #endregion
    #endregion

    private Coroutine returnToOriginRoutine;

    private void Awake()
    {
        Init();
    }

    private bool didInit = false;
    /// <summary>
    /// The didInit guard makes the setup run only once, whether Awake or ReturnNow reaches it
    /// first.
    /// </summary>
    private void Init()
    {
        if (didInit)
            return;

        didInit = true;

        // Expects the first child to hold the graphic and its Animator.
        graphicHolder = transform.GetChild(0);
        animator = graphicHolder.GetComponent<Animator>();

        graphicOriginPosition = graphicHolder.transform.position;
        // For example, with pullDistance 1 this point lies one world unit along the holder's up
        // axis from its starting world position.
        graphicModifiedPosition = graphicOriginPosition + graphicHolder.transform.up * pullDistance;
        
        if(targetTarfall != null)
        {
            tarfallOriginalScale = targetTarfall.localScale;
        }

        AbsorbInit();
    }

    /// <summary>
    /// Puts the graphic back at its start, drops any pending move, resets both event guards, and
    /// re-enables absorbing with a refreshed visual, so the tooth starts over when enabled again.
    /// </summary>
    private void OnDisable()
    {
        // redundancy
        graphicHolder.position = graphicOriginPosition;
        shouldMove = false;
        invokeOnPullDoneOnce = false;
        invokeOnRetractedDoneOnce = false;
        IsAbsorbEnabled = true;
        Character_CustomModule_Player_Absorb.UpdateAbsorbableVisual(this, GetAbsorbableMaterial, absorbableAdditionals, IsAbsorbEnabled, IsAbsorbProtected);
    }

    void Update()
    {
        if (shouldMove)
            MoveToTarget();
    }

    /// <summary>
    /// Completes within a single frame, because each branch clears shouldMove; the animator state,
    /// not this method, produces the visible motion.
    /// </summary>
    private void MoveToTarget()
    {
        if (moveOut)
        {
            if(targetTarfall != null && targetTarfall.localScale != tarfallBlockedScale)
            {
                targetTarfall.localScale = tarfallBlockedScale;
            }
            if (!invokeOnPullDoneOnce)
            {
                invokeOnPull.Invoke();
                invokeOnPullDoneOnce = true;
            }
            animator.Play(pullOutStateName);
            shouldMove = false;

            // The handle is kept so that ReturnNow can stop this return early.
            if (doReturnAutomatically)
                returnToOriginRoutine = StartCoroutine(ReturnToOrigin());
        }
        else
        {
            if (targetTarfall != null && targetTarfall.localScale != tarfallOriginalScale)
            {
                targetTarfall.localScale = tarfallOriginalScale;
            }

            // invoke event once
            if (!invokeOnRetractedDoneOnce)
            {
                // A zero delay fires the event in this frame; any other value defers it to
                // DelayedInvokeOnRetracted.
                if(invokeOnRetractedDelay == 0)
                {
                    invokeOnRetracted.Invoke();

                }
                else
                {
                    StartCoroutine(DelayedInvokeOnRetracted());
                }
            }

            animator.Play(retractedStateName);
            shouldMove = false;

            if(reenableOnRetract)
            {
                // Absorbing stays off from PullOut until 1.5 seconds after retraction begins; each
                // retract starts its own delay coroutine.
                StartCoroutine(DelayedEnableAbsorb(1.5f));
            }
        }
    }

    /// <summary>
    /// Re-checks the guard after waiting, so only the first of several overlapping delayed calls
    /// invokes the event until a new retract request clears the guard.
    /// </summary>
    IEnumerator DelayedInvokeOnRetracted()
    {
        yield return new WaitForSeconds(invokeOnRetractedDelay);

        if (invokeOnRetractedDoneOnce)
            yield break;

        invokeOnRetractedDoneOnce = true;
        invokeOnRetracted.Invoke();
    }

    IEnumerator ReturnToOrigin()
    {
        // With stayTime 5 and shakeTime 1, the tooth rests 4 seconds, shakes for 1 second, then
        // retracts; if shakeTime exceeds stayTime, the first wait is negative and ends on the next
        // frame.
        yield return new WaitForSeconds(stayTime - shakeTime);

        animator.SetBool("shouldShake", true);

        yield return new WaitForSeconds(shakeTime);

        moveOut = false;
        shouldMove = true;

        animator.SetBool("shouldShake", false);

        // Clearing both guards lets the next pull and retract fire their events again.
        invokeOnRetractedDoneOnce = false;
        invokeOnPullDoneOnce = false;
        returnToOriginRoutine = null;
    }

    /// <summary>
    /// Requests retraction on the next Update and turns automatic return back on for later pulls.
    /// It also stops a pending ReturnToOrigin, so that coroutine cannot request a second
    /// retraction.
    /// </summary>
    public void ReturnNow()
    {
        Init();

        moveOut = false;
        shouldMove = true;

        invokeOnRetractedDoneOnce = false;
        invokeOnPullDoneOnce = false;

        doReturnAutomatically = true;

        animator.SetBool("shouldShake", false);

        if(returnToOriginRoutine != null)
        {
            StopCoroutine(returnToOriginRoutine);
            returnToOriginRoutine = null;
        }
    }

    IEnumerator DelayedEnableAbsorb(float delay)
    {
        yield return new WaitForSeconds(delay);
        IsAbsorbEnabled = true;
        Character_CustomModule_Player_Absorb.UpdateAbsorbableVisual(this, GetAbsorbableMaterial, absorbableAdditionals, IsAbsorbEnabled, IsAbsorbProtected);

    }

    #region Absorb Functions
    public void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        PullOut(true);
    }

    /// <summary>
    /// OnAbsorb calls this with automatic return on, and other callers can pass false to keep the
    /// tooth out; disabling absorb here blocks a second pull while the tooth is out.
    /// </summary>
    public void PullOut(bool returnAutomatically)
    {
        animator.SetBool("shouldShake", false);
        moveOut = true;
        shouldMove = true;

        IsAbsorbEnabled = false;
        Character_CustomModule_Player_Absorb.UpdateAbsorbableVisual(this, GetAbsorbableMaterial, absorbableAdditionals, IsAbsorbEnabled, IsAbsorbProtected);
        doReturnAutomatically = returnAutomatically;
    }

    /// <summary>
    /// The tooth shakes while it is targeted, and PullOut stops the shake when the pull begins.
    /// </summary>
    public void OnAbsorbTargeted(bool isTargeted)
    {
        if (isTargeted)
        {
            animator.SetBool("shouldShake", true);
        }
        else
        {
            animator.SetBool("shouldShake", false);
        }
    }

    public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
    }

    /// <summary>
    /// Registers this tooth with the shared absorb module; Init makes this call only once.
    /// </summary>
    public void AbsorbInit()
    {
        Character_CustomModule_Player_Absorb.instance.AbsorbInit(this);
    }
    #endregion
}
