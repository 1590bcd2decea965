/*
 * Equips a configured weapon in the main weapon slot, optionally starting a character action first
 * and delaying the equip. With no delay the weapon is given in OnStart; otherwise OnUpdate counts
 * delayTime down to zero and gives it then. The intention ends once actionDuration has run out,
 * the delay is over and the character isn't stunned.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/AI Behaviour/Intention/New Weapon")]
public class Data_AIBehaviour_Intention_NewWeapon : Data_AIBehaviour_Intention
{
    [Space] public Data_Item_Equipable_Weapon newWeapon;
    public Data_Character_Action action;
    [Tooltip("Delay time before giving the new weapon.")] public float delayTime;
    [Tooltip("Time to wait after the end of this action for smoothing purposes.")] public float waitTime;
    [Tooltip("Hotfix solution to hold the ai longer in this intention.")] public float actionDuration;

    public override string getEditorIcon => "WowIcons/BTNINV_Misc_Bag_09.jpg";

    public override void OnStart()
    {
        if (action != null)
            characterHandler.ExecuteAction(action, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction);

        // With no delay and no action, equipping and finishing both happen here; with an action,
        // OnUpdate decides when to finish.
        if (delayTime == 0)
        {
            GiveWeapon();
            if (action == null)
                FinishIntention();
        }
    }

    public override void OnUpdate()
    {
        if (delayTime > 0)
        {
            // Counts down the field itself, so GiveWeapon fires once, on the frame it crosses
            // zero.
            delayTime -= Time.deltaTime;
            if (delayTime <= 0)
                GiveWeapon();
        }

        if (actionDuration <= 0)
        {
            if (!characterHandler.getIsStunned && delayTime <= 0)
                FinishIntention();
        }
        else
            actionDuration -= Time.deltaTime;
    }

    public override void OnFinish()
    {
        // Waiting 0.5 with 0.3 s of action left gives commitTime 0.8; a total of zero or less
        // leaves commitTime unchanged.
        float _waitTime = waitTime;

        if (characterHandler.getCurrentCharacterAction != null)
            _waitTime += characterHandler.getCurrentActionEndTime - Time.time;

        if (_waitTime > 0)
            aiController.commitTime = _waitTime;
    }

    void GiveWeapon()
    {
        if (newWeapon != null)
            characterHandler.getEquipmentHandler.EquipItem(newWeapon, PlayerData_Inventory.EquipmentSlot.MainWeapon);
    }
}
