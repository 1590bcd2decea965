/*
 * Lets the player call the linked elevator to this lever's floor by pressing F inside the lever's
 * trigger. The trigger callbacks set playerNearby only for the player character's collider, Update
 * polls that flag, and CallElevator checks the inventory before passing the floor number to the
 * elevator.
 */
using UnityEngine;

public class Prototype_Script_ElevatorLever : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Target elevator to affect")]
    private Prototype_Script_Elevator target;
    [SerializeField]
    [Tooltip("What floor is this lever on?")]
    private int floor;
    [SerializeField, Tooltip("Item required to activate this lever, if any.")]
    private Data_Item item;

    private bool playerNearby;

    void Update()
    {
        if(playerNearby && Input.GetKeyDown(KeyCode.F))
        {

            CallElevator();
        }
    }

    public void CallElevator()
    {
        // With no item assigned the lever works for anyone; otherwise the player's inventory must
        // hold that item.
        if(item == null || PlayerData_Inventory.instance.HasItem(item))
        {
            Debug.Log("ding");
            target.LeverCallElevator(floor);
        }
        else
        {
            Debug.Log("You need an item to use this lever");
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if(other == Character_CustomModule_PlayerController.playerCharacter.getCharacterCollider)
        {
            playerNearby = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other == Character_CustomModule_PlayerController.playerCharacter.getCharacterCollider)
        {
            playerNearby = false;
        }
    }
}
