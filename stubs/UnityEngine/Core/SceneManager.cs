// Stand-in for UnityEngine.SceneManagement: named scenes whose objects the host builds in code (SceneLoader.Register); async loads and unloads take effect next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	internal sealed class SceneData { internal string name; internal bool loaded = true; }

	public struct Scene
	{
		internal SceneData d;
		internal Scene(SceneData d) { this.d = d; }
		public string name => d?.name;
		public int buildIndex => d == null ? -1 : SceneLoader.order.IndexOf(d.name);
		public bool isLoaded => d != null && d.loaded;
		public bool IsValid() => d != null;
		public GameObject[] GetRootGameObjects() { var s = d; return EngineLoop.objects.Where(g => g.sd == s && g.tr.parent_ is null).ToArray(); }
		public static bool operator ==(Scene a, Scene b) => a.d == b.d;
		public static bool operator !=(Scene a, Scene b) => a.d != b.d;
		public override bool Equals(object o) => o is Scene s && s.d == d;
		public override int GetHashCode() => d?.GetHashCode() ?? 0;
	}

	public static class SceneManager
	{
		static readonly List<SceneData> scenes = new();
		internal static SceneData active, building, ddol;
		internal static SceneData current => building ?? active;
		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;
		static SceneManager() => Reset();
		internal static void Reset()
		{
			scenes.Clear(); building = null;
			ddol = new SceneData { name = "DontDestroyOnLoad" };
			scenes.Add(active = new SceneData { name = "Untitled" });
			sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
		}

		public static int sceneCount => scenes.Count;
		public static Scene GetActiveScene() => new Scene(active);
		public static Scene GetSceneByName(string name) => new Scene(scenes.FirstOrDefault(s => s.name == name));
		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded) return false;
			var old = active; active = scene.d;
			activeSceneChanged?.Invoke(new Scene(old), scene);
			return true;
		}
		public static void MoveGameObjectToScene(GameObject go, Scene scene)
		{
			bool was = go.live;
			EngineLoop.SetScene(go, scene.d);
			EngineLoop.Settle(go, was);
		}

		/// <summary>
		/// The scene's builder runs and sceneLoaded fires before this returns, whereas Unity's
		/// LoadScene completes in the next frame.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Load(sceneName, mode);
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Load(SceneLoader.order[sceneBuildIndex], mode);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Later(() => Load(sceneName, mode));
		public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
		public static AsyncOperation UnloadSceneAsync(Scene scene) => scene.isLoaded && scenes.Count > 1 ? Later(() => Unload(scene.d)) : null;

		static AsyncOperation Later(Action a)
		{
			var op = new AsyncOperation();
			EngineLoop.ops.Add(() => { a(); op.isDone = true; });
			return op;
		}
		/// <summary>
		/// A name with no registered builder still yields an empty loaded scene; Unity refuses a
		/// scene that is not in the build.
		/// </summary>
		static void Load(string name, LoadSceneMode mode)
		{
			var old = active;
			if (mode == LoadSceneMode.Single) foreach (var s in scenes.ToArray()) Unload(s);
			var d = new SceneData { name = name };
			scenes.Add(d);
			if (mode == LoadSceneMode.Single) { active = d; Time.level = Time.t; }
			building = d;
			try { if (SceneLoader.builders.TryGetValue(name, out var b)) b(); }
			finally { building = null; }
			sceneLoaded?.Invoke(new Scene(d), mode);
			if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(new Scene(old), new Scene(d));
		}
		static void Unload(SceneData d)
		{
			if (!d.loaded) return;
			foreach (var g in EngineLoop.objects.ToArray()) if (g.sd == d && !g.destroyed && g.tr.parent_ is null) EngineLoop.Kill(g);
			d.loaded = false; scenes.Remove(d);
			if (active == d) active = scenes.FirstOrDefault() ?? d;
			sceneUnloaded?.Invoke(new Scene(d));
		}
	}
}
