/*
 * Turns the main camera's position into an influence from 0 to 1 for a rectangular volume with
 * blended edges, and reports it to the VolumedMechanicHandler singleton. Start must run before
 * Update. Update recomputes the influence every frame but only reports it when it changed, a
 * subclass forced it, or a clear was requested. Disabling reports zero if a nonzero value was
 * sent.
 */
using UnityEngine;

public abstract class Effect_Volumed_Base : MonoBehaviour
{
    [SerializeField]
    protected Vector2 volumeBoundsOffset = new Vector2(0f,0f); // * Is used for both Gizmo drawing and logic calculations.

    [ReadOnly]
    public Vector4 blendSize = Vector4.one; // > Xx Yx Xy Yy

    [SerializeField]
    private bool drawGizmosOnSelection;

    public Vector2 getVolumeBoundsOffset => volumeBoundsOffset;

    protected float currentInfluence;
    protected float lastInfluenceAmount;

    protected virtual Color outerBoxColor { get; }
    protected virtual Color innerBoxColor { get; }

    protected virtual float getInfluencerAmountMultiplier => 0f;

    private Transform cameraTransform;

    private bool _forceUpdate;
    protected virtual bool forceUpdate { get { return _forceUpdate; } set { _forceUpdate = value; } }
    protected bool forceClearInfluence;

    void Start()
    {
        // * Grab real player camera
        cameraTransform = Camera.main.transform;
    }

    protected virtual void Update()
    {
        // * Calculate the influence over the point
        currentInfluence = GetInfluenceOverPoint(cameraTransform.position);

        if (forceUpdate || currentInfluence != lastInfluenceAmount || forceClearInfluence)
        {
            if (forceClearInfluence)
            {
                UpdateHandlerInfluence(0f);
                forceClearInfluence = false;
            }
            else
            {
                float amount = getInfluencerAmountMultiplier;
                // A multiplier of zero, the base default, counts as one, so the raw influence is
                // sent.
                if (amount == 0)
                    amount = 1f; // Use default

                // Notify the handler
                UpdateHandlerInfluence(currentInfluence * amount);
            }

            forceUpdate = false;
        }
    }

    protected virtual void OnDisable()
    {
        // * Reset the global mechanic
        if(lastInfluenceAmount > 0)
        {
            // ? Reset the influence of this from the global mechanic handler
            UpdateHandlerInfluence(0f);
        }
    }

    protected virtual void UpdateHandlerInfluence(float newValue)
    {
        VolumedMechanicHandler.instance.UpdateInfluencer(this, newValue);
        // Stores the unscaled influence rather than the value sent, because Update compares it
        // with the unscaled currentInfluence. A zero report stores zero, so the next nonzero
        // influence gets sent.
        lastInfluenceAmount = newValue == 0f ? 0f : currentInfluence;
    }

    public float GetInfluenceOverPoint(Vector2 point)
    {
        // Local scale works as a half-extent: inside it influence is 1, then it falls linearly to
        // 0 over the blend distance. Example: scale (2,2), centre (0,0), blend 4 on every side,
        // point (5,0) gives distx (4-3)/4 = 0.25 and disty 1, so the result is 0.25.
        Vector2 volSize = transform.localScale;
        Vector2 volPos = (Vector2)transform.position + volumeBoundsOffset;

        float influx = (volPos.x < point.x ? blendSize.x : blendSize.y);
        float influy = (volPos.y < point.y ? blendSize.z : blendSize.w);

        Vector2 influxy = (volSize + new Vector2(influx, influy));
        Vector2 dist = new Vector2(Mathf.Abs(volPos.x - point.x), Mathf.Abs(volPos.y - point.y));

        float pointInfluence = -1;
        if (dist.x < influxy.x && dist.y < influxy.y)
        {
            float disty = 0f;

            float distx = (influx - Mathf.Max(dist.x - volSize.x, 0f)) / influx;
            disty = (influy - Mathf.Max(dist.y - volSize.y, 0f)) / influy;
            pointInfluence = Mathf.Min(distx, disty);
        }
        else
        {
            pointInfluence = 0f;
        }

        // A zero blend gives 0/0 when the point is inside the scale, which counts as full
        // influence.
        if (float.IsNaN(pointInfluence))
            pointInfluence = 1f;

        return pointInfluence;
    }

    public void ForceUpdate()
    {
        forceUpdate = true;
    }
}
