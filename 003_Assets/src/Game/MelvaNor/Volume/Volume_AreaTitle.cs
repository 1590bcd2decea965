/*
 * Whenever the player enters, passes the area name term and the playMessage flag to the GUI
 * handler's area title display.
 */
using I2.Loc;
using UnityEngine;

public class Volume_AreaTitle : Volume_Base
{
	[SerializeField]
	[Tooltip("Uncheck this to not show title message, but to only update the area the player is currently at for the checkpoint/main menu.")]
	private bool playMessage = true;
	[TermsPopup]public string areaNameTerm;

	private void SelectI2Languages()
	{
	}

	protected override void OnCharacterEnter(CharacterHandler character)
	{
		if (character.getIsPlayer)
		{
			GUIHandler.instance.ShowAreaTitle(areaNameTerm, playMessage);
		}
	}
}
