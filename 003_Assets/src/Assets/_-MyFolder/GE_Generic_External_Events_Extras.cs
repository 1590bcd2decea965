/*
 * Extends the base flag handling so that, after the base functions run, the object can jump to a
 * target transform's position.
 */
using UnityEngine;

public class GE_Generic_External_Events_Extras : GE_Generic_External_Events
{
	[SerializeField]
	private bool changePosition;

	[SerializeField]
	private Transform targetPosition;

	protected override void ExtraFlagFunctions()
	{
		base.ExtraFlagFunctions();
		if (changePosition)
		{
			DoChangePosition();
		}
	}

	private void DoChangePosition()
	{
		// targetPosition must be assigned whenever changePosition is enabled.
		transform.position = targetPosition.position;
	}
}
