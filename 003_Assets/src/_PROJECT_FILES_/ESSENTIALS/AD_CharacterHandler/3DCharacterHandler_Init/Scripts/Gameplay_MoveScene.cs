/*
 * Reacts to trigger entries from colliders tagged Character and compares each one against the
 * player character's collider.
 */
using UnityEngine;

public class Gameplay_MoveScene : MonoBehaviour {

	[SerializeField]
	public string sceneName = "";

	void OnTriggerEnter(Collider col) {
		if (!col.CompareTag ("Character"))
			return;

		if (Character_CustomModule_PlayerController.instance.getCharacter.getCharacterCollider == col) {
		}
	}
}
