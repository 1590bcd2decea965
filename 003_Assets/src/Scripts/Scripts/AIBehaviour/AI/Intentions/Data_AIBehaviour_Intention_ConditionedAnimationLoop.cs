/*
 * Loops an animator state until an exit condition set passes. Every 0.1 s it tries the overriding
 * intentions, and it turns back toward the target at most once per second. commitTime is -1 while
 * looping and commitTimeAfterStop once finished, when the animator blends to Idle.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/AI Behaviour/Intention/Conditioned Animation Loop")]
public class Data_AIBehaviour_Intention_ConditionedAnimationLoop : Data_AIBehaviour_Intention
{
	[Space]
	[SerializeField]
	private string playState;
	[SerializeField]
	private float playbackSpeed = 1;
	[SerializeField]
	private float blendDuration = 0.15f;
	[SerializeField]
	private float commitTimeAfterStop = 0.15f;
	[Space]
	[SerializeField]
	private Data_AIBehaviour_State.ConditionsSet[] exitConditions;
	[SerializeField]
	[Tooltip("Fire these intentions when their conditions are met.")]
	private Data_AIBehaviour_State.StateIntention[] overridingIntentions;
	[Tooltip("Turn towards the target when the intention starts?")]
	public bool faceTarget = true;
	public bool instantFaceTarget = true;
	[SerializeField]
	private bool keepFacingTarget = true;

	private float lastFaceTowardsTargetTime;
	private float lastOverrideAttemptTime;

	public override string getEditorIcon { get { return "WowIcons/BTNAbility_Ambush.jpg"; } }

	public override void OnStart()
	{
		//A check for missing state.
		if (string.IsNullOrEmpty(playState))
        {
			Debug.LogError($"You have tried to execute a ConditionedAnimationLoop intention over {characterHandler} without defining playState");
			return;
			//The selected state is nessesary for the intention to work, exit the intention if it is missing.
		}

		//Write intention data...
		characterAnimator.SetFloat("Attack Speed", playbackSpeed);
		// A zero blend plays the state immediately; otherwise it crossfades over blendDuration
		// seconds.
		if (blendDuration == 0)
			characterAnimator.Play(playState);
		else
			characterAnimator.CrossFadeInFixedTime(playState, blendDuration);

		characterAnimator.ResetTrigger("AnyState_Movement");

		aiController.commitTime = -1;

		//Orientate towards target...
		if (faceTarget && aiController.getAiKnowledge.currentTarget != null && movementHandler != null)
		{
			// True when the target has the greater x, e.g. self at x 2 and target at x 5 gives 2 -
			// 5 < 0, so true.
			bool direction = transform.position.x - aiController.getAiKnowledge.currentTarget.transform.position.x < 0;

			if (instantFaceTarget)
            {
				characterHandler.SetFacingDirectionInstant(direction);
				return;
            }

			characterHandler.SetFacingDirection(direction);
		}
	}

	public override void OnUpdate()
	{
		//Check for other intention conditions..
		if (overridingIntentions.Length > 0 && Time.time - lastOverrideAttemptTime > 0.1f)
        {
			lastOverrideAttemptTime = Time.time;
			if (aiController.ExecuteRandomStateIntentionFromArray(overridingIntentions))
				return;
        }

		//Orientate towards target if needed...
		if (faceTarget && keepFacingTarget && aiKnowledge.currentTarget != null && !characterHandler.IsFacingTowardsPoint(aiKnowledge.currentTarget.transform.position))
			if(Time.time - lastFaceTowardsTargetTime > 1f)
            {
				lastFaceTowardsTargetTime = Time.time;
				characterHandler.FaceTowardsPoint(aiKnowledge.currentTarget.transform.position);
            }

		//Check if the intention has ended due to any condition being met...
		if (exitConditions.Length > 0)
			if (aiController.CheckConditionSets(exitConditions))
				FinishIntention();
        
		//Ensuring the right animation state is playing...
		if (!characterAnimator.GetCurrentAnimatorStateInfo(0).IsName(playState))
			if (!characterAnimator.GetNextAnimatorStateInfo(0).IsName(playState))
            {
				characterAnimator.CrossFadeInFixedTime(playState, blendDuration);
				characterAnimator.Update(0);
            }
	}

	public override void OnFinish()
	{
		// Hands the chosen commit time back to the controller, replacing the -1 set at start.
		aiController.commitTime = commitTimeAfterStop;
		characterAnimator.CrossFadeInFixedTime("Idle", blendDuration);
	}
}
