/*
 * Base ScriptableObject for AI intentions. IntentionStart copies the owner's transform, knowledge,
 * handlers, animator, rigidbody and collider radius into protected fields, can push area cooldowns
 * onto nearby AI, and then calls the subclass OnStart. IntentionUpdate forwards to OnUpdate.
 * Subclasses end themselves through FinishIntention, and FireLeads runs the configured follow-up
 * action, intention or state.
 */
using UnityEngine;

public abstract class Data_AIBehaviour_Intention : ScriptableObject
{
	[SerializeField]
	[Tooltip("Use this to apply intention cooldown for all surrounding AI characters within radius. \nThis is commonly used to avoid simutanious attack executions.\nThis is applied on intention start.\nThis is applied to self.")]
	private bool areaCooldown;
	[SerializeField]
	private AreaCooldown[] areaCooldownsApplied;
	[SerializeField]
	private float areaCooldownRadius = 12f;
	[Space][SerializeField]
	[Tooltip("Functionality executed on intention end. If set to None, the character will blend into it's idle animation over 0.15 seconds.")]
	private LeadFunction leadFunction;
	[SerializeField]
	private Data_Character_Action leadAction;
	[SerializeField]
	private Data_AIBehaviour_State.StateIntention[] leadIntention;
	[SerializeField]
	private Data_AIBehaviour_State leadState;

	/// <summary>
	/// These fields are filled only in IntentionStart and are overwritten on each call, so OnStart
	/// and OnUpdate depend on it having run first.
	/// </summary>
	protected Transform transform;
	protected AIController aiController;

	protected AIController.AiKnowledge aiKnowledge;
	protected CharacterMovementHandler movementHandler;
	protected CharacterHandler characterHandler;
	protected Data_Character characterData;
	protected Rigidbody rigidBody;
	protected Animator characterAnimator;

	protected float colliderRadius;

	public bool getAreaCooldown
	{
		get { return areaCooldown; }
	}

	public AreaCooldown[] getAreaCooldownsApplied
	{
		get { return areaCooldownsApplied; }
	}



	[System.Serializable]
	public class AreaCooldown
	{
		public Data_AIBehaviour_Intention intention;
		public float cooldown = 2f;
	}
	/// <summary>
	/// Ignores leadFunction: this is true whenever any lead is assigned, even if leadFunction is
	/// None or names a different kind.
	/// </summary>
	public bool hasLeads
	{
		get
        {
			if (leadAction != null)
				return true;
			else if (leadIntention.Length != 0)
				return true;
			else if (leadState != null)
				return true;
			else
				return false;
        }
	}
	/// <summary>
	/// Subclasses override this with an icon path; the base returns an empty string.
	/// </summary>
	public virtual string getEditorIcon { get { return ""; } }

	public void IntentionStart(AIController owner)
	{
		transform = owner.transform;
		aiController = owner;
		aiKnowledge = aiController.getAiKnowledge;
		characterHandler = owner.getCharacterHandler;
		characterData = characterHandler.getCharacterData;
		movementHandler = characterHandler.getMovementHandler;
		colliderRadius = characterHandler.getCharacterCollider.radius;
		characterAnimator = characterHandler.getCharacterAnimator;
		rigidBody = characterHandler.getRigidBody;

		if (areaCooldown)
        {
			// Searches the character layer within areaCooldownRadius and skips the player's
			// collider. Colliders without an AIController are ignored, and each AI found receives
			// every configured cooldown.
			foreach (Collider col in Physics.OverlapSphere(owner.transform.position, areaCooldownRadius, GlobalParameters.instance.getCharacterLayerMask))
			{
				if (col == Character_CustomModule_PlayerController.playerCharacter.getCharacterCollider)
					continue;

				AIController ai = col.GetComponent<AIController>();
				if (ai != null)
					foreach (var cooldown in areaCooldownsApplied)
						ai.AddIntentionCooldown(cooldown.intention, cooldown.cooldown);
            }
        }

		// Runs after the cooldowns are applied, so the subclass start sees them already in place.
		OnStart();
	}
	public void IntentionUpdate()
	{
		OnUpdate();
	}
	/// <summary>
	/// Returns true only when an intention lead is started, taking the controller's result. Action
	/// and state leads return false even when they fire, as does a leadFunction whose target is not
	/// set.
	/// </summary>
	public bool FireLeads()
	{
		if (leadFunction == LeadFunction.Action && leadAction != null)
		{
			characterHandler.ExecuteAction(leadAction);
			return false;
		}
		else if (leadFunction == LeadFunction.Intention && leadIntention.Length != 0)
		{
			return aiController.ExecuteRandomStateIntentionFromArray(leadIntention);
		}
		else if (leadFunction == LeadFunction.State && leadState != null)
		{
			aiController.TransitToState(leadState);
			return false;
		}
		return false;
	}

	public abstract void OnStart();
	public abstract void OnUpdate();
	public abstract void OnFinish();

	/// <summary>
	/// Asks the controller to end the current intention, passing true.
	/// </summary>
	protected void FinishIntention()
	{
		aiController.FinishCurrentIntention(true);
	}

    /// <summary>
    /// Replaces the array held on this asset, which changes what every later IntentionStart
    /// applies.
    /// </summary>
    public void ApplyNewAreaCooldowns(AreaCooldown[] cooldowns)
    {
		areaCooldownsApplied = cooldowns;
    }

    /// <summary>
    /// Forwards to Debug.Log so subclasses can call print as they would in a MonoBehaviour.
    /// </summary>
    protected void print(object message)
	{
		Debug.Log(message);
	}
	protected enum LeadFunction
	{
		None,
		Action,
		Intention,
		State,
	}
}
