/*
 * Runs a checkpoint altar that the player interacts with to save progress and rest. Interacting
 * starts a coroutine that locks and hides the player and plays entry effects, then activates the
 * altar, which registers it as the current checkpoint through SyncHandler. It then either waits
 * for LevelManager to restore the current scenes or opens the checkpoint options menu directly.
 * Leave then runs a timed exit sequence that returns control and the HUD. A static list of loaded
 * altars supports lookup by id or by distance. While active, Update keeps the floating rigidbodies
 * near the altar, moves a glow between them and fires lightning strikes.
 */
using EZCameraShake;
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Awake fetches Syncer with GetComponent and uses it at once, and the checkpoint id comes from it,
/// so the component must be present.
/// </summary>
[RequireComponent(typeof(Syncer))]
public class CheckpointAltar : Interactable
{

    #region Variables
    /// <summary>
    /// Invoked only when Activate moves the altar from inactive to active, not when an already
    /// active altar is entered again.
    /// </summary>
    [UnityEngine.SerializeField]
    UnityEngine.Events.UnityEvent eventOnActivation = null;

    [UnityEngine.Space]

    [I2.Loc.TermsPopup("")]
    [UnityEngine.SerializeField]
    private string areaName = "";
    /// <summary>
    /// Returns the stored localization term, not translated text; an interaction copies it into the
    /// saved current area name when it is not empty.
    /// </summary>
    public string getAreaNameTerm
    {
        get
        {
            return this.areaName;
        }
    }

    /// <summary>
    /// Awake collects the Effect_FloatingRigidbody children of this transform. Update also respawns
    /// strays one unit above it, so it must be assigned.
    /// </summary>
    [UnityEngine.SpaceAttribute]
    [UnityEngine.SerializeField]
    private UnityEngine.Transform floatingRigidbodiesCarrier = null;

    [UnityEngine.SerializeField]
    private UnityEngine.ParticleSystem pse_checkpointActivate = null;

    [UnityEngine.SerializeField]
    private UnityEngine.ParticleSystem pse_playerDissolve_subsequent = null;

    [UnityEngine.SerializeField]
    private UnityEngine.ParticleSystem pse_playerDissolve_first = null;

    [UnityEngine.SerializeField]
    private UnityEngine.ParticleSystem pse_checkpointExit = null;

    [UnityEngine.SerializeField]
    private UnityEngine.ParticleSystem pse_floatingRBGlow = null;

    [UnityEngine.SerializeField]
    private UnityEngine.ParticleSystem pse_shardRise = null;

    [UnityEngine.SerializeField]
    private UnityEngine.Transform enableOnActivate = null;

    [UnityEngine.SerializeField]
    private UnityEngine.AudioSource idleAudio = null;

    [UnityEngine.SerializeField]
    private UnityEngine.MeshRenderer cpRenderer = null;

    /// <summary>
    /// The inner zoom volume is enabled on entry; the exit sequence and the restored-as-current
    /// path switch to the outer one.
    /// </summary>
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject zoomVolume_in = null;

    [UnityEngine.SerializeField]
    private UnityEngine.GameObject zoomVolume_out = null;

    [UnityEngine.Space(20)]
    [UnityEngine.SerializeField]
    private bool debug_dontRestoreScenes = false;

    [UnityEngine.SerializeField]
    private bool debug_activateOnStart = false;

    /// <summary>
    /// Holds the running exit sequence so HandleInteraction can stop it if the player enters again
    /// before moving away.
    /// </summary>
    private UnityEngine.Coroutine checkpointExitRoutine = null;

    /// <summary>
    /// True from the end of the exit sequence until the player moves 1 unit from the exit point. An
    /// interaction in that window skips the scene restore and opens the options menu directly.
    /// </summary>
    private bool dontRestore = false;

    private UnityEngine.Vector3 dontRestore_exitPoint = UnityEngine.Vector3.zero;

    private CharacterHandler playerCharacter = null;

    private UnityEngine.Animator playerAnimator = null;

    /// <summary>
    /// Both times are absolute Time.time values; Update acts once Time.time passes them.
    /// </summary>
    private float nextGlowMoveTime = 0;

    private float nextLightningJumpTime = 0;

    private Syncer syncer = null;

    private bool isActive = false;

    [UnityEngine.Space]
    [UnityEngine.SerializeField]
    private UnityEngine.Vector2 lightningIntervals = new UnityEngine.Vector2(0.1f, 5f);

