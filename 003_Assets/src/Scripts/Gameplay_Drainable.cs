/*
 * A collectible object that hands itself to the singleton draining module by adding itself to that
 * module's drainables list. It is added either at once or after a coroutine sees it come to rest.
 * Once Drain is called, Update dissolves or shrinks the object over drainTime and emits drain
 * particles. It also spawns currency shards at tickRate intervals once drainTime falls below
 * tickStartTime. Only the first shard carries currencyAmount; the object destroys itself when the
 * remaining fraction reaches zero. CancelDraining and OnDisable undo the registration and stop the
 * velocity coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Gameplay_Drainable : MonoBehaviour
{
    [SerializeField] private bool isEnabled;

    [Tooltip("This drainable will activate only when the object it is under is static or moving slow enough.")]
    [SerializeField] private bool enableOnLowVelocity = true;

    [SerializeField] bool autoDrainOnPull = true;

    [Space]
    public int currencyAmount = 1;

    public int currencyTicksLeft = 3;
    [Tooltip("The rate at which materials are drained.")]
    [SerializeField] private float tickRate = 0.15f;

    public float drainTime = 1;


    [Tooltip("When should the material start draining?")]
    [SerializeField] float tickStartTime = 0.7f;

    /// <summary>
    /// Snapshot of drainTime taken in Drain, so Update can turn the shrinking drainTime into a
    /// remaining fraction.
    /// </summary>
    float initialDrainTime;

    float drainStartTime = -1;

    /// <summary>
    /// Taken from lossyScale in EnableDraining; when the material has no _DissolveAmount, Update
    /// multiplies it by the remaining fraction.
    /// </summary>
    Vector3 initialScale;

    /// <summary>
    /// Zero means no shard has spawned yet, which lets the first tick fire without waiting
    /// tickRate.
    /// </summary>
    float lastCurrencyTickTime;


    /// <summary>
    /// Becomes true when Drain assigns a drainer and false again only through CancelDraining.
    /// </summary>
    public bool isDrained => currentDrainer != null;

    /// <summary>
    /// Cleared after the first shard, so later shards carry 0 and the drop is paid out once.
    /// </summary>
    bool giveCurrency = true;

    Character_CustomModule_Player_CurrencyDraining drainingHandler;

    Character_CustomModule_Player_CurrencyDraining currentDrainer;

    private void Update()
    {
        if (currentDrainer != null)
        {
            // Offsets along x by 10% of the local scale's magnitude, on a random side each frame;
            // for a unit scale that is about ±0.17.
            Vector3 randomFromColliderPosition = transform.position + (Vector3.right * (transform.localScale.magnitude * 0.1f * ((Random.value > 0.5f) ? 1 : -1)));

            currentDrainer.getDrainEffectCarrier.position = randomFromColliderPosition;

            foreach (var v in currentDrainer.getDrainEffectParticles)
                v.Emit(1);

            drainTime -= Time.deltaTime;
            // With drainTime 1, after 0.25 s drainTime is 0.75, giving p 0.75; the clamp keeps
            // overshoot past zero from going negative.
            float p = Mathf.Max(drainTime / initialDrainTime, 0);

            // mat is assigned in Drain before currentDrainer, so it is set whenever this branch
            // runs.
            if (mat.HasProperty("_DissolveAmount"))
            {
                mat.SetFloat("_DissolveAmount", p);
            }
            else
            {
                transform.localScale = initialScale * p;
            }


            if (currencyTicksLeft > 0)
            {
                // With the defaults (drainTime 1, tickStartTime 0.7, tickRate 0.15), shards begin
                // after 0.3 s and the three ticks land at roughly 0.3, 0.45 and 0.6 s.
                if (drainTime < tickStartTime)
                {
                    if (lastCurrencyTickTime == 0 || Time.time - lastCurrencyTickTime > tickRate)
                    {
                        lastCurrencyTickTime = Time.time;

                        currencyTicksLeft--;
                        GameObject c = Instantiate(GlobalParameters.instance.getCombatParameters.getCurrencyShardPrefab, randomFromColliderPosition, Quaternion.identity);
                        c.transform.parent = EffectHandler.instance.transform;

                        Gameplay_CurrencyDrop cu = c.GetComponent<Gameplay_CurrencyDrop>();

                        if (giveCurrency)
                        {
                            cu.currencyAmount = currencyAmount;
                            giveCurrency = false;
                        }
                        else
                        {
                            cu.currencyAmount = 0;
                        }

                        cu.Launch(Vector3.up * Random.Range(0.1f, 2));
                    }
                }
            }

            // Destruction depends only on p, not on how many currency ticks remain.
            if (p <= 0)
            {
                Destroy(gameObject);
                return;
            }
        }
    }

    private void OnEnable()
    {
        AddListener();
    }

    private void OnDisable()
    {
        RemoveListner();
    }
    private void OnDestroy()
    {
        RemoveListner();
    }

    /// <summary>
    /// Does nothing unless isEnabled. It either waits for the object to settle or adds it to the
    /// handler's list straight away, without duplicates.
    /// </summary>
    void AddListener()
    {
        if (isEnabled)
        {
            if (drainingHandler == null)
            {
                drainingHandler = Character_CustomModule_Player_CurrencyDraining.instance;
            }

            if (enableOnLowVelocity)
            {
                velocityListener = StartCoroutine(VelocityListener());
            }
            else
            {
                if (!drainingHandler.drainables.Contains(this))
                {
                    drainingHandler.drainables.Add(this);
                }
            }
        }
    }

    /// <summary>
    /// Returns early if no handler was ever fetched, which leaves a running velocity coroutine
    /// untouched in that case.
    /// </summary>
    void RemoveListner()
    {
        if (drainingHandler == null)
        {
            return;
        }

        if (drainingHandler.drainables.Contains(this))
        {
            drainingHandler.drainables.Remove(this);
        }

        if (velocityListener != null)
        {
            StopCoroutine(velocityListener);
            velocityListener = null;
        }
    }

    /// <summary>
    /// Returns false if a drain is already running. Otherwise it leaves the handler's list and
    /// starts the timers Update reads.
    /// </summary>
    public bool Drain()
    {
        if (currentDrainer != null)
        {
            return false;
        }

        RemoveListner();

        initialDrainTime = drainTime;

        drainStartTime = Time.time;

        // lastDissolvePlayTime is static, so across all drainables the dissolve sound plays at
        // most once per 0.1 s.
        if (Time.time - lastDissolvePlayTime > 0.1f)
        {
            lastDissolvePlayTime = Time.time;
            EffectHandler.instance.PlayCommonSoundEffectAtPoint(transform.position, GlobalParameters.instance.getSoundParameters.getMaterialDissolve);
        }

        if (mat == null)
        {
            mat = GetComponent<Renderer>().material;
        }

        currentDrainer = Character_CustomModule_Player_CurrencyDraining.instance;
        return true;
    }

    /// <summary>
    /// After a recent absorb unleash, tickRate and drainTime are halved before Drain runs, so the
    /// snapshot in Drain captures the shorter time.
    /// </summary>
    public void EnableDraining()
    {
        isEnabled = true;
        initialScale = transform.lossyScale;


        //Does not wait for velocity  to zoerout if true
        if (Character_CustomModule_Player_Absorb.didRecentlyAbsorbUnleash)
        {
            tickRate *= 0.5f;
            drainTime *= 0.5f;
            Drain();
        }

        if (mat == null)
        {
            mat = GetComponent<Renderer>().material;
        }

        if (mat.HasProperty("_RimStrength"))
        {
            mat.SetFloat("_RimStrength", 0f);
        }

        if (drainingHandler == null)
        {
            drainingHandler = Character_CustomModule_Player_CurrencyDraining.instance;
        }

        if (!drainingHandler.drainables.Contains(this))
        {
            drainingHandler.drainables.Add(this);
        }
    }

    /// <summary>
    /// Shared by every instance to throttle the dissolve sound.
    /// </summary>
    static float lastDissolvePlayTime;

    Material mat;

    public void EnableDrainingOnLowVelocity()
    {
        // Inactive objects cannot start coroutines, so the call stops here.
        if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
            return;
        if (autoDrainOnPull && Character_CustomModule_Player_Absorb.didRecentlyAbsorbUnleash)
        {
            EnableDraining();
            return;
        }

        if (!gameObject.activeSelf)
        {
            GameObject.Destroy(gameObject);
            return;
        }

        velocityListener = StartCoroutine(VelocityListener());
    }

    Vector3 lastFramePosition;

    Coroutine velocityListener;

    /// <summary>
    /// Compares positions 0.1 s apart; a move under 0.05, about 0.5 units per second, counts as at
    /// rest. It then enables draining and clears its own handle.
    /// </summary>
    private IEnumerator VelocityListener()
    {
        lastFramePosition = transform.position;
        yield return new WaitForSeconds(0.1f);
        while (true)
        {
            if (Vector3.Distance(transform.position, lastFramePosition) < 0.05f)
            {
                EnableDraining();
                velocityListener = null;
                yield break;
            }
            else
            {
                lastFramePosition = transform.position;
                yield return new WaitForSeconds(0.1f);
            }
        }
    }

    /// <summary>
    /// Clearing currentDrainer halts Update's drain branch, and clearing isEnabled keeps OnEnable
    /// from registering the object again.
    /// </summary>
    public void CancelDraining()
    {
        isEnabled = false;
        currentDrainer = null;
        RemoveListner();
    }


}
