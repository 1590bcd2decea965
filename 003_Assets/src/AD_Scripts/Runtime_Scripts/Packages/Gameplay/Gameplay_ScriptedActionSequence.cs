/*
 * Cycles through a list of AI characters, making each one in turn execute an intention after a
 * timed wait. The wait only counts down while the player character exists and isn't hit-frozen.
 * Each step uses its own interval and intention when set, and the shared defaults otherwise;
 * wrapping back to the first entry adds the starting delay.
 */
using UnityEngine;

public class Gameplay_ScriptedActionSequence : MonoBehaviour
{

    [SerializeField] private Data_AIBehaviour_Intention executedIntention;
    
    [SerializeField] private float executionInterval = 2f;

    [SerializeField] private float startingDelay = 2f;
    
    [Space,SerializeField] private ExecutionData[] executionData;
    
    private int currentlyExecutedIndex;

    private CharacterHandler playerCharacter;
    
    private float waitTime;

    private void Start()
    {
        waitTime = startingDelay;
    }
    
    private void Update()
    {

        if (playerCharacter == null)
        {
            playerCharacter = Character_CustomModule_PlayerController.playerCharacter;
            if (playerCharacter == null)
            {
                return;
            }
        }

        // Pausing the countdown during hit-freeze keeps the sequence in step with frozen combat.
        if (!playerCharacter.getCombatHandler.isHitFrozen)
        {
            waitTime -= Time.deltaTime;
        }

        if(waitTime > 0) return;
        
        
        // An entry with no character, or one not yet initialized, is skipped, but the index still
        // advances.
        if (executionData[currentlyExecutedIndex].targetCharacter != null &&
            executionData[currentlyExecutedIndex].targetCharacter.didInit)
        {
            var intention = executionData[currentlyExecutedIndex].overrideExecutedIntention != null ? 
                executionData[currentlyExecutedIndex].overrideExecutedIntention : executedIntention;
            
            executionData[currentlyExecutedIndex].targetCharacter.getAiController.ExecuteIntention(intention);
        }
        
        // Modulo wraps the index: with three entries, index 2 goes back to 0.
        currentlyExecutedIndex = (currentlyExecutedIndex + 1) % executionData.Length;

        // The wait set here is for the entry about to run. -1 means no override: an override of 5
        // waits 5 seconds, while -1 falls back to executionInterval (default 2).
        waitTime = executionData[currentlyExecutedIndex].overrideInterval != -1 
            ? executionData[currentlyExecutedIndex].overrideInterval : executionInterval;

        if (currentlyExecutedIndex == 0)
        {
            // With the defaults 2 and 2, there is a 4 second pause before the first entry runs
            // again.
            waitTime += startingDelay;
        }
    }

    [System.Serializable]
    private class ExecutionData
    {
        [Space] public CharacterHandler targetCharacter;
        
        [Tooltip("Changes the character's intention to execute.")]
        public Data_AIBehaviour_Intention overrideExecutedIntention;

        [Tooltip("Changes the time to wait before exeucting this.")]
        public float overrideInterval = -1;
    }
}
