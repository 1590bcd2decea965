/*
 * Shows a boss HUD with one hp bar per tracked character, or instead a standalone countdown bar.
 * EnterBossHud subscribes to each target's hp and timed-modifier delegates. Those callbacks resize
 * the bars and fill a pool of effect frames, while Update drains the trailing damage bars and
 * ticks the frames. ExitBossHud removes the same subscriptions, plays fade-outs and hides the
 * graphic once they end, unless the HUD was entered again in the meantime. The isActive flag
 * blocks a second entry and gates the per-frame work.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using I2.Loc;

public class GUI_BossHud : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it stays null until this component's Start has run.
    /// </summary>
    public static GUI_BossHud instance;

    #region  === Editor and runtime variables ============================================================ /

    [SerializeField] private Transform graphicCarrier;

    [Space]
    [SerializeField] private TextMeshProUGUI encounterNameText;
    [SerializeField] private GameObject hpBarsCarrier;
    /// <summary>
    /// hpBaseRects, hpBarFills, hpBarDeltas and hudAnimators are parallel arrays indexed by target
    /// position, so they need at least as many entries as there are targets.
    /// </summary>
    [SerializeField] private RectTransform[] hpBaseRects;
    [SerializeField] private RectTransform[] hpBarFills;
    [SerializeField] private RectTransform[] hpBarDeltas;
    [SerializeField] private Animator[] hudAnimators;

    [Space]
    [SerializeField] private GameObject timerBarCarrier;
    [SerializeField] private RectTransform timerBarFill;
    [SerializeField] private Animator hudAnimator_timer;
    [SerializeField] private Animator timerBarFillAnimator;

    [Space]
    [SerializeField] private Color barStatusColor_parryable;
    [SerializeField] private Color barStatusColor_unparryable;

    [Space]
    [SerializeField] private List<UI_ModifierEffectsHandler_Frame> modifierEffectFrames = new List<UI_ModifierEffectsHandler_Frame>();

    /// <summary>
    /// Shown only for miniboss encounters.
    /// </summary>
    [SerializeField] private GameObject minibossChupchik;

    private bool encounterIsMiniboss;
    /// <summary>
    /// Set only by EnterBossHud; the timer-bar path leaves it untouched, which is how ExitBossHud
    /// tells the two modes apart.
    /// </summary>
    private CharacterHandler[] targetCharacters;
    /// <summary>
    /// Full width of a bar, read from the first base rect; every fill width is an offset from it.
    /// </summary>
    private float baseRectSize;
    /// <summary>
    /// Per-bar Time.time before which the trailing delta bar may not start shrinking.
    /// </summary>
    private float[] hpBarDeltaDrainTimes;
    /// <summary>
    /// Last seen hp per target, used by OnHpChange to work out which target fired, because the hp
    /// delegate does not say.
    /// </summary>
    private float[] previousHp;
    public bool getIsActive { get { return isActive; } }
    private bool isActive;


    /// <summary>
    /// Shared across all bars; flipped whenever a miniboss target's parryable state differs from
    /// it.
    /// </summary>
    private bool lastParryStatus = true;

    private Coroutine timerBarRoutine;

    #endregion

    #region  === Boss activation handling ============================================================ /

    private void Start()
    {
        instance = this;
        // Takes the width of the first base rect only, so all hp bars and the timer bar are
        // assumed to share this width.
        baseRectSize = hpBaseRects[0].sizeDelta.x;
        // A game reload closes the HUD through the same path as a normal exit.
        LevelManager.instance.onReloadGame += ExitBossHud;
    }

    public void EnterBossHud(CharacterHandler targetCharacter, bool isMiniboss = false, string encounterNameTerm = "")
    {
        // Wraps a single target in an array so the multi-target overload does all the work.
        EnterBossHud(new CharacterHandler[] { targetCharacter }, isMiniboss, encounterNameTerm);
    }

    public void EnterBossHud(CharacterHandler[] targetCharacters, bool isMiniboss = false, string encounterNameTerm = "")
    {
        if (isActive) {
            Debug.LogError("You have tried to init the Boss Hud twice, why would do you that?");
            return;
        }

        // If the player is dead, the HUD is not shown at all.
        if (!Character_CustomModule_PlayerController.playerCharacter.getIsAlive) {
            return;
        }

        graphicCarrier.gameObject.SetActive(true);

        hpBarsCarrier.SetActive(true);
        timerBarCarrier.SetActive(false);


        this.targetCharacters = targetCharacters;

        // With an empty term, the first target's family name term is used when a family exists;
        // otherwise the given term is translated as is.
        encounterNameText.text = LocalizationManager.GetTermTranslation(encounterNameTerm == "" && targetCharacters[0].getCharacterData.family != null ? targetCharacters[0].getCharacterData.family.getNameTerm : encounterNameTerm);
        encounterIsMiniboss = isMiniboss;

        // Both arrays start at zero, so the first OnHpChange for each target counts as a change as
        // long as its hp is nonzero.
        previousHp = new float[targetCharacters.Length];
        hpBarDeltaDrainTimes = new float[targetCharacters.Length];

        // Bars past the number of targets are hidden. Each shown bar is drawn at once by calling
        // OnHpChange with the current values. Calling it in index order makes each call match the
        // next target whose hp still differs from its cached zero.
        for (int i = 0; i < hudAnimators.Length; i++) {
            if (i < targetCharacters.Length) {
                hudAnimators[i].gameObject.SetActive(true);
                hudAnimators[i].Play("Fade In");
                OnHpChange(targetCharacters[i].getCharacterData.currentHitPoints, targetCharacters[i].getCharacterData.maximumHitPoints);

                targetCharacters[i].getDelegates.delegate_onHpChange += OnHpChange;
            } else {
                hudAnimators[i].gameObject.SetActive(false);
            }
        }

        minibossChupchik.SetActive(isMiniboss);

        foreach (CharacterHandler target in targetCharacters) {
            // Modifiers
            target.getModifierHandler.delegate_timedModifierEffectAdded += AddNewModifierEffect;
            target.getModifierHandler.delegate_timedModifierEffectRefreshed += RefreshExistingModifierEffect;
            target.getModifierHandler.delegate_timedModifierEffectRemoved += RemoveModifierEffect;

            // Replays modifiers that were already active before the HUD opened, so they get frames
            // too.
            foreach (Profile_ModifierEffect effect in target.getModifierHandler.getActiveTimedModifiers) {
                AddNewModifierEffect(effect, effect.currentDuration, effect.maxDuration, effect.getStacksCount);
            }
        }

        isActive = true;
    }

    /// <summary>
    /// Animates the fill from code over the given seconds and keeps the coroutine so ExitTimerBar
    /// can stop it.
    /// </summary>
    public void EnterTimerBar(float duration)
    {
        EnterTimerBar();
        timerBarRoutine = StartCoroutine(DepleteTimerBar(duration));
    }

    /// <summary>
    /// Lets an animator clip drive the fill instead of the coroutine.
    /// </summary>
    public void EnterTimerBar(string clip)
    {
        EnterTimerBar();
        timerBarFillAnimator.Play(clip);
    }

    /// <summary>
    /// Sets isActive without assigning targets, so a later ExitBossHud goes straight to
    /// ExitTimerBar.
    /// </summary>
    private void EnterTimerBar()
    {
        isActive = true;

        graphicCarrier.gameObject.SetActive(true);

        hpBarsCarrier.SetActive(false);
        timerBarCarrier.SetActive(true);

        hudAnimator_timer.Play("Fade In");
    }

    private System.Collections.IEnumerator DepleteTimerBar(float duration)
    {
        float timeLeft = duration;
        while (timeLeft > 0f) {
            timeLeft -= Time.deltaTime;
            // Same width formula as the hp bars. With baseRectSize 200 and duration 10, at 5 s
            // left the value is 0.5 × 200 − 200 = −100, which is half width; at 0 s left it is
            // −200.
            float value = timeLeft / duration * baseRectSize - baseRectSize;
            timerBarFill.sizeDelta = new Vector2(value, 0f);
            yield return null;
        }

        timerBarRoutine = null;
    }

    public void ExitTimerBar()
    {
        if (timerBarRoutine != null) {
            StopCoroutine(timerBarRoutine);
            timerBarRoutine = null;
        }

        hudAnimator_timer.Play("Fade Out");
        // Updating with zero time makes the animator enter Fade Out now, so the state length read
        // next belongs to that clip.
        hudAnimator_timer.Update(0f);
        isActive = false;
        // Hides the graphic only after the fade clip's length has passed.
        StartCoroutine(HideHudAfterDelay(hudAnimator_timer.GetCurrentAnimatorStateInfo(0).length));
    }

    #endregion

    // ================================================================================== //

    #region  === Loops ============================================================ /

    private void Update()
	{
        HandleHpBarDeltaDrain();
        UpdateModifierEffectFrames();
	}

    /// <summary>
    /// Once a bar's wait time has passed, its delta rect slides toward the fill width at 30 units
    /// per second and is hidden once it reaches or passes the fill.
    /// </summary>
    private void HandleHpBarDeltaDrain()
	{
        if (!isActive || targetCharacters == null) {
            return;
        }

        for (int i = 0; i < targetCharacters.Length; i++) {
            if (Time.time < hpBarDeltaDrainTimes[i]) {
                continue;
            }

            if (hpBarDeltas[i].gameObject.activeSelf) {
                hpBarDeltas[i].sizeDelta = Vector2.right * Mathf.MoveTowards(hpBarDeltas[i].sizeDelta.x, hpBarFills[i].sizeDelta.x, 30f * Time.deltaTime);
                if (hpBarDeltas[i].sizeDelta.x <= hpBarFills[i].sizeDelta.x) {
                    hpBarDeltas[i].gameObject.SetActive(false);
                }
            }
        }
	}

    #endregion

    // ================================================================================== //

    #region  === Boss departing ============================================================ /

    private System.Collections.IEnumerator HideHudAfterAnimation(int index)
	{
        // Waits one frame before reading the target's animator, then uses the length of its next
        // state minus 0.75 s as the delay before fading this bar.
        yield return null;
        // If the target is gone, the whole graphic is hidden at once.
        if (targetCharacters[index] == null) {
            HideHud();
            yield break;
        }

        yield return new WaitForSeconds(targetCharacters[index].getCharacterAnimator.GetNextAnimatorStateInfo(0).length - 0.75f);
		hudAnimators[index].Play("Fade Out");
        hudAnimators[index].Update(0f);
        StartCoroutine(HideHudAfterDelay(hudAnimators[index].GetCurrentAnimatorStateInfo(0).length));
    }

	public void ExitBossHud()
    {
        if (!isActive) {
            return;
        }

        if (targetCharacters == null) {
            ExitTimerBar();
            return;
        }

        for (int i = 0; i < targetCharacters.Length; i++) {
            // Exit
            if (targetCharacters[i].getGraphicHandler.getDeathAnimation != "") {
                StartCoroutine(HideHudAfterAnimation(i));
            } else {
                hudAnimators[i].Play("Fade Out");
                hudAnimators[i].Update(0f);
                StartCoroutine(HideHudAfterDelay(hudAnimators[i].GetCurrentAnimatorStateInfo(0).length));
            }

            targetCharacters[i].getDelegates.delegate_onHpChange -= OnHpChange;
        }

        foreach (UI_ModifierEffectsHandler_Frame f in modifierEffectFrames) {
            f.gameObject.SetActive(false);
        }

        // ExitTimerBar below also plays Fade Out on this animator, stops any running countdown and
        // clears isActive.
        hudAnimator_timer.Play("Fade Out");

        foreach (CharacterHandler target in targetCharacters) {
            // Modifiers
            target.getModifierHandler.delegate_timedModifierEffectAdded -= AddNewModifierEffect;
            target.getModifierHandler.delegate_timedModifierEffectRefreshed -= RefreshExistingModifierEffect;
            target.getModifierHandler.delegate_timedModifierEffectRemoved -= RemoveModifierEffect;
        }

        ExitTimerBar();

        isActive = false;
    }

    /// <summary>
    /// If the HUD became active again during the delay, the hide is skipped so a fresh encounter is
    /// not hidden by an old fade.
    /// </summary>
    private System.Collections.IEnumerator HideHudAfterDelay(float delay)
	{
        yield return new WaitForSeconds(delay);

        if (isActive) {
            yield break;
        }

        HideHud();
    }

    // Bars and hp
    private void OnHpChange(float current, float max)
    {
        // Stays −1 when no target's hp differs from its cached value; the change is then ignored.
        int barIndex = -1;

        // A single target always maps to bar 0 without comparing the cache. With several, the
        // first target whose hp differs from previousHp is chosen and its cache is updated.
        if (targetCharacters.Length == 1) {
            barIndex = 0;
        } else {
            for (int i = 0; i < targetCharacters.Length; i++) {
                if (targetCharacters[i].getCharacterData.currentHitPoints != previousHp[i]) {
                    barIndex = i;
                    previousHp[i] = targetCharacters[i].getCharacterData.currentHitPoints;
                    break;
                }
            }
        }

        if (barIndex == -1) {
            return;
        }

        // Negative width offset from the full size. Current 50 of max 100 with baseRectSize 200
        // gives −100; full hp gives 0.
        float rectValue = current / max * baseRectSize - baseRectSize;

        // A smaller width is damage. The first hit after the drain time sets the drain for 1 s
        // later, and each further hit before then adds 0.25 s. For example, a hit at t = 5.0 sets
        // 6.0, and another at 5.5 moves it to 6.25.
        if (hpBarFills[barIndex].sizeDelta.x > rectValue) {
            if (Time.time > hpBarDeltaDrainTimes[barIndex]) {
                hpBarDeltaDrainTimes[barIndex] = Time.time + 1f;
            } else {
                hpBarDeltaDrainTimes[barIndex] += 0.25f;
            }

            if (!hpBarDeltas[barIndex].gameObject.activeSelf) {
                hpBarDeltas[barIndex].gameObject.SetActive(true);
            }

            hudAnimators[barIndex].Play("Shake", 0, 0f);
        } else {
            // On healing the delta rect snaps to the new width, so no trail is shown.
            hpBarDeltas[barIndex].sizeDelta = Vector2.right * rectValue;
            hudAnimators[barIndex].Play("Heal", 0, 0f);
        }

        hpBarFills[barIndex].sizeDelta = new Vector2(rectValue, 0f);


        // Only miniboss encounters recolour the fill, and only when the target's parry state
        // differs from the shared last status.
        if (encounterIsMiniboss && lastParryStatus != targetCharacters[barIndex].getCharacterData.combatModule.canBeParried) {
            lastParryStatus = !lastParryStatus;

            hpBarFills[barIndex].GetComponent<Image>().color = lastParryStatus ? barStatusColor_parryable : barStatusColor_unparryable;
        }
    }

    public void HideHud()
    {
        graphicCarrier.gameObject.SetActive(false);
    }

    #endregion

    // ================================================================================== //

    #region  === Modifiers handNling ============================================================ /

    private void RefreshExistingModifierEffect(Profile_ModifierEffect modifierEffect, float currentDuration, float maxDuration, int stacksApplied)
    {
        // Updates the first active frame whose effect came from this profile; the stack count is
        // not shown.
        foreach (UI_ModifierEffectsHandler_Frame frame in modifierEffectFrames) {
            if (frame.gameObject.activeSelf && frame.getEffect.originalProfile == modifierEffect) {
                frame.UpdateDurations(currentDuration, maxDuration);
                return;
            }
        }
    }

    private void AddNewModifierEffect(Profile_ModifierEffect modifierEffect, float currentDuration, float maxDuration, int stacksApplied)
    {
        // Effects flagged as not shown never get a frame.
        if (!modifierEffect.getIsShown) {
            return;
        }

        // Find if there is a free frame
        foreach (UI_ModifierEffectsHandler_Frame frame in modifierEffectFrames) {
            if (!frame.gameObject.activeSelf) {
                frame.gameObject.SetActive(true);
                frame.SetEffect(modifierEffect, currentDuration, maxDuration);
                return;
            }
        }

        // If not > Instantiate new frame
        UI_ModifierEffectsHandler_Frame newFrame = Instantiate(modifierEffectFrames[0].gameObject, modifierEffectFrames[0].transform.parent).GetComponent<UI_ModifierEffectsHandler_Frame>();
        newFrame.SetEffect(modifierEffect, currentDuration, maxDuration);
        modifierEffectFrames.Add(newFrame);
    }

    public void RemoveModifierEffect(Profile_ModifierEffect modifierEffect)
    {
        if (!modifierEffect.getIsShown) {
            return;
        }

        UI_ModifierEffectsHandler_Frame closestEndFrame = null;
        // Start value for finding the matching frame with the shortest remaining duration; on ties
        // the earliest frame in the list wins.
        float endDuration = 9000f;

        foreach (UI_ModifierEffectsHandler_Frame frame in modifierEffectFrames) {
            if (frame.getEffect == modifierEffect && endDuration > frame.getCurrentDuration) {
                endDuration = frame.getCurrentDuration;
                closestEndFrame = frame;
            }
        }

        if (closestEndFrame != null) {
            closestEndFrame.gameObject.SetActive(false);

            // Moves the hidden frame's sibling index forward past each active frame that follows
            // it in the list, stopping at the first inactive one. This leaves it behind the
            // remaining active frames in the layout.
            bool didExit = false;
            for (int i = 0; i < modifierEffectFrames.Count; i++) {
                if (didExit) {
                    if (!modifierEffectFrames[i].gameObject.activeSelf) {
                        break;
                    }

                    closestEndFrame.transform.SetSiblingIndex(modifierEffectFrames[i].transform.GetSiblingIndex());
                    
                } else if (modifierEffectFrames[i] == closestEndFrame) {
                    didExit = true;
                }
            }
        }
    }

    /// <summary>
    /// Ticks only active frames and only while the HUD is active.
    /// </summary>
    private void UpdateModifierEffectFrames()
    {
        if (!isActive)
        {
            return;
        }

        foreach (UI_ModifierEffectsHandler_Frame frame in modifierEffectFrames) {
            if (frame.gameObject.activeSelf) {
                frame.UpdateCall();
            }
        }
    }

    #endregion
}
