/*
 * Applies a physical blast around a point. Colliders on the chosen layers within range are
 * gathered, sorted nearest-first and merged with a registered list of material modifiers, so both
 * kinds of effect are handled in order of distance from the origin. Each collider gets prop,
 * threshold and rigidbody handling, with power scaled down by its distance. Material modifiers
 * register through AddMaterial and RemoveMaterial and are shared by every shockwave on the static
 * instance. A counter that Update decays limits how many ground debris effects the raycast emitter
 * may spawn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShockwaveEffectHandler : MonoBehaviour
{
    /// <summary>
    /// Awake destroys any previous component held here and points this at the newest handler.
    /// </summary>
    public static ShockwaveEffectHandler instance;

    /// <summary>
    /// Describes one blast; origin is hidden in the inspector and filled in by the caller.
    /// </summary>
    [System.Serializable]
    public struct ShockwaveParameters
    {
        [HideInInspector]
        public Vector3 origin;
        public float range;
        public float power;

        public ShockwaveParameters(Vector3 _origin, float _range, float _power)
        {
            this.origin = _origin;
            this.range = _range;
            this.power = _power;
        }
    }

    [SerializeField]
    private LayerMask shockwaveAffectedLayers;

    /// <summary>
    /// Reused buffer for OverlapSphereNonAlloc, so one shockwave sees at most ten colliders and
    /// further hits are dropped.
    /// </summary>
    private Collider[] colArray = new Collider[10];
    /// <summary>
    /// Deduplicated, distance-sorted copy of the hits for the current shockwave, cleared at the
    /// start of each one.
    /// </summary>
    private List<Collider> colList = new List<Collider>();


    [Tooltip("Maximum number of enviromental effects after that will play after an impact")]
    private int maximumEffectsCount = 40;
    /// <summary>
    /// Counts recent debris effects; raised for each spawned effect and lowered in Update.
    /// </summary>
    private int effectsCount = 0;
    private float lastEffectsCountReduceTime = 0f;
    /// <summary>
    /// Registered from outside and re-sorted by distance on every shockwave, so their order changes
    /// between calls.
    /// </summary>
    private List<MaterialModifier> materials = new List<MaterialModifier>();

    private void Awake()
    {
        if (instance != null)
            Destroy(instance);
        instance = this;
    }

    private void Update()
    {
        // Removes at most one count per 0.05 s and at most one per frame, so a full count of 40
        // drains in about two seconds when the game runs faster than 20 frames per second.
        if (effectsCount > 0 && Time.time > lastEffectsCountReduceTime + 0.05f)
        {
            effectsCount--;
            lastEffectsCountReduceTime = Time.time;
        }
    }

    public void AddMaterial(MaterialModifier material)
    {
        this.materials.Add(material);
    }

    public void RemoveMaterial(MaterialModifier material)
    {
        this.materials.Remove(material);
    }

    public void CreateShockwave(Vector3 origin, float range, float power)
    {
        ShockwaveParameters shockwaveParameters = new ShockwaveParameters();
        shockwaveParameters.origin = origin;
        shockwaveParameters.range = range;
        shockwaveParameters.power = power;
        StartCoroutine(StartShockwave(shockwaveParameters));
    }

    public void CreateShockwave(ShockwaveParameters shockwave)
    {
        StartCoroutine(StartShockwave(shockwave));
    }

    private IEnumerator StartShockwave(ShockwaveParameters shockwave)
    {
        // Trigger colliders count as hits too; the count never exceeds the buffer length.
        int hitCount = Physics.OverlapSphereNonAlloc(shockwave.origin, shockwave.range, colArray, this.shockwaveAffectedLayers, QueryTriggerInteraction.Collide);
        colList.Clear();
        for (int i = 0; i < hitCount; i++)
        {
            Collider col = this.colArray[i];
            if (col == null) continue;

            if (colList.Contains(col)) continue;
            colList.Add(col);
        }

        // Nearest first, measured from each collider's transform position rather than from its
        // surface.
        colList.Sort((x, y) =>
        {
            bool xIsCloser = Vector3.Distance(x.transform.position, shockwave.origin) < Vector3.Distance(y.transform.position, shockwave.origin);
            return xIsCloser ? -1 : 1;
        });

        materials.Sort((x, y) =>
        {
            bool xIsCloser = Vector3.Distance(x.transform.position, shockwave.origin) < Vector3.Distance(y.transform.position, shockwave.origin);
            return xIsCloser ? -1 : 1;
        });

        // Two-pointer merge over the two sorted lists: whichever next item is closer to the origin
        // is handled first.
        int matIndex = 0;
        int colIndex = 0;

        float matDistance = float.MaxValue; //distance value of closest material object
        if (this.materials.Count > 0)
            matDistance = Vector3.Distance(materials[matIndex].transform.position, shockwave.origin);

        float colDistance = colList.Count > 0 ? Vector3.Distance(colList[colIndex].transform.position, shockwave.origin) : 0;

        // Runs while both lists have items and the next material is in range. Example: colliders
        // at 2 and 6, a material at 4, range 10, gives collider 2, then material 4, then the third
        // loop handles collider 6.
        while (matIndex < this.materials.Count && matDistance < shockwave.range && colIndex < colList.Count)
        {
            float newColDistance = Vector3.Distance(colList[colIndex].transform.position, shockwave.origin);

            matDistance = Vector3.Distance(materials[matIndex].transform.position, shockwave.origin);
            if (newColDistance < matDistance)
            {
                CollidersTreatment(colList[colIndex++], shockwave);
            }
            else if (matDistance < shockwave.range)
            {
                HandleMaterialInRange(materials[matIndex++], shockwave.origin, shockwave.range);
            }
        }
        // Materials left after the colliders run out; stops at the first one beyond range, since
        // the rest are farther.
        while (matIndex < this.materials.Count && matDistance < shockwave.range)
        {
            matDistance = Vector3.Distance(materials[matIndex].transform.position, shockwave.origin);
            if (matDistance < shockwave.range) HandleMaterialInRange(materials[matIndex++], shockwave.origin, shockwave.range);
        }
        // Every remaining collider is handled, because the overlap query already limited them to
        // the sphere.
        while (colIndex < colList.Count)
        {
            float newColDistance = Vector3.Distance(colList[colIndex].transform.position, shockwave.origin);
            CollidersTreatment(colList[colIndex++], shockwave);
        }
        // All the work above runs synchronously inside StartCoroutine, during the CreateShockwave
        // call; this yield only ends the coroutine.
        yield return null;
    }

    private void CollidersTreatment(Collider collider, ShockwaveParameters shockwave)
    {
        // Linear falloff, power * (1 - distance / range): power 100, range 10 and a collider 4
        // units away give 60.
        ShockwaveParameters newShockwaveParams = new ShockwaveParameters(shockwave.origin, shockwave.range, shockwave.power - (shockwave.power * Vector3.Distance(collider.transform.position, shockwave.origin) / shockwave.range));
        this.HandlePropsInRange(collider, newShockwaveParams);
        this.HandleShockwaveThreshold(collider, newShockwaveParams);
        this.HandleRigidbodiesInRange(collider, newShockwaveParams);
        // The block tag skips threshold and rigidbody handling for one shockwave only; clearing it
        // here lets the next one through. Props are hit either way.
        if (collider.gameObject.CompareTag("Effect_BlockNextShockwave"))
            collider.gameObject.tag = "Untagged";
    }

    private void HandleShockwaveThreshold(Collider collider, ShockwaveParameters shockwave)
    {
        if (collider.gameObject.CompareTag("Effect_BlockNextShockwave"))
            return;

        ShockwaveThreshold shockwaveThreshold = collider.gameObject.GetComponent<ShockwaveThreshold>();
        // Fires only when the distance-scaled power reaches the component's threshold.
        if (shockwaveThreshold == null || (shockwaveThreshold != null && shockwave.power < shockwaveThreshold.shockwaveTreshold))
            return;
        shockwaveThreshold.DidPassThresholdAndActivated(shockwave.power);
    }

    private void HandleRigidbodiesInRange(Collider collider, ShockwaveParameters shockwave)
    {
        if (collider.gameObject.CompareTag("Effect_BlockNextShockwave"))
            return;
        Rigidbody rb = collider.gameObject.GetComponent<Rigidbody>();
        if (rb == null || rb.isKinematic)
            return;

        // Half the time, and only on bodies not already marked, a debris particle effect chosen by
        // the collider's physics material is spawned.
        if (!rb.transform.CompareTag("Effect_DontAddMoreDust") && Random.value < 0.5f)
        {
            Collider rgbCol = rb.GetComponent<Collider>();
            Data_EnvironmentalData.EffectGroup group = null;
            if (rgbCol == null)
            {
                group = EffectHandler.instance.GetEffectGroup(null, Data_EnvironmentalData.EffectType.DebrisWreck);
            }
            else
            {
                group = EffectHandler.instance.GetEffectGroup(rgbCol.sharedMaterial, Data_EnvironmentalData.EffectType.DebrisWreck);
            }

            if (group != null && group.effectParticleSystem != null)
            {
                // Untagged bodies are marked so they get dust once; bodies carrying another tag
                // keep it and can get dust again.
                if (rb.gameObject.CompareTag("Untagged"))
                    rb.gameObject.tag = "Effect_DontAddMoreDust";
                GameObject clone = Instantiate(group.effectParticleSystem.gameObject);
                clone.transform.position = rb.transform.position;
                // Parented so the dust follows the body, and destroyed after the system's main
                // duration.
                clone.transform.parent = rb.transform;
                ParticleSystem cloneParticle = clone.GetComponent<ParticleSystem>();
                cloneParticle.Play();
                Destroy(clone, cloneParticle.main.duration);
            }
        }
        // Impulse from the origin using the already distance-scaled power, with a small upward
        // modifier of 0.05.
        rb.AddExplosionForce(shockwave.power, shockwave.origin, shockwave.range, 0.05f, ForceMode.Impulse);
    }
    private void HandlePropsInRange(Collider col, ShockwaveParameters shockwave)
    {
        PropHandler propHandler = col.gameObject.GetComponent<PropHandler>();
        if (propHandler == null)
            return;
        propHandler.ShockwaveImpact(shockwave);
    }

    private void HandleMaterialInRange(Component o, Vector3 origin, float range)
    {
        // Range is checked by the merge loops before this is called; here only the modifier's new
        // values are applied.
        MaterialModifier materialModifier = o.GetComponent<MaterialModifier>();
        if (materialModifier == null)
            return;
        materialModifier.ApplyNewValues();
    }

    private IEnumerator EmitteParticleEffects(Vector3 origin, float range)
    {
        // Integer overload with an exclusive upper bound: 1 to 9 effects.
        int effectsAmount = Random.Range(1, 10);
        for (int i = 0; i < effectsAmount; i++)
        {
            // Attempts are skipped while the shared counter is at the cap; Update frees slots over
            // time.
            if (effectsCount < this.maximumEffectsCount)
            {
                // Random direction: the integer overload gives x of -1 or 0, y is 0 to 1 and z is
                // -0.2 to 1.
                Vector3 ranval = new Vector3(Random.Range(-1, 1), Random.value, Random.Range(-0.2f, 1));
                RaycastHit hit;
                if (Physics.Raycast(origin, ranval, out hit, range, GlobalParameters.instance.getAllGroundMask))
                {
                    // Spawns 0.1 units off the hit surface along its normal.
                    EffectHandler.PlayEnvironmentalEffectAtPosition(hit.collider.sharedMaterial, Data_EnvironmentalData.EffectType.DebrisWreck, hit.point + hit.normal * 0.1f);
                    effectsCount++;
                }
            }
            yield return new WaitForSeconds(Random.Range(0.01f, 0.05f));
        }
    }
}
