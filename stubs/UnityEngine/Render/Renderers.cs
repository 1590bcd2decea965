// Stand-in for Unity's renderers: they keep their materials and state; nothing is drawn.
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_Materials = new Material[1];
		public bool enabled { get; set; } = true;
		public bool forceRenderingOff { get; set; }
		/// <summary>
		/// Here a renderer counts as visible whenever it is enabled and active; Unity instead
		/// reports whether any camera renders it.
		/// </summary>
		public bool isVisible => enabled && gameObject.activeInHierarchy;
		/// <summary>
		/// Bounds here are a box at the position, sized by the absolute scale, rather than the mesh
		/// bounds Unity gives.
		/// </summary>
		public Bounds bounds
		{
			get
			{
				var s = transform.lossyScale;
				return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}
		public Material sharedMaterial { get => m_Materials[0]; set => m_Materials[0] = value; }
		public Material[] sharedMaterials
		{
			get => (Material[])m_Materials.Clone();
			set => m_Materials = (Material[])value.Clone();
		}
		Material Instance(int i)
		{
			var m = m_Materials[i];
			if (m is null || m.owner == this) return m;
			return m_Materials[i] = new Material(m) { name = m.name + " (Instance)", owner = this };
		}
		public Material material
		{
			get => Instance(0);
			set => m_Materials[0] = value;
		}
		public Material[] materials
		{
			get
			{
				var r = new Material[m_Materials.Length];
				for (int i = 0; i < r.Length; i++) r[i] = Instance(i);
				return r;
			}
			set => m_Materials = (Material[])value.Clone();
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }
		public bool updateWhenOffscreen { get; set; }
	}

	public class ParticleSystemRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[0];
		public float widthMultiplier { get; set; } = 1f;
		public int positionCount { get => m_Positions.Length; set => System.Array.Resize(ref m_Positions, value); }
		public Vector3 GetPosition(int index) => m_Positions[index];
		public void SetPositions(Vector3[] positions) => m_Positions = (Vector3[])positions.Clone();
	}

	public class TrailRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[0];
		public int positionCount => m_Positions.Length;
		public void SetPositions(Vector3[] positions) => m_Positions = (Vector3[])positions.Clone();
	}
}
