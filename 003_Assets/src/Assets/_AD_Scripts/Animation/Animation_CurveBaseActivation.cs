/*
 * Reads named float parameters from the attached Animator and switches each configured GameObject
 * on or off, and plays or stops each particle system, as the value crosses that entry's threshold.
 * With optimize set, nextCheckTime limits the whole pass to at most one run every 0.1 seconds.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class Animation_CurveBaseActivation : MonoBehaviour
{
    [SerializeField] [Tooltip("If checked, curve based functionality will be updated only once every 0.1 seconds.")] bool optimize = true;
    
    private float nextCheckTime;
    Animator anim;
    
    [SerializeField] CurveTarget[] curveTargets;
    
    /// <summary>
    /// One entry per parameter, compared against its own threshold; either target or particle may
    /// be left null and is then skipped.
    /// </summary>
    [System.Serializable] struct CurveTarget
    {
        public GameObject target;
        public ParticleSystem particle;
        public string paramName;
        public float threshold;
    }

    void Start()
    {
        anim = GetComponent<Animator>();
    }

    void Update()
    {
        if (optimize) 
        {
            if (Time.time < nextCheckTime)
            { 
                return;
            }
                
            // The next check is scheduled only when this one runs, so skipped frames do not push
            // it further out.
            nextCheckTime = Time.time + 0.1f;
        }
        
         
        
        for (int i = 0; i < curveTargets.Length; i++)
        {
            CurveTarget curveTarget = curveTargets[i];
            
            float curveValue = anim.GetFloat(curveTarget.paramName);
            if (curveTarget.target != null)
            {
                // A value exactly equal to the threshold changes nothing, so with threshold 0.5 a
                // reading of 0.5 leaves the object as it is.
                if (curveTarget.target.activeSelf && curveValue < curveTarget.threshold)
                {
                    curveTarget.target.gameObject.SetActive(false);
                }
                else if (!curveTarget.target.activeSelf && curveValue > curveTarget.threshold)
                {
                    curveTarget.target.gameObject.SetActive(true);
                }
            }

            if (curveTarget.particle != null)
            {
                if (curveTarget.particle.isPlaying && curveValue < curveTarget.threshold)
                {
                    curveTarget.particle.Stop();
                }
                else if(curveValue > curveTarget.threshold)
                {
                    curveTarget.particle.Play();
                }
            }
        }
    }
}
