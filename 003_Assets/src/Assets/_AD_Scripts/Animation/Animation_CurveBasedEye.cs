/*
 * Turns an eye toward the player, or lets it wander idly, and blends that rotation in by a float
 * parameter read from an Animator. LateUpdate first waits until the player is known. Every two
 * seconds it rechecks whether the player is close enough on the x axis to become the target. At
 * random intervals it picks a new target rotation, either toward the clamped and jittered offset
 * to the player or as a random offset from the starting forward direction. Each frame it then
 * smooths toward that rotation. OnDrawGizmos draws a debug mark where the eye is looking.
 */
using Rewired;
using UnityEngine;

public class Animation_CurveBasedEye : MonoBehaviour
{
    [Space]
    [SerializeField] [Tooltip("From how far can this eye pick targets?")] float pickTargetRange = 5;
    [Space]
    [Header("How far and fast can the eye rotate.")]
    [SerializeField] private Vector2 lookVectorLimitX = new Vector2(-2, 2);
    [SerializeField] private Vector2 distanceAddX = new Vector2(-2, 2);
    [SerializeField] private Vector2 lookVectorLimitY = new Vector2(-2, 2);
    [SerializeField] private Vector2 distanceAddY = new Vector2(-2, 2);
    [SerializeField] private float rotationSpeed = 5;
    [SerializeField] bool inverseRotation = false;
    [Space]
    [Header("How often will the eye rotate.")]
    [SerializeField] private Vector2 pickRateDefault = new Vector2(0.5f, 5f);
    [SerializeField] private Vector2 pickRateOnTarget = new Vector2(0.3f, 0.6f);
    [Space]
    [Header("How far can it look around the target.")]
    [SerializeField] private Vector2 pickDistanceDefault = new Vector3(2f, 2f);
    [SerializeField] private Vector2 pickDistanceOnTarget = new Vector3(1f, 1f);

    [Space] [SerializeField] bool showEyeGizmos;
    
    [SerializeField] Animator anim;
    [SerializeField] string paramName;

    /// <summary>
    /// Forward direction at Start; idle looks are random offsets around it.
    /// </summary>
    Vector3 initialForward;

    Transform targetTransform;
    Transform playerTransform;
    float nextTargetRefreshTime;
    float nextQuaternionPickTime;
    
    Quaternion currentRotation;
    Quaternion targetRotation;
    Quaternion initialRotation;

    Vector3 gizmosVector1 = Vector3.zero;
    Vector3 gizmosVector2 = Vector3.zero;
    
    void Start()
    {
        initialRotation = transform.rotation;
        initialForward = transform.forward;
    }

