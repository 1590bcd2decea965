/*
 * Reselects its own object whenever enabled; on press, it opens a store page in the Steam overlay
 * and then closes the current interactive message.
 */
using Steamworks;
using UnityEngine;

public class Test_SteamDemoWishlistButton : MonoBehaviour
{
	void OnEnable()
	{
		UISelectionUtilities.instance.LateSelect(gameObject);
	}
	public void OnWishlistButtonPress()
	{
		SteamFriends.ActivateGameOverlayToWebPage("https://store.steampowered.com/app/1123050/GRIME/", EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
        GUI_InteractiveMessageHandler.instance.CloseMessage();
	}
}
