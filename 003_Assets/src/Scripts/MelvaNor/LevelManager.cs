/*
 * Streams game areas in and out as additively loaded Unity scenes and moves the player between
 * positions without falling through unloaded ground. Scenes are "engaged" by name; each one then
 * goes through the loading, ready and unloading lists, and each step is driven by a coroutine that
 * waits on the others' lists before acting. A teleport or restore sets isMovingToNewPosition,
 * which blocks new teleports and holds back pending unloads. It then unloads every engaged scene
 * and engages the scenes whose volumes contain the target point. It waits for them and only then
 * drops the player onto the ground and gives back control. Unloading scenes are saved through
 * SyncHandler first.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;

public class LevelManager : MonoBehaviour
{
    /// <summary>
    /// Static gate checked by AddEngagedScene. OnDestroy and every teleport set it back to true, so
    /// a false value does not outlive the current instance or the next teleport.
    /// </summary>
    public static bool enableFunctionality = true;

    public static LevelManager instance;

    private List<string> engagedScenes = new List<string>();
    private List<string> encounterScenes = new List<string>();
    private List<string> unloadingScenes = new List<string>();

    private List<string> loadedDataOnScenes = new List<string>();

    private List<string> readyScenes = new List<string>();

    private List<string> alwaysLoadedScenes = new List<string>();

    /// <summary>
    /// Starts true so that teleports and scene unloads requested before Start are held back until
    /// Start clears it and runs the first teleport.
    /// </summary>
    private bool isMovingToNewPosition = true, isRestoring = false;
    private bool debug_dontLoadScenes = false;

    [SerializeField]
    private GameObject vesselDeathMessage;
    [Space]
    [SerializeField]
    private int firstLoadCheckpoint;
    [SerializeField]
    private Transform gameStartingPoint, noCheckpointPoint, postPerformerSpawnPoint;

    private List<string> loadingScenes = new List<string>();

    public OnStartLoadingLevel onStartLoadingLevel;
    public delegate void OnStartLoadingLevel(string levelName);
    public OnFinishLoadingLevel onFinishLoadingLevel;
    public delegate void OnFinishLoadingLevel(string levelName);
    public OnReloadGame onReloadGame;
    public delegate void OnReloadGame();


    [SerializeField]
    private bool testIntro = false;

    public int getFirstCheckpointId
    {
        get { return firstLoadCheckpoint; }
    }

    public Transform getGameStartingPoint
    {
        get { return gameStartingPoint; }
    }

    public List<string> getEngagedScenes
    {
        get { return engagedScenes; }
    }

    public bool isInEncounter
    {
        get
        {
            return encounterScenes.Count > 0;
        }
    }

    public bool IsSceneEncountered(string sceneName)
    {
        if (encounterScenes.Count == 0) { return false; }

        return encounterScenes.Contains(sceneName);
    }

    public static List<string> getReadyScenes
    {
        get { return instance.readyScenes; }
    }

    /// <summary>
    /// Counts the engaged scenes also present in readyScenes. For example, engaged {A, B} with only
    /// A ready gives 1 ≠ 2, so false. With nothing engaged, 0 == 0 gives true.
    /// </summary>
    public bool allScenesReady
    {
        get
        {
            int count = 0;
            foreach(string s in engagedScenes)
            {
                if (readyScenes.Contains(s)) { count++; }
            }

            return (count == engagedScenes.Count);
        }
    }

    public List<string> getAlwaysLoadedScenes
    {
        get { return alwaysLoadedScenes; }
    }

    public bool getIsMovingToNewPosition
    {
        get { return isMovingToNewPosition; }
    }

    public bool getIsRestoring
    {
        get { return isRestoring; }
    }

    public bool getDebug_dontLoadScenes
    {
        get { return debug_dontLoadScenes; }
    }

    private double lastMoveTime = 0;
    public double getLastMoveTime
    {
        get { return lastMoveTime; }
    }
    /// <summary>
    /// Sets the singleton and makes the scene named "Game" the active one, whichever scene happened
    /// to start first.
    /// </summary>
    private void Awake()
    {
        instance = this;

        if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Game")
        { UnityEngine.SceneManagement.SceneManager.SetActiveScene(UnityEngine.SceneManagement.SceneManager.GetSceneByName("Game"));  }
    }

    private void Start()
    {
        isMovingToNewPosition = false;
        // Initial spawn at the saved player position, with an instant fade and intro id 0. The
        // handler turns the 0 into -1 unless the player ends up at gameStartingPoint.
        TeleportPlayerToPosition(SyncHandler.getGeneralData.playerPosition, false, true, true, false, 0);
    }

    private void OnDestroy()
    {
        enableFunctionality = true;
    }

    /// <summary>
    /// Duplicate names are ignored. With debug_dontLoadScenes set, the name is only recorded and no
    /// load starts.
    /// </summary>
    public void AddEngagedScene(string sceneName)
    {
        if (!enableFunctionality || engagedScenes.Contains(sceneName)) { return; }

        engagedScenes.Add(sceneName);

        if (debug_dontLoadScenes) { return; }

        SyncHandler.instance.RegisterNewScene(sceneName);

        StartCoroutine(StreamLevel(sceneName));
    }

    /// <summary>
    /// Scenes in alwaysLoadedScenes stay engaged. The optional carrier is re-activated just before
    /// the scene is saved and unloaded.
    /// </summary>
    public void RemoveEngagedScene(string sceneName, GameObject sceneCarrier = null)
    {
        if (!engagedScenes.Contains(sceneName)) { return; }

        if (alwaysLoadedScenes.Contains(sceneName)) { return; }

        engagedScenes.Remove(sceneName);

        if (debug_dontLoadScenes) { return; }

        if (!alwaysLoadedScenes.Contains(sceneName))
        { StartCoroutine(ProperSceneUnload(sceneName, sceneCarrier)); }
    }

    public void SetEncounterScenes()
    {
        SetEncounterScenes(new List<string>());
    }

    /// <summary>
    /// An empty list is filled with the currently engaged scenes. The list object itself is then
    /// kept as the encounter set, so the caller's list is the one that changes later.
    /// </summary>
    public void SetEncounterScenes(List<string> scenes)
    {
        if (scenes.Count == 0) { scenes.AddRange(engagedScenes); }

        encounterScenes = scenes;
    }

    public void ClearEncounterScenes(bool clearBossEngagement = true)
    {
        encounterScenes.Clear();

        if (clearBossEngagement && SyncHandler.getGeneralData.engagedWithBoss) { SyncHandler.getGeneralData.engagedWithBoss = false; }
    }

    /// <summary>
    /// Waits until the scene has finished loading and no teleport is running, so a scene is never
    /// unloaded mid-load or while a move clears scenes itself. If the scene was re-engaged during
    /// the wait, the unload is dropped. A second unload of the same scene also stops here.
    /// </summary>
    IEnumerator ProperSceneUnload(string sceneName, GameObject sceneCarrier = null)
    {
        while (!readyScenes.Contains(sceneName) || isMovingToNewPosition) { yield return null; }
        if (loadingScenes.Contains(sceneName))
        {
            while (!SyncHandler.syncedList.Contains(sceneName))
            { yield return null; }
        }

        if (engagedScenes.Contains(sceneName))
        { unloadingScenes.Remove(sceneName); yield break; }

        if (unloadingScenes.Contains(sceneName)) { yield break; }

        unloadingScenes.Add(sceneName);

        if(sceneCarrier != null)
        { sceneCarrier.gameObject.SetActive(true); }
        // One frame after activating the carrier, so its objects are live when the scene is saved.
        yield return null;

        // A save failure is only logged, so the scene still gets unloaded and its bookkeeping
        // cleared.
        try
        { SyncHandler.instance.Save(sceneName); }
        catch(System.Exception e)
        { Debug.LogError("Exception when trying to save an unloading scene: " + e.Message); }

        AsyncOperation operation = SceneManager.UnloadSceneAsync(SceneManager.GetSceneByName(sceneName));

        // Waits at most 5 seconds of unscaled time. The lists are cleared after that even if the
        // unload has not finished.
        float sceneUnloadWaitTime = 5f;
        while(sceneUnloadWaitTime > 0 && !operation.isDone)
        {
            sceneUnloadWaitTime -= Time.unscaledDeltaTime;

            if(sceneUnloadWaitTime <= 0)
            { break; }

            yield return null;
        }


        readyScenes.Remove(sceneName);
        unloadingScenes.Remove(sceneName);
        SyncHandler.syncedList.Remove(sceneName);
    }

    /// <summary>
    /// The opening while acts as an if: a scene already ready and engaged needs no load. The
    /// coroutine then waits for any unload of the same scene to finish, and skips the load if
    /// another coroutine is already loading it.
    /// </summary>
    IEnumerator StreamLevel(string sceneName)
    {
        while(readyScenes.Contains(sceneName) && engagedScenes.Contains(sceneName))
        { yield break; }

        while (unloadingScenes.Contains(sceneName)) { yield return null; }

        if (loadingScenes.Contains(sceneName)) { yield break; }

        loadingScenes.Add(sceneName);

        if(onStartLoadingLevel != null) { onStartLoadingLevel(sceneName); }

        

        AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        while (!operation.isDone) { yield return null; }
        // One extra frame after the load completes before the scene counts as ready.
        yield return null;
        readyScenes.Add(sceneName);
        loadingScenes.Remove(sceneName);
        // The scene may have been disengaged during the load. In that case it is unloaded straight
        // away instead of being announced. Otherwise two more frames pass before it joins
        // syncedList and onFinishLoadingLevel fires.
        if (engagedScenes.Contains(sceneName))
        {
            yield return null;
            yield return null;

            SyncHandler.syncedList.Add(sceneName);

            if (onFinishLoadingLevel != null) { onFinishLoadingLevel(sceneName); }
        }
        else { StartCoroutine(ProperSceneUnload(sceneName)); }

    }

    /// <summary>
    /// Checkpoint id 0 uses noCheckpointPoint and the special id -1337 uses
    /// postPerformerSpawnPoint. Any other id uses the stored checkpoint position.
    /// </summary>
    public void LoadLastCheckpoint()
    {
        alwaysLoadedScenes.Clear();
        Vector3 goalPos = Vector3.zero;

        if(SyncHandler.getGeneralData.currentCheckpoint_id == 0) { goalPos = noCheckpointPoint.position; }
        else if(SyncHandler.getGeneralData.currentCheckpoint_id == -1337)
        { goalPos = postPerformerSpawnPoint.position; }
        else { goalPos = SyncHandler.getGeneralData.currentCheckpoint_position; }

        TeleportPlayerToPosition(goalPos, true, false, false);
    }

    /// <summary>
    /// Ignored while another move or restore is running. Clearing alwaysLoadedScenes lets the
    /// handler unload every engaged scene.
    /// </summary>
    public void TeleportPlayerToPosition(Vector3 position, bool movingToCheckpoint = false, bool instantFadeOut = false, bool waitForInput = true, bool debug_deleteData = false, int playingSpecialIntro = -1)
    {
        if (isMovingToNewPosition) { return; }

        alwaysLoadedScenes.Clear();

        debug_dontLoadScenes = false;

        StartCoroutine(TeleportPlayerToPositionHandler(position,movingToCheckpoint,instantFadeOut,waitForInput, debug_deleteData,playingSpecialIntro));
    }

    IEnumerator TeleportPlayerToPositionHandler(Vector3 position, bool movingToCheckpoint = false, bool instantFadeOut = false, bool test_waitForInput = true,bool debug_deleteData=false,int playingSpecialIntro = -1)
    {
        isMovingToNewPosition = true;

        // A target whose x and y sum to zero (the origin included) is replaced by the saved
        // checkpoint position when one exists.
        if(position.x+position.y == 0 && SyncHandler.getGeneralData.currentCheckpoint_position != Vector3.zero)
        { position = SyncHandler.getGeneralData.currentCheckpoint_position; }

        enableFunctionality = true;

        CharacterHandler playerCharacter = Character_CustomModule_PlayerController.playerCharacter;
        playerCharacter.SetProtection();

        if (instantFadeOut)
        {
            // didFadeHudIn is forced true so that FadeHud(false) always fades the HUD out,
            // whatever state it was left in.
            didFadeHudIn = true;
            FadeHud(false);
            GUI_FadeScreenHandler.instance.FadeScreenOut(true, 1f);
        }
        else
        {
            didFadeHudIn = true;
            FadeHud(false);
            GUI_FadeScreenHandler.instance.FadeScreenOut(false, 1f);
            yield return new WaitForSeconds(1f);
        }

        CameraRestorer.RestoreCamera();
        

        playerCharacter.constrainZ = false;

        // Parks the player far along z, kinematic and free of the z constraint, so nothing in the
        // scenes about to be unloaded or loaded can touch it.
        playerCharacter.transform.position = Vector3.forward * -2000;
        playerCharacter.SetKinematic(true);

        ClearEncounterScenes(false);

        // Gives loads and unloads already in flight up to 10 seconds of unscaled time, then
        // forgets any that are still listed.
        float waitForProcessesTimeLimit = 10f;
        while ((loadingScenes.Count > 0 || unloadingScenes.Count > 0) && waitForProcessesTimeLimit > 0)
        {
            waitForProcessesTimeLimit -= Time.unscaledDeltaTime;
            yield return null;
        }

        if (loadingScenes.Count > 0) { loadingScenes.Clear(); }
        if (unloadingScenes.Count > 0) { unloadingScenes.Clear(); }

        List<string> unloadPool = new List<string>();
        foreach(string s in engagedScenes)
        {
            if (!unloadPool.Contains(s))
            { unloadPool.Add(s); }
        }

        // Progress is saved only when at least one scene is about to be unloaded.
        if(unloadPool.Count > 0)
        {
            PlayerData.instance.SaveData();
        }

        foreach (string sceneName in unloadPool)
        {
            Scene scene = SceneManager.GetSceneByName(sceneName);
            if (scene.isLoaded)
            {
                // Unloads run one after another; each yield waits for that scene's unload to
                // finish before its lists are updated.
                yield return SceneManager.UnloadSceneAsync(sceneName);
                readyScenes.Remove(sceneName);
                SyncHandler.syncedList.Remove(sceneName);
            }
        }

        engagedScenes.Clear();

        yield return null;

        if (movingToCheckpoint) { SyncHandler.getGeneralData.lastResetTime = System.DateTime.Now.Ticks; }

        Resources.UnloadUnusedAssets();
        GC.Collect();
        Volume_Music.ClearRelevanceCount();

        if (onReloadGame != null) { onReloadGame(); }

        if (debug_deleteData)
        { SyncHandler.instance.DeleteSaveData(); }

        // A zero target or a data wipe sends the player to gameStartingPoint. Any other target
        // turns intro id 0 into -1, so the first intro only plays from the starting point.
        if (position == Vector3.zero || debug_deleteData)
        { position = gameStartingPoint.position; }
        else
        {
            if (playingSpecialIntro == 0)
            { playingSpecialIntro = -1; }
        }


        Effect_Volumed_Scene[] targetedSceneVolumes = Effect_Volumed_Scene.GetSceneVolumesAtPoint(position);
        foreach (Effect_Volumed_Scene i in targetedSceneVolumes)
        {
            AddEngagedScene(i.getSceneName);
        }
        yield return null;

        while (loadingScenes.Count > 0) { yield return null; }

        UI_PlayerHud.instance.ClearPlayerDeathMessage();
        GUI_FadeScreenHandler.instance.FadeScreenToBlack();
        yield return new WaitForSeconds(1f);

        // Ground raycasts need every engaged scene ready, so the fade-to-black second is followed
        // by a wait on allScenesReady.
        while (!allScenesReady) { yield return null; }

        RaycastHit hit;
        // Casts down from half a unit above the target against all ground layers. With no hit, the
        // player is placed at the raw target.
        if (Physics.Raycast(position + Vector3.up * 0.5f, Vector3.down, out hit, Mathf.Infinity, GlobalParameters.instance.getAllGroundMask))
        { playerCharacter.transform.position = hit.point; }
        else { playerCharacter.transform.position = position; }

        foreach (Volume_VolumedScenesToggler toggler in Volume_VolumedScenesToggler.sceneTogglers)
        {
            toggler.UpdateNow();
        }

        if(targetedSceneVolumes != null)
        {
            foreach(Effect_Volumed_Scene sceneVolume in targetedSceneVolumes)
            {
                sceneVolume.ForceUpdate();
            }
        }

        playerCharacter.constrainZ = true;

        Vector3 restorePosition = playerCharacter.transform.position;
        // Pins the player to the landing point for 0.1 seconds of scaled time while the re-enabled
        // z constraint and scene toggles settle.
        float stopMoveTime = 0.1f;
        while(stopMoveTime > 0)
        {
            stopMoveTime -= Time.deltaTime;
            if(playerCharacter.transform.position != restorePosition)
            { playerCharacter.transform.position = restorePosition; }
            yield return null;
        }
        Gameplay_Player_DroppedCurrency.instance.UpdateDroppedCurrency();

        if (!Character_CustomModule_PlayerController.playerCharacter.getIsAlive || debug_deleteData)
        { Character_CustomModule_PlayerController.instance.OnPlayerRevive(); }

        playerCharacter.SetKinematic(false);
        playerCharacter.getMovementHandler.ResetCurrentGround();
        playerCharacter.getMovementHandler.ResetFallStartHeight();

        playerCharacter.getRigidBody.velocity = Vector3.zero;

        playerCharacter.RemoveProtection();
        // Swaps the teleport's protection for a fresh 2-second one.
        playerCharacter.SetProtection(2f, false);
        ProCamera2D.Instance.MoveCameraInstantlyToPosition(playerCharacter.transform.position);

        yield return null;
        yield return null;

        GUI_ControlPanel.instance.blockMenuOpen = false;

        // An intro whose "Special Intro <id>" global flag is already set is skipped. Only id 0 has
        // a cinematic here. While an intro id stays 0 or above, the player is not stunned.
        if (playingSpecialIntro >= 0)
        {
            if (SyncHandler.instance._HasGlobalFlag("Special Intro " + playingSpecialIntro))
            { playingSpecialIntro = -1; }
            else
            {

                if (playingSpecialIntro == 0)
                {
                    Cinematic_FirstIntroHandler.instance.Play();
                }
            }
        }
        else
        {
            if (movingToCheckpoint) { playerCharacter.Stun(); }
            else { playerCharacter.Stun(0.5f); }
        }

        // For checkpoints, PlayRevive handles the fade-in. When an intro is playing and this is
        // not a checkpoint, neither branch fades the screen back in here.
        if (movingToCheckpoint)
        {
            CheckpointRestore();
            StartCoroutine(PlayRevive());
        }
        else if(playingSpecialIntro == -1)
        {
            GUI_FadeScreenHandler.instance.FadeScreenIn();
            yield return new WaitForSeconds(0.2f);
            FadeHud(true);
        }

        // Cleared while PlayRevive may still be running, so a new move can start during the revive
        // sequence.
        isMovingToNewPosition = false;
    }


    /// <summary>
    /// Must be started by a caller as a coroutine. Unlike a teleport, the player is not moved: the
    /// current scenes are unloaded and the scenes at the player's present position are loaded
    /// again.
    /// </summary>
    public IEnumerator RestoreCurrentScenes()
    {
        isMovingToNewPosition = true;
        isRestoring = true;
        debug_dontLoadScenes = false;

        CharacterHandler playerCharacter = Character_CustomModule_PlayerController.playerCharacter;

        GUI_FadeScreenHandler.instance.FadeScreenOut(false, 2f);
        yield return new WaitForSeconds(0.5f);

        CameraRestorer.RestoreCamera();

        // Records whether this coroutine made the player kinematic, so it only undoes its own
        // change.
        bool didKinematicPlayer = !playerCharacter.getRigidBody.isKinematic;
        if (didKinematicPlayer) { playerCharacter.SetKinematic(true); }


        PlayerData.instance.SaveData();

        SyncHandler.getGeneralData.lastResetTime = System.DateTime.Now.Ticks;


        float waitForProcessesTimeLimit = 10f;
        while ((loadingScenes.Count > 0 || unloadingScenes.Count > 0) && waitForProcessesTimeLimit > 0)
        {
            waitForProcessesTimeLimit -= Time.unscaledDeltaTime;
            yield return null;
        }


        if (loadingScenes.Count > 0) { loadingScenes.Clear(); }
        if (unloadingScenes.Count > 0) { unloadingScenes.Clear(); }

        List<string> unloadPool = new List<string>();
        foreach (string s in engagedScenes)
        {
            if (!unloadPool.Contains(s))
            { unloadPool.Add(s); }
        }

        foreach (string sceneName in unloadPool)
        {
            if (SceneManager.GetSceneByName(sceneName).isLoaded)
            {
                yield return SceneManager.UnloadSceneAsync(sceneName);
                readyScenes.Remove(sceneName);
                SyncHandler.syncedList.Remove(sceneName);
            }
        }

        engagedScenes.Clear();

        yield return null;

        Resources.UnloadUnusedAssets();
        GC.Collect();
        Volume_Music.ClearRelevanceCount();

        if (onReloadGame != null) { onReloadGame(); }

        lastMoveTime = Time.time;

        yield return null;

        // The engaged scenes are chosen from the player's current position. After this the
        // coroutine waits only for loadingScenes to empty, not for allScenesReady.
        Effect_Volumed_Scene[] targetedSceneVolumes = Effect_Volumed_Scene.GetSceneVolumesAtPoint(playerCharacter.transform.position);
        foreach (Effect_Volumed_Scene i in targetedSceneVolumes)
        {
            AddEngagedScene(i.getSceneName);
        }
        yield return null;

        while (loadingScenes.Count > 0) { yield return null; }


        if (didKinematicPlayer) { playerCharacter.SetKinematic(false); }
        GUI_FadeScreenHandler.instance.FadeScreenIn();
        CheckpointRestore();
        FadeHud(true);

        // Opens the post-restore dialog of the current checkpoint and takes its area name term.
        CheckpointAltar lastCheckpoint = CheckpointAltar.GetCheckpointById(SyncHandler.getGeneralData.getCurrentCheckpointID);
        lastCheckpoint.OpenPostRestoreDialogOptions();
        SyncHandler.getGeneralData.currentAreaNameTerm = lastCheckpoint.getAreaNameTerm;

        playerCharacter.getMovementHandler.ResetFallStartHeight();
        isMovingToNewPosition = false;
        isRestoring = false;
    }

    /// <summary>
    /// Refills breath to its overall maximum, heals by the maximum hit points and sets the current
    /// spot as the movement safe point.
    /// </summary>
    private void CheckpointRestore()
    {
        Character_CustomModule_PlayerAttributesHandler.instance.breath = Character_CustomModule_PlayerAttributesHandler.instance.getOverallMaxBreath;
        Character_CustomModule_PlayerController.playerCharacter.TakeHeal(Character_CustomModule_PlayerController.playerCharacter.getCharacterData.maximumHitPoints);
        Character_CustomModule_PlayerController.playerCharacter.getMovementHandler.SetSafePoint();
    }

    /// <summary>
    /// Faces the player in direction 1, fades in and zooms the camera. With a known checkpoint, the
    /// camera frames the altar and the exit animation sets the stun length. Otherwise the player is
    /// idled and stunned for 1 second, and the HUD fades back in after 1.5 seconds.
    /// </summary>
    IEnumerator PlayRevive()
    {
        CharacterHandler player = Character_CustomModule_PlayerController.playerCharacter;
        player.SetFacingDirectionInstant(1);
        yield return new WaitForSeconds(0.5f);

        GUI_FadeScreenHandler.instance.FadeScreenIn();
        CameraZoomer.instance.SetNewZoom(1.5f, 0.3f, 1f);

        CheckpointAltar checkpoint = CheckpointAltar.GetCheckpointById(SyncHandler.getGeneralData.getCurrentCheckpointID);
        player.getCharacterAnimator.speed = 1;

        if (checkpoint != null)
        {
            Com.LuisPedroFonseca.ProCamera2D.CameraTarget assignedCameraTarget = ProCamera2D.Instance.AddCameraTarget(checkpoint.transform, 1f, 1f, 3f);

            yield return new WaitForSeconds(1.5f);

            checkpoint.CheckpointExit();
            player.getGraphicCarrier.gameObject.SetActive(true);
            player.getCharacterAnimator.enabled = true;
            player.getCharacterAnimator.Play("Checkpoint Exit");
            player.SetKinematic(false);
            // Update(0) applies the Play call now, so the state info read on the next line already
            // describes "Checkpoint Exit".
            player.getCharacterAnimator.Update(0);
            player.Stun(player.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).length);
            Character_CustomModule_PlayerController.instance.HideWeaponUntilControlResume();

            SyncHandler.getGeneralData.currentAreaNameTerm = checkpoint.getAreaNameTerm;

            yield return new WaitForSeconds(0.5f);

            if (assignedCameraTarget != null)
            { ProCamera2D.Instance.RemoveCameraTarget(assignedCameraTarget, 1.5f); }
        }
        else
        {
            player.getGraphicCarrier.gameObject.SetActive(true);
            player.getCharacterAnimator.enabled = true;
            player.getCharacterAnimator.Play("Idle",0,0);
            player.Stun(1f,true);
            player.SetKinematic(false);
            CameraZoomer.instance.ResetZoom(false, false, 1f);

            player.getGraphicHandler.getCharacterEffectsHandler.EffectName("Checkpoint Exit");

            yield return new WaitForSeconds(1.5f);

            FadeHud(true);
        }

        // The vessel death message is shown once. It needs the global flag to be unset, the HUD's
        // ardor talent acquired and at least 30 ardor on the dead vessel, and it appears after 3
        // more seconds.
        if(SyncHandler.HasGlobalFlag("Did Play Vessel Death Message") == false && UI_PlayerHud.instance != null && PlayerData_Talents.instance.IsTalentAquired(UI_PlayerHud.instance.getArdorTalentRequired) && SyncHandler.getGeneralData.deadVessel_ardorAmount >= 30)
        {
            yield return new WaitForSeconds(3f);
            GUI_InteractiveMessageHandler.instance.DisplayMessage(vesselDeathMessage);
            SyncHandler.SetGlobalFlagValue("Did Play Vessel Death Message", 1);
        }
    }

    /// <summary>
    /// Last HUD fade direction requested, so repeated calls in the same direction do nothing.
    /// </summary>
    bool didFadeHudIn=true;

    private void FadeHud(bool fadeIn)
    {
        if (fadeIn == didFadeHudIn) { return; }

        didFadeHudIn = fadeIn;

        if (didFadeHudIn)
        { GUIHandler.instance.FadeHudIn(); }
        else { GUIHandler.instance.FadeHudOut(); }
    }
}
