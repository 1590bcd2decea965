/*
 * While the player is inside the volume, plays a sound effect at random intervals at a random
 * point near the camera. Entry and exit toggle isPlayerIn, and entry schedules the first play.
 * LateUpdate compares the time with nextPlayTime and schedules the next play after each one.
 */
using UnityEngine;

public class Volume_PeriodicSoundEffects : Volume_Base
{
    [SerializeField] private Vector2 playInterval = new Vector2(5, 30);
    [SerializeField, Tooltip("How far away from the camera can the sound effect play?")] private float maximumDistance = 10f;
    [SerializeField] private EffectHandler.CommonSoundData soundData;
    Transform cameraTransform;

    float nextPlayTime = -1;

    bool isPlayerIn;

    void Start() {
        // Base Awake is called from Start, and the main camera is read once here, so one must
        // exist by then.
        base.Awake();
        cameraTransform = Camera.main.transform;
    }

    protected override void LateUpdate() {
        base.LateUpdate();

        if (!isPlayerIn) {
            return;
        }

        // we don't need to keep it in update
        if (Time.time > nextPlayTime) {
            // x and y are each random in [-1, 1] times maximumDistance, so at 10 the point is up
            // to 10 units off the camera on each axis; z ends up 0.
            Vector3 randomOffset = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * maximumDistance;
            EffectHandler.instance.PlayCommonSoundEffectAtPoint(new Vector3(cameraTransform.position.x, cameraTransform.position.y) + randomOffset, soundData);

            // The next gap is a random float within playInterval, e.g. 5 to 30 seconds.
            nextPlayTime = Time.time + Random.Range(playInterval.x, playInterval.y);
        }
    }

    protected override void OnCharacterEnter(CharacterHandler character) {
        // Matches the static player character reference and ignores repeat entries while the
        // player is already inside.
        if (isPlayerIn || character != Character_CustomModule_PlayerController.playerCharacter) {
            return;
        }

        isPlayerIn = true;

        nextPlayTime = Time.time + Random.Range(playInterval.x, playInterval.y);
    }

    protected override void OnCharacterExit(CharacterHandler character) {
        if (!isPlayerIn || character != Character_CustomModule_PlayerController.playerCharacter) {
            return;
        }

        isPlayerIn = false;
    }

    private void OnDrawGizmos() {
        Gizmos.color = new Color(1, 0.5f, 0, 0.2f);

        BoxCollider col = GetComponent<BoxCollider>();
        // Box size is scaled only by the local scale of this transform.
        Gizmos.DrawWireCube(transform.position + col.center, 
            new Vector3(col.size.x * transform.localScale.x, col.size.y * transform.localScale.y, col.size.z * transform.localScale.z));
    }
}
