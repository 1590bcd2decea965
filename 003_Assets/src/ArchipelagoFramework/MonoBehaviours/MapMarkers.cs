/*
 * Draws and maintains the map's overlay markers: the player, the corpse, the objective, saved
 * markers and player-placed markers, plus a scrolling line from the player to the sky attraction
 * point. A coroutine started on enable waits for the player controller, then each frame reads
 * input and rebuilds every marker from the shared SyncHandler general data. That data is the
 * source of truth, and marker objects in the scene are disposable views of it. Placing a marker
 * opens a panel at the clicked or aimed point, and a button press spends one count of that marker
 * type and records the marker under a unique name. Removing a custom marker returns the count.
 * Marker scales are divided by the MapDrag zoom, and a shared timestamp blocks panel actions
 * within 0.2 seconds of the panel's last close.
 */
using I2.Loc;
using Rewired;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using System;
using Sirenix.OdinInspector;

public class MapMarkers : SerializedMonoBehaviour, IPointerClickHandler
{

    /// <summary>
    /// Set in Awake; a later Awake overwrites it.
    /// </summary>
    public static MapMarkers instance;

    #region References & Variables

    [Space]
    [SerializeField] private Dictionary<string, GameObject> markerPrefabs = new Dictionary<string, GameObject>();

    /// <summary>
    /// Side length in map units given to each marker's sizeDelta; zoom compensation is applied
    /// separately through localScale.
    /// </summary>
    [SerializeField] private float markersScale = 14f;

    [SerializeField] private RectTransform objectiveMarker;
    [SerializeField] private ParticleSystem objectiveMarkerPS;

    [Space(20)]
    [SerializeField] private CustomMarkerDisplayData[] customMarkersQuantityDisplay;

    [SerializeField] private Transform playerMarker;
    [SerializeField] private Transform corpseMarker;
    [SerializeField] private Transform markersCarrier;
    /// <summary>
    /// Reference space for hit tests: pointer and cursor points are converted with
    /// InverseTransformPoint into this rect's local coordinates and then compared with marker
    /// localPosition.
    /// </summary>
    [SerializeField] private RectTransform graphicCarrier;
    [SerializeField] private Animator customMarkersPanel;
    [SerializeField] private GameObject customMarkersCarrier;

    [Space]
    [SerializeField] private GameObject aimModeCarrier;
    [SerializeField] private GameObject aimModeCarrierDisabled;

    [SerializeField] private GameObject aimMode_enabled;
    [SerializeField] private GameObject aimMode_disabled;

    [SerializeField] private GameObject aimMode_cursorCarrier;
    [SerializeField] private GameObject aimMode_targetInfoCarrier;

    [SerializeField] private GameObject aimMode_targetInfoText;
    [SerializeField] private Transform aimMode_cursor;

    [Space()]
    [SerializeField] private GameObject legendExpanded;
    [SerializeField] private GameObject legendCollapsed;

    [Space]
    [SerializeField] private RectTransform attractionLineRect;
    [SerializeField] private Image attractionLineImage;
    [SerializeField] private Animator attractionLineAnimator;
    [SerializeField] private ParticleSystem attractionHighlightParticle;
    [SerializeField] private ParticleSystem attractionExplosionParticle;
    [SerializeField] private ParticleSystem attractionSourceParticle;
    [SerializeField] private GameObject attractionSourceGraphic;
    /// <summary>
    /// Texture offset units per unscaled second for the line's scroll animation.
    /// </summary>
    [SerializeField] private float attractionLineScrollSpeed = 0.3f;
    /// <summary>
    /// A flag value of 1 shows the attraction source graphic on enable; HighlightSkyAttractionPoint
    /// sets it and HideSkyAttractionPoint clears it.
    /// </summary>
    [SerializeField] private GlobalSyncerFlag gsf_showAttractionLine;

    [Space]
    [SerializeField] private AreaNameText[] areaNameTexts;

    #endregion

    #region Accessors

    public Transform getPlayerMarkerTransform { get { return playerMarker; } }
    /// <summary>
    /// True while the highlight particle is more than one local unit from the raw sky attraction
    /// point; this is the loop condition of the move coroutine.
    /// </summary>
    public bool attractionHighlightIsTooFar
    {
        get
        {
            return Vector3.Distance(attractionHighlightParticle.transform.localPosition, MapHandler.instance.getSkyAttrationPointRaw) > 1;
        }
    }
    public bool getIsCustomMarkersPanelOpen { get { return isCustomMarkersPanelOpen; } }

