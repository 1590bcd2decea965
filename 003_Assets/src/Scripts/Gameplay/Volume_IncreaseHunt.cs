/*
 * When the player enters, raises the hunt absorb count for the set family, then sets the synced
 * Disabled flag and deactivates itself.
 */
using UnityEngine;

public class Volume_IncreaseHunt : Volume_Base {    
    [SerializeField] private Profile_Family targetFamily;

    protected override void OnCharacterEnter(CharacterHandler character) {
        if (character.getIsPlayer) {
            PlayerData_Hunt.instance.IncreaseAbsorbCount(targetFamily);
            
            GetComponent<Syncer>().SetFlagValue("Disabled", 1);
            gameObject.SetActive(false);
        }
    }
}
