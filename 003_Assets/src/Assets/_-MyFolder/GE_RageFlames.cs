/*
 * Requires a Syncer on the object and exposes a UnityEvent configured in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Syncer))]
public class GE_RageFlames : MonoBehaviour
{
	[SerializeField]
	private UnityEvent events;
}
