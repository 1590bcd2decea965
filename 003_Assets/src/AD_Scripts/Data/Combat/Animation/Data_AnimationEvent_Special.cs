/*
 * Abstract base for special event assets; each subclass applies its effect through Execute on the
 * casting character.
 */
using UnityEngine;
using Sirenix.OdinInspector;


public abstract partial class Data_AnimationEvent_Special : SerializedScriptableObject
{
    public abstract void Execute(CharacterHandler caster);

    protected void print(object value)
    {
        Debug.Log(value);
    }
}
