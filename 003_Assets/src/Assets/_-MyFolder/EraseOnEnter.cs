/*
 * Turns its collider into a trigger. Objects tagged Character that enter are lifted by the
 * trigger's absolute height and stopped, and any other object is destroyed.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class EraseOnEnter : MonoBehaviour
{
	private void Awake()
	{
		GetComponent<Collider>().isTrigger = true;
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("Character"))
		{
			// For example, a trigger at y=-20 lifts the character 20 units.
			other.transform.position += Vector3.up * Mathf.Abs(transform.position.y);
			Rigidbody otherRigidbody = other.GetComponent<Rigidbody>();
			if (otherRigidbody != null)
			{
				otherRigidbody.velocity = Vector3.zero;
			}
		}
		else
		{
			Destroy(other.gameObject);
		}
	}
}
