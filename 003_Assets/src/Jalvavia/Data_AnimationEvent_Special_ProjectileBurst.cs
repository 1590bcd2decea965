/*
 * Spawns bursts of projectile prefabs from a caster when an animation event fires, either as one
 * volley or as a timed sequence run as a coroutine on the caster. Execute and ShootWithIgnore set
 * the ignore lists and then choose between ShootOrder and ShootSequence. ShootOrder fires the
 * volley and ShootProjectile builds and launches each projectile. The ignore lists live on the
 * asset, so every projectile spawned later reads whatever lists the most recent call stored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Projectile/Projectile Burst")]
public class Data_AnimationEvent_Special_ProjectileBurst : Data_AnimationEvent_Special
{
    [SerializeField] ProjectileHandler projectilePrefab;
    [SerializeField] int projectileCount = 5;
    [SerializeField] Vector2 launchForceX = new Vector2(5f, 7f);
    [SerializeField] Vector2 launchForceY = new Vector2(5f, 7f);
    [SerializeField] string socketName = "";
    [SerializeField] Vector3 shootPointOffset = Vector3.zero;
    [SerializeField][Tooltip("If checked, a similar projectile will be launch to the opposite direction.")] bool launchBothSides;
    [SerializeField][Tooltip("Check this to launch the projectiles towards the target direction instead of facing direction.")] bool launchTowardsTarget;
    [SerializeField] ProjectileHandler.LaunchParameters.ProjectileFlightMethod flightMethod;
    [SerializeField] float projectileLifetime = 10f;
    [SerializeField][Tooltip("Automatically set the projectile's homing target to the caster's target? Note: A homing missile's flight methord can only be set to Straight.")] bool setHomingTarget;
    [SerializeField] Vector2 homingTargetOffset = Vector2.up;
    [SerializeField][Tooltip("If checked, the projectile's power will be based on the weapon power of the shooter.")] bool setPowerToWeapon;
    [SerializeField] float powerMultiplier = 1f;
    [Space]
    [SerializeField][Tooltip("Check to launch projectiles over time.")] bool launchSequence;
    /// <summary>
    /// Min only limits the inspector value; the loop in ShootSequence reads launchTimes as stored.
    /// </summary>
    [SerializeField][Min(2)] int launchTimes = 2;
    [SerializeField][Tooltip("Force value to be applied to every launched projectile per shoot.")] Vector2 launchPerShotForce = Vector2.zero;
    [SerializeField][Tooltip("How the force applies changes per shoot.")] Vector2 launchForceChange = Vector2.zero;
    [SerializeField] float launchInterval = 0.5f;
    [SerializeField][Tooltip("If checked, this sequence will be interrupted if the action if the caster changes.")] bool autoInterrupt = true;

    /// <summary>
    /// Read at spawn time, so a sequence still running picks up lists replaced by a later Execute
    /// or ShootWithIgnore.
    /// </summary>
    List<CharacterHandler> charactersToIgnore = new List<CharacterHandler>();
    List<Collider> collidersToIgnore = new List<Collider>();

    public override void Execute(CharacterHandler caster)
    {
        // Fresh lists keep ignores passed to an earlier ShootWithIgnore from carrying over to this
        // cast.
        charactersToIgnore = new List<CharacterHandler>();
        collidersToIgnore = new List<Collider>();

        if(launchSequence)
        {
            caster.StartCoroutine(ShootSequence(caster));
            return;
        }

        ShootOrder(caster, -1f, -1f);
    }

    public void ShootWithIgnore(CharacterHandler caster, List<CharacterHandler> ignoreCharacters, List<Collider> ignoreColliders)
    {
        // The caller's lists are stored by reference, not copied, so projectiles get those same
        // list objects.
        charactersToIgnore = ignoreCharacters;
        collidersToIgnore = ignoreColliders;

        if(launchSequence)
        {
            caster.StartCoroutine(ShootSequence(caster));
            return;
        }

        ShootOrder(caster, -1f, -1f);
    }

    /// <summary>
    /// A force of -1 means draw a new random value for each projectile; any other value is used as
    /// given for the whole volley.
    /// </summary>
    void ShootOrder(CharacterHandler caster, float forceX, float forceY)
    {
        for (int i = 0; i < projectileCount; i++)
        {
            ShootProjectile(caster, 1, forceX != -1f ? forceX : Random.Range(launchForceX.x, launchForceX.y), forceY != -1f ? forceY : Random.Range(launchForceY.x, launchForceY.y));

            if(launchBothSides)
            ShootProjectile(caster, -1, forceX != -1f ? forceX : Random.Range(launchForceX.x, launchForceX.y), forceY != -1f ? forceY : Random.Range(launchForceY.x, launchForceY.y));
        }
    }

    /// <summary>
    /// dir is 1 for the main shot and -1 for the mirrored shot when launchBothSides is set.
    /// </summary>
    ProjectileHandler ShootProjectile(CharacterHandler caster, int dir, float forceX, float forceY)
    {
        Vector3 shootPosition = caster.transform.position;
        if(socketName != "")
        shootPosition = caster.getGraphicHandler.GetGraphicSocket(socketName).getSocketTransform.position;

        // The offset is authored for a right-facing caster, so its x is mirrored when facing left.
        Vector3 offset = shootPointOffset;
        if(caster.getFacingDirection == -1)
        offset = new Vector3(offset.x * -1f, offset.y, offset.z);

        shootPosition += offset;

        GameObject projectileObject = Instantiate(projectilePrefab.gameObject, shootPosition, Quaternion.identity);
        projectileObject.transform.parent = EffectHandler.instance.getProjectilesCarrier;

        ProjectileHandler projectile = projectileObject.GetComponent<ProjectileHandler>();
        projectile.owner = caster;
        projectile.SetIgnoredHitables(charactersToIgnore);
        projectile.SetIgnoredColliders(collidersToIgnore);

        // -1 leaves the prefab's own lifetime in place.
        if(projectileLifetime != -1f)
        projectile.SetLifetime(projectileLifetime);

        Vector3 launchForce = new Vector3(forceX * dir, forceY, 0f);
        // Example: forceX 6, dir 1 and facing left gives x -6; the same shot with dir -1 gives x
        // 6.
        if(caster.getFacingDirection == -1)
        launchForce = new Vector3(launchForce.x * -1f, launchForce.y);

        CharacterHandler target = caster.getAiController.getAiKnowledge.currentTarget;
        // The x sign is negated once more when the target is left of the caster; with
        // launchBothSides set this step is skipped.
        if(!launchBothSides && launchTowardsTarget && target != null && caster.transform.position.x > target.transform.position.x)
        launchForce = new Vector3(launchForce.x * -1f, launchForce.y, launchForce.z);

        if(setPowerToWeapon)
        projectile.hitPower = caster.getCharacterData.getCurrentPhysicalAttackPower * powerMultiplier;

        // Setting a homing target forces the Straight flight method whatever flightMethod holds.
        projectile.LaunchProjectile(launchForce, setHomingTarget ? ProjectileHandler.LaunchParameters.ProjectileFlightMethod.Straight : flightMethod);

        if(setHomingTarget && caster.getAiController.getAiKnowledge.currentTarget)
        projectile.SetTarget(caster.getAiController.getAiKnowledge.currentTarget.transform, homingTargetOffset);

        return projectile;
    }

    IEnumerator ShootSequence(CharacterHandler caster)
    {
        // The action at start is kept so a change of action can end the sequence.
        Data_Character_Action sequenceAction = autoInterrupt ? caster.getCurrentCharacterAction : null;

        int launchedTimes = 0;
        Vector2 perShotForce = launchPerShotForce;

        while(launchedTimes < launchTimes)
        {
            launchedTimes++;
            // launchedTimes is raised first, so the first shot scales by 1. Example:
            // launchPerShotForce (1,0) and launchForceChange (1,0) give x = 1 + random, then 2×2 =
            // 4 + random. One random draw serves the whole volley.
            ShootOrder(caster, perShotForce.x * launchedTimes + Random.Range(launchForceX.x, launchForceX.y), perShotForce.y * launchedTimes + Random.Range(launchForceY.x, launchForceY.y));
            perShotForce += launchForceChange;

            if(launchInterval > 0)
            yield return new WaitForSeconds(launchInterval);

            // The check comes after the wait, so an interrupt is noticed only after the following
            // interval has passed.
            if(autoInterrupt && caster.getCurrentCharacterAction != sequenceAction)
            yield break;
        }
    }
}
