/*
 * Tracks which darkening slices of the world map are uncovered. Awake gathers every child named
 * "Map Darken" into parallel lists that share one index: rect, image, revealed, future-reveal and
 * can-reveal. It also builds named reveal groups from the serialized carriers. LateStart loads the
 * saved flags through SetMapRevealData, which sets isReady. After that the update loop samples
 * player positions, and these are thinned and tested against each slice's rectangle when the game
 * pauses or before saving. A slice is uncovered only if its can-reveal flag is set; otherwise it
 * is marked for the future and uncovered when EnableMapReveal unlocks its group.
 */
using I2.Loc;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapHandler : SerializedMonoBehaviour
{
    public static MapHandler instance;

    /// <summary>
    /// Editable through the serialized dictionary support; keys are the group names passed to
    /// EnableMapReveal.
    /// </summary>
    [SerializeField] private Dictionary<string, Transform> revealGroupsCarriers = new Dictionary<string, Transform>();
    private Dictionary<string, List<RectTransform>> revealGroups = new Dictionary<string, List<RectTransform>>();

    public int getRevealGroupsCarriersCount => revealGroupsCarriers.Keys.Count;

    [SerializeField] private Transform worldMapTransform;
    [Space(20)]
    [SerializeField] private float worldToMapMultiplier = 0.0385f;

    public float getWorldToMapMultiplier => worldToMapMultiplier;

    /// <summary>
    /// Used both as the minimum move between samples and as the merge radius in
    /// ProcessRecordedPositions.
    /// </summary>
    [SerializeField, Tooltip("How far in between player position points can be calculated? Increase the value for better performance but less revealing precision.")] private float distanceFilter = 5f;
    /// <summary>
    /// Seconds between position samples.
    /// </summary>
    [SerializeField] private float timeFilter = 2f;

    [SerializeField] private MapDrag mapDragHandler;

    /// <summary>
    /// These five lists are parallel: index i in each refers to the same slice.
    /// </summary>
    private List<RectTransform> mapSlices_rect = new List<RectTransform>();
    private List<Image> mapSlices_image = new List<Image>();
    private List<bool> mapRevealData = new List<bool>();
    private List<bool> futureRevealData = new List<bool>();
    private List<bool> canRevealData = new List<bool>();

    private List<Vector3> recordedPlayerPositions = new List<Vector3>();

    [SerializeField] private Transform skyAttractionPointTransform;
    /// <summary>
    /// Sky point with X and Y negated, matching the map position convention in MapDrag.
    /// </summary>
    private Vector3 skyAttractionPointFixed;
    private float nextRevealCheckTime = 0;

    public Vector3 getSkyAttrationPointRaw => skyAttractionPointTransform.position;
    public Vector3 getSkyAttrationPointFixed => skyAttractionPointFixed;

    public List<bool> getMapRevealData => mapRevealData;
    public List<bool> getFutureRevealData => futureRevealData;
    public List<bool> getCanRevealData => canRevealData;


    private void UpdateWorldMapScale()
    {
        worldMapTransform.localScale = Vector3.one * worldToMapMultiplier;
    }
    private void Awake()
    {
        instance = this;

        // true includes inactive children, so hidden slices are still registered.
        Transform[] childMapPieceTransforms = worldMapTransform.GetComponentsInChildren<Transform>(true);
        List<RectTransform> revealPartsRectList = new List<RectTransform>();
        
        foreach (KeyValuePair<string, Transform> kvpair in revealGroupsCarriers)
        {
            // Starts from every active RectTransform under the carrier, including the carrier
            // itself; later code only checks membership.
            revealPartsRectList = new List<RectTransform>(kvpair.Value.GetComponentsInChildren<RectTransform>());
            
            foreach (RectTransform rTransform in kvpair.Value.GetComponentsInChildren<RectTransform>())
            {
                if (rTransform.name.Contains("Map Darken"))
                {
                    revealPartsRectList.Add(rTransform);
                }
            }

            revealGroups.Add(kvpair.Key,
                new List<RectTransform>(revealPartsRectList)
                );
        }

        int pieceCounter = 0;
        // pieceCounter tracks the index just added, so every slice starts darkened and unrevealed.
        for (int i = 0; i < childMapPieceTransforms.Length; i++)
        {
            if (childMapPieceTransforms[i].name.Contains("Map Darken"))
            {
                mapSlices_rect.Add(childMapPieceTransforms[i].GetComponent<RectTransform>());
                mapSlices_image.Add(childMapPieceTransforms[i].GetComponentInChildren<Image>());
                mapSlices_image[pieceCounter].enabled = true;
                mapRevealData.Add(false);
                futureRevealData.Add(false);
                canRevealData.Add(false);

                pieceCounter++;
            }
        }

        // The coroutine is hosted on GameHandler's component, not on this object.
        GameHandler.instance.StartCoroutine(LateStart());
    }
    /// <summary>
    /// Invoked with the group name after EnableMapReveal unlocks a group.
    /// </summary>
    [HideInInspector] public Delegate_String delegate_onEnableMapReveal;
    private void Start()
    {
        // The player character must exist by Start, since later sampling reads this cached
        // transform.
        playerTransform = Character_CustomModule_PlayerController.playerCharacter.transform;
        skyAttractionPointFixed = new Vector3(skyAttractionPointTransform.position.x, skyAttractionPointTransform.position.y) * -1f;
        // The first position sample is taken no sooner than 2 seconds after Start.
        nextRevealCheckTime = Time.time + 2;

        // Pausing and the pre-save hook both flush the recorded positions into reveals.
        GUI_ControlPanel.instance.delegate_onGamePause += OnGamePause;
        PlayerData.instance.delegate_onPreSave += OnGameSave;
    }
    private void OnDestroy()
    {
        GUI_ControlPanel.instance.delegate_onGamePause -= OnGamePause;
        PlayerData.instance.delegate_onPreSave -= OnGameSave;
    }
    private IEnumerator LateStart()
    {
        yield return new WaitForEndOfFrame();
        var mapData = SyncHandler.getGeneralData;
        SetMapRevealData(mapData.mapData_revealedPieces, mapData.mapData_futureRevealPieces, mapData.mapData_canRevealPieces);
    }
    private void OnEnable()
    {
        StartCoroutine(UpdateRoutine());
    }

    private IEnumerator UpdateRoutine()
    {
        while (true)
        {
            yield return new WaitForEndOfFrame();
            // Nothing is sampled before saved data is applied or while the level is moving the
            // player to a new position.
            if (isReady)
            {
                if (LevelManager.instance.getIsMovingToNewPosition) continue;
                RecordPlayerPositions();
            }
        }
    }

    private void OnGamePause(bool isPause)
    {
        if (isPause) ProcessRecordedPositions();
    }
    private void OnGameSave()
    {
        ProcessRecordedPositions();
    }


    private Transform playerTransform;
    private Vector3 lastCheckedPosition;
    private void RecordPlayerPositions()
    {
        if (Time.time < nextRevealCheckTime) return;

        // The timer advances even when the distance check below rejects the sample.
        nextRevealCheckTime = Time.time + timeFilter;

        // E.g. timeFilter 2 and distanceFilter 5: a position is taken every 2 s, and kept only if
        // it is at least 5 units from the last kept one.
        if (Vector3.Distance(playerTransform.position, lastCheckedPosition) < distanceFilter) return;

        lastCheckedPosition = playerTransform.position;

        recordedPlayerPositions.Add(lastCheckedPosition);
    }
    private void ProcessRecordedPositions()
    {
        // Thins the list by removing later points closer than distanceFilter to point i, reducing
        // the rectangle tests below.
        for (int i = 0; i < recordedPlayerPositions.Count; i++)
        {
            if (i + 1 < recordedPlayerPositions.Count)
            {
                for (int j = i + 1; j < recordedPlayerPositions.Count; j++)
                {
                    if (Vector3.Distance(recordedPlayerPositions[i], recordedPlayerPositions[j]) < distanceFilter)
                    {
                        recordedPlayerPositions.RemoveAt(j);
                    }
                }
            }
        }

        for (int i = 0; i < recordedPlayerPositions.Count; i++)
        {
            RevealIfInPoint(recordedPlayerPositions[i]);
        }

        recordedPlayerPositions.Clear();
    }

    private bool isReady;
    private Vector2 rectPoint, rectScale;
    private Rect checkRect;
    /// <summary>
    /// Treats the slice's local position plus its parent's, scaled, as the lower-left corner. E.g.
    /// (100,200) times 0.0385 gives (3.85,7.7), and width 260 scaled is 10.01. Rect.Contains uses
    /// only X and Y.
    /// </summary>
    private void RevealIfInPoint(Vector3 point)
    {
        for (int i = 0; i < mapSlices_rect.Count; i++)
        {
            // Skips slices already revealed and slices tagged to opt out of position-based reveal.
            if (!mapRevealData[i] && !mapSlices_rect[i].CompareTag("Dont Auto Reveal"))
            {
                rectPoint = (mapSlices_rect[i].transform.localPosition + mapSlices_rect[i].transform.parent.localPosition) * worldToMapMultiplier;
                rectScale = new Vector2(mapSlices_rect[i].rect.width, mapSlices_rect[i].rect.height) * worldToMapMultiplier;
                checkRect = new Rect(rectPoint.x, rectPoint.y, rectScale.x, rectScale.y);

                if (checkRect.Contains(point)) RevealMapPiece(i, true); 
            }
        }
    }
    /// <summary>
    /// Matches slices by exact name and stops once as many matches as names are found.
    /// </summary>
    public void RevealMapPieces(string[] pieceNames)
    {
        int goalQuantity = 0;
        for (int j = 0; j < mapSlices_rect.Count; j++)
        {
            for (int i = 0; i < pieceNames.Length; i++)
            {
                if (mapSlices_rect[j].name == pieceNames[i])
                {
                    RevealMapPiece(j, true);

                    goalQuantity++;
                    if (goalQuantity == pieceNames.Length) return;
                }
            }
        }
    }
    /// <summary>
    /// If the slice is not yet allowed, the request is stored as a future reveal and the slice
    /// stays dark. Passing false darkens it again.
    /// </summary>
    private void RevealMapPiece(int atIndex, bool toReveal)
    {
        if (toReveal && !canRevealData[atIndex])
        {
            futureRevealData[atIndex] = true;
            toReveal = false;
        }

        mapSlices_image[atIndex].enabled = !toReveal;
        mapRevealData[atIndex] = toReveal;
    }
    public void SetMapRevealData(List<bool> mapRevealed, List<bool> futureReveal, List<bool> canReveal)
    {
        // An empty save reapplies the current lists.
        if (mapRevealed.Count == 0)
        {
            mapRevealed = mapRevealData;
            futureReveal = futureRevealData;
            canReveal = canRevealData;
        }
        
        // Bounded by the shorter of the saved and current lists. futureReveal and canReveal are
        // indexed by the same i, so they must be at least as long as mapRevealed.
        for (int i = 0; i < mapRevealed.Count && i < mapRevealData.Count; i++)
        {
            mapRevealData[i] = mapRevealed[i];
            futureRevealData[i] = futureReveal[i];
            // canReveal is set before RevealMapPiece, so a saved reveal on a still-locked slice
            // becomes a future reveal.
            canRevealData[i] = canReveal[i];
            RevealMapPiece(i, mapRevealData[i]);
        }

        isReady = true;
    }
    public void EnableMapReveal(string revealGroup, bool doReveal = true)
    {
        if (!revealGroups.ContainsKey(revealGroup))
        {
            Debug.LogError("You have tried to reveal a non existing Reveal Group named " + revealGroup);
            return;
        }

        // Each group can be activated only once; the activation is recorded in the saved general
        // data.
        if (SyncHandler.getGeneralData.beaconsActivated.Contains(revealGroup)) return;

        SyncHandler.getGeneralData.beaconsActivated.Add(revealGroup);

        for (int i = 0; i < mapSlices_rect.Count; i++)
        {
            if (revealGroups[revealGroup].Contains(mapSlices_rect[i]))
            {
                canRevealData[i] = true;
                
                // With doReveal false, only slices already marked for a future reveal are
                // uncovered.
                if (doReveal || futureRevealData[i] == true) RevealMapPiece(i, true);
            }
        }

        delegate_onEnableMapReveal?.Invoke(revealGroup);
    }
    /// <summary>
    /// Counts revealed slices plus every slice named with "Area Name" and truncates the percentage,
    /// e.g. 2 of 3 gives 66.
    /// </summary>
    public int GetMapRevealProgress()
    {
        int segmentsTotal = 0;
        for (int i = 0; i < mapSlices_rect.Count; i++)
        {
            if (getMapRevealData[i] || (!getMapRevealData[i] && mapSlices_rect[i].name.Contains("Area Name")))
            {
                segmentsTotal++;
            }
        }

        return (int)((segmentsTotal / (float)mapRevealData.Count) * 100);
    }
}
