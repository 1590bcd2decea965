using System.Collections;
using UnityEngine;

[RequireComponent(typeof(TrailRenderer))]
public class Effect_AutoClearTrail : MonoBehaviour
{
    private TrailRenderer motionTrail; // our trail renderer
    private Coroutine activateRoutine; // our routine that will activate the trail again after a delay
    void OnEnable()
    {
        if(motionTrail == null)
        {
            motionTrail = GetComponent<TrailRenderer>();
        }
        motionTrail.enabled = false; // disable our trail
        activateRoutine = StartCoroutine(EnableMotionTrailDelay()); // activate the enable trail coroutine
    }
	
	void OnDisable() 
    {
        // if we are currently waiting to activate our trail
        if(activateRoutine != null) 
        {
            StopCoroutine(activateRoutine); // stop our routine
            activateRoutine = null; // make it null to indicate that we are no longer waiting
        }
	}
    IEnumerator EnableMotionTrailDelay()
    {
        yield return new WaitForSeconds(0.5f); // wait for this amount of time to allow anything to finish
        motionTrail.enabled = true; // enable our trail
        motionTrail.SetPositions(new Vector3[0]); // clear out our trail
        activateRoutine = null; // we are done with our activation routine, so set it to null
	}
}
