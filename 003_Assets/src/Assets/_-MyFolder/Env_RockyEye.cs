/*
 * Rotates an eye object each frame toward a randomly picked direction that it refreshes from time
 * to time. Every two seconds it checks the player's horizontal distance. Within range, the player
 * becomes the target and new directions aim at the player, with clamping and jitter. Otherwise
 * directions wander around the starting forward vector. The gizmo method only draws a debug marker
 * that follows the picked point and has no effect on rotation.
 */
using System;
using UnityEngine;

public class Env_RockyEye : MonoBehaviour
{
	[SerializeField]
	private bool inverseRotation;

	[Space]
	[SerializeField]
	[Tooltip("From how far can this eye pick targets?")]
	private float pickTargetRange = 5f;

	[Space]
	[Header("How far and fast can the eye rotate.")]
	[SerializeField]
	private Vector2 lookVectorLimitX = new Vector2(-2f, 2f);

	[SerializeField]
	private Vector2 lookVectorLimitY = new Vector2(-2f, 2f);

	[SerializeField]
	private float rotationSpeed = 5f;

	[Space]
	[Header("How often will the eye rotate.")]
	[SerializeField]
	private Vector2 pickRateDefault = new Vector2(0.5f, 5f);

	[SerializeField]
	private Vector2 pickRateOnTarget = new Vector2(0.3f, 0.6f);

	[Space]
	[Header("How far can it look around the target.")]
	[SerializeField]
	private Vector2 pickDistanceDefault = new Vector2(2f, 2f);

	[SerializeField]
	private Vector2 pickDistanceOnTarget = new Vector2(1f, 1f);

	[Space]
	[SerializeField]
	private bool showEyeGizmos;

	private Vector3 gizmosVector1 = Vector3.zero;

	private Vector3 gizmosVector2 = Vector3.zero;

	private Vector3 initialForward;

	private Transform targetTransform;

	private Transform playerTransform;

	private float nextTargetRefreshTime;

	private float nextQuaternionPickTime;

	private Quaternion targetRotation;

	private Quaternion initialRotation;

	/// <summary>
	/// initialForward is the base direction for idle wandering when no target is held.
	/// </summary>
	private void Start()
	{
		initialRotation = transform.rotation;
		initialForward = transform.forward;
	}

	private void Update()
	{
		// The player is read lazily from a static reference, and the frame that first finds it
		// returns early. Targeting therefore starts on the next frame.
		if (playerTransform == null)
		{
			playerTransform = Character_CustomModule_PlayerController.playerCharacter.transform;
			return;
		}

		// Only the x distance is compared, so height and depth are ignored. For example, an eye at
		// x=10 with the player at x=13 and a range of 5 gives 3 < 5, so the player is targeted.
		if (Time.time > nextTargetRefreshTime)
		{
			nextTargetRefreshTime = Time.time + 2f;
			if (Mathf.Abs(transform.position.x - playerTransform.position.x) < pickTargetRange)
			{
				if (targetTransform == null)
				{
					// Setting the time to zero forces a new direction to be picked in this same
					// frame once a target is first acquired.
					nextQuaternionPickTime = 0f;
				}
				targetTransform = playerTransform;
			}
			else if (targetTransform != null)
			{
				targetTransform = null;
			}
		}

		if (Time.time > nextQuaternionPickTime)
		{
			if (targetTransform != null)
			{
				// While on target, a new direction is picked every 0.3 to 0.6 seconds.
				nextQuaternionPickTime = Time.time + UnityEngine.Random.Range(0.3f, 0.6f);
				Vector3 lookVector = targetTransform.position - transform.position;
				if (inverseRotation)
				{
					// With inverseRotation the vector points from the target to the eye, so the
					// eye looks away from the player.
					lookVector = transform.position - targetTransform.position;
				}
				// Only x and y are clamped, and z is kept. For example, (7, -1, 3) with both
				// limits at (-2, 2) becomes (2, -1, 3).
				lookVector = new Vector3(Mathf.Clamp(lookVector.x, lookVectorLimitX.x, lookVectorLimitX.y), Mathf.Clamp(lookVector.y, lookVectorLimitY.x, lookVectorLimitY.y), lookVector.z);
				// The two-argument Vector3 has z = 0, so the jitter only shifts x and y.
				lookVector += new Vector3(UnityEngine.Random.Range(-pickDistanceOnTarget.x, pickDistanceOnTarget.x), UnityEngine.Random.Range(-pickDistanceOnTarget.y, pickDistanceOnTarget.y));
				gizmosVector1 = targetTransform.position + lookVector + Vector3.up * UnityEngine.Random.Range(0f, 1.5f);
				// A zero gizmosVector2 is treated as not yet set, so the drawn marker starts at
				// the first picked point instead of sliding in from the origin.
				if (gizmosVector2 == Vector3.zero)
				{
					gizmosVector2 = gizmosVector1;
				}
				targetRotation = Quaternion.LookRotation(lookVector);
			}
			else
			{
				// While idle, a new direction is picked every 0.5 to 5 seconds.
				nextQuaternionPickTime = Time.time + UnityEngine.Random.Range(0.5f, 5f);
				Vector3 lookVector = initialForward;
				lookVector += new Vector3(UnityEngine.Random.Range(-pickDistanceDefault.x, pickDistanceDefault.x), UnityEngine.Random.Range(-pickDistanceDefault.y, pickDistanceDefault.y));
				targetRotation = Quaternion.LookRotation(lookVector);
			}
		}

		// Each frame closes a fraction of the remaining gap. For example, a speed of 5 at about
		// 0.016 s per frame covers about 8% of the remaining rotation, which gives an easing
		// motion.
		transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, rotationSpeed * Time.deltaTime);
	}

	private void OnDrawGizmos()
	{
		if (!showEyeGizmos)
		{
			return;
		}

		Vector3 lookPoint;
		if (targetTransform != null && gizmosVector1 != Vector3.zero)
		{
			// The smoothed point trails the picked point at a rate of 10 times deltaTime per call.
			gizmosVector2 = Vector3.Lerp(gizmosVector2, gizmosVector1, 10f * Time.deltaTime);
			lookPoint = gizmosVector2 - transform.forward * transform.position.z;
		}
		else
		{
			if (gizmosVector2 == Vector3.zero)
			{
				gizmosVector2 = transform.position + transform.forward * transform.position.z;
			}
			gizmosVector2 = Vector3.Lerp(gizmosVector2, transform.position + transform.forward * transform.position.z, 10f * Time.deltaTime);
			lookPoint = gizmosVector2;
		}

		Debug.DrawLine(transform.position + transform.forward * 0.5f, lookPoint, Color.red);
		float crossSize = 0.15f;
		// These two diagonals, offset 0.15 on x and y, form an X in the XY plane at the look
		// point.
		Debug.DrawLine(lookPoint + new Vector3(crossSize, crossSize, 0f), lookPoint + new Vector3(-crossSize, -crossSize, 0f), Color.red);
		Debug.DrawLine(lookPoint + new Vector3(-crossSize, crossSize, 0f), lookPoint + new Vector3(crossSize, -crossSize, 0f), Color.red);
		Gizmos.color = new Color(0.5f, 0f, 0f, 1f);
		Gizmos.DrawSphere(lookPoint, 0.03f);
	}
}
