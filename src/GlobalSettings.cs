using UnityEngine;

/// <summary>
/// Settings shared by the terrain quads: the 4x4 draw masks, the quad material and load counters.
/// </summary>
public class GlobalSettings : MonoBehaviour
{
	public static GlobalSettings Instance { get; private set; }
	public Material quadMaterial;
	// One draws the whole quad; Submask[ii] draws only quarter ii (x-bit ii % 2, y-bit ii / 2).
	public Matrix4x4 One;
	public Matrix4x4[] Submask = new Matrix4x4[4];
	public int QuadsCreated, TexturesLoaded, MeshesLoaded;

	// A new copy per read: each quad sets its own texture and mask on it and destroys it.
	public Material QuadMaterialInstance
	{
		get { return Instantiate(quadMaterial); }
	}

	void Awake()
	{
		Instance = this;
		for (int i = 0; i < 16; i++)
		{
			One[i / 4, i % 4] = 1;
			Submask[i / 8 * 2 + i % 4 / 2][i / 4, i % 4] = 1;
		}
	}
}
