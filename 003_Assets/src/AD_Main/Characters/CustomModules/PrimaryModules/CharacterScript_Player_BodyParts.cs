/*
 * Shows or hides the player's chest, arms or legs by activating the Transform mapped to that part
 * in an inspector-filled dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class CharacterScript_Player_BodyParts : SerializedMonoBehaviour
{
    public enum BodyPart { Chest, LeftArm, RightArm, Legs }
    [SerializeField] private Dictionary<BodyPart, Transform> bodyParts = new Dictionary<BodyPart, Transform>();

    private CharacterGraphicHandler graphicHandler;

    private void Start()
    {
        graphicHandler = GetComponent<CharacterGraphicHandler>();
    }

    public void ShowPart(BodyPart bodyPart)
    {
        ToggleBodyPart(bodyPart, true);
    }

    public void HidePart(BodyPart bodyPart)
    {
        ToggleBodyPart(bodyPart, false);
    }

    private void ToggleBodyPart(BodyPart bodyPart, bool isEnabled)
    {
        // Throws KeyNotFoundException for a part with no mapped Transform.
        bodyParts[bodyPart].gameObject.SetActive(isEnabled);
    }
}
