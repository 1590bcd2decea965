/*
 * Simulates a hair strand whose points are this object's children, and drives a LineRenderer with
 * the result. Start stores each child's world position and its offset from the root in persistent
 * NativeArrays. Each Update runs HairJob in parallel: it moves the points by the frame's
 * displacement, adds drag, noise and smoothing, and keeps neighbouring points within a set
 * distance. LateUpdate waits for the job, then copies the results into the LineRenderer and, if
 * enabled, back onto the children. When the character's facing direction flips, the stored offsets
 * and targets are mirrored horizontally.
 */
using System.Collections.Generic;
using UnityEngine;

using Unity.Collections;
using Unity.Jobs;

using Rewired;

/* Runs a hair physics soley based on the LineRenderer.
* Also can copy the points to the global position of its transforms.
* */
public class Effect_HairTrailHandler : MonoBehaviour
{
    /// <summary>
    /// Multiplied by deltaTime to give the Lerp fraction per frame, so it acts roughly as a rate
    /// per second; Vector3.Lerp clamps the fraction at 1.
    /// </summary>
    [SerializeField, Tooltip("How fast will the points of this line move towards their target position.")] private float hairStiffness = 0.5f;
    [SerializeField, Tooltip("How much will velocity affect this line.")] private float velocityFactor = 0.5f;
    [SerializeField, Tooltip("How high will velocity bend this line.")] private float velocityYMultiplier = 2f;
    /// <summary>
    /// Largest distance allowed between consecutive points; a point farther from the one before it
    /// is pulled back to exactly this distance.
    /// </summary>
    [SerializeField, Tooltip("How much can velocity strech this line. This measures distance between vertex points and limits accordingly.")] private float velocityBendingLimit = 1f;

    [SerializeField, Tooltip("If this is checked, the noise will be applied per point, resulting in a rugged line.")] private bool noiseInvidualPoints;
    [Space]
    [SerializeField, Tooltip("If this is checked, transform points under this trail will move alongside the hair itself.")] private bool moveChildTransforms;
    /// <summary>
    /// When true, the job runs even while the line is off screen; when false, Update returns before
    /// scheduling.
    /// </summary>
    [SerializeField, Tooltip("This handler wont calculate while the render is not visible.")] private bool calculateNotVisible;
    [SerializeField, Tooltip("Check this to update the LineRenderer's points on edit mode. Uncheck this when done to save some performance.")] private bool gizmosUpdate;

    [Space]
    [SerializeField, Tooltip("Noise factor that will run over this line.")] private Vector3 noiseFactor = new Vector3(0.05f, 0.015f, 0.02f);
    [SerializeField] private float noiseSpeed = 0.3f;
    [SerializeField] private float noiseSpeedVelocityMultiplier = 0.03f;
    [SerializeField] private float noiseVelocityBoost = 30f;

    NativeArray<Vector3> hairPoints_targetPosition;
    NativeArray<Vector3> hairPoints_currentPosition;
    NativeArray<Vector3> hairPoints_originalOffset;
    Transform[] hairPoints_transforms;

    private HairJob hairJob;
    private JobHandle hairJobHandle;
    private LineRenderer lineRenderer;

    /// <summary>
    /// Displacement since the previous frame, not divided by time, so its effect depends on frame
    /// rate.
    /// </summary>
    private Vector3 velocity = Vector3.zero;
    private Vector3 lastFramePosition;

    private CharacterHandler character;
    private float perlinSeed;

    #region Box Components Implementation
    void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        
        List<Vector3> vertices = new List<Vector3>();
        List<Transform> transforms = new List<Transform>();

        // Children are read in sibling order, so the first child becomes point 0, the root of the
        // strand, which gets no drag or noise.
        foreach (Transform child in transform)
        {
            vertices.Add(child.position);
            transforms.Add(child);
        }

        hairPoints_targetPosition = new NativeArray<Vector3>(vertices.ToArray(), Allocator.Persistent);
        hairPoints_currentPosition = new NativeArray<Vector3>(vertices.ToArray(), Allocator.Persistent);
        // When this is false the transforms array stays null; LateUpdate tests the flag first, so
        // the array is never read.
        if (moveChildTransforms)
            hairPoints_transforms = transforms.ToArray();

