/*
 * When the player enters, this sets the chosen elevator straight to a floor and fires the event;
 * with triggerOnlyOnce set, the collider is disabled so that later entries do nothing.
 */
using UnityEngine;
using UnityEngine.Events;





public class Volume_ElevatorFloorSetter : Volume_Base
{

    [SerializeField] Prototype_Script_Elevator targetElevator;
    [SerializeField] int floorNumber;
    [SerializeField] UnityEvent invokeEvent;
    [SerializeField] bool triggerOnlyOnce;





    protected override void OnCharacterEnter(CharacterHandler character)
    {
        if (character.getIsPlayer)
        {
            targetElevator.SetFloorInstant(floorNumber);

            invokeEvent?.Invoke();

            if (triggerOnlyOnce)
                GetComponent<Collider>().enabled = false;
        }
    }

}
