using UnityEngine;

/// <summary>
/// Builds a terrain model from its data block, a mesh in MeshCreator's format; bDone is set once it is built.
/// </summary>
public class fileWriter : MonoBehaviour
{
	public bool bDone;

	public void importObjectData(byte[] data)
	{
		MeshFilter mf = GetComponent<MeshFilter>();
		if (!MeshCreator.CreateMeshYUP(data, mf ? mf : gameObject.AddComponent<MeshFilter>()))
			Debug.LogError("Bad model data: " + name);
		bDone = true;
	}
}
