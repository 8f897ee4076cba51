// Stand-in for Unity's standard-asset MeshCombineUtility. Not Unity's code; only what CombineChildren calls.
// Triangle strips are not generated: the result always holds plain triangle lists.
using System.Collections.Generic;
using UnityEngine;

public class MeshCombineUtility
{
	public struct MeshInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	}

	public static Mesh Combine(MeshInstance[] combines, bool generateStrips)
	{
		List<Vector3> vertices = new List<Vector3>(), normals = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>(), uv2 = new List<Vector2>();
		List<Color> colors = new List<Color>();
		List<int> triangles = new List<int>();
		bool hasNormals = false, hasUv = false, hasUv2 = false, hasColors = false;
		foreach (MeshInstance c in combines)
		{
			if (c.mesh == null)
				continue;
			int offset = vertices.Count, count = c.mesh.vertexCount;
			// Tangents are never read or written here, so the combined mesh has none, unlike
			// Unity's standard-asset version, which copies them over.
			Vector3[] v = c.mesh.vertices, n = c.mesh.normals;
			Vector2[] t = c.mesh.uv, t2 = c.mesh.uv2;
			Color[] col = c.mesh.colors;
			bool nOk = n != null && n.Length == count, tOk = t != null && t.Length == count;
			bool t2Ok = t2 != null && t2.Length == count, colOk = col != null && col.Length == count;
			hasNormals |= nOk; hasUv |= tOk; hasUv2 |= t2Ok; hasColors |= colOk;
			for (int i = 0; i < count; i++)
			{
				vertices.Add(c.transform.MultiplyPoint(v[i]));
				normals.Add(nOk ? c.transform.MultiplyVector(n[i]).normalized : Vector3.zero);
				uv.Add(tOk ? t[i] : Vector2.zero);
				uv2.Add(t2Ok ? t2[i] : Vector2.zero);
				colors.Add(colOk ? col[i] : Color.white);
			}
			foreach (int index in c.mesh.GetTriangles(c.subMeshIndex))
				triangles.Add(index + offset);
		}
		Mesh mesh = new Mesh();
		mesh.vertices = vertices.ToArray();
		if (hasNormals)
			mesh.normals = normals.ToArray();
		if (hasUv)
			mesh.uv = uv.ToArray();
		if (hasUv2)
			mesh.uv2 = uv2.ToArray();
		if (hasColors)
			mesh.colors = colors.ToArray();
		mesh.triangles = triangles.ToArray();
		return mesh;
	}
}
