/*
 * Runs timed slow-motion effects by changing Time.timeScale in stages and scaling
 * Time.fixedDeltaTime with it. After the player character is ready, it listens for parry blocks
 * and starts combat slow motion. PlayKillEffect replaces any running effect with a longer kill
 * sequence that moves and plays a particle effect. Both routines count real seconds, hold while
 * the control panel menu is open, and finish by setting the time scale to 1. One coroutine handle
 * is shared, so only one effect runs at a time.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using System.Collections;

public class Gameplay_Cinematic_Kill: MonoBehaviour
{
    /// <summary>
    /// Set in Start. The last instance to start wins.
    /// </summary>
    public static Gameplay_Cinematic_Kill instance;

    /// <summary>
    /// Waited in scaled seconds through WaitForSeconds, so a slowed time scale stretches it.
    /// </summary>
    [SerializeField] float cinematicDelay = 0.2f;

    [Space]
    [SerializeField] float normal_hold = 0.02f;
    [SerializeField] float normal_zoom = 1.1f;
    [SerializeField] float normal_end = 0.2f;

    [Space]
    [SerializeField] float boss_hold = 0.05f;
    [SerializeField] float boss_zoom = 1.4f;
    [SerializeField] float boss_end = 1.5f;

    [Space]
    [SerializeField] ParticleSystem boss_pse;
    [SerializeField] Profile_SoundEffect minibossSep;
    [SerializeField] Profile_SoundEffect combatSlowSep;

    ProCamera2DCinematics cinematicHandler;
    /// <summary>
    /// Non-null while an effect runs. CombatSlowMotion refuses to start while it is set, and
    /// PlayKillEffect stops it and replaces it.
    /// </summary>
    Coroutine slowmotionRoutine;

    /// <summary>
    /// Blocks only CombatSlowMotion, not the kill effect.
    /// </summary>
    public bool blockCombatSlowMotion;
    /// <summary>
    /// Holds the fixedDeltaTime from Awake. Every change sets fixedDeltaTime to timeScale times
    /// this value, for example 0.01 × 0.02 = 0.0002.
    /// </summary>
    float originalTimescale;

    private void Awake()
    {
        // Captured in Awake, before any effect changes it.
        originalTimescale = Time.fixedDeltaTime;
    }

    void Start ()
    {
        instance = this;
        cinematicHandler = GetComponent<ProCamera2DCinematics>();
        StartCoroutine ( Init () );
    }

    IEnumerator Init()
    {
        // Subscribes only after the player character exists and has initialised.
        while ( Character_CustomModule_PlayerController.playerCharacter == null ||
                !Character_CustomModule_PlayerController.playerCharacter.didInit )
        {
            yield return null;
        }

        Character_CustomModule_Player_Parry.instance.delegate_onParryBlock += OnParryBlock;
    }

    void OnParryBlock(CharacterHandler parriedCharacter)
    {
        CombatSlowMotion(SlowMotionType.ParryBlock);
    }

    void OnAbsorbCharacter(CharacterHandler absorbedCharacter)
    {
        CombatSlowMotion ( SlowMotionType.Pull );
    }

    private void OnDestroy()
    {
        if(Character_CustomModule_Player_Parry.instance != null)
        {
            Character_CustomModule_Player_Parry.instance.delegate_onParryBlock -= OnParryBlock;
        }
    }

    public enum SlowMotionType { ParryBlock, Pull, DashEchoTrigger }

    public void CombatSlowMotion(SlowMotionType type)
    {
        if ( blockCombatSlowMotion )
        {
            return;
        }

        // A request made during any running effect is dropped, not queued.
        if ( slowmotionRoutine != null )
        {
            return;
        }

        slowmotionRoutine = StartCoroutine ( CombatSlowMotionRoutine ( type ) );
    }

    IEnumerator CombatSlowMotionRoutine ( SlowMotionType slowmotionType )
    {
        Character_CustomModule_PlayerController.playerCharacter.getCombatHandler.StopHitFreeze ();

        if (combatSlowSep != null)
        {
            combatSlowSep.Play();
        }

        bool didPauseGame = false;
        float lastTimeScale = 0f;
        float slowmotionDurationBaseDuration = 0f;

        // Starting values: ParryBlock uses 0.01 for 0.2 s, Pull uses 0.002 for 0.3 s, and
        // DashEchoTrigger uses 0.2 for 0.2 s with no later stages.
        if ( slowmotionType == SlowMotionType.ParryBlock )
        {
            slowmotionDurationBaseDuration = 0.2f;
            Time.timeScale = 0.01f;
        }
        else if ( slowmotionType == SlowMotionType.Pull )
        {
            slowmotionDurationBaseDuration = 0.3f;
            Time.timeScale = 0.002f;
        }
        else if ( slowmotionType == SlowMotionType.DashEchoTrigger )
        {
            slowmotionDurationBaseDuration = 0.2f;
            Time.timeScale = 0.2f;
        }

        float slowmotionDuration = slowmotionDurationBaseDuration;
        int slowmotionStage = 0;

        Time.fixedDeltaTime = Time.timeScale * originalTimescale;

        while ( slowmotionDuration > 0f )
        {
            // Yields first, so the countdown starts on the next frame.
            yield return null;
            // While the controller warning is showing, the countdown freezes but the loop keeps
            // yielding.
            if ( !GUI_ControllerDisconnectedWarning.getIsWarningActive )
            {
                // Unscaled time makes the length real seconds, whatever the scale.
                slowmotionDuration -= Time.unscaledDeltaTime;

                if ( slowmotionType == SlowMotionType.ParryBlock )
                {
                    // Example for ParryBlock with base 0.2: under 0.15 s left the scale becomes
                    // 0.1, and under 0.05 s left it becomes 0.2. The stage counter stops each step
                    // from repeating.
                    if ( ( slowmotionDuration / slowmotionDurationBaseDuration) < 0.75f && slowmotionStage == 0 )
                    {
                        slowmotionStage = 1;
                        Time.timeScale = 0.1f;
                        Time.fixedDeltaTime = Time.timeScale * originalTimescale;
                    }
                    else if ( ( slowmotionDuration / slowmotionDurationBaseDuration) < 0.25f && slowmotionStage == 1 )
                    {
                        slowmotionStage = 2;
                        Time.timeScale = 0.2f;
                        Time.fixedDeltaTime = Time.timeScale * originalTimescale;

                    }
                }
                else if ( slowmotionType == SlowMotionType.Pull )
                {
                    // Example for Pull with base 0.3: about 0.1 s in the scale becomes 0.005, and
                    // about 0.2 s in it becomes 0.02.
                    if ( ( slowmotionDuration / slowmotionDurationBaseDuration) < 0.66f && slowmotionStage == 0 )
                    {
                        slowmotionStage = 1;
                        Time.timeScale = 0.005f;
                        Time.fixedDeltaTime = Time.timeScale * originalTimescale;
                    }
                    else if ( ( slowmotionDuration / slowmotionDurationBaseDuration) < 0.33f && slowmotionStage == 1 )
                    {
                        slowmotionStage = 2;
                        Time.timeScale = 0.02f;
                        Time.fixedDeltaTime = Time.timeScale * originalTimescale;
                    }
                }

                // While the menu is open the countdown waits. Afterwards the scale recorded on the
                // last frame the menu was closed is put back.
                while ( GUI_ControlPanel.instance.getIsMenuOpen )
                {
                    didPauseGame = true;
                    yield return null;
                }

                if ( didPauseGame )
                {
                    didPauseGame = false;
                    Time.timeScale = lastTimeScale;
                    Time.fixedDeltaTime = Time.timeScale * originalTimescale;
                }
                else
                {
                    lastTimeScale = Time.timeScale;
                }
            }
        }

        // Ends at 1, not at whatever scale was in place before the effect.
        Time.timeScale = 1f;
        Time.fixedDeltaTime = Time.timeScale * originalTimescale;
        slowmotionRoutine = null;
    }

    public void PlayKillEffect ( bool isBoss, Vector3 psePosition, bool greatPrey )
    {
        if ( slowmotionRoutine != null )
        {
            // Stopping the old routine leaves its time scale in effect until the new routine sets
            // its own after cinematicDelay.
            StopCoroutine ( slowmotionRoutine );
        }

        slowmotionRoutine = StartCoroutine ( PlayKillRoutine ( isBoss, psePosition, greatPrey ) );
    }

    IEnumerator PlayKillRoutine( bool isBoss, Vector3 psePosition, bool greatPrey )
    {
        yield return new WaitForSeconds(cinematicDelay);
        Character_CustomModule_PlayerController.playerCharacter.getCombatHandler.StopHitFreeze ();

        // The sound plays only when greatPrey is false. Great prey instead show a notification at
        // the end.
        if ( !greatPrey )
        {
            minibossSep.Play ();
        }
        
        boss_pse.transform.position = psePosition;
        boss_pse.Play ();

        bool didPauseGame = false;
        float lastTimeScale = 0f;

        // Boss example: 3 real seconds starting at 0.05, then 0.1 under 2 s left, 0.2 under 1 s
        // and 0.5 under 0.5 s. Normal example: 1.5 s drops under 2 s on the first frame, then goes
        // to 0.3 under 1 s and 0.5 under 0.5 s.
        float slowmotionDuration = isBoss ? 3f : 1.5f;
        int slowmotionStage = 0;

        Time.timeScale = isBoss ? 0.05f : 0.1f;
        Time.fixedDeltaTime = Time.timeScale * originalTimescale;

        while ( slowmotionDuration > 0f )
        {
            // Unlike the combat routine, this counts down before yielding and does not check the
            // controller warning.
            slowmotionDuration -= Time.unscaledDeltaTime;

            if ( slowmotionDuration < 2f && slowmotionStage == 0 )
            {
                slowmotionStage = 1;
                Time.timeScale = isBoss ? 0.1f : 0.1f;
                Time.fixedDeltaTime = Time.timeScale * originalTimescale;
            }
            else if ( slowmotionDuration < 1f && slowmotionStage == 1 )
            {
                slowmotionStage = 2;
                Time.timeScale = isBoss ? 0.2f : 0.3f;
                Time.fixedDeltaTime = Time.timeScale * originalTimescale;
            }
            else if ( slowmotionDuration < 0.5f && slowmotionStage == 2 )
            {
                slowmotionStage = 3;
                Time.timeScale = isBoss ? 0.5f : 0.5f;
                Time.fixedDeltaTime = Time.timeScale * originalTimescale;
            }

            while ( GUI_ControlPanel.instance.getIsMenuOpen )
            {
                didPauseGame = true;
                yield return null;
            }

            if ( didPauseGame )
            {
                didPauseGame = false;
                Time.timeScale = lastTimeScale;
                Time.fixedDeltaTime = Time.timeScale * originalTimescale;
            }
            else
            {
                lastTimeScale = Time.timeScale;
            }

            yield return null;
        }

        if ( greatPrey )
        {
            GUI_SpecialNotificationHandler.instance.PlayNotification ( 3 );
        }

        Time.timeScale = 1f;
        Time.fixedDeltaTime = Time.timeScale * originalTimescale;
        slowmotionRoutine = null;
    }
}