    #endregion

    #region Variables

    /// <summary>
    /// Starts true so that the SetAttractionLineVisibility(false) call in OnEnable is not swallowed
    /// by that method's no-change early return.
    /// </summary>
    private bool attractionLineIsActive = true;

    private bool isAimModeActive = false;

    /// <summary>
    /// Rect transforms of every spawned marker, used for proximity hit tests; cleared and refilled
    /// on each UpdateMarkers call.
    /// </summary>
    private List<RectTransform> allMarkers = new List<RectTransform>();
    private bool isCustomMarkersPanelOpen = false;
    private Vector3 lastCustomMarkerClickPoint = Vector3.zero;
    /// <summary>
    /// Unscaled time of the last panel close. Submit, open and button handlers return early if less
    /// than 0.2 s has passed since then; because it starts at 0, they are also blocked during the
    /// first 0.2 s of unscaled time.
    /// </summary>
    private float customMarkerMenuToggleTime = 0f;

    /// <summary>
    /// Refreshed from SyncHandler.instance on each UpdateMarkers call. The create and remove
    /// methods write through it, so they rely on UpdateMarkers having run at least once.
    /// </summary>
    private SyncHandler.GeneralData generalData;

    #endregion

    #region Structs

    [Serializable]
    private struct AreaNameText
    {
        /// <summary>
        /// Localization term; the matching text object is shown only when this term is in the
        /// visited area list.
        /// </summary>
        [TermsPopup] public string areaTerm;
        public GameObject areaTextGameObject;
    }

    [Serializable]
    private struct CustomMarkerDisplayData
    {
        public string markerName;
        public Button markerButton;
        public TextMeshProUGUI markerQuantityText;
    }

    #endregion

    #region Native Methods

    /// <summary>
    /// Places the attraction source graphic at the raw sky point once, which requires
    /// MapHandler.instance to exist already.
    /// </summary>
    private void Awake()
    {
        instance = this;

        attractionSourceGraphic.transform.localPosition = MapHandler.instance.getSkyAttrationPointRaw;
        attractionSourceParticle.Play();
    }

    /// <summary>
    /// Resets the highlight visuals each time the map opens. The attraction line is hidden here and
    /// reappears only through SetAttractionLineVisibility(true).
    /// </summary>
    private void OnEnable()
    {
        attractionSourceGraphic.SetActive(gsf_showAttractionLine.GetFlagValue() == 1);
        attractionExplosionParticle.gameObject.SetActive(false);
        SetAttractionLineVisibility(false);

        MapDrag.instance.delegate_onZoomChange += OnMapZoomChange;

        objectiveMarker.gameObject.SetActive(false);

        // Refresh needs the player controller; if it does not exist yet, a coroutine polls each
        // frame and calls Refresh once it does.
        if (Character_CustomModule_PlayerController.instance == null)
            StartCoroutine(WaitForPlayerInstance());
        else
            Refresh();

        StartCoroutine(UpdateRoutine());
    }

    /// <summary>
    /// Polls until the player exists, draws once, then waits 0.1 s of real time so a zero time
    /// scale cannot stall it. After that it handles input and fully rebuilds the markers at the end
    /// of every frame while the component stays enabled.
    /// </summary>
    private IEnumerator UpdateRoutine()
    {
        while (Character_CustomModule_PlayerController.instance == null)
            yield return null;

        UpdateMarkers();

        yield return new WaitForSecondsRealtime(0.1f);

        while (true)
        {
            yield return new WaitForEndOfFrame();

            HandleInput();

            UpdateMarkers();
        }
    }

    private void Refresh()
    {
        UpdateMarkers();

        // Aim mode is offered only for controller input; with keyboard and mouse the disabled
        // carrier is shown and markers are placed by right-click instead.
        if (RewiredInputAdapter.isControllerConnected)
        {
            aimModeCarrier.SetActive(true);
            aimModeCarrierDisabled.SetActive(false);

            //Always start with aim mode disabled
            if(isAimModeActive)
                SetAimMode(false);
        }
        else
        {
            aimModeCarrier.SetActive(false);
            aimModeCarrierDisabled.SetActive(true);
        }

        // Reveals area names only for areas recorded as visited in the sync data.
        for (int i = 0; i < areaNameTexts.Length; i++)
            areaNameTexts[i].areaTextGameObject.SetActive(
                SyncHandler.getGeneralData.visitedAreaNameTerms.Contains(areaNameTexts[i].areaTerm));

        // Paired with the unsubscribes in OnDisable and OnDestroy.
        RewiredInputAdapter.delegate_OnInputTypeChange += ControllerInputChanged;
    }