        vertices.Clear();
        foreach (Transform child in transform)
            vertices.Add(child.position - transform.position);
        hairPoints_originalOffset = new NativeArray<Vector3>(vertices.ToArray(), Allocator.Persistent);

        perlinSeed = Random.value * 10f;
        lastFramePosition = transform.position;
    }

    private void OnDestroy()
    {
        if (character != null)
        {
            if (character.getCharacterData.othersModule.isDirectional)
                character.getDelegates.delegate_onFacingDirectionChange -= OnDirectionChange;
        }

        // The job may still be using the arrays, so it must finish before they are disposed.
        hairJobHandle.Complete();

        if (hairPoints_currentPosition.IsCreated)
            hairPoints_currentPosition.Dispose();
        if (hairPoints_originalOffset.IsCreated)
            hairPoints_originalOffset.Dispose();
        if (hairPoints_targetPosition.IsCreated)
            hairPoints_targetPosition.Dispose();
    }

    /// <summary>
    /// Starts at 1, so the first callback reporting 1 does not count as a flip.
    /// </summary>
    int previousDirection = 1;
    bool directionChanged = false;
    void OnDirectionChange(int newDirection)
    {
        if (newDirection == previousDirection)
            return;

        directionChanged = true;
        previousDirection = newDirection;
    }

    void Update()
    {
        // The CharacterHandler is looked up lazily until one is found, so the event is subscribed
        // only once; until then no job is scheduled and LateUpdate also returns early.
        if (character == null)
        {
            character = GetComponentInParent<CharacterHandler>();
            if (character == null)
                return;

            if (character.getCharacterData.othersModule.isDirectional)
                character.getDelegates.delegate_onFacingDirectionChange += OnDirectionChange;
        }

        if (directionChanged)
        {
            directionChanged = false;
            // Mirrors every point around the root. Example: an offset x of 0.3 becomes -0.3, and
            // the target moves by 2 × -0.3 = -0.6, from root+0.3 to root-0.3.
            for (int i = 0; i < hairPoints_targetPosition.Length; ++i)
            {
                hairPoints_originalOffset[i] *= -1;
                hairPoints_targetPosition[i] += new Vector3(hairPoints_originalOffset[i].x * 2f, 0, 0);
            }
        }

        if (!calculateNotVisible && !lineRenderer.isVisible)
            return;

        velocity = transform.position - lastFramePosition;

        hairJob = new HairJob()
        {
            calculationsAmount = hairPoints_currentPosition.Length,
            velocity = velocity,
            hairPoints_currentPosition = hairPoints_currentPosition,
            hairPoints_targetPosition = hairPoints_targetPosition,
            hairPoints_originalOffset = hairPoints_originalOffset,
            moveChildTransforms = moveChildTransforms,
            noiseFactor = noiseFactor,
            velocityFactor = velocityFactor,
            velocityBendingLimit = velocityBendingLimit,
            velocityYMultiplier = velocityYMultiplier,
            hairStiffness = hairStiffness,
            perlinSeed = perlinSeed,
            noiseSpeed = noiseSpeed,
            noiseVelocityBoost = noiseVelocityBoost,
            noiseSpeedVelocityMultiplier = noiseSpeedVelocityMultiplier,
            noiseInvidualPoints = noiseInvidualPoints,
            time = Time.time,
            deltaTime = Time.deltaTime
        };
        // Runs in batches of 100 indices, so strands of up to 100 points run as one batch.
        hairJobHandle = hairJob.Schedule(hairPoints_currentPosition.Length, 100);

        lastFramePosition = transform.position;
    }

    void LateUpdate()
    {
        if (character == null)
            return;

        // The job's writes must finish before the main thread reads the arrays; if no job ran this
        // frame, Complete returns at once.
        hairJobHandle.Complete();

        if (moveChildTransforms && hairPoints_transforms.Length == hairJob.hairPoints_currentPosition.Length)
            for (int i = 0; i < hairPoints_transforms.Length; ++i)
                hairPoints_transforms[i].position = hairJob.hairPoints_currentPosition[i];

        lineRenderer.SetPositions(hairPoints_currentPosition.ToArray());
    }