    [UnityEngine.SerializeField]
    private CameraShaker.ShakeParameters shake_onFirstHit = new CameraShaker.ShakeParameters(1, 2, 0.1f, 0.5f);

    [UnityEngine.SerializeField]
    private CameraShaker.ShakeParameters shake_onExit = new CameraShaker.ShakeParameters(1, 2, 0.1f, 0.5f);

    [UnityEngine.SerializeField]
    private CameraShaker.ShakeParameters shake_onExit_land = new CameraShaker.ShakeParameters(1, 2, 0.1f, 0.5f);

    [UnityEngine.Space]
    [UnityEngine.SerializeField]
    private EffectHandler.CommonSoundData sound_enter_first = new EffectHandler.CommonSoundData();

    [UnityEngine.SerializeField]
    private EffectHandler.CommonSoundData sound_enter = new EffectHandler.CommonSoundData();

    [UnityEngine.SerializeField]
    private EffectHandler.CommonSoundData sound_exit = new EffectHandler.CommonSoundData();

    private List<Effect_FloatingRigidbody> floatingRigidbodies = new List<Effect_FloatingRigidbody>();

    public int getCheckpointId
    {
        get
        {
            return this.syncer.getSyncerID;
        }
    }

    /// <summary>
    /// Shared by all altars. It is cleared when an interaction starts and set when the options menu
    /// opens, and Leave uses it to choose the exit animation path.
    /// </summary>
    private static bool didRestore = false;

    /// <summary>
    /// Filled in Awake and emptied in OnDestroy, so it holds only altars that currently exist.
    /// </summary>
    private static List<CheckpointAltar> allLoadedCheckpoints = new List<CheckpointAltar>();

    /// <summary>
    /// Scans loaded altars linearly. If none has the id, it falls back to FindObjectOfType, which
    /// may return an altar with a different id, or null.
    /// </summary>
    public static CheckpointAltar GetCheckpointById(int id)
    {
        foreach (var c in allLoadedCheckpoints)
        {
            if (c.getCheckpointId == id)
                return c;
        }

        return FindObjectOfType<CheckpointAltar>();
    }

    /// <summary>
    /// -1 marks that nothing has been measured yet, so the first altar is always taken. For
    /// distances 4, 2 and 7 it returns the one at 2. Ties keep the earlier altar, and an empty list
    /// returns null.
    /// </summary>
    public static CheckpointAltar GetClosestCheckpointToPoint(UnityEngine.Vector3 point)
    {
        float leastDistance = -1;
        CheckpointAltar closesCheckpoint = null;

        foreach (var c in allLoadedCheckpoints)
        {
            float distance = UnityEngine.Vector3.Distance(c.transform.position, point);

            if (leastDistance == -1 || distance < leastDistance)
            {
                leastDistance = distance;
                closesCheckpoint = c;
            }
        }

        return closesCheckpoint;
    }

    #endregion

    #region Execution

    protected override void Awake()
    {
        base.Awake();

        this.syncer = this.GetComponent<Syncer>();
        // If the syncer has already loaded, readiness is handled at once; otherwise the handler is
        // registered as a callback.
        if (this.syncer.getIsLoaded)
            this.OnSyncerReady();
        else
            this.syncer.OnSyncerReady(this.OnSyncerReady);

        // GetComponentsInChildren without arguments skips inactive objects, so only shards active
        // at Awake are tracked.
        this.floatingRigidbodies = new List<Effect_FloatingRigidbody>(this.floatingRigidbodiesCarrier.GetComponentsInChildren<Effect_FloatingRigidbody>());

        // Add to static list
        CheckpointAltar.allLoadedCheckpoints.Add(this);
    }

    /// <summary>
    /// Restores the active look of the saved current checkpoint by setting isActive directly. This
    /// bypasses Activate, so no event, SyncHandler call or achievement happens.
    /// </summary>
    private void OnSyncerReady()
    {
        //Has been activated before
        if (this.syncer.getSyncerID == SyncHandler.getGeneralData.getCurrentCheckpointID)
        {
            isActive = true;
            this.zoomVolume_out.SetActive(true);
            this.zoomVolume_in.SetActive(false);
            this.UpdateVisuals();
        }
    }

