/*
 * Places a short-lived echo at the player's position on each forward dash when either of two
 * talents is owned, and makes it a hit target: while its collider is on, a hit routed through
 * TakeHit into Trigger restores stamina, damages the hitter, or both. Init waits for the player
 * character, then subscribes OnDash to the dash handler. Activate arms the collider and starts a
 * coroutine that disarms it once activeUntilTime passes. Trigger consumes the echo by setting
 * activeUntilTime to -1, which blocks repeat triggers and lets the disarm coroutine finish on its
 * next frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Gameplay_Talent_ClawhoundEcho : MonoBehaviour, IHitable
{
	/// <summary>
	/// Set in Start to the most recently started instance, so other code can reach the echo through
	/// it.
	/// </summary>
	public static Gameplay_Talent_ClawhoundEcho instance;
	/// <summary>
	/// End of the current trigger window in Time.time seconds, or -1 after a trigger so the window
	/// is closed.
	/// </summary>
	private float activeUntilTime;

	[SerializeField] private float echoDuration = 0.5f;

	[Space]
	[SerializeField]
	private Data_Talent talent_clawhound;
	private CharacterHandler playerCharacter;

	[SerializeField] private ParticleSystem echoPse;
	[SerializeField] private ParticleSystem triggerPse_onSelf;
	[SerializeField] private ParticleSystem triggerPse_onPlayer;

	[Space]
	[SerializeField] private Data_Talent talent_damagingEcho;
	/// <summary>
	/// Reused across triggers and cleared before each hit, so notes from an earlier weak point
	/// never carry over.
	/// </summary>
	private List<string> hitNotes = new List<string>();
	[SerializeField] private ParticleSystem pse_damagingEcho;
	[SerializeField] private ParticleSystem triggerPse_damagingEcho_onSelf;

	[Space]
	[SerializeField] private Profile_SoundEffect sep_Damage;
	[SerializeField] private Profile_SoundEffect sep_Force;


	private Collider col;
	/// <summary>
	/// Non-null only while DisableColliderDelay runs, which keeps a single disarm coroutine alive
	/// across overlapping dashes.
	/// </summary>
	private Coroutine colDisabledRoutine;

	private bool staminaEchoActive;
	private bool damagingEchoActive;

	public Data_Talent getTalent_damagingEcho { get { return talent_damagingEcho; } }

	public Transform GetHitableTransform { get { return transform; } }

	void Start()
	{
		instance = this;
		col = GetComponent<Collider>();
		// The collider starts off so the echo can't be hit before the first Activate.
		col.enabled = false;

		StartCoroutine(Init());
	}

	private IEnumerator Init()
	{
		// Polls once per frame because the player character may appear after this object starts.
		while (Character_CustomModule_PlayerController.playerCharacter == null)
		{
			yield return null;
		}

		playerCharacter = Character_CustomModule_PlayerController.playerCharacter;

		// The on-player effect is moved under the player's graphic carrier, one unit above its
		// origin, so it follows the player; because it is no longer a child here, OnDestroy
		// destroys it separately.
		triggerPse_onPlayer.transform.parent = playerCharacter.getGraphicCarrier;
		triggerPse_onPlayer.transform.localPosition = Vector3.up;

		playerCharacter.getDashHandler.delegate_OnDashStart += OnDash;
	}

	private void OnDestroy()
	{
		if (triggerPse_onPlayer != null)
		{
			Destroy(triggerPse_onPlayer.gameObject);
		}

		playerCharacter.getDashHandler.delegate_OnDashStart -= OnDash;
	}

	private void OnDash(bool forward)
	{
		// Backward dashes never create an echo.
		if (!forward)
		{
			return;
		}

		// Both talent flags are sampled at dash time and kept for Trigger, so a talent gained
		// mid-window doesn't change that echo.
		staminaEchoActive =
			PlayerData_Talents.instance.IsTalentAquired(talent_clawhound);
		damagingEchoActive = PlayerData_Talents.instance.IsTalentAquired(talent_damagingEcho);

		if (staminaEchoActive || damagingEchoActive)
		{
			Activate();
		}
	}

	private void Activate()
	{
		activeUntilTime = Time.time + echoDuration;
		transform.position = playerCharacter.transform.position;
		// Facing 1 gives 0 degrees of yaw, -1 gives 180, and any other value gives 90.
		transform.eulerAngles = Vector3.up * (playerCharacter.getFacingDirection == 1
			                     ? 0
			                     : playerCharacter.getFacingDirection == -1
				                     ? 180
				                     : 90);

		if (staminaEchoActive)
		{
			echoPse.Play();
		}

		if (damagingEchoActive)
		{
			pse_damagingEcho.Play();
		}

		col.enabled = true;

		// A second dash during the window only pushes activeUntilTime forward, and the running
		// coroutine reads the new value on its next check.
		if (colDisabledRoutine == null)
		{
			colDisabledRoutine = StartCoroutine(DisableColliderDelay());
		}
	}

	private IEnumerator DisableColliderDelay()
	{
		while (Time.time < activeUntilTime)
		{
			yield return null;
		}

		col.enabled = false;
		colDisabledRoutine = null;
	}

	private void Trigger(CharacterHandler hitter)
	{
		if (hitter == null || hitter.getGraphicHandler == null)
		{
			return;
		}

		// A hit that lands after the window has closed, but before the coroutine has switched the
		// collider off, is ignored.
		if (Time.time > activeUntilTime)
		{
			return;
		}

		// Closes the window at once, so later hits return above and the disarm coroutine exits on
		// its next frame.
		activeUntilTime = -1f;

		if (staminaEchoActive)
		{
			echoPse.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			triggerPse_onPlayer.Play();
			triggerPse_onSelf.Play();

			// Any negative stamina is added on top of the bonus: current -10, maximum 100 and rank
			// modifier 25 give 10 + 100 * 25 / 100 = 35.
			float newEnergy = 0;
			if (Character_CustomModule_PlayerAttributesHandler.instance.currentStaminaPoints < 0)
			{
				newEnergy = Character_CustomModule_PlayerAttributesHandler.instance.currentStaminaPoints * -1;
			}

			newEnergy += Character_CustomModule_PlayerAttributesHandler.instance.getMaximumStaminaPoints *
			             PlayerData_Talents.instance.GetCurrentTalentRankModifier(talent_clawhound) / 100;
			Character_CustomModule_PlayerAttributesHandler.instance.AdjustStamina(newEnergy);

			// Force audio play
			sep_Force.Play();
		}

		if (damagingEchoActive)
		{
			pse_damagingEcho.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			triggerPse_damagingEcho_onSelf.Play();

			float hitPower = getEchoDamage;

			hitNotes.Clear();

			if (hitter.getGraphicHandler.getWeakpoint != null && hitter.getGraphicHandler.getWeakpoint.gameObject.activeInHierarchy)
			{
				hitNotes.AddRange(hitter.getGraphicHandler.getWeakpoint.hitParamsNotes);
			}

			// Scaled by a multiplier that the talents handler computes for this particular hitter.
			hitPower *= Character_CustomModule_Player_TalentsHandler.instance.lanternBonusMEMultiplierAmount(hitter);

			hitter.TakeHit(new HitParameters(
				               new HitParametersConstructorArg(HitParametersConstructorEnum.HitPower, hitPower),
				               new HitParametersConstructorArg(HitParametersConstructorEnum.HitNotes, hitNotes),
				               new HitParametersConstructorArg(HitParametersConstructorEnum.StaggerPower, 1f),
				               new HitParametersConstructorArg(HitParametersConstructorEnum.Hitter, playerCharacter)));

			// Damage audio play
			sep_Damage.Play();
		}

		Gameplay_Cinematic_Kill.instance.CombatSlowMotion(Gameplay_Cinematic_Kill.SlowMotionType.DashEchoTrigger);

		ControllerVibrationHandler.instance.VibrateControllerPreset(ControllerVibrationHandler.VibrationPresetEnum.Player_DashEchoHit);

		// Disarms right away; the coroutine then clears colDisabledRoutine on its next frame.
		col.enabled = false;
	}

	/// <summary>
	/// The talent rank picks an (x, y) pair: base damage x, plus y times the Intensity attribute's
	/// modifier at the player's rank, then raised by the player's AllDamageDone percent. With x 10,
	/// y 2, modifier 5 and 50 percent, the result is (10 + 5 * 2) * 1.5 = 30.
	/// </summary>
	public float getEchoDamage
	{
		get
		{
			int rank = PlayerData_Talents.instance.GetTalentRank(talent_damagingEcho);
			Data_Attribute resonanceAttr =
				GlobalParameters.instance.getReferences.GetAttributeData(GlobalParameters.References.AttributeEnum
					.Intensity);
			return (Character_CustomModule_Player_TalentsHandler.instance.getDamageAmounts_damagingEcho[rank].x +
			        resonanceAttr.GetModifierValue(PlayerData_Attributes.instance.GetAttributeRank(resonanceAttr)) *
			        Character_CustomModule_Player_TalentsHandler.instance.getDamageAmounts_damagingEcho[rank].y) *
			       (1f + Character_CustomModule_PlayerController.playerCharacter.getModifierHandler.GetModifierValue(
				        CharacterModifierHandler.ModifierStatType.AllDamageDone) / 100f);
		}
	}

	#region IHitable Implementation

	public void Kill()
	{
	}

	public void TakeHeal(float healAmount)
	{
	}

	/// <summary>
	/// The only IHitable member here with a body: every hit forwards its hitter to Trigger.
	/// </summary>
	public void TakeHit(HitParameters hitParameters)
	{
		Trigger(hitParameters.hitter);
	}

	#endregion
}
