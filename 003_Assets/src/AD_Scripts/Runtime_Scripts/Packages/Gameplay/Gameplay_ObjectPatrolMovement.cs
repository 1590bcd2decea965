/*
 * Slides the object along a looping chain of patrol points, easing between each consecutive pair
 * and pausing on arrival, where matching event points fire. Setting speed to float.MaxValue stalls
 * progress, and coroutines later restore it, both for a start delay and during the absorb
 * animation. With self-pull start enabled, movement waits for the pull delegate, and ResetSelfPull
 * rewinds and rearms that one-shot trigger.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;

public class Gameplay_ObjectPatrolMovement : MonoBehaviour
{
    [SerializeField] private EasingFunction.Ease ease = EasingFunction.Ease.EaseInOutQuad;
    /// <summary>
    /// Progress per frame is deltaTime / (speed * distance), so a leg takes speed × distance
    /// seconds: with speed 1 and points 4 units apart, about 4 seconds.
    /// </summary>
    [SerializeField, Tooltip("Time it takes to get from one point to the other, in seconds.")] private float speed = 1;
    /// <summary>
    /// Copied into pauseMovementTime on each arrival; while it counts down, t is forced back to 0
    /// so the object holds at the point it just reached.
    /// </summary>
    [SerializeField] private float pauseOnPointReach = 0.75f;
    [SerializeField] private float movementDelay;
    [SerializeField, Tooltip("Check this if this component sits under a Moving Self Puller Object and you want that object to start moving on after the player self pulls to it.")] 
    private bool selfPullingObject_startsMovementOnPull;
    [SerializeField] private UnityEvent invokeOnPull;
    [SerializeField] private UnityEvent invokeOnPullReset;

    [SerializeField, Tooltip("A minimum of 2 points are required for this to work.")] private List<Transform> patrolPoints;
    [SerializeField, Tooltip("Delay added to the event execution.")] private float eventExecutionDelay;
    [SerializeField] private List<EventPoint> eventPoints;

    
    [Space,SerializeField,Tooltip("A temporary flag for enabling pull functionality on this script. Should probably be a child class later on.")] 
    private bool enablePullFunctionality = true;

    private EasingFunction.Function func;
    /// <summary>
    /// previousPoint and nextPoint stay one apart modulo the point count, so with 3 points the legs
    /// run 0→1, 1→2, 2→0.
    /// </summary>
    private int nextPoint = 1;
    private int previousPoint;
    private float t;
    private bool enableMovement = true;
    private float pauseMovementTime;
    /// <summary>
    /// Captured in Start before any freeze, so absorb resets restore this value rather than
    /// whatever speed holds at that moment.
    /// </summary>
    private float baseSpeed;

    private void Start()
    {
        func = EasingFunction.GetEasingFunction(ease);
        baseSpeed = speed;

        if (patrolPoints.Count < 2)
        {
            Debug.LogError("Not enough patrol points have been assigned for " + gameObject.name);
            enabled = false;
        }

        transform.position = patrolPoints[0].transform.position;

        if (enablePullFunctionality)
        {
            gameObject.GetComponent<CharacterHandler>().getDelegates.delegate_onAbsorb += OnPlayerAbsorb;
        }

        if (movementDelay > 0)
        {
            var pastSpeed = speed;
            // A near-infinite speed makes per-frame progress effectively zero, holding the object
            // at the first point until DelayedMovementStart restores the saved speed.
            speed = float.MaxValue;
            
            StartCoroutine(DelayedMovementStart(movementDelay, pastSpeed));
        }

        if (selfPullingObject_startsMovementOnPull)
        {
            // Movement stays off until the pull delegate fires and OnSelfPull turns it on.
            enableMovement = false;
            GetComponent<Gameplay_Prop_SelfPullingObject>().delegate_onPull += OnSelfPull;
        }
    }

    private void Update()
    {
        moveToNextPoint();
    }
    
    
    
    private void moveToNextPoint()
    {

        if (!enableMovement)
        {
            return;
        }
        
        //Get the distance between the points
        var distance = Vector3.Distance(patrolPoints[previousPoint].position, patrolPoints[nextPoint].position);
        //Add time that passed since call, divided by desired time.
        //We now have a value from 0 to 1.
        t += Time.deltaTime * (1 / speed / distance);

        func(0, 1, t);

        if (pauseMovementTime > 0)
        {
            pauseMovementTime -= Time.deltaTime;
            t = 0;
        }
        
        if (t < 1)
        {
            transform.position = 
                Vector3.LerpUnclamped(patrolPoints[previousPoint].position, patrolPoints[nextPoint].position, func(0, 1, t));
        }
        //If the distance travelled became "one" or more, reset variables and move onto the next pair.
        else
        {
            // Both indices wrap with modulo, so after the last point the object heads straight
            // back to point 0 instead of reversing.
            previousPoint = (previousPoint + 1) % patrolPoints.Count;
            nextPoint = (nextPoint + 1) % patrolPoints.Count;
            t = 0;

            pauseMovementTime = pauseOnPointReach;

            if (eventPoints.Count > 0)
            {
                for (int i = 0; i < eventPoints.Count; i++)
                {
                    // previousPoint now holds the index just arrived at, so an event point fires
                    // when the object reaches that patrol point.
                    if (previousPoint == eventPoints[i].point)
                    {
                        if (eventExecutionDelay > 0)
                        {
                            StartCoroutine(DelayedExecution(eventPoints[i].eventToInvoke));
                        }
                        else
                        {
                            eventPoints[i].eventToInvoke.Invoke();
                        }
                       
                    }
                }
                
            }
            
        }
    }

    private IEnumerator DelayedExecution(UnityEvent @event)
    {
        yield return new WaitForSeconds(eventExecutionDelay);
        
        @event.Invoke();
    }
    
    public void OnPlayerAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        var pastSpeed = baseSpeed;
        speed = float.MaxValue;
        // The freeze lasts as long as the current state on animator layer 0, read at the moment of
        // the absorb.
        StartCoroutine(DelayedSpeedReset(GetComponent<CharacterHandler>().getGraphicHandler.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).length, pastSpeed));
        
        invokeOnPull.Invoke();
    }

    private IEnumerator DelayedSpeedReset(float delay,float previousSpeed)
    {
        yield return new WaitForSeconds(delay);
        speed = previousSpeed;
        
        invokeOnPullReset.Invoke();
    }

    private IEnumerator DelayedMovementStart(float delay,float previousSpeed)
    {
        yield return new WaitForSeconds(delay);
        
        speed = previousSpeed;
    }
    
    private void OnSelfPull()
    {
        
        enableMovement = true;
        
        // Unsubscribing makes the pull a one-shot trigger; later pulls do nothing until
        // ResetSelfPull subscribes again.
        GetComponent<Gameplay_Prop_SelfPullingObject>().delegate_onPull -= OnSelfPull;
    }

    public void ResetSelfPull()
    {
        enableMovement = false;
        previousPoint = 0;
        nextPoint = 1;
        t = 0f;
        transform.position = patrolPoints[0].position;
        
        GetComponent<Gameplay_Prop_SelfPullingObject>().delegate_onPull += OnSelfPull;
    }
}
