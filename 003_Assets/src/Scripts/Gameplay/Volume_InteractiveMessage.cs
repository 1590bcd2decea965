/*
 * When the player enters, shows a message prefab through the interactive message GUI and can
 * switch itself off afterwards.
 */
using UnityEngine;

public class Volume_InteractiveMessage: Volume_Base
{
    [SerializeField] private bool disableAfterEnter = true;

    [SerializeField] private GameObject messageContentPrefab;

    protected override void OnCharacterEnter(CharacterHandler character) {
        if (!character.getIsPlayer) {
            return;
        }

        GUI_InteractiveMessageHandler.instance.DisplayMessage(messageContentPrefab);
        if (disableAfterEnter) {
            gameObject.SetActive(false);
            // The Syncer is optional here; it is flagged dead only when one is attached.
            if (GetComponent<Syncer>() != null) {
                GetComponent<Syncer>().FlagAsDead();
            }
        }
    }
}
