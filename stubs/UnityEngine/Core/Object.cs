// Stand-in for UnityEngine.Object and ScriptableObject: fake null, deferred destroy, Instantiate as a deep clone, find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public class Object
	{
		internal static int lastId;
		internal int id = ++lastId;
		internal bool destroyed;
		internal string _name = "";
		public HideFlags hideFlags { get; set; }
		public string name
		{
			get => this is Component c ? c.go._name : _name;
			set { if (this is Component c) c.go._name = value; else _name = value; }
		}
		public int GetInstanceID() => id;
		public override string ToString() => this ? name + " (" + GetType().FullName + ")" : "null";

		public static implicit operator bool(Object o) => o is not null && !o.destroyed;
		public static bool operator ==(Object a, Object b) => a is null ? !b : b is null ? !a : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);

		public static void Destroy(Object obj, float t = 0f) { if (obj) EngineLoop.destroys.Add((obj, Time.time + t)); }
		public static void DestroyImmediate(Object obj) { if (obj) EngineLoop.Kill(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			var g = target as GameObject ?? (target as Component)?.go;
			if (g) SceneManagement.SceneManager.MoveGameObjectToScene(g.tr.root.go, new SceneManagement.Scene(SceneManagement.SceneManager.ddol));
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, default, default);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, default, default);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, true, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, true, position, rotation);

		public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object => Find(typeof(T), includeInactive).Cast<T>().ToArray();
		public static T FindObjectOfType<T>(bool includeInactive = false) where T : Object => (T)Find(typeof(T), includeInactive).FirstOrDefault();
		public static Object[] FindObjectsOfType(Type type, bool includeInactive = false) => Find(type, includeInactive).ToArray();
		public static Object FindObjectOfType(Type type, bool includeInactive = false) => Find(type, includeInactive).FirstOrDefault();

		internal static IEnumerable<Object> Find(Type t, bool inactive, bool all = false)
		{
			foreach (var g in EngineLoop.objects.ToArray())
			{
				if (g.destroyed || !all && (g.sd == null || !inactive && !g.activeInHierarchy)) continue;
				if (t.IsInstanceOfType(g)) yield return g;
				foreach (var c in g.comps.ToArray()) if (t.IsInstanceOfType(c)) yield return c;
			}
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type)
		{
			// A type without a parameterless constructor is made as Unity's native side makes it: no constructor runs.
			var s = (ScriptableObject)(type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
				? Activator.CreateInstance(type, true) : Bare(type));
			Serializer.Fill(s);
			Msg.Run(s, "Awake"); Msg.Run(s, "OnEnable");
			return s;
		}
		static ScriptableObject Bare(Type type)
		{
			var s = (ScriptableObject)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			s.id = ++lastId; s._name = "";
			return s;
		}
	}

	// The serializer's part when an object is created: serialized fields of serializable types are never null.
	static class Serializer
	{
		internal static void Fill(object o, int depth = 0)
		{
			if (depth > 7) return;
			for (var b = o.GetType(); b != null && b.Assembly != typeof(Object).Assembly; b = b.BaseType)
				foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.GetValue(o) != null) continue;
					var v = New(f.FieldType, depth);
					if (v != null) f.SetValue(o, v);
				}
		}

		static object New(Type t, int depth)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType()) ? Array.CreateInstance(t.GetElementType(), 0) : null;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]) ? Activator.CreateInstance(t) : null;
			if (t.IsValueType || t.IsAbstract || t.IsInterface || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || !t.IsDefined(typeof(SerializableAttribute), false) || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null) return null;
			var v = Activator.CreateInstance(t, true);
			Fill(v, depth + 1);
			return v;
		}

		static bool Serializable(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsDefined(typeof(SerializableAttribute), false);
	}

	// Instantiate: fields copied; arrays, List<>, Dictionary<,> and [Serializable] classes copied; references into the clone re-pointed.
	static class Cloner
	{
		static readonly MethodInfo mwc = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		static readonly HashSet<Type> core = new() { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject) };
		static readonly Dictionary<Type, FieldInfo[]> fields = new();
		static readonly Dictionary<Type, bool> pure = new();

		internal static Object Clone(Object o, Transform parent, bool world, Vector3 pos, Quaternion rot)
		{
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var src = o as GameObject ?? (o as Component)?.go;
			if (src is null)
			{
				var a = Copy(o); map[o] = a; Fix(a, map); a._name = o._name + "(Clone)";
				if (a is ScriptableObject) { Msg.Run(a, "Awake"); Msg.Run(a, "OnEnable"); }
				return a;
			}
			var root = Tree(src, map);
			foreach (var v in map.Values.ToArray()) if (v is Component c) Fix(c, map);
			root._name = src._name + "(Clone)";
			var t = root.tr;
			if (parent) t.Link(parent);
			if (world) { t.position = pos; t.rotation = rot; }
			else if (!parent) { t.localPosition = src.tr.position; t.localRotation = src.tr.rotation; }
			EngineLoop.Place(root, parent ? parent.go.sd : SceneManagement.SceneManager.current);
			return (Object)map[o];
		}

		static GameObject Tree(GameObject s, Dictionary<object, object> map)
		{
			var g = new GameObject(true) { _name = s._name, tag = s.tag, layer = s.layer, selfActive = s.selfActive, hideFlags = s.hideFlags };
			map[s] = g;
			foreach (var c in s.comps)
			{
				var k = (Component)Copy(c); k.go = g; g.comps.Add(k); map[c] = k;
				if (k is Transform t) { g.tr = t; t.parent_ = null; t.children = new List<Transform>(); }
			}
			foreach (var ch in s.tr.children) { var cg = Tree(ch.go, map); cg.tr.parent_ = g.tr; g.tr.children.Add(cg.tr); }
			return g;
		}

		static Object Copy(Object o)
		{
			// MemberwiseClone copies every field, private and non-serialized ones included, and no
			// constructor runs; Unity's Instantiate copies only serialized fields and gives the
			// rest the values from the constructor and field initializers.
			var c = (Object)mwc.Invoke(o, null);
			c.id = ++Object.lastId; c.destroyed = false;
			if (c is MonoBehaviour m) m.awake = m.started = m.onEnabled = false;
			return c;
		}

		static void Fix(object o, Dictionary<object, object> map)
		{
			foreach (var f in Fields(o.GetType()))
				f.SetValue(o, typeof(Delegate).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(Coroutine) ? null : Value(f.GetValue(o), map));
		}

		static object Value(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			if (map.TryGetValue(v, out var m)) return m;
			var t = v.GetType();
			if (v is Object || v is Delegate || Pure(t)) return v;
			if (v is Array a)
			{
				var n = (Array)a.Clone(); map[v] = n;
				if (!Pure(t.GetElementType())) for (int i = 0; i < n.Length; i++) n.SetValue(Value(a.GetValue(i), map), i);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var l = (IList)Activator.CreateInstance(t); map[v] = l;
				foreach (var x in (IList)v) l.Add(Value(x, map));
				return l;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				var d = (IDictionary)Activator.CreateInstance(t); map[v] = d;
				foreach (DictionaryEntry e in (IDictionary)v) d[Value(e.Key, map)] = Value(e.Value, map);
				return d;
			}
			if (t.IsValueType) { Fix(v, map); return v; }
			// An instance of a class without [Serializable] is shared by the original and the
			// clone; in Unity such a field is not serialized, so the clone gets its own value from
			// the field initializer instead.
			if (!t.IsDefined(typeof(SerializableAttribute), false)) return v;
			var c = mwc.Invoke(v, null); map[v] = c; Fix(c, map);
			return c;
		}

		static FieldInfo[] Fields(Type t)
		{
			if (fields.TryGetValue(t, out var r)) return r;
			var l = new List<FieldInfo>();
			for (var b = t; b != null && !core.Contains(b) && b != typeof(object); b = b.BaseType)
				foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!Pure(f.FieldType)) l.Add(f);
			return fields[t] = l.ToArray();
		}

		static bool Pure(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
			if (!t.IsValueType) return false;
			if (pure.TryGetValue(t, out var p)) return p;
			pure[t] = true;
			return pure[t] = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).All(f => Pure(f.FieldType));
		}
	}
}
