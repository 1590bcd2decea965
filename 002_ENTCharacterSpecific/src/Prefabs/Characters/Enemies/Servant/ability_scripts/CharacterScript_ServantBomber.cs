/*
 * Turns a backstab into a self-destructing explosion. Start subscribes to backstab events; a
 * backstab plays optional particles, then fires an area event after explosionDelay seconds, or
 * immediately when that is zero or less, and kills the character.
 */
using System.Collections;
using UnityEngine;

public class CharacterScript_ServantBomber : MonoBehaviour
{
    [SerializeField]
    private float explosionDelay = 1.5f;
    [SerializeField]
    private Vector3 explosionOffset = Vector3.up;
    [SerializeField]
    private ParticleSystem psOnBackstab;
    [SerializeField]
    private Data_AnimationEvent_Area explosionEvent;

    private CharacterHandler characterHandler;

    void Start()
    {
        characterHandler = GetComponent<CharacterGraphicHandler>().getCharacterHandler;
        characterHandler.getDelegates.delegate_combat_backstabTaken += OnBackstabDamage;
    }
    private void OnBackstabDamage()
    {
        psOnBackstab?.Play();
        if (explosionDelay > 0f)
        {
            StartCoroutine(DelayExplosion());
        }
        else
        {
            Explode();
        }
    }
    private IEnumerator DelayExplosion()
    {
        yield return new WaitForSeconds(explosionDelay);
        Explode();
    }
    private void Explode()
    {
        // The offset's X is multiplied by facing direction, so the blast point flips with the
        // character.
        CombatHandler.AreaEvent(transform.position + new Vector3(explosionOffset.x * characterHandler.getFacingDirection, explosionOffset.y, explosionOffset.z), explosionEvent, characterHandler);
        characterHandler.Kill();
    }
}
