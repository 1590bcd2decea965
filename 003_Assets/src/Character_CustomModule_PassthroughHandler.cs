/*
 * Lets a character pass up through and drop down through colliders on the passthrough ground layer
 * by switching Physics.IgnoreCollision between its capsule and those colliders. Start caches the
 * owner's components. A character that does not interact with passthrough grounds, or is not
 * ground-classified, ignores every such collider once and skips all per-frame work. Otherwise each
 * Update handles a down-plus-jump drop, restores grounds it no longer overlaps, ignores grounds
 * overhead while standing, and in midair either starts the climb coroutine or restores ignored
 * grounds while falling. depthGrounds lists the colliders ignored right now, and
 * hardIgnoreDepthGrounds marks the ones dropped through on purpose so that a climb does not grab
 * them again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Character/Custom Module/Passthrough Handler")]
public class Character_CustomModule_PassthroughHandler : Character_CustomModule
{
	/// <summary>
	/// Set by Start, so the module whose Start ran last holds it.
	/// </summary>
	public static Character_CustomModule_PassthroughHandler instance;
	public const string depthGroundLayerName = "Passthrough Ground";

	CharacterMovementHandler movementHandler;
	Animator characterAnimator;
	Rigidbody characterRigidbody;
	CapsuleCollider characterCollider;
	Transform graphicCarrier;

	Transform characterTransform;

	LayerMask allGroundMask;

	/// <summary>
	/// Filled by OnAirGroundInteraction; rayHits is filled by HandlePassthroughOnGround, and each
	/// call assigns a new array to it.
	/// </summary>
	RaycastHit[] raycastHits;
	RaycastHit[] rayHits;

	public bool isClimbing
	{
		get
		{
			return _isClimbing;
		}
		set
		{
			_isClimbing = value;
		}
	}
	bool _isClimbing;

    /// <summary>
    /// Returns the live list itself, so a caller that changes it changes which collisions get
    /// restored later.
    /// </summary>
    public List<Collider> getCurrentlyIgnoredGrounds { get{ return depthGrounds; } }

	/// <summary>
	/// Colliders skipped by a deliberate drop: also in depthGrounds, but the midair climb and the
	/// falling restore both pass over them.
	/// </summary>
	List<Collider> hardIgnoreDepthGrounds = new List<Collider>();
	List<Collider> depthGrounds = new List<Collider>();

	bool ignoresAllPassthroughGrounds;

    public bool getIsIgnoringAllPassthrough { get{ return ignoresAllPassthroughGrounds; } }

	protected override void Start()
	{
		instance = this;
		
		movementHandler = owner.getMovementHandler;
		characterTransform = owner.transform;
		characterAnimator = owner.getCharacterAnimator;
		characterRigidbody = owner.getRigidBody;
		characterCollider = owner.getCharacterCollider;
		graphicCarrier = owner.getGraphicCarrier;

		allGroundMask = GlobalParameters.instance.getAllGroundMask;

		if(!owner.getCharacterData.movementModule.interactingWithPassthroughGrounds || owner.getCharacterData.classification != Data_Character.Classification.Ground)
		{
			// Only objects found at the moment Start runs are ignored; passthrough colliders
			// created later keep colliding with this character.
			foreach(var g in GameObject.FindObjectsOfType<GameObject>())
			{
				if(g.layer == LayerMask.NameToLayer(depthGroundLayerName))
				{
					Collider col = g.GetComponent<Collider>();
					if(col != null)
					{
						Physics.IgnoreCollision(characterCollider, col);
					}
				}
			}
			// Makes Update return early from now on, so none of the per-frame handling below runs
			// for this character.
			ignoresAllPassthroughGrounds = true;
		}
	}

	public override void Update()
	{
        if (!owner.isNeedingCalculation) return;

		//This Module is only necessary for the player
		if(ignoresAllPassthroughGrounds) return;

		if(owner.moveOrderHeight < 0 && RewiredInputAdapter.GetAxis("Jump") > 0.5f) //Down and Jump for Passing through PG
		{
			OrderDashThroughGround();
		}

		// Stale entries are cleared first, then grounds above are added, then the midair checks
		// run on the updated lists.
		RemoveNonCollidingGrounds();
		HandlePassthroughOnGround();
		OnAirGroundInteraction();
	}

	float easyClimbTillTime;

	/// <summary>
	/// For example, a call at Time.time 10 with the default duration gives easyClimbTillTime 11,
	/// and until then a midair character may climb even while it has an action.
	/// </summary>
	public void EasyClimbForDuration(float duration = 1)
	{
		easyClimbTillTime = Time.time + duration;
	}

	void OnAirGroundInteraction()
	{
		//If the character is midair
		if(!movementHandler.getOnGround && !isClimbing)
		{
			//And has an action, if it has no action it may be falling and taking damage, allow climbing then
			if(owner.getCurrentCharacterAction != null && Time.time > easyClimbTillTime)
			{
				return;
			}

			//If its starting a jump or rising, climb grounds if the charater is close enough
			if(Time.time < easyClimbTillTime || owner.moveOrderHeight > 0 || characterRigidbody.velocity.y > -0.5f)
			{
				// Sweeps a 0.3-radius sphere straight up for 90 percent of the capsule height,
				// looking for a platform overhead.
				raycastHits = Physics.SphereCastAll(characterTransform.position, 0.3f, Vector3.up, characterCollider.height * 0.9f, allGroundMask);

				foreach(var h in raycastHits)
				{
					//If the touch point is lower than the character
					if(h.point.y < characterTransform.position.y)
					{
						// One hit below the character's position ends the whole check for this
						// frame, not only this hit.
						return;
					}

					//only if the touch point is not the character
					if(h.point.magnitude < 0.5f) continue;

					if(!hardIgnoreDepthGrounds.Contains(h.collider) && h.collider.gameObject.layer == LayerMask.NameToLayer(depthGroundLayerName))
					{
						ClimbPassthrough(h.collider, h.point, true);
						return;
					}
				}
			}
			//If the character is falling, remove ignored grounds for when he passes through platforms
			else
			{
				// The raycast below does not depend on the entry, so in one frame either every
				// non-hard entry is restored or none is; i-- keeps the index right after RemoveAt.
				for(int i = 0; i < depthGrounds.Count; i++)
				{
					if(!hardIgnoreDepthGrounds.Contains(depthGrounds[i]))
					{
						if(!Physics.Raycast(characterTransform.position, Vector3.up, characterCollider.height, allGroundMask))
						{
							Physics.IgnoreCollision(characterCollider, depthGrounds[i], false);
							depthGrounds.RemoveAt(i--);
						}
					}
				}
			}
		}
	}

	public void ClimbPassthrough(Collider platform, Vector3 touchPoint, bool blendAnim)
	{
        if (owner.getIsClimbing) return;
        if (characterRigidbody.isKinematic) return;

		// Example: a touch point at y 5 with capsule height 2 gives y 3, then 3.25 after the
		// offset, which is also pushed 0.25 along z.
		Vector3 climbPosition = touchPoint - (Vector3.up * characterCollider.height);
		climbPosition += new Vector3(0, 0.25f, 0.25f);

		_owner.StartCoroutine(ClimbPassthroughGround(platform, climbPosition, blendAnim));
	}

	IEnumerator ClimbPassthroughGround(Collider platform, Vector3 climbPosition, bool blendAnim)
	{
		// While set, RemoveNonCollidingGrounds and the midair checks leave the lists alone.
		isClimbing = true;

		if(platform.CompareTag("Snapper"))
		{
			_owner.getMovementHandler.SnapToPlatform(platform.GetComponent<Gameplay_MovingPlatform_ObjectSnapper>());
		}

		Character_CustomModule_PlayerController.instance.HideWeaponUntilControlResume(true);

		_owner.Stun();
		_owner.SetHyperarmor();

		Physics.IgnoreCollision(characterCollider, platform);

		// Ground colliders within 2 units are ignored as well, and the same array is used at the
		// end to turn those collisions back on.
		var nearbyCols = Physics.OverlapSphere(_transform.position, 2, allGroundMask);
		foreach(var n in nearbyCols)
		{
			Physics.IgnoreCollision(characterCollider, n);
		}

		_owner.blockAutoRotation = true;

		_owner.SetKinematic(true);

		graphicCarrier.localPosition = Vector3.zero;

		movementHandler.blockZPositionUpdateUntilTime = Time.time + 0.3f;
		yield return new WaitForEndOfFrame();

		//Animation
		if(blendAnim)
			characterAnimator.CrossFadeInFixedTime("Passthrough Up", 0.1f);
		else
			characterAnimator.Play("Passthrough Up");

		// About 0.1 seconds of settling toward the start point at 3 units per second, so it moves
		// at most about 0.3 units, while the graphic turns toward yaw 270.
		float adjustmentTime = 0.1f;
		while (adjustmentTime > 0)
		{
			characterTransform.position = Vector3.MoveTowards(characterTransform.position, climbPosition, 3 * Time.deltaTime);

			Quaternion rot = Quaternion.Euler(Vector3.up * 270);
			graphicCarrier.rotation = Quaternion.Lerp(graphicCarrier.rotation, rot, 30 * Time.deltaTime);

			adjustmentTime -= Time.deltaTime;
			yield return null;
		}

        graphicCarrier.localEulerAngles = Vector3.up * 270;

		// Example: with height 2 and start y 3.25, the target becomes y 5.35, which is 0.35 above
		// the touch point. The z offset is undone, and x moves 0.15 toward the platform's centre
		// side.
		climbPosition += new Vector3(characterTransform.position.x < platform.transform.position.x ? 0.15f : -0.15f, 0.1f + characterCollider.height, -0.25f);

		characterRigidbody.interpolation = RigidbodyInterpolation.None;
		
		//The Climbing phase
		var climbVectorLeft = climbPosition - characterTransform.position;
		// climbVectorLeft keeps the offset still to cover, reduced by each frame's real step at 4
		// units per second, and the loop stops within 0.1 of the target.
		while(climbVectorLeft.magnitude > 0.1f)
		{
			var move = Vector3.MoveTowards(characterTransform.position, characterTransform.position + climbVectorLeft, 4 * Time.deltaTime);
			climbVectorLeft -= move - characterTransform.position;
			characterTransform.position = move;

			Quaternion rot = Quaternion.Euler(new Vector3(0, _owner.getFacingDirection == 1 ? 0 : 180));
			graphicCarrier.rotation = Quaternion.Lerp(graphicCarrier.rotation, rot, 2.5f * Time.deltaTime);

			yield return null;
		}

		// Waits until the graphic is within one degree of the facing yaw.
		while(Quaternion.Angle(graphicCarrier.rotation, Quaternion.Euler(new Vector3(0, _owner.getFacingDirection == 1 ? 0 : 180))) > 1)
		{
			Quaternion rot = Quaternion.Euler(new Vector3(0, _owner.getFacingDirection == 1 ? 0 : 180));
			graphicCarrier.rotation = Quaternion.Lerp(graphicCarrier.rotation, rot, 4 * Time.deltaTime);

			yield return null;
		}

		if(depthGrounds.Contains(platform))
		{
			Physics.IgnoreCollision(characterCollider, platform, false);
			depthGrounds.Remove(platform);
		}

		// A character that died during the climb stays kinematic.
		if(owner.getIsAlive)
		{
			_owner.SetKinematic(false);
		}

		Physics.IgnoreCollision(characterCollider, platform, false);

		foreach(var n in nearbyCols)
		{
			// Colliders destroyed during the climb compare equal to null and are skipped.
			if(n != null)
			{
				Physics.IgnoreCollision(characterCollider, n, false);
			}
		}

		_owner.blockAutoRotation = false;

		// Stun and hyperarmor last 0.2 seconds past the end of the climb.
		yield return new WaitForSeconds(0.2f);
		_owner.EndStun();
		_owner.RemoveHyperarmor();

		isClimbing = false;
	}

	public void OrderDashThroughGround()
	{
		if(!_owner.canControl) return;

		bool workedOut = false;

		//The point 0.2f in front because any forward action after the combo needs some way of snapping to the ground
		//not to raycast hit the normal ground this unique layer mask is used
		var overlappings = Physics.OverlapSphere(characterTransform.position + (Vector3.forward* 0.2f), 0.1f, 1 << LayerMask.NameToLayer(depthGroundLayerName));
		foreach(var g in overlappings)
		{
			//Only valid, if they are not already ignored
			if(!depthGrounds.Contains(g))
			{
				depthGrounds.Add(g);
				// Marked hard so the midair climb check does not pull the character back up
				// through the platform it is dropping through.
				hardIgnoreDepthGrounds.Add(g);
				Physics.IgnoreCollision(characterCollider, g, true);

				workedOut = true;
			}
		}

		// Only runs when at least one collider was newly ignored; overlapping grounds that were
		// already ignored do nothing.
		if(workedOut)
		{
			//Actual dash forward, simply doing everything that a reset ground would do
			characterAnimator.CrossFadeInFixedTime("Idle", 0.1f);
			_owner.getCharacterAnimator.SetFloat("On Ground", 0);

			_owner.Stun(0.2f);

			_owner.getMovementHandler.ResetCurrentGround();
			_owner.getClimbHandler.BlockClimbDuration(0.5f);

			Character_CustomModule_PlayerController.instance.ResetActionQueue();
		}
	}

	void RemoveNonCollidingGrounds()
	{
		if(isClimbing) return;

		//Checks for ignored ground and resets collision when char isnt touching the object
		List<Collider> stillTouchingGrounds = new List<Collider>(Physics.OverlapCapsule(_transform.position + (Vector3.up * -0.1f), _transform.position + (Vector3.up * characterCollider.height * 1.2f), characterCollider.radius * 1.2f, allGroundMask));

		for(int i = 0; i < depthGrounds.Count; i++)
		{
			if(!stillTouchingGrounds.Contains(depthGrounds[i]))
			{
				//reset collisions only when the object still exists, can be destroyed
				if(depthGrounds[i] != null)
				{
					Physics.IgnoreCollision(characterCollider, depthGrounds[i], false);
				}

				depthGrounds.RemoveAt(i--);
			}
		}

		//Additional remove
		if(hardIgnoreDepthGrounds.Count > 0)
		{
			// Hard entries are only dropped here; their collisions are restored through the
			// depthGrounds loop above.
			for(int i = 0; i < hardIgnoreDepthGrounds.Count; i++)
			{
				if(!stillTouchingGrounds.Contains(hardIgnoreDepthGrounds[i]))
				{
					hardIgnoreDepthGrounds.RemoveAt(i--);
				}
			}
		}

		if(hardIgnoreDepthGrounds.Count > 0)
		{
			// Standing on any ground outside the passthrough layer clears every hard ignore at
			// once.
			if(movementHandler.getOnGround && movementHandler.getFlag_currentGroundTransform != null)
			{
				if(movementHandler.getFlag_currentGroundTransform.gameObject.layer != LayerMask.NameToLayer(depthGroundLayerName))
				{
					hardIgnoreDepthGrounds.Clear();
				}
			}
		}
	}

	void HandlePassthroughOnGround()
	{
		if(!movementHandler.getOnGround)
		{
			return;
		}

		//Only valid if the character can control, all kinematic stuff shouldn be registered 
		if(!_owner.canControl)
		{
			return;
		}

		// The start and end points are only 0.05 apart, so the cast is close to a sphere that
		// starts just above the feet and sweeps up height plus 0.2.
		rayHits = Physics.CapsuleCastAll(characterTransform.position + (Vector3.up * (characterCollider.radius + 0.1f)), characterTransform.position + (Vector3.up * (characterCollider.radius + 0.15f)), characterCollider.radius, Vector3.up, characterCollider.height + 0.2f, allGroundMask);

		if(rayHits.Length != 0)
		{
			foreach(var h in rayHits)
			{
				// Only hits above a quarter of the height count. For example, with height 2 the
				// hit point must be more than 0.5 above the position, so the ground underfoot is
				// never ignored here.
				if(h.collider.gameObject.layer == LayerMask.NameToLayer(depthGroundLayerName) && !depthGrounds.Contains(h.collider) &&
					h.point.y > characterTransform.position.y + (characterCollider.height * 0.25f))
				{
					depthGrounds.Add(h.collider);

					Physics.IgnoreCollision(characterCollider, h.collider, true);
				}
			}
		}
	}
}
