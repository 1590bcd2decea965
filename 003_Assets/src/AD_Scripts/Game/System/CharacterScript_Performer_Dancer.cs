/*
 * Drives a physics-moved dancer enemy that has a timed, parryable charge. FixedUpdate passes
 * velocity to the animator and turns the body toward its motion. Update ends the charge window and
 * detects landings. Launch opens the window with higher damage and swaps the effects to their
 * parryable pair. The player's parry-stance event blocks and knocks back the dancer only while the
 * window is open and the player is close enough. Start subscribes to that event and OnDestroy
 * removes the subscription.
 */
using UnityEngine;

public class CharacterScript_Performer_Dancer : MonoBehaviour 
{
    [Space]
    [SerializeField] private Animator dancerAnimator;

    [SerializeField] private ParticleSystem ps_parryable, ps_notParryable;
    [SerializeField] private AudioSource as_parryable, as_notParryable;
    [SerializeField] private Profile_SoundEffect sep_launch;

    [SerializeField]private float defaultDamage = 20;
    [SerializeField] private float chargeDamage = 55;
    [SerializeField] private float rotationSpeed = 40;

    [SerializeField] private float onChageParryEnableTime = 2;
    [SerializeField] private Vector3 parryBlockLaunchForce = new Vector3(8, 2);
    [SerializeField] private float parryBlockRadiusMagnitudeAmplifier = 1f;

    [SerializeField] private Volume_DamageZone damager;

    private int facingDirection = 1;
    private bool didLeaveGround = true;
    private Rigidbody rigidBody;
    private bool onGround;
    /// <summary>
    /// -1 means no charge window; any other value is the Time.time at which the window ends.
    /// </summary>
    private float isParryableTime = -1;

    private Transform playerTransform;


    private void Start()
    {
        rigidBody = GetComponent<Rigidbody>();

        playerTransform = Character_CustomModule_PlayerController.playerCharacter.transform;

        Character_CustomModule_Player_Parry.instance.delegate_onEnterParryStance += OnPlayerEnterParryStance;
        
        ps_parryable.Stop();
        as_parryable.Stop();
        ps_notParryable.Play();
        as_notParryable.Play();

        damager.gameObject.SetActive(true);
        damager.hitParameters.SetHitPowerMultiplier(defaultDamage);
    }
    /// <summary>
    /// Clean up.
    /// </summary>
    private void OnDestroy() 
    {
        Character_CustomModule_Player_Parry.instance.delegate_onEnterParryStance -= OnPlayerEnterParryStance;
    }
    private void FixedUpdate() 
    {
        dancerAnimator.SetFloat("Movement Velocity", rigidBody.velocity.magnitude);
        dancerAnimator.SetFloat("Horizontal Velocity", rigidBody.velocity.x);
        dancerAnimator.SetFloat("Vertical Velocity", rigidBody.velocity.y);
        
        // Facing 1 gives 90 degrees, -1 gives 270, and any other value falls back to 90.
        float rightRotation = (facingDirection == 1) ? 90 : (facingDirection == -1) ? 270 : 90;
        // Above a speed of 2, the sign of the x velocity overrides the facing direction.
        if(rigidBody.velocity.magnitude > 2.0f)rightRotation = (rigidBody.velocity.x > 0.0f) ? 90 : 270;
        Quaternion rotation = Quaternion.Euler(new Vector3(0, rightRotation));
        // Quaternion.Lerp clamps t to 1, so a rotationSpeed of 40 snaps straight to the target
        // rotation.
        transform.rotation = Quaternion.Lerp(transform.rotation, rotation, rotationSpeed);

        // Both audio sources follow the dancer but stay 15 units back along -z.
        as_parryable.transform.position = transform.position -Vector3.forward * 15;
        as_notParryable.transform.position = transform.position -Vector3.forward * 15;
    }
    
    private void Update() 
    {
        // The window closes only while the damager is active, so after DisableDamager an expired
        // time stays set.
        if (isParryableTime != -1&& Time.time > isParryableTime&&damager.gameObject.activeSelf)
        {
            isParryableTime = -1;
            ps_parryable.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            as_parryable.Stop();
            ps_notParryable.Play();
            as_notParryable.Play();
            damager.hitParameters.SetHitPowerMultiplier(defaultDamage);
        }
        //Landing.
        onGround = Physics.Raycast(transform.position + Vector3.up * 0.3f, Vector3.down, 0.6f);
        // Land plays once, on the first grounded frame after an airborne frame.
        if (onGround && didLeaveGround) dancerAnimator.CrossFadeInFixedTime("Land", 0.15f);
        didLeaveGround = !onGround;
        // Eases the blend value toward 0 or 1 at one unit per second instead of switching at once.
        dancerAnimator.SetFloat("On Ground", Mathf.MoveTowards(dancerAnimator.GetFloat("On Ground"), onGround ? 1 : 0, Time.deltaTime));
    }

    /// <summary>
    /// Launch the dancer into the current direction
    /// </summary>
    public void Launch(Vector3 direction)
    {
        dancerAnimator.SetFloat("Horizontal Velocity", direction.x);
        dancerAnimator.SetFloat("Vertical Velocity", direction.y);
        dancerAnimator.SetFloat("Movement Velocity", 9000);
        dancerAnimator.CrossFadeInFixedTime("Movement", 0.15f);

        // For example, Launch at Time.time 10 with the default 2 keeps the window open until 12.
        isParryableTime = Time.time + onChageParryEnableTime;
        damager.hitParameters.SetHitPowerMultiplier(chargeDamage);

        ps_parryable.Play();
        as_parryable.Play();
        ps_notParryable.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        as_notParryable.Stop();

    }

    public void PlayLaunchSound()
    {
        sep_launch.PlayAtPoint(transform.position);
    }

    private void OnPlayerEnterParryStance()
    {
        if (isParryableTime == -1)return;
        // Reach grows with horizontal speed: 2.5 plus up to 1.5, so |vx|=0.5 gives 3 and |vx|=4
        // gives 4 with amplifier 1.
        if (Vector3.Distance(transform.position, playerTransform.position) > 2.5f + Mathf.Min(Mathf.Abs(rigidBody.velocity.x)* parryBlockRadiusMagnitudeAmplifier, 1.5f)) return;
        Character_CustomModule_Player_Parry.instance.Parry_Block(null);
        this.rigidBody.velocity = Vector3.zero;
        // Clears the velocity, then pushes away from the player on x; with the player to the
        // right, the default force sends the dancer to (-8, 2).
        this.rigidBody.AddForce(new Vector3((playerTransform.position.x - this.transform.position.x > 0 ? -1 : 1) * parryBlockLaunchForce.x, parryBlockLaunchForce.y), ForceMode.Impulse);

        dancerAnimator.Play("Parry Block");

    }
    public void SetWhirlingSound( bool enabled)
    {
        if (enabled)
        {
            as_parryable.Play();
        }
        else
        {
            as_parryable.Stop();
        }
        // The non-parryable source stops in both cases.
        as_notParryable.Stop();
    }

    public void DisableDamager()
    {
        damager.gameObject.SetActive(false);
        as_parryable.Stop();
        as_notParryable.Stop();
        as_notParryable.Stop();
        as_parryable.Stop();
    }
}
