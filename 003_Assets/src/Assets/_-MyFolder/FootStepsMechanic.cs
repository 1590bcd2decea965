/*
 * Turns a foot collider into a trigger. When it touches a solid collider on a ground layer, it
 * plays either an override sound or a surface effect chosen by the ground's physic material and
 * the footstep size. Movement and cooldown gates stop repeated triggers from firing. An optional
 * downward raycast places the effect on the ground.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class FootStepsMechanic : MonoBehaviour
{
	[Header("Put this under a feet joint and make the collider a trigger.")]
	[Header("NOTE: Once this was used to fake shadow over footsteps.")]
	[Header("Now it is used for stepping effects and sounds.")]
	[Space]
	[SerializeField]
	private Profile_SoundEffect overrideSound;

	[SerializeField]
	private FootStepsMechanic.FootstepSize footstepSize;

	[SerializeField]
	[Tooltip("Turn this on to cast a ray and find the exact ground position. This is commonly used for large footsteps like the Charger's hands. This cost performace.")]
	private bool groundSearch;

	[SerializeField]
	private float stepCooldown = 0.2f;

	private PhysicMaterial groundMaterial;

	private LayerMask commonGroundLayermask;

	private RaycastHit rayHit;

	private float stepTime;

	private LayerMask groundMask;

	private Vector3 lastStepPoint = Vector3.zero;

	public Vector3 groundPoint
	{
		get
		{
			// rayHit is only written by the optional ground raycast in StepDown, so this returns
			// zero until a hit has been recorded.
			if (rayHit.transform == null)
			{
				return Vector3.zero;
			}
			return rayHit.point;
		}
	}

	private void Start()
	{
		GetComponent<Collider>().isTrigger = true;
		gameObject.layer = LayerMask.NameToLayer("Effects");
		commonGroundLayermask = GlobalParameters.instance.getAllGroundMask;
		groundMask = GlobalParameters.instance.getAllGroundMask;
	}

	public void OnTriggerEnter(Collider col)
	{
		if (!enabled)
		{
			return;
		}
		// The step is ignored if the foot has moved less than 0.1 units since the last accepted
		// step.
		if (Vector3.Distance(transform.position, lastStepPoint) < 0.1f)
		{
			return;
		}
		// The layer is in the mask exactly when OR-ing in its bit leaves the mask unchanged. For
		// example, layer 8 adds 256.
		if (!col.isTrigger && commonGroundLayermask.value == (commonGroundLayermask.value | 1 << col.gameObject.layer))
		{
			StepDown(col);
		}
	}

	private void StepDown(Collider ground)
	{
		// Steps within stepCooldown seconds of the last accepted step are dropped.
		if (Time.time - stepTime < stepCooldown)
		{
			return;
		}

		lastStepPoint = transform.position;
		stepTime = Time.time;

		Vector3 effectPoint = transform.position;
		// The ray goes 2 units down. On a miss, the effect stays at the foot position.
		if (groundSearch && Physics.Raycast(transform.position, Vector3.down, out rayHit, 2f, groundMask.value))
		{
			effectPoint = rayHit.point;
		}

		if (overrideSound != null)
		{
			// The override sound plays at the foot position, not at the raycast point, and it
			// replaces the surface effect.
			overrideSound.PlayAtPoint(transform.position);
			return;
		}

		groundMaterial = ground.sharedMaterial;
		// Normal size falls through to StepNormal.
		Data_EnvironmentalData.EffectType effectType = Data_EnvironmentalData.EffectType.StepNormal;
		if (footstepSize == FootStepsMechanic.FootstepSize.Small)
		{
			effectType = Data_EnvironmentalData.EffectType.StepSmall;
		}
		else if (footstepSize == FootStepsMechanic.FootstepSize.Large)
		{
			effectType = Data_EnvironmentalData.EffectType.StepLarge;
		}
		else if (footstepSize == FootStepsMechanic.FootstepSize.Massive)
		{
			effectType = Data_EnvironmentalData.EffectType.StepMassive;
		}
		EffectHandler.PlayEnvironmentalEffectAtPosition(groundMaterial, effectType, effectPoint);
	}

	public enum FootstepSize
	{
		Normal,
		Small,
		Large,
		Massive
	}
}
