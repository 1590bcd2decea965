/*
 * Moves an AI character to a chosen target point during a shift. OnStart runs the start action and
 * sets up the timers. OnUpdate waits for shiftStartDelay, then calls ShiftStart, which picks and
 * grounds the point through InitFirstTargetLocation. After that, each frame OnUpdate re-tracks the
 * target and calls UpdateMovement, which writes transform.position directly over a fixed time, at
 * a speed, or by teleporting. Reaching the point or a limit either calls ShiftFinish at once or
 * schedules it through StartShiftFinishTimeCount. ShiftFinish runs the end action and ends the
 * intention, either directly or on the next animation event, and OnFinish restores the collider,
 * physics and effects.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = ("Data/AI Behaviour/Intention/Shift Movement"))]
public class Data_AIBehaviour_Intention_ShiftMovement : Data_AIBehaviour_Intention
{
    /// <summary>
    /// Min/max ranges for a random offset. TargetPlusOffset adds the X range horizontally and the Y
    /// range vertically, and teleports re-apply the Y range after grounding.
    /// </summary>
    [SerializeField] private Vector2 targetingOffsetX = Vector2.zero;
    [SerializeField] private Vector2 targetingOffsetY = Vector2.zero;
    /// <summary>
    /// Used only by AcrossTarget: the point lies this far past the target, on the side opposite the
    /// caster.
    /// </summary>
    [SerializeField, Tooltip("How far across the target will this intention aim?")] private float acrossDistance = 4;
    [SerializeField] private bool considerTargetSpeed = true;
    /// <summary>
    /// Scales the target's movement vector x directly, and its rigidbody velocity x by this value
    /// divided by 45, when leading the target point.
    /// </summary>
    [SerializeField] private float considerMovementMultiplier = 20;

    [Space]
    [Header("Move the character to the target position")]
    [Header("and execute an action uppon reach.")]
    [Header("Useful for actions like the Fidus Leap.")]
    [Space(20)]
    [SerializeField] private Data_Character_Action shiftStartAction;
    [SerializeField] Data_Character_Action shiftEndAction;

    /// <summary>
    /// Backing field for targetPoint. Writing it through the property applies the minimum/maximum
    /// distance clamps; the collider check in UpdateMovement writes here directly and skips them.
    /// </summary>
    Vector3 _targetPoint = Vector3.zero;

    [Space]
    [SerializeField] private ShiftTarget targeting = ShiftTarget.TargetInitial;
    [SerializeField] private TeleportPointPicking teleportTargeting = TeleportPointPicking.Nearby;
    [SerializeField] private bool requiresGround = true;
    [SerializeField, Tooltip("Will cast a ray to find ground up to this distance. This is measured from target position.")] private float groundDistance = 2;
    [SerializeField] private float widePointWidth = 1;
    [SerializeField, Tooltip("Use this to define a minumum distance from the caster's initial point. Leave 0 for no effect. Example: Use this to control leaping character target point so they will always jump in an arc.")] private float minimumDistance = 0;
    [SerializeField, Tooltip("Use this to define a maximum distance the character can travel using this intention. Leave 0 for no effect." +
                             "Unlike the distanceLimit parameter, this directly affects the targetPoint param.")] private float maximumDistance = 0;
    [SerializeField, Tooltip("If checked, target point must have a width suitable to fit the caster. Target point will be reset if no such a point is found.")] private bool requireWidePoint = false;
    [SerializeField, Tooltip("If checked, the layer of the target ground must not be Default (Unsafe).")] private bool requireSafeGround = false;
    [SerializeField] private bool interactWithPassthroughs = true;
    [SerializeField] private bool canPassPhysicalColliders = true;

    [Space(20)]
    [SerializeField, Tooltip("If toggled, the shift movement intention will only be finished on the next animation event happening after the ShiftEnd action. Use this if you want to re-enable the colliders a little bit later.")]
    private bool waitForAnimationEvent = false;
    [SerializeField] private float moveToTargetTime = 0.65f;
    [SerializeField] private float movementSpeed = 2;

    [SerializeField, Tooltip("If this is unchecked, the character wont move on the Y axis.")] 
    private bool moveY = true;
    [SerializeField, Tooltip("If checked, the character will face it's target one movement start.")] 
    private bool faceTargetOnMovementStart = false;
    [SerializeField, Tooltip("If checked, it will face towards it's move vector when the intention is completed.")] 
    bool faceForward;
    [SerializeField] private float YSpeedMultiplier = 1.5f;
    [SerializeField, Tooltip("This slow down the movement speed when the character comes close to it's target. Use this to smooth out leap attacks.")] 
    private bool slowsNearTarget = false;
    [SerializeField, Tooltip("How fast will the movement of this character accelerate.")] 
    private float accelerationSpeed = -1;
    [SerializeField, Tooltip("The character will start slowing down around that distance.")] 
    private float slowStartDistance = 4;
    [SerializeField, Tooltip("If checked, Shift End action will execute as soon as slowStartDistance takes effect.")] 
    private bool executeShiftEndOnSlowStart = false;
    
    [Space]
    [SerializeField, Tooltip("Finish shift on reaching the target. Uncheck this for timed attacks like the Fidus leap.")]
    private bool finishOnReach = true;
    [SerializeField, Tooltip("Define this for a minumum shift time.")]
    private float minimumShiftTime = 2;
    [SerializeField, Tooltip("Define this for a maximum shift time. Stops shifting after this timer is over. Set to -1 for a very high value.")] 
    private float shiftTimeLimit = 4;
    [SerializeField, Tooltip("This intention will finish movement once the character touches the ground.\nUse this for diving flying characters like the Bee.")] 
    private bool finishOnGround;
    [SerializeField, Tooltip("How far can the AI moving using this intention? Set to -1 for a very high value.")]
    private float distanceLimit = 10;

    [SerializeField] private bool disableCollider = true;

    [Space]
    [SerializeField] private ShiftType shiftType = ShiftType.Movement;
    [SerializeField] private MovementType movementType = MovementType.Time;

    [Space]
    [Tooltip("Delay time before the collider of the character is disabled. Dont set it too high.")]
    [SerializeField]
    private float shiftStartDelay = 0.5f;
    [Space]
    [SerializeField, Tooltip("Time to wait before starting to move. Use this to time the movement with the animation.")] 
    float movementStartDelay = 0;
    [Tooltip("Delay time after the character is close enough to it's target before it fires the ShiftEnd action.")]
    [SerializeField]
    private float shiftEndDelayTime = 0.75f;

    [SerializeField, Tooltip("Set the layer of the character to CharacterGhost?")] private bool setGhost = true;
    [SerializeField, Tooltip("How long after shift finish it will take before the layer of the caster resets.")] private float ghostLayerDelayTime = 1;
    [SerializeField] private bool setProtection;
    [Tooltip("Effect displayed when the shiftEndDelayTime starts count.")]
    [SerializeField]
    private ParticleSystem shiftEndDelayTimeEffectPrefab = default;
    [Tooltip("This is the effect that will be displayed over the current target position of the shift. \nExample: the shadow of the Fidus leap intention.")]
    [SerializeField] private ParticleSystem targetPointIndicatorPrefab = default;
    [Tooltip("Sound to be played when the shiftEndDelayTime starts count.")]
    [SerializeField] private EffectHandler.CommonSoundData shiftEndWarningSound;
    [SerializeField] private Vector3 pointIndicatorOffset = Vector3.up * 0.05f;
    /// <summary>
    /// Per-axis speeds for time-based movement: the absolute x and y distance to the target divided
    /// by the time remaining.
    /// </summary>
    private Vector3 moveVector = Vector3.zero;

    /// <summary>
    /// Time moves the character so it arrives after moveToTargetTime; Speed moves it at
    /// movementSpeed, with optional slowdown and acceleration.
    /// </summary>
    private enum MovementType
    {
        Time,
        Speed
    }

    /// <summary>
    /// Script skips point selection entirely, so targetPoint must be assigned from outside.
    /// Target-based modes fall back to RandomAround when there is no current target.
    /// </summary>
    public enum ShiftTarget
    {
        TargetInitial,
        TargetInitialMinusScale,
        TargetFollow,
        TargetFollowMinusScale,
        RandomAround,
        RandomBehind,
        RandomInFront,
        StartingPoint,
        TargetPlusOffset,
        AcrossTarget,

        OwnerPoint,
        TeleportPoint,
        Script,
        ParentPoint
    }

    private enum ShiftType
    {
        Movement,
        Teleport
    }

    /// <summary>
    /// Applies only when the character has three or more teleport points; with one or two, the
    /// choice is fixed in InitFirstTargetLocation.
    /// </summary>
    private enum TeleportPointPicking
    {
        Nearby,
        Distant,
        Random,
        First
    }

    Vector3 currentPoint = Vector3.zero;
    Vector3 startingPoint = Vector3.zero;
    ParticleSystem targetPointIndicatorParticle;
    bool leftGround;
    /// <summary>
    /// Guard so ShiftFinish runs its side effects once; UpdateMovement also stops moving once it is
    /// set.
    /// </summary>
    bool didShiftFinish = false;
    /// <summary>
    /// Time at which a delayed ShiftFinish fires. Zero means no finish is scheduled, and it doubles
    /// as the "already scheduled" flag.
    /// </summary>
    float fireShiftFinishOnTime = 0;
    /// <summary>
    /// Signed x offset chosen once for AcrossTarget, so the follow step in OnUpdate keeps the point
    /// on the same side of the target.
    /// </summary>
    float acrossTargetOffset = 0;
    /// <summary>
    /// Reset to the finish time by ShiftFinish, so OnAnyAnimationEvent measures elapsed time from
    /// the finish rather than the start.
    /// </summary>
    float shiftStartTime;
    float movementStartTime;
    bool shiftStarted;
    bool didExecuteShiftEnd = false;
    bool faceTargetOnMovementStart_didRotate = false;
    public override string getEditorIcon => "WowIcons/priest_spell_leapoffaith_a.jpg";
    /// <summary>
    /// Shared result of the latest ground raycast. ShiftStart reads the collider from the grounding
    /// cast in InitFirstTargetLocation to test the layer.
    /// </summary>
    RaycastHit raycastHit;

    Transform _targetTransform;
    CharacterHandler targetCharacter;
    public Vector3 targetPoint
    {
        get 
        {
            
            return _targetPoint;
        }
        // Clamps only the x coordinate, though the check uses full 3D distance, and is skipped
        // while startingPoint is zero. Example: start (2,0,0), value (3,1,0), minimumDistance 4
        // gives distance about 1.41, so x becomes 2+4 = 6, giving (6,1,0). With maximumDistance 5
        // and value (20,0,0), x becomes 7.
        set
        {
            if(minimumDistance > 0 && startingPoint != Vector3.zero && Vector3.Distance(startingPoint, value) < minimumDistance)
            {
                value = new Vector3(startingPoint.x + minimumDistance * (value.x - startingPoint.x > 0 ? 1 : -1), value.y, value.z);
            }
            if (maximumDistance > 0 && startingPoint != Vector3.zero && Vector3.Distance(startingPoint, value) > maximumDistance)
            {
                value = new Vector3(startingPoint.x + maximumDistance * (value.x - startingPoint.x > 0 ? 1 : -1), value.y, value.z);
            }
            _targetPoint = value;
        }
    }
    public Transform targetTransform
    {
        get
        {
            return _targetTransform;
        }
        set
        {
            _targetTransform = value;
        }
    }
    float _accelerationValue;
    public float accelerationValue
    {
        get
        {
            return _accelerationValue;
        }
        set
        {
            _accelerationValue = value;
        }
    }
    /// <summary>
    /// True when the character is within half its width of the point, when it is level with the
    /// point (finishOnGround diving), when it is close after minimumShiftTime, when it is farther
    /// than distanceLimit from the start, or when it has landed after leaving the ground. Example:
    /// width 1, so within 0.5 units counts as reached when finishOnReach is set.
    /// </summary>
    bool canFinishCharge
    {
        get
        {
            //Very close to target, finish moving
            if(finishOnReach && Vector2.Distance(currentPoint, targetPoint) < characterHandler.getCharacterData.othersModule.characterWidth / 2)
            {
                return true;
            }
            //Finish move when near the ground
            if(finishOnReach && moveY && finishOnGround && Mathf.Abs(currentPoint.y - targetPoint.y) < 0.3f)
            {
                return true;
            }
            //Time limit simply cuts off the intention, no matters if it reached the end or not.
            if((Time.time - shiftStartTime > minimumShiftTime && Vector2.Distance(currentPoint, targetPoint) < 0.3f) || (distanceLimit != -1 && Vector2.Distance(currentPoint, startingPoint) > distanceLimit))
            {
                return true;
            }
            if(finishOnGround && leftGround && characterHandler.onGround)
            {
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// Without a start action the intention ends at once. Otherwise it records the start position
    /// and time that OnUpdate's delays are measured from, then fires the start action.
    /// </summary>
    public override void OnStart()
    {
        if(shiftStartAction == null)
        {
            Debug.LogError("You did not set Shift Start/End Action correctly.");
            FinishIntention();
            return;
        }
        currentPoint = transform.position;
        startingPoint = transform.position;
        shiftStartTime = Time.time;
        // -1 is a sentinel for "no limit", replaced by a large number so the later comparisons
        // need no special case.
        if(distanceLimit == -1)
        {
            distanceLimit = 9000;
        }
        if(shiftTimeLimit == -1)
        {
            shiftTimeLimit = 9000;
        }
        if(targetPointIndicatorPrefab != null && shiftType == ShiftType.Movement)
        {
            // The indicator is created hidden and moved under the character's parent so it does
            // not move with the character; OnUpdate shows it after movementStartDelay.
            var prefab = Instantiate(targetPointIndicatorPrefab.gameObject, transform.position + pointIndicatorOffset, Quaternion.identity);
            targetPointIndicatorParticle = prefab.GetComponent<ParticleSystem>();
            targetPointIndicatorParticle.gameObject.SetActive(false);
            targetPointIndicatorParticle.transform.parent = characterHandler.transform.parent;
        }

        if(faceForward)
        {
            characterHandler.SetFacingDirection(0);
        }
        characterHandler.ExecuteAction(shiftStartAction);
        // Keeps the AI committed while the shift runs; OnAnyAnimationEvent later replaces this
        // with the remaining end-action time.
        aiController.commitTime = -1;
    }

    /// <summary>
    /// Called once from ShiftStart to pick the point for the chosen ShiftTarget. It leads the point
    /// by the target's speed, then snaps it to ground with a downward ray, and finishes the shift
    /// if no ground is found. It returns early for Script, and after ShiftFinish on failure.
    /// </summary>
    void InitFirstTargetLocation()
    {
        if(targeting == ShiftTarget.Script)
        {
            return;
        }
        targetPoint = transform.position;
        // Horizontal nudge used only for TargetInitialMinusScale. It is applied to the ground ray
        // origin, not stored in targetPoint.
        var yOffset = Vector3.zero;
        if(targeting == ShiftTarget.TargetInitial || targeting == ShiftTarget.TargetInitialMinusScale || targeting == ShiftTarget.TargetFollow || targeting == ShiftTarget.TargetFollowMinusScale || targeting == ShiftTarget.TargetPlusOffset || targeting == ShiftTarget.AcrossTarget)
        {
            if (aiController.getAiKnowledge.currentTarget != null)
            {
                targetCharacter = aiController.getAiKnowledge.currentTarget;
                _targetTransform = targetCharacter.transform;
                targetPoint = _targetTransform.position;

                if (targeting == ShiftTarget.TargetInitialMinusScale)
                {
                    // Both collider radii plus 0.3, toward the caster's side. Example: radii 0.5
                    // and 0.4 give 1.2 units. The sign is +1 when the caster is to the right of
                    // the target.
                    yOffset += (Vector3.right) * (characterHandler.getCharacterCollider.radius + aiController.getAiKnowledge.currentTarget.getCharacterCollider.radius + 0.3f) * (transform.position.x - _targetTransform.position.x > 0 ? 1 : -1);
                }
                else if(targeting == ShiftTarget.TargetPlusOffset)
                {
                    targetPoint += ((Vector3)Vector2.right * Random.Range(targetingOffsetX.x, targetingOffsetX.y));
                    targetPoint += ((Vector3)Vector2.up * Random.Range(targetingOffsetY.x, targetingOffsetY.y));
                }
                else if(targeting == ShiftTarget.AcrossTarget)
                {
                    // Example: caster at x=0, target at x=5, so value is +1 and the point becomes
                    // x=5+acrossDistance, past the target on the far side.
                    var value = (transform.position.x - targetPoint.x > 0) ? -1 : 1;
                    acrossTargetOffset = acrossDistance * value;
                    targetPoint += ((Vector3)Vector2.right * acrossTargetOffset);
                }
                // Turns instantly to face the computed point so the start animation and later
                // FaceTowardsPoint agree.
                if(characterHandler.IsFacingTowardsPoint(targetPoint) == false)
                {
                    characterHandler.SetFacingDirectionInstant(characterHandler.getFacingDirection * -1);
                }
            }
            else
            {
                // Switching the field here lets the RandomAround branch below pick a point in the
                // same call.
                targeting = ShiftTarget.RandomAround;
            }
        }
        if (targeting == ShiftTarget.RandomAround)
        {
            // A random x within ±distanceLimit, at the current height. The ground ray below then
            // settles it onto a floor.
            targetPoint = transform.position + new Vector3(Random.Range(-1f,1f) * distanceLimit, 0);
        }
        else if (targeting == ShiftTarget.RandomInFront)
        {
            targetPoint = transform.position + new Vector3(Random.value * characterHandler.getFacingDirection * distanceLimit, 0);
        }
        else if (targeting == ShiftTarget.RandomBehind)
        {
            targetPoint = transform.position + new Vector3(-Random.value * characterHandler.getFacingDirection * distanceLimit, 0);
        }
        else if(targeting == ShiftTarget.OwnerPoint)
        {
            targetPoint = transform.position;
        }
        else if(targeting == ShiftTarget.ParentPoint)
        {
            targetPoint = transform.parent.position;
        }
        else if(targeting == ShiftTarget.StartingPoint)
        {
            targetPoint = aiKnowledge.startingPosition;
        }
        else if(targeting == ShiftTarget.TeleportPoint)
        {
            var ports = characterHandler.getTeleportPoints;
            if (ports == null || ports.Length == 0)
            {
                Debug.Log(characterHandler.gameObject + ": ShiftMovement intention tries to TeleportPoint but the character the intention is executed on does not have TeleportPoints array defined." + 
                    "\nYou can find the TeleportPoints array under character base -> Misc.", characterHandler.gameObject);
                ShiftFinish();
                return;
            }
            else if(ports.Length == 1)
            {
                targetPoint = ports[0].position;
            }
            else if(ports.Length == 2)
            {
                // With two points, the one farther from the caster is chosen: index 0 when point 0
                // is farther, otherwise index 1.
                targetPoint = ports[Vector3.Distance(transform.position, ports[0].position) > Vector3.Distance(transform.position, ports[1].position) ? 0 : 1].position;
            }
            else
            {
                // With three or more points, the nearest one is found first (9000 acts as "none
                // yet") and excluded from all choices except First.
                var greatestDistance = 9000f;
                var nearestPoint = Vector3.zero;
                var secondNearestPoint = Vector3.zero;
                Transform firstNearestPortal = null;
                foreach(var p in ports)
                {
                    if (p == null)
                    {
                        continue;
                    }
                    var distance = Vector3.Distance(transform.position, p.position);
                    if(distance < greatestDistance)
                    {
                        greatestDistance = distance;
                        firstNearestPortal = p;
                    }
                }
                //Pick a random point
                if (teleportTargeting == TeleportPointPicking.Random)
                {
                    var tempList = new List<Transform>();
                    foreach (var p in ports)
                    {
                        if (p == null || p == firstNearestPortal)
                        {
                            continue;
                        }
                        tempList.Add(p);
                    }
                    // Picks uniformly among the non-null points other than the nearest.
                    targetPoint = tempList[Random.Range(0, tempList.Count)].position;
                }
                //Pick first point
                else if (teleportTargeting == TeleportPointPicking.First)
                {
                    targetPoint = ports[0].position;
                }
                else
                {
                    // greatestDistance 0 means nothing has been chosen yet. The best match becomes
                    // nearestPoint, and the previous best or a skipped candidate becomes
                    // secondNearestPoint.
                    bool pickFarthest = teleportTargeting == TeleportPointPicking.Distant;
                    greatestDistance = 0;
                    foreach (var p in ports)
                    {
                        if (p == null || p == firstNearestPortal)
                        {
                            continue;
                        }
                        var distance = Vector3.Distance(transform.position, p.position);
                        if (greatestDistance == 0 || (pickFarthest && distance > greatestDistance || !pickFarthest && distance < greatestDistance))
                        {
                            if (nearestPoint != Vector3.zero)
                            {
                                secondNearestPoint = nearestPoint;
                            }
                            nearestPoint = p.position;
                            greatestDistance = distance;
                        }
                        else
                        {
                            secondNearestPoint = p.position;
                        }
                    }
                    // Coin flip between the best and the runner-up, so repeated teleports do not
                    // always land on the same point.
                    targetPoint = Random.value > .5f ? nearestPoint : secondNearestPoint;
                }
            }
        }

        // Leads a moving target. Example: movement vector x 0.1 with multiplier 20 adds 2 units;
        // velocity x 4 adds 4*20/45, about 1.78 units more.
        if (considerTargetSpeed && aiKnowledge.currentTarget != null)
        {
            targetPoint += Vector3.right * aiKnowledge.currentTarget.getMovementHandler.currentMovementVector.x * considerMovementMultiplier;
            targetPoint += Vector3.right * aiKnowledge.currentTarget.getRigidBody.velocity.x * (considerMovementMultiplier / 45);
        }

        if (requiresGround)
        {
            var layer = interactWithPassthroughs ? GlobalParameters.instance.getAllGroundMask : GlobalParameters.instance.getFrontalGroundMask;
            // Casts down from one unit above the point, up to groundDistance, ignoring triggers.
            // Passthrough ground is included only when interactWithPassthroughs is set.
            if (Physics.Raycast(targetPoint + yOffset + Vector3.up, Vector3.down, out raycastHit, groundDistance, layer, QueryTriggerInteraction.Ignore))
            {
                targetPoint = raycastHit.point;
            }
            else
            {
                //Try from negative
                if ((targeting.ToString().Contains("Target") && aiController.getAiKnowledge.currentTarget != null))
                {
                    if(Physics.Raycast(targetPoint - yOffset + Vector3.up, Vector3.down, out raycastHit, groundDistance, layer, QueryTriggerInteraction.Ignore))
                    {
                        targetPoint = raycastHit.point;
                    }
                    else
                    {
                        ShiftFinish();
                        return;
                    }
                }
                //No valid ground, just finish the intention.
                else
                {
                    ShiftFinish();
                    return;
                }
            }
        }
        else
        {
            // Without ground snapping, classification 0 movement shifts stay at the caster's
            // current height.
            if(characterData.classification == 0 && shiftType == ShiftType.Movement)
            {
                targetPoint = new Vector3(targetPoint.x, transform.position.y);
            }
        }
        // Sets "Target Side" only on animators that declare it: -1 when the point is left of the
        // character, 1 otherwise. The return only exits the loop early.
        foreach(var p in characterAnimator.parameters)
        {
            if(p.name == "Target Side")
            {
                characterAnimator.SetFloat("Target Side", characterHandler.transform.position.x - targetPoint.x > 0 ? -1 : 1);
                return;
            }
        }
    }
    /// <summary>
    /// Checks that both edges of a widePointWidth span have ground within 0.5 units below a point
    /// 0.25 above. It probes T twice, then T−w/2, T+w/2, T−w, T+w (where w/2 is halfWidth), and
    /// stores the first point that passes.
    /// </summary>
    bool ValidateWidePoint()
    {
        var testPoint = targetPoint;
        var index = 0;
        var sign = 1;
        var halfWidth = widePointWidth / 2;
        var layer = interactWithPassthroughs ? GlobalParameters.instance.getAllGroundMask : GlobalParameters.instance.getFrontalGroundMask;
        while(index < 6)
        {
            if(Physics.Raycast(testPoint + Vector3.up * 0.25f + Vector3.right * halfWidth, Vector3.down, 0.5f, layer)
                && Physics.Raycast(testPoint + Vector3.up * 0.25f - Vector3.right * halfWidth, Vector3.down, 0.5f, layer))
            {
                targetPoint = testPoint;
                return true;
            }
            testPoint += Vector3.right * sign * index * halfWidth;
            sign *= -1;
            index += 1;
        }
        return false;
    }
    /// <summary>
    /// Runs once after shiftStartDelay. It picks the point and may abort on wide-point or
    /// safe-ground checks. Otherwise it makes the body kinematic so direct position writes are not
    /// fought by physics, and applies the collider, ghost and protection settings.
    /// </summary>
    void ShiftStart()
    {
        InitFirstTargetLocation();
        // Initial per-axis speed. Example: dx 6, dy 1.5, moveToTargetTime 0.65 gives about (9.23,
        // 2.31) units per second. OnUpdate recomputes it every frame in Time mode.
        moveVector = new Vector3(Mathf.Abs(transform.position.x - targetPoint.x), Mathf.Abs(transform.position.y - targetPoint.y)) / moveToTargetTime;

        if (requireWidePoint && ValidateWidePoint() == false)
        {
            currentPoint = transform.position;
            ShiftFinish();
        }
        // Uses the collider from the grounding raycast in InitFirstTargetLocation.
        if(requireSafeGround && raycastHit.collider != null && raycastHit.collider.gameObject != null && raycastHit.collider.gameObject.layer == LayerMask.NameToLayer("Default (Unsafe)"))
        {
            currentPoint = transform.position;
            ShiftFinish();
        }

        // Set by either check above, or by InitFirstTargetLocation failing; none of the movement
        // setup is applied then.
        if(didShiftFinish)
        {
            return;
        }
        if(accelerationSpeed <= 0)
        {
            // Without acceleration, speed starts at full; otherwise UpdateMovement ramps
            // accelerationValue up to 1.
            accelerationValue = 1;
        }
        characterHandler.FaceTowardsPoint(targetPoint);
        rigidBody.isKinematic = true;
        if(setProtection)
        {
            characterHandler.SetProtection();
        }
        // ShiftStart runs about shiftStartDelay after shiftStartTime, so this places movement
        // start near shiftStartTime + movementStartDelay. Example: 0.8 and 0.5 give now + 0.3.
        movementStartTime = Time.time + Mathf.Max(movementStartDelay - shiftStartDelay, 0);
        currentPoint = transform.position;
        startingPoint = transform.position;
        if(disableCollider)
        {
            characterHandler.getCharacterCollider.enabled = false;
        }
        if (setGhost)
        {
            characterHandler.gameObject.layer = LayerMask.NameToLayer("CharacterGhost");
        }

        shiftStarted = true;
    }
    /// <summary>
    /// Before the shift starts, this only waits for shiftStartDelay. Afterwards it updates the
    /// target point, the time limit and the delayed finish, then advances movement.
    /// </summary>
    public override void OnUpdate()
    {
        // During hit freeze both the start time and the limit slide forward by the frame time, so
        // frozen frames do not count toward any timer.
        if(characterHandler.getCombatHandler.isHitFrozen)
        {
            shiftTimeLimit += Time.deltaTime;
            shiftStartTime += Time.deltaTime;
        }

        if(shiftStarted)
        {
            //Target died
            if(aiController.getAiKnowledge.currentTarget == null && targeting != ShiftTarget.StartingPoint && targeting != ShiftTarget.TeleportPoint)
            {
                FinishIntention();
                return;
            }

            if(requiresGround == false && characterData.classification == 0 && shiftType != ShiftType.Teleport)
            {
                targetPoint = new Vector3(targetPoint.x, transform.position.y);
            }

            // Records leaving the ground once, so canFinishCharge can end the shift on landing.
            if (finishOnGround && leftGround == false && characterHandler.onGround == false)
            {
                leftGround = true;
            }
            //Shift finish count reached
            if(Time.time - shiftStartTime > shiftTimeLimit + shiftStartDelay)
            {
                StartShiftFinishTimeCount();
            }
            //Display the target position
            if(targetPointIndicatorParticle != null && Time.time - shiftStartTime > movementStartDelay)
            {
                targetPointIndicatorParticle.gameObject.SetActive(true);
                
            }
            if(targetCharacter != null)
            {
                // Follow modes re-read the target's position only while it is not dashing, so a
                // dash does not drag the point along.
                if(targetCharacter.getIsDashing == false)
                {
                    if(targeting == ShiftTarget.TargetFollow)
                    {
                        targetPoint = _targetTransform.position;
                    }
                    else if(targeting == ShiftTarget.TargetFollowMinusScale)
                    {
                        targetPoint = _targetTransform.position;
                        targetPoint += (Vector3.right) * (characterHandler.getCharacterCollider.radius + aiController.getAiKnowledge.currentTarget.getCharacterCollider.radius) * (transform.position.x - _targetTransform.position.x > 0 ? 1 : -1);
                    }
                    if (considerTargetSpeed)
                    {
                        if (targeting == ShiftTarget.TargetFollow || targeting == ShiftTarget.TargetFollowMinusScale)
                        {
                            targetPoint += Vector3.right * aiKnowledge.currentTarget.getMovementHandler.currentMovementVector.x * considerMovementMultiplier;
                            targetPoint += Vector3.right * aiKnowledge.currentTarget.getRigidBody.velocity.x * (considerMovementMultiplier / 45);
                        }
                    }
                }
                //On these targeting option, the intention will try to shift to exact reversal at where should have been found.
                if(targeting == ShiftTarget.AcrossTarget)
                {
                    targetPoint = _targetTransform.position;
                    targetPoint += ((Vector3)Vector2.right * acrossTargetOffset);
                }
            }

            if (shiftType == ShiftType.Movement && movementType == MovementType.Time)
            {
                if (requiresGround)
                {
                    var groundMask = interactWithPassthroughs ? GlobalParameters.instance.getAllGroundMask : GlobalParameters.instance.getFrontalGroundMask;
                    // Re-grounds the moving point each frame so the arrival height follows the
                    // floor under a moving target.
                    if (Physics.Raycast(targetPoint + Vector3.up, Vector3.down, out raycastHit, groundDistance, groundMask, QueryTriggerInteraction.Ignore))
                    {
                        targetPoint = raycastHit.point;
                    }
                }
                // Remaining time, floored at 0.001 so the division is defined. Example: 3 units
                // left with 0.25 s remaining gives 12 units/s. After the time is used up the speed
                // becomes very large, so the character reaches the point on the next step.
                var newMoveTime = Mathf.Max(moveToTargetTime - (Time.time - movementStartTime), 0.001f);
                moveVector = new Vector3(Mathf.Abs(transform.position.x - targetPoint.x), Mathf.Abs(transform.position.y - targetPoint.y)) / (newMoveTime <= 0 ? 1 : newMoveTime);
            }
            // Fires the finish scheduled by StartShiftFinishTimeCount once its time passes.
            if(fireShiftFinishOnTime != 0 && Time.time > fireShiftFinishOnTime)
            {
                ShiftFinish();
            }
            UpdateMovement();
            return;
        }
        else if(Time.time - shiftStartTime > shiftStartDelay)
        {
            ShiftStart();
        }
    }
    /// <summary>
    /// Advances currentPoint toward targetPoint and writes it to the transform. It then either
    /// finishes or schedules the finish once canFinishCharge holds, or at once for teleports. It
    /// does nothing during hit freeze, before movementStartDelay, or while a scheduled finish is
    /// pending.
    /// </summary>
    void UpdateMovement()
    {
        if(didShiftFinish)
        {
            return;
        }
        if(characterHandler.getCombatHandler.isHitFrozen)
        {
            return;
        }
        //Wait for movement start delay
        if (Time.time - shiftStartTime < movementStartDelay)
        {
            return;
        }
        //Wait for shi end delay time if active
        if (fireShiftFinishOnTime != 0)
        {
            return;
        }
        if(faceTargetOnMovementStart && faceTargetOnMovementStart_didRotate == false)
        {
            faceTargetOnMovementStart_didRotate = true;
            if(characterHandler.IsFacingTowardsPoint(targetPoint) == false)
            {
                characterHandler.SetFacingDirectionInstant(characterHandler.getFacingDirection * -1);
            }
        }
        //Physical collider check
        if (canPassPhysicalColliders == false)
        {
            // Casts from one unit up, shifted half the character width back from the direction of
            // travel, toward the target. A hit moves the point back by the same amounts so the
            // character stops short of the obstacle.
            var offset = characterData.othersModule.characterWidth / 2 * (targetPoint.x - currentPoint.x > 0 ? 1 : -1);
            if (Physics.Raycast(currentPoint + Vector3.up - Vector3.right * offset, (targetPoint - currentPoint).normalized, out raycastHit, Vector3.Distance(currentPoint, targetPoint) + offset, GlobalParameters.instance.getFrontalGroundMask, QueryTriggerInteraction.Ignore))
            {
                _targetPoint = raycastHit.point - Vector3.up - Vector3.right * offset;
            }
        }

        if (shiftType == ShiftType.Movement)
        {
            var baseMovementSpeed = movementSpeed;
            if (movementType == MovementType.Speed)
            {
                if (slowsNearTarget)
                {
                    var distance = Vector3.Distance(transform.position, targetPoint) + characterHandler.getCharacterCollider.radius / 2;
                    if (distance < slowStartDistance)
                    {
                        // Linear slowdown. Example: movementSpeed 2, slowStartDistance 4, distance
                        // 1 gives speed 0.5.
                        baseMovementSpeed = movementSpeed * distance / slowStartDistance;
                        if (executeShiftEndOnSlowStart && didExecuteShiftEnd == false && shiftEndAction != null)
                        {
                            didExecuteShiftEnd = true;
                            characterHandler.ExecuteAction(shiftEndAction, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction);
                        }
                    }
                }
                if (accelerationSpeed > 0)
                {
                    // Example: accelerationSpeed 2 ramps from 0 to full speed over 0.5 seconds.
                    // The value is reset to 1 only in ShiftStart when accelerationSpeed is not
                    // positive.
                    accelerationValue = Mathf.Min(accelerationValue + Time.deltaTime * accelerationSpeed, 1);
                    baseMovementSpeed *= accelerationValue;
                }
            }
            //Calculate movement for bothe the time based and speed based movement.
            if (movementType == MovementType.Speed)
            {
                currentPoint = new Vector3(
                Mathf.MoveTowards(currentPoint.x, targetPoint.x, baseMovementSpeed * Time.deltaTime),
                moveY ? Mathf.MoveTowards(currentPoint.y, targetPoint.y, baseMovementSpeed * YSpeedMultiplier * Time.deltaTime) : transform.position.y,
                transform.position.z);
            }
            else
            {
                currentPoint = new Vector3(
                Mathf.MoveTowards(currentPoint.x, targetPoint.x, moveVector.x * Time.deltaTime),
                moveY ? Mathf.MoveTowards(currentPoint.y, targetPoint.y, moveVector.y * Time.deltaTime) : transform.position.y,
                transform.position.z);
            }
        }
        else if(shiftType == ShiftType.Teleport)
        {
            if(shiftType == ShiftType.Teleport && movementHandler != null)
            {
                movementHandler.StopPullingPosition();
            }
            currentPoint = new Vector3(targetPoint.x, targetPoint.y, transform.position.z);
            if (requiresGround)
            {
                // Teleports ground themselves with a fixed 10-unit ray against all ground,
                // independent of groundDistance and interactWithPassthroughs.
                if (Physics.Raycast(currentPoint + Vector3.up, Vector3.down, out raycastHit, 10, GlobalParameters.instance.getAllGroundMask))
                {
                    currentPoint = raycastHit.point;
                    if (targeting == ShiftTarget.TargetPlusOffset)
                    {
                        currentPoint += ((Vector3)Vector2.up * Random.Range(targetingOffsetY.x, targetingOffsetY.y));
                    }

                    if (raycastHit.collider.gameObject.layer == LayerMask.NameToLayer("Passthrough Ground"))
                    {
                        var graphicCarrier = characterHandler.getGraphicCarrier;
                        // Landing on passthrough ground pushes the graphic carrier to z 0.5.
                        graphicCarrier.localPosition = new Vector3(graphicCarrier.localPosition.x, graphicCarrier.localPosition.y, 0.5f);
                    }
                }
            }
        }

        if (requiresGround && moveY == false)
        {
            var layer = interactWithPassthroughs ? GlobalParameters.instance.getAllGroundMask : GlobalParameters.instance.getFrontalGroundMask;
            // Walking shifts that would leave the floor cancel this frame's step, so the character
            // halts at an edge instead of stepping off.
            if (Physics.Raycast(currentPoint + Vector3.up, Vector3.down, out raycastHit, groundDistance, layer, QueryTriggerInteraction.Ignore) == false)
            {
                currentPoint = transform.position;
            }
        }
        transform.position = currentPoint;

        if (targetPointIndicatorParticle != null)
        {
            targetPointIndicatorParticle.transform.position = currentPoint + Vector3.up * .03f + pointIndicatorOffset;
        }

        if (canFinishCharge || shiftType == ShiftType.Teleport)
        {
            // A positive shiftEndDelayTime turns reaching the point into a countdown. When the
            // countdown's time passes, OnUpdate calls ShiftFinish.
            if (shiftEndDelayTime > 0 && fireShiftFinishOnTime == 0)
            {
                StartShiftFinishTimeCount();
            }
            else
            {
                ShiftFinish();
            }
        }
    }
    /// <summary>
    /// Schedules ShiftFinish after shiftEndDelayTime and plays the warning sound and effect. It
    /// acts only on the first call, so both reaching the point and the time limit can call it
    /// safely.
    /// </summary>
    void StartShiftFinishTimeCount()
    {
        if(fireShiftFinishOnTime != 0)
        {
            return;
        }
        fireShiftFinishOnTime = Time.time + shiftEndDelayTime;

        EffectHandler.instance.PlayCommonSoundEffectAtPoint(transform.position, shiftEndWarningSound);
        if (shiftEndDelayTimeEffectPrefab != null)
        {
            var fx = Instantiate(shiftEndDelayTimeEffectPrefab.gameObject, transform.position, Quaternion.identity).GetComponent<ParticleSystem>();
            if (targetPointIndicatorParticle != null)
            {
                // With an indicator, the warning effect is attached to it and follows the target
                // point.
                fx.transform.parent = targetPointIndicatorParticle.transform;
                fx.transform.localPosition = Vector3.zero;
            }
            else
            {
                // Without one, the effect becomes the indicator, so UpdateMovement moves it and
                // OnFinish stops and destroys it.
                targetPointIndicatorParticle = fx;
                targetPointIndicatorParticle.transform.position = transform.position + pointIndicatorOffset;
                targetPointIndicatorParticle.transform.parent = characterHandler.transform.parent;
            }
        }
    }
    /// <summary>
    /// Runs once. It restores the layer after ghostLayerDelayTime and ends the intention, either
    /// now or on the next animation event. It fires the end action unless that already ran or the
    /// character was just interrupted, and spares the character the next fall damage.
    /// </summary>
    void ShiftFinish()
    {
        if(didShiftFinish)
        {
            return;
        }
        didShiftFinish = true;

        if (setGhost)
        {
            characterHandler.ResetCharacterLayer(ghostLayerDelayTime);
        }

        shiftStartTime = Time.time;
        if(waitForAnimationEvent)
        {
            // The handler unsubscribes itself, so the intention ends on exactly one animation
            // event.
            characterHandler.getGraphicHandler.delegate_onAnyAnimationEvent += OnAnyAnimationEvent;
        }
        else
        {
            FinishIntention();
        }

        if (shiftEndAction != null && didExecuteShiftEnd == false && characterHandler.getCombatHandler.justGotInterrupted == false)
        {
            characterHandler.ExecuteAction(shiftEndAction, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction);
            didExecuteShiftEnd = true;
        }
        if(movementHandler != null)
        {
            movementHandler.BlockNextFallDamage();
        }
    }
    /// <summary>
    /// Ends the intention and keeps the AI committed for the rest of the end action. Example: solid
    /// length 1.2 s with 0.3 s since ShiftFinish gives commitTime 0.9. The animator-based length is
    /// the current state length times the action window start.
    /// </summary>
    private void OnAnyAnimationEvent()
    {
        characterHandler.getGraphicHandler.delegate_onAnyAnimationEvent -= OnAnyAnimationEvent;
        FinishIntention();
        var baseActionLength = 0f;
        if(shiftEndAction != null && shiftEndAction.getSolidActionLength > 0)
        {
            baseActionLength = shiftEndAction.getSolidActionLength;
        }
        else if(shiftEndAction != null)
        {
            baseActionLength = characterHandler.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).length * shiftEndAction.getActionLengthWindow.x;
        }
        baseActionLength -= (Time.time - shiftStartTime);
        aiController.commitTime = baseActionLength;
    }
    /// <summary>
    /// Zeroes both delays so the next OnUpdate runs ShiftStart immediately and movement begins
    /// without waiting.
    /// </summary>
    public void SkipShiftStartDelay()
    {
        shiftStartDelay = 0;
        movementStartDelay = 0;
        movementStartTime = Time.time;
    }
    /// <summary>
    /// Ensures ShiftFinish has run, then undoes what ShiftStart changed: kinematic body, protection
    /// and disabled collider.
    /// </summary>
    public override void OnFinish()
    {
        if(didShiftFinish == false)
        {
            ShiftFinish();
        }
        rigidBody.isKinematic = false;
        if(setProtection)
        {
            characterHandler.RemoveProtection();
        }
        if (disableCollider)
        {
            characterHandler.getCharacterCollider.enabled = true;
        }
        if (targetPointIndicatorParticle != null)
        {
            targetPointIndicatorParticle.Stop();
            // Stopping first lets existing particles fade; the object is removed 10 seconds later.
            Destroy(targetPointIndicatorParticle.gameObject, 10);
        }
        // With no target left, the end action is still played if it never ran; otherwise the
        // animator cross-fades to Idle.
        if(aiKnowledge.currentTarget == null)
        {
            if (shiftEndAction != null && didExecuteShiftEnd == false)
            {
                characterHandler.ExecuteAction(shiftEndAction);
            }
            else
            {
                characterAnimator.CrossFadeInFixedTime("Idle", .2f);
            }
        }
    }
}
