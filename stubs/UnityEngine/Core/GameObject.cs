// Stand-in for UnityEngine.GameObject, Component and Behaviour: hierarchy, activation, components, messages by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> comps = new();
		internal Transform tr;
		internal bool selfActive = true;
		internal SceneData sd;
		/// <summary>
		/// Any string is accepted as a tag here, while Unity throws when the tag is not defined in
		/// the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }

		internal GameObject(bool bare) { EngineLoop.objects.Add(this); }
		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(true) { _name = name; tr = new Transform { go = this }; comps.Add(tr); sd = SceneManager.current; }
		public GameObject(string name, params Type[] components) : this(name) { foreach (var t in components) AddComponent(t); }

		public Transform transform => tr;
		public GameObject gameObject => this;
		public Scene scene => new Scene(sd);
		public bool activeSelf => selfActive;
		public bool activeInHierarchy => selfActive && (tr.parent_ is null || tr.parent_.go.activeInHierarchy);
		internal bool live => sd != null && !destroyed && activeInHierarchy;
		public void SetActive(bool value)
		{
			if (selfActive == value) return;
			bool was = live; selfActive = value; EngineLoop.Settle(this, was);
		}
		public bool CompareTag(string t) => tag == t;

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type t)
		{
			if (typeof(Transform).IsAssignableFrom(t)) return tr.GetType() == t ? tr : tr.Replace(t);
			foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var q in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (q != null && !q.IsAbstract && q != typeof(Collider) && q != typeof(Collider2D) && q != typeof(Renderer) && GetComponent(q) is null) AddComponent(q);
			var c = (Component)Activator.CreateInstance(t, true);
			Serializer.Fill(c);
			c.go = this; comps.Add(c);
			if (live) EngineLoop.Wake(c);
			return c;
		}

		public T GetComponent<T>() { foreach (var c in comps) if (c is T t) return t; return default; }
		public Component GetComponent(Type type) { foreach (var c in comps) if (type.IsInstanceOfType(c)) return c; return null; }
		public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
		public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var l = new List<T>();
			if (includeInactive || activeInHierarchy) Collect(l, includeInactive);
			return l.ToArray();
		}
		void Collect<T>(List<T> l, bool inactive)
		{
			foreach (var c in comps) if (c is T t) l.Add(t);
			foreach (var ch in tr.children) if (inactive || ch.go.selfActive) ch.go.Collect(l, inactive);
		}
		public T GetComponentInParent<T>(bool includeInactive = false)
		{
			for (var t = tr; t is not null; t = t.parent_)
				if ((includeInactive || t.go.activeInHierarchy) && t.go.GetComponent<T>() is T c) return c;
			return default;
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool got = false;
			foreach (var c in comps.ToArray()) if (c is MonoBehaviour m && !m.destroyed) got |= Msg.Send(m, methodName, value);
			if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			// The options argument is ignored and each object is sent DontRequireReceiver, so
			// nothing is logged when no object in the tree has the method, whereas Unity logs an
			// error in that case under RequireReceiver.
			foreach (var g in GetComponentsInChildren<Transform>()) g.go.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
		}

		public static GameObject Find(string name)
		{
			var path = name.TrimStart('/').Split('/', 2);
			foreach (var g in EngineLoop.objects)
				if (g.live && g._name == path[0] && (path.Length == 1 || g.tr.parent_ is null))
				{
					var r = path.Length == 1 ? g : g.tr.Find(path[1])?.go;
					if (r && r.activeInHierarchy) return r;
				}
			return null;
		}
		public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
		/// <summary>
		/// A tag that is not defined just matches nothing and gives null or an empty array here,
		/// while Unity throws because the tag is not defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) => EngineLoop.objects.Where(g => g.live && g.tag == tag).ToArray();
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go.tr;
		public string tag { get => go.tag; set => go.tag = value; }
		public T GetComponent<T>() => go.GetComponent<T>();
		public Component GetComponent(Type type) => go.GetComponent(type);
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
		public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
		public bool CompareTag(string t) => go.tag == t;
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
		public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, null, options);
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;
		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (this is MonoBehaviour m && go.live) { if (value) EngineLoop.Enable(m); else EngineLoop.Disable(m); }
			}
		}
		public bool isActiveAndEnabled => _enabled && go.activeInHierarchy;
	}

	public class StreamingController : Behaviour
	{
		public float streamingMipmapBias { get; set; }
	}

	// Messages found by name on public and non-public instance methods (0 or 1 parameter), cached per type.
	static class Msg
	{
		internal const int Awake = 0, OnEnable = 1, Start = 2, FixedUpdate = 3, Update = 4, LateUpdate = 5, OnDisable = 6, OnDestroy = 7;
		static readonly string[] names = { "Awake", "OnEnable", "Start", "FixedUpdate", "Update", "LateUpdate", "OnDisable", "OnDestroy" };
		static readonly Dictionary<(Type, string), (MethodInfo m, Type p)[]> cache = new();
		static readonly Dictionary<Type, MethodInfo[]> life = new();

		static (MethodInfo m, Type p)[] Of(Type t, string name)
		{
			if (cache.TryGetValue((t, name), out var r)) return r;
			var l = new List<(MethodInfo, Type)>();
			for (var b = t; b != null && b != typeof(MonoBehaviour) && b != typeof(ScriptableObject) && b != typeof(object); b = b.BaseType)
				foreach (var m in b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters() is var ps && ps.Length <= 1) l.Add((m, ps.Length == 1 ? ps[0].ParameterType : null));
			return cache[(t, name)] = l.ToArray();
		}
		internal static MethodInfo Life(Type t, int k)
		{
			if (!life.TryGetValue(t, out var r)) life[t] = r = names.Select(n => Of(t, n).FirstOrDefault(x => x.p == null).m).ToArray();
			return r[k];
		}
		internal static object Call(object target, MethodInfo m, object[] args = null)
		{
			try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
			catch (Exception e) { Debug.LogException(e); return null; }
		}
		internal static object Call(object target, int k) => Life(target.GetType(), k) is MethodInfo m ? Call(target, m) : null;
		internal static object Run(object target, string name) => Pick(target, name, null, out var m, out var a) ? Call(target, m, a) : null;
		internal static bool Send(object target, string name, object arg)
		{
			if (!Pick(target, name, arg, out var m, out var a)) return false;
			Call(target, m, a); return true;
		}
		internal static bool Pick(object target, string name, object arg, out MethodInfo m, out object[] args)
		{
			var ms = Of(target.GetType(), name);
			var h = arg != null ? ms.FirstOrDefault(x => x.p != null && x.p.IsInstanceOfType(arg)) : default;
			if (h.m == null) h = ms.FirstOrDefault(x => x.p == null);
			if (h.m == null) h = ms.FirstOrDefault(x => x.p != null && !x.p.IsValueType);
			m = h.m; args = h.p == null ? null : new[] { arg };
			return m != null;
		}
	}
}
