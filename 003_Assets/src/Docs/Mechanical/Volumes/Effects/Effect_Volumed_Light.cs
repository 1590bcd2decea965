/*
 * Records each target light's starting intensity on wake and disables any light that
 * VolumedMechanicHandler reports it does not affect.
 */
using UnityEngine;

public class Effect_Volumed_Light : Effect_Volumed_Base
{
	[SpaceAttribute(20f)]
	[SerializeField]
	private Light[] targetLights;
	public Light[] getTargetLights => targetLights;

	float[] baseIntensities;
	public float[] getBaseIntensities => baseIntensities;

	protected override Color outerBoxColor => new Color(0.9f, 0.7f, 1f, 0.02f);
	protected override Color innerBoxColor => new Color(0.9f, 0.0f, 1f, 0.04f);

	bool showNoLightsWarning => targetLights.Length == 0;

	private void Awake()
	{
		// This array lines up with targetLights by index, so a null entry keeps 0 at its slot;
		// VolumedMechanicHandler.instance must exist before this runs.
		baseIntensities = new float[targetLights.Length];

		for (int i = 0; i < targetLights.Length; i++)
		{
			if (targetLights[i] == null)
				continue;

			baseIntensities[i] = targetLights[i].intensity;

			if (VolumedMechanicHandler.instance.affectsLight(targetLights[i]) == false)
				targetLights[i].enabled = false; // Don't use lights that the handler doesn't affect
		}
	}
}
