/*
 * Shows and hides groups of eye objects by index and, when parried, switches an AI character to
 * melee. Each eyeTransforms entry is one eye made of several transforms that are toggled together.
 * GotParried fetches the AI controller on its first call. Then, unless the AI is already in
 * meleeState, it hides all eyes, equips the melee weapon item and transits to meleeState.
 */
using UnityEngine;

public class CharacterScript_EyeThrower : MonoBehaviour
{
    [System.Serializable]
    struct EyeTransform
    {
        public Transform[] transforms;
    }
    [SerializeField] EyeTransform[] eyeTransforms;
    [SerializeField] Data_AIBehaviour_State meleeState;
    [SerializeField] Data_Item_Equipable_Weapon meleeWeapons;

    AIController aiController;

    // Utility functions

    public void ShowEye(int index)
    {
        // Out-of-range indices, negatives included, are ignored instead of throwing; with 3
        // entries, index 3 does nothing.
        if (index < 0 || index >= eyeTransforms.Length)
        {
            return;
        }

        foreach (Transform t in eyeTransforms[index].transforms)
        {
            t.gameObject.SetActive(true);
        }
    }

    public void HideEye(int index)
    {
        if (index < 0 || index >= eyeTransforms.Length)
        {
            return;
        }

        foreach (Transform t in eyeTransforms[index].transforms)
        {
            t.gameObject.SetActive(false);
        }
    }

    public void ShowAllEyes()
    {
        foreach (var p in eyeTransforms)
        {
            foreach (Transform t in p.transforms)
            {
                t.gameObject.SetActive(true);
            }
        }
    }

    public void HideAllEyes()
    {
        foreach (var p in eyeTransforms)
        {
            foreach (Transform t in p.transforms)
            {
                t.gameObject.SetActive(false);
            }
        }
    }

    public void GotParried()
    {
        // Fetched lazily here because this class has no Start; later calls reuse the cached
        // controller.
        if (aiController == null)
        {
            aiController = GetComponent<CharacterGraphicHandler>().getCharacterHandler.getAiController;
        }

        // Guards repeated parries: once the AI is in meleeState, the eyes, weapon and state are
        // left unchanged.
        if (aiController.getCurrentState != meleeState)
        {
            HideAllEyes();
            aiController.getCharacterHandler.getEquipmentHandler.EquipItem(meleeWeapons);
            aiController.TransitToState(meleeState);
        }
    }
}
