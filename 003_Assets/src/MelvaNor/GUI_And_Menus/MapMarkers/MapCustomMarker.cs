/*
 * Right-clicking a custom map marker asks the shared MapMarkers instance to remove that marker,
 * passing its object name and GameObject.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MapCustomMarker : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            MapMarkers.instance.RemoveCustomMarker(transform.name, gameObject);
        }
    }
}
