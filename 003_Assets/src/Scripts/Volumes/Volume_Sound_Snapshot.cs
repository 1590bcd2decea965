/*
 * Crossfades the audio mixer to a chosen snapshot when the player character enters this box
 * volume. Other characters and an unset snapshot are ignored.
 */
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent(typeof(BoxCollider))]
public class Volume_Sound_Snapshot : Volume_Base
{
	[SerializeField]
	[Tooltip("Crossfade time from current to target snapshot")]
	private float transitionTime = 5.5f;

	[SerializeField]
	[Tooltip("Snapshot to transition to when entering the volume")]
	private AudioMixerSnapshot snapshot;

	protected override void OnCharacterEnter(CharacterHandler character) {
		if (character != Character_CustomModule_PlayerController.playerCharacter) {
			return;
		}

		if (snapshot == null) {
			return;
		}

		// Blends from the current mixer state over transitionTime seconds, which is 5.5 by
		// default.
		snapshot.TransitionTo(transitionTime);
	}
}
