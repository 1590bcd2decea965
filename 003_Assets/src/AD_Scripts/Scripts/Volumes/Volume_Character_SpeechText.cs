/*
 * Shows a scripted series of speech lines over characters when the player enters the volume.
 * Activate refuses to run if any listed speaker is dead or, optionally, already has a combat
 * target; otherwise it starts HandleSpeechSequence. That coroutine writes each line after its
 * delay, localized when a term is set, and can cancel mid-way on combat. repeatTimes is shared by
 * Activate, OnCharacterExit and the coroutine to decide whether another pass runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class Volume_Character_SpeechText : Volume_Base
{
    [SerializeField] [Tooltip("If checked, the speech sequence will be interrupted when any of the targeted characters find a target.")]
    bool cancelOnEnterCombat = true;
    [SerializeField] [Tooltip("If checked, the speech sequence will restart after the last text duration ends.")]
    bool repeatSequence = false;
    [SerializeField] [Tooltip("If checked, this sequence could repeat itself if ordered to do so.")]
    bool canRepeatOnOrder = false;

    [Space]
    [SerializeField] SpeechData[] speechData;

    [System.Serializable] private class SpeechData
    {
        [Space(10)] public float delayTime;
        [Space(5)] public CharacterHandler targetCharacter;

        public float textDuration;
        [SerializeField] public Profile_SoundEffect playSep;
        [Space] [SerializeField] bool createOrUpdateTerm;
        [Multiline] public string text;

        public void CreateOrUpdateTerm()
        {
            CreateOrUpdateTerm(true);
        }

        public void CreateOrUpdateTerm(bool save)
        {
        }

        [SerializeField][TermsPopup("")] public string textTerm = "";
    }

    /// <summary>
    /// Passes still to run: -1 means repeat indefinitely, and a positive value counts down once per
    /// pass.
    /// </summary>
    private int repeatTimes = 1;
    bool didTrigger = false;
    CharacterHandler previousCharacter;

    protected override void OnCharacterEnter(CharacterHandler character)
    {
        if (character != Character_CustomModule_PlayerController.playerCharacter)
            return;

        Activate();
    }

    protected override void OnCharacterExit(CharacterHandler character)
    {
        if (!didTrigger || character != Character_CustomModule_PlayerController.playerCharacter)
            return;

        // Setting one pass lets the current pass finish and then end; re-entering before then sets
        // it back to -1 through Activate.
        if (repeatSequence)
        {
            repeatTimes = 1;
        }
    }

    public void Activate()
    {
        // While a sequence is running, a new activation starts nothing; it only restores endless
        // repetition when repeating is enabled.
        if(didTrigger)
        {
            if(repeatSequence)
            {
                repeatTimes = -1;
            }
            return;
        }

        foreach(SpeechData sd in speechData)
        {
            if(sd.targetCharacter != null)
            {
                // A dead speaker suppresses the sequence for good, since didTrigger stays set.
                if(!sd.targetCharacter.getIsAlive)
                {
                    didTrigger = true;
                    return;
                }
            }
        }

        if(cancelOnEnterCombat && isAnyTargetInCombat)
        {
            didTrigger = true;
            return;
        }

        StartCoroutine(HandleSpeechSequence());
    }

    IEnumerator HandleSpeechSequence()
    {
        didTrigger = true;
        repeatTimes = (repeatSequence) ? -1 : 1;
        while (repeatTimes > 0 || repeatTimes == -1)
        {
            float finalDelayTime = 0.0f;

            foreach (SpeechData sd in speechData)
            {
                if (sd.delayTime > 0.0f)
                {
                    yield return new WaitForSeconds(sd.delayTime);
                }

                // Combat cancellation clears speech text on every target and ends the coroutine,
                // leaving didTrigger set so the sequence does not start again.
                if (cancelOnEnterCombat && isAnyTargetInCombat)
                {
                    foreach (SpeechData sdCancel in speechData)
                    {
                        if (sdCancel.targetCharacter != null)
                        {
                            sdCancel.targetCharacter.ExitSpeechText();
                        }
                    }

                    yield break;
                }

                // An entry without a character reuses the last speaker; if there is none, the
                // sequence ends.
                CharacterHandler target = sd.targetCharacter ?? previousCharacter;
                if (target == null)
                    yield break;

                if (target.gameObject.activeSelf)
                {
                    target.WriteSpeechText((sd.textTerm == "") ? sd.text : LocalizationManager.GetTranslation(sd.textTerm), sd.textDuration);
                    if (sd.playSep != null)
                    {
                        sd.playSep.PlayAtPoint(target.transform.position);
                    }
                    previousCharacter = target;
                    // Only the last shown line sets the pause before a repeat, so a 3-second line
                    // gives a 4-second wait.
                    finalDelayTime = sd.textDuration + 1.0f;
                }
            }

            if (repeatSequence && finalDelayTime > 0.0f)
            {
                yield return new WaitForSeconds(finalDelayTime);
            }
            else if (repeatSequence)
            {
                // If no line was shown, one frame is still yielded so an endless repeat cannot
                // loop within a single frame.
                yield return null;
            }

            if (repeatTimes > 0)
            {
                repeatTimes--;
                // Clearing didTrigger after the last pass lets Activate start the sequence again;
                // without repeat or repeat-on-order it stays locked.
                if (repeatSequence || canRepeatOnOrder)
                {
                    didTrigger = false;
                }
            }
        }
    }

    bool isAnyTargetInCombat 
    {
        get 
        {
            foreach(SpeechData sd in speechData)
            {
                if (sd == null || sd.targetCharacter == null)
                    continue;

                if (!sd.targetCharacter.didInit)
                    continue;

                // A character counts as in combat when its AI knowledge holds a current target;
                // uninitialized characters are skipped.
                if(sd.targetCharacter.getAiController.getAiKnowledge.currentTarget != null)
                    return true;
            }

            return false;
        }
    }
}
