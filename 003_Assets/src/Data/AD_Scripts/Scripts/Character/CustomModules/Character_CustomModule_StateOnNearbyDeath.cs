/*
 * Switches its owner's AI to a set state when a watched non-player character dies close by and in
 * sight. Start gathers candidates once with a sphere query. Update moves each candidate into the
 * watched list after it finishes init and subscribes to its death event. A death that passes the
 * distance and line-of-sight checks runs Trigger, which changes the state and counts down the
 * trigger limit, dropping all subscriptions once the limit is used up.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

[CreateAssetMenu(menuName = "Data/Character/Custom Module/State On Nearby Death")]
public class Character_CustomModule_StateOnNearbyDeath : Character_CustomModule
{
    [SerializeField] private List<Data_Character> triggeringCharacters = new List<Data_Character>();
    [SerializeField, Tooltip("Use this for triggering over a wider category of characters instead of a specific datas.\nIf the character name contains this text then it will trigger.")] private string characterNameIncludes = "";
    [SerializeField] private float triggeringDistance = 8;
    [SerializeField] private int triggerCountLimit = 1;
    [SerializeField] private Data_AIBehaviour_State stateOnTrigger;

    private List<CharacterHandler> watchedCharacters = new List<CharacterHandler>();
    private List<CharacterHandler> waitingForCharacterInit = new List<CharacterHandler>();


    protected override void Start()
    {
        // The query radius is 8 larger than triggeringDistance, which also catches characters that
        // may come into range later; the real distance test happens when a character dies.
        Collider[] col = Physics.OverlapSphere(owner.transform.position, triggeringDistance + 8, GlobalParameters.instance.getCharacterLayerMask);
        foreach (Collider c in col)
        {
            CharacterHandler ch = c.GetComponent<CharacterHandler>();
            if (ch != null && !ch.getIsPlayer)
            {
                // A character matches if its original or current data is listed. Otherwise the
                // name filter decides, but only when the list is empty or a filter text is set.
                if (triggeringCharacters.Contains(ch.getOriginalData) || triggeringCharacters.Contains(ch.getCharacterData) || ((triggeringCharacters.Count == 0 || !string.IsNullOrEmpty(characterNameIncludes)) && ch.getCharacterData.characterName.Contains(characterNameIncludes)))
                {
                    waitingForCharacterInit.Add(ch);
                }
            }
        }
    }

    public override void Update()
    {
        if(waitingForCharacterInit.Count > 0)
        {
            for (int i = 0; i < waitingForCharacterInit.Count; i++)
            {
                if (waitingForCharacterInit[i].didInit)
                {
                    watchedCharacters.Add(waitingForCharacterInit[i]);
                    waitingForCharacterInit[i].getDelegates.delegate_onDeath += OnCharacterDied;
                    // Removing at i shifts the next entry into slot i, so i is stepped back to
                    // visit it.
                    waitingForCharacterInit.RemoveAt(i);
                    i--;
                }
            }
        }
    }
    private void Trigger()
    {
        bool shouldDoTrigger = false;
        // All watched characters are scanned, not just the one that died, and one dead character
        // inside triggeringDistance is enough.
        foreach (CharacterHandler ch in watchedCharacters)
        {
            if (ch == null)
                continue;

            if (ch.getIsAlive)
                continue;

            if (Vector3.Distance(owner.transform.position, ch.transform.position) < triggeringDistance)
            {
                shouldDoTrigger = true;
                break;
            }
        }

        if (!shouldDoTrigger)
            return;

        owner.getAiController.TransitToState(stateOnTrigger);

        // A limit of zero or less is never decremented, so the module triggers on every qualifying
        // death. With a limit of 1, the first trigger brings it to 0 and unsubscribes from every
        // watched character.
        if(triggerCountLimit > 0)
        {
            triggerCountLimit--;
            if(triggerCountLimit <= 0)
            {
                foreach (CharacterHandler ch in watchedCharacters)
                {
                    if (ch == null)
                        continue;

                    ch.getDelegates.delegate_onDeath -= OnCharacterDied;
                }

                watchedCharacters.Clear();
            }
        }
    }

    private void OnCharacterDied(CharacterHandler character)
    {
        if (Vector3.Distance(owner.transform.position, character.transform.position) >= triggeringDistance)
            return;

        // The ray from the owner's sight point stops 1.5 short of the body, so geometry right at
        // the corpse does not block it. Any hit on the frontal ground mask before that point
        // counts as no line of sight.
        if (Physics.Raycast( owner.getSightPoint, character.transform.position - owner.getSightPoint,  (character.transform.position - owner.getSightPoint).magnitude - 1.5f, GlobalParameters.instance.getFrontalGroundMask))
            return;

        Trigger();
    }
}
