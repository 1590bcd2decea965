/*
 * Copies the main camera's field of view onto this camera in LateUpdate, after other scripts have
 * changed it during the frame.
 */
using UnityEngine;

public class CameraSecond : MonoBehaviour
{
    private Camera thisCamera;
    private Camera mainCamera;

    void Start()
    {
        thisCamera = GetComponent<Camera>();
        mainCamera = Camera.main;
    }
    void LateUpdate()
    {
        if (mainCamera.fieldOfView != thisCamera.fieldOfView)
            thisCamera.fieldOfView = mainCamera.fieldOfView;
    }
}
