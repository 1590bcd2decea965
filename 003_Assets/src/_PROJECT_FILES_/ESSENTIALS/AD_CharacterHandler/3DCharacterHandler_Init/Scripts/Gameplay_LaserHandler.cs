/*
 * Draws a laser along the object's local right axis up to the first ground hit or a maximum
 * distance, and reports hit objects to subscribers. Awake collects the child line renderers and
 * may call Fire. Fire stamps startTime and sets didStart, which lets FixedUpdate run. Each step,
 * UpdateLaser computes the hit point, places the effects and renderers, and runs the sound
 * countdowns. UpdateHittedObjects then overlaps a capsule along the beam and passes every IHitable
 * found to delegate_onHittingObjects. StopHitting clears didStart, so later updates stop and the
 * line renderers keep their last positions. The laser subscribes to LevelManager's reload event
 * and destroys itself when a reload fires.
 */
using UnityEngine;
using System.Collections.Generic;

/* This is a simple handler for a laser, all walls are seen as floors. */
public class Gameplay_LaserHandler : MonoBehaviour {

    public bool isHitting = true; //When changing this to false, laser will stop hitting, but still remain visible

    [Space]
    [SerializeField]
    float laserHitStartDelay = 0.3f; //Wait some moments until starting to hit
    [SerializeField]
    float maximumLaserDistance = 20;
    [SerializeField]
    float lazorWidth = 0.25f;
    [Space]
    [SerializeField]
    Transform laserHitPointEffect;
    [SerializeField]
    Transform lineRenderersCarrier;
    [SerializeField]
    Animator lazerAnimator;
    [SerializeField]
    ParticleSystem burnEffect;
    [SerializeField]
    ParticleSystem shootEffect;

    [Space]
    [SerializeField]
    AudioSource[] laserSounds;
    [SerializeField]
    float laserSoundLifetime = 2;
    [SerializeField]
    float laserFadeoutSpeed = 1;

    Vector3 lastFrameUp = Vector3.up;
    List<LineRenderer> laserLineRenderers = new List<LineRenderer>();

    Vector3 laserHitPoint = Vector3.zero;
    float laserBurnY = -9000;
    Vector3 lastBurnPosition = Vector3.zero;

    [SerializeField]
    bool autoStart = true;

    float startTime;
    bool didStart = false;
    float updateSoundDelay = 0.1f;

    public delegate void OnHittingObjects (List<IHitable> hittedObjects);
    public OnHittingObjects delegate_onHittingObjects;

    void Awake()
    {
        // Only direct children are scanned, and children without a LineRenderer are skipped.
        foreach (Transform child in lineRenderersCarrier) 
        {
            LineRenderer lr = child.GetComponent<LineRenderer> ();
            if (lr != null)
                laserLineRenderers.Add (lr);
        }
        if (autoStart)
            Fire ("Play");
    }

	void Start () 
    {
        //Listening to be destroyed later
		if (LevelManager.instance != null) LevelManager.instance.onReloadGame += DestroyOnGameReload;
	}

	void OnDestroy () {
		if (LevelManager.instance != null) LevelManager.instance.onReloadGame -= DestroyOnGameReload;
	}

	void DestroyOnGameReload () { Destroy(gameObject); }

    void FixedUpdate()
    {
        // Updates start 50 ms after Fire.
        if (!didStart || Time.time - startTime < 0.050f) return;
        UpdateLaser ();
        UpdateHittedObjects ();
    }

