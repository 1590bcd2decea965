/*
 * Sets a material's alpha from the distance between the main camera and an offset point on this
 * object. The distance is measured either in the XY plane or along X only. Alpha is 1 at or beyond
 * fadeStartDistance and 0 at or within fadeEndDistance, and it is linear between them; fadeIn
 * inverts that. fadeInSide can force full opacity when the point lies on one side of the camera.
 * Start reads the colour from _TintColor or _Color, and Update writes it back to whichever of the
 * two exists.
 */
using UnityEngine;

/// <summary>
/// Controls the opacity of the object based on the camera's position. Uses gizmos for editor-time visulization - see OnDrawGizmosSelected.
/// </summary>
public class Effect_FadingByDistance : MonoBehaviour
{
    #region Enums
    /// <summary>
    /// Both leaves the distance fade unchanged on either side. Right and Left only drive the side
    /// override in Update and decide which sides the gizmos draw.
    /// </summary>
    private enum FadeInSide {Both, Right, Left}
    #endregion

    [Tooltip("Control from where the png starts to fade.")] public Vector2 measureOffset = Vector2.zero;
    [Space]
    [SerializeField] private bool measureY = true;
    [SerializeField] private float fadeStartDistance = 10f;
    [SerializeField] private float fadeEndDistance = 15f;
    [SerializeField, Tooltip("Can regain opacity only when the camera is at which side of this object?")] 
    private FadeInSide fadeInSide;
    [SerializeField, Tooltip("Check this if you want the png to be visible only when the camera is within it's bounds.")] 
    private bool fadeIn = true;

    private Material mat;
    private Transform cameraTransform;
    private Color currentColor;
    private Renderer fadeRenderer;

    /// <summary>
    /// Keeps fadeEndDistance at or below fadeStartDistance, and at zero or above where that allows,
    /// so the fade ratio in Update rises with distance.
    /// </summary>
    private void OnValidate()
    {
        // Prevent wrong computations
        if(fadeEndDistance < 0f) {
            fadeEndDistance = 0f;
        }
        if(fadeEndDistance > fadeStartDistance) {
            fadeEndDistance = fadeStartDistance;
        }
    }
    private void Start()
    {
        fadeRenderer = GetComponent<Renderer>();
        if(fadeRenderer == null) {
            Debug.LogError("You have added the FadingByDistance component to an object without a renderer. This is bad, mkay?");
            gameObject.SetActive(false);
            return;
        }

        // Renderer.material gives this object its own material instance, so alpha changes here do
        // not reach other objects sharing the material.
        mat = GetComponent<Renderer>().material;
        if(mat.HasProperty("_TintColor")) {
            currentColor = mat.GetColor("_TintColor");
        }
        else if(mat.HasProperty("_Color")) {
            currentColor = mat.GetColor("_Color");
        }
        else {
            // The object is deactivated before the throw, so Update never runs against a material
            // with neither colour property.
            gameObject.SetActive(false);
            throw new System.Exception("This material doesn't use color attribute names. Contact Dana for help.");
        }

        cameraTransform = Camera.main.transform;
    }

    void Update()
    {
        // Skips work while no camera renders this object, so alpha keeps its last value until the
        // object is visible again.
        if(!fadeRenderer.isVisible) {
            return;
        }

        Vector3 measuringPosition = transform.position + (Vector3)measureOffset;
        float measureDistance = 0;
        if(measureY) {
            // z is set to zero on both points, so depth between camera and object never counts
            // toward the distance.
            measureDistance = Vector3.Distance(new Vector3(measuringPosition.x, measuringPosition.y), new Vector3(cameraTransform.position.x, cameraTransform.position.y));
        }
        else {
            measureDistance = Mathf.Abs(measuringPosition.x - cameraTransform.position.x);
        }

        // With fadeStartDistance 15 and fadeEndDistance 10, a distance of 12.5 gives (12.5 - 10) /
        // 5 = 0.5, a distance of 8 gives 0 and a distance of 20 gives 1. fadeIn turns these into
        // 0.5, 1 and 0.
        float targetTransparency = Mathf.Clamp((measureDistance - fadeEndDistance) / (fadeStartDistance - fadeEndDistance), 0f, 1f);
        if(fadeIn) {
            targetTransparency = 1f - targetTransparency;
        }
        // The override applies only when alpha would change. With Right, opacity is forced to 1
        // while the measuring point lies to the right of the camera (positive x difference). Left
        // mirrors this for a negative difference.
        if(targetTransparency != currentColor.a && fadeInSide != FadeInSide.Both) {
            float positionDifference = measuringPosition.x - cameraTransform.position.x;

            if(fadeInSide == FadeInSide.Right && positionDifference > 0f)
                targetTransparency = 1f;
            if(fadeInSide == FadeInSide.Left && positionDifference < 0f)
                targetTransparency = 1f;
        }

        // Only alpha changes; red, green and blue stay as they were read in Start.
        currentColor = new Color(currentColor.r, currentColor.g, currentColor.b, targetTransparency);
        // shader color assignment condition:
        if(mat.HasProperty("_TintColor")) {
            mat.SetColor("_TintColor", currentColor);
        }
        else if(mat.HasProperty("_Color")) {
            mat.SetColor("_Color", currentColor);
        }
    }

