/*
 * A projectile that explodes when destroyed: OnDestroy raises the area event once Start has cached
 * the ProjectileHandler, so every Destroy call in the class acts as a detonation. A hit on an
 * IHitable detonates at once, while a hit with no target plays the landing effect and, after
 * movementStartDelay, shows the legs and starts the search. Each frame, Update picks the nearest
 * Character-layer collider within sightRadius and walks horizontally toward it, detonating when
 * closer than distanceToExplode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ProjectileHandler))]
public class Projectile_HandGranade : MonoBehaviour
{
	[SerializeField][Space] private float movementStartDelay = 0.5f;
	[SerializeField] private float movementSpeed = 3f;
	[SerializeField] private float accelerationSpeed = 6f;
	[SerializeField] private float sightRadius = 4f;
	[SerializeField][Tooltip("How far from the target the hand granade will explode?")] private float distanceToExplode = 0.5f;
	[SerializeField][Space] [Header("Reaction over distance to target")] private float glowOnDistanceStart = 6f;
	[SerializeField] private float glowOnDistanceEnd = 3f;
	[SerializeField] private Data_AnimationEvent_Area area;
	[SerializeField][Space] private Profile_CombatEffect cep_onLand;
	[SerializeField] private Animator legsAnimator;
	[SerializeField] private float legsAnimatorSpeedMultiplier = 1f;
	[SerializeField] private GameObject legsGameObject;


	private ProjectileHandler projectileHandler;
	private Transform target;
	private bool searchingForTarget;
	private float accelerateValue;

	private void OnDestroy()
	{
		// The null check skips the explosion if Start never ran, since the owner comes from the
		// handler.
		if (projectileHandler != null) CombatHandler.AreaEvent(transform.position, area, projectileHandler.owner);
	}

	private void Start()
	{
		projectileHandler = GetComponent<ProjectileHandler>();
		if (legsGameObject != null) legsGameObject.SetActive(false);
		projectileHandler.delegate_onHit += OnHit;
	}

	private void Update()
	{
		UpdateTarget();
		HandleMovement();
	}
	
	
	private void HandleMovement()
	{
		if(target == null)
		{
			//Move to zero
			accelerateValue = Mathf.MoveTowards(accelerateValue, 0, accelerationSpeed * Time.deltaTime);

			if (legsAnimator != null)
			{
				legsAnimator.SetFloat("Raw Movement Speed", 0);
				legsAnimator.SetFloat("Movement Speed", 0);
			}
		}
		else
		{
			// accelerateValue is a signed horizontal speed, positive when the target has a larger
			// x and negative otherwise; with accelerationSpeed 6 it climbs from 0 to a
			// movementSpeed of 3 in 0.5 seconds.
			int multiply = (transform.position.x - target.position.x < 0) ? 1 : -1;
			accelerateValue = Mathf.MoveTowards(accelerateValue, movementSpeed * multiply, accelerationSpeed * Time.deltaTime);
			
			if(legsAnimator != null)
			{	
				legsAnimator.SetFloat("Raw Movement Speed", multiply);
				legsAnimator.SetFloat("Movement Speed", Mathf.Abs(accelerateValue) * legsAnimatorSpeedMultiplier);
			}
		}

		// Stepping |accelerateValue| * deltaTime toward a point accelerateValue away in x moves
		// the object accelerateValue * deltaTime sideways; the two-argument Vector3 sets that
		// point's z to 0.
		transform.position = Vector3.MoveTowards(transform.position,
		                                        new Vector3(transform.position.x + accelerateValue, transform.position.y),
		                                        Mathf.Abs(accelerateValue) * Time.deltaTime);
	}
	
	private void UpdateTarget()
    {
	    // Until WalkDelay finishes, target stays null, so HandleMovement only slows the speed
	    // toward zero.
	    if (!searchingForTarget) return;
	    
	    Collider[] _enemies = Physics.OverlapSphere(transform.position, sightRadius, 1 << LayerMask.NameToLayer("Character"));

	    if (_enemies.Length == 0) { target = null; return; }

	    float _distance = 9000;
	    Collider _col = null;
	    
	    foreach (Collider _enemy in _enemies)
	    {
		    float _tmpDistance = Vector3.Distance(transform.position, _enemy.transform.position);
		    // The _col == null test accepts the first collider whatever its distance, so the
		    // starting value of 9000 never limits the search.
		    if (_col == null || _tmpDistance < _distance)
		    {
			    _distance = _tmpDistance;
			    _col = _enemy;
		    }
	    }

	    if (_col == null)
		    return;
	    
	    target = _col.transform;
	    if (_distance < distanceToExplode) Destroy(gameObject);
    }
	
	
	private void OnHit(IHitable target)
	{
		if(target != null) //Explode in case we hit a target at any time.
		{
			Destroy(gameObject);
			return;
		}

		StartWalking();
	}
	
	private void StartWalking()
	{
		StartCoroutine(WalkDelay());
	}
	
	private IEnumerator WalkDelay()
	{
		if(cep_onLand != null)
		{
			cep_onLand.PlayAtPosition(transform.position);
		}
		// Rotation is cleared to zero before the legs appear and walking begins.
		transform.eulerAngles = Vector3.zero;
		yield return new WaitForSeconds(movementStartDelay);
		if (legsGameObject != null) legsGameObject.SetActive(true);
		
		searchingForTarget = true;
	}
}
