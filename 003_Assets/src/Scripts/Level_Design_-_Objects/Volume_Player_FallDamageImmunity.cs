/*
 * Gives every entering character, not only the player, fall damage immunity lasting immunityTime.
 */
using UnityEngine;

public class Volume_Player_FallDamageImmunity : Volume_Base
{
    [Tooltip("Set to -1 for immunity until trigger exit.")]
    [SerializeField] private float immunityTime = -1;

    protected override void OnCharacterEnter(CharacterHandler character) {
        character.getMovementHandler.SetFallDamageImmunity(immunityTime);

    }

    protected override void OnCharacterExit(CharacterHandler character) {
        // With -1, exit sets 0.01 so the open-ended immunity ends almost at once.
        if (immunityTime == -1) {
            character.getMovementHandler.SetFallDamageImmunity(0.01f);
        }
    }
}
