// Stand-in for UnityEngine.AnimationCurve and Keyframe: a curve of keys evaluated by cubic Hermite interpolation.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] k;
		public AnimationCurve(params Keyframe[] keys) => this.keys = keys;
		public Keyframe[] keys
		{
			get => (Keyframe[])k.Clone();
			set { k = (Keyframe[])(value ?? new Keyframe[0]).Clone(); Array.Sort(k, (p, q) => p.time.CompareTo(q.time)); }
		}
		public int length => k.Length;

		// Clamped outside the keys; a segment with an infinite tangent holds its first value (a step).
		public float Evaluate(float t)
		{
			if (k.Length == 0) return 0f;
			// Unity's wrap modes can loop or ping-pong outside the keys; this stub always clamps.
			if (t <= k[0].time) return k[0].value;
			int i = 1;
			while (i < k.Length && k[i].time < t) i++;
			if (i == k.Length) return k[i - 1].value;
			Keyframe a = k[i - 1], b = k[i];
			float dt = b.time - a.time;
			if (dt <= 0f) return b.value;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
				+ (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
		}
	}
}
