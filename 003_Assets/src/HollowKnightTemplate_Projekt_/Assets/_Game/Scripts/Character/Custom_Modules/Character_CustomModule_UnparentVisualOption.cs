/*
 * When the trigger is Death, Start subscribes Unparent to the owner's graphic-destroy delegate and
 * OnDestroy removes it. Unparent asks the graphic handler to detach each listed visual option
 * index and sends messageSent to each object it reports detached.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Character/Custom Module/Unparent Visual Option")]
public class Character_CustomModule_UnparentVisualOption : Character_CustomModule
{
	[SerializeField]
	private UnparentTrigger unparentTrigger;
	[SerializeField]
	private int[] unparentIndexes;
	[SerializeField]
	private string messageSent;

	protected override void Start()
	{
		if (unparentTrigger == UnparentTrigger.Death)
		{
			_owner.getGraphicHandler.delegate_onGraphicDestroy += Unparent;
		}
	}

	public override void Update() { }

	public override void OnDestroy()
	{
		if (unparentTrigger == UnparentTrigger.Death)
		{
			_owner.getGraphicHandler.delegate_onGraphicDestroy -= Unparent;
		}
	}

	private void Unparent()
	{
		for (int i = 0; i < unparentIndexes.Length; i++)
		{
			GameObject unparented = null;
			// unparented is used only when the call returns true.
			if (_owner.getGraphicHandler.UnparentVisualOptionIndex(unparentIndexes[i], ref unparented))
			{
				if (messageSent != "")
				{
					unparented.SendMessage(messageSent);
				}
			}
		}
	}

	enum UnparentTrigger
	{ Death }
}
