/*
 * Floating marker for one absorbable: it toggles its indicator and targeted graphics on request
 * and each frame sits at the target's position plus marker offset.
 */
using UnityEngine;

public class Effect_Player_AbsorbMarker : MonoBehaviour
{
	[SerializeField] private GameObject targetIndicator;
	[SerializeField] private GameObject targetedGraphic;

	private IAbsorbable target;

	public void Init(IAbsorbable target)
	{
		this.target = target;
		SetTargetIndicator(false);
		OnAbsorbableTarget(false);
		// Places the marker at once rather than after a frame.
		LateUpdate();
	}

	public void SetTargetIndicator(bool isShown)
	{
		targetIndicator.SetActive(isShown);
	}

	public void OnAbsorbableTarget(bool isTargeted)
	{
		targetedGraphic.SetActive(isTargeted);
	}

	// Follows its absorbable, and goes away with it.
	private void LateUpdate()
	{
		if(target.Equals(null)){
			Destroy(gameObject);
			return;
		}
		transform.position = target.GetAbsorbableTransform.position + target.GetAbsorbableMarkerOffset;
	}
}
