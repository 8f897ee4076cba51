using UnityEngine;

/// <summary>
/// Copies of a mesh's vertices and normals, kept as a morph source.
/// </summary>
public class MeshData
{
	public Vector3[] vertices;
	public Vector3[] normals;

	public MeshData(Mesh mesh)
	{
		vertices = mesh.vertices;
		normals = mesh.normals;
	}
}
