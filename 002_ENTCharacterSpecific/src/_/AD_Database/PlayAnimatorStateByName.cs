/*
 * Plays a named Animator state on every enable, optionally setting the "State" integer and the
 * animator speed first.
 */
using UnityEngine;

public class PlayAnimatorStateByName : MonoBehaviour
{
    [SerializeField] string stateToPlay;
    [SerializeField] bool setState;
    [SerializeField] int state;
    [SerializeField][Range(0.01f, 2.0f)] float animatorSpeed = 1.0f;
    Animator animator;
    void OnEnable()
    {
        if(animator == null)
        {
            animator = GetComponent<Animator>();
        }
        animator.speed = animatorSpeed;
        if (setState)
        {
            animator.SetInteger("State", state);
        }
        animator.Play(stateToPlay);
        // Evaluates the new state at once, so the first rendered pose already matches it.
        animator.Update(0f);
    }
}
