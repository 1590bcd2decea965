using UnityEngine;

public class Volume_ToggleUi : Volume_Base
{
    public override string GetVolumeType()
    {
        return "Toggle Ui";
    }

    protected override void OnCharacterEnter(CharacterHandler character)
    {
        // Only effects the player
        if (character.getIsPlayer)
        {
            GUIHandler.instance.FadeHudOut(instant: true, triggeringDelegate: true);
        }
    }

    protected override void OnCharacterExit(CharacterHandler character)
    {
        if (character.getIsPlayer)
        {
            RemoveEffect();
        }
    }

    private void OnDestroy()
    {
        // Make sure the HUD is restored if the volume is destroyed
        RemoveEffect();
    }

    void RemoveEffect()
    {
        GUIHandler.instance.FadeHudIn(instant: true, triggeringDelegate: true);
    }
}
