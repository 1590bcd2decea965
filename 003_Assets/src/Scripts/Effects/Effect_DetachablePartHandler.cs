/*
 * Holds a detachable part's child rigidbody still and its child collider off until Detach is
 * called. Detach moves the part under the effect handler. In Rigidbody mode it also releases the
 * physics with a randomized impulse and spin. In every mode the part is destroyed detachLifetime
 * seconds later.
 */
using UnityEngine;

public class Effect_DetachablePartHandler : MonoBehaviour
{
    #region Enums
    enum DetachFunction {Rigidbody, Animation, Destroy}
    #endregion
    
    [Header("-Currently, only the Rigidbody and Destroy functionalities works.")]
    [Space]
    [SerializeField] private DetachFunction detachFunction;
    [Space]
    [SerializeField] private Vector3 detachForce = Vector3.one;
    [SerializeField] private Vector3 detachTorque = new Vector3(0f, 90f);
    [Space]
    [SerializeField, Range(1f, 10f)] private float detachLifetime = 5f;
    private Rigidbody _rigidbody;
    private Collider _collider;

    void Awake()
    {
        if(detachFunction == DetachFunction.Rigidbody) {
            _rigidbody = GetComponentInChildren<Rigidbody>();
            _collider = GetComponentInChildren<Collider>();

            // Kinematic with the collider off, the part stays fixed in place and cannot collide
            // until Detach.
            _rigidbody.isKinematic = true;
            _collider.enabled = false;
            _collider.gameObject.layer = LayerMask.NameToLayer("Effects");
        }
    }
    /// <summary>
    /// impactDirection sets the x-force range Random.Range(0, impactDirection) and the y-torque
    /// range. With 1 the part is pushed toward +x, with -1 toward -x, and with 0 it gets no x push.
    /// </summary>
    public void Detach(int impactDirection = 1)
    {
        transform.parent = EffectHandler.instance.transform;

        if(detachFunction == DetachFunction.Rigidbody) {
            _rigidbody.isKinematic = false;
            _collider.enabled = true;

            _rigidbody.AddForce(new Vector3(
                detachForce.x * Random.Range(0f, (float)impactDirection),
                detachForce.y * Random.Range(-0.2f, 1f),
                detachForce.z * Random.Range(-1f, 1f)),
            ForceMode.Impulse);

            _rigidbody.AddTorque(new Vector3(
                detachTorque.x * Random.Range(-1f, 1f),
                detachTorque.y * Random.Range(0f, impactDirection),
                detachTorque.z * Random.Range(-1f, 1f)),
            ForceMode.Impulse);
        }
        
        Destroy(gameObject, detachLifetime);
    }
}
