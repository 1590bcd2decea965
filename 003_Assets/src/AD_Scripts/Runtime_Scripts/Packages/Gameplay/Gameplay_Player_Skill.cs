/*
 * Trigger that increases the absorb count for the serialized family the first time the player's
 * character collider enters it; didEnter blocks every later entry.
 */
using UnityEngine;

public class Gameplay_Player_Skill : MonoBehaviour
{
    [SerializeField] private Profile_Family family;

    private bool didEnter;

    private void OnTriggerEnter(Collider col)
    {
        if(!col.CompareTag("Character")) return;
        
        if (Character_CustomModule_PlayerController.instance.getCharacter.getCharacterCollider != col) return;
        
        if(didEnter) return;

        didEnter = true;
        PlayerData_Hunt.instance.IncreaseAbsorbCount(family);
    }
}
