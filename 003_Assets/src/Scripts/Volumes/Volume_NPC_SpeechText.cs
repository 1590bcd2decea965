/*
 * Plays a list of timed speech-bubble texts on NPCs in a coroutine once the player enters the
 * volume. The enter and exit handlers share repeatTimes and didTrigger with that coroutine. With
 * repeatSequence on, leaving the volume lets the current pass finish and then stop, while
 * re-entering keeps it looping.
 */
using Rewired;
using System.Collections;
using UnityEngine;

/// <summary>
/// A Volume_NPC_SpeechText component plays a sequence of NPC speech bubble texts when the player character enters it.
/// </summary>
public class Volume_NPC_SpeechText : Volume_Base {
	[Tooltip("If checked, the speech sequence will restart after the last text duration ends.")]
	[SerializeField] private bool repeatSequence;
	[Space]
	[SerializeField] private SpeechData[] speechData;
	
	/// <summary>
	/// Passes left to run; -1 means loop until the player exits, which sets it back to 1.
	/// </summary>
	private int repeatTimes = 1;
	/// <summary>
	/// Set when a sequence starts and cleared only after a repeating sequence ends, so a
	/// non-repeating volume plays just once.
	/// </summary>
	private bool didTrigger = false;
	
	private NpcHandler npcHandler;
	
	protected override void OnCharacterEnter(CharacterHandler character) {
		if (didTrigger) {
			if (repeatSequence) repeatTimes = -1;
			return;
		}
		
		if (character != Character_CustomModule_PlayerController.playerCharacter) return;
		
		StartSpeech();
	}

	protected override void OnCharacterExit(CharacterHandler character) {
		if (!didTrigger) return;
		if (character != Character_CustomModule_PlayerController.playerCharacter) return;
		
		if (repeatSequence) repeatTimes = 1;
	}
	
	public void StartSpeech() {
		StartCoroutine(HandleSpeechSequence());
	}
	
	private IEnumerator HandleSpeechSequence() {
		didTrigger = true;
		
		repeatTimes = repeatSequence ? -1 : 1;
		
		while (repeatTimes > 0 || repeatTimes == -1) {
			float sequenceTimer = 0;

			// Loop over all speech data
			foreach (var sd in speechData) {
				// Get how much we should delay before starting
				if (sd.delayTime > 0) {
					yield return new WaitForSeconds(sd.delayTime);
				}

				// Get the target NPC for this speech
				var targetNpc = sd.targetNpc ?? npcHandler;
				if (targetNpc == null) {
					Debug.LogError(transform.name + ": Volume_Character_SpeechText: You have'nt defined any character for this volume.");
					yield break;
				}

				// Stop the sequence if the NPC is active
				if (targetNpc.getIsActive) {
					yield break;
				}

				// Create speech bubble text
				targetNpc.WriteSpeechBubbleText(I2.Loc.LocalizationManager.GetTranslation(sd.textTerm, false, 0, true, false, null, null), sd.textDuration);
				if (sd.playSep != null) sd.playSep.PlayAtPoint(targetNpc.transform.position);
				
				npcHandler = targetNpc;

				// Only the last entry's value survives the loop; a textDuration of 3 gives a 4
				// second wait before the next pass.
				sequenceTimer = sd.textDuration + 1;
			}

			if (repeatSequence && sequenceTimer > 0) {
				yield return new WaitForSeconds(sequenceTimer);
			}
			
			// A count of -1 is never decremented; a count of 1 drops to 0, which ends the loop.
			if (repeatTimes > 0) {
				repeatTimes--;
				if (repeatSequence) {
					didTrigger = false;
				}
			}
		}
	}
	
	[System.Serializable] private class SpeechData {
		[Space(10)]
		public float delayTime;

		[Space(5)]
		public NpcHandler targetNpc;
		public float textDuration;

		[SerializeField] public Profile_SoundEffect playSep;

		[Space]
		[SerializeField] private bool createOrUpdateTerm;
		
		[SerializeField, I2.Loc.TermsPopup("")] public string textTerm = "";
		[Multiline] public string text;
		public void CreateOrUpdateTerm() { CreateOrUpdateTerm(true); }
		public void CreateOrUpdateTerm(bool save) {
		}
	}
}
