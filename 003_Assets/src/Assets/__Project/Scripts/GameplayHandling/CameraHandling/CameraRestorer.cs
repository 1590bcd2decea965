/*
 * Puts the main camera back to following the player: all ProCamera2D targets are removed, the
 * player transform is re-added with the default x offset, and all four numeric boundaries are
 * switched off when that component exists. Zoom and rotation are then reset instantly, so
 * Camera.main, the player character and both singletons must already exist.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class CameraRestorer : MonoBehaviour
{
    public static void RestoreCamera()
    {
        Component mainCameraComponent = Camera.main;

        ProCamera2D proCamera = mainCameraComponent.GetComponent<ProCamera2D>();
        proCamera.RemoveAllCameraTargets(0);
        proCamera.AddCameraTarget(Character_CustomModule_PlayerController.playerCharacter.transform, 
            1, 1, 0, new Vector2(Character_CustomModule_Player_CameraHeightController.getCameraTargetDefaultXOffset, 0), 0, false, false);

        ProCamera2DNumericBoundaries cameraBoundry = mainCameraComponent.GetComponent<ProCamera2DNumericBoundaries>();
        if (cameraBoundry != null)
        {
            cameraBoundry.UseTopBoundary = false;
            cameraBoundry.UseBottomBoundary = false;
            cameraBoundry.UseLeftBoundary = false;
            cameraBoundry.UseRightBoundary = false;
        }

        CameraZoomer.instance.ResetZoom(true);
        CameraRotator.instance.ResetRotation(true);
    }
}
