/*
 * Runs firstAction on start, then issues one action on each update while the controller is not
 * taking an action. It makes repeatTimes picks that cycle through the repeatedAction slots, with a
 * random action from each slot, then runs lastAction, and finishes on the next idle update.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/AI Behaviour/Intention/Action Sequence")]
public class Data_AIBehaviour_Intention_ActionSequence : Data_AIBehaviour_Intention
{
	[Space]
	[SerializeField]
	private Data_Character_Action firstAction;
	[Space]
	[SerializeField]
	private int repeatTimes = 3;
	[SerializeField]
	private Data_Character_Action lastAction;
	[SerializeField]
	private ActionOptions[] repeatedAction;
	private int currentActionIndex;
	private int repeatCount;

	public override string getEditorIcon { get { return "WowIcons/BTNAbility_Rogue_SliceDice.jpg"; } }

	public override void OnStart()
	{
		if (firstAction != null)
			characterHandler.ExecuteAction(firstAction);
	}

	public override void OnUpdate()
	{
		if (!aiController.isTakingAction)
		{
			// Trace with repeatTimes 3: counts 0 to 2 run repeated actions, count 3 runs
			// lastAction and resets commitTime, and count 4 finishes.
			if(repeatCount > repeatTimes)
            {
				FinishIntention();
				return;
            }

			Data_Character_Action action = null;
			if (repeatCount == repeatTimes)
            {
				aiController.commitTime = 0;
				action = lastAction;
			}else
				action = repeatedAction[currentActionIndex].actions[Random.Range(0, repeatedAction[currentActionIndex].actions.Length)];

			characterHandler.ExecuteAction(action, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction);

			// Wraps the slot index, e.g. with 2 slots the picks go 0, 1, 0. With no slots the
			// index stays 0.
			currentActionIndex = repeatedAction.Length > 0 ? (currentActionIndex + 1) % repeatedAction.Length : 0;
			repeatCount++;
		}
	}

	public override void OnFinish()
	{
	}

	[System.Serializable]
	private struct ActionOptions
	{
		public Data_Character_Action[] actions;
	}
}
