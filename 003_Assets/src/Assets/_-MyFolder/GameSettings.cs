/*
 * Global options held in static fields, readable without an instance. Every flag defaults to on,
 * and both integer settings default to 1.
 */
using UnityEngine;

public class GameSettings : MonoBehaviour
{
	public static bool showPlayerDamage = true;

	public static bool showEnemyDamage = true;

	public static bool controllerVibrations = true;

	public static bool enableTextAnimation = true;

	public static bool enableSlidingBackwards = true;

	public static bool autoHideCursor = true;

	public static int cameraShakes = 1;

	public static int notificationsDuration = 1;
}
