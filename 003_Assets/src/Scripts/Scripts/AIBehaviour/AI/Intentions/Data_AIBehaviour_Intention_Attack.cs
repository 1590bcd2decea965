/*
 * Makes the AI character run one configured attack action and keeps the intention alive only while
 * that action runs. OnStart loads the turn delay and starts the attack. OnUpdate then checks the
 * AI controller every frame to end the intention, turn the character or cancel the action.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/AI Behaviour/Intention/Attack")]
public class Data_AIBehaviour_Intention_Attack : Data_AIBehaviour_Intention
{
	[System.Serializable]
	public class AttackData
	{
		/// <summary>
		/// Attack checks this for null, and a missing action ends the intention at once.
		/// </summary>
		public Data_Character_Action attackAction;
		[Tooltip("Turn towards the target when the intention starts?")]
		public bool faceTarget = true;
		[Space]
		[Header("These settings are only shortcuts for conditions.")]
		[Tooltip("The target must be in front of the character for this action?")]
		public bool targetMustBeInFront;
		[Tooltip("Turn against the target when the intention starts?")]
		public bool faceAgainstTarget = false;
		[Tooltip("Keep turning the ai towards it's target throughout the intention?")]
		public bool keepFacingTowardsTarget = false;
		[Tooltip("Time it takes for the ai to rotate towards the target while executing this attack.\nUse this for attacks with long wind-up.")]
		public float autoFaceTargetDelay = 0;
		[Tooltip("Cancel the action as soon as one of it's conditions dont pass. For example, use this for ranged attack that cancel when the target is no longer in sight.")]
		public bool autoCancelAction;

		private bool AttackActionValidation(Data_Character_Action property)
		{
			return true;
		}

		private void CreateNestedAction()
		{

		}


		[System.Serializable]
		public class FollowupData
		{
			public Data_AIBehaviour_State.StateIntention.PickFrequency followupChance;
			public Data_AIBehaviour_State.ConditionsSet[] conditions;
			public AttackData attack;
		}
	}
	[Space]
	public AttackData attackData;

	/// <summary>
	/// Countdown in seconds for the delayed turn; OnStart overwrites this starting value.
	/// </summary>
	private float rotationTrackingCount = 1;
	/// <summary>
	/// Set after the delayed turn so that it happens only once.
	/// </summary>
	private bool didAutoRotate = false;

	public override string getEditorIcon { get { return "WowIcons/BTNAbility_Warrior_SavageBlow-S.jpg"; } }

	public override void OnStart()
	{
		rotationTrackingCount = attackData.autoFaceTargetDelay;
		Attack(attackData);
	}

	public override void OnUpdate()
	{
		// The intention ends as soon as the character is no longer taking an action, whether the
		// attack finished or was interrupted.
		if (!aiController.isTakingAction)
		{
			FinishIntention();
			return;
		}
		else
		{
			if (aiController.getAiKnowledge.currentTarget != null)
			{
				// Continuous facing is checked before the delayed turn; negating the facing value
				// flips a character that points away.
				if (attackData.faceTarget && attackData.keepFacingTowardsTarget && !aiController.isFacingTowardsTarget)
					characterHandler.SetFacingDirection(characterHandler.getFacingDirection * -1);
				else if (!didAutoRotate)
					if (attackData.autoFaceTargetDelay > 0)
					{
						// Example: a delay of 0.5 at 60 frames per second gives about 30 frames
						// before the turn.
						rotationTrackingCount -= Time.deltaTime;
						if(rotationTrackingCount < 0)
                        {
							didAutoRotate = true;
							if (!aiController.isFacingTowardsTarget)
								characterHandler.SetFacingDirection(characterHandler.getFacingDirection * -1);
					}
                    }
			}

			// Checks the conditions of the controller's current state intention, not conditions of
			// the attack.
			if(attackData.autoCancelAction)
				if(!aiController.CheckConditionSets(aiController.getCurrentStateIntention.conditions))
                {
					// When the check fails, the character is stunned for 1, and the running action
					// ends before the intention closes.
					characterHandler.Stun(1);
					characterHandler.FinishCurrentAction();
					FinishIntention();
                }
		}
	}

	public override void OnFinish()
	{
    }

	private void Attack(AttackData attackData)
	{
		// Nothing is executed if no action is set or the in-front shortcut fails.
		if (attackData.attackAction == null || (attackData.targetMustBeInFront && !aiController.CheckCondition(Data_AIBehaviour_State.ConditionType.TargetInFront)))
		{
			FinishIntention();
			return;
		}

		if (attackData.faceAgainstTarget)
			if (!characterHandler.getIsPlayer)
				if (aiController.getAiKnowledge.currentTarget != null)
					characterHandler.SetFacingDirection((transform.position.x - aiController.getAiKnowledge.currentTarget.transform.position.x) < 0 ? false : true);

		// Both calls let the attack interrupt the current action; only the first also passes
		// FaceTarget.
		if (attackData.faceTarget)
			characterHandler.ExecuteAction(attackData.attackAction, CharacterHandler.ActionExecutionParameters.FaceTarget, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction);
		else
			characterHandler.ExecuteAction(attackData.attackAction, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction);
	}
}
