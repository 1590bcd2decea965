// Stand-in for Unity's cameras, lights and render settings: real projections, kept command buffers, the per-frame render callbacks.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
	/// <summary>
	/// Projections follow the camera's transform, field of view and screen size, and a host render
	/// step sends each rendering object its pre-render message once per active camera.
	/// </summary>
	public class Camera : Behaviour
	{
		Dictionary<CameraEvent, List<CommandBuffer>> m_Buffers = new();
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		/// <summary>
		/// Uses the whole screen; Unity's pixel width follows the camera's viewport rect.
		/// </summary>
		public int pixelWidth => Screen.width;
		public int pixelHeight => Screen.height;
		public float aspect => (float)pixelWidth / pixelHeight;

		public static Camera current { get; internal set; }
		public static Camera main => EngineLoop.SceneComponents<Camera>().FirstOrDefault(c => c && c.isActiveAndEnabled && c.CompareTag("MainCamera"));

		float HalfHeight(float depth) => orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			var h = HalfHeight(p.z);
			return new Vector3(p.x / (2f * h * aspect) + 0.5f, p.y / (2f * h) + 0.5f, p.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			var h = HalfHeight(position.z);
			var p = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
			return transform.position + transform.rotation * p;
		}
		public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			var v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

		public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
		{
			if (!m_Buffers.TryGetValue(evt, out var list)) m_Buffers[evt] = list = new List<CommandBuffer>();
			list.Add(buffer);
		}
		public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
		{
			if (m_Buffers.TryGetValue(evt, out var list)) list.Remove(buffer);
		}
		public CommandBuffer[] GetCommandBuffers(CameraEvent evt) => m_Buffers.TryGetValue(evt, out var list) ? list.ToArray() : new CommandBuffer[0];

		public static void HostRenderStep()
		{
			Animator.HostStep();
			foreach (var cam in EngineLoop.SceneComponents<Camera>().ToArray())
			{
				if (!cam || !cam.isActiveAndEnabled) continue;
				current = cam;
				var seen = new HashSet<GameObject>();
				// Every enabled renderer on an active object gets the message, seen or not; Unity
				// sends it only for objects visible to the camera.
				foreach (var r in EngineLoop.SceneComponents<Renderer>().ToArray())
					if (r && r.enabled && r.gameObject.activeInHierarchy && seen.Add(r.gameObject))
						r.gameObject.SendMessage("OnWillRenderObject", null, SendMessageOptions.DontRequireReceiver);
			}
			current = null;
		}
	}

	public class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
	}

	public class Projector : Behaviour
	{
		public float orthographicSize { get; set; } = 10f;
	}

	public static class RenderSettings
	{
		public static float ambientIntensity { get; set; } = 1f;
	}

	public enum ShadowProjection { CloseFit, StableFit }
	public enum ShadowQuality { Disable, HardOnly, All }
	public enum ShadowResolution { Low, Medium, High, VeryHigh }
	public enum SkinWeights { None = 0, OneBone = 1, TwoBones = 2, FourBones = 4, Unlimited = 255 }
	public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
}

namespace UnityEngine.Rendering
{
	public enum CameraEvent
	{
		BeforeDepthTexture, AfterDepthTexture, BeforeDepthNormalsTexture, AfterDepthNormalsTexture, BeforeGBuffer, AfterGBuffer,
		BeforeLighting, AfterLighting, BeforeFinalPass, AfterFinalPass, BeforeForwardOpaque, AfterForwardOpaque,
		BeforeImageEffectsOpaque, AfterImageEffectsOpaque, BeforeSkybox, AfterSkybox, BeforeForwardAlpha, AfterForwardAlpha,
		BeforeImageEffects, AfterImageEffects, AfterEverything, BeforeReflections, AfterReflections, BeforeHaloAndLensFlares, AfterHaloAndLensFlares
	}

	/// <summary>
	/// Only records its commands; nothing is drawn or set.
	/// </summary>
	public class CommandBuffer
	{
		public record Command(string op, params object[] args);
		public readonly List<Command> commands = new();
		public string name { get; set; } = "";
		public void Clear() => commands.Clear();
		public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1) => commands.Add(new Command("DrawMesh", mesh, matrix, material, submeshIndex, shaderPass));
		public void SetGlobalFloat(int nameID, float value) => commands.Add(new Command("SetGlobalFloat", nameID, value));
		public void SetGlobalVector(int nameID, Vector4 value) => commands.Add(new Command("SetGlobalVector", nameID, value));
	}
}
