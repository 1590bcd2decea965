/*
 * A collectible sphere that flies toward the player character, adds shards to the player's breath
 * on contact, heals when the shards leave breath at or under its maximum, then plays its effects
 * and destroys itself. Awake records the spawn time and calls SetAutomatic, which gives a random
 * launch velocity and makes the body kinematic. Each Update then steers that velocity toward the
 * player, pulls the depth coordinate into line with the player, and checks whether the sphere is
 * close enough to collect. PickByCharacter sets alreadyPicked, which stops every later Update, and
 * StopAutomatic hands the sphere back to physics.
 */
using UnityEngine;
using Rewired;

public class Gameplay_HealingSphere : MonoBehaviour 
{
	public float healingAmount = 100;
	public float shardsAmount = 3;
	public EffectHandler.CommonSoundData onPickupSound;
	[SerializeField]
	ParticleSystem playParticleOnPickup;
	[SerializeField]
	float lifetimeOnPickup = 5, automaticMovementSpeed = 1;
	[SerializeField]
	Transform disableOnPickup;
	bool isAutomatic = false;
	bool alreadyPicked = false;
	Character_CustomModule_PlayerAttributesHandler attributesHandler;
	float initTime, lastPulseTime = 1, automaticMovementSpeedBooster = 0.5f;

	// ======================================================================================

	void Awake () 
	{
		initTime = Time.time;
		attributesHandler = Character_CustomModule_PlayerAttributesHandler.instance;
		SetAutomatic ();
	}

	void Update () 
	{
		if (alreadyPicked)
			return;

		if (Time.time - lastPulseTime > 1) {
			lastPulseTime = Time.time;
		}

		if (isAutomatic)
			HandleAutomaticMovement ();

		Vector3 playerPos = Character_CustomModule_PlayerController.playerCharacter.transform.position;

		// Collection waits 0.75 s after spawn, and the distance is measured to a point half a unit
		// above the player's pivot.
		if (Time.time - initTime > 0.75f && Vector3.Distance (transform.position, playerPos + Vector3.up * 0.5f) < 1) {
			PickByCharacter (Character_CustomModule_PlayerController.playerCharacter);
		}
		if (Mathf.Abs (playerPos.z - transform.position.z) > 0.5f) {
			transform.position = new Vector3 (transform.position.x, transform.position.y, Mathf.MoveTowards (transform.position.z, playerPos.z, 3 * Time.deltaTime));
		}
	}

	void PickByCharacter (CharacterHandler character)
	{
		// Breath rises before the heal check, so shards alone can push it over the maximum and
		// cancel the heal. Example: max 10, breath 8, shards 3 gives 11, so no heal.
		attributesHandler.breath += shardsAmount;
		if (healingAmount > 0 && attributesHandler.breath <= attributesHandler.getOverallMaxBreath) { // Healing sphere
            //If it is the player is damaged
            character.TakeHeal(healingAmount, true);
        }
		// Effects
		EffectHandler.PlayCommonSoundEffectAtPosition(transform.position, onPickupSound, character); //> Sound
		GetComponent<Collider> ().enabled = false; //Hitbox
		GetComponent <Rigidbody> ().isKinematic = true;
		playParticleOnPickup.Play ();
		disableOnPickup.gameObject.SetActive (false); //Sprite
		Destroy (gameObject, lifetimeOnPickup);
		// Set last so the early return in Update blocks any second pickup during the
		// lifetimeOnPickup delay before destruction.
		alreadyPicked = true;
	}

	void HandleAutomaticMovement()
	{
		automatic_currentVelocity = Vector3.MoveTowards (automatic_currentVelocity, automatic_targetTransform.position - transform.position + Vector3.up, 50 * Time.deltaTime);

		// Velocity never drops below magnitude 2 toward the target, unless it is exactly zero,
		// since normalizing a zero vector stays zero.
		if (automatic_currentVelocity.magnitude < 2)
			automatic_currentVelocity = automatic_currentVelocity.normalized * 2;

		// The booster starts at 0.5 and grows by 1 per second. At 1.5 s the multiplier is 2 ×
		// automaticMovementSpeed.
		automaticMovementSpeedBooster += Time.deltaTime;

		transform.position += automatic_currentVelocity * (automaticMovementSpeed * automaticMovementSpeedBooster) * Time.deltaTime;
	}

	// Automatic -------------------------------------------------------------------

	Vector3 automatic_currentVelocity;
	Transform automatic_targetTransform;

	void SetAutomatic()
	{
		isAutomatic = true;
		automatic_targetTransform = Character_CustomModule_PlayerController.playerCharacter.transform;
		// The x component always points toward the player. Example: sphere at x=3 and player at
		// x=0 gives -0.5 × 10 = -5.
		automatic_currentVelocity = new Vector3 (-0.5f * (transform.position.x - automatic_targetTransform.position.x > 0 ? 1 : -1),
			Random.Range (-0.1f, 0.1f), Random.Range (-1.25f, 1.25f)) * 10;
		print ("setted " + automatic_currentVelocity);
        transform.tag = "Effect_AvoidBlackhole"; //For avoiding blackhole
		GetComponent <Rigidbody> ().isKinematic = true;
	}

	public void StopAutomatic()
	{
		isAutomatic = false;
		GetComponent <Rigidbody> ().isKinematic = false;
        transform.tag = "Untagged"; //For avoiding blackhole
	}
}
