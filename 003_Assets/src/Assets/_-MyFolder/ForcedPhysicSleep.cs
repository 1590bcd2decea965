/*
 * Puts every Rigidbody on this object and its children to sleep once, at start.
 */
using UnityEngine;

public class ForcedPhysicSleep : MonoBehaviour
{
	private Rigidbody[] rbs;

	private void Start()
	{
		rbs = GetComponentsInChildren<Rigidbody>();
		foreach (Rigidbody rb in rbs)
		{
			rb.Sleep();
		}
	}
}
