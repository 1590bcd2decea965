/*
 * Gives a projectile a delayed launch toward the player. It gets an upward impulse and waits in
 * Prepare mode, then after launchDelay seconds it launches along launchVector, mirrored toward the
 * player's side, and can home on the player. If fireOnStart is set or the projectile is already
 * launched at Start, it launches at once and disables itself. Kick also runs through the launch
 * delegate, but didKick limits it to once. Disabling the component stops the Update timer.
 */
using UnityEngine;

[RequireComponent(typeof(ProjectileHandler))]
public class Projectile_SelfHomingLauncher : MonoBehaviour
{
	[SerializeField][Tooltip("Uncheck this to manually decide the target of this projectile.")]private bool autoPlayerTarget = true;
	[Space] 
	[SerializeField] private Vector3 startupKick = new Vector3(0f,6f,0f);
	[SerializeField] private float launchDelay = 2f;
	[SerializeField] private Vector3 launchVector = new Vector3(3f, 5f);
	
	[SerializeField] private bool fireOnStart;
	[SerializeField] private bool randomizeStartupKick;
	[SerializeField] private ParticleSystem onLaunchParticle;

	private ProjectileHandler projectileHandler;
	/// <summary>
	/// Makes sure the impulse is applied only once, even though Start and the launch delegate can
	/// both call Kick.
	/// </summary>
	private bool didKick = false;
	private float launchTime = 0;

	private void Awake()
	{
		projectileHandler = GetComponent<ProjectileHandler>();
	}

	private void Start()
	{
		launchTime = Time.time + launchDelay;

		if (fireOnStart || projectileHandler.getIsLaunched)
        {
            Launch();
            enabled = false;
            return;
        }
        
		Kick();
		projectileHandler.delegate_onLaunch += OnLaunch;
    }

	private void Update()
	{
		if (Time.time > launchTime)
		{
			Launch();
			this.enabled = false; //Cancel self
		}
	}

	private void OnLaunch()
    {
        Kick();
    }

    private void Kick()
    {
        if (didKick) return;
        didKick = true;

		projectileHandler.SetMode(ProjectileHandler.ProjectileMode.Prepare);

        // If the projectile was already launched by something else, it keeps that flight and this
        // component stops without kicking.
        if (projectileHandler.getIsLaunched)
		{
			enabled = false;
			return;
		}


        // Restarts the delay, so the timed launch counts from the kick.
        launchTime = Time.time + launchDelay;
        Rigidbody _rigidbody = GetComponent<Rigidbody>();

        if(_rigidbody != null)
        {
            _rigidbody.isKinematic = false;

            // Randomized kicks keep y and z and pick x within ±startupKick.x. With the default
            // (0,6,0), the random x is always 0.
            if (!randomizeStartupKick) _rigidbody.AddForce(this.startupKick, ForceMode.Impulse);
            else _rigidbody.AddForce(new Vector3(Random.Range(-startupKick.x, startupKick.x), startupKick.y, startupKick.z), ForceMode.Impulse);
        }
    }

	private void Launch()
	{
		float _directionX = Character_CustomModule_PlayerController.playerCharacter.transform.position.x - this.transform.position.x;
		
		Vector3 _launchVector = launchVector;
		// For example, launchVector (3,5) with the player to the left becomes (-3,5).
		if (_directionX < 0) _launchVector.x *= -1;

		projectileHandler.LaunchProjectile(_launchVector, ProjectileHandler.LaunchParameters.ProjectileFlightMethod.Straight);
		
		if (autoPlayerTarget)
		{

			projectileHandler.SetTarget(Character_CustomModule_PlayerController.playerCharacter.transform, Vector3.up);
		}

		if (onLaunchParticle != null) onLaunchParticle.Play();
	}

	/// <summary>
	/// Only affects a kick not yet applied, so it has to be called before Start runs.
	/// </summary>
	public void SetLaunchKickForce(Vector3 force)
	{
		this.startupKick = force;
	}
}
