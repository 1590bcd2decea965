/*
 * Holds a serialized particle system renderer reference; no behaviour is defined.
 */
using UnityEngine;

public class GE_PyriumWaterGlow : MonoBehaviour
{
	[SerializeField]
	private ParticleSystemRenderer glowPS;
}
