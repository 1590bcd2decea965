/*
 * Drives one dart projectile through a state machine keyed by an integer mode. The dart floats
 * with a direction indicator, falls to ground found by a raycast, and sits burrowed. It then shows
 * an unburrow hint and either flies off along a second angle while spawning a laser, or, when
 * reflectable, launches a separate catapult projectile. Start picks the first mode, FixedUpdate
 * checks timers and distances each physics step, and SetMode records the entry time and switches
 * visuals, sounds and effects. FixedUpdate does nothing while the player parries, but timers
 * compare against Time.time, so time spent parrying still counts.
 */
using UnityEngine;

public class CharacterScript_Shidra_Dart : MonoBehaviour
{
    [SerializeField] private int startingMode = 0;

    [SerializeField] private Profile_SoundEffect sep_float_FlameType = null;
    [SerializeField] private Profile_SoundEffect sep_hit_flaming = null;
    [SerializeField] private Profile_SoundEffect sep_hit_regular = null;
    [SerializeField, Tooltip("Only relevant to burrowing projectile type")] private AudioSource burrowLoopHolder = null;
    [SerializeField, Tooltip("Relevant only to burrowing projectile")] private Profile_SoundEffect sep_Unburrow = null;

    [Space(20)]
    [Header("Mode 1: Floating, waiting")]
    [SerializeField] private float mode0_duration = 2.0f;
    /// <summary>
    /// Multiplied by the dart index in SetDartIndex to stagger a volley: index 3 with 0.5 waits an
    /// extra 1.5 s, so it falls 3.5 s after entering mode 0 with the default duration.
    /// </summary>
    [SerializeField] private float mode0_indexDuration = 0.5f;

    [Space]
    [Header("Mode 2: Fired")]
    [SerializeField] private float mode1_flightSpeed = 12.0f;

    [Space]
    [Header("Mode 3: Burrowed")]
    [SerializeField] private float mode2_movementSpeed = 2.0f;
    [SerializeField] private float mode2_movementDelayTime = 1.5f;
    [SerializeField] private float mode2_unburrowBlockDuration = 1.0f;
    [SerializeField] private float mode2_autoUnburrowTimer = 4.0f;
    /// <summary>
    /// Replaces mode2_autoUnburrowTimer when the dart is reflectable.
    /// </summary>
    [SerializeField] private float mode2_autoUnburrowTimer_reflectable = 6.0f;
    [SerializeField] private Vector2 mode2_distanceLimit = new Vector2(-9.2f, 9.2f);

    [Space]
    [Header("Mode 4: Unburrow")]
    [SerializeField] private float mode3_unburrowDuration = 1.0f;

    [Space]
    [Header("Mode 5: Fired upwards")]
    [SerializeField] private float mode4_flightSpeed = 35.0f;


    [Space(20)]
    [Header("References")]
    [SerializeField] private Data_AnimationEvent_Area groundArea= null;
    [SerializeField] private Transform modeCarrier_airborne = null;
    [SerializeField] private Transform modeCarrier_burrowed = null;
    [SerializeField] private GameObject damageZone = null;
    [SerializeField] private GameObject directionIndicator = null;
    [SerializeField] private ParticleSystem pse_burrow = null;
    [SerializeField] private ParticleSystem pse_unburrowHint = null;
    [SerializeField] private ParticleSystem pse_unburrowHint_reflectable = null;
    [SerializeField] private GameObject laserPrefab = null;
    [SerializeField] private GameObject reflectableProjectilePrefab = null;
    [SerializeField] private float laserLifetime = 5.0f;
    [SerializeField] private Vector3 reflectableProjectileLaunchForce = Vector3.zero;

    public enum DartType { Normal, Reflectable }
    private DartType dartType = DartType.Normal;

    private Transform playerTransform = null;

    // Logic
    private int currentMode = -1;
    /// <summary>
    /// Set by SetMode on every transition; every duration check in FixedUpdate measures from here.
    /// </summary>
    private float modeEnterTime = -1.0f;
    private bool isReflectable = false;
    private Vector3 targetPosition;
    private float mode0_additionalWait = 0.0f;

    private static int formationIndex;
    private int dartIndex = 0;
    private float unburrowRotation = 0.0f;

