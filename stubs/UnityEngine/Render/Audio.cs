// Stand-in for Unity's audio and video: sources, clips, mixers and players keep their settings and play state; nothing is heard.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	/// <summary>
	/// Playback time comes from unscaled time scaled by pitch, so a source stops reporting play
	/// once its clip's length has passed.
	/// </summary>
	public enum AudioSpeakerMode { Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public static class AudioSettings
	{
		public static AudioSpeakerMode speakerMode { get; set; } = AudioSpeakerMode.Stereo;
	}

	public sealed class AudioClip : Object
	{
		public float length { get; private set; }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
			=> new AudioClip { name = name, length = (float)lengthSamples / frequency };
	}

	public class AudioSource : Behaviour
	{
		bool m_Playing, m_Paused;
		float m_Position, m_Mark;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public float spatialBlend { get; set; }
		public float spread { get; set; }
		public float dopplerLevel { get; set; } = 1f;
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; }
		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		float Position => m_Position + (m_Playing && !m_Paused ? (Time.unscaledTime - m_Mark) * pitch : 0f);
		float ClipLength => clip ? clip.length : 0f;
		public bool isPlaying => m_Playing && !m_Paused && isActiveAndEnabled && (loop || ClipLength <= 0f || Position < ClipLength);
		public float time => loop && ClipLength > 0f ? Position % ClipLength : Position;
		public void Play() { m_Playing = true; m_Paused = false; m_Position = 0f; m_Mark = Time.unscaledTime; }
		public void Stop() { m_Playing = m_Paused = false; m_Position = 0f; }
		public void Pause()
		{
			if (!m_Playing || m_Paused) return;
			m_Position = Position; m_Paused = true;
		}
		public void UnPause()
		{
			if (!m_Paused) return;
			m_Paused = false; m_Mark = Time.unscaledTime;
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		Dictionary<string, float> m_Floats = new();
		Dictionary<string, AudioMixerSnapshot> m_Snapshots = new();
		public AudioMixerSnapshot currentSnapshot { get; internal set; }
		/// <summary>
		/// Stores any name and returns true; Unity returns false for a parameter the mixer does not
		/// expose.
		/// </summary>
		public bool SetFloat(string name, float value) { m_Floats[name] = value; return true; }
		public bool GetFloat(string name, out float value) => m_Floats.TryGetValue(name, out value);
		/// <summary>
		/// Makes a snapshot for any unknown name, where Unity returns null.
		/// </summary>
		public AudioMixerSnapshot FindSnapshot(string name)
		{
			if (!m_Snapshots.TryGetValue(name, out var s)) m_Snapshots[name] = s = new AudioMixerSnapshot(this) { name = name };
			return s;
		}
	}

	public class AudioMixerGroup : Object { }

	public class AudioMixerSnapshot : Object
	{
		internal AudioMixerSnapshot(AudioMixer mixer) { audioMixer = mixer; }
		public AudioMixer audioMixer { get; }
		public float transitionTime { get; private set; }
		public void TransitionTo(float timeToReach) { transitionTime = timeToReach; audioMixer.currentSnapshot = this; }
	}
}

namespace UnityEngine.Video
{
	public class VideoPlayer : Behaviour
	{
		bool m_Playing;
		public bool isPlaying => m_Playing && isActiveAndEnabled;
		public void Play() => m_Playing = true;
		public void Stop() => m_Playing = false;
	}
}