    void LateUpdate()
    {
        // On the first frame with a player, the eye only records the player and its own rotation,
        // so smoothing starts from the current pose.
        if (playerTransform == null) //this eye is affected by the player only.
        {
            playerTransform = Character_CustomModule_PlayerController.playerCharacter.transform;
            currentRotation = transform.rotation;
            return;
        }
        
        float weight = anim.GetFloat(paramName);
        // A weight of zero freezes the eye where it is and also pauses target refresh and picking.
        if (weight == 0)
        {
            return;
        }

        if (Time.time > nextTargetRefreshTime)
        {
            nextTargetRefreshTime = Time.time + 2f;
           
            // Only horizontal distance counts, so height differences never take the player out of
            // range.
            if (Mathf.Abs(transform.position.x - playerTransform.position.x) < pickTargetRange) 
            {
                if (targetTransform == null)
                {
                    // Newly acquired target: forces a new look direction on this same frame.
                    nextQuaternionPickTime = 0;
                }
                
                targetTransform = playerTransform;
            }
            else if (targetTransform != null)
            {
                targetTransform = null;
            }
            
        }

        if (Time.time > nextQuaternionPickTime)
        {
            
            if (targetTransform != null)
            {
                nextQuaternionPickTime = Time.time + Random.Range(0.3f, 0.6f);

                Vector3 lookVector = targetTransform.position - transform.position;
                if (inverseRotation)
                {
                    lookVector = transform.position - targetTransform.position;
                }

                float distanceBetween = Mathf.Abs(transform.position.x - targetTransform.position.x);
                // Limits widen with horizontal distance; for example, limit (-2, 2) plus add (-2,
                // 2) at distance 3 gives (-8, 8).
                Vector2 totalLookVectorLimitX = lookVectorLimitX + distanceAddX * distanceBetween;
                Vector2 totalLookVectorLimitY = lookVectorLimitY + distanceAddY * distanceBetween;
                lookVector = new Vector3(Mathf.Clamp(lookVector.x, totalLookVectorLimitX.x, totalLookVectorLimitX.y), Mathf.Clamp(lookVector.y, totalLookVectorLimitY.x, totalLookVectorLimitY.y), lookVector.z);
                
                // Random jitter within plus or minus pickDistanceOnTarget on x and y, applied
                // after clamping, so the result can go past the limits by up to that amount.
                lookVector += new Vector3(Random.Range(pickDistanceOnTarget.x * -1, pickDistanceOnTarget.x), Random.Range(pickDistanceOnTarget.y * -1, pickDistanceOnTarget.y));
                // Debug-only look point for OnDrawGizmos, with a random upward offset of up to
                // 1.5.
                gizmosVector1 = targetTransform.position + lookVector + Vector3.up * Random.Range(0, 1.5f);

                if (gizmosVector2 == Vector3.zero)
                {
                    gizmosVector2 = gizmosVector1;
                }
                
                targetRotation = Quaternion.LookRotation(lookVector);
            }
            else //whatever else
            {
                nextQuaternionPickTime = Time.time + Random.Range(0.5f, 5f);

                Vector3 lookVector = initialForward;
                lookVector += new Vector3(Random.Range(pickDistanceDefault.x * -1, pickDistanceDefault.x), Random.Range(pickDistanceDefault.y * -1, pickDistanceDefault.y));

                targetRotation = Quaternion.LookRotation(lookVector);
            }
        }
        
        // Framerate-scaled easing toward the picked rotation.
        currentRotation = Quaternion.Lerp(currentRotation, targetRotation, rotationSpeed * Time.deltaTime);

        // Weight 1 applies the eased rotation fully, and smaller weights move only part of the way
        // from the current pose each frame.
        Quaternion finalRotation = Quaternion.Lerp(transform.rotation, currentRotation, weight);

        transform.rotation = finalRotation;
    }

    void OnDrawGizmos()
    {
        if (!showEyeGizmos)
        {
            return;
        }
        Vector3 eyeSight;
        if (targetTransform != null && gizmosVector1 != Vector3.zero)
        {
            // Eases the drawn look point toward the latest picked point, so the marker glides
            // instead of jumping.
            gizmosVector2 = Vector3.Lerp(gizmosVector2, gizmosVector1, 10 * Time.deltaTime);
            eyeSight = gizmosVector2 - transform.forward * transform.position.z;
        }
        else
        {
            if (gizmosVector2 == Vector3.zero)
            {
                // Seeds the marker on first draw so it does not ease in from the world origin.
                gizmosVector2 = transform.position + transform.forward * transform.position.z;
            }
            gizmosVector2 = Vector3.Lerp(gizmosVector2, transform.position + transform.forward * transform.position.z, 10 * Time.deltaTime);
            eyeSight = gizmosVector2;
        }
        
        

        // Red line from just in front of the eye to the look point, with an X mark and a small
        // sphere at the point.
        Debug.DrawLine(transform.position + transform.forward * 0.5f, eyeSight, Color.red);
        float markSize = 0.15f;
        Debug.DrawLine(eyeSight + new Vector3(markSize, markSize), eyeSight + new Vector3(-markSize, -markSize), Color.red);
        Debug.DrawLine(eyeSight + new Vector3(-markSize, markSize), eyeSight + new Vector3(markSize, -markSize), Color.red);

        Gizmos.color = new Color(0.5f, 0, 0, 1);
        Gizmos.DrawSphere(eyeSight, 0.03f);
    }
}
