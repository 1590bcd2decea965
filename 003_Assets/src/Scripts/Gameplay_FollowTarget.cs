/*
 * Each frame, copies the target's position on the selected axes. Other axes keep their own value,
 * and a null target leaves the object in place.
 */
using UnityEngine;

public class Gameplay_FollowTarget : MonoBehaviour
{
    public Transform target;

    public bool followX = true, followY = true, followZ = true;

    void Update()
    {
        if (target == null)
        {
            return;
        }

        transform.position = new Vector3(followX ? target.position.x : transform.position.x, followY ? target.position.y : transform.position.y, followZ ? target.position.z : transform.position.z);
    }
}
