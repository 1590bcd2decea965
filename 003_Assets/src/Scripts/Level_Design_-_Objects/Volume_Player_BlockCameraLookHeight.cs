/*
 * While the player is inside, blocks looking up and/or down through the player's camera height
 * controller, and re-enables both on exit. It also reapplies the block when the game unpauses with
 * the player still inside.
 */
using UnityEngine;

public class Volume_Player_BlockCameraLookHeight : Volume_Base
{
    [SerializeField] private bool blockLookUp = true;
    [SerializeField] private bool blockLookDown = true;

    Character_CustomModule_Player_CameraHeightController heightController;
    private bool isPlayerIn;

    void Start() {
        // The player character must exist at Start; the controller is fetched once and reused by
        // every handler below.
        heightController = Character_CustomModule_PlayerController.playerCharacter.getCustomModule<Character_CustomModule_Player_CameraHeightController>();
        // Paired with the removal in OnDestroy, so no destroyed volume stays subscribed.
        GUI_ControlPanel.instance.delegate_onGamePause += OnGamePause;
    }

    private void OnDestroy() {
        GUI_ControlPanel.instance.delegate_onGamePause -= OnGamePause;
    }

    protected override void OnCharacterEnter(CharacterHandler character) {
        if (!character.getIsPlayer) {
            return;
        }

        isPlayerIn = true;

        heightController.SetLookHeightAbility(!blockLookUp, !blockLookDown);
    }

    protected override void OnCharacterExit(CharacterHandler character) {
        if (!character.getIsPlayer) {
            return;
        }

        isPlayerIn = false;

        heightController.SetLookHeightAbility(true, true);
    }

    void OnGamePause(bool isPause) {
        // Only unpausing with the player inside reapplies the block; pausing changes nothing.
        if (!isPause && isPlayerIn) {
            heightController.SetLookHeightAbility(!blockLookUp, !blockLookDown);
        }
    }
}
