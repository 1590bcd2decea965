/*
 * Drives a jaw animator through shaking, crushing and stuck states. Entering the trigger starts
 * the shake animation and sound, and leaving stops them; this works for the player or for any
 * object carrying an AIController. DoAction then plays either the crush state or the stuck-entry
 * state, chosen by the flag set through SetStuckState, and always clears shaking. DoneCrushing
 * clears the crushing flag, and the damage zone is switched by its own public methods.
 */
using UnityEngine;

/// <summary>
/// Prototype_CrushingJaws
/// 
/// Script that performs the action of both crushing and performing a boring attack with the Boring Part enemy.
/// </summary>
public class Prototype_CrushingJaws : MonoBehaviour
{
    /// <summary>
    /// The trigger callbacks compare against this by reference, so only a collider on this exact
    /// object counts as the player, not one on a child.
    /// </summary>
    private GameObject player;
    private Animator animator;

    [SerializeField] private string crushStateName;
    [SerializeField] private string shakeStateName;
    [SerializeField] private string enterStuckStateName;
    [SerializeField] private string loopStuckStateName;
    [SerializeField] private string idleStateName;

    [SerializeField] private GameObject damageZone;

    private bool canCrush;
    private bool isStuck;

    [SerializeField] private AudioSource audio_shake;

    private void Start()
    {
        player = Character_CustomModule_PlayerController.playerCharacter.gameObject;
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// How do you Boring?
    /// </summary>
    public void DoAction()
    {
        // isStuck changes only through SetStuckState, so this choice follows the last value passed
        // there.
        if (isStuck == true)
        {
            DoStuck();
        }
        else
        {
            DoCrush();
        }

        animator.SetBool("Is Shaking", false);
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject == player || other.gameObject.GetComponent<AIController>() != null)
        {
            DoShake();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject == player || other.gameObject.GetComponent<AIController>() != null)
        {
            if (audio_shake != null)
            {
                audio_shake.Stop();
            }
            animator.SetBool("Is Shaking", false);
        }
    }

    public void DoShake()
    {
        if (audio_shake != null)
        {
            audio_shake.Play();
        }

        animator.SetBool("Is Shaking", true);
    }

    private void DoCrush()
    {
        animator.SetBool("Is Crushing", true);
        // Play jumps straight to the named state, and the Is Crushing bool stays true until
        // DoneCrushing resets it.
        animator.Play(crushStateName);
    }

    private void DoStuck()
    {
        animator.Play(enterStuckStateName);
    }

    public void SetStuckState(bool state)
    {
        isStuck = state;
        animator.SetBool("Is Stuck", state);
    }

    public void DisableDamageZone()
    {
        damageZone.SetActive(false);
    }

    public void EnableDamageZone()
    {
        damageZone.SetActive(true);
    }

    public void DoneCrushing()
    {
        animator.SetBool("Is Crushing", false);
    }
}
