// Stand-in for UnityEngine.Input and KeyCode, read from HostInput: buttons, axes and keys the host sets, snapshotted each frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, AltGr = 313,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
	}

	public static class HostInput
	{
		static readonly HashSet<string> held = new(), cur = new(), prev = new();
		static readonly HashSet<KeyCode> keys = new(), keysCur = new(), keysPrev = new();
		static readonly Dictionary<string, float> axes = new(), axesCur = new();
		public static Vector3 mousePosition { get; set; }

		public static void SetButton(string name, bool held) { if (held) HostInput.held.Add(name); else HostInput.held.Remove(name); }
		public static void SetAxis(string name, float value) => axes[name] = value;
		public static void SetKey(KeyCode key, bool held) { if (held) keys.Add(key); else keys.Remove(key); }
		public static void ClearAll()
		{
			held.Clear(); cur.Clear(); prev.Clear(); keys.Clear(); keysCur.Clear(); keysPrev.Clear(); axes.Clear(); axesCur.Clear();
			mousePosition = Vector3.zero;
		}
		internal static void BeginFrame()
		{
			prev.Clear(); prev.UnionWith(cur); cur.Clear(); cur.UnionWith(held);
			keysPrev.Clear(); keysPrev.UnionWith(keysCur); keysCur.Clear(); keysCur.UnionWith(keys);
			axesCur.Clear(); foreach (var a in axes) axesCur[a.Key] = a.Value;
		}

		public static bool GetButton(string name) => cur.Contains(name);
		public static bool GetButtonDown(string name) => cur.Contains(name) && !prev.Contains(name);
		public static bool GetButtonUp(string name) => !cur.Contains(name) && prev.Contains(name);
		public static float GetAxis(string name) => axesCur.TryGetValue(name, out var v) ? v : 0f;
		public static bool GetKey(KeyCode key) => keysCur.Contains(key);
		public static bool GetKeyDown(KeyCode key) => keysCur.Contains(key) && !keysPrev.Contains(key);
		public static bool GetKeyUp(KeyCode key) => !keysCur.Contains(key) && keysPrev.Contains(key);
		public static bool anyButton => cur.Count > 0 || keysCur.Count > 0;
		public static bool anyButtonDown => cur.Any(b => !prev.Contains(b)) || keysCur.Any(k => !keysPrev.Contains(k));
	}

	public static class Input
	{
		public static bool anyKeyDown => HostInput.anyButtonDown;
		public static Vector3 mousePosition => HostInput.mousePosition;
		/// <summary>
		/// Returns the value the host set, with no sensitivity, gravity or smoothing, and gives 0
		/// for an axis never set, while Unity throws for an axis that is not set up in its Input
		/// Manager.
		/// </summary>
		public static float GetAxis(string axisName) => HostInput.GetAxis(axisName);
		public static bool GetKey(KeyCode key) => HostInput.GetKey(key);
		public static bool GetKeyDown(KeyCode key) => HostInput.GetKeyDown(key);
		public static bool GetMouseButton(int button) => HostInput.GetKey(KeyCode.Mouse0 + button);
	}
}
