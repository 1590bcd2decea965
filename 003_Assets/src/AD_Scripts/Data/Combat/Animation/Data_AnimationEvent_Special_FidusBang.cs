/*
 * Spawns damaging explosion prefabs relative to the caster's parent. The first goes under the
 * player's current horizontal position, then explosionsAmount more go at random points in the
 * configured box. Each random point is kept at least 2 units from earlier ones when a sample
 * allows it. Each spawned object is destroyed after 10 seconds, and its damage zone, if found,
 * receives the caster, targets and hit parameters.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(menuName = "Data/Animation Event/Special/Character Specifics/Fidus Bang")]
public class Data_AnimationEvent_Special_FidusBang : Data_AnimationEvent_Special
{
    [SerializeField] int explosionsAmount = 2;
    [SerializeField] AffectTargets targets;
    [SerializeField] CommonHitParameters hitParameters;
    [Space]
    [SerializeField] GameObject humpExplosionPrefab;
    [Space][Header("Local space positions on the caster's parent.")]
    [SerializeField] Vector3 explosionPositionRangeMin;
    [SerializeField] Vector3 explosionPositionRangeMax;

    /// <summary>
    /// Offsets placed during the current Execute; cleared at its start, so spacing only applies
    /// within one cast.
    /// </summary>
    List<Vector3> explosionPositions = new List<Vector3>();

    public override void Execute(CharacterHandler caster)
    {
        explosionPositions.Clear();

        var playerLocalPos = Character_CustomModule_PlayerController.instance.getCharacter.transform.position - caster.transform.parent.position;
        // Y is forced to the range's minimum, so the first blast sits at the lowest height of the
        // box.
        var firstPos = new Vector3(playerLocalPos.x, explosionPositionRangeMin.y, playerLocalPos.z);
        CreateExplosion(firstPos, caster);

        for (int i = 0; i < explosionsAmount; i++)
        {
            CreateExplosion(Vector3.zero, caster);
        }
    }

    void CreateExplosion(Vector3 position, CharacterHandler caster)
    {
        var explosionPos = position;

        // A zero offset means "pick randomly", so a first position that happens to be exactly zero
        // is also randomized.
        if (explosionPos == Vector3.zero)
        {
            Vector3 constantPosition = Vector3.zero;
            // Up to 20 samples; setting i to 9000 stops at the first one far enough away. If all
            // 20 fail, the last sample is used anyway.
            for (int i = 0; i < 20; i++)
            {
                bool can = true;

                constantPosition = new Vector3(Random.Range(explosionPositionRangeMin.x, explosionPositionRangeMax.x), Random.Range(explosionPositionRangeMin.y, explosionPositionRangeMax.y), Random.Range(explosionPositionRangeMin.z, explosionPositionRangeMax.z));
                foreach (var pos in explosionPositions)
                {
                    if (Vector3.Distance(constantPosition, pos) < 2f)
                    {
                        can = false;
                        break;
                    }
                }

                if (can)
                    i = 9000;
            }

            explosionPos = constantPosition;
        }

        explosionPositions.Add(explosionPos);
        // The offset is added to the parent's world position without applying the parent's
        // rotation.
        var obj = Instantiate(humpExplosionPrefab, caster.transform.parent.position + explosionPos, Quaternion.identity);
        Destroy(obj, 10f);
        var zone = obj.GetComponentInChildren<Volume_DamageZone>(true);
        if (zone != null)
        {
            zone.SetOwnerCharacter(caster);
            zone.targets = targets;
            zone.hitParameters = hitParameters;
        }
    }

}
