/*
 * Drives the single HUD canvas's visibility, the combat HUD shake on player damage, a stinger
 * sound when maximum breath changes, and the timed area-title banner. Visibility is a counter
 * rather than a flag: FadeHudOut and FadeHudIn decrement and increment it, and Update eases the
 * canvas alpha toward 1 while it is positive and toward 0 otherwise. The player damage and
 * max-breath subscriptions are added one frame after Start and removed in OnDestroy. Area titles
 * first pass through ShowAreaTitle's duplicate filters, and a coroutine queue keeps only one
 * banner showing at a time.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using TMPro;
using I2.Loc;

public class GUIHandler : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so the most recently awakened handler is the one other code reaches.
	/// </summary>
	public static GUIHandler instance;

	public delegate void Delegate_OnHudToggle(bool isVisible);

	#region  === Variables ============================================================ /

	[SerializeField] private CanvasGroup baseHudCG;
	[SerializeField] private Animator combatHudAnim;
	[SerializeField] private Animator areaTitleAnim;
	[SerializeField] private Animator combatHudAnimator;
	[SerializeField] private TextMeshProUGUI areaTitleText;
	[SerializeField] private GameObject areaTitleCorners;

	[SerializeField] private EffectHandler.CommonSoundData areaTitleStingerSound_initial;
	[SerializeField] private EffectHandler.CommonSoundData areaTitleStingerSound_consecutive;
	[SerializeField] private EffectHandler.CommonSoundData maxBreathIncreaseStingerSound;

	public Transform temp_loadingScreenTooltip; // Used by content cycle to communicate with dialogue screen, which uses GUI Hud for tooltips visualization

	public Delegate_OnHudToggle delegate_OnHudToggle;
	/// <summary>
	/// Starts at 1, meaning visible, so every FadeHudOut needs a matching FadeHudIn: two outs bring
	/// it to -1, and one in then gives 0, which is still hidden.
	/// </summary>
	private int enableHudCanvas = 1;
	public bool isHudIn { get { return enableHudCanvas > 0; } }
	/// <summary>
	/// Set while a banner coroutine is between Show and the end of Hide; later coroutines spin on
	/// it until it clears.
	/// </summary>
	private bool isShowingArea;

	#endregion
	/// <summary>
	/// Flipped only by ToggleHUD; the fade methods never read it.
	/// </summary>
	private bool forcedUIHide;
	public bool getForcedUIHide { get { return forcedUIHide; } }

	#region  === Init methods ============================================================ /

	private void Awake()
	{
		instance = this;
	}

	private void Start()
	{
		// Subscription is deferred one frame so other objects' Start calls run first; both the
		// player character and the attributes singleton must be non-null by then.
		StartCoroutine(LateDelegateRegistery());
	}
	private void OnDestroy()
	{
		// Null checks cover teardown where those objects are destroyed before this handler.
		if (Character_CustomModule_PlayerController.instance != null) {
			if (Character_CustomModule_PlayerController.playerCharacter != null) {
				Character_CustomModule_PlayerController.playerCharacter.getDelegates.delegate_combat_onDamageTaken -= OnPlayerTakeDamage;
			}
		}

		if (PlayerData_Attributes.instance != null) {
			PlayerData_Attributes.instance.delegate_onMaxBreathChange -= MaxBreathChange;

		}
	}

	#endregion

	#region  === Loops ============================================================ /

	private void Update()
	{
		HandleCanvasOpacity();
	}

	#endregion

	#region  === Player state reaction ============================================================ /

	private System.Collections.IEnumerator LateDelegateRegistery()
	{
		yield return null;
		Character_CustomModule_PlayerController.playerCharacter.getDelegates.delegate_combat_onDamageTaken += OnPlayerTakeDamage;
		PlayerData_Attributes.instance.delegate_onMaxBreathChange += MaxBreathChange;
	}

	private void MaxBreathChange(float newMax)
	{
		EffectHandler.instance.PlayCommonSoundEffect(maxBreathIncreaseStingerSound, null, 0f, true);
	}

    #endregion


    private void OnPlayerTakeDamage(float damageAmount)
	{
		// Shake strength is the damage as a fraction of maximum hit points, e.g. 25 damage against
		// 100 max gives 0.25; replaying from time 0 restarts a shake already running.
		float value = damageAmount / Character_CustomModule_PlayerController.playerCharacter.getCharacterData.maximumHitPoints;
		combatHudAnimator.SetFloat("Shake Power", value);
		combatHudAnimator.Play("Shake", 0, 0f);
	}

	#region  === HUD handling ============================================================ /

	public void ToggleHUD()
	{
		forcedUIHide = !forcedUIHide;

		// Acts on the counter, not on forcedUIHide: with the counter at 1 this swaps between 1 and
		// 0, but at 2 one toggle only drops it to 1 and the HUD stays in.
		if (enableHudCanvas > 0) {
			FadeHudOut(true);
		} else {
			FadeHudIn(true);
		}
	}

	private void HandleCanvasOpacity()
	{
		// Alpha changes by 1 per second, so a non-instant fade takes about one second.
		if (enableHudCanvas > 0 && baseHudCG.alpha < 1f) {
			baseHudCG.alpha += Time.deltaTime * 1f;
		} else if (enableHudCanvas <= 0 && baseHudCG.alpha > 0f) {
			baseHudCG.alpha -= Time.deltaTime * 1f;
		}
	}

	public void FadeHudOut(bool instant = true, bool triggeringDelegate = true)
	{
		enableHudCanvas--;

		if (instant) {
			// Instant snaps the alpha; otherwise HandleCanvasOpacity fades it each frame.
			baseHudCG.alpha = 0f;
		}

		// The menu is blocked only on the 1 → 0 transition, and FadeHudIn unblocks it only on 0 →
		// 1, so nested hides keep it blocked until fully balanced.
		if (enableHudCanvas == 0) {
			GUI_ControlPanel.instance.blockMenuOpen = true;
		}

		if (triggeringDelegate) {
			delegate_OnHudToggle?.Invoke(false);
		}
	}

	public void FadeHudIn(bool instant = true, bool triggeringDelegate = true)
	{
		enableHudCanvas++;

		if (instant) {
			baseHudCG.alpha = 1f;
		}

		if (enableHudCanvas == 1) {
			GUI_ControlPanel.instance.blockMenuOpen = false;
		}

		if (triggeringDelegate) {
			delegate_OnHudToggle?.Invoke(true);
		}
	}

	public void ShowAreaTitle(string areaNameTerm, bool playMessage)
	{
		if (areaNameTerm == "") {
			return;
		}

		// The term is recorded as visited before the same-area checks, so re-entering the current
		// area still registers.
		if (!SyncHandler.getGeneralData.visitedAreaNameTerms.Contains(areaNameTerm)) {
			SyncHandler.getGeneralData.visitedAreaNameTerms.Add(areaNameTerm);
		}

		if (areaNameTerm == SyncHandler.getGeneralData.currentAreaNameTerm) {
			return;
		}

		// Substring match with the "AreaTitle/" prefix stripped: current "AreaTitle/Forest_Deep"
		// and new "AreaTitle/Forest" give "Forest", which is contained, so no banner plays.
		if (SyncHandler.getGeneralData.currentAreaNameTerm != null && SyncHandler.getGeneralData.currentAreaNameTerm != "" && SyncHandler.getGeneralData.currentAreaNameTerm.Contains(areaNameTerm.Replace("AreaTitle/", ""))) {

            return;
		}

        // Updated even when no message plays, so a hidden HUD or playMessage false still silences
        // later entries into this area.
        SyncHandler.getGeneralData.currentAreaNameTerm = areaNameTerm;

		if (playMessage && enableHudCanvas > 0) {
			StartCoroutine(ShowAreaTitileHandler(LocalizationManager.GetTranslation(areaNameTerm)));
		}
	}

	private System.Collections.IEnumerator ShowAreaTitileHandler(string areaName)
	{
		while (isShowingArea) {
			yield return null;
		}

		isShowingArea = true;

		areaTitleText.text = areaName;

		// Keyed by the translated name; the first display ever gets the initial stinger and a 7
		// second hold, later ones 3 seconds.
		bool initialDisplay = SyncHandler.GetGlobalFlagValue("Displayed Area: " + areaName) == 0;
		SyncHandler.SetGlobalFlagValue("Displayed Area: " + areaName, 1);

		// Play sting sound
		if (initialDisplay) {
			EffectHandler.instance.PlayCommonSoundEffect(areaTitleStingerSound_initial, null, 0.8f, true);
		} else {
			EffectHandler.instance.PlayCommonSoundEffect(areaTitleStingerSound_consecutive, null, 0f, true);
		}

		areaTitleAnim.Play("Show");
		yield return new WaitForSeconds(initialDisplay ? 7 : 3);

		areaTitleAnim.Play("Hide");
		// Forcing a zero-time update moves the animator into Hide now, so the wait below reads
		// Hide's clip length instead of Show's.
		areaTitleAnim.Update(0f);
		yield return new WaitForSeconds(areaTitleAnim.GetCurrentAnimatorStateInfo(0).length);

		isShowingArea = false;
	}

	#endregion
}
