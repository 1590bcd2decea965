using UnityEngine;

/// <summary>
/// Prototype_Script_Mine_ElevatorBlocker
/// 
/// Hacky script that ties the functionality of Prototype_Script_Mine, a mine that will rain shards onto a Prototype_Script_Elevator, to the elevator's functionality.
/// When this mine is destroyed, the elevator will activate.
/// </summary>
public class Prototype_Script_Mine_ElevatorBlocker : Prototype_Script_Mine, IHitable
{
    [SerializeField, Tooltip("Reference to elevator to activate")] private Prototype_Script_Elevator elevator;

    public override void TakeHit(HitParameters hitParameters)
    {
        base.TakeHit(hitParameters);
        if (hp <= 0)
        {
            elevator.StartElevatorMovement();
        }
    }
}
