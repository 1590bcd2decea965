// Stand-in for Unity's post-processing stack v2: profiles keep their effect settings and parameter overrides; nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
	/// <summary>
	/// Profiles hold a list of effect settings, found by type and added with a name and enabled
	/// flag set, while each parameter stores its value and override flag.
	/// </summary>
	public abstract class ParameterOverride
	{
		public bool overrideState;
	}

	[Serializable]
	public class ParameterOverride<T> : ParameterOverride
	{
		public T value;
		public ParameterOverride() { }
		public ParameterOverride(T value, bool overrideState = false) { this.value = value; this.overrideState = overrideState; }
		public static implicit operator T(ParameterOverride<T> prop) => prop.value;
	}

	[Serializable] public sealed class FloatParameter : ParameterOverride<float> { }
	[Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
	[Serializable] public sealed class Vector4Parameter : ParameterOverride<Vector4> { }

	public class PostProcessEffectSettings : ScriptableObject
	{
		public bool active = true;
		public BoolParameter enabled = new BoolParameter { overrideState = true, value = false };
	}

	public sealed class AmbientOcclusion : PostProcessEffectSettings { public FloatParameter intensity = new FloatParameter { value = 0f }; }
	public sealed class AutoExposure : PostProcessEffectSettings { }
	public sealed class Bloom : PostProcessEffectSettings { public FloatParameter threshold = new FloatParameter { value = 1f }; }
	public sealed class ChromaticAberration : PostProcessEffectSettings { }
	public sealed class ColorGrading : PostProcessEffectSettings
	{
		public Vector4Parameter gamma = new Vector4Parameter { value = new Vector4(1f, 1f, 1f, 0f) };
		public Vector4Parameter gain = new Vector4Parameter { value = new Vector4(1f, 1f, 1f, 0f) };
		public FloatParameter contrast = new FloatParameter(), saturation = new FloatParameter(), temperature = new FloatParameter();
	}
	public sealed class DepthOfField : PostProcessEffectSettings { }
	public sealed class MotionBlur : PostProcessEffectSettings { public FloatParameter shutterAngle = new FloatParameter { value = 270f }; }
	public sealed class ScreenSpaceReflections : PostProcessEffectSettings { }
	public sealed class Vignette : PostProcessEffectSettings { }

	public sealed class PostProcessProfile : ScriptableObject
	{
		public List<PostProcessEffectSettings> settings = new();
		public T GetSetting<T>() where T : PostProcessEffectSettings => settings.Find(s => s is T) as T;
		public T AddSettings<T>() where T : PostProcessEffectSettings, new()
		{
			var effect = ScriptableObject.CreateInstance<T>();
			effect.name = typeof(T).Name;
			effect.enabled.value = true;
			settings.Add(effect);
			return effect;
		}
	}

	public sealed class PostProcessLayer : MonoBehaviour
	{
		public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }
		public Antialiasing antialiasingMode = Antialiasing.None;
	}
}
