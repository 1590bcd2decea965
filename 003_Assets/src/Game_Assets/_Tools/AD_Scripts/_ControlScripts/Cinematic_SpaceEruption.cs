/*
 * Walks the player towards cinematicPoint, plays an eruption animation and fires onReachEvent, all
 * in a coroutine started by Play. The walk stops when the player arrives or after about one scaled
 * second, whichever comes first. Input stays blocked and the character stunned until 8 scaled
 * seconds after the walk ends. Only then are the camera object and control released.
 */
using System.Collections;
using UnityEngine;

public class Cinematic_SpaceEruption : MonoBehaviour
{

    [SerializeField]
    private Transform cinematicPoint = null;

    [SerializeField]
    private UnityEngine.GameObject cinematicCameraPositioning = null;

    [UnityEngine.SpaceAttribute]
    [UnityEngine.SerializeField]
    private UnityEngine.Events.UnityEvent onReachEvent = null;

    [SerializeField]
    private float cinematicMoveToSpeed = 1;

    void Start()
    {
        this.cinematicCameraPositioning.SetActive(false);
    }

    public void Play()
    {
        this.StartCoroutine(this.PlayCinematic());
    }

    private IEnumerator PlayCinematic()
    {
        var player = Character_CustomModule_PlayerController.playerCharacter;
        Character_CustomModule_PlayerController.instance.hardBlockInput = true;

        // Movement is zeroed before the dash is stopped, so no walk order carries over into the
        // stun.
        player.moveOrderDirection = 0;
        player.StopDashing();
        while (player.canControl == false)
            yield return null;

        player.Stun();
        // True when the player is left of the point: a player at x 3 and a point at x 5 give -2,
        // so true.
        player.SetFacingDirection(player.transform.position.x - this.cinematicPoint.position.x < 0);

        Character_CustomModule_PlayerController.instance
            .HideWeaponUntilControlResume(blockIdleJointRotation: true);

        player.getCharacterAnimator.CrossFadeInFixedTime("Desert Vista Walk", 0.25f);

        this.cinematicCameraPositioning.SetActive(true);

        // Caps the walk at about one second of scaled time. At speed 1, a player 3 units away
        // stops after roughly 1 unit, short of the point.
        float walkingTime = 1;
        while (walkingTime > 0 && Mathf.Abs(player.transform.position.x - this.cinematicPoint.position.x) > 0.1f)
        {
            player.transform.position = new Vector3(
                Mathf.MoveTowards(player.transform.position.x, this.cinematicPoint.position.x,
                this.cinematicMoveToSpeed * Time.deltaTime), player.transform.position.y,
                player.transform.position.z);

            walkingTime -= Time.deltaTime;

            yield return null;
        }

        player.getCharacterAnimator.CrossFadeInFixedTime("Space Eruption", 0.5f);

        // The event fires 2 s after the eruption animation starts blending in.
        yield return new WaitForSeconds(2);

        this.onReachEvent.Invoke();

        yield return new WaitForSeconds(6f);

        // Camera, input and stun are released together, 6 s after onReachEvent.
        this.cinematicCameraPositioning.SetActive(false);
        Character_CustomModule_PlayerController.instance.hardBlockInput = false;
        player.EndStun();
    }
}
