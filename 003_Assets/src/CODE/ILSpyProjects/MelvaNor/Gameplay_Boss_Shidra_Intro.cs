/*
 * Runs the scripted intro to the Shidra boss fight, started when the player interacts with this
 * object. OnInteract locks the player and starts HandleCutscene, which moves the player onto a
 * platform and plays dialog. It then runs a ring-strike phase in which each device ring is broken
 * by pressing Parry inside a two-second window, while LightningAssaultRepelAddition plays the
 * repel feedback in parallel. Each missed window lowers the player's maximum HP through
 * NewRepelFailCount, and enough misses without a repel start HandleSurrenderCutscene, which stops
 * the main routine and ends the game. Breaking every ring instead leads to a second dialog and
 * hands control to the boss fight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EZCameraShake;
using I2.Loc;
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(Collider))]
public class Gameplay_Boss_Shidra_Intro : Interactable
{
	private void Start()
	{
		// Sets the idle scene state before interaction: the spheres stay hidden until
		// EnableSpheres is called, and the NPC sits four units below its rest height so
		// UnburrowShidraOnStartRoutine can raise it later.
		this.kidneystoneAnimator.gameObject.SetActive(true);
		this.deviceSpheresCarrier.gameObject.SetActive(false);
		this.shidraNpcAnimator.transform.localPosition = new Vector3(this.shidraNpcAnimator.transform.localPosition.x, -4f, this.shidraNpcAnimator.transform.localPosition.z);
	}

	/// <summary>
	/// Main sequence. It waits on canContinueSequence after each dialog; that flag is set only by
	/// OnDialogOver and is cleared again right after each wait so the next dialog can reuse it.
	/// </summary>
	private IEnumerator HandleCutscene()
	{
		this.playerCharacter.SetFacingDirection(1);
		// Slides the player to the bind point at 5 units per second and stops within 0.2 units, so
		// the walk ends close to the point rather than exactly on it.
		while (Vector3.Distance(this.playerCharacter.transform.position, this.bindPoint.position) > 0.2f)
		{
			this.playerCharacter.transform.position = Vector3.MoveTowards(this.playerCharacter.transform.position, this.bindPoint.position, 5f * Time.deltaTime);
			yield return null;
		}
		this.music_shidraEntrance.Play();
		this.kidneystoneAnimator.Play("Disappear");
		this.ps_mote.Stop();
		this.playerAnimator.Play("Shidra Device Start");
		this.platformAnimator.Play("Activate");
		this.pse_Start.Play();
		// The player's graphic is reparented under the float carrier so the "Ground To Float"
		// animation can lift the visible model without moving the character transform; it is
		// reparented back after the ring phase or in the surrender path.
		this.playerCharacter.getGraphicCarrier.transform.parent = this.floatPositioningFixCarrier;
		this.playerCharacter.getGraphicCarrier.transform.localPosition = Vector3.zero;
		this.floatPositioningFixAnimator.Play("Ground To Float");
		yield return new WaitForSeconds(this.timing_deviceStartupLength);
		this.cameraVol_shidraEntrance.SetActive(true);
		this.shidraNpcAnimator.Play("Fight Intro Background Enter");
		this.pse_shidraCrawlIn.Play();
		yield return new WaitForSeconds(this.timing_shidraEntranceLength);
		// Subscribed once here and never removed, so this single handler serves dialogs 0, 1 and
		// 2, including the one in the surrender cutscene.
		this.shidraNpcHandler.delegate_onPlayerRelease += new Delegate_Simple(this.OnDialogOver);
		this.shidraNpcHandler.SetNewDialogID(0);
		this.shidraNpcHandler.InteractCommand(true);
		while (!this.canContinueSequence)
		{
			yield return null;
		}
		this.canContinueSequence = false;
		Character_CustomModule_PlayerController.instance.hardBlockInput = true;
		this.cameraVol_shidraEntrance.SetActive(false);
		yield return null;
		this.cameraVol_ringStrikesPhase.SetActive(true);
		this.pse_assault.Play();
		// Caches the unmodified maximum HP before any failed repel lowers it; NewRepelFailCount
		// and the surrender cutscene restore the value from here.
		this.playerMaxHP = this.playerCharacter.getCharacterData.maximumHitPoints;
		this.lightningAssaultRepelRoutine = base.StartCoroutine(this.LightningAssaultRepelAddition());
		// Rings are taken from the last index down to 0, and ring 0 is the final one:
		// DidRepelLightningStrike plays the device-destroyed effects for that index. deviceRings,
		// deviceRings_striking and deviceRings_broken are indexed in parallel.
		for (int i = this.deviceRings.Length - 1; i > -1; i--)
		{
			this.deviceRings[i].gameObject.SetActive(false);
			this.deviceRings_striking[i].gameObject.SetActive(true);
			this.deviceRings_striking[i].rotation = this.deviceRings[i].rotation;
			this.deviceRings_striking[i].position = this.deviceRings[i].position;
			this.deviceRings_striking[i].localScale = this.deviceRings[i].localScale;
			// Each striking ring is turned to 270 degrees on X. Slerp by a fraction per frame only
			// approaches the target, so the loop exits at within 0.1 degrees instead of at exact
			// equality.
			Quaternion targetRot = Quaternion.Euler(270f, 0f, 0f);
			while (Quaternion.Angle(this.deviceRings_striking[i].rotation, targetRot) > 0.1f)
			{
				this.deviceRings_striking[i].rotation = Quaternion.Slerp(this.deviceRings_striking[i].rotation, targetRot, 5f * Time.deltaTime);
				yield return null;
			}
			bool toContinue = false;
			// Repeats strikes on the same ring until one is repelled; a miss waits 0.25 seconds
			// and retries this ring, a repel waits 1 second and moves on to the next lower index.
			while (!toContinue)
			{
				foreach (ParticleSystem particleSystem in this.deviceSpheresAssaultLightnings)
				{
					particleSystem.Play();
					// This inner loop runs once per lightning system, so with several systems
					// every windup sound and lazer loop is started that many times per strike.
					for (int j = this.as_LazerLoops.Length - 1; j > -1; j--)
					{
						this.SEP_LazerWindups[j].PlayAtPoint(this.as_LazerLoops[j].transform.position);
						this.as_LazerLoops[j].Play();
					}
				}
				this.didRepel = false;
				float waitTime = 2f;
				while (waitTime > 0f)
				{
					waitTime -= Time.deltaTime;
					// Both this check and LightningAssaultRepelAddition read the same cooldown and
					// button. The other routine updates the cooldown only after waiting for end of
					// frame, so in the press frame both still see the old cooldown and the press
					// counts here as well.
					if (Time.time > this.lightningAssaultRepelCooldown && RewiredInputAdapter.GetButtonDown("Parry"))
					{
						this.didRepel = true;
						// Zeroing the timer ends the window early, so a repel resolves on the
						// frame of the press instead of after the full two seconds.
						waitTime = 0f;
					}
					yield return null;
				}
				if (this.didRepel)
				{
					toContinue = true;
					this.DidRepelLightningStrike(i);
					yield return new WaitForSeconds(1f);
				}
				else
				{
					this.FailedToRepelLightningStrike(i);
					yield return new WaitForSeconds(0.25f);
				}
			}
		}
		// Stops the parallel repel-feedback routine so Parry presses after the ring phase no
		// longer play the repel animation.
		base.StopCoroutine(this.lightningAssaultRepelRoutine);
		this.pse_assault.Stop();
		this.pse_Start.Stop();
		for (int k = 0; k < this.deviceSpheresDestroyPSE.Length; k++)
		{
			// Each destroy effect is detached before its parent carrier is hidden, so it keeps
			// playing after the spheres disappear.
			this.deviceSpheresDestroyPSE[k].transform.parent = null;
			this.deviceSpheresDestroyPSE[k].Play();
			AudioSource component;
			if (this.deviceSpheresDestroyPSE[k].TryGetComponent<AudioSource>(out component))
			{
				component.Play();
			}
		}
		this.deviceSpheresCarrier.gameObject.SetActive(false);
		this.playerAnimator.Play("Shidra Device End");
		this.floatPositioningFixAnimator.Play("Return To Ground");
		// Updating with zero time makes the animator enter the new state now, so the next line
		// reads the length of "Return To Ground" rather than the previous state.
		this.floatPositioningFixAnimator.Update(0f);
		yield return new WaitForSeconds(this.floatPositioningFixAnimator.GetCurrentAnimatorStateInfo(0).length);
		this.playerCharacter.getGraphicCarrier.transform.parent = this.playerCharacter.transform;
		this.playerCharacter.getGraphicCarrier.transform.localPosition = Vector3.zero;
		this.playerCharacter.getGraphicCarrier.transform.eulerAngles = Vector3.zero;
		yield return new WaitForSeconds(0.5f);
		this.shidraNpcHandler.SetNewDialogID(1);
		this.shidraNpcHandler.InteractCommand(true);
		while (!this.canContinueSequence)
		{
			yield return null;
		}
		this.canContinueSequence = false;
		this.ReleasePlayer();
		this.shidraNpcAnimator.Play("Fight Intro Battle Startup End");
		this.shidraNpcAnimator.Update(0f);
		yield return new WaitForSeconds(this.shidraNpcAnimator.GetCurrentAnimatorStateInfo(0).length);
		// Hands over to the fight: the boss is started, the global flag is set to 1, and the intro
		// NPC is swapped for the fight character.
		Gameplay_Boss_Shidra.instance.Fight_OnBossBattleStart();
		this.shidraFlag.SetFlagValue(1);
		this.shidraNpcAnimator.gameObject.SetActive(false);
		this.fightCarrier.SetActive(true);
		this.shidraCharacterTransform.gameObject.SetActive(true);
		// The fight character is placed at z 6.5 and moved to z 5 at 3 units per second, about
		// half a second; the snap afterwards removes the leftover gap of up to 0.1.
		this.shidraCharacterTransform.position = new Vector3(this.shidraCharacterTransform.position.x, this.shidraCharacterTransform.position.y, 6.5f);
		Vector3 targetPos = new Vector3(this.shidraCharacterTransform.position.x, this.shidraCharacterTransform.position.y, 5f);
		while (Vector3.Distance(this.shidraCharacterTransform.position, targetPos) > 0.1f)
		{
			this.shidraCharacterTransform.position = Vector3.MoveTowards(this.shidraCharacterTransform.position, targetPos, 3f * Time.deltaTime);
			yield return null;
		}
		this.shidraCharacterTransform.position = targetPos;
		this.introCarrier.SetActive(false);
		yield break;
	}

	/// <summary>
	/// Runs for the whole ring phase, so a Parry press outside a strike window still plays the
	/// repel animation and starts the cooldown. With timing_repelCooldown 2, a press at time 10
	/// blocks further repels until time 12.
	/// </summary>
	private IEnumerator LightningAssaultRepelAddition()
	{
		while (true)
		{
			if (Time.time > this.lightningAssaultRepelCooldown && RewiredInputAdapter.GetButtonDown("Parry"))
			{
				yield return new WaitForEndOfFrame();
				this.playerAnimator.Play("Shidra Device Repel");
				this.repelAttempt_pse.Play();
				this.lightningAssaultRepelCooldown = Time.time + this.timing_repelCooldown;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Runs after too many misses without a repel. It stops the main and repel routines, then
	/// returns any ring still in its striking pose to its normal model.
	/// </summary>
	private IEnumerator HandleSurrenderCutscene()
	{
		base.StopCoroutine(this.cutsceneHandlerRoutine);
		base.StopCoroutine(this.lightningAssaultRepelRoutine);
		GUIHandler.instance.FadeHudOut(true, true);
		this.pse_assault.Stop();
		this.pse_Start.Stop();
		this.SEP_DeviceHitPlayer.Play();
		this.platformAnimator.CrossFadeInFixedTime("Deactivate", 1f);
		this.playerAnimator.Play("Shidra Device Surrender");
		this.as_Surrender_PlayerTwitching.Play();
		this.floatPositioningFixAnimator.Play("Return To Ground");
		for (int i = 0; i < this.deviceRings.Length; i++)
		{
			if (this.deviceRings_striking[i].gameObject.activeSelf)
			{
				this.deviceRings_striking[i].gameObject.SetActive(false);
				this.deviceRings[i].gameObject.SetActive(true);
			}
		}
		this.shidraNpcHandler.SetNewDialogID(2);
		this.shidraNpcHandler.InteractCommand(true);
		// Waits for the surrender dialog through the same OnDialogOver flag as the main sequence.
		while (!this.canContinueSequence)
		{
			yield return null;
		}
		this.canContinueSequence = false;
		Character_CustomModule_PlayerController.instance.hardBlockInput = true;
		this.playerCharacter.getGraphicCarrier.transform.parent = this.playerCharacter.transform;
		this.playerCharacter.getGraphicCarrier.transform.localPosition = Vector3.zero;
		this.playerCharacter.getGraphicCarrier.transform.eulerAngles = Vector3.zero;
		this.playerAnimator.CrossFadeInFixedTime("Shidra Device Surrender End", 0.25f);
		this.playerAnimator.Update(0f);
		this.as_Surrender_PlayerTwitching.Stop();
		this.floatPositioningFixAnimator.Play("Move Out");
		this.platformAnimator.gameObject.SetActive(false);
		this.shidraNpcAnimator.CrossFadeInFixedTime("Surrender Idle Delay", 2f);
		yield return new WaitForSeconds(1f);
		// The chest, legs and hands items are saved and unequipped for the surrender animation,
		// and are equipped again after the fade so the player keeps them.
		PlayerData_Inventory.ItemMeta saveChest = PlayerData_Inventory.instance.getEquippedItems.getChest.getItemMeta;
		PlayerData_Inventory.ItemMeta saveLegs = PlayerData_Inventory.instance.getEquippedItems.getLegs.getItemMeta;
		PlayerData_Inventory.ItemMeta saveHands = PlayerData_Inventory.instance.getEquippedItems.getHands.getItemMeta;
		PlayerData_Inventory.instance.getEquippedItems.UnequipSlot(PlayerData_Inventory.EquipmentSlot.Chest);
		PlayerData_Inventory.instance.getEquippedItems.UnequipSlot(PlayerData_Inventory.EquipmentSlot.Legs);
		PlayerData_Inventory.instance.getEquippedItems.UnequipSlot(PlayerData_Inventory.EquipmentSlot.Hands);
		yield return new WaitForSeconds(2.4f);
		this.playerCharacter.PlayCharacterEffect("Vessel");
		// Waits until about 3 seconds before the surrender animation ends, because the 1 second
		// and 2.4 seconds already waited add up to 3.4.
		yield return new WaitForSeconds(this.playerAnimator.GetCurrentAnimatorStateInfo(0).length - 3f - 3.4f);
		GUI_FadeScreenHandler.instance.FadeScreenOut(false, 0.33f, true);
		yield return new WaitForSeconds(3.1f);
		// Undoes the lowered maximum HP and refills health before the game is finished, because
		// the failed repels had cut the maximum down.
		this.playerCharacter.getCharacterData.maximumHitPoints = this.playerMaxHP;
		this.playerCharacter.TakeHeal(9000f, true);
		PlayerData_Inventory.instance.getEquippedItems.EquipItem(saveChest);
		PlayerData_Inventory.instance.getEquippedItems.EquipItem(saveLegs);
		PlayerData_Inventory.instance.getEquippedItems.EquipItem(saveHands);
		GameHandler.instance.GameFinished(1);
		yield break;
	}

	/// <summary>
	/// Swaps the striking ring for its broken copy at the same pose and pushes its rigidbody pieces
	/// away from the player's graphic. The broken copy is destroyed after 5 seconds.
	/// </summary>
	private void DidRepelLightningStrike(int ringIndex)
	{
		this.deviceRings_broken[ringIndex].rotation = this.deviceRings_striking[ringIndex].rotation;
		this.deviceRings_broken[ringIndex].position = this.deviceRings_striking[ringIndex].position;
		this.deviceRings_broken[ringIndex].localScale = this.deviceRings_striking[ringIndex].localScale;
		this.deviceRings_broken[ringIndex].gameObject.SetActive(true);
		UnityEngine.Object.Destroy(this.deviceRings_broken[ringIndex].gameObject, 5f);
		foreach (Rigidbody rigidbody in this.deviceRings_broken[ringIndex].GetComponentsInChildren<Rigidbody>())
		{
			rigidbody.AddExplosionForce(7f, this.playerCharacter.getGraphicCarrier.transform.position, 10f, 0.2f, ForceMode.Impulse);
		}
		this.deviceRings_striking[ringIndex].gameObject.SetActive(false);
		foreach (ParticleSystem particleSystem in this.deviceSpheresAssaultLightnings)
		{
			particleSystem.Stop();
			foreach (AudioSource audioSource in this.as_LazerLoops)
			{
				audioSource.Stop();
			}
		}
		this.deviceRings[ringIndex].gameObject.SetActive(false);
		// Every ring other than index 0 gets the normal success effects and the next repel speech
		// line. Index 0 is the last ring broken, so it gets the device-destroyed animation, the
		// final shake and the kill effect instead.
		if (ringIndex != 0)
		{
			CameraShaker.Instance.ShakeOnce(this.repelSuccess_shake, this.playerCharacter.transform.position);
			this.repelSuccess_pse.Play();
			this.PlayNextRepelSpeechline();
		}
		else
		{
			this.shidraNpcAnimator.Play("Fight Intro Device Destroyed");
			CameraShaker.Instance.ShakeOnce(this.repelSuccess_final_shake, this.playerCharacter.transform.position);
			this.repelSuccess_final_pse.Play();
			Gameplay_Cinematic_Kill.instance.PlayKillEffect(true, this.playerCharacter.transform.position, false);
		}
		// A successful repel resets the fail count to 0, which restores full maximum HP and heals
		// the player.
		this.NewRepelFailCount(0);
		// Each break plays its own sound. As rings are lost, the idle loop is switched to thinner
		// clips, following the loopSoundClips tooltip order, and it is stopped when ring 0 breaks.
		switch (ringIndex)
		{
		case 0:
			this.SEP_RingBreaks[0].Play();
			this.ringsIdleAudioSource.Stop();
			return;
		case 1:
			this.SEP_RingBreaks[1].Play();
			this.ringsIdleAudioSource.clip = this.loopSoundClips[0];
			return;
		case 2:
			this.SEP_RingBreaks[2].Play();
			return;
		case 3:
			this.SEP_RingBreaks[3].Play();
			this.ringsIdleAudioSource.clip = this.loopSoundClips[1];
			return;
		case 4:
			this.SEP_RingBreaks[4].Play();
			return;
		case 5:
			this.SEP_RingBreaks[5].Play();
			this.ringsIdleAudioSource.clip = this.loopSoundClips[2];
			this.ringsIdleAudioSource.volume += 0.15f;
			return;
		case 6:
			this.SEP_RingBreaks[6].Play();
			return;
		default:
			return;
		}
	}

	private void FailedToRepelLightningStrike(int ringIndex)
	{
		foreach (ParticleSystem particleSystem in this.deviceSpheresAssaultLightnings)
		{
			particleSystem.Stop();
		}
		CameraShaker.Instance.ShakeOnce(this.repelFail_shake, this.playerCharacter.transform.position);
		this.repelFail_pse.Play();
		// Counts the miss. NewRepelFailCount lowers maximum HP and may start the surrender.
		this.NewRepelFailCount(this.repelFailCount + 1);
	}

	/// <summary>
	/// Sets the fail count and applies its effects in order: the tooltip, the new maximum HP, HP
	/// change listeners, then either the surrender or a speech line.
	/// </summary>
	private void NewRepelFailCount(int newAmount)
	{
		this.repelFailCount = newAmount;
		// The tooltip appears only once per encounter, on the third consecutive miss.
		if (this.repelFailCount == 3 && !this.didShowFailTooltipMessage)
		{
			this.didShowFailTooltipMessage = true;
			UIMessageHandler.instance.WriteMessage(UIMessageHandler.MessageType.Normal, new Volume_Message.MessageSetting[]
			{
				this.repelTooltipMessage
			});
		}
		if (this.repelFailCount == 0)
		{
			this.playerCharacter.getCharacterData.maximumHitPoints = this.playerMaxHP;
			this.playerCharacter.TakeHeal(9000f, true);
		}
		else
		{
			// Each miss removes one share of maximum HP, where the number of shares is
			// lightningStrikesToSurrenderTimes, and keeps 1 extra point. With 100 HP and 7
			// strikes, three misses give 1 + 100 - 100/7*3 ≈ 58.1, and seven give 1.
			this.playerCharacter.getCharacterData.maximumHitPoints = 1f + this.playerMaxHP - this.playerMaxHP / (float)this.lightningStrikesToSurrenderTimes * (float)this.repelFailCount;
		}
		CharacterDelegates.Delegate_OnAttributeChange delegate_onHpChange = this.playerCharacter.getDelegates.delegate_onHpChange;
		if (delegate_onHpChange != null)
		{
			delegate_onHpChange(this.playerCharacter.getCharacterData.currentHitPoints, this.playerCharacter.getCharacterData.maximumHitPoints);
		}
		// Reaching the limit starts the surrender cutscene instead of playing a fail line.
		if (this.repelFailCount == this.lightningStrikesToSurrenderTimes)
		{
			base.StartCoroutine(this.HandleSurrenderCutscene());
			return;
		}
		if (this.repelFailCount != 0)
		{
			this.PlayRandomFailSpeechline();
		}
	}

	/// <summary>
	/// Handler for the NPC's player-release delegate; it resumes whichever sequence is waiting on
	/// canContinueSequence.
	/// </summary>
	private void OnDialogOver()
	{
		this.canContinueSequence = true;
	}

	private void ReleasePlayer()
	{
		Character_CustomModule_PlayerController.instance.hardBlockInput = false;
		this.playerCharacter.blockAutoRotation = false;
		this.playerCharacter.RemoveProtection();
	}

	private void LockPlayer()
	{
		Character_CustomModule_PlayerController.instance.hardBlockInput = true;
		this.playerCharacter.SetProtection();
		this.playerCharacter.getMovementHandler.StopMovement();
		// Removes this object from the interaction handler so the intro can't be triggered again
		// during the cutscene.
		InteractionHandler.instance.RemoveInteractable(this);
	}

	protected override void OnInteract()
	{
		this.playerCharacter = Character_CustomModule_PlayerController.playerCharacter;
		this.playerAnimator = this.playerCharacter.getCharacterAnimator;
		this.canInteract = false;
		this.LockPlayer();
		SyncHandler.getGeneralData.engagedWithBoss = true;
		this.cutsceneHandlerRoutine = base.StartCoroutine(this.HandleCutscene());
		// Runs alongside the main sequence so the NPC rises while the player is still being
		// positioned.
		base.StartCoroutine(this.UnburrowShidraOnStartRoutine());
	}

	private IEnumerator UnburrowShidraOnStartRoutine()
	{
		yield return new WaitForSeconds(5.5f);
		// The Lerp alone only approaches y = 0. The added MoveTowards step of 0.1 units per second
		// makes y reach exactly 0, which lets this exact-equality loop finish.
		while (this.shidraNpcAnimator.transform.localPosition.y != 0f)
		{
			this.shidraNpcAnimator.transform.localPosition = Vector3.Lerp(this.shidraNpcAnimator.transform.localPosition, new Vector3(this.shidraNpcAnimator.transform.localPosition.x, 0f, this.shidraNpcAnimator.transform.localPosition.z), 1f * Time.deltaTime);
			this.shidraNpcAnimator.transform.localPosition = Vector3.MoveTowards(this.shidraNpcAnimator.transform.localPosition, new Vector3(this.shidraNpcAnimator.transform.localPosition.x, 0f, this.shidraNpcAnimator.transform.localPosition.z), 0.1f * Time.deltaTime);
			yield return null;
		}
		yield break;
	}

	public void EndCutscene()
	{
		this.ReleasePlayer();
	}

	public void EnableSpheres()
	{
		this.deviceSpheresCarrier.gameObject.SetActive(true);
	}

	private void PlayRandomFailSpeechline()
	{
		// The toggle makes only every second call speak, so the first, third and fifth misses get
		// a line.
		this.doPlayFailSpeechline = !this.doPlayFailSpeechline;
		if (!this.doPlayFailSpeechline)
		{
			return;
		}
		// Draws lines without repeats: terms are removed once used, and the list is refilled from
		// speechTerms_fail only when empty.
		if (this.playableFailSpeechTerms.Count == 0)
		{
			this.playableFailSpeechTerms = new List<string>(this.speechTerms_fail);
		}
		int index = UnityEngine.Random.Range(0, this.playableFailSpeechTerms.Count);
		this.shidraNpcHandler.WriteSpeechBubbleText(LocalizationManager.GetTranslation(this.playableFailSpeechTerms[index], false, 0, true, false, null, null), this.speechDuration);
		this.playableFailSpeechTerms.RemoveAt(index);
		this.SEP_DeviceHitPlayer.Play();
	}

	private void PlayNextRepelSpeechline()
	{
		// Repel lines play in array order, one per non-final ring break; the index only ever
		// increases.
		this.shidraNpcHandler.WriteSpeechBubbleText(LocalizationManager.GetTranslation(this.speechTerms_repel[this.lastPlayedRepelTermIndex], false, 0, true, false, null, null), this.speechDuration);
		this.lastPlayedRepelTermIndex++;
	}

	[Space(20f)]
	[SerializeField]
	private ParticleSystem pse_Start;

	[SerializeField]
	private ParticleSystem pse_assault;

	[SerializeField]
	private ParticleSystem pse_shidraCrawlIn;

	[SerializeField]
	private NpcHandler shidraNpcHandler;

	[SerializeField]
	private Animator shidraNpcAnimator;

	[SerializeField]
	private Animator platformAnimator;

	[SerializeField]
	private Animator kidneystoneAnimator;

	[SerializeField]
	private ParticleSystem ps_mote;

	[SerializeField]
	private Transform bindPoint;

	[Space]
	[SerializeField]
	private GameObject cameraVol_shidraEntrance;

	[SerializeField]
	private GameObject cameraVol_ringStrikesPhase;

	[Space]
	[SerializeField]
	private GlobalParameters.CameraShakeParameters.ShakePreset repelSuccess_shake;

	[SerializeField]
	private GlobalParameters.CameraShakeParameters.ShakePreset repelSuccess_final_shake;

	[SerializeField]
	private GlobalParameters.CameraShakeParameters.ShakePreset repelFail_shake;

	[SerializeField]
	private ParticleSystem repelAttempt_pse;

	[SerializeField]
	private ParticleSystem repelSuccess_pse;

	[SerializeField]
	private ParticleSystem repelSuccess_final_pse;

	[SerializeField]
	private ParticleSystem repelFail_pse;

	[SerializeField]
	private Volume_Message.MessageSetting repelTooltipMessage;

	[Space]
	[SerializeField]
	private Transform[] deviceRings;

	[SerializeField]
	private Transform[] deviceRings_striking;

	[SerializeField]
	private Transform[] deviceRings_broken;

	[SerializeField]
	private ParticleSystem[] deviceRingsPSE;

	[SerializeField]
	private Animator[] deviceRingsPSE_animator;

	[SerializeField]
	private Animator floatPositioningFixAnimator;

	[SerializeField]
	private Transform floatPositioningFixCarrier;

	[SerializeField]
	private Transform platformBusinessCarrier;

	[SerializeField]
	private CharacterEffects deviceSpheresCarrier;

	[SerializeField]
	private ParticleSystem[] deviceSpheresAssaultLightnings;

	[SerializeField]
	private ParticleSystem[] deviceSpheresDestroyPSE;

	[Space]
	[SerializeField]
	private GlobalSyncerFlag shidraFlag;

	[SerializeField]
	private GameObject introCarrier;

	[SerializeField]
	private GameObject fightCarrier;

	[SerializeField]
	private Transform shidraCharacterTransform;

	[Space]
	[SerializeField]
	[TermsPopup("")]
	private string[] speechTerms_repel;

	[SerializeField]
	[TermsPopup("")]
	private string[] speechTerms_fail;

	[Space]
	[SerializeField]
	private AudioSource music_shidraEntrance;

	[SerializeField]
	[Tooltip("0 first ring, 5 last ring. Should also include shidra responses in SEP")]
	private Profile_SoundEffect[] SEP_RingBreaks;

	[SerializeField]
	private AudioSource ringsIdleAudioSource;

	[SerializeField]
	[Tooltip("0 medium, 1 few, 2 only one")]
	private AudioClip[] loopSoundClips;

	[SerializeField]
	[Tooltip("Shidra speechlines for when hitting the player with the device.")]
	private Profile_SoundEffect SEP_DeviceHitPlayer;

	[SerializeField]
	private Profile_SoundEffect[] SEP_LazerWindups;

	[SerializeField]
	private AudioSource[] as_LazerLoops;

	[SerializeField]
	private AudioSource as_Surrender_PlayerTwitching;

	[Space(20f)]
	[SerializeField]
	private float timing_repelCooldown = 2f;

	[SerializeField]
	private float timing_deviceStartupLength = 12f;

	[SerializeField]
	private float timing_shidraEntranceLength = 20f;

	/// <summary>
	/// Number of misses without a repel that start the surrender; also the number of shares maximum
	/// HP is split into.
	/// </summary>
	[SerializeField]
	private int lightningStrikesToSurrenderTimes = 7;

	[SerializeField]
	private float speechDuration = 5f;

	/// <summary>
	/// Flips on each PlayRandomFailSpeechline call so only every second miss speaks.
	/// </summary>
	private bool doPlayFailSpeechline;

	/// <summary>
	/// Next entry of speechTerms_repel to play.
	/// </summary>
	private int lastPlayedRepelTermIndex;

	/// <summary>
	/// Misses since the last successful repel; drives maximum HP and surrender.
	/// </summary>
	private int repelFailCount;

	private bool didRepel;

	private CharacterHandler playerCharacter;

	private Animator playerAnimator;

	/// <summary>
	/// Set by OnDialogOver and cleared by the coroutine that was waiting on it.
	/// </summary>
	private bool canContinueSequence;

	/// <summary>
	/// Kept so the surrender cutscene can stop the main sequence.
	/// </summary>
	private Coroutine cutsceneHandlerRoutine;

	private Coroutine lightningAssaultRepelRoutine;

	private float playerMaxHP;

	/// <summary>
	/// Time.time after which a Parry press counts as a repel again.
	/// </summary>
	private float lightningAssaultRepelCooldown;

	private bool didShowFailTooltipMessage;

	/// <summary>
	/// Fail speech terms not yet used since the last refill.
	/// </summary>
	private List<string> playableFailSpeechTerms = new List<string>();
}
