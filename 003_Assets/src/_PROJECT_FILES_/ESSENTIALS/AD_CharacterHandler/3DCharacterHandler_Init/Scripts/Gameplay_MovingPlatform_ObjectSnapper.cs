/*
 * Carries the transforms registered on a moving BoxCollider platform along with it. Each
 * LateUpdate moves every registered transform by the platform's shift since the last frame, then
 * casts a ray down to put it back on the collider's top. Removal is deferred: UnsnapTransform only
 * queues a target in toRemoveList, and CleanRegistered applies the queue after the move loop, so
 * affectedTransforms is not changed while it is being looped over. The player also gets a jump
 * subscription and an optional camera offset, and both are undone when it is removed.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using System.Collections.Generic;

[RequireComponent(typeof(BoxCollider))]
public class Gameplay_MovingPlatform_ObjectSnapper : MonoBehaviour
{
    List<Transform> affectedTransforms = new List<Transform>();
    List<Transform> toRemoveList = new List<Transform>();

	bool isActive = true;
	Vector3 previousPosition;
	BoxCollider col;
	RaycastHit rayHit;
	Ray ray;

	[SerializeField]
	[Tooltip("Change the Y offset of the camera. Leave 0 for no effect.")]
	float newCameraYOffset = 0;

	[SerializeField]
	bool blockJumpingOnHighYSpeed;

	Transform playerTransform;
	CharacterHandler playerChar;

	public bool isPlayerSnapped { get{ return playerTransform != null;} }

	void Awake()
	{
		previousPosition = transform.position;
		gameObject.tag = "Snapper";
		col = GetComponent<BoxCollider> ();
	}

	void Start()
	{
		playerChar = Character_CustomModule_PlayerController.playerCharacter;
	}

	void OnDisable()
	{
		foreach (Transform child in affectedTransforms) {
			UnsnapTransform (child);
		}
		CleanRegistered ();
	}

    void OnDestroy()
    {
        foreach (Transform child in affectedTransforms)
        {
            if (child == null)
                continue;
            if (child == playerTransform)
            {
                playerChar.getDelegates.delegate_onJump -= OnPlayerJump;
            }
        }
    }

    void LateUpdate()
	{
		// The collider's enabled state drives isActive, so turning the collider off drops every
		// snapped transform on the next LateUpdate.
		if (isActive && !col.enabled)
			SetActive (false);
		else if (!isActive && col.enabled)
			SetActive (true);

		if (isActive) {
			UpdateAffected ();
			// This is set after moving, so the next frame's shift measures only that frame's
			// platform motion.
			previousPosition = transform.position;
			AutoCleaner ();
			CleanRegistered ();
		}
	}

	void UpdateAffected()
	{
		if (affectedTransforms.Count == 0)
			return;

		Vector3 deltaPosition = transform.position - previousPosition;
		if (deltaPosition.magnitude < 0.001f)
			return;

		foreach (Transform child in affectedTransforms) {
			if (child == null)
				continue;
			
			child.position += deltaPosition;

			// The player is put back on top unless it is climbing at or below the platform's y.
			if (child != playerTransform || (child == playerTransform && (!playerChar.getIsClimbing || (playerChar.getIsClimbing && playerTransform.position.y > transform.position.y))))
			{ //Place on top of platform

				// The ray starts 15 units above the child and is tested for 30 units against this
				// collider only. If it misses, the child keeps just the shift.
				ray = new Ray(child.position + Vector3.up * 15, Vector3.down);
				if (col.Raycast (ray, out rayHit, 30)) {
					child.position = rayHit.point;
				}
			}
		}
	}

	void CleanRegistered()
	{
		for (int i = 0; i < toRemoveList.Count; i++) {
			// Removing the player also removes the camera offset and the jump subscription.
			if (toRemoveList [i] == playerTransform) {
				if (newCameraYOffset != 0)
					ProCamera2D.Instance.RemoveCameraOffset ("ObjectSnapper");
                playerChar.getDelegates.delegate_onJump -= OnPlayerJump;
				playerTransform = null;
			}
			affectedTransforms.Remove (toRemoveList [i]);
		}

		toRemoveList.Clear ();
	}

	/// <summary> Auto cleaner for special player situations </summary>
	void AutoCleaner()
	{
		if (affectedTransforms.Count == 0)
			return;

		if (affectedTransforms.Contains (playerTransform)) {
			
			// The player is dropped once it is on a ladder or its current ground is no longer this
			// platform.
			if (playerChar.getMovementHandler.currentLadder != null || playerChar.getMovementHandler.getFlag_currentGroundTransform != transform) {
				UnsnapTransform (playerTransform);
			}
		}
	}

	public void SnapTransform(Transform target)
	{
		if (!affectedTransforms.Contains (target)) {

			if (target == Character_CustomModule_PlayerController.playerCharacter.transform) {
				if (playerChar.getMovementHandler.currentLadder != null)
					return;

				if (newCameraYOffset != 0)
					ProCamera2D.Instance.SetCameraOffset (new Vector2 (0, newCameraYOffset), "ObjectSnapper");
                playerChar.getDelegates.delegate_onJump += OnPlayerJump;
				playerTransform = target;
			}

			affectedTransforms.Add (target);
		}

		// Snapping again cancels a pending removal, so a target unsnapped and snapped in the same
		// frame stays on.
		if (toRemoveList.Contains (target))
			toRemoveList.Remove (target);
	}

	void OnPlayerJump()
	{
		UnsnapTransform (playerTransform);
	}

	public void UnsnapTransform(Transform target)
	{
		// The check keeps duplicates out of the queue.
		if (affectedTransforms.Contains (target) && !toRemoveList.Contains (target)) {
			toRemoveList.Add (target);
		}
	}

	void SetActive(bool toActive)
	{
		isActive = toActive;
		if (!isActive) {
			foreach (Transform child in affectedTransforms) {
				UnsnapTransform (child);
			}
			CleanRegistered ();
			// The lists are emptied after cleaning, so entries that were not removed are cleared
			// too.
			affectedTransforms.Clear ();
			toRemoveList.Clear ();
			playerTransform = null;
		}
	}

	void OnDrawGizmosSelected()
	{
		// Puts the tag back in the editor if it was changed.
		if (gameObject.tag != "Snapper")
			gameObject.tag = "Snapper";
	}
}
