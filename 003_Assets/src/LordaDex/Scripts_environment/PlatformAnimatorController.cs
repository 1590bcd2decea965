/*
 * Plays a named animator state, optionally rescaling animator speed so its clip spans a requested
 * duration, and returns the resulting state length; the animator can also be switched on or off.
 */
using UnityEngine;

public class PlatformAnimatorController : MonoBehaviour
{
    [SerializeField]
    private Animator anim;

    public float PlayAnimation(string name, float duration = -1)
    {
        anim.Play(name);
        // Zero-time update so the clip info read below belongs to the newly played state.
        anim.Update(0);
        if (duration != -1)
        {
            // A 2 s clip with duration 4 gives speed 0.5.
            anim.speed = anim.GetCurrentAnimatorClipInfo(0)[0].clip.length / duration;
        }
        else
        {
            anim.speed = 1f;
        }

        anim.Update(0);

        return anim.GetCurrentAnimatorStateInfo(0).length;
    }

    public void ToggleAnimator()
    {
        anim.enabled = !anim.enabled;
    }
}