    /// <summary>
    /// Draws markers at the offset point projected to z = 0. The fadeStartDistance markers use
    /// sidePartColor and the fadeEndDistance markers use centerPartColor. Orange always marks the
    /// transparent zone: the far side when fadeIn is on, the center when it is off.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if(!enabled) {
            return;
        }
        Color sidePartColor = fadeIn ? new Color(1, 0.5f, 0) : new Color(0, 0.5f, 0);
        Color centerPartColor = !fadeIn ? new Color(1, 0.5f, 0) : new Color(0, 0.5f, 0);
        Vector3 centerPart = transform.position + (Vector3)measureOffset;

        // Draw center part
        Gizmos.color = centerPartColor;
        Gizmos.DrawLine(centerPart, new Vector3(centerPart.x, centerPart.y, 0f));
        Gizmos.color = centerPartColor;
        Gizmos.DrawSphere(new Vector3(centerPart.x, centerPart.y, 0f), 0.1f);

        // i takes only -1 and 1, drawing the left and then the right side. A side is skipped when
        // fadeInSide excludes it.
        for(int i = -1; i < 2; i+= 2) {
            if(i == -1 && fadeInSide == FadeInSide.Right) {
                continue;
            }
            if(i == 1 && fadeInSide == FadeInSide.Left) {
                continue;
            }
            Vector3 currentStart = new Vector3(centerPart.x, centerPart.y, 0f);
            Vector3 currentEnd = currentStart + Vector3.right * (fadeStartDistance * i);

            Gizmos.color = sidePartColor;
            Gizmos.DrawLine(currentStart, currentEnd);
            Gizmos.DrawLine(centerPart, currentEnd);
            Gizmos.DrawSphere(currentEnd, 0.1f);

            // Draw end part
            currentStart = new Vector3(centerPart.x, centerPart.y, 0f);
            currentEnd = currentStart + Vector3.right * (fadeEndDistance * i);

            Gizmos.color = centerPartColor;
            Gizmos.DrawLine(currentStart, currentEnd);
            Gizmos.DrawLine(centerPart, currentEnd);
            Gizmos.DrawSphere(currentEnd, 0.1f);
        }

        if(measureY) {
            // The vertical markers ignore fadeInSide, since the side override in Update only
            // compares x.
            for(int i = -1; i < 2; i += 2) {
                Vector3 currentStart = new Vector3(centerPart.x, centerPart.y, 0f);
                Vector3 currentEnd = currentStart + Vector3.up * (fadeStartDistance * i);

                Gizmos.color = sidePartColor;
                Gizmos.DrawLine(currentStart, currentEnd);
                Gizmos.DrawLine(centerPart, currentEnd);
                Gizmos.DrawSphere(currentEnd, 0.1f);

                // Draw end part
                currentEnd = currentStart + Vector3.up * (fadeEndDistance * i);

                Gizmos.color = centerPartColor;
                Gizmos.DrawLine(currentStart, currentEnd);
                Gizmos.DrawLine(centerPart, currentEnd);
                Gizmos.DrawSphere(currentEnd, 0.1f);
            }
        }
        else {
            // Along X only, each distance is drawn as a 100-unit vertical line, because the
            // camera's y has no effect in that mode.
            for(int i = -1; i < 2; i += 2) {
                if(i == -1 && fadeInSide == FadeInSide.Right)
                    continue;
                if(i == 1 && fadeInSide == FadeInSide.Left)
                    continue;

                Vector3 currentStart = new Vector3(centerPart.x, centerPart.y, 0f) + Vector3.right * (fadeStartDistance * i);

                Gizmos.color = sidePartColor;

                Gizmos.DrawLine(currentStart, currentStart + Vector3.up * 50f);
                Gizmos.DrawLine(currentStart, currentStart - Vector3.up * 50f);

                currentStart = new Vector3(centerPart.x, centerPart.y, 0f) + Vector3.right * (fadeEndDistance * i);

                Gizmos.color = centerPartColor;
                Gizmos.DrawLine(currentStart, currentStart + Vector3.up * 50f);
                Gizmos.DrawLine(currentStart, currentStart - Vector3.up * 50f);
            }
        }
    }
}
