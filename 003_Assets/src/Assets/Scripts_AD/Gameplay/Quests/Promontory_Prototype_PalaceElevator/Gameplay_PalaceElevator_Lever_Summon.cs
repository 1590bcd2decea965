/*
 * Pull lever registered with the player's absorb system at Start. A pull unlocks the blockers of
 * its floor, summons the elevator to floorIndex, fires onPullEvent and starts a cooldown.
 * IsAbsorbEnabled combines that cooldown with the elevator being idle on another floor, and Update
 * switches the particles and graphics only when that answer changes.
 */
using UnityEngine;
using UnityEngine.Events;

public class Gameplay_PalaceElevator_Lever_Summon : MonoBehaviour, IAbsorbable
{
    [SerializeField]
    int floorIndex;
    [SerializeField]
    Gameplay_PalaceElevatorHandler controlHandler;
    [SerializeField]
    GameObject onAbsorbableTargetableGraphic;
    [SerializeField]
    ParticleSystem ps_onPullable;
    [SerializeField]
    GameObject onPullableGraphic;
    [SerializeField]
    GameObject onNonPullableGraphic;

    [Space(20)]

    [SerializeField]
    UnityEvent onPullEvent;

    Animator leverAnimator;

    #region Init
    void Start()
    {
        AbsorbInit();
        leverAnimator = GetComponent<Animator>();
    }

    /// <summary>
    /// Starting at -4 makes the lever pullable once Time.time reaches 1, given the five-second
    /// cooldown.
    /// </summary>
    float lastPullTime = -4f;
    private void Update()
    {
        // The particle's playing state records what was shown last, so the graphics are toggled
        // only when it changes.
        if (!ps_onPullable.isPlaying && IsAbsorbEnabled)
        {
            ps_onPullable.Play();
            onPullableGraphic.SetActive(true);
            onNonPullableGraphic.SetActive(false);
        }
        else if (ps_onPullable.isPlaying && !IsAbsorbEnabled)
        {
            ps_onPullable.Stop();
            onPullableGraphic.SetActive(false);
            onNonPullableGraphic.SetActive(true);
        }
    }
    #endregion

    #region Absorb
    public bool IsAbsorbEnabled
    {
        get
        {
            // Blocks pulls for five seconds after lastPullTime. With no handler only this cooldown
            // applies; otherwise the car must also be idle and on another floor.
            if (Time.time - lastPullTime < 5f)
                return false;

            if (controlHandler == null)
                return true;
            return !controlHandler.getIsMoving && controlHandler.currentFloor != floorIndex;
        }
    }
    public bool IsAbsorbProtected { get { return false; } }

    public float GetAbsorbableRadius { get { return 1f; } }
    public AbsorbableLockedDirection GetAbsorbableLockedDirection { get { return AbsorbableLockedDirection.None; } }
    public float GetAbsorbableLockedAngle { get { return 0; } }
    public int GetAbsorbablePriority { get { return 5; } }

    public float AbsorbableEmissionMultiplier { get; set; }

    public Vector3 GetAbsorbableMarkerOffset { get { return Vector3.zero; } }
    public Transform GetAbsorbableTransform { get { return transform; } }

    public Material GetAbsorbableMaterial { get { return null; } }
    public GameObject[] GetAbsorbableAdditionals { get { return null; } }

    public GameObject OnAbsorbableTargetableGraphic { get { return onAbsorbableTargetableGraphic; } }
    public MarkerType GetMarkerType { get { return MarkerType.Graphical; } }

    public void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        // Restarts the Activate state from its first frame even if it is already playing.
        leverAnimator.Play("Activate", 0, 0f);

        if (controlHandler != null)
        {
            // Unlocks the floor before summoning, so its flags are set by the time the elevator is
            // ordered there.
            controlHandler.OpenFloorBlockers(floorIndex);
            controlHandler.SummonOrder(floorIndex);
        }

        onPullEvent.Invoke();
        lastPullTime = Time.time;
    }

    public void TemporarilyBlockPulling()
    {
        // Pushes lastPullTime two seconds into the future, so with the five-second cooldown
        // pulling stays blocked for seven seconds from now.
        lastPullTime = Time.time + 2f;
    }

    public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint) { }
    public void OnAbsorbTargeted(bool isTargeted) { }


    public void AbsorbInit() { Character_CustomModule_Player_Absorb.instance.AbsorbInit(this); }
    #endregion
}
