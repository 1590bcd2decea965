/*
 * Runs a timed laser attack in three phases tracked by laserStatus. OnStart checks both prefabs,
 * plays the emission action and subscribes to the character's death delegate. OnUpdate waits
 * instantiateDelay, then StartingCasting spawns the carrier and the laser effect. After
 * lifetimeDuration, StopCasting finishes the intention. While the laser exists,
 * Gameplay_LaserHandler reports contacts to HittedObjects, which limits how often each target is
 * damaged. OnFinish unsubscribes, stops hitting and schedules the carrier's destruction.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[CreateAssetMenu(menuName = "Data/AI Behaviour/Intention/Laser Party")]
public class Data_AIBehaviour_Intention_Laser : Data_AIBehaviour_Intention
{
    [Space]
    [SerializeField] Data_Character_Action laserEmissionAction;

    [SerializeField] GameObject laserAnimatorPrefab, laserEffectPrefab;
    [SerializeField] float instantiateDelay = 0.5f;// How long does it take for the laser to appear.
    [SerializeField] float lifetimeDuration = 0.8f;
    [SerializeField] Vector3 positionOffset = Vector3.up;

    [SerializeField] [Tooltip("How long to leave the AI commited after finishing the laser?")] float commitTimePostFinish;

    [SerializeField] AffectTargets affectedTargets;

    [Space]
    [SerializeField] float laserHitInterval = 0.3f;
    [SerializeField] CommonHitParameters hitParameters;

    /// <summary>
    /// Maps each hit target to the Time.time when it may be hit again; entries are overwritten but
    /// never removed by this class.
    /// </summary>
    Dictionary<IHitable, float> hittedTargets = new Dictionary<IHitable, float>();

    int laserStatus;// 0 Not fired, 1 Casting, 2 Firing, 3 Firing done.
    /// <summary>
    /// Reset when the laser appears, so lifetimeDuration counts from that moment rather than from
    /// the cast start.
    /// </summary>
    float statusStartTime;
    GameObject laserCarrier;
    Gameplay_LaserHandler laserHandler;
    bool didOrderDestroy;

    public override string getEditorIcon => "WowIcons/BTNSpell_Frost_ChillingBlast.jpg";

    public override void OnStart()
    {
        if (laserAnimatorPrefab == null)// Validation.
        {
            Debug.LogError("You have tried to cast a laser without proving a laser animator prefab.");
            FinishIntention();
            return;
        }

        if (laserEffectPrefab == null)// Validation.
        {
            Debug.LogError("You have tried to cast a laser without a graphic set in the Laser Effect Prefab.");
            FinishIntention();
            return;
        }

        characterHandler.ExecuteAction(laserEmissionAction, default(CharacterHandler.ActionExecutionParameters));
        laserStatus = 1;
        statusStartTime = Time.time;
        // Unsubscribed again in OnFinish.
        characterHandler.getDelegates.delegate_onDeath += OnCharacterDeath;
    }

    public override void OnUpdate()
    {
        if (laserStatus == 1)
        {
            // Example: with instantiateDelay 0.5 and lifetimeDuration 0.8, the laser appears about
            // 0.5 s after OnStart and the intention finishes about 1.3 s after it.
            if (Time.time - statusStartTime > instantiateDelay)
            {
                statusStartTime = Time.time;
                StartingCasting();
            }
        }

        if (laserStatus == 2)
        {
            if (Time.time - statusStartTime > lifetimeDuration)
            {
                StopCasting();
            }
        }
    }

    void StartingCasting()
    {
        laserStatus = 2;
        // The offset's x is mirrored by facing. Offset (1,1,0) at facing -1 spawns one unit left
        // and one unit up; at facing 0 the x offset becomes zero.
        laserCarrier = Instantiate(laserAnimatorPrefab, this.transform.position + new Vector3(positionOffset.x * characterHandler.getFacingDirection, positionOffset.y, positionOffset.z), Quaternion.identity);

        if (characterHandler.getFacingDirection != 0) // Say the character is not pre-facing something.
        {
            // Facing -1 turns the carrier 180° around Y, and facing 1 leaves it unrotated.
            laserCarrier.transform.localEulerAngles = Vector3.up * (characterHandler.getFacingDirection == -1 ? -180 : 0);
        }
        else // The character has no facing direction, choose one from the target.
        {
            // With no facing and no target, the carrier keeps its identity rotation, pointing
            // right.
            if (aiController.getAiKnowledge.currentTarget != null)
            {
                if (transform.position.x > aiController.getAiKnowledge.currentTarget.transform.position.x)
                {
                    laserCarrier.transform.localEulerAngles = Vector3.up * -180;
                }
            }
        }

        // Instantiate. 
        GameObject laserHandlerObject = Instantiate(laserEffectPrefab, transform.position, laserCarrier.transform.rotation);
        // The effect is parented to a child named "GraphicCarrier" when one exists, so it follows
        // that child instead of the carrier root.
        Transform graphicsTransform = laserCarrier.transform;
        if (graphicsTransform.Find("GraphicCarrier") != null)
        {
            graphicsTransform = graphicsTransform.Find("GraphicCarrier");
        }

        laserHandlerObject.transform.parent = graphicsTransform;
        // Zeroing the local position after parenting puts the effect on the parent's origin, not
        // on the spawn point.
        laserHandlerObject.transform.localPosition = Vector3.zero;
        laserHandler = laserHandlerObject.GetComponent<Gameplay_LaserHandler>();
        // All damage flows through this subscription. Without it, the laser shows but hits
        // nothing.
        laserHandler.delegate_onHittingObjects += HittedObjects;
    }

    void HittedObjects(List<IHitable> hitted)
    {
        foreach (IHitable target in hitted)
        {
            // Example: with laserHitInterval 0.3, a hit at t=1.0 stores 1.3. A report at t=1.2 is
            // skipped, and one at t=1.3 hits, because the check is strictly greater.
            if (hittedTargets.ContainsKey(target))
            {
                if (hittedTargets[target] > Time.time)
                {
                    continue;
                }
            }

            if (!hittedTargets.ContainsKey(target))
            {
                hittedTargets.Add(target, Time.time + laserHitInterval);
            }
            else
            {
                hittedTargets[target] = Time.time + laserHitInterval;
            }

            // Instantiate the damage.
            HitParameters parameters = new HitParameters();
            parameters.hitter = characterHandler;
            // Hit power scales the character's physical attack power, while stagger scales the
            // equipped weapon's stagger power.
            parameters.hitPower = characterHandler.getCharacterData.getCurrentPhysicalAttackPower * hitParameters.getHitPowerMultiplier;
            parameters.staggerPower = characterHandler.getCurrentWeaponEquipped.getStaggerPower * hitParameters.getHitStaggerMultiplier;
            parameters.absoluteImpact = hitParameters.getAbsoluteImpact;
            parameters.airComboLaunch = hitParameters.getAirComboLaunch;

            // Points along the facing direction; at facing 0 the angle is a zero vector.
            parameters.hitAngle = Vector3.right * characterHandler.getFacingDirection;

            parameters.affectedTargets = affectedTargets;

            // Scales whatever hitImpact the fresh HitParameters holds by weapon stagger and
            // character impact power, then mirrors its x by facing.
            parameters.hitImpact = characterHandler.getCurrentWeaponEquipped.getStaggerPower * parameters.hitImpact * characterHandler.getCharacterData.getCurrentImpactPower;
            parameters.hitImpact = new Vector3(parameters.hitImpact.x * characterHandler.getFacingDirection, parameters.hitImpact.y, parameters.hitImpact.z);

            CombatHandler.HitTarget(target, parameters);
        }
    }

    void StopCasting()
    {
        laserStatus = 3;
        FinishIntention();
    }

    /// <summary>
    /// Destroys the carrier unless death or OnFinish has already arranged its destruction.
    /// </summary>
    void OnDestroy()
    {
        if (!didOrderDestroy)
        {
            Destroy(laserCarrier);
        }
    }

    /// <summary>
    /// Removes the laser immediately on death and sets the flag so OnDestroy doesn't destroy it
    /// again.
    /// </summary>
    void OnCharacterDeath(CharacterHandler diedCharacter)
    {
        if (laserCarrier != null)
        {
            Destroy(laserCarrier);
            didOrderDestroy = true;
        }
    }

    public override void OnFinish()
    {
        characterHandler.getDelegates.delegate_onDeath -= OnCharacterDeath;

        if (laserHandler != null)
        {
            // Only stops dealing hits; the visuals stay until the carrier is destroyed.
            laserHandler.isHitting = false;
        }

        // A zero or negative value leaves the controller's commit time unchanged.
        if (commitTimePostFinish > 0)
        {
            aiController.commitTime = commitTimePostFinish;
        }

        // Set before the delayed Destroy so OnDestroy won't remove the carrier before the
        // 10-second delay ends.
        didOrderDestroy = true;
        Destroy(laserCarrier, 10);
    }
}
