// Stand-in for EZ Camera Shake as the game modified it (CameraShaker with nested ShakeParameters): shakes kept in a list and faded in Update; the summed offset is readable, nothing is moved or drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EZCameraShake;

public class CameraShakeInstance
{
    public float Magnitude, Roughness;
    public Vector3 PositionInfluence, RotationInfluence, WorldCenter;
    float fadeIn, fadeOut, fade, tick = UnityEngine.Random.Range(-100f, 100f);
    bool sustain, once = true;

    public CameraShakeInstance(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
    {
        Magnitude = magnitude; Roughness = roughness; fadeIn = fadeInTime; fadeOut = fadeOutTime;
        sustain = fadeInTime > 0;
        fade = sustain ? 0 : 1;
    }

    public bool IsShaking => sustain || fade > 0;

    public void StartFadeIn(float fadeInTime)
    {
        sustain = true; once = false; fadeIn = fadeInTime; fadeOut = 0;
        if (fadeInTime <= 0) fade = 1;
    }

    public void StartFadeOut(float fadeOutTime)
    {
        sustain = false; fadeIn = 0; fadeOut = fadeOutTime;
        if (fadeOutTime <= 0) fade = 0;
    }

    internal Vector3 UpdateShake(float dt)
    {
        if (sustain && fadeIn > 0)
        {
            if (fade < 1) fade = Mathf.Min(1, fade + dt / fadeIn);
            else if (once) sustain = false;
        }
        if (!sustain) fade = fadeOut > 0 ? Mathf.Max(0, fade - dt / fadeOut) : 0;
        tick += dt * Roughness * (sustain ? 1 : fade);
        float m = Magnitude * fade;
        return new Vector3((Mathf.PerlinNoise(tick, 0) - 0.5f) * m, (Mathf.PerlinNoise(0, tick) - 0.5f) * m, (Mathf.PerlinNoise(tick, tick) - 0.5f) * m);
    }
}

public class CameraShaker : MonoBehaviour
{
    public static CameraShaker Instance;
    // Host side: the game's presets (GlobalParameters.CameraShakeParameters.ShakePreset) live in the game assembly, which this one cannot see.
    public static Func<Enum, ShakeParameters> PresetLookup;

    [Serializable]
    public class ShakeParameters
    {
        public float magnitude, roughness, fadeInTime, fadeOutTime;
        public ShakeParameters(float strength, float roughness, float fadeInTime, float fadeOutTime)
        {
            magnitude = strength; this.roughness = roughness; this.fadeInTime = fadeInTime; this.fadeOutTime = fadeOutTime;
        }
        public ShakeParameters(float amplitude, float frequency) : this(amplitude, frequency, 0f, 0f) { }
    }

    public Vector3 DefaultPosInfluence = new Vector3(0.15f, 0.15f, 0.15f), DefaultRotInfluence = new Vector3(1, 1, 1);
    public List<CameraShakeInstance> ShakeInstances = new List<CameraShakeInstance>();
    public Vector3 PositionOffset { get; private set; }
    public Vector3 RotationOffset { get; private set; }

    void Awake() => Instance = this;

    public CameraShakeInstance ShakeOnce(ShakeParameters p, Vector3 _worldCenter, bool isLocalPreset = false, Enum preset = null)
    {
        if (preset != null && Convert.ToInt32(preset) != 0 && PresetLookup?.Invoke(preset) is ShakeParameters g) p = g;
        if (p == null) return null;
        return Add(new CameraShakeInstance(p.magnitude, p.roughness, p.fadeInTime, p.fadeOutTime), DefaultPosInfluence, DefaultRotInfluence, _worldCenter);
    }

    public CameraShakeInstance ShakeOnce(Enum preset, Vector3 _worldCenter) => ShakeOnce(PresetLookup?.Invoke(preset), _worldCenter);

    public CameraShakeInstance StartShake(float magnitude, float roughness, float fadeInTime, Vector3 posInfluence, Vector3 rotInfluence)
    {
        var s = new CameraShakeInstance(magnitude, roughness, 0f, 0f);
        s.StartFadeIn(fadeInTime);
        return Add(s, posInfluence, rotInfluence, transform.position);
    }

    CameraShakeInstance Add(CameraShakeInstance s, Vector3 pos, Vector3 rot, Vector3 center)
    {
        s.PositionInfluence = pos; s.RotationInfluence = rot; s.WorldCenter = center;
        ShakeInstances.Add(s);
        return s;
    }

    void Update()
    {
        Vector3 pos = Vector3.zero, rot = Vector3.zero;
        for (int i = ShakeInstances.Count - 1; i >= 0; i--)
        {
            var s = ShakeInstances[i];
            if (!s.IsShaking) { ShakeInstances.RemoveAt(i); continue; }
            Vector3 a = s.UpdateShake(Time.deltaTime);
            pos += new Vector3(a.x * s.PositionInfluence.x, a.y * s.PositionInfluence.y, a.z * s.PositionInfluence.z);
            rot += new Vector3(a.x * s.RotationInfluence.x, a.y * s.RotationInfluence.y, a.z * s.RotationInfluence.z);
        }
        // The summed offsets are only stored in these properties. The real EZ Camera Shake
        // CameraShaker adds them to its transform's local position and local Euler angles on each
        // Update.
        PositionOffset = pos; RotationOffset = rot;
    }
}