    void Start()
    {
        // Requires the player controller's character to exist by Start.
        this.playerCharacter = Character_CustomModule_PlayerController.playerCharacter;
        this.playerAnimator = this.playerCharacter.getCharacterAnimator;
        // Captures the authored volume as the fade-in target used by GraduallyFadeCheckpointSound.
        this.initialIdleAudioVolume = this.idleAudio.volume;

        this.debug_dontRestoreScenes = false;
        this.debug_activateOnStart = false;

        if (this.debug_activateOnStart)
        {
            this.Activate(true, false);
        }
        else if (SyncHandler.getGeneralData.unlockedCheckpoints.Contains(this.areaName))
        {
            // Marks an unlocked altar active without making it current and without the
            // achievement.
            this.Activate(false, quickActivasion: true);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        CheckpointAltar.allLoadedCheckpoints.Remove(this);
    }

    /// <summary>
    /// Null checks cover shards destroyed while the altar was disabled.
    /// </summary>
    private void OnEnable()
    {
        // Reactivate RBs that were disabled on disable
        foreach (var rb in this.floatingRigidbodies)
        {
            if (rb != null)
                rb.gameObject.SetActive(true);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Disable RBs
        foreach (var rb in this.floatingRigidbodies)
        {
            if (rb != null)
                rb.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Editor-time hook that records a spawn position 0.2 units above the altar, keyed by area
    /// name, in the global references.
    /// </summary>
    private void OnValidate()
    {
        if (GlobalParameters.instance != null)
        {
            GlobalParameters.instance.getReferences.SetCheckpointPosition(this.areaName,
            this.transform.position + UnityEngine.Vector3.up * 0.2f);
        }
    }

    public bool getIsActive
    {
        get
        {
            return this.isActive;
        }
    }

    public Syncer getSyncer
    {
        get
        {
            return syncer;
        }
    }

    void Update()
    {
        //Relocate stray rigidbodies
        if (floatingRigidbodies.Count > 0)
        {
            //Remove destroyed rigidbodies
            for (int i = floatingRigidbodies.Count; i > 0; i--)
            {
                if (floatingRigidbodies[i - 1] == null)
                    floatingRigidbodies.RemoveAt(i - 1);
            }
        }

        for (int i = 0; i < floatingRigidbodies.Count; i++)
        {
            // A shard 10 or more units from the altar is moved back above the carrier and given a
            // random velocity scaled by 0.5 to 3.
            if (Vector3.Distance(this.transform.position, floatingRigidbodies[i].transform.position) >= 10)
            {
                floatingRigidbodies[i].transform.position = (this.floatingRigidbodiesCarrier.position + Vector3.up);
                floatingRigidbodies[i].getRigidbody.velocity = new Vector3(Random.Range(-1, 1), Random.Range(0, 1), Random.Range(-1, 1)) * Random.Range(0.5f, 3);
            }
        }

        // Glow and lightning below run only while the altar is active.
        if (!this.isActive)
            return;

        // Every 0.1 to 0.5 seconds the glow jumps to a random shard and is parented to it so it
        // follows that shard.
        if (this.pse_floatingRBGlow.isPlaying && Time.time > this.nextGlowMoveTime)
        {
            this.nextGlowMoveTime = Time.time + UnityEngine.Random.Range(0.1f, 0.5f);
            UnityEngine.Transform chosenRigidbody = this.floatingRigidbodies[Random.Range(0, this.floatingRigidbodies.Count)].transform;

            this.pse_floatingRBGlow.transform.position = chosenRigidbody.position;
            this.pse_floatingRBGlow.transform.parent = chosenRigidbody;
        }

        if (Time.time > this.nextLightningJumpTime)
        {
            // During an extra burst strikes come every 0.06 seconds, so the 0.65-second burst from
            // the exit sequence gives about ten strikes.
            bool isDoingExtra = Time.time < this.extraLightningsDuration;

            if (!isDoingExtra)
                this.nextLightningJumpTime = Time.time + Random.Range(this.lightningIntervals.x,
                    this.lightningIntervals.y);
            else
                this.nextLightningJumpTime = Time.time + 0.06f;

            UnityEngine.Transform chosenRigidbody = this.floatingRigidbodies[Random.Range(0, this.floatingRigidbodies.Count)].transform;

            //Random position jump
            if (!isDoingExtra && UnityEngine.Random.value > 0.5f)
            {
                //Pick closest Rigidbody
                UnityEngine.Transform closests = null;
                float leastDistance = 9000f;
                foreach (var rb in this.floatingRigidbodies)
                {
                    if (chosenRigidbody == rb.transform)
                        continue;

                    float distance = UnityEngine.Vector3.Distance(chosenRigidbody.position, rb.transform.position);
                    if (distance < leastDistance)
                    {
                        //In case multiple rigidbodies are on the same place, 50% might switch to use the older one
                        if (closests == null || (closests != null && UnityEngine.Random.value < 0.5f))
                        {
                            leastDistance = distance;
                            closests = rb.transform;
                        }
                    }
                }

                //Couldn't find a closest. Use any
                if (closests == null)
                {
                    leastDistance = 9000f;
                    foreach (var rb in this.floatingRigidbodies)
                    {
                        if (chosenRigidbody == rb.transform)
                            continue;

                        float distance = UnityEngine.Vector3.Distance(chosenRigidbody.position, rb.transform.position);
                        if (distance < leastDistance)
                        {
                            leastDistance = distance;
                            closests = rb.transform;
                        }
                    }
                }

                EffectHandler.instance.LightningBetweenPoints(chosenRigidbody.position, closests.position);
            }
            else
            {
                EffectHandler.instance.LightningBetweenPoints(chosenRigidbody.position,
                this.transform.position + UnityEngine.Vector3.up * UnityEngine.Random.Range(1f, 5.5f));
            }

        }
    }

    private void ExtraLightningsForDuration(float duration)
    {
        // 0.02 is an absolute time already in the past, so the next Update fires a strike
        // immediately.
        this.nextLightningJumpTime = 0.02f;
        this.extraLightningsDuration = Time.time + duration;
    }

    protected override void OnInteract()
    {
        this.StartCoroutine(this.HandleInteraction());
    }

    private IEnumerator HandleInteraction()
    {
        didRestore = false;

        // Pushes the Z-update block 9000 seconds ahead and zeroes the graphic's local Z offset
        // while the player sits at the altar.
        this.playerCharacter.getMovementHandler.blockZPositionUpdateUntilTime = Time.time + 9000;
        var child = this.playerCharacter.getGraphicCarrier.transform;
        child.localPosition = new UnityEngine.Vector3(child.localPosition.x, child.localPosition.y, 0);

        this.playerCharacter.SetProtection();
        this.playerCharacter.SetFacingDirection(true);

        this.playerCharacter.PullPosition(this.transform.position, true, true, true, false, 1f);
        this.playerCharacter.Stun();
        this.playerCharacter.SetKinematic(true);
        this.playerCharacter.getCharacterData.othersModule.canBeSpread = false;

        GUIHandler.instance.FadeHudOut(instant: false);
        Character_CustomModule_PlayerController.instance.HideWeaponUntilControlResume(blockIdleJointRotation: true);
        this.zoomVolume_in.SetActive(true);

        // An empty area name leaves the saved current area term unchanged.
        if (this.areaName != "")
            SyncHandler.getGeneralData.currentAreaNameTerm = this.areaName;

        CharacterScript_Player_Blackhole.instance.ToggleFootstepMechanic(false);

        // Re-entering an active altar takes the short path of 2.5 seconds. Activate only
        // re-registers it as current, because isActive causes an early return and quick activation
        // skips the achievement.
        if (this.isActive)
        {
            playerCharacter.getGraphicHandler.getCharacterEffectsHandler.EffectName("Checkpoint Enter");

            this.pse_playerDissolve_subsequent.Play();
            EffectHandler.instance.PlayCommonSoundEffect(this.sound_enter);
            this.Activate(true, quickActivasion: true);
            yield return new WaitForSeconds(0.5f);

            playerCharacter.getGraphicHandler.getCharacterEffectsHandler.EffectName("Instant Fade Out");
            yield return new WaitForSeconds(2f);
        }
        else
        {
            // The first activation path waits 0.7 s for the sound, then 0.6 s for the shake and
            // activation, then 4.65 s, about 5.95 s in all. Activation is not quick, so the
            // achievement counts.
            this.playerAnimator.Play("Checkpoint Interact First");
            this.pse_checkpointActivate?.Play();
            this.pse_playerDissolve_first.Play();

            yield return new WaitForSeconds(0.7f);
            EffectHandler.instance.PlayCommonSoundEffect(this.sound_enter_first);
            yield return new WaitForSeconds(0.6f);

            CameraShaker.Instance.ShakeOnce(
                    this.shake_onFirstHit, this.transform.position);
            EffectHandler.instance.PlayCommonSoundEffect(this.sound_enter);
            this.Activate(true, quickActivasion: false);
            yield return new WaitForSeconds(4.65f);
        }

        this.playerCharacter.getCharacterData.othersModule.canBeSpread = true;

        // Waits for the scene restore coroutine to finish. Inside the dontRestore window, or with
        // the debug flag, the options menu opens immediately instead.
        if (!this.debug_dontRestoreScenes && !this.dontRestore)
            yield return LevelManager.instance.StartCoroutine(LevelManager.instance.RestoreCurrentScenes());
        else
            this.OpenPostRestoreDialogOptions();

        // Stays blocked until the exit sequence unblocks it after landing.
        GUI_ControlPanel.instance.blockMenuOpen = true;

        //Dont restore is reset upon "exit"
        //Since some checkpoints (desert) don't restore the areas outside (caves), the dont restore is instantly over
        //after the checkpoint exit animation has played
        if (this.dontRestore)
        {
            // dontRestore is only true while the exit sequence is waiting for movement, so that
            // sequence is stopped here to end the window.
            this.dontRestore = false;
            this.StopCoroutine(this.checkpointExitRoutine);
            this.checkpointExitRoutine = null;
        }
    }

    /// <summary>
    /// Setting didRestore makes Leave use the checkpoint exit animation.
    /// </summary>
    public void OpenPostRestoreDialogOptions()
    {
        didRestore = true;
        GUI_CheckpointOptionsMenu.instance.OpenMenu();
    }

    public void OpenDialogMenu()
    {
        this.OpenPostRestoreDialogOptions();
    }

    public void Leave()
    {
        // After the options menu, the exit animation plays. Otherwise the player blends to Idle
        // over 1 second with a 1-second stun. Both paths run the exit sequence.
        if (didRestore)
            this.StartCoroutine(this.Hotfix_CheckpointExitAnimation());
        else
        {
            this.playerAnimator.CrossFadeInFixedTime("Idle", 1f);
            this.playerCharacter.Stun(1f);
        }

        this.CheckpointExit();
    }

    private IEnumerator Hotfix_CheckpointExitAnimation()
    {
        // Waits one frame, then plays Checkpoint Exit only if the animator is not already in it.
        // Update(0) applies the state at once so the length read for the stun is the exit clip's.
        yield return null;

        if (this.playerAnimator.GetCurrentAnimatorStateInfo(0).IsName("Checkpoint Exit") == false)
        {
            this.playerAnimator.Play("Checkpoint Exit");
            this.playerAnimator.Update(0);

            this.playerCharacter.SetKinematic(false);
            this.playerCharacter.Stun(playerAnimator.GetCurrentAnimatorStateInfo(0).length, absolute: true);
        }
    }

    public void CheckpointExit()
    {
        this.checkpointExitRoutine = this.StartCoroutine(this.CheckpointExit_Sequence());
    }

    /// <summary>
    /// Timeline: effects at 0 s; footsteps and a 0.65 s lightning burst at 0.5 s; zoom swap at 0.8
    /// s; then at 1.8 s the landing shake, HUD, menu unblock, zoom reset and protection removal.
    /// Then it waits for 1 unit of movement.
    /// </summary>
    private IEnumerator CheckpointExit_Sequence()
    {
        this.pse_checkpointExit?.Play();
        CameraShaker.Instance.ShakeOnce(
            this.shake_onExit, this.transform.position);
        EffectHandler.instance.PlayCommonSoundEffect(this.sound_exit);

        yield return new WaitForSeconds(0.5f);

        CharacterScript_Player_Blackhole.instance.ToggleFootstepMechanic(enabled: true);
        this.ExtraLightningsForDuration(0.65f);

        yield return new WaitForSeconds(0.3f);

        this.zoomVolume_out.SetActive(true);
        this.zoomVolume_in.SetActive(false);

        yield return new WaitForSeconds(1f);

        CameraShaker.Instance.ShakeOnce(
            this.shake_onExit_land, this.transform.position);

        if (!GUIHandler.instance.isHudIn)
            GUIHandler.instance.FadeHudIn(instant: false);

        GUI_ControlPanel.instance.blockMenuOpen = false;

        //Have to reset zoom now, otherwise, the camera will get sent far away by uncontrolled lerping
        CameraZoomer.instance.ResetZoom();

        this.playerCharacter.RemoveProtection();
        //Don't restore scenes if player doesn't move both upwards and downwards from point
        this.dontRestore = true;
        this.dontRestore_exitPoint = this.playerCharacter.transform.position;
        // Checked every frame until the player is 1 unit or more from where they stood at the end
        // of the exit.
        while (Vector3.Distance(this.playerCharacter.transform.position, this.dontRestore_exitPoint) < 1f)
        {
            yield return null;
        }

        this.dontRestore = false;
        this.checkpointExitRoutine = null;
    }

    public void Activate(bool isCurrentCheckpoint, bool quickActivasion)
    {
        //Sets this checkpoint as the current checkpoint
        if (isCurrentCheckpoint)
            SyncHandler.instance.CheckpointActivated(this);

        // The early return keeps the event, visuals and achievement to the first activation.
        if (this.isActive)
            return;

        this.isActive = true;

        this.eventOnActivation.Invoke();

        this.UpdateVisuals();

        if (isCurrentCheckpoint && !quickActivasion)
            AchievementsManager.instance.GameEvent_CheckpointActivate();
    }

    public void Deactivate()
    {
        // Only changes visuals; it does not touch the current checkpoint held by SyncHandler.
        if (!this.isActive)
            return;

        this.isActive = false;

        this.UpdateVisuals();
    }

    private void UpdateVisuals()
    {
        if (this.isActive)
        {
            if (this.enableOnActivate != null)
                this.enableOnActivate.gameObject.SetActive(true);

            // The shards appear one by one, starting 0.5 seconds later.
            this.StartCoroutine(this.GraduallyEnableFRB());

            this.pse_floatingRBGlow.Play();

            // Refreshes the prompt if the player is already focused on this altar.
            if (InteractionHandler.instance.getCurrentInteractable == this)
                InteractionHandler.instance.SetInteractionMessage(RewiredInputAdapter
                    .GetInputButtonName(RewiredInputAdapter.InputActions.Interact));

            this.nextLightningJumpTime = Time.time + 0.5f + UnityEngine.Random.Range(0, 1);

            // Sets the shader's crack properties to their activated values; the inactive branch
            // restores the other pair.
            this.cpRenderer.material.SetFloat("_Cracks", 10);
            this.cpRenderer.material.SetFloat("_Crack_Mask", -0.64f);
        }
        else
        {
            if (this.enableOnActivate != null)
                this.enableOnActivate.gameObject.SetActive(false);

            foreach (var rb in this.floatingRigidbodies)
            {
                rb.SetActive(false);
            }

            this.pse_floatingRBGlow.Stop();

            this.cpRenderer.material.SetFloat("_Cracks", 0);
            this.cpRenderer.material.SetFloat("_Crack_Mask", 1);
        }

        // The fade runs on both activation and deactivation, toward the captured volume or toward
        // zero.
        this.StartCoroutine(this.GraduallyFadeCheckpointSound());
    }

    private float initialIdleAudioVolume = 0;

    private IEnumerator GraduallyFadeCheckpointSound()
    {
        // Moves 0.25 volume per second, so fading from 0 to 0.5 takes 2 seconds. MoveTowards lands
        // exactly on the target, which ends the loop. Fading out leaves the source playing at zero
        // volume.
        float targetVolume = this.isActive ? this.initialIdleAudioVolume : 0f;

        if (this.isActive)
            this.idleAudio.Play();

        while (this.idleAudio.volume != targetVolume)
        {
            this.idleAudio.volume = Mathf.MoveTowards(this.idleAudio.volume, targetVolume, 0.25f * Time.deltaTime);

            yield return null;
        }
    }

    /// <summary>
    /// Each shard is enabled in order, 0.01 to 0.2 seconds apart, and the shard-rise particles play
    /// at its position.
    /// </summary>
    private IEnumerator GraduallyEnableFRB()
    {
        yield return new WaitForSeconds(0.5f);

        for (int i = 0; i < this.floatingRigidbodies.Count; i++)
        {
            this.floatingRigidbodies[i].SetActive(true);

            this.pse_shardRise.transform.position = this.floatingRigidbodies[i].transform.position;
            this.pse_shardRise.Play();

            yield return new WaitForSeconds(Random.Range(0.01f, 0.2f));
        }
    }

    /// <summary>
    /// Absolute Time.time at which the extra lightning burst ends; 0 means no burst.
    /// </summary>
    private float extraLightningsDuration = 0;

    #endregion
}