    /// <summary>
    /// When set, the burrow loop plays in mode 2 and stops in mode 4, the unburrow sound plays in
    /// mode 3, and the flaming hit sound on landing is skipped.
    /// </summary>
    [SerializeField, HideInInspector] public bool burrowingManualOverride = false;

    // Methods
    private void Start()
    {
        playerTransform = Character_CustomModule_PlayerController.playerCharacter.transform;
        SetMode(startingMode);
        if (startingMode != 0)
        {
            // A starting mode of 2 makes the dart reflectable, and any other nonzero mode makes it
            // normal. Because this runs after SetMode, the entry actions of the starting mode
            // still see the default non-reflectable flag and no extra wait.
            SetDartIndex(0, (startingMode == 2) ? true : false, 0.0f, 0.0f);
        }
    }

    private void FixedUpdate()
    {
        if (Character_CustomModule_Player_Parry.getIsParrying) { return; }
        if (currentMode == 0)
        {
            // The extra wait comes from SetDartIndex, so darts of one volley leave the float state
            // one after another.
            if (Time.time > modeEnterTime + mode0_duration + mode0_additionalWait)
            {
                SetMode(1);
            }
        }
        else if (currentMode == 1)
        {
            transform.position = Vector3.MoveTowards(transform.position, targetPosition, mode1_flightSpeed * Time.fixedDeltaTime);

            // The 0.1 tolerance ends the fall once MoveTowards has reached the raycast hit point.
            if (Vector3.Distance(transform.position, targetPosition) < 0.1f)
            {
                SetMode(2);
            }
        }
        else if (currentMode == 2)
        {
            if (isReflectable)
            {
                // Reflectable darts wait mode2_movementDelayTime, then slide only along x toward
                // the player's x at mode2_movementSpeed units per second.
                if (Time.time > modeEnterTime + mode2_movementDelayTime)
                {
                    transform.position = new Vector3(
                        Mathf.MoveTowards(transform.position.x, playerTransform.position.x, mode2_movementSpeed * Time.fixedDeltaTime),
                        transform.position.y, transform.position.z);
                }

                // Surfacing under the player is blocked for mode2_unburrowBlockDuration after
                // landing, so a dart that lands right under the player does not pop at once.
                if (Time.time > modeEnterTime + mode2_unburrowBlockDuration && Mathf.Abs(transform.position.x - playerTransform.position.x) < 0.1f)
                {
                    SetMode(3);
                }
            }



            // Applies to both types as a fallback: with the defaults a normal dart surfaces after
            // 4 s and a reflectable one after 6 s even if it never reaches the player.
            if (Time.time > modeEnterTime + ((isReflectable) ? mode2_autoUnburrowTimer_reflectable : mode2_autoUnburrowTimer))
            {
                SetMode(3);
            }
        }
        else if (currentMode == 3)
        {
            if (Time.time > modeEnterTime + mode3_unburrowDuration)
            {
                SetMode(4);
            }
        }
        else if (currentMode == 4)
        {
            if (isReflectable)
            {
                // The reflectable dart does not move in this mode; its launched projectile does
                // the work, and the dart is removed after a fixed 5 s.
                if (Time.time > modeEnterTime + 5.0f)
                {
                    Destroy(gameObject);
                }
            }
            else
            {
                // Flies toward the point set 30 units along its new up in SetMode(4); at 35 units
                // per second that takes about 0.86 s.
                transform.position = Vector3.MoveTowards(transform.position, targetPosition, mode4_flightSpeed * Time.fixedDeltaTime);

                if (Vector3.Distance(transform.position, targetPosition) < 0.1f)
                {
                    Destroy(gameObject);
                }
            }
        }
    }

