/*
 * Spawns a breath pickup that exists only while its talent is owned and can be collected once,
 * either by walking within one unit of it after half a second or through a player absorb.
 * Collection grants breath at once on touch, or after pullDelay on absorb, sends a wave effect
 * flying to the player, and deactivates the pickup. An unclaimed pickup deactivates itself after
 * lifeTime. Deactivation only stops the idle effect and schedules destruction six seconds later,
 * which leaves time for the wave and the delayed grant to finish.
 */
using System.Collections;
using UnityEngine;

public class Gameplay_Talent_BreathCloudDrop : MonoBehaviour, IAbsorbable
{
	[SerializeField] private Data_Talent talent_breathCloudDropTalent;
	[Space]
	[SerializeField]
	private ParticleSystem psIdle;
	[SerializeField] private ParticleSystem breathWavePS;
	[SerializeField] private Transform breathWaveTransform;

	[SerializeField] private float lifeTime = 2.5f;
	[SerializeField] private float pullDelay = 1.25f;
	private CharacterHandler player;
	private float creationTime;

	#region IAbsorbable Implementation

	public Transform GetHitableTransform { get { return transform; } }

	/// <summary>
	/// Turns false on Deactivate and stays false, which makes every later Activate a no-op and
	/// reports absorb as disabled.
	/// </summary>
	private bool canActivate = true;

	public bool IsAbsorbEnabled { get { return canActivate; } }

	public bool IsAbsorbProtected { get { return false; } }

	public float GetAbsorbableRadius { get { return 0.5f; } }

	public AbsorbableLockedDirection GetAbsorbableLockedDirection { get { return AbsorbableLockedDirection.None; } }

	public float GetAbsorbableLockedAngle { get { return 0f; } }

	public int GetAbsorbablePriority { get { return 3; } }

	public float AbsorbableEmissionMultiplier { set; get; }

	public Vector3 GetAbsorbableMarkerOffset { get { return Vector3.zero; } }

	public Transform GetAbsorbableTransform { get { return transform; } }

	public Material GetAbsorbableMaterial { get { return null; } }

	public GameObject[] GetAbsorbableAdditionals { get { return null; } }

	public GameObject OnAbsorbableTargetableGraphic { get { return null; } }

	#endregion

	public MarkerType GetMarkerType
	{
		get { return MarkerType.Invisible; }
	}

	void Start()
	{
		// Without the talent, the object removes itself before it registers as absorbable.
		if (!PlayerData_Talents.instance.IsTalentAquired(talent_breathCloudDropTalent))
		{
			Destroy(gameObject);
			return;
		}

		player = Character_CustomModule_PlayerController.playerCharacter;
		creationTime = Time.time;

		AbsorbInit();
	}

	private void Update()
	{
		if (canActivate)
		{
			// For the first half second, proximity can't collect the pickup, even if the player
			// stands on it.
			if (Time.time - creationTime > 0.5f &&
			    Vector3.Distance(transform.position, player.transform.position) < 1f)
			{
				Activate(false);
			}

			if (Time.time > creationTime + lifeTime)
			{
				Deactivate();
			}
		}
	}

	public void Activate(bool withDelay)
	{
		if (!canActivate)
		{
			return;
		}

		if (withDelay)
		{
			StartCoroutine(InitialDelay(pullDelay));
		}

		else
		{
			GiveBreath();
		}

		StartCoroutine(BreathWaveHandler());
		Deactivate();
	}

	private void Deactivate()
	{
		psIdle.Stop();
		canActivate = false;
		Destroy(gameObject, 6f);
	}

	private IEnumerator InitialDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		GiveBreath();
	}

	private void GiveBreath()
	{
		// The talent is checked again because breath may be granted up to pullDelay seconds after
		// the check in Start.
		if (!PlayerData_Talents.instance.IsTalentAquired(talent_breathCloudDropTalent))
		{
			return;
		}

		Character_CustomModule_PlayerAttributesHandler.instance.breath +=
			talent_breathCloudDropTalent.GetPassiveModifierAmount(
				PlayerData_Talents.instance.GetTalentRank(talent_breathCloudDropTalent), false);
	}

	private IEnumerator BreathWaveHandler()
	{
		breathWavePS.Play();

		// The wave chases a point one unit above the player at 15 units per second, re-aimed each
		// frame as the player moves.
		while (Vector3.Distance(breathWaveTransform.position, player.transform.position + Vector3.up) > 0.1f)
		{
			breathWaveTransform.position = Vector3.MoveTowards(breathWaveTransform.position,
				player.transform.position + Vector3.up, 15f * Time.deltaTime);

			yield return null;
		}

		breathWavePS.Stop();
	}

	#region IAbsorbable Implementation

	public void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
	{
		if (absorber.getIsPlayer)
		{
			Activate(true);
		}
	}

	public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
	{
	}

	public void OnAbsorbTargeted(bool isTargeted)
	{
	}

	public void AbsorbInit()
	{
		Character_CustomModule_Player_Absorb.instance.AbsorbInit(this);
	}

	#endregion
}
