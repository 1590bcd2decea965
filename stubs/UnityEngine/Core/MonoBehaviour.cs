// Stand-in for UnityEngine.MonoBehaviour, coroutines and yield instructions: run by EngineLoop as Unity's player loop does.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awake, started, onEnabled;

		public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCo(this, routine, null);
		public Coroutine StartCoroutine(string methodName, object value = null) =>
			Msg.Pick(this, methodName, value, out var m, out var a) ? EngineLoop.StartCo(this, (IEnumerator)Msg.Call(this, m, a), methodName) : null;
		public void StopCoroutine(Coroutine routine) => EngineLoop.StopCo(c => c == routine);
		public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCo(c => c.mb == this && c.root == routine);
		public void StopCoroutine(string methodName) => EngineLoop.StopCo(c => c.mb == this && c.name == methodName);
		public void StopAllCoroutines() => EngineLoop.StopCo(c => c.mb == this);

		public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0f);
		public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.invokes.Add(new EngineLoop.Inv { mb = this, name = methodName, at = Time.time + time, rate = repeatRate });
		public void CancelInvoke() => EngineLoop.invokes.RemoveAll(i => i.mb == this);
		public void CancelInvoke(string methodName) => EngineLoop.invokes.RemoveAll(i => i.mb == this && i.name == methodName);
		public bool IsInvoking(string methodName) => EngineLoop.invokes.Exists(i => i.mb == this && i.name == methodName);

		public static void print(object message) => Debug.Log(message);
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour mb;
		internal IEnumerator root;
		internal string name;
		internal readonly Stack<IEnumerator> stack = new();
		internal object wait;
		internal int frame;
		internal float until;
		internal bool done;
		internal List<Coroutine> waiters;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => !predicate();
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => predicate();
	}
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float until = -1;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (until < 0) until = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < until) return true;
				until = -1; return false;
			}
		}
	}

	/// <summary>
	/// Only isDone is present here; Unity's AsyncOperation also has progress, priority,
	/// allowSceneActivation and a completed event.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}
}
