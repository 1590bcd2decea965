/*
 * Requires a Renderer, and holds a property block, a target renderer and a full-gauge color.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class GE_SoulMeter : MonoBehaviour
{
	private Renderer myRenderer;

	private MaterialPropertyBlock matProperty;

	[SerializeField]
	private Renderer targetRenderer;

	[SerializeField]
	private Color fullGage;
}
