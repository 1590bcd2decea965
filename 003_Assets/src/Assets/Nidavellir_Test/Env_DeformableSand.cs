/*
 * Declares the fields for a sand surface driven by raycasts, a material and a height-map render
 * texture; no behaviour is defined here.
 */
using UnityEngine;

public class Env_DeformableSand : MonoBehaviour
{
	private MeshCollider _meshCollider;

	private Ray _ray;

	private RaycastHit _rayHit;

	private Material _targetMaterial;

	private RenderTexture _targetHeightMap;

	private Collider playerCollider;

	[SerializeField]
	[Tooltip("The size of the draw.")]
	private float drawSize = 80f;

	/// <summary>
	/// Static, so every instance of this component shares one value.
	/// </summary>
	private static float lastDrawTime;

	private static Vector3 lastDrawPoint;
}
