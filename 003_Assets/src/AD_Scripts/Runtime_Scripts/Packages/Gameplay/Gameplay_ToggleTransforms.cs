/*
 * Volume that flips the active state of each listed transform's object when the player enters, and
 * flips them back when the player leaves. With toggleOnVolumExit off, the component destroys
 * itself after the first entry, so the change stays.
 */
using UnityEngine;

public class Gameplay_ToggleTransforms : Volume_Base
{
    [SerializeField] private Transform[] toggledTransforms;
    
    [SerializeField,Tooltip("If unchecked this component will destroy on trigger enter.")] 
    private bool toggleOnVolumExit = true;
    

    protected override void OnCharacterEnter(CharacterHandler character)
    {
        if(!character.getIsPlayer) return;
        
        foreach (var trans in toggledTransforms)
        {
            trans.gameObject.SetActive(!trans.gameObject.activeSelf);
        }

        if (!toggleOnVolumExit)
        {
            Destroy(this);
        }
    }

    protected override void OnCharacterExit(CharacterHandler character)
    {
        if(!character.getIsPlayer) return;

        foreach (var trans in toggledTransforms)
        {
            trans.gameObject.SetActive(!trans.gameObject.activeSelf);
        }
    }
}
