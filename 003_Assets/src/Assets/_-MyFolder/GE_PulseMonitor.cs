/*
 * Declares state for a pulse display on an object that requires a Light. The state includes colors
 * for gain and for two damage levels, intensity settings, a fade curve and timing, and the last
 * health readings. No behaviour is defined here.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Light))]
public class GE_PulseMonitor : MonoBehaviour
{
	private Light _myLight;

	private MaterialPropertyBlock matProperty;

	private Syncer syncer;

	[SerializeField]
	private Renderer targetRenderer;

	/// <summary>
	/// ColorUsage(true, true) shows alpha and the HDR picker, which allows values above 1.
	/// </summary>
	[SerializeField]
	[ColorUsage(true, true)]
	private Color gainColor;

	[SerializeField]
	[ColorUsage(true, true)]
	private Color damageColor;

	[SerializeField]
	[ColorUsage(true, true)]
	private Color superDamageColor;

	[SerializeField]
	[Range(0f, 100f)]
	private float baseIntensity;

	[Range(0f, 100f)]
	[SerializeField]
	private float bonusIntensity;

	[Space]
	[SerializeField]
	[Range(0f, 100f)]
	private float finalIntensity;

	[SerializeField]
	[Range(0f, 10f)]
	private float fadeCooldown;

	[SerializeField]
	private AnimationCurve fadeCurve;

	/// <summary>
	/// These hold the previous health value, the time it was taken, and the previous maximum
	/// health.
	/// </summary>
	private float lastHealthValue;

	private float lastHealthTime;

	private float lastMaxHealthValue;
}
