/*
 * Each LateUpdate keeps the parent's world x and y while holding the world z recorded in Awake.
 */
using UnityEngine;

public class Camera_ShadowProjector : MonoBehaviour
{
    private float defaultZ;

    private void Awake()
    {
        defaultZ = transform.position.z;
    }

    void LateUpdate()
    {
        transform.position = new Vector3(transform.parent.position.x, transform.parent.position.y, defaultZ);
    }
}