    /// <summary>
    /// Closes the panel instantly and leaves aim mode, so the next enable starts from a neutral
    /// state, then removes the zoom handler that OnEnable added.
    /// </summary>
    private void OnDisable()
    {
        if (isCustomMarkersPanelOpen)
            CloseCustomMarkersPanel(true);

        if (isAimModeActive)
            SetAimMode(false);

        if (attractionHighlightParticle.gameObject.activeSelf)
            attractionHighlightParticle.gameObject.SetActive(false);

        MapDrag.instance.delegate_onZoomChange -= OnMapZoomChange;
        RewiredInputAdapter.delegate_OnInputTypeChange -= ControllerInputChanged;
    }

    private void OnDestroy()
    {
        RewiredInputAdapter.delegate_OnInputTypeChange -= ControllerInputChanged;
    }

    private IEnumerator WaitForPlayerInstance()
    {
        while (Character_CustomModule_PlayerController.instance == null)
        {
            yield return null;
        }

        Refresh();
    }

    /// <summary>
    /// When the input device changes while the map is open, the aim mode UI is swapped; switching
    /// to keyboard and mouse also exits aim mode so no hidden cursor stays active.
    /// </summary>
    private void ControllerInputChanged(RewiredInputAdapter.InputType newInputType)
    {
        //If switched to keyboard, disable all markers panels
        if (newInputType == RewiredInputAdapter.InputType.KeyboardMouse)
        {
            if (isAimModeActive)
                SetAimMode(false);

            aimModeCarrier.SetActive(false);
            aimModeCarrierDisabled.SetActive(true);
        }
        else
        {
            aimModeCarrier.SetActive(true);
            aimModeCarrierDisabled.SetActive(false);
        }
    }

    #endregion

    #region Controls

    /// <summary>
    /// Runs each frame from UpdateRoutine. Cancel and Inventory unwind one layer at a time: first
    /// the open panel, then aim mode, then the whole menu. With a controller, Submit enters aim
    /// mode, and inside aim mode it places or removes a marker at the cursor. Map closes the menu
    /// from any state.
    /// </summary>
    private void HandleInput()
    {
        if (RewiredInputAdapter.GetButtonDown("Info"))
            ToggleLegend();

        if (RewiredInputAdapter.getCurrentInputType == RewiredInputAdapter.InputType.KeyboardMouse)
        {
            if (RewiredInputAdapter.GetButtonDown("Cancel") || RewiredInputAdapter.GetButtonDown("Inventory"))
            {
                if (isCustomMarkersPanelOpen)
                    CloseCustomMarkersPanel();
                else if (isAimModeActive)
                    SetAimMode(false);
                else
                    GUI_ControlPanel.instance.CloseMenu();
            }
        }
        else
        {
            if (isAimModeActive)
            {
                // Submit is ignored while the panel is open, so a press that selects a panel
                // button does not also start a new placement.
                if (RewiredInputAdapter.GetButtonDown("Submit") && isCustomMarkersPanelOpen == false)
                    SubmitInAimMode();

                if (RewiredInputAdapter.GetButtonDown("Cancel") || RewiredInputAdapter.GetButtonDown("Inventory"))
                {
                    if (isCustomMarkersPanelOpen)
                        CloseCustomMarkersPanel();
                    else
                        SetAimMode(false);
                }
            }
            else
            {
                if (RewiredInputAdapter.GetButtonDown("Submit"))
                    SetAimMode(true);

                if (RewiredInputAdapter.GetButtonDown("Cancel") || RewiredInputAdapter.GetButtonDown("Inventory"))
                    GUI_ControlPanel.instance.CloseMenu();
            }
        }

        if (RewiredInputAdapter.GetButtonDown("Map"))
            GUI_ControlPanel.instance.CloseMenu();
    }

