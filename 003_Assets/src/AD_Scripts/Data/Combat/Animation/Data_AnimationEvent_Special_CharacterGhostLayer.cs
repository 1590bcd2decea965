/*
 * Moves the caster onto the CharacterGhost layer and, unless duration is -1, asks the caster to
 * restore its layer after duration seconds.
 */
using UnityEngine;


[CreateAssetMenu(menuName = "Data/Animation Event/Special/Character Ghost Layer")]
public class Data_AnimationEvent_Special_CharacterGhostLayer : Data_AnimationEvent_Special
{
    [SerializeField] float duration = .5f;

    public override void Execute(CharacterHandler caster)
    {
        caster.gameObject.layer = LayerMask.NameToLayer("CharacterGhost");
        if(duration != -1f)
        {
            caster.ResetCharacterLayer(duration);
        }
    }
}
