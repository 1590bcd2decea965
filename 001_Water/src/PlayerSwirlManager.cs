/*
 * While isEnabled, spins the object by rotationSpeed and adds a tilt that swings between tiltLimit
 * and its negation. It also drives the material's _Cutoff along a sine between cutoff.x and
 * cutoff.y. Start gives the material a random cutout time offset and, if its cutout speed is
 * already positive, a random speed within materialCutoutSpeed.
 */
using UnityEngine;

public class PlayerSwirlManager : MonoBehaviour
{
    #region mTransform Rotator

    public bool isEnabled;

    [Tooltip("Minimum and Maximum cutoff range for the material. 1 = completely hidden.  Clamped to 0-1.")]
    [Space]
    public Vector2 cutoff = new Vector2(0.2f, 2f);

    [Tooltip("Speed at which the cutoff of the material changes between min and max values.")]
    public float cutoffSpeed;

    [Tooltip("Fixed offset to the cutoff timing. Use this to make the cutout cycle later or earlier.")]
    public float cutoffTimeOffset;

    [Tooltip("Positive and negative tilt limit, in degrees, around each axis.")]
    [Space]
    public Vector3 tiltLimit;

    [Tooltip("Time, in seconds, to lerp between positive and negative tilt limits.")]
    public float tiltSpeed;

    [Space]
    [Tooltip("Rotation speed, in degrees per second, around each axis.")]
    public Vector3 rotationSpeed;

    private Vector3 upperTiltLimit;
    private Vector3 lowerTiltLimit;

    private float rotationInterpolator;
    private float cutoffInterpolator;

    [Space]
    [Tooltip("Min-max range of a random number determining the speed of the cutout mask scrolling in the material.")]
    public Vector2 materialCutoutSpeed = new Vector2(0.4f, 0.6f);
    private Material mat;

    void Start()
    {
        mat = GetComponent<Renderer>().material;
        upperTiltLimit = new Vector3(tiltLimit.x, tiltLimit.y, tiltLimit.z);
        // The lower limit is the upper limit negated on every axis.
        lowerTiltLimit = new Vector3(tiltLimit.x * -1.0f, tiltLimit.y * -1.0f, tiltLimit.z * -1.0f);

        mat.SetFloat("_CutoutTimeOffset", Random.Range(0f, 100f));
        if (mat.GetFloat("_CutoutSpeed") > 0f)
        {
            mat.SetFloat("_CutoutSpeed", Random.Range(materialCutoutSpeed.x, materialCutoutSpeed.y));
        }
    }

    void Update()
    {
        if (mat == null)
        {
            print("REMOVED " + transform.name + " DUE TO UNKNOWN ERROR.");
            Destroy(gameObject);
            return;
        }

        if (isEnabled)
        {
            // Equals (1 - cos(t * tiltSpeed)) / 2, running from 0 to 1 and back. At time 0 it is
            // 0, the upper limit; with tiltSpeed π it reaches 1, the lower limit, at time 1.
            rotationInterpolator = (Mathf.Sin((Time.time * tiltSpeed) - (Mathf.PI / 2)) + 1) / 2;

            // The tilt is an offset added each frame, scaled by deltaTime and tiltSpeed, not an
            // absolute angle.
            Vector3 interpolation = Vector3.Lerp(upperTiltLimit, lowerTiltLimit, rotationInterpolator) * Time.deltaTime * tiltSpeed;

            Vector3 rotation = new Vector3(
                transform.localEulerAngles.x + (rotationSpeed.x * Time.deltaTime) + interpolation.x,
                transform.localEulerAngles.y + (rotationSpeed.y * Time.deltaTime) + interpolation.y,
                transform.localEulerAngles.z + (rotationSpeed.z * Time.deltaTime) + interpolation.z);

            transform.localEulerAngles = rotation;

            cutoffInterpolator = (Mathf.Sin(((Time.time + cutoffTimeOffset) * cutoffSpeed) - (Mathf.PI / 2)) + 1) / 2;

            // Clamped to 0..1. With the default range 0.2 to 2 the value is 0.2 + 1.8 k, which
            // reaches 1 once k is about 0.44 or more.
            mat.SetFloat("_Cutoff", Mathf.Clamp01(Mathf.Lerp(cutoff.x, cutoff.y, cutoffInterpolator)));
        }
    }
    #endregion
}
