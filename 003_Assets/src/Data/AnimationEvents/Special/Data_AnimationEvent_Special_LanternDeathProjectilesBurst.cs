/*
 * Turns the caster's stacks of one timed modifier into a burst of homing projectiles when an
 * animation event fires. Execute works out the projectile count from the stacks and picks a launch
 * point: the chest socket, or one unit above the caster. It then gathers nearby non-player
 * characters that are in line of sight. Each projectile gets a spread kick, the shared damage
 * value, and either a random gathered target or a point far below ground.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenuAttribute(menuName = "Data/Animation Event/Special/Lantern Death Projectiles Burst")]
public class Data_AnimationEvent_Special_LanternDeathProjectilesBurst : Data_AnimationEvent_Special
{
    [SerializeField] GameObject objectPrefab;
    [SerializeField] [Tooltip("How much projectiles to shoot every X stacks.")]
    int shootAmountPerStacks = 5;
    [SerializeField] float projectilesSpread = 2f;
    [SerializeField] Vector2 projectilesUpwardsKickForce = new Vector2(2, 3);

    [SerializeField] [Tooltip("If set to more than 0, created object will be destroyed after the defined time elapsed.")]
    float destroyAfterTime = 0f;

    [SerializeField] Profile_ModifierEffect projectileBurstTME;
    [SerializeField] Profile_SoundEffect sep;

    /// <summary>
    /// Scales a base of 50 plus 0.75 of the Intensity attribute modifier by the player's
    /// AllDamageDone percentage. For example, Intensity 20 and AllDamageDone 10 give (50 + 15) *
    /// 1.1 = 71.5. It always reads the player character, not the caster.
    /// </summary>
    public static float getProjectileDamage
    {
        get
        {
            return (50f + GlobalParameters.instance.getReferences.GetAttributeData(GlobalParameters.References.AttributeEnum.Intensity).GetModifierValue() * 0.75f) * (1f + Character_CustomModule_PlayerController.playerCharacter.getModifierHandler.GetModifierValue(CharacterModifierHandler.ModifierStatType.AllDamageDone) / 100f);
        }
    }

    RaycastHit hit;

    public int getShootAmountPerStacks { get { return shootAmountPerStacks; } }

    public override void Execute(CharacterHandler caster)
    {
        if (objectPrefab == null)
        {
            Debug.LogError("Data_AnimationEvent_Special_CreateObjectAtPoint: ObjectPrefab equals to null.");
            return;
        }

        // Integer division drops partial groups, so 12 stacks with shootAmountPerStacks 5 give 2
        // projectiles, and fewer than 5 stacks give none.
        int projectilesAmount = caster.getModifierHandler.TimedModifierStacksCount(projectileBurstTME) / shootAmountPerStacks;

        //where the projectile will be launched?
        Vector3 launchPos = new Vector3(caster.transform.position.x, caster.transform.position.y + 1);
        if (caster.HasGraphicSocket("Chest"))
            launchPos = caster.GetGraphicSocket("Chest").getSocketTransform.position;

        //choose a target (if any)
        List<CharacterHandler> ch = new List<CharacterHandler>();
        // Target search is centred 4 units above the caster, with a 10-unit radius on the
        // character layer.
        Vector3 centerPoint = caster.transform.position + Vector3.up * 4f;
        Collider[] cols = Physics.OverlapSphere(centerPoint, 10f, GlobalParameters.instance.getCharacterLayerMask);

        //play sound effect
        sep.PlayAtPoint(new Vector3(launchPos.x, launchPos.y, -15f));

        //create projectiles
        for (int i = 0; i < projectilesAmount; i++)
        {
            GameObject go = Instantiate(objectPrefab, launchPos, Quaternion.identity);
            go.transform.parent = EffectHandler.instance.getProjectilesCarrier;

            ProjectileHandler ph = go.GetComponent<ProjectileHandler>();
            ph.hitPower = getProjectileDamage;
            // The horizontal kick starts at -amount * spread / 2 and steps by spread. With 2
            // projectiles and spread 2 the kicks are -2 and 0. The vertical kick is random within
            // the x..y range.
            go.GetComponent<Projectile_SelfHomingLauncher>().SetLaunchKickForce(new Vector3(-projectilesAmount * 0.5f * projectilesSpread + i * projectilesSpread, Random.Range(projectilesUpwardsKickForce.x, projectilesUpwardsKickForce.y)));

            foreach (Collider col in cols)
            {
                CharacterHandler tempCH = col.GetComponent<CharacterHandler>();
                if (tempCH == null) continue;
                if (tempCH.getIsPlayer) continue;

                // Characters with damage reduction of 100 or more are never chosen as targets.
                if (tempCH.getCharacterData.combatModule.damageReduction >= 100)
                    continue;

                // Aims at the target's mid-height, but the ray length is measured to its feet
                // minus 0.1.
                Vector3 directionCast = tempCH.transform.position + Vector3.up * tempCH.getCharacterData.othersModule.characterHeight / 2 - centerPoint;
                float distance = Vector3.Distance(centerPoint, tempCH.transform.position) - 0.1f;

                // A frontal-ground hit along the ray means the view is blocked, so the character
                // is not added.
                if (!Physics.Raycast(centerPoint, directionCast, out hit, distance, GlobalParameters.instance.getFrontalGroundMask))
                {
                    ch.Add(tempCH);
                }
            }

            if (ch.Count > 0)
            {
                // Any gathered character may be chosen, with an upward offset passed to the
                // projectile.
                ph.SetTarget(ch[Random.Range(0, ch.Count)].transform, Vector3.up);
            }
            else
            {
                //aim below the ground to do no target
                ph.SetTarget(null, Vector3.down * 200);
            }


            //destroyer
            if (destroyAfterTime > 0f)
            {
                Destroy(go, destroyAfterTime);
            }
        }
    }
}
