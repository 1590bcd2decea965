/*
 * Moves this camera's z toward a target depth and eases its euler rotation toward a requested
 * angle, each flag-driven in Update. Zoom targets are offsets from the z read in Awake, and
 * AddZoom totals are remembered so ResetZoom can keep or drop them. Other code reaches it through
 * the static instance.
 */
using UnityEngine;

public class CameraZoomer : MonoBehaviour
{
    public static CameraZoomer instance;

    private float zoomSpeed = 2f;
    [SerializeField] private float smoothness = 1f;

    private Vector3 cameraRotation = Vector3.zero;
    private Vector3 newRotation = Vector3.zero;

    #region Get Values
    public float getTargetZ { get { return targetZ; } }
    #endregion
    private bool toUpdateCameraRotation;

    private float defaultZ;
    private float targetZ;

    private bool _toUpdate;
    /// <summary>
    /// Only setting true restamps the start time, so the ease-in measures from the latest zoom
    /// request.
    /// </summary>
    private bool toUpdateCameraZ
    {
        set
        {
            _toUpdate = value;
            if (value)
                zoomStartTime = Time.time;
        }
        get { return _toUpdate; }
    }

    private float zoomStartTime;

    /// <summary>
    /// Running total of all AddZoom amounts; no method here clears it.
    /// </summary>
    private float addedZoomValue;

    void Awake()
    {
        instance = this;
        defaultZ = transform.localPosition.z;
        targetZ = defaultZ;
    }
    void Update()
    {
        if (toUpdateCameraZ)
        {
            // With smoothness 1 and 0.25 s elapsed this is 0.25, so at zoomSpeed 2 and 60 frames
            // per second the lerp moves about 0.8% per frame.
            float easeInLerp = Mathf.Clamp((Time.time - zoomStartTime) * smoothness, 0f, 1f);
            transform.position = new Vector3(transform.position.x, transform.position.y, Mathf.Lerp(transform.position.z, targetZ, zoomSpeed * easeInLerp * Time.deltaTime));
            // Within 0.015 units z is snapped to the target and zooming stops.
            if (Mathf.Abs(transform.position.z - targetZ) < 0.015f)
            {
                transform.position = new Vector3(transform.position.x, transform.position.y, targetZ);
                toUpdateCameraZ = false;
            }
        }

        if (toUpdateCameraRotation)
        {
            // Fixed factor of 10 per second: at 60 frames per second about 17% of the gap closes
            // each frame.
            newRotation = Vector3.Lerp(newRotation, cameraRotation, 10 * Time.deltaTime);
            if (Vector3.Distance(newRotation, cameraRotation) < 0.01f)
            {
                newRotation = cameraRotation;
                toUpdateCameraRotation = false;
            }

            transform.eulerAngles = newRotation;
        }
    }

    #region Camera Updates

    #region For Zoom
    /// <summary>
    /// Sets the target relative to the default depth, ignoring any added zoom, but leaves the added
    /// total unchanged.
    /// </summary>
    public void SetNewZoom(float zoomAmount, float zoomSpeed, float smoothness = 1f)
    {
        this.smoothness = smoothness;
        targetZ = defaultZ + zoomAmount;
        this.zoomSpeed = zoomSpeed;
        toUpdateCameraZ = true;
    }
    /// <summary>
    /// If the default is -10, two calls of 2 move the target to -6 and leave the added total at 4.
    /// </summary>
    public void AddZoom(float zoomAmount, float zoomSpeed = 1f, float smoothness = 1f)
    {
        this.smoothness = smoothness;
        addedZoomValue += zoomAmount;
        targetZ += zoomAmount;
        this.zoomSpeed = zoomSpeed;
        toUpdateCameraZ = true;
    }
    /// <summary>
    /// With the added total at 4 and a default of -10, the target becomes -6, or -10 when
    /// resetingAddedValues is true.
    /// </summary>
    public void ResetZoom(bool instant = false, bool resetingAddedValues = false, float smoothness = 1f)
    {
        this.smoothness = smoothness;
        targetZ = defaultZ + (resetingAddedValues ? 0f : addedZoomValue);
        if (instant)
        {
            transform.position = new Vector3(transform.position.x, transform.position.y, targetZ);
            return;
        }
        toUpdateCameraZ = true;
    }
    #endregion

    #region For Rotation
    public void SetCameraRotation(Vector3 newRotation)
    {
        if (cameraRotation == newRotation)
            return;

        // The Vector2 cast drops z, so only x and y rotation are kept.
        cameraRotation = (Vector2)newRotation;
        this.toUpdateCameraRotation = true;
    }
    public void ResetCameraRotation()
    {
        if (cameraRotation == Vector3.zero)
            return;

        cameraRotation = Vector3.zero;
        this.toUpdateCameraRotation = true;
    }
    #endregion
    #endregion
}
