/*
 * Drives a lantern weapon's hit effects and its combustion detonation. HitEffect, StrongHitEffect
 * and SpecialEffect play particles and feed ApplyBaseDamage, which adds flat damage to every
 * character the owner's weapon has hit. ActivateLantern, when set to Combustion, finds nearby
 * non-player characters carrying the combustion modifier and spawns a sized damage zone on each.
 * It then removes their stacks and hits them half a second later with damage from
 * GetCombustionDamage. Init resolves the owner once the graphic handler knows its character.
 */
using System.Collections;
using UnityEngine;

public class Gameplay_Item_Lantern : MonoBehaviour
{
    [SerializeField] private ActivateFunction activateFunction;
    [Space]
    [SerializeField] private int baseDamage;
    [SerializeField] private int bonusDamagePerUpgrade;
    [Space]
    [SerializeField] private Profile_ModifierEffect tme_combustion;
    [SerializeField] private GameObject combustionPrefab;
    [SerializeField] private float combustionSize_initial = 0.5f;
    [SerializeField] private float combustionSize_perStack = 0.05f;
    [SerializeField] private float combustionSize_max = 2f;
    [Space]
    [SerializeField] private ParticleSystem hitEffect;
    [SerializeField] private Vector3 hitEffectWorldOffset;
    [SerializeField] private ParticleSystem hitEffect_world;
    [SerializeField] private ParticleSystem strongHitEffect;
    [SerializeField] private ParticleSystem strongHitEffect_world;
    [SerializeField] private ParticleSystem specialEffect;
    [SerializeField] private ParticleSystem buildupEffect;
    [SerializeField] private ParticleSystem releaseEffect;

    private WeaponGraphicHandler graphicHandler;
    private CharacterHandler owner;
    /// <summary>
    /// Time.time of the last ApplyBaseDamage that dealt damage; it is compared for equality so at
    /// most one application happens per frame.
    /// </summary>
    private float baseDamageAppliedTime;

