/*
 * Lets the player pull a projectile in and send it back through the parry system. Start registers
 * it with the player absorb module. Absorbing stays off during an optional start delay and after
 * the projectile hits anything. When absorbed, a coroutine blocks player input, protects the
 * player and moves the projectile to head height for at most half a second. It then re-arms the
 * projectile, hands it to the parry handler, and waits out any stun before restoring control.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class Projectile_PullReflect : MonoBehaviour, IAbsorbable
{
    [SerializeField] private float enablePullDelay;
    [SerializeField] [Tooltip("Use this variable to increase the damage of this projectile on parry/pull.")]private float damageMultiplyOnPull = 1;
    [SerializeField] private GameObject onAbsorbableTargetableGraphic;
    
    private ProjectileHandler projectileHandler;
    private CharacterHandler playerCharacter;
    /// <summary>
    /// Reported through IsAbsorbEnabled. It is false during the start delay, after a hit, and once
    /// a pull has begun.
    /// </summary>
    private bool absorbEnabled = true;
    
    public bool IsAbsorbEnabled {  get { return absorbEnabled; } }
    public bool IsAbsorbProtected {  get { return false; } }
    public float GetAbsorbableRadius {  get { return 0.5f; } }
    public AbsorbableLockedDirection GetAbsorbableLockedDirection {   get { return AbsorbableLockedDirection.None; } }
    public float GetAbsorbableLockedAngle {   get { return 0; } }
    public int GetAbsorbablePriority {   get { return 5; } }
    public float AbsorbableEmissionMultiplier { get; set; }
    public Vector3 GetAbsorbableMarkerOffset {   get { return Vector3.zero; } }
    public Transform GetAbsorbableTransform {   get { return transform; } }
    public Material GetAbsorbableMaterial {   get { return null; } }
    public GameObject[] GetAbsorbableAdditionals {   get { return null; } }
    public GameObject OnAbsorbableTargetableGraphic {   get { return onAbsorbableTargetableGraphic; } }
    public MarkerType GetMarkerType { get { return MarkerType.Invisible; } }


    
    private void Start()
    {
        projectileHandler = GetComponent<ProjectileHandler>();
        // Removed again on the first hit or at pull start, so OnProjectileHit runs at most once.
        projectileHandler.delegate_onHit += OnProjectileHit;
        
        AbsorbInit();
        
        if(enablePullDelay > 0)
        {
            absorbEnabled = false;
            StartCoroutine(EnablePullDelay());            
        }
    }
    
    private IEnumerator EnablePullDelay()
    {
        yield return new WaitForSeconds(enablePullDelay);
        absorbEnabled = true;
    }
    
    /// <summary>
    /// After a hit, the projectile can no longer be pulled.
    /// </summary>
    private void OnProjectileHit(IHitable target)
    {
		projectileHandler.delegate_onHit -= OnProjectileHit;
        absorbEnabled = false;
    }
    
    
    
    

    public void AbsorbInit()
    {
        Character_CustomModule_Player_Absorb.instance.AbsorbInit(this);
    }

    public void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        // Runs on the absorber rather than on this component, so the coroutine keeps going if this
        // projectile is destroyed mid-pull. The null check inside the loop handles that case.
        absorber.StartCoroutine(HandlePullReflect());
    }

    private IEnumerator HandlePullReflect()
    {
        projectileHandler.delegate_onHit -= OnProjectileHit;
        Character_CustomModule_PlayerController.instance.hardBlockInput = true;
        playerCharacter = Character_CustomModule_PlayerController.playerCharacter;

        projectileHandler.SetMode(ProjectileHandler.ProjectileMode.Prepare);
        absorbEnabled = false;
        playerCharacter.SetProtection();
        // A multiplier of 1 leaves damage unchanged; 2 doubles the hitPower carried into the
        // parry.
        projectileHandler.hitPower *= damageMultiplyOnPull;

		// Disabled so its timed Launch cannot fire during the pull.
		if (GetComponent<Projectile_SelfHomingLauncher>() != null) GetComponent<Projectile_SelfHomingLauncher>().enabled = false;

		Vector3 headPoint = playerCharacter.transform.position + Vector3.up;
        float pullTimeLimit = 0.5f;
        // At 25 units per second for at most 0.5 seconds, the pull covers up to about 12.5 units.
        // It stops early within 0.1 units of a point one unit above the player.
        while (Vector3.Distance(transform.position, headPoint) > 0.1f && pullTimeLimit > 0)
        {
            transform.position = Vector3.MoveTowards(transform.position, headPoint, 25f * Time.deltaTime);
            pullTimeLimit -= Time.deltaTime;
            yield return null;
            if (projectileHandler == null)
            {
                playerCharacter.RemoveProtection();
                Character_CustomModule_PlayerController.instance.hardBlockInput = false;
                yield break;
            }
		}
        
		projectileHandler.SetMode(ProjectileHandler.ProjectileMode.ArmedNDangerous);
		Character_CustomModule_Player_Parry.instance.OnProjectileHitWhileStance(projectileHandler);
				
        // The same call with 0 is made once the stun wait ends.
        playerCharacter.getCombatHandler.FreezeRigidbody(1.25f, 9000);
        // Waiting one frame means the stun check happens no earlier than the next frame.
        yield return null;
        while (playerCharacter.getIsStunned)
        {
            yield return null;
        }

        playerCharacter.getCombatHandler.FreezeRigidbody(1.25f, 0);
        playerCharacter.RemoveProtection();
        
        Character_CustomModule_PlayerController.instance.hardBlockInput = false;
    }
	

	/// <summary>
	/// Both callbacks are required by IAbsorbable and do nothing here.
	/// </summary>
	public void OnAbsorbTargeted(bool isTargeted) { }

    public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint) { }
}
