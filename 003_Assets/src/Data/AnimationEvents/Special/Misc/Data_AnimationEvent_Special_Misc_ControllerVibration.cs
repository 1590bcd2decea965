using UnityEngine;


[CreateAssetMenu(menuName = "Data/Animation Event/Special/Misc/Controller Vibration")]
public class Data_AnimationEvent_Special_Misc_ControllerVibration : Data_AnimationEvent_Special
{
    [SerializeField] ControllerVibrationHandler.VibrationPresetEnum vibrationPreset;

    //if its custom, then use the values below
    [SerializeField] int customMotor = 1;
    [SerializeField] float customPower, customDuration;

    //distance the player can be at to the vibration point before the vibration is skipped
    [Space]
    [SerializeField] float distanceLimit = 15f;

	public override void Execute(CharacterHandler caster)
    {
        if (Vector3.Distance(caster.transform.position, Character_CustomModule_PlayerController.playerCharacter.transform.position) > distanceLimit)
        {
            return;
        }

        if (vibrationPreset == ControllerVibrationHandler.VibrationPresetEnum.Custom)
        {
            ControllerVibrationHandler.instance.VibrateController(customPower, customDuration, customMotor);
        }
        else
        {
            ControllerVibrationHandler.instance.VibrateControllerPreset(vibrationPreset);
        }
    }
}
