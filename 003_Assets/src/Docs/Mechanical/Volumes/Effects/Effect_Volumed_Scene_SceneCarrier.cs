/*
 * Waits for a first child, caches it and offers it to VolumedMechanicHandler each frame, then
 * disables itself once registration succeeds.
 */
using UnityEngine;

public class Effect_Volumed_Scene_SceneCarrier : MonoBehaviour
{
	[SerializeField]
	bool tooltipHolder;


	float nextRegisterAttemptTime;
	Transform holder;

	void Update()
	{
		if (transform.childCount == 0)
			return;

		if (holder == null)
			holder = transform.GetChild(0);


		if (Time.time < nextRegisterAttemptTime)
			return;

		if(VolumedMechanicHandler.instance.RegisterNewSceneCarrier(holder.gameObject) == true)
		{
			enabled = false;
		}
	}
}
