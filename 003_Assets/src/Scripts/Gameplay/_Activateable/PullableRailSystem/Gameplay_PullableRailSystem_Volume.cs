/*
 * Player entry snaps the rail platform to its closest starting point once per reset. A player exit
 * from outside the collider bounds unlocks snapping and re-arms the snap.
 */
using System;
using UnityEngine;

public class Gameplay_PullableRailSystem_Volume : Volume_Base
{
    [SerializeField] private Gameplay_PullableRailSystem railSystem;

    /// <summary>
    /// Starts true so the first player entry snaps.
    /// </summary>
    private bool didResetBounds = true;
    
    protected override void OnCharacterEnter(CharacterHandler character)
    {
        if (character.getIsPlayer)
        {
            if(didResetBounds)
                railSystem.SnapPlatformToClosestStartingPoint(true);
            
            didResetBounds = false;
        }
    }

    protected override void OnCharacterExit(CharacterHandler character)
    {
        if (character.getIsPlayer)
       {
            // An exit reported while the player's position is still inside the collider bounds
            // leaves snapping locked.
            if (!volumeCollider.bounds.Contains(character.transform.position))
            {
                railSystem.UnlockSnapping();
                didResetBounds = true;
            }
       }
    }
}
