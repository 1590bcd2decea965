/*
 * Pairs an enum key with an untyped object value as one argument entry.
 */
using UnityEngine;

public struct HitParametersConstructorArg
{
    public HitParametersConstructorEnum key;

    public object value;

    public HitParametersConstructorArg(HitParametersConstructorEnum key, object value)
    {
        this.key = key;
        this.value = value;
    }
}
