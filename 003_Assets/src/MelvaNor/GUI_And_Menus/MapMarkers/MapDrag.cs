/*
 * Pans and zooms a map panel. A coroutine loops at the end of every frame while the component is
 * enabled. Each pass runs scripted movement, mouse drag and stick drag on graphicCarrier, then
 * reads the zoom and reset buttons and eases zoomValue toward zoomTarget. Drag paths pass the
 * carrier position through UpdateBounds, which clamps it to the borders rectangle. Every zoom step
 * goes through ZoomValueChanged, which scales mapScaler, syncs the slider, re-clamps the position
 * and reports the zoom relative to the starting scale. Map positions are the negated X and Y of
 * world positions, so centring on a point sets the carrier to minus that point.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UnityEngine.UI.Selectable))]
public class MapDrag : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened MapDrag.
    /// </summary>
    public static MapDrag instance;

    /// <summary>
    /// Read by UpdateBounds: x is the largest carrier X, y the smallest X, z the largest Y, w the
    /// smallest Y.
    /// </summary>
    [Header("Map border bounds")]
    [SerializeField] private Vector4 borders;

    [SerializeField] private float mouseDragSpeed = 6.65f;
    /// <summary>
    /// Scales the per-axis mouse delta; a negative component flips the drag direction on that axis.
    /// </summary>
    [SerializeField] private Vector2 mouseDragAxisMultiplier = Vector2.one;
    /// <summary>
    /// Added to the carrier position once per frame, not scaled by delta time, and divided by the
    /// zoom multiplier.
    /// </summary>
    [SerializeField] private float axisDragSpeed = 6f;

    [SerializeField] private float scriptedMovementSpeed = 100f;
    /// <summary>
    /// Rate per unscaled second at which the speed factor ramps from 0 to 1; at 0.25 full speed is
    /// reached after 4 seconds.
    /// </summary>
    [SerializeField] private float scriptedMovementAcceleration = 0.25f;

    [SerializeField] private float modifierSpeedMultiplier = 3f;

    [Space]
    [SerializeField] private float zoomAmount = 0.2f;
    /// <summary>
    /// Minimum unscaled seconds between two button or axis zoom steps.
    /// </summary>
    [SerializeField] private float zoomInterval = 0.3f;
    [SerializeField] private float zoomSpeed = 1f;
    [SerializeField] private float cinematicZoomSpeed = 0.3f;
    /// <summary>
    /// Clamp range for zoomTarget in Zoom, also copied to the slider range in Awake.
    /// </summary>
    [SerializeField] private float zoomMinimumAmount = 0.5f;
    [SerializeField] private float zoomMaximumAmount = 4f;

    public float getScriptedMovementSpeed => scriptedMovementSpeed;
    /// <summary>
    /// Vector3.zero means no scripted move is in progress; HandleScriptedMovement returns early on
    /// it.
    /// </summary>
    private Vector3 scriptedMovementTargetPosition = Vector3.zero;
    public float getScriptedMovementAcceleration => scriptedMovementAcceleration;
    /// <summary>
    /// Current scale over the starting scale, e.g. initial 0.5 and current 1 gives 2; drag speeds
    /// are divided by it, so panning slows when zoomed in.
    /// </summary>
    public float getZoomMultiplier => zoomValue / initialZoomValue;

    [Space]
    [SerializeField] private RectTransform graphicCarrier;

    /// <summary>
    /// Kept across frames; CalculateMouseDrag applies it again when isDraged is set but the left
    /// button is not held that frame.
    /// </summary>
    private Vector3 deltaVector;
    private bool isDraged;
    private Vector3 mousePos;

    [SerializeField] private RectTransform mapScaler;
    [SerializeField] private UnityEngine.UI.Slider zoomSlider;

    public Delegate_Float delegate_onZoomChange;

    private Vector3 newMapPosition;

    private RectTransform rTransform;

    private MapMarkers mapMarkersHandler;

    private float scriptedMovementAccelerationValue = 0f;
    private float zoomValue, zoomTarget, lastZoomTime;
    private float initialZoomValue;
    /// <summary>
    /// Unscaled time until which OnZoomSliderChange is ignored, so writing slider.value from code
    /// does not feed back into zoomTarget.
    /// </summary>
    private float blockZoomSliderChangeEffectTillTime;

    private bool isCinematicZoom = false;
    /// <summary>
    /// Takes the starting zoom from mapScaler's X scale and blocks slider callbacks for 0.01 s
    /// before setting the slider value.
    /// </summary>
    private void Awake()
    {
        instance = this;
        rTransform = gameObject.GetComponent<RectTransform>();
        mapMarkersHandler = GetComponent<MapMarkers>();
        zoomValue = mapScaler.localScale.x;
        zoomTarget = zoomValue;
        initialZoomValue = zoomValue;
        blockZoomSliderChangeEffectTillTime = Time.unscaledTime + 0.01f;
        zoomSlider.minValue = zoomMinimumAmount;
        zoomSlider.maxValue = zoomMaximumAmount;
        zoomSlider.value = zoomValue;
    }
    private void OnEnable()
    {
        ResetMap();
        StartCoroutine(UpdateRoutine());
    }

    private IEnumerator UpdateRoutine()
    {
        while (true)
        {
            yield return new WaitForEndOfFrame();
            // With non-keyboard input and the custom markers panel open, the whole frame is
            // skipped, so the stick does not move the map behind the panel.
            if (RewiredInputAdapter.getCurrentInputType != RewiredInputAdapter.InputType.Keyboard)
            {
                if (mapMarkersHandler.getIsCustomMarkersPanelOpen) continue;
            }
            // While the controller-disconnected warning is up, no movement or zoom input is
            // processed.
            if (!GUI_ControllerDisconnectedWarning.getIsWarningActive)
            {
                HandleScriptedMovement();
                CalculateMouseDrag();
                CalculateAxisDrag();

                HandleInput();
                HandleZooming();
            }
        }
    }
    private void HandleInput()
    {
        if (RewiredInputAdapter.GetButtonDown("ZoomOut"))
        {
            Zoom(false);
        }
        if (RewiredInputAdapter.GetButtonDown("ZoomIn"))
        {
            Zoom(true);
        }
        // These axes are polled every frame, so holding them repeats a zoom step only once per
        // zoomInterval.
        if (RewiredInputAdapter.GetAxis("NextCategory") > 0)
        {
            Zoom(true);
        }
        if (RewiredInputAdapter.GetAxis("PreviousCategory") > 0)
        {
            Zoom(false);
        }

        if (RewiredInputAdapter.GetButtonDown("Toggle"))
        {
            ResetMap();
        }
    }
    public void Zoom(bool zoomIn)
    {
        // E.g. lastZoomTime 10 and zoomInterval 0.3: requests before 10.3 are dropped.
        if (Time.unscaledTime < lastZoomTime + zoomInterval) return;

        // E.g. target 3.9 zooming in by 0.2 clamps to 4.
        zoomTarget = Mathf.Clamp(zoomTarget + zoomAmount * (zoomIn ? 1 : -1), zoomMinimumAmount, zoomMaximumAmount);
        lastZoomTime = Time.unscaledTime;
    }
    /// <summary>
    /// Hooked to the slider; it sets only the target, and HandleZooming eases toward it.
    /// </summary>
    public void OnZoomSliderChange()
    {
        if (Time.unscaledTime < blockZoomSliderChangeEffectTillTime) return;

        zoomTarget = zoomSlider.value;
    }
    /// <summary>
    /// Jumps straight to the starting scale without easing.
    /// </summary>
    public void ResetZoom()
    {
        zoomValue = initialZoomValue;
        zoomTarget = zoomValue;
        ZoomValueChanged();
    }
    /// <summary>
    /// Target 0.75 is not clamped by the min/max range, and cinematicZoomSpeed is used until that
    /// target is reached.
    /// </summary>
    public void CinematicZoomOut()
    {
        isCinematicZoom = true;
        zoomTarget = 0.75f;
        ZoomValueChanged();
    }
    private void HandleZooming()
    {
        // Exact comparison works because Mathf.MoveTowards returns the target itself once it is
        // within one step.
        if (zoomValue == zoomTarget) return;

        // E.g. value 1, target 1.2, speed 1, delta 0.05 gives 1.05 this frame.
        zoomValue = Mathf.MoveTowards(zoomValue, zoomTarget, (isCinematicZoom ? cinematicZoomSpeed : zoomSpeed) * Time.unscaledDeltaTime);

        if (zoomValue == zoomTarget) isCinematicZoom = false;

        ZoomValueChanged();
    }
    /// <summary>
    /// The slider shows the target, not the easing value. PlayUISep with MapZoomChange is called on
    /// each call, including every easing frame.
    /// </summary>
    private void ZoomValueChanged()
    {
        blockZoomSliderChangeEffectTillTime = Time.unscaledTime + 0.01f;
        zoomSlider.value = zoomTarget;
        mapScaler.localScale = Vector3.one * zoomValue;
        UpdateBounds();
        delegate_onZoomChange?.Invoke(getZoomMultiplier);

        GlobalParameters.instance.PlayUISep(GlobalParameters.UISepTypes.MapZoomChange);
    }
    private void HandleScriptedMovement()
    {
        if (scriptedMovementTargetPosition == Vector3.zero) return;

        // The factor restarts at 0 in MoveMapToPosition, so each scripted move starts slow.
        if (scriptedMovementAccelerationValue < 1f)
        {
            scriptedMovementAccelerationValue = Mathf.MoveTowards(scriptedMovementAccelerationValue, 1f, scriptedMovementAcceleration * Time.unscaledDeltaTime);
        }

        // E.g. speed 100, factor 0.5, delta 0.02 moves at most 1 unit this frame.
        graphicCarrier.localPosition = Vector3.MoveTowards(graphicCarrier.localPosition, scriptedMovementTargetPosition, scriptedMovementSpeed * scriptedMovementAccelerationValue * Time.unscaledDeltaTime);

        // Within 1 unit the move ends, which can leave the carrier up to 1 unit short of the
        // target.
        if (Vector3.Distance(graphicCarrier.localPosition, scriptedMovementTargetPosition) < 1f)
        {
            scriptedMovementTargetPosition = Vector3.zero;
        }
    }
    private void CalculateAxisDrag()
    {
        // Cleared every frame so only this frame's stick input is applied.
        newMapPosition = Vector3.zero;

        float horizontalDeltaMultiplier, verticalDeltaMultiplier;
        horizontalDeltaMultiplier = RewiredInputAdapter.GetAxis("Horizontal");
        verticalDeltaMultiplier = RewiredInputAdapter.GetAxis("Vertical");

        if (horizontalDeltaMultiplier == 0f && verticalDeltaMultiplier == 0f) return;

        // Any stick movement closes the custom markers panel.
        MapMarkers.instance.CloseCustomMarkersPanel(true);

        // E.g. axisDragSpeed 6 at zoom multiplier 2 gives 3 per frame, or 9 with the modifier
        // held.
        float speed = axisDragSpeed / getZoomMultiplier;

        if (RewiredInputAdapter.GetAxis("Modifier") != 0)
        {
            speed *= modifierSpeedMultiplier;
        }

        if (horizontalDeltaMultiplier != 0f)
        {
            // Positive horizontal input moves the carrier left, bringing content on the right into
            // view.
            newMapPosition += Vector3.left * speed * horizontalDeltaMultiplier;
        }
        if (verticalDeltaMultiplier != 0f)
        {
            newMapPosition += Vector3.down * speed * verticalDeltaMultiplier;
        }

        graphicCarrier.localPosition += newMapPosition;
        UpdateBounds();
    }
    private void CalculateMouseDrag()
    {
        if (!isDraged) return;

        MapMarkers.instance.CloseCustomMarkersPanel(true);

        // The delta is in viewport units divided by this object's rect size, times the axis
        // multiplier.
        if (Input.GetMouseButton(0))
        {
            Vector3 mousePos2 = Camera.main.ScreenToViewportPoint(Input.mousePosition);
            deltaVector.x = (mousePos2.x - mousePos.x) / rTransform.sizeDelta.x * mouseDragAxisMultiplier.x;
            deltaVector.y = (mousePos2.y - mousePos.y) / rTransform.sizeDelta.y * mouseDragAxisMultiplier.y;
            mousePos = mousePos2;
        }

        // With the default multiplier, moving the mouse right moves the carrier left.
        graphicCarrier.localPosition -= (deltaVector * mouseDragSpeed / getZoomMultiplier); 

        UpdateBounds();
    }
    /// <summary>
    /// Clamps each axis separately and resets local Z to 0 whenever it clamps.
    /// </summary>
    private void UpdateBounds()
    {
        if (graphicCarrier.localPosition.x > borders.x)
        {
            graphicCarrier.localPosition = new Vector3(borders.x, graphicCarrier.localPosition.y, 0);
        }
        if (graphicCarrier.localPosition.x < borders.y)
        {
            graphicCarrier.localPosition = new Vector3(borders.y, graphicCarrier.localPosition.y, 0);
        }
        if (graphicCarrier.localPosition.y > borders.z)
        {
            graphicCarrier.localPosition = new Vector3(graphicCarrier.localPosition.x, borders.z, 0);
        }
        if (graphicCarrier.localPosition.y < borders.w)
        {
            graphicCarrier.localPosition = new Vector3(graphicCarrier.localPosition.x, borders.w, 0);
        }
    }
    /// <summary>
    /// The drag only starts if the left button is down, recording the start point in viewport space
    /// to match CalculateMouseDrag.
    /// </summary>
    public void DragStart()
    {
        if (Input.GetMouseButton(0))
        {
            isDraged = true;
            mousePos = Input.mousePosition;
            mousePos = Camera.main.ScreenToViewportPoint(mousePos);
        }
    }
    public void DragEnd()
    {
        isDraged = false;
    }
    private IEnumerator CenterOnPlayer_Wait()
    {
        // Polls once per frame until the player controller exists, then centres.
        while (Character_CustomModule_PlayerController.instance == null)
        {
            yield return null;
        }
        CenterOnPlayer();
    }
    private void CenterOnPlayer()
    {
        if (Character_CustomModule_PlayerController.instance == null)
        {
            StartCoroutine(CenterOnPlayer_Wait());
            return;
        }

        Vector3 playerPosition = Character_CustomModule_PlayerController.playerCharacter.transform.position;
        // The controller instance is checked, but the position is read from playerCharacter.
        graphicCarrier.localPosition = new Vector3(playerPosition.x, playerPosition.y) * -1;
    }
    public void ResetMap()
    {
        ResetZoom();
        CenterOnPlayer();
    }
    /// <summary>
    /// Uses the same negated X/Y convention as CenterOnPlayer, with no extra scaling.
    /// </summary>
    public void MoveMapToPosition(Vector3 worldPosition)
    {
        scriptedMovementAccelerationValue = 0f;
        scriptedMovementTargetPosition = new Vector3(worldPosition.x, worldPosition.y) * -1;
    }
}
