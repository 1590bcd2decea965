/*
 * When a non-player character enters, its AI controller is told to leash; a non-empty
 * affectedTargets list limits this to the controllers listed.
 */
using System.Collections.Generic;
using UnityEngine;

public class Volume_AI_Leash : Volume_Base
{
    public List<AIController> affectedTargets = new List<AIController>();

    protected override void OnCharacterEnter(CharacterHandler character)
    {
        base.OnCharacterEnter(character);

        if (character.getIsPlayer)
            return;

        if (affectedTargets.Count > 0 && !affectedTargets.Contains(character.getAiController))
            return;

        character.getAiController.Leash();
    }
}
