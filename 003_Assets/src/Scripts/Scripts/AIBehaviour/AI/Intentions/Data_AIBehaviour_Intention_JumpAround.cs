/*
 * Makes the character jump a random number of times, each jump adding a random sideways impulse,
 * and optionally finishes once the jumps are used up.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/AI Behaviour/Intention/Jump Around")]
public class Data_AIBehaviour_Intention_JumpAround : Data_AIBehaviour_Intention
{
	public Vector2 jumpTimes = new Vector2(1, 3);

	[Space]
	public float randomDirectionMultiplier = 1;
	public bool autoFinishIntention;

	private int jumpsAmount;

	public override string getEditorIcon { get { return "WowIcons/priest_spell_leapoffaith_a.jpg"; } }

	public override void OnStart()
	{
		// The float range is truncated, so the default (1, 3) nearly always gives 1 or 2.
		jumpsAmount = (int)Random.Range(jumpTimes.x, jumpTimes.y);
	}

	public override void OnUpdate()
	{
		if (jumpsAmount > 0)
		{
			// Jumps only on the ground, so each later jump waits for a landing.
			if (movementHandler.getOnGround)
			{
				movementHandler.Jump();
				float randomDirection = Random.Range(-randomDirectionMultiplier, randomDirectionMultiplier);
				// Impulse along x scaled by movement speed, e.g. multiplier 1 and speed 5 give
				// between -5 and 5.
				movementHandler.getRigidbody.AddForce((Vector3.right * randomDirection) * aiController.getCharacterHandler.getCharacterData.movementModule.movementSpeed, ForceMode.Impulse);
				jumpsAmount--;
			}
		}
		else if (autoFinishIntention)
			FinishIntention();
	}

	public override void OnFinish()
	{
	}
}
