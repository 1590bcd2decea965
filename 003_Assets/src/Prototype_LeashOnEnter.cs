/*
 * Screens trigger entries: the collider must be tagged Character, its CharacterHandler's data must
 * equal LeashedCharType, and it must carry an AIController, with each failed check returning
 * early.
 */
using UnityEngine;




public class Prototype_LeashOnEnter : MonoBehaviour
{
    public Data_Character LeashedCharType;
    void OnTriggerEnter(Collider other)
    {
        #region CHECKS
        if (!other.CompareTag("Character"))
            return;

        if (other.GetComponent<CharacterHandler>().getCharacterData != LeashedCharType)
            return;

        AIController AiController = other.GetComponent<AIController>();
        if (!AiController)
            return;

        #endregion CHECKS
    }





}
