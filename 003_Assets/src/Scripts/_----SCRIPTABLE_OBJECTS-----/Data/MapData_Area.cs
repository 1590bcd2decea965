/*
 * Asset that describes one map area by its name, sprite and 2D location.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Area")]
public class MapData_Area : ScriptableObject
{
    public string areaName;
    public Sprite sprite;
    public Vector2 location;
}