    /// <summary>
    /// Uses the same hit test as OnPointerClick: a marker within 10 / zoom local units of the
    /// cursor is passed to RemoveCustomMarker, e.g. at zoom 2 the radius is 5 units. The creation
    /// panel opens at the cursor point only if no marker is hit; a hit on a non-custom marker
    /// leaves it unchanged and still returns.
    /// </summary>
    private void SubmitInAimMode()
    {
        //Prevent immediate toggles
        if (Time.unscaledTime - customMarkerMenuToggleTime < 0.2f)
            return;

        foreach (RectTransform marker in allMarkers)
        {
            if (Vector2.Distance(marker.localPosition, graphicCarrier.InverseTransformPoint(aimMode_cursor.position))
                < 10 / MapDrag.instance.getZoomMultiplier)
            {
                RemoveCustomMarker(marker.name, marker.gameObject);
                return;
            }
        }

        DisplayMarkerCreationPanel(graphicCarrier.InverseTransformPoint(aimMode_cursor.position));
    }

    /// <summary>
    /// Shows the cursor and hides the target info on both entry and exit.
    /// </summary>
    private void SetAimMode(bool isActive)
    {
        isAimModeActive = isActive;
        aimMode_enabled.SetActive(isActive);
        aimMode_disabled.SetActive(!isActive);

        aimMode_cursorCarrier.SetActive(true);
        aimMode_targetInfoCarrier.SetActive(false);
    }

    /// <summary>
    /// The "Map Legend" global flag is 0 when expanded and 1 when collapsed; this flips it, and
    /// UpdateLegend applies the new state.
    /// </summary>
    public void ToggleLegend()
    {
        SyncHandler.SetGlobalFlagValue("Map Legend", SyncHandler.GetGlobalFlagValue("Map Legend") == 0 ? 1 : 0);

        UpdateLegend();
    }

    private void UpdateLegend()
    {
        legendExpanded.SetActive(SyncHandler.GetGlobalFlagValue("Map Legend") == 0);
        legendCollapsed.SetActive(SyncHandler.GetGlobalFlagValue("Map Legend") == 1);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Full redraw from sync data. Destroys every previously spawned marker and instantiates a
    /// fresh one for each entry in mapData_markers, so any change written to that dictionary
    /// appears on the next frame. Entries whose name matches no prefab key are skipped. Ends by
    /// reapplying zoom scaling and the legend state.
    /// </summary>
    private void UpdateMarkers()
    {
        // The player's world position is used directly as the marker's local position, so map
        // local units equal world units.
        playerMarker.localPosition = Character_CustomModule_PlayerController.playerCharacter.transform.position;

        if(attractionLineIsActive)
        {
            // Rotates the line toward the attraction point and sets its width to the distance, so
            // a line anchored at the player reaches the point.
            attractionLineRect.localEulerAngles = Vector3.forward * AngleBetweenVector2(playerMarker.localPosition, MapHandler.instance.getSkyAttrationPointRaw);
            attractionLineRect.sizeDelta = new Vector2(Vector3.Distance(playerMarker.localPosition, MapHandler.instance.getSkyAttrationPointRaw), attractionLineRect.sizeDelta.y);
            // C# % keeps the sign of the dividend, so the offset stays within (-1, 1). For
            // example, speed 0.3 at t = 5 gives 1.5 % -1 = 0.5, and the resulting offset is (-0.5,
            // 0).
            attractionLineImage.materialForRendering.SetTextureOffset("_MainTex", Vector2.left * (attractionLineScrollSpeed * Time.unscaledTime % -1));
        }

        if (SyncHandler.getGeneralData.deadVessel_isActive)
        {
            corpseMarker.gameObject.SetActive(true);
            corpseMarker.localPosition = SyncHandler.getGeneralData.deadVessel_point;
        }
        else
        {
            corpseMarker.gameObject.SetActive(false);
        }

        generalData = SyncHandler.instance.generalData;

        // Destroy removes the objects at the end of the frame, while the list is cleared
        // immediately.
        if (allMarkers.Count > 0)
        {
            foreach (RectTransform marker in allMarkers)
            {
                if (marker != null)
                    Destroy(marker.gameObject);
            }

            allMarkers.Clear();
        }

        foreach (var markerData in generalData.mapData_markers)
        {
            GameObject prefab = null;

            foreach (var markerPrefab in markerPrefabs)
            {
                // Substring match, so a generated name such as base name plus ticks still finds
                // its base prefab key.
                if (markerData.Key.Contains(markerPrefab.Key))
                {
                    prefab = markerPrefab.Value;
                    break;
                }
            }

            if (prefab == null)
                continue;


            GameObject temp = Instantiate(prefab, markersCarrier);
            temp.name = markerData.Key;
            var rect = temp.GetComponent<RectTransform>();
            // Only x and y come from the saved vector; z is zero.
            rect.localPosition = new Vector3(markerData.Value.x, markerData.Value.y);
            rect.sizeDelta = Vector2.one * markersScale;
            rect.localScale = Vector3.one / MapDrag.instance.getZoomMultiplier;

            allMarkers.Add(rect);
        }

        // The objective marker is only turned on here, never off; RemoveObjectiveMarker hides it.
        if (generalData.objectiveMarkerActive)
        {
            objectiveMarker.gameObject.SetActive(true);
            objectiveMarker.localPosition = new Vector3(generalData.objectiveMarkerLocation.x, generalData.objectiveMarkerLocation.y);
            objectiveMarker.sizeDelta = Vector2.one * markersScale;
            objectiveMarker.localScale = Vector3.one / MapDrag.instance.getZoomMultiplier;
        }

        OnMapZoomChange(MapDrag.instance.getZoomMultiplier);
        UpdateLegend();
    }
    /// <summary>
    /// Returns signed degrees from the +x axis to the vector from vec1 to vec2, in the range [-180,
    /// 180], with the sign taken from comparing y values. For example, from (0,0) to (0,-5) gives
    /// 90 * -1 = -90.
    /// </summary>
    private float AngleBetweenVector2(Vector2 vec1, Vector2 vec2)
    {
        Vector2 diference = vec2 - vec1;
        float sign = (vec2.y < vec1.y) ? -1.0f : 1.0f;
        return Vector2.Angle(Vector2.right, diference) * sign;
    }

    /// <summary>
    /// Right-click removes a custom marker under the pointer or opens the creation panel there,
    /// using the same 10 / zoom radius as SubmitInAimMode; left-click only closes an open panel.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if(eventData.button == PointerEventData.InputButton.Right)
        {
            foreach (RectTransform marker in allMarkers)
            {
                if (Vector2.Distance(marker.localPosition, graphicCarrier.InverseTransformPoint(eventData.position))
                    < 10 / MapDrag.instance.getZoomMultiplier)
                {
                    RemoveCustomMarker(marker.name, marker.gameObject);
                    return;
                }
            }

            DisplayMarkerCreationPanel(graphicCarrier.InverseTransformPoint(eventData.position));
        }
        else if(eventData.button == PointerEventData.InputButton.Left)
        {
            if(isCustomMarkersPanelOpen)
                CloseCustomMarkersPanel();
        }
    }

