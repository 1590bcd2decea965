/*
 * Drives the player's HUD: hit point and stamina bars with a trailing damage segment, a three-ring
 * breath meter, an ardor counter with progress particles, a predicted-heal overlay and several
 * indicators. Start places the dash marker and hooks overlay redraws to HP bar changes, then a
 * coroutine waits for the player controller before subscribing to stamina failures and setting up
 * ardor. SetTargetCharacter, called from elsewhere, subscribes the HP, stamina and breath events
 * and draws their starting values. Each frame, Update shrinks every Bar's trailing segment, eases
 * the breath rings toward their target and refreshes test-mode coordinates.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class UI_PlayerHud : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the most recently awakened HUD is the one other code reaches.
	/// </summary>
	public static UI_PlayerHud instance;
	/// <summary>
	/// Index 0 is treated as the hit point bar and index 1 as the stamina bar throughout this
	/// class.
	/// </summary>
	[SerializeField] private Bar[] guiBars;

#region Breath Bar
	[Space]
	[SerializeField] private Image breath_innerMeter;
	[SerializeField] private Image breath_outerMeter;
	[SerializeField] private Image breath_outerMeter2;
	[SerializeField] private Image breath_outerMeter_locked;
	[SerializeField] private Image breath_outerMeter2_locked;
	[SerializeField] private Sprite breath_graphic_inner_partial;
	[SerializeField] private Sprite breath_graphic_inner_full;
	[SerializeField] private Sprite breath_graphic_outer_partial;
	[SerializeField] private Sprite breath_graphic_outer_full;
	[SerializeField] private Sprite breath_graphic_outer2_partial;
	[SerializeField] private Sprite breath_graphic_outer2_full;
	[SerializeField] private ParticleSystem breath_ps_inner_onFull;
	[SerializeField] private ParticleSystem breath_ps_outer_onFull;
	[SerializeField] private ParticleSystem breath_ps_outer2_onFull;
	[SerializeField] private ParticleSystem ps_Fill_Inner;
	[SerializeField] private ParticleSystem ps_Fill_Outer;
	[Space]
	[SerializeField] private Animator healFlash_bar;
	[SerializeField] private Animator healFlash_hud;
#endregion

#region StatusIndicators
	[SerializeField] private RectTransform dashRequirementIndicator;
	[SerializeField] private Transform isInvincibleIndicator;
	[SerializeField] private Transform extraPowerIndicator;
	[SerializeField] private GameObject playerCoordsCarrier;
	[SerializeField] private TextMeshProUGUI playerCoordsText;
#endregion

#region AnimationControllers
	[SerializeField] private Animator youDiedMessageAnimator;
	[SerializeField] private Animator lowHpWarningAnimator;
	[SerializeField] private Animator[] barAnimators;
	[SerializeField] private RectTransform predictedHpBarFill;
#endregion

#region Ardor status
	[Space]
	[SerializeField] private Data_Talent ardorTalentRequired;
	[SerializeField] private GameObject ardorCarrier;
	[SerializeField] private TextMeshProUGUI ardor_countText;
	[SerializeField] private TextMeshProUGUI ardor_gainText;
	[SerializeField] private Animator ardor_gainAnim;
	[SerializeField] private ParticleSystem[] ardor_progressParticles;
	[SerializeField] private ParticleSystem ardor_progressFinalParticle;
	[SerializeField] private Color ardor_color_full;
	[SerializeField] private Color ardor_color_partial;
	[SerializeField] private Color ardor_fillColor_positive;
	[SerializeField] private Color ardor_fillColor_negative;
#endregion

#region SFX
	[Space]
	[SerializeField] private Profile_SoundEffect sep_onBreathFull;
#endregion


	/// <summary>
	/// Pending heals by source name, summed into the overlay; a zero amount is removed rather than
	/// stored.
	/// </summary>
	private Dictionary<string, float> predictedHeals = new Dictionary<string, float>();

	private float lastArdorChangeTime;
	/// <summary>
	/// Whole ardor value last shown, the baseline each change is measured from.
	/// </summary>
	private int lastArdorCount;
	/// <summary>
	/// Net change shown in the gain text, which can add up over several events.
	/// </summary>
	private int ardorChangeCount;
	private float previousHP;
	private float nextPlayerCoordsUpdateTime;
	private float previousBreath;
	/// <summary>
	/// Latest breath from OnBreathChange; each ring eases toward it clamped to its own band of 0-3,
	/// 3-6 or 6-9.
	/// </summary>
	private float targetBreathAmount;
	private float currentBreathInner;
	private float currentBreathOuter;
	private float currentBreathOuter2;
	/// <summary>
	/// Time before which the rings are frozen, set after a breath gain.
	/// </summary>
	private float pauseUpdateBreath;
	private CharacterHandler targetCharacter;
	

	public Data_Talent getArdorTalentRequired => ardorTalentRequired;
	void Awake()
	{
		instance = this;
	}
	void Start()
	{
		// Puts the dash marker at the share of the stamina bar width that the dash cost takes: a
		// 200-wide bar with a cost of 25 of 100 stamina gives x = 50.
		dashRequirementIndicator.anchoredPosition = Vector3.right * (guiBars[1].getBarBase.rect.size.x * (Character_CustomModule_PlayerAttributesHandler.instance.getStaminaDashRequirement / Character_CustomModule_PlayerAttributesHandler.instance.getMaximumStaminaPoints));
		// Every HP bar change also redraws the predicted-heal overlay against the new values.
		guiBars[0].delegate_onHpBarChange += OnHpBarChange;
		StartCoroutine(WaitForPlayerInit());
	}
	private void OnEnable()
	{
		// Brings the ardor particles back in line on each enable, only when both singletons
		// already exist.
		if (Character_CustomModule_PlayerAttributesHandler.instance != null && PlayerData_Attributes.instance != null)
			UpdateArdorParticles(Character_CustomModule_PlayerAttributesHandler.instance.ardor, Character_CustomModule_PlayerAttributesHandler.instance.getOverallMaxArdor);
	}
	private void OnDestroy()
	{
		// Removing a handler that is not subscribed leaves the delegate unchanged.
		PlayerData_Talents.instance.delegate_talentAcquisition -= OnTalentAquired;
	}
	IEnumerator WaitForPlayerInit()
	{
		// Checks once per frame until the player controller singleton is set.
		while(Character_CustomModule_PlayerController.instance == null)
			yield return null;
		Character_CustomModule_PlayerController.instance.delegate_onFailedToActDueToLowStamina += OnFailToActDueToLowStamina;

		yield return null;
		
		// Ardor UI is shown only once the talent is owned; otherwise it stays hidden and waits for
		// OnTalentAquired.
		if (PlayerData_Talents.instance.IsTalentAquired(ardorTalentRequired))
		{
			ardorCarrier.SetActive(true);
			Character_CustomModule_PlayerAttributesHandler.instance.delegate_onArdorChange += OnArdorChange;
			lastArdorCount = Character_CustomModule_PlayerAttributesHandler.instance.ardor;
			ardor_gainAnim.Play("Play", -1, 0);
			ardor_gainText.text = "";
			// At maximum ardor the count reads as an infinity sign instead of a number.
			ardor_countText.text = lastArdorCount == Character_CustomModule_PlayerAttributesHandler.instance.getOverallMaxArdor ? "∞" : "" + lastArdorCount;
			ardor_countText.color = lastArdorCount == Character_CustomModule_PlayerAttributesHandler.instance.getOverallMaxArdor ? ardor_color_full : ardor_color_partial;
		}
		else
		{
			ardorCarrier.SetActive(false);
			PlayerData_Talents.instance.delegate_talentAcquisition += OnTalentAquired;
		}
	}
	private void OnTalentAquired(Data_Talent talent, int newRank, int oldRank)
	{
		// Only the ardor talent matters here; any other talent is ignored.
		if (talent != ardorTalentRequired)
			return;
		ardorCarrier.SetActive(true);
		Character_CustomModule_PlayerAttributesHandler.instance.delegate_onArdorChange += OnArdorChange;
		// Subscribing first means any change event these two writes raise reaches OnArdorChange.
		Character_CustomModule_PlayerAttributesHandler.instance.ardor = 0;
		Character_CustomModule_PlayerAttributesHandler.instance.ardor += 10;
		// Unsubscribes so the setup runs once.
		PlayerData_Talents.instance.delegate_talentAcquisition -= OnTalentAquired;
	}

	void Update()
	{
		foreach(Bar bar in guiBars)
			bar.UpdateBarDelta();

		UpdateBreathBar();
		UpdatePlayerCoords();
	}

	void OnArdorChange(float currentArdor, float maxArdor)
	{
		// If more time than the gain animation's length has passed since the last change, the
		// count starts fresh; otherwise it adds up, so +3 then +2 inside the window reads "+5".
		if (Time.time - lastArdorChangeTime > ardor_gainAnim.GetCurrentAnimatorStateInfo(0).length)
			ardorChangeCount = (int) currentArdor - lastArdorCount;
		else
			ardorChangeCount += ((int) currentArdor - lastArdorCount);

		// When there is no net change, nothing is redrawn and the baseline stays as it was.
		if (ardorChangeCount == 0)
			return;
			
		ardor_gainAnim.Play("Play", -1, 0);
		// Evaluates the restarted animation right away rather than waiting for the next frame.
		ardor_gainAnim.Update(0);
		ardor_gainText.text = (ardorChangeCount > 0 ? "+" : "") + ardorChangeCount;
		ardor_gainText.color = ardorChangeCount > 0 ? ardor_fillColor_positive : ardor_fillColor_negative;
		ardor_countText.text = currentArdor == maxArdor ? "∞" : "" + (int)currentArdor;
		ardor_countText.color = currentArdor == maxArdor ? ardor_color_full : ardor_color_partial;
		lastArdorCount = (int) currentArdor;

		UpdateArdorParticles(currentArdor, maxArdor);
	}
	/// <summary>
	/// Lights at most one progress particle, chosen by the ardor fraction; at maximum only the
	/// final particle plays, and at zero none do.
	/// </summary>
	void UpdateArdorParticles(float currentArdor, float maxArdor)
	{
		ardor_progressFinalParticle.Stop();
		int particleIndex = -1;
		if (currentArdor == maxArdor)
		{
			ardor_progressFinalParticle.Play();
		}
		else if (currentArdor > 0)
		{
			// With 4 particles and ardor 5 of 10, (int)(0.5 * 4) picks index 2.
			particleIndex = (int) (currentArdor / maxArdor * ardor_progressParticles.Length);
		}
		
		for(int i = 0; i < ardor_progressParticles.Length; i++)
		{
			if (i != particleIndex)
			{
				ardor_progressParticles[i].Stop();
			}
			else if (i == particleIndex)
			{
				ardor_progressParticles[i].Play();
			}
		}
	}
	void UpdatePlayerCoords()
	{
		// Coordinates appear only in test mode and refresh every half second at most.
		if (!GameHandler.instance.testMode)
			return;

		if (Time.time < nextPlayerCoordsUpdateTime)
			return;
		
		Vector3 pos = Character_CustomModule_PlayerController.playerCharacter.transform.position;
		// Shows x and y rounded to whole units.
		playerCoordsText.text = "" + Mathf.RoundToInt(pos.x) + " , " + Mathf.RoundToInt(pos.y);
		nextPlayerCoordsUpdateTime = Time.time + 0.5f;
	}

	void UpdateBreathBar()
	{
		// Frozen for a short while after a breath gain, so the fill particles play before the
		// rings move.
		if (Time.time < pauseUpdateBreath)
			return;
		
		// Each ring moves 5 units per second toward its band: a target of 4.5 sends inner to 3 and
		// middle to 4.5, while outer stays at 6 or below and hidden.
		currentBreathInner = Mathf.MoveTowards(currentBreathInner, Mathf.Clamp(targetBreathAmount, 0f, 3f), 5f * Time.deltaTime);
		currentBreathOuter = Mathf.MoveTowards(currentBreathOuter, Mathf.Clamp(targetBreathAmount, 3f, 6f), 5f * Time.deltaTime);
		currentBreathOuter2 = Mathf.MoveTowards(currentBreathOuter2, Mathf.Clamp(targetBreathAmount, 6f, 9f), 5f * Time.deltaTime);
		
		// Inner ring
		if (currentBreathInner > 0)
		{
			if (!breath_innerMeter.gameObject.activeSelf)
				breath_innerMeter.gameObject.SetActive(true);
			// Maps inner breath 0 to 3 onto about 0.03 to 0.81 fill; 1.5 gives 1.614 / 3.114 *
			// 0.81 ≈ 0.42, and a value of 3 reaches 0.81 and snaps to full.
			breath_innerMeter.fillAmount = ((currentBreathInner + 0.114f) / 3.114f) * 0.81f;

			if (breath_innerMeter.fillAmount >= 0.81f)
			{
				breath_innerMeter.fillAmount = 1;
				// The sprite check fires the burst and sound once per fill-up instead of every
				// frame.
				if (breath_innerMeter.sprite != breath_graphic_inner_full)
				{
					breath_innerMeter.sprite = breath_graphic_inner_full;
					foreach(Transform t in breath_ps_inner_onFull.transform)
					{
						var ps = t.GetComponent<ParticleSystem>();
						if (ps != null)
						{
							// Each child emitter bursts its first burst count plus its constant
							// rate; children without a ParticleSystem are skipped.
							ps.Emit((int) ps.emission.GetBurst(0).count.constant + (int) ps.emission.rateOverTime.constant);
						}
					}
					sep_onBreathFull.Play();
				}
			}
			else if (breath_innerMeter.sprite != breath_graphic_inner_partial)
			{
				breath_innerMeter.sprite = breath_graphic_inner_partial;
			}
		}
		else
		{
			// An empty inner ring is hidden.
			breath_innerMeter.gameObject.SetActive(false);
		}
		
		// Middle ring
		if (currentBreathOuter > 3)
		{
			if (!breath_outerMeter.gameObject.activeSelf)
				breath_outerMeter.gameObject.SetActive(true);
			// Middle breath 3 to 6 maps onto about 0.13 to 0.85; 4.5 gives 2.025 / 3.525 * 0.85 ≈
			// 0.49.
			breath_outerMeter.fillAmount = (((currentBreathOuter-3f) + 0.525f) / 3.525f) * 0.85f;

			if (breath_outerMeter.fillAmount >= 0.85f)
			{
				breath_outerMeter.fillAmount = 1;
				if (breath_outerMeter.sprite != breath_graphic_outer_full)
				{
					breath_outerMeter.sprite = breath_graphic_outer_full;
					foreach(Transform t in breath_ps_outer_onFull.transform)
					{
						var ps = t.GetComponent<ParticleSystem>();
						if (ps != null)
						{
							ps.Emit((int) ps.emission.GetBurst(0).count.constant + (int) ps.emission.rateOverTime.constant);
						}
					}
					sep_onBreathFull.Play();
				}
			}
			else if (breath_outerMeter.sprite != breath_graphic_outer_partial)
			{
				breath_outerMeter.sprite = breath_graphic_outer_partial;
			}
		}
		else if (breath_outerMeter.gameObject.activeSelf)
		{
			breath_outerMeter.gameObject.SetActive(false);
		}
		
		// Outer ring
		if (currentBreathOuter2 > 6)
		{
			if (!breath_outerMeter2.gameObject.activeSelf)
				breath_outerMeter2.gameObject.SetActive(true);
			// Outer ring fills linearly: 7.5 gives 0.5 * 0.8 = 0.4, and 9 reaches 0.8 and snaps to
			// full.
			breath_outerMeter2.fillAmount = ((currentBreathOuter2-6f)/3f) * 0.8f;

			if (breath_outerMeter2.fillAmount >= 0.8f)
			{
				breath_outerMeter2.fillAmount = 1;
				if (breath_outerMeter2.sprite != breath_graphic_outer2_full)
				{
					breath_outerMeter2.sprite = breath_graphic_outer2_full;
					foreach(Transform t in breath_ps_outer2_onFull.transform)
					{
						var ps = t.GetComponent<ParticleSystem>();
						if (ps != null)
						{
							ps.Emit((int) ps.emission.GetBurst(0).count.constant + (int) ps.emission.rateOverTime.constant);
						}
					}
					sep_onBreathFull.Play();
				}
			}
			else if (breath_outerMeter2.sprite != breath_graphic_outer2_partial)
			{
				breath_outerMeter2.sprite = breath_graphic_outer2_partial;
			}
		}
		else if (breath_outerMeter2.gameObject.activeSelf)
		{
			breath_outerMeter2.gameObject.SetActive(false);
		}
		
		// Locking rings
		float max = PlayerData_Attributes.instance.getMaximumBreath;
		// Lock overlays cover ring capacity the breath maximum has not reached; a maximum of 4.5
		// sets the middle lock to 1 - 0.5 * 0.9 = 0.55.
		if (max > 3)
		{
			if (!breath_outerMeter_locked.gameObject.activeSelf)
				breath_outerMeter_locked.gameObject.SetActive(true);
			breath_outerMeter_locked.fillAmount = 1 - (((max - 3)/3) * 0.9f);
		}
		else if (!breath_outerMeter_locked.gameObject.activeSelf)
		{
			breath_outerMeter_locked.gameObject.SetActive(true);
		}
		// Runs after the activation branch, so a maximum of 6 or more hides the lock again in the
		// same call.
		if (max >= 6)
		{
			breath_outerMeter_locked.gameObject.SetActive(false);
		}
		
		if (max > 6)
		{
			if (!breath_outerMeter2_locked.gameObject.activeSelf)
				breath_outerMeter2_locked.gameObject.SetActive(true);
			// A maximum of 7.5 sets the outer lock to 1 - 0.5 * 0.65 = 0.675.
			breath_outerMeter2_locked.fillAmount = 1 - (((max - 6)/3) * 0.65f);
		}
		else if (!breath_outerMeter2_locked.gameObject.activeSelf)
		{
			breath_outerMeter2_locked.gameObject.SetActive(true);
		}
		if (max >= 9)
		{
			breath_outerMeter2_locked.gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// Stores the new target; only gains pause the rings and replay the fill particles, while
	/// losses just move the target.
	/// </summary>
	void OnBreathChange(float current, float max)
	{
		targetBreathAmount = current;

		float deltaBreath = current - previousBreath;
		if (deltaBreath > 0)
		{
			pauseUpdateBreath = Time.time + 0.75f;
			
			var emission_rate = ps_Fill_Outer.emission.rateOverTime;
			// Particle rate scales with the gain: +1 breath gives a multiplier of 100.
			emission_rate.curveMultiplier = deltaBreath * 100;
			// Module structs must be assigned back for the changed rate to take effect.
			var emission = ps_Fill_Outer.emission;
			emission.rateOverTime = emission_rate;
			
			ps_Fill_Outer.Stop(true);
			ps_Fill_Outer.Play(true);
		}

		previousBreath = current;
	}


	public void SetTargetCharacter(CharacterHandler target)
	{
		targetCharacter = target;
		var attributes = Character_CustomModule_PlayerAttributesHandler.instance;

		targetCharacter.getDelegates.delegate_onHpChange += OnHpChange;
		Character_CustomModule_PlayerAttributesHandler.instance.delegate_onStaminaChange += OnStaminaChange;
		Character_CustomModule_PlayerAttributesHandler.instance.delegate_onBreathChange += OnBreathChange;

		// Pushes the current values at once so the bars are right before any event; with the
		// previous breath still 0, a positive starting breath counts as a gain.
		OnHpChange(target.getCharacterData.currentHitPoints, target.getCharacterData.maximumHitPoints);
		OnStaminaChange(attributes.currentStaminaPoints, attributes.getMaximumStaminaPoints);
		OnBreathChange(attributes.breath, PlayerData_Attributes.instance.getMaximumBreath);
	}

	/// <summary>
	/// Flashes on any rise; on damage that leaves HP above zero, warns on the bar and picks a pulse
	/// from current / 100, not current / max, so 20 HP gives Pulse 3 and 40 gives Pulse 1.
	/// </summary>
	void OnHpChange(float current, float max)
	{
		guiBars[0].ChangeBarValue(current, max);
		if (previousHP < current)
		{
			healFlash_bar.Play("Flash", 0, 0f);
			healFlash_hud.Play("Flash", 0, 0f);
		}
		if (current != 0 && previousHP > current)
		{
			barAnimators[(int)BarAnimator.HitPoints].Play("Warning");

			if (current/100 < 0.25f)
			{
				lowHpWarningAnimator.Play("Pulse 3");
			}
			else if (current/100 < 0.5f)
			{
				lowHpWarningAnimator.Play("Pulse 1");
			}
			else
			{
				lowHpWarningAnimator.Play("Idle");
			}
		}
		else
		{
			lowHpWarningAnimator.Play("Idle");
		}
		// Starts at 0, so the first call with positive HP counts as a heal and flashes.
		previousHP = current;
	}
	void OnStaminaChange(float current, float max)
	{
		if (current < 0)
			current = 0;
		// The trailing segment waits for the stun duration plus the bar's usual delay before
		// shrinking.
		guiBars[1].ChangeBarValue(current, max, targetCharacter.getStunDuration + guiBars[1].GetBarDeltaDelay);
	}
	void OnFailToActDueToLowStamina()
	{
		PlayWarningOnBar(BarAnimator.Stamina);
	}
	public void PlayWarningOnBar(BarAnimator bar)
	{
		barAnimators[(int)bar].Play("Warning");
	}
	public void ToggleInvincibleIndicator(bool value)
	{
		isInvincibleIndicator.gameObject.SetActive(value);
	}
	public void ToggleExtraPowerMode(bool value)
	{
		extraPowerIndicator.gameObject.SetActive(value);
	}
	public void PlayPlayerDeathMessage()
	{
		youDiedMessageAnimator.Play("Play", 0, 0f);
	}
	public void ClearPlayerDeathMessage()
	{
		youDiedMessageAnimator.Play("Default");
	}
	/// <summary>
	/// A duplicate source replaces its old amount instead of adding to it, and an amount of 0
	/// removes the source.
	/// </summary>
	public void SetPredictedHeal(string sourceName, float healAmount)
	{
		if (healAmount == 0)
		{
			RemovePredictedHeal(sourceName);
			return;
		}
		if (predictedHeals.ContainsKey(sourceName))
		{
			predictedHeals[sourceName] = healAmount;
		}
		else
		{
			predictedHeals.Add(sourceName, healAmount);
		}
		var charData = Character_CustomModule_PlayerController.playerCharacter.getCharacterData;
		OnHpBarChange(charData.currentHitPoints, charData.maximumHitPoints);
	}
	public void RemovePredictedHeal(string sourceName)
	{
		if (!predictedHeals.ContainsKey(sourceName))
			return;
		predictedHeals.Remove(sourceName);
		var charData = Character_CustomModule_PlayerController.playerCharacter.getCharacterData;
		OnHpBarChange(charData.currentHitPoints, charData.maximumHitPoints);
	}
	/// <summary>
	/// Sums the pending heals, caps the total at max and sizes the overlay: max 100, HP 60 and
	/// heals of 30 give (90 - 100) * multiplier.
	/// </summary>
	private void OnHpBarChange(float current, float max)
	{
		float healAmount = 0f;
		foreach(var heal in predictedHeals)
		{
			healAmount += heal.Value;
		}

		float predictedHp = Mathf.Min(current +  healAmount, max);

		predictedHpBarFill.sizeDelta = new Vector2((predictedHp - max) * guiBars[0].getBarSizeMultiplier, predictedHpBarFill.sizeDelta.y);
	}


	/// <summary>
	/// Holds one bar's rectangles; the fill width is negative by the missing amount, and the delta
	/// segment trails behind it after losses.
	/// </summary>
	[System.Serializable]
	public class Bar
	{
		[SerializeField] private RectTransform barBase;
		[SerializeField] private RectTransform barFill;
		[SerializeField] private RectTransform barDelta;
		[SerializeField] private Transform statusGraphic_isFull;
		[SerializeField] private Transform statusGraphic_isPartial;
		[SerializeField] private float barSizeMultiplier = 1;
		[SerializeField] private float barDeltaSpeed = 45;
		[SerializeField] private float barDeltaDelay = 1.5f;

		private float regenerationDelay = 0;
		
		public float getBarSizeMultiplier => barSizeMultiplier;
		public float GetBarDeltaDelay => barDeltaDelay;
		public RectTransform getBarBase => barBase;

		public delegate void Delegate_OnHpBarChange(float current, float max);
		public Delegate_OnHpBarChange delegate_onHpBarChange;

		public void ChangeBarValue(float current, float max, float newRegenerationDelay = -1)
		{
			barBase.sizeDelta = new Vector2(max * barSizeMultiplier, barBase.sizeDelta.y);
			// Fill sizeDelta.x is (current - max) * multiplier, so it is 0 at full and negative
			// below full.
			barFill.sizeDelta = new Vector2((current - max) * barSizeMultiplier, barFill.sizeDelta.y);
			// Gains move the trailing segment up at once; only losses leave a gap that closes
			// slowly.
			if (barDelta.sizeDelta.x < barFill.sizeDelta.x)
				barDelta.sizeDelta = new Vector2(barFill.sizeDelta.x, barDelta.sizeDelta.y);

			statusGraphic_isFull.gameObject.SetActive(current == max);
			statusGraphic_isPartial.gameObject.SetActive(current != max);
			
			// -1 marks the default delay.
			if (newRegenerationDelay == -1)
				regenerationDelay = barDeltaDelay;
			else
				regenerationDelay = newRegenerationDelay;

			// The change callback fires only once the player character exists.
			if (Character_CustomModule_PlayerController.playerCharacter != null)
			{
				delegate_onHpBarChange?.Invoke(current, max);
			}
		}
		public void UpdateBarDelta()
		{
			// The delay counts down only while the fill and trailing segment differ.
			if (barFill.sizeDelta.x == barDelta.sizeDelta.x)
				return;
			if (regenerationDelay > 0)
			{
				regenerationDelay -= Time.deltaTime;
				return;
			}
			// At speed 45 and 60 frames per second, the segment closes by 0.75 units a frame.
			barDelta.sizeDelta = new Vector2(Mathf.MoveTowards(barDelta.sizeDelta.x, barFill.sizeDelta.x, barDeltaSpeed * Time.deltaTime), barDelta.sizeDelta.y);
		}
	}
	/// <summary>
	/// Values index barAnimators.
	/// </summary>
	public enum BarAnimator
	{
		HitPoints,
		Stamina
	}
}
