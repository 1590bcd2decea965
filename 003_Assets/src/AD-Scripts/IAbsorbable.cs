/*
 * Contract for objects the player can absorb: their transform, reach, lock direction, priority,
 * marker setup and enabled or protected state, plus callbacks for absorbs and targeting.
 */
using UnityEngine;

public interface IAbsorbable
{
	Transform GetAbsorbableTransform { get; }
	GameObject OnAbsorbableTargetableGraphic { get; }
	float GetAbsorbableRadius { get; }
	AbsorbableLockedDirection GetAbsorbableLockedDirection { get; }
	float GetAbsorbableLockedAngle { get; }
	int GetAbsorbablePriority { get; }
	float AbsorbableEmissionMultiplier { get; set; }
	Vector3 GetAbsorbableMarkerOffset { get; }
	MarkerType GetMarkerType { get; }
	bool IsAbsorbEnabled { get; }
	bool IsAbsorbProtected { get; }

	void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint);
	void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint);
	void OnAbsorbTargeted(bool isTargeted);
}

public enum AbsorbableLockedDirection { None, Up, Down, Left, Right }

/// <summary>
/// Default and Invisible are aliases equal to Graphical and None.
/// </summary>
public enum MarkerType { None, Graphical, OppositeDirection, Default = Graphical, Invisible = None }
