/*
 * Tilts this object's local rotation toward one of two Euler targets, chosen by the parent
 * character's facing direction, easing there each LateUpdate while the character can be
 * controlled. With periodicQuatChange on, both targets are re-rolled at random intervals to add
 * jitter around the configured rotations.
 */
using UnityEngine;

public class GraphicHandler_TiltTowardsCamera : MonoBehaviour
{

    [SerializeField] private float rotationSpeed = 90f;

    [SerializeField] private Vector3 rotationLeft;
    [SerializeField] private Vector3 rotationRight;


    [SerializeField] private bool periodicQuatChange = true;
    [SerializeField] private Vector2 quatChangeRate = new Vector2(3f, 6f);
    [SerializeField] private float quatChangeAmount = 15f;

    private float nextQuatChangeTime;
    private CharacterHandler characterHandler;

    private Vector3 defaultAngle;

    private Vector3 targetRotationLeft;
    private Vector3 targetRotationRight;

    private void Start()
    {
        defaultAngle = transform.eulerAngles;
        targetRotationLeft = rotationLeft;
        targetRotationRight = rotationRight;

        ChangeQuats();
    }

    private void LateUpdate()
    {
        if (characterHandler == null)
        {
            // The character is looked up lazily, so this still works if the object is placed under
            // a character after Start.
            characterHandler = GetComponentInParent<CharacterHandler>();

            if (characterHandler == null)
            {
                return;
            }
        }

        if (!characterHandler.canControl) return;

        ChangeQuats();

        // A facing value of 0 or more uses the right rotation; a negative one uses the left.
        var targetRot = Quaternion.Euler(characterHandler.getFacingDirection >= 0 ? targetRotationRight : targetRotationLeft);

        // The lerp factor is rotationSpeed times deltaTime; at the default 90 and 60 fps that is
        // 1.5, which Quaternion.Lerp clamps to 1, so the rotation snaps to the target each frame.
        transform.localRotation = Quaternion.Lerp(transform.localRotation, targetRot, rotationSpeed * Time.deltaTime);
    }

    private void ChangeQuats()
    {
        if (!periodicQuatChange) return;

        if (Time.time < nextQuatChangeTime) return;

        // By default the next change is 3 to 6 seconds away, and each axis then varies within 15
        // degrees either side of its base.
        nextQuatChangeTime = Time.time + Random.Range(quatChangeRate.x, quatChangeRate.y);

        targetRotationLeft = new Vector3(
            rotationLeft.x + Random.Range(-quatChangeAmount, quatChangeAmount),
            rotationLeft.y + Random.Range(-quatChangeAmount, quatChangeAmount),
            rotationLeft.z + Random.Range(-quatChangeAmount, quatChangeAmount));

        targetRotationRight = new Vector3(
            rotationRight.x + Random.Range(-quatChangeAmount, quatChangeAmount),
            rotationRight.y + Random.Range(-quatChangeAmount, quatChangeAmount),
            rotationRight.z + Random.Range(-quatChangeAmount, quatChangeAmount));
    }
}
