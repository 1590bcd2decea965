// Stand-in for Unity's Animator: parameters and per-layer states (with timed cross-fades) are kept and advance each frame; there are no clips.
// What a controller asset holds of its states is set from the host side: a layer's default state and the length of a state played once.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }
	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

	public class AnimationClip : Object
	{
		public float length { get; set; } = 1f;
	}

	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public class AnimatorControllerParameter
	{
		public string name { get; internal set; }
		public AnimatorControllerParameterType type { get; internal set; }
		public int nameHash => Animator.StringToHash(name);
	}

	public struct AnimatorStateInfo
	{
		public int shortNameHash { get; internal set; }
		public int fullPathHash { get; internal set; }
		public float normalizedTime { get; internal set; }
		public float length { get; internal set; }
		public bool IsName(string name) { var h = Animator.StringToHash(name); return h != 0 && (h == shortNameHash || h == fullPathHash); }
	}

	public struct AnimatorTransitionInfo
	{
		public float duration { get; internal set; }
		public float normalizedTime { get; internal set; }
	}

	public struct AnimatorClipInfo
	{
		public AnimationClip clip { get; internal set; }
		public float weight { get; internal set; }
	}

	public class Animator : Behaviour
	{
		struct Layer { public string state, next; public float time, nextTime, fade, fadeLeft; }
		static readonly Dictionary<string, AnimationClip> stateClips = new();
		Dictionary<int, Layer> m_Layers = new();
		Dictionary<string, object> m_Params = new();
		Dictionary<string, AnimationClip> m_Once = new();
		Dictionary<int, string> m_Defaults = new();
		List<(StateMachineBehaviour behaviour, string state)> m_Behaviours = new();
		RuntimeAnimatorController m_Controller;

		public float speed { get; set; } = 1f;
		public bool applyRootMotion { get; set; }
		public bool keepAnimatorControllerStateOnDisable { get; set; }
		public AnimatorUpdateMode updateMode { get; set; }
		public RuntimeAnimatorController runtimeAnimatorController { get => m_Controller; set { m_Controller = value; m_Layers.Clear(); } }

		public static int StringToHash(string name) => string.IsNullOrEmpty(name) ? 0 : Shader.PropertyToID(name);

		// Host side, as the controller asset holds them: the layer's default state, and the clip length of each state played once,
		// after which the layer returns to its default state (an exit-time transition).
		public void HostSetStates(int layer, string defaultState, params (string state, float length)[] playedOnce)
		{
			m_Defaults[layer] = defaultState;
			foreach (var (state, length) in playedOnce) m_Once[state] = new AnimationClip { name = state, length = length };
		}

		public void AddBehaviour(StateMachineBehaviour behaviour, string stateName = null) => m_Behaviours.Add((behaviour, stateName));

		/// <summary>
		/// A trigger is stored as a bool, so it is listed as Bool here, whereas Unity lists it as
		/// Trigger.
		/// </summary>
		public AnimatorControllerParameter[] parameters => m_Params.Select(p => new AnimatorControllerParameter
		{
			name = p.Key,
			type = p.Value is float ? AnimatorControllerParameterType.Float : p.Value is int ? AnimatorControllerParameterType.Int : AnimatorControllerParameterType.Bool
		}).ToArray();
		T Get<T>(string name) => m_Params.TryGetValue(name, out var v) && v is T t ? t : default;
		/// <summary>
		/// Any name creates a parameter here, whereas Unity only sets parameters its controller
		/// defines and warns on other names.
		/// </summary>
		public void SetFloat(string name, float value) => m_Params[name] = value;
		public void SetFloat(string name, float value, float dampTime, float deltaTime)
		{
			var cur = GetFloat(name);
			SetFloat(name, dampTime > 0f ? cur + (value - cur) * Mathf.Min(1f, deltaTime / dampTime) : value);
		}
		public float GetFloat(string name) => Get<float>(name);
		public void SetInteger(string name, int value) => m_Params[name] = value;
		public int GetInteger(string name) => Get<int>(name);
		public void SetBool(string name, bool value) => m_Params[name] = value;
		public bool GetBool(string name) => Get<bool>(name);
		/// <summary>
		/// No transition reads parameters here, so a trigger stays set until ResetTrigger, whereas
		/// Unity clears a trigger when a transition consumes it.
		/// </summary>
		public void SetTrigger(string name) => m_Params[name] = true;
		public void ResetTrigger(string name) => m_Params[name] = false;

		AnimationClip ClipOf(string state)
		{
			if (m_Once.TryGetValue(state, out var once)) return once;
			var clip = m_Controller ? m_Controller.animationClips.FirstOrDefault(c => c && c.name == state) : null;
			if (clip) return clip;
			if (!stateClips.TryGetValue(state, out clip)) stateClips[state] = clip = new AnimationClip { name = state };
			return clip;
		}
		AnimatorStateInfo Info(string state, float time, int layer)
		{
			if (state == null) return default;
			var length = ClipOf(state).length;
			return new AnimatorStateInfo
			{
				shortNameHash = StringToHash(state),
				fullPathHash = StringToHash((layer == 0 ? "Base Layer." : "Layer " + layer + ".") + state),
				length = speed > 0f ? length / speed : length, // the state's duration at the animator's speed
				normalizedTime = length > 0f ? time / length : 0f
			};
		}
		void Notify(string state, float time, int layer, bool enter)
		{
			var info = Info(state, time, layer);
			foreach (var (b, s) in m_Behaviours.ToArray())
				if (s == null || s == state)
					if (enter) b.OnStateEnter(this, info, layer); else b.OnStateExit(this, info, layer);
		}

		void Go(string state, int layer, float time, float fade)
		{
			// A layer of -1 always means layer 0 here, whereas Unity plays the state on the first
			// layer that has it.
			if (layer < 0) layer = 0;
			m_Layers.TryGetValue(layer, out var l);
			if (float.IsNegativeInfinity(time))
			{
				if ((l.next ?? l.state) == state) return;
				time = 0f;
			}
			if (l.next != null && l.next != state) Notify(l.next, l.nextTime, layer, false);
			if (fade > 0f && l.state != null && l.state != state)
			{
				bool entering = l.next != state;
				m_Layers[layer] = new Layer { state = l.state, time = l.time, next = state, nextTime = time, fade = fade, fadeLeft = fade };
				if (entering) Notify(state, time, layer, true);
				return;
			}
			if (l.state != null) Notify(l.state, l.time, layer, false);
			m_Layers[layer] = new Layer { state = state, time = time };
			Notify(state, time, layer, true);
		}
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
			=> Go(stateName, layer, float.IsNegativeInfinity(normalizedTime) ? normalizedTime : normalizedTime * ClipOf(stateName).length, 0f);
		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
		{
			m_Layers.TryGetValue(layer < 0 ? 0 : layer, out var l);
			var from = l.state != null ? ClipOf(l.state).length : 0f;
			Go(stateName, layer, float.IsNegativeInfinity(normalizedTimeOffset) ? normalizedTimeOffset : normalizedTimeOffset * ClipOf(stateName).length, normalizedTransitionDuration * from);
		}
		public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = float.NegativeInfinity)
			=> Go(stateName, layer, fixedTimeOffset, fixedTransitionDuration);
		public void StopPlayback() { }
		/// <summary>
		/// With no controller, or one that lists no clips, every state ID counts as present here,
		/// whereas Unity answers from the controller's states.
		/// </summary>
		public bool HasState(int layerIndex, int stateID)
			=> !m_Controller || m_Controller.animationClips.Length == 0 || m_Controller.animationClips.Any(c => c && StringToHash(c.name) == stateID)
				|| m_Layers.Values.Any(l => StringToHash(l.state) == stateID || StringToHash(l.next) == stateID);

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { m_Layers.TryGetValue(layerIndex, out var l); return Info(l.state, l.time, layerIndex); }
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { m_Layers.TryGetValue(layerIndex, out var l); return Info(l.next, l.nextTime, layerIndex); }
		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex)
		{
			m_Layers.TryGetValue(layerIndex, out var l);
			return l.next == null ? default : new AnimatorTransitionInfo { duration = l.fade, normalizedTime = 1f - l.fadeLeft / l.fade };
		}
		/// <summary>
		/// The weight is always 1 here, even mid-fade, whereas Unity splits the weight between the
		/// two states during a transition.
		/// </summary>
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
			=> m_Layers.TryGetValue(layerIndex, out var l) && l.state != null ? new[] { new AnimatorClipInfo { clip = ClipOf(l.state), weight = 1f } } : new AnimatorClipInfo[0];
		public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex)
			=> m_Layers.TryGetValue(layerIndex, out var l) && l.next != null ? new[] { new AnimatorClipInfo { clip = ClipOf(l.next), weight = 1f } } : new AnimatorClipInfo[0];

		public void Update(float deltaTime)
		{
			var d = deltaTime * speed;
			foreach (var key in m_Layers.Keys.ToArray())
			{
				var l = m_Layers[key];
				l.time += d;
				if (l.next != null)
				{
					l.nextTime += d;
					l.fadeLeft -= Mathf.Abs(d);
					if (l.fadeLeft <= 0f)
					{
						var (old, oldTime) = (l.state, l.time);
						l = new Layer { state = l.next, time = l.nextTime };
						m_Layers[key] = l;
						Notify(old, oldTime, key, false);
						continue;
					}
				}
				m_Layers[key] = l;
				if (l.next == null && l.state != null && m_Once.TryGetValue(l.state, out var once) && l.time >= once.length && m_Defaults.TryGetValue(key, out var home) && home != l.state)
					Go(home, key, 0f, 0f);
			}
		}

		internal static void HostStep()
		{
			// AnimatePhysics animators also step each frame with Time.deltaTime here, whereas
			// Unity steps them with the physics loop.
			foreach (var a in EngineLoop.SceneComponents<Animator>().ToArray())
				if (a && a.isActiveAndEnabled)
					a.Update(a.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
		}
	}
}
