/*
 * Acts as a breakable shield on one arm of a character that can also guard a separate character,
 * amal, by adding a side-specific recoil note to amal's base hitable point. Start disables the
 * colliders and launches Setup, which waits for both characters to initialise before finding that
 * point and hooking the owner's graphic events. Init must then be called with the shield's own
 * hitable point, and until then Update does nothing. Player hits from the correct side lower
 * hitPoints until Kill hides the shield and ends any protection.
 */
using System.Collections;
using UnityEngine;

public class CharacterScript_AmalCreatureArm_Shield : MonoBehaviour, IHitable
{
    private enum Side
    {
        Right,
        Left
    }

    [SerializeField] private Side side;
    [Space] [SerializeField] private Collider[] shieldColliders;
    [SerializeField] private Renderer shieldRenderer;
    [SerializeField] private float hitPoints = 300.0f;
    [SerializeField] private string onDeathEffectName = "Bloody Hell";
    [SerializeField] private CharacterHandler amal;
    [SerializeField] private Data_AIBehaviour_Intention_TogglePractical sleepIntention;
    [SerializeField] private Data_AnimationEvent_Simple disableShieldEvent;

    private CharacterHandler owner;
    private GameObject shieldGameObject;
    private Gameplay_HitablePoint protectedHitable;
    private Coroutine protectionTimerCoroutine;
    private Animator characterAnimator;
    /// <summary>
    /// Mirrors the last value given to ToggleShieldColliders, so Update toggles only when the
    /// animator value crosses 0.5.
    /// </summary>
    private bool shieldCollidersEnabled = true;
    private bool isProtecting;
    private bool didInit;
    
    public Transform GetHitableTransform { get { return transform; }}

    void Start()
    {
        owner = GetComponent<CharacterHandler>();
        ToggleShieldColliders(false);
        StartCoroutine(Setup());
    }

    private IEnumerator Setup()
    {
        while (owner.getCharacterAnimator == null || !owner.didInit) yield return null;
        characterAnimator = owner.getCharacterAnimator;

        while (!amal.didInit || amal.getGraphicHandler == null) yield return null;
        foreach (Gameplay_HitablePoint _hPoint in amal.getGraphicHandler.gameObject.GetComponentsInChildren<Gameplay_HitablePoint>())
        {
            // Only the first child named exactly this is used. If none matches, protectedHitable
            // stays null and StartProtectingAmal returns early.
            if (_hPoint.transform.name == "Hitable Point Base")
            {
                protectedHitable = _hPoint;
                break;
            }
        }
        
        owner.getGraphicHandler.AddFlashableRenderer(shieldRenderer);
        owner.getGraphicHandler.delegate_onSimpleEvent += OnSimpleEvent;
    }

    void Update()
    {
        if (!didInit) return;
        // A value of exactly 0.5 changes nothing. For example, 0.7 turns the colliders on and 0.3
        // turns them off.
        float _enableShield = characterAnimator.GetFloat("Enable Shield");
        if (shieldCollidersEnabled && _enableShield < 0.5f) ToggleShieldColliders(false);
        else if (!shieldCollidersEnabled && _enableShield > 0.5f) ToggleShieldColliders(true);
    }

    private void OnSimpleEvent(Data_AnimationEvent_Simple se)
    {
        if (se == disableShieldEvent) StartCoroutine(DisableCollidersForTime());
    }

    IEnumerator DisableCollidersForTime()
    {
        // Sets the colliders directly for one second without changing shieldCollidersEnabled.
        foreach (var _c in shieldColliders) _c.enabled = false;
        yield return new WaitForSeconds(1);
        foreach (var _c in shieldColliders) _c.enabled = true;
    }

    private void ToggleShieldColliders(bool enabled)
    {
        shieldCollidersEnabled = enabled;
        foreach (var _c in shieldColliders) _c.enabled = enabled;
    }

    public void Init(Gameplay_HitablePoint shieldHitable)
    {
        shieldHitable.hitable = this;
        shieldGameObject = shieldHitable.gameObject;
        didInit = true;
    }

    public void TakeHit(HitParameters hitParameters)
    {
        // Hits from non-player hitters are ignored. A hit with no hitter skips both the side check
        // and the recoil and goes straight to damage.
        if (hitParameters.hitter != null && !hitParameters.hitter.getIsPlayer) return;
        if (hitParameters.hitter != null)
        {
            // Only hits from the shield's outward side count. A Left shield ignores hitters with a
            // greater x, and a Right shield ignores those with a smaller x. A hitter at equal x
            // passes.
            if (side == Side.Left && hitParameters.hitter.transform.position.x > transform.position.x ||
                side == Side.Right && hitParameters.hitter.transform.position.x < transform.position.x) return;
            
            hitParameters.hitter.getCombatHandler.TakeRecoil();
        }

        EffectHandler.instance.PlayHitEffect(hitParameters.hitPoint);
        // With the default 300 points, three hits of power 120 leave 180, then 60, then -60, and
        // the last one triggers Kill.
        hitPoints -= hitParameters.hitPower;
        
        if (hitPoints <= 0) Kill();
        else owner.getGraphicHandler.FlinchEffect(hitParameters.hitPoint, hitParameters.isHeavyHit);
    }

    public void TakeHeal(float healAmount)
    {
        
    }

    public void Kill()
    {
        owner.getGraphicHandler.GetComponent<CharacterEffects>().PlayEffectName(onDeathEffectName);
        shieldGameObject.SetActive(false);
        StopProtectingAmal();
    }


    private void ActionExecutedWhileProtecting(Data_Character_Action action)
    {
        StopProtectingAmal();
    }
    
    public void StartProtectingAmal(float duration)
    {
        if (protectedHitable == null) return;
        // Returning here stops the delegates and the note from being added twice, because
        // StopProtectingAmal removes only one of each.
        if (isProtecting) return;
        isProtecting = true;
        
        if (protectionTimerCoroutine != null) StopCoroutine(protectionTimerCoroutine);

        owner.getDelegates.delegate_onDeath += CharacterDied;
        owner.getDelegates.delegate_actionExecuted += ActionExecutedWhileProtecting;
        
        if (side == Side.Left) protectedHitable.hitParamsNotes.Add("Recoil If Left");
        else protectedHitable.hitParamsNotes.Add("Recoil If Right");

        // A duration of -1 starts no timer. Protection then lasts until the owner dies, executes
        // an action, the shield is killed, or StopProtectingAmal is called.
        if (duration != -1) protectionTimerCoroutine = StartCoroutine(ProtectionTimerCoroutine(duration));
    }
    
    private void CharacterDied(CharacterHandler character)
    {
        StopProtectingAmal();
    }

    public void StopProtectingAmal()
    {
        // This guard makes every call after the first one a no-op, whether it comes from the
        // timer, a death, an action or Kill.
        if (!isProtecting) return;
        isProtecting = false;

        owner.getDelegates.delegate_onDeath -= CharacterDied;
        owner.getDelegates.delegate_actionExecuted -= ActionExecutedWhileProtecting;
        
        if (protectionTimerCoroutine != null) StopCoroutine(protectionTimerCoroutine);
        protectionTimerCoroutine = null;

        if (side == Side.Left) protectedHitable.hitParamsNotes.Remove("Recoil If Left");
        else protectedHitable.hitParamsNotes.Remove("Recoil If Right");
    }

    IEnumerator ProtectionTimerCoroutine(float duration)
    {
        yield return new WaitForSeconds(duration);
        StopProtectingAmal();
        protectionTimerCoroutine = null;
    }
}
