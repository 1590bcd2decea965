/*
 * Switches the boss to startingPhase when the player's character collider enters this trigger, and
 * ignores any other collider.
 */
using UnityEngine;

public class CharacterScript_Amal_EnterPhaseVolume : MonoBehaviour
{
    [SerializeField] private Gameplay_Boss_Amalgamation amalHandler;
    [SerializeField] private int startingPhase = 2;
    
    void OnTriggerEnter(Collider other)
    {
        if (other == Character_CustomModule_PlayerController.playerCharacter.getCharacterCollider) amalHandler.VolumePhaseChange(startingPhase);
    }
}
