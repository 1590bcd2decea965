/*
 * On activation, walks every character the owner's weapon has hit. For each of three configured
 * timed modifiers that the character already carries, it applies that modifier again with its
 * current stack count; modifiers the target lacks are left alone.
 */
using System.Collections;
using UnityEngine;

public class Gameplay_Item_DiscardedDevice : MonoBehaviour
{
    [SerializeField] private Profile_ModifierEffect me_combustion;
    [SerializeField] private Profile_ModifierEffect me_projectilesBurst;
    [SerializeField] private Profile_ModifierEffect me_talentsBuffer;

    private WeaponGraphicHandler graphicHandler;
    private CharacterHandler owner;

    private void Start()
    {
        graphicHandler = GetComponent<WeaponGraphicHandler>();
        StartCoroutine(Init());
    }
    private IEnumerator Init()
    {
        while (graphicHandler.getCharacterHandler == null)
            yield return null;

        owner = graphicHandler.getCharacterHandler;
    }

    public void Activate()
    {
        if (owner.getWeaponHittedCharacters.Count == 0)
            return;
        foreach (CharacterHandler character in owner.getWeaponHittedCharacters) {
            AffectEffect(character, me_talentsBuffer);
            AffectEffect(character, me_projectilesBurst);
            AffectEffect(character, me_combustion);
        }
    }
    private void AffectEffect(CharacterHandler character, Profile_ModifierEffect effect)
    {
        if (!character.getModifierHandler.HasTimedModifier(effect))
            return;
        // The stack argument is the target's current count for that effect, read just before the
        // call, e.g. 4 for a target holding 4 stacks.
        character.getModifierHandler.ApplyTimedModifier(effect, 0f, 0f, character.getModifierHandler.TimedModifierStacksCount(effect));
    }
}
