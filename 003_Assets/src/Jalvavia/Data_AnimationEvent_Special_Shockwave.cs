/*
 * Spawns one shockwave forward from the caster, and a second one backward when
 * launchBothDirections is set. Each shockwave is placed at an offset mirrored by facing and
 * parented under the effect handler. It then receives the multipliers and is launched with a
 * facing-adjusted velocity and the set lifetime.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Projectile/Shockwave")]
public class Data_AnimationEvent_Special_Shockwave : Data_AnimationEvent_Special
{
    [SerializeField] Gameplay_Projectile_Shockwave shockwavePrefab;
    [SerializeField] Vector3 launchVelocity = Vector3.right * 10f;
    [SerializeField] Vector3 shootPointOffset = Vector3.zero;
    [SerializeField] bool launchBothDirections;
    [SerializeField] float lifetime;
    [Space]
    [SerializeField] CommonHitParameters.TargetSpecificMultipliers targetSpecificMultipliers;

    public override void Execute(CharacterHandler caster)
    {
        // dir 1 means the caster's forward direction, and -1 means its back.
        ShootShockwave(caster, 1);

        if(launchBothDirections)
        ShootShockwave(caster, -1);
    }

    void ShootShockwave(CharacterHandler caster, int dir)
    {
        Vector3 offset = shootPointOffset;
        // Only the x part of the offset is mirrored, so a character facing left spawns the
        // shockwave on its own front side.
        if(caster.getFacingDirection == -1)
        offset = new Vector3(offset.x * -1f, offset.y, offset.z);

        GameObject shockwaveObject = Instantiate(shockwavePrefab.gameObject, caster.transform.position + offset, Quaternion.identity);
        shockwaveObject.transform.parent = EffectHandler.instance.transform;

        Gameplay_Projectile_Shockwave shockwave = shockwaveObject.GetComponent<Gameplay_Projectile_Shockwave>();

        // The z part of the velocity is always zeroed. With launchVelocity (10,0) and facing -1,
        // dir 1 gives x=-10 and dir -1 gives x=10.
        Vector3 velocity = new Vector3(launchVelocity.x * dir, launchVelocity.y, 0f);
        if(caster.getFacingDirection == -1)
        velocity = new Vector3(velocity.x * -1f, velocity.y, velocity.z);

        shockwave.targetSpecificMultipliers = targetSpecificMultipliers;
        shockwave.LaunchShockwave(velocity, lifetime);
    }
}
