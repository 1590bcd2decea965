/*
 * Shows or clears an objective marker on the map. SetMarker either plays a cinematic that opens
 * the map, pans, creates the marker and closes the map again, or places the marker directly. When
 * MapMarkers.instance is not yet available, SetMarker writes the marker into SyncHandler's general
 * data. It then polls on a coroutine hosted by GameHandler.instance until the handler exists.
 * ClearMarker uses the same deferred polling.
 */
using System.Collections;
using UnityEngine;

public class Gameplay_ObjectiveMarker : MonoBehaviour
{

    [SerializeField]
    private Transform markerPosition = null;

    /// <summary>
    /// Selects the cinematic branch of SetMarker.
    /// </summary>
    [SerializeField]
    [Tooltip("If unchecked, the objective marker will update without any effects.")]
    private bool playCinematic = true;

    public void SetMarker()
    {
        if (this.playCinematic)
            this.StartCoroutine(this.PlayCinematic());
        else
        {
            // The direct path needs a live map marker handler; otherwise creation is deferred.
            if (MapMarkers.instance != null)
                MapMarkers.instance.CreateObjectiveMarker(this.markerPosition.position);
            else
            {
                // The flag and location are recorded immediately, before any marker object exists.
                SyncHandler.getGeneralData.objectiveMarkerActive = true;
                SyncHandler.getGeneralData.objectiveMarkerLocation = (SyncHandler.SerializableVector2)this.markerPosition.position;

                // The coroutine runs on GameHandler.instance, not on this component, and receives
                // the position by value as it is at this call.
                GameHandler.instance.StartCoroutine(this.WaitForMapMarkersHandler(this.markerPosition.position));
            }
        }
    }

    public void ClearMarker()
    {
        // ClearMarker does not touch the SyncHandler fields that SetMarker writes.
        if (MapMarkers.instance != null)
            MapMarkers.instance.RemoveObjectiveMarker();
        else
            GameHandler.instance.StartCoroutine(this.WaitForMarkerClear());
    }

    private IEnumerator PlayCinematic()
    {
        var player = Character_CustomModule_PlayerController.playerCharacter;
        // Input is blocked before waiting for control, so the player cannot act during the wait.
        Character_CustomModule_PlayerController.instance.hardBlockInput = true;

        player.StopDashing();
        while (player.canControl == false)
            yield return null;

        player.Stun();

        GUI_FadeScreenHandler.instance.FadeScreenOut(instant: false, 2f);
        yield return new WaitForSeconds(0.6f);

        GUI_FadeScreenHandler.instance.FadeScreenIn(2f);
        GUI_ControlPanel.instance.OpenMenu(2);
        RewiredInputAdapter.ChangeControllerMapMode(RewiredInputAdapter.ControllerMapMode.None);
        // From here the waits use real time, unaffected by Time.timeScale while the menu is open.
        yield return new WaitForSecondsRealtime(1f);

        MapDrag.instance.CinematicZoomOut();
        // Pans to the midpoint of marker and player so both can be in view.
        MapDrag.instance.MoveMapToPosition((this.markerPosition.position + player.transform.position) / 2f);

        yield return new WaitForSecondsRealtime(2f);

        // The marker appears 2 real seconds after the pan starts and stays on screen for 5 more
        // before the fade-out.
        MapMarkers.instance.CreateObjectiveMarker(this.markerPosition.position);


        yield return new WaitForSecondsRealtime(5f);

        GUI_FadeScreenHandler.instance.FadeScreenOut(instant: false, 2f);
        yield return new WaitForSecondsRealtime(0.6f);
        GUI_ControlPanel.instance.CloseMenu();
        GUI_FadeScreenHandler.instance.FadeScreenIn(1f);

        // Control comes back only after the menu has closed and the fade-in has started.
        Character_CustomModule_PlayerController.instance.hardBlockInput = false;
        player.EndStun();
    }

    private IEnumerator WaitForMapMarkersHandler(Vector3 markerPosition)
    {
        // Checks once per scaled second, so the marker can appear up to about a second after the
        // handler exists.
        while (MapMarkers.instance == null)
            yield return new WaitForSeconds(1f);

        MapMarkers.instance.CreateObjectiveMarker(markerPosition);
    }

    private IEnumerator WaitForMarkerClear()
    {
        while (MapMarkers.instance == null)
            yield return new WaitForSeconds(1f);

        MapMarkers.instance.RemoveObjectiveMarker();
    }
}
