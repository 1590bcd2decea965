/*
 * Applies camera changes while the player is inside: an added rotation, a named ProCamera2D
 * offset, a short faster smoothing and a zoom, each only when its field is non-zero or set. As a
 * typed volume it joins the "Camera Positioning" priority entry, so the player is inside only one
 * such volume at a time. isApplied makes RemoveEffect undo the changes once, whether it is reached
 * from an exit or from destruction.
 */
using UnityEngine;

using Com.LuisPedroFonseca.ProCamera2D;



public class Volume_CameraPositioning : Volume_Base
{

    [SerializeField] private Vector3 rotation = Vector3.zero;
    [SerializeField] private float easeRotation = 1f;
    [Space(), SerializeField] private Vector2 positionOffset = Vector2.zero;
    [SerializeField, Tooltip("Check to smooth the camera position faster for a short while.")] private bool fasterInitialSmoothing;
    [SerializeField] private float easeZoom = 0.8f;
    [Space(), SerializeField] private float zoom;

    bool isApplied;



    public override string GetVolumeType()
    {
        return "Camera Positioning";
    }

    protected override void OnCharacterEnter(CharacterHandler character)
    {
        if (ProCamera2D.Instance == null)
            return;

        if (character.getIsPlayer)
        {
            isApplied = true;

            if (rotation != Vector3.zero) CameraRotator.instance.AddRotation(rotation, easeRotation);

            // The offset is stored under the "CameraPositioning" key, which RemoveEffect uses to
            // remove it again.
            if (positionOffset != Vector2.zero)
                ProCamera2D.Instance.SetCameraOffset(positionOffset, "CameraPositioning");

            if (fasterInitialSmoothing)
                ProCamera2D.Instance.SmoothnessSnap(0.075f, 0.1f);

            if (zoom != 0)
                CameraZoomer.instance.SetNewZoom(zoom, easeZoom);
        }
    }

    protected override void OnCharacterExit(CharacterHandler character)
    {
        if (ProCamera2D.Instance == null)
            return;

        if (character.getIsPlayer)
            RemoveEffect();
    }

    /// <summary>
    /// If the volume is destroyed while its changes are applied, they are still undone.
    /// </summary>
    private void OnDestroy()
    {
        RemoveEffect();
    }

    void RemoveEffect()
    {
        if (!isApplied)
            return;

        isApplied = false;

        if (rotation != Vector3.zero) CameraRotator.instance.RemoveRotation(rotation);

        if (positionOffset != Vector2.zero && ProCamera2D.Instance != null)
            ProCamera2D.Instance.RemoveCameraOffset("CameraPositioning");

        if (zoom != 0)
            CameraZoomer.instance.ResetZoom(false);

        if (ProCamera2D.Instance != null && fasterInitialSmoothing)
            ProCamera2D.Instance.ResetSmoothness();
    }

}
