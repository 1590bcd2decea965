/*
 * Interacting moves the player to teleportPoint's world position through the level manager.
 */
using UnityEngine;

public class Gameplay_Teleporter : Interactable
{
    [SerializeField] private Transform teleportPoint;

    protected override void OnInteract()
    {
        LevelManager.instance.TeleportPlayerToPosition(teleportPoint.position, false, false, true);
    }
}
