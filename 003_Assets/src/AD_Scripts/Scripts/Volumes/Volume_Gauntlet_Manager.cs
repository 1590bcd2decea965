/*
 * Runs a fight encounter. The player's collider entering the trigger fires gauntletStart once, and
 * gauntletEnd fires once every listed character has died. Start drops null or inactive characters,
 * subscribes to each remaining character's death delegate and records how many remain. An optional
 * Syncer on the same object stores a "Done" flag. When that flag is found on load, the characters
 * are deactivated, gauntletEnd is invoked and the manager deactivates itself, so a finished
 * encounter is not replayed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(BoxCollider))]
public class Volume_Gauntlet_Manager : MonoBehaviour
{
    [SerializeField] UnityEvent gauntletStart;
    [SerializeField] [HideInInspector] bool isGauntletStarted;

    [SerializeField] List<CharacterHandler> characterHandlers;
    [SerializeField] [HideInInspector] int deathTally;
    [SerializeField] [HideInInspector] int characterCount;

    [SerializeField] UnityEvent gauntletEnd;

    Syncer syncer;

    void Start()
    {
        if (characterHandlers.Count == 0)
        {
            Debug.LogError("Gauntlet setup failed - character handler list is empty");
            enabled = false;
        }
        else
        {
            // i-- after RemoveAt re-checks the element that slid into slot i. Example: [null, a]
            // removes index 0, i becomes -1, the loop brings it back to 0 and a is checked.
            for(int i = 0; i < characterHandlers.Count; i++)
            {
                if (characterHandlers[i] == null || !characterHandlers[i].gameObject.activeSelf)
                {
                    characterHandlers.RemoveAt(i);
                    i--;
                }
            }

            foreach (CharacterHandler character in characterHandlers)
            {
                character.getDelegates.delegate_onDeath += IncrementDeathTally;
            }

            // Counted after pruning, so inactive characters are not needed for the gauntlet to
            // end.
            characterCount = characterHandlers.Count;
        }

        syncer = GetComponent<Syncer>();
        // If the Syncer has already loaded, the check runs now. Otherwise it is registered as a
        // callback for when loading finishes.
        if(syncer != null)
        {
            if(syncer.getIsLoaded)
            {
                OnSyncerReady();
            }
            else
            {
                syncer.OnSyncerReady(OnSyncerReady);
            }
        }
    }

    void OnSyncerReady()
    {
        if (syncer.HasFlag("Done"))
        {
            foreach (CharacterHandler characterHandler in characterHandlers)
            {
                characterHandler.gameObject.SetActive(false);
            }

            gauntletEnd.Invoke();
            gameObject.SetActive(false);
        }
    }

    void IncrementDeathTally(CharacterHandler character)
    {
        deathTally++;

        // With ==, the end fires only on the death that makes the tally equal to the count, and
        // later deaths do not fire it again.
        if (deathTally == characterCount)
        {
            gauntletEnd.Invoke();
            if (syncer != null)
            {
                syncer.SetFlagValue("Done");
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // isGauntletStarted lets gauntletStart fire only on the player's first entry.
        if (other == Character_CustomModule_PlayerController.playerCharacter.getCharacterCollider)
        {
            if (!isGauntletStarted)
            {
                gauntletStart.Invoke();
                isGauntletStarted = true;
            }
        }
    }
}
