using UnityEngine;
using UnityEngine.Events;

public class Volume_SimpleOnTriggerEvent : MonoBehaviour
{
    [SerializeField]
    private LayerMask triggerFromLayers;

    [SerializeField]
    private bool playerOnly;

    [SpaceAttribute]
    [SerializeField]
    private UnityEvent event_onCollisionEnter;

    [SerializeField]
    private UnityEvent event_onCollisionExit;

	private void OnTriggerEnter(Collider other)
	{
		if (IsTriggeredBy(other))
			event_onCollisionEnter.Invoke();
	}

	private void OnTriggerExit(Collider other)
	{
		if (IsTriggeredBy(other))
			event_onCollisionExit.Invoke();
	}

	// The colliders the volume answers: not a hitable point, on one of its layers, and the player if it is player-only.
	private bool IsTriggeredBy(Collider other)
	{
		if (other.CompareTag("CharacterHitablePoint"))
			return false;

		// The layer's bit must be set in the mask, e.g. layer 8 needs bit 256.
		if (((1 << other.gameObject.layer) & triggerFromLayers) == 0)
			return false;

        if (playerOnly)
        {
            // A collider without CharacterHandler leaves character null and is rejected.
            other.TryGetComponent<CharacterHandler>(out var character);

            if (character == null || character.getIsPlayer == false)
                return false;
        }

        return true;
	}
}
