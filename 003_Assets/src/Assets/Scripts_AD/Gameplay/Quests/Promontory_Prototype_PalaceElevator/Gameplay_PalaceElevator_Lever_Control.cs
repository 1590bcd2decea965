/*
 * Wall lever that asks the elevator handler to move one floor, up or down according to moveUp,
 * then plays its use animation and particles; the handler switches it through Turn around each
 * trip.
 */
using UnityEngine;

public class Gameplay_PalaceElevator_Lever_Control : Interactable
{
    [SerializeField]
    bool moveUp;
    [SerializeField]
    Gameplay_PalaceElevatorHandler controlHandler;
    [SerializeField]
    Animator leverAnimator;
    [SerializeField]
    ParticleSystem ps_onInteractable;
    [SerializeField]
    ParticleSystem ps_onUse;
    [SerializeField]
    ParticleSystem ps_onUseAdditional;

    private void OnEnable()
    {
        Turn(canInteract);
    }

    /// <summary>
    /// Sets canInteract and matches the availability particle to it; OnEnable reapplies the current
    /// value so the particle is correct after re-enabling.
    /// </summary>
    public void Turn(bool turnOn)
    {
        if (canInteract != turnOn) canInteract = turnOn;

        if (turnOn)
            ps_onInteractable.Play();
        else
            ps_onInteractable.Stop();
    }

    protected override void OnInteract()
    {
        if (moveUp)
            controlHandler.MoveUpOrder();
        else
            controlHandler.MoveDownOrder();

        leverAnimator.Play("Use");
        ps_onUse.Play();
        if (ps_onUseAdditional != null)
            ps_onUseAdditional.Play();
    }
}
