/*
 * Drives a staged sleep-and-wake sequence for groups of AI characters inside a trigger box. On
 * enable, Activate waits for the targets to initialize and sets up any left uninitialized.
 * SleepCall then puts each target into its override or the default toggle-practical intention and
 * registers this volume. When the player enters, WakeCall starts WakeSequence once. WakeSequence
 * walks the sequence items in order, waiting before each group and between targets as it resumes
 * their intentions and restores auto-rotation.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class Volume_AI_TogglePracticalAdvanced : MonoBehaviour 
{
    public Data_AIBehaviour_Intention_TogglePractical defaultPracticalIntention;

    [Space]
    public SequenceItem[] sequence;

    bool didStartup;
    bool didWake;
    bool wakingUp;
    Coroutine startupCoroutine;

    void Start()
    {
        if(sequence.Length==0)
        {
            Debug.LogError($"Advanced Toggle Volume is not set up properly.");
            gameObject.SetActive(false);
            return;
        }
        GetComponent<BoxCollider>().isTrigger = true;
    }

    private void OnEnable()
    {
        // didStartup is only set at the end of Activate, so an enable before startup finished
        // stops any running Activate and starts a fresh one.
        if (!didStartup)
        {
            if (startupCoroutine != null)
            {
                StopCoroutine(startupCoroutine);
            }
            startupCoroutine = StartCoroutine(Activate());
        }
    }

    IEnumerator Activate()
    {
        // block clears once any single target has both its AI controller and its character handler
        // initialized. Every item and every target check also yields a frame, so one pass over a
        // single item with three targets takes five frames.
        bool block = true;

        while (block)
        {
            yield return null;

            foreach (SequenceItem item in sequence)
            {
                yield return null;

                foreach (SequenceItem.ToggleGroup.TargetData t in item.group.targetsData)
                {
                    yield return null;

                    if (t.targetAi == null)
                        continue;

                    if (!t.targetAi.didInit)
                        continue;

                    if (!t.targetAi.getCharacterHandler.didInit)
                        continue;

                    block = false;
                }
            }
        }

        // Manually call the Setups for AI characters since they're not loaded yet.
        foreach (SequenceItem item in sequence)
        {
            foreach (SequenceItem.ToggleGroup.TargetData t in item.group.targetsData)
            {
                if (t.targetAi == null)
                    continue;

                if (!t.targetAi.getCharacterHandler.didInit)
                {
                    t.targetAi.getCharacterHandler.SetupCharacter();
                    yield return null;
                }
            }
        }

        yield return new WaitForSeconds(0.1f);

        startupCoroutine = null;
        didStartup = true;
        SleepCall();
    }

    void SleepCall()
    {
        didWake = false;

        foreach (SequenceItem item in sequence)
        {
            foreach (SequenceItem.ToggleGroup.TargetData t in item.group.targetsData)
            {
                if (t.targetAi == null)
                    continue;

                if (!t.targetAi.gameObject.activeSelf)
                    continue;

                // A per-target override intention wins over the volume's default; with neither,
                // only an error is logged for that target.
                if (t.overrideIntention != null)
                    t.targetAi.ExecuteIntention(t.overrideIntention, Vector2.one * -1);

                else if (defaultPracticalIntention != null)
                    t.targetAi.ExecuteIntention(defaultPracticalIntention, Vector2.one * -1);
                else
                    Debug.LogError("Volume_AiTogglePracticalAdvanced: You have'nt defined a default practical intention for this volume and " + t.targetAi + " has nothing to execute");

                ((Data_AIBehaviour_Intention_TogglePractical)t.targetAi.getCurrentIntention).RegisterToggleVolume(this);

                // The target is turned to its configured rotation and kept from auto-rotating
                // until its group wakes.
                if (t.blocksAutoRotation)
                {
                    t.targetAi.getCharacterHandler.blockAutoRotation = true;
                    t.targetAi.transform.eulerAngles = t.newRotation;
                }
            }
        }
    }

    public void WakeCall()
    {
        if (didWake)
            return;

        if (wakingUp)
            return;

        // didWake is set before the coroutine starts, so later trigger entries and calls return
        // immediately.
        didWake = true;

        StartCoroutine(WakeSequence());
    }

    IEnumerator WakeSequence()
    {
        wakingUp = true;

        foreach (SequenceItem item in sequence)
        {
            // Timing is cumulative. With item waits of 1 and 0.5 seconds and three targets at a
            // 0.15 interval in the first item, those targets wake at 1.0, 1.15 and 1.3 seconds.
            // The interval still runs after the last one, so the second item's first target wakes
            // at 1.95 seconds.
            yield return new WaitForSeconds(item.wait);

            foreach (SequenceItem.ToggleGroup.TargetData t in item.group.targetsData)
            {
                if (t.targetAi == null)
                    continue;

                if (t.blocksAutoRotation)
                    t.targetAi.getCharacterHandler.blockAutoRotation = false;

                Data_AIBehaviour_Intention currentIntention = t.targetAi.getCurrentIntention;
                if (currentIntention != null)
                {
                    // Only intentions of exactly this type are resumed; auto-rotation is restored
                    // either way.
                    if (currentIntention.GetType() == typeof(Data_AIBehaviour_Intention_TogglePractical))
                    {
                        ((Data_AIBehaviour_Intention_TogglePractical)currentIntention).Resume();
                    }
                }
                yield return new WaitForSeconds(item.group.toggleInterval);
            }
        }

        wakingUp = false;
    }

    void OnTriggerEnter(Collider col)
    {
        if (!col.CompareTag("Character"))
            return;

        if (didWake)
            return;

        // The collider's own CharacterHandler must be the player controller's character.
        if (col.transform.GetComponent<CharacterHandler>() != Character_CustomModule_PlayerController.instance.getCharacter)
            return;

        WakeCall();
    }

    [System.Serializable]
    public class SequenceItem
    {
        /// <summary>
        /// Seconds to wait before this group starts waking.
        /// </summary>
        [Range(0f, 10f)]
        public float wait;
        public ToggleGroup group;

        [System.Serializable]
        public class ToggleGroup
        {
            /// <summary>
            /// Seconds waited after each target in the group wakes, including the last.
            /// </summary>
            [Range(0f, 3f)]
            public float toggleInterval = 0.15f;
            public List<TargetData> targetsData = new List<TargetData>();

            [System.Serializable]
            public struct TargetData
            {
                public AIController targetAi;
                [Tooltip("Define this if you want to use a different practical intention for this target instead of the default one.")]
                public Data_AIBehaviour_Intention_TogglePractical overrideIntention;

                public bool blocksAutoRotation;
                public Vector3 newRotation;
            }
        }
    }
}