    /// <summary>
    /// Markers and the panel are divided by the zoom factor so they keep a steady on-screen size,
    /// e.g. zoom 4 gives a scale of 0.25. The attraction line is multiplied by the zoom instead.
    /// </summary>
    private void OnMapZoomChange(float newZoom)
    {
        playerMarker.localScale = Vector3.one / newZoom;
        objectiveMarker.localScale = Vector3.one / newZoom;
        attractionLineRect.localScale = Vector3.one * newZoom;
        customMarkersPanel.transform.localScale = Vector3.one / newZoom;

        foreach (RectTransform marker in allMarkers)
            marker.localScale = Vector3.one / newZoom;
    }

    /// <summary>
    /// Stores the point that CreateCustomMarker will use and restarts the panel's Enter animation
    /// from its beginning. Disables each marker type whose count is zero and shows the remaining
    /// counts. With a controller, a delayed selection is started for each enabled button.
    /// </summary>
    private void DisplayMarkerCreationPanel(Vector3 position)
    {
        //Prevent immediate toggles
        if(Time.unscaledTime - customMarkerMenuToggleTime < 0.2f)
            return;

        lastCustomMarkerClickPoint = position;
        customMarkersPanel.transform.localPosition = position;
        customMarkersPanel.Play("Enter", 0, 0f);
        isCustomMarkersPanelOpen = true;

        foreach (CustomMarkerDisplayData data in customMarkersQuantityDisplay)
        {
            data.markerButton.interactable = generalData.mapData_customMarkers[data.markerName] > 0;
            data.markerQuantityText.text = generalData.mapData_customMarkers[data.markerName] + "";

            if(data.markerButton.interactable && RewiredInputAdapter.getCurrentInputType != RewiredInputAdapter.InputType.KeyboardMouse)
                StartCoroutine(LateSelectMarker(data.markerButton.gameObject));
        }

        // Hides the aim cursor while the panel is open; CloseCustomMarkersPanel shows it again.
        if(isAimModeActive)
            aimMode_cursorCarrier.SetActive(false);

        GlobalParameters.instance.PlayUISep(GlobalParameters.UISepTypes.MapMarkerPanelOpen);
    }

