// Stand-in for Unity's platform services: Application, PlayerPrefs (a file under persistentDataPath), Resources (host-registered), JsonUtility, Screen, Display, Cursor, SystemInfo, QualitySettings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
	public static class Application
	{
		public static string productName { get; set; } = "GRIME";
		public static string version { get; set; } = "1.0";
		/// <summary>
		/// The folder comes from the UNITY_PERSISTENT_DATA_PATH environment variable, or else a
		/// folder under the user profile named after productName, and is created on each read;
		/// Unity derives it from the platform, company and product name.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				var p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
					?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "unity-standin", productName);
				Directory.CreateDirectory(p);
				return p;
			}
		}
		public static string dataPath => Path.Combine(persistentDataPath, "Data");
		/// <summary>
		/// isEditor is always false and isPlaying always true here, whereas Unity reports the
		/// actual run context.
		/// </summary>
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static bool isFocused { get; internal set; } = true;
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;
		public static readonly List<string> openedURLs = new();
		/// <summary>
		/// Only records the URL in openedURLs; Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url) => openedURLs.Add(url);
		public static void Quit() => EngineLoop.quitAtFrameEnd = true;
	}

	public static class PlayerPrefs
	{
		internal static Dictionary<string, string> prefs;
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
		static Dictionary<string, string> D => prefs ??= File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new();
		static string Get(string key, char kind) => D.TryGetValue(key, out var v) && v[0] == kind ? v.Substring(2) : null;
		public static int GetInt(string key, int defaultValue = 0) => Get(key, 'i') is string s ? int.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => Get(key, 'f') is string s ? float.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
		public static void SetInt(string key, int value) => D[key] = "i:" + value.ToString(CultureInfo.InvariantCulture);
		public static void SetFloat(string key, float value) => D[key] = "f:" + value.ToString("R", CultureInfo.InvariantCulture);
		public static void SetString(string key, string value) => D[key] = "s:" + value;
		public static bool HasKey(string key) => D.ContainsKey(key);
		public static void DeleteKey(string key) => D.Remove(key);
		public static void DeleteAll() => D.Clear();
		public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(D));
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, Object> assets = new();
		public static void Register(string path, Object asset) => assets[path] = asset;
		/// <summary>
		/// Finds only what the host passed to Register, by exact path; Unity loads from the
		/// project's Resources folders.
		/// </summary>
		public static Object Load(string path) => assets.TryGetValue(path, out var a) && a ? a : null;
		public static T Load<T>(string path) where T : Object => Load(path) as T;
		public static T[] LoadAll<T>(string path) where T : Object =>
			assets.Where(kv => kv.Key == path || kv.Key.StartsWith(path.TrimEnd('/') + "/")).Select(kv => kv.Value as T).Where(a => a).ToArray();
		public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Find(typeof(T), true, true).Concat(assets.Values).OfType<T>().Where(a => a).Distinct().ToArray();
		/// <summary>
		/// Frees nothing and returns an already finished operation, unlike Unity, which unloads
		/// unreferenced assets.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
	}

	// Unity's JsonUtility rules: public or [SerializeField] fields; [Serializable] classes, structs, arrays and List<>; enums as numbers.
	public static class JsonUtility
	{
		public static string ToJson(object obj, bool prettyPrint = false) =>
			obj == null ? "" : Write(obj, obj.GetType(), 0).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
		/// <summary>
		/// For a type deriving from UnityEngine.Object this gives null, since Read hands back the
		/// null current value; Unity throws for such types.
		/// </summary>
		public static T FromJson<T>(string json) => (T)Read(JsonNode.Parse(json), typeof(T), null);
		public static void FromJsonOverwrite(string json, object objectToOverwrite) => Read(JsonNode.Parse(json), objectToOverwrite.GetType(), objectToOverwrite);

		static IEnumerable<FieldInfo> Fields(Type t)
		{
			for (; t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType)) yield return f;
		}
		static bool Serializable(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
			|| Element(t) is Type e && Element(e) == null && Serializable(e)
			|| !typeof(Delegate).IsAssignableFrom(t) && (t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false)) && !t.IsGenericType;
		static Type Element(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

		static JsonNode Write(object v, Type t, int depth)
		{
			if (t.IsPrimitive || t == typeof(string)) return JsonSerializer.SerializeToNode(v ?? "", t);
			if (t.IsEnum) return JsonValue.Create(Convert.ToInt64(v));
			if (typeof(Object).IsAssignableFrom(t)) return new JsonObject { ["instanceID"] = (v as Object)?.GetInstanceID() ?? 0 };
			if (Element(t) is Type e)
			{
				var a = new JsonArray();
				if (v != null) foreach (var x in (IEnumerable)v) a.Add(Write(x, e, depth + 1));
				return a;
			}
			var o = new JsonObject();
			if (depth > 10) return o;
			v ??= Activator.CreateInstance(t, true);
			foreach (var f in Fields(t)) o[f.Name] = Write(f.GetValue(v), f.FieldType, depth + 1);
			return o;
		}
		static object Read(JsonNode n, Type t, object cur)
		{
			if (t.IsPrimitive || t == typeof(string)) return n.Deserialize(t);
			if (t.IsEnum) return Enum.ToObject(t, n.GetValue<long>());
			if (typeof(Object).IsAssignableFrom(t)) return cur;
			if (Element(t) is Type e)
			{
				var items = n.AsArray().Select(x => Read(x, e, null)).ToList();
				if (!t.IsArray) { var l = (IList)Activator.CreateInstance(t); foreach (var x in items) l.Add(x); return l; }
				var a = Array.CreateInstance(e, items.Count);
				for (int i = 0; i < a.Length; i++) a.SetValue(items[i], i);
				return a;
			}
			cur ??= t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			foreach (var f in Fields(t)) if (n[f.Name] is JsonNode c) f.SetValue(cur, Read(c, f.FieldType, f.GetValue(cur)));
			return cur;
		}
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}
	public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }
	public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

	public static class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static float brightness { get; set; } = 1f;
		/// <summary>
		/// A fixed two-entry list, and SetResolution only stores what it is given; Unity reports
		/// and changes the real display modes.
		/// </summary>
		public static Resolution[] resolutions { get; set; } =
			{ new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
		public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
		public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
		public static bool fullScreen { get => fullScreenMode != FullScreenMode.Windowed; set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
		public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) { Screen.width = width; Screen.height = height; fullScreenMode = fullscreenMode; }
	}

	public class Display
	{
		public static Display[] displays { get; } = { new Display() };
		public bool active => true;
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// Always 4096 here; Unity reports the device's graphics memory.
		/// </summary>
		public static int graphicsMemorySize => 4096;
	}

	public static class QualitySettings
	{
		static int level = 5;
		public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
		public static int GetQualityLevel() => level;
		/// <summary>
		/// Only stores the index and leaves every setting below as it was; Unity switches them to
		/// that level's values.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = index;
		public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
		public static float lodBias { get; set; } = 2f;
		public static int masterTextureLimit { get; set; }
		public static int maximumLODLevel { get; set; }
		public static int pixelLightCount { get; set; } = 4;
		public static bool realtimeReflectionProbes { get; set; } = true;
		public static int shadowCascades { get; set; } = 4;
		public static float shadowDistance { get; set; } = 150f;
		public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
		public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.High;
		public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
		public static SkinWeights skinWeights { get; set; } = SkinWeights.FourBones;
		public static float streamingMipmapsMemoryBudget { get; set; } = 512f;
		public static int vSyncCount { get; set; } = 1;
	}
}
