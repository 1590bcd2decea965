/*
 * Runs a two-character boss fight whose progress is kept in a global sync flag. Start reads that
 * flag and does one of three things: it disables the encounter, restores the
 * defeated-but-not-absorbed state, or runs Init, which waits for both characters and wires their
 * HP, hit and modifier callbacks. Entering the zone plays an intro coroutine that calls Engage.
 * After that, Update starts one phase-1 superstate coroutine at a time, and each clears
 * currentSuperstateCoroutine when it finishes. When a watched character's HP drops to 1 or less,
 * the last character hit dies and the other becomes the phase-2 boss. Its death stores flag 2 and
 * opens the absorb cinematic, and the end of that cinematic stores flag 3.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;



public class Gameplay_Boss_Whisper : MonoBehaviour {
	/// <summary>
	/// Assigned in Awake, so it refers to the most recently awakened encounter.
	/// </summary>
	static public Gameplay_Boss_Whisper instance;

	#region Structs
	/// <summary>
	/// Cached references for one character, filled in Init; index a always matches
	/// whisperCharacters[a].
	/// </summary>
	[System.Serializable]
	private struct WhisperData {
		public CharacterHandler character;
		public AIController ai;
		public Animator animator;
	}



	/// <summary>
	/// Selects what Superstate_ChangeSide does once both characters finish moving; HandlePhase1Ai
	/// only ever passes None.
	/// </summary>
	private enum ChangeSideFollowup {
		Random,
		MassiveAttack,
		None
	}

	/// <summary>
	/// One step of Superstate_Scripted: Left sends the intention to whispers[0], Right to
	/// whispers[1], Both to each of them.
	/// </summary>
	[System.Serializable]
	private struct SS_ScriptedData { //Superstate Scripted Data.
		public Data_AIBehaviour_Intention intention;
		public Side side;
		public enum Side {
			Both,
			Right,
			Left
		}
	}

	#endregion



	/// <summary>
	/// 0 runs the intro path in Init, 1 skips straight to EnterPhase2Sequence; any other value does
	/// neither.
	/// </summary>
	[SerializeField][Range(0f, 1f)] int startingPhase;

	#region Intro Phase
	////
	////	EXCLUSIVE INTRO SEQUENCE DATA
	[Space(20)][Header("--Intro--")]

	[SerializeField] Transform ss_intro_playerStandPoint;
	[SerializeField] Transform ss_intro_cameraFocusPoint;
	#endregion



	#region Phase 1

	[Header("--Phase 1--")]
	[SerializeField] bool cycleSuperstates = true;
	/// <summary>
	/// Copied into currentSuperstate only when startingPhase is 0; 0 to 3 select a superstate in
	/// HandlePhase1Ai, -1 selects the scripted loop, and any other value starts nothing.
	/// </summary>
	[SerializeField] int startingSuperstate;
	int currentSuperstate = 0;
	/// <summary>
	/// Either 1 or -1. It is the sign of each character's target offset in Superstate_ChangeSide
	/// and is flipped after every crossing.
	/// </summary>
	int currentSide = 1;

	/// <summary>
	/// When set, Init engages at once with rocks and damage zones raised, skipping any intro.
	/// </summary>
	[SerializeField] bool testStart = false;

	[Space(20)]
	[Header("First Superstate")]
	[SerializeField][ReadOnly] Data_AIBehaviour_State ss_first_state;
	[SerializeField][ReadOnly][Tooltip("Wait how long before moving to duplicate part of the superstate?")] float ss_first_timeLimit = 15f;
	[SerializeField][ReadOnly][Tooltip("Force the second part of the superstate if the main whisperer falls below this hp threshold.")] float ss_first_hpThreshold = 0.7f;



	[Space]
	[Header("Change Side Superstate")]
	[SerializeField] float ss_changeSide_movementDistance = 6f;
	[SerializeField] Data_AIBehaviour_Intention_ShiftMovement ss_changeSide_intention;
	/// <summary>
	/// Pool drawn from uniformly for the Random follow-up; must be non-empty if that follow-up is
	/// used.
	/// </summary>
	[SerializeField] Data_AIBehaviour_Intention[] ss_postChangeSideIntentions;
	/// <summary>
	/// If the random pick is this asset, each character's movement target becomes the other
	/// character's transform.
	/// </summary>
	[SerializeField] Data_AIBehaviour_Intention ss_postChangeSideIntentions_comboDance;

	[Space(20)]
	[Header("Constrained Combat Superstate")]
	[SerializeField] float constrainedCombatDuration = 10f;
	/// <summary>
	/// AI state both characters enter for the constrained-combat superstate.
	/// </summary>
	[SerializeField] Data_AIBehaviour_State ss_constrainedCombat_state;

	[Space]
	[Header("Massive Zone Data")]
	[SerializeField] GameObject ss_massiveZone_formationPrefab;
	[SerializeField] GameObject[] ss_massiveAttack_formations;
	[SerializeField] bool ss_massiveAttack_isRandom = false;
	[SerializeField] Data_AIBehaviour_Intention ss_ss3_intention;

	CharacterHandler playerCharacter;


	/// <summary>
	/// Death action for the character killed at the phase change; InitInDeadPreAbsorbedState also
	/// plays it on both characters.
	/// </summary>
	[SerializeField] Data_Character_Action phaseChange_dyingChar_deathAction;


	#endregion

	#region Phase 2
	////
	////	EXCLUSIVE PHASE 2 DATA
	[Space(20)][Header("--Phase 2--")]
	[SerializeField] float phase2_hitPoints = 600f;
	[SerializeField] Data_AIBehaviour_State phase2State;
	[SerializeField] Data_Character_Action phase2Boss_deathAction;
	#endregion


	[Space(20)]
	[SerializeField] [Tooltip("What scenes should be loaded durning the boss encounter. Those scenes will automatically stream back in when the encounter ends.")] List<string> encounterScenes = new List<string>();


	[SerializeField] Transform phase2EnterParticlesCarrier;
	[SerializeField] Animator phase2_backgroundRockheadCarrier;
	[SerializeField] Animator phase2_backgroundRockheadAnimator;
	[SerializeField] EffectHandler.CommonSoundData phase2_newTakeHitSound;
	

    [Space][Header("Test")]
	[SerializeField] SS_ScriptedData[] ss_scriptedData;


	[Space][Header("References")]
	[SerializeField] CharacterHandler[] whisperCharacters;
	[SerializeField] Data_AIBehaviour_State defaultAiState;
	/// <summary>
	/// Off from Awake until Engage, and off again when the absorb cinematic finishes.
	/// </summary>
	[SerializeField] Transform physicalBoundries;
	[SerializeField] Animator[] risingRocks;
	[SerializeField] Animator[] sideDamageZones;
	[SerializeField] ProCamera2DTriggerBoundaries camBoundry;

	[Space]
	[SerializeField] MusicHandler.MusicData[] phasesMusic;
	[SerializeField] AudioSource backgroundPillarAmbience;

	[Space]
	[SerializeField] GameObject firstIntro_generalCarrier;
	[SerializeField] Animator firstIntro_rockheadAnimator;
	[SerializeField] EffectHandler.CommonSoundData firstIntro_rockheadQQ;
	[SerializeField] Animator firstIntro_rockheadPillarAnimator;
	[SerializeField] GameObject firstIntro_speechTextVolume;
	[SerializeField] ParticleSystem firstIntro_rockheadBreathParticles;


	[Space]
	[SerializeField] Profile_Family family_Whisperer;
	/// <summary>
	/// Stored progress: 0 before the first visit, 1 after the first intro starts, 2 after the
	/// phase-2 boss dies, 3 after absorption.
	/// </summary>
	[SerializeField] GlobalSyncerFlag targetGlobalFlag;
	[SerializeField] Animator[] backgroundPillarAnimators;

	[SerializeField] GameObject absorbCinematic;
	[SerializeField] GameObject postBossPullablePlatform;






	public int getCurrentPhase => currentPhase; //0 = First whisper isn't dead, 1 = Second whisper isn't dead, 2 = absorption cinematic - just whispers left.

	/// <summary>
	/// Shared by both modifier handlers so a copied effect cannot bounce back within 0.1 s.
	/// </summary>
	float lastTMEShareTime;


	/// <summary>
	/// Set once by Engage; Engage and PlayerEnteredEncounterZone both return early once it is true.
	/// </summary>
	bool didEngage = false;
	bool didInit = false;

	int currentPhase = 0;



	WhisperData[] whispers;


	CharacterHandler phase2Boss;
	/// <summary>
	/// Time the phase change began, used by BossHpChange to ignore low HP for the next second.
	/// </summary>
	float phaseChangeTime;
	/// <summary>
	/// Updated by the hit callbacks; EnterPhase2Sequence kills this character and keeps the other
	/// one.
	/// </summary>
	CharacterHandler lastBossHitted;


	bool didPlayPhase1Music = false;


	/// <summary>
	/// While non-null, HandlePhase1Ai starts nothing new. Each superstate sets it back to null at
	/// its end, and EnterPhase2Sequence stops it.
	/// </summary>
	Coroutine currentSuperstateCoroutine = null;
	/// <summary>
	/// X positions of whispers[0] and whispers[1] captured when a constrained or scripted
	/// superstate starts.
	/// </summary>
	float[] originalCombatPositions;


	void Awake () {
		instance = this;

		// Arena walls and camera limits stay off until Engage turns them on.
		physicalBoundries.gameObject.SetActive(false);
		camBoundry.gameObject.SetActive(false);
	}

	void Start () {
		foreach(Animator sideDamageZone in sideDamageZones) {
			sideDamageZone.gameObject.SetActive(false);
		}
		// 3 means already absorbed: pillars are frozen on Idle, the background pieces are hidden
		// and the encounter object is switched off. 2 means killed but not absorbed.
		switch (SyncHandler.GetGlobalFlagValue(targetGlobalFlag)) {
			case 3:
				foreach (Animator backgroundPillar in backgroundPillarAnimators) {
					backgroundPillar.Play("Idle"); backgroundPillar.speed = 0f;
				}
				phase2_backgroundRockheadCarrier.gameObject.SetActive(false);
				backgroundPillarAmbience.gameObject.SetActive(false);
				gameObject.SetActive(false);
				break;
			case 2:
				InitInDeadPreAbsorbedState();
				break;
			default:
				StartCoroutine(Init());
				break;
		}
	}

	

	/// <summary>
	/// Must finish before the phase-1 loop runs, because HandlePhase1Ai checks didInit and the
	/// superstates read whispers.
	/// </summary>
	IEnumerator Init () {
		postBossPullablePlatform.SetActive(false);

		foreach(CharacterHandler whisper in whisperCharacters) {
			// Waits for every character's own initialisation, since the cached animator and AI
			// controller come from it.
			while(whisper.didInit == false) {
				yield return null;
			}
		}

		
		whispers = new WhisperData[whisperCharacters.Length];
		for(int a = 0; a < whisperCharacters.Length; a ++) {
			whispers[a].character = whisperCharacters[a];
			whispers[a].animator = whisperCharacters[a].getCharacterAnimator;
			whispers[a].ai = whisperCharacters[a].getAiController;

			// The second character uses a different idle blend value.
			if(a == 1) {
				whispers[a].animator.SetFloat("Idle State", 1f);
			}
		}


		// Only the main character's HP drives the phase change here; the second is added below
		// only for a phase-0 start.
		whisperCharacters[0].getDelegates.delegate_onHpChange += BossHpChange;
		whisperCharacters[0].getDelegates.delegate_combat_hitTaken += HitTaken_Main;

		whisperCharacters[1].getDelegates.delegate_combat_hitTaken += HitTaken_Second;

		// Timed modifier effects added or refreshed on either character are copied to the other by
		// the Boss TME handlers.
		whisperCharacters[0].getModifierHandler.delegate_timedModifierEffectAdded += Boss1TMEApplied;
		whisperCharacters[1].getModifierHandler.delegate_timedModifierEffectAdded += Boss2TMEApplied;

		whisperCharacters[0].getModifierHandler.delegate_timedModifierEffectRefreshed += Boss1TMEApplied;
		whisperCharacters[1].getModifierHandler.delegate_timedModifierEffectRefreshed += Boss2TMEApplied;


		
		firstIntro_generalCarrier.SetActive(false);
		foreach (Animator backgroundPillar in backgroundPillarAnimators) {
			backgroundPillar.Play("Normal");
			backgroundPillar.SetInteger("State", 1);
		}

		if (startingPhase == 0) {
			currentSuperstate = startingSuperstate;

			whisperCharacters[1].getDelegates.delegate_onHpChange += BossHpChange;

			
			if(testStart) {
				ToggleRisingRocks(true);
				ToggleSideDamageZones(true);
				Engage(Character_CustomModule_PlayerController.playerCharacter);
			}
			else {
				// On flag 0 the intro props are shown, but the speech volume stays hidden until
				// Superstate_Intro_First enables it.
				if(SyncHandler.GetGlobalFlagValue(targetGlobalFlag) == 0) {
					firstIntro_generalCarrier.SetActive(true);
					firstIntro_speechTextVolume.SetActive(false);
				}
			}
		}
		else if(startingPhase == 1) {
			// Phase-1 start: the second character is treated as last hit, so the main character
			// survives into phase 2.
			ToggleRisingRocks(true);
			ToggleSideDamageZones(true);
			Engage(Character_CustomModule_PlayerController.playerCharacter);
			lastBossHitted = whisperCharacters[1];
			StartCoroutine(EnterPhase2Sequence());
		}


		// Assigned last; the superstates and constrained-combat callback read it.
		playerCharacter = Character_CustomModule_PlayerController.playerCharacter;
		didInit = true;
	}









	void Update () {
		// Does nothing until Init has finished and Engage has run, and only in phase 0.
		HandlePhase1Ai();
	}

	#region Boss Data
	///
	///	BOSS DATA TRANSMITING
	void Boss1TMEApplied(Profile_ModifierEffect modifierEffect, float currentDuration, float maxDuration, int stacksApplied) {
		// Refreshes are not unsubscribed below, so this 0.1 s window also keeps a copied effect
		// from echoing back. For example, an effect on the main character at t = 5.00 is copied to
		// the second, and callbacks before 5.10 are ignored.
		if(Time.time - lastTMEShareTime < 0.1f) {
			return;
		}

		lastTMEShareTime = Time.time;
		
		// The second character's added-callback is detached during the copy so the apply does not
		// call Boss2TMEApplied and copy back.
		whisperCharacters[1].getModifierHandler.delegate_timedModifierEffectAdded -= Boss2TMEApplied;
		whispers[1].character.getModifierHandler.ApplyTimedModifier(modifierEffect, currentDuration, maxDuration, stacksApplied);
		whisperCharacters[1].getModifierHandler.delegate_timedModifierEffectAdded += Boss2TMEApplied;
	}

	void Boss2TMEApplied(Profile_ModifierEffect modifierEffect, float currentDuration, float maxDuration, int stacksApplied) {
		// Mirror of Boss1TMEApplied, copying from the second character to the main one under the
		// same 0.1 s window.
		if(Time.time - lastTMEShareTime < 0.1f) {
			return;
		}

		lastTMEShareTime = Time.time;
		
		whisperCharacters[0].getModifierHandler.delegate_timedModifierEffectAdded -= Boss1TMEApplied;
		whispers[0].character.getModifierHandler.ApplyTimedModifier(modifierEffect, currentDuration, maxDuration, stacksApplied);
		whisperCharacters[0].getModifierHandler.delegate_timedModifierEffectAdded += Boss1TMEApplied;
	}
	#endregion












	#region Phase 1
	////
	////	PHASE 1 AI
	///
	///	ENTRY POINT
	public void PlayerEnteredEncounterZone () {
		if(didEngage) {
			return;
		}

		// The first visit plays the long intro and stores flag 1 at once, so any later visit plays
		// the shorter intro.
		if(SyncHandler.GetGlobalFlagValue(targetGlobalFlag) == 0) {
			//Intro sequence
			currentSuperstateCoroutine = StartCoroutine(Superstate_Intro_First());
			SyncHandler.SetGlobalFlagValue(targetGlobalFlag, 1);
		}
		else if(SyncHandler.GetGlobalFlagValue(targetGlobalFlag) == 1) {
			// On flag 2 or 3 neither intro starts and Engage is never reached from here.
			currentSuperstateCoroutine = StartCoroutine(Superstate_Intro_Consecutive());
		}



		SyncHandler.getGeneralData.engagedWithBoss = true;
		
	}


	
	/// <summary>
	/// Dispatcher for phase 1: with cycleSuperstates on and a start of 0, it runs ChangeSide,
	/// Constrained, ChangeSide, Constrained, then repeats. With it off, the same superstate runs
	/// again each time.
	/// </summary>
	void HandlePhase1Ai () {
		if(didEngage == false || didInit == false) {
			return;
		}

		if(currentPhase != 0) {
			return;
		}

		if(currentSuperstateCoroutine != null) {
			return;
		}
		

		if(currentSuperstate == 0) {
			if(cycleSuperstates) {
				currentSuperstate ++;
			}

			currentSuperstateCoroutine = StartCoroutine(Superstate_ChangeSide(ChangeSideFollowup.None));
		}
		else if(currentSuperstate == 1) {
			if(cycleSuperstates) {
				currentSuperstate ++;
			}

			currentSuperstateCoroutine = StartCoroutine(Superstate_ConstrainedCombat());
		}
		else if(currentSuperstate == 2) {
			if(cycleSuperstates) {
				currentSuperstate ++;
			}

			currentSuperstateCoroutine = StartCoroutine(Superstate_ChangeSide(ChangeSideFollowup.None));
		}
		else if(currentSuperstate == 3) {
			if(cycleSuperstates) {
				currentSuperstate = 0;
			}

			currentSuperstateCoroutine = StartCoroutine(Superstate_ConstrainedCombat());
		}
		else if(currentSuperstate == -1) {
			// The scripted loop never clears currentSuperstateCoroutine, so it runs until
			// EnterPhase2Sequence stops it.
			currentSuperstateCoroutine = StartCoroutine(Superstate_Scripted());
		}
	}
	#endregion

	#region Superstates

	///
	///	SUPERSTATE - SCRIPTED
	///
	IEnumerator Superstate_Scripted () {
		originalCombatPositions = new float[] { whispers[0].character.transform.position.x, whispers[1].character.transform.position.x };
		
		int currentIntention = 0;

		while(true) {
			// Left and Both address whispers[0]; Right and Both address whispers[1].
			if(ss_scriptedData[currentIntention].side == SS_ScriptedData.Side.Both || ss_scriptedData[currentIntention].side == SS_ScriptedData.Side.Left) {
				whispers[0].ai.ExecuteIntention(ss_scriptedData[currentIntention].intention);
			}
			if(ss_scriptedData[currentIntention].side == SS_ScriptedData.Side.Both || ss_scriptedData[currentIntention].side == SS_ScriptedData.Side.Right) {
				whispers[1].ai.ExecuteIntention(ss_scriptedData[currentIntention].intention);
			}

			// The next step starts only after both characters have no current intention, plus a
			// one-second pause.
			while(allWhispersAreFree == false) {
				yield return null;
			}

			// Wraps around: with three entries the steps run 0, 1, 2, 0, 1, and so on.
			currentIntention = (currentIntention + 1) % ss_scriptedData.Length;

			yield return new WaitForSeconds(1f);
		}
	}


	///
	///	SUPERSTATE - CONSTRAINED COMBAT
	IEnumerator Superstate_ConstrainedCombat () {
		// These positions are read by Superstate_ConstrainedCombat_IntentionExecuted to steer each
		// character back toward where it stood.
		originalCombatPositions = new float[] { whispers[0].character.transform.position.x, whispers[1].character.transform.position.x };

		whispers[0].ai.TransitToState(ss_constrainedCombat_state);
		whispers[1].ai.TransitToState(ss_constrainedCombat_state);

		// The handler is detached again below once the duration is over.
		whispers[0].ai.delegate_StateIntentionExecuted += Superstate_ConstrainedCombat_IntentionExecuted;
		whispers[1].ai.delegate_StateIntentionExecuted += Superstate_ConstrainedCombat_IntentionExecuted;

		float superstateStartTime = Time.time;

		while(true) {
			// After constrainedCombatDuration seconds, auto execution is paused so no new
			// intention starts while the running ones finish.
			if(Time.time - superstateStartTime > constrainedCombatDuration) {
				whispers[0].ai.autoExecuteStateIntentions = false;
					whispers[1].ai.autoExecuteStateIntentions = false;

					while(allWhispersAreFree == false) {
						yield return null;
					}

					// Auto execution is restored only after both characters are idle, leaving them
					// ready for the next superstate.
					whispers[0].ai.autoExecuteStateIntentions = true;
					whispers[1].ai.autoExecuteStateIntentions = true;


					whispers[0].ai.delegate_StateIntentionExecuted -= Superstate_ConstrainedCombat_IntentionExecuted;
					whispers[1].ai.delegate_StateIntentionExecuted -= Superstate_ConstrainedCombat_IntentionExecuted;


					currentSuperstateCoroutine = null;
					yield break;
			}

			yield return null;
		}
	}


	/// <summary>
	/// Runs after each state intention. Every active, idle character's Target Side is set to -1 if
	/// it stands to the right of its reference point and to 1 otherwise. The reference is its start
	/// x, or the player's x once it is within 0.5 of that start. Example: start 10 and current 13
	/// gives 3, so the value is -1.
	/// </summary>
	void Superstate_ConstrainedCombat_IntentionExecuted (Data_AIBehaviour_State.StateIntention stateIntention, bool firingLeads) {
		for(int a = 0; a < whispers.Length; a ++) {
			if(whispers[a].character.gameObject.activeSelf) {
				if(!whispers[a].ai.getCurrentIntention) {
					float distanceToOriginalPoint = whispers[a].character.transform.position.x - originalCombatPositions[a];

					if(Mathf.Abs(distanceToOriginalPoint) < 0.5f) {
						distanceToOriginalPoint = whispers[a].character.transform.position.x - playerCharacter.transform.position.x;
					}

					whispers[a].animator.SetFloat("Target Side", distanceToOriginalPoint > 0f ? -1f : 1f);
				}
			}
		}
	}





















	
	IEnumerator MovePlayerToIntroPoint () {
		// Walks the player one frame at a time toward the stand point until within 0.3 units on x.
		while(Mathf.Abs(playerCharacter.transform.position.x - ss_intro_playerStandPoint.position.x) > 0.3f) {
			playerCharacter.FaceTowardsPoint(ss_intro_playerStandPoint.position);
			playerCharacter.moveOrderDirection = playerCharacter.getFacingDirection;

			yield return null;
		}

		playerCharacter.moveOrderDirection = 0;
	}
	///
	///	SUPERSTATE - Intro
	//First encounter
	IEnumerator Superstate_Intro_First () {
		GUIHandler.instance.FadeHudOut(false, false);

		// Both characters are protected during the cinematic and released just before Engage.
		whisperCharacters[0].SetProtection();
		whisperCharacters[1].SetProtection();

		whisperCharacters[0].getCharacterAnimator.Play("Intro Main Idle");
		whisperCharacters[1].getCharacterAnimator.Play("Intro Second Idle");

		// Player input stays blocked until the end of the intro; the camera also holds on the
		// focus point until then.
		Character_CustomModule_PlayerController.instance.hardBlockInput = true;
		ProCamera2D.Instance.AddCameraTarget(ss_intro_cameraFocusPoint, 1f, 1f, 2f);
		// Runs alongside this sequence, so the timed waits below do not wait for the player to
		// arrive.
		StartCoroutine(MovePlayerToIntroPoint());
		firstIntro_speechTextVolume.SetActive(true);


		firstIntro_rockheadAnimator.Play("Whisper Intro Start");
		yield return new WaitForSeconds(2.4f);


		firstIntro_rockheadAnimator.SetInteger("State", 16);
		firstIntro_rockheadAnimator.CrossFadeInFixedTime("Initial Scared 1", 0.2f);
		EffectHandler.instance.PlayCommonSoundEffectAtPoint(firstIntro_rockheadAnimator.transform.position, firstIntro_rockheadQQ);


		yield return new WaitForSeconds(4f);

		whisperCharacters[0].getCharacterAnimator.CrossFadeInFixedTime("Intro First Unique", 0.25f);
		
		yield return new WaitForSeconds(6f);

		
		firstIntro_rockheadAnimator.SetInteger("State", 0);
		firstIntro_rockheadAnimator.CrossFadeInFixedTime("Whisper Intro End", 0.3f);
		firstIntro_rockheadBreathParticles.Play();
		firstIntro_rockheadPillarAnimator.Play("Play");


		yield return new WaitForSeconds(2f);

		whisperCharacters[1].getCharacterAnimator.CrossFadeInFixedTime("Intro Second End", 0.25f);


		yield return new WaitForSeconds(2f);
		
		// Music is guarded so the intro and Engage start it only once between them.
		if(!didPlayPhase1Music) {
			MusicHandler.instance.PlayMusic(phasesMusic[0], false); didPlayPhase1Music = true;
		}
		ToggleRisingRocks(true);

		GUIHandler.instance.FadeHudIn(true, false);

		yield return new WaitForSeconds(1.5f);

		Character_CustomModule_PlayerController.instance.hardBlockInput = false;
		firstIntro_generalCarrier.SetActive(false);
		whisperCharacters[0].RemoveProtection();
		whisperCharacters[1].RemoveProtection();
		ProCamera2D.Instance.RemoveCameraTarget(ss_intro_cameraFocusPoint, 2f);
		Engage(Character_CustomModule_PlayerController.playerCharacter);

		yield return new WaitForSeconds(0.5f);

		// Side damage zones appear half a second after engaging.
		ToggleSideDamageZones(true);

		// Clearing this lets HandlePhase1Ai start the first combat superstate.
		currentSuperstateCoroutine = null;
	}



	
	//Consecutive encounters
	IEnumerator Superstate_Intro_Consecutive () {
		whisperCharacters[0].SetProtection();
		whisperCharacters[1].SetProtection();

		whisperCharacters[0].getCharacterAnimator.Play("Intro Main Idle");
		whisperCharacters[1].getCharacterAnimator.Play("Intro Second Idle");

		Character_CustomModule_PlayerController.instance.hardBlockInput = true;
		ProCamera2D.Instance.AddCameraTarget(ss_intro_cameraFocusPoint, 1f, 1f, 2f);
		// Unlike the first intro, this walk is inline, so the timed steps only begin once the
		// player has arrived.
		while(Mathf.Abs(playerCharacter.transform.position.x - ss_intro_playerStandPoint.position.x) > 0.3f) {
			playerCharacter.FaceTowardsPoint(ss_intro_playerStandPoint.position);
			playerCharacter.moveOrderDirection = playerCharacter.getFacingDirection;

			yield return null;
		}
		playerCharacter.moveOrderDirection = 0;

		yield return new WaitForSeconds(2f);
		whisperCharacters[0].getCharacterAnimator.CrossFadeInFixedTime("Intro Main End", 0.25f);
		
		yield return new WaitForSeconds(2f);

		whisperCharacters[1].getCharacterAnimator.CrossFadeInFixedTime("Intro Second End", 0.25f);


		yield return new WaitForSeconds(1f);
		
		ToggleRisingRocks(true);

		if(!didPlayPhase1Music) {
			MusicHandler.instance.PlayMusic(phasesMusic[0], false); didPlayPhase1Music = true;
		}

		yield return new WaitForSeconds(1.5f);

		Character_CustomModule_PlayerController.instance.hardBlockInput = false;
		whisperCharacters[0].RemoveProtection();
		whisperCharacters[1].RemoveProtection();
		ProCamera2D.Instance.RemoveCameraTarget(ss_intro_cameraFocusPoint, 2f);
		Engage(Character_CustomModule_PlayerController.playerCharacter);

		yield return new WaitForSeconds(0.5f);

		ToggleSideDamageZones(true);

		currentSuperstateCoroutine = null;
	}


	///
	///	SUPERSTATE - CHANGE SIDE
	///
	IEnumerator Superstate_ChangeSide (ChangeSideFollowup followup) {
		// Sends the characters to opposite ends of the arena. With currentSide 1, distance 6 and
		// this object at x 0, whispers[0] heads to x 6 and whispers[1] heads to x -6, with Target
		// Side set to -1 and 1. The flip below swaps their ends next time.
		for(int a = 0; a < whispers.Length; a ++) {
			whispers[a].ai.TransitToState(defaultAiState);

			int multiplier = a == 0 ? 1 : -1;
			// The returned intention is cast to the shift-movement type, and its target point is
			// set after execution starts.
			Data_AIBehaviour_Intention_ShiftMovement intentionData = (Data_AIBehaviour_Intention_ShiftMovement)whispers[a].ai.ExecuteIntention(ss_changeSide_intention);
			intentionData.targetPoint = transform.position + Vector3.right * ss_changeSide_movementDistance * currentSide * multiplier;

			whispers[a].animator.SetFloat("Target Side", currentSide * multiplier * -1);
		}

		currentSide *= -1;

		bool didPlayMeet = false;
		bool waitForMovement = true;

		while(waitForMovement) {
			if(!didPlayMeet) {
				float staffPosItGo = whispers[0].character.transform.position.x;
				float fakePosItGo = whispers[1].character.transform.position.x;
				// The first frame they come within 2.5 units, both play the meet animation once,
				// stop hitting and switch to acceleration 0.3.
				if(Mathf.Abs(staffPosItGo - fakePosItGo) < 2.5f) {
					didPlayMeet = true;

					whispers[0].character.getCharacterAnimator.SetFloat("Dance Side", currentSide);
					whispers[1].character.getCharacterAnimator.SetFloat("Dance Side", currentSide * -1);
					
					whispers[0].character.getCharacterAnimator.CrossFadeInFixedTime("Travel Meet Whisper", 0.2f);
					whispers[1].character.getCharacterAnimator.CrossFadeInFixedTime("Travel Meet Whisper", 0.2f);

					whispers[0].character.StopHitting();
					whispers[1].character.StopHitting();

					((Data_AIBehaviour_Intention_ShiftMovement)whispers[0].ai.getCurrentIntention).accelerationValue = 0.3f;
					((Data_AIBehaviour_Intention_ShiftMovement)whispers[1].ai.getCurrentIntention).accelerationValue = 0.3f;
				}
			}
			
			
			// Movement is over when neither character has a current intention.
			if(allWhispersAreFree) {
				waitForMovement = false;
			}
			yield return null;
		}

		if(followup == ChangeSideFollowup.Random) {
			whispers[0].character.getCharacterAnimator.SetFloat("Target Side", currentSide);
			whispers[1].character.getCharacterAnimator.SetFloat("Target Side", currentSide * -1);

			// Random.Range with ints excludes the upper bound, so every index of the pool can be
			// picked.
			Data_AIBehaviour_Intention r = ss_postChangeSideIntentions[Random.Range(0, ss_postChangeSideIntentions.Length)];
			whispers[0].ai.ExecuteIntention(r);
			whispers[1].ai.ExecuteIntention(r);

			if(r == ss_postChangeSideIntentions_comboDance) {
				//target whisper 2 as whisper 1 target transform and vice versa.
				((Data_AIBehaviour_Intention_ShiftMovement)whispers[0].ai.getCurrentIntention).targetTransform = whispers[1].character.transform;
				((Data_AIBehaviour_Intention_ShiftMovement)whispers[1].ai.getCurrentIntention).targetTransform = whispers[0].character.transform;
			}
		}
		else if(followup == ChangeSideFollowup.MassiveAttack) {
			whispers[0].ai.ExecuteIntention(ss_ss3_intention);
			whispers[1].ai.ExecuteIntention(ss_ss3_intention);

			// The formation is spawned 2.866 s after the intention starts.
			yield return new WaitForSeconds(2.866f);



			GameObject objektiMagect = Instantiate(ss_massiveZone_formationPrefab, transform.position, Quaternion.identity);
			objektiMagect.transform.parent = transform;
			objektiMagect.GetComponent<Gameplay_Projectile_FormationHandler>().SetOwnerCharacter(whispers[0].character);
		}


		// Waits for any follow-up intention to end before handing control back to HandlePhase1Ai.
		while(allWhispersAreFree == false) {
			yield return null;
		}

		currentSuperstateCoroutine = null;
	}



	/// <summary>
	/// True when no character in whispers has a current intention; an empty array also gives true.
	/// </summary>
	bool allWhispersAreFree {
		get {
			foreach(WhisperData d in whispers) {
				if(d.ai.getCurrentIntention != null) {
					return false;
				}
			}
			return true;
		}
	}
	#endregion















	#region Phase 1 <-> 2
	////
	////	PLAYER INTERACTION
	void Engage (CharacterHandler newTarget) {
		// Runs once, and only for a player character; later or non-player calls are ignored.
		if(didEngage == true || newTarget == null || newTarget.getIsPlayer == false) {
			return;
		}
		didEngage = true;


		// The first HUD tracks the main character, whisperCharacters[0].
		GUI_BossHud.instance.EnterBossHud(whisperCharacters[0], false);

		// Both characters become camera targets; Phase2BossDied removes them again.
		foreach(WhisperData d in whispers) {
			ProCamera2D.Instance.AddCameraTarget(d.character.transform, 0.6f, 0.6f);
		}

		if(!didPlayPhase1Music) {
			MusicHandler.instance.PlayMusic(phasesMusic[0], false); didPlayPhase1Music = true;
		}
		LevelManager.instance.SetEncounterScenes(encounterScenes);


		physicalBoundries.gameObject.SetActive(true);
		camBoundry.gameObject.SetActive(true);
	}
	
	
	
	
	
	/// <summary>
	/// HP of 1 or less counts as death. In phase 0 it starts the phase change. In phase 1 it ends
	/// the fight, but only if more than a second has passed since the change, so low readings
	/// arriving right after the switch are ignored.
	/// </summary>
	void BossHpChange (float current, float max) {
		if(current <= 1f) {
			if(currentPhase == 0) {
				phaseChangeTime = Time.time;
				StartCoroutine(EnterPhase2Sequence());
			}
			else if(currentPhase == 1) {
				if(Time.time - phaseChangeTime > 1f) {
					Phase2BossDied();
				}
			}
		}
	}
	#endregion


















	/// <summary>
	/// The hit handlers only record which character was struck last; EnterPhase2Sequence uses that
	/// to choose who dies.
	/// </summary>
	void HitTaken_Main (HitParameters hitParams) {
		lastBossHitted = whisperCharacters[0];
	}

	void HitTaken_Second (HitParameters hitParams) {
		lastBossHitted = whisperCharacters[1];
	}

	
	IEnumerator EnterPhase2Sequence () {
		// Stops whatever phase-1 superstate is running; setting currentPhase to 1 keeps
		// HandlePhase1Ai from starting another.
		if(currentSuperstateCoroutine != null) {
			StopCoroutine(currentSuperstateCoroutine);
			currentSuperstateCoroutine = null;
		}


		currentPhase = 1;
		whisperCharacters[0].GetComponent<Gameplay_Character_LinkHP>().StopLinking();

		MusicHandler.instance.StopMusic(false);
		GUI_BossHud.instance.ExitBossHud();



		// If neither character was ever hit, the one to die is picked at random; Random.Range(0,
		// 2) returns 0 or 1.
		if(lastBossHitted == null) {
			lastBossHitted = whisperCharacters[Random.Range(0, 2)];
		}

		if(lastBossHitted == whisperCharacters[0]) {
			phase2Boss = whisperCharacters[1];
		}
		else {
			phase2Boss = whisperCharacters[0];
		}


		lastBossHitted.SetProtection(false);
		phase2Boss.SetProtection(false);


		// Stops the survivor from taking new intentions, so the wait below ends once its current
		// one finishes.
		phase2Boss.getAiController.autoExecuteStateIntentions = false;

		lastBossHitted.FinishCurrentAction();
		lastBossHitted.getAiController.FinishCurrentIntention(false);
		lastBossHitted.getAiController.TransitToState(defaultAiState);
		lastBossHitted.ExecuteAction(phaseChange_dyingChar_deathAction);
		lastBossHitted.gameObject.layer = LayerMask.NameToLayer("CharacterGhost");
		lastBossHitted.FlagAsDead();

		// Forces the ghost layer on every frame for three seconds, so the dead character still
		// ends up on CharacterGhost if something changes its layer meanwhile.
		StartCoroutine(HotFix_MakeSureDeadBossStaysGhost(lastBossHitted.gameObject));
		// After half a second the dead character slides to z 1, while the survivor is moved to z 0
		// further down.
		StartCoroutine(MoveCharacterZ(lastBossHitted.transform, 1f, 0.5f));

		while(phase2Boss.getAiController.getCurrentIntention != null) {
			yield return null;
		}
		

		foreach(Animator a in backgroundPillarAnimators) {
			a.SetInteger("State", 2);
		}
		// Pillar animation speed is doubled, eased in by ChangeBackgroundPillarsSpeed.
		StartCoroutine(ChangeBackgroundPillarsSpeed(2f));

		yield return new WaitForSeconds(1f);
		
		lastBossHitted.playKillCinematicOnDeath = true;
		phase2Boss.getAiController.TransitToState(phase2State);
		// Maximum HP is set first, then current HP is copied from it, so the survivor starts phase
		// 2 at full phase2_hitPoints.
		phase2Boss.getCharacterData.maximumHitPoints = phase2_hitPoints;
		phase2Boss.getCharacterData.currentHitPoints = phase2Boss.getCharacterData.maximumHitPoints;
		phase2Boss.getCharacterData.soundModule.takeDamage = phase2_newTakeHitSound;
		StartCoroutine(MoveCharacterZ(phase2Boss.transform, 0f, 2.7f));



		yield return new WaitForSeconds(3f);

		
		foreach(ParticleSystem p in phase2EnterParticlesCarrier.GetComponentsInChildren<ParticleSystem>()) {
			p.Play();
		}

		phase2_backgroundRockheadCarrier.Play("Fall");
		phase2_backgroundRockheadAnimator.CrossFade("Dance", 1f);
		
		MusicHandler.instance.PlayMusic(phasesMusic[1], false);


		yield return new WaitForSeconds(2f);
		
		// The survivor only starts fighting after the roughly six seconds of transition above.
		phase2Boss.RemoveProtection();
		phase2Boss.getAiController.autoExecuteStateIntentions = true;


		GUI_BossHud.instance.EnterBossHud(phase2Boss, false);
	}



	/// <summary>
	/// Each pillar eases from its current speed to speed times multiplier at 0.6 per second. For
	/// example, 1 with multiplier 2 reaches 2 in about 1.7 s, and 0 stops the pillars. The loop
	/// ends once every pillar equals its target, which MoveTowards reaches exactly.
	/// </summary>
	IEnumerator ChangeBackgroundPillarsSpeed (float multiplier) {
		float[] targetSpeeds = new float[backgroundPillarAnimators.Length];
		for(int a = 0; a < targetSpeeds.Length; a ++) {
			targetSpeeds[a] = backgroundPillarAnimators[a].speed * multiplier;
		}

		bool isChanging;
		do {
			isChanging = false;

			for(int a = 0; a < backgroundPillarAnimators.Length; a ++) {
				if(backgroundPillarAnimators[a].speed != targetSpeeds[a]) {
					isChanging = true;
					backgroundPillarAnimators[a].speed = Mathf.MoveTowards(backgroundPillarAnimators[a].speed, targetSpeeds[a], 0.6f * Time.deltaTime);
				}
			}

			yield return null;
		}
		while (isChanging == true);
	}





	void Phase2BossDied () {
		currentPhase = 2;


		MusicHandler.instance.StopMusic(true);
		GUI_BossHud.instance.ExitBossHud();
		// The kill effect is played at the point where the boss last took a hit.
		Gameplay_Cinematic_Kill.instance.PlayKillEffect(true, phase2Boss.getCombatHandler.lastHitTakenPoint, true);



		phase2Boss.SetProtection(false);


		phase2Boss.getAiController.autoExecuteStateIntentions = false;

		phase2Boss.FinishCurrentAction();
		phase2Boss.getAiController.FinishCurrentIntention(false);
		phase2Boss.ExecuteAction(phase2Boss_deathAction, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction);
		// Same death handling as the phase change: death action, ghost layer, dead flag, then a
		// slide to z 1.
		phase2Boss.gameObject.layer = LayerMask.NameToLayer("CharacterGhost");
		phase2Boss.FlagAsDead();


		StartCoroutine(MoveCharacterZ(phase2Boss.transform, 1f, 0.5f));


		LevelManager.instance.ClearEncounterScenes(true);


		// A multiplier of 0 brings the pillars to a stop.
		StartCoroutine(ChangeBackgroundPillarsSpeed(0f));
		ToggleSideDamageZones(false);
		camBoundry.ExitAndDisableTrigger();

		foreach(WhisperData d in whispers) {
			ProCamera2D.Instance.RemoveCameraTarget(d.character.transform, 4f);
		}


		// Storing 2 makes Start call InitInDeadPreAbsorbedState on the next load, until the absorb
		// cinematic stores 3.
		SyncHandler.SetGlobalFlagValue(targetGlobalFlag, 2);
		StartCoroutine(EnableAbsorbCinematicDelay());
		postBossPullablePlatform.SetActive(true);
		backgroundPillarAmbience.gameObject.SetActive(false);
	}




	/// <summary>
	/// Shows the absorb cinematic two seconds after the final death.
	/// </summary>
	IEnumerator EnableAbsorbCinematicDelay () {
		yield return new WaitForSeconds(2f);

		absorbCinematic.SetActive(true);
	}



	IEnumerator HotFix_MakeSureDeadBossStaysGhost (GameObject targetBoss) {
		float workTime = 3f;
		while(workTime > 0f) {
			workTime -= Time.deltaTime;
			targetBoss.layer = LayerMask.NameToLayer("CharacterGhost");
			yield return null;
		}
	}

	/// <summary>
	/// After the delay, moves the transform's z toward targetZ at one unit per second, so 0 to 1
	/// takes one second. Exact equality ends the loop, since MoveTowards lands on the target.
	/// </summary>
	IEnumerator MoveCharacterZ (Transform targetTransform, float targetZ, float delay) {
		yield return new WaitForSeconds(delay);


		while (targetTransform.position.z != targetZ) {
			targetTransform.position = new Vector3(targetTransform.position.x, targetTransform.position.y, Mathf.MoveTowards(targetTransform.position.z, targetZ, 1 * Time.deltaTime));

			yield return null;
		}
	}


















	//Load scene if dead status is has been overrided to boss alr died (because player saved after dead and not absorbed, meaning that if he quit on puzzle and returned screen would be white)
	void InitInDeadPreAbsorbedState () {
		// Puts every character straight into the dead, ghost and pushed-back state without any
		// fight.
		foreach(CharacterHandler w in whisperCharacters) {
			w.SetProtection(true);


			w.getAiController.autoExecuteStateIntentions = false;

			w.FinishCurrentAction();
			w.getAiController.FinishCurrentIntention(false);
			w.ExecuteAction(phaseChange_dyingChar_deathAction, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction);
			w.gameObject.layer = LayerMask.NameToLayer("CharacterGhost");
			w.FlagAsDead();

			StartCoroutine(MoveCharacterZ(w.transform, 1f, 0.5f));
		}

		// Phase 2 marks the fight as over; Update's phase-1 loop stays idle because Init never
		// runs in this state.
		currentPhase = 2;
		absorbCinematic.SetActive(true);
	}


	/// <summary>
	/// Plays the consumed animation on the first two characters.
	/// </summary>
	public void AbsorptionCinematic_Play () {
		whisperCharacters[0].getCharacterAnimator.Play("Cinematic Consumed");
		whisperCharacters[1].getCharacterAnimator.Play("Cinematic Consumed");
	}

	/// <summary>
	/// Stores flag 3, which makes Start disable the encounter on later loads, and lowers the arena
	/// walls.
	/// </summary>
	public void AbsorptionCinematic_Finished () {
		SyncHandler.SetGlobalFlagValue(targetGlobalFlag, 3);
		physicalBoundries.gameObject.SetActive(false);
		PlayerData_Hunt.instance.IncreaseAbsorbCount(family_Whisperer);
	}









	/// <summary>
	/// Plays Enter or Exit on every rising rock animator.
	/// </summary>
	public void ToggleRisingRocks (bool enter) {
		foreach(Animator rock in risingRocks) {
			rock.Play(enter ? "Enter" : "Exit");
		}
	}

	/// <summary>
	/// Zones are switched on before Enter is played. Exit leaves them active, so the exit animation
	/// can play out.
	/// </summary>
	public void ToggleSideDamageZones (bool enter) {
		foreach(Animator zone in sideDamageZones) {
			if(enter) {
				zone.gameObject.SetActive(true);
			}
			zone.Play(enter ? "Enter" : "Exit");
		}
	}
}
