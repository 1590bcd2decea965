/*
 * Starts an EZCameraShake shake when the player enters and fades it out over the same fadeInTime
 * when the player exits. shakeInstance holds the running shake between those two calls.
 */
using UnityEngine;



[RequireComponent(typeof(Collider))]

public class Volume_CameraWindZone : Volume_Base
{

    [SerializeField] private float magnitude = 2f;
    [SerializeField] private float roughness = 0.5f;
    [SerializeField] private float fadeInTime = 3f;
    [SerializeField] private Vector3 influence_pos;
    [SerializeField] private Vector3 influence_rot;
    EZCameraShake.CameraShakeInstance shakeInstance;



    /// <summary>
    /// Only forwards to the base, so the periodic collider recheck in Clean still runs.
    /// </summary>
    protected override void LateUpdate()
    {
        base.LateUpdate();
    }

    protected override void OnCharacterEnter(CharacterHandler character)
    {
        if (!character.getIsPlayer)
            return;

        shakeInstance = EZCameraShake.CameraShaker.Instance.StartShake(magnitude, roughness, fadeInTime,
                                                                       influence_pos, influence_rot);
    }

    protected override void OnCharacterExit(CharacterHandler character)
    {
        if (!character.getIsPlayer)
            return;

        if (shakeInstance != null)
        {
            shakeInstance.StartFadeOut(fadeInTime);
            // Clearing the reference makes a second exit do nothing.
            shakeInstance = null;
        }
    }

}
