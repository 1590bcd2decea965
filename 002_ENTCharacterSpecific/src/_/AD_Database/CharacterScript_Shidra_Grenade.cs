using System.Collections;
using UnityEngine;

// Controls projectile.
// Types of Shidra grenades: Pullable and Unpullable, those are decided in method Activate
public class CharacterScript_Shidra_Grenade : MonoBehaviour, IAbsorbable
{
    [SerializeField] Data_AnimationEvent_Area area_red;
    [SerializeField] Data_AnimationEvent_Area area_yellow;

    [Space]

    [SerializeField] Transform isPullableCarrier;
    [SerializeField] Transform isNotPullableCarrier;

    [Space]

    [SerializeField] GameObject lingeringFireGameObject;
    [SerializeField] float bossDamage = 280;
    [SerializeField] float lingeringFireLifetime = 10;

    [Space]

    [SerializeField] Rigidbody rigidBody;
    [SerializeField] Animator rotationAnimator;
    [SerializeField] Animator deviceAnimator;

    bool isActive;

    [SerializeField] GameObject onAbsorbableTargetableGraphic;
    [SerializeField] float pullableRadius = 0.5f;
    bool canAbsorb = true;

    CharacterHandler bossCharacter;
    bool grenadeType;   // true if pullable, false if unpullable

    // Start() will execute after all components have Awake()'ed
    // Unless you do some calculations, order of Awake()s: 
    // Component's in the same gameObject (same load). 
    // The rest
    void Awake()
    {
        isNotPullableCarrier.gameObject.SetActive(false);
        isPullableCarrier.gameObject.SetActive(false);
    }
    void Start()
    {
        AbsorbInit();
        rigidBody.isKinematic = true;
        bossCharacter = CharacterScript_Shidra.instance.getCharacterHandler;
    }

    #region IAbsorbable

    public bool IsAbsorbEnabled => canAbsorb && isActive;   // If you can absorb it and it has been thrown
    public bool IsAbsorbProtected => false;

    public float GetAbsorbableRadius { get { return pullableRadius; } }
    public AbsorbableLockedDirection GetAbsorbableLockedDirection { get { return AbsorbableLockedDirection.None; } }
    public float GetAbsorbableLockedAngle { get { return 45.0f; } }
    public int GetAbsorbablePriority { get { return 5; } }

    public float AbsorbableEmissionMultiplier { get; set; }
    public Vector3 GetAbsorbableMarkerOffset { get { return Vector3.zero; } }
    public Transform GetAbsorbableTransform => transform;
    public Material GetAbsorbableMaterial => null;
    public GameObject[] GetAbsorbableAdditionals => null;
    public GameObject OnAbsorbableTargetableGraphic { get { return onAbsorbableTargetableGraphic; } }
    public MarkerType GetMarkerType => MarkerType.Default;
    // Initializes absorb stuff
    public void AbsorbInit()
    {
        Character_CustomModule_Player_Absorb.instance.AbsorbInit(this);
    }
    // What happens when you pull or get absorbed by it
    public void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        StartCoroutine(HandlePull(absorber));
    }
    IEnumerator HandlePull(CharacterHandler absorber)
    {
        canAbsorb = false;
        rigidBody.isKinematic = true;
        rotationAnimator.Play("Rotate");
        var bossHeadPosition = bossCharacter.GetGraphicSocket("Head Socket").getSocketTransform.position;

        Vector3 targetPosition;
        bool pullTowardsBoss;

        if (Mathf.Abs(absorber.transform.position.x - bossHeadPosition.x) < Mathf.Abs(transform.position.x - bossHeadPosition.x))
        {
            targetPosition = bossHeadPosition + new Vector3(0.0f, -1.0f, -2.0f);
            pullTowardsBoss = true;
        }
        else
        {
            targetPosition = absorber.transform.position + new Vector3(15 * (absorber.transform.position.x > bossCharacter.transform.position.x ? 1 : -1), 10.0f);
            pullTowardsBoss = false;
        }

        while (Vector3.Distance(transform.position, targetPosition) > 0.3f)
        {
            transform.position = Vector3.MoveTowards(transform.position, targetPosition,
                25 * Time.deltaTime);
            yield return null;
        }

        Character_CustomModule_PlayerController.playerCharacter.SetProtection(0.5f, false, true);

        if (pullTowardsBoss)
            Explode(true);
        else
            Destroy(gameObject);
    }
    //What happens when you target it with the mouse
    public void OnAbsorbTargeted(bool isTargeted)
    {
        // Currently does nothing
    }
    // What happens when the player protects the absorb
    public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint)  // For exemple, if the absorbable explodes 
    {
        // Currently does nothing
    }
    #endregion
    // Gets called by CharacterScript_Shidra, makes the projectile ready to be thrown and makes it detectable/undetectable (For pulling)
    public void Activate(bool isPullable)
    {
        canAbsorb = isPullable;
        grenadeType = isPullable;
        isPullableCarrier.gameObject.SetActive(canAbsorb);
        isNotPullableCarrier.gameObject.SetActive(!canAbsorb);
    }
    // Throws it
    public void Throw(Vector3 throwVelocity)
    {
        isActive = true;
        rigidBody.isKinematic = false;
        rigidBody.AddForce(throwVelocity, ForceMode.Impulse); // This strategy has a bit of inertia, it's better to use velocity after 
        transform.parent = EffectHandler.instance.getProjectilesCarrier;
        rotationAnimator.Play("Rotate");
    }
    // Explodes on contact
    void OnCollisionEnter(Collision col)
    {
        Explode(false);
    }
    // Does damage according to which grenade this is
    void Explode(bool onBoss)
    {
        CombatHandler.AreaEvent(transform.position, grenadeType ? area_yellow : area_red);
        if (onBoss)
        {
            this.HitCharacter(CharacterScript_Shidra.instance.getCharacterHandler, new HitParameters(
                new HitParametersConstructorArg(HitParametersConstructorEnum.damageAmount, bossDamage)));
            CharacterScript_Shidra.instance.TakeBossStagger();
        }
        else if(!grenadeType)
        {
            var position = Vector3.zero;
            RaycastHit hit;
            if (Physics.Raycast(transform.position + Vector3.up, Vector3.down, out hit, 3.0f, GlobalParameters.instance.getAllGroundMask))
            {
                position =  hit.point;
            }
            if (position != Vector3.zero)
            {
                lingeringFireGameObject.SetActive(true);
                lingeringFireGameObject.transform.parent = EffectHandler.instance.getProjectilesCarrier;
                lingeringFireGameObject.transform.position = position;
                lingeringFireGameObject.transform.eulerAngles = Vector3.zero;
                Destroy(lingeringFireGameObject, lingeringFireLifetime);
            }
        }
        Destroy(gameObject);
    }
    // Gets called by CharacterScript_Shidra. Makes the object do it's 'preparing' animation on it's own creator
    public void Prepare()
    {
        deviceAnimator.Play("Prepare");
    }
}
