/*
 * Trigger volume that turns off the player controller's input while the player's own character
 * collider is inside, and turns it back on when that collider leaves or this component is
 * disabled. The isIn flag pairs enter with exit, so repeated trigger events can't switch input
 * twice.
 */
using UnityEngine;

public class Gameplay_PlayerControl : MonoBehaviour
{
    private bool isIn;
    
    private void OnTriggerEnter(Collider col)
    {
        if(!col.CompareTag("Character")) return;
        
        if(Character_CustomModule_PlayerController.instance.getCharacter.getCharacterCollider != col) return;
        
        if(isIn) return;
        
        isIn = true;
        
        Character_CustomModule_PlayerController.instance.inputActive = false;
    }

    private void OnTriggerExit(Collider col)
    {
        if(!col.CompareTag("Character")) return;
        
        if(Character_CustomModule_PlayerController.instance.getCharacter.getCharacterCollider != col) return;
        
        if(!isIn) return;
        
        isIn = false;
        
        Character_CustomModule_PlayerController.instance.inputActive = true;
    }

    private void OnDisable()
    {
        // Without this step, disabling the volume while the player stands inside could leave input
        // switched off.
        if (isIn)
        {
            isIn = false;
            Character_CustomModule_PlayerController.instance.inputActive = true;
        }
    }
}
