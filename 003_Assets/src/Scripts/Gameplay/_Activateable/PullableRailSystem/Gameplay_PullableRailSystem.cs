/*
 * Moves a platform along a set of rail points in axis-aligned steps. GotPulled picks a target
 * point from the pull position, and Update moves the platform toward it at a base speed plus a
 * pull boost that is held, then decays. Update refreshes the rail point the platform sits on;
 * passing the drop side of a Fall point drops the platform after 0.2 seconds. The platform revives
 * two seconds after the player stops reforming, at the starting point nearest the player. Levers
 * call LeverSummon to create the platform there, or to dissolve it and then create it; the lever
 * stays disabled until the platform is next pulled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Gameplay_PullableRailSystem : MonoBehaviour
{
    /// <summary>
    /// When false, Start hides the platform and skips lever pausing, so the platform first appears
    /// through LeverSummon.
    /// </summary>
    [SerializeField] private bool autoActivate = true;

    [Space] [SerializeField] private float platformSpeed = 1.0f;
    /// <summary>
    /// Boost equals the pull offset, which GotPulled scales to 2.65 units, times this value: 2.65 *
    /// 3 = 7.95 added to platformSpeed. At a degeneration of 45 per second it decays to zero about
    /// 0.18 seconds after the 0.1 second hold.
    /// </summary>
    [Space] [SerializeField] private float pullBoostSpeed = 3f;
    [SerializeField] public float pullBoostDegeneration = 45f;
    [SerializeField] public float pullBoostDuration = 0.1f;

    [Tooltip("If checked, platform summoning via a lever would be impossible while the current platform is enabled.")]
    [SerializeField] private bool canSummonOnlyWhenOut;
    
    [Space(20)]
    [ReadOnly] public List<Gameplay_PullableRailSystem_Point> startingPoints = new List<Gameplay_PullableRailSystem_Point>();
    /// <summary>
    /// Searched by the driven-point refresh, the starting-point snap and the pull lookup; null
    /// entries are skipped everywhere, and GetPointByPull re-sorts and stores this list.
    /// </summary>
    [SerializeField, ReadOnly] private List<Gameplay_PullableRailSystem_Point> railPoints = new List<Gameplay_PullableRailSystem_Point>();
    private bool showNoStartingPointsWarning => startingPoints == null || startingPoints.Count == 0;
    public List<Gameplay_PullableRailSystem_Point> getRailPoints => railPoints;

    [Tooltip("Target lever will be disabled until the platform of this system is pulled.")]
    [SerializeField] private Gameplay_EventOnInteract pausedLeverOnStart;
    
    [SerializeField] private Gameplay_PullableRailSystem_Platform pullablePlatform;

    [SerializeField] private Transform railPointsCarrier;
    
    [SerializeField] private ParticleSystem ps_appear;
    [SerializeField] private ParticleSystem ps_disappear;
    
    [SerializeField] private Profile_SoundEffect sep_platformCreation;
    [SerializeField] private Profile_SoundEffect sep_platformDissolve;
    [SerializeField] private Profile_SoundEffect sep_leverToggle;

    private Transform platformTransform;
    private Animator platformAnimator;
    
    /// <summary>
    /// Point the platform is moving toward; null means it stays still and Update does nothing.
    /// </summary>
    private Gameplay_PullableRailSystem_Point currentTargetPoint;
    /// <summary>
    /// First listed rail point within 1 unit of the platform, or null between points; its connect,
    /// block and drop flags steer pulls and drops.
    /// </summary>
    private Gameplay_PullableRailSystem_Point currentlyDrivenPoint;
    
    /// <summary>
    /// Frame countdown between driven-point refreshes.
    /// </summary>
    private int updateCurrentlyDrivenPointDelay = 10;

    private float speedBoostTime;
    private float boostSpeedRealValue;
    
    private bool isPlatformAlive = true;

    /// <summary>
    /// -1 means no drop countdown is running; otherwise it holds the seconds left before the drop.
    /// </summary>
    private float dropTime = -1f;
    /// <summary>
    /// Until this Time.time no drop can start; Update pushes it 0.225 seconds ahead on every frame
    /// the boost is decaying.
    /// </summary>
    private float dropProtectionTime;
    
    /// <summary>
    /// Locked snap requests raise this count, and only a locked request that brings it to 1 snaps;
    /// UnlockSnapping lowers it again.
    /// </summary>
    private int lockSnappingCount = 0;
    
    /// <summary>
    /// Lever kept non-interactable until the next pull that finds a target point.
    /// </summary>
    private Gameplay_EventOnInteract pausedLever;

    private void Start()
    {
        // Every other method uses these cached references, so Start must run before any summon or
        // pull.
        platformTransform = pullablePlatform.transform;
        platformAnimator = pullablePlatform.GetComponent<Animator>();
        
        if (!autoActivate)
        {
            platformTransform.gameObject.SetActive(false);
            return;
        }
        
        if (pausedLeverOnStart != null)
        {
            pausedLever = pausedLeverOnStart;
            pausedLever.SetCanInteract(false);
        }
    }

    private void Update()
    {
        if (currentTargetPoint != null)
        {
            if (isPlatformAlive || Time.time < dropTime)
            {
                UpdateCurrentlyDrivenPoint();

                var speed = platformSpeed;

                // The boost stays at full value while speedBoostTime runs out, then decays by
                // pullBoostDegeneration per second without going below zero.
                if (speedBoostTime > 0f)
                    speedBoostTime -= Time.deltaTime;
                else if(boostSpeedRealValue != 0f)
                {
                    boostSpeedRealValue = Mathf.Max(boostSpeedRealValue - (pullBoostDegeneration * Time.deltaTime), 0f);
                    dropProtectionTime = Time.time + 0.225f;
                }
                speed += boostSpeedRealValue;

                platformTransform.position = Vector3.MoveTowards(platformTransform.position, currentTargetPoint.transform.position, speed * Time.deltaTime);
                
                // MoveTowards lands exactly on the target once the remaining gap fits in one step,
                // so the exact zero test ends the move.
                if (Vector3.Distance(platformTransform.position, currentTargetPoint.transform.position) == 0)
                    currentTargetPoint = null;

                HandlePlatformDropping();
            }
        }
    }

    private void HandlePlatformDropping()
    {
        // Right after a boost, no drop starts and any drop countdown is reset.
        if (Time.time < dropProtectionTime)
        {
            dropTime = -1f;
            return;
        }
                
        // A drop is only possible while the platform is moving and sits on a Fall point.
        if (currentTargetPoint == null || currentlyDrivenPoint == null || currentlyDrivenPoint.getPointType != Gameplay_PullableRailSystem_Point.PointType.Fall)
        {
            dropTime = -1f;
            return;
        }
                
        var checkDirPos = currentlyDrivenPoint.transform.position;
                
        // Each enabled drop direction tests whether the platform has passed the point's centre on
        // that side, for example x greater than the point's x for the right flag.
        if ((currentlyDrivenPoint.getDropDirection_right && platformTransform.position.x > checkDirPos.x) || 
            (currentlyDrivenPoint.getDropDirection_left && platformTransform.position.x < checkDirPos.x) ||
            (currentlyDrivenPoint.getDropDirection_up && platformTransform.position.y > checkDirPos.y) || 
            (currentlyDrivenPoint.getDropDirection_down && platformTransform.position.y < checkDirPos.y))
        {
            // The first frame past the drop side starts a 0.2 second countdown; leaving that side
            // resets it to -1.
            if (dropTime == -1f)
                dropTime = 0.2f;
                    
            dropTime -= Time.deltaTime;

            if (dropTime <= 0f)
            {
                // Clears both points so Update stops moving the platform, then starts the timed
                // revive.
                SetPlatformStatus(false);
                platformAnimator.Play("Drop");
                StartCoroutine(WaitForPlayerReturnForPlatformRevive());

                dropTime = -1f;
            }
        }
    }

    private IEnumerator WaitForPlayerReturnForPlatformRevive()
    {
        // The revive waits while the player reforms, then two more seconds.
        while (Character_CustomModule_Player_ReformHandler.instance.getIsReforming)
            yield return null;
        
        yield return new WaitForSeconds(2);
        
        // The platform must be reactivated first, because the snap returns early while its object
        // is inactive.
        SetPlatformStatus(true);
        SnapPlatformToClosestStartingPoint(false);
    }

    private void SetPlatformStatus(bool isAlive)
    {
        if(!isAlive)
        {
            // Clearing the target and driven point stops all movement while the platform is dead.
            currentTargetPoint = null;
            currentlyDrivenPoint = null;
        }

        isPlatformAlive = isAlive;
        
        platformAnimator.Play(isAlive ? "Appear" : "Disappear");
        
        if(isAlive)
        {
            platformTransform.gameObject.SetActive(true);
            ps_appear.Play();
        }
        else
        {
            ps_disappear.Play();
        }
        
        pullablePlatform.SetAbsorbEnabled(isAlive);
    }

    private void UpdateCurrentlyDrivenPoint()
    {
        updateCurrentlyDrivenPointDelay--;
        // The search runs on every tenth frame, or on every frame while speedBoostTime is not
        // exactly zero.
        if (updateCurrentlyDrivenPointDelay > 0 && speedBoostTime == 0)
            return;
        
        updateCurrentlyDrivenPointDelay = 10;
        Gameplay_PullableRailSystem_Point toReturn = null;
        // List order decides ties; after a pull it is nearest-first, so the closest point within 1
        // unit usually wins. If no point qualifies, the driven point becomes null.
        foreach (var point in railPoints)
        {
            if (point == null) 
                continue;

            if (Vector3.Distance(point.transform.position, platformTransform.position) < 1f)
            {
                toReturn = point;
                break;
            }
        }

        if(toReturn != currentlyDrivenPoint) 
            currentlyDrivenPoint = toReturn;
    }

    public void UnlockSnapping()
    {
        lockSnappingCount--;
    }
    
    public void LeverSummon(Gameplay_EventOnInteract lever)
    {
        // With canSummonOnlyWhenOut set, a lever can't summon while the platform object is active.
        if(canSummonOnlyWhenOut && platformTransform.gameObject.activeSelf)
            return;
        
        // handle lever pausing
        if (lever != null)
        {
            // A null lever, as used by the delayed re-summon, keeps the lever paused earlier.
            pausedLever = lever;
            pausedLever.SetCanInteract(false);
            sep_leverToggle.PlayAtOrigin(lever.transform);
        }
        
        // An active platform is dissolved first; the coroutine then calls back into this method,
        // which takes the creation branch.
        if (platformTransform.gameObject.activeSelf)
            StartCoroutine(DelayedLeverSummoning());
        else
        {
            platformTransform.gameObject.SetActive(true);
            platformAnimator.Play("Appear");
        
            sep_platformCreation.PlayAtOrigin(platformTransform);
            
            SnapPlatformToClosestStartingPoint(false);

            ps_appear.transform.position = platformTransform.position;
            ps_appear.Play();
        }
    }

    private IEnumerator DelayedLeverSummoning()
    {
        ps_disappear.transform.position = platformTransform.position;
        ps_disappear.Play();
        platformAnimator.Play("Disappear");
        
        sep_platformDissolve.PlayAtOrigin(platformTransform);
        
        // The platform object is only deactivated after the one second dissolve, which lets the
        // recursive LeverSummon pass the active checks.
        yield return new WaitForSeconds(1f);
        
        platformTransform.gameObject.SetActive(false);
        LeverSummon(null);
    }

    public void SnapPlatformToClosestStartingPoint(bool lockSnapping)
    {
        if (lockSnapping)
        {
            lockSnappingCount++;
            if (lockSnappingCount > 1)
                return;
        }

        // The snap runs only while the platform object is active; a locked request that returns
        // here still counts.
        if (!platformTransform.gameObject.activeSelf)
            return;

        currentTargetPoint = null;
        
        var playerPosition = Character_CustomModule_PlayerController.playerCharacter.transform.position;
        
        Gameplay_PullableRailSystem_Point toReturn = null;
        // Starting points more than 9000 units from the player are never chosen; with none left,
        // the target is still cleared but the platform doesn't move.
        var distance = 9000f;
        var tDistance = 9000f;
        
        foreach (var point in railPoints)
        {
            if (point == null || point.getPointType != Gameplay_PullableRailSystem_Point.PointType.Starting)
                continue;
            
            tDistance = Vector3.Distance(point.transform.position, playerPosition);
            if (tDistance < distance)
            {
                toReturn = point;
                distance = tDistance;
            }
        }
        
        if(toReturn != null)
        {
            platformTransform.position = toReturn.transform.position;
            currentlyDrivenPoint = toReturn;
        }
    }

    public void GotPulled(Vector3 pullPosition)
    {
        var point = GetPointByPull(pullPosition);

        if (point != null)
        {
            currentTargetPoint = point;
            // For a pull below the platform the check point is lowered 1.5 units, then set 2.65
            // units from the platform in the pull's direction. So unless the pull is exactly at
            // the platform, the boost distance is always 2.65.
            var checkPos = pullPosition;

            if(pullPosition.y < platformTransform.position.y)
                checkPos -= Vector3.up * 1.5f;

            checkPos = platformTransform.position + (checkPos - platformTransform.position).normalized * 2.65f;
            
            speedBoostTime = pullBoostDuration;
            boostSpeedRealValue = Vector3.Distance(checkPos, platformTransform.position) * pullBoostSpeed;

            // A pull from just below the platform lets the player climb up through its collider.
            if (pullPosition.y < platformTransform.position.y && Vector3.Distance(pullPosition, platformTransform.position) < 1.75f)
            {
                Character_CustomModule_PlayerController.playerCharacter.getPassthroughHandler.ClimbPassthrough(pullablePlatform.getPlatformCollider, pullPosition + Vector3.up, false);
            }

            // True when the platform-to-target offset is larger in x than in y, meaning horizontal
            // travel.
            pullablePlatform.SetThreadRotation(Mathf.Abs(platformTransform.position.x - point.transform.position.x) > Mathf.Abs(platformTransform.position.y - point.transform.position.y));

            if (pausedLever != null)
            {
                pausedLever.SetCanInteract(true);
                
                pausedLever.GetComponent<Animator>().Play("Resume");
            }
        }
    }

    private Gameplay_PullableRailSystem_Point GetPointByPull(Vector3 pullPosition)
    {
        // Directions are judged from the driven point's centre when there is one, and otherwise
        // from the platform itself.
        var origin = currentlyDrivenPoint != null ? currentlyDrivenPoint.transform.position : platformTransform.position;

        // An equal x keeps both left and right open, and an equal y counts as up.
        var left = origin.x >= pullPosition.x;
        var right = origin.x <= pullPosition.x;
        var up = origin.y <= pullPosition.y;
        var down = origin.y > pullPosition.y;
        
        // On a point, directions it doesn't connect or that it blocks are removed.
        if (currentlyDrivenPoint != null)
        {
            if (currentlyDrivenPoint.getConnectLeft == false || currentlyDrivenPoint.getBlockLeft)
                left = false;
            
            if (currentlyDrivenPoint.getConnectRight == false || currentlyDrivenPoint.getBlockRight)
                right = false;
            
            if (currentlyDrivenPoint.getConnectUp == false || currentlyDrivenPoint.getBlockUp)
                up = false;
            
            if (currentlyDrivenPoint.getConnectDown == false || currentlyDrivenPoint.getBlockDown)
                down = false;
        }

        // Between points, only the axis of the current move stays open, so a pull can only
        // continue or reverse along the rail.
        if (currentlyDrivenPoint == null && currentTargetPoint != null)
        {
            var checkDir = (currentTargetPoint.transform.position - platformTransform.position).normalized;
            
            if (Mathf.Abs(checkDir.x) > 0.01f)
            {
                up = false;
                down = false;
            }
            else if (Mathf.Abs(checkDir.y) > 0.01f)
            {
                left = false;
                right = false;
            }
        }
        
        else if (currentlyDrivenPoint != null && currentTargetPoint == null)
        {
            if (left && currentlyDrivenPoint.isConnectedLeft == false)
                left = false;

            if (right && currentlyDrivenPoint.isConnectedRight == false)
                right = false;

            if (up && currentlyDrivenPoint.isConnectedUp == false)
                up = false;
            
            if (down && currentlyDrivenPoint.isConnectedDown == false)
                down = false;
        }
        
        // When both axes remain, the larger pull offset wins. On a vertical move the x offset is
        // halved, so with dx 2, dy 1.5 the halved dx of 1 loses and up is kept.
        if ((left || right) && (up || down))
        {
            var distanceX = Mathf.Abs(origin.x - pullPosition.x);
            var distanceY = Mathf.Abs(origin.y - pullPosition.y);

            if (currentTargetPoint != null)
            {
                if (currentTargetPoint.transform.position.x == origin.x)
                    distanceX *= 0.5f;
                else
                    distanceY *= 0.5f;
            }

            if(right)
                right = distanceX > distanceY;
            if(left)
                left = distanceX > distanceY;
            if(up)
                up = distanceX < distanceY;
            else if(down)
                down = distanceX < distanceY;
        }
        
        Gameplay_PullableRailSystem_Point toReturn = null;
        var maxDistance = 0f;
        var checkDistance = 9000f;
        Vector3 railPosition;

        // Sorts nearest first by 2D distance from the platform, with nulls last; the stored order
        // also affects the driven-point refresh.
        railPoints = railPoints.OrderBy(point => point == null ? float.MaxValue : Vector2.Distance(platformTransform.position, point.transform.position)).ToList();
        
        foreach (var point in railPoints)
        {
            if (point == null)
                continue;

            railPosition = point.transform.position;

            // Candidates must lie on the open side and, within 0.1 units, on the origin's row or
            // column.
            if(left && railPosition.x > origin.x) continue;
            if(right && railPosition.x < origin.x) continue;
            if(up && railPosition.y < origin.y) continue;
            if(down && railPosition.y > origin.y) continue;
            
            if ((left || right) && Mathf.Abs(railPosition.y - origin.y) > 0.1f) continue;
            if ((up || down) && Mathf.Abs(railPosition.x - origin.x) > 0.1f) continue;

            if (left || right)
                checkDistance = Mathf.Abs(railPosition.x - origin.x);
            else if (up || down)
                checkDistance = Mathf.Abs(railPosition.y - origin.y);

            // Points are visited nearest first, so a point that doesn't connect onward, or that
            // blocks, clears that direction, which changes the checks applied to the farther
            // points that follow.
            if (left && !point.getConnectLeft || point.getBlockLeft)
                left = false;

            if (right && !point.getConnectRight || point.getBlockRight)
                right = false;

            if (up && !point.getConnectUp || point.getBlockUp)
                up = false;

            if (down && !point.getConnectDown || point.getBlockDown)
                down = false;

            // The farthest point that passes is chosen, so one pull runs to the end of a connected
            // stretch.
            if (checkDistance > maxDistance)
            {
                toReturn = point;
                maxDistance = checkDistance;
            }
        }
        
        // Aligns the platform with the chosen point's row or column before it starts moving.
        if (toReturn != null && currentlyDrivenPoint != null)
        {
            Vector3 fixedDir = platformTransform.position;

            if (left || right && toReturn.transform.position.y != fixedDir.y)
                fixedDir = new Vector3(fixedDir.x, toReturn.transform.position.y, fixedDir.z);
            else if (up || down && toReturn.transform.position.x != fixedDir.x)
                fixedDir = new Vector3(toReturn.transform.position.x, fixedDir.y, fixedDir.z);

            platformTransform.position = fixedDir;
        }

        // Null means the pull is ignored by GotPulled.
        return toReturn;
    }
}
