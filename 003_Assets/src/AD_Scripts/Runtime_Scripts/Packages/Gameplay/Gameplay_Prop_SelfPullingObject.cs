/*
 * Absorbable prop that, instead of being absorbed, pulls the player to itself. It registers with
 * the absorb module on Start, then OnAbsorb asks that module to pull the character to its position
 * plus pullOffset and fires delegate_onPull; a single-use prop turns itself off after the first
 * pull.
 */
using UnityEngine;

public class Gameplay_Prop_SelfPullingObject : MonoBehaviour, IAbsorbable
{
    [SerializeField] private bool startsActive = true;
    [SerializeField] private bool singleUse = true;
    [SerializeField, Tooltip("Offset from this object's position that the player is pulled to.")] private Vector3 pullOffset;
    [SerializeField] private float absorbableRadius = 0.5f;
    [SerializeField] private int pullPriority = 5;
    [SerializeField] private MarkerType markerType = MarkerType.Graphical;
    [SerializeField] private GameObject onAbsorbableTargetableGraphic;

    public Delegate_Simple delegate_onPull;

    public bool IsAbsorbEnabled { get; set; }
    public bool IsAbsorbProtected => false;
    public float GetAbsorbableRadius => absorbableRadius;
    public AbsorbableLockedDirection GetAbsorbableLockedDirection => AbsorbableLockedDirection.None;
    public float GetAbsorbableLockedAngle => 0;
    public int GetAbsorbablePriority => pullPriority;
    public float AbsorbableEmissionMultiplier { get; set; }
    /// <summary>
    /// The marker offset and the pull target share pullOffset, so the marker sits where the player
    /// lands.
    /// </summary>
    public Vector3 GetAbsorbableMarkerOffset => pullOffset;
    public Transform GetAbsorbableTransform => transform;
    public GameObject OnAbsorbableTargetableGraphic => onAbsorbableTargetableGraphic;
    public MarkerType GetMarkerType => markerType;

    private void Start()
    {
        // Set before registering, so the state is already in place when registration runs.
        IsAbsorbEnabled = startsActive;
        Character_CustomModule_Player_Absorb.instance.AbsorbInit(this);
    }

    public void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        Character_CustomModule_Player_Absorb.instance.PullCharacterToPosition(transform.position + pullOffset, true);
        if (singleUse)
        {
            IsAbsorbEnabled = false;
        }
        delegate_onPull?.Invoke();
    }

    public void OnAbsorbTargeted(bool isTargeted)
    {
    }

    public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
    }
}
