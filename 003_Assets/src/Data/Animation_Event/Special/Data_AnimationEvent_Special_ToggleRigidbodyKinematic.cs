/*
 * Animation-event asset that sets the caster's Rigidbody isKinematic flag to the configured value;
 * casters without a Rigidbody are left unchanged.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Rigidbody Kinematic")]
public class Data_AnimationEvent_Special_ToggleRigidbodyKinematic : Data_AnimationEvent_Special
{
    #region Methods
    public override void Execute(CharacterHandler caster)
    {
        Rigidbody rigidbody = caster.GetComponent<Rigidbody>();
        if (rigidbody != null)
            rigidbody.isKinematic = setKinematic;
    }
    #endregion

    #region Properties

    [SerializeField] bool setKinematic = true;

    #endregion
}
