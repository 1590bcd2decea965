/*
 * Runs a platform that crumbles under a character and later rebuilds itself. The trigger volume
 * records the character inside it, and OnTriggerStay starts CrumblePlatform when that character is
 * grounded on this platform's own collider. CrumblePlatform plays the shaking effects and waits
 * out the crumbling animation. It then drops the collider and the rubble and chains into
 * ResetPlatform, which waits resetTimer, rebuilds, re-enables the collider and sets isActive
 * again. isActive is the shared flag that blocks a second crumble while a cycle is running, and
 * OnEnable uses it to finish an interrupted cycle.
 */
using System.Collections;
using UnityEngine;

public class CrumblingPlataform : Volume_Base
{
    #region Exposed Variables
    [Space(3)]
    [SerializeField] private PlatformAnimatorController platformAnimatorController;

    [Header("Platform")]
    [Tooltip("Delay until the platform reappear on its original place")]
    [SerializeField] private float resetTimer = 5f;

    [Tooltip("Time for the platform tottaly crumbles. Use 1 second animations")]
    [SerializeField] private float crumblingTimer = 2f;

    [SerializeField] private string platformCrumblingStateName = "Crumbling";
    [SerializeField] private string platformSpawningStateName = "Spawning";

    [Tooltip("Object that has the collider of the idle platform")]
    [SerializeField] private Collider platformCollider;

    [Space]
    [Header("Rubble")]
    [SerializeField] private PlatformCrumbledController crumbledPartsController;
    [SerializeField][Range(0, 0.5f)]
    [Tooltip("Time between each cicle. WARNING: The cicles will be interrupted in case of rewspan began active")]
    private float cicleTime = 0.01f;

    [SerializeField][Range(1, 3)]
    [Tooltip("Number of fragments of the platform that falls per frame")]
    private int rubblesPerCicle = 1;

    [SerializeField]
    [Tooltip("Randomise the order that fragments falls?")]
    private bool randomOrder = true;

    #endregion

    #region Variables
    /// <summary>
    /// False from the frame a crumble starts until ResetPlatform or OnEnable restores the platform,
    /// so OnTriggerStay cannot start overlapping cycles.
    /// </summary>
    bool isActive = true;
    /// <summary>
    /// Holds one character only: a later OnCharacterEnter overwrites it, and any OnCharacterExit
    /// clears it, even when another character is still inside.
    /// </summary>
    CharacterHandler triggeringCharacter;
    #endregion

    #region Main Methods
    void OnEnable()
    {
        // Restores the platform at once if it is re-enabled before a cycle set isActive back,
        // repeating ResetPlatform's restore steps without its wait or effects.
        if (!isActive)
        {
            platformAnimatorController.ToggleAnimator();
            if (crumbledPartsController != null)
            {
                crumbledPartsController.ResetPosition();
            }

            // Here the returned duration is ignored, so the collider is enabled straight away
            // instead of after the spawn animation.
            platformAnimatorController.PlayAnimation(platformSpawningStateName, -1);

            platformCollider.enabled = true;
            isActive = true;
        }
    }

    private void OnTriggerStay(Collider collider)
    {
        // Being inside the volume alone is not enough; with no recorded character there is nothing
        // to test.
        if (triggeringCharacter == null)
        {
            return;
        }

        // The ground-transform test requires the character to stand on this platform's collider
        // and not merely be inside the volume. isActive is cleared before the coroutine starts so
        // later trigger frames fail this test.
        if (isActive && triggeringCharacter.onGround && triggeringCharacter.getMovementHandler.getFlag_currentGroundTransform == platformCollider.gameObject.transform && triggeringCharacter.getCharacterData.othersModule.canTriggerCrumblingPlatforms)
        {
            isActive = false;
            StartCoroutine(CrumblePlatform());
        }
    }
    #endregion

    #region Platform Actions
    protected override void OnCharacterEnter(CharacterHandler character)
    {
        triggeringCharacter = character;
    }

