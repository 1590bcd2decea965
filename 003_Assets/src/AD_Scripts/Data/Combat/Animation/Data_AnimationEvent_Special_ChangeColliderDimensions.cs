/*
 * Resizes the caster's collider through its character data, setting the height and then the radius
 * to the serialized values (defaults 1 and 0.3).
 */
using UnityEngine;


[CreateAssetMenu(menuName = "Data/Animation Event/Special/Change Collider Dimensions")]
public class Data_AnimationEvent_Special_ChangeColliderDimensions : Data_AnimationEvent_Special
{
    [SerializeField] float newRadius = 0.3f;
    [SerializeField] float newHeight = 1f;

    public override void Execute(CharacterHandler caster)
    {
        caster.getCharacterData.SetNewColliderHeight(newHeight);
        caster.getCharacterData.SetNewColliderRadius(newRadius);
    }
}
