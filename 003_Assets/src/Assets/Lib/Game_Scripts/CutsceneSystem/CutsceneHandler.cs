/*
 * Runs a scripted sequence when the player interacts. First the player is locked: input is
 * blocked, protection is set, a camera target is added, and the player is optionally walked to the
 * nearest bind point. Then each item waits its delay and fires its UnityEvent in order, and the
 * game may be saved at the end. The public methods are callbacks for those events, covering
 * camera, zoom, fades, HUD, items and player animation. EndCutscene stops the sequence and
 * releases the player, and disabling the object while active also releases the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Com.LuisPedroFonseca.ProCamera2D;

[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(Syncer))]
public class CutsceneHandler : Interactable
{
	[System.Serializable]
	private class CutsceneItem
	{
		public string header = "Item";
		public float waitTime;
		public UnityEvent action;
	}

	[Space(20)]
	[SerializeField] private CutsceneItem[] cutsceneItems;

	[Tooltip("If checked, the game will be saved after the cutscene is over.")]
	[SerializeField] private bool saveOnFinish = true;

	[Tooltip("If checked, the player will be moved to the closest bind point available and rotated toward it's direction.")]
	[SerializeField] private bool bindCharacter = true;

	[Tooltip("Use bind points to determine where the player will be standing at while interacting with this npc.\nThe closest point within the list will be chosen.\nBind points must be within the boundries of the trigger.")]
	[SerializeField] private Transform[] bindPoints;

	[Tooltip("Where should this booster appear on enable?Use this if you want to spawn the booster over a dying character.")]
	[SerializeField] private Transform linkedToTransform;

	[Space]
	[Tooltip("Use this to make use of the MoveToScriptPoint function, to make the NPC move to points.")]
	[SerializeField] private Transform[] scriptPoints;
	[SerializeField] private float movementSpeed = 2;
	private Vector3 targetPoint = Vector3.zero;

	[SerializeField] private LayerMask gizmos_bindPointGroundMask;
	private RaycastHit gizmos_bindPointGroundHit;

	private Syncer syncer;

	private bool doMove;
	private float currentRotationY;
	private float targetRotationY;
	private float rotationSpeed;
	private Coroutine characterBinderCoroutine;
	private CharacterHandler playerCharacter;
	private bool isActive; // We are handling the player in a way
	private Vector3 previousPlayerAngle;
	private bool blockInteractionUntilRelease;
	private Coroutine cutsceneCoroutine;
	private CameraTarget assignedCameraTarget;

	private bool checkScriptPoints()
	{
		return scriptPoints.Length > 0;
	}

	private void Start()
	{
		syncer = GetComponent<Syncer>();
		// Flags are read only after the syncer has loaded, either right away or through its ready
		// callback.
		if (syncer.getIsLoaded) OnSyncerReady();
		else syncer.OnSyncerReady(OnSyncerReady);

		playerCharacter = Character_CustomModule_PlayerController.playerCharacter;
	}

	private void OnEnable()
	{
		// Snaps onto ground found within 10 units downward from half a unit above the linked
		// transform. With no hit, it keeps the linked position.
		if(linkedToTransform != null)
		{
			Vector3 magnetPoint = linkedToTransform.position;
			RaycastHit hit;

			if (Physics.Raycast(magnetPoint + (Vector3.up * 0.5f), Vector3.down, out hit, 10, GlobalParameters.instance.getAllGroundMask))
				magnetPoint = hit.point;

			transform.position = magnetPoint;
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		// Releasing here keeps player input from staying blocked when the object is turned off mid
		// cutscene.
		if(isActive)
			ReleasePlayer();
	}

	private void OnSyncerReady()
	{
		// A stored 1 means this cutscene should not appear again, so the object is deactivated.
		if (syncer.GetFlagValue("Dont Respawn") == 1)
		{
			gameObject.SetActive(false);
			return;
		}
		syncer.GetFlagValue("Current Dialog Id");
	}

	private void ReleasePlayer()
	{
		Character_CustomModule_PlayerController.instance.hardBlockInput = false;
		playerCharacter.blockAutoRotation = false;
		playerCharacter.RemoveProtection();

		// The camera singleton is checked because release can also run from OnDisable.
		if (ProCamera2D.Instance != null)
			ProCamera2D.Instance.RemoveCameraTarget(transform, 2);

		isActive = false;
		// Stops any bind walk so it no longer moves the player after release.
		if(characterBinderCoroutine != null)
		{
			StopCoroutine(characterBinderCoroutine);
			characterBinderCoroutine = null;
		}

    }

	private void LockPlayer()
	{
		Character_CustomModule_PlayerController.instance.hardBlockInput = true;
		isActive = true;
		ProCamera2D.Instance.AddCameraTarget(transform, 1, 0.6f);
		playerCharacter.SetProtection();
		playerCharacter.getMovementHandler.StopMovement();
		InteractionHandler.instance.RemoveInteractable(this);
		if (bindCharacter)
			characterBinderCoroutine = StartCoroutine(HandlePlayerBinding());
    }

	protected override void OnInteract()
	{
		canInteract = false;
		LockPlayer();
		cutsceneCoroutine = StartCoroutine(HandleCutscene());
    }

	private IEnumerator HandleCutscene()
	{
		// Items start one second after interaction, and each then adds its own wait. Waits of 0, 2
		// and 1 fire at 1, 3 and 4 seconds.
		yield return new WaitForSeconds(1);
		foreach(CutsceneItem csi in cutsceneItems)
		{
			if (csi.waitTime > 0)
				yield return new WaitForSeconds(csi.waitTime);

			csi.action.Invoke();
		}
		if (saveOnFinish)
			PlayerData.instance.SaveData();
		// Cleared so a later EndCutscene does not try to stop a finished coroutine.
		cutsceneCoroutine = null;
	}

	public void EndCutscene()
	{
		// EndCutscene can itself be an item's action. Stopping the coroutine then skips the
		// remaining items and the save.
		if(cutsceneCoroutine != null)
			StopCoroutine(cutsceneCoroutine);
		ReleasePlayer();
	}

	public void ClearBossEngagement()
	{
		SyncHandler.getGeneralData.engagedWithBoss = false;
	}

	public void GiveItem(Data_Item item)
	{
		PlayerData_Inventory.instance.GiveItem(item, 1, true);
		// Equipping follows half a second after the item is given.
		StartCoroutine(AutoItemEquip(item));
	}

	private IEnumerator AutoItemEquip(Data_Item item)
	{
		yield return new WaitForSeconds(0.5f);
		PlayerData_Inventory.instance.DemoAutoEquip(PlayerData_Inventory.instance.GetItemMeta(item));
	}

	public void FlagAskDontRespawn()
	{
		// Only the flag is written here. The object stays active, and OnSyncerReady hides it on a
		// later load.
		syncer.SetFlagValue("Dont Respawn", 1);
	}

	public void SetInactiveAndDontRespawn(float disableDelay)
	{
		syncer.SetFlagValue("Dont Respawn", 1);
	}


	private IEnumerator HandlePlayerBinding()
	{
		// Any bind point nearer than 9000 wins. With none, an error is logged and the player is
		// not moved.
		float distance = 9000;
		Transform closestPoint = null;

		foreach (Transform p in bindPoints)
		{
			float cDistance = Vector3.Distance(playerCharacter.transform.position, p.position);
			if(cDistance < distance)
			{
				distance = cDistance;
				closestPoint = p;
			}
		}

		if(closestPoint == null)
		{
			Debug.LogError("No binding point found under " + transform.name + ":NpcHandler.");
			yield break;
		}

		// First phase: the character walks under its own movement toward the point until it is
		// within 0.3 units on x.
		while (Mathf.Abs(playerCharacter.transform.position.x - closestPoint.position.x) > 0.3f)
		{
			playerCharacter.FaceTowardsPoint(closestPoint.position);
			playerCharacter.moveOrderDirection = playerCharacter.getFacingDirection;
			yield return null;
		}

		// Zeroing the movement vector ends the walk before the slide.
		playerCharacter.getMovementHandler.currentMovementVector = Vector3.zero;

		// Second phase: slides at 2 units per second until within 0.05 on x, then snaps exactly
		// onto the point.
		while (Mathf.Abs(playerCharacter.transform.position.x - closestPoint.position.x) > 0.05f)
		{
			playerCharacter.FaceTowardsPoint(closestPoint.position);
			playerCharacter.moveOrderDirection = playerCharacter.getFacingDirection;
			playerCharacter.transform.position = Vector3.MoveTowards(playerCharacter.transform.position, closestPoint.position, 2 * Time.deltaTime);
			yield return null;
		}

		playerCharacter.transform.position = closestPoint.position;
		playerCharacter.getMovementHandler.StopMovement();
		characterBinderCoroutine = null;
    }


	// Event Callbacks
	public void TurnPlayerRight()
	{
		playerCharacter.SetFacingDirection(1);
	}

	public void TurnPlayerLeft()
	{
		playerCharacter.SetFacingDirection(-1);
	}

	public void MoveToScriptPoint(int index)
	{
		// Out-of-range indexes, negatives included, are ignored.
		if (scriptPoints.Length <= index || index < 0)
			return;

		targetPoint = scriptPoints[index].position;
		doMove = true;
	}

	public void PlayAnimationOnPlayer(string anim)
	{
		playerCharacter.getCharacterAnimator.CrossFadeInFixedTime(anim, 0.2f);
	}

	public void GiveFamilyKillCount(Profile_Family family)
	{
		PlayerData_Hunt.instance.IncreaseAbsorbCount(family);
	}

	/// <summary>
	/// The zoom helpers differ only in the second argument to SetNewZoom: 0.15, 0.5, 1 or 1.5 for
	/// super slow, slow, medium and fast.
	/// </summary>
	public void SetCameraZoom_MediumSpeed(float amount)
	{
		CameraZoomer.instance.SetNewZoom(amount, 1, 1);
	}

	public void SetCameraZoom_SlowSpeed(float amount)
	{
		CameraZoomer.instance.SetNewZoom(amount, 0.5f, 1);
	}

	public void SetCameraZoom_FastSpeed(float amount)
	{
		CameraZoomer.instance.SetNewZoom(amount, 1.5f, 1);
	}

	public void SetCameraZoom_SuperSlowSpeed(float amount)
	{
		CameraZoomer.instance.SetNewZoom(amount, 0.15f, 1);
	}

	public void ResetCameraZoom()
	{
		CameraZoomer.instance.ResetZoom(false, false, 1);
	}


	public void PlayCEP(Profile_CombatEffect cep)
	{
		EffectHandler.instance.PlayCombatEffect(cep, transform.position);
	}

	public void EffectOnPlayer(string effectName)
	{
		playerCharacter.getGraphicHandler.getCharacterEffectsHandler.EffectName(effectName);
	}

	public void NewCameraTarget(Transform target)
	{
		// Only one extra camera target is kept, so the previous one is removed before the new one
		// is added.
		if(assignedCameraTarget != null)
			ProCamera2D.Instance.RemoveCameraTarget(assignedCameraTarget, 2);

		assignedCameraTarget = ProCamera2D.Instance.AddCameraTarget(target, 1f, 1f, 3, Vector2.zero, 0, true);
	}

	public void ResetCameraTarget()
	{
		if (assignedCameraTarget != null)
			ProCamera2D.Instance.RemoveCameraTarget(assignedCameraTarget, 2);
		assignedCameraTarget = null;
	}

	public void ResetCamera()
	{
		ResetCameraTarget();
		ResetCameraZoom();
	}

	public void FadeCameraOut(float speed)
	{
		GUI_FadeScreenHandler.instance.FadeScreenOut(false, speed, false);
	}

	public void FadeCameraIn(float speed)
	{
		GUI_FadeScreenHandler.instance.FadeScreenIn(speed);
	}

	public void ClearObjectiveMarker()
	{
		MapMarkers.instance.RemoveObjectiveMarker();
	}

	public void FadeHudOut()
	{
		GUIHandler.instance.FadeHudOut(true, false);
	}

	public void FadeHudIn()
	{
		GUIHandler.instance.FadeHudIn(true, false);
	}
}
