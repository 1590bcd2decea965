// Stand-in for Unity's player loop (host side): frames, fixed steps, messages, coroutines, invokes, destroys; Time and the scene loader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		internal static readonly List<GameObject> objects = new();
		internal static readonly List<MonoBehaviour> behaviours = new();
		static readonly List<MonoBehaviour> starts = new();
		static readonly List<Coroutine> cos = new();
		internal static readonly List<Inv> invokes = new();
		internal static readonly List<(Object o, float at)> destroys = new();
		internal static readonly List<Action> ops = new();
		internal sealed class Inv { internal MonoBehaviour mb; internal string name; internal float at, rate; }
		public static bool quitRequested { get; private set; }
		internal static bool quitAtFrameEnd; // Application.Quit: the player quits once the frame ends
		public static bool pendingOperations => ops.Count > 0; // async scene loads and unloads, done at the next frame's start

		public static void Run(int frames, float dt = 1f / 60f) { for (int i = 0; i < frames && !quitRequested; i++) Step(dt); }
		public static void Step(float dt = 1f / 60f)
		{
			HostInput.BeginFrame();
			Time.Advance(dt);
			var now = ops.ToArray(); ops.Clear();
			foreach (var op in now) op();
			RunStarts();
			// Every fixed step owed is run, however long the frame was. Unity caps a frame's time,
			// and so its catch-up fixed steps, at Time.maximumDeltaTime.
			while (Time.ft + Time.fixedDeltaTime <= Time.t + 1e-6)
			{
				Time.ft += Time.fixedDeltaTime; Time.inFixed = true;
				Each(Msg.FixedUpdate);
				Resume(c => c.wait is WaitForFixedUpdate);
				Physics.HostFixedStep(Time.fixedDeltaTime);
				Time.inFixed = false;
			}
			RunStarts();
			Each(Msg.Update);
			Resume(c => c.frame < Time.frameCount && c.wait switch
			{
				WaitForSeconds => Time.time >= c.until,
				AsyncOperation a => a.isDone,
				WaitForEndOfFrame or WaitForFixedUpdate or Coroutine => false,
				_ => true
			});
			foreach (var i in invokes.ToArray())
			{
				if (!invokes.Contains(i) || Time.time < i.at) continue;
				if (i.mb.destroyed) { invokes.Remove(i); continue; }
				if (i.rate > 0) i.at += i.rate; else invokes.Remove(i);
				Msg.Run(i.mb, i.name);
			}
			Each(Msg.LateUpdate);
			Camera.HostRenderStep();
			Resume(c => c.wait is WaitForEndOfFrame);
			for (var due = Due(); due.Length > 0; due = Due()) foreach (var d in due) Kill(d.o);
			behaviours.RemoveAll(b => b.destroyed);
			if (quitAtFrameEnd) { quitAtFrameEnd = false; Quit(); }
		}
		static (Object o, float at)[] Due()
		{
			var due = destroys.Where(d => d.at <= Time.time).ToArray();
			destroys.RemoveAll(d => d.at <= Time.time);
			return due;
		}

		public static void Reset()
		{
			foreach (var g in objects.ToArray()) if (!g.destroyed && g.tr.parent_ is null) Kill(g);
			objects.Clear(); behaviours.Clear(); starts.Clear(); cos.Clear(); invokes.Clear(); destroys.Clear(); ops.Clear();
			// The assets registered by path belong to the run that registered them: unloaded, so caches of them (== null) load anew.
			foreach (var a in Resources.assets.Values.ToArray()) Kill(a);
			Resources.assets.Clear(); PlayerPrefs.prefs = null;
			SceneManager.Reset(); Time.Reset(); HostInput.ClearAll();
			quitRequested = quitAtFrameEnd = false;
		}
		public static void Quit()
		{
			foreach (var m in behaviours.ToArray()) if (!m.destroyed) Msg.Run(m, "OnApplicationQuit");
			foreach (var m in behaviours.ToArray()) if (!m.destroyed) Disable(m); // the scene closes: OnDisable, as Unity's player does on quit
			PlayerPrefs.Save();
			quitRequested = true;
		}
		public static void SetFocus(bool focus)
		{
			Application.isFocused = focus;
			foreach (var m in behaviours.ToArray()) if (!m.destroyed) Msg.Send(m, "OnApplicationFocus", focus);
		}
		public static GameObject CreatePrefab(string name) => new GameObject(name) { sd = null };
		internal static IEnumerable<T> SceneComponents<T>()
		{
			foreach (var g in objects.ToArray())
				if (g.sd != null && !g.destroyed)
					for (int i = 0; i < g.comps.Count; i++) if (g.comps[i] is T t) yield return t;
		}

		static void Each(int k)
		{
			for (int i = 0, n = behaviours.Count; i < n; i++)
			{
				var b = behaviours[i];
				if (b.started && b.onEnabled && !b.destroyed && Msg.Life(b.GetType(), k) is MethodInfo m) Msg.Call(b, m);
			}
		}
		static void RunStarts()
		{
			while (starts.Count > 0)
			{
				var s = starts.ToArray(); starts.Clear();
				foreach (var m in s)
					if (!m.started && m.onEnabled && !m.destroyed)
					{
						m.started = true;
						if (Msg.Call(m, Msg.Start) is IEnumerator e) StartCo(m, e, null);
					}
			}
		}

		// Activation: Awake when first live, OnEnable/OnDisable as the object or behaviour goes live or not.
		internal static void SetScene(GameObject g, SceneData s) { g.sd = s; foreach (var c in g.tr.children) SetScene(c.go, s); }
		internal static void Place(GameObject g, SceneData s) { SetScene(g, s); Settle(g, false); }
		internal static void Settle(GameObject g, bool was)
		{
			bool now = g.live;
			if (now && !was) Activate(g); else if (was && !now) Deactivate(g);
		}
		static void Activate(GameObject g)
		{
			foreach (var c in g.comps.ToArray()) { if (!g.live) return; Wake(c); }
			foreach (var ch in g.tr.children.ToArray()) if (g.live && ch.go.selfActive) Activate(ch.go);
		}
		static void Deactivate(GameObject g)
		{
			foreach (var c in g.comps.ToArray()) if (c is MonoBehaviour m) { Disable(m); StopCo(x => x.mb == m); }
			foreach (var ch in g.tr.children.ToArray()) if (ch.go.selfActive) Deactivate(ch.go);
		}
		internal static void Wake(Component c)
		{
			if (c is not MonoBehaviour m || m.destroyed) return;
			if (!m.awake) { m.awake = true; behaviours.Add(m); Msg.Call(m, Msg.Awake); }
			if (m._enabled && m.go.live) Enable(m);
		}
		internal static void Enable(MonoBehaviour m)
		{
			if (!m.awake || m.onEnabled || m.destroyed) return;
			m.onEnabled = true; Msg.Call(m, Msg.OnEnable);
			if (!m.started) starts.Add(m);
		}
		internal static void Disable(MonoBehaviour m)
		{
			if (!m.onEnabled) return;
			m.onEnabled = false; Msg.Call(m, Msg.OnDisable);
		}

		internal static void Kill(Object o)
		{
			if (o.destroyed) return;
			switch (o)
			{
				case GameObject g:
					if (g.live) Deactivate(g);
					g.tr.parent_?.children.Remove(g.tr);
					Bury(g);
					break;
				// Destroying a Transform silently does nothing here. Unity refuses it and logs an
				// error.
				case Transform: break;
				case Component c:
					if (c is MonoBehaviour m) { Disable(m); StopCo(x => x.mb == m); if (m.awake) Msg.Call(m, Msg.OnDestroy); }
					c.go.comps.Remove(c); c.destroyed = true;
					break;
				default:
					if (o is ScriptableObject) { Msg.Run(o, "OnDisable"); Msg.Run(o, "OnDestroy"); }
					o.destroyed = true;
					break;
			}
		}
		static void Bury(GameObject g)
		{
			foreach (var c in g.comps.ToArray()) if (c is MonoBehaviour m) { StopCo(x => x.mb == m); if (m.awake) Msg.Call(m, Msg.OnDestroy); }
			foreach (var ch in g.tr.children.ToArray()) Bury(ch.go);
			foreach (var c in g.comps) c.destroyed = true;
			g.destroyed = true; objects.Remove(g);
		}

		// Coroutines: each keeps a stack of nested enumerators and the last value it yielded.
		internal static Coroutine StartCo(MonoBehaviour mb, IEnumerator e, string name)
		{
			if (!mb.go.live) { Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!"); return null; }
			var c = new Coroutine { mb = mb, root = e, name = name };
			c.stack.Push(e); cos.Add(c);
			Advance(c);
			return c;
		}
		internal static void StopCo(Predicate<Coroutine> which) { foreach (var c in cos) if (!c.done && which(c)) c.done = true; }
		static void Resume(Func<Coroutine, bool> ready)
		{
			foreach (var c in cos.ToArray()) if (!c.done && ready(c)) Advance(c);
			cos.RemoveAll(c => c.done);
		}
		static void Advance(Coroutine c)
		{
			while (!c.done)
			{
				var e = c.stack.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception x) { Debug.LogException(x); c.done = true; return; }
				if (c.done) return;
				if (!more)
				{
					c.stack.Pop();
					if (c.stack.Count > 0) continue;
					c.done = true;
					if (c.waiters != null) foreach (var w in c.waiters) Advance(w);
					return;
				}
				var y = c.wait = e.Current;
				c.frame = Time.frameCount;
				switch (y)
				{
					case WaitForSeconds w: c.until = Time.time + w.seconds; return;
					case Coroutine o when o.done: continue;
					case Coroutine o: (o.waiters ??= new List<Coroutine>()).Add(c); return;
					case IEnumerator n: c.stack.Push(n); continue;
					default: return;
				}
			}
		}
	}

	public static class Time
	{
		internal static double t, ut, ft, level;
		internal static bool inFixed;
		static float dt, udt;
		public static float time => (float)(inFixed ? ft : t);
		public static float deltaTime => inFixed ? fixedDeltaTime : dt;
		public static float fixedTime => (float)ft;
		static float fdt = 0.02f;
		public static float fixedDeltaTime { get => fdt; set => fdt = Mathf.Max(value, 0.0001f); }
		public static float timeScale { get; set; } = 1f;
		public static float unscaledTime => (float)ut;
		public static float unscaledDeltaTime => udt;
		/// <summary>
		/// Follows the simulated steps here, so it equals unscaledTime. In Unity it is wall-clock
		/// time since startup, independent of frames.
		/// </summary>
		public static float realtimeSinceStartup => (float)ut;
		public static float timeSinceLevelLoad => (float)(t - level);
		public static int frameCount { get; private set; }
		internal static void Advance(float d) { frameCount++; udt = d; ut += d; dt = d * timeScale; t += dt; }
		internal static void Reset() { t = ut = ft = level = 0; dt = udt = 0; frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f; inFixed = false; }
	}

	public static class SceneLoader
	{
		internal static readonly List<string> order = new();
		internal static readonly Dictionary<string, Action> builders = new();
		public static void Register(string sceneName, Action build) { if (!order.Contains(sceneName)) order.Add(sceneName); builders[sceneName] = build; }
		public static void Set(object target, string fieldName, object value)
		{
			var f = Field(target.GetType(), fieldName);
			if (value is IConvertible && !f.FieldType.IsInstanceOfType(value) && f.FieldType.IsPrimitive) value = Convert.ChangeType(value, f.FieldType);
			f.SetValue(target, value);
		}
		public static object Get(object target, string fieldName) => Field(target.GetType(), fieldName).GetValue(target);
		static FieldInfo Field(Type t, string n)
		{
			for (; t != null; t = t.BaseType)
				if (t.GetField(n, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f) return f;
			throw new MissingFieldException(n);
		}
	}
}
