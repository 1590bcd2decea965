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
		if (other.CompareTag("CharacterHitablePoint"))
			return;

		if (((1 << other.gameObject.layer) & triggerFromLayers) == 0)
			return;

        if (playerOnly)
        {
            other.TryGetComponent<CharacterHandler>(out var character);

            if (character == null || character.getIsPlayer == false)
                return;
        }

        event_onCollisionEnter.Invoke();
	}

	private void OnTriggerExit(Collider other)
	{
		if (other.CompareTag("CharacterHitablePoint"))
			return;

		if (((1 << other.gameObject.layer) & triggerFromLayers) == 0)
			return;

        if (playerOnly)
        {
            other.TryGetComponent<CharacterHandler>(out var character);

            if (character == null || character.getIsPlayer == false)
                return;
        }

        event_onCollisionExit.Invoke();
	}
}
