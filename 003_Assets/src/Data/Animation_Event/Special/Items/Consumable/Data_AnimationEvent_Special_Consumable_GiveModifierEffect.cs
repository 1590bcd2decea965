/*
 * Animation-event asset that applies each configured modifier effect to the caster as a timed
 * modifier.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Items/Consumable/Give Modifier Effect")]
public class Data_AnimationEvent_Special_Consumable_GiveModifierEffect : Data_AnimationEvent_Special
{
    #region Methods
    public override void Execute(CharacterHandler caster)
    {
        // Each key is applied once, with its float value passed as the second argument; an empty
        // dictionary does nothing.
        foreach (KeyValuePair<Profile_ModifierEffect, float> item in modifierEffects)
        {
            caster.getModifierHandler.ApplyTimedModifier(item.Key, item.Value);
        }
    }
    #endregion

    #region Properties
    [SerializeField] Dictionary<Profile_ModifierEffect, float> modifierEffects = new Dictionary<Profile_ModifierEffect, float>();
    #endregion
}
