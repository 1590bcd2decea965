// Stand-in for UnityEngine.Debug and Gizmos: log lines to the console and to Debug.onLog; drawing is a no-op.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static event Action<string> onLog;
		/// <summary>
		/// Always false here. Unity gives true in the Editor and in development builds.
		/// </summary>
		public static bool isDebugBuild => false;
		static void Write(string line) { Console.Out.WriteLine(line); onLog?.Invoke(line); }
		public static void Log(object message) => Write(message?.ToString() ?? "Null");
		public static void Log(object message, Object context) => Log(message);
		public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
		public static void LogWarning(object message) => Write("Warning: " + message);
		public static void LogWarning(object message, Object context) => LogWarning(message);
		public static void LogError(object message) => Write("Error: " + message);
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogException(Exception exception) => LogError(exception);
		public static void Assert(bool condition, object message = null) { if (!condition) LogError("Assertion failed " + message); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f) { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect) { }
	}
}
