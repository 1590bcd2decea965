/*
 * On the character's death, spawns a fresh copy of a base prefab at the position this object had
 * in Awake. The copy goes into the same scene and under the same parent, and gets the character
 * data captured in Awake.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

[RequireComponent(typeof(CharacterHandler))]
public class Gameplay_ReinstantiateOnDeath : MonoBehaviour
{
    [SerializeField] private GameObject characterBasePrefab;

    private Data_Character characterData;

    private Vector3 startingPosition;
    
    private void Awake()
    {
        var character = GetComponent<CharacterHandler>();
        
        character.getDelegates.delegate_onDeath += OnDeath;

        // The original data, not the current one, is what the spawned copy receives.
        characterData = character.getOriginalData;
        
        startingPosition = transform.position;
    }

    private void OnDeath(CharacterHandler character)
    {
        var go = Instantiate(characterBasePrefab, startingPosition, Quaternion.identity);
        SceneManager.MoveGameObjectToScene(go,gameObject.scene);
        go.transform.parent = transform.parent;
        go.GetComponent<CharacterHandler>().getCharacterData = characterData;
    }

}
