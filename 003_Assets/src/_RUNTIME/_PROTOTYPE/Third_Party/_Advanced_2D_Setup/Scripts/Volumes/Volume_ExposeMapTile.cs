/*
 * Reveals the listed map pieces through MapHandler each time the player's character enters.
 * Exiting does nothing.
 */
using UnityEngine;



public class Volume_ExposeMapTile : Volume_Base
{
    [SerializeField] string[] mapPieceNames;



    protected override void OnCharacterEnter(CharacterHandler character)
    {
        base.OnCharacterEnter(character);

        if (!character.getIsPlayer)
            return;

        MapHandler.instance.RevealMapPieces(mapPieceNames);
    }
}
