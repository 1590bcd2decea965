/*
 * Reacts to the owner being absorbed by pulling it toward the absorber and running a reaction
 * action. Start subscribes OnAbsorb and OnProtectedAbsorb to the owner's delegates. OnAbsorb takes
 * the first alternative option whose required state matches the animator's current layer 0 state,
 * or falls back to the default vulnerable fields. ExecutePull then moves the owner, can snap the
 * target to the ground, ends the AI intention, stops hitting and runs the action, then applies the
 * optional flags. A protected absorb does its own pull and action with separate settings.
 */
using System;
using System.Collections;
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "Data/Character/Custom Module/On Pull")]
public class Character_CustomModule_Flying_OnAbsorbPull : Character_CustomModule 
{
    [Header("Pull Vulnerable")]
    [SerializeField] Data_Character_Action pullVulnerable_action;
    [SerializeField] float pullVulnerable_distance = 1f;
    [SerializeField] bool pullVulnerable_pullToGround = false;
    [Space]
    [SerializeField] AlternativePullingOptions[] alternativePullingOptions;
    [Space][Header("Pull Protected")]
    [SerializeField] Data_Character_Action pullProtected_action;
    [SerializeField] float pullProtected_distance = 0.5f;
    [Space(20)]
    [SerializeField][Tooltip("Sets the float value the animator's Pull Direction based on the direction from which the pull came.")] bool appliesPullDirectionToAnim = false;
    [SerializeField]bool resumePullProtection;
    [SerializeField]bool boostPullSpeed;
    [SerializeField] bool turnTowardsPuller = true;
    [SerializeField] bool applyShortProtectionToPuller;

    protected override void Start()
    {
        _owner.getDelegates.delegate_onAbsorb += OnAbsorb;
        _owner.getDelegates.delegate_onProtectedAbsorb += OnProtectedAbsorb;
    }

    public override void Update()
    {
    }
    public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        // The target is a point one unit in front of the absorber, approached by at most the given
        // distance. For example, with the owner at x=5 and an absorber at x=0 facing 1, the target
        // is x=1, and a distance of 0.5 gives x=4.5.
        if(pullProtected_distance > 0)
        {
        Vector3 pullPosition = owner.transform.position;
        pullPosition = Vector3.MoveTowards(owner.transform.position, absorber.transform.position + Vector3.right * absorber.getFacingDirection, pullProtected_distance);
         _owner.PullPosition(pullPosition, true,false,true,false);
        }
        
        if(pullProtected_action != null)
        {
        _owner.getAiController.FinishCurrentIntention();
        _owner.ExecuteAction(pullProtected_action, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction);
        }

        if(appliesPullDirectionToAnim)
        owner.getCharacterAnimator.SetFloat("Pull Direction", owner.transform.position.x - absorbPoint.x > 0 ? -1 : 1);
    }
    public void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        if(alternativePullingOptions != null && alternativePullingOptions.Length > 0)
        {
            foreach (AlternativePullingOptions apo in alternativePullingOptions)
            {
                // Only the first matching option is used, so the order of the array decides
                // between overlapping states.
                if(owner.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName(apo.requiredStateName))
                {
                    ExecutePull(absorber, absorbPoint, apo.pullVulnerable_action, apo.pullVulnerable_distance, apo.pullVulnerable_pullToGround);
                    return;
                }
            }
        }

        ExecutePull(absorber, absorbPoint, pullVulnerable_action, pullVulnerable_distance, pullVulnerable_pullToGround);
    }
    void ExecutePull(CharacterHandler absorber, Vector3 absorbPoint, Data_Character_Action action, float pullDistance, bool pullToGround)
    {
        RaycastHit hit;
        Vector3 pullPosition = owner.transform.position;

        if(pullDistance > 0) 
        pullPosition = Vector3.MoveTowards(owner.transform.position, absorber.transform.position + Vector3.right * absorber.getFacingDirection, pullDistance);
        
        if(pullToGround)
        {
            // The ray starts one collider height above the target and searches 20 units down,
            // ignoring triggers. On a miss, the unsnapped position is kept.
            if(Physics.Raycast(pullPosition + Vector3.up * owner.getCharacterCollider.height, Vector3.down, out hit, 20f, owner.getCharacterData.movementModule.interactingWithPassthroughGrounds 
            ? GlobalParameters.instance.getAllGroundMask : GlobalParameters.instance.getFrontalGroundMask, QueryTriggerInteraction.Ignore))
            {
                pullPosition = hit.point;
            }
        }

        _owner.PullPosition(pullPosition, true,false,true,false);

        _owner.getAiController.FinishCurrentIntention();
        
        _owner.StopHitting();
        _owner.ExecuteAction(action, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction);
        
        // This is computed after PullPosition, so it uses the owner's position at that point and
        // not the position before the pull.
        int pullDirection = owner.transform.position.x - absorbPoint.x > 0 ? -1 : 1;

        if(boostPullSpeed)
        _owner.StartCoroutine(AcceleratePullingSpeed(pullPosition));

        if(appliesPullDirectionToAnim)
        {
            owner.getCharacterAnimator.SetFloat("Pull Direction", pullDirection);
        }

        if(resumePullProtection)
        owner.ResumeAbsorbProtection();

        if(turnTowardsPuller)
        owner.SetFacingDirection(pullDirection);
   
        if(applyShortProtectionToPuller)
        absorber.SetProtection(0.2f);

        owner.StopAllAudioSources();

        AchievementsManager.instance.GameEvent_PullPrey();
    }

    /// <summary>
    /// A per-animator-state override of the three vulnerable pull settings, matched by state name.
    /// </summary>
    [System.Serializable]
    struct AlternativePullingOptions
    {
        public string requiredStateName;
        [Space]
        public Data_Character_Action pullVulnerable_action;
        public float pullVulnerable_distance;
        public bool pullVulnerable_pullToGround;
    }

    IEnumerator AcceleratePullingSpeed(Vector3 pullPosition)
    {
        // Moves the owner at 5 units per second for up to 0.2 seconds, which is about 1 unit at
        // most. It stops early if the owner lands exactly on the target.
        float pullAccelerationTime = 0.2f;
        while(pullAccelerationTime > 0)
        {
            pullAccelerationTime -= Time.deltaTime;
            _owner.transform.position = Vector3.MoveTowards(_owner.transform.position, pullPosition, 5 * Time.deltaTime);

            if(Vector3.Distance(_owner.transform.position, pullPosition) == 0) yield break;
            yield return null;
        }
    }
}
