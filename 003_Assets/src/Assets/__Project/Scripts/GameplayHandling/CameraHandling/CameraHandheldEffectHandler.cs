/*
 * Waits until the player character exists, then reparents this object under its graphic handler at
 * local origin and from then on drifts it toward random local points within ±moveSize, picking a
 * new point once within 0.01 units. easeInValue climbs from 0 to 1 over one second of fixed time
 * after each new point, so every leg starts slowly.
 */
using UnityEngine;

public class CameraHandheldEffectHandler : MonoBehaviour
{
    [SerializeField] private float speed = 1f;
    [SerializeField] private Vector2 moveSize = Vector3.one;

    private float easeInValue = 0f;

    private Vector2 targetPosition;

    private bool didParent = false;

    private void FixedUpdate()
    {
        if (didParent)
        {
            if (Vector2.Distance(transform.localPosition, targetPosition) < 0.01f)
            {
                targetPosition = new Vector2(Random.Range(-moveSize.x, moveSize.x), Random.Range(-moveSize.y, moveSize.y));
                easeInValue = 0f;
            }
            // With speed 1, ease 1 and a 0.02 fixed step, each step covers 2% of the remaining
            // distance; assigning a Vector2 also sets local z to 0.
            transform.localPosition = Vector2.Lerp(transform.localPosition, targetPosition, speed * easeInValue * Time.fixedDeltaTime);
            easeInValue = Mathf.Min(easeInValue + Time.fixedDeltaTime, 1f);
            return;
        }
        if (Character_CustomModule_PlayerController.playerCharacter != null)
        {
            transform.parent = Character_CustomModule_PlayerController.playerCharacter.getGraphicHandler.transform;
            transform.localPosition = Vector3.zero;
            didParent = true;
        }
    }
}
