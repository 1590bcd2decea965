/*
 * An AI intention that puts a character into a dormant, non-practical state and later wakes it.
 * OnStart runs the optional impractical action, calls TogglePractical(false), and can clear and
 * block targeting, grant protection now or after a delay, hide the weapon, zero sight and hearing,
 * and subscribe to the hit-taken and damage-done delegates. OnUpdate applies any pending
 * protection, keeps the ghost layer set, and calls Resume when the duration runs out or a target
 * appears. Resume runs once per intention: it finishes the intention, runs the resume action, can
 * drop kinematic mode, wakes the registered volume and wakes matching sleepers nearby. OnFinish
 * undoes what OnStart changed.
 */
using System.Collections;

[UnityEngine.CreateAssetMenu(menuName = "Data/AI Behaviour/Intention/Toggle Practical (Initial)")]
public class Data_AIBehaviour_Intention_TogglePractical : Data_AIBehaviour_Intention
{

    [UnityEngine.Space(20)]
    [UnityEngine.Tooltip("Set to -1 for infinity.")]
    [UnityEngine.SerializeField] private float impracticalDuration = -1;

    [UnityEngine.Space(10)]
    [UnityEngine.SerializeField] private Data_Character_Action impracticalAction;
    [UnityEngine.SerializeField] private Data_Character_Action resumeAction;

