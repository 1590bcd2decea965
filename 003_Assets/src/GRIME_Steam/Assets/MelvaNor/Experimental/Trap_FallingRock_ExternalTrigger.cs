/*
 * Drops a rock onto a target point in two stages: Triggered plays a warning animation, and after
 * warningTime the animator returns to Idle, the damage zone switches on and Update starts moving
 * the rock. Once the rock is within 0.01 units of the target, the zone turns off and the rock is
 * hidden 0.25 seconds later.
 */
using System.Collections;
using UnityEngine;

public class Trap_FallingRock_ExternalTrigger : MonoBehaviour
{
	[SerializeField] private Transform rock;
	private float startingDist;
	[SerializeField][Tooltip("Time, in seconds, until the trap activates.")] private float warningTime = 0.5f;
	[SerializeField] private Animator animator;
	[SerializeField] private string warningAnim;

	[SerializeField]
	[Tooltip("Time, in seconds, for the trap to actually hit (I.E. turn on the damagezone).")]
	private float speed = 0.5f;
	[SerializeField] private Transform targetTransform;
	[SerializeField] private Transform damageZone;

	private bool activated;

	// Start is called before the first frame update
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		if (activated)
		{
			if (Vector3.Distance(rock.position, targetTransform.position) >= 0.01f)
			{
				// speed is distance per second: at 0.5, a rock two units above its target takes
				// four seconds to land.
				rock.position = Vector3.MoveTowards(rock.position, targetTransform.position, Time.deltaTime * speed);
			}
			else
			{
				activated = false;
				damageZone.gameObject.SetActive(false);
				StartCoroutine(SelfDestruct(0.25f));
			}
		}
	}

	public void Triggered()
	{
		animator.Play(warningAnim);
		StartCoroutine(DelayedExecution(warningTime));
	}

	private IEnumerator DelayedExecution(float delay)
	{
		yield return new WaitForSeconds(delay);

		animator.Play("Idle");
		animator.StopPlayback();
		activated = true;
		damageZone.gameObject.SetActive(true);
	}

	private IEnumerator SelfDestruct(float delay)
	{
		yield return new WaitForSeconds(delay);

		rock.gameObject.SetActive(false);
	}
}
