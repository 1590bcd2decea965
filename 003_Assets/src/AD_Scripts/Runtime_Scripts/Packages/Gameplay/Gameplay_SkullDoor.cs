/*
 * Groups three separate door-opening actions, each callable on its own: hiding the collider
 * object, playing the effects animator's "Play" state and playing the open sound at the door's
 * position.
 */
using UnityEngine;

public class Gameplay_SkullDoor : MonoBehaviour
{
    [SerializeField] private Transform colliderTransform;
    [SerializeField] private Animator effectsAnimator;
    [SerializeField] private EffectHandler.CommonSoundData openDoorSound;

    public void RemoveCollider()
    {
        colliderTransform.gameObject.SetActive(false);
    }

    public void AnimateEffects()
    {
        effectsAnimator.Play("Play");
    }

    public void PlayOpenSound()
    {
        EffectHandler.instance.PlayCommonSoundEffectAtPoint(transform.position, openDoorSound);
    }
}
