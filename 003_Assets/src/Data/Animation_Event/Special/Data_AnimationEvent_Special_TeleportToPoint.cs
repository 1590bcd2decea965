/*
 * Animation-event asset that moves the caster to one of the teleport points defined on its
 * character. In Specific mode it takes a fixed entry from the specific-points array by index. The
 * other modes measure distances from the caster or from its AI target to the regular teleport
 * points, then choose an end position. The move is not applied at once: it runs in a coroutine on
 * the caster that waits for the end of the frame and then stops position pulling, sets the
 * position and re-centres the animator. A computed position of exactly Vector3.zero is treated as
 * "nothing chosen", and no teleport starts.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "Data/Animation Event/Special/Teleport To Point")]
public class Data_AnimationEvent_Special_TeleportToPoint : Data_AnimationEvent_Special
{
    /// <summary>
    /// How a point is picked from the regular list; Specific bypasses the list and uses
    /// specialTeleportPointIndex.
    /// </summary>
    private enum TeleportPointPicking { Nearby, MostDistant, Random, Specific }
    /// <summary>
    /// Origin for every distance comparison; Target needs the AI knowledge to hold a current
    /// target.
    /// </summary>
    private enum MeasureDistanceFrom { Caster, Target }

    #region Methods

    /// <summary>
    /// Error cases (no points configured) log and return without moving; a missing AI target in
    /// Target mode returns silently.
    /// </summary>
    public override void Execute(CharacterHandler caster)
    {
        Vector3 endPos = Vector3.zero;
        if (teleportTargeting == TeleportPointPicking.Specific)
        {
            if (caster.getSpecificTeleportPoints == null || caster.getSpecificTeleportPoints.Length == 0)
            {
                Debug.LogError("Data_AnimationEvent_Special_TeleportToPoint can not execute because the target character does not have a SpecialTeleportPoint value defined.\nYou can find the TeleportPoints array under character base -> Misc.");
                return;
            }
            else
            {
                // The index comes straight from the serialized field, so it must be valid for this
                // caster's specific-points array.
                endPos = caster.getSpecificTeleportPoints[specialTeleportPointIndex].position;
            }
        }
        else if (caster.getTeleportPoints == null || caster.getTeleportPoints.Length == 0)
        {
            Debug.LogError("Data_AnimationEvent_Special_TeleportToPoint: " + caster.gameObject.scene.name + ", " + caster.gameObject + ": can not execute because the target character does not have TeleportPoints array defined.\nYou can find the TeleportPoints array under character base -> Misc.");
            return;
        }
        // Runs only for the distance-based modes once the regular array is known to be non-empty.
        if (teleportTargeting != TeleportPointPicking.Specific)
        {
            Transform[] points = caster.getTeleportPoints;
            // Stays at the origin if the measuring mode matches neither enum case.
            Vector3 fromPoint = Vector3.zero;

            if (measureDistanceFrom == MeasureDistanceFrom.Caster)
            {
                fromPoint = caster.transform.position;
            }
            else if (measureDistanceFrom == MeasureDistanceFrom.Target)
            {
                if (caster.getAiController.getAiKnowledge.currentTarget == null)
                    return;
                else
                    fromPoint = caster.getAiController.getAiKnowledge.currentTarget.transform.position;
            }
            // With a single point there is nothing to choose, so the mode is ignored.
            if (points.Length == 1)
            {
                endPos = points[0].position;
            }
            else if (points.Length == 2)
            {
                // With exactly two points the one farther from fromPoint is taken in every mode; a
                // tie goes to index 1.
                var pickIndex = Vector3.Distance(fromPoint, points[0].position) > Vector3.Distance(fromPoint, points[1].position) ? 0 : 1;
                endPos = points[pickIndex].position;
            }
            else
            {
                float nearestDistance = 9000;
                Vector3 lastNearbyPoint = Vector3.zero, lastDistantPoint = Vector3.zero;
                Transform nearestTransform = null;

                //Find the nearest teleport point.
                foreach (Transform point in points)
                {
                    // Destroyed or unassigned entries are skipped in every loop below.
                    if (point == null)
                        continue;

                    float distance = Vector3.Distance(fromPoint, point.position);
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearestTransform = point;
                    }
                }

                //Adds the rest of the options.
                if (teleportTargeting == TeleportPointPicking.Random)
                {
                    // The nearest point is left out, so Random never returns the closest option.
                    List<Transform> validPoints = new List<Transform>();
                    //Add all else transforms.
                    foreach (Transform point in points)
                    {
                        if (point == null || point == nearestTransform)
                            continue;

                        validPoints.Add(point);
                    }

                    //Random.
                    endPos = validPoints[UnityEngine.Random.Range(0, validPoints.Count)].position;
                }
                else
                {
                    bool findMostDistant = teleportTargeting == TeleportPointPicking.MostDistant;

                    // The variable is reused as the best distance for the second pass, and 0 now
                    // means no candidate has been seen yet.
                    nearestDistance = 0;
                    //Find the furthest teleport point.
                    foreach (Transform point in points)
                    {
                        if (point == null || point == nearestTransform)
                            continue;

                        float distance = Vector3.Distance(fromPoint, point.position);
                        // The first valid point is always accepted; after that, a better point
                        // (larger for MostDistant, smaller otherwise) becomes the candidate and
                        // pushes the previous candidate into lastNearbyPoint, while any other
                        // point overwrites lastNearbyPoint. Example, MostDistant with distances 5,
                        // 8, 6 after the nearest is excluded: 5 becomes candidate; 8 replaces it
                        // and 5 moves to nearby; 6 overwrites nearby, leaving 8 and 6.
                        if (nearestDistance == 0 || (findMostDistant && distance > nearestDistance) || (!findMostDistant && distance < nearestDistance))
                        {
                            if (lastDistantPoint != Vector3.zero)
                                lastNearbyPoint = lastDistantPoint;
                            lastDistantPoint = point.position;
                            nearestDistance = distance;
                        }
                        else
                        {
                            lastNearbyPoint = point.position;
                        }
                    }
                    //Random selection between teleport points.
                    endPos = Random.value > 0.5f ? lastDistantPoint : lastNearbyPoint;
                }
            }
        }
        if (endPos != Vector3.zero)
            caster.StartCoroutine(LateTeleport(caster, endPos));
    }
    /// <summary>
    /// Runs as a coroutine on the caster, since this asset is not a MonoBehaviour and cannot start
    /// one itself.
    /// </summary>
    private System.Collections.IEnumerator LateTeleport(CharacterHandler caster, Vector3 targetPoint)
    {
        // Unity resumes this after the current frame has been rendered, so the jump happens after
        // this frame's updates.
        yield return new WaitForEndOfFrame();
        // Any position pull from the movement handler is halted before the position is
        // overwritten.
        caster.getMovementHandler.StopPullingPosition();
        caster.transform.position = targetPoint;
        // The animator child is re-centred on the root so the graphics appear at the new position.
        caster.getCharacterAnimator.transform.localPosition = Vector3.zero;
    }
    #endregion

    #region Properties

    [Header("Teleports to a predefined point in the character base.")]
    [SerializeField] TeleportPointPicking teleportTargeting;
    [SerializeField] MeasureDistanceFrom measureDistanceFrom;
    /// <summary>
    /// Index into the caster's specific teleport points, used only in Specific mode.
    /// </summary>
    [SerializeField, Tooltip("Towards what index should this caster teleport to?")]
    int specialTeleportPointIndex = 0;

    #endregion
}
