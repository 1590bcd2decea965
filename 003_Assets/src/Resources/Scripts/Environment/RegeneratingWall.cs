/*
 * Implements a wall that crumbles when hit and rebuilds itself. TakeHit starts HandleHitTaken only
 * while no respawn is in progress. The coroutine disables the colliders, shakes the camera, plays
 * the despawn effects and the degenerate state, and hides enabledWhileIn. After respawnTimer it
 * plays the regenerate state and waits out its length. Only then does it restore the object and
 * colliders and clear the flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RegeneratingWall : MonoBehaviour, IHitable
{
    [Space]
    [SerializeField]
    private Animator wallAnimator;
    [Tooltip("Object that has the collider of the idle platform")]
    [SerializeField]
    private Collider[] wallCollider;
    [Header("Platform")]
    [Tooltip("Delay until the platform reappear on its original place")]
    [SerializeField]
    private float respawnTimer = 5f;
    [SerializeField]
    private string degenerateStateName = "Degenerate";
    [SerializeField]
    private string regenerateStateName = "Regenerate";
    [Space]
    [Header("Particle Effects")]
    [Tooltip("Effect played during platform is crumbling")]
    [SerializeField]
    private ParticleSystem pse_despawn;
    [Tooltip("Effect played during platform is respawning")]
    [SerializeField]
    private ParticleSystem pse_respawn;
    [Space]
    [SerializeField]
    private EZCameraShake.CameraShaker.ShakeParameters onHitShake = new EZCameraShake.CameraShaker.ShakeParameters(1f, 2f, 0.1f, 0.5f);

    [Space]
    [SerializeField]
    private GameObject enabledWhileIn;

    private bool respawning;

    public Transform GetHitableTransform
    {
        get { return transform; }
    }

    public IEnumerator HandleHitTaken()
    {
        // Set first so that hits arriving during the whole sequence are ignored.
        respawning = true;

        foreach (Collider col in wallCollider)
        {
            col.enabled = false;
        }

        EZCameraShake.CameraShaker.Instance.ShakeOnce(onHitShake, transform.position, false, GlobalParameters.CameraShakeParameters.ShakePreset.None);

        if (pse_despawn != null)
            pse_despawn.Play();

        enabledWhileIn.SetActive(false);

        // The hit effect spawns 0.75 units above the wall's origin.
        EffectHandler.instance.PlayHitEffect(transform.position + Vector3.up * .75f, false);
        wallAnimator.Play(degenerateStateName);

        yield return new WaitForSeconds(respawnTimer);

        if (pse_respawn != null)
            pse_respawn.Play();

        wallAnimator.Play(regenerateStateName);
        // Zero-time update so the state info below reports the regenerate state's length rather
        // than the previous one's.
        wallAnimator.Update(0f);

        yield return new WaitForSeconds(wallAnimator.GetCurrentAnimatorStateInfo(0).length);

        // Restored only after the animation ends, so the wall is never solid while still
        // rebuilding.
        enabledWhileIn.SetActive(true);

        foreach (Collider col in wallCollider)
        {
            col.enabled = true;
        }

        respawning = false;
    }

    public void TakeHit(HitParameters hitParameters)
    {
        if (!respawning)
        {
            StartCoroutine(HandleHitTaken());
        }
    }
    public void TakeHeal(float healAmount)
    {

    }

    public void Kill()
    {
    }
}
