/*
 * Gives a character a shield that intercepts hits before they land. Start waits in a coroutine
 * until the graphic handler reports it has initialised, then subscribes to the owner's pre-hit and
 * death delegates, and to parry damage when set to break on parry. OnDestroy unsubscribes only if
 * that setup finished. Each hit the shield handles gets a "Recoil" note, or "Cancel Hit" once
 * damage uses up the shield's points. DestroyShield runs once: it unsubscribes, flings the shield
 * rigidbody away, and plays the break action, weapon phase and combat effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(CharacterGraphicHandler))]
public class CharacterScript_ShieldedCharacter : MonoBehaviour
{
	[SerializeField] private Data_Character_Action actionOnBlock = null;
	[SerializeField]
	[Tooltip("Action to play if an attack was blocked from above.")]
	private Data_Character_Action actionOnBlock_downwardAngle = null;
	/// <summary>
	/// Parry breaks the shield on parry damage taken, Damage subtracts each hit's power from
	/// shieldHitPoints, and None leaves only death or an outside DestroyShield call to break it.
	/// </summary>
	[SerializeField] private BreaksOn breaksOn = BreaksOn.None;
	[Space]
	[SerializeField] private Data_Character_Action actionOnShieldBreak = null;
	[SerializeField]
	[Tooltip("New weapon state to set after the shield breaks. Leave -1 for no change.")]
	private int onBreakSetWeaponPhase = -1;
	[SerializeField]
	[Tooltip("Combat effect profile played on shield break.")]
	private Profile_CombatEffect onBreakCEP = null;
	[Space]
	[SerializeField] private float shieldHitPoints = 100f;
	[SerializeField] private Rigidbody shield = null;
	[SerializeField] private Vector3 forceOnDestroy = Vector3.zero;
	[SerializeField] private Vector3 torqueOnDestroy = Vector3.zero;

	private CharacterHandler owner;
	private CharacterGraphicHandler graphicHandler;
	private bool didInit;

	private bool didDestroyShield;



	private void Start()
	{
		graphicHandler = GetComponent<CharacterGraphicHandler>();
		StartCoroutine(Setup());
	}

	private IEnumerator Setup()
	{
		while (!graphicHandler.getDidInit) yield return null;

		owner = graphicHandler.getCharacterHandler;
		ToggleFunctionality(true);
		didInit = true;
	}

	private void OnDestroy()
	{
		if (didInit) ToggleFunctionality(false);
	}

	private void OnParryTaken(float damageAmount)
	{
		DestroyShield();
	}

	private void OnDeath(CharacterHandler character)
	{
		DestroyShield();
	}

	/// <summary>
	/// Toggle functionality of the shield breaking effects and mechanics.
	/// </summary>
	/// <param name="enabled"></param>
	private void ToggleFunctionality(bool enabled)
	{
		if (enabled)
		{
			owner.getDelegates.delegate_combat_preHitTaken_preNotes += PreHitTaken_PreNotes;
			owner.getDelegates.delegate_onDeath += OnDeath;

			if (breaksOn == BreaksOn.Parry) owner.getDelegates.delegate_onParryDamageTaken += OnParryTaken;
		}
		else
		{
			graphicHandler.getCharacterHandler.getDelegates.delegate_combat_preHitTaken_preNotes -= PreHitTaken_PreNotes;
			owner.getDelegates.delegate_onParryDamageTaken -= OnParryTaken;
			owner.getDelegates.delegate_onDeath -= OnDeath;
		}
	}

	/// <summary>
	/// Class is subscribed to some character's delegate. Will handle incoming attacks and test if the shield blocks them.
	/// </summary>
	/// <param name="hitParams"></param>
	private void PreHitTaken_PreNotes(HitParameters hitParams)
	{
		// A hit with no hitter skips the facing test and is always handled; a hitter the owner is
		// not facing returns early with no note added.
		if (hitParams.hitter != null)
		if (!owner.IsFacingTowardsPoint(hitParams.hitter.transform.position)) return;

		bool negateHit = true;

		if (actionOnBlock != null || actionOnBlock_downwardAngle!=null)
		{
			owner.getAiController.FinishCurrentIntention(false);

			Data_Character_Action temp = actionOnBlock;

			// The downward action wins only for a negative vertical hit angle, so an angle of
			// (0.5, -0.3) picks it and (0.5, 0.2) keeps actionOnBlock.
			if (actionOnBlock_downwardAngle != null && hitParams.hitAngle.y < 0) temp = actionOnBlock_downwardAngle;

			owner.ExecuteAction(temp, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction);
		}

		if (breaksOn == BreaksOn.Damage)
		{
			// With 100 points, two hits of 60 leave 40 and add "Recoil", then reach -20, which
			// breaks the shield and adds "Cancel Hit".
			shieldHitPoints -= hitParams.hitPower;

			if (shieldHitPoints <= 0) // If the shield was destroyed, attack goes through
			{
				DestroyShield();
				negateHit = false;
			}
		}

		if (negateHit) hitParams.hitNotes.Add("Recoil");
		else hitParams.hitNotes.Add("Cancel Hit");
	}

	/// <summary>
	/// Destroy the shield of this character. will propell the shield object onwards. Will play an action detailed in this character's data. 
	/// </summary>
	public void DestroyShield()
	{
		if (didDestroyShield) return;
		// Setting the flag first keeps a later death or parry from repeating the break.
		didDestroyShield = true;

		// Unsubscribing here stops later hits from being intercepted; the second removal in
		// OnDestroy is a no-op for handlers already removed.
		ToggleFunctionality(false);

		// If a shield exists
		if (shield != null)
		{
			shield.transform.parent = EffectHandler.instance.transform;
			shield.isKinematic = false;

			// Only the x component is scaled by the owner's facing direction.
			shield.AddForce(new Vector3(forceOnDestroy.x * owner.getFacingDirection, forceOnDestroy.y, forceOnDestroy.z), ForceMode.Impulse);
			shield.AddTorque(torqueOnDestroy, ForceMode.Impulse);

			// The shield was reparented to the effect handler, away from the character, and is
			// removed after five seconds.
			Destroy(shield.gameObject, 5f);
		}


		if (actionOnShieldBreak != null)
		{
			owner.getAiController.FinishCurrentIntention(false);

			owner.ExecuteAction(actionOnShieldBreak, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction);
		}

		if (onBreakSetWeaponPhase != -1) owner.getCharacterAnimator.SetFloat("Weapon Phase", onBreakSetWeaponPhase);

		// Falls back to the character's own position when there is no shield rigidbody.
		if (onBreakCEP != null) EffectHandler.instance.PlayCombatEffect(onBreakCEP, shield != null ? shield.transform.position : transform.position, null, owner.getFacingDirection);
	}

	private enum BreaksOn { None, Parry, Damage }
}
