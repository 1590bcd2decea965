/// <summary>
/// Turns the player controller's mobility-consumable block on while the player's character is
/// inside this untyped volume and off when it leaves. Other characters are ignored.
/// </summary>
public class Volume_BlockMobilityConsumables : Volume_Base
{

    protected override void OnCharacterEnter(CharacterHandler character)
    {
        if (!character.getIsPlayer)
            return;

        Character_CustomModule_PlayerController.instance.BlockMobilityConsumables(true);
    }


    protected override void OnCharacterExit(CharacterHandler character)
    {
        if (!character.getIsPlayer)
            return;

        Character_CustomModule_PlayerController.instance.BlockMobilityConsumables(false);
    }
}