#endregion

    private struct HairJob : IJobParallelFor
    {
        /// <summary>
        /// Kept as a float so that i / calculationsAmount is a float division.
        /// </summary>
        public float calculationsAmount;

        public Vector3 velocity; 

        public NativeArray<Vector3> hairPoints_currentPosition;
        public NativeArray<Vector3> hairPoints_targetPosition;
        /// <summary>
        /// Written only on the main thread in Update, after the previous job has finished.
        /// </summary>
        [ReadOnly] public NativeArray<Vector3> hairPoints_originalOffset;

        public bool moveChildTransforms;

        public Vector3 noiseFactor;
        public float velocityFactor;
        public float velocityBendingLimit;
        public float velocityYMultiplier;

        public float hairStiffness;
        public float perlinSeed;
        public float noiseSpeed;
        public float noiseVelocityBoost;
        public float noiseSpeedVelocityMultiplier;

        public bool noiseInvidualPoints;

        public float time;
        public float deltaTime;

        public void Execute(int i)
        {
            // Weight along the strand, from 0 at the root up to (n-1)/n. Example: with 5 points, i
            // = 2 gives t = 0.4.
            float t = i / calculationsAmount;

            // Moving both target and current by the displacement makes the strand follow the body
            // before any lag is added.
            hairPoints_targetPosition[i] += velocity;
            hairPoints_currentPosition[i] += velocity;

            Vector3 velocityForce = velocity * t * velocityFactor;
            // Horizontal speed also lifts the point. Example: velocity.x = 0.1, t = 0.5,
            // velocityFactor 0.5 and velocityYMultiplier 2 give a force x of 0.025 and y of
            // -0.025, so the point moves 0.025 back and 0.025 up.
            velocityForce -= Vector3.up * Mathf.Abs(velocityForce.x) * velocityYMultiplier * t;
            hairPoints_currentPosition[i] -= velocityForce;

            hairPoints_currentPosition[i] = Vector3.Lerp(hairPoints_currentPosition[i], hairPoints_targetPosition[i], hairStiffness * deltaTime);

            // With per-point noise each index samples a different Perlin row; otherwise every
            // point shares one sample.
            float perlinSeed_unique = this.perlinSeed * (noiseInvidualPoints ? t * 0.25f : 1f);
            float noiseSpeedFinal = noiseSpeed + ((velocity.magnitude * noiseVelocityBoost) * noiseSpeedVelocityMultiplier);
            // One Perlin sample, which is about 0 to 1, is scaled per axis and centred by
            // subtracting half the factor, giving about ±factor/2. The x sign follows the side of
            // the root the point started on, so the noise mirrors with the facing direction.
            // Scaling by t makes the tip move most, and faster movement makes it larger.
            hairPoints_currentPosition[i] += new Vector3(
                (Mathf.PerlinNoise(perlinSeed_unique, time * noiseSpeedFinal) * noiseFactor.x - noiseFactor.x / 2f) * 
                (hairPoints_originalOffset[i].x > 0f ? 1 : -1),

                Mathf.PerlinNoise(perlinSeed_unique, time * noiseSpeedFinal) * noiseFactor.y  - noiseFactor.y / 2f,
                Mathf.PerlinNoise(perlinSeed_unique, time * noiseSpeedFinal) * noiseFactor.z - noiseFactor.z / 2f) * t * (1f + (velocity.magnitude * noiseVelocityBoost));

            // Point i-1 is read while other indices run in parallel, so it may or may not have
            // been updated yet this frame.
            if (i > 0 && Vector3.Distance(hairPoints_currentPosition[i], hairPoints_currentPosition[i - 1]) > velocityBendingLimit)
                hairPoints_currentPosition[i] = Vector3.MoveTowards(hairPoints_currentPosition[i - 1], hairPoints_currentPosition[i], velocityBendingLimit); 
        }
    }
}
