using UnityEngine;

/// <summary>
/// Prototype_AddForceOnAbsorb
/// 
/// Derivative of Prototype_CallEventOnAbsorb with a rigidbody that is set back to kinematic once it has come to rest.
/// </summary>
public class Prototype_AddForceOnAbsorb : Prototype_CallEventOnAbsorb
{
    [SerializeField] private float pullForce = 4f;
    private Rigidbody rb;
    bool resetKinematic = false;

    protected override void Start()
    {
        base.Start();
        rb = GetComponent<Rigidbody>();
    }

    private void Update()
    {
        if(resetKinematic == true)
        {
            if (rb.velocity.magnitude < 0.02f)
            {
                rb.isKinematic = true;
                resetKinematic = false;
            }
        }
    }
}
