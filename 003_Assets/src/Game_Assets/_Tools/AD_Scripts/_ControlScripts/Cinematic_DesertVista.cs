/*
 * Runs a scripted vista sequence started by Play as one coroutine. The coroutine blocks player
 * input and waits until the character is controllable. It then stuns the character, walks it along
 * x to cinematicPoint and plays two animations. Next it fades into the map menu, highlights the
 * sky attraction point and pans between that point and the player. Once the highlight has arrived
 * it closes the map and hands control back. The input block set at the start is cleared only near
 * the end, together with EndStun. The waits are scaled time before the menu opens and real time
 * while it is open.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class Cinematic_DesertVista : MonoBehaviour
{

    /// <summary>
    /// Only the x coordinate is used, as the target the player walks to.
    /// </summary>
    [SerializeField]
    private Transform cinematicPoint = null;

    /// <summary>
    /// Active only while the sequence runs: it is switched off in Start and again when the map
    /// closes.
    /// </summary>
    [SerializeField]
    private GameObject cinematicCameraPositioning = null;

    [UnityEngine.SpaceAttribute]
    [UnityEngine.SerializeField]
    private UnityEngine.Events.UnityEvent onCinematicStart = null;

    [UnityEngine.SerializeField]
    UnityEvent onLeaveMap = null;

    [UnityEngine.SerializeField]
    UnityEvent onCinematicOver = null;

    /// <summary>
    /// Units per second along x; at 1, a 3 unit gap takes about 3 seconds.
    /// </summary>
    [UnityEngine.SerializeField]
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
        // Input is blocked before waiting for canControl, so the player cannot act during that
        // wait.
        Character_CustomModule_PlayerController.instance.hardBlockInput = true;

        player.StopDashing();
        while (player.canControl == false)
            yield return null;

        player.Stun();
        // The facing is fixed to true, whichever side the point lies on.
        player.SetFacingDirection(true);

        Character_CustomModule_PlayerController.instance
            .HideWeaponUntilControlResume(blockIdleJointRotation: true);

        player.getCharacterAnimator.CrossFadeInFixedTime("Desert Vista Walk", 0.25f);

        this.cinematicCameraPositioning.SetActive(true);

        this.onCinematicStart.Invoke();

        // MoveTowards never overshoots, so with a positive speed the loop ends once within 0.1. At
        // speed 1 and 60 fps a 2 unit gap takes about 114 frames. With a speed of zero or less the
        // gap never closes.
        while (Mathf.Abs(player.transform.position.x - this.cinematicPoint.position.x) > 0.1f)
        {
            // Only x changes; y and z are written back unchanged.
            player.transform.position = new Vector3(
                Mathf.MoveTowards(player.transform.position.x, this.cinematicPoint.position.x,
                this.cinematicMoveToSpeed * Time.deltaTime), player.transform.position.y,
                player.transform.position.z);

            yield return null;
        }

        player.getCharacterAnimator.CrossFadeInFixedTime("Desert Vista Base", 0.2f);

        // Scaled time, so any change to Time.timeScale stretches or shrinks this hold.
        yield return new WaitForSeconds(8f);

        GUI_FadeScreenHandler.instance.FadeScreenOut(instant: false, 2f);
        // The menu opens 0.6 s into the 2 s fade-out, then the screen fades back in.
        yield return new WaitForSeconds(0.6f);

        GUI_FadeScreenHandler.instance.FadeScreenIn(2f);
        GUI_ControlPanel.instance.OpenMenu(2);
        RewiredInputAdapter.ChangeControllerMapMode(RewiredInputAdapter.ControllerMapMode.None);
        // Realtime waits from here on are unaffected by Time.timeScale while the menu is open.
        yield return new WaitForSecondsRealtime(0.5f);

        MapMarkers.instance.HighlightSkyAttractionPoint();

        yield return new WaitForSecondsRealtime(2.6f);

        MapDrag.instance.CinematicZoomOut();
        // Centres the map between both points; a sky point (10,4,0) and player (2,0,0) give
        // (6,2,0).
        MapDrag.instance.MoveMapToPosition(
            (MapHandler.instance.getSkyAttrationPointRaw + player.transform.position) / 2f
            );

        MapMarkers.instance.SetAttractionLineVisibility(true);

        MapMarkers.instance.MoveAttractionHighlightToAttractionSource();

        // Polls every frame until the highlight reports it is close enough.
        while (MapMarkers.instance.attractionHighlightIsTooFar)
            yield return null;

        yield return new WaitForSecondsRealtime(4f);

        GUI_FadeScreenHandler.instance.FadeScreenOut(instant: false, 2f);
        yield return new WaitForSecondsRealtime(0.6f);
        GUI_ControlPanel.instance.CloseMenu();
        GUI_FadeScreenHandler.instance.FadeScreenIn(1f);

        this.cinematicCameraPositioning.SetActive(false);
        MapMarkers.instance.SetAttractionLineVisibility(false);

        this.onLeaveMap.Invoke();

        // The player stays stunned and input stays blocked for 7 more scaled seconds after
        // onLeaveMap fires.
        yield return new WaitForSeconds(7f);

        Character_CustomModule_PlayerController.instance.hardBlockInput = false;
        player.EndStun();

        yield return new WaitForSeconds(1f);

        // Fires one second after control has returned.
        this.onCinematicOver.Invoke();
    }
}
