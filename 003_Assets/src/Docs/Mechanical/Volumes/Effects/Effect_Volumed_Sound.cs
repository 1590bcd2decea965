/*
 * A sound volume whose influence multiplier is its volume slider (0 to 1, default 0.2);
 * ShowNoAudioWarning is true only when no clip is assigned.
 */
using UnityEngine;

public class Effect_Volumed_Sound : Effect_Volumed_Base
{
    [SerializeField, Range(0f, 1f)]
    float volume = 0.2f;

    [SpaceAttribute(20)]
    [SerializeField]
    AudioClip soundClip;
    public AudioClip getSoundClip => soundClip;


    protected override Color outerBoxColor => new Color(0.4f, 1f, 0.7f, 0.02f);
    protected override Color innerBoxColor => new Color(0.5f, 1f, 0.0f, 0.04f);

    protected override float getInfluencerAmountMultiplier => volume;

    bool ShowNoAudioWarning()
    {
        if (soundClip != null)
            return false;

        return true;
    }
}