    [UnityEngine.Space]
    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("Makes the character protected while executing this intention.")]
    private bool whileImpracticalMakeProtected = true;
    /// <summary>
    /// Exactly 0 applies protection inside OnStart; any other value schedules it through
    /// protectionApplyTime, which OnUpdate polls.
    /// </summary>
    [UnityEngine.SerializeField] private float protectionApplyDelay = 0;

    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("If checked, target AI wont be able to find a target while executing this intention.")]
    private bool blockTargetAquisition = true;


    [UnityEngine.Tooltip("If checked, the AI sight range will be set to 0 while executing this intention.")]
    [UnityEngine.SerializeField] private bool blockSight = false;

    [UnityEngine.Tooltip("If checked, the AI hearing range will be set to 0 while executing this intention.")]
    [UnityEngine.SerializeField] private bool blockHearing = false;


    [UnityEngine.Tooltip("If set, objects like bombs will trigger on contact.")]
    [UnityEngine.SerializeField] private bool triggerBombs = false;
    public bool getTriggerBombs => triggerBombs;

    [UnityEngine.Space]
    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("Sets the layer of the character to CharacterGhost while executing this intention.\nThis allows other characters to go through this character.")]
    private bool setLayerToGhost = true;

    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("For how long after finishing this intention should target character retain the CharacterGhost Layer?")]
    private float resetLayerDelay = 0;


    [UnityEngine.Space]
    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("Makes the character pr")] 
    private float resumeProtectionTime = 1;

    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("Cancel this intention on taking damage.")] 
    private bool resumeOnTakingDamage = true;

    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("Cancel this intention on taking damage.")] 
    private bool resumeOnDealingDamage = true;

    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("Resume other Impractical characters nearby this character on it's resume.")]
    private float resumeNearbyRadius = 0;

    [UnityEngine.SerializeField]
    private bool resumeOnTargetAquire = false;
    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("This character will be pull to foreground on resume if it's Z axis does not equal to zero.")]
    private bool pullToForegroundOnResume = true;

    [UnityEngine.Space]
    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("Orders the Ai to face forward while Impractical. This is used for characters like the Spear Sentries.")]
    private bool facingForwardWhileImpractical = false;

    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("The the character's weapon while this action is running?")]
    private bool hideWeaponWhileImpractical = false;

    [UnityEngine.Space]
    [UnityEngine.SerializeField] private bool onResumeRemoveKinematic = false;
    [UnityEngine.SerializeField] private float removeKinematicDelay = 0;


    /// <summary>
    /// A value of -1 means no protection is pending. Any other value is the game time after which
    /// OnUpdate applies protection and resets this back to -1.
    /// </summary>
    private float protectionApplyTime = -1;
    
    private Volume_AI_TogglePracticalAdvanced assignedAdvancedVolume = null;
    public Volume_AI_TogglePracticalAdvanced getAssignedAdvancedVolume => assignedAdvancedVolume;

    private Volume_AI_TogglePractical assignedSimpleVolume = null;
    public Volume_AI_TogglePractical getAssignedSimpleVolume => assignedSimpleVolume;

    /// <summary>
    /// Set before any other work in Resume, so later triggers (timeout, damage, target found, or a
    /// neighbour's ResumeSurroundings) return at once.
    /// </summary>
    private bool didResume = false;
    private float impracticalEnterTime = 0;

    /// <summary>
    /// Captured from the character's original data rather than from the live value, and written
    /// back in OnFinish.
    /// </summary>
    private float previousSightRange;
    private float previousHearingRange;

    public override string getEditorIcon => "WowIcons/BTNAbility_Hunter_BeastTaming.jpg";

    public override void OnStart()
    {

        impracticalEnterTime = UnityEngine.Time.time;

        if (impracticalAction != null)
        {
            characterHandler.ExecuteAction(impracticalAction);
        }

        aiController.commitTime = -1;
        characterHandler.TogglePractical(false);

        if (blockTargetAquisition)
        {
            // The target is cleared before auto-targeting is blocked, so the AI starts the dormant
            // state with no target.
            aiController.getAiKnowledge.currentTarget = null;
            aiController.blockAutoTargeting = true;
        }
        
        if (whileImpracticalMakeProtected)
        {
            if (protectionApplyDelay == 0) characterHandler.SetProtection();
            else protectionApplyTime = UnityEngine.Time.time + protectionApplyDelay;
        }

        // Each handler added here is removed in OnFinish under the same flag, so changing a flag
        // while the intention runs would leave a handler attached or remove one that was never
        // added.
        if (resumeOnTakingDamage)
            characterHandler.getDelegates.delegate_combat_preHitTaken_preNotes += HitTakenResume;

        if (resumeOnDealingDamage)
            characterHandler.getDelegates.delegate_combat_onDamageDone += OnDealDamage;

        if (facingForwardWhileImpractical)
            characterHandler.SetFacingDirection(0);

        if (hideWeaponWhileImpractical)
            characterHandler.HideWeapon(true);

        if (blockSight)
        {
            previousSightRange = characterHandler.getOriginalData.aiParameters.sightRange;
            characterData.aiParameters.sightRange = 0;
        }

        if (blockHearing)
        {
            previousHearingRange = characterHandler.getOriginalData.aiParameters.hearingRange;
            characterData.aiParameters.hearingRange = 0;
        }
    }

    public override void OnUpdate()
    {


        // Example: a delay of 0.5 that starts at time 10 applies protection on the first update
        // after time 10.5.
        if (protectionApplyTime != -1 && UnityEngine.Time.time > protectionApplyTime)
        {
            protectionApplyTime = -1;
            characterHandler.SetProtection();
        }


        // Example: a duration of 5 entered at time 10 resumes on the first update after time 15.
        // Until then, the ghost layer is set again on every update.
        if (impracticalDuration != -1 && UnityEngine.Time.time - impracticalEnterTime > impracticalDuration && !didResume)
            Resume();
        else
        {
            if (setLayerToGhost)
                characterHandler.gameObject.layer = UnityEngine.LayerMask.NameToLayer("CharacterGhost");
        }



        // This check runs even when the timeout branch above has already resumed, but the
        // didResume guard makes the second call do nothing.
        if (resumeOnTargetAquire && aiController.getAiKnowledge.currentTarget != null)
        {
            Resume();
        }
    }

    private void OnDealDamage(float damageAmount)
    {
        Resume();
    }
    public void HitTakenResume(HitParameters hitParams)
    {
        // A hit that lands while the character is protected does not wake it, so delayed
        // protection leaves a window in which hits still wake the character.
        if (characterHandler.isProtected) return;
        Resume();
    }

    /// <summary>
    /// Started through characterHandler because a ScriptableObject cannot run coroutines itself. It
    /// waits the delay, then turns off kinematic mode.
    /// </summary>
    IEnumerator ResumeRigidbody(float delay, UnityEngine.Rigidbody targetRigidbody)
    {
        yield return new UnityEngine.WaitForSeconds(delay);
        targetRigidbody.isKinematic = false;
    }

    public void Resume()
    {
        if (didResume) return;
        // Because the flag is set before FinishIntention and before ResumeSurroundings, two
        // sleepers that find each other in range cannot resume each other forever.
        didResume = true;
        FinishIntention();

        if (resumeAction != null)
        {
            characterHandler.ExecuteAction(resumeAction);
        }

        if (onResumeRemoveKinematic)
        {
            if (removeKinematicDelay > 0)
                characterHandler.StartCoroutine(ResumeRigidbody(removeKinematicDelay, rigidBody));
            else
                rigidBody.isKinematic = false;
        }

        // If both volumes are registered, only the advanced one is woken.
        if (assignedAdvancedVolume != null)
        {
            assignedAdvancedVolume.WakeCall();
        }
        else if(assignedSimpleVolume != null)
        {
            assignedSimpleVolume.WakeCall();
        }

        ResumeSurroundings();
    }

    void ResumeSurroundings()
    {
        if (resumeNearbyRadius <= 0) return;
        // Finds colliders on the character layer within the radius. The exact type test below
        // skips subclasses and every other intention.
        var newCols = UnityEngine.Physics.OverlapSphere(transform.position, resumeNearbyRadius, (int)GlobalParameters.instance.getCharacterLayerMask);
        if (newCols.Length == 0) return;
        foreach (var col in newCols)
        {
            var newAI = col.GetComponent<AIController>();
            var newIntention = newAI.getCurrentIntention;
            if (newIntention == null) continue;
            if (newIntention.GetType() == typeof(Data_AIBehaviour_Intention_TogglePractical))
            {
                var newTpi = (Data_AIBehaviour_Intention_TogglePractical)newIntention;
                // When this character has a volume, a neighbour on a different volume is woken
                // directly and gets this AI's target if it has none. A neighbour that shares the
                // volume is not resumed directly; the shared volume's WakeCall is triggered again
                // instead. With no volume, every matching neighbour is resumed.
                if(assignedAdvancedVolume != null)
                {
                    if (newTpi.getAssignedAdvancedVolume != assignedAdvancedVolume)
                    {
                        if (aiController.getAiKnowledge.currentTarget != null && newAI.getAiKnowledge.currentTarget == null)
                            newAI.getAiKnowledge.currentTarget = aiController.getAiKnowledge.currentTarget;
                        newTpi.Resume();
                    }
                    else
                    {
                        assignedAdvancedVolume.WakeCall();
                    }
                }
                else if(assignedSimpleVolume != null)
                {
                    if (newTpi.getAssignedSimpleVolume != assignedSimpleVolume)
                    {
                        if (aiController.getAiKnowledge.currentTarget != null && newAI.getAiKnowledge.currentTarget == null)
                            newAI.getAiKnowledge.currentTarget = aiController.getAiKnowledge.currentTarget;
                        newTpi.Resume();
                    }
                    else
                    {
                        assignedSimpleVolume.WakeCall();
                    }
                }
                else
                {
                    newTpi.Resume();
                }
            }
        }
    }

    public override void OnFinish()
    {
        characterHandler.TogglePractical(true);

        // Impractical protection is removed first, then a timed protection of resumeProtectionTime
        // is applied.
        if (whileImpracticalMakeProtected)
        characterHandler.RemoveProtection();

        if (resumeProtectionTime > 0 && whileImpracticalMakeProtected)
            characterHandler.SetProtection(resumeProtectionTime);

        if (blockTargetAquisition)
        {
            // The target is cleared again before auto-targeting is unblocked.
            aiController.getAiKnowledge.currentTarget = null;
            aiController.blockAutoTargeting = false;
        }

        if (setLayerToGhost)
            characterHandler.ResetCharacterLayer(resetLayerDelay);

        if (resumeOnTakingDamage)
            characterHandler.getDelegates.delegate_combat_preHitTaken_preNotes -= HitTakenResume;

        if (resumeOnDealingDamage)
            characterHandler.getDelegates.delegate_combat_onDamageDone -= OnDealDamage;

        if (hideWeaponWhileImpractical)
            characterHandler.HideWeapon(false);

        // The pull target keeps y, moves x by 0.01, and sets z to 0. The move is made only when
        // the character is off the z = 0 plane.
        if (pullToForegroundOnResume && transform.position.z != 0)
        {
            var toTarget = new UnityEngine.Vector3(transform.position.x + 0.01f, transform.position.y, 0);
            characterHandler.PullPosition(toTarget, true, true, false);
        }

        aiController.UpdateWakeUpTime();

        if (blockSight)
        {
            // Restores the value captured in OnStart from the original data, not the value the
            // live data held before it was zeroed.
            characterData.aiParameters.sightRange = previousSightRange;
        }

        if (blockHearing)
        {
            characterData.aiParameters.hearingRange = previousHearingRange;
        }
    }

    /// <summary>
    /// Registers a toggle volume (With no Advanced set settings).
    /// This intention will only resume the next time a character with the same toggle volume interacts
    /// </summary>
    /// <param name="volume"></param>
    public void RegisterToggleVolume(Volume_AI_TogglePractical volume)
    {
        assignedSimpleVolume = volume;
    }

    /// <summary>
    /// Registers a toggle volume (with Advanced set settings)
    /// This intention will only resume the next time a character with the same toggle volume interacts
    /// </summary>
    /// <param name="volume"></param>
    public void RegisterToggleVolume(Volume_AI_TogglePracticalAdvanced volume)
    {
        // Resume and ResumeSurroundings check the advanced volume before the simple one, so
        // registering both makes the simple one ignored.
        assignedAdvancedVolume = volume;
    }
}
