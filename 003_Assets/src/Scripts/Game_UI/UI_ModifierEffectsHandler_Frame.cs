/*
 * One icon frame in the modifier effects display: SetEffect sets icon and bar colour from an
 * effect, and UpdateCall refreshes the fill from its current and maximum duration.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ModifierEffectsHandler_Frame : MonoBehaviour
{
    [SerializeField] private Image iconImage;
    [SerializeField] private Image durationFillImage;

    private Profile_ModifierEffect effect;
    private float currentDuration;
    private float maxDuration;

    public Profile_ModifierEffect getEffect { get { return effect; } }
    public float getCurrentDuration { get { return currentDuration; } }

    public void SetEffect(Profile_ModifierEffect effect, float currentDuration, float maxDuration)
    {
        this.effect = effect;
        iconImage.sprite = effect.getIcon;
        durationFillImage.color = effect.getTimerBarColor;
        UpdateDurations(currentDuration, maxDuration);
    }

    // A duration of -1 is an effect without end: the bar stays full.
    public void UpdateDurations(float currentDuration, float maxDuration)
    {
        this.currentDuration = currentDuration;
        this.maxDuration = maxDuration;
        // Example: current 3 of maximum 12 fills 0.25; a maximum of zero or less also shows full
        // instead of dividing by zero.
        durationFillImage.fillAmount = currentDuration < 0f || maxDuration <= 0f ? 1f : currentDuration / maxDuration;
    }

    public void UpdateCall()
    {
        // Needs SetEffect first, since it reads the stored effect.
        UpdateDurations(effect.currentDuration, effect.maxDuration);
    }
}