    /// <summary>
    /// Uses a real-time delay so selection also happens when the time scale is zero.
    /// </summary>
    private IEnumerator LateSelectMarker(GameObject target)
    {
        yield return new WaitForSecondsRealtime(0.2f);

        EventSystem.current.SetSelectedGameObject(target);
    }

    /// <summary>
    /// UI button callback that shares the 0.2 s guard with the other panel actions.
    /// </summary>
    public void CustomMarkerButtonPressed(string markerName)
    {
        //Prevent immediate toggles
        if (Time.unscaledTime - customMarkerMenuToggleTime < 0.2f)
            return;

        CreateCustomMarker(markerName);
        CloseCustomMarkersPanel();
    }

    /// <summary>
    /// Spawns the marker at the stored panel point and records it in sync data under the base name
    /// plus the current tick count. The distinct name keeps the dictionary Add from colliding, and
    /// the later substring match still finds the prefab. Decrements that type's remaining count.
    /// markerName must be an exact prefab key.
    /// </summary>
    private void CreateCustomMarker(string markerName)
    {
        GameObject temp = Instantiate(markerPrefabs[markerName], markersCarrier);
        RectTransform rect = temp.GetComponent<RectTransform>();
        rect.localPosition = lastCustomMarkerClickPoint;
        rect.sizeDelta = Vector2.one * markersScale;
        rect.localScale = Vector3.one / MapDrag.instance.getZoomMultiplier;

        allMarkers.Add(rect);

        string generatedName = markerName + " " + System.DateTime.Now.Ticks;

        temp.name = generatedName;
        

        generalData.mapData_markers.Add(generatedName, (SyncHandler.SerializableVector2)lastCustomMarkerClickPoint);
        generalData.mapData_customMarkers[markerName]--;

        GlobalParameters.instance.PlayUISep(GlobalParameters.UISepTypes.MapMarkerCreate);
    }

    /// <summary>
    /// Only names containing "Custom Marker" can be removed; any other name returns without change.
    /// Finds the base type with the same substring match as UpdateMarkers, deletes the saved entry
    /// and gives the count back to that type.
    /// </summary>
    public void RemoveCustomMarker(string targetMarkerName, GameObject markerGameObject)
    {
        if (targetMarkerName.Contains("Custom Marker") == false)
            return;

        string targetMarkerBaseName = "";

        foreach (var markerPrefab in markerPrefabs)
        {
            if (targetMarkerName.Contains(markerPrefab.Key))
            {
                targetMarkerBaseName = markerPrefab.Key;
                break;
            }
        }

        generalData.mapData_markers.Remove(targetMarkerName);
        generalData.mapData_customMarkers[targetMarkerBaseName]++;
        Destroy(markerGameObject);

        GlobalParameters.instance.PlayUISep(GlobalParameters.UISepTypes.MapMarkerRemove);
    }

    /// <summary>
    /// Shows the marker at the given point with zoom-adjusted scale, plays its particle and stores
    /// it in sync data, so UpdateMarkers keeps restoring it.
    /// </summary>
    public void CreateObjectiveMarker(Vector3 position)
    {
        objectiveMarker.gameObject.SetActive(true);
        objectiveMarker.localPosition = position;
        objectiveMarker.sizeDelta = Vector2.one * markersScale;
        objectiveMarker.localScale = Vector3.one / MapDrag.instance.getZoomMultiplier;
        objectiveMarkerPS.Play();

        generalData.objectiveMarkerActive = true;
        generalData.objectiveMarkerLocation = (SyncHandler.SerializableVector2)position;
    }

    /// <summary>
    /// Returns early if the marker is already hidden; otherwise clears both the view and the saved
    /// flag. The stored location is kept.
    /// </summary>
    public void RemoveObjectiveMarker()
    {
        if (objectiveMarker.gameObject.activeSelf == false)
            return;

        objectiveMarker.gameObject.SetActive(false);

        generalData.objectiveMarkerActive = false;
    }

