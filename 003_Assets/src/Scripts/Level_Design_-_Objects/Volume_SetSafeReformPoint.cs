/*
 * On player entry, sets the movement handler's safe reform point to the nearest configured point;
 * any character leaving clears it.
 */
using UnityEngine;


public class Volume_SetSafeReformPoint : Volume_Base
{
    [SerializeField] Transform[] reformPoints;

    protected override void OnCharacterEnter(CharacterHandler character) {
        if (!character.getIsPlayer) {
            return;
        }

        if (reformPoints.Length == 0) {
            return;
        }

        if (reformPoints.Length == 1) {
            character.getMovementHandler.safeReformPoint = reformPoints[0];
        }

        // Points 9000 units or farther away are never picked; if none is nearer, the method
        // returns before this assignment.
        float closestDistance = 9000;
        Transform closestPoint = null;

        foreach (Transform t in reformPoints) {
            float dist = Vector3.Distance(t.position, character.transform.position);

            if (dist < closestDistance) {
                closestDistance = dist;
                closestPoint = t;
            }
        }

        if (closestPoint == null) {
            return;
        }

        character.getMovementHandler.safeReformPoint = closestPoint;
    }

    protected override void OnCharacterExit(CharacterHandler character) {
        // Exit checks for a missing movement handler, though entry uses it without checking.
        if (character.getMovementHandler == null) {
            return;
        }
        
        character.getMovementHandler.safeReformPoint = null;
    }
}