    private void SetMode(int mode)
    {
        currentMode = mode;
        modeEnterTime = Time.time;
        if (mode == 0) // Airborne
        {
            damageZone.SetActive(false);
            modeCarrier_airborne.gameObject.SetActive(true);
            modeCarrier_burrowed.gameObject.SetActive(false);
            directionIndicator.SetActive(true);
            if (!isReflectable) { sep_float_FlameType.Play(); }
        }
        else if (mode == 1) // Moving downward
        {
            damageZone.SetActive(true);
            directionIndicator.SetActive(false);
            RaycastHit rayHit;
            // Casts 30 units along the dart's down direction, which follows firstRotation from
            // SetDartIndex, against the global ground mask. If nothing is hit, the dart is
            // destroyed instead of falling.
            if (Physics.Raycast(transform.position, -transform.up, out rayHit, 30.0f, GlobalParameters.instance.getAllGroundMask))
            {
                targetPosition = rayHit.point;
            }
            else
            {
                Destroy(gameObject);
            }
        }
        else if (mode == 2) // Burrowed
        {
            if (groundArea != null)
            {
                CombatHandler.AreaEvent(transform.position, groundArea, null);
            }
            // Clears the tilt so the burrowed visuals sit upright; the exit angle is applied later
            // from unburrowRotation.
            transform.eulerAngles = Vector3.zero;

            modeCarrier_airborne.gameObject.SetActive(false);
            modeCarrier_burrowed.gameObject.SetActive(true);
            if (burrowingManualOverride) { burrowLoopHolder.Play(); }
            if (!isReflectable && !burrowingManualOverride) { sep_hit_flaming.Play(); }


        }
        else if (mode == 3) // Unburrow hint
        {
            if (isReflectable)
            {
                pse_unburrowHint_reflectable.Play();
            }
            else
            {
                pse_unburrowHint.Play();

                directionIndicator.SetActive(true);
                // Previews the exit angle during the hint, for normal darts only.
                directionIndicator.transform.eulerAngles = Vector3.forward * unburrowRotation;
            }
            if (burrowingManualOverride) { sep_Unburrow.Play(); }


        }
        else if (mode == 4) // Unburrow and fired up
        {
            // Both hint systems are stopped whichever type played, so neither keeps running after
            // surfacing.
            pse_unburrowHint.Stop();
            pse_unburrowHint_reflectable.Stop();
            directionIndicator.SetActive(false);
            pse_burrow.Stop();
            if (burrowingManualOverride) { burrowLoopHolder.Stop(); }

            if (isReflectable)
            {
                // The projectile is parented to the shared projectiles carrier and armed before
                // launch with the serialized force, using catapult flight.
                GameObject reflectablePSEProjectile = Instantiate(reflectableProjectilePrefab, transform.position, Quaternion.identity);
                reflectablePSEProjectile.transform.parent = EffectHandler.instance.getProjectilesCarrier;
                ProjectileHandler projHandler = reflectablePSEProjectile.GetComponent<ProjectileHandler>();
                projHandler.SetMode(ProjectileHandler.ProjectileMode.ArmedNDangerous);
                projHandler.LaunchProjectile(reflectableProjectileLaunchForce, ProjectileHandler.LaunchParameters.ProjectileFlightMethod.Catapult);
            }
            else
            {
                modeCarrier_airborne.gameObject.SetActive(true);
                modeCarrier_burrowed.gameObject.SetActive(false);

                transform.eulerAngles = Vector3.forward * unburrowRotation;
                // Rotation is applied first so transform.up points along the exit angle before the
                // target is computed from it.
                targetPosition = transform.position + transform.up * 30.0f;

                GameObject newLaser = Instantiate(laserPrefab, transform.position, Quaternion.identity);
                newLaser.transform.eulerAngles = transform.eulerAngles;
                newLaser.transform.parent = EffectHandler.instance.getProjectilesCarrier;
                // The laser outlives nothing beyond laserLifetime and does not depend on the dart
                // surviving.
                Destroy(newLaser, laserLifetime);
            }
        }
    }

    /// <summary>
    /// Meant to be called by the spawner: firstRotation tilts the dart now and so sets its fall
    /// direction, while secondRotation is kept as the exit angle for modes 3 and 4.
    /// </summary>
    public void SetDartIndex(int dartIndex, bool isReflectable, float firstRotation, float secondRotation)
    {
        this.dartIndex = dartIndex;
        transform.eulerAngles = Vector3.forward * firstRotation;
        unburrowRotation = secondRotation;

        // Index 0 adds no wait, and each higher index adds one mode0_indexDuration.
        mode0_additionalWait = mode0_indexDuration * dartIndex;

        this.isReflectable = isReflectable;
    }
}