    /// <summary>
    /// Returns early when the panel is already closed, so repeated Cancel presses or OnDisable do
    /// not replay Exit or reset the timer. With instant set, the carrier is deactivated directly
    /// instead of waiting for the animation. Records the close time for the 0.2 s guards and
    /// restores the aim cursor.
    /// </summary>
    public void CloseCustomMarkersPanel(bool instant = false)
    {
        //Prevent multiple calls
        if (isCustomMarkersPanelOpen == false)
            return;

        isCustomMarkersPanelOpen = false;
        customMarkersPanel.Play("Exit");

        if (instant)
            customMarkersCarrier.gameObject.SetActive(false);

        customMarkerMenuToggleTime = Time.unscaledTime;

        if (isAimModeActive)
            aimMode_cursorCarrier.SetActive(true);

        GlobalParameters.instance.PlayUISep(GlobalParameters.UISepTypes.MapMarkerPanelClose);
    }

    /// <summary>
    /// Does nothing when the requested state already holds; the fade-in plays only when showing the
    /// line.
    /// </summary>
    public void SetAttractionLineVisibility(bool isActive)
    {
        if (isActive == attractionLineIsActive)
            return;

        attractionLineRect.gameObject.SetActive(isActive);
        attractionLineIsActive = isActive;

        if (isActive)
            attractionLineAnimator.Play("Fade In");
    }

    /// <summary>
    /// Persists the flag that shows the attraction source on later opens, starts the highlight at
    /// the player marker and plays an explosion at the source position.
    /// MoveAttractionHighlightToAttractionSource can then fly the highlight to the source.
    /// </summary>
    public void HighlightSkyAttractionPoint()
    {
        gsf_showAttractionLine.SetFlagValue(1);

        attractionHighlightParticle.transform.localPosition = playerMarker.localPosition;
        attractionHighlightParticle.gameObject.SetActive(true);
        attractionHighlightParticle.Play();

        attractionExplosionParticle.gameObject.SetActive(true);
        attractionExplosionParticle.transform.localPosition = attractionSourceParticle.transform.localPosition;
        attractionExplosionParticle.Play();

        attractionSourceGraphic.SetActive(true);
        attractionSourceParticle.Play();
    }

    public void HideSkyAttractionPoint()
    {
        attractionSourceGraphic.SetActive(false);
        attractionExplosionParticle.gameObject.SetActive(false);
        attractionHighlightParticle.gameObject.SetActive(false);

        gsf_showAttractionLine.SetFlagValue(0);
    }

    public void MoveAttractionHighlightToAttractionSource()
    {
        StartCoroutine(MoveAttractionHighlightToAttractionSourceHandler());
    }

    /// <summary>
    /// Each frame, ramps an acceleration factor from 0 to 1 at MapDrag's scripted acceleration
    /// rate. It then moves the highlight with a linear step plus a proportional Lerp toward the
    /// target, so it speeds up as it leaves and closes in at the end. Emission stops within 900
    /// units, and the loop ends within 1 unit. The target is captured once at the start, while the
    /// loop condition reads the point live.
    /// </summary>
    private IEnumerator MoveAttractionHighlightToAttractionSourceHandler()
    {
        Vector3 targetPoint = MapHandler.instance.getSkyAttrationPointRaw;
        float accelerationValue = 0;

        while (attractionHighlightIsTooFar)
        {
            if (accelerationValue < 1)
                accelerationValue = Mathf.MoveTowards(accelerationValue, 1, MapDrag.instance.getScriptedMovementAcceleration * Time.unscaledDeltaTime);

            attractionHighlightParticle.transform.localPosition = Vector3.MoveTowards(attractionHighlightParticle.transform.localPosition, targetPoint,
                MapDrag.instance.getScriptedMovementSpeed * 0.6f * accelerationValue * Time.unscaledDeltaTime);

            attractionHighlightParticle.transform.localPosition = Vector3.Lerp(attractionHighlightParticle.transform.localPosition, targetPoint,
                MapDrag.instance.getScriptedMovementSpeed * 0.00056f * accelerationValue * Time.unscaledDeltaTime);

            if (attractionHighlightParticle.isPlaying && Vector3.Distance(attractionHighlightParticle.transform.localPosition, MapHandler.instance.getSkyAttrationPointRaw) < 900)
                attractionHighlightParticle.Stop();

            yield return null;
        }

        attractionHighlightParticle.Stop();
    }

    #endregion

}
