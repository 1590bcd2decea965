/*
 * On start, pushes the attached Rigidbody with one impulse. Each axis of the impulse is random
 * within plus or minus the matching force component.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Effect_ApplyForceToRigidbody : MonoBehaviour
{
    [SerializeField] private Vector3 force;

    private Rigidbody rigidBody;

    void Start()
    {
        rigidBody = GetComponent<Rigidbody>();
        rigidBody.AddForce(new Vector3(Random.Range(-force.x, force.x), Random.Range(-force.y, force.y), Random.Range(-force.z, force.z)), ForceMode.Impulse);
    }
}
