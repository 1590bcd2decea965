/*
 * Spawns projectiles at the points of one randomly chosen child formation, holds them there, then
 * launches them in order and destroys itself. Start hides every child whose name contains
 * "Formation", activates one, collects its "Point" children and sets the first launch time. Update
 * then runs creation, following, launching and self-destruction each frame in that order. Creation
 * and launch each walk the shared points list with their own index and timer. The launch side
 * waits whenever it reaches a point whose projectile has not been created yet, and a launched
 * projectile's slot is set to null so following stops for it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Gameplay_Projectile_FormationHandler : MonoBehaviour
{
	[SerializeField] private GameObject projectilePrefab;
	[SerializeField] private ProjectilesOrder projectilesOrder = new ProjectilesOrder();
	
	[Space] 
	[SerializeField][Tooltip("How often projectiles are created for each point. Set to 0 for instant.")]private float projectileCreationRate;
	[SerializeField][Tooltip("How many projectiles created per batch.")]private int projectileCreationCount = 1;
	[SerializeField] private CreationPoint creationPoint;
	[SerializeField][Tooltip("If checked, the instantiated prefabs Y rotation will be set to 180 if it spawned to the right side of the formation.")] private bool launchTowardsSide = true;
	[SerializeField][Tooltip("A particle system to be played per point until a projectile is created over there.")] private GameObject prelaunchEffect;

	[Space] 
	[SerializeField] private bool launchProjectiles = true;
	[SerializeField]private float launchProjectilesRate;
	[SerializeField][Tooltip("How many projectiles launched per batch.")]private int launchProjectilesCount = 1;
	[SerializeField] private LaunchMethod launchMethod;
	[SerializeField][Tooltip("If checked, The projectiles will be launched only after the animation of the current formation is over.")] private bool launchDelayBasedOnAnimator = true;
	[SerializeField][Tooltip("Control how often should the given velocity change.")]private ChangeVelocityMethod changeVelocityMethod;
	[SerializeField] private float launchProjectilesDelayTime = 1f;
	[SerializeField]private Vector2 launchVelocity = Vector2.zero;
	[SerializeField][Tooltip("Use this to change the given velocity per launch.")]private Vector2 changeVelocity = Vector2.zero;

	[Space] 
	[SerializeField] private bool projectilesFollow = true;
	[SerializeField][Tooltip("How fast does the projectile follow it's point.")]private float projectileFollowSpeed = 1.5f;
	[SerializeField][Tooltip("How fast the projectile accelerates to it's maximum speed while following a point.")] private float projectileFollowAcceleration = 2f;

	private List<Transform> formations = new List<Transform>();
	/// <summary>
	/// Spawn and follow targets. Index i here is projectile i, and after ordering this is both the
	/// creation and the launch order.
	/// </summary>
	private List<Transform> points = new List<Transform>();
	/// <summary>
	/// Created projectiles in creation order. A slot becomes null once launched or if Unity
	/// destroyed the object, and the follow and launch steps skip such slots.
	/// </summary>
	private List<ProjectileHandler> projectiles = new List<ProjectileHandler>();
	/// <summary>
	/// Per-projectile follow factor from 0 to 1 that scales the follow speed. It starts at 0 when
	/// acceleration is on, so movement eases in.
	/// </summary>
	private List<float> accelerationValues = new List<float>();
	/// <summary>
	/// One pre-launch effect per point, in point order, so effect i is stopped when projectile i is
	/// created.
	/// </summary>
	private List<ParticleSystem> prelaunchParticles = new List<ParticleSystem>();
	private int projectileCreationIndex = 0;
	/// <summary>
	/// -1 means nothing has been launched yet. HandleProjectilesLaunch increments it before use, so
	/// the first launch uses index 0.
	/// </summary>
	private int projectileLaunchIndex = -1;
	/// <summary>
	/// Zero makes the first creation batch happen on the first Update; -1 marks creation as
	/// finished.
	/// </summary>
	private float nextProjectileCreationTime = 0;
	/// <summary>
	/// -1 keeps launching off; Start sets a real time only when launchProjectiles is on.
	/// </summary>
	private float nextProjectileLaunchTime = -1;
	private Animator formationAnimator;
	private RaycastHit raycastHit;
	private CharacterHandler owner;

	private bool showProjectilesCreationCount { get { return projectileCreationRate > 0; } }
    private bool showLaunchProjectilesCount { get { return launchProjectilesRate > 0; } }

    enum ProjectilesOrder { ByName, ByHierarchy }
    enum CreationPoint { OnPoint, GroundBelowPoint, Center }
    enum LaunchMethod { PredefinedVelocity, RandomVelocity_WIP, VelocityTowardsAiTarget_WIP, DirectionFromCenter_WIP }
    enum ChangeVelocityMethod { PerLaunch, PerTick }

    private void Start()
	{
		//Setup
		if (projectilePrefab == null)
		{
			Debug.LogError("Gameplay_Projectile_FormationHandler: " + transform.name + " prefab equals null.");
			Destroy(gameObject);
			return;
		}

		// The root is skipped because its own name may contain "Formation".
		foreach (Transform _transform in GetComponentsInChildren<Transform>(true)) //we need inactive transform
        {
            if (_transform.name.Contains("Formation") && _transform != transform)
            {
				formations.Add(_transform);
				// Every formation is hidden first so only the chosen one ends up visible.
				_transform.gameObject.SetActive(false);
            }
        }

		if(formations.Count == 0)
		{
			Debug.LogError("Gameplay_Projectile_FormationHandler: " + transform.name + " does'nt have any valid formation child.");
			Destroy(gameObject);
			return;
		}

		//Choose formation and points
		int _formationIndex = Random.Range(0, formations.Count);
		formations[_formationIndex].gameObject.SetActive(true);

		// Unlike the formation search, this call leaves out inactive children, so a disabled point
		// gets no projectile.
		foreach (Transform _transform in formations[_formationIndex].GetComponentsInChildren<Transform>())
        {
            if (_transform.name.Contains("Point"))
            {
				points.Add(_transform);
            }
        }

		//Order points
		if(projectilesOrder == ProjectilesOrder.ByName)
        {
			// Names are compared as strings, so "Point10" sorts before "Point2". ByHierarchy keeps
			// the traversal order of GetComponentsInChildren.
			points = points.OrderBy(go => go.name).ToList<Transform>();
        }
		
		
		if(launchProjectiles)
		{
			formationAnimator = formations[_formationIndex].GetComponent<Animator>();
			if (formationAnimator != null && launchDelayBasedOnAnimator)
			{
				formationAnimator.Update(0); // A trick to get first animator frame on the same frame as initialization.
				// Uses the length of the current state on layer 0. With a 2 second formation
				// animation, the first launch comes 2 seconds after Start.
				nextProjectileLaunchTime = Time.time + formationAnimator.GetCurrentAnimatorStateInfo(0).length;
			} else
			{
				nextProjectileLaunchTime = Time.time + launchProjectilesDelayTime;
			}
		}

		// Effects use the same position rules as CreateProjecitle, so each effect sits where its
		// projectile will appear.
		if(prelaunchEffect != null)
        {
            foreach (Transform _point in points)
            {
                Vector3 _prelaunchPosition = Vector3.zero;

                if (creationPoint == CreationPoint.OnPoint) _prelaunchPosition = _point.position;
                else if (creationPoint == CreationPoint.GroundBelowPoint)
                {
                    //raycast ground
                    if (Physics.Raycast(_point.position + Vector3.up, Vector3.down, out raycastHit, 10, GlobalParameters.instance.getAllGroundMask))
                    {
                        _prelaunchPosition = raycastHit.point;
                    }
                    else _prelaunchPosition = new Vector3(_point.position.x, transform.position.y, _point.position.z);
                }
                else if(creationPoint == CreationPoint.Center)
                {
                    _prelaunchPosition = transform.position;
                }


                GameObject _prelaunchEffect = Instantiate(prelaunchEffect, _prelaunchPosition, Quaternion.identity);
                // Parented to this object's parent rather than to this object, so the effect is
                // not destroyed along with this handler.
                _prelaunchEffect.transform.parent = transform.parent;
				ParticleSystem _particle = _prelaunchEffect.GetComponent<ParticleSystem>();
				_particle.Play();
				prelaunchParticles.Add(_particle);
            }
        }
		
	}

	/// <summary>
	/// Creation runs first so a launch in the same frame can find a freshly created projectile.
	/// Self-destruction runs last, after both indexes have advanced.
	/// </summary>
	private void Update()
	{
		HandleProjectilesCreation();
		HandleProjectileFollow();
		HandleProjectilesLaunch();
		HandleSelfDestruction();
	}
	
	
	/// <summary>
	/// Each frame moves every held projectile a fraction speed × factor × deltaTime of the way to
	/// its point. For example, speed 1.5 at full factor with a 0.02s frame covers 3% of the
	/// remaining distance.
	/// </summary>
	private void HandleProjectileFollow()
    {
		if (!projectilesFollow) return;

		for (int i = 0; i < projectiles.Count; i++)
		{
			if (projectiles[i] == null) continue;

			if(projectileFollowAcceleration > 0)
            {
				// With acceleration 2, the factor climbs from 0 to its cap of 1 in half a second.
				accelerationValues[i] = Mathf.Min(accelerationValues[i] + (projectileFollowAcceleration * Time.deltaTime), 1);
            }

			projectiles[i].transform.position = Vector3.Lerp(projectiles[i].transform.position, points[i].position, projectileFollowSpeed * accelerationValues[i] * Time.deltaTime);
        }
    }

	/// <summary>
	/// Destroys this object once every point has a projectile and, if launching is on, the launch
	/// index has passed the last point. Projectiles and effects were parented elsewhere, so they
	/// remain.
	/// </summary>
	private void HandleSelfDestruction()
    {
        //Self destruct
        if (projectileCreationIndex != points.Count) return;
		
		if (!launchProjectiles || (launchProjectiles && projectileLaunchIndex >= points.Count))
		{
			Destroy(gameObject);
		}
		
    }
	
	/// <summary>
	/// The timer restarts from the current time. With a rate above 0, the while loop makes one
	/// batch per call. With a rate of 0 it keeps making batches in the same frame until every point
	/// is filled and the -1 exit is reached.
	/// </summary>
	private void HandleProjectilesCreation()
	{
		if (nextProjectileCreationTime != -1 && Time.time >= nextProjectileCreationTime)
		{
			while (Time.time >= nextProjectileCreationTime)
			{
				nextProjectileCreationTime = Time.time + projectileCreationRate;
				
				// Each batch makes up to projectileCreationCount projectiles. For example, 5
				// points with count 2 create 2, 2, then 1, and then creation stops.
				for(int i = 0; i < projectileCreationCount; i++)
				{
					if(projectileCreationIndex >= points.Count)
					{
						nextProjectileCreationTime = -1;
						return;
					}

					CreateProjecitle(projectileCreationIndex);
					projectileCreationIndex++;
				}
			}
		}
	}
	
	/// <summary>
	/// Creates projectile index at the chosen spawn position, applies the owner's stats, puts it in
	/// Prepare mode and records it for following and launching.
	/// </summary>
	private void CreateProjecitle(int index)
	{
        //Instantiate prefab based on selected creation method
        Vector3 _position = Vector3.zero;

        if (creationPoint == CreationPoint.OnPoint) _position = points[index].position;
        else if (creationPoint == CreationPoint.GroundBelowPoint)
        {
            //raycast ground
            if (Physics.Raycast(points[index].position + Vector3.up, Vector3.down, out raycastHit, 10, GlobalParameters.instance.getAllGroundMask))
            {
                // The ray starts one unit above the point and searches 10 units down on the ground
                // mask. With no hit, the point's x and z are kept at this object's height.
                _position = raycastHit.point;
            }
            else _position = new Vector3(points[index].position.x, transform.position.y, points[index].position.z);
        } else if(creationPoint == CreationPoint.Center)
        {
            _position = transform.position;
        }


		GameObject _createdProjectile = Instantiate(projectilePrefab, _position, Quaternion.identity);
		// Kept under this object's parent so it stays in the scene after this handler destroys
		// itself.
		_createdProjectile.transform.parent = transform.parent;
		_createdProjectile.transform.name = _createdProjectile.transform.name + " (" + index + ")";

		//owner
		if(owner != null)
		{
			// DontRequireReceiver lets prefabs that have no SetOwnerCharacter method be used
			// without an error.
			_createdProjectile.SendMessage("SetOwnerCharacter", owner, SendMessageOptions.DontRequireReceiver);
		}

        //Rotate toward map side
        if (launchTowardsSide && (_position.x - transform.position.x) < 0)
        {
			// A spawn to the left of this object's x position is turned 180 degrees around Y.
			_createdProjectile.transform.localEulerAngles = Vector3.up * 180;
        }



        ProjectileHandler _pHandler = _createdProjectile.GetComponent<ProjectileHandler>();
        if (_pHandler != null) //Setup damage by owner damages
        {
            if (owner != null)
            {
				// The prefab's base values act as multipliers of the owner's current attack,
				// stagger and impact power.
				_pHandler.hitPower *= owner.getCharacterData.getCurrentPhysicalAttackPower;
				_pHandler.staggerPower *= owner.getCurrentWeaponEquipped.getStaggerPower;
				_pHandler.impactPower *= owner.getCharacterData.getCurrentImpactPower;
			}

			_pHandler.SetMode(ProjectileHandler.ProjectileMode.Prepare);

			projectiles.Add(_pHandler);
        }
        // Added for every created object: 0 to ease in when acceleration is on, otherwise 1 for
        // full speed at once.
        accelerationValues.Add(projectileFollowAcceleration > 0 ? 0 : 1);

		if (prelaunchParticles.Count > 0)
        {
			// Stopped first, then destroyed after 5 seconds so particles already emitted can fade
			// out.
			prelaunchParticles[index].Stop();
			Destroy(prelaunchParticles[index].gameObject, 5);
        }
    }

	/// <summary>
	/// Launches up to launchProjectilesCount projectiles per batch, in point order. If the next
	/// projectile is not yet created and creation is still running, the index is stepped back and
	/// the method returns to retry next frame. Once creation is finished, a gap is skipped instead.
	/// As with creation, a rate of 0 launches everything in one frame.
	/// </summary>
	private void HandleProjectilesLaunch()
	{
		if (nextProjectileLaunchTime != -1 && Time.time >= nextProjectileLaunchTime)
		{
			while (Time.time >= nextProjectileLaunchTime)
			{
				nextProjectileLaunchTime = Time.time + launchProjectilesRate;

				for (int i = 0; i < launchProjectilesCount; i++)
				{
	                projectileLaunchIndex++;

	                if (projectileLaunchIndex >= points.Count)
					{
						nextProjectileLaunchTime = -1;
						return;
					}

	                if (projectileLaunchIndex >= projectiles.Count)
					{
						if (projectileCreationIndex < points.Count)
						{
							projectileLaunchIndex--; //wait until this projectile is created
							return;
						}
						continue;
					}

	                if (projectiles[projectileLaunchIndex] == null) continue; //prevent nullreference since maybe the projectile deleted itself.

					LaunchProjectile(projectiles[projectileLaunchIndex]);
				}

				// PerTick changes the velocity once per batch; PerLaunch changes it once per
				// projectile in LaunchProjectile. For example, velocity (0,5) with change (1,0)
				// gives (0,5), (1,5), (2,5) across successive launches.
				if(changeVelocityMethod == ChangeVelocityMethod.PerTick)
	            {
					launchVelocity += changeVelocity;
	            }
			}
		}
	}

	/// <summary>
	/// Moves the projectile to the shared carrier and gives it the current velocity, mirrored for
	/// projectiles left of this object. If the owner's AI has a current target, the projectile is
	/// aimed at it.
	/// </summary>
	private void LaunchProjectile(ProjectileHandler projectile)
    {
		projectile.transform.parent = EffectHandler.instance.getProjectilesCarrier;
		Vector3 _calculations = Vector3.zero;

		if (launchMethod == LaunchMethod.PredefinedVelocity)
        {
			_calculations = launchVelocity;
			if (changeVelocityMethod == ChangeVelocityMethod.PerLaunch) launchVelocity += changeVelocity;
		}

		//Rotate if required
		if(launchTowardsSide && _calculations.x != 0 && (projectile.transform.position.x - transform.position.x) < 0)
        {
			// Mirrors x so a projectile left of this object flies left; for example, (3,2) becomes
			// (-3,2).
			_calculations.x *= -1;
        }


		projectile.LaunchProjectile(_calculations, ProjectileHandler.LaunchParameters.ProjectileFlightMethod.Straight);
		
		if(owner != null && owner.getAiController.getAiKnowledge.currentTarget != null)
        {
			projectile.SetTarget(owner.getAiController.getAiKnowledge.currentTarget.transform, Vector3.up);
        }


		// Clearing the slot stops HandleProjectileFollow from pulling the launched projectile back
		// to its point.
		for (int i = 0; i < projectiles.Count; i++)
		{
			if(projectiles[i] == projectile) projectiles[i] = null;
		}
	}

	/// <summary>
	/// Only projectiles created after this call get the owner's stats and the owner message.
	/// </summary>
	public void SetOwnerCharacter(CharacterHandler owner)
    {
		this.owner = owner;
    }
}
