/*
 * Plays the configured sound at the caster, then fires through the caster's combat handler. In
 * NewProjectile mode, the given prefab is first prepared at the chosen socket. In WeaponProjectile
 * mode, preparation is skipped and the handler's existing setup is used.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Projectile/Shoot Projectile")]
public class Data_AnimationEvent_Special_ShootProjectile : Data_AnimationEvent_Special
{
    [Space(20)]
    [SerializeField] ShootType shootType;
    [SerializeField] ProjectileHandler projectilePrefab;
    [SerializeField] CharacterGraphicHandler.CommonSocketNames socket;
    [SerializeField] Vector2 positionOffset = Vector2.zero;
    [SerializeField] bool doOverrideLaunchParams;
    [SerializeField] ProjectileHandler.LaunchParameters overrideLaunchParameters;
    [Space]
    [SerializeField] EffectHandler.CommonSoundData commonSoundData = new EffectHandler.CommonSoundData();

    public EffectHandler.CommonSoundData getCommonSoundData => commonSoundData;

    public override void Execute(CharacterHandler caster)
    {
        EffectHandler.PlayCommonSoundEffectAtPosition(caster.transform.position, commonSoundData, caster);

        if(shootType == ShootType.NewProjectile)
        caster.getCombatHandler.PrepareProjectile(projectilePrefab, socket);

        // Override launch parameters are passed only in NewProjectile mode with the override flag
        // set. In every other case null is passed.
        caster.getCombatHandler.Shoot(positionOffset, shootType == ShootType.NewProjectile && doOverrideLaunchParams ? overrideLaunchParameters : null);
    }

    enum ShootType
    {
        WeaponProjectile,
        NewProjectile
    }
}
