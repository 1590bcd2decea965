/*
 * Turns on the damage zone on this object while its rigidbody moves faster than 0.1 units per
 * second and turns it off once it slows, optionally making the body kinematic or destroying the
 * object at that stop. If the zone starts disabled, Start disables this script, so a moving body
 * never deals damage.
 */
using UnityEngine;

/// <summary>
/// Prototype_DamagingRigidbody
/// 
/// Script used to damage the player when a projectile using the attached rigidbody is moving.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class Prototype_DamagingRigidbody : MonoBehaviour
{
    private Rigidbody rb;
    private Volume_DamageZone dz;
    bool isLocked = true;

    [SerializeField] bool killOnStop;
    [SerializeField] bool kinematicOnStop;
    bool activated = false;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        dz = GetComponent<Volume_DamageZone>();

        if (!dz.enabled)
        {
            enabled = false;
        }
    }

    void Update()
    {
        if (rb.velocity.magnitude > 0.1f)
        {
            if (dz.isActiveAndEnabled == false)
            {
                dz.enabled = true;
                if (killOnStop == true)
                {
                    // The flag is set only when movement enabled the zone, so destruction needs a
                    // move followed by a stop.
                    activated = true;
                }
            }
        }
        else
        {
            // Checking the zone's state makes the stop actions run once per stop rather than every
            // slow frame.
            if (dz.isActiveAndEnabled == true)
            {
                dz.enabled = false;
                if (kinematicOnStop)
                    rb.isKinematic = true;

                if(activated == true)
                {
                    Destroy(gameObject);
                }
            }
        }
    }
}
