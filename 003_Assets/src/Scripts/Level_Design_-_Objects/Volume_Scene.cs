/*
 * Tracks whether the player stands inside this 2D box and reports that to LevelManager as the
 * engagement of one named scene. Checks are spread over frames: each volume tests the player's
 * position once per cycle of TotalSceneVolumes frames, in its own slot. Entering registers the
 * scene at once; leaving starts a coroutine that unregisters it only after a grace period, and a
 * re-entry during that period cancels it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Volume_Scene : MonoBehaviour
{
    public string getSceneName {
        get {
            return sceneName;
        }
    }
    [SerializeField] private string sceneName = "undefined";

    public string getScenePath {
        get {
            return scenePath;
        }
    }
    [SerializeField] private string scenePath = "SceneFolder/";

    public Color getVolumeColor {
        get {
            return volumeColor;
        }
    }
    [SerializeField] private Color volumeColor = Color.black;

    MeshRenderer logoRenderer;
    BoxCollider2D boxCollider;

    /// <summary>
    /// Count of live instances; Awake uses it to give each new volume the next frame slot.
    /// </summary>
    static int TotalSceneVolumes;
    int checkAtFrame;
    int frameCount;

    private void Awake() {
        TotalSceneVolumes++;
        checkAtFrame = TotalSceneVolumes;
    }

    private void OnDestroy() {
        TotalSceneVolumes--;
    }

    void Start() {
        boxCollider = GetComponent<BoxCollider2D>();
    }

    Transform playerTransform;
    CharacterMovementHandler playerMovementHandler;
    void Update() {
        if (playerTransform == null) {
            if (Character_CustomModule_PlayerController.playerCharacter != null) {
                playerTransform = Character_CustomModule_PlayerController.playerCharacter.transform;
                playerMovementHandler = Character_CustomModule_PlayerController.playerCharacter.getMovementHandler;
            }
            else {
                return;
            }
        }

        // Checks pause while the level is moving the player, and the frame counter does not
        // advance meanwhile.
        if (LevelManager.instance.getIsMovingToNewPosition) {
            return;
        }

        frameCount += 1;
        // E.g. with three volumes holding slots 1, 2 and 3, frameCount runs 1 to 3 and each volume
        // checks on its own frame before the counter resets.
        if (frameCount == checkAtFrame) {
            // The cast sets z to zero, so only the player's X/Y position is tested.
            if (boxCollider.bounds.Contains((Vector2)playerTransform.position)) {
                PlayerEnteredVolume();
            }
            else {
                PlayerExitedVolume();
            }
        }

        if(frameCount >= TotalSceneVolumes) {
            frameCount = 0;
            // When volumes are destroyed, slots above the new total are pulled down to it; with a
            // total of 2, slot 3 becomes 2 and may then share a frame with another volume.
            checkAtFrame = Mathf.Min(checkAtFrame, TotalSceneVolumes);
        }
    }

    bool isPlayerIn;
    Coroutine exitingVolumeCoroutine = null;

    void PlayerEnteredVolume() {
        // Any pending unload is cancelled first, even if the player was already marked in.
        if (exitingVolumeCoroutine != null) {
            StopCoroutine(exitingVolumeCoroutine);
            exitingVolumeCoroutine = null;
        }

        if (isPlayerIn) {
            return;
        }

        // A dead player does not engage a scene.
        if (!Character_CustomModule_PlayerController.playerCharacter.getIsAlive) {
            return;
        }

        isPlayerIn = true;

        LevelManager.instance.AddEngagedScene(sceneName);
    }

    void PlayerExitedVolume() {
        // Only one unload countdown runs at a time.
        if (!isPlayerIn || exitingVolumeCoroutine != null) {
            return;
        }

        // just in case
        if (exitingVolumeCoroutine != null) {
            StopCoroutine(exitingVolumeCoroutine);
            exitingVolumeCoroutine = null;
        }

        if (Application.isEditor) {
            exitingVolumeCoroutine = StartCoroutine(WatchPlayer_UnloadScene());
        }
        else {
            exitingVolumeCoroutine = StartCoroutine(WatchPlayer_UnloadScene());
        }
    }

    /// <summary>
    /// Unregisters at once, without the grace period, and cancels any pending countdown.
    /// </summary>
    private void OnReloadLevel() {
        if (isPlayerIn) {
            isPlayerIn = false;

            if (exitingVolumeCoroutine != null) {
                StopCoroutine(exitingVolumeCoroutine);
                exitingVolumeCoroutine = null;
            }

            LevelManager.instance.RemoveEngagedScene(sceneName);
        }
    }

    /// <summary>
    /// Sets the flag without registering the scene, so a later exit check still starts the unload
    /// countdown.
    /// </summary>
    public void MarkAsPlayerIn() {
        isPlayerIn = true;
    }

    IEnumerator WatchPlayer_UnloadScene() {
        float unloadStartTime = Time.time;
        // The grace period is 1 second in the editor and 5 seconds in builds.
        float waitTime = (Application.isEditor) ? 1f : 5f;
        while (true) {
            // Outside the editor the countdown restarts each frame the player stands on ground
            // belonging to a scene named like this volume's sceneName.
            if (!Application.isEditor && playerMovementHandler.getFlag_currentGroundTransform != null) {
                if (playerMovementHandler.getFlag_currentGroundTransform.gameObject.scene.name == sceneName) {
                    // restart the counter
                    unloadStartTime = Time.time;
                }
            }

            if (Time.time - unloadStartTime > waitTime) {
                // removes relevance and, if is the one with less relevance, flag asleep.
                isPlayerIn = false;
                LevelManager.instance.RemoveEngagedScene(sceneName);
                exitingVolumeCoroutine = null;
                yield break;
            }

            yield return null;
        }
    }
}
