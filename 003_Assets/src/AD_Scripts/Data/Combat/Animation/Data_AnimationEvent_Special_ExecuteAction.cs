/*
 * Makes the caster execute the serialized action, passing CanInterruptCurrentAction when
 * interruptsCurrentAction is set (the default) and using the plain overload otherwise.
 */
using UnityEngine;


[CreateAssetMenu(menuName = "Data/Animation Event/Special/Execute Action")]
public class Data_AnimationEvent_Special_ExecuteAction : Data_AnimationEvent_Special
{
    [Header("Executes the defined action.")]
    [SerializeField] Data_Character_Action action;
    [SerializeField] bool interruptsCurrentAction = true;

    public override void Execute(CharacterHandler caster)
    {
        if (interruptsCurrentAction)
            caster.ExecuteAction(action, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction);
        else
            caster.ExecuteAction(action);
    }
}
