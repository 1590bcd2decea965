/*
 * Keeps a parry camera-shake setting and plays it once on the shared CameraShaker. Callers reach
 * it through a static instance.
 */
using EZCameraShake;
using UnityEngine;

public class Effect_SpecialCameraShaker : MonoBehaviour
{
    public static Effect_SpecialCameraShaker instance;

    [SerializeField] private CameraShaker.ShakeParameters parryShake = new CameraShaker.ShakeParameters(2f, 10f, 0f, 0.6f);

    private void Awake()
    {
        // If several instances exist, the last one to wake is kept.
        instance = this;
    }

    public void PlayParryEffects()
    {
        CameraShaker.Instance.ShakeOnce(parryShake, transform.position, false, GlobalParameters.CameraShakeParameters.ShakePreset.None);
    }
}
