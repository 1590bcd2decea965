/*
 * Pairs an integer point with a UnityEvent set in the inspector.
 */
using UnityEngine.Events;

[System.Serializable]
public class EventPoint
{
    public int point;
    public UnityEvent eventToInvoke = new UnityEvent();
}
