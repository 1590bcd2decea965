/*
 * Kills any character that enters; for the player, it first marks the next death as quick.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class Volume_KillZone : Volume_Base {
    protected override void OnCharacterEnter(CharacterHandler character) {
        if (character.getIsPlayer) {
            Character_CustomModule_PlayerController.instance.nextDeathIsQuick = true;
        }

        character.Kill(true);
    }    
}
