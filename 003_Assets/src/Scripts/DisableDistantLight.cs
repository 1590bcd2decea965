/*
 * Each frame, finds where the object sits in the main camera's viewport, switches the light off
 * once it is more than 0.7 from screen centre, and otherwise shrinks its range linearly with that
 * distance.
 */
using UnityEngine;

public class DisableDistantLight : MonoBehaviour
{
    [SerializeField] Light pointLight;
    float defaultRange;
    float distanceCameraCenter;
    Vector3 cameraCenter = new Vector3(0.5f, 0.5f, 0);

    void Awake()
    {
        if (pointLight == null)
        {
            pointLight = GetComponent<Light>();
        }

        defaultRange = pointLight.range;
    }

    Vector3 viewPos;

    void Update()
    {
        viewPos = Camera.main.WorldToViewportPoint(transform.position);
        viewPos.z = 0;
        distanceCameraCenter = Vector3.Distance(cameraCenter, viewPos);
        if (distanceCameraCenter > 0.7f)
        {
            pointLight.enabled = false;
            return;
        }
        else
        {
            pointLight.enabled = true;
            // At 0.3 from the centre, the range is 0.7 times the value read in Awake.
            pointLight.range = defaultRange * (1 - distanceCameraCenter);
        }


    }
}
