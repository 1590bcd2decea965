/*
 * Ties a mini-boss to the encounter presentation. Once the boss has finished initializing and is
 * active, it waits one more frame and then subscribes to the boss's target, HP and death events.
 * When the boss targets the player character, it switches to encounter scenes, shows the boss HUD,
 * enables the camera boundary and arena colliders, plays the music and hides the listed objects.
 * Any other target, or the boss's death, reverses all of this.
 */
using I2.Loc;
using Com.LuisPedroFonseca.ProCamera2D;
using System.Collections;
using UnityEngine;

public class Gameplay_MiniBossMechanic : MonoBehaviour
{
    [SerializeField] private CharacterHandler miniBoss;
    [SerializeField] private string encounterName = "Encounter Name";
    [Space]
    [SerializeField]
    [TermsPopup]
    [Tooltip("Leave non for the default, miniboss'es family name term.")]
    private string encounterNameTerm;
    [Space]
    [SerializeField] private MusicHandler.MusicData musicData = new MusicHandler.MusicData();
    [Space]
    [SerializeField]
    [Tooltip("Objects to be disabled throughout the encounter and re-enabled once its over.")]
    private GameObject[] onEncounter_disable;
    [SerializeField] private Transform arenaColliderCarrier;
    [SerializeField] private ProCamera2DTriggerBoundaries cameraBoundry;

    /// <summary>
    /// Set after death so that later target changes can no longer restart the encounter.
    /// </summary>
    private bool disableForGood;
    /// <summary>
    /// Guards OnEnable so that re-enabling the component does not subscribe the handlers a second
    /// time.
    /// </summary>
    private bool didInit;

    private void Awake()
    {
        // The arena colliders and camera bounds start off; OnBossTargetChanged turns them on only
        // when the boss targets the player.
        arenaColliderCarrier.gameObject.SetActive(false);
        cameraBoundry.gameObject.SetActive(false);
    }
    void OnEnable()
    {
        if (miniBoss == null)
        {
            Debug.LogError("No MiniBoss is defined.");
            return;
        }
        if (!didInit)
            StartCoroutine(WaitForInit());
    }
    IEnumerator WaitForInit()
    {
        // Polls every frame until the boss reports its own init done and its GameObject is active,
        // then yields one extra frame before reading the AI knowledge.
        while (!miniBoss.didInit || !miniBoss.gameObject.activeSelf)
        {
            yield return null;
        }
        yield return null;
        // If the boss already has a target, that target is handled at once instead of waiting for
        // a change event.
        if (miniBoss.getAiController.getAiKnowledge.currentTarget == null)
        {
            miniBoss.getAiController.delegate_targetChanged += OnBossTargetChanged;
        }
        else
        {
            OnBossTargetChanged(miniBoss.getAiController.getAiKnowledge.currentTarget);
        }
        miniBoss.getDelegates.delegate_onHpChange += OnHpChange;
        miniBoss.getDelegates.delegate_onDeath += OnMinibossDeath;
        didInit = true;
    }
    private bool canBeParried = true;
    /// <summary>
    /// Toggles parry damage around half HP. For example, 40/100 = 0.4 sets it to 0, and healing to
    /// 60/100 restores the original value. Exactly 0.5 changes nothing. canBeParried keeps each
    /// switch from repeating on every HP change.
    /// </summary>
    void OnHpChange(float current, float max)
    {
        if (canBeParried && current / max < 0.5f)
        {
            canBeParried = false;
            miniBoss.getCharacterData.combatModule.SetDamageOnParry(0);
            return;
        }
        if (!canBeParried && current / max > 0.5f)
        {
            canBeParried = true;
            miniBoss.getCharacterData.combatModule.SetDamageOnParry(miniBoss.getOriginalData.combatModule.getDamageOnParry);
        }
    }
    void OnBossTargetChanged(CharacterHandler newTarget)
    {
        if (disableForGood)
            return;

        // Unsubscribes on the first call, so only one target change ever arrives through the
        // event; later calls come only from death.
        miniBoss.getAiController.delegate_targetChanged -= OnBossTargetChanged;
        if (newTarget != null && newTarget == Character_CustomModule_PlayerController.playerCharacter)
        {
            LevelManager.instance.SetEncounterScenes();
            GUI_BossHud.instance.EnterBossHud(miniBoss, true, encounterNameTerm);
            cameraBoundry.gameObject.SetActive(true);
            MusicHandler.instance.PlayMusic(musicData, false);
        }
        else
        {
            LevelManager.instance.ClearEncounterScenes(true);
            GUI_BossHud.instance.ExitBossHud();
            cameraBoundry.RestoreOnTriggerExit = true;
            cameraBoundry.ExitAndDisableTrigger();
            MusicHandler.instance.StopMusic(true, false);
        }
        // Repeats the branch condition above: true only when the new target is the player.
        bool encounterActive = newTarget != null && newTarget == Character_CustomModule_PlayerController.playerCharacter;
        arenaColliderCarrier.gameObject.SetActive(encounterActive);
        if (onEncounter_disable.Length > 0)
        {
            foreach(var go in onEncounter_disable)
            {
                go.SetActive(!encounterActive);
            }
        }
    }
    void OnMinibossDeath(CharacterHandler dyingCharacter)
    {
        // Ends the encounter as if the boss had lost its target, then blocks any further calls.
        OnBossTargetChanged(null);
        disableForGood = true;
    }
}
