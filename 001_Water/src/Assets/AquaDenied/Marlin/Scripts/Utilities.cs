using UnityEngine;
namespace UnityStandardAssets.Water
{
	public class MeshContainer
	{
		public Mesh mesh;
		public Vector3[] vertices; //saves doing a mesh.vertices
		public Vector3[] normals;

		public MeshContainer(Mesh m)
		{
			mesh = m;
			vertices = m.vertices;
			normals = m.normals;
		}

		///<summary>Typically called once updated vertices / normals array.</summary>
		public void Update()
		{
			mesh.vertices = vertices;
			mesh.normals = normals;
		}
	}
}
