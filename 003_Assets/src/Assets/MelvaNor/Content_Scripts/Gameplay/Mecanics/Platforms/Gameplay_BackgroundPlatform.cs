/*
 * Background platform that reacts to the base class's on/off cycle. Each override runs the base
 * behaviour first, then plays the matching animator state and particle effect.
 */
using UnityEngine;
using UnityEngine.Events;

public class Gameplay_BackgroundPlatform : Gameplay_EventsAtRegularIntervals
{
    #region Exposed Variables
    [SerializeField] private Animator platformAnimator;
    [SerializeField] private ParticleSystem ps_onEnter;
    [SerializeField] private ParticleSystem ps_onExit;
    #endregion


    #region Main Methods

    protected override void PerformOffActions()
    {
        base.PerformOffActions();

        // The state names "Exit" and "Enter" must exist on the platform's Animator.
        platformAnimator.Play("Exit");
        ps_onExit.Play();
    }

    protected override void PerformOnActions()
    {
        base.PerformOnActions();

        platformAnimator.Play("Enter");
        ps_onEnter.Play();
    }
    #endregion
}
