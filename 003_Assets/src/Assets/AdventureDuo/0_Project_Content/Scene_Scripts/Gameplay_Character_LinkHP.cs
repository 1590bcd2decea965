/*
 * Keeps several characters, this one included, at the same fraction of their hit points. Start
 * hooks OnHpChange to each character's HP delegate. A coroutine turns linking on once every
 * character reports didInit, and StartLinking and StopLinking toggle it by hand.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

[RequireComponent ( typeof ( CharacterHandler ) )]

public class Gameplay_Character_LinkHP: MonoBehaviour
{
    [SerializeField] List<CharacterHandler> linkedCharacters = new List<CharacterHandler>();

    float[] previousHP;
    bool isFunctional;
    float lastChangeRunTime;

    void Awake()
    {
        lastChangeRunTime = Time.time + 9000f;
    }

    void Start()
    {
        linkedCharacters.Add(GetComponent<CharacterHandler>());

        previousHP = new float[linkedCharacters.Count];

        for(int a=0; a < linkedCharacters.Count; a++)
        {
            previousHP[a] = linkedCharacters[a].getCharacterData.currentHitPoints;
            linkedCharacters[a].getDelegates.delegate_onHpChange += OnHpChange;
        }

        // Setting this 2 seconds ahead makes the elapsed time negative, so changes in about the
        // first 2.05 seconds are ignored.
        lastChangeRunTime = Time.time + 2f;

        StartCoroutine(WaitForAllCharactersToInit());
    }

    IEnumerator WaitForAllCharactersToInit()
    {
        foreach ( CharacterHandler ch in linkedCharacters )
        {
            while ( !ch.didInit )
            {
                yield return null;
            }
        }

        isFunctional = true;
    }

    void OnHpChange(float current, float max)
    {
        // A change within 0.05 seconds of the last handled one is dropped.
        if(!isFunctional || Time.time - lastChangeRunTime < 0.05f)
            return;

        lastChangeRunTime = Time.time;

        for (int a = 0; a < linkedCharacters.Count; a++)
        {
            // Example: a source at 30 of 60 gives 0.5, so a character with a maximum of 200 gets
            // 100.
            linkedCharacters[a].getCharacterData.currentHitPoints = (current / max) * linkedCharacters[a].getCharacterData.maximumHitPoints;

            // A source at zero or below kills every linked character, this one included.
            if(current <= 0f)
            {
                linkedCharacters[a].Kill();
            }
        }    
    }
    
    public void StartLinking()
    {
        isFunctional = true;
    }

    public void StopLinking()
    {
        isFunctional = false;
    }
}
