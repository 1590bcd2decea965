/*
 * Extension wrappers that let any MonoBehaviour send a hit to a character, or to any IHitable, by
 * forwarding to CombatHandler's static methods.
 */
using UnityEngine;

public static class ExtensionMethods
{
    public static void HitCharacter(this MonoBehaviour hitSource, CharacterHandler target, HitParameters hitParameters)
    {
        CombatHandler.HitCharacter(target, hitParameters);
    }

    public static void HitTarget(this MonoBehaviour hitSource, IHitable target, HitParameters hitParameters)
    {
        CombatHandler.HitTarget(target, hitParameters);
    }
}