    protected override void OnCharacterExit(CharacterHandler character)
    {
        triggeringCharacter = null;
    }
    #endregion

    #region Effects and Animations

    [HeaderAttribute("Particle Effects")]
    [Tooltip("Effect played during platform is crumbling")]
    [SerializeField] private ParticleSystem dustEffect;

    [SerializeField]
    [Tooltip("Effect played when the platform breaks")]
    private ParticleSystem crumbleEffect;

    [Tooltip("Effect played during platform is respawning")]
    [SerializeField] private ParticleSystem respawningEffect;

    [SerializeField]
    [Tooltip("Effect played when the platform can be used again")]
    private ParticleSystem doneEffect;

    [SerializeField]
    [Tooltip("Effect played when the platform is out, not climbable.")]
    private ParticleSystem whileOutEffect;


    [Space]
    [HeaderAttribute("Audio")]
    [HeaderAttribute("Reform audio is in the animation!")]
    [SerializeField]
    private Profile_SoundEffect SEP_Shaking;
    [SerializeField]
    private Profile_SoundEffect SEP_Dropped;


    /// <summary>
    /// Started only from OnTriggerStay; ends by starting ResetPlatform, so one call drives the
    /// whole break-and-rebuild cycle.
    /// </summary>
    public IEnumerator CrumblePlatform()
    {
        if (dustEffect != null)
        {
            dustEffect.Play();
        }

        if(SEP_Shaking != null)
        {
            SEP_Shaking.PlayAtOrigin(transform);
        }

        // The wait length comes from PlayAnimation's return value, so the collider stays solid for
        // the whole crumbling animation.
        yield return new WaitForSeconds(platformAnimatorController.PlayAnimation(platformCrumblingStateName, crumblingTimer));

        // Disabling the collider is what lets the character drop; it happens only after the
        // crumbling wait.
        platformCollider.enabled = false;

        if (dustEffect != null)
        {
            dustEffect.Stop();
        }

        if (crumbleEffect != null)
        {
            crumbleEffect.Play();
        }

        FadeOutPlatform();
        // Runs as a separate coroutine, so CrumblePlatform itself finishes here.
        StartCoroutine(ResetPlatform(resetTimer));
    }

    private void FadeOutPlatform()
    {
        // This toggle pairs with the one in ResetPlatform or OnEnable: one switches the animator
        // when the platform breaks and the other when it is restored.
        platformAnimatorController.ToggleAnimator();
        if (crumbledPartsController != null)
        {
            crumbledPartsController.Fall(rubblesPerCicle, cicleTime, randomOrder);
        }

        if(SEP_Dropped != null)
        {
            SEP_Dropped.PlayAtOrigin(this.transform);
        }
    }

    /// <summary>
    /// Also public and takes its own delay, but in this class it is called only with resetTimer.
    /// </summary>
    public IEnumerator ResetPlatform(float timer)
    {
        if (whileOutEffect != null)
        {
            whileOutEffect.Play();
        }

        yield return new WaitForSeconds(timer);

        platformAnimatorController.ToggleAnimator();
        if (crumbledPartsController != null)
        {
            crumbledPartsController.ResetPosition();
        }

        if (respawningEffect != null)
        {
            respawningEffect.Play();
        }

        if (whileOutEffect != null)
        {
            whileOutEffect.Stop();
        }


        //Start respawn animation
        yield return new WaitForSeconds(platformAnimatorController.PlayAnimation(platformSpawningStateName, -1));

        // The collider returns only after the spawning animation's returned duration has passed.
        platformCollider.enabled = true;

        if (respawningEffect != null)
        {
            respawningEffect.Stop();
        }

        // Set after the collider is back, so a new crumble can only start once the platform is
        // solid again.
        isActive = true;

        if (doneEffect != null)
        {
            doneEffect.Play();
        }
    }
    #endregion
}
