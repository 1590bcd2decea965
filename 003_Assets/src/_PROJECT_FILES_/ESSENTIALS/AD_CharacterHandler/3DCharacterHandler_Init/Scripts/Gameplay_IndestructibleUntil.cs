/*
 * Makes a target prop or character indestructible until every character in charactersDie has died.
 * Start subscribes to each death delegate and counts them, and each death lowers the count.
 */
using UnityEngine;

/* This is a simple script that makes a CharacterHandler or PropHandler indestructible until
 * the conditions are met. */

public class Gameplay_IndestructibleUntil : MonoBehaviour
{
    [SerializeField]
    Transform target; //This can be a character or a prop
    [SerializeField]
    [Space]
    CharacterHandler[] charactersDie;

    int conditionsRequired;

    void Start()
    {
        foreach (var charact in charactersDie)
        {
            charact.getDelegates.delegate_onDeath += CharacterDied;
            conditionsRequired++;
        }
        // With an empty list the target is never made indestructible.
        if (conditionsRequired > 0)
            ToggleIndestructible(true);
    }

    void CharacterDied(CharacterHandler character)
    {
        conditionsRequired--;
        CheckAndFire();
    }

    void CheckAndFire()
    {
        // Once the count reaches zero, any further deaths keep calling
        // ToggleIndestructible(false).
        if (conditionsRequired > 0)
            return;

        ToggleIndestructible(false);
    }

    void ToggleIndestructible(bool value)
    {
        if (target == null)
        {
            Debug.LogError("You have tried to make a null target indestructible.");
            return;
        }
        // A target with both components has both updated.
        PropHandler prop = target.GetComponent<PropHandler>();
        if (prop != null)
        {
            prop.ToggleIndestructible(value);
        }
        CharacterHandler charac = target.GetComponent<CharacterHandler>();
        if (charac != null)
        {
            charac.invincible = value;
        }
    }
}
