/*
 * Eases this object's rotation toward a target built by adding and subtracting offsets from the
 * local rotation read in Awake. Each change sets toUpdate, which restarts the ease-in timer;
 * FixedUpdate then slerps toward the target and snaps once close. The single instance is exposed
 * statically.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class CameraRotator : MonoBehaviour
{
    public static CameraRotator instance;

    #region Get Values
    /// <summary>
    /// Returns where the rotation is heading, not the current transform rotation.
    /// </summary>
    public Vector3 getCurrentRotation { get { return targetRotation; } }
    #endregion

    [SerializeField] private float easeIn = 1f;

    private float rotationSpeed = 2f;
    private float defaultRotationSpeed;

    private float movementStartTime;

    private Vector3 defaultRotation = Vector3.zero;
    private Vector3 targetRotation = Vector3.zero;

    private bool _toUpdate;
    /// <summary>
    /// Every assignment, including false, restamps the start time that the ease-in measures from.
    /// </summary>
    private bool toUpdate
    {
        set
        {
            _toUpdate = value;
            movementStartTime = Time.time;
        }
        get { return _toUpdate; }
    }
    private void Awake()
    {
        instance = this;
        defaultRotation = transform.localEulerAngles;
        targetRotation = defaultRotation;
        defaultRotationSpeed = rotationSpeed;
    }
    private void FixedUpdate()
    {
        if (!toUpdate)
            return;

        // With easeIn 1 and 0.5 s since the last change, this is 0.5; with speed 2 and a 0.02 step
        // the lerp moves 2% of the way.
        float easeInLerp = Mathf.Clamp((Time.time - movementStartTime) * easeIn, 0f, 1f);
        Quaternion newRot = Quaternion.Euler(targetRotation);
        transform.rotation = Quaternion.Lerp(transform.rotation, newRot, rotationSpeed * easeInLerp * Time.fixedDeltaTime);
        // Compares local euler angles against the target, then snaps exactly to it and stops
        // updating.
        if (Vector3.Distance(transform.localEulerAngles, targetRotation) < 0.05f)
        {
            transform.localEulerAngles = targetRotation;
            toUpdate = false;
        }
    }
    /// <summary>
    /// Offsets accumulate, so two calls with 10 on z give a target 20 away; the given speed
    /// replaces the current one.
    /// </summary>
    public void AddRotation(Vector3 rotation, float rotationSpeed)
    {
        targetRotation += rotation;
        this.rotationSpeed = rotationSpeed;
        toUpdate = true;
    }
    public void RemoveRotation(Vector3 rotation)
    {
        // Nothing is removed once the target is back at the default, so extra removals cannot
        // overshoot past it.
        if (targetRotation == defaultRotation)
            return;

        targetRotation -= rotation;
        rotationSpeed = defaultRotationSpeed;
        toUpdate = true;
    }
    /// <summary>
    /// The instant path writes the rotation directly; a move already in progress will reach
    /// distance zero on its next step and stop.
    /// </summary>
    public void ResetRotation(bool instant = false)
    {
        targetRotation = defaultRotation;
        if (instant)
        {
            transform.localEulerAngles = targetRotation;
            return;
        }
        toUpdate = true;
    }
}