    /// <summary>
    /// Damage is (10 + intensity*0.1) * stacks * (1 + (stacks-1)/6 * 0.2) * (1 +
    /// AllDamageDone/100), so each stack past the first adds 1/30 to the per-stack multiplier. With
    /// intensity 0 and no damage bonus, 1 stack gives 10 and 6 stacks give 60 * 1.1667 = 70.
    /// </summary>
    public static float GetCombustionDamage(int stacksCount)
    {
        float baseDamage = 10f;
        float intensity = GlobalParameters.instance.getReferences.GetAttributeData(GlobalParameters.References.AttributeEnum.Intensity).GetModifierValue();
        float intensityScaling = 0.1f;
        float geometricStacksNumber = 6f;
        float stackSimilarityScaling = 0.2f;
        float allDamageDoneMultiplier = 1f + Character_CustomModule_PlayerController.playerCharacter.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.AllDamageDone) / 100f;
        return (baseDamage + intensity * intensityScaling) * stacksCount * (1f + ((stacksCount / geometricStacksNumber) - 1f / geometricStacksNumber) * stackSimilarityScaling) * allDamageDoneMultiplier;
    }

    private void Start()
    {
        graphicHandler = GetComponent<WeaponGraphicHandler>();
        // The world-space effects are moved out of the weapon hierarchy so they stay where they
        // were played instead of following the weapon; OnDestroy therefore removes them itself.
        hitEffect_world.transform.parent = EffectHandler.instance.getMiscCarrier;
        strongHitEffect_world.transform.parent = EffectHandler.instance.getMiscCarrier;

        StartCoroutine(Init());
    }
    private void OnDestroy()
    {
        if (hitEffect_world != null)
            Destroy(hitEffect_world.gameObject, 2f);
        if (strongHitEffect_world != null)
            Destroy(strongHitEffect_world.gameObject, 2f);
    }
    private IEnumerator Init()
    {
        while (graphicHandler.getCharacterHandler == null)
            yield return null;

        owner = graphicHandler.getCharacterHandler;
    }

    public void HitEffect()
    {
        if (hitEffect == null)
            return;

        hitEffect.Play();

        // The x offset is mirrored by facing direction; e.g. offset (1.5, 1, 0) with facing -1
        // places the effect 1.5 units to the left of the owner.
        hitEffect_world.transform.position = owner.transform.position + new Vector3(hitEffectWorldOffset.x * owner.getFacingDirection, hitEffectWorldOffset.y, hitEffectWorldOffset.z);
        // Yaw is 0 when facing 1 and 180 otherwise, so the effect points the way the owner faces.
        hitEffect_world.transform.eulerAngles = Vector3.up * (owner.getFacingDirection == 1 ? 0 : 180);
        hitEffect_world.Play();

        ApplyBaseDamage();
    }
    public void StrongHitEffect()
    {
        if (strongHitEffect == null)
            return;

        strongHitEffect.Play();
        strongHitEffect_world.transform.position = hitEffect.transform.position;
        strongHitEffect_world.transform.eulerAngles = Vector3.up * (owner.getFacingDirection == 1 ? 0 : 180);
        strongHitEffect_world.Play();

        ApplyBaseDamage();
    }
    public void BuildupEffect()
    {
        if (buildupEffect == null)
            return;

        buildupEffect.Play();
    }
    public void SpecialEffect()
    {
        if (specialEffect == null)
            return;

        specialEffect.Play();

        ApplyBaseDamage();
    }

    public void ActivateLantern()
    {
        if (activateFunction == ActivateFunction.Combustion) {
            int combustionStacks = 0;
            // Searches 15 units around a point one unit above the owner, on all layers, with
            // trigger colliders included.
            foreach (Collider _collider in Physics.OverlapSphere(owner.transform.position + Vector3.up, 15f, Physics.AllLayers, QueryTriggerInteraction.Collide)) {
                CharacterHandler hittedCharacter = null;
                if (_collider.CompareTag("Character"))
                    hittedCharacter = _collider.GetComponent<CharacterHandler>();
                else if (_collider.CompareTag("CharacterHitablePoint"))
                    hittedCharacter = _collider.GetComponent<Gameplay_HitablePoint>().getPassHitCharacter;
                if (hittedCharacter != null && !hittedCharacter.getIsPlayer) {
                    combustionStacks = hittedCharacter.getModifierHandler.TimedModifierStacksCount(tme_combustion);
                    if (combustionStacks > 0) {
                        GameObject combustionInstance = Instantiate(combustionPrefab, EffectHandler.instance.getMiscCarrier);
                        // Anchor choice: the Head socket if it exists and is active, else the
                        // Chest socket, else the character root raised by half the character
                        // height.
                        if (hittedCharacter.HasGraphicSocket("Head") && hittedCharacter.GetGraphicSocket("Head").getSocketTransform.gameObject.activeInHierarchy) {
                            combustionInstance.transform.parent = hittedCharacter.GetGraphicSocket("Head").getSocketTransform;
                            combustionInstance.transform.localPosition = Vector3.zero;
                        }
                        else if (hittedCharacter.HasGraphicSocket("Chest")) {
                            combustionInstance.transform.parent = hittedCharacter.GetGraphicSocket("Chest").getSocketTransform;
                            combustionInstance.transform.localPosition = Vector3.zero;
                        }
                        else {
                            combustionInstance.transform.parent = hittedCharacter.transform;
                            combustionInstance.transform.position = hittedCharacter.transform.position + Vector3.up * hittedCharacter.getCharacterData.othersModule.characterHeight / 2f;
                        }

                        // Scale grows 0.05 per stack from 0.5 and caps at 2, which is reached at
                        // 30 stacks; e.g. 10 stacks give 1.0.
                        combustionInstance.transform.localScale = Vector3.one * Mathf.Min(combustionSize_initial + combustionSize_perStack * combustionStacks, combustionSize_max);
                        Volume_DamageZone damageZone = combustionInstance.GetComponentInChildren<Volume_DamageZone>(true);
                        damageZone.hitParameters.SetHitPowerMultiplier(GetCombustionDamage(combustionStacks));
                        damageZone.hitParameters.SetStaggerPowerMultiplier(combustionStacks * 10);
                        // Flags the target on the zone now; the actual hit comes from
                        // HitCharacterDelay half a second later.
                        damageZone.FlagAsHit(hittedCharacter);
                        // Runs on the owner's MonoBehaviour rather than on this component, so the
                        // delayed hit is tied to the owner object's lifetime instead of the
                        // lantern's.
                        owner.StartCoroutine(HitCharacterDelay(damageZone, hittedCharacter));

                        // Removing the modifier consumes the stacks that were just turned into
                        // damage.
                        hittedCharacter.getModifierHandler.RemoveTimedModifier(tme_combustion);
                        Destroy(combustionInstance, 6f);
                    }
                }
            }

            if (releaseEffect != null)
                releaseEffect.Play();
        }
    }
    private IEnumerator HitCharacterDelay(Volume_DamageZone damager, CharacterHandler character)
    {
        yield return new WaitForSeconds(0.5f);

        if (character != null) {
            var notes = new System.Collections.Generic.List<string>();
            if (character.getGraphicHandler.getWeakpoint != null)
                notes = character.getGraphicHandler.getWeakpoint.hitParamsNotes;
            notes.Add("Combustion");
            damager.HitCharacter(character, notes);
        }
    }
    private void ApplyBaseDamage()
    {
        if (baseDamage == 0)
            return;

        // Several effect events in one frame, e.g. HitEffect and SpecialEffect together, apply
        // base damage only once.
        if (Time.time == baseDamageAppliedTime)
            return;
        // With no weapon hits, nothing is damaged and the timestamp is left untouched, so a later
        // call in the same frame can still apply.
        if (owner.getWeaponHittedCharacters.Count == 0)
            return;
        baseDamageAppliedTime = Time.time;

        // Flat damage is baseDamage plus bonusDamagePerUpgrade per upgrade level of the main
        // weapon, e.g. 20 + 5*3 = 35 at level 3; with nothing in that slot it is just baseDamage.
        float upgradeBonus = baseDamage;
        if (PlayerData_Inventory.instance.GetItemMetaFromSlot(PlayerData_Inventory.EquipmentSlot.MainWeapon) != null)
            upgradeBonus += bonusDamagePerUpgrade * PlayerData_Inventory.instance.GetItemMetaFromSlot(PlayerData_Inventory.EquipmentSlot.MainWeapon).getUpgradeLevel;

        foreach (CharacterHandler hit in owner.getWeaponHittedCharacters) {
            if (!hit.didInit)
                continue;

            // A boss with no current AI target first receives a power-1 melee hit from the owner,
            // in addition to the flat damage hit below.
            if (hit.getIsBoss && hit.getAiController.getAiKnowledge.currentTarget == null) {
                hit.TakeHit(new HitParameters(new HitParametersConstructorArg(HitParametersConstructorEnum.HitPower, 1),
                                                      new HitParametersConstructorArg(HitParametersConstructorEnum.MeleeHit, true),
                                                      new HitParametersConstructorArg(HitParametersConstructorEnum.Hitter, owner)));
            }

            hit.TakeHit(new HitParameters(new HitParametersConstructorArg(HitParametersConstructorEnum.HitPower, upgradeBonus),
                                                  new HitParametersConstructorArg(HitParametersConstructorEnum.Hitter, owner)));
        }
    }

    private enum ActivateFunction
    {
        None,
        Combustion
    }
}
