/*
 * Runs a channelled self-heal for the player character, which Init must set up before use because
 * it caches the owner and the loop's authored volume. StartRegen checks the preconditions and
 * launches the HandleRegen coroutine. After a half-second wind-up, HandleRegen spends breath and
 * then either heals in timed ticks or, with the burst talent and the heal input held, hands off to
 * one larger QuickHeal. Every exit goes through StopRegen(bool), which undoes the state StartRegen
 * and HandleRegen set: the active flag, the rotation block, the death subscription, the buff, the
 * HUD prediction and the looping sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EZCameraShake;

public class CharacterRegenHandler : MonoBehaviour
{
    [SerializeField] private Data_Talent burstHealTalentRequired;

	[Space]
	[SerializeField] private int regenCost = 10;

	/// <summary>
	/// Seconds between heal ticks; it also scales the stamina buff's duration.
	/// </summary>
	[SerializeField] private float regenTickRate = 1f;
	[SerializeField] private int regenTicksAmount = 3;
    [SerializeField] private float healPerTick = 15f;

    [Space]
    [SerializeField] private Data_Talent staminaRegenTalent;
    [SerializeField] private Profile_ModifierEffect staminaRegenBuff;

    [Space]
	[SerializeField] private Data_Character_Action regenAction;
	[SerializeField] private Data_Character_Action quickHealAction;
	[SerializeField] private string effectAttachSocket = "Chest";

	[Space, Header("Others")]
	[SerializeField] private bool flashOnTick;
	[SerializeField] private ParticleSystem ps_healEffect;
    [SerializeField] private ParticleSystem ps_channelStart;
    [SerializeField] private ParticleSystem ps_channelEnd;
    [SerializeField] private ParticleSystem ps_quickHeal;
    [SerializeField] private CameraShaker.ShakeParameters shakeParameters = new CameraShaker.ShakeParameters(.4f, .1f, .1f, .5f);

    [Space]
    [SerializeField] private Data_Talent talent_healPerTickIncrease;

    [Space]
    [SerializeField] private EffectHandler.CommonSoundData sound_healStart;
    [SerializeField] private EffectHandler.CommonSoundData sound_healEnd;
    [SerializeField] private AudioSource healLoopSource;

	private CharacterHandler characterHandler;
	private Data_Character characterData;
	private Animator characterAnimator;

	private Coroutine channelCoroutine;
	private int regenTicksLeft;
    private bool didBlockRotation;

	private bool isRegenActive;
    private Coroutine fadeLoopCoroutine;
    private float loopVolume;





    public int getRegenCost
    {
        get { return regenCost; }
    }
    /// <summary>
    /// Base heal per tick, raised by the talent's modifier as a percentage. For example, 15 with a
    /// modifier of 20 gives 15 * 1.2 = 18. It is re-read on every tick, so a rank change takes
    /// effect mid-channel.
    /// </summary>
    private float getCorrectHealPerTick
    {
        get
        {
            var s = healPerTick;
            if(PlayerData_Talents.instance.IsTalentAquired(talent_healPerTickIncrease))
            {
                s *= (1 + talent_healPerTickIncrease.GetPassiveModifierAmount(PlayerData_Talents.instance.GetTalentRank(talent_healPerTickIncrease)) / 100f);
            }
            return s;
        }
    }
	/// <summary>
	/// The full heal over every tick, used for display. With 3 ticks at 18 per tick this is 54.
	/// </summary>
	public float getTotalHealAmount
	{
		get { return regenTicksAmount * getCorrectHealPerTick; }
	}
	public bool getIsRegenActive
	{
		get { return isRegenActive; }
	}





    public void Init(CharacterHandler owner)
    {
    	characterHandler = owner;
    	characterData = characterHandler.getCharacterData;
    	characterAnimator = characterHandler.getCharacterAnimator;

    	ps_healEffect.transform.parent = characterHandler.GetGraphicSocket(effectAttachSocket).getSocketTransform;
    	ps_healEffect.transform.localPosition = Vector3.zero;

        // Stores the authored volume because FadeLoop overwrites healLoopSource.volume while
        // fading.
        loopVolume = healLoopSource.volume;
    }

    void Update()
    {
        // While no regen runs and no fade is in progress, a fade-out is started so the loop ends
        // up silent and stopped.
        if(!isRegenActive && fadeLoopCoroutine == null)
        {
            fadeLoopCoroutine = StartCoroutine(FadeLoop(false));
        }
    }

    void OnDisable()
    {
        // Drops the stored handle so that, once the component is enabled again, a handle to a
        // coroutine that may no longer run does not block Update or StartRegen.
        if(fadeLoopCoroutine != null)
        {
            fadeLoopCoroutine = null;
        }
    }

	public void StartRegen()
	{
		// Bails out if already channelling, climbing or dashing, without control, airborne, at
		// full health, or short of breath. Breath is only checked here; it is spent later in
		// HandleRegen.
		if(isRegenActive) { return; };
		if(characterHandler.getIsClimbing || characterHandler.getIsDashing) { return; };
		if(!characterHandler.canControl) { return; };
		if(!characterHandler.onGround) { return; };
		if(characterData.currentHitPoints >= characterData.maximumHitPoints) { return; };
		if(Character_CustomModule_PlayerAttributesHandler.instance.breath < regenCost) { return; };

        Character_CustomModule_PlayerController.instance.HideWeaponUntilControlResume(true);
		isRegenActive = true;

        EffectHandler.instance.PlayCommonSoundEffectAtPoint(transform.position, sound_healStart);

        ps_channelStart.Play();

        EZCameraShake.CameraShaker.Instance.ShakeOnce(shakeParameters, transform.position, false, GlobalParameters.CameraShakeParameters.ShakePreset.None);

        // Unsubscribed in StopRegen, so a death mid-channel runs the same teardown as any other
        // stop.
        characterHandler.getDelegates.delegate_onDeath += CharacterDied;

		channelCoroutine = StartCoroutine(HandleRegen());

        // Any running fade-out is stopped first so two fades don't fight over the volume.
        if(fadeLoopCoroutine != null)
        {
            StopCoroutine(fadeLoopCoroutine);
        }
        fadeLoopCoroutine = StartCoroutine(FadeLoop(true));
	}

	public void StopRegen()
	{
        StopRegen(false);
	} 

	private IEnumerator HandleRegen()
	{
        UI_PlayerHud.instance.SetPredictedHeal("Regen", regenTicksAmount * getCorrectHealPerTick);

        float triggerFacingDirection = characterHandler.getFacingDirection;
		characterHandler.blockAutoRotation = true;
        didBlockRotation = true;
		characterHandler.ExecuteAction(regenAction, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction);
		regenTicksLeft = regenTicksAmount;

		// The action is read back after ExecuteAction so the code can later tell whether something
		// else replaced it during the wind-up.
		Data_Character_Action healAction = characterHandler.getCurrentCharacterAction;

		float waitTime = .5f;
		while(waitTime > 0)
		{
			// During the wind-up the graphic turns toward a yaw of 50 degrees when the facing
			// direction is 1, and 145 otherwise.
			var quat = Quaternion.Euler(new Vector3(0f, characterHandler.getFacingDirection == 1 ? 50 : 145));
			characterHandler.getGraphicCarrier.transform.rotation = Quaternion.Lerp(characterHandler.getGraphicCarrier.transform.rotation, quat, 10f * Time.deltaTime);

			waitTime -= Time.deltaTime;
			yield return null;
		}
		// If the regen action was interrupted during the wind-up, the channel is cancelled before
		// any breath is spent.
		if(characterHandler.getCurrentCharacterAction != healAction)
		{
			StopRegen();
			yield break;
		}
		Character_CustomModule_PlayerAttributesHandler.instance.breath -= regenCost;

		ps_healEffect.Play();
        
        // Burst heal: with the talent, the heal input must stay held for another 0.4 s. If it
        // does, the tick heal is dropped and QuickHeal runs on its own coroutine, so it survives
        // StopRegen stopping channelCoroutine.
        if(PlayerData_Talents.instance.IsTalentAquired(burstHealTalentRequired) && RewiredInputAdapter.GetAxis("Heal") > .5f)
        {
            waitTime = .4f;
            while(waitTime > 0 && RewiredInputAdapter.GetAxis("Heal") > .5f)
            {
                waitTime -= Time.deltaTime;
                yield return null;
            }
            if(RewiredInputAdapter.GetAxis("Heal") > .5f)
            {
                StartCoroutine(QuickHeal());
                StopRegen(true);
                yield break;
            }
        }
        StartCoroutine(ResumeRotation(.5f));

        if(PlayerData_Talents.instance.IsTalentAquired(staminaRegenTalent))
        {
            // The buff lasts as long as the remaining ticks, e.g. 3 ticks * 1 s = 3 s. StopRegen
            // removes it if the channel ends early.
            characterHandler.getModifierHandler.ApplyTimedModifier(staminaRegenBuff, regenTicksLeft * regenTickRate, 0, 1);
        }

		while(regenTicksLeft >= 1)
		{
			yield return new WaitForSeconds(regenTickRate);

			characterHandler.TakeHeal(getCorrectHealPerTick, flashOnTick);
            regenTicksLeft--;

            // The HUD prediction shrinks after each tick, e.g. 36, 18, then 0 with three ticks of
            // 18.
            UI_PlayerHud.instance.SetPredictedHeal("Regen", regenTicksLeft * getCorrectHealPerTick);
		}

		StopRegen(true);
	}

    private IEnumerator QuickHeal()
    {
        // StartCoroutine runs this body up to its first yield straight away, so the one-frame wait
        // lets the caller's StopRegen teardown finish before the quick-heal action starts.
        yield return null;
        characterHandler.ExecuteAction(quickHealAction, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction);

        if(ps_quickHeal != null)
        {
            ps_quickHeal.Play();
        }

        yield return new WaitForSeconds(.9f);
        // No heal is given if another action replaced the quick heal during the 0.9 s wait.
        if(characterHandler.getCurrentCharacterAction != quickHealAction)
        {
            yield break;
        }
        // All ticks' worth of healing at once, raised by the burst talent's percentage. For
        // example, 18 * 3 * (1 + 50 / 100) = 81.
        characterHandler.TakeHeal(getCorrectHealPerTick * regenTicksAmount * (1 + burstHealTalentRequired.GetPassiveModifierAmount(PlayerData_Talents.instance.GetTalentRank(burstHealTalentRequired))/100f), true);
        StartCoroutine(ResumeRotation(.5f));
    }

    private IEnumerator ResumeRotation(float delay)
    {
        yield return new WaitForSeconds(delay);
        characterHandler.blockAutoRotation = false;
        didBlockRotation = false;
    }

	private void CharacterDied(CharacterHandler character)
	{
		StopRegen();
	}

	public void StopRegen(bool playingAnimation)
	{
        // The guard makes repeat calls harmless, e.g. a death that arrives after the channel has
        // already ended.
        if(!isRegenActive) { return; }

        isRegenActive = false;
        // Auto-rotation is only released if this handler still holds the block, so a
        // ResumeRotation that already ran is not undone twice.
        if(didBlockRotation)
        {
            characterHandler.blockAutoRotation = false;
            didBlockRotation = false;
        }

        ps_channelEnd.Play();
        ps_healEffect.Stop();

        EffectHandler.instance.PlayCommonSoundEffectAtPoint(transform.position, sound_healEnd);

		if(channelCoroutine != null)
		{
            // This may be the coroutine that is calling StopRegen; it stops at its next yield, and
            // the callers yield break right after anyway.
            StopCoroutine(channelCoroutine);
			channelCoroutine = null;
		}

        if(characterHandler.getModifierHandler.HasTimedModifier(staminaRegenBuff))
        {
            characterHandler.getModifierHandler.RemoveTimedModifier(staminaRegenBuff);
        }

		characterHandler.getDelegates.delegate_onDeath -= CharacterDied;

        if(fadeLoopCoroutine != null)
        {
            StopCoroutine(fadeLoopCoroutine);
        }


        UI_PlayerHud.instance.RemovePredictedHeal("Regen");
        fadeLoopCoroutine = StartCoroutine(FadeLoop(false));
	}

    private IEnumerator FadeLoop(bool fadeIn)
    {
        float volumeTarget;

        if(fadeIn)
        {
            healLoopSource.Play();
            healLoopSource.volume = 0;
            volumeTarget = loopVolume;
            yield return new WaitForSeconds(1f);
        }
        else
        {
            healLoopSource.volume = loopVolume;
            volumeTarget = 0;
        }

        // MoveTowards lands exactly on the target, so this exact comparison ends the loop. At 0.15
        // per second, a loopVolume of 0.6 takes 4 s, and a fade-in adds a 1 s delay first.
        while(healLoopSource.volume != volumeTarget)
        {
            healLoopSource.volume = Mathf.MoveTowards(healLoopSource.volume, volumeTarget, .15f * Time.deltaTime);
            yield return null;
        }

        if(!fadeIn)
        {
            healLoopSource.Stop();
        }

        // Clearing the handle tells Update and StartRegen that no fade is running.
        fadeLoopCoroutine = null;
    }
}
