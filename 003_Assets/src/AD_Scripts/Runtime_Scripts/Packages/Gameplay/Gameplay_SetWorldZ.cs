/*
 * Forces this transform's world Z to newZ once in Start and, if setOnUpdate is on, every frame.
 * Optional flags first snap X and Y to the parent's world position or zero the local X and Y. Z is
 * written last, so every path ends at newZ.
 */
using UnityEngine;

public class Gameplay_SetWorldZ : MonoBehaviour
{
    [SerializeField] private float newZ = -15;

    [SerializeField] private bool setOnUpdate;

    [SerializeField] private bool nullifyLocalPosition;

    
    [SerializeField,Tooltip("Check to set the X and Y of this transform to it's parent world position values.Used in case the parent rotates and you want this to stay on point.")]
    private bool positionAccordingToParent;
    
    private void Start()
    {
        transform.position = new Vector3(transform.position.x, transform.position.y, newZ);
    }

    private void Update()
    {
        if (setOnUpdate)
        {
            if (positionAccordingToParent && transform.parent != null)
            {
                // Copying the parent's world position keeps a rotating parent from swinging this
                // object off its point.
                transform.position = transform.parent.position;
            }
            
            if (nullifyLocalPosition)
            {
                if (positionAccordingToParent && transform.parent != null)
                {
                    transform.position = new Vector3(transform.parent.position.x, transform.parent.position.y, newZ);
                }
                else
                {
                    transform.position = new Vector3(transform.position.x, transform.position.y, newZ);
                    // This local reset puts the object on the parent's origin in X and Y, which
                    // under a rotated or moved parent can shift world Z again; the final write
                    // below restores it.
                    transform.localPosition = new Vector3(0, 0, transform.localPosition.z);
                }
            }
            
            transform.position = new Vector3(transform.position.x, transform.position.y, newZ);
        }
    }
}
