/*
 * Shared delegate types for callbacks that take one bool, number, string, vector or character.
 */
using UnityEngine;

public delegate void Delegate_Bool(bool value);
public delegate void Delegate_Int(int value);
public delegate void Delegate_Float(float value);
public delegate void Delegate_String(string value);
public delegate void Delegate_Vector3(Vector3 value);
public delegate void Delegate_Character(CharacterHandler character);
