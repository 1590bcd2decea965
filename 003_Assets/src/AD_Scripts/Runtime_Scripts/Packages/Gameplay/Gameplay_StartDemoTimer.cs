/*
 * Volume that marks itself fired the first time the player character enters it, or, when
 * firedOnTriggerExit is set, the first time the player leaves it. After that, both callbacks
 * return early.
 */
using UnityEngine;

public class Gameplay_StartDemoTimer : Volume_Base
{
    [SerializeField] private bool firedOnTriggerExit = true;
    
    
    private bool wasFired;
    
    
    protected override void OnCharacterEnter(CharacterHandler character)
    {
        if (wasFired) return;
        
        if(!character.getIsPlayer) return;

        if(firedOnTriggerExit) return;
        
        
        wasFired = true;
    }

    protected override void OnCharacterExit(CharacterHandler character)
    {
        if (wasFired) return;
        
        if(!character.getIsPlayer) return;

        if(!firedOnTriggerExit) return;
        
        wasFired = true;
    }
}