    void UpdateLaser()
    {
        RaycastHit hit;
        // Only the global ground mask stops the beam, so walls and floors alike end it.
        if (Physics.Raycast (transform.position, transform.right, out hit, maximumLaserDistance, GlobalParameters.instance.getAllGroundMask)) {
            laserHitPoint = hit.point;
        } else {
            laserHitPoint = transform.position + transform.right * maximumLaserDistance;
        }
        // The hit point is flattened to z=0 before any effect, renderer or capsule uses it.
        laserHitPoint = new Vector3 (laserHitPoint.x, laserHitPoint.y, 0);

        //Hit point PSE
        laserHitPointEffect.position = laserHitPoint;
        // This uses the smoothed normal from earlier steps, not this step's hit normal.
        laserHitPointEffect.up = lastFrameUp;

        //Hit point particles
        if (burnEffect != null) {
            burnEffect.transform.position = laserHitPoint;
            if (!burnEffect.isPlaying)
                burnEffect.Play ();
        }

        //UP vector to smoothly change orientation
        if (hit.collider != null) {
            // With a 0.02 s fixed step, the up vector moves 1 unit per step toward the new normal.
            lastFrameUp = Vector3.MoveTowards (lastFrameUp, hit.normal, 50 * Time.fixedDeltaTime);
        }

        //Line renderers
        foreach (LineRenderer lr in laserLineRenderers) {
            // Four points give short 0.25-unit end segments at the muzzle and at the hit point.
            lr.SetPositions (new Vector3[] {transform.position, transform.position + transform.right * 0.25f, laserHitPoint - transform.right * 0.25f, laserHitPoint});
        }

        //Sounds
        if (laserSounds != null && laserSounds.Length > 0) {
            // Sounds start once, after 0.1 s of updates. Fire does not reset updateSoundDelay or
            // laserSoundLifetime.
            if (updateSoundDelay > 0) {
                updateSoundDelay -= Time.fixedDeltaTime;
                if (updateSoundDelay <= 0) {
                    foreach (AudioSource aud in laserSounds) {
                        aud.transform.position = new Vector3 (aud.transform.position.x, aud.transform.position.y, -15);
                        aud.Play ();
                    }
                }
            } else {
                // After laserSoundLifetime runs out, volume fades. Example: fade speed 1 takes
                // full volume to zero in 1 s.
                laserSoundLifetime -= Time.fixedDeltaTime;
                laserSounds [0].transform.position = new Vector3 (laserSounds [0].transform.position.x, laserSounds [0].transform.position.y, -15);
                if (laserSoundLifetime <= 0) {
                    foreach (AudioSource aud in laserSounds) {
                        if (aud.volume > 0)
                            aud.volume -= laserFadeoutSpeed * Time.fixedDeltaTime;
                    }
                }
            }
        }
    }

    void UpdateHittedObjects()
    {
        if (Time.time < startTime + laserHitStartDelay) //Wait for a short delay to start hitting
            return;

        // Without a subscriber or while not hitting, no overlap query runs.
        if (delegate_onHittingObjects == null) return;
        if (!isHitting) return;

        List<IHitable> hittedObjects = new List<IHitable> ();
        // The capsule checks all layers and triggers. A body with several colliders can appear in
        // the list more than once. Subscribers are called even when the list is empty.
        Collider[] hits = Physics.OverlapCapsule (transform.position, laserHitPoint, lazorWidth, ~0, QueryTriggerInteraction.Collide); //Hitting any collider in between

        if (hits.Length > 0) {
            foreach (Collider col in hits) {
                IHitable hit = col.GetComponent<IHitable> ();
                if (hit != null) {
                    hittedObjects.Add (hit);
                }
            }
        }
        delegate_onHittingObjects (hittedObjects);
    }

    //Fires the laser
    public void Fire(string laserStateName = "Play")
    {
        // Restarting resets both the 50 ms start wait and the hit delay.
        startTime = Time.time;
        didStart = true;
        isHitting = true;
        lastBurnPosition = Vector3.zero;
        if (shootEffect != null)
            shootEffect.Play ();
        if (lazerAnimator != null)
            lazerAnimator.Play (laserStateName, 0, 0);
    }

    public void StopHitting()
    {
        didStart = false;
        isHitting = false;
        if (burnEffect != null) {
            burnEffect.Stop ();
        }
    }
}
