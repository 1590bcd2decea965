/*
 * Runs a gate ball that breaks loose when absorbed and stays broken across loads through the
 * Syncer flag "Did Detach". Awake applies the saved state at once if the Syncer is loaded, or
 * waits for its ready callback. A saved value of 1 replays the detach event, switches off the
 * walls under wallHolder and deactivates the ball. Absorbing saves the flag, frees the rigidbody
 * and plays the disconnect animation. Until then, hits trigger an area event at most once every 2
 * seconds.
 */
using UnityEngine;
using UnityEngine.Events;

public class Gameplay_Prop_GateBall : MonoBehaviour, IAbsorbable, IHitable
{
    #region IAbsorbable  
    public Transform GetAbsorbableTransform => transform;
    public Material GetAbsorbableMaterial => absorbableRenderer.material;
    public GameObject[] GetAbsorbableAdditionals => absorbableAdditionals;
    public GameObject OnAbsorbableTargetableGraphic => onAbsorbableTargetableGraphic;
    float IAbsorbable.GetAbsorbableRadius => 1.3f;
    public AbsorbableLockedDirection GetAbsorbableLockedDirection => AbsorbableLockedDirection.None;
    public float GetAbsorbableLockedAngle => 45;
    public int GetAbsorbablePriority => 0;
    public float AbsorbableEmissionMultiplier { get; set; }
    public Vector3 GetAbsorbableMarkerOffset => Vector3.zero;
    #endregion
    #region IHitable
    public Transform GetHitableTransform => transform;
    public MarkerType GetMarkerType => MarkerType.Invisible;
    #endregion

    #region Variables  
    [SpaceAttribute()]
    [SerializeField]
    private Data_AnimationEvent_Area explosionAreaEvent;
    [SerializeField]
    [TooltipAttribute("Gameobject that holds all walls and areas affected by this gate ball.")]

    private GameObject wallHolder;

    [SerializeField]
    private Renderer absorbableRenderer;
    [SerializeField]
    private GameObject[] absorbableAdditionals;
    [SerializeField]
    private GameObject onAbsorbableTargetableGraphic;

    public UnityEvent onDetachEvent;

    private Rigidbody rigidBody;
    private Animator animator;

    private Syncer syncer;

    private bool didDetach;

    private float lastHitTime;
    #region IAbsorb
    public bool IsAbsorbEnabled => true;
    public bool IsAbsorbProtected { get; set; } = false;

    #endregion
    #endregion

    private void Awake()
    {
        rigidBody = GetComponent<Rigidbody>();

        animator = GetComponent<Animator>();

        syncer = GetComponent<Syncer>();

        // The restore must wait for loaded data, or a detached gate would briefly come back.
        if (syncer.getIsLoaded)
        {
            OnSyncerReady();
        }
        else
        {
            syncer.OnSyncerReady(delegate { OnSyncerReady(); });
        }

        AbsorbInit();
    }
    private void OnSyncerReady()
    {
        // Only the value 1 counts as detached; any other value leaves the gate intact.
        int flag = syncer.GetFlagValue("Did Detach");
        if (flag == 1)
        {
            didDetach = true;
            onDetachEvent.Invoke();
            DisableWalls();
            gameObject.SetActive(false);
        }
    }

    public void DisableWalls()
    {
        // Passing true includes inactive children, so walls that are currently hidden are forced
        // off too.
        Gameplay_EventsAtRegularIntervals[] wallScripts = wallHolder.GetComponentsInChildren<Gameplay_EventsAtRegularIntervals>(true);
        foreach (Gameplay_EventsAtRegularIntervals wall in wallScripts)
        {
            wall.ForceOff();
        }
        // Particle objects are deactivated rather than stopped, hiding any effect already playing.
        ParticleSystem[] wallsPs = wallHolder.GetComponentsInChildren<ParticleSystem>(true);
        foreach (ParticleSystem ps in wallsPs)
        {
            ps.gameObject.SetActive(false);
        }
    }

    #region Absorb
    public void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        Vector3 impactAngle = (absorbPoint - transform.position) + Vector3.up;

        rigidBody.isKinematic = false;

        rigidBody.AddForce(Vector3.up * 2, ForceMode.Impulse);
        rigidBody.AddTorque(Vector3.forward, ForceMode.Impulse);

        // Moving to the Effects layer changes which physics layers the ball interacts with once it
        // falls.
        gameObject.layer = LayerMask.NameToLayer("Effects");
        animator.Play("Disconnect");

        didDetach = true;

        // Saving the flag makes OnSyncerReady restore the detached state on a later load.
        syncer.SetFlagValue("Did Detach", 1);
        onDetachEvent.Invoke();
    }
    public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        return;
    }
    public void OnAbsorbTargeted(bool isTargeted)
    {
    }
    public void AbsorbInit()
    {
        Character_CustomModule_Player_Absorb.instance.AbsorbInit(this);
    }

    #endregion

    public void TakeHit(HitParameters hitParameters)
    {
        if (didDetach)
            return;

        // Since lastHitTime starts at 0, hits in the first 2 seconds of play are ignored. Hits at
        // t=3 and t=4.5 give one event; the next can come after t=5.
        if (Time.time - lastHitTime < 2)
            return;
        lastHitTime = Time.time;
        // The event is raised one unit above the ball and passes no source character.
        CombatHandler.AreaEvent(transform.position + Vector3.up, explosionAreaEvent, null);
    }

    public void TakeHeal(float healAmount)
    {
        return;
    }

    public void Kill()
    {
        return;
    }
}
