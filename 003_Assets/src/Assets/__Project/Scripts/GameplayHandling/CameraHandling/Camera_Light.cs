/*
 * Blends the main camera's Light intensity, range, spot angle and color toward target values,
 * driven by how far the camera has moved since the transition began rather than by elapsed time.
 * Start caches the light's original settings. ApplyNewSettings sets new targets and ResetSettings
 * restores the originals. Both record the camera position and restart HandleLightTransition,
 * stopping any running transition so only one blend drives the light. SetNewSettings writes values
 * directly without blending.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class Camera_Light : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it points at whichever instance ran Start last.
    /// </summary>
    public static Camera_Light instance;

    private float originalIntensity;
    private float originalRange;
    private float originalAngle;
    private Color originalColor;

    private float targetIntensity;
    private float targetRange;
    private float targetAngle;
    private Color targetColor;

    /// <summary>
    /// Distance the camera must travel for a transition to reach its targets.
    /// </summary>
    private float fadeOverDistance;

    private Light cameraLight;

    Coroutine transitionHandler;

    private Transform cameraTransform;
    /// <summary>
    /// Camera position when the current transition began; the camera's distance from this point
    /// drives the blend.
    /// </summary>
    private Vector3 transitionStartPosition;
    void Start()
    {
        instance = this;
        cameraLight = GetComponent<Light>();
        originalIntensity = cameraLight.intensity;
        originalRange = cameraLight.range;
        originalAngle = cameraLight.spotAngle;
        originalColor = cameraLight.color;
        targetIntensity = originalIntensity;
        targetRange = originalRange;
        targetAngle = originalAngle;
        targetColor = originalColor;
        cameraTransform = Camera.main.transform;
    }

    public void ApplyNewSettings(float newIntensity, float newRange, float newAngle, Color newColor, float overDistance)
    {
        // A value of -1 for a number, or Color.clear for the color, keeps the current target for
        // that property.
        if (newIntensity != -1)
            targetIntensity = newIntensity;
        if (newRange != -1)
            targetRange = newRange;
        if (newAngle != -1)
            targetAngle = newAngle;
        if (newColor != Color.clear)
            targetColor = newColor;

        fadeOverDistance = overDistance;

        transitionStartPosition = cameraTransform.position;
        if (transitionHandler != null)
            StopCoroutine(transitionHandler);
        transitionHandler = StartCoroutine(HandleLightTransition());
    }
    public void ResetSettings(float overDistance)
    {
        targetIntensity = originalIntensity;
        targetRange = originalRange;
        targetAngle = originalAngle;
        targetColor = originalColor;

        fadeOverDistance = overDistance;

        transitionStartPosition = cameraTransform.position;
        if (transitionHandler != null)
            StopCoroutine(transitionHandler);
        transitionHandler = StartCoroutine(HandleLightTransition());
    }
    IEnumerator HandleLightTransition()
    {
        // The blend starts from the light's current values, so an interrupted transition continues
        // smoothly from wherever the previous one stopped.
        float initialIntensity = cameraLight.intensity;
        float initialRange = cameraLight.range;
        float initialAngle = cameraLight.spotAngle;
        Color initialColor = cameraLight.color;

        if (cameraLight.enabled == false && targetRange > 0 || targetIntensity > 0)
            cameraLight.enabled = true;

        float transitionStartTime = Time.time;

        while (true)
        {
            // For example, with fadeOverDistance 10 and the camera 4 units from the start point
            // this gives 0.4; at 10 units or more it clamps to 1.
            float distanceLerp = Mathf.Clamp(Vector3.Distance(transitionStartPosition, cameraTransform.position) / fadeOverDistance, 0, 1);

            if (cameraLight.intensity != targetIntensity)
                cameraLight.intensity = Mathf.Lerp(initialIntensity, targetIntensity, distanceLerp);

            if (cameraLight.range != targetRange)
                cameraLight.range = Mathf.Lerp(initialRange, targetRange, distanceLerp);

            if (cameraLight.spotAngle != targetAngle)
                cameraLight.spotAngle = Mathf.Lerp(initialAngle, targetAngle, distanceLerp);

            // Alpha is not blended; the three-argument Color constructor sets alpha to 1.
            if (cameraLight.color != targetColor)
                cameraLight.color = new Color(Mathf.Lerp(initialColor.r, targetColor.r, distanceLerp), Mathf.Lerp(initialColor.g, targetColor.g, distanceLerp), Mathf.Lerp(initialColor.b, targetColor.b, distanceLerp));

            print(distanceLerp);
            // Finishing needs both 0.05 s elapsed and the full distance travelled. If the camera
            // never moves, the coroutine keeps running until another transition replaces it.
            if (Time.time - transitionStartTime > 0.05f)
            {
                if (distanceLerp == 1)
                {
                    // Turns the light off when it ends at zero intensity or zero range.
                    if (cameraLight.intensity == 0 || cameraLight.range == 0)
                        cameraLight.enabled = false;
                    transitionHandler = null;
                    yield break;
                }
            }

            yield return null;
            
        }
    }

    /// <summary>
    /// Writes the values immediately. It does not touch the stored targets or any running
    /// transition.
    /// </summary>
    public void SetNewSettings(float newIntensity, float newRange, float newAngle, Color newColor)
    {
        if (cameraLight.intensity != newIntensity)
            cameraLight.intensity = newIntensity;
        if (cameraLight.range != newRange)
            cameraLight.range = newRange;
        if (cameraLight.spotAngle != newAngle)
            cameraLight.spotAngle = newAngle;
        if (cameraLight.color != newColor)
            cameraLight.color = newColor;
    }
}
