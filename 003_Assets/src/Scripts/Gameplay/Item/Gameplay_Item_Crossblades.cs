/*
 * Gives the owner a timed parry window. Activate registers a pre-hit listener for
 * crossbladesParryLength seconds. The first parriable hit in that window plays an effect, runs the
 * parry action, staggers the attacker, marks the hit with a Recoil note and grants a second of
 * protection. didRegisterDelegate tracks whether the listener is still attached so OnDisable can
 * detach it.
 */
using System.Collections;
using UnityEngine;

public class Gameplay_Item_Crossblades : MonoBehaviour
{
    [SerializeField] private Data_Character_Action parryAction;
    [SerializeField] private Profile_CombatEffect parryCEP;
    [SerializeField] private float crossbladesParryLength = 0.5f;

    private WeaponGraphicHandler graphicHandler;
    private CharacterHandler owner;
    private bool didRegisterDelegate;

    private void Start()
    {
        graphicHandler = GetComponent<WeaponGraphicHandler>();
        StartCoroutine(Init());
    }
    private IEnumerator Init()
    {
        while (graphicHandler.getCharacterHandler == null)
            yield return null;

        owner = graphicHandler.getCharacterHandler;
    }
    private void OnDisable()
    {
        if (didRegisterDelegate)
            owner.getDelegates.delegate_combat_preHitTaken_preNotes -= OnPrehit;
    }

    public void Activate()
    {
        StartCoroutine(HandleCrossbladesParry());
    }
    private IEnumerator HandleCrossbladesParry()
    {       
        owner.getDelegates.delegate_combat_preHitTaken_preNotes += OnPrehit;
        didRegisterDelegate = true;

        yield return new WaitForSeconds(crossbladesParryLength);

        // Removing a handler that OnPrehit already removed is a no-op for C# delegates, so this
        // line is harmless after a parry.
        owner.getDelegates.delegate_combat_preHitTaken_preNotes -= OnPrehit;
        didRegisterDelegate = false;
    }
    private void OnPrehit(HitParameters hitParams)
    {
        if (!owner.getCombatHandler.CanParryAttack(hitParams))
            return;

        // Unregistering here limits each activation to one parry, even if more hits land inside
        // the window.
        owner.getDelegates.delegate_combat_preHitTaken_preNotes -= OnPrehit;
        didRegisterDelegate = false;

        parryCEP.PlayAtPlayer();
        owner.ExecuteAction(parryAction, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction);

        if (hitParams.hitter)
            hitParams.hitter.getCombatHandler.TakePoiseDamage(100f, Vector3.zero, owner.getFacingDirection);
        hitParams.hitNotes.Add("Recoil");

        owner.SetProtection(1f, false, true, false);
    }
}
