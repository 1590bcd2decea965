/*
 * Keeps the last awakened instance in a static field.
 */
using UnityEngine;

public class MainMenuHandler : MonoBehaviour
{
    public static MainMenuHandler instance;

    private void Awake()
    {
        instance = this;
    }
}
